/*
 * Turns an AddressScope value into a fixed German display label for WPF bindings. Convert returns
 * an empty string for anything that is not an AddressScope, including null, and passes real scopes
 * to the switch in ScopeToString. The conversion is one-way: ConvertBack throws
 * NotSupportedException, so a binding that uses it cannot write back.
 */
using DE.Zalritec.Torderel.TorderelLib.Models;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DE.Zalritec.Torderel.ConnectorUI.Converters
{
    public class AddressScopeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            AddressScope? scope;
            // The type test fails for null, so an unset binding value shows "" and not the
            // "Unbekannt" label.
            if (value is AddressScope)
            {
                scope = (AddressScope?)value;
            }
            else
            {
                return "";
            }
            return ScopeToString(scope);
        }

        private static object ScopeToString(AddressScope? scope)
        {
            switch (scope)
            {
                case AddressScope.CLIENT:
                    return "Mandant";
                case AddressScope.INSTITUTION:
                    return "Kanzlei - Zuständigkeit";
                case AddressScope.ORGANIZATION:
                    return "Kanzlei - Niederlassung";
                case AddressScope.ORDER_MANAGEMENT:
                    return "Auftrag - Zuständigkeit (EO comfort)";
                case AddressScope.PREDEFINED:
                    return "Vordefiniert";
                case AddressScope.LAW_FILE_INTERNAL:
                    return "Kanzlei - Akte";
                case AddressScope.LAW_FILE_PARTY:
                    return "Parteien";
                // Reached for enum values not listed above, such as an integer cast to
                // AddressScope. Convert has already filtered out null.
                default:
                    return "Unbekannt";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
