/*
 * Defines a store that persists per-mail results (summaries, stack membership evaluations and
 * bigrams), where the single-item helpers wrap their argument and forward to the batch methods.
 * MailItemMessageStore writes these results into Outlook MailItem MAPI properties. Each Internal*
 * iterator yields fractional progress and is handed to a ForegroundWork, whose queue advances it
 * in time slices during dispatcher idle time on the UI thread. Summaries take an extra hop: they
 * are buffered under a lock, drained by a posted ExecuteSaving, and written by
 * WriteSummarizationResults, whose completion reports the batch size through
 * OnSavingProcessFinished. SqlItemMessageStore reports alternate email loading support and leaves
 * saved mails untouched until a summary happens.
 */
using NetOffice.OutlookApi;
using System;
using System.Collections.Generic;
using BelvoNor.Helpers;
using BelvoNor.Model;
using BelvoNor.Oom;
using System.Runtime.Serialization.Formatters.Binary;
using Vallenex.Core.Common.Model;
using Bratatra.Core.Helper;
using Vallenex.Core;

namespace BelvoNor.Helpers
{
	public abstract class MessageStore
	{
		/// <summary>
		/// Receives the number of requests in a summarization batch once its write routine
		/// completes. It is invoked without a null check, so it has to be assigned before summaries
		/// are saved.
		/// </summary>
		public Action<int> OnSavingProcessFinished;

		//
		// Return True if alternate email loading is supported
		//
		public abstract bool SupportsAlternateEmailLoading();

		public abstract ZoominStringSet LoadExistingEmails(OomObject loadingEventSource);

		//
		// Save given emails to our Stack - It's used for pushed mail, or mails loaded
		// from the ExplorerMailItemManager.
		//
		public abstract void SaveExistingEmails(List<ZoominMail> mails);

		/// <summary>
		/// Wraps the mail in a one-element list so that subclasses only implement the batch form.
		/// </summary>
		public void SaveExistingEmail(ZoominMail zm)
		{
			var mails = new List<ZoominMail> { zm };
			this.SaveExistingEmails(mails);
		}


		public abstract void DeleteExistingEmails(ZoominStringSet entryIds);

		/// <summary>
		/// Builds a one-entry set so that deletion also goes through the batch method.
		/// </summary>
		public void DeleteExistingEmail(string entryId)
		{
			var entryIds = new ZoominStringSet();
			entryIds.AddString(entryId);
			this.DeleteExistingEmails(entryIds);
		}

		public abstract void SaveSummarizationResults(List<SummarizationQueue.SummarizationParameters> summarizationRequests);

		public abstract void SaveEvaluationResults(List<ZoominMail> evaluatedEmails);

		public abstract void SaveBigrams(List<SummarizationQueue.SummarizationParameters> summarizationRequests);
	}

	class MailItemMessageStore : MessageStore
	{
		private OomAccount _account;
		/// <summary>
		/// Guards savingQueue, which SaveSummarizationResults appends to and ExecuteSaving swaps
		/// out.
		/// </summary>
		private object listLocker = new object();

		//We are using this queue as a private queue to maintain all requests loaded concurrently
		private List<SummarizationQueue.SummarizationParameters>
			  savingQueue = new List<SummarizationQueue.SummarizationParameters>();

		public MailItemMessageStore(OomAccount account)
		{
			_account = account;
		}

		public override bool SupportsAlternateEmailLoading()
		{
			return false;
		}

		public override ZoominStringSet LoadExistingEmails(OomObject loadingEventSource)
		{
			throw new NotImplementedException();
		}

		public override void SaveExistingEmails(List<ZoominMail> mails)
		{
			// No need to Save anything before
		}

		public override void DeleteExistingEmails(ZoominStringSet entryIds)
		{
			// No need to delete anything before as there are deleted by their
			// Stacks user properties.
		}

		public override void SaveSummarizationResults(List<SummarizationQueue.SummarizationParameters> summarizationRequests)
		{
			// Each call posts its own ExecuteSaving, but every ExecuteSaving takes the whole list.
			// Batches can therefore merge: calls adding 3 and then 2 requests may give one write
			// of 5 followed by one of 0, and the empty write still reports 0 through
			// OnSavingProcessFinished.
			lock (listLocker)
			{
				savingQueue.AddRange(summarizationRequests);
				Globals.AddinThreadPost((state) =>
				{
					ExecuteSaving();
				}, null);
			}
		}

