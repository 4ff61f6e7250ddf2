/*
 * Part of the manager component: a nested class of static state flags, the public entry points
 * that run the add-in lifecycle, the delegate types and public events the manager raises, and a
 * lazily created shared instance. Initialize runs host setup, records the calling assembly, then
 * the initialize and startup-complete steps. Finalize runs begin-shutdown and finalize, disposes
 * the component and clears the shared instance, so the next CurrentInstance read builds a new
 * manager. Every event keeps its handler list in a private delegate field and updates it with a
 * compare-and-swap loop instead of a lock. The State flags are static, so all manager instances
 * share them.
 */
using System;
using Microsoft.Win32;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;

using Exception = System.Exception;

using FenveRa.Extensions;

namespace FenveRa
{
	public sealed partial class FenveRaManager : Component
	{
		#region FenveRaManager methods

		#region Internal structures

		/// <summary>
		/// Holds the add-in's flags as public static fields, so every FenveRaManager instance and
		/// any code in the assembly read and write the same values. Nothing in this class locks
		/// them.
		/// </summary>
		internal class State
		{
            /// <summary>
            /// Sets each of the eighteen flags back to the value its declaration gives: false for
            /// all of them except isFirstFolderSwitch, which goes back to true. A flag added to
            /// this class must also be added here, or it keeps its last value across a Restore.
            /// </summary>
            public static void Restore()
            {
                State.isRefreshingFolder = false;
                State.isProcessAllFolders = false;
                State.isShutdown = false;
                State.WasWebViewLoad = false;
                State.isNewExplorerRunning = false;
                State.WasAddinInitialize = false;
                State.isAddinInitialize = false;
                State.BeforeViewSwitchJustNowOccured = false;
                State.isNotifyAddin = false;
                State.OutlookNewExplorerJustNowOccured = false;
                State.WasFirstNewExplorer = false;
                State.isExplorerCloseRunning = false;
                State.isAsyncWordEditorHideRunning = false;
                State.BeforeFolderSwitchJustNowOccuredAndNeedSkipViewSwitch = false;
                State.DisableInCOMAddinsDialogWhenOutlookIsOpened = false;
                State.WasShutdownInApplicationQuit = false;
                State.isRefreshInspectorTabTransaction = false;
                State.isFirstFolderSwitch = true;
            }
			public static bool isRefreshingFolder = false;
			public static bool isProcessAllFolders = false;
            public static bool isShutdown = false;
            public static bool WasWebViewLoad = false; 
			public static bool isNewExplorerRunning = false;
            public static bool OutlookNewExplorerJustNowOccured = false;
            public static bool WasAddinInitialize = false;
            public static bool isAddinInitialize = false;
            public static bool BeforeViewSwitchJustNowOccured = false;
            public static bool BeforeFolderSwitchJustNowOccuredAndNeedSkipViewSwitch = false;
            public static bool isNotifyAddin = false;
            public static bool WasFirstNewExplorer = false;
            public static bool isExplorerCloseRunning = false;
            public static bool isAsyncWordEditorHideRunning = false;
            public static bool DisableInCOMAddinsDialogWhenOutlookIsOpened = false;
            public static bool WasShutdownInApplicationQuit = false;
            public static bool isRefreshInspectorTabTransaction = false;
            /// <summary>
            /// The only flag that starts true. Restore sets it back to true to match this
            /// initializer.
            /// </summary>
            public static bool isFirstFolderSwitch = true;
		}

		#endregion Internal structures

		#endregion FenveRaManager methods

		#region Public methods

        /// <summary>
        /// The steps run in a fixed order: host setup from vstoApp, recording the calling assembly,
        /// then add-in initialize, then startup complete. Each later step may rely on the earlier
        /// ones having run.
        /// </summary>
        public void Initialize(object vstoApp) {
            try {
                this.VSTOInitialize(vstoApp);
                // GetCallingAssembly returns the assembly whose method called Initialize, which is
                // the add-in's own code, not this library. Moving this call into a helper method
                // would make it report this assembly instead.
                this.SetCallingAssembly(System.Reflection.Assembly.GetCallingAssembly());
                // The lifecycle handlers are called directly here rather than by a host event, so
                // sender and arguments are null.
                DoAddinInitialize(null, null);
                DoAddinStartupComplete(null, null);
            }
            catch (Exception ex) {
                // Any exception from any step is caught, shown in a message box with the prefix
                // "Initialize: ", and not rethrown. Steps after the failing one do not run, and
                // the caller gets no other signal.
                MessageBox.Show("Initialize: " + ex.Message);
            }
        }

