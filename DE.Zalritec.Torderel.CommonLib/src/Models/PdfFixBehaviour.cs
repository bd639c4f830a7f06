/*
 * Choices for a PDF that needs repair: leave it, repair it without asking, or ask the user.
 */
using System.ComponentModel;

namespace DE.Zalritec.Torderel.CommonLib.Models {
    public enum PdfFixBehaviour {
        [Description("Nicht beheben")]
        DONT_FIX,
        [Description("Automatisch beheben")]
        FIX_SILENTLY,
        [Description("Abfragen")]
        ASK_USER
    }
}
