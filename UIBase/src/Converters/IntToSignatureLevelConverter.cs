using DE.Zalritec.Torderel.TelbeLia.Signature;
using System;
using System.Globalization;
using System.Windows.Data;

namespace UIBase.Converters {

    public class IntToSignatureLevelConverter : IValueConverter {

        /// <summary>
        /// Null, non-int values and ints with no SignatureOption member all fall back to Confirmation.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            int? val = value as int?;
            if (!val.HasValue)
                return SignatureOption.Confirmation;

            if (Enum.IsDefined(typeof(SignatureOption), val.Value))
                return (SignatureOption)val.Value;
            else
                return SignatureOption.Confirmation;
        }

        /// <summary>
        /// The reverse also falls back to Confirmation, so an unmatched value written back becomes the
        /// Confirmation number.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return (int)((value as SignatureOption?) ?? SignatureOption.Confirmation);
        }
    }
}
