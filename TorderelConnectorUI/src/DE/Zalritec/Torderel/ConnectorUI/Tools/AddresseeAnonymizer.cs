/*
 * Replaces the personal data of AddresseeModel objects in place with random German-looking names,
 * e-mail addresses and phone numbers. AnonymizeAll shares one Random across all addressees.
 * Anonymize draws a name, builds as many addresses as the model had, and re-keys the per-address
 * dictionaries by list position. It then swaps in the new names, addresses and phone numbers and
 * resets the selections. Signature and comment entries follow their address by index, so data kept
 * for the i-th old address ends up under the i-th new address.
 */
using TorderelConnectorService.Model;
using Signature = DE.Zalritec.Torderel.TelbeLia.Signature;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DE.Zalritec.Torderel.ConnectorUI.Tools
{
    public static class AddresseeAnonymizer
    {
        // German first names pool
        private static readonly string[] _firstNames = new string[]
        {
            "Anna", "Klaus", "Maria", "Thomas", "Laura", "Michael", "Sandra", "Peter",
            "Julia", "Andreas", "Sabine", "Stefan", "Nicole", "Markus", "Christine",
            "Frank", "Monika", "Jürgen", "Petra", "Rainer", "Claudia", "Hans", "Brigitte",
            "Werner", "Katrin",

            "Dieter", "Ursula", "Martin", "Helga", "Christian", "Günter", "Hildegard",
            "Friedrich", "Heinz", "Renate", "Ulrich", "Ingrid", "Manfred", "Karl", "Wolfgang",
            "Ute", "Gerhard", "Hartmut", "Waltraud", "Horst", "Rudolf", "Gisela", "Erwin",
            "Käthe", "Oskar",

            "Heinrich", "Erna", "Lore", "Sigrid", "Eberhard", "Anneliese", "Frieda", "Hilde",
            "Inge", "Otto", "Herbert", "Elfriede", "Gertrude", "Elsbeth", "Liselotte"
        };

        // German surnames pool (~60 surnames)
        private static readonly string[] _surnames = new string[]
        {
            "Müller", "Schmidt", "Schneider", "Fischer", "Weber", "Meyer", "Wagner", "Becker",
            "Schulz", "Hoffmann", "Schäfer", "Koch", "Bauer", "Richter", "Klein", "Wolf",
            "Schröder", "Neumann", "Schwarz", "Zimmermann", "Braun", "Krüger", "Hofmann",
            "Hartmann", "Lange", "Schmitt", "Werner", "Schmitz", "Krause", "Meier", "Kühn",
            "Roth", "Vogt", "Böhm", "Weiß", "Haas", "Fuchs", "Berger", "Stein", "König",
            "Engel", "Groß", "Sommer", "Baumann", "Lehmann", "Pfeiffer", "Beck", "Voigt",
            "Krämer", "Horn", "Jäger", "Möller", "Röder", "Käser", "Dietz", "Lüders",
            "Stöhr", "Brandt", "Pohl", "Mayer", "Huber"
        };

        // Email domain pool
        private static readonly string[] _emailDomains = new string[]
        {
            "beispiel.de", "testfirma.com", "muster-gmbh.de", "demo-ag.de", "test.org"
        };

        // Phone number pool - German mobile and landline prefixes
        private static readonly string[] _phonePrefixes = new string[]
        {
            "151", "160", "170", "176", // Mobile numbers
            "30", "40", // Berlin/Hamburg
            "89" // Munich
        };

        /// <summary>
        /// Lower-cases with the current culture, then transliterates the umlauts and ß; other
        /// characters, including hyphens, pass through. Examples: "Jäger" becomes "jaeger", "Groß"
        /// becomes "gross", "Müller-Koch" becomes "mueller-koch".
        /// </summary>
        private static string SanitizeForEmail(string name)
        {
            // Convert to lowercase and replace German special characters
            return name
                .ToLower()
                .Replace("ä", "ae")
                .Replace("ö", "oe")
                .Replace("ü", "ue")
                .Replace("ß", "ss");
        }

        /// <summary>
        /// Picks one entry uniformly at random. With probability doubleProbability it appends a
        /// hyphen and a second, independent pick, which may repeat the first (for example
        /// "Koch-Koch"). A probability of 0 never hyphenates.
        /// </summary>
        private static string GenerateName(string[] pool, Random rng, double doubleProbability = 0.1)
        {
            string name = pool[rng.Next(pool.Length)];

            // Chance to generate a hyphenated name
            if (rng.NextDouble() < doubleProbability)
            {
                string secondName = pool[rng.Next(pool.Length)];
                name = name + "-" + secondName;
            }

            return name;
        }

        private static string GenerateEmail(string firstName, string surname, int mailIndex, Random rng)
        {
            // The domain is drawn for each address, so one person's addresses can differ in
            // domain.
            string domain = _emailDomains[rng.Next(_emailDomains.Length)];
            string sanitizedFirstName = SanitizeForEmail(firstName);
            string sanitizedSurname = SanitizeForEmail(surname);
            // Builds the first letter of the first name, a dot and the surname. Example: "Anna"
            // and "Müller" at index 0 give "a.mueller@" plus the domain. The pool's names are all
            // non-empty, so Substring cannot fail here.
            string localPart = $"{sanitizedFirstName.Substring(0, 1)}.{sanitizedSurname}";

            // Add index suffix for additional emails
            if (mailIndex > 0)
            {
                // Index 0 gets no suffix and later addresses get 1, 2, and so on, so one person's
                // addresses never collide even when the domains match.
                localPart += mailIndex.ToString();
            }

            return $"{localPart}@{domain}";
        }

        private static string GeneratePhone(Random rng)
        {
            string prefix = _phonePrefixes[rng.Next(_phonePrefixes.Length)];
            // The middle block is either 000 or 999, followed by four zero-padded digits from 0000
            // to 9999. Example: prefix 30, "000" and 42 give "+49 30 0000042".
            string part1 = rng.Next(2) == 0 ? "000" : "999";
            string part2 = rng.Next(0, 10000).ToString().PadLeft(4, '0');

            return $"+49 {prefix} {part1}{part2}";
        }

        /// <summary>
        /// The old addresses and signature preference are captured before anything is changed,
        /// because the re-keying below needs the old keys. MailAddresses is replaced only after
        /// both dictionaries have been migrated. MailAddresses, PhoneNumbers,
        /// SignatureOptionsByEmail and AvailableSignatureOptions are used without null checks; only
        /// AddressComments is checked.
        /// </summary>
        private static void Anonymize(AddresseeModel model, Random rng)
        {
            // Generate new name
            string newFirstName = GenerateName(_firstNames, rng, 0.1);
            string newSurname = GenerateName(_surnames, rng, 0.1);

            // Store old email addresses before replacing them
            List<string> oldEmailAddresses = model.MailAddresses.ToList();

            // Store old signature preference before replacing (will try to keep if still available)
            Signature.SignatureOption oldSignaturePref = model.SelectedSignatureOption;

            // Generate new email addresses
            List<string> newEmailAddresses = new List<string>();
            // One new address per old one, duplicates included, so the count is preserved.
            for (int i = 0; i < oldEmailAddresses.Count; i++)
            {
                newEmailAddresses.Add(GenerateEmail(newFirstName, newSurname, i, rng));
            }

            // Migrate SignatureOptionsByEmail
            Dictionary<string, List<Signature.SignatureOption>> newSignatureOptionsByEmail = new Dictionary<string, List<Signature.SignatureOption>>();
            // Only keys found in the old MailAddresses list survive, matched by position. Entries
            // under any other key are dropped when the dictionary is replaced.
            for (int i = 0; i < oldEmailAddresses.Count && i < newEmailAddresses.Count; i++)
            {
                string oldKey = oldEmailAddresses[i];
                string newKey = newEmailAddresses[i];

                if (model.SignatureOptionsByEmail.ContainsKey(oldKey))
                {
                    // The same option list object is carried over to the new key, not a copy.
                    newSignatureOptionsByEmail[newKey] = model.SignatureOptionsByEmail[oldKey];
                }
            }
            model.SignatureOptionsByEmail = newSignatureOptionsByEmail;

            // Migrate AddressComments if it exists
            if (model.AddressComments != null)
            {
                // A copy is taken before Clear so the lookups below still see the old entries. The
                // AddressComments object itself is kept and refilled.
                Dictionary<string, string> oldComments = model.AddressComments.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                model.AddressComments.Clear();

                for (int i = 0; i < oldEmailAddresses.Count && i < newEmailAddresses.Count; i++)
                {
                    string oldKey = oldEmailAddresses[i];
                    string newKey = newEmailAddresses[i];

                    if (oldComments.ContainsKey(oldKey))
                    {
                        model.AddressComments[newKey] = oldComments[oldKey];
                    }
                }
            }

            // Update FirstName, Surname, MailAddresses
            model.FirstName = newFirstName;
            model.Surname = newSurname;
            model.MailAddresses = newEmailAddresses;

            // Generate new phone numbers (same count as before)
            List<string> newPhoneNumbers = new List<string>();
            // Keeps the number of phone numbers; none of the old numbers are reused.
            for (int i = 0; i < model.PhoneNumbers.Count; i++)
            {
                newPhoneNumbers.Add(GeneratePhone(rng));
            }
            model.PhoneNumbers = newPhoneNumbers;

            // Update SelectedMailAddress to first generated address
            if (model.MailAddresses.Count > 0)
            {
                // With zero addresses this step is skipped and SelectedMailAddress keeps its
                // previous value.
                model.SelectedMailAddress = model.MailAddresses[0];
            }

            // Update SelectedPhoneNumber to first generated number
            if (model.PhoneNumbers.Count > 0)
            {
                // As with mail, with no numbers SelectedPhoneNumber is left unchanged.
                model.SelectedPhoneNumber = model.PhoneNumbers[0];
            }

            // Handle SelectedSignatureOption: keep if still available, otherwise use first option
            if (model.AvailableSignatureOptions.Contains(oldSignaturePref))
            {
                model.SelectedSignatureOption = oldSignaturePref;
            }
            else if (model.AvailableSignatureOptions.Count > 0)
            {
                // If AvailableSignatureOptions is empty and the old option is absent, the
                // selection is left unchanged.
                model.SelectedSignatureOption = model.AvailableSignatureOptions[0];
            }
        }

        public static void AnonymizeAll(Collection<AddresseeModel> addressees)
        {
            // One generator serves the whole batch, so each addressee continues the same random
            // sequence.
            Random rng = new Random();

            foreach (AddresseeModel addressee in addressees)
            {
                Anonymize(addressee, rng);
            }
        }
    }
}
