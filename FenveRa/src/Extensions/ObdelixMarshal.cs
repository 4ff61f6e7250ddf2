/*
 * Copies fixed-size structs between unmanaged memory and managed arrays or ArrayLists, treating a
 * block of memory as the structs laid end to end, with element i at base + i × SizeOf. The NewPtr
 * methods allocate with AllocHGlobal and then fill through the matching SaveTo method, so the
 * returned block belongs to the caller, who must free it with FreeHGlobal. Writers use
 * StructureToPtr with fDeleteOld false, so any earlier contents of the memory are overwritten
 * without being freed.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace FenveRa.Extensions
{
	internal class ObdelixMarshal
	{
		public ObdelixMarshal()
		{
		}

		#region IntPtr Memory Functions (ObdelixFormParam)
		public const int PointerSize = 0;

		public static ObdelixFormParam PtrToObdelixFormParam(IntPtr ptr) 
		{
			return (ObdelixFormParam)Marshal.PtrToStructure(ptr, typeof(ObdelixFormParam));
		}

		// intptr is one amount of pointer memory - an array of pointers
		public static ObdelixFormParam[] PtrToObdelixFormParamArray(IntPtr ptrArray, int count)
		{
			// Read failures are logged as a warning and then thrown again to the caller.
			try
			{
				ObdelixFormParam[] array = new ObdelixFormParam[count];
				int structSize = Marshal.SizeOf(typeof(ObdelixFormParam));
				IntPtr itr = ptrArray;
				for(int i = 0; i < count; i++)
				{
					// Example: if the struct were 24 bytes, element 2 would be read at offset 48;
					// a count of 0 gives an empty array.
					IntPtr rptr = (IntPtr)(((long)itr) + i*structSize);
					array[i] = new ObdelixFormParam();
					array[i] = PtrToObdelixFormParam(rptr);
				}
				return array;
			} catch(Exception ex)
			{
				Log.AddWarning("PtrToObdelixFormParamArray: " + ex.Message);
				throw ex;
			}
		}

		public static void PtrToObdelixFormParamArray(IntPtr ptrArray, int count, ref ArrayList formParams)
		{
			try
			{
				// The list is cleared first, so if a read throws, it holds only the items read
				// before that point.
				formParams.Clear();
				int structSize = Marshal.SizeOf(typeof(ObdelixFormParam));
				IntPtr itr = ptrArray;
				for(int i = 0; i < count; i++)
				{
					IntPtr rptr = (IntPtr)(((long)itr) + i*structSize);
					ObdelixFormParam formParam = new ObdelixFormParam();
					formParam = PtrToObdelixFormParam(rptr);
					formParams.Add(formParam);
				}
			} catch(Exception ex)
			{
				Log.AddException(ex.Message, "IntPtrMarshal.PtrToObdelixFormParamArray");
				throw ex;
			}
		}

		/// <summary>
		/// No null check: ptrArray must have room for array.Length structs.
		/// </summary>
		public static void SaveToExistsPtr(ObdelixFormParam[] array, IntPtr ptrArray)
		{
			ObdelixFormParam theStruct;
			int structSize = Marshal.SizeOf(typeof(ObdelixFormParam));
			IntPtr itr = ptrArray;
			for(int i = 0; i < array.Length; i++)
			{
				IntPtr rptr = (IntPtr)(((long)itr) + i*structSize);
				theStruct = array[i];
				Marshal.StructureToPtr(theStruct, rptr, false);
			}
		}

		/// <summary>
		/// The buffer must have room for array.Count structs of ObdelixDragItemParams.
		/// </summary>
		public static void SaveObdelixDragItemsArrayToExistsPtr(ArrayList array, IntPtr ptrArray)
		{
			int structSize = Marshal.SizeOf(typeof(ObdelixDragItemParams));
			IntPtr itr = ptrArray;
			for(int i = 0; i < array.Count; i++)
			{
				IntPtr rptr = (IntPtr)(((long)itr) + i*structSize);
				// Items must all be ObdelixDragItemParams, or the cast throws part way and leaves
				// earlier items written.
				Marshal.StructureToPtr((ObdelixDragItemParams)array[i], rptr, false);
			}
		}

		public static IntPtr NewPtrForObdelixDragItems(ArrayList array)
		{
			// An empty list asks AllocHGlobal for 0 bytes; the caller frees the returned block.
			IntPtr ptr = Marshal.AllocHGlobal(array.Count * Marshal.SizeOf(typeof(ObdelixDragItemParams)));
			SaveObdelixDragItemsArrayToExistsPtr(array, ptr);
			return ptr;
		}

		public static void SaveObdelixFormParamArrayToExistsPtr(ArrayList array, IntPtr ptrArray)
		{
			ObdelixContainerForm theForm;
			int structSize = Marshal.SizeOf(typeof(ObdelixFormParam));
			IntPtr itr = ptrArray;
			for(int i = 0; i < array.Count; i++)
			{
				IntPtr rptr = (IntPtr)(((long)itr) + i*structSize);
				// Items must be ObdelixContainerForm; their Param struct is what gets written.
				theForm = (ObdelixContainerForm)array[i];
				// The form's Param is written into each slot, not the form itself.
				Marshal.StructureToPtr(theForm.Param, rptr, false);
			}
		}

		public static IntPtr NewPtrForObdelixFormParamArray(ArrayList array)
		{
			IntPtr ptr = Marshal.AllocHGlobal(array.Count * Marshal.SizeOf(typeof(ObdelixFormParam)));
			SaveObdelixFormParamArrayToExistsPtr(array, ptr);
			return ptr;
		}

		public static IntPtr NewPtr(ObdelixFormParam[] array)
		{
			// Allocates exactly array.Length slots, then fills them all.
			IntPtr ptr = Marshal.AllocHGlobal(array.Length * Marshal.SizeOf(typeof(ObdelixFormParam)));
			SaveToExistsPtr(array, ptr);
			return ptr;
		}

		// I need to overload to save a new copy of a value type struct
		public static IntPtr NewPtr(ObdelixFormParam theStruct)
		{
			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ObdelixFormParam)));
			SaveToExistsPtr(theStruct, ptr);
			return ptr;
		}

		/// <summary>
		/// A NULL pointer is skipped silently instead of written to.
		/// </summary>
		public static void SaveToExistsPtr(ObdelixFormParam theStruct, IntPtr ptr)
		{
			if(ptr != WindowsAPI.NULL)
				Marshal.StructureToPtr(theStruct, ptr, false);
		}
		#endregion

		#region IntPtr Methods for WINDOWPOS
		public static WindowsAPI.WINDOWPOS PtrToWINDOWPOS(IntPtr ptr) 
		{
			return (WindowsAPI.WINDOWPOS)Marshal.PtrToStructure(ptr, typeof(WindowsAPI.WINDOWPOS));
		}

		public static void SaveToExistsPtr(WindowsAPI.WINDOWPOS theStruct, IntPtr ptr)
		{
			if(ptr != WindowsAPI.NULL)
				Marshal.StructureToPtr(theStruct, ptr, false);
		}

		/// <summary>
		/// Unlike the other WINDOWPOS writer, this one writes straight into fresh memory with no
		/// null check; the caller frees the block.
		/// </summary>
		public static IntPtr NewPtr(WindowsAPI.WINDOWPOS theStruct)
		{
			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WindowsAPI.WINDOWPOS)));
			Marshal.StructureToPtr(theStruct, ptr, false);
			return ptr;
		}
		#endregion
	}
}
