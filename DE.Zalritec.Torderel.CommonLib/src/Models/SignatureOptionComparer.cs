using DE.Zalritec.Torderel.TelbeLia.Signature;
using System.Collections.Generic;
using System.Reflection;

namespace DE.Zalritec.Torderel.CommonLib.Models {
    /// <summary>
    /// Orders signature options by their Order attribute; options without one come last.
    /// </summary>
    public class SignatureOptionComparer : IComparer<SignatureOption> {
        public int Compare(SignatureOption x, SignatureOption y) {
            return GetOrder(x).CompareTo(GetOrder(y));
        }

        private static int GetOrder(SignatureOption option) {
            var field = typeof(SignatureOption).GetField(option.ToString());
            return field?.GetCustomAttribute<OrderAttribute>()?.Order ?? int.MaxValue;
        }
    }
}
