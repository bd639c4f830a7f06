/*
 * Signs a user in to API v2 and keeps the session alive. The username and password are posted to
 * /auth, and the bearer and refresh tokens are stored on the connection factory so later clients
 * carry them. GET /auth then yields the tenant and rights, and GET /user yields the profile with
 * its TOS and privacy flags. The outcome is published to CurrentContext and PropertyChanged.
 * ReAuthenticate logs in again with the password kept in memory once the bearer token is within
 * ten minutes of expiry.
 */
using AdysTech.CredentialManager;
using com.lorretix.apiv2.Auth.Models;
using TorderelConnectorService;
using TorderelConnectorService.Login;
using TorderelConnectorService.Model;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.TelbeLia.APIv2;
using DE.Zalritec.Torderel.TelbeLia.Api_v20;
using DE.Zalritec.Torderel.TelbeLia.Api_v20.Models;
using DE.Zalritec.Torderel.TelbeLia.Exceptions;
using log4net;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Policy;

namespace DE.Zalritec.Torderel.TorderelConnectorService
{
    public class LoginService : INotifyPropertyChanged, License.Service.ILicenseAuthenticationProvider
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LoginService));
        /// <summary>
        /// The lock guards TryLogin() and ReAuthenticate(), but TryLogin(username, password) does
        /// not take it when called directly.
        /// </summary>
        private readonly object lockHelper = new object();
        private readonly ICredentialProvider credentialProvider;
        /// <summary>
        /// Selects the right that TryLogin demands: WorkflowCreator requires CreateScenario, and
        /// any other value requires TorderelConnector.
        /// </summary>
        public LoginScope LoginScope { get; set; }

        public int? TenantId
        {
            get { return tenantId; }
        }

        public string Username { get; set; }
        public string DefaultUsername { get; set; }
        public LorreTixConnectionFactoryV2 ConnectionFactoryV2 { get; private set; }
        /// <summary>
        /// The plaintext password is held in memory only so ReAuthenticate can log in again without
        /// asking the credential provider.
        /// </summary>
        private string password;
        private int? tenantId;
        private int? userId;

        public LoginService(SettingsModel settings, ICredentialProvider credentialProvider)
        {
            ConnectionFactoryV2 = LorreTixConnectionFactoryV2.GetInstance(settings);
            DefaultUsername = settings.DefaultLogin;
            this.credentialProvider = credentialProvider;
        }
        /// <summary>
        /// Uses the given factory instead of LorreTixConnectionFactoryV2.GetInstance, so all tokens
        /// are written to that instance.
        /// </summary>
        public LoginService(SettingsModel settings, LorreTixConnectionFactoryV2 connectionFactoryV2,  ICredentialProvider credentialProvider)
        {
            ConnectionFactoryV2 = connectionFactoryV2;
            DefaultUsername = settings.DefaultLogin;
            this.credentialProvider = credentialProvider;
        }

        /// <summary>
        /// Gets whether user is currently logged in
        /// </summary>
        public bool IsLoginSuccessful
        {
            // Login state comes only from the factory's bearer token, so anything that calls
            // ResetAuthData on that factory also makes this false.
            get { return !string.IsNullOrEmpty(ConnectionFactoryV2?.BearerToken); }
        }

        public bool HasSavedCredentials
        {
            // Exceptions from the credential provider are logged and reported as "no saved
            // credentials" rather than passed on.
            get { try{ return credentialProvider.HasSavedCredentials; }catch(Exception e) {  log.Warn("Error loading saved credentials: "+e.Message,e); return false; } 
                
            }
        }

        [Obsolete("unused")]
        public string SavedUsername
        {
            get { try { return credentialProvider.GetCredentials()?.UserName; } catch (Exception e) { log.Warn("Error loading saved credentials: " + e.Message, e); return null; } 
                
            }
        }

        [Obsolete("unused")]
        public string SavedPassword
        {
            get { try { return credentialProvider.GetCredentials()?.Password; } catch (Exception e) { log.Warn("Error loading saved credentials: " + e.Message, e); return null; }
                
            }
        }

        /// <summary>
        /// Attempts to login using saved credentials
        /// </summary>
        /// <returns>Result of the login attempt</returns>
        public LoginResult TryLogin()
        {
            lock (lockHelper)
            {
                // Username and password are overwritten even when the stored entry is incomplete,
                // so a missing entry also clears the in-memory copies.
                var credentials = credentialProvider.GetCredentials();

                Username = credentials?.UserName;
                password = credentials?.Password;

                if (credentials is null || 
                    string.IsNullOrEmpty(credentials.UserName) || 
                    string.IsNullOrEmpty(credentials.Password))
                {
                    log.Debug("No credentials present");
                    // InvalidCredentials stays false because missing credentials are not wrong
                    // credentials, so there is nothing for callers to delete.
                    return new LoginResult { LoginSuccess = false, InvalidCredentials = false};
                }

                return TryLogin(credentials.UserName, credentials.Password);
            }
        }

        /// <summary>
        /// Attempts to refresh authentication values if necessary
        /// </summary>
        /// <returns>
        /// True if either no reauthentication is required or reauthentication is successful, otherwise false
        /// </returns>
        public LoginResult ReAuthenticate()
        {
            lock (lockHelper)
            {
                log.Debug("ReAuthenticate()");
                // Requires an earlier successful login or TryLogin() to have filled Username and
                // password.
                if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(password))
                {
                    log.Warn("No credentials found");
                    return new LoginResult { LoginSuccess = false, Message = "Es wurden keine Zugangsdaten gefunden" };
                }

                if (!ReAuthenticationRequired(ConnectionFactoryV2))
                {
                    log.Debug("No new authentication required");
                    return new LoginResult { LoginSuccess = true, InvalidCredentials = false };
                }

                // TryLogin calls Logout first, which nulls both fields, and on failure leaves them
                // null; restoring them lets the next ReAuthenticate retry with the same
                // credentials.
                var backupUsername = Username;
                var backupPassword = password;
                var result = TryLogin(Username, password);
                if (string.IsNullOrEmpty(Username))
                {
                    Username = backupUsername;
                }

                if (string.IsNullOrEmpty(password))
                {
                    password = backupPassword;
                }

                return result;
            }
        }

        /// <summary>
        ///     Logs user in
        /// </summary>
        /// <param name="username">User's email</param>
        /// <param name="password">User's plaintext password</param>
        /// <returns></returns>
        public LoginResult TryLogin(string username, string password)
        {
            // Logout clears old tokens, identities and CurrentContext first, so a failed attempt
            // never leaves the previous session active.
            Logout();

            try
            {
                log.Debug("Authenticating for API 2.0");

                var tokenResponse = LoginAndExtractToken(ConnectionFactoryV2.GetAuthRestClient(), username, password);
                // The "Bearer " prefix is added here because the factory sends BearerToken
                // verbatim as the Authorization header.
                if (!string.IsNullOrEmpty(tokenResponse.BearerToken))
                {
                    ConnectionFactoryV2.BearerToken = $"Bearer {tokenResponse.BearerToken}";
                }

                //DateTime is supposed to be local but API timestamps are UTC
                ConnectionFactoryV2.BearerTokenExpiry = tokenResponse.BearerExpiry?.ToUniversalTime();

                ConnectionFactoryV2.RefreshToken = tokenResponse.RefreshToken;
                ConnectionFactoryV2.RefreshTokenExpiry = tokenResponse.RefreshExpiry?.ToUniversalTime();

                // This client already carries the new bearer token. Its GET /auth answer supplies
                // the tenant list, and the first tenant's id is stored on the factory as text (42
                // becomes "42") so later clients send it as the tenant header.
                var token = GetAuthInformation(ConnectionFactoryV2.GetRestClient());
                tenantId = DetermineTenantId(token);
                ConnectionFactoryV2.TenantId = tenantId.ToString();

                var userModel = GetUserProfileInformation(ConnectionFactoryV2.GetUserRestClient());
                
                userId = userModel?.Id;

                // A missing TOS or privacy agreement becomes a LorreTixLoginException. The catch
                // below turns it into a failed result that is not marked as invalid credentials.
                var loginErrorMaybe = CheckForError(userModel);
                if (loginErrorMaybe != null)
                {
                    throw new LorreTixLoginException(loginErrorMaybe.Value);
                }

                log.Debug("Checking user rights");
                // Single throws when no tenant, or more than one tenant, has the chosen id; the
                // catch then reports a failed login.
                var account = token.Tenants.Where(t => t.Id == tenantId).Single();
                // Rights are matched as strings against the description text of the enum values.
                var hasWorkflowCreatorRight = account.Rights.Contains(((com.lorretix.apiv2.Auth.Models.Right.CreateScenario)).GetDescription());
                log.Debug("isWorkflowCreator: " + hasWorkflowCreatorRight);
                bool isTechnicalUser = account.Rights.Contains(((com.lorretix.apiv2.Auth.Models.Right.TorderelConnector)).GetDescription());
                log.Debug("isTechnicalUser: " + isTechnicalUser);

                if (this.LoginScope == LoginScope.WorkflowCreator)
                {
                    if (!hasWorkflowCreatorRight)
                    {
                        log.Warn("WorkflowCreator right missing");
                        throw new LorreTixLicensingException($"Ihrem Benutzerkonto wurde die Rolle 'WorkflowCreator' nicht zugewiesen.");
                    }
                } else
                {
                    if (!isTechnicalUser)
                    {
                        log.Warn("TechnicalUser right missing");
                        throw new LorreTixLicensingException($"Ihrem Benutzerkonto wurde die Rolle 'TechnicalUser' nicht zugewiesen.");
                    }
                }

                // Username and password are stored only after all checks pass, so a failure leaves
                // them null.
                Username = username;
                this.password = password;

                return new LoginResult { LoginSuccess = true };
            }
            catch (Exception e)
            {
                log.Warn("Login failed: " + e.Message,e);
                // Every failure, including missing rights, wipes the factory's tokens, so
                // IsLoginSuccessful is false afterwards.
                ConnectionFactoryV2.ResetAuthData();
                tenantId = userId = null;
                    
                // Only a refused sign-in (401) means the credentials themselves are wrong; the
                // callers then delete the saved ones.
                var invalidCredentials = (e as LorreTixApiv2ErrorModelException)?.StatusCode == HttpStatusCode.Unauthorized;
                return new LoginResult { LoginSuccess = false, InvalidCredentials = invalidCredentials, Message= e?.Message ?? "Fehler bei der Anmeldung", Exception = e };
            }
            finally
            {
                // Runs on success and on failure alike, so CurrentContext and bound views always
                // reflect the latest attempt; after a failure Username and the tenant are null.
                CurrentContext.Username = Username;
                CurrentContext.TenantId = tenantId?.ToString();
                CurrentContext.TenantIdInt = tenantId;
                CurrentContext.UserIdInt = userId;
                OnPropertyChanged(nameof(IsLoginSuccessful));
                OnPropertyChanged(nameof(Username));
            };
        }

        private int? DetermineUserId(Token authToken)
        {
            if (authToken?.Tenants?.Any() == true)
            {
                return authToken?.Tenants[0]?.Account?.Id;
            }
            return null;
        }

        /// <summary>
        /// Returns true if any factory lacks a bearer token or expiry, or if its expiry minus ten
        /// minutes is before now. Example: expiry 12:05 UTC and now 11:56 gives 11:55 &lt; 11:56,
        /// so it returns true. An empty list returns false.
        /// </summary>
        private bool ReAuthenticationRequired(params LorreTixConnectionFactory[] connectionFactories)
        {
            bool reAuthenticationRequired = false;
            int bufferTimeMinutes = 10;
            // Compared in UTC because TryLogin stores the expiries with ToUniversalTime.
            DateTime now = DateTime.Now.ToUniversalTime(); //bearerTokenExpiry is utc

            foreach (var cf in connectionFactories)
            {
                reAuthenticationRequired |= cf.BearerToken == null;
                reAuthenticationRequired |= cf.BearerTokenExpiry == null;
                log.Debug("cf.BearerTokenExpiry: " + cf.BearerTokenExpiry);
                if (cf.BearerTokenExpiry != null && ((DateTime)cf.BearerTokenExpiry).AddMinutes(-bufferTimeMinutes) >= now)
                {
                    // This factory's token is still valid beyond the buffer; the flags set just
                    // above can still force a true result.
                    continue;
                }
                log.Debug("Bearer token expired");
                reAuthenticationRequired = true;
                break;
            }
            return reAuthenticationRequired;
        }


        /// <summary>
        /// Same as ReAuthenticate but keeps only the success flag, dropping the message and
        /// exception.
        /// </summary>
        public bool TryReAuthenticate()
        {
            return ReAuthenticate().LoginSuccess;
        }

        /// <summary>
        /// TOS is checked before privacy, so when both are missing only AgreeTosRequired is
        /// returned. A null userModel or Profile throws instead.
        /// </summary>
        public LoginError? CheckForError(UserAPIModel userModel)
        {
            var profile = userModel.Profile;
            if (!profile.HasAgreedTos)
            {
                log.Warn("Login failed: TOS agreement missing");
                return LoginError.AgreeTosRequired;
            }
            if (!profile.HasAgreedPrivacy)
            {
                log.Warn("Login failed: privacy agreement missing");
                return LoginError.AgreePrivacyRequired;
            }

            return null;
        }

        /// <summary>
        /// Clears only in-memory and factory state; saved credentials stay, and no PropertyChanged
        /// is raised here.
        /// </summary>
        public void Logout()
        {
            Username = null;
            password = null;
            tenantId = null;
            userId = null;

            CurrentContext.Username = null;
            CurrentContext.TenantId = null;
            CurrentContext.TenantIdInt = null;
            CurrentContext.UserIdInt = null;

            ConnectionFactoryV2.ResetAuthData();
        }

        public void LogoutAndDeleteCredentials()
        {
            Logout();
            try
            {
                // Removal is attempted only when an entry exists, and provider errors are logged
                // rather than thrown, so the notifications below always run.
                if (credentialProvider.GetCredentials() != null)
                {
                    credentialProvider.RemoveCredentials();
                }
            }
            catch (Exception e)
            {
                log.Warn("Error removing credentials: " + e.Message, e);
            }
            OnPropertyChanged(nameof(HasSavedCredentials));
            OnPropertyChanged(nameof(SavedUsername));
            OnPropertyChanged(nameof(SavedPassword));
            OnPropertyChanged(nameof(IsLoginSuccessful));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Saves without logging in; a failure to save is only logged, so callers get no signal of
        /// it.
        /// </summary>
        public void SaveCredentials(string username, string password)
        {
            try
            {
                credentialProvider.SaveCredentials(new NetworkCredential(username, password));
            }
            catch (Exception e)
            {
                log.Warn("Error saving credentials: " + e.Message, e);
            }
            OnPropertyChanged(nameof(HasSavedCredentials));
            OnPropertyChanged(nameof(SavedUsername));
        }

        /// <summary>
        /// Always takes the first tenant; an empty list throws, which TryLogin's catch turns into a
        /// failed result.
        /// </summary>
        private int DetermineTenantId(Token token)
        {
            return token.Tenants[0].Id;
        }

        /// <summary>
        /// Extract information for current user
        /// </summary>
        private UserAPIModel GetUserProfileInformation(RestClient client)
        {
            // The relative path resolves against the client's base URL.
            var request = new RestRequest("/user");
            log.Debug(client.BuildUri(request));
            var response = client.Execute<object>(request);
            LorreTixApiv2ErrorHelper.Validate(response);
            // The body is deserialized with Newtonsoft into the concrete model; the object type
            // argument to Execute plays no part in the result.
            return JsonConvert.DeserializeObject<UserAPIModel>(response.Content);
        }

        /// <summary>
        /// Extract information for current user
        /// </summary>
        private Token GetAuthInformation(RestClient authClient)
        {
            var request = new RestRequest("/auth");
            var response = authClient.Execute<object>(request);
            LorreTixApiv2ErrorHelper.Validate(response);
            return JsonConvert.DeserializeObject<Token>(response.Content);
        }

        /// <summary>
        /// Sends POST /auth with the JSON body {"username": ..., "password": ...}; the property
        /// names of the anonymous object become the JSON field names.
        /// </summary>
        private LoginResponse LoginAndExtractToken(RestClient authClient, string username, string password)
        {
            var request = new RestRequest("/auth", Method.Post);

            var login = new
            {
                username,
                password
            };

            request.AddJsonBody(login);

            var response = authClient.Execute<object>(request);
            LorreTixApiv2ErrorHelper.Validate(response);

            return JsonConvert.DeserializeObject<LoginResponse>(response.Content);
        }

    }
}
