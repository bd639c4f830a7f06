using System;

namespace DE.Zalritec.Torderel.Configuration.Attributes
{
    /// <summary>
    /// Marks a setting that the agent service configures centrally.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class AgentServiceCentralConfiguration : Attribute
    {
    }
}
