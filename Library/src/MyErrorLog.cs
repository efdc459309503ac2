using System;
using System.IO;
using System.Text;

namespace Library
{
	// A site's error log: read it (a missing file is an empty log), append errors, write it back.
	public class MyErrorLog
	{
		public static string DefaultFile = "ErrorLog.txt";
		private StringBuilder text = new StringBuilder();

		public void FileRead(string fname)
		{
			text = new StringBuilder(File.Exists(fname) ? TextFile.Read(fname) : string.Empty);
		}

		public void Append(Exception err)
		{
			text.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + err.GetType().FullName + "\t" + err.Message + "\r\n");
			if (err.StackTrace != null) text.Append(err.StackTrace + "\r\n");
		}

		public void FileWrite(string fname)
		{
			TextFile.Write(fname, text.ToString());
		}

		public override string ToString()
		{
			return text.ToString();
		}
	}
}
