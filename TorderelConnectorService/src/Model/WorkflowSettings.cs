/*
 * Options for each workflow, with defaults: delegation, sending the signed document to all
 * participants, and notify-all start enabled; both tags start off; the metadata embed rule stays
 * null until one is set.
 */
using com.lorretix.apiv2.Models.DocumentFolder;

namespace TorderelConnectorService.Model;

public class WorkflowSettings
{
    public bool IsDelegable { get; set; } = true;
    public bool AddWorkflowTagForDocId { get; set; }
    public bool AddWorkflowTagForClient { get; set; }

    public bool SendSignedDocumentToAllParticipants { get; set; } = true;

    public MetadataSignatureRuleType? MetadataEmbedRule { get; set; }

    public bool NotifyAll { get; set; } = true;
}
