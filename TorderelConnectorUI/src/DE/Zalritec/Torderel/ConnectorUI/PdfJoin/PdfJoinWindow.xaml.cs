using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using DE.Zalritec.Torderel.CommonUI.Utils;

namespace DE.Zalritec.Torderel.ConnectorUI.PdfJoin

{
    public class PdfDocument
    {
        public string FileName { get; set; }
        public BitmapImage Preview { get; set; }
    }

    public class PdfJoinViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<PdfDocument> _documents = new();
        public ObservableCollection<PdfDocument> Documents
        {
            get => _documents;
            set
            {
                _documents = value;
                OnPropertyChanged(nameof(Documents));  // Notify that the Documents property has changed
            }
        }

        // ICommand for handling item dropped event
        public ICommand ItemDroppedCommand { get; }

        public PdfJoinViewModel()
        {
            ItemDroppedCommand = new CommandHandler<ItemDroppedEventArgs>(OnItemDropped, null);
        }

        // This will be called when an item is dropped
        private void OnItemDropped(ItemDroppedEventArgs args)
        {
            int oldIndex = Documents.IndexOf(args.DroppedData);
            int newIndex = Documents.IndexOf(args.TargetData);

            if (oldIndex != newIndex)
            {
                // Perform the actual reordering logic here
                Documents.Move(oldIndex, newIndex);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    // Define event args to be passed when an item is dropped
    public class ItemDroppedEventArgs
    {
        public PdfDocument DroppedData { get; set; }
        public PdfDocument TargetData { get; set; }
    }

    public partial class PdfJoinWindow : Window
    {
        public PdfJoinWindow()
        {
            InitializeComponent();
        }

        // Drag start (move the item being dragged)
        private void DocumentListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var listView = sender as ListView;
            if (listView != null)
            {
                var item = GetNearestContainer(e.OriginalSource as UIElement);
                if (item == null)
                    return;

                DragDrop.DoDragDrop(listView, item.DataContext, DragDropEffects.Move);
            }
        }

        // Drop event (handle the drop and reorder items)
        private void DocumentListView_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(PdfDocument)))
            {
                var droppedData = e.Data.GetData(typeof(PdfDocument)) as PdfDocument;
                // The target is found by walking up from the element that was hit. A drop outside
                // any item does nothing.
                var targetItem = GetNearestContainer(e.OriginalSource as UIElement);
                if (targetItem == null)
                    return;

                var targetData = targetItem.DataContext as PdfDocument;

                // Create the event args and pass them to the ViewModel via the Command
                var viewModel = this.DataContext as PdfJoinViewModel;
                if (viewModel != null)
                {
                    var args = new ItemDroppedEventArgs
                    {
                        DroppedData = droppedData,
                        TargetData = targetData
                    };
                    viewModel.ItemDroppedCommand.Execute(args);  // Trigger the command with arguments
                }
            }
        }

        // Helper method to get the nearest item container
        private ListViewItem GetNearestContainer(UIElement element)
        {
            // Climbs the visual tree until a ListViewItem is found, or returns null at the root.
            while (element != null && !(element is ListViewItem))
            {
                element = VisualTreeHelper.GetParent(element) as UIElement;
            }
            return element as ListViewItem;
        }
    }
}
