/*
 * Fetches the raw update list and its detached signature over HTTP GET, using the client from the
 * connection factory. Both methods follow the same path: build a request, execute it, reject
 * transport failures and then non-success status codes, and return the body bytes unchanged. Every
 * failure leaves the method as an UpdateDownloadException whose inner exception holds the original
 * error. The two downloads are independent, and the caller decides how to combine them.
 */
using System;
using Update.Exceptions;
using RestSharp;

namespace Update
{
    public class UpdateDownloader
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(UpdateDownloader));

        private readonly string _url;
        private readonly string _urlSignature;
        private readonly IUpdateConnectionFactory _updateConnectionFactory;

        public UpdateDownloader(string url, string urlSignature, IUpdateConnectionFactory updateConnectionFactory)
        {
            _url = url;
            _urlSignature = urlSignature;
            _updateConnectionFactory = updateConnectionFactory;
        }

        public byte[] DownloadUpdateInformation(string clientIdentifier)
        {
            log.Debug($"Downloading update from '{_url}'");
            try
            {
                var request = new RestRequest(_url, Method.Get);
                request.AddHeader("Accept", "application/json");
                
                // A null or empty identifier sends no context parameter at all.
                if (!string.IsNullOrEmpty(clientIdentifier))
                {
                    request.AddParameter("context", clientIdentifier, ParameterType.QueryString);
                }
                
                // The factory is asked for a client twice: once to log the full URI including the
                // query string, and once to send the request.
                log.Debug(_updateConnectionFactory.GetRestClient().BuildUri(request));
                var response = _updateConnectionFactory.GetRestClient().Execute(request);

                // Completed means an HTTP response arrived; connection and transport errors end up
                // here with some other ResponseStatus.
                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    log.Warn($"Request to {_url} failed: {response.ErrorMessage}", response.ErrorException);
                    if (response.Content != null)
                    {
                        log.Warn(response.Content);
                    }

                    throw new UpdateDownloadException("Update list download failed: " + response.ErrorMessage);
                }

                log.Debug($"Response: {response.StatusCode}");

                // A response can be Completed and still carry a 4xx or 5xx status, which this
                // second check rejects.
                if (!response.IsSuccessful)
                {
                    log.Warn($"Request to {_url} failed: {response.StatusCode}");
                    if (response.Content != null)
                    {
                        log.Warn(response.Content);
                    }

                    throw new UpdateDownloadException("Update list download failed: " + response.StatusCode);
                }

                // The bytes are returned undecoded, so the signature check hashes exactly what the
                // server sent.
                return response.RawBytes;
            }
            catch (Exception ex)
            {
                // This catch also receives the UpdateDownloadException thrown above, so callers
                // see that exception nested as the inner exception of a new one.
                log.Warn($"Could not download update: " + ex.Message, ex);
                throw new UpdateDownloadException("Could not download update", ex);
            }
        }

        public byte[] DownloadUpdateInformationSignature()
        {
            log.Debug($"Downloading signature from '{_urlSignature}'");
            try
            {
                var request = new RestRequest(_urlSignature, Method.Get);
                // Asks for binary data because the signature is raw bytes, and no client context
                // is sent with this request.
                request.AddHeader("Accept", "application/octet-stream");

                var response = _updateConnectionFactory.GetRestClient().Execute(request);

                if (response.ResponseStatus != ResponseStatus.Completed)
                {
                    log.Warn($"Request to {_urlSignature} failed: {response.ErrorMessage}", response.ErrorException);
                    throw new UpdateDownloadException("Update list signature download failed: " + response.ErrorMessage);
                }


                log.Debug($"Response: {response.StatusCode}");

                if (!response.IsSuccessful)
                {
                    log.Warn($"Request to {_urlSignature} failed: {response.StatusCode}");
                    if (response.Content != null)
                    {
                        log.Warn(response.Content);
                    }
                    throw new UpdateDownloadException("Update list signature download failed: " + response.StatusCode);
                }

                return response.RawBytes;
            }
            catch (Exception ex)
            {
                log.Warn($"Could not download update-signature: " + ex.Message, ex);
                throw new UpdateDownloadException("Could not download update-signature", ex);
            }
        }
    }
}
