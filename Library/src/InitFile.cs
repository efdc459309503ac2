using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Library
{
	// A settings file of "Key=Value" lines. Without a Parent, FileLoad/FileSave read and write a
	// file (a bare name lives in the user's working folder); with a Parent, the named file is kept
	// inside the parent as its keys "name/Key", and goes to disk when the topmost file is saved.
	public class InitFile
	{
		public InitFile Parent;
		private ArrayList keys;
		private Hashtable values;

		public InitFile()
		{
			Parent = null;
			keys = new ArrayList();
			values = new Hashtable(StringComparer.OrdinalIgnoreCase);
		}

		private static string FullName(string name)
		{
			if (Path.IsPathRooted(name)) return name;
			return WorkPath.FolderRoot(WorkPathType.UserLocal) + name;
		}

		public void FileText(string text)
		{
			keys.Clear();
			values.Clear();
			StringReader r = new StringReader(text == null ? string.Empty : text);
			string line;
			while ((line = r.ReadLine()) != null)
			{
				string s = line.Trim();
				if (s.Length == 0 || s[0] == ';' || s[0] == '#') continue;
				int i = s.IndexOf('=');
				if (i <= 0) continue;
				TokenSet(s.Substring(0, i).Trim(), s.Substring(i + 1).Trim());
			}
		}

		private string Text()
		{
			StringBuilder b = new StringBuilder();
			foreach (string k in keys)
			{
				b.Append(k).Append('=').Append((string)values[k]).Append("\r\n");
			}
			return b.ToString();
		}

		// a missing file leaves the settings empty
		public void FileLoad(string name)
		{
			if (Parent != null)
			{
				keys.Clear();
				values.Clear();
				string prefix = name + "/";
				foreach (string k in Parent.keys)
				{
					if (k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
					{
						TokenSet(k.Substring(prefix.Length), (string)Parent.values[k]);
					}
				}
				return;
			}
			string f = FullName(name);
			FileText(File.Exists(f) ? TextFile.Read(f) : string.Empty);
		}

		public void FileSave(string name)
		{
			if (Parent != null)
			{
				string prefix = name + "/";
				foreach (string k in (ArrayList)Parent.keys.Clone())
				{
					if (k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) Parent.Remove(k);
				}
				foreach (string k in keys)
				{
					Parent.TokenSet(prefix + k, (string)values[k]);
				}
				return;
			}
			string f = FullName(name);
			string d = Path.GetDirectoryName(f);
			if (d.Length > 0) Directory.CreateDirectory(d);
			TextFile.Write(f, Text());
		}

		private void Remove(string key)
		{
			int i = keys.IndexOf(Find(key));
			if (i >= 0) keys.RemoveAt(i);
			values.Remove(key);
		}

		private string Find(string key)
		{
			foreach (string k in keys)
			{
				if (string.Compare(k, key, true) == 0) return k;
			}
			return null;
		}

		public bool Exists(string key)
		{
			return values.ContainsKey(key);
		}

		// the key itself, when it is set; else an error naming it
		public string TokenAssert(string key)
		{
			if (!Exists(key)) throw new Exception("Library.InitFile - Token \"" + key + "\" not found");
			return key;
		}

		public string this[string key]
		{
			get { return GetString(key); }
			set { TokenSet(key, value); }
		}

		public string GetString(string key)
		{
			string s = (string)values[key];
			return s == null ? string.Empty : s;
		}

		public int GetInt32(string key)
		{
			return MyConvert.ToInt32(values[key]);
		}

		public DateTime GetDateTime(string key)
		{
			return MyConvert.ToDateTime(values[key]);
		}

		public void TokenSet(string key, string value)
		{
			if (Find(key) == null) keys.Add(key);
			values[key] = value == null ? string.Empty : value.Replace("\r", " ").Replace("\n", " ");
		}

		public void TokenSet(string key, int value)
		{
			TokenSet(key, MyConvert.ToString(value));
		}

		public void TokenSet(string key, DateTime value)
		{
			TokenSet(key, MyConvert.ToString(value));
		}

		public void TokenSet(string key, Color value)
		{
			TokenSet(key, MyConvert.ToString(value.ToArgb()));
		}

		// puts the form where it was saved (kept on a screen), or centres it over its owner
		public void FormLoad(Form form)
		{
			FormLoad(form, null);
		}

		// as FormLoad(form); with no saved size the form is first sized by the FormSize
		public void FormLoad(Form form, FormSize size)
		{
			Rectangle work = Screen.FromControl(form).WorkingArea;
			bool sizable = form.FormBorderStyle == FormBorderStyle.Sizable || form.FormBorderStyle == FormBorderStyle.SizableToolWindow;
			if (Exists("FormLeft") && Exists("FormTop"))
			{
				Rectangle r = new Rectangle(GetInt32("FormLeft"), GetInt32("FormTop"), form.Width, form.Height);
				if (sizable && GetInt32("FormWidth") > 0 && GetInt32("FormHeight") > 0)
				{
					r.Width = Math.Max(form.MinimumSize.Width, GetInt32("FormWidth"));
					r.Height = Math.Max(form.MinimumSize.Height, GetInt32("FormHeight"));
				}
				r.Width = Math.Min(r.Width, work.Width);
				r.Height = Math.Min(r.Height, work.Height);
				r.X = Math.Max(work.Left, Math.Min(r.X, work.Right - r.Width));
				r.Y = Math.Max(work.Top, Math.Min(r.Y, work.Bottom - r.Height));
				form.StartPosition = FormStartPosition.Manual;
				form.Bounds = r;
				if (sizable && GetInt32("FormMax") == 1) form.WindowState = FormWindowState.Maximized;
				return;
			}
			if (size != null) form.Size = size.Make(form, work);
			Rectangle c = (form.Owner != null) ? form.Owner.Bounds : work;
			int x = c.Left + (c.Width - form.Width) / 2;
			int y = c.Top + (c.Height - form.Height) / 2;
			form.StartPosition = FormStartPosition.Manual;
			form.Location = new Point(Math.Max(work.Left, Math.Min(x, work.Right - form.Width)), Math.Max(work.Top, Math.Min(y, work.Bottom - form.Height)));
		}

		public void FormSave(Form form)
		{
			Rectangle r = (form.WindowState == FormWindowState.Normal) ? form.Bounds : form.RestoreBounds;
			TokenSet("FormLeft", r.Left);
			TokenSet("FormTop", r.Top);
			TokenSet("FormWidth", r.Width);
			TokenSet("FormHeight", r.Height);
			TokenSet("FormMax", form.WindowState == FormWindowState.Maximized ? 1 : 0);
		}
	}

	// How FormSize gives a width or height: Relative is a share of the screen's working area;
	// InitPixels is that share too, then cut to keep the width:height ratio given as aspect.
	public enum FormSizeMode
	{
		Relative,
		InitPixels
	}

	// The size a form opens at when no size was saved for it.
	public class FormSize
	{
		private FormSizeMode mode_x;
		private float size_x;
		private FormSizeMode mode_y;
		private float size_y;
		private float aspect;

		public FormSize(FormSizeMode mode_x, float size_x, FormSizeMode mode_y, float size_y)
			: this(mode_x, size_x, mode_y, size_y, 0f)
		{
		}

		public FormSize(FormSizeMode mode_x, float size_x, FormSizeMode mode_y, float size_y, float aspect)
		{
			this.mode_x = mode_x;
			this.size_x = size_x;
			this.mode_y = mode_y;
			this.size_y = size_y;
			this.aspect = aspect;
		}

		public Size Make(Form form, Rectangle work)
		{
			int w = (int)(work.Width * size_x);
			int h = (int)(work.Height * size_y);
			if (aspect > 0f && (mode_x == FormSizeMode.InitPixels || mode_y == FormSizeMode.InitPixels))
			{
				Size border = form.Size - form.ClientSize;
				int cw = w - border.Width;
				int ch = h - border.Height;
				if (cw > ch * aspect) cw = (int)(ch * aspect);
				else ch = (int)(cw / aspect);
				w = cw + border.Width;
				h = ch + border.Height;
			}
			return new Size(Math.Max(w, form.MinimumSize.Width), Math.Max(h, form.MinimumSize.Height));
		}
	}
}
