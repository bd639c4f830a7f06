/*
 * Turns a RestSharp response into either a normal return or a TorderelAgentApiException. A
 * response that did not complete at the transport level fails with the transport error's message,
 * or a fixed fallback, followed by any body. Completed responses are judged by HTTP status. 401,
 * 403 and 404 get fixed German messages, other codes outside 200–299 carry the status and body,
 * and 2xx returns normally.
 */
using System;
using System.Net.Http;

namespace TorderelAgent.Remote.Client
{
    public static class TorderelAgentResponseValidator
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public static void Validate(RestSharp.RestResponse response)
        {
            // Status and body are logged only at debug level, and only when a body is present.
            if (log.IsDebugEnabled && response.Content != null)
            {
                log.Debug(response.StatusCode);
                log.Debug(response.Content);
            }

            Exception exception = response?.ErrorException;
            // An HttpRequestException is replaced by its inner cause when there is one, so the
            // message and wrapped exception show the underlying network error.
            if (exception is HttpRequestException hre)
            {
                log.Debug($"Unwrapping HttpRequestException {exception.Message}", exception);
                exception = hre.InnerException??exception;
            }

            if (response.ResponseStatus != RestSharp.ResponseStatus.Completed)
            {
                // The body, if any, goes on its own line after the message; a missing body adds
                // nothing.
                var content = response?.Content;
                if (content != null)
                {
                    content = "\r\n" + content;
                }
                else
                {
                    content = "";
                }

                // Each transport status has its own fallback text, used when no exception exists.
                // A timeout without ErrorException yields "Communication timeout" followed by the
                // body.
                switch (response.ResponseStatus)
                {
                    case RestSharp.ResponseStatus.Aborted:
                        throw new TorderelAgentApiException((exception?.Message ?? "Communication aborted") + content, exception);
                    case RestSharp.ResponseStatus.Error:
                        throw new TorderelAgentApiException((exception?.Message ?? "Communication error") + content, exception);
                    case RestSharp.ResponseStatus.TimedOut:
                        throw new TorderelAgentApiException((exception?.Message ?? "Communication timeout") + content, exception);
                    case RestSharp.ResponseStatus.None:
                        throw new TorderelAgentApiException((exception?.Message ?? "Communication unfinished") + content, exception);
                }
            }
            else
            {
                switch ((int)response.StatusCode)
                {
                    // These three messages leave out the body.
                    case 401:
                        throw new TorderelAgentApiException("HTTP " + (int)response.StatusCode + ": Authentifizierung fehlgeschlagen", exception);
                    case 403:
                        throw new TorderelAgentApiException("HTTP " + (int)response.StatusCode + ": Zugriff verweigert", exception);
                    case 404:
                        throw new TorderelAgentApiException("HTTP " + (int)response.StatusCode + ": Nicht gefunden", exception);
                    default:
                        // A 500 with the body boom throws "InternalServerError: boom", since the
                        // status prints as its enum name.
                        if ((int)response.StatusCode < 200 || (int)response.StatusCode >= 300)
                        {
                            log.Debug($"Response was not successful: {response.StatusCode}");

                            try
                            {
                                log.Warn(response.StatusCode);
                                log.Warn(response.Content ?? "NULL");
                                if (response.Content != null)
                                {
                                    log.Warn($"{response.Content}");
                                    throw new TorderelAgentApiException($"{response.StatusCode}: {response.Content}");
                                }
                                else
                                {
                                    log.Warn("empty response");
                                    throw new TorderelAgentApiException($"{response.StatusCode}");
                                }
                            }
                            catch (TorderelAgentApiException)
                            {
                                // Rethrown so the exceptions built above are not swallowed by the
                                // general catch; the generic failure below is reached only if
                                // something else in the try block throws.
                                throw;
                            }
                            catch (Exception exc)
                            {
                                log.Debug($"Could not extract torderel error: {exc.Message}");
                            }

                            throw new TorderelAgentApiException("API call failed with status " + response.StatusDescription, exception);
                        }
                        // Any 2xx, such as a 204 with no body, passes without error.
                        break;
                }
            }
        }
    }
}
