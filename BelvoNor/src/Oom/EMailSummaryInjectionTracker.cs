#region

using System.Collections.Generic;
using BelvoNor.Helpers;

#endregion

namespace BelvoNor.Oom
{
	/// <summary>
	///   Determine when a message is being edited so that summary is injected only for those messages
	/// </summary>
	internal class EMailSummaryInjectionTracker
	{
		#region attributes

		/// <summary>
		/// Open count per entry ID; the summary is added at the first open and removed when the
		/// count drops back to zero.
		/// </summary>
		private static Dictionary<string, int> OpenedMessages = new Dictionary<string, int>();

		#endregion

		#region Methods

		public static void AddReference(string entryId)
		{
			int count;
			if (!OpenedMessages.TryGetValue(entryId, out count))
			{
				count = 0;
				OpenedMessages.Add(entryId, count);
			}

			// first reference for this message: inject the summary
			if (count == 0)
			{
				OomMailItem.InjectSummary(entryId);
			}

			OpenedMessages[entryId] = count + 1;
		}

		public static void RemoveReference(string entryId)
		{
			int count;
			if (!OpenedMessages.TryGetValue(entryId, out count))
				return;

			// An unknown entry ID is ignored; the count is not clamped, so extra removals take it
			// below zero.
			count--;

			// cleanup event
			if (count == 0)
			{
				// Removal is deferred to foreground work, so it runs later rather than inside the
				// close call.
				var work = new ForegroundWork(ForegroundWork.Priority.HighestPriority, 100);
				work.Start(AsyncRemoveSummary(entryId));
			}


			OpenedMessages[entryId] = count;
		}

		private static IEnumerable<double> AsyncRemoveSummary(string entryId)
		{
			// The first yield hands control back, so removal happens on a later step of the work.
			yield return 0.0d;

			// remove the summary
			OomMailItem.RemoveSummary(entryId);
		}

		#endregion
	}
}
