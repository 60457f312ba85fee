using System;
using System.Collections.Specialized;

namespace RenvoLio.Opie.Util
{
	/// <summary>
	/// The display parameters of a kiosk image, read from a query string. An absent key leaves its
	/// member null.
	/// </summary>
	public class DisplayParam
	{
		public int? ImageID;
		public int? ProductWidth;

		// When strict, a value that is no number throws; otherwise it is left null.
		public void Parse(NameValueCollection query, bool strict)
		{
			ImageID = ParseOptional(query["ImageID"], strict);
			ProductWidth = ParseOptional(query["ProductWidth"], strict);
		}

		private static int? ParseOptional(string s, bool strict)
		{
			if (s == null)
			{
				return null;
			}
			try
			{
				return Param.ParseI(s);
			}
			catch (Exception)
			{
				if (strict)
				{
					throw;
				}
				return null;
			}
		}

		public void ValidateLocal()
		{
			if (!ImageID.HasValue)
			{
				throw new Exception("ImageID is missing.");
			}
		}
	}
}
