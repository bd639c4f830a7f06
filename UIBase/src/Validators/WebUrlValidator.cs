/*
 * Rejects null, non-string values and strings that Tools.IsValidWebUrl refuses, all with the same
 * German message. The URL rules themselves live in that helper.
 */
using DE.Zalritec.Torderel.CommonLib;
using System.Globalization;
using System.Windows.Controls;

namespace UIBase.Validators {

    public class WebUrlValidator : ValidationRule {

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            string? str = value as string;
            if (str is null) return new ValidationResult(false, "Ungültige Adresse");
            if (!Tools.IsValidWebUrl(str)) return new ValidationResult(false, "Ungültige Adresse");
            return ValidationResult.ValidResult;
        }
    }
}
