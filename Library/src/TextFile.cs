/*
 * Reads and writes whole files in one call each: TextFile as UTF-8 text, written without a byte
 * order mark, and RawFile as raw bytes.
 */
using System;
using System.IO;
using System.Text;

namespace Library
{
	public class TextFile
	{
		public static string Read(string name)
		{
			return File.ReadAllText(name, Encoding.UTF8);
		}

		public static void Write(string name, string text)
		{
			File.WriteAllText(name, text, new UTF8Encoding(false));
		}
	}

	public class RawFile
	{
		public static byte[] Read(string name)
		{
			return File.ReadAllBytes(name);
		}

		public static void Write(string name, byte[] data)
		{
			File.WriteAllBytes(name, data);
		}
	}
}
