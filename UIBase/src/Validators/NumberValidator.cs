/*
 * Checks that bound text parses as a long within Min..Max inclusive (0 to 999999 by default), with
 * AllowEmpty deciding whether an empty string passes. Messages are in German.
 */
using System.Globalization;
using System.Windows.Controls;

namespace UIBase.Validators {
    public class NumberValidator : ValidationRule {

        public bool AllowEmpty { get; set; }

        public long Min { get; set; } = 0;
        public long Max { get; set; } = 999999L;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            string? str = value as string;
            // Null or non-string values always fail, even with AllowEmpty.
            if (str is null)
                return new ValidationResult(false, "Kein Wert");
            if (str.Length == 0) {
                if (AllowEmpty)
                    return new ValidationResult(true, "");
                else
                    return new ValidationResult(false, "Kein Wert");
            }
            // long.TryParse accepts surrounding whitespace and a leading sign, so ' -5' parses and
            // then fails the default Min of 0.
            if (!long.TryParse(str, out long number))
                return new ValidationResult(false, "Keine Zahl");

            if (number < Min)
                return new ValidationResult(false, "Muss >= " + Min + " sein");
            if (number > Max)
                return new ValidationResult(false, "Muss <= " + Max + " sein");
            return new ValidationResult(true, "");
        }
    }
}
