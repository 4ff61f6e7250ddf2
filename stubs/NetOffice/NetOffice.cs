// Stand-in for NetOffice's core, Office and add-in types: plain in-memory objects, no COM.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NetOffice
{
	public class COMObject : IDisposable
	{
		internal object Core;
		internal readonly Dictionary<string, object> Bag = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, Delegate> _events = new Dictionary<string, Delegate>();

		internal COMObject() { Core = this; }
		public COMObject(COMObject parentObject, object comProxy) { Core = comProxy is COMObject c ? c.Core : comProxy; }

		public object UnderlyingObject => Core;

		// Two wrappers of one Outlook object are equal, as the add-in's lookups by wrapper expect.
		public override bool Equals(object obj) => obj is COMObject o && ReferenceEquals(o.Core, Core);
		public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(Core);
		public static bool operator ==(COMObject a, COMObject b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
		public static bool operator !=(COMObject a, COMObject b) => !(a == b);

		public void Dispose() { }

		internal T As<T>() where T : class => Core as T ?? throw new COMException("No such interface supported", unchecked((int)0x80004002));
		internal COMObject K => As<COMObject>();
		internal object Get(string key) { K.Bag.TryGetValue(key, out var v); return v; }
		internal void Set(string key, object value) { K.Bag[key] = value; }
		internal void On(string name, Delegate d, bool add)
		{
			var k = K;
			k._events.TryGetValue(name, out var cur);
			k._events[name] = add ? Delegate.Combine(cur, d) : Delegate.Remove(cur, d);
		}
		internal T Ev<T>(string name) where T : class { K._events.TryGetValue(name, out var d); return d as T; }

		// A schema name (DASL) or Outlook property name, read from the bag; built-in Outlook
		// properties are kept under their Outlook names and reached through their MAPI tags too.
		internal object Prop(string name)
		{
			var tag = OutlookApi.Mem.Tag(name);
			if (tag == "6667" && Get("EntryID") is string id) return OutlookApi.Mem.Bytes(id);
			if (tag == "0E07" && Get("UnRead") is bool unread) return unread ? 0 : 1;
			var key = OutlookApi.Mem.Key(name, out var utc);
			if (!K.Bag.TryGetValue(key, out var v)) throw OutlookApi.Mem.Fail("The property \"" + name + "\" is unknown or cannot be found.");
			return utc && v is DateTime d ? d.ToUniversalTime() : v;
		}
		internal void SetProp(string name, object value) => K.Bag[OutlookApi.Mem.Key(name, out _)] = value;
	}

	public static class Invoker
	{
		public static object PropertyGet(COMObject comObject, string name, object[] paramsArray)
		{
			var target = comObject.Core;
			var p = target?.GetType().GetProperty(name);
			if (p == null) throw new COMException("Unknown name.", unchecked((int)0x80020006));
			return p.GetValue(target, paramsArray);
		}
	}
}

namespace NetOffice.Tools
{
	public enum ext_ConnectMode { ext_cm_Startup = 1 }

	public enum ext_DisconnectMode { ext_dm_HostShutdown = 0 }

	public interface IDTExtensibility2
	{
		void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
		void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
		void OnAddInsUpdate(ref Array custom);
		void OnStartupComplete(ref Array custom);
		void OnBeginShutdown(ref Array custom);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class COMAddinAttribute : Attribute
	{
		public COMAddinAttribute(string name, string description, int loadBehavior) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class CustomUIAttribute : Attribute
	{
		public CustomUIAttribute(string value) { }
	}
}

namespace NetOffice.OfficeApi
{
	public interface IRibbonControl
	{
		object Context { get; }
		string Id { get; }
	}

	public interface IRibbonUI
	{
		void InvalidateControl(string ControlID);
	}

	public interface IRibbonExtensibility
	{
		string GetCustomUI(string RibbonID);
	}

	public interface ICustomTaskPaneConsumer
	{
		void CTPFactoryAvailable(object CTPFactoryInst);
	}

	public class CommandBar : COMObject { }
}

namespace NetOffice.OutlookApi.Tools
{
	public class COMAddin { }
}

namespace stdole
{
	public interface IPictureDisp { }

	public interface StdPicture : IPictureDisp { }
}
