/*
 * Maps a bound ErrorContext to a WPF Visibility for XAML bindings. IGNORE gives Collapsed, and so
 * does any value that is not an ErrorContext, null included. Every other ErrorContext gives
 * Visible, and Adjust then swaps the result when Invert is set. Conversion is one-way, since
 * ConvertBack throws.
 */
using DE.Zalritec.Torderel.CommonLib;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace UIBase.Converters {

    public class ErrorContextToVisibilityConverter : IValueConverter {

        public bool Invert { get; set; } = false;


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is ErrorContext context) {
                if (context == ErrorContext.IGNORE)
                    return Adjust(Visibility.Collapsed);
                return Adjust(Visibility.Visible);
            } else {
                return Adjust(Visibility.Collapsed);
            }
        }

        /// <summary>
        /// With Invert set, Hidden would also become Visible, but Convert only ever passes Visible
        /// or Collapsed here.
        /// </summary>
        private Visibility Adjust(Visibility visibility) {
            if (Invert) {
                if (visibility == Visibility.Visible)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            } else
                return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
