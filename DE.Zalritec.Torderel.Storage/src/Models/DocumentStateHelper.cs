/*
 * Defines which document states count as finished and offers them as enum values, as ints and as a
 * comma-separated string for SQL NOT IN lists.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DE.Zalritec.Torderel.Storage.Models
{
	public static class DocumentStateHelper
	{
		public static IEnumerable<DocumentState> FinishedStates
		{
			get
			{
				// A new list is built on each read, so a caller that changes the returned list
				// does not affect any other caller.
				return new List<DocumentState>
				{
					DocumentState.Complete,
					DocumentState.Aborted,
					DocumentState.Expired,
					DocumentState.ChangedInDms,
					DocumentState.DeletedInDms,
					DocumentState.ErrorAbort,
					DocumentState.Rejected,
					DocumentState.CancelledAfterRemind,
				};
			}
		}

		public static bool IsFinished(this DocumentState state)
		{
			return FinishedStates.Contains(state);
		}

		public static int[] FinishedStatesIntValues
		{
			get
			{
				return FinishedStates.Select(state => (int)state).ToArray();
			}
		}

		public static string FinishedStatesIntValuesJoined
		{
			get
			{
				// Ints 4 and 7 would join as "4, 7".
				return string.Join(", ", FinishedStatesIntValues);
			}
		}
	}
}
