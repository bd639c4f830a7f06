/*
 * Translates the configured signature metadata embed mode into the LorreTix metadata signature
 * rule. Modes without a mapping give null.
 */
using DE.Zalritec.Torderel.Configuration.Models;
using com.lorretix.apiv2.Models.DocumentFolder;

namespace TorderelConnectorService.Extensions;

public static class SignatureMetadataEmbedModeExtension
{
    public static MetadataSignatureRuleType? ConvertToRule(this SignatureMetadataEmbedMode mode)
    {
        return mode switch
        {
            SignatureMetadataEmbedMode.OnlyTorderelId => MetadataSignatureRuleType.MetadataSignatureRuleOnlyDocumentId,
            SignatureMetadataEmbedMode.CustomMetadata => MetadataSignatureRuleType.MetadataSignatureRuleEmbedTorderelAndCustomMetadata,
            _ => null
        };
    }
}
