/*
 * Integer codes for a document's state: zero and four positive values, then negative values from
 * -1 down to -10.
 */
namespace DE.Zalritec.Torderel.Storage.Models
{
    public enum DocumentState
    {
        UnknownDocument = 0,
        Sending = 1,
        WaitOnCompletion = 2,
        Complete = 3,
        ReadyForDownload = 4,

        Error = -1,
        Aborted = -2,
        Expired = -3,
        ChangedInDms = -4,
        CheckedOut = -5,
        DeletedInDms = -6,
        ReadOnly = -7,
        ErrorAbort = -8,
        Rejected = -9,
        CancelledAfterRemind = -10,
    }
}
