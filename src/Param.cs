using System;
using System.Globalization;

namespace RenvoLio.Opie.Util
{
	/// <summary>
	/// Request values from text, culture-invariant.
	/// </summary>
	public class Param
	{
		// May throw Exception.
		public static int ParseI(string s)
		{
			int i;
			if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
			{
				throw new Exception("Invalid number " + s + ".");
			}
			return i;
		}

		// The image ID as the stem of its file name.
		public static string ToLocalForm(int id)
		{
			return Format.I(id);
		}
	}
}
