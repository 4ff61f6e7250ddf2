/*
 * Converts a System.Drawing image to an OLE IPictureDisp by subclassing AxHost to reach its
 * protected conversion helper.
 */
using System;
using System.Windows.Forms;

namespace BelvoNor.Helpers
{
	public class ImageTranslator : AxHost
	{
		public ImageTranslator()
			: base("59EE46BA-677D-4d20-BF10-8D8067CB8B33")
		{
		}

		public static stdole.IPictureDisp Convert(System.Drawing.Image pImage)
		{
			// The helper returns object, so the result is cast here.
			return (stdole.IPictureDisp)GetIPictureDispFromPicture(pImage);
		}
	}
}
