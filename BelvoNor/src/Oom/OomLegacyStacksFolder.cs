/*
 * Keeps stacks as contact items in a legacy Outlook folder and turns folder changes into stack
 * events. LoadStacks reads every contact through OomLegacyStackItem. It then raises one loaded
 * event with all the stacks found, or a stack-needed event when there are none. CreateStack and
 * CreateStacks write stacks into new contact items in the folder. Monitoring is enabled per event
 * type: the created, updated and deleted events hook the folder's item-add, item-change and
 * before-item-move events. Their handlers rebuild the stack from the contact and raise the
 * matching event, and every other event type goes to the base folder.
 */
using Microsoft.Win32;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using System;
using System.Collections.Generic;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;
using BelvoNor.Helpers;
using BelvoNor.Model;
namespace BelvoNor.Oom
{
    public class OomLegacyStacksFolder : OomFolder
    {
        public OomLegacyStacksFolder(OomObject parent, NetOffice.OutlookApi.Folder folder) : base(parent, folder)
        {
        }

        public void LoadStacks()
        {
            LogManager.Log("Loading stacks...");

            var stacksevent = new OomStackLoadedEvent(this);
            // Outlook's Items collection is indexed from 1, so the loop runs from 1 to Count. Each
            // item is disposed after use, whether or not it is a contact.
            for (int i = 1; i <= Items.Count; i++)
            {
                using (var item = Items[i] as IDisposable)
                {
                    var contact = item as ContactItem;
                    if (contact == null)
                    {
                        continue;
                    }

                    // A contact that does not hold a stack returns null and is skipped.
                    var stack = OomLegacyStackItem.LoadStackFromContact(contact);
                    if (stack == null)
                    {
                        continue;
                    }

                    stacksevent.Stacks.Add(stack);
                }
            }

            // Each call raises exactly one event. All stacks go out together in a single loaded
            // event, and with zero stacks an OomStackNeededEvent is raised instead.
            if (stacksevent.Stacks.Count != 0)
            {
                LogManager.Log("Found {0} stacks to load",
                    stacksevent.Stacks.Count);
                RaiseOomEvent(stacksevent);
                return;
            }

            LogManager.Log("No stacks were found. Sending event");
            var stacksneeded = new OomStackNeededEvent(this);
            RaiseOomEvent(stacksneeded);
        }

        public static bool CreateStack(ZoominAccount account, ZoominStack stack)
        {
            // The account's Oom wrapper is looked up through the add-in. The method returns false
            // only when there is no wrapper, and true otherwise, without checking what the
            // folder's CreateStack returned.
            var oom = Globals.ThisAddIn.GetOomAccount(account);
            if (oom == null)
            {
                return false;
            }

            oom.StacksFolder.CreateStack(stack);
            return true;
        }

        public bool CreateStack(ZoominStack stack)
        {
            try
            {
                // A new contact item is added to this folder and the stack is saved into it. A
                // null contact or any exception gives false.
                using (var contact = Items.Add(OlItemType.olContactItem) as ContactItem)
                {
                    if (contact == null)
                    {
                        return false;
                    }

                    return OomLegacyStackItem.SaveStackToContact(contact, stack);
                }
            }
            catch (Exception ex)
            {
                ex.NOOP();
                return false;
            }
        }

