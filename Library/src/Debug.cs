using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Library
{
	// Records a calculation's trace to a text file; with no file name it records nothing.
	public class Debug
	{
		private string fname;
		private StringBuilder text;

		public Debug(string a_fname)
		{
			fname = (a_fname == null) ? string.Empty : a_fname;
			text = new StringBuilder();
		}

		public bool IsRecording
		{
			get { return fname.Length != 0; }
		}

		public void AppendText(string t)
		{
			if (IsRecording) text.Append(t);
		}

		public void AppendNumber(int width, decimal v)
		{
			AppendNumber(width, v, 0);
		}

		public void AppendNumber(int width, decimal v, int decimals)
		{
			if (IsRecording) text.Append(v.ToString("N" + decimals, CultureInfo.InvariantCulture).PadLeft(width));
		}

		public void EndOfLine()
		{
			if (IsRecording) text.Append("\r\n");
		}

		// records the error, then throws it on to the caller
		public void Exception(string message)
		{
			if (IsRecording)
			{
				text.Append("\r\n*** Error: " + message + "\r\n");
				EndOfData();
			}
			throw new Exception(message);
		}

		public void EndOfData()
		{
			if (IsRecording) File.WriteAllText(fname, text.ToString());
		}
	}
}
