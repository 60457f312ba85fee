using System.Globalization;

namespace RenvoLio.Opie.Util
{
	/// <summary>
	/// Numbers as protocol text, culture-invariant so the parent process reads them the same on
	/// every machine.
	/// </summary>
	public class Format
	{
		public static string I(int i)
		{
			return i.ToString(CultureInfo.InvariantCulture);
		}

		public static string L(long l)
		{
			return l.ToString(CultureInfo.InvariantCulture);
		}
	}
}
