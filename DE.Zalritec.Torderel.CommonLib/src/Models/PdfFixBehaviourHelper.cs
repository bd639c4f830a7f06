/*
 * Exposes every PdfFixBehaviour member as a new list in declaration order on each read, ready to
 * back a selection control.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DE.Zalritec.Torderel.CommonLib.Models {
    public static class PdfFixBehaviourHelper {

        public static List<PdfFixBehaviour> AllValues {
            get {
                return Enum.GetValues(typeof(PdfFixBehaviour)).Cast<PdfFixBehaviour>().ToList();
            }
        }
    }
}
