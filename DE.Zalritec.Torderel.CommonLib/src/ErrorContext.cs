/*
 * Lists the error sources that ConnectorBaseException carries and CurrentContext.ErrorContext
 * holds; CurrentContext starts at IGNORE and ClearErrors sets it back.
 */
namespace DE.Zalritec.Torderel.CommonLib
{
    /// <summary>
    /// Where an error came from; IGNORE marks "no error to show".
    /// </summary>
    public enum ErrorContext
    {
        /// <summary>
        /// As the first member, UNKNOWN has the value 0 and so is the default of an unset
        /// ErrorContext, while IGNORE is 1.
        /// </summary>
        UNKNOWN,
        IGNORE,
        TORDEREL_COMMUNICATION_ERROR,
        TORDEREL_AUTH_ERROR,
        TORDEREL_ACCESS_DENIED,
        TORDEREL_NOT_FOUND,
        TORDEREL_ERROR_BY_API,
        TORDEREL_CONNECT_NO_DATA,
        TORDEREL_DMS_NO_DATA,
        TORDEREL_DMS_NO_DATA_FROM_JSON,
        TORDEREL_DOK_VALIDATION_FAILED,
        PDF_DETECTION_FAILED,
        PDF_VALIDATION_FAILED,
        FP_SIGN_CONVERT_ERROR,
        LORRETIX_GENERIC_ERROR,
        LORRETIX_LICENSING,
        LORRETIX_LOCKED_ACCOUNT,
        LORRETIX_LOGIN_GENERIC_ERROR,
        LORRETIX_TOS,
        LORRETIX_WRONG_LOGIN
    }
}
