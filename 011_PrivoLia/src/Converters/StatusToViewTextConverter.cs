using System;
using System.Collections.Generic;
using DE.Zalritec.Torderel.Storage.Models;
using System.Windows.Data;

namespace PrivoLia.Converters
{
    public class StatusToViewTextConverter : IValueConverter
    {
        /// <summary>
        /// Status texts are fixed German strings and do not follow the resource culture.
        /// </summary>
        private readonly Dictionary<DocumentState, string> _statusDict = new Dictionary<DocumentState, string>
        {
            { DocumentState.DOC_UNKNOWN, "Unbekanntes Dokument" },
            { DocumentState.SENT, "Gesendet" },
            { DocumentState.WAITING, "Wartet auf Abschluss" },
            { DocumentState.FINISHED_DOWNLOAD_ERROR, "Nachbearbeitung" },
            { DocumentState.FINISHED, "Abgeschlossen" },
            { DocumentState.ERROR, "Fehler" },
            { DocumentState.CANCELED, "Abgebrochen" },
            { DocumentState.INITIAL, "Nicht gestartet" },
            { DocumentState.FILE_MODIFIED_IN_DMS, "Das Dokument wurde im DMS geändert" },
            { DocumentState.FILE_LOCKED, "Das Dokument ist ausgecheckt" },
            { DocumentState.FILE_NOT_FOUND, "Das Dokument wurde im DMS nicht gefunden" },
            { DocumentState.FILE_READ_ONLY, "Das Dokument ist schreibgeschützt" },
            { DocumentState.ABORTED_AFTER_ERROR, "Abbruch nach Fehler" },
            { DocumentState.DECLINED, "Abgelehnt" },
            { DocumentState.CANCELED_AFTER_REMIND, "Abgebrochen nach Erinnerung" },
        };

        /// <summary>
        /// Any value that is not a DocumentState, including null, returns an empty string instead
        /// of throwing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DocumentState)
            {
                DocumentState state = (DocumentState)value;
                return Convert(state);
            }

            return "";
        }


        /// <summary>
        /// A state with no entry, or with an empty text, falls back to its enum name; for example,
        /// a state added later without a text shows its identifier.
        /// </summary>
        public string Convert(DocumentState state)
        {
            if (_statusDict.TryGetValue(state, out string text) && !string.IsNullOrEmpty(text))
            {
                return text;
            }

            return state.ToString();
        }

        /// <summary>
        /// The binding is one-way only, so any two-way binding throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
