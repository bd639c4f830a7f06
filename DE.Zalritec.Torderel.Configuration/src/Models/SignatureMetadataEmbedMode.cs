using System.ComponentModel;

namespace DE.Zalritec.Torderel.Configuration.Models
{
    /// <summary>
    /// Whether metadata are embedded into the signature image. Description texts are the values
    /// read from and written to the registry.
    /// </summary>
    public enum SignatureMetadataEmbedMode
    {
        [Description("Keine Vorgabe")]
        NoPreset,
        [Description("Nur TORDEREL-ID")]
        OnlyTorderelId,
        [Description("TORDEREL-ID und eigene Metadaten")]
        CustomMetadata,
        [Description("Immer einbetten")]
        AlwaysUse,
        [Description("Nie einbetten")]
        AlwaysSkip
    }
}
