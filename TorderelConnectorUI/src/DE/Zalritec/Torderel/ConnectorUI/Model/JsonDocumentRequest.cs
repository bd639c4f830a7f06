/*
 * Plain data classes that mirror the JSON workflow file named on the command line;
 * CommandlineParser fills them with Newtonsoft.Json. Property names are lowercase with underscores
 * so they match the JSON keys directly, without attributes. The root holds a metadata block and a
 * list of selection entries, each naming a structure item, its type, a resource path and an
 * optional document id.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DE.Zalritec.Torderel.ConnectorUI.Model
{
    /*
     * Example commandline from torderel:
     * /workflow c:\temp\json.txt
     */

    /*
     {
            "meta_data": {
                "version": "1.2",
                "feature": "Torderel Connector"
            },
            "selection": [
                ----------------------------
                1:
                {
                    "structure_id": 783439,
                    "type": "document",
                    "resource": "https://app.torderel.de/cs/mum/documents/6cbd3464-4f5d-4e2f-b843-47c8dd9f358e/files/8b558f4f-755f-4f3e-8901-15e46a0f4881",
                    "document_id": "6cbd3464-4f5d-4e2f-b843-47c8dd9f358e"
                },
                ----------------------------
                2:
                {
                    "structure_id": 783496,
                    "type": "lightbox",
                    "resource": "/cs/mum/boxOfDocuments/7/folderAssignments/9201967",
                    "document_id": null
                }
                ----------------------------                
            ]
        }
    */

    // Wurzelobjekt
    public class JsonDocumentRequest
    {
        /// <summary>
        /// Left null when the key is absent from the JSON.
        /// </summary>
        public MetaData meta_data { get; set; }

        /// <summary>
        /// May be null or empty; ParseCommandlineRequest rejects only an explicitly empty list.
        /// </summary>
        public List<Selection> selection { get; set; }

        // Metadaten-Objekt
        public class MetaData
        {
            public string version { get; set; }

            public string feature { get; set; }
        }

        // Selection-Objekt
        public class Selection
        {
            /// <summary>
            /// Nullable, so a missing or null structure_id deserializes without error.
            /// </summary>
            public int? structure_id { get; set; }

            /// <summary>
            /// The example above shows the values "document" and "lightbox".
            /// </summary>
            public string type { get; set; }

            /// <summary>
            /// Per the example, either an absolute URL or a server-relative path.
            /// </summary>
            public string resource { get; set; }

            /// <summary>
            /// Null for entries that are not single documents, such as the lightbox example.
            /// </summary>
            public string document_id { get; set; }
        }
    }
}
