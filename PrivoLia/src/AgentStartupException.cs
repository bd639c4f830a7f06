/*
 * Exception that carries a message, and optionally an inner cause, for failures while the agent
 * starts up.
 */
using System;

namespace PrivoLia
{
    public class AgentStartupException : Exception
    {
        public AgentStartupException(string message) : base(message)
        {
        }

        public AgentStartupException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
