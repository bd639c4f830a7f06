/*
 * Pairs one document group with the documents that belong to it.
 */
using System.Collections.Generic;

namespace DE.Zalritec.Torderel.Storage.Models
{
	public class GroupWithDocuments
	{
        /**
		 * Group with its documents
		 */
        public DocumentGroup DocumentGroup {
            get; set;
        }

		/// <summary>
		/// Sets the group id and every document id to null; both null checks are needed because
		/// either property can be assigned null.
		/// </summary>
		public void ResetIds()
		{
			if (DocumentGroup != null)
			{
				DocumentGroup.Id = null;
			}
			if (Documents != null)
			{
				foreach (var doc in Documents)
				{
					doc.Id = null;
				}
			}
		}

		public List<Document> Documents {
            get; set;
        } = new List<Document>();
	}
}
