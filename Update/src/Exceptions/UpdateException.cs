/*
 * Common base for the update exceptions, so callers can catch every update failure with one
 * handler.
 */
using System;

namespace Update.Exceptions
{
    public class UpdateException : Exception
    {
        public UpdateException(string message) : base(message)
        {
        }

        public UpdateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
