using System.Runtime.CompilerServices;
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
        private static bool? choice;
        private static bool? repairChoice;

        /// <summary>
        /// Synchronized locks on the type, so concurrent callers wait for the first answer instead
        /// of each opening their own box.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool ConvertFormQuery()
        {
            if (!choice.HasValue)
            {
                // The box is shown through the application dispatcher so callers on worker threads
                // still get a UI-thread dialog; any answer other than Yes counts as No.
                MessageBoxResult result = Application.Current.Dispatcher.Invoke(() =>
                    MessageBox.Show("Sollen bei der Konvertierung PDF-Formulare erstellt werden?\r\n\r\nDie Einstellungen zu dieser Funktion können im Konfigurationsdialog vorgenommen werden.",
                        "Konvertierung von Dokumenten mit Formularen",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question));

                choice = result == MessageBoxResult.Yes;
            }

            return choice.Value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool RepairDocumentQuery()
        {
            if (!repairChoice.HasValue)
            {
                MessageBoxResult result = Application.Current.Dispatcher.Invoke(() =>
                    MessageBox.Show("Es wurde mindestens ein Dokument mit einer bekannten Inkompatibilität erkannt. Soll versucht werden, diese zu beheben?",
                        "Inkompatibles Dokument",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question));

                repairChoice = result == MessageBoxResult.Yes;
            }

            return repairChoice.Value;
        }
    }
}
