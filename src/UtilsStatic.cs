using System.Drawing;

namespace RecordIt {
	static class UtilsStatic {
		/// <summary>
		/// A new bitmap whose pixels keep their alpha and have each colour channel scaled by the
		/// given colour: channel * c / 255, so white takes the colour and black stays black.
		/// </summary>
		public static Bitmap ColorTint(Bitmap sourceBitmap, int blue, int green, int red) {
			Bitmap tinted = new Bitmap(sourceBitmap.Width, sourceBitmap.Height);

			for (int y = 0; y < sourceBitmap.Height; y++) {
				for (int x = 0; x < sourceBitmap.Width; x++) {
					Color pixel = sourceBitmap.GetPixel(x, y);
					tinted.SetPixel(x, y, Color.FromArgb(pixel.A, pixel.R * red / 255, pixel.G * green / 255, pixel.B * blue / 255));
				}
			}
			return tinted;
		}
	}
}
