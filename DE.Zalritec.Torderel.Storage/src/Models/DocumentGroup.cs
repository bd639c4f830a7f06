/*
 * Holds one document group row, with derived properties for its age and its log tag.
 */
using System;

namespace DE.Zalritec.Torderel.Storage.Models
{
	public class DocumentGroup
	{
		public int? Id
		{
			get; set;
		}

		public string ClientName
		{
			get; set;
		}

		public string LorreTixGroupId
		{
			get; set;
		}

		public string LorreTixToken
		{
			get; set;
		}

		public DateTime LorreTixTokenExpiry
		{
			get; set;
		}

		public string LorreTixAccount
		{
			get; set;
		}

		public string StatusLastError
		{
			get; set;
		}

		public DateTime Created
		{
			get; set;
		}
		
		/// <summary>
		/// Computed on each read from the local clock: Created at 10:00 read at 12:30 gives 2 hours
		/// 30 minutes.
		/// </summary>
		public TimeSpan Age
		{
			get { return DateTime.Now - Created; }
		}

		public DateTime LastUpdate
		{
			get; set;
		}

		public DateTime? LastRemind
		{
			get; set;
		}

		public int? RemindCount
		{
			get; set;
		}

		public bool Hidden
		{
			get; set;
		}

		public DateTime? Failed
		{
			get; set;
		}

		public JobType JobType
		{
			get; set;
		}
		
		public string Creator
		{
			get; set;
		}

		public string LogPrefix
		{
			// Id 123 gives "[DocGroup 00123] ", and a null Id gives "[DocGroup 00000] ".
			get => "[DocGroup " + Convert.ToString(Id).PadLeft(5, '0') + "] ";
		}
	}
}
