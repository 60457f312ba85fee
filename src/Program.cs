// The ImageLib program executes image conversion operations using RenvoLio.Opie.Util.

using System;
using System.IO;
using System.Threading;
using System.Web;
using RenvoLio.Opie.Util;

namespace RenvoLio.ImageLib
{
public class Program
{
	private static string APP_VERSION = "4";

	private static string TOKEN_GENERATE = "generate";
	private static string TOKEN_GC = "gc";
	private static string TOKEN_VERSION = "version";
	private static string TOKEN_ECHO = "echo";

	public static void Main(string[] args)
	{
		// This is the sequence number the next request must carry and the one every response
		// echoes. It starts at 1 and rises by one after each response is written.
		int inSeq = 1;
		bool go = true;
		while (go)
		{
			Block inBlock = null;
			Block outBlock = null;
			try
			{
				inBlock = Block.Read(Console.In);
				// Clean end of input ends the loop without writing a response.
				if (inBlock == null)
				{
					break;
				}
				if (!inBlock.isRequest)
				{
					throw new Exception("Request is not a request.");
				}
				if (inBlock.sequence != inSeq)
				{
					throw new Exception("Wrong sequence number.");
				}
				// This is the argument count each token requires, checked before any work runs.
				int n;
				if (inBlock.token == TOKEN_GENERATE)
				{
					n = 3;
				}
				else if (inBlock.token == TOKEN_GC)
				{
					n = 0;
				}
				else if (inBlock.token == TOKEN_VERSION)
				{
					n = 0;
				}
				else if (inBlock.token == TOKEN_ECHO)
				{
					n = 1;
				}
				else
				{
					throw new Exception("Undefined function.");
				}
				if (inBlock.data.Length != n)
				{
					throw new Exception("Wrong number of arguments.");
				}
			}
			catch (Exception ex)
			{
				// A thread abort is rethrown instead of being turned into an error response.
				if (ex is ThreadAbortException)
				{
					throw;
				}
				// Errors in the header, sequence, token or argument count are answered with an
				// error response, and then the loop stops.
				outBlock = Block.CreateResponseError(inSeq, ex);
				go = false;
			}
			if (go)
			{
				try
				{
					string[] results = null;
					if (inBlock.token == TOKEN_GENERATE)
					{
						Generate(inBlock.data[0], inBlock.data[1], inBlock.data[2]);
					}
					else if (inBlock.token == TOKEN_GC)
					{
						results = new string[2];
						// Reports memory use before and after a forced collection.
						results[0] = Format.L(GC.GetTotalMemory(false));
						GC.Collect();
						results[1] = Format.L(GC.GetTotalMemory(false));
					}
					else if (inBlock.token == TOKEN_VERSION)
					{
						results = new string[] { APP_VERSION };
					}
					else if (inBlock.token == TOKEN_ECHO)
					{
						results = inBlock.data;
					}
					// OK responses start with no data lines, so generate replies with an empty OK.
					outBlock = Block.CreateResponseOK(inSeq);
					if (results != null)
					{
						outBlock.data = results;
					}
				}
				catch (Exception ex)
				{
					if (ex is ThreadAbortException)
					{
						throw;
					}
					// Failures during execution are reported, but the loop keeps serving later
					// requests.
					outBlock = Block.CreateResponseError(inSeq, ex);
				}
			}
			Block.Write(Console.Out, outBlock);
			inSeq++;
		}
	}

	/// <summary>
	/// Save result image to destFile.
	/// </summary>
	public static void Generate(string srcDir, string queryString, string destFile)
	{
		DisplayParam dp = new DisplayParam();
		dp.Parse(HttpUtility.ParseQueryString(queryString), true);
		dp.ValidateLocal();
		// The image file is srcDir plus the ID's local form. The ".jpg" extension is tried first,
		// then ".jpeg".
		string f = srcDir + "\\" + Param.ToLocalForm(dp.ImageID.Value);
		string g = f + ".jpg";
		if (!File.Exists(g))
		{
			g = f + ".jpeg";
			if (!File.Exists(g))
			{
				throw new Exception("Kiosk image file " + dp.ImageID.Value + " is missing.");
			}
		}
		Result r = null;
		// If ProductWidth is set, the image is processed with the display parameters. Otherwise
		// the raw image is returned.
		if (dp.ProductWidth.HasValue)
		{
			r = ImageUtil.GetImage(g, dp, true);
		}
		else
		{
			r = ImageUtil.GetRawImage(g);
		}
		// The result is disposed once it has been saved.
		using (r)
		{
			r.Save(destFile);
		}
	}
}
}
