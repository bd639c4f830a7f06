/*
 * Reads predefined addressees from a comma-separated file at a fixed roaming path. The first line
 * is a header whose column names locate the first name, surname, mail and mobile columns, matched
 * after lowercasing. Each later line becomes one PREDEFINED AddressInformation. A missing or empty
 * file gives an empty list; any read or parse failure is logged and the rows collected up to that
 * point are returned.
 */
using DE.Zalritec.Torderel.TorderelLib.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DE.Zalritec.Torderel.CommonLib.Settings;
using log4net;

namespace TorderelConnectorService.Torderel
{
    public class CustomAddresseesReader
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CustomAddresseesReader));

        public List<AddressInformation> GetCustomAddressees()
        {
            var customAddressees = new List<AddressInformation>();
            if (!File.Exists(PathNames.LocalRoamingCustomAddresseesSource))
            {
                log.Debug(PathNames.LocalRoamingCustomAddresseesSource + " not found");
                return customAddressees;
            }
            try
            {
                var lines = File.ReadAllLines(PathNames.LocalRoamingCustomAddresseesSource);
                if (!lines.Any()) return customAddressees;

                // Only the header is lowercased. A column name that is not found gives index -1,
                // which GetValue turns into null, so a file without, for example, a mobile column
                // still loads.
                var tokens = lines[0].ToLower().Split(',');
                var indexFirstname = Array.IndexOf(tokens, "vorname");
                var indexSurname = Array.IndexOf(tokens, "nachname");
                var indexMail = Array.IndexOf(tokens, "mail");
                var indexMobile = Array.IndexOf(tokens, "mobil");
                var indexSelected = Array.IndexOf(tokens, "vorausgewählt");

                for (var i = 1; i < lines.Length; i++)
                {
                    // Values are split on every comma with no quote handling, and they are trimmed
                    // later in GetValue.
                    tokens = lines[i].Split(',');
                    var customAddressee = new AddressInformation(AddressScope.PREDEFINED)
                    {
                        FirstName = GetValue(tokens, indexFirstname),
                        Surname = GetValue(tokens, indexSurname)
                    };
                    var mail = GetValue(tokens, indexMail);
                    // Blank mail or mobile cells add nothing, so those lists stay empty rather
                    // than holding empty strings.
                    if (!string.IsNullOrEmpty(mail)) customAddressee.MailAddresses.Add(mail);
                    var mobile = GetValue(tokens, indexMobile);
                    if (!string.IsNullOrEmpty(mobile)) customAddressee.PhoneNumbers.Add(mobile);

                    customAddressees.Add(customAddressee);
                }
            }
            catch (Exception ex)
            {
                log.Warn("Could not extract custom addressees: " + ex.Message, ex);
            }

            return customAddressees;

        }

        /// <summary>
        /// Returns null for a missing column or a row shorter than the header; with a four-column
        /// header, the row Anna,Berg gives null for columns 2 and 3.
        /// </summary>
        private string GetValue(string[] tokens, int index)
        {
            if (tokens == null || index < 0 || index >= tokens.Length)
            {
                return null;
            }

            return tokens[index]?.Trim();
        }

    }
}