        public bool CreateStacks(List<ZoominStack> stacks)
        {
            // The created event carries the whole list and is raised before any contact is saved,
            // and only when the list is not empty. A stack that fails to save is skipped, and the
            // method still returns true.
            var stacksevent = new OomStackCreatedEvent(this);
            stacksevent.Stacks = stacks;
            if (stacksevent.Stacks.Count > 0)
            {
                RaiseOomEvent(stacksevent);
            }

            foreach (var stack in stacks)
            {
                try
                {
                    using (var contact = Items.Add(OlItemType.olContactItem) as ContactItem)
                    {
                        if (contact != null)
                        {
                            OomLegacyStackItem.SaveStackToContact(contact, stack);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.NOOP();
                }
            }
            return true;
        }

        /// <summary>
        /// Adds the three stack event types to the types the base folder monitors.
        /// </summary>
        public override IEnumerable<Type> EnumEventMonitors()
        {
            yield return typeof(OomStackCreatedEvent);
            yield return typeof(OomStackUpdatedEvent);
            yield return typeof(OomStackDeletedEvent);

            foreach (var type in base.EnumEventMonitors())
            {
                yield return type;
            }
        }

        /// <summary>
        /// Each stack event type maps to one Outlook event: created to ItemAdd, updated to
        /// ItemChange, and deleted to the folder's BeforeItemMove. Enabling subscribes the handler
        /// and disabling removes the same handler. Returning true tells the caller the type was
        /// handled here.
        /// </summary>
        protected override bool EnableMonitor(Type evttype, bool enable)
        {
            if (evttype == typeof(OomStackCreatedEvent))
            {
                if (enable)
                {
                    Items.ItemAddEvent += HandleItemAdd;
                }
                else
                {
                    Items.ItemAddEvent -= HandleItemAdd;
                }
                return true;
            }
            else if (evttype == typeof(OomStackUpdatedEvent))
            {
                if (enable)
                {
                    Items.ItemChangeEvent += HandleItemChange;
                }
                else
                {
                    Items.ItemChangeEvent -= HandleItemChange;
                }
                return true;
            }
            else if (evttype == typeof(OomStackDeletedEvent))
            {
                if (enable)
                {
                    Folder.BeforeItemMoveEvent += HandleBeforeItemMove;
                }
                else
                {
                    Folder.BeforeItemMoveEvent -= HandleBeforeItemMove;
                }
                return true;
            }

            return base.EnableMonitor(evttype, enable);
        }

        private void HandleItemAdd(object item)
        {
            // Items that are not IDisposable are ignored, and the rest are disposed when the
            // handler ends. Only a contact that holds a stack raises an event, carrying that
            // single stack.
            var dispitem = item as IDisposable;
            if (dispitem == null)
            {
                return;
            }

            using (dispitem)
            {
                var contact = item as ContactItem;
                if (contact == null)
                {
                    return;
                }

                var stack = OomLegacyStackItem.LoadStackFromContact(contact);
                if (stack == null)
                {
                    return;
                }

                var oomevent = new OomStackCreatedEvent(this);
                oomevent.Stacks.Add(stack);
                RaiseOomEvent(oomevent);
            }
        }

        private void HandleItemChange(object item)
        {
            // Filters items the same way as HandleItemAdd, but raises an updated event.
            var dispitem = item as IDisposable;
            if (dispitem == null)
            {
                return;
            }

            using (dispitem)
            {
                var contact = item as ContactItem;
                if (contact == null)
                {
                    return;
                }

                var stack = OomLegacyStackItem.LoadStackFromContact(contact);
                if (stack == null)
                {
                    return;
                }

                var oomevent = new OomStackUpdatedEvent(this);
                oomevent.Stacks.Add(stack);
                RaiseOomEvent(oomevent);
            }
        }

        /// <summary>
        /// A move out of the folder is reported as a stack deletion. cancel is never set, so the
        /// move goes ahead.
        /// </summary>
        private void HandleBeforeItemMove(object item, MAPIFolder moveto, ref bool cancel)
        {
            var dispitem = item as IDisposable;
            if (dispitem == null)
            {
                return;
            }

            using (dispitem)
            {
                var contact = item as ContactItem;
                if (contact == null)
                {
                    return;
                }

                var stack = OomLegacyStackItem.LoadStackFromContact(contact);
                if (stack == null)
                {
                    return;
                }

                var oomevent = new OomStackDeletedEvent(this);
                oomevent.Stacks.Add(stack);
                RaiseOomEvent(oomevent);
            }

            // The destination folder is disposed after any disposable item has been handled,
            // whether or not that item was a stack contact.
            if (moveto != null)
            {
                moveto.Dispose();
            }
        }
    }
}
