/*
 * Defines the connector's exception types, each taking an ErrorContext that it hands to
 * ConnectorBaseException. TorderelApiException can carry an API Error, and when it does, it builds
 * its message from that error. NotFoundByTorderelException only forwards to the API exception's
 * constructors, so it builds its message the same way.
 */
using DE.Zalritec.Torderel.TorderelLib.Model;
using System;
using System.Linq;
using DE.Zalritec.Torderel.CommonLib;

namespace DE.Zalritec.Torderel.TorderelLib.Exceptions
{
    public class TorderelException : ConnectorBaseException
    {
        public TorderelException(ErrorContext ctx) : base(ctx)
        {

        }

        public TorderelException(string message, ErrorContext ctx) : base(message, ctx)
        {

        }

        public TorderelException(string message, Exception innerException, ErrorContext ctx) : base(message, innerException, ctx)
        {

        }
    }

    public class TorderelApiException : TorderelException
    {
        public Error TorderelError { get; set; }

        /// <summary>
        /// When TorderelError is set, Message ignores any text passed to a constructor; the error
        /// description comes first and each remaining text follows on its own line.
        /// </summary>
        public override string Message
        {
            get
            {
                if (TorderelError == null)
                    return base.Message;

                // Additional texts equal to ErrorDescription are dropped and a null list becomes
                // empty; e.g. description "X" with additional "X" and "Y" gives "X\r\nY", and with
                // none the result is "X\r\n".
                var additionalInfos = TorderelError.AdditionalMessages?.Select(am => am.Description).Where(text => text != TorderelError.ErrorDescription).ToArray() ?? new string[0];

                return TorderelError.ErrorDescription + "\r\n" + string.Join("\r\n", additionalInfos);
            }
        }

        public TorderelApiException(ErrorContext ctx) : base(ctx)
        {

        }

        /// <summary>
        /// Only this constructor fills TorderelError; the others leave it null until the setter is
        /// used, so Message falls back to the base message.
        /// </summary>
        public TorderelApiException(Error error, ErrorContext ctx) : base(ctx)
        {
            TorderelError = error;
        }

        public TorderelApiException(string message, ErrorContext ctx) : base(message, ctx)
        {

        }

        public TorderelApiException(string message, Exception innerException, ErrorContext ctx) : base(message, innerException, ctx)
        {

        }
    }

    /// <summary>
    /// Derives from the API exception so handlers for TorderelApiException also catch not-found cases.
    /// </summary>
    public class NotFoundByTorderelException : TorderelApiException
    {
        public NotFoundByTorderelException(ErrorContext ctx) : base(ctx)
        {

        }

        public NotFoundByTorderelException(Error error, ErrorContext ctx) : base(error, ctx)
        {

        }

        public NotFoundByTorderelException(string message, ErrorContext ctx) : base(message, ctx)
        {

        }

        public NotFoundByTorderelException(string message, Exception innerException, ErrorContext ctx) : base(message, innerException, ctx)
        {

        }
    }
}
