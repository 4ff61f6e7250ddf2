/*
 * Event argument types for the manager's events. Each keeps the Outlook objects or flags passed to
 * its internal constructor, so only this assembly can build one, and exposes them through
 * read-only properties. Handled, ShowForm, Cancel and FormClassType are writable, so a handler can
 * leave a decision in the object for the code that raised the event. Every type implements
 * IDisposable, but Dispose only sets some or all stored references to null, or does nothing.
 */
using System;

using Exception = System.Exception;

namespace FenveRa
{
	public class ErrorEventArgs : System.EventArgs, System.IDisposable
	{
		private Exception _exception;
		private bool _handled;

		internal ErrorEventArgs(Exception exception)
		{
			this._exception = exception;
		}

		public void Dispose()
		{
			// Only the reference is dropped. After Dispose the Exception property returns null, so
			// a handler must read the exception before the arguments are disposed.
			this._exception = null;
		}

		public Exception Exception
		{
			get
			{
				return this._exception;
			}
		}

		/// <summary>
		/// Starts false and changes only when a handler sets it.
		/// </summary>
		public bool Handled
		{
			get
			{
				return this._handled;
			}
			set
			{
				this._handled = value;
			}
		}
	}

	public class FolderSwitchEventArgs : System.EventArgs, System.IDisposable
	{
		private object explorerObj = null;
		/// <summary>
		/// ShowForm starts true, so it reads false only if a handler sets it to false.
		/// </summary>
		private bool showForm = true;
		private object dstItem = null;
		private object dstFolder = null;

		public bool ShowForm
		{
            get {
                return this.showForm;
            }
			set 
            {
                this.showForm = value;
            }
		}

		public object ExplorerObj { get { return this.explorerObj; } }
		public object DstItem { get { return this.dstItem; } }
		public object DstFolder { get { return this.dstFolder; } }

		/// <summary>
		/// dstItem is typed as OBDELIXOlFormsCollectionItem here but is stored and exposed only as
		/// object.
		/// </summary>
		internal FolderSwitchEventArgs(object explorerObj, OBDELIXOlFormsCollectionItem dstItem, object dstFolder)
		{
			this.explorerObj = explorerObj;
			this.dstItem = dstItem;
			this.dstFolder = dstFolder;
		}

		public void Dispose()
		{
			// Dispose sets all three object references to null, and ShowForm keeps its value.
			this.explorerObj = null;
			this.dstFolder = null;
			this.dstItem = null;
		}
	}

	public class FolderSwitchExEventArgs : System.EventArgs, System.IDisposable
	{
		private object explorerObj;
		private object folderObj;

		private nint _outlookWindowHandle = System.IntPtr.Zero;

		public object ExplorerObj { get { return explorerObj; } }
		public object FolderObj { get { return folderObj; } }

		public nint OutlookWindowHandle { get { return this._outlookWindowHandle; } }

		internal FolderSwitchExEventArgs(object explorerObj, object folderObj, nint OutlookWindowHandle)
		{
			this.explorerObj = explorerObj;
			this.folderObj = folderObj;
            this._outlookWindowHandle = OutlookWindowHandle;
		}

		public void Dispose()
		{
			// The window handle is a plain value, so Dispose leaves it as the constructor set it
			// and clears only the two object references.
			this.folderObj = null;
			this.explorerObj = null;
		}
	}

	public class BeforeFormInstanceCreateEventArgs : System.EventArgs, System.IDisposable
	{
		/// <summary>
		/// Cancel starts false, and a handler sets it to true to report cancellation.
		/// </summary>
		private bool cancel=false;
		private OBDELIXOlFormsCollectionItem item = null;
		private Type formClassType = null;
		private object inspectorObj = null;
		private object explorerObj = null;
		private object folderObj = null;

		public bool Cancel
		{
			get {return this.cancel;}
			set {this.cancel=value;}
		}

		public OBDELIXOlFormsCollectionItem Item{ get{ return this.item;} }

		/// <summary>
		/// Only accepts types that derive from OBDELIXOlForm. OBDELIXOlForm itself is rejected, because
		/// IsSubclassOf returns false when a type is compared with itself.
		/// </summary>
		public Type FormClassType
		{
			// Stays null until a handler assigns it, because neither constructor sets it.
			get{ return formClassType; }
			set
			{
				// IsSubclassOf is called on value before any check, so assigning null throws
				// NullReferenceException. A type that fails the test throws System.Exception
				// naming the type and leaves the previous FormClassType in place; for example,
				// typeof(string) fails with "String is not an FenveRa.OBDELIXOlForm".
				if(value.IsSubclassOf(typeof(OBDELIXOlForm)))
				{
					formClassType = value;
				}
				else
				{
					throw new System.Exception(value.Name + " is not an FenveRa.OBDELIXOlForm");
				}
			}
		}
		public object InspectorObj {get{ return inspectorObj; }}
		public object ExplorerObj {get{ return explorerObj; }}
		public object FolderObj {get{ return folderObj; }}

		internal BeforeFormInstanceCreateEventArgs(OBDELIXOlFormsCollectionItem item, OBDELIXOlExplorerArguments explorerArgs)
		{
			this.item = item;
			// Built from explorer arguments, so InspectorObj stays null while ExplorerObj and
			// FolderObj are copied from explorerArgs.
			this.explorerObj = explorerArgs.ExplorerObj;
			this.folderObj = explorerArgs.FolderObj;
		}

		internal BeforeFormInstanceCreateEventArgs(OBDELIXOlFormsCollectionItem item, 
			OBDELIXOlInspectorArguments inspectorArgs)
		{
			this.item = item;
			// Built from inspector arguments, so ExplorerObj and FolderObj stay null here.
			this.inspectorObj = inspectorArgs.InspectorObj;
		}

		public void Dispose()
		{
			// Dispose clears Item only, and InspectorObj, ExplorerObj and FolderObj keep their
			// references.
			this.item = null;
		}
	}

	public class BeforeFolderSwitchExEventArgs : System.EventArgs, System.IDisposable
	{
		private object srcFolder;
		private object dstFolder;

		public object SrcFolder { get { return this.srcFolder; } }
		public object DstFolder { get { return this.dstFolder; } }

		internal BeforeFolderSwitchExEventArgs(object SrcFolder, object DstFolder)
		{
			this.srcFolder = SrcFolder;
			this.dstFolder = DstFolder;
		}

		public void Dispose()
		{
			this.srcFolder = null;
			this.dstFolder = null;
		}
	}

	public class NavigationPaneHideEventArgs : System.EventArgs , System.IDisposable
	{
		private bool _outlookBar;

		internal NavigationPaneHideEventArgs(bool outlookBar)
		{
			this._outlookBar = outlookBar;
		}

		/// <summary>
		/// There is nothing to release, since the object holds only a bool.
		/// </summary>
		public void Dispose()
		{
		}

		public bool OutlookBar
		{
			get{return this._outlookBar;}
		}

	}

	public class NavigationPaneShowEventArgs : System.EventArgs , System.IDisposable
	{
		private bool _outlookBar;

		internal NavigationPaneShowEventArgs(bool outlookBar)
		{
			this._outlookBar = outlookBar;
		}

		public void Dispose()
		{
		}

		public bool OutlookBar
		{
			get{return this._outlookBar;}
		}

	}



	public class NavigationPaneMinimizeEventArgs : EventArgs, IDisposable
	{

		/// <summary>
		/// Carries no data; the type exists so NavigationPaneMinimize handlers receive an argument
		/// of their own type.
		/// </summary>
		internal NavigationPaneMinimizeEventArgs()
		{
		}

		public void Dispose()
		{
		}
	}

}
