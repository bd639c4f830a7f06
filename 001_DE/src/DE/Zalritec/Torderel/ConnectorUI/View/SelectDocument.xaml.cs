using DE.Zalritec.Torderel.CommonUI.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DE.Zalritec.Torderel.ConnectorUI.View
{

    public partial class SelectDocument : UserControl
    {
        /// <summary>
        /// Created but never cancelled or disposed in this control.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource _cts = new System.Threading.CancellationTokenSource();
        public SelectDocument()
        {
            InitializeComponent();
        }

        private void torderelDocStruct_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Passes wheel events to the helper so the tree does not swallow scrolling meant for
            // its surroundings.
            ScrollViewerHelper.HandlePreviewMouseWheel(sender, e);  
        }
        private void ListView_Drop(object sender, DragEventArgs e)
        {
            // Makes WPF query command CanExecute again, so buttons that depend on the dropped
            // items update.
            CommandManager.InvalidateRequerySuggested();
            // Refreshes the default view of the string "SelectedDocuments" itself, not of a bound
            // collection.
            System.Windows.Data.CollectionViewSource.GetDefaultView("SelectedDocuments").Refresh();
        }
    }
}
