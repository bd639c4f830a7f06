/*
 * A login dialog. LoginWindow fills a LoginModel from the LoginService (current, saved or default
 * username, saved password, whether credentials are saved) and binds a LoginViewModel as its
 * DataContext. Every LoginModel property change re-queries CanLogin, which enables login only when
 * no attempt is running and the trimmed username and password each have at least six characters.
 * DoLogin calls the service on a worker task, writes the result or error into the model, saves
 * credentials if requested, and closes the window on success. After the window closes, the opener
 * reads LoginModel to see IsCanceled and LoginResult.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DE.Zalritec.Torderel.CommonUI.Utils;
using DE.Zalritec.Torderel.TorderelConnectorService;
using log4net;

namespace DE.Zalritec.Torderel.CommonUI.Windows
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Lets the opener read the outcome (LoginResult, IsCanceled) after the window has closed.
        /// </summary>
        public LoginModel LoginModel
        {
            get
            {
                return loginViewModel.LoginModel;
            }
        }

        private readonly LoginService loginService;
        private readonly LoginViewModel loginViewModel;
        private static readonly ILog log = LogManager.GetLogger(typeof(LoginWindow));

        /// <summary>
        /// A non-null errorMessage is placed in ErrorMessage before the window is shown.
        /// </summary>
        public LoginWindow(LoginService loginService, string errorMessage = null)
        {
            InitializeComponent();

            this.loginService = loginService;

            loginViewModel = new LoginViewModel(loginService);
            DataContext = loginViewModel;

            // The first non-null value wins: the session username, then the saved one, then the
            // default; an empty string counts as a value.
            LoginModel.Username = loginService.Username ?? loginService.SavedUsername ?? loginService.DefaultUsername;
            LoginModel.Password = loginService.SavedPassword;
            // PasswordBox cannot be bound, so the password is copied in here and back on change.
            txtPassword.Password = LoginModel.Password ?? "";
            // The checkbox starts ticked only when saved credentials exist, so leaving it ticked
            // saves them again after a successful login.
            LoginModel.RememberLogin = loginService.HasSavedCredentials;
            LoginModel.ErrorMessage = errorMessage;
        }

        private void TxtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Each keystroke updates the model, which raises PropertyChanged and so re-queries
            // CanLogin.
            LoginModel.Password = txtPassword.Password;
        }

        /// <summary>
        /// Requires both Username and Password to be non-null; values that are only whitespace
        /// count as empty.
        /// </summary>
        private bool ValidateFields()
        {
            bool isUsernameOk = !string.IsNullOrEmpty(LoginModel.Username.Trim());
            bool isPasswordOk = !string.IsNullOrEmpty(LoginModel.Password.Trim());
            return isUsernameOk && isPasswordOk;
        }
    }

    public class LoginViewModel : INotifyPropertyChanged
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(LoginViewModel));

        /// <summary>
        /// LoginCommand is the only command whose CanExecute is raised again, both on model changes
        /// and after each attempt ends.
        /// </summary>
        public ExecuteChangedCommandHandler<LoginWindow> LoginCommand { get; set; }
        public CommandHandler<LoginWindow> CancelCommand { get; set; }
        public ICommand SettingsCommand { get; set; }
        public LoginModel LoginModel { get; } = new LoginModel();
        private readonly LoginService loginService;

        public LoginViewModel(LoginService loginService)
        {
            this.loginService = loginService;

            LoginCommand = new ExecuteChangedCommandHandler<LoginWindow>(DoLogin, CanLogin);
            CancelCommand = new CommandHandler<LoginWindow>(DoCancel, (w) => true);
            SettingsCommand = new ExecuteChangedCommandHandler(DoSettings, null);

            LoginModel.PropertyChanged += LoginModel_PropertyChanged;
        }

        /// <summary>
        /// This handler runs for any model property, including IsBusy and ErrorMessage when they
        /// are set from the login task.
        /// </summary>
        private void LoginModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LoginCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// IsCanceled is set before the window closes, so code waiting on the window sees the
        /// cancellation.
        /// </summary>
        private void DoCancel(LoginWindow window)
        {
            LoginModel.IsCanceled = true;
            log.Debug("Login aborted");
            Application.Current.Dispatcher.Invoke(() => { window.Close(); });

            Application.Current.Shutdown();
            Application.Current.Dispatcher.Invoke(Application.Current.Shutdown);
        }

        /// <summary>
        /// Opening the settings dialog is left to whatever handler is attached to
        /// OpenSettingsDialogCallback; with none attached, nothing happens.
        /// </summary>
        private void DoSettings()
        {
            LoginModel.InvokeOpenSettingsDialogCallback();
        }

        /// <summary>
        /// IsBusy is set on the calling thread before the task starts, so CanLogin already returns
        /// false and a second click cannot start a second attempt.
        /// </summary>
        private void DoLogin(LoginWindow window)
        {
            LoginModel.IsBusy = true;
            Task.Run(() =>
            {
                try
                {
                    // Values are trimmed here and again when saved, so spaces around what the user
                    // typed never reach the service.
                    LoginModel.LoginResult = loginService.TryLogin(LoginModel.Username.Trim(), LoginModel.Password.Trim());
                    if (LoginModel.LoginResult.LoginSuccess)
                    {
                        log.Info("Authentication with FP Sign as " + LoginModel.Username + " was successful");
                        if (LoginModel.RememberLogin)
                        {
                            loginService.SaveCredentials(LoginModel.Username.Trim(), LoginModel.Password.Trim());
                        }

                        // The task runs off the UI thread, so the window has to be closed through
                        // the dispatcher.
                        Application.Current.Dispatcher.Invoke(() => { window.Close(); });
                    }
                    else
                    {
                        // For example, a result message of "X" gives "Anmeldung fehlgeschlagen:
                        // X"; a blank message leaves only the prefix.
                        LoginModel.ErrorMessage = "Anmeldung fehlgeschlagen";
                        if (!string.IsNullOrWhiteSpace(LoginModel.LoginResult.Message))
                        {
                            LoginModel.ErrorMessage = "Anmeldung fehlgeschlagen: "
                                                      + LoginModel.LoginResult.Message;
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Warn("Login failed: " + e.Message, e);
                    // Any exception from the login or from saving credentials is shown to the user
                    // with its raw message.
                    LoginModel.ErrorMessage = e.Message;
                }
                finally
                {
                    // Runs after success, failure or an exception alike, so the login button is
                    // always re-enabled.
                    LoginModel.IsBusy = false;
                    LoginCommand.RaiseCanExecuteChanged();
                }
            });
        }

        /// <summary>
        /// The window argument is not used. Example: a username of "  abc  " trims to 3 characters
        /// and returns false; "abcdef" with the password "secret1" returns true if no attempt is
        /// running.
        /// </summary>
        private bool CanLogin(LoginWindow window)
        {
            if (LoginModel.IsBusy)
                return false;

            if (string.IsNullOrEmpty(LoginModel.Username?.Trim()))
                return false;

            if (string.IsNullOrEmpty(LoginModel.Password?.Trim()))
                return false;

            // Null values have already returned above, so Trim cannot meet null here.
            if (LoginModel.Username.Trim().Length < 6)
                return false;

            if (LoginModel.Password.Trim().Length < 6)
                return false;

            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class LoginModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The settings button calls this event; OpenSettingsDialogCallbackRegistered reports
        /// whether any handler is attached.
        /// </summary>
        public event System.Action OpenSettingsDialogCallback;
        internal void InvokeOpenSettingsDialogCallback() => OpenSettingsDialogCallback?.Invoke();
        public bool OpenSettingsDialogCallbackRegistered
        {
            get { return OpenSettingsDialogCallback != null; }
        }

        private string username;
        public string Username
        {
            get { return username; }
            set { username = value; OnPropertyChanged(); }
        }

        private string password;
        public string Password
        {
            get { return password; }
            set { password = value; OnPropertyChanged(); }
        }

        private bool showSettings;
        public bool ShowSettings
        {
            get { return showSettings; }
            set { showSettings = value; OnPropertyChanged(); }
        }

        private bool rememberLogin;
        public bool RememberLogin
        {
            get { return rememberLogin; }
            set { rememberLogin = value; OnPropertyChanged(); }
        }

        private string errorMessage;
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; OnPropertyChanged(); }
        }

        private bool isCanceled;
        public bool IsCanceled
        {
            get { return isCanceled; }
            set { isCanceled = value; OnPropertyChanged(); }
        }

        private bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            // IsNotBusy is computed and has no setter, so a change to IsBusy also raises the
            // notification for IsNotBusy.
            set { isBusy = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsNotBusy)); }
        }

        public bool IsNotBusy => !isBusy;

        /// <summary>
        /// Set from the login task in DoLogin; it stays null until the first attempt returns.
        /// </summary>
        private global::TorderelConnectorService.Model.LoginResult loginResult;
        public global::TorderelConnectorService.Model.LoginResult LoginResult
        {
            get { return loginResult; }
            set { loginResult = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
