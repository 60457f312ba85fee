using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace RenvoLio.Opie.Util
{
	/// <summary>
	/// Loads kiosk images and scales them for display.
	/// </summary>
	public class ImageUtil
	{
		public static Result GetRawImage(string file)
		{
			return new Result(Load(file));
		}

		// Scaled to dp.ProductWidth pixels wide, the height in the same proportion.
		public static Result GetImage(string file, DisplayParam dp, bool highQuality)
		{
			using (Image src = Load(file))
			{
				int w = dp.ProductWidth.Value;
				int h = Math.Max(1, (int)Math.Round((double)src.Height * w / src.Width));
				Bitmap b = new Bitmap(w, h);
				using (Graphics g = Graphics.FromImage(b))
				{
					if (highQuality)
					{
						g.InterpolationMode = InterpolationMode.HighQualityBicubic;
					}
					g.DrawImage(src, 0, 0, w, h);
				}
				return new Result(b);
			}
		}

		// Read through System.IO, whose file calls take the backslash paths that callers build; the
		// stream stays open because the image needs it for as long as it lives.
		private static Image Load(string file)
		{
			return Image.FromStream(new MemoryStream(File.ReadAllBytes(file)));
		}
	}
}
