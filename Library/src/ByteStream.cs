/*
 * Each kind of value has four methods. Two work on a Stream; the other two work on a byte array at
 * offset i, which they move past the bytes they write or read. Numbers are turned into bytes with
 * BitConverter. Every read from a Stream goes through Take, which either returns the full count of
 * bytes or throws. On arrays, the sizes follow the value type, and Array.Copy throws when the
 * offset runs past the end.
 */
using System;
using System.IO;
using System.Text;

namespace Library
{
	// Little-endian values written to and read from a stream, or a byte array at a moving offset.
	public class ByteStream
	{
		/// <summary>
		/// A single byte goes through a one-element buffer, and the array form moves i by 1.
		/// </summary>
		public static void PutByte(Stream s, byte v) { byte[] b = new byte[] { v }; s.Write(b, 0, b.Length); }
		public static byte GetByte(Stream s) { byte[] b = Take(s, 1); return b[0]; }
		public static void PutByte(byte[] d, ref int i, byte v) { byte[] b = new byte[] { v }; Array.Copy(b, 0, d, i, b.Length); i += b.Length; }
		public static byte GetByte(byte[] d, ref int i) { byte[] b = new byte[1]; Array.Copy(d, i, b, 0, 1); i += 1; return b[0]; }
		public static void PutBoolean(Stream s, bool v) { byte[] b = new byte[] { (byte)(v ? 1 : 0) }; s.Write(b, 0, b.Length); }
		public static bool GetBoolean(Stream s) { byte[] b = Take(s, 1); return b[0] != 0; }
		public static void PutBoolean(byte[] d, ref int i, bool v) { byte[] b = new byte[] { (byte)(v ? 1 : 0) }; Array.Copy(b, 0, d, i, b.Length); i += b.Length; }
		/// <summary>
		/// Any byte other than zero reads as true, although Put only writes 0 or 1.
		/// </summary>
		public static bool GetBoolean(byte[] d, ref int i) { byte[] b = new byte[1]; Array.Copy(d, i, b, 0, 1); i += 1; return b[0] != 0; }
		/// <summary>
		/// BitConverter.GetBytes gives 2 bytes for a short, 4 for an int or float, and 8 for a long
		/// or double; the Get methods read the same counts.
		/// </summary>
		public static void PutInt16(Stream s, short v) { byte[] b = BitConverter.GetBytes(v); s.Write(b, 0, b.Length); }
		public static short GetInt16(Stream s) { byte[] b = Take(s, 2); return BitConverter.ToInt16(b, 0); }
		public static void PutInt16(byte[] d, ref int i, short v) { byte[] b = BitConverter.GetBytes(v); Array.Copy(b, 0, d, i, b.Length); i += b.Length; }
		public static short GetInt16(byte[] d, ref int i) { byte[] b = new byte[2]; Array.Copy(d, i, b, 0, 2); i += 2; return BitConverter.ToInt16(b, 0); }
		public static void PutInt32(Stream s, int v) { byte[] b = BitConverter.GetBytes(v); s.Write(b, 0, b.Length); }
		public static int GetInt32(Stream s) { byte[] b = Take(s, 4); return BitConverter.ToInt32(b, 0); }
		public static void PutInt32(byte[] d, ref int i, int v) { byte[] b = BitConverter.GetBytes(v); Array.Copy(b, 0, d, i, b.Length); i += b.Length; }
		public static int GetInt32(byte[] d, ref int i) { byte[] b = new byte[4]; Array.Copy(d, i, b, 0, 4); i += 4; return BitConverter.ToInt32(b, 0); }
		public static void PutInt64(Stream s, long v) { byte[] b = BitConverter.GetBytes(v); s.Write(b, 0, b.Length); }
		public static long GetInt64(Stream s) { byte[] b = Take(s, 8); return BitConverter.ToInt64(b, 0); }
		public static void PutInt64(byte[] d, ref int i, long v) { byte[] b = BitConverter.GetBytes(v); Array.Copy(b, 0, d, i, b.Length); i += b.Length; }
		public static long GetInt64(byte[] d, ref int i) { byte[] b = new byte[8]; Array.Copy(d, i, b, 0, 8); i += 8; return BitConverter.ToInt64(b, 0); }
		public static void PutSingle(Stream s, float v) { byte[] b = BitConverter.GetBytes(v); s.Write(b, 0, b.Length); }
		public static float GetSingle(Stream s) { byte[] b = Take(s, 4); return BitConverter.ToSingle(b, 0); }
		public static void PutSingle(byte[] d, ref int i, float v) { byte[] b = BitConverter.GetBytes(v); Array.Copy(b, 0, d, i, b.Length); i += b.Length; }
		public static float GetSingle(byte[] d, ref int i) { byte[] b = new byte[4]; Array.Copy(d, i, b, 0, 4); i += 4; return BitConverter.ToSingle(b, 0); }
		public static void PutDouble(Stream s, double v) { byte[] b = BitConverter.GetBytes(v); s.Write(b, 0, b.Length); }
		public static double GetDouble(Stream s) { byte[] b = Take(s, 8); return BitConverter.ToDouble(b, 0); }
		public static void PutDouble(byte[] d, ref int i, double v) { byte[] b = BitConverter.GetBytes(v); Array.Copy(b, 0, d, i, b.Length); i += b.Length; }
		public static double GetDouble(byte[] d, ref int i) { byte[] b = new byte[8]; Array.Copy(d, i, b, 0, 8); i += 8; return BitConverter.ToDouble(b, 0); }
		/// <summary>
		/// A DateTime is stored as the Int64 from ToBinary, which keeps its Kind with the ticks,
		/// and FromBinary reads it back.
		/// </summary>
		public static void PutDateTime(Stream s, DateTime v) { byte[] b = BitConverter.GetBytes(v.ToBinary()); s.Write(b, 0, b.Length); }
		public static DateTime GetDateTime(Stream s) { byte[] b = Take(s, 8); return DateTime.FromBinary(BitConverter.ToInt64(b, 0)); }
		public static void PutDateTime(byte[] d, ref int i, DateTime v) { byte[] b = BitConverter.GetBytes(v.ToBinary()); Array.Copy(b, 0, d, i, b.Length); i += b.Length; }
		public static DateTime GetDateTime(byte[] d, ref int i) { byte[] b = new byte[8]; Array.Copy(d, i, b, 0, 8); i += 8; return DateTime.FromBinary(BitConverter.ToInt64(b, 0)); }

