using TorderelConnectorService.Model;
using System.Windows;

namespace DE.Zalritec.Torderel.ConnectorUI.Windows
{
    /// <summary>
    /// Renames the document folder (WorkflowData.SelectedFilename) that a group workflow creates;
    /// the name is written only on OK.
    /// </summary>
    public partial class DocumentGroupRenameDialog : Window
    {
        public DocumentGroupRenameModel Model => DataContext as DocumentGroupRenameModel;

        public DocumentGroupRenameDialog()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Model.WorkflowData.SelectedFilename = Model.SelectedFilename;
            DialogResult = true;
        }
    }

    /// <summary>
    /// The filename checks of DocumentRenameModel, for the folder name of a WorkflowData.
    /// </summary>
    public class DocumentGroupRenameModel : DocumentRenameModel
    {
        private WorkflowData workflowData;

        public WorkflowData WorkflowData
        {
            get => workflowData;
            set
            {
                workflowData = value;
                SelectedFilename = value.SelectedFilename;
            }
        }
    }
}
