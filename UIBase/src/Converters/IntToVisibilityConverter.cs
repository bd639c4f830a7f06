/*
 * Turns a bound int into a Visibility by comparing it with Threshold. A value strictly greater
 * yields VisibilityAboveThreshold, and anything else, including null or a non-int value, yields
 * DefaultVisibility.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace UIBase.Converters {

    public class IntToVisibilityConverter : IValueConverter {
        public Visibility DefaultVisibility { get; set; } = Visibility.Collapsed;
        public int Threshold { get; set; }
        public Visibility VisibilityAboveThreshold { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            int? val = value as int?;
            // The comparison is strict: with Threshold 0, a value of 0 gives DefaultVisibility and
            // 1 gives VisibilityAboveThreshold.
            if (val.HasValue && val.Value > Threshold) {
                return this.VisibilityAboveThreshold;
            } else {
                return this.DefaultVisibility;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
