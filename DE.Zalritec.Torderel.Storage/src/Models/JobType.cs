/*
 * Two job kinds with explicit codes: Signature 0, Workflow 1.
 */
namespace DE.Zalritec.Torderel.Storage.Models
{
    public enum JobType
    {
        Signature = 0,
        Workflow = 1
    }
}
