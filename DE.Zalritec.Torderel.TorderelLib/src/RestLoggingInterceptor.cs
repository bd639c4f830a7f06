/*
 * Logs each outgoing RestSharp request at debug level, masking credential headers first, and then
 * lets the request proceed unchanged.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using RestSharp.Interceptors;

namespace DE.Zalritec.Torderel.TorderelLib
{
    public class RestLoggingInterceptor : Interceptor
    {
        private static readonly ILog log = LogManager.GetLogger("Torderel.Request");

        public override ValueTask BeforeHttpRequest(HttpRequestMessage requestMessage, CancellationToken cancellationToken)
        {
            if (log.IsDebugEnabled)
            {
                try
                {
                    var message = requestMessage.ToString();
                    // Because . stops at a line break, only the rest of the Authorization header
                    // line is masked, and the match ignores case.
                    message = Regex.Replace(message, @"Authorization: .*", "Authorization: xxxxxx", RegexOptions.IgnoreCase);
                    message = Regex.Replace(message, @"Password: .*", "Password: xxxxxx", RegexOptions.IgnoreCase);

                    log.Debug(message);
                }
                catch (Exception e)
                {
                    // A logging failure only produces a warning, so it never blocks the request.
                    log.Warn(e);
                }
            }
            return base.BeforeHttpRequest(requestMessage, cancellationToken);
        }
    }
}
