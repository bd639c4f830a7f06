using System.Windows;

namespace DE.Zalritec.Torderel.ConnectorUI.Windows
{
    /// <summary>
    /// Interaction logic for WorkflowWizardWindow.xaml
    /// </summary>
    public partial class WorkflowWizardWindow : Window
    {
        /// <summary>
        /// The two wizard pages (documents, recipients), switched by the view model's WizardPageIndex.
        /// </summary>
        public WorkflowWizardWindow()
        {
            InitializeComponent();
        }
    }
}
