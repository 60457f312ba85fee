/*
 * Drives Program.Main end to end by feeding request blocks through a redirected Console.In and
 * capturing Console.Out. It checks response headers, data lines and any JPEG written to disk. The
 * generate tests build a temporary folder holding a source image named by its ID, then check the
 * saved image's format and size.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace RenvoLio.ImageLib.Tests
{
	// The tests of one class never run in parallel, which keeps their console redirections apart.
	public class ProgramTests
	{
		/// <summary>
		/// Restores both console streams in finally, even if Main throws. The result drops empty
		/// entries, so empty data lines and the trailing newline do not appear.
		/// </summary>
		private static string[] Run(string input)
		{
			TextReader oldIn = Console.In;
			TextWriter oldOut = Console.Out;
			StringWriter w = new StringWriter();
			Console.SetIn(new StringReader(input));
			Console.SetOut(w);
			try
			{
				Program.Main(new string[0]);
			}
			finally
			{
				Console.SetIn(oldIn);
				Console.SetOut(oldOut);
			}
			return w.ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}

		[Fact]
		public void EchoRepliesWithItsLine()
		{
			Assert.Equal(new string[] { "response 1 1 ok", "hello  there" }, Run("request 1 1 echo\nhello  there\n"));
		}

		[Fact]
		public void VersionRepliesFour()
		{
			Assert.Equal(new string[] { "response 1 1 ok", "4" }, Run("request 1 0 version\n"));
		}

		[Fact]
		public void GcRepliesMemoryBeforeAndAfter()
		{
			string[] r = Run("request 1 0 gc\n");
			Assert.Equal(3, r.Length);
			Assert.Equal("response 1 2 ok", r[0]);
			Assert.True(long.Parse(r[1]) > 0);
			Assert.True(long.Parse(r[2]) > 0);
		}

		[Fact]
		public void EndOfInputEndsWithoutReply()
		{
			Assert.Empty(Run(""));
		}

		[Theory]
		[InlineData("request 1 0", "Invalid block header.")]
		[InlineData("reply 1 0 version", "Unrecognized block type.")]
		[InlineData("request x 0 version", "Invalid number x.")]
		[InlineData("request 1 -1 echo", null)]
		[InlineData("request 1 3 echo\nx", "Unexpected EOF in block.")]
		[InlineData("response 1 0 ok", "Request is not a request.")]
		[InlineData("request 2 0 version", "Wrong sequence number.")]
		[InlineData("request 1 0 draw", "Undefined function.")]
		[InlineData("request 1 1 version\nx", "Wrong number of arguments.")]
		public void BadRequestRepliesErrorAndEnds(string request, string message)
		{
			// A valid request follows each bad one. A header count equal to all remaining lines
			// shows that Main replied only to the first request and read no further.
			string[] r = Run(request + "\nrequest 2 0 version\n");
			// Splitting into at most five parts keeps a message that contains spaces whole in the
			// last part.
			string[] header = r[0].Split(new char[] { ' ' }, 5);
			Assert.Equal("response 1 " + (r.Length - 1) + " error", string.Join(" ", header, 0, 4));
			// A null message skips the message checks for that case.
			if (message != null)
			{
				Assert.Equal(message, header[4]);
				Assert.Equal("Exception: " + message, r[1]);
			}
		}

		private static string MakeFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			return dir;
		}

		private static void MakeImage(string file, int width, int height)
		{
			using (Bitmap b = new Bitmap(width, height))
			{
				b.Save(file, ImageFormat.Jpeg);
			}
		}

		private static void AssertJpeg(string file, int width, int height)
		{
			using (Image i = Image.FromFile(file))
			{
				Assert.Equal(ImageFormat.Jpeg, i.RawFormat);
				Assert.Equal(width, i.Width);
				Assert.Equal(height, i.Height);
			}
		}

		[Fact]
		public void GenerateScalesToProductWidth()
		{
			string dir = MakeFolder();
			MakeImage(Path.Combine(dir, "12.jpg"), 200, 100);
			string dest = Path.Combine(dir, "out.jpg");
			// A 200 by 100 source at ProductWidth 50 gives height round(100 * 50 / 200) = 25.
			Assert.Equal(new string[] { "response 1 0 ok" }, Run("request 1 3 generate\n" + dir + "\nImageID=12&ProductWidth=50\n" + dest + "\n"));
			AssertJpeg(dest, 50, 25);
			Directory.Delete(dir, true);
		}

		[Fact]
		public void GenerateFallsBackToJpegUnscaled()
		{
			string dir = MakeFolder();
			MakeImage(Path.Combine(dir, "7.jpeg"), 30, 20);
			string dest = Path.Combine(dir, "out.jpg");
			// Without ProductWidth the output keeps the source's 30 by 20 size.
			Assert.Equal(new string[] { "response 1 0 ok" }, Run("request 1 3 generate\n" + dir + "\nImageID=7\n" + dest + "\n"));
			AssertJpeg(dest, 30, 20);
			Directory.Delete(dir, true);
		}

		[Fact]
		public void GenerateErrorsReplyAndGoOn()
		{
			string dir = MakeFolder();
			// Three failing generate requests precede a version request. Its ok reply at the end
			// shows that generate errors are answered and the loop goes on.
			string[] r = Run("request 1 3 generate\n" + dir + "\nImageID=99\n" + dir + "/a.jpg\n"
				+ "request 2 3 generate\n" + dir + "\nProductWidth=5\n" + dir + "/b.jpg\n"
				+ "request 3 3 generate\n" + dir + "\nImageID=12&ProductWidth=abc\n" + dir + "/c.jpg\n"
				+ "request 4 0 version\n");
			Assert.Contains("error Kiosk image file 99 is missing.", r[0]);
			// Array.Find is used because earlier error responses carry trace lines of varying
			// count, so this header has no fixed index.
			Assert.Contains("response 2 ", Array.Find(r, s => s.Contains("error ImageID is missing.")));
			Assert.Contains("response 3 ", Array.Find(r, s => s.Contains("error Invalid number abc.")));
			Assert.Equal(new string[] { "response 4 1 ok", "4" }, new string[] { r[r.Length - 2], r[r.Length - 1] });
			Directory.Delete(dir, true);
		}
	}
}
