/*
 * Shapes deserialized from the update list: one published version with its channel, links and
 * changelog entries.
 */
using System;
using System.Collections.Generic;

namespace Update
{
    public class UpdateFragment
    {
        public DateTime? Date { get; set; }
        /// <summary>
        /// Must parse as System.Version, because UpdateInformationProvider compares and sorts on
        /// it.
        /// </summary>
        public string Version { get; set; }
        public string Comment { get; set; }
        public string Channel { get; set; }
        public string DownloadUrl { get; set; }
        public string InformationUrl { get; set; }
        public string MarketingUrl { get; set; }
        public List<ChangelogEntry> Changes { get; set; }
    }

    public class ChangelogEntry
    {
        public string Type { get; set; }
        public string Description { get; set; }
    }
}
