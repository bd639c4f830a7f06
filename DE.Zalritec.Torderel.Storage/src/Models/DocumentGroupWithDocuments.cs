/*
 * Wraps a copy of a DocumentGroup together with its list of documents in one object.
 */
using System;
using System.Collections.Generic;

namespace DE.Zalritec.Torderel.Storage.Models
{
	[Obsolete("This class is deprecated. Use GroupWithDocuments instead. (refactor necessary")]
	public class DocumentGroupWithDocuments : DocumentGroup
	{
		/// <summary>
		/// Copies each settable DocumentGroup property from src, so a property later added to
		/// DocumentGroup stays at its default here until it is copied too. A null src throws, and
		/// docs is kept by reference rather than copied.
		/// </summary>
		public DocumentGroupWithDocuments(DocumentGroup src, List<Document> docs = null)
		{
			Id = src.Id;
			ClientName = src.ClientName;
			LorreTixGroupId = src.LorreTixGroupId;
			LorreTixToken = src.LorreTixToken;
			LorreTixTokenExpiry = src.LorreTixTokenExpiry;
			LorreTixAccount = src.LorreTixAccount;
			Creator = src.Creator;
			StatusLastError = src.StatusLastError;
			Created = src.Created;
			LastUpdate = src.LastUpdate;
			LastRemind = src.LastRemind;
			RemindCount = src.RemindCount;
			Hidden = src.Hidden;
			Failed = src.Failed;
			JobType = src.JobType;

			Documents = docs ?? new List<Document>();
		}

		public List<Document> Documents
		{
			get; set;
		}
	}
}
