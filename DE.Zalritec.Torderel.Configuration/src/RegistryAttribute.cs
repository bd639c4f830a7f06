/*
 * Property attribute that maps a settings property to a registry value name. Its flags control
 * whether RegistryConfiguration reads the value, whether RegistryExport writes it, which section
 * it belongs to and how string lists are stored.
 */
using System;

namespace DE.Zalritec.Torderel.Configuration
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class RegistryAttribute : Attribute
    {
        /// <summary>
        /// Both default to true. Load skips the property when ReadFromRegistry is false, and the
        /// export skips it when WriteToRegistry is false.
        /// </summary>
        public bool ReadFromRegistry { get; set; } = true;
        public bool WriteToRegistry { get; set; } = true;

        public RegistryAttribute(string registryKey)
        {
            this.RegistryKey = registryKey;
        }

        public string SectionPropertyName { get; set; }
        public bool SectionPropertyDisableIgnore { get; set; }
        public string RegistryKey { get; }
        public bool ForceIncludeAsComment { get; set; }

        /// <summary>
        /// When set, a string list is kept as one string value, joined with ';' on export, instead
        /// of as a multi-string array.
        /// </summary>
        public bool IsSeparatedList { get; set; }

        public AgentServiceUsageDescription AgentServiceUsage { get; set; }

        public enum AgentServiceUsageDescription
        {
            NOT_USED_BY_AGENT_SERVICE = 0,
            USED_BY_AGENT_SERVICE = 1,
            USED_BY_BOTH = 2
        }
    }
}
