using System;

namespace DE.Zalritec.Torderel.CommonLib
{
    /// <summary>
    /// Base of the connector's own exceptions; carries the context shown to the user.
    /// </summary>
    public class ConnectorBaseException : Exception
    {
        public ErrorContext ErrorContext { get; }

        public ConnectorBaseException(ErrorContext errorContext)
        {
            ErrorContext = errorContext;
        }

        public ConnectorBaseException(string message, ErrorContext errorContext) : base(message)
        {
            ErrorContext = errorContext;
        }

        public ConnectorBaseException(string message, Exception innerException, ErrorContext errorContext) : base(message, innerException)
        {
            ErrorContext = errorContext;
        }
    }
}
