/*
 * Exports the given settings as a .reg file. RegistryExport builds the text from the SettingsModel
 * plus the DefaultUsername and ProxyDisabled values edited in the window. A save dialog picks the
 * destination, the file is written as UTF-16, and Explorer opens with the file selected. After an
 * export click the window closes, whether the file was saved, the dialog was cancelled or the
 * write failed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DE.Zalritec.Torderel.Configuration;
using log4net;
using MessageBox = System.Windows.MessageBox;

namespace DE.Zalritec.Torderel.CommonUI.Windows
{
    /// <summary>
    /// Interaktionslogik für RegistryExportWindow.xaml
    /// </summary>
    public partial class RegistryExportWindow : Window
    {
        /// <summary>
        /// A dependency property so the XAML can bind it; it defaults to null.
        /// </summary>
        public static readonly DependencyProperty DefaultUsernameProperty =
            DependencyProperty.Register(nameof(DefaultUsername), typeof(String), typeof(RegistryExportWindow),
                new PropertyMetadata(null));

        /// <summary>
        /// A nullable bool so null can reach the export as a third state; it defaults to false.
        /// </summary>
        public static readonly DependencyProperty ProxyDisabledProperty =
            DependencyProperty.Register(nameof(ProxyDisabled), typeof(bool?), typeof(RegistryExportWindow),
                new PropertyMetadata(false));

        public string DefaultUsername
        {
            get => (string) GetValue(DefaultUsernameProperty);
            set => SetValue(DefaultUsernameProperty, value);
        }

        public bool? ProxyDisabled
        {
            get => (bool?) GetValue(ProxyDisabledProperty);
            set => SetValue(ProxyDisabledProperty, value);
        }

        public SettingsModel registrySettings;
        private static readonly ILog log = LogManager.GetLogger(typeof(RegistryExportWindow));

        public RegistryExportWindow(SettingsModel settings)
        {
            InitializeComponent();

            registrySettings = settings;
            // DefaultUsername is filled only when the settings hold a non-empty default login;
            // otherwise it stays null.
            if (!String.IsNullOrEmpty(registrySettings.DefaultLogin))
            {
                DefaultUsername = registrySettings.DefaultLogin;
            }
        }

        public void BtnRegExport_Click(object sender, RoutedEventArgs e)
        {
            SaveRegFile();
            this.Close();
        }

        private void SaveRegFile()
        {
            // The content is built before the dialog and outside the try below, so an exception
            // here leaves the click handler before Close runs.
            var regContents = new RegistryExport().GetRegistryExport(registrySettings, DefaultUsername, ProxyDisabled);

            var saveFileDialog = new System.Windows.Forms.SaveFileDialog
            {
                Title = "Speichern der Registrierungsdatei",
                Filter = "Registrierungseinträge (*.reg) | *.reg",
                DefaultExt = "reg",
                RestoreDirectory = true,
                CheckPathExists = true,
                FileName = "FP Sign TORDEREL Connector - " + DateTime.Now.ToString("yyyy-MM-dd"),
                ShowHelp = true
            };

            try
            {
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var destPath = saveFileDialog.FileName;
                    // Encoding.Unicode writes UTF-16 little-endian with a byte order mark, the
                    // encoding Windows Registry Editor uses for its own .reg exports.
                    File.WriteAllText(destPath, regContents, Encoding.Unicode);
                    try
                    {
                        // The explorer /select argument opens the folder with the new file
                        // highlighted; a failure here is ignored because the file is already
                        // written.
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = "explorer",
                            Arguments = "/select,\"" + destPath + "\""
                        });
                    }
                    catch (Exception)
                    {
                        //ignore if we cant show the file explorer
                    }
                }
            }
            catch (Exception fileException)
            {
                // Errors from the dialog or from the write are logged and shown in a message box.
                log.Error("Save Registry File failed: " + fileException.Message + fileException);
                MessageBox.Show("Fehler beim Speichern: " + fileException.Message);
            }
        }
    }
}
