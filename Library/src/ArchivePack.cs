using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace Library
{
	// How far a backup has come, in percent.
	public delegate void ArchiveProgress(int percent);

	// A file kept in an archive: its name and the time it was last written.
	public class ArchiveItem
	{
		public string Name;
		public DateTime DateWrite;
	}

	// What an archive holds: the ID of who made it (a build or store), a description, when it was
	// made, and its items.
	public class ArchiveList
	{
		public string ID = string.Empty;
		public string Description = string.Empty;
		public DateTime DateCreate;
		public ArrayList Items = new ArrayList();
	}

	// A backup archive: a .NETRes file (a zip of named entries, as ResLoad reads) holding the
	// backed-up files under their names and the entry "Archive.XML" listing them.
	public class ArchivePack
	{
		private const string ListEntry = "Archive.XML";

		public string Name = string.Empty;
		public ArchiveList List = new ArchiveList();
		public event ArchiveProgress Progress;

		// names the archive file to be written and what its list says
		public void Make(string name, string id, string description, DateTime created)
		{
			Name = name;
			List = new ArchiveList();
			List.ID = id;
			List.Description = description;
			List.DateCreate = created;
		}

		// writes the archive of the named files of dir (dir ends with a separator)
		public void DoBackup(string[] names, string dir)
		{
			List.Items.Clear();
			string folder = Path.GetDirectoryName(Path.GetFullPath(Name));
			Directory.CreateDirectory(folder);
			using (ZipArchive zip = ZipFile.Open(Name, ZipArchiveMode.Create))
			{
				for (int i = 0; i < names.Length; i++)
				{
					if (Progress != null) Progress(i * 100 / names.Length);
					string f = dir + names[i];
					ArchiveItem a = new ArchiveItem();
					a.Name = names[i];
					// kept to the second, as the list writes it
					a.DateWrite = MyConvert.ToDateTime(MyConvert.ToString(File.GetLastWriteTime(f)));
					ZipArchiveEntry e = zip.CreateEntry(a.Name);
					e.LastWriteTime = a.DateWrite;
					using (Stream s = e.Open())
					using (FileStream r = File.OpenRead(f))
					{
						r.CopyTo(s);
					}
					List.Items.Add(a);
				}
				using (StreamWriter w = new StreamWriter(zip.CreateEntry(ListEntry).Open(), new UTF8Encoding(false)))
				{
					w.Write(ListText());
				}
			}
			if (Progress != null) Progress(100);
		}

		private string ListText()
		{
			XmlDocument d = new XmlDocument();
			XmlElement root = d.CreateElement("Archive");
			d.AppendChild(root);
			root.SetAttribute("ID", List.ID);
			root.SetAttribute("Description", List.Description);
			root.SetAttribute("DateCreate", MyConvert.ToString(List.DateCreate));
			foreach (ArchiveItem a in List.Items)
			{
				XmlElement x = d.CreateElement("Item");
				x.SetAttribute("Name", a.Name);
				x.SetAttribute("DateWrite", MyConvert.ToString(a.DateWrite));
				root.AppendChild(x);
			}
			return d.OuterXml;
		}

		// reads the list of an archive file
		public void Load(string name)
		{
			XmlDocument d = new ResLoad().LoadXML(name + "|" + ListEntry);
			XmlElement root = d.DocumentElement;
			if (root == null || root.Name != "Archive") throw new Exception("Library.ArchivePack - \"" + name + "\" is not an archive");
			ArchiveList l = new ArchiveList();
			l.ID = root.GetAttribute("ID");
			l.Description = root.GetAttribute("Description");
			l.DateCreate = MyConvert.ToDateTime(root.GetAttribute("DateCreate"));
			foreach (XmlNode n in root.ChildNodes)
			{
				if (!(n is XmlElement) || n.Name != "Item") continue;
				ArchiveItem a = new ArchiveItem();
				a.Name = ((XmlElement)n).GetAttribute("Name");
				a.DateWrite = MyConvert.ToDateTime(((XmlElement)n).GetAttribute("DateWrite"));
				l.Items.Add(a);
			}
			Name = name;
			List = l;
		}

		// writes item i back into dir (ending with a separator), with its time of writing
		public void DoRestore(int i, string dir)
		{
			ArchiveItem a = (ArchiveItem)List.Items[i];
			string f = dir + Path.GetFileName(a.Name);
			File.WriteAllBytes(f, new ResLoad().LoadByte(Name + "|" + a.Name));
			File.SetLastWriteTime(f, a.DateWrite);
		}
	}
}
