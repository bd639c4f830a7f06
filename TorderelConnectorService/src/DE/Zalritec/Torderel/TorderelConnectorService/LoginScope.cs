/*
 * Two login roles: the workflow creator and a technical user.
 */
namespace DE.Zalritec.Torderel.TorderelConnectorService
{
    public enum LoginScope
    {
        WorkflowCreator, TechnicalUser
    }
}
