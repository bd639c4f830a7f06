/*
 * Returns all SignatureOption members as a new list on each read, sorted with
 * SignatureOptionComparer instead of by numeric value.
 */
using DE.Zalritec.Torderel.TelbeLia.Signature;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DE.Zalritec.Torderel.CommonLib.Models {
    public static class SignatureOptionHelper {
        

        public static List<SignatureOption> AllValues {
            get {
                return Enum.GetValues(typeof(SignatureOption)).Cast<SignatureOption>().OrderBy(v => v, new SignatureOptionComparer()).ToList();
            }
        }

      
    }
}
