/*
 * Holds file metadata for one document, reached through Document.DocumentInformation; the dates
 * stay as unparsed strings.
 */
namespace DE.Zalritec.Torderel.Storage.Models
{
	public class DocumentInformation
	{
		public int DocumentId
		{
			get; set;
		}

		public string DocumentName
		{
			get; set;
		}

		public string DocumentFileId
		{
			get; set;
		}

		public string CreationDate
		{
			get; set;
		}

		public string LastModificationDate
		{
			get; set;
		}

		public long? FileSize
		{
			get; set;
		}
	}
}
