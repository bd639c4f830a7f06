using TorderelConnectorService.Model;
using DE.Zalritec.Torderel.TorderelLib.Models;
using log4net;

namespace DE.Zalritec.Torderel.ConnectorUI.Tools
{
    public static class DocumentInfoTools
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DocumentInfoTools));

        /// <summary>
        /// Flattens the links of all selected documents.
        /// </summary>
        public static void FlattenLinks(WorkflowData workflowData)
        {
            foreach (DocumentInfoViewModel documentInfo in workflowData.SelectedDocuments)
            {
                FlattenLinks(documentInfo.DocumentInfo);
            }
        }

        /// <summary>
        /// Replaces the Id, StructureItemId and DocumentFileId with those of the linked document
        /// and removes the LinkedDocumentInfo.
        /// </summary>
        public static void FlattenLinks(DocumentInfo di)
        {
            // Both the linked Id and the linked StructureItemId are required; otherwise the
            // document keeps its own ids and its link.
            if (di.LinkedDocumentInfo?.Id != null)
            {
                if (di.LinkedDocumentInfo?.StructureItemId != null)
                {
                    log.Debug("Replacing link-information with linked content");
                    di.Id = di.LinkedDocumentInfo?.Id;
                    di.StructureItemId = di.LinkedDocumentInfo?.StructureItemId;
                    di.DocumentFileId = di.LinkedDocumentInfo?.DocumentFileId;
                    // Clearing the link makes a second call a no-op.
                    di.LinkedDocumentInfo = null;
                }
            }
        }

    }

}
