/*
 * Validation rule that passes a value only when the static IsValidEmail accepts it. Addresses that
 * parse but fail the host or user checks are logged as a warning.
 */
using log4net;
using System;
using System.Globalization;
using System.Net.Mail;
using System.Windows.Controls;

namespace UIBase.Validators {

    public class MailAddressValidator : ValidationRule {
        private static readonly ILog log = LogManager.GetLogger(typeof(MailAddressValidator));

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            if (IsValidEmail((string)value)) {
                return ValidationResult.ValidResult;
            }

            return new ValidationResult(false, $"Invalid Mail address: {value}");
        }

        public static bool IsValidEmail(string email) {
            if (string.IsNullOrWhiteSpace(email)) {
                return false;
            }
            try {
                var addr = new System.Net.Mail.MailAddress(email);
                // Requires a dotted host of three or more characters, so 'x@localhost' fails.
                if (addr.Host.Length < 3 || addr.User.Length < 1 || !addr.Host.Contains(".")) {
                    log.Warn("invalid mail-address: ' " + email + "'");
                    return false;
                }
                return addr.Address == email;
            } catch {
                return false;
            }
        }
    }
}