        /// <summary>
        /// Reverses Initialize: begin-shutdown, then finalize, then disposal of this component,
        /// then clearing of the shared instance.
        /// </summary>
        public void Finalize(object vstoApp) {
            try {
                DoAddinBeginShutdown(null, null);
                DoAddinFinalize(null, null);
                // Dispose runs only after both shutdown steps, so those steps still work on a live
                // component.
                Dispose();
                // Clearing the static reference makes the next CurrentInstance read create a new
                // manager. If an earlier step throws, this line is skipped and CurrentInstance
                // keeps returning the disposed instance.
                currentInstance = null;
            }
            catch (Exception ex) {
                // As in Initialize, the error is shown with the prefix "Finalize: " and swallowed.
                MessageBox.Show("Finalize: " + ex.Message);
            }
        }

		#endregion Public methods

		#region Delegates

		/// <summary>
		/// ComVisible(false) keeps each delegate type out of what the assembly exposes to COM, so
		/// handlers of these types are attached from .NET code.
		/// </summary>
		[ComVisible(false)]
		public delegate void FolderSwitchEx_EventHandler(object sender,FenveRa.FolderSwitchExEventArgs args);
		[ComVisible(false)]
		public delegate void OnComponentInitialize_EventHandler();
		[ComVisible(false)]
		public delegate void NewInspector_EventHandler(object inspectorObj);
		[ComVisible(false)]
		public delegate void BeforeFormInstanceCreate_EventHandler(object sender,FenveRa.BeforeFormInstanceCreateEventArgs args);
		[ComVisible(false)]
		public delegate void NavigationPaneHide_EventHandler(object sender,FenveRa.NavigationPaneHideEventArgs args);
		[ComVisible(false)]
		public delegate void NavigationPaneMinimize_EventHandler(object sender,FenveRa.NavigationPaneMinimizeEventArgs args);
		[ComVisible(false)]
		public delegate void NavigationPaneShow_EventHandler(object sender,FenveRa.NavigationPaneShowEventArgs args);
		[ComVisible(false)]
		public delegate void ReadingPaneHide_EventHandler(object sender,FenveRa.ReadingPaneHideEventArgs args);
		[ComVisible(false)]
		public delegate void ReadingPaneShow_EventHandler(object sender,FenveRa.ReadingPaneShowEventArgs args);
		[ComVisible(false)]
		public delegate void ReadingPaneMove_EventHandler(object sender,FenveRa.ReadingPaneMoveEventArgs args);
		[ComVisible(false)]
		public delegate void TodoBarHide_EventHandler(object sender,FenveRa.TodoBarHideEventArgs args);
		[ComVisible(false)]
		public delegate void TodoBarMinimize_EventHandler(object sender,FenveRa.TodoBarMinimizeEventArgs args);
		[ComVisible(false)]
		public delegate void TodoBarShow_EventHandler(object sender,FenveRa.TodoBarShowEventArgs args);
 		/// <summary>
 		/// Internal, and takes only a sender with no argument object, unlike the public handler
 		/// types around it.
 		/// </summary>
 		[ComVisible(false)]
        internal delegate void ExplorerActivate_EventHandler(object sender);
		[ComVisible(false)]
		public delegate void BeforeFolderSwitchEx_EventHandler(object sender,FenveRa.BeforeFolderSwitchExEventArgs args);
		[ComVisible(false)]
		public delegate void FolderSwitch_EventHandler(object sender,FenveRa.FolderSwitchEventArgs args);
		/// <summary>
		/// Handlers receive an ErrorEventArgs and can set its Handled flag.
		/// </summary>
		[ComVisible(false)]
		public delegate void Error_EventHandler(object sender, ErrorEventArgs args);

		#endregion Delegates

		#region Private data members

		/// <summary>
		/// CurrentInstance uses currentInstance instead.
		/// </summary>
		private static FenveRaManager singleton = null;

		internal static nint showChildWindowWatchObjectInAnyMailInspectorMutex = System.IntPtr.Zero;

		#endregion Private data members

		#region Public properties

