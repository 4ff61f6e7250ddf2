/*
 * Lists the operating system platforms as enum values, with Unknown first so that it is the
 * default value zero; Windows releases run mostly newest to oldest, followed by Unix, Xbox and
 * Mac.
 */
using System.Diagnostics.CodeAnalysis;

namespace Bratatra.Core.Helper
{
	/// <summary>
	/// Common list of operating system versions
	/// </summary>
	public enum PlatformType
	{
		Unknown,

		#region Windows

		Windows8_1,
		WindowsServer2012_R2,
		Windows8,
		WindowsServer2012,
		Windows7,
		WindowsServer2008_R2,
		WindowsServer2008,
		WindowsVista,
		WindowsServer2003_R2,
		WindowsServer2003,
		WindowsXP_64Bits,
		WindowsXP,
		Windows2000,
		Windows95,
		Windows98SE,
		Windows98,
		WindowsMe,
		WinCE,

		#endregion

		#region Unix

		Unix,

		#endregion

		#region Xbox 360

		Xbox,

		#endregion

		#region Mac OSX

		MacOSX,

		#endregion
	}
}
