/*
 * Holds a COM object reference for the item wrappers, optionally replacing it with an object
 * re-obtained from its IUnknown pointer; Dispose only drops the held reference.
 */
using System;
using System.Runtime.InteropServices;

namespace FenveRa.Extensions
{
	internal class COMObjectWrapper: IDisposable
	{
		protected object comObject;
		private Boolean selfReleasing;

		/// <summary>
		/// Gets the IUnknown pointer, releases the reference that call added, and returns the
		/// object for that same pointer; null input yields null.
		/// </summary>
		public static object NewRefObj(object Obj)
		{
			if (Obj != null)
			{
				IntPtr pIUnknown = Marshal.GetIUnknownForObject(Obj);
				Marshal.Release(pIUnknown);
				return Marshal.GetObjectForIUnknown(pIUnknown);
			}
			else
				return null;
		}

		public COMObjectWrapper(object ComObject, Boolean NewRef, Boolean SelfReleasing)
		{
			// NewRef combined with SelfReleasing false is rejected before any field is set.
			if((NewRef == true) && (SelfReleasing == false))
				throw new ArgumentException("The SelfReleasing parameter must be set to true when the NewRef parameter is true.");
			this.selfReleasing = SelfReleasing;

			if (NewRef == true)
			{
				this.comObject = NewRefObj(ComObject);
				this.selfReleasing = true;
			}
			else
				this.comObject = ComObject;
		}

		public virtual void Dispose()
		{
			if (this.comObject != null)
			{
				this.comObject = null;
			}
		}
	}
}