		/// <summary>
		/// Category and Description only control how the event is grouped and described in the
		/// designer's property grid.
		/// </summary>
		[Category("Add-in Express")]
		[Description("Occurs when an Outlook explorer goes to a new folder, either as a result of user action or through program code.")]
		public event FolderSwitchEx_EventHandler OBDELIXFolderSwitchEx
		{
			add
			{
				// Snapshot of the current handler list. Delegates are immutable, so this value
				// cannot change under the loop.
				FolderSwitchEx_EventHandler eventHandler = this.folderSwitchExHandler; 
				FolderSwitchEx_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					// Combine builds a new delegate without touching the field. With no handlers
					// yet the result is value itself, and adding the same handler twice lists it
					// twice.
					FolderSwitchEx_EventHandler newHandler = (FolderSwitchEx_EventHandler) System.Delegate.Combine(prevHandler, value);
					// CompareExchange stores newHandler only if the field still holds prevHandler,
					// and it returns whatever was there. If another thread changed the field
					// meanwhile, that returned value differs from prevHandler, so the loop retries
					// from it and neither update is lost.
					eventHandler = System.Threading.Interlocked.CompareExchange<FolderSwitchEx_EventHandler>(ref this.folderSwitchExHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
			remove
			{
				// Remove uses the same retry loop as add, starting from a fresh snapshot.
				FolderSwitchEx_EventHandler eventHandler = this.folderSwitchExHandler;
				FolderSwitchEx_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					// Remove drops the last occurrence of value in the list. Removing a handler
					// that is not present leaves the list unchanged, and removing the only handler
					// leaves null.
					FolderSwitchEx_EventHandler newHandler = (FolderSwitchEx_EventHandler) System.Delegate.Remove(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<FolderSwitchEx_EventHandler>(ref this.folderSwitchExHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
		}

		/// <summary>
		/// Same lock-free add and remove pattern as OBDELIXFolderSwitchEx.
		/// </summary>
		[Category("Add-in Express")]
		[Description("Occurs before Forms Manager is initialized.")]
		public event OnComponentInitialize_EventHandler OnInitialize
		{
			add
			{
				OnComponentInitialize_EventHandler eventHandler = this.onComponentInitializeHandler; 
				OnComponentInitialize_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					// For a parameterless delegate, Combine and Remove behave the same as for the
					// handler types that take a sender and arguments.
					OnComponentInitialize_EventHandler newHandler = (OnComponentInitialize_EventHandler) System.Delegate.Combine(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<OnComponentInitialize_EventHandler>(ref this.onComponentInitializeHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
			remove
			{
				OnComponentInitialize_EventHandler eventHandler = this.onComponentInitializeHandler;
				OnComponentInitialize_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					OnComponentInitialize_EventHandler newHandler = (OnComponentInitialize_EventHandler) System.Delegate.Remove(prevHandler, value);
					// If the swap fails, eventHandler holds the list another thread just stored,
					// and the next pass removes value from that list.
					eventHandler = System.Threading.Interlocked.CompareExchange<OnComponentInitialize_EventHandler>(ref this.onComponentInitializeHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
		}

		[Category("Add-in Express")]
		[Description("Occurs whenever a new inspector window is opened, either as a result of user action or through program code.")]
		public event NewInspector_EventHandler OBDELIXNewInspector
		{
			add
			{
				// Each inspector handler receives only the inspector object, with no sender.
				NewInspector_EventHandler eventHandler = this.newInspectorHandler; 
				NewInspector_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					NewInspector_EventHandler newHandler = (NewInspector_EventHandler) System.Delegate.Combine(prevHandler, value);
					// A successful swap returns prevHandler itself, which ends the loop after a
					// single pass when no other thread interferes.
					eventHandler = System.Threading.Interlocked.CompareExchange<NewInspector_EventHandler>(ref this.newInspectorHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
			remove
			{
				NewInspector_EventHandler eventHandler = this.newInspectorHandler;
				NewInspector_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					NewInspector_EventHandler newHandler = (NewInspector_EventHandler) System.Delegate.Remove(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<NewInspector_EventHandler>(ref this.newInspectorHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
		}

		[Category("Add-in Express")]
		[Description("Occurs before a form instance (of the OBDELIXOlForm type) is created. Allows preventing the creation of the instance.")]
		public event BeforeFormInstanceCreate_EventHandler OBDELIXBeforeFormInstanceCreate
		{
			add
			{
				// Handlers of this event receive a BeforeFormInstanceCreateEventArgs whose Cancel
				// and FormClassType they may change.
				BeforeFormInstanceCreate_EventHandler eventHandler = this.beforeFormInstanceCreateHandler; 
				BeforeFormInstanceCreate_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					BeforeFormInstanceCreate_EventHandler newHandler = (BeforeFormInstanceCreate_EventHandler) System.Delegate.Combine(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<BeforeFormInstanceCreate_EventHandler>(ref this.beforeFormInstanceCreateHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
			remove
			{
				BeforeFormInstanceCreate_EventHandler eventHandler = this.beforeFormInstanceCreateHandler;
				BeforeFormInstanceCreate_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					// Removing a handler while the event is being raised does not affect that
					// raise, because the raiser holds the old delegate instance.
					BeforeFormInstanceCreate_EventHandler newHandler = (BeforeFormInstanceCreate_EventHandler) System.Delegate.Remove(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<BeforeFormInstanceCreate_EventHandler>(ref this.beforeFormInstanceCreateHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
		}

		[Category("Add-in Express")]
		[Description("Occurs when the Navigation Pane (2003, 2007, 2010, 2013), Outlook Bar (2000, 2002) or Folder List (2000, 2002) is hidden.")]
		public event NavigationPaneHide_EventHandler OBDELIXNavigationPaneHide
		{
			add
			{
				// From here to OnError every event repeats the same snapshot, combine and swap
				// loop, and differs only in its delegate type and backing field.
				NavigationPaneHide_EventHandler eventHandler = this.navigationPaneHideHandler; 
				NavigationPaneHide_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					NavigationPaneHide_EventHandler newHandler = (NavigationPaneHide_EventHandler) System.Delegate.Combine(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<NavigationPaneHide_EventHandler>(ref this.navigationPaneHideHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
			remove
			{
				NavigationPaneHide_EventHandler eventHandler = this.navigationPaneHideHandler;
				NavigationPaneHide_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					// Removing value from a null list returns null, so removing before any add
					// leaves the field null.
					NavigationPaneHide_EventHandler newHandler = (NavigationPaneHide_EventHandler) System.Delegate.Remove(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<NavigationPaneHide_EventHandler>(ref this.navigationPaneHideHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
		}

		[Category("Add-in Express")]
		[Description("Occurs when the Navigation Pane (2003, 2007, 2010, 2013) is minimized.")]
		public event NavigationPaneMinimize_EventHandler OBDELIXNavigationPaneMinimize
		{
			add
			{
				NavigationPaneMinimize_EventHandler eventHandler = this.navigationPaneMinimizeHandler; 
				NavigationPaneMinimize_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					// The cast is needed because Combine returns the base Delegate type.
					NavigationPaneMinimize_EventHandler newHandler = (NavigationPaneMinimize_EventHandler) System.Delegate.Combine(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<NavigationPaneMinimize_EventHandler>(ref this.navigationPaneMinimizeHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
			remove
			{
				NavigationPaneMinimize_EventHandler eventHandler = this.navigationPaneMinimizeHandler;
				NavigationPaneMinimize_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					NavigationPaneMinimize_EventHandler newHandler = (NavigationPaneMinimize_EventHandler) System.Delegate.Remove(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<NavigationPaneMinimize_EventHandler>(ref this.navigationPaneMinimizeHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
		}

		[Category("Add-in Express")]
		[Description("Occurs when the Navigation Pane (2003, 2007, 2010, 2013), Outlook Bar (2000, 2002) or Folder List (2000, 2002) is shown, but before any forms (of the OBDELIXOlForm type) are shown.")]
		public event NavigationPaneShow_EventHandler OBDELIXNavigationPaneShow
		{
			add
			{
				NavigationPaneShow_EventHandler eventHandler = this.navigationPaneShowHandler; 
				NavigationPaneShow_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					NavigationPaneShow_EventHandler newHandler = (NavigationPaneShow_EventHandler) System.Delegate.Combine(prevHandler, value);
					// Two threads adding at once each retry until their own Combine result lands,
					// so both handlers end up in the list.
					eventHandler = System.Threading.Interlocked.CompareExchange<NavigationPaneShow_EventHandler>(ref this.navigationPaneShowHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
			remove
			{
				NavigationPaneShow_EventHandler eventHandler = this.navigationPaneShowHandler;
				NavigationPaneShow_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					NavigationPaneShow_EventHandler newHandler = (NavigationPaneShow_EventHandler) System.Delegate.Remove(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<NavigationPaneShow_EventHandler>(ref this.navigationPaneShowHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
		}

		[Category("Add-in Express")]
		[Description("Occurs when the Reading Pane is hidden.")]
		public event ReadingPaneHide_EventHandler OBDELIXReadingPaneHide
		{
			add
			{
				ReadingPaneHide_EventHandler eventHandler = this.readingPaneHideHandler; 
				ReadingPaneHide_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					// With one handler already present, Combine yields a two-entry list that calls
					// the existing handler first, then value.
					ReadingPaneHide_EventHandler newHandler = (ReadingPaneHide_EventHandler) System.Delegate.Combine(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<ReadingPaneHide_EventHandler>(ref this.readingPaneHideHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
			remove
			{
				ReadingPaneHide_EventHandler eventHandler = this.readingPaneHideHandler;
				ReadingPaneHide_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					ReadingPaneHide_EventHandler newHandler = (ReadingPaneHide_EventHandler) System.Delegate.Remove(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<ReadingPaneHide_EventHandler>(ref this.readingPaneHideHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
		}

		[Category("Add-in Express")]
		[Description("Occurs when the Reading Pane is shown, but before any forms (of the OBDELIXOlForm type) are shown. Allows determining the layout in which the Reading Pane is shown.")]
		public event ReadingPaneShow_EventHandler OBDELIXReadingPaneShow
		{
			add
			{
				ReadingPaneShow_EventHandler eventHandler = this.readingPaneShowHandler; 
				ReadingPaneShow_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					ReadingPaneShow_EventHandler newHandler = (ReadingPaneShow_EventHandler) System.Delegate.Combine(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<ReadingPaneShow_EventHandler>(ref this.readingPaneShowHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
			remove
			{
				ReadingPaneShow_EventHandler eventHandler = this.readingPaneShowHandler;
				ReadingPaneShow_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					ReadingPaneShow_EventHandler newHandler = (ReadingPaneShow_EventHandler) System.Delegate.Remove(prevHandler, value);
					// Comparing the returned value with prevHandler as object checks for the same
					// delegate instance, not delegate equality.
					eventHandler = System.Threading.Interlocked.CompareExchange<ReadingPaneShow_EventHandler>(ref this.readingPaneShowHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
		}

		[Category("Add-in Express")]
		[Description("Occurs when the Reading Pane position is changed. Allows determining the layout in which the Reading Pane is shown.")]
		public event ReadingPaneMove_EventHandler OBDELIXReadingPaneMove
		{
			add
			{
				ReadingPaneMove_EventHandler eventHandler = this.readingPaneMoveHandler; 
				ReadingPaneMove_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					ReadingPaneMove_EventHandler newHandler = (ReadingPaneMove_EventHandler) System.Delegate.Combine(prevHandler, value);
					// Adding null as value leaves the list unchanged, because Combine ignores a
					// null operand.
					eventHandler = System.Threading.Interlocked.CompareExchange<ReadingPaneMove_EventHandler>(ref this.readingPaneMoveHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
			remove
			{
				ReadingPaneMove_EventHandler eventHandler = this.readingPaneMoveHandler;
				ReadingPaneMove_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					ReadingPaneMove_EventHandler newHandler = (ReadingPaneMove_EventHandler) System.Delegate.Remove(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<ReadingPaneMove_EventHandler>(ref this.readingPaneMoveHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
		}

		[Category("Add-in Express")]
		[Description("Occurs when the Todo Bar is hidden (Outlook 2007-2010 only).")]
		public event TodoBarHide_EventHandler OBDELIXTodoBarHide
		{
			add
			{
				TodoBarHide_EventHandler eventHandler = this.todoBarHideHandler; 
				TodoBarHide_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					// The Description text limits this event to certain Outlook versions, but
					// nothing in this accessor checks the version.
					TodoBarHide_EventHandler newHandler = (TodoBarHide_EventHandler) System.Delegate.Combine(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<TodoBarHide_EventHandler>(ref this.todoBarHideHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
			remove
			{
				TodoBarHide_EventHandler eventHandler = this.todoBarHideHandler;
				TodoBarHide_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					TodoBarHide_EventHandler newHandler = (TodoBarHide_EventHandler) System.Delegate.Remove(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<TodoBarHide_EventHandler>(ref this.todoBarHideHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
		}

		[Category("Add-in Express")]
		[Description("Occurs when the Todo Bar is minimized (Outlook 2007-2010 only).")]
		public event TodoBarMinimize_EventHandler OBDELIXTodoBarMinimize
		{
			add
			{
				TodoBarMinimize_EventHandler eventHandler = this.todoBarMinimizeHandler; 
				TodoBarMinimize_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					TodoBarMinimize_EventHandler newHandler = (TodoBarMinimize_EventHandler) System.Delegate.Combine(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<TodoBarMinimize_EventHandler>(ref this.todoBarMinimizeHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
			remove
			{
				TodoBarMinimize_EventHandler eventHandler = this.todoBarMinimizeHandler;
				TodoBarMinimize_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					TodoBarMinimize_EventHandler newHandler = (TodoBarMinimize_EventHandler) System.Delegate.Remove(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<TodoBarMinimize_EventHandler>(ref this.todoBarMinimizeHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
		}

		[Category("Add-in Express")]
		[Description("Occurs when the Todo Bar is shown, but before any forms (of the OBDELIXOlForm type) are shown.")]
		public event TodoBarShow_EventHandler OBDELIXTodoBarShow
		{
			add
			{
				TodoBarShow_EventHandler eventHandler = this.todoBarShowHandler; 
				TodoBarShow_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					TodoBarShow_EventHandler newHandler = (TodoBarShow_EventHandler) System.Delegate.Combine(prevHandler, value);
					// The field may be read or written by other threads between the snapshot and
					// the swap, which is why the loop rechecks before storing.
					eventHandler = System.Threading.Interlocked.CompareExchange<TodoBarShow_EventHandler>(ref this.todoBarShowHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
			remove
			{
				TodoBarShow_EventHandler eventHandler = this.todoBarShowHandler;
				TodoBarShow_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					TodoBarShow_EventHandler newHandler = (TodoBarShow_EventHandler) System.Delegate.Remove(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<TodoBarShow_EventHandler>(ref this.todoBarShowHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
		}

		[Category("Add-in Express")]
		[Description("Occurs when OBDELIXOlFormaManager generates an exception.")]
		public event Error_EventHandler OnError
		{
			add
			{
				Error_EventHandler eventHandler = this.errorHandler; 
				Error_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					// Handlers for errors are combined like every other event. Each one gets the
					// same ErrorEventArgs, so a Handled value set by one handler is visible to the
					// handlers after it.
					Error_EventHandler newHandler = (Error_EventHandler) System.Delegate.Combine(prevHandler, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<Error_EventHandler>(ref this.errorHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
			remove
			{
				Error_EventHandler eventHandler = this.errorHandler;
				Error_EventHandler prevHandler;
				do
				{
					prevHandler = eventHandler;
					Error_EventHandler newHandler = (Error_EventHandler) System.Delegate.Remove(prevHandler, value);
					// On success the field holds the list without value; on a lost race the loop
					// repeats against the newer list.
					eventHandler = System.Threading.Interlocked.CompareExchange<Error_EventHandler>(ref this.errorHandler, newHandler, prevHandler);
				}
				while ((object) eventHandler != (object) prevHandler);
			}
		}

		#endregion Events

		#region Public Properties

		/// <summary>
		/// Creates the shared manager on first read and again after Finalize has cleared it.
		/// Otherwise it returns the same instance each time.
		/// </summary>
		public static FenveRaManager CurrentInstance {
			get {
				// The null check is the only guard, so a null currentInstance, whether never set
				// or cleared by Finalize, triggers creation.
				if(currentInstance == null) {
					// Activator.CreateInstance with a Type needs a public parameterless
					// constructor and throws if there is none.
					currentInstance = Activator.CreateInstance(typeof(FenveRaManager)) as FenveRaManager;
					// The "as" cast only yields null if CreateInstance returns something other
					// than a FenveRaManager. This check turns that case into an
					// ApplicationException instead of returning null.
					if (currentInstance == null) {
						throw new ApplicationException("Can't create an instance of the " + typeof(FenveRaManager).FullName + " class.");
					}
				}
				// From here on the instance stays cached until Finalize sets the field back to
				// null.
				return currentInstance;
			}
		}
		#endregion Public Properties

		/// <summary>
		/// The backing field of CurrentInstance, written only by that getter and by Finalize.
		/// </summary>
		private static FenveRaManager currentInstance = null;
	}
}
