/*
 * Holds a run mode that is fixed at construction; the parameterless constructor picks
 * DESKTOP_AGENT.
 */
namespace TorderelAgentWorker;

public class AgentWorkerModeProvider
{
    public AgentWorkerModeProvider() : this(AgentWorkerMode.DESKTOP_AGENT)
    {
    }

    public AgentWorkerModeProvider(AgentWorkerMode agentWorkerMode)
    {
        AgentWorkerMode = agentWorkerMode;
    }

    public AgentWorkerMode AgentWorkerMode { get; }
}
