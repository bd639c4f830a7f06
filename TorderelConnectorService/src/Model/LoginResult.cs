using System;

namespace TorderelConnectorService.Model
{
    /// <summary>
    /// Json object returned by the server as a result of a login operation
    /// </summary>
    public class LoginResult
    {
        /// <summary>
        /// Gets or sets a value indicating if the authentication process was successful or not
        /// </summary>
        public bool LoginSuccess { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the given credentials were valid or not. This is an optional property.
        /// Defalt will be false
        /// </summary>
        public bool InvalidCredentials { get; set; }

        /// <summary>
        /// Gets or sets the message contained in the login result
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="Exception"/> that caused the login operation to fail if any
        /// </summary>
        public Exception Exception { get; set; }
    }
}
