/*
 * Thrown by UpdateParser when signature data is missing, cannot be checked, or matches none of the
 * configured public keys.
 */
using System;

namespace Update.Exceptions
{
    public class UpdateIntegrityException : UpdateException
    {
        public UpdateIntegrityException(string message) : base(message)
        {
        }

        public UpdateIntegrityException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
