/*
 * Window for picking one placeholder name from a map of names to text positions. The constructor
 * copies the map's keys into the model's list and puts an empty "unselected" entry first. The
 * model's selection starts on that empty entry. Closing leaves the choice in
 * Model.SelectedPlaceholder.
 */
using PdfLib.data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace DE.Zalritec.Torderel.ConnectorUI.Windows
{
    /// <summary>
    /// Interaction logic for PlaceholderSelectWindow.xaml
    /// </summary>
    public partial class PlaceholderSelectWindow : Window
    {
        /// <summary>
        /// Null when DataContext is not a PlaceholderSelectWindowModel.
        /// </summary>
        public PlaceholderSelectWindowModel Model => DataContext as PlaceholderSelectWindowModel;
        public PlaceholderSelectWindow(Dictionary<string, List<TextPosition>> placeholders)
        {
            InitializeComponent();

            var list = placeholders.Select(entry => entry.Key).ToList();
            // For example, keys "A" and "B" become ["", "A", "B"], so the initial empty selection
            // matches the first entry.
            list.Insert(0, PlaceholderSelectWindowModel.UNSELECTED_VALUE);

            // Model is read right after InitializeComponent, so the DataContext must already be a
            // PlaceholderSelectWindowModel by then.
            Model.Placeholders = list;
        }

        /// <summary>
        /// Closes without a dialog result. The selection is the only output.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    public class PlaceholderSelectWindowModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Empty string marking that no placeholder was chosen; it is also the start value of every
        /// new model.
        /// </summary>
        public static string UNSELECTED_VALUE = "";
        private string selectedPlaceholder = UNSELECTED_VALUE;
        private List<string> placeholders;

        public string SelectedPlaceholder
        {
            get => selectedPlaceholder;
            set
            {
                selectedPlaceholder = value;
                OnPropertyChanged(nameof(SelectedPlaceholder));
            }
        }

        public List<string> Placeholders
        {
            get => placeholders;
            set
            {
                placeholders = value;
                OnPropertyChanged(nameof(Placeholders));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    }
}
