/*
 * Turns a RestSharp response into either a normal return or a TorderelApiException that carries an
 * ErrorContext. Transport failures with no status or a successful status are classified first, by
 * ResponseStatus. After that, 401, 403 and 404 map to fixed German messages. Any other status
 * below 200 or from 300 upward is decoded from its JSON body as an Error when possible, and a 2xx
 * response returns without effect.
 */
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.TorderelLib.Exceptions;
using DE.Zalritec.Torderel.TorderelLib.Model;
using log4net;
using Newtonsoft.Json;
using RestSharp;
using System.Linq;
using System.Net.Http;

namespace DE.Zalritec.Torderel.TorderelLib
{


    public class TorderelResponseValidator
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TorderelResponseValidator));


        public static void Validate(RestResponse response)
        {
            // The header name is matched exactly and case-sensitively, and its presence decides
            // below whether a 404 becomes a NotFoundByTorderelException.
            bool requestIdPresent = response.Headers?.Where(header => header.Name == "Request-Id").Any() ?? false;

            if (log.IsDebugEnabled && response.Content != null)
            {
                log.Debug(response.StatusCode);
                log.Debug(response.Content);
            }

            // When an HttpRequestException has an inner exception, that inner one becomes the
            // cause and the source of the message.
            var exception = response?.ErrorException;
            if (exception is HttpRequestException httpRequestException)
            {
                log.Debug("Unwrapping HttpRequestException " + exception.Message, exception);
                exception = httpRequestException.InnerException ?? exception;
            }
            // RestSharp also reports error statuses (and their unreadable bodies) as not completed:
            // only a missing or successful answer counts as a communication failure here.
            if (response.ResponseStatus != ResponseStatus.Completed && (response.StatusCode == 0 || response.IsSuccessStatusCode))
            {
                // A body, when present, is appended on its own line after the error message.
                var responseBody = response?.Content;
                if (responseBody != null)
                {
                    responseBody = "\r\n" + responseBody;
                }
                else
                {
                    responseBody = "";
                }

                // When the exception has no message, a fixed text names the status; every
                // ResponseStatus other than Completed throws here.
                switch (response.ResponseStatus)
                {
                    case ResponseStatus.Aborted:
                        throw new TorderelApiException((exception?.Message ?? "Communication aborted") + responseBody, exception, ErrorContext.TORDEREL_COMMUNICATION_ERROR);
                    case ResponseStatus.Error:
                        throw new TorderelApiException((exception?.Message ?? "Communication error") + responseBody, exception, ErrorContext.TORDEREL_COMMUNICATION_ERROR);
                    case ResponseStatus.TimedOut:
                        throw new TorderelApiException((exception?.Message ?? "Communication timeout") + responseBody, exception, ErrorContext.TORDEREL_COMMUNICATION_ERROR);

                    case ResponseStatus.None:
                        throw new TorderelApiException((exception?.Message ?? "Communication unfinished") + responseBody, exception, ErrorContext.TORDEREL_COMMUNICATION_ERROR);
                }
            }

            // Both completed responses and failed ones that carry an error status arrive here; a
            // 401, for example, throws the auth error context whichever way it arrived.
            switch ((int)response.StatusCode)
            {
                case 401:
                    throw new TorderelApiException($"HTTP {(int)response.StatusCode}: Authentifizierung fehlgeschlagen", exception, ErrorContext.TORDEREL_AUTH_ERROR);
                case 403:
                    throw new TorderelApiException($"HTTP {(int)response.StatusCode}: Zugriff verweigert", exception, ErrorContext.TORDEREL_ACCESS_DENIED);
                case 404:
                    // Only a 404 with a Request-Id header raises the more specific
                    // NotFoundByTorderelException; both exceptions carry TORDEREL_NOT_FOUND.
                    if (requestIdPresent)
                    {
                        throw new NotFoundByTorderelException($"HTTP {(int)response.StatusCode}: Nicht gefunden", exception, ErrorContext.TORDEREL_NOT_FOUND);
                    }
                    throw new TorderelApiException($"HTTP {(int)response.StatusCode}: Nicht gefunden", exception, ErrorContext.TORDEREL_NOT_FOUND);
                default:
                    // Any status below 200 or from 300 upward counts as an error here, so a 302 or
                    // a status of 0 also lands in this branch, while a 204 passes.
                    if ((int)response.StatusCode < 200 || (int)response.StatusCode >= 300)
                    {
                        log.Debug("Response was not successful: " + response.StatusCode);
                        try
                        {
                            log.Warn(response.StatusCode);
                            log.Warn(response.Content ?? "NULL");

                            if (response.Content != null)
                            {
                                // The body is parsed as an Error and thrown with it; a body that
                                // is not such JSON, for example an HTML page on a 500, makes the
                                // parser throw and falls through to the generic exception below.
                                var error = JsonConvert.DeserializeObject<Error>(response.Content);
                                log.Debug(error?.ToJson());
                                throw new TorderelApiException(error, ErrorContext.TORDEREL_ERROR_BY_API);
                            }
                            else
                            {
                                log.Warn("empty response");
                                throw new TorderelApiException(ErrorContext.TORDEREL_ERROR_BY_API);
                            }
                        }
                        catch (TorderelApiException)
                        {
                            // Rethrown so the exceptions built above are not swallowed by the
                            // general catch that follows.
                            throw;
                        }
                        catch (System.Exception e)
                        {
                            log.Debug("Could not extract torderel error: " + e.Message);
                        }

                        // Reached only when the body could not be decoded; the message carries the
                        // status description, such as Internal Server Error for a 500.
                        throw new TorderelApiException("API call failed with status " + response.StatusDescription, exception, ErrorContext.TORDEREL_ERROR_BY_API);
                    }
                    break;
            }
        }
    }
}
