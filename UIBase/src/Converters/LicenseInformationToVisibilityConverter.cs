/*
 * Picks one of two configurable Visibility values from a bound LicenseInformation's IsLicensed
 * flag. Any other value, null included, throws NotSupportedException carrying the value's type
 * name. Conversion is one-way only.
 */
using DE.Zalritec.Torderel.CommonLib.Models.License;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace UIBase.Converters {

    public class LicenseInformationToVisibilityConverter : IValueConverter {

        public Visibility VisibilityForLicensed { get; set; } = Visibility.Collapsed;
        /// <summary>
        /// Left unset, this is Visible, the zero value of Visibility, so by default unlicensed
        /// shows and licensed collapses.
        /// </summary>
        public Visibility VisibilityForUnlicensed { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is LicenseInformation info) {
                if (info.IsLicensed)
                    return VisibilityForLicensed;
                else
                    return VisibilityForUnlicensed;
            } else {
                throw new NotSupportedException(value?.GetType().ToString());
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
