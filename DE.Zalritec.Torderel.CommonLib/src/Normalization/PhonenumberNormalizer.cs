/*
 * Converts phone numbers to E.164 form with libphonenumber, treating numbers without a country
 * code as German. It then rejects results that fail a country-code and length check. The list
 * overload normalizes each entry and drops those that come back null or empty, so invalid numbers
 * vanish apart from a logged warning.
 */
using PhoneNumbers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DE.Zalritec.Torderel.CommonLib.Normalization {
    public static class PhonenumberNormalizer {

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(PhonenumberNormalizer));
        private const String PhoneNumberLocalization = "DE";

        /// <summary>
        /// Requires a leading + or 00, then a country code from the alternation, then 6 to 20
        /// digits, and nothing else.
        /// </summary>
        private const String PHONE_NUMBER_PATTERN = @"^((\+){1}|(00){1})(9[976]\d|8[987530]\d|6[987]\d|5[90]\d|42\d|3[875]\d|2[98654321]\d|9[8543210]|8[6421]|6[6543210]|5[87654321]|4[987654310]|3[9643210]|2[70]|7|1)\d{6,20}$";

        public static List<String> Normalize(List<String> list) {
            return list.Select((entry) => {
                return Normalize(entry);
            }).Where((entry) => {
                return !String.IsNullOrEmpty(entry);
            }).ToList();
        }

        public static String Normalize(String phoneNumber) {
            //Could be null
            if (String.IsNullOrEmpty(phoneNumber)) {
                return null;
            }

            
            String normalizedPhoneNumber = null;
            try {
                PhoneNumberUtil phoneUtil = PhoneNumberUtil.GetInstance();
                // Parse throws on text it cannot read as a number. The catch turns that into a
                // null result with a warning instead of an exception.
                PhoneNumbers.PhoneNumber number = phoneUtil.Parse(phoneNumber, PhoneNumberLocalization);
                normalizedPhoneNumber = phoneUtil.Format(number, PhoneNumberFormat.E164);
            } catch (Exception e) {
                log.Warn("Invalid phone number: '" + phoneNumber + "': " + e.Message);
                log.Debug(e.Message, e);
            }

            if(normalizedPhoneNumber == null) {
                return normalizedPhoneNumber;
            }

            normalizedPhoneNumber = normalizedPhoneNumber?.Trim()
                .Replace(" ", "");

            // For example, "0711 123456" with region DE formats to "+49711123456". Here "49"
            // matches a country code and the nine remaining digits satisfy the 6-to-20 rule.
            if (!Regex.Match(normalizedPhoneNumber, PHONE_NUMBER_PATTERN).Success) {
                log.Warn("Invalid phone number: " + phoneNumber + "(" + normalizedPhoneNumber + ")");
                return null;
            }
            return normalizedPhoneNumber;
        }
    }
}
