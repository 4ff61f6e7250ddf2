/*
 * Watches host windows for particular child windows and reacts to them through window-message
 * wrapper classes. Two watch objects poll in DoExecute. They look up a child window of a given
 * item type under a host, test whether it and the host are visible, and then notify the host
 * either by posting or by a synchronous send serialized through a named mutex. A third watch
 * object tracks visibility changes of one child window and sends a preview-on or preview-off
 * message on each transition. Each message class derives from CustomWindowMessage and returns its
 * message name from GetMessageName. Its ProcessMessage forwards wParam and lParam either to a
 * delegate or to FenveRaManager. Dispose overrides drop or dispose held references before calling
 * the base.
 */
using System;
using FenveRa.Extensions;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FenveRa
{
	#region ShowChildWindowWatchObject + ShowChildWindowMessage messages
	/// <summary>
	/// Polls the handle finder for a child window of one item type under the host. Once that window
	/// has a non-empty rectangle and both it and the host are visible, the host is notified. The
	/// watch stops after a notification that yields zero, or when its lifetime runs out.
	/// </summary>
	internal class ShowChildWindowWatchObject : HostHandleWatchObject
	{
		private IHandleFinder _handleFinder;
		private ShowChildWindowMessage _showChildWindowMessage;
		/// <summary>
		/// Looked up again on every DoExecute call rather than cached between calls.
		/// </summary>
		private nint _requiredWindowHandle = IntPtr.Zero;
		private VisibleState _visibleState = VisibleState.Unknown;
		private int _hostVersion;
		/// <summary>
		/// Passed to the handle finder and also sent as the message wParam, so the receiver learns
		/// which item type became visible.
		/// </summary>
		private int _itemType;
		/// <summary>
		/// True posts the notification without waiting for a reply. The result then stays 0, so the
		/// watch stops right after the first post.
		/// </summary>
		private bool _makePostMessage;
		/// <summary>
		/// Counts down on reads of StopWatch, not on DoExecute calls. It starts at 500 in the
		/// constructor.
		/// </summary>
		private uint lifeTime;

		public ShowChildWindowWatchObject(IHandleFinder handleFinder, nint receiverHandle, nint hostHandle, int hostVersion, int itemType, bool makePostMessage)
		{
			this._handleFinder = handleFinder;
			this._showChildWindowMessage = new ShowChildWindowMessage(receiverHandle, hostHandle, null);
			this.hostHandle = hostHandle;
			this._hostVersion = hostVersion;
			this._itemType = itemType;
			this._makePostMessage = makePostMessage;
			this.lifeTime = 500;
		}

		/// <summary>
		/// Reading this property has a side effect. With lifeTime at 500, the first 500 reads count
		/// it down to 0, and the 501st read sets _stopWatch. Any extra read, such as logging or a
		/// debugger watch, shortens the watch's life.
		/// </summary>
		public override bool StopWatch
		{
			get { 
				if (this.lifeTime > 0)
					this.lifeTime--;
				else
					_stopWatch = true;

				return base.StopWatch;
			}
			// Setting passes straight to the base and leaves lifeTime untouched.
			set { base.StopWatch = value; }
		}

		/// <summary>
		/// Checks whether the window is missing or has no size
		/// </summary>
		/// <param name="handle">window handle</param>
		/// <returns></returns>
		private bool EmptySize(nint handle)
		{
			// A handle that is not a window counts as empty, so DoExecute treats it as not
			// visible.
			bool result = false;
			if (WindowsAPI.IsWindow(handle))
			{
				WindowsAPI.RECT rect = new WindowsAPI.RECT();
				// The return value of GetWindowRect is ignored. If the call fails, the
				// zero-initialized rect gives a sum of 0 and reads as empty.
				WindowsAPI.GetWindowRect(handle, out rect);
				// Width plus height must be positive. A 0x0 window is empty, but a 10x0 window
				// gives a sum of 10 and counts as not empty.
				result = (rect.Right - rect.Left + rect.Bottom - rect.Top <= 0);
			}
			else
				result = true;
			return result;
		}

		protected override void DoExecute(int Message)
		{
			// After Dispose clears the finder, further calls do nothing.
			if (this._handleFinder == null)
				return;
			_requiredWindowHandle = _handleFinder.GetAppWindowHandle(_hostVersion, _itemType, hostHandle);
			if (_requiredWindowHandle != IntPtr.Zero)
			{
				// All three checks must pass: a non-empty child, a visible child and a visible
				// host.
				if (!EmptySize(_requiredWindowHandle) && WindowsAPI.IsWindowVisible(_requiredWindowHandle) && WindowsAPI.IsWindowVisible(hostHandle))
					_visibleState = VisibleState.Visible;
				else
					_visibleState = VisibleState.Unvisible;

				if (_visibleState == VisibleState.Visible)
				{
					int result = 0;
					if (_makePostMessage)
					{
						Log.AddMessage("ShowChildWindowWatchObject.ShowChildWindowMessage.PostMessage");
						this._showChildWindowMessage.PostMessage(hostHandle, (IntPtr) this._itemType);
					}
					else
					{
						Log.AddMessage("ShowChildWindowWatchObject.ShowChildWindowMessage.SendMessage");
						// The send runs under the shared engine mutex. A non-zero reply leaves the
						// watch running so the notification is tried again on a later call.
						result = (int)this._showChildWindowMessage.SendMessageSync(hostHandle, (IntPtr)this._itemType, Mutexes.ADXOLWatchEngineSendMessage, WatchEngineIsHook);
					}
					if (result == 0)
					{
						Log.AddMessage("ShowChildWindowWatchObject.StopWatch");
						this.StopWatch = true;
					}
					else
						this._visibleState = VisibleState.Unvisible;
				}
			}
		}

		/// <summary>
		/// Owns the message object it created in the constructor and disposes it. Clearing the
		/// finder makes any later DoExecute a no-op.
		/// </summary>
		public override void Dispose()
		{
			this._handleFinder = null;
			if (_showChildWindowMessage != null)
			{
				this._showChildWindowMessage.Dispose();
				this._showChildWindowMessage = null;

			}
			base.Dispose();
		}
	}
	#endregion

	#region ShowChildWindowWatchObjectInAnyMailInspector
	/// <summary>
	/// Same polling and notification as ShowChildWindowWatchObject, but the item type is chosen on
	/// each call. A mail inspector window is tried first and is notified by synchronous send. For
	/// the three older host versions only, a Word mail inspector window is tried next and is
	/// notified by post.
	/// </summary>
	internal class ShowChildWindowWatchObjectInAnyMailInspector : HostHandleWatchObject
	{
		private IHandleFinder _handleFinder;
		private ShowChildWindowMessage _showChildWindowMessage;
		private nint _requiredWindowHandle = IntPtr.Zero;
		private VisibleState _visibleState = VisibleState.Unknown;
		private int _hostVersion;
		private int _itemType;
		private bool _makePostMessage;
		/// <summary>
		/// Counts down on StopWatch reads exactly as in ShowChildWindowWatchObject, starting at
		/// 500.
		/// </summary>
		private uint lifeTime;

		public ShowChildWindowWatchObjectInAnyMailInspector(IHandleFinder handleFinder, nint receiverHandle, nint hostHandle, int hostVersion)
		{
			this._handleFinder = handleFinder;
			this._showChildWindowMessage = new ShowChildWindowMessage(receiverHandle, hostHandle, null);
			this.hostHandle = hostHandle;
			this._hostVersion = hostVersion;
			this.lifeTime = 500;
		}

		/// <summary>
		/// Each read decrements lifeTime until it reaches 0; the next read then sets _stopWatch.
		/// </summary>
		public override bool StopWatch
		{
			get {
				if (this.lifeTime > 0)
					this.lifeTime--;
				else
					_stopWatch = true;

				return base.StopWatch;
			}
			set { base.StopWatch = value; }
		}

		private bool EmptySize(nint handle)
		{
			bool result = false;
			if (WindowsAPI.IsWindow(handle))
			{
				WindowsAPI.RECT rect = new WindowsAPI.RECT();
				WindowsAPI.GetWindowRect(handle, out rect);
				// The same width-plus-height test as above: a sum of 0 or less counts as empty.
				result = (rect.Right - rect.Left + rect.Bottom - rect.Top <= 0);
			}
			else
				result = true;
			return result;
		}

		protected override void DoExecute(int Message)
		{
			if (this._handleFinder == null)
				return;

			// Reset first so both lookups run on every call. The following check is therefore
			// always true.
			_requiredWindowHandle = IntPtr.Zero;
			if (_requiredWindowHandle == IntPtr.Zero)
			{
				_requiredWindowHandle = _handleFinder.GetAppWindowHandle(_hostVersion, (int)ItemType.OlMailInspector, hostHandle);
				if (_requiredWindowHandle != IntPtr.Zero)
				{
					Log.AddMessage("*** Found OlMailInspector 1");
					this._itemType = (int)ItemType.OlMailInspector;
					// A mail inspector gets a synchronous send, so a non-zero reply keeps the
					// watch alive.
					this._makePostMessage = false;
				}
			}
			if (_requiredWindowHandle == IntPtr.Zero)
			{
				// The Word mail inspector fallback is tried only for v2000, v2002 and v2003.
				if (_hostVersion == (int)OBDELIXOutlookVersion.v2000 || _hostVersion == (int)OBDELIXOutlookVersion.v2002 || _hostVersion == (int)OBDELIXOutlookVersion.v2003)
				{
					_requiredWindowHandle = _handleFinder.GetAppWindowHandle(_hostVersion, (int)ItemType.OlWordMailInspector, hostHandle);
					if (_requiredWindowHandle != IntPtr.Zero)
					{
						Log.AddMessage("*** Found OlWordMailInspector 2");
						this._itemType = (int)ItemType.OlWordMailInspector;
						// The Word mail inspector is notified by post, so finding it visible stops
						// the watch at once.
						this._makePostMessage = true;
					}
				}
			}
			// If neither lookup found a window, this call changes nothing.
			if (_requiredWindowHandle != IntPtr.Zero)
			{
				if (!EmptySize(_requiredWindowHandle) && WindowsAPI.IsWindowVisible(_requiredWindowHandle) && WindowsAPI.IsWindowVisible(hostHandle))
					_visibleState = VisibleState.Visible;
				else
					_visibleState = VisibleState.Unvisible;

				if (_visibleState == VisibleState.Visible)
				{
					int result = 0;
					if (_makePostMessage)
					{
						Log.AddMessage("ShowChildWindowWatchObject.ShowChildWindowMessage.PostMessage");
						this._showChildWindowMessage.PostMessage(hostHandle, (IntPtr)this._itemType);
					}
					else
					{
						Log.AddMessage("ShowChildWindowWatchObject.ShowChildWindowMessage.SendMessage");
						result = (int)this._showChildWindowMessage.SendMessageSync(hostHandle, (IntPtr)this._itemType, Mutexes.ADXOLWatchEngineSendMessage, WatchEngineIsHook);
					}
					// A posted notification leaves result at 0, so it always reaches the stop
					// branch.
					if (result == 0)
					{
						Log.AddMessage("ShowChildWindowWatchObject.StopWatch");
						this.StopWatch = true;
					}
					else
						this._visibleState = VisibleState.Unvisible;
				}
			}
		}

		public override void Dispose()
		{
			this._handleFinder = null;
			if (_showChildWindowMessage != null)
			{
				this._showChildWindowMessage.Dispose();
				this._showChildWindowMessage = null;

			}

			base.Dispose();
		}
	}
	#endregion

	#region AddSearchEngineMessage
	/// <summary>
	/// Forwards wParam to the supplied handler with 0 as the second argument; lParam is ignored.
	/// </summary>
	internal class AddSearchEngineMessage : CustomWindowMessage
	{
		private Window_EventHandler _handler;

		public AddSearchEngineMessage(IntPtr receiverHandle, Window_EventHandler handler) : base(receiverHandle)
		{
			if (handler != null)
			{
				// The field starts null, so this just stores the handler. A null handler leaves it
				// unset.
				_handler += handler;
			}
		}

		protected override string GetMessageName()
		{
			return WatchEngineMessages.msgAddSearchEngine.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (_handler != null)
			{
				_handler(wParam, 0);
			}
			else
				throw new Exception("AddSearchEngineMessage: handler does not set");
			return IntPtr.Zero;
		}
	}
	#endregion
	
	#region ShowSearchWindowMessage
	/// <summary>
	/// Forwards wParam as a handle and lParam converted to int to the handler. It throws if no
	/// handler was supplied.
	/// </summary>
	internal class ShowSearchWindowMessage : CustomWindowMessage
	{
		private Window_EventHandler _handler;

		public ShowSearchWindowMessage(IntPtr receiverHandle, Window_EventHandler handler) : base(receiverHandle)
		{
			if (handler != null)
			{
				_handler += handler;
			}
		}

		/// <summary>
		/// Adds nothing beyond the base Dispose.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
		}

		protected override string GetMessageName()
		{
			return WatchEngineMessages.msgSearchWindowEngineShow.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			IntPtr param1 = wParam;
			// lParam carries an integer argument, not a pointer, for this message.
			int param2 = (int)lParam;
			if (_handler != null)
			{
				_handler(param1, param2);
			}
			else
				throw new Exception("ShowSearchWindowMessage: handler does not set");
			return IntPtr.Zero;
		}
	}
	#endregion
	
	#region HideSearchWindowMessage
	/// <summary>
	/// Same forwarding as ShowSearchWindowMessage, identified by the hide message name.
	/// </summary>
	internal class HideSearchWindowMessage : CustomWindowMessage
	{
		private Window_EventHandler _handler;

		public HideSearchWindowMessage(IntPtr receiverHandle, Window_EventHandler handler) : base(receiverHandle)
		{
			if (handler != null)
			{
				_handler += handler;
			}
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		protected override string GetMessageName()
		{
			return WatchEngineMessages.msgSearchWindowEngineHide.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			IntPtr param1 = wParam;
			int param2 = (int)lParam;
			if (_handler != null)
			{
				_handler(param1, param2);
			}
			else
				throw new Exception("ShowSearchWindowMessage: handler does not set");
			return IntPtr.Zero;
		}
	}
	#endregion
	#region DeleteEmulateWindowMessage
	/// <summary>
	/// Passes lParam as the first handler argument and wParam as the second, the reverse of the
	/// other delegate-based messages.
	/// </summary>
	internal class DeleteEmulateWindowMessage : CustomWindowMessage
	{
		private DeleteEmulateWindow_EventHandler _handler;

		public DeleteEmulateWindowMessage(IntPtr receiverHandle, DeleteEmulateWindow_EventHandler handler) : base(receiverHandle)
		{
			if (handler != null)
			{
				_handler += handler;
			}
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		protected override string GetMessageName()
		{
			return WatchEngineMessages.msgDeleteEmulateWindow.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			// The order is swapped on purpose to match the handler signature, so senders must put
			// the values accordingly.
			IntPtr param1 = lParam;
			IntPtr param2 = wParam;
			if (_handler != null)
			{
				_handler(param1, param2);
			}
			else
				throw new Exception("ShowSearchWindowMessage: handler does not set");
			return IntPtr.Zero;
		}
	}
	#endregion

	#region HideWindowMessage
	/// <summary>
	/// Forwards wParam and the int value of lParam to its handler, and throws when no handler is
	/// set.
	/// </summary>
	internal class HideWindowMessage : CustomWindowMessage
	{
		private Window_EventHandler _handler;

		public HideWindowMessage(IntPtr receiverHandle, Window_EventHandler handler) : base(receiverHandle)
		{
			if (handler != null)
			{
				_handler += handler;
			}
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		protected override string GetMessageName()
		{
			return WatchEngineMessages.msgWindowEngineHide.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			IntPtr param1 = wParam;
			int param2 = (int)lParam;
			if (_handler != null)
			{
				_handler(param1, param2);
			}
			else
				throw new Exception("HideWindowMessage: handler does not set");
			return IntPtr.Zero;
		}
	}
	#endregion

	#region WordEditorHideMessage
	/// <summary>
	/// Same forwarding as HideWindowMessage, under the Word editor hide message name.
	/// </summary>
	internal class WordEditorHideMessage : CustomWindowMessage
	{
		private Window_EventHandler _handler;

		public WordEditorHideMessage(IntPtr receiverHandle, Window_EventHandler handler) : base(receiverHandle)
		{
			if (handler != null)
			{
				_handler += handler;
			}
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		protected override string GetMessageName()
		{
			return WatchEngineMessages.msgWordEditorHide.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			IntPtr param1 = wParam;
			int param2 = (int)lParam;
			if (_handler != null)
			{
				_handler(param1, param2);
			}
			else
				throw new Exception("WordEditorHideMessage: handler does not set");
			return IntPtr.Zero;
		}
	}
	#endregion

	#region VisibleChangeWindowMessage
    /// <summary>
    /// The base for visibility-change messages. It supplies no GetMessageName, so each subclass
    /// names its message. Unlike the sibling classes, a missing handler is silently skipped and the
    /// reply is still zero.
    /// </summary>
    internal abstract class VisibleChangeWindowMessage : CustomWindowMessage
	{
		private VisibleChangeWindow_EventHandler _handler;

		public VisibleChangeWindowMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler): base(receiverHandle)
		{
			if( handler != null)
			{
				_handler += handler;
			}
		}

		public override void Dispose()
		{
			base.Dispose();
		}

        public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			IntPtr param1 = wParam;
			int param2 = (int)lParam;
			if (_handler != null)
			{
				_handler(param1, param2);
			}
			return IntPtr.Zero;
		}

	}
	#endregion

	#region FindOutsideInspectorMessage
	internal class FindOutsideInspectorMessage: CustomWindowMessage
	{
		/// <summary>
		/// 0 is returned when the manager handled the request and 99 when it did not. The reply is
		/// also 0 when no manager is held, so a zero reply alone does not prove the request was
		/// handled.
		/// </summary>
		internal const int SuccessProcessNewOutsideInspector = 0;
		internal const int DidNotGetCurrentItem = 99;
		private FenveRaManager _formsManager;

		public FindOutsideInspectorMessage(IntPtr receiverHandle, FenveRaManager formsManager) : base(receiverHandle)
		{
			_formsManager = formsManager;
		}

		protected override string GetMessageName()
		{
			// Uses a literal string name instead of a value from the message enums.
			return "WM_OBDELIX_FIND_OUTSIDE_INSPECTOR";
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			Log.AddMessage("FindOutsideInspectorMessage.ProcessMessage");
			if (_formsManager != null)
			{
				if (_formsManager.DoFindOutSideInspectorMessage())
				{
					Log.AddMessage("FindOutsideInspectorMessage.SuccessProcessNewOutsideInspector");
					return (IntPtr)SuccessProcessNewOutsideInspector;
				}
				Log.AddMessage("FindOutsideInspectorMessage.DidNotGetCurrentItem");
				return (IntPtr)DidNotGetCurrentItem;
			}
			return IntPtr.Zero;
		}

		public override void Dispose()
		{
			this._formsManager = null;
			base.Dispose();
		}
	}
	#endregion

	#region CTPVisibleChangedMessage
	/// <summary>
	/// Expects lParam to point at an ADXCTPVisibleParams structure in this process. The structure
	/// is copied into a managed value before the manager is called.
	/// </summary>
	internal class CTPVisibleChangedMessage : CustomWindowMessage
	{
		private FenveRaManager _formsManager;

		public CTPVisibleChangedMessage(IntPtr receiverHandle, FenveRaManager formsManager)
			: base(receiverHandle)
		{
			_formsManager = formsManager;
		}

		protected override string GetMessageName()
		{
			// Takes the Name property of the subclass message, whereas the other subclass messages
			// use ToString.
			return SubclassMessages.msgCTPVisibleChanged.Name;
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (_formsManager != null)
			{
				ADXCTPVisibleParams ctpParams = new ADXCTPVisibleParams();
				// PtrToStructure reads from lParam at once, so the sender's memory only has to
				// stay valid until this synchronous handling returns.
				ctpParams = (ADXCTPVisibleParams)Marshal.PtrToStructure(lParam, typeof(ADXCTPVisibleParams));
				_formsManager.DoCTPVisibleChanged(ctpParams);
			}
			return IntPtr.Zero;
		}
	}
	#endregion

	#region UpdateLatestKnownActualInspectorsCountMessage
	/// <summary>
	/// Asks the manager to record its latest known inspector count. wParam and lParam are not used.
	/// </summary>
	internal class UpdateLatestKnownActualInspectorsCountMessage : CustomWindowMessage
	{
		private FenveRaManager _formsManager;

		public UpdateLatestKnownActualInspectorsCountMessage(IntPtr receiverHandle, FenveRaManager formsManager) : base(receiverHandle)
		{
			_formsManager = formsManager;
		}

		protected override string GetMessageName()
		{
			return "WM_OBDELIX_UPDATE_LATEST_KNOWN_INSPECTORS_COUNT";
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (_formsManager != null)
			{
				_formsManager.SetLatestKnownActualInspectorsCount();
			}
			return IntPtr.Zero;
		}

		public override void Dispose()
		{
			_formsManager = null;
			base.Dispose();
		}
	}
	#endregion

	#region GetActualInspectorsCountMessage
	/// <summary>
	/// Answers the message with the manager's current inspector count as the reply value.
	/// </summary>
	internal class GetActualInspectorsCountMessage : CustomWindowMessage
	{
		private FenveRaManager _formsManager;

		public GetActualInspectorsCountMessage(IntPtr receiverHandle, FenveRaManager formsManager) : base(receiverHandle)
		{
			_formsManager = formsManager;
		}

		protected override string GetMessageName()
		{
			return "WM_OBDELIX_GET_ACTUAL_INSPECTORS_COUNT";
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (_formsManager != null)
			{
				// The count itself is the reply. A count of 0 cannot be told apart from the reply
				// given when no manager is held.
				return new IntPtr(_formsManager.ActualInspectorsCount);
			}
			return IntPtr.Zero;
		}

		public override void Dispose()
		{
			_formsManager = null;
			base.Dispose();
		}
	}
	#endregion

	#region DestroyEmbededWindowMessage
	/// <summary>
	/// Passes both message parameters unchanged to the manager's destroy handler.
	/// </summary>
	internal class DestroyEmbededWindowMessage : CustomWindowMessage
	{
		private FenveRaManager _formsManager;

		public DestroyEmbededWindowMessage(IntPtr receiverHandle, FenveRaManager formsManager)
			: base(receiverHandle)
		{
			_formsManager = formsManager;
		}

		protected override string GetMessageName()
		{
			return SubclassMessages.msgObdelixDestroyEmbededWindow.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (_formsManager != null)
			{
				_formsManager.OnDestroyEmbededWindow(wParam, lParam);
				return IntPtr.Zero;
			}
			return IntPtr.Zero;
		}

		public override void Dispose()
		{
			_formsManager = null;
			base.Dispose();
		}
	}
	#endregion

	#region StartTransactionMessage
	/// <summary>
	/// wParam selects the transaction kind and lParam is handed on as the transaction info. Kinds
	/// other than the two listed are ignored, and the reply is still zero.
	/// </summary>
	internal class StartTransactionMessage : CustomWindowMessage
	{
		private FenveRaManager _formsManager;

		public StartTransactionMessage(IntPtr receiverHandle, FenveRaManager formsManager)
			: base(receiverHandle)
		{
			_formsManager = formsManager;
		}

		protected override string GetMessageName()
		{
			return SubclassMessages.msgStartTransaction.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (_formsManager != null)
			{
				int type = (int)wParam;
				IntPtr info = lParam;
				switch ((Transaction)type)
				{
					case Transaction.RefreshInspectorTab:
						_formsManager.OnStartRefreshInspectorTabTransaction(info);
						break;
					case Transaction.HookTransaction:
						_formsManager.OnStartHookTransaction(info);
						break;
				}
				return IntPtr.Zero;
			}
			return IntPtr.Zero;
		}

		public override void Dispose()
		{
			_formsManager = null;
			base.Dispose();
		}
	}
	#endregion

	#region EndTransactionMessage
	/// <summary>
	/// Mirrors StartTransactionMessage, calling the manager's matching end handler for each
	/// transaction kind.
	/// </summary>
	internal class EndTransactionMessage : CustomWindowMessage
	{
		private FenveRaManager _formsManager;

		public EndTransactionMessage(IntPtr receiverHandle, FenveRaManager formsManager)
			: base(receiverHandle)
		{
			_formsManager = formsManager;
		}

		protected override string GetMessageName()
		{
			return SubclassMessages.msgEndTransaction.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (_formsManager != null)
			{
				int type = (int)wParam;
				IntPtr info = lParam;
				switch ((Transaction)type)
				{
					case Transaction.RefreshInspectorTab:
						_formsManager.OnEndRefreshInspectorTabTransaction(info);
						break;
					case Transaction.HookTransaction:
						_formsManager.OnEndHookTransaction(info);
						break;
				}
				return IntPtr.Zero;
			}
			return IntPtr.Zero;
		}

		public override void Dispose()
		{
			_formsManager = null;
			base.Dispose();
		}
	}
	#endregion

	#region RegionCloseButtonClickMessage
	/// <summary>
	/// wParam carries the client window handle whose close button was clicked.
	/// </summary>
	internal class RegionCloseButtonClickMessage : CustomWindowMessage
	{
		private FenveRaManager _formsManager;

		public RegionCloseButtonClickMessage(IntPtr receiverHandle, FenveRaManager formsManager)
			: base(receiverHandle)
		{
			_formsManager = formsManager;
		}

		protected override string GetMessageName()
		{
			return SubclassMessages.msgObdelixCloseButtonClick.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (_formsManager != null)
			{
				IntPtr clientHWnd = wParam;
				_formsManager.DoRegionCloseButtonClick(clientHWnd);
				return IntPtr.Zero;
			}
			return IntPtr.Zero;
		}

		public override void Dispose()
		{
			_formsManager = null;
			base.Dispose();
		}
	}
	#endregion

	#region ManagerCommandMessage
	/// <summary>
	/// Returns the manager's own reply to the sender, unlike most siblings, which always reply
	/// zero.
	/// </summary>
	internal class ManagerCommandMessage : CustomWindowMessage
	{
		private FenveRaManager _formsManager;

		public ManagerCommandMessage(IntPtr receiverHandle, FenveRaManager formsManager)
			: base(receiverHandle)
		{
			_formsManager = formsManager;
		}

		protected override string GetMessageName()
		{
			return SubclassMessages.msgObdelixManagerCommand.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (_formsManager != null)
			{
				return _formsManager.DoManagerCommandReceive(wParam, lParam);
			}
			return IntPtr.Zero;
		}

		public override void Dispose()
		{
			_formsManager = null;
			base.Dispose();
		}
	}
	#endregion

	#region WordInspectorPreviewWatchObject
	/// <summary>
	/// Tracks whether the Word message window under the host is shown. A change to visible sends
	/// previewOffMessage, and a change from visible to hidden sends previewOnMessage. The stored
	/// state advances only when the synchronous send replies 0, so a non-zero reply makes the same
	/// transition send again on the next call.
	/// </summary>
	internal class WordInspectorPreviewWatchObject : HostHandleWatchObject
	{
		protected nint _windowHandle = IntPtr.Zero;
		/// <summary>
		/// This handle and the resize handle are only stored and exposed here; DoExecute does not
		/// read them.
		/// </summary>
		private nint emulateWindowHandle = IntPtr.Zero;
		private nint resizeWindowHandle = IntPtr.Zero;
		protected IHandleFinder handleFinder;
		protected WordInspectorPreviewOnMessage previewOnMessage;
		protected WordInspectorPreviewOffMessage previewOffMessage;
		protected VisibleState visibleState;
		protected int itemType;
		protected int hostVersion;

		/// <summary>
		/// The base version ignores hostVersion and itemType. It checks only that the window and
		/// the host are visible, so a zero handle yields Unvisible. Subclasses can override it to
		/// use the extra arguments.
		/// </summary>
		public virtual VisibleState GetVisibleState(nint windowHandle, nint hostHandle, int hostVersion, int itemType)
		{
			VisibleState result;
			if (WindowsAPI.IsWindowVisible(windowHandle) && WindowsAPI.IsWindowVisible(hostHandle) )
			{
				result = VisibleState.Visible;
			}
			else
				result = VisibleState.Unvisible;
			return result;
		}

		public void SetEmulateData(nint emulateWindowHandle, nint resizeWindowHandle)
		{
			this.emulateWindowHandle = emulateWindowHandle;
			this.resizeWindowHandle = resizeWindowHandle;
		}

		public void ClearEmulateData()
		{
			emulateWindowHandle = IntPtr.Zero;
			resizeWindowHandle = IntPtr.Zero;
		}

		public nint EmulateWindowHandle
		{
			get { return this.emulateWindowHandle; }
			set { this.emulateWindowHandle = value; }
		}

		public nint ResizeWindowHandle
		{
			get { return this.resizeWindowHandle; }
			set { this.resizeWindowHandle = value; }
		}

		public WordInspectorPreviewWatchObject(IHandleFinder handleFinder, WordInspectorPreviewOnMessage previewOnMessage, WordInspectorPreviewOffMessage previewOffMessage, nint hostHandle, int hostVersion)
		{
			this.handleFinder = handleFinder;
			this.previewOnMessage = previewOnMessage;
			this.previewOffMessage = previewOffMessage;
			this.hostHandle = hostHandle;
			// The item type is fixed to the Word message inspector rather than taken from the
			// caller.
			this.itemType = (Int32)ItemType.OlInspectorWordMessage;
			this.hostVersion = hostVersion;
			_windowHandle = IntPtr.Zero;
			this.visibleState = VisibleState.Unknown;
		}

		/// <summary>
		/// Disposes both message objects it received in the constructor, so callers must not use
		/// them after this object is disposed.
		/// </summary>
		public override void Dispose()
		{
			this.handleFinder = null;
			if (this.previewOnMessage != null)
			{
				this.previewOnMessage.Dispose();
				this.previewOnMessage = null;
			}
			if (this.previewOffMessage != null)
			{
				this.previewOffMessage.Dispose();
				this.previewOffMessage = null;
			}
			base.Dispose();
		}

		protected override void DoExecute(int Message)
		{
			// A host that is gone or hidden ends the watch for good rather than just skipping this
			// call.
			bool existsOutlook = WindowsAPI.IsWindow(hostHandle) && WindowsAPI.IsWindowVisible(hostHandle);

			if (!existsOutlook)
			{
				Log.AddMessage("WordInspectorPreviewWatchObject.!ExistsHostHandle");
				this.StopWatch = true;
				return;
			}
			if (this.handleFinder == null)
				return;
			VisibleState previousVisibleState = this.visibleState;
			// The lookup runs whenever the state is still Unknown, which covers the first call and
			// every call until a transition is committed.
			if (this.visibleState == VisibleState.Unknown)
			{
				_windowHandle = this.handleFinder.GetAppWindowHandle(this.hostVersion, this.itemType, this.hostHandle);
			}

			string windowText = WindowsAPI.GetWindowText(_windowHandle);
			// The cached handle is kept only while its title compares equal to "Envelope" under
			// CompareOBDELIXStrings. Otherwise it is looked up again.
			if(!Globals.CompareOBDELIXStrings(windowText, "Envelope"))
				_windowHandle = this.handleFinder.GetAppWindowHandle(this.hostVersion, this.itemType, this.hostHandle);
			
			// Also proceeds when the window was visible and is now lost. With _windowHandle at 0,
			// GetVisibleState returns Unvisible and previewOnMessage is sent.
			if (_windowHandle != IntPtr.Zero || (previousVisibleState == VisibleState.Visible && _windowHandle == IntPtr.Zero))
			{
				VisibleState currentVisibleState = this.GetVisibleState(_windowHandle, this.hostHandle, this.hostVersion, this.itemType);

				// Messages go out only on a change, so a window that stays visible triggers one
				// send, not one per call.
				bool changeVisibleState = (this.visibleState != currentVisibleState);

				if (changeVisibleState)
				{
					switch (currentVisibleState)
					{
						case VisibleState.Visible:
							Log.AddMessage("WordInspectorPreviewWatchObject.previewOffMessage.SendMessage");
							int result = (int)this.previewOffMessage.SendMessageSync(this.hostHandle, (IntPtr)this.itemType, FenveRa.Mutexes.ADXOLWatchEngineSendMessage, WatchEngineIsHook);
							// A non-zero reply leaves visibleState unchanged, so the next call
							// sees the same change and sends again.
							if (result == 0)
								this.visibleState = currentVisibleState;
							break;
						case VisibleState.Unvisible:
							// Going from Unknown straight to Unvisible sends nothing and leaves
							// the state Unknown, so the window is searched for again next time.
							if (previousVisibleState == VisibleState.Visible)
							{
								Log.AddMessage("WordInspectorPreviewWatchObject.previewOnMessage.SendMessage");
								int result2 = (int)this.previewOnMessage.SendMessageSync(this.hostHandle, (IntPtr)this.itemType, FenveRa.Mutexes.ADXOLWatchEngineSendMessage, WatchEngineIsHook);
								if (result2 == 0)
									this.visibleState = currentVisibleState;
							}
							break;
					}
				}
			}
		}
	}
	#endregion

}
