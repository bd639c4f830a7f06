/*
 * Names the two run modes of the agent worker: desktop agent or service.
 */
namespace TorderelAgentWorker;

public enum AgentWorkerMode
{
    DESKTOP_AGENT = 0,
    AGENT_SERVICE = 1
}
