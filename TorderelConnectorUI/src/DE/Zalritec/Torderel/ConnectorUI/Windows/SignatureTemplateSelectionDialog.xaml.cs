/*
 * Dialog window whose code-behind only loads its XAML-defined content.
 */
using System.Windows;

namespace DE.Zalritec.Torderel.ConnectorUI.Windows
{
    public partial class SignatureTemplateSelectionDialog : Window
    {
        public SignatureTemplateSelectionDialog()
        {
            InitializeComponent();
        }
    }
}
