/*
 * Process-wide on/off flags, one per settings section, all starting true. RegistryConfiguration
 * clears a flag when it loads a registry value belonging to that section, and clears ProxySection
 * when the proxy is disabled. The properties are static, so every Sections instance shares them.
 */
namespace DE.Zalritec.Torderel.Configuration
{
    public class Sections
    {
        public Sections() { }

        public static bool ProxySection { get; set; } = true;
        public static bool TorderelConnect { get; set; } = true;
        public static bool AgentService { get; set; } = true;
        public static bool DmsStatus { get; set; } = true;
        public static bool Relationships { get; set; } = true;
        public static bool LorreTixSettings { get; set; } = true;
        public static bool Placeholders { get; set; } = true;
        public static bool Updates { get; set; } = true;
        public static bool WorkflowInformation { get; set; } = true;
        public static bool WorkflowProcessing { get; set; } = true;
        public static bool Document { get; set; } = true;
        public static bool Data { get; set; } = true;

        public static bool Branding { get; set; } = true;
    }
}
