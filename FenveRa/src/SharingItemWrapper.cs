/*
 * Holds an item object and exposes its Sent flag, obtained by a late-bound property read in a
 * static helper.
 */
using System;
using System.Reflection;
using FenveRa.Extensions;

namespace FenveRa
{
	class SharingItemWrapper : COMObjectWrapper
	{
		public SharingItemWrapper(object ItemObject, Boolean NewRef, Boolean SelfReleasing)
			: base(ItemObject, NewRef, SelfReleasing)
		{
		}

		public object Object
		{
			get
			{
				return comObject;
			}
		}

		public static bool GetSent(object ItemObject)
		{
			if (ItemObject == null)
				throw new ArgumentNullException("ItemObject");
			// Null was already rejected above; the property value is converted to bool, and an
			// object lacking Sent makes InvokeMember throw.
			return Convert.ToBoolean(ItemObject.GetType().InvokeMember("Sent", BindingFlags.GetProperty, null, ItemObject, new object[] { }));
		}

		public Boolean Sent
		{
			get
			{
				return GetSent(this.Object);
			}
		}	
	}
}
