/*
 * Shows an error message together with an ErrorContext; both are dependency properties the
 * window's XAML can bind to, and the constructor fills them from its arguments.
 */
using System.Windows;
using DE.Zalritec.Torderel.CommonLib;

namespace PrivoLia.Windows
{
    public partial class ErrorDisplayWindow : Window
    {
        /// <summary>
        /// The empty-string default means bindings see "" rather than null until a message is set.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string),
            typeof(ErrorDisplayWindow), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ErrorContextProperty =
            DependencyProperty.Register("ErrorContext", typeof(ErrorContext),
            typeof(ErrorDisplayWindow), new PropertyMetadata(ErrorContext.IGNORE));

        /// <summary>
        /// WPF bindings and styles call GetValue and SetValue directly, skipping these wrappers, so
        /// logic added here would not run for them.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return (string)GetValue(ErrorMessageProperty);
            }
            set
            {
                SetValue(ErrorMessageProperty, value);
            }

        }

        public ErrorContext ErrorContext
        {
            get
            {
                return (ErrorContext)GetValue(ErrorContextProperty);
            }
            set
            {
                SetValue(ErrorContextProperty, value);
            }

        }

        public ErrorDisplayWindow(string errorMessage, ErrorContext ctx)
        {
            InitializeComponent();
            ErrorMessage = errorMessage;
            ErrorContext = ctx;
        }
    }
}
