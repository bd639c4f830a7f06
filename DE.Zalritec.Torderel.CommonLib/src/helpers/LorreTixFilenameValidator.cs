/*
 * Checks a proposed file name and returns a German reason when it is rejected, or null when it is
 * accepted.
 */
using System.Text.RegularExpressions;

namespace DE.Zalritec.Torderel.CommonLib.helpers {
    public static class LorreTixFilenameValidator {
        /// <summary>
        /// Rejects backslash, slash, colon, double quote, asterisk, question mark, angle brackets
        /// and pipe anywhere in the name.
        /// </summary>
        private static readonly Regex regex = new Regex(@"^[^\\\/:\""*?<>|]+$");

        public static bool IsValid(string input) {
            return Validate(input) == null;
        }

        //Returns null if input is valid, otherwise the reason for why it is invalid
        public static string Validate(string input) {
            if(input == null) {
                return "Dateiname darf nicht leer sein";
            }
            // Lengths 5 through 190 pass, so "a.pdf" with 5 characters is the shortest name
            // accepted.
            if (input.Length < 5) {
                return "Dateiname muss länger als " + (5-1) +" Zeichen sein";
            }

            if(input.Length > 190) {
                return "Dateiname muss kürzer als " + 190 + " Zeichen sein";
            }
			if (!regex.IsMatch(input)) {
                return "Dateiname enthält ungültige Zeichen";
            }
            return null;
        }
    }
}
