/*
 * Turns a DocumentState into a German display text for one-way WPF bindings. The binding entry
 * point passes only DocumentState values to the typed overload, which looks the state up in a
 * fixed table and falls back to the enum name.
 */
using System;
using System.Collections.Generic;
using DE.Zalritec.Torderel.Storage.Models;
using System.Windows.Data;

namespace PrivoLia.Converters
{
    public class StatusToViewTextConverter : IValueConverter
    {
        /// <summary>
        /// Filled once per converter instance; a state missing here, or mapped to an empty text, is
        /// shown by its enum name instead.
        /// </summary>
        private readonly Dictionary<DocumentState, string> _statusDict = new Dictionary<DocumentState, string>
        {
            { DocumentState.UnknownDocument, "Unbekanntes Dokument" },
            { DocumentState.Sending, "Gesendet" },
            { DocumentState.WaitOnCompletion, "Wartet auf Abschluss" },
            { DocumentState.ReadyForDownload, "Nachbearbeitung" },
            { DocumentState.Complete, "Abgeschlossen" },
            { DocumentState.Error, "Fehler" },
            { DocumentState.Aborted, "Abgebrochen" },
            { DocumentState.Expired, "Nicht gestartet" },
            { DocumentState.ChangedInDms, "Das Dokument wurde im DMS geändert" },
            { DocumentState.CheckedOut, "Das Dokument ist ausgecheckt" },
            { DocumentState.DeletedInDms, "Das Dokument wurde im DMS nicht gefunden" },
            { DocumentState.ReadOnly, "Das Dokument ist schreibgeschützt" },
            { DocumentState.ErrorAbort, "Abbruch nach Fehler" },
            { DocumentState.Rejected, "Abgelehnt" },
            { DocumentState.CancelledAfterRemind, "Abgebrochen nach Erinnerung" },
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-DocumentState value fails this type test and yields an empty string
            // rather than an exception.
            if (value is DocumentState)
            {
                DocumentState state = (DocumentState)value;
                return Convert(state);
            }

            return "";
        }


        public string Convert(DocumentState state)
        {
            if (_statusDict.TryGetValue(state, out string text) && !string.IsNullOrEmpty(text))
            {
                return text;
            }

            // A state without a table entry shows as its enum member name, and a numeric value
            // outside the enum shows as its number.
            return state.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter, because writing a value back ends
            // here.
            throw new NotSupportedException();
        }
    }
}
