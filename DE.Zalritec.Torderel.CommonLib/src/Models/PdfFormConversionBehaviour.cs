/*
 * Choices for whether a conversion produces a PDF with fillable form fields, one without them, or
 * asks the user before converting.
 */
using System.ComponentModel;

namespace DE.Zalritec.Torderel.CommonLib.Models {
    public enum PdfFormConversionBehaviour {
        [Description("PDF mit ausfüllbaren Formularfeldern erstellen")]
        CREATE,
        [Description("PDF ohne ausfüllbare Formularfelder erstellen")]
        DONT_CREATE,
        [Description("Vor Konvertierung abfragen")]
        ASK_USER
    }
}
