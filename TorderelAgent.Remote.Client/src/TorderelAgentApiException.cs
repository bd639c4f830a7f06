/*
 * Exception type that the response validator throws for failed agent service calls, optionally
 * wrapping the underlying transport error.
 */
using System;

namespace TorderelAgent.Remote.Client
{
    public class TorderelAgentApiException : Exception
    {
        public TorderelAgentApiException(string message) : base(message)
        {

        }
        public TorderelAgentApiException(string message, Exception innerException) :
            base(message, innerException)
        {

        }
    }
}
