using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace DE.Zalritec.Torderel.CommonUI
{
    /// <summary>
    /// Each question is asked at most once per process; the first answer is cached in a static
    /// field and returned on every later call.
    /// </summary>
    public static class UserDialogHelper
    {
        private static bool? convertFormChoice;
        private static bool? repairChoice;

        /// <summary>
        /// The cached answer is checked and the box shown on the UI thread, so callers queued
        /// behind the first get its answer instead of each opening their own box, and no lock is
        /// held while a worker waits for the UI thread (which may itself be asking).
        /// </summary>
        public static bool ConvertFormQuery()
        {
            // The box is shown through the application dispatcher so callers on worker threads
            // still get a UI-thread dialog; any answer other than Yes counts as No.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                if (!convertFormChoice.HasValue)
                {
                    MessageBoxResult result = MessageBox.Show("Sollen bei der Konvertierung PDF-Formulare erstellt werden?\r\n\r\nDie Einstellungen zu dieser Funktion können im Konfigurationsdialog vorgenommen werden.",
                        "Konvertierung von Dokumenten mit Formularen",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);

                    convertFormChoice = result == MessageBoxResult.Yes;
                }

                return convertFormChoice.Value;
            });
        }

        public static bool RepairDocumentQuery()
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                if (!repairChoice.HasValue)
                {
                    MessageBoxResult result = MessageBox.Show("Es wurde mindestens ein Dokument mit einer bekannten Inkompatibilität erkannt. Soll versucht werden, diese zu beheben?",
                        "Inkompatibles Dokument",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);

                    repairChoice = result == MessageBoxResult.Yes;
                }

                return repairChoice.Value;
            });
        }
    }
}
