/*
 * Wraps an item object and reads its Saved and Size properties by reflection; each instance
 * property calls the matching static reader on the held object.
 */
using System;
using System.Reflection;
using FenveRa.Extensions;

namespace FenveRa
{
	class PostItemWrapper : COMObjectWrapper
	{
		public PostItemWrapper(object ItemObject, Boolean NewRef, Boolean SelfReleasing)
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

		public static bool GetSaved(object ItemObject)
		{
			if (ItemObject == null)
				throw new ArgumentNullException("ItemObject");
			// Reads Saved by name and converts it to bool; a missing member makes InvokeMember
			// throw.
			return Convert.ToBoolean(ItemObject.GetType().InvokeMember("Saved", BindingFlags.GetProperty, null, ItemObject, new object[] { }));
		}

		public static Int32 GetSize(object ItemObject)
		{
			if (ItemObject == null)
				throw new ArgumentNullException("ItemObject");
			// Size is converted with Convert.ToInt32, so a value outside the Int32 range throws
			// OverflowException.
			return Convert.ToInt32(ItemObject.GetType().InvokeMember("Size", BindingFlags.GetProperty, null, ItemObject, new object[] { }));
		}

		public Boolean Saved
		{
			get
			{
				return GetSaved(this.Object);
			}
		}

		/// <summary>
		/// Queried again on every access; no value is cached.
		/// </summary>
		public Int32 Size
		{
			get
			{
				return GetSize(this.Object);
			}
		}
	}
}
