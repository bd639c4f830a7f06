using System.Windows;

namespace DE.Zalritec.Torderel.ConnectorUI.Windows
{
    /// <summary>
    /// Lets the user pick or type the filename a document gets in the signing service; the name is
    /// written to the document only on OK.
    /// </summary>
    public partial class DocumentInfoRenameDialog : Window
    {
        public DocumentRenameModel Model => DataContext as DocumentRenameModel;

        public DocumentInfoRenameDialog()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Model.DocumentInfo.SelectedFilename = Model.SelectedFilename;
            DialogResult = true;
        }
    }
}
