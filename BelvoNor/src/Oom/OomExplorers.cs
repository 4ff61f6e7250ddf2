/*
 * Wraps Outlook's explorer collection and keeps an OomExplorer for each explorer window, keyed by
 * the wrapper's generated ExplorerID. StartUsing wraps the explorers already open, starts
 * listening for new ones and replays the start-up events for the active explorer. Each new
 * explorer is wrapped, added, started and announced with a create event, and close events reaching
 * this object remove the closing wrapper.
 */
using System;
using System.Collections.Generic;

using NO = NetOffice.OutlookApi;
using NOE = NetOffice.OutlookApi.Enums;
using Bratatra.Core;

namespace BelvoNor.Oom
{
	public class OomExplorerCollection : ObservableKeyedCollection<Guid, OomExplorer>
	{
		/// <summary>
		/// The key is the generated Guid, so finding the wrapper for an Outlook explorer needs the
		/// scan in GetOomExplorer.
		/// </summary>
		protected override Guid GetKeyForItem(OomExplorer item)
		{
			return item.ExplorerID;
		}
	}

	public class OomExplorers : OomObjectWrapper<NO.Explorers>
	{		
		private OomExplorerCollection _collection;

		public OomExplorers(OomObject parent, NO.Explorers explorers)
			: base(parent, explorers)
		{
		}

		public NO.Explorers Explorers
		{
			get { return WrappedObject; }
		}

		public OomExplorerCollection Collection
		{
			get { return _collection ?? (_collection = new OomExplorerCollection()); }
		}

		public OomExplorer GetOomExplorer(NO._Explorer explorer)
		{
			if (explorer == null) return null;
			// Linear scan; the first match by == wins, and null comes back when the argument is
			// null or nothing matches.
			foreach (OomExplorer x in Collection)
				if (x.Explorer == explorer)
					return x;
			return null;
		}

		protected override bool HandleOomEvent(OomEvent evt)
		{
			OomExplorerCloseEvent closeevt = evt as OomExplorerCloseEvent;
			if (closeevt != null)
			{
				// The closing explorer leaves the collection before the event passes on to the
				// base handling.
				Collection.Remove(closeevt.Explorer);
			}
			return base.HandleOomEvent(evt);
		}
		
		public override void StartUsing()
		{
			// Explorers already open are wrapped before the new-explorer monitor starts.
			foreach (NO.Explorer explorer in Explorers)
				CreateOomExplorer(explorer);

			StartMonitor(typeof (OomExplorerCreateEvent));
			
			// The active explorer gets its activation, folder-switch and selection events replayed
			// here.
			NO._Explorer activeexp = OomApplication.Application.ActiveExplorer();
			if (activeexp != null)
			{
				OomExplorer oomexp = GetOomExplorer(activeexp);
				if (oomexp != null)
				{
					oomexp.RaiseInitialActive();
				}
			}

			base.StartUsing();
		}

		/// <summary>
		/// Reuses the argument when it is already an Explorer and wraps it otherwise; the wrapper
		/// is added before it starts monitoring, and the create event is raised last.
		/// </summary>
		private OomExplorer CreateOomExplorer(NO._Explorer explorer)
		{
			NO.Explorer exp = explorer as NO.Explorer;
			if (exp == null) exp = new NO.Explorer(explorer);

			OomExplorer oomexp = new OomExplorer(this, exp);
			Collection.Add(oomexp);
			oomexp.StartUsing();

			OomExplorerCreateEvent evt = new OomExplorerCreateEvent(oomexp);
			RaiseOomEvent(evt);
			return oomexp;
		}

		public override IEnumerable<Type> EnumEventMonitors()
		{
			yield return typeof (OomExplorerCreateEvent);
			foreach (Type evttype in base.EnumEventMonitors()) yield return evttype;
		}

		protected override bool EnableMonitor(Type evttype, bool enable)
		{
			NO.Explorers exps = Explorers;

			if (evttype == typeof (OomExplorerCreateEvent))
			{
				if (enable) exps.NewExplorerEvent += HandleNewExplorer;
				else exps.NewExplorerEvent -= HandleNewExplorer;
				return true;
			}
			
			return base.EnableMonitor(evttype, enable);
		}

		private void HandleNewExplorer(NO._Explorer explorer)
		{
			CreateOomExplorer(explorer);
		}
	}
}
