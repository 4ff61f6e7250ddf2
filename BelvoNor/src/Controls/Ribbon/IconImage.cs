/*
 * Wraps one image and converts it through ImageTranslator into two picture objects for the ribbon:
 * the image itself and a black-and-white mask built from its alpha channel. Each picture is
 * created the first time it is read and then cached in its field.
 */
#region Namespaces

using System;
using System.Drawing;
using System.Text;
using BelvoNor.Helpers;
using System.Drawing.Imaging;


#endregion Namespaces

namespace BelvoNor.Controls.Ribbon {
	public class IconImage {
		private readonly System.Drawing.Image _image;

		private stdole.IPictureDisp _icon = null;
		private stdole.IPictureDisp _mask = null;

		public IconImage(System.Drawing.Image img) {
			_image = img;
		}

		public stdole.IPictureDisp Icon {
			get {
				if (_icon == null)
					_icon = ImageTranslator.Convert(_image);
				return _icon;
			}
		}

		public stdole.IPictureDisp Mask {
			get {
				if (_mask == null)
					_mask = CreateMask(_image);
				return _mask;
			}
		}


		private stdole.IPictureDisp CreateMask(Image pImage) {
			Bitmap bm = new Bitmap(pImage);

			for (int y = 0; y < bm.Height; y++) {
				for (int x = 0; x < bm.Width; x++) {
					// Any pixel with nonzero alpha becomes black (0), and a fully transparent
					// pixel becomes white (255); the three-argument FromArgb keeps the result
					// opaque.
					var alpha = bm.GetPixel(x, y).A > 0 ? 0 : 255; // sets the transparent area
					bm.SetPixel(x, y, System.Drawing.Color.FromArgb(alpha, alpha, alpha));
				}
			}

			return ImageTranslator.Convert(bm);
		}

	}
}
