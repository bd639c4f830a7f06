/*
 * Carries an API v2 ErrorModel together with the RestSharp response status and the HTTP status
 * code. It builds its Message from that model: a translated context if one is available, otherwise
 * the raw context, message and correlation token, followed by any property violations. The nested
 * converter exception wraps one of these under the signing conversion context.
 */
using System.Net;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.TelbeLia.Error;
using RestSharp;

namespace DE.Zalritec.Torderel.TelbeLia.Exceptions;

public class LorreTixApiv2ErrorModelException : LorreTixException
{
    public com.lorretix.apiv2.Models.ErrorModel Error { get; private set; }

    public ResponseStatus ResponseStatus { get; private set; }
    public HttpStatusCode StatusCode { get; private set; }

    public override string Message
    {
        get
        {
            // Without an error model there is nothing to format, so the text held by the base
            // exception is used.
            if (this.Error == null)
            {
                return base.Message;
            }

            // A null or empty translation falls through to the raw fallback text below.
            var message = LorreTixErrorCodeTranslator.Translate(this.Error?.Context);
            if (string.IsNullOrEmpty(message))
            {
                // Example: Context "C1", Message "bad" and CorrelationToken "t9" give "C1: bad
                // (t9)".
                message = this.Error.Context + ": " + this.Error.Message + " (" + this.Error.CorrelationToken + ")";
            }

            if (this.Error?.Violations != null && this.Error.Violations.Count > 0)
            {
                foreach (var vio in this.Error.Violations)
                {
                    // Each violation appends " | Property-Message", so two violations give "base |
                    // p1-m1 | p2-m2".
                    message = message + " | " + vio.Property + "-" + vio.Message;
                }
            }

            return message;
        }
    }

    public LorreTixApiv2ErrorModelException(com.lorretix.apiv2.Models.ErrorModel error, ResponseStatus responseStatus,
        HttpStatusCode statusCode, ErrorContext ctx) : base(ctx)
    {
        this.Error = error;
        this.ResponseStatus = responseStatus;
        this.StatusCode = statusCode;
    }

    public class LorreTixConverterException : LorreTixException
    {
        /// <summary>
        /// Expects exc.Error to be set. It keeps exc as the inner exception and always uses
        /// FP_SIGN_CONVERT_ERROR, whatever context exc carried.
        /// </summary>
        public LorreTixConverterException(LorreTixApiv2ErrorModelException exc) : base(
            "Konvertierungsfehler: " + exc.Error.Message,
            exc, ErrorContext.FP_SIGN_CONVERT_ERROR)
        {
        }
    }
}
