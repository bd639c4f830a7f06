/*
 * Holds the relative service base paths and the resource path templates, whose {0} and {1}
 * placeholders the caller fills in.
 */
namespace DE.Zalritec.Torderel.TorderelLib
{
    public static class TorderelEndpoints
    {
        /// <summary>
        ///     Only used in the consent process
        /// </summary>
        public const string TorderelApi = "torderel/api";

        public const string MasterDataApi = "torderel/api/master-data/v1";
        public const string LawApi = "torderel/api/law/v1";
        public const string OrderManagement = "torderel/api/order-management/v1";

        /// <summary>
        ///     DMS v2 API
        /// </summary>
        public const string DMSApi = "torderel/api/dms/v2";
        
        public const string ApiPathDocuments = "documents/{0}";
        /// <summary>
        /// Composed at compile time, so with ID 7 filled into {0} this becomes
        /// documents/7/dispatcher-information.
        /// </summary>
        public const string ApiPathDispatcherInformation = ApiPathDocuments + "/dispatcher-information";
        public const string ApiPathDocumentStructuredItems = ApiPathDocuments + "/structure-items";
        /// <summary>
        /// The Obsolete attribute turns every use of this template into a build warning. The
        /// template appends the include=file query after the item path.
        /// </summary>
        [System.Obsolete("Deprecated in 2.0")]
        public const string ApiPathDocumentStructuredItemFileLoad = ApiPathDocuments + "/structure-items/{1}?include=file";
        public const string ApiPathDocumentStructuredItem = ApiPathDocuments + "/structure-items/{1}";
        public const string ApiPathDocumentByDocumentFileId = "document-files/{0}";
        public const string ApiDocumentStates = "documentstates";

        public const string DomainsApi = "torderel/api/dms/v2/domains";

        /// <summary>
        /// Resolves to torderel/api/master-data/v1/responsibilities.
        /// </summary>
        public const string ResponsibilityApi = MasterDataApi + "/responsibilities";
    }
}
