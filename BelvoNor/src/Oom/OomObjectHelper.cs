#region

using System;
using NetOffice;
using Outlook = NetOffice.OutlookApi;

#endregion

namespace BelvoNor.Oom
{
	/// <summary>
	///   Helpers for Outlook objects model
	/// </summary>
	public static class OomObjectHelper
	{
		#region Methods

		/// <summary>
		///   Obtain the Outlook.OlObjectClass from a given Outlook object (by querying its Class  property)
		/// </summary>
		/// <param name="obj">Outlook object</param>
		/// <param name="cls">Returned OlObjectClass type</param>
		/// <returns>True if the operation succeeded and a valid OlObjectClass was returned</returns>
		public static bool GetObjectClass(object obj, out Outlook.Enums.OlObjectClass cls)
		{
			// olAccount is only a placeholder, returned alongside false when the class cannot be
			// read.
			cls = Outlook.Enums.OlObjectClass.olAccount;

			if (obj == null)
				return false;

			try
			{
				// The object is wrapped only to read its Class property late-bound, so any Outlook
				// item type works; any failure gives false.
				using (var item = new COMObject(null, obj))
				{
					object[] paramArray = null;
					int value = (int) Invoker.PropertyGet(item, "Class", paramArray);
					cls = (Outlook.Enums.OlObjectClass) Enum.ToObject(typeof (Outlook.Enums.OlObjectClass), value);
				}

				return true;
			}
			catch (Exception oEx)
			{
				Bratatra.Core.Helper.ObjectHelper.NOOP(oEx);
			}
			return false;
		}

		#endregion
	}
}
