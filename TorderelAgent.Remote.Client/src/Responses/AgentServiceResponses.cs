namespace TorderelAgent.Remote.Responses
{
    /// <summary>
    /// Imported by the connector's startup (AppStartup.cs); the agent service answers in the
    /// Storage and CommonLib models.
    /// </summary>
    public static class AgentServiceResponses
    {
    }
}
