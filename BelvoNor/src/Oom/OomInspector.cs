/*
 * Holds two helpers for Outlook inspector windows. OomInspector wraps one inspector and watches
 * only its close event, which becomes an OomInspectorCloseEvent passed through its own dispatcher
 * and then the base class. VallenexInspectorEvents subscribes to nine inspector events in its
 * constructor and drops all nine when the inspector closes.
 */
using System;
using System.Collections.Generic;

using NO = NetOffice.OutlookApi;
using NOE = NetOffice.OutlookApi.Enums;

namespace BelvoNor.Oom
{
	public class OomInspector : OomObjectWrapper<NO.Inspector>
	{
		/// <summary>
		/// Generated per wrapper, independent of the Outlook object.
		/// </summary>
		private Guid _inspid = Guid.NewGuid();
		private OomEventDispatcher _evtdisp;

		public OomInspector(OomObject parent, NO.Inspector inspector)
			: base (parent, inspector)
		{
		}

		public NO.Inspector	Inspector				{ get { return WrappedObject; } }
		public Guid					InspectorID				{ get { return _inspid; } }
		public OomEventDispatcher	EventDispatcher		{ get { return _evtdisp ?? (_evtdisp = new OomEventDispatcher()); } }

		public bool InspectorEquals(NO.Inspector inspector)
		{
			// Reference identity, so a different wrapper object for the same inspector compares
			// unequal.
			return ReferenceEquals(inspector, Inspector);
		}

		protected override bool HandleOomEvent(OomEvent evt)
		{
			// A false from the dispatcher stops the event before the base handling.
			if (EventDispatcher.DispatchEvent(evt) == false) return false;
			return base.HandleOomEvent(evt);
		}

		/// <summary>
		/// Starts only the close monitor.
		/// </summary>
		public override void StartUsing()
		{
			StartMonitor(typeof(OomInspectorCloseEvent));
		}

		public override IEnumerable<Type> EnumEventMonitors()
		{
			yield return typeof(OomInspectorCloseEvent);
			foreach (Type evttype in base.EnumEventMonitors())
				yield return evttype;
		}

		/// <summary>
		/// Attaches or detaches HandleClose for the close type and hands any other type to the base
		/// class.
		/// </summary>
		protected override bool EnableMonitor(Type evttype, bool enable)
		{
			NO.Inspector insp = Inspector;

			if (evttype == typeof(OomInspectorCloseEvent))
			{
				if (enable) insp.CloseEvent += HandleClose;
				else insp.CloseEvent -= HandleClose;
				return true;
			}

			return base.EnableMonitor(evttype, enable);
		}

		private void HandleClose()
		{
			OomInspectorCloseEvent evt = new OomInspectorCloseEvent(this);
			RaiseOomEvent(evt);
		}
	}

	public class VallenexInspectorEvents
	{
		/// <summary>
		/// Inspector whose events are subscribed; kept so OnClose can detach the same handlers.
		/// </summary>
		private NO.Inspector m_evt;

		public VallenexInspectorEvents(NO.Inspector evt)
		{
			m_evt = evt;
			m_evt.CloseEvent += OnClose;
			m_evt.ActivateEvent += OnActivate;
			m_evt.AttachmentSelectionChangeEvent += OnAttachmentSelectionChange;
			m_evt.BeforeMaximizeEvent += OnBeforeMaximize;
			m_evt.BeforeMinimizeEvent += OnBeforeMinimize;
			m_evt.BeforeMoveEvent += OnBeforeMove;
			m_evt.BeforeSizeEvent += OnBeforeSize;
			m_evt.DeactivateEvent += OnDeactivate;
			m_evt.PageChangeEvent += OnPageChange;
		}

		/// <summary>
		/// Detaches all nine handlers, this one included, so the closed inspector's events no
		/// longer reference this object.
		/// </summary>
		private void OnClose()
		{
			m_evt.CloseEvent -= OnClose;
			m_evt.ActivateEvent -= OnActivate;
			m_evt.AttachmentSelectionChangeEvent -= OnAttachmentSelectionChange;
			m_evt.BeforeMaximizeEvent -= OnBeforeMaximize;
			m_evt.BeforeMinimizeEvent -= OnBeforeMinimize;
			m_evt.BeforeMoveEvent -= OnBeforeMove;
			m_evt.BeforeSizeEvent -= OnBeforeSize;
			m_evt.DeactivateEvent -= OnDeactivate;
			m_evt.PageChangeEvent -= OnPageChange;
		}

		private void OnPageChange(ref string ActivePageName)
		{
			
		}

		private void OnDeactivate()
		{
			
		}

		private void OnBeforeSize(ref bool Cancel)
		{
			
		}

		private void OnBeforeMove(ref bool Cancel)
		{
			
		}

		private void OnBeforeMinimize(ref bool Cancel)
		{
			
		}

		private void OnBeforeMaximize(ref bool Cancel)
		{
			
		}

		private void OnAttachmentSelectionChange()
		{
			
		}

		private void OnActivate()
		{
			
		}
	}
}
