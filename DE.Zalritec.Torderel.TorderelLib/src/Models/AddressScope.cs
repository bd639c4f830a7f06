namespace DE.Zalritec.Torderel.TorderelLib.Models
{
    /// <summary>
    /// Flag values, so a combined scope sorts after each of its parts.
    /// </summary>
    [System.Flags]
    public enum AddressScope
    {
        /// <summary>
        /// First member, so it is the default value of an unset field.
        /// </summary>
        UNKNOWN = 0,

        INSTITUTION = 1,

        ORDER_MANAGEMENT = 2,

        CLIENT = 4,

        ORGANIZATION = 8,

        PREDEFINED = 16,

        LAW_FILE_INTERNAL = 32,

        LAW_FILE_PARTY = 64,
    }
}
