/*
 * Holds a settable support address that stays null until assigned.
 */
namespace DE.Zalritec.Torderel.CommonLib
{
    public static class Globals
    {
        public static string SUPPORT_ADDRESS { get; set; }
    }
}
