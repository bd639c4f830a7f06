/*
 * Turns a LoginError code into an exception whose German message and whose ErrorContext both come
 * from the static LoginErrorMapper. The exception also keeps the typed code. The mapper's two
 * switches list the same five codes, and any other value gets "Unbekannter Fehler" and UNKNOWN.
 * The static import lets the constructor's base initializer call ToErrorContext unqualified,
 * before any instance state exists.
 */
using DE.Zalritec.Torderel.CommonLib;
using static DE.Zalritec.Torderel.TelbeLia.Exceptions.LoginErrorMapper;

namespace DE.Zalritec.Torderel.TelbeLia.Exceptions
{
    public class LorreTixLoginException : LorreTixException
    {
        /// <summary>
        /// Zusätzlicher, typisierter Logincode. Kann auch primitiv im übertragenen ErrorContext (base.ErrorContext) enthalten sein.
        /// </summary>
        public LoginError? LoginError { get; private set; }

        /// <summary>
        /// Message and context are both derived from the same code, so they cannot disagree. For
        /// example, Locked yields "Das Konto ist gesperrt" with LORRETIX_LOCKED_ACCOUNT.
        /// </summary>
        public LorreTixLoginException(LoginError error) : base(LoginErrorMapper.GetDescription(error),
            ToErrorContext(error))
        {
            // The property is nullable, but this constructor, the only one, always sets it.
            LoginError = error;
        }

    }

    /// <summary>
    /// Mapper für Logincodes
    /// </summary>
    public static class LoginErrorMapper
    {
        public static string GetDescription(LoginError loginErrorType)
        {
            // Any value not listed, such as an integer cast to LoginError, reaches the default
            // text.
            switch (loginErrorType)
            {
                case LoginError.ExceptionOccured:
                    return "Ein interner Fehler ist aufgetreten";
                case LoginError.UnknownAccount:
                    return "Unbekanntes Konto oder falsches Passwort";
                case LoginError.Locked:
                    return "Das Konto ist gesperrt";
                case LoginError.AgreeTosRequired:
                    return "Den AGB wurde nicht zugestimmt";
                case LoginError.AgreePrivacyRequired:
                    return "Der Datenschutzerklärung wurde nicht zugestimmt";
                default:
                    return "Unbekannter Fehler";
            }
        }

        /// <summary>
        /// Both consent codes map to LORRETIX_TOS. Unlisted values map to UNKNOWN.
        /// </summary>
        public static ErrorContext ToErrorContext(LoginError error)
        {
            // The two consent codes have different descriptions but share one context here.
            // Callers that need to tell them apart must read the LoginError property.
            switch (error)
            {
                case LoginError.ExceptionOccured:
                    return ErrorContext.LORRETIX_LOGIN_GENERIC_ERROR;
                case LoginError.UnknownAccount:
                    return ErrorContext.LORRETIX_WRONG_LOGIN;
                case LoginError.Locked:
                    return ErrorContext.LORRETIX_LOCKED_ACCOUNT;
                case LoginError.AgreeTosRequired:
                    return ErrorContext.LORRETIX_TOS;
                case LoginError.AgreePrivacyRequired:
                    return ErrorContext.LORRETIX_TOS;
                default:
                    return ErrorContext.UNKNOWN;
            }
        }
    }
}
