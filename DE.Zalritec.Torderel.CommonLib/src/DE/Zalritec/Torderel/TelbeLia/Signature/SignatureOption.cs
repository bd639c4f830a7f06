/*
 * Lists the signature modes that can be assigned to a recipient. Each mode has a German display
 * label and an Order rank for listing.
 */
using DE.Zalritec.Torderel.CommonLib;
using System.ComponentModel;

namespace DE.Zalritec.Torderel.TelbeLia.Signature {
    /// <summary>
    /// Order ranks run 0 to 8 in declaration order, but the numeric values are scattered and one is
    /// negative. Code that stores or compares these values must not assume they are contiguous or
    /// match the display order.
    /// </summary>
    public enum SignatureOption {
        [Order(0), Description("Zur Information")]
        Information = 55,
        [Order(1), Description("Bestätigung")]
        Confirmation = 1,
        [Order(2), Description("Unterzeichnen")]
        AdvancedSignature = 2,
        [Order(3), Description("Unterzeichnen ohne Anmeldung")]
        AdvancedSignatureNoAuth = 61,
        [Order(4), Description("Unterzeichnen (mobile TAN)")]
        AdvancedSignatureMobileTan = 8,
        [Order(5), Description("Unterzeichnen ohne Anmeldung (mobile TAN)")]
        AdvancedSignatureMobileTanNoAuth = -8,
        [Order(6), Description("Fortgeschrittene Fernsignatur (sign-me eIDAS)")]
        AdvancedSignatureSignMe = 188,
        [Order(7), Description("Qualifizierte Fernsignatur (sign-me eIDAS)")]
        QualifiedSignatureSignMe = 29,
        [Order(8), Description("Qualifizierte Fernsignatur (Swisscom eIDAS)")]
        QualifiedSignatureSwisscom = 102,
    }
}
