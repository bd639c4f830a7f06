/*
 * Turns the process arguments into a mode and, for the workflow and signature modes, a JSON file.
 * The constructor decides everything up front and records the outcome in Mode, IsValid and
 * Message. ParseCommandlineRequest is called afterwards to read the file into a
 * JsonDocumentRequest; it checks the file again and throws instead of returning a flag.
 */
using DE.Zalritec.Torderel.ConnectorUI.Model;
using log4net;
using Newtonsoft.Json;
using System;
using System.IO;

namespace DE.Zalritec.Torderel.ConnectorUI.Tools
{
    public class CommandlineParser
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CommandlineParser));

        private const string KEYWORD_WORKFLOW = "/workflow";
        private const string KEYWORD_SIGNATURE = "/signature";
        private const string KEYWORD_CONFIGURATION = "/config";

        /// <summary>
        /// UNKNOWN marks every rejected argument set, including a file that does not exist.
        /// </summary>
        public enum CommandlineMode
        {
            UNKNOWN,
            CONFIGURATION,
            SIGNATURE,
            WORKFLOW
        }

        public CommandlineMode Mode { get; private set; }
        public string[] Arguments { get; private set; }

        public FileInfo JsonFile { get; private set; }

        public bool IsValid { get; private set; }

        /// <summary>
        /// Every path through the constructor overwrites this value.
        /// </summary>
        public string Message { get; private set; } = "Not initialized";

        /// <summary>
        /// GetCommandLineArgs puts the executable path at index 0, which is why the checks below
        /// read indices 1 and 2.
        /// </summary>
        public CommandlineParser() : this(System.Environment.GetCommandLineArgs())
        {
        }

        public CommandlineParser(string[] args)
        {
            // Null is treated as an empty array, which then fails the length check with an
            // "Invalid arguments: " message.
            Arguments = (args != null) ? args : new string[] { };
            
            // Needs exactly the executable and the keyword; the case is ignored, so "/CONFIG" also
            // matches. Any extra argument makes the call invalid.
            if (Arguments.Length == 2 && 
                Arguments[1].Equals(KEYWORD_CONFIGURATION, StringComparison.InvariantCultureIgnoreCase))
            {
                Mode = CommandlineMode.CONFIGURATION;
                Message = "Configuration";
                IsValid = true;
                return;
            }
            // Workflow and signature need exactly a keyword and a path, for example "/workflow"
            // followed by a file path.
            if (Arguments.Length != 3)
            {
                Mode = CommandlineMode.UNKNOWN;
                IsValid = false;
                Message = "Invalid arguments: " + string.Join(", ", Arguments);
                return;
            }
            if (Arguments[1].Equals(KEYWORD_WORKFLOW, StringComparison.InvariantCultureIgnoreCase))
            {
                Mode = CommandlineMode.WORKFLOW;
            }
            else if (Arguments[1].Equals(KEYWORD_SIGNATURE, StringComparison.InvariantCultureIgnoreCase))
            {
                Mode = CommandlineMode.SIGNATURE;
            }
            else
            {
                Mode = CommandlineMode.UNKNOWN;
                IsValid = false;
                Message = "Invalid arguments: " + string.Join(", ", Arguments);
                return;
            }

            // JsonFile stays set even when the file is missing, although Mode falls back to
            // UNKNOWN.
            JsonFile = new FileInfo(Arguments[2]);
            if (!JsonFile.Exists)
            {
                Mode = CommandlineMode.UNKNOWN;
                IsValid = false;
                Message = "File " + JsonFile.FullName + " not found";
                return;
            }

            IsValid = true;
            Message = "Using file " + JsonFile.FullName;
        }

        public JsonDocumentRequest ParseCommandlineRequest()
        {
            // JsonFile is null in CONFIGURATION mode and after an argument-count or keyword
            // failure, so calling this in those cases throws.
            log.Info("Loading " + JsonFile?.FullName);
            if (JsonFile == null)
            {
                log.Warn("No file provided");
                throw new Exception("No file provided");
            }
            if (!JsonFile.Exists)
            {
                log.Warn("File not found: "+ JsonFile.FullName);
                throw new FileNotFoundException(JsonFile.FullName);
            }

            // Deserialization errors from malformed JSON propagate to the caller.
            var request = JsonConvert.DeserializeObject<JsonDocumentRequest>(System.IO.File.ReadAllText(JsonFile.FullName));
            // When the request or its selection is null, the lifted comparison null == 0 is false
            // and the request is returned as is. For example, "{}" returns an object whose
            // selection is null. Only an explicitly empty list throws.
            if (request?.selection?.Count == 0)
            {
                log.Warn("Received " + request?.selection?.Count + " documents - this is not supported");
                throw new Exception("Kein Dokument übergeben");
            }
            return request;
        }
    }
}
