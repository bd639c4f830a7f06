/*
 * Lists the states a workflow can pass through; with no explicit values, members number from 0
 * (Created) to 11 (Dismissed).
 */
using com.lorretix.apiv2.Models.DocumentFolder;

namespace DE.Zalritec.Torderel.TelbeLia.Api_v20
{
    public enum WorkflowState
    {
        Created,
        WaitingForInput,
        WaitingForExternalTan,
        WrongExternalTan,
        Suspended,
        Paused,
        Processing,
        Cancelled,
        Rejected,
        Failed,
        Finished,
        Dismissed
    }
}
