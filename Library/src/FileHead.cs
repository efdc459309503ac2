using System;
using System.IO;

namespace Library
{
	// The head of the project's binary files: the kind of file by name, and its version.
	public class FileHead
	{
		public string Name;
		public byte VerMajor;
		public byte VerMinor;

		public FileHead(string name, int major, int minor)
		{
			Name = name;
			VerMajor = (byte)major;
			VerMinor = (byte)minor;
		}

		// an empty head to be read, of the same kind as the one given
		public FileHead(FileHead kind)
			: this(kind.Name, 0, 0)
		{
		}

		public void Write(Stream s)
		{
			int n = ByteStream.Measure(Name);
			ByteStream.PutByte(s, (byte)n);
			ByteStream.PutString(s, n, Name);
			ByteStream.PutByte(s, VerMajor);
			ByteStream.PutByte(s, VerMinor);
		}

		public void Read(Stream s)
		{
			int n = ByteStream.GetByte(s);
			Name = ByteStream.GetString(s, n);
			VerMajor = ByteStream.GetByte(s);
			VerMinor = ByteStream.GetByte(s);
		}

		public void Read(byte[] d, ref int i)
		{
			int n = ByteStream.GetByte(d, ref i);
			Name = ByteStream.GetString(d, ref i, n);
			VerMajor = ByteStream.GetByte(d, ref i);
			VerMinor = ByteStream.GetByte(d, ref i);
		}

		// throws unless the head read is of this kind and of no later version
		public void Test(FileHead that)
		{
			if (that.Name != Name)
				throw new Exception("Library.FileHead - File is not a \"" + Name + "\" file");
			if (that.VerMajor > VerMajor || (that.VerMajor == VerMajor && that.VerMinor > VerMinor))
				throw new Exception("Library.FileHead - \"" + Name + "\" file version " + that.VerMajor + "." + that.VerMinor + " is newer than " + VerMajor + "." + VerMinor);
		}

		public void Test(Stream s)
		{
			FileHead h = new FileHead(this);
			try { h.Read(s); }
			catch (Exception) { throw new Exception("Library.FileHead - File is not a \"" + Name + "\" file"); }
			Test(h);
		}

		public void Test(byte[] d, ref int i)
		{
			FileHead h = new FileHead(this);
			try { h.Read(d, ref i); }
			catch (Exception) { throw new Exception("Library.FileHead - File is not a \"" + Name + "\" file"); }
			Test(h);
		}
	}
}
