using System;
using Microsoft.Win32;

namespace Bratatra.Core.Helper
{
	public static class PlatformHelper
	{
		/// <summary>
		/// The product name of the running Windows (e.g. "Windows 7 Professional"); false when it
		/// cannot be read.
		/// </summary>
		public static bool GetFriendlyName(out string friendlyname)
		{
			friendlyname = null;
			try
			{
				using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
				{
					if (key != null)
						friendlyname = key.GetValue("ProductName") as string;
				}
			}
			catch (Exception)
			{
			}
			return !string.IsNullOrEmpty(friendlyname);
		}
	}
}