		private void ExecuteSaving()
		{
			List<SummarizationQueue.SummarizationParameters> Requests;
			lock (listLocker)
			{
				// Swapping in a fresh list under the lock and writing outside it keeps new
				// requests from waiting on the slow Outlook writes.
				Requests = savingQueue;
				savingQueue = new List<SummarizationQueue.SummarizationParameters>();
			}
			// release LISTLOCKER
			WriteSummarizationResults(Requests);
		}

		/// <summary>
		/// Each yield is a point where ForegroundWork may end the current time slice. The progress
		/// value is the fraction of mails visited, so 4 mails yield 0, 0.25, 0.5, 0.75 and 1. An
		/// empty list yields only 0.
		/// </summary>
		IEnumerable<double> InternalSaveEvaluationResults(List<ZoominMail> evaluatedEmails)
		{
			double count = evaluatedEmails.Count;
			double current = 0;
			yield return 0; // we're started

			using (new TimeLogger("Saving evaluation results"))
			{
				foreach (var zm in evaluatedEmails)
				{
					// Only mails flagged for saving touch Outlook, but every entry, including null
					// ones, still advances progress.
					if (zm != null && zm.NeedsEvaluationSaving)
					{
						using (var ml = new NetOfficeLeakLogger("Save Evaluation results"))
						{
							var mail = Globals.GetItemFromId(zm.EntryID) as MailItem;
							if (mail != null)
							{
								using (mail)
								{
									using (var acc = mail.PropertyAccessor)
									{
										try
										{
											OomPropertyHelper.SetValue(acc, Vallenex.Business.Mail.MetadataProperty.WellKnownId.StackMembership.MAPIProperty, zm.StackMembership);
											// saving MAPI Properties
											mail.Save();
										}
										catch(Exception ex)
										{
											ObjectHelper.NOOP(ex);
											// BECAUSE OUTLOOK IS GOING CRAZY - this looks like it's always saving even if we don't need it

											// MAYBE ANSWER: ... it's like the new save doesn't 'stick'
											// http://stackoverflow.com/questions/7321877/mailitem-save-does-not-save
										}
									}
								}
								// This runs whether or not the save above threw, so the mail is
								// marked as persisted in either case.
								zm.PersistedStackMembership = zm.StackMembership;
							}
						}
					}

					// Advance the Progress counter
					current++;
					yield return current / count;
				}
			}
		}

		public override void SaveEvaluationResults(List<ZoominMail> evaluatedEmails)
		{
			// MailResult ranks just below HighestPriority, so the queue runs these saves ahead of
			// mail loading and change events.
			ForegroundWork routineW = new ForegroundWork(ForegroundWork.Priority.MailResult);
			routineW.Start(InternalSaveEvaluationResults(evaluatedEmails));
		}

		IEnumerable<double> InternalSaveBigrams(List<SummarizationQueue.SummarizationParameters> summarizationRequests)
		{
			yield return 0;// we're started

			int count = summarizationRequests.Count;
			int current = 0;
			using (new TimeLogger(string.Format("Saving {0} bigrams", summarizationRequests.Count)))
			{

				foreach (var srr in summarizationRequests)
				{
					// Requests without bigrams neither increment nor yield. With 4 requests of
					// which 2 have bigrams, the routine yields 0, 0.25 and 0.5, and ForegroundWork
					// sets Progress to 1 when it ends.
					if (srr.SummarizerResult.BigramsSet.Count > 0)
					{
						using (var mail = Globals.GetItemFromId(srr.Entryid) as MailItem)
						{
							if (mail != null)
							{
								try
								{
									using (var acc = mail.PropertyAccessor)
									{
										// A COMException from setting or saving is caught below,
										// so one failing mail does not stop the rest.
										OomPropertyHelper.SetValue(acc, Vallenex.Business.Mail.MetadataProperty.WellKnownId.Bigrams.MAPIProperty, srr.SummarizerResult.BigramsSet);
										mail.Save();
									}
								}
								catch (System.Runtime.InteropServices.COMException)
								{
									// well.. it may happen !
									// object ... may been updated by ourself in the meantime
									// so, assume the risk and keep silent, as that's not vital
								}
							}
						}

						current++;
						yield return ((double)current) / count;
					}
				}
			}
		}

