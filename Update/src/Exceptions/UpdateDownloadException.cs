/*
 * Wraps each UpdateDownloader failure, whether a transport error, a non-success status or an
 * exception while requesting.
 */
using System;

namespace Update.Exceptions
{
    public class UpdateDownloadException : UpdateException
    {
        public UpdateDownloadException(string message) : base(message)
        {
        }

        public UpdateDownloadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
