namespace DE.Zalritec.Torderel.TorderelLib.Models
{
    public enum AddressScope
    {
        /// <summary>
        /// First member, so it is the default value of an unset field.
        /// </summary>
        UNKNOWN,

        INSTITUTION,

        ORDER_MANAGEMENT,

        CLIENT,

        ORGANIZATION,

        PREDEFINED,

        LAW_FILE_INTERNAL,

        LAW_FILE_PARTY,
    }
}
