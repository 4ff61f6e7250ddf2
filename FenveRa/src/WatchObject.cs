using System;
using FenveRa.Extensions;

namespace FenveRa
{
	/// <summary>
	/// Base of the objects run by the watch engine timer or by the message hook; an object that
	/// sets StopWatch is dropped by its owner.
	/// </summary>
	internal abstract class WatchObject : IDisposable
	{
		protected bool _stopWatch = false;
		private bool _pause = false;
		private bool _watchEngineIsHook = false;

		public virtual bool StopWatch
		{
			get { return _stopWatch; }
			set { _stopWatch = value; }
		}

		/// <summary>
		/// While set, the timer skips this object.
		/// </summary>
		public bool Pause
		{
			get { return _pause; }
			set { _pause = value; }
		}

		/// <summary>
		/// True when the object is driven by the message hook instead of the timer thread.
		/// </summary>
		public bool WatchEngineIsHook
		{
			get { return _watchEngineIsHook; }
			set { _watchEngineIsHook = value; }
		}

		public void Execute()
		{
			DoExecute(0);
		}

		protected abstract void DoExecute(int Message);

		public virtual void Dispose()
		{
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// A watch object bound to one host window (explorer or inspector).
	/// </summary>
	internal abstract class HostHandleWatchObject : WatchObject
	{
		protected enum ItemType
		{
			OlMailInspector = (int)ObdelixItemType.OlMailInspector,
			OlWordMailInspector = (int)ObdelixItemType.OlWordMailInspector,
			OlInspectorWordMessage = (int)ObdelixItemType.OlEnvelopeCommandBarForWordInspectorPreviwControl
		}

		protected IntPtr hostHandle = IntPtr.Zero;

		/// <summary>
		/// Called when the object stops, so its owner can drop its reference.
		/// </summary>
		public Action<WatchObject> StoppingWatchObject;

		public IntPtr HostHandle
		{
			get { return hostHandle; }
		}

		public void UpdateHostHandle(IntPtr hostHandle)
		{
			this.hostHandle = hostHandle;
		}

		public override bool StopWatch
		{
			get { return base.StopWatch; }
			set
			{
				base.StopWatch = value;
				if (value && StoppingWatchObject != null)
					StoppingWatchObject(this);
			}
		}
	}

	internal interface IProcessHookEvent
	{
		IntPtr WindowHandle { get; }
		bool WatchEngineIsHook { get; set; }
		bool StopWatch { get; }
		void START_WM_SETREDRAW(IntPtr window);
		void END_WM_SETREDRAW(IntPtr window);
		void ProcessHookEvent(IntPtr hWnd, int Message, IntPtr wParam, IntPtr lParam);
	}

	internal interface IHandleFinder
	{
		IntPtr GetAppWindowHandle(int hostVersion, int itemType, IntPtr hostHandle);
	}
}
