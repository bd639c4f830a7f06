/*
 * Checks bound text length against MinLength..MaxLength inclusive (2 to 15 by default). AllowEmpty
 * lets an empty string pass before the minimum is checked.
 */
using System.Globalization;
using System.Windows.Controls;

namespace UIBase.Validators {
    public class StringLengthValidator : ValidationRule {

        public bool AllowEmpty { get; set; }

        public int MinLength { get; set; } = 2;
        public int MaxLength { get; set; } = 15;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            string? str = value as string;
            // Null or non-string values fail regardless of AllowEmpty.
            if (str is null)
                return new ValidationResult(false, "no data");
            if (str.Length == 0) {
                if (AllowEmpty) {
                    return new ValidationResult(true, "");
                } else {
                    return new ValidationResult(false, "Too short");
                }
            }
            // With AllowEmpty set, '' passes yet 'a' still fails under the default MinLength of 2.
            if (str.Length < MinLength)
                return new ValidationResult(false, "Too short");
            if (str.Length > MaxLength)
                return new ValidationResult(false, "Too long");
            return new ValidationResult(true, "");
        }
    }
}
