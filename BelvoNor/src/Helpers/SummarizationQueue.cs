/*
 * Accepts batches of mails to summarize, runs the summarizer off the add-in thread, and feeds the
 * results back into the model and the message store. A loop on a pool thread wakes when requests
 * arrive or every 10 seconds, takes the pending list under the RequestHistory lock, and queues it
 * in batches of 512. Each batch is summarized on a work item, then posted to the add-in thread to
 * add the mails, evaluate stack filters, save results and start bigram computation. Evaluation
 * results are dropped when the account's stack checksum no longer matches the one they were
 * computed against. When the message store reports a finished save and no work is pending or in
 * flight, change monitoring is started after a short delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using BelvoNor.Model;
using Vallenex.Summarizer;
using BelvoNor.Oom;
using Vallenex.Core;
using System.Windows;
using Vallenex.Core.Common.Model;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;

namespace BelvoNor.Helpers
{
	public class SummarizationQueue
	{
		/// <summary>
		/// Holds one mail's filter parameters, the set of stack ids whose filters matched, and the
		/// stack checksum the match was computed against. Params and EvaluationResult are created
		/// on first read, so a read through the property is never null, even right after one is set
		/// to null.
		/// </summary>
		public class EvaluationRequest
		{
			private EvaluationRequestParameters _params;
			private ZoominGuidSet _evaluationResult;
			public ZoominMail modelMail;
			
			public EvaluationRequest(string entryId)
			{
				EntryId = entryId;
			}

			public string EntryId
			{
				get;
				private set;
			}

			public EvaluationRequestParameters Params
			{
				get
				{
					return _params ?? (_params = new EvaluationRequestParameters());	
				}
				set
				{
					_params = value;
				}
			}

			public ZoominGuidSet EvaluationResult
			{
				get
				{
					return _evaluationResult ?? (_evaluationResult = new ZoominGuidSet());	
				}
				set
				{
					_evaluationResult = value;
				}
			}			

			public int EvaluationCheckSum
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Per-mail state for one summarization pass. loadedMail must be set before the batch runs,
		/// because ExecuteSummarizationRequests writes to it without a null check.
		/// </summary>
		public class SummarizationParameters
		{
			public string Entryid;
			public MessageSummarizerRequest Request;
			public EvaluationRequest EvaluationRequest;
			public ZoominMail loadedMail;
			public MessageSummarizerResult SummarizerResult;
			
			public SummarizationParameters(string entryId)
			{
				Entryid = entryId;
				Request = new MessageSummarizerRequest();
				EvaluationRequest = new EvaluationRequest(entryId);
			}
		}

		private const string stacksChangedMessage = "Stacks have changed since we stated evaluating. Bailing out.";
		
		/// <summary>
		/// Set by AddRequests and Exit to wake RunSummarization early, and reset after each wake.
		/// </summary>
		private ManualResetEvent incomingWait = new ManualResetEvent(false);
		private ManualResetEvent processingWait = new ManualResetEvent(true);
		/// <summary>
		/// Entry ids ever accepted by this queue. Nothing here removes them, so a repeated id is
		/// dropped for the queue's lifetime. It is also the lock that guards
		/// _summarizationRequests.
		/// </summary>
		private ZoominStringSet RequestHistory = new ZoominStringSet();
		private List<SummarizationParameters> _summarizationRequests = new List<SummarizationParameters>();

		private ThisAddIn _parent;
		private ZoominAccount _account;
		private MessageStore _messageStore;
		private OomAccount _oomAccount;
		private DateTime startTime;

		private bool _exit;
		private int TotalEmailsSummarized = 0;
		private int TotalEmailsRequested = 0;
		private int TotalEmailsDropped = 0;
		/// <summary>
		/// Number of batches queued but not yet finished on the add-in thread. It is raised in
		/// QueueSummarizationRequests and lowered at the end of each batch's posted continuation,
		/// both under lock(this).
		/// </summary>
		private int _ThreadRequests = 0;

		public SummarizationQueue(ThisAddIn parent, ZoominAccount account)
		{
			_parent = parent;
			// Any exception from the loop is swallowed, and the loop then stops for good.
			System.Threading.ThreadPool.QueueUserWorkItem((ignore) =>
			{
				try
				{
					RunSummarization();
				}
				catch(Exception e)
				{
					e.NOOP();
				}
			});
			startTime = DateTime.UtcNow;
			_account = account;
			_oomAccount = _parent.GetOomAccount(_account);
			// Without an OOM account, _messageStore stays null and every save and the saving-done
			// notification are skipped.
			if (_oomAccount != null)
			{			
				_messageStore = _oomAccount.MessageStore;
				_messageStore.OnSavingProcessFinished += OnSummarizationSavingDone;
			}
		}

		public int Count
		{
			get
			{
				return _summarizationRequests.Count;
			}
		}

		public bool IsRunning
		{
			get
			{
				return (Count > 0 || _ThreadRequests > 0);
			}
		}	
	
		public void Exit()
		{
			_exit = true;
			incomingWait.Set();
			processingWait.Set();
		}

		/// <summary>
		/// Only one account is accepted per queue. Duplicates count toward both totals: with A
		/// already in history, adding [A, B, A] queues B, drops 2 and adds 3 to
		/// TotalEmailsRequested.
		/// </summary>
		public void AddRequests(List<SummarizationParameters> requests, ZoominAccount account)
		{
			if(_account == null)
			{
				_account = account;
			}
			else if(_account != account)
			{
				throw new ArgumentException("The Summarization Queue only support one account for now");
			}

			lock(RequestHistory)
			{
				foreach(var request in requests)
				{
					if(!RequestHistory.ContainsString(request.Entryid))
					{
						RequestHistory.AddString(request.Entryid);
						_summarizationRequests.Add(request);
					}
					else
					{
						TotalEmailsDropped++;
					}
				}				
				TotalEmailsRequested += requests.Count;
			}
			// Set outside the lock so the loop wakes only after the new requests are visible.
			incomingWait.Set();
		}

		private void QueueSummarizationRequests(List<SummarizationParameters> summarizationRequests)
		{
			var batches = ThisAddIn.SplitList(summarizationRequests, 512);
			// The counter is raised before any batch is queued, so IsRunning is already true while
			// the batches wait.
			lock(this)
			{
				_ThreadRequests += batches.Count;
			}
			Bratatra.Framework.Core.Log.Interface.LogManager.Log("Performing {0} summarizations in {1} batches", summarizationRequests.Count, batches.Count);
			for(var i = 0; i < batches.Count; i++)
			{
				var batch = batches[i];
				// batch is declared inside the loop, so each lambda captures its own list.
				Globals.QueueWorkItem(string.Format("Summarization {0} out of {1}", i + 1, batches.Count),
					() => { ExecuteSummarizationRequests(batch, batches.Count); });
			}
		}
	
		/// <summary>
		/// Evaluation runs on a work item. The checksum is checked again on the add-in thread
		/// because the stacks can change before the posted save runs.
		/// </summary>
		public void ExecuteEvaluationRequests(List<EvaluationRequest> evaluationRequests, List<ZoominStack> currentStacks, int checksum, ZoominAccount account)
		{			
			Globals.QueueWorkItem("Evaluation", () => 
			{
				evaluationRequests = ExecuteEvaluationRequestsNoSave(evaluationRequests, currentStacks, checksum, account);
                Globals.AddinThreadPost((notifyingState) =>
				{
                    if (checksum != account.StackContentsChecksum)
                    {
                        Bratatra.Framework.Core.Log.Interface.LogManager.Log(stacksChangedMessage);
                        return;
                    }
					SaveEvaluationToModel(evaluationRequests, account);
					if(_messageStore != null)
					{
						_messageStore.SaveEvaluationResults(evaluationRequests.Select(z => z.modelMail).ToList());
					}
				});
			});
		}

		/// <summary>
		/// If the model update fails, the mail is reloaded and the update retried once. modelMail
		/// can still be null after that, so the parameters are attached only when a mail came back.
		/// </summary>
		public void SaveEvaluationToModel(List<EvaluationRequest> evaluationRequests, ZoominAccount account)
		{
			using(new TimeLogger("notifying model"))
			{
				foreach(var evaluationRequest in evaluationRequests)
				{
					if(!account.UpdateEMailStackMembership(evaluationRequest.EntryId, evaluationRequest.EvaluationResult, evaluationRequest.EvaluationCheckSum, out evaluationRequest.modelMail))
					{
						_parent.ReloadEmail(evaluationRequest.EntryId, account);
						account.UpdateEMailStackMembership(evaluationRequest.EntryId, evaluationRequest.EvaluationResult, evaluationRequest.EvaluationCheckSum, out evaluationRequest.modelMail);																
					}
					if(evaluationRequest.modelMail != null)
					{
						evaluationRequest.modelMail.EvaluationParameters = evaluationRequest.Params;
					}
				}
			}
		}

		public List<EvaluationRequest> ExecuteEvaluationRequestsNoSave(List<EvaluationRequest> evaluationRequests, List<ZoominStack> currentStacks, int checksum, ZoominAccount account)
		{
			using(new TimeLogger(string.Format("Evaluating {0} requests", evaluationRequests.Count)))
			{
				// Each request is tested against every stack, so 3 requests and 4 stacks give 12
				// Evaluate calls. Matching stack ids are added to any existing result set.
				foreach(var evaluationRequest in evaluationRequests)
				{
					foreach(var stack in currentStacks)
					{
						if(stack.Filters.Evaluate(evaluationRequest.Params))
						{							
							evaluationRequest.EvaluationResult.AddGuid(stack.StackID);
						}
					}
					evaluationRequest.EvaluationCheckSum = checksum;
				}
			}
			
			// Checked after the work is done. On a mismatch the requests are already stamped and
			// filled, but the caller gets an empty list and saves nothing.
			if(checksum != account.StackContentsChecksum)
			{
				Bratatra.Framework.Core.Log.Interface.LogManager.Log(stacksChangedMessage);
				return new List<EvaluationRequest>();
			}
			
			return evaluationRequests;
		}

		/// <summary>
		/// Runs on a work item. One summarizer serves the whole batch. The stems go into the
		/// evaluation parameters, and the same parameters object is attached to the loaded mail.
		/// </summary>
		private void ExecuteSummarizationRequests(List<SummarizationParameters> summarizationRequests, int TotalBatchCount)
		{			
			using(new TimeLogger(string.Format("Summarizing {0} emails", summarizationRequests.Count)))
			{
				var summarizer = new MessageSummarizer();
				foreach(var parameters in summarizationRequests)
				{
					var summarizerResult = summarizer.PerformSummarization(parameters.Request);
					parameters.EvaluationRequest.Params.Stems = summarizerResult.Stems;
					parameters.loadedMail.EvaluationParameters = parameters.EvaluationRequest.Params;
					parameters.SummarizerResult = summarizerResult;
				}
			}
			
			Globals.AddinThreadPost((state2) =>
			{	
				foreach(var parameters in summarizationRequests)
				{
					_parent.ZoominModel.AddEMail(parameters.loadedMail, _account);
				}
				
				// The stacks and checksum are read together on the add-in thread, so the
				// evaluation is tied to one consistent snapshot.
				var stacks = _account.Stacks.ToList();
				var checksum = _account.StackContentsChecksum;
				var evaluationResults = ExecuteEvaluationRequestsNoSave(summarizationRequests.Select((parameter) => parameter.EvaluationRequest).ToList(), stacks, checksum, _account);
				var hasEvaluationResults = evaluationResults.Count > 0;
				SaveEvaluationToModel(evaluationResults, _account);
				// Evaluation was discarded, so each result is cleared. A later read through the
				// property yields a new empty set.
				if(!hasEvaluationResults)
				{
					foreach(var parameter in summarizationRequests)
					{
						parameter.EvaluationRequest.EvaluationResult = null;
					}
				}
				if(_messageStore != null)
				{
					_messageStore.SaveSummarizationResults(summarizationRequests);
				}
				RequestAndSaveBigrams(summarizationRequests);
				// Lowered last, so IsRunning stays true until this batch's saves have been
				// requested.
				lock(this)
				{
					_ThreadRequests--;
				}
			});
		}

		/// <summary>
		/// Called by the message store when a save finishes. When idle, it waits briefly and checks
		/// IsRunning again before starting change monitoring, so a batch added in between defers
		/// it.
		/// </summary>
		private void OnSummarizationSavingDone(int savedCount)
		{
			TotalEmailsSummarized += savedCount;
			if(!IsRunning)
			{	
				Bratatra.Framework.Core.Log.Interface.LogManager.Log("Summarization saving done. We're done for these batches! Total: {0} Requested:{1} Dropped:{2}",TotalEmailsSummarized, TotalEmailsRequested, TotalEmailsDropped);
				Globals.DelayAddinThreadPost(() => 
				{ 
					if(!IsRunning)
					{
						if(_oomAccount != null)
						{
							_oomAccount.StartMonitoringChanges();
						}
						Bratatra.Framework.Core.Log.Interface.LogManager.Log("Total time since Summarizer creation:" + (DateTime.UtcNow - startTime));
					}
				},10);
			}
			else
			{
				Bratatra.Framework.Core.Log.Interface.LogManager.Log("Summarization saving done. {0} batches still running. Total: {1}", _ThreadRequests, TotalEmailsSummarized);
			}
		}

		private void RequestAndSaveBigrams(List<SummarizationParameters> summarizationRequests)
		{
			// Bigrams are computed on a pool thread. Only the save is posted back to the add-in
			// thread.
			System.Threading.ThreadPool.QueueUserWorkItem((state) =>
			{
				using(new TimeLogger("Getting " + summarizationRequests.Count + " bigrams"))
				{
					foreach(var request in summarizationRequests)
					{
						request.SummarizerResult.Bigrams = OomMailItem.ComputeBigrams(request.SummarizerResult.FilteredText, 2);
					}
				}						
				Globals.AddinThreadPost((state2) =>
				{
					if(_messageStore != null)
					{
						_messageStore.SaveBigrams(summarizationRequests);
					}
				});
			});
		}

		private void RunSummarization()
		{ 
		   while(!_exit)
		   {
				// Timing out also wakes the loop, so pending requests are picked up at least every
				// 10 seconds.
				incomingWait.WaitOne(10000);
				// The reset comes before GetRequests, so any request added after the swap sets the
				// event again and is handled on the next pass without waiting for the timeout.
				incomingWait.Reset();

				if(!_exit)
				{			
							
					var summarizationRequests = GetRequests();				
					if(summarizationRequests.Count > 0)			
					{ 
						QueueSummarizationRequests(summarizationRequests);										
					}		
				}
			}
		}

		private List<SummarizationParameters> GetRequests()
		{
			List<SummarizationParameters> result;
			lock(RequestHistory)
			{
				// The list is swapped rather than copied, so the caller owns the returned list and
				// AddRequests writes to a fresh one.
				result = _summarizationRequests;
				_summarizationRequests = new List<SummarizationParameters>();
			}	
			return result;
		}
	}
}
