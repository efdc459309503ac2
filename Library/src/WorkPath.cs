using System;
using System.IO;

namespace Library
{
	// Where the per-machine (Local) and per-user (UserLocal) working folders live.
	public enum WorkPathType
	{
		Local,
		UserLocal
	}

	// Working folders: the root for a WorkPathType, then a folder per gate and one per build
	// inside it; each path ends with a directory separator.
	public class WorkPath
	{
		public static string FolderRoot(WorkPathType t)
		{
			Environment.SpecialFolder f = (t == WorkPathType.Local) ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.LocalApplicationData;
			return Path.Combine(Environment.GetFolderPath(f), "Library") + Path.DirectorySeparatorChar;
		}

		public static string FolderGate(WorkPathType t, string gate)
		{
			return FolderRoot(t) + gate + Path.DirectorySeparatorChar;
		}

		public static string FolderBuild(WorkPathType t, string gate, string build)
		{
			return FolderGate(t, gate) + build + Path.DirectorySeparatorChar;
		}
	}
}
