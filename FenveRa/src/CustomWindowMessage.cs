using System;
using System.Threading;
using FenveRa.Extensions;

namespace FenveRa
{
	/// <summary>
	/// A registered window message bound to the receiver window; the receiver calls ProcessMessage
	/// for each message whose ID matches.
	/// </summary>
	internal abstract class CustomWindowMessage : IDisposable
	{
		private IntPtr _receiverHandle;
		private int _messageID;
		private bool _stopProcess;

		public CustomWindowMessage(IntPtr receiverHandle)
		{
			_receiverHandle = receiverHandle;
		}

		protected abstract string GetMessageName();

		public virtual IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			return IntPtr.Zero;
		}

		public int MessageID
		{
			get
			{
				if (_messageID == 0)
					_messageID = (int)WindowsAPI.RegisterWindowMessage(GetMessageName());
				return _messageID;
			}
		}

		/// <summary>
		/// Set once the message has done its work; the receiver then disposes and drops it.
		/// </summary>
		public bool StopProcess
		{
			get { return _stopProcess; }
			set { _stopProcess = value; }
		}

		public IntPtr SendMessage(IntPtr wParam, IntPtr lParam)
		{
			return WindowsAPI.SendMessage(_receiverHandle, MessageID, wParam, lParam);
		}

		public void PostMessage(IntPtr wParam, IntPtr lParam)
		{
			WindowsAPI.PostMessage(_receiverHandle, MessageID, wParam, lParam);
		}

		/// <summary>
		/// From the timer thread the send is serialized through the mutex. From the hook, which
		/// runs on the receiver's own thread, it is sent directly, since waiting there could block
		/// against a timer send that waits for this thread.
		/// </summary>
		public IntPtr SendMessageSync(IntPtr wParam, IntPtr lParam, Mutex mutex, bool watchEngineIsHook)
		{
			if (watchEngineIsHook || mutex == null)
				return SendMessage(wParam, lParam);
			mutex.WaitOne();
			try
			{
				return SendMessage(wParam, lParam);
			}
			finally
			{
				mutex.ReleaseMutex();
			}
		}

		public virtual void Dispose()
		{
			_receiverHandle = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// One instance per inspector: wParam is the inspector handle and lParam the item type. It
	/// handles only its own inspector, once, and then asks the receiver to drop it.
	/// </summary>
	internal class ShowChildWindowMessage : CustomWindowMessage
	{
		private IntPtr _hostHandle;
		private ShowChildWindow_EventHandler _handler;

		public ShowChildWindowMessage(IntPtr receiverHandle, IntPtr hostHandle, ShowChildWindow_EventHandler handler)
			: base(receiverHandle)
		{
			_hostHandle = hostHandle;
			_handler = handler;
		}

		protected override string GetMessageName()
		{
			return WatchEngineMessages.msgShowChildWindowMessage.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (wParam == _hostHandle && _handler != null)
			{
				StopProcess = true;
				_handler(wParam, (int)lParam);
			}
			return IntPtr.Zero;
		}

		public override void Dispose()
		{
			_handler = null;
			base.Dispose();
		}
	}

	/// <summary>
	/// wParam carries the ObdelixDockPosition whose forms another add-in asks to show again.
	/// </summary>
	internal class InformToShowDockLayoutMessage : CustomWindowMessage
	{
		private FenveRaManager _formsManager;

		public InformToShowDockLayoutMessage(IntPtr receiverHandle, FenveRaManager formsManager) : base(receiverHandle)
		{
			_formsManager = formsManager;
		}

		protected override string GetMessageName()
		{
			return WatchEngineMessages.msgInformToShowDockLayout.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (_formsManager != null)
				_formsManager.DoProcessInformAddinsToShowDockLayouts((ObdelixDockPosition)(int)wParam);
			return IntPtr.Zero;
		}

		public override void Dispose()
		{
			_formsManager = null;
			base.Dispose();
		}
	}

	/// <summary>
	/// The three close-service-form messages carry the host window in wParam and the region window
	/// in lParam.
	/// </summary>
	internal class CloseServiceFormForNotWordInspectorMessage : CustomWindowMessage
	{
		protected FenveRaManager _formsManager;

		public CloseServiceFormForNotWordInspectorMessage(IntPtr receiverHandle, FenveRaManager formsManager) : base(receiverHandle)
		{
			_formsManager = formsManager;
		}

		protected override string GetMessageName()
		{
			return WatchEngineMessages.msgCloseServiceFormForNotWordInspector.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (_formsManager != null)
				_formsManager.OnCloseServiceFormForNotWordInspector(wParam, lParam);
			return IntPtr.Zero;
		}

		public override void Dispose()
		{
			_formsManager = null;
			base.Dispose();
		}
	}

	internal class CloseReadingPaneServiceFormMessage : CloseServiceFormForNotWordInspectorMessage
	{
		public CloseReadingPaneServiceFormMessage(IntPtr receiverHandle, FenveRaManager formsManager) : base(receiverHandle, formsManager)
		{
		}

		protected override string GetMessageName()
		{
			return WatchEngineMessages.msgCloseReadingPaneServiceForm.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (_formsManager != null)
				_formsManager.OnCloseReadingPaneServiceForm(wParam, lParam);
			return IntPtr.Zero;
		}
	}

	internal class CloseFolderViewServiceFormMessage : CloseServiceFormForNotWordInspectorMessage
	{
		public CloseFolderViewServiceFormMessage(IntPtr receiverHandle, FenveRaManager formsManager) : base(receiverHandle, formsManager)
		{
		}

		protected override string GetMessageName()
		{
			return WatchEngineMessages.msgCloseSuperGridServiceForm.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (_formsManager != null)
				_formsManager.OnCloseFolderViewServiceForm(wParam, lParam);
			return IntPtr.Zero;
		}
	}

	/// <summary>
	/// One instance per explorer; wParam names the explorer whose folders need a refresh.
	/// </summary>
	internal class NeedRefreshFoldersMessage : CustomWindowMessage
	{
		private IntPtr _explorerHandle;
		private NeedRefreshFolders_EventHandler _handler;

		public NeedRefreshFoldersMessage(IntPtr receiverHandle, IntPtr explorerHandle, NeedRefreshFolders_EventHandler handler)
			: base(receiverHandle)
		{
			_explorerHandle = explorerHandle;
			_handler = handler;
		}

		protected override string GetMessageName()
		{
			return WatchEngineMessages.msgNeedRefreshFoldersMessage.ToString();
		}

		public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
		{
			if (wParam == _explorerHandle && _handler != null)
				_handler(wParam);
			return IntPtr.Zero;
		}

		public override void Dispose()
		{
			_handler = null;
			base.Dispose();
		}
	}
}
