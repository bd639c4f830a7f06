using System;
using System.Collections.Generic;

namespace DE.Zalritec.Torderel.Configuration.Models.Status
{
    /// <summary>
    /// What the DMS connection check found: which services answered, which DMS features are
    /// installed, the document states and relationship names offered, and the last error seen.
    /// </summary>
    public class DmsInformation
    {
        public bool TorderelConnectAvailable { get; set; }
        public bool TorderelDmsConnectAvailable { get; set; }
        public bool DmsInstalled { get; set; }
        public bool DokabInstalled { get; set; }
        public bool StatusSupported { get; set; }
        public bool RevisionsSupported { get; set; }
        public bool LawApiAvailable { get; set; }
        public string Version { get; set; }
        public Exception LastError { get; set; }

        /// <summary>
        /// Never null, so the status check can count it even when the states could not be read.
        /// </summary>
        public List<string> StatusValues { get; set; } = new List<string>();
        public List<string> Relationships { get; set; }
    }
}
