using System;
using System.Net.Http;
using System.Net.Sockets;

namespace DE.Zalritec.Torderel.CommonLib.helpers
{
    /// <summary>
    /// Helpers for presenting exceptions with their real cause.
    /// </summary>
    public static class ExceptionTools
    {

        /// <summary>
        /// Supply an exception. It will then check if the exception is of a specific type and apply according inner-exception-unwrapping.
        /// E.g. .Net wraps exceptions of type SocketException into HttpRequestExceptions, which is bad. This method unpacks those exceptions, if it is nessesary.
        /// </summary>
        /// <param name="exc"></param>
        /// <returns></returns>
        public static Exception Unwrap(Exception exc)
        {
            {
                HttpRequestException httpEx = exc as HttpRequestException;
                if (httpEx != null)
                {
                    // Only one level is unwrapped; an HttpRequestException without an inner
                    // exception is returned unchanged.
                    return httpEx.InnerException ?? exc;
                }
            }
            return exc;
        }
    }
}
