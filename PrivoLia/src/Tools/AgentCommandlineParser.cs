/*
 * Reads the agent's command-line arguments once, in the constructor, and sets Mode, IsValid,
 * Message and, for document updates, WorkflowId and TokenId. Exactly two arguments are expected
 * and only the second is inspected; it is tested against a keyword, URL-style strings and slash
 * switches in order, and the first match wins. None of the properties change after construction.
 */
using DE.Zalritec.Torderel.CommonLib;
using log4net;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace PrivoLia.Tools
{
    public class AgentCommandlineParser
    {
        private readonly static ILog log = LogManager.GetLogger(typeof(AgentCommandlineParser));

        /// <summary>
        /// Stays UNKNOWN, the enum default, whenever parsing fails.
        /// </summary>
        public AgentCommandlineMode Mode { get; private set; }

        public enum AgentCommandlineMode
        {
            UNKNOWN, CONFIGURATION, UPDATE, STARTUP, SHOW_UPDATE_DIALOG, RESTART, SHUTDOWN
        };

        /// <summary>
        /// commandline parameters
        /// </summary>
        public string[] Arguments { get; private set; }

        /// <summary>
        /// is parameters set valid is valid?
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Only the invalid, configuration and startup paths overwrite this, so the other valid
        /// modes keep "Not initialized".
        /// </summary>
        public string Message { get; private set; } = "Not initialized";

        public string WorkflowId { get; private set; }

        public string TokenId { get; private set; }

        private const string KEYWORD_CONFIGURATION = "/config";

        public AgentCommandlineParser(string[] args)
        {
            // A null array becomes empty, which then fails the two-argument check.
            Arguments = args ?? new string[] { };
            log.Debug($"AgentCommandlineParser({string.Join(", ", Arguments)})");

            // Arguments[0] is never examined; any other count, including zero, ends parsing as
            // invalid.
            if (Arguments.Length != 2)
            {
                log.Warn($"Unsupported commandline call: {string.Join(", ", Arguments)}");
                IsValid = false;
                Message = "Unsupported amount of parameters";
                return;
            }

            // check for configuration call
            if (Arguments[1].Equals(KEYWORD_CONFIGURATION, StringComparison.InvariantCultureIgnoreCase))
            {
                // Reached by a case-insensitive match, so "/CONFIG" also selects this mode; every
                // later check is case-sensitive.
                Mode = AgentCommandlineMode.CONFIGURATION;
                Message = "Configuration";
                IsValid = true;
                return;
            }

            // check for startup call - this is invoked by the url handler on windows
            if (Arguments[1].StartsWith("fp-sign-agent:start"))
            {
                log.Debug("Startup via URL requested - nothing to do");
                Mode = AgentCommandlineMode.STARTUP;
                Message = "Startup";
                IsValid = true;
                return;
            }

            // check for show update question - this is invoked by the url handler on windows
            if (Arguments[1].Equals("fp-sign-agent:update-list"))
            {
                // This exact test must stay before the prefix test below, because that prefix also
                // matches this string and would treat it as a document update.
                log.Info("update dialog notification received...");
                Mode = AgentCommandlineMode.SHOW_UPDATE_DIALOG;
                IsValid = true;
                return;
            }

            // check for a document update request
            if (Arguments[1].StartsWith("fp-sign-agent:update"))
            {
                Uri url = new Uri(Arguments[1]);
                Mode = AgentCommandlineMode.UPDATE;
                // Values are URL-decoded; a query of "?workflowId=42&tokenId=abc" gives WorkflowId
                // "42" and TokenId "abc", and a missing key leaves the property null.
                NameValueCollection query = HttpUtility.ParseQueryString(url.Query);
                WorkflowId = query["workflowId"];
                TokenId = query["tokenId"];
                IsValid = true;
                return;
            }

            // shutdown signal
            if (Arguments[1].Equals("/shutdown"))
            {
                log.Info("Shutdown notification received...");
                Mode = AgentCommandlineMode.SHUTDOWN;
                IsValid = true;
                return;
            }
            
            // restart signal
            if (Arguments[1].Equals("/restart"))
            {
                log.Info("restart notification received...");
                Mode = AgentCommandlineMode.RESTART;
                IsValid = true;
                return;
            }

            // An unmatched second argument is rejected with the same message as a wrong count.
            log.Warn($"Unsupported commandline call: {string.Join(", ", Arguments)}");
            IsValid = false;
            Message = "Unsupported amount of parameters";
        }
    }
}