		public override void SaveBigrams(List<SummarizationQueue.SummarizationParameters> summarizationRequests)
		{
			// LowerPriority means bigram writes advance only while every other priority list is
			// empty.
			ForegroundWork routineW = new ForegroundWork(ForegroundWork.Priority.LowerPriority);
			routineW.Start(InternalSaveBigrams(summarizationRequests));
		}

		/// <summary>
		/// For each request this writes the summary, and it writes stack membership and checksum
		/// only when an evaluation result exists. Save failures are logged and the loop continues,
		/// so progress always reaches 1 over the full count.
		/// </summary>
		IEnumerable<double> InternalWriteSummarizationResults(List<SummarizationQueue.SummarizationParameters> summarizationRequests)
		{
			yield return 0;// we're started

			int count = summarizationRequests.Count;
			int current = 0;
			using (new TimeLogger(string.Format("Saving {0} summaries", summarizationRequests.Count)))
			using (new NetOfficeLeakLogger("Write Summarization Results"))
			{
				foreach (var curReq in summarizationRequests)
				{
					using (var ml = new NetOfficeLeakLogger("Inner Write Summarization Results"))
					{
						var mail = Globals.GetItemFromId(curReq.Entryid) as MailItem;

						if (mail != null)
						{
							using (mail)
							{
								// The bigrams are computed after this batch and saved by SaveBigrams.
								OomMailItem.SetSummarizationResult(mail, curReq.SummarizerResult, false);
								// Membership and checksum are written together, so a mail never
								// receives one without the other here.
								if (curReq.EvaluationRequest.EvaluationResult != null)
								{
									using (var acc = mail.PropertyAccessor)
									{
										OomPropertyHelper.SetValue(acc, Vallenex.Business.Mail.MetadataProperty.WellKnownId.StackMembership.MAPIProperty, curReq.EvaluationRequest.EvaluationResult);
										OomPropertyHelper.SetValue(acc, Vallenex.Business.Mail.MetadataProperty.WellKnownId.StackEvalChecksum.MAPIProperty, curReq.EvaluationRequest.EvaluationCheckSum);
									}
								}
								try
								{
									mail.Save();
								}
								catch (Exception ex)
								{
									Bratatra.Framework.Core.Log.Interface.LogManager.Log(ex, "While writing summary result");
								}
							}
						}
					}

					current++;
					yield return ((double)current) / count;
				}
			}
		}

		public void WriteSummarizationResults(List<SummarizationQueue.SummarizationParameters> summarizationRequests)
		{
			// The count is captured now so that the completion callback reports this batch's size.
			int count = summarizationRequests.Count;
			ForegroundWork routineW = new ForegroundWork(ForegroundWork.Priority.MailResult);
			routineW.Completed += (sender, args) =>
			{
				this.OnSavingProcessFinished(count);
			};
			routineW.Start(InternalWriteSummarizationResults(summarizationRequests));
		}
	}

	class SqlItemMessageStore : MessageStore
	{
		public override bool SupportsAlternateEmailLoading()
		{
			return true;
		}

		public override ZoominStringSet LoadExistingEmails(OomObject loadingEventSource)
		{
			throw new NotImplementedException();		 
		}

		public override void SaveExistingEmails(List<ZoominMail> mails)
		{
			// do not save them at this time... they'll be saved when some summary will happen
		}

		public override void DeleteExistingEmails(ZoominStringSet entryIds)
		{
			throw new NotImplementedException();
		}

		public override void SaveSummarizationResults(List<SummarizationQueue.SummarizationParameters> summarizationRequests)
		{
			throw new NotImplementedException();
		}

		public override void SaveEvaluationResults(List<ZoominMail> evaluatedMails)
		{
			throw new NotImplementedException();
		}

		public override void SaveBigrams(List<SummarizationQueue.SummarizationParameters> summarizationRequests)
		{
			throw new NotImplementedException();
		}
	}
}
