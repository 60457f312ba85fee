using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace RenvoLio.Opie.Util
{
	/// <summary>
	/// An image produced by ImageUtil, saved as JPEG.
	/// </summary>
	public class Result : IDisposable
	{
		private Image image;

		public Result(Image image)
		{
			this.image = image;
		}

		public void Save(string file)
		{
			using (FileStream s = File.Create(file))
			{
				image.Save(s, ImageFormat.Jpeg);
			}
		}

		public void Dispose()
		{
			image.Dispose();
		}
	}
}
