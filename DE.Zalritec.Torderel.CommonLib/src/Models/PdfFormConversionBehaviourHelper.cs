/*
 * Builds a new list of all PdfFormConversionBehaviour members on each read, in declaration order,
 * ready to back a selection control.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DE.Zalritec.Torderel.CommonLib.Models {
    public class PdfFormConversionBehaviourHelper
    {
        public static List<PdfFormConversionBehaviour> AllValues {
            get {
                return Enum.GetValues(typeof(PdfFormConversionBehaviour)).Cast<PdfFormConversionBehaviour>().ToList();
            }
        }
    }
}
