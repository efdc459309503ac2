/*
 * Compresses a byte array with LZW into a 4-byte length followed by one 16-bit code per match, and
 * expands it again. Both sides start from the 256 single bytes and add one entry per code, so the
 * table is never stored; a full table of 65536 entries starts over. CompIn keys its table by
 * strings holding one char per byte.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Library
{
	// LZW with 16-bit codes: CompIn compresses, CompOut restores. The dictionary starts again when full.
	public class CompLZW
	{
		private const int Limit = 65536;

		public static byte[] CompIn(byte[] data)
		{
			MemoryStream m = new MemoryStream();
			ByteStream.PutInt32(m, data.Length);
			Dictionary<string, int> dict = NewDictionary();
			string w = string.Empty;
			foreach (byte b in data)
			{
				string wc = w + (char)b;
				if (dict.ContainsKey(wc))
				{
					w = wc;
					continue;
				}
				ByteStream.PutInt16(m, (short)dict[w]);
				if (dict.Count == Limit) dict = NewDictionary();
				else dict[wc] = dict.Count;
				w = ((char)b).ToString();
			}
			if (w.Length != 0) ByteStream.PutInt16(m, (short)dict[w]);
			return m.ToArray();
		}

		public static byte[] CompOut(byte[] data)
		{
			MemoryStream s = new MemoryStream(data);
			int n = ByteStream.GetInt32(s);
			byte[] r = new byte[n];
			int o = 0;
			List<byte[]> dict = NewList();
			byte[] w = null;
			while (o < n)
			{
				// Codes were written as short; the ushort cast maps them back to 0 to 65535.
				int k = (ushort)ByteStream.GetInt16(s);
				byte[] entry;
				if (k < dict.Count) entry = dict[k];
				else entry = Join(w, w[0]);
				Array.Copy(entry, 0, r, o, entry.Length);
				o += entry.Length;
				if (w != null)
				{
					if (dict.Count == Limit) { dict = NewList(); w = entry; continue; }
					dict.Add(Join(w, entry[0]));
				}
				w = entry;
			}
			return r;
		}

		private static Dictionary<string, int> NewDictionary()
		{
			Dictionary<string, int> d = new Dictionary<string, int>();
			for (int i = 0; i < 256; i++) d[((char)i).ToString()] = i;
			return d;
		}

		private static List<byte[]> NewList()
		{
			List<byte[]> d = new List<byte[]>();
			for (int i = 0; i < 256; i++) d.Add(new byte[] { (byte)i });
			return d;
		}

		private static byte[] Join(byte[] a, byte b)
		{
			byte[] r = new byte[a.Length + 1];
			Array.Copy(a, r, a.Length);
			r[a.Length] = b;
			return r;
		}
	}
}
