using DE.Zalritec.Torderel.CommonLib;

namespace DE.Zalritec.Torderel.TelbeLia.Exceptions;

/// <summary>
/// Kennzeichnet Lizenzierungsfehler.
/// </summary>
public class LorreTixLicensingException : LorreTixException
{
    /// <summary>
    /// The context is always LORRETIX_LICENSING; only the text varies.
    /// </summary>
    public LorreTixLicensingException(string message) : base(message, ErrorContext.LORRETIX_LICENSING) { }
}
