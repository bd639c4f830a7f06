using System.Windows;

namespace DE.Zalritec.Torderel.ConnectorUI.Windows
{
    /// <summary>
    /// Interaction logic for WorkflowWizardWindow.xaml
    /// </summary>
    public partial class WorkflowWizardWindow : Window
    {
        /// <summary>
        /// Shows only an empty grid.
        /// </summary>
        public WorkflowWizardWindow()
        {
            InitializeComponent();
        }
    }
}
