using DE.Zalritec.Torderel.CommonLib;
using System.ComponentModel;

namespace DE.Zalritec.Torderel.TorderelLib.Exceptions
{
    /// <summary>
    /// Document-handling failure whose message comes from the reason's Description attribute.
    /// </summary>
    public class TorderelDocumentException : TorderelException
    {
        public enum TorderelDocumentExceptionReason
        {
            /// <summary>
            /// Das Dokument hat mehr als ein Strukturelemnt
            /// </summary>
            [Description("Mehrere Strukturelemente werden nicht unterstützt")] MORE_THAN_ONE_STRUCTURE_ITEM,

            /// <summary>
            /// Das Dokument ist ausgecheckt
            /// </summary>
            [Description("Das Dokument ist ausgecheckt")] CHECKED_OUT,

            /// <summary>
            /// Das Dokument konnte nicht gelsen werden
            /// </summary>
            [Description("Das Dokument konnte in TORDEREL DMS nicht gefunden werden.")] NO_DATA,

            /// <summary>
            /// Die FileId wurde extern geändert, sodass wir das Dokument nicht mehr kennen.
            /// (Dies kann passieren, nachdem das Dokument im Briefkasten zurückgezogen wurde)
            /// </summary>
            [Description("Das Dokument wurde in TORDEREL DMS geändert.")] CHANGED_FILE_ID,

            /// <summary>
            /// Die Struktur ist vorhanden, das Struktur-Element konnte im Zugriff nicht gefunden werden.
            /// (Dies kann passieren, wenn das Dokument nicht mehr vorhanden ist)
            /// </summary>
            [Description("Das Strukturelement konnte im DMS nicht gefunden werden. Vermutlich wurde das Dokument geändert.")] NO_STRUCTURE_ELEMENT,

            /// <summary>
            /// Das Dokument ist für alle DMS User schreibgeschützt, kann aber trotzdem ausgecheckt sein
            /// </summary>
            [Description("Das Dokument ist schreibgeschützt")] READONLY,

            /// <summary>
            /// Das PDF-Dokument kann nicht gelesen werden
            /// </summary>
            [Description("Das PDF-Dokument kann nicht gelesen werden")] PDF_NOT_ACCESSIBLE,

            /// <summary>
            /// Das Dokument überschreitet die zulässige Größe
            /// </summary>
            [Description("Das Dokument ist zu groß")] DOCUMENT_TOO_BIG
        }

        /// <summary>
        /// Set only by the constructor and fixed for the exception's lifetime.
        /// </summary>
        public TorderelDocumentExceptionReason Reason { get; private set; }

        public override string Message
        {
            get
            {
                // Falls back to the base message when the reason carries no description.
                var description = Tools.GetDescription(Reason);

                if (string.IsNullOrEmpty(description))
                    return base.Message;

                return description;
            }
        }

        /// <summary>
        /// No message is passed to the base, so Message depends on the reason's description.
        /// </summary>
        public TorderelDocumentException(TorderelDocumentExceptionReason reason, ErrorContext ctx) : base(ctx)
        {
            Reason = reason;
        }
    }
}
