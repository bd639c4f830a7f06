/*
 * Converts between a List<string> and one comma-separated string for text editing. Convert joins
 * with ", ", while ConvertBack splits on commas or semicolons, trims each part and drops empty
 * ones, so "a; b,,c" becomes [a, b, c].
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace UIBase.Converters {

    public class ListToStringConverter : IValueConverter {
        private const string JoinChars = ", ";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Values that are not a List<string>, such as string arrays, give null rather than
            // text.
            List<string>? strings = value as List<string>;
            if (strings != null) {
                return string.Join(JoinChars, strings);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            string? str = value as string;
            if (str == null)
                return null;
            return
            str.Split(',', ';')
                .Select(item => item.Trim())
                .Where(item => !string.IsNullOrEmpty(item))
                .ToList();
        }
    }
}
