/*
 * Modal dialog that shows documents grouped under string keys in a tree and returns the one the
 * user picks. Selecting a DocumentInfo node sets SelectedItem, and selecting any other node clears
 * it. The button or a double-click on a selected document's text sets DialogResult to true, which
 * ends ShowDialog. The choice stays in SelectedItem.
 */
using DE.Zalritec.Torderel.TorderelLib.Models;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace DE.Zalritec.Torderel.ConnectorUI.Windows
{

    /// <summary>
    /// Interaction logic for DocumentSelectDialog.xaml
    /// </summary>
    public partial class DocumentSelectDialog : Window
    {
        public static readonly DependencyProperty DocumentDataProperty
           = DependencyProperty.Register(nameof(DocumentData), typeof(Dictionary<string, List<DocumentInfo>>), typeof(DocumentSelectDialog), new PropertyMetadata(null));

        public Dictionary<string, List<DocumentInfo>> DocumentData
        {
            get => (Dictionary<string, List<DocumentInfo>>)GetValue(DocumentDataProperty);
            set => SetValue(DocumentDataProperty, value);
        }

        public static readonly DependencyProperty SelectedItemProperty
            = DependencyProperty.Register(nameof(SelectedItem), typeof(KeyValuePair<string, DocumentInfo>?), typeof(DocumentSelectDialog), new PropertyMetadata(null));

        public KeyValuePair<string, DocumentInfo>? SelectedItem
        {
            get => (KeyValuePair<string, DocumentInfo>?)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public DocumentSelectDialog(IDictionary<string, List<DocumentInfo>> documentData)
        {
            InitializeComponent();
            // Copies the dictionary, so adding or removing keys later in the caller's dictionary
            // does not change the tree. The document lists themselves are shared.
            DocumentData = new Dictionary<string, List<DocumentInfo>>(documentData);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, even when SelectedItem
            // is null.
            DialogResult = true;
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is DocumentInfo documentInfo)
            {
                // The pair's key is the document's own Id, not the group key it was listed under.
                SelectedItem = new KeyValuePair<string, DocumentInfo>(documentInfo.Id, documentInfo);
            }
            else
            {
                // Group nodes and other non-document items clear the selection, so the
                // double-click below cannot confirm them.
                SelectedItem = null;
            }
            System.Console.WriteLine("");
        }

        private void TreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks that do not land on a TextBlock are ignored.
            if (e.OriginalSource is System.Windows.Controls.TextBlock)
            {
                if (SelectedItem != null)
                {
                    DialogResult = true;
                }
            }
        }
    }
}
