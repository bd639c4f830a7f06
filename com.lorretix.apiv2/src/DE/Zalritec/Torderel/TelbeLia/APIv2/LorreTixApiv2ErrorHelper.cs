using System;
using com.lorretix.apiv2.Models;
using DE.Zalritec.Torderel.CommonLib;
using DE.Zalritec.Torderel.TelbeLia.Exceptions;
using Newtonsoft.Json;
using RestSharp;

namespace DE.Zalritec.Torderel.TelbeLia.APIv2
{
    /// <summary>
    /// Reads API v2 answers: the error model of a failed call, and the check every call makes
    /// before it reads the body.
    /// </summary>
    public static class LorreTixApiv2ErrorHelper
    {
        /// <summary>
        /// The error model in the body, or null when the body is empty, not JSON or carries neither
        /// an error code nor a message. Never throws.
        /// </summary>
        public static ErrorModel TryParse(RestResponse response)
        {
            if (string.IsNullOrWhiteSpace(response?.Content))
            {
                return null;
            }
            try
            {
                var error = JsonConvert.DeserializeObject<ErrorModel>(response.Content);
                return string.IsNullOrEmpty(error?.Context) && string.IsNullOrEmpty(error?.Message) ? null : error;
            }
            catch (Exception)
            {
                // A successful answer may well be an array or another shape.
                return null;
            }
        }

        /// <summary>
        /// Throws unless the call completed with a 2xx status: LorreTixApiv2ErrorModelException
        /// when the body carries an error model, otherwise LorreTixApiv2Exception with the
        /// transport error or the HTTP status.
        /// </summary>
        public static void Validate(RestResponse response)
        {
            if (response.IsSuccessful)
            {
                return;
            }
            var error = TryParse(response);
            if (error != null)
            {
                throw new LorreTixApiv2ErrorModelException(error, response.ResponseStatus, response.StatusCode, ErrorContext.LORRETIX_GENERIC_ERROR);
            }
            var message = response.StatusCode == 0
                ? "Keine Verbindung zum Dienst: " + response.ErrorMessage
                : "Anfrage an " + response.ResponseUri + " fehlgeschlagen: " + (int)response.StatusCode + " " + response.StatusDescription;
            throw new LorreTixApiv2Exception(message, response.ErrorException, ErrorContext.LORRETIX_GENERIC_ERROR);
        }

        /// <summary>
        /// The body read as T (Newtonsoft, like the other answers of API v2).
        /// </summary>
        public static T Deserialize<T>(this RestResponse response)
        {
            return JsonConvert.DeserializeObject<T>(response.Content);
        }
    }
}
