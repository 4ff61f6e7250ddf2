using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;
/// *******************************************************************
/// Description: This class exists to add CollectionEditor support to
///		the MessageClassesCollection class. Its functionality is identical
///		to the base class (StringCollection).
/// *******************************************************************
namespace FenveRa
{
	[TypeConverter("FenveRa.Design.OBDELIXOlMessageClassesCollectionConverter, FenveRa.VSTO.2005.Design")]
	[ComVisible(false)]
	[Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
	public sealed  class OBDELIXOlMessageClassesCollection  : System.Collections.Specialized.StringCollection
	{
		bool disposed=false;
		object owner=null;

		public OBDELIXOlMessageClassesCollection(object owner)
		{
			this.owner=owner;
		}

		/// <summary>
		/// Runs only if Dispose was never called.
		/// </summary>
		~OBDELIXOlMessageClassesCollection() {Dispose();}
		
		public void Dispose()
		{
			if (!disposed) 
			{
				// The flag is set first so that later calls do nothing. The first call releases
				// the owner and skips finalization.
				disposed=true;
				owner=null;
				GC.SuppressFinalize(this); 
			}
		}

		public object Owner								{get {return owner;} }

		[Obsolete("Use the IndexOfMessageClass method instead")]
		public int IndexOfFolderName(string folderName)
		//Returns the index in the collection of an item that
		//(case insensitive) matches the one passed in.
		{
			int index=-1;
			for (int i=0;i<this.Count;i++)
			{
				if (Globals.CompareOBDELIXStrings(((string)this[i]).ToUpper(), folderName.ToUpper()))
				{
					index=i;
					break;
				}
			}
			return index;
		}

		public int IndexOfMessageClass(string messageClass)
		//Returns the index in the collection of an item that
		//(case insensitive) matches the one passed in.
		{
			int index=-1;
			for (int i=0;i<this.Count;i++)
			{
				// Both sides are upper-cased before comparing, so the match ignores case. The
				// first match wins and -1 means none. A null argument or null entry throws on
				// ToUpper.
				if (Globals.CompareOBDELIXStrings(((string)this[i]).ToUpper(), messageClass.ToUpper()))
				{
					index=i;
					break;
				}
			}
			return index;
		}
	}
}
