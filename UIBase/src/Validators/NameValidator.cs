/*
 * Accepts a string only if its length is between MIN_LENGTH and MAX_LENGTH inclusive, returning
 * German error messages otherwise.
 */
using System.Globalization;
using System.Windows.Controls;

namespace UIBase.Validators {

    public class NameValidator : ValidationRule {

        private const int MIN_LENGTH = 2;
        private const int MAX_LENGTH = 100;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            string? str = value as string;
            // Null or non-string values fail with the same too-short message as short input.
            if (str is null) return new ValidationResult(false, "Der eingegebene Wert ist zu kurz. Mindestlänge: " + MIN_LENGTH + " Zeichen");
            int len = str.Length;
            // Length counts UTF-16 code units, so 2 to 100 inclusive passes.
            if (len < MIN_LENGTH) return new ValidationResult(false, "Der eingegebene Wert ist zu kurz. Mindestlänge: " + MIN_LENGTH + " Zeichen");
            if (len > MAX_LENGTH) return new ValidationResult(false, "Der eingegebene Wert ist zu lang. Maximallänge: " + MAX_LENGTH + " Zeichen");

            return ValidationResult.ValidResult;
        }
    }

}
