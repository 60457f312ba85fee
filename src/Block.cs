/*
 * Implements a line-based message format with a header line "type sequence count token [message]"
 * followed by exactly count data lines. Factory methods build requests, empty OK responses, and
 * error responses whose data lines describe an exception chain. Write emits this layout and Read
 * parses it back, so messages must stay on one line to keep the framing intact.
 */
using System;
using System.IO;
using System.Collections.Generic;
using RenvoLio.Opie.Util;

namespace RenvoLio.ImageLib
{
	public class Block
	{
		private static string TYPE_REQUEST = "request";
		private static string TYPE_RESPONSE = "response";
		public static string TOKEN_OK = "ok";
		public static string TOKEN_ERROR = "error";

		public bool isRequest;
		public int sequence;
		public string token;
		public string message;		// optional, can be null
		public string[] data;

		private Block()
		{
		}

		public static Block CreateRequest(int sequence, string token, string[] data)
		{
			Block b = new Block();
			b.isRequest = true;
			b.sequence = sequence;
			b.token = token;
			b.message = null;
			b.data = data;
			return b;
		}

		public static Block CreateResponseOK(int sequence)
		{
			Block b = new Block();
			b.isRequest = false;
			b.sequence = sequence;
			b.token = TOKEN_OK;
			b.message = null;
			b.data = new string[0];
			return b;
		}

		public static Block CreateResponseError(int sequence, Exception e)
		{
			Block b = new Block();
			b.isRequest = false;
			b.sequence = sequence;
			b.token = TOKEN_ERROR;
			// The message goes on the header line, so any newline in it would split the header and
			// throw off the data-line count.
			b.message = (e.Message != null) ? SingleLine(e.Message) : null;
			b.data = GetDetails(e);
			return b;
		}

		public static string SingleLine(string s)
		{
			return s.Replace("\r", "").Replace('\n', ' ');
		}

		private static string[] GetDetails(Exception e)
		{
			List<string> l = new List<string>();
			// Walks from the outermost exception inward, adding one "Type: message" line per
			// exception, then each of its stack trace lines.
			for (; e != null; e = e.InnerException)
			{
				string s = e.GetType().Name;
				if (e.Message != null)
				{
					s += ": " + SingleLine(e.Message);
				}
				l.Add(s);
				if (e.StackTrace != null)
				{
					string[] a = e.StackTrace.Replace("\r", "").Split('\n');
					for (int i = 0; i < a.Length; i++)
					{
						l.Add(a[i]);
					}
				}
			}
			return l.ToArray();
		}

		public static void Write(TextWriter w, Block b)
		{
			// For example, a request with sequence 3, token "echo" and two data lines starts with
			// the header "request 3 2 echo".
			string s = (b.isRequest ? TYPE_REQUEST : TYPE_RESPONSE) + " " + Format.I(b.sequence) + " " + Format.I(b.data.Length) + " " + b.token;
			if (b.message != null)
			{
				s += " " + b.message;
			}
			w.WriteLine(s);
			for (int i = 0; i < b.data.Length; i++)
			{
				w.WriteLine(b.data[i]);
			}
		}

		// Returns null on EOF.
		// May throw Exception.
		public static Block Read(TextReader r)
		{
			string s = r.ReadLine();
			if (s == null)
			{
				return null;
			}
			// Limiting the split to five parts keeps a message with spaces whole in a[4]. For
			// example, "response 2 0 error Bad value here" gives a[4] = "Bad value here".
			string[] a = s.Split(new char[] { ' ' }, 5);
			if (a.Length < 4 || a.Length > 5)
			{
				throw new Exception("Invalid block header.");
			}
			Block b = new Block();
			if (a[0] == TYPE_REQUEST)
			{
				b.isRequest = true;
			}
			else if (a[0] == TYPE_RESPONSE)
			{
				b.isRequest = false;
			}
			else
			{
				throw new Exception("Unrecognized block type.");
			}
			b.sequence = Param.ParseI(a[1]);
			int n = Param.ParseI(a[2]);
			b.token = a[3];
			b.message = (a.Length > 4) ? a[4] : null;
			// The header count decides how many following lines belong to this block. Running out
			// of input before then is an error, not EOF.
			b.data = new string[n];
			for (int i = 0; i < b.data.Length; i++)
			{
				string d = r.ReadLine();
				if (d == null)
				{
					throw new Exception("Unexpected EOF in block.");
				}
				b.data[i] = d;
			}
			return b;
		}
	}
}
