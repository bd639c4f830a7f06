namespace DE.Zalritec.Torderel.CommonLib
{
    /// <summary>
    /// State of the running session: the logged-in LorreTix user and the last error.
    /// </summary>
    public static class CurrentContext
    {
        public static string Username { get; set; }
        public static string TenantId { get; set; }
        public static int? UserIdInt { get; set; }
        public static int? TenantIdInt { get; set; }
        public static string LastError { get; set; }
        public static string CorrelationToken { get; set; }
        public static ErrorContext ErrorContext { get; set; } = ErrorContext.IGNORE;

        public static void ClearErrors()
        {
            LastError = null;
            CorrelationToken = null;
            ErrorContext = ErrorContext.IGNORE;
        }
    }
}
