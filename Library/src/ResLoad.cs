/*
 * Split cuts a path at its last '|' into a file and an entry. Every loader goes through LoadByte,
 * which either reads a plain file whole or copies one zip entry into memory. LoadString,
 * LoadImage, LoadXML and Extract all build on those bytes. ResFile lists the entries with their
 * sizes, and ResResolve picks a named entry or its fallback.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace Library
{
	// Reads the entries of a ".NETRes" resource file, a zip archive of named entries, by a path
	// "file.NETRes|entry" (entry names are matched whatever their case); a path without '|' is a plain file.
	public class ResLoad
	{
		public ResLoad()
		{
		}

		public static void Split(string path, out string file, out string entry)
		{
			// LastIndexOf is used, so "a|b|c" gives file "a|b" and entry "c". With no '|' the
			// entry is null, which Exists and LoadByte take to mean a plain file.
			int i = path.LastIndexOf('|');
			file = (i == -1) ? path : path.Substring(0, i);
			entry = (i == -1) ? null : path.Substring(i + 1);
		}

		internal static ZipArchiveEntry Find(ZipArchive zip, string entry)
		{
			// An exact name lookup is tried first. Only when it fails are all entries scanned
			// case-blind, and the first match in archive order wins.
			ZipArchiveEntry e = zip.GetEntry(entry);
			if (e != null) return e;
			foreach (ZipArchiveEntry x in zip.Entries)
			{
				if (string.Compare(x.FullName, entry, true) == 0) return x;
			}
			return null;
		}

		public bool Exists(string path)
		{
			string file, entry;
			Split(path, out file, out entry);
			if (!File.Exists(file)) return false;
			// A path with no entry exists as soon as its file does, without the file being opened
			// as a zip.
			if (entry == null) return true;
			using (ZipArchive zip = ZipFile.OpenRead(file))
			{
				return Find(zip, entry) != null;
			}
		}

		public byte[] LoadByte(string path)
		{
			string file, entry;
			Split(path, out file, out entry);
			// A plain path skips the File.Exists check, so a missing file fails with
			// File.ReadAllBytes's own exception rather than the message below.
			if (entry == null) return File.ReadAllBytes(file);
			if (!File.Exists(file)) throw new Exception("Library.ResLoad - File \"" + file + "\" not found");
			using (ZipArchive zip = ZipFile.OpenRead(file))
			{
				ZipArchiveEntry e = Find(zip, entry);
				if (e == null) throw new Exception("Library.ResLoad - Resource \"" + entry + "\" not found in \"" + file + "\"");
				using (Stream s = e.Open())
				{
					MemoryStream m = new MemoryStream();
					s.CopyTo(m);
					return m.ToArray();
				}
			}
		}

		public string LoadString(string path)
		{
			byte[] data = LoadByte(path);
			// The text is read as UTF-8 unless the bytes begin with a byte order mark, which the
			// reader detects and leaves out of the text.
			using (StreamReader r = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
			{
				return r.ReadToEnd();
			}
		}

		public Bitmap LoadImage(string path)
		{
			return new Bitmap(new MemoryStream(LoadByte(path)));
		}

		public XmlDocument LoadXML(string path)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs and entities are not resolved while the text is
			// loaded.
			doc.XmlResolver = null;
			doc.LoadXml(LoadString(path));
			return doc;
		}

		public void Extract(string path, string fname)
		{
			File.WriteAllBytes(fname, LoadByte(path));
		}
	}

	public class ResFileDirEntry
	{
		public string Name;
		public long Size;

		public ResFileDirEntry(string name, long size)
		{
			Name = name;
			Size = size;
		}
	}

	public class ResFileDir
	{
		public ArrayList Directory = new ArrayList();
	}

	// The list of entries of a ".NETRes" file.
	public class ResFile
	{
		public ResFileDir GetDir(string fname)
		{
			ResFileDir d = new ResFileDir();
			using (ZipArchive zip = ZipFile.OpenRead(fname))
			{
				foreach (ZipArchiveEntry e in zip.Entries)
				{
					d.Directory.Add(new ResFileDirEntry(e.FullName, e.Length));
				}
			}
			return d;
		}
	}

	public class ResResolve
	{
		// "rpath+resfile|name+ext" where the resource file holds that entry, else its "default+ext"
		public static string FileName(string rpath, string resfile, string name, string fallback, string ext)
		{
			string file = rpath + resfile;
			if (name != null && name.Trim().Length != 0)
			{
				string path = file + "|" + name.Trim() + ext;
				// Each call opens the archive again. A missing file or entry falls through to the
				// fallback: rpath "C:\R\", resfile "a.NETRes", name " x ", ext ".png" gives
				// "C:\R\a.NETRes|x.png" if that entry exists, else "C:\R\a.NETRes|" + fallback +
				// ".png".
				if (new ResLoad().Exists(path)) return path;
			}
			return file + "|" + fallback + ext;
		}
	}
}
