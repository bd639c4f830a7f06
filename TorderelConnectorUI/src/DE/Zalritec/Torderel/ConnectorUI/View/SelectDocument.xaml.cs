/*
 * Code-behind for a document list control that passes mouse events on to helpers and reorders
 * documents by drag and drop. Mouse-wheel events go to ScrollViewerHelper, and mouse moves go to
 * the view model held in DataContext when it is a WorkflowWizardViewModel. A drop moves the
 * dragged document within the list's ObservableCollection. It then asks WPF to re-check commands
 * and refreshes the list's view.
 */
using DE.Zalritec.Torderel.CommonUI.Utils;
using DE.Zalritec.Torderel.ConnectorUI.ViewModel;
using TorderelConnectorService.Model;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DE.Zalritec.Torderel.ConnectorUI.View
{

    public partial class SelectDocument : UserControl
    {
        private readonly System.Threading.CancellationTokenSource _cts = new System.Threading.CancellationTokenSource();
        public SelectDocument()
        {
            InitializeComponent();
        }

        private void torderelDocStruct_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewerHelper.HandlePreviewMouseWheel(sender, e);  
        }
        private void LorreTixFolderListView_MouseMove(object sender, MouseEventArgs e)
        {
            (DataContext as WorkflowWizardViewModel)?.LorreTixFolderListView_MouseMove((FrameworkElement)sender, e);
        }

        /// <summary>
        /// The view model's drag carries the row's document; dropping it on another row moves it
        /// to that row's place in the folder order.
        /// </summary>
        private void ListView_Drop(object sender, DragEventArgs e)
        {
            var docs = ((ListView)sender).ItemsSource as ObservableCollection<DocumentInfoViewModel>;
            // The move only happens when three things hold: the list is bound to an
            // ObservableCollection, the drag data is a DocumentInfoViewModel, and the element
            // under the drop point has a DocumentInfoViewModel as its DataContext.
            if (docs != null && e.Data.GetData(DataFormats.Serializable) is DocumentInfoViewModel dropped
                && (e.OriginalSource as FrameworkElement)?.DataContext is DocumentInfoViewModel target)
            {
                // Move takes the item out and puts it back at the target's index, so the target
                // shifts aside. For example, dropping index 1 onto index 4 leaves the dragged
                // document at 4, and the old items 2 to 4 move up to 1 to 3.
                docs.Move(docs.IndexOf(dropped), docs.IndexOf(target));
            }
            // Runs even when nothing moved, so bound commands re-check CanExecute against the
            // current order.
            CommandManager.InvalidateRequerySuggested();
            // Refreshes the default view of the list's collection.
            System.Windows.Data.CollectionViewSource.GetDefaultView(((ListView)sender).ItemsSource).Refresh();
        }
    }
}
