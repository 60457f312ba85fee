/*
 * Round-trips protocol blocks through Block.Write and Block.Read over in-memory text. A block is a
 * header line of type, sequence, data count, token and an optional message, followed by one line
 * per data item.
 */
using System;
using System.IO;
using Xunit;

namespace RenvoLio.ImageLib.Tests
{
	public class BlockTests
	{
		[Fact]
		public void WrittenRequestReadsBack()
		{
			StringWriter w = new StringWriter();
			Block.Write(w, Block.CreateRequest(3, "generate", new string[] { "a b", "", "c" }));
			// The header reads sequence 3, then 3 data lines, then the token; the empty item still
			// takes a line of its own, which is why the count is 3.
			Assert.Equal("request 3 3 generate\na b\n\nc\n", w.ToString());
			Block b = Block.Read(new StringReader(w.ToString()));
			Assert.True(b.isRequest);
			Assert.Equal(3, b.sequence);
			Assert.Equal("generate", b.token);
			Assert.Null(b.message);
			Assert.Equal(new string[] { "a b", "", "c" }, b.data);
		}

		[Fact]
		public void ErrorResponseListsInnerChainWithExactCount()
		{
			Exception e;
			try
			{
				try
				{
					throw new InvalidOperationException("Inner\nfailed.");
				}
				catch (Exception inner)
				{
					throw new Exception("Bad\r\nfile.", inner);
				}
			}
			catch (Exception outer)
			{
				e = outer;
			}
			StringWriter w = new StringWriter();
			Block.Write(w, Block.CreateResponseError(5, e));
			// Trimming the final newline before splitting leaves the header plus exactly one entry
			// per data line.
			string[] lines = w.ToString().TrimEnd('\n').Split('\n');
			Block b = Block.Read(new StringReader(w.ToString()));
			// The header count comes from the parsed block because stack trace lines vary; the
			// message's CR LF shows up as a single space.
			Assert.Equal("response 5 " + b.data.Length + " error Bad file.", lines[0]);
			Assert.Equal(lines.Length - 1, b.data.Length);
			Assert.False(b.isRequest);
			Assert.Equal("Bad file.", b.message);
			Assert.Equal("Exception: Bad file.", b.data[0]);
			Assert.Contains("ErrorResponseListsInnerChainWithExactCount", b.data[1]);
			// The inner exception is listed by type name, and its newline likewise becomes a
			// space.
			Assert.Contains("InvalidOperationException: Inner failed.", b.data);
		}
	}
}
