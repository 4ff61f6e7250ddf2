/*
 * Wraps an item object and reads its Sent flag by late-bound reflection through a static helper
 * that the instance property reuses.
 */
using System;
using System.Reflection;
using FenveRa.Extensions;

namespace FenveRa
{
	class MailItemWrapper : COMObjectWrapper
	{
		public MailItemWrapper(object ItemObject, Boolean NewRef, Boolean SelfReleasing): base(ItemObject, NewRef, SelfReleasing)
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
			// The returned value is converted to bool; an object with no readable Sent property
			// makes InvokeMember throw.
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
