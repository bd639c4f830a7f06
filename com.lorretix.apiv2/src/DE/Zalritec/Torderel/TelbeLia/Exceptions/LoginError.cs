/*
 * Lists login failure reasons, with implicit values 0 (ExceptionOccured) to 4.
 */
namespace DE.Zalritec.Torderel.TelbeLia.Exceptions
{
    public enum LoginError
    {
        ExceptionOccured,
        UnknownAccount,
        Locked,
        AgreeTosRequired,
        AgreePrivacyRequired
    }
}
