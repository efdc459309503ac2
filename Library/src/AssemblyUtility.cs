using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Library
{
	public class AssemblyUtility
	{
		// the file itself, or the file of that name in its folder whatever the case of its letters
		public static string FindFile(string path)
		{
			if (File.Exists(path)) return path;
			string dir = Path.GetDirectoryName(path);
			if (dir.Length == 0) dir = ".";
			string name = Path.GetFileName(path);
			if (Directory.Exists(dir))
			{
				foreach (string f in Directory.GetFiles(dir))
				{
					if (string.Compare(Path.GetFileName(f), name, true) == 0) return f;
				}
			}
			return path;
		}

		public static Assembly Get(string path)
		{
			return Assembly.LoadFrom(FindFile(path));
		}
	}

	// Finds the assemblies that a plug-in needs in the plug-in's folder.
	public class AssemblyResolve
	{
		private string dir;

		public AssemblyResolve(string a_dir)
		{
			dir = a_dir;
		}

		public Assembly EventHandler(object sender, ResolveEventArgs args)
		{
			string name = new AssemblyName(args.Name).Name;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a.GetName().Name == name) return a;
			}
			string f = AssemblyUtility.FindFile(dir + name + ".dll");
			if (File.Exists(f)) return Assembly.LoadFrom(f);
			return null;
		}
	}

	// Version, description and folder of the assembly that makes it.
	public class AssemblyInfo
	{
		public Version Version;
		public string Description;
		public string RPath;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public AssemblyInfo()
		{
			Assembly a = Assembly.GetCallingAssembly();
			Version = a.GetName().Version;
			object[] d = a.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
			Description = (d.Length > 0) ? ((AssemblyDescriptionAttribute)d[0]).Description : a.GetName().Name;
			RPath = Path.GetDirectoryName(a.Location) + Path.DirectorySeparatorChar;
		}
	}
}
