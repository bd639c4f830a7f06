/*
 * Names nine places on a page as a three-by-three grid, each with a German label.
 */
using System.ComponentModel;

namespace DE.Zalritec.Torderel.TelbeLia.Signature {
    /// <summary>
    /// Values are implicit, counting 0 to 8 row by row from the top left. Reordering the members
    /// changes any stored numbers.
    /// </summary>
    public enum SignaturePosition {
        [Description("oben links")]
        TOP_LEFT,
        [Description("oben mitte")]
        TOP_CENTER,
        [Description("oben rechts")]
        TOP_RIGHT,
        [Description("mitte links")]
        MIDDLE_LEFT,
        [Description("mitte")]
        MIDDLE_CENTER,
        [Description("mitte rechts")]
        MIDDLE_RIGHT,
        [Description("unten links")]
        BOTTOM_LEFT,
        [Description("unten mitte")]
        BOTTOM_CENTER,
        [Description("unten rechts")]
        BOTTOM_RIGHT
    }
}
