/*
 * Thrown by UpdateParser when the downloaded update list is null or empty, as an UpdateException
 * subtype.
 */
using System;

namespace Update.Exceptions
{
    public class UpdateAccessException : UpdateException
    {
        public UpdateAccessException(string message) : base(message)
        {
        }

        public UpdateAccessException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
