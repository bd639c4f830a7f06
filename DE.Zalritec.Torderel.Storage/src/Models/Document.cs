/*
 * Holds one stored document row and builds the id pair used to tag its log lines.
 */
using System;

namespace DE.Zalritec.Torderel.Storage.Models
{
	public class Document
	{
		public int? Id
		{
			get; set;
		}

		public string DocumentName
		{
			get; set;
		}

		public string LorreTixWorkflowId
		{
			get; set;
		}

		public string TorderelDocumentId
		{
			get; set;
		}

		public string TorderelStructureItemId
		{
			get; set;
		}

		public DocumentState State
		{
			get; set;
		}

		public string StatusLastError
		{
			get; set;
		}

		public DateTime LastUpdate
		{
			get; set;
		}

		public int GroupId
		{
			get; set;
		}

		public DateTime? Failed
		{
			get; set;
		}

		public bool DeletedInLorreTix
		{
			get; set;
		}

		public string LorreTixTag
		{
			get; set;
		}

		public int ErrorCount
		{
			get; set;
		}

        public DocumentInformation DocumentInformation {
            get;
            set;
        }

        /// <summary>
        /// Pads both ids to five digits but never truncates: GroupId 42 and Id 7 give "[Doc
        /// 00042|00007] ", and a null Id becomes an empty string and then "00000".
        /// </summary>
        public string LogPrefix
		{
			get => "[Doc " + Convert.ToString(GroupId).PadLeft(5, '0') + "|" + Convert.ToString(Id).PadLeft(5, '0') + "] ";
		}
	}
}
