/*
 * Window that displays a ProcessingState and has a button that closes it. When none is set, the
 * dependency property supplies the shared ProcessingState.Instance as its default.
 */
using DE.Zalritec.Torderel.ConnectorUI.Model;
using System.Windows;

namespace DE.Zalritec.Torderel.ConnectorUI.Windows
{
    public partial class ProcessWindow : Window
    {
        /// <summary>
        /// The metadata default is one object shared by every ProcessWindow that does not set its
        /// own state.
        /// </summary>
        public static readonly DependencyProperty ProcessingStateProperty = DependencyProperty.Register(nameof(ProcessingState), typeof(ProcessingState), typeof(ProcessWindow),
            new PropertyMetadata(ProcessingState.Instance)
        );
        public ProcessingState ProcessingState { get => (ProcessingState)GetValue(ProcessingStateProperty); set => SetValue(ProcessingStateProperty, value); }
        public ProcessWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
