using System;

namespace DE.Zalritec.Torderel.CommonLib
{
    public static class GuidTools
    {
        /// <summary>
        /// The 16 bytes of the two values, first then second, each in machine byte order.
        /// </summary>
        public static Guid GuidFromULongs(ulong first, ulong second)
        {
            var bytes = new byte[16];
            BitConverter.GetBytes(first).CopyTo(bytes, 0);
            BitConverter.GetBytes(second).CopyTo(bytes, 8);
            return new Guid(bytes);
        }
    }
}