		/// <summary>
		/// decimal.GetBits gives four ints: the low, middle and high 32 bits of the 96-bit whole
		/// number, then a word with the sign and the scale. They are written in that order, 16
		/// bytes in all.
		/// </summary>
		public static void PutDecimal(Stream s, decimal v) { foreach (int x in decimal.GetBits(v)) PutInt32(s, x); }
		/// <summary>
		/// C# evaluates the array initializer from left to right, so the four reads come back in
		/// the order they were written.
		/// </summary>
		public static decimal GetDecimal(Stream s) { return new decimal(new int[] { GetInt32(s), GetInt32(s), GetInt32(s), GetInt32(s) }); }
		public static void PutDecimal(byte[] d, ref int i, decimal v) { foreach (int x in decimal.GetBits(v)) PutInt32(d, ref i, x); }
		public static decimal GetDecimal(byte[] d, ref int i) { return new decimal(new int[] { GetInt32(d, ref i), GetInt32(d, ref i), GetInt32(d, ref i), GetInt32(d, ref i) }); }

		// the UTF-8 byte count of a text
		public static int Measure(string t) { return Encoding.UTF8.GetByteCount(t); }
		/// <summary>
		/// The text becomes a field of exactly len bytes, holding its UTF-8 bytes cut or padded
		/// with zeros; use Measure to find a len that holds the whole text.
		/// </summary>
		public static void PutString(Stream s, int len, string t) { PutFile(s, len, Encoding.UTF8.GetBytes(t)); }
		/// <summary>
		/// All len bytes are decoded, so padding comes back as '\0' characters; for example, "ab"
		/// written with len 4 reads back as "ab\0\0".
		/// </summary>
		public static string GetString(Stream s, int len) { return Encoding.UTF8.GetString(Take(s, len)); }
		public static void PutString(byte[] d, ref int i, int len, string t) { PutFile(d, ref i, len, Encoding.UTF8.GetBytes(t)); }
		/// <summary>
		/// The text is decoded from the array where it lies, and then i moves past the field.
		/// </summary>
		public static string GetString(byte[] d, ref int i, int len) { string t = Encoding.UTF8.GetString(d, i, len); i += len; return t; }

		// exactly len bytes: the data, cut or padded with zeros
		public static void PutFile(Stream s, int len, byte[] v) { byte[] b = new byte[len]; Array.Copy(v, b, Math.Min(len, v.Length)); s.Write(b, 0, len); }
		public static byte[] GetFile(Stream s, int len) { return Take(s, len); }
		/// <summary>
		/// Only min(len, v.Length) bytes are copied, and i still moves by len, so the rest of the
		/// field keeps whatever the array already held there.
		/// </summary>
		public static void PutFile(byte[] d, ref int i, int len, byte[] v) { Array.Copy(v, 0, d, i, Math.Min(len, v.Length)); i += len; }
		/// <summary>
		/// The field is returned as a new array copied out of d.
		/// </summary>
		public static byte[] GetFile(byte[] d, ref int i, int len) { byte[] b = new byte[len]; Array.Copy(d, i, b, 0, len); i += len; return b; }

		/// <summary>
		/// Stream.Read may return fewer bytes than were asked for, so this loops, filling from
		/// offset r, until all n bytes are in.
		/// </summary>
		private static byte[] Take(Stream s, int n)
		{
			byte[] b = new byte[n];
			int r = 0;
			while (r < n)
			{
				int k = s.Read(b, r, n - r);
				// A read of zero bytes means the stream has ended before n bytes arrived.
				if (k <= 0) throw new EndOfStreamException("Library.ByteStream - Unexpected end of file");
				r += k;
			}
			return b;
		}
	}
}
