using System;
using System.IO;

namespace Library
{
	// A folder of passing files (output, canvas caches); made when missing.
	public class FileCache
	{
		public string path;

		public FileCache(string a_path)
		{
			path = a_path;
			if (!path.EndsWith(Path.DirectorySeparatorChar.ToString())) path += Path.DirectorySeparatorChar;
			Directory.CreateDirectory(path);
		}

		// deletes every file
		public void FileClear()
		{
			FileClear(0);
		}

		// deletes the files older than keep minutes
		public void FileClear(int keep)
		{
			DateTime limit = DateTime.Now.AddMinutes(-keep);
			foreach (string f in Directory.GetFiles(path))
			{
				try
				{
					if (keep <= 0 || File.GetLastWriteTime(f) < limit) File.Delete(f);
				}
				catch (IOException)
				{
				}
			}
		}
	}
}
