/*
 * Debug start window where the user picks a JSON file and a start mode. Its choices live in a
 * DebugSettings object that is also the window's DataContext. On Window_Loaded the settings are
 * read from a JSON file in the user's application data folder, and picking a file through the open
 * dialog writes them back there. Each mode button stores its DebugSelectorResult in
 * Settings.Result and closes the window, so the choice stays readable through Settings. Further
 * buttons save clipboard JSON to a file, delete the cache folders, open the database in HeidiSQL,
 * or show the database file in Explorer; the last two then shut the application down.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;


namespace DE.Zalritec.Torderel.ConnectorUI.Windows
{


    /// <summary>
    /// NONE is the zero value, so a freshly constructed DebugSettings starts with it.
    /// </summary>
    public enum DebugSelectorResult
    {
        NONE, CONFIG, SIGNATURE, WORKFLOW
    }

    public class DebugSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Relative path; it is resolved against the process's current directory when the open
        /// dialog turns it into a full path.
        /// </summary>
        private string directory = @"..\..\..\";
        private string jsonFile;
        private DebugSelectorResult result;

        public string Directory
        {
            get => directory;
            set
            {
                directory = value;
                OnPropertyChanged(nameof(Directory));
            }
        }
        public string JsonFile
        {
            get => jsonFile;
            set
            {
                jsonFile = value; OnPropertyChanged(nameof(JsonFile));
            }
        }

        public DebugSelectorResult Result
        {
            get => result;
            set
            {
                result = value; OnPropertyChanged(nameof(Result));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    /// <summary>
    /// Interaction logic for DebugSelector.xaml
    /// </summary>
    public partial class DebugSelector : Window
    {
        /// <summary>
        /// Settings is the DataContext itself, so assigning it rebinds the whole XAML. Reading it
        /// casts, so DataContext must be a DebugSettings or null.
        /// </summary>
        public DebugSettings Settings { get => (DebugSettings)DataContext; set => DataContext = value; }
        public DebugSelector()
        {
            InitializeComponent();
        }

        private void TryLoad()
        {
            // A default object is set first, so the window still has settings with the default
            // directory when the file is missing or cannot be deserialized.
            Settings = new DebugSettings();
            try
            {
                var bytes = File.ReadAllBytes(ConfigFile);
                // Deserialization fills the public Directory, JsonFile and Result properties from
                // the file.
                Settings = JsonSerializer.Deserialize<DebugSettings>(bytes);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        public string ConfigFile
        {
            // Resolves under the roaming application data folder, for example
            // %APPDATA%\Zalritec\Torderel-Connector\debugsettings.json.
            get => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Zalritec\Torderel-Connector\debugsettings.json");
        }

        private void TrySave()
        {
            try
            {
                // Serializes the three public properties. Any failure, such as a missing folder,
                // is only written to the console.
                File.WriteAllBytes(ConfigFile, JsonSerializer.SerializeToUtf8Bytes(Settings));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Each of the three mode buttons sets a different Result before closing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Settings.Result = DebugSelectorResult.CONFIG;
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Settings.Result = DebugSelectorResult.SIGNATURE;
            Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Settings.Result = DebugSelectorResult.WORKFLOW;
            Close();
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // Opens in the remembered directory with the last chosen file preselected. GetFullPath
            // turns the relative default into an absolute folder.
            var dialog = new OpenFileDialog
            {
                Multiselect = false,
                FileName = Settings.JsonFile,
                InitialDirectory = Path.GetFullPath(Settings.Directory),
                Filter = "TORDEREL DMS Json files|*.JSON"
            };
            if (dialog.ShowDialog() == true)
            {
                Settings.JsonFile = dialog.FileName;
                // The file's folder becomes the starting folder of both dialogs next time.
                Settings.Directory = Path.GetDirectoryName(Settings.JsonFile);
                // Persisting here lets the next TryLoad reopen with this file and folder.
                TrySave();
            }
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            var json = Clipboard.GetText();
            // Clipboard text that does not parse as JSON, including an empty clipboard, stops here
            // with a message.
            if (!IsJson(json))
            {
                MessageBox.Show("Kein Json");
                return;
            }
            var saveFileDialog = new SaveFileDialog
            {
                InitialDirectory= Settings.Directory,
                Filter = "TORDEREL DMS Json files|*.JSON"
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                Settings.JsonFile = saveFileDialog.FileName;
                Settings.Directory = Path.GetDirectoryName(Settings.JsonFile);


                // The clipboard text is written exactly as copied, not reformatted.
                File.WriteAllText(saveFileDialog.FileName, json);
            }
        }
        /// <summary>
        /// Returns true only when the whole text parses as one JSON document. The parsed document
        /// is disposed right away because only the success of the parse matters.
        /// </summary>
        private bool IsJson(string input)
        {
            try
            {
                using (var doc = JsonDocument.Parse(input))
                {
                }
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading here replaces the DataContext that was set at construction.
            TryLoad();
        }

        /// <summary>
        /// Deletes the three cache folders recursively, one after another, and skips any folder
        /// that does not exist. The first failure stops the rest and is shown in a message box.
        /// </summary>
        private void ClearCache_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string path = CommonLib.Settings.PathNames.CacheDirForSignatureOptions;
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                path = CommonLib.Settings.PathNames.CacheDirForDocs;
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                path = CommonLib.Settings.PathNames.CacheDirForEvents;
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Fehler: {ex.Message}");
            }
        }

        private void Heidi_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The database file path is put in quotes so paths with spaces stay one argument.
                string args = $"-n=10 -l=\"sqlite3.dll\" -h=\"{CommonLib.Settings.PathNames.DatabaseFile}\"";
                Process.Start(@"C:\Program Files\HeidiSQL\heidisql.exe", args);
                // Shutdown is reached only after Process.Start returns; a failed start goes to the
                // catch and the application keeps running.
                Application.Current.Shutdown(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Fehler: {ex.Message}");
            }
        }

        /// <summary>
        /// Does not delete anything itself: when the database file exists it shows it in Explorer
        /// and shuts down. When the file is missing, nothing happens.
        /// </summary>
        private void DeleteDb_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(CommonLib.Settings.PathNames.DatabaseFile))
                {
                    // Explorer's "/select," form opens the containing folder with the file
                    // highlighted.
                    string args = "/select, \"" + CommonLib.Settings.PathNames.DatabaseFile + "\"";
                    Process.Start("explorer.exe", args);
                    Application.Current.Shutdown(0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Fehler: {ex.Message}");
            }
        }
    }
}
