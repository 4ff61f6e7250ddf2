/*
 * Maps mail items in an Outlook folder to stacks. LoadStacks scans the folder once and raises a
 * loaded event with the stacks found, or a needed event if there are none, while CreateStack saves
 * a stack into a new mail item. Monitors are enabled per event type and attach Outlook handlers
 * that rebuild the stack from the affected item and raise created, updated or deleted events.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using Bratatra.Framework.Core.Log.Interface;
using BelvoNor.Model;

#endregion

namespace BelvoNor.Oom
{
	#region

	#endregion

	public class OomStacksFolder : OomFolder
	{
		#region Constructors

		public OomStacksFolder(OomObject parent, Folder folder) : base(parent, folder)
		{
		}

		#endregion

		#region Methods

		public void LoadStacks()
		{
			LogManager.Log("Loading stacks...");

			// initiate event
			var loadedArgs = new OomStackLoadedEvent(this);

			// Outlook item collections are indexed from 1, so the loop runs up to Count inclusive.
			for (int i = 1; i <= Items.Count; i++)
			{
				var item = Items[i];
				// Each item is disposed after use, whether or not it yields a stack.
				using (var obj = item as IDisposable)
				{
					var mail = item as MailItem;
					if (mail == null)
						continue;

					var stack = OomStackItem.LoadStackFromMail(mail);
					if (stack == null)
						continue;

					loadedArgs.Stacks.Add(stack);
				}
			}

			if (loadedArgs.Stacks.Count > 0)
			{
				LogManager.Log("Found {0} stacks to load", loadedArgs.Stacks.Count);

				RaiseOomEvent(loadedArgs);
			}
			else
			{
				LogManager.Log("No stacks were found. Sending event");
				var evnt = new OomStackNeededEvent(this);
				RaiseOomEvent(evnt);
			}
		}

		public static bool CreateStack(ZoominAccount account, ZoominStack stack)
		{
			// Returns false only when the account has no Outlook counterpart; otherwise it reports
			// true whatever the folder's CreateStack returns.
			var oomAccount = Globals.ThisAddIn.GetOomAccount(account);
			if (oomAccount == null)
				return false;

			oomAccount.StacksFolder.CreateStack(stack);

			return true;
		}

		public bool CreateStack(ZoominStack stack)
		{
			// Any exception from adding, moving or saving is swallowed and reported as false.
			try
			{
				var temp = Folder.Items.Add(OlItemType.olMailItem) as MailItem;
				if (temp == null)
					return false;

				// The new item is moved into this same folder, and the stack is saved into the
				// item that Move returns.
				var created = (MailItem) temp.Move(Folder);
				var result = OomStackItem.SaveStackToMail(created, stack);

				temp.Dispose();
				created.Dispose();

				return result;
			}
			catch (Exception oEx)
			{
				Bratatra.Core.Helper.ObjectHelper.NOOP(oEx);
				return false;
			}
		}

		public bool CreateStacks(List<ZoominStack> stacks)
		{
			// The created event carries the whole input list and is raised before any item is
			// made; the individual CreateStack results are ignored, and the method always returns
			// true.
			var evnt = new OomStackCreatedEvent(this);
			evnt.Stacks = stacks;

			// raise event
			if (evnt.Stacks.Count > 0)
				RaiseOomEvent(evnt);

			// create stacks
			foreach (var stack in stacks)
				CreateStack(stack);

			return true;
		}

		#endregion

		#region Event Monitors

		public override IEnumerable<Type> EnumEventMonitors()
		{
			yield return typeof (OomStackCreatedEvent);
			yield return typeof (OomStackUpdatedEvent);
			yield return typeof (OomStackDeletedEvent);


			// return base monitors
			foreach (var type in base.EnumEventMonitors())
				yield return type;
		}

		/// <summary>
		/// Created maps to ItemAdd, updated maps to ItemChange and deleted maps to the folder's
		/// BeforeItemMove; any other type goes to the base, and true means the type was handled
		/// here.
		/// </summary>
		protected override bool EnableMonitor(Type evttype, bool enable)
		{
			if (evttype == typeof (OomStackCreatedEvent))
			{
				if (enable)
					Items.ItemAddEvent += HandleItemAdd;
				else
					Items.ItemAddEvent -= HandleItemAdd;

				return true;
			}
			if (evttype == typeof (OomStackUpdatedEvent))
			{
				if (enable)
					Items.ItemChangeEvent += HandleItemChange;
				else
					Items.ItemChangeEvent -= HandleItemChange;

				return true;
			}
			if (evttype == typeof (OomStackDeletedEvent))
			{
				if (enable)
					Folder.BeforeItemMoveEvent += HandleBeforeItemMove;
				else
					Folder.BeforeItemMoveEvent -= HandleBeforeItemMove;

				return true;
			}

			return base.EnableMonitor(evttype, enable);
		}

		private void HandleItemAdd(object item)
		{
			var obj = item as MailItem;
			if (obj == null)
				return;

			var stack = OomStackItem.LoadStackFromMail(obj);
			if (stack == null)
				return;

			var evnt = new OomStackCreatedEvent(this);

			evnt.Stacks.Add(stack);

			RaiseOomEvent(evnt);
		}

		private void HandleItemChange(object item)
		{
			var obj = item as MailItem;
			if (obj == null)
				return;

			var stack = OomStackItem.LoadStackFromMail(obj);
			if (stack == null)
				return;

			var evnt = new OomStackUpdatedEvent(this);

			evnt.Stacks.Add(stack);

			RaiseOomEvent(evnt);
		}

		/// <summary>
		/// Any move of a stack mail out of this folder is reported as a deletion; cancel is left
		/// unchanged, so the move goes ahead.
		/// </summary>
		private void HandleBeforeItemMove(object item, MAPIFolder moveto, ref bool cancel)
		{
			var obj = item as MailItem;
			if (obj == null)
				return;

			var stack = OomStackItem.LoadStackFromMail(obj);
			if (stack == null)
				return;

			var evnt = new OomStackDeletedEvent(this);
			evnt.Stacks.Add(stack);

			RaiseOomEvent(evnt);
		}

	    #endregion
	}
}
