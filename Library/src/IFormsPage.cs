/*
 * A form page writes itself as a versioned record holding its artwork and a list of fields, each
 * tagged with its type, and rebuilds the fields through NewData when reading. Views are built in
 * three stages, MakePage then DrawData then DrawView, each copying the bitmap from the stage
 * before and adding a layer. Printing goes through ToCanvas, which appends the artwork and lets
 * each visible field draw itself. Field lookup, hit testing and status checks walk List, whose
 * order is also the drawing order.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;

namespace Library
{
	/// <summary>
	/// One page of a form: its paper size, the artwork (a one-page Canvas) and the fields laid on
	/// it. BPage, BData and BView hold the page drawn at the view's resolution: the artwork, the
	/// artwork with the field data, and that with the tracking marks.
	/// </summary>
	public class IFormsPage
	{
		public IFormsForm Parent;
		public string Name;
		public string Title;
		public bool Enable;
		public bool Visible;
		public Size Paper;
		public Canvas TheCanvas;
		/// <summary>
		/// Fields in drawing order: later entries paint over earlier ones and win hit tests.
		/// </summary>
		public ArrayList List;
		public Bitmap BPage;
		public Bitmap BData;
		public Bitmap BView;

		public IFormsPage()
		{
			Parent = null;
			Name = string.Empty;
			Title = string.Empty;
			Enable = true;
			Visible = true;
			// US Letter in 1/1440 inch: 8.5 × 11 inches.
			Paper = new Size(12240, 15840);
			TheCanvas = new Canvas();
			List = new ArrayList();
		}

		public string Scripts
		{
			get
			{
				string s = string.Empty;
				foreach (IFormsData d in List) s += d.Scripts;
				return s;
			}
		}

		public void Free()
		{
			foreach (IFormsData d in List) d.Free();
			if (BPage != null) BPage.Dispose();
			if (BData != null) BData.Dispose();
			if (BView != null) BView.Dispose();
			BPage = null;
			BData = null;
			BView = null;
		}

		private static IFormsData NewData(string type)
		{
			// Keys are the Type strings the fields report, such as "Phone" and "String", so each
			// type written by FileOut maps back to its class; an unknown name throws.
			switch (type)
			{
				case "String": return new IFormsDataString();
				case "Text": return new IFormsDataText();
				case "Number": return new IFormsDataNumber();
				case "Date": return new IFormsDataDate();
				case "Check": return new IFormsDataCheck();
				case "List": return new IFormsDataList();
				case "Image": return new IFormsDataImage();
				case "Signature": return new IFormsDataSig();
				case "Hyperlink": return new IFormsDataLink();
				case "Phone": return new IFormsDataPhone();
				case "SSN": return new IFormsDataSSN();
				case "Zip": return new IFormsDataZip();
				case "CCNumber": return new IFormsDataCCNumber();
				case "CCType": return new IFormsDataCCType();
				case "CCExpire": return new IFormsDataCCExpire();
				case "CCSecurity": return new IFormsDataCCSecurity();
			}
			throw new Exception("Library.IFormsPage.FileIn - Unknown data type \"" + type + "\"");
		}

		public void FileOut(FileStream f)
		{
			// Layout: version byte 0, name, title, flags as 255 or 0, paper size, artwork with an
			// Int32 length, then each field as marker 1, its type name and its own record, ended
			// by a 0 byte.
			ByteStream.PutByte(f, 0);
			IFormsData.PutString(f, Name);
			IFormsData.PutString(f, Title);
			ByteStream.PutByte(f, (byte)(Enable ? 255 : 0));
			ByteStream.PutByte(f, (byte)(Visible ? 255 : 0));
			ByteStream.PutInt32(f, Paper.Width);
			ByteStream.PutInt32(f, Paper.Height);
			byte[] art = TheCanvas.DataOut();
			ByteStream.PutInt32(f, art.Length);
			f.Write(art, 0, art.Length);
			foreach (IFormsData d in List)
			{
				ByteStream.PutByte(f, 1);
				IFormsData.PutString(f, d.Type);
				d.FileOut(f);
			}
			ByteStream.PutByte(f, 0);
		}

		public void FileIn(FileStream f)
		{
			if (ByteStream.GetByte(f) > 0) throw new Exception("Library.IFormsPage.FileIn - Updated version required");
			Name = IFormsData.GetString(f);
			Title = IFormsData.GetString(f);
			Enable = ByteStream.GetByte(f) != 0;
			Visible = ByteStream.GetByte(f) != 0;
			int w = ByteStream.GetInt32(f);
			Paper = new Size(w, ByteStream.GetInt32(f));
			int count = ByteStream.GetInt32(f);
			// The artwork length must fit in the rest of the file, so a damaged count throws
			// instead of allocating a huge buffer.
			if (count < 0 || count > f.Length - f.Position) throw new Exception("Library.IFormsPage.FileIn - Invalid record length");
			byte[] art = new byte[count];
			f.Read(art, 0, count);
			TheCanvas.DataIn(art);
			// Existing fields are discarded, and reading goes on while the marker byte is 1.
			List.Clear();
			while (ByteStream.GetByte(f) == 1)
			{
				IFormsData d = NewData(IFormsData.GetString(f));
				d.Parent = this;
				d.FileIn(f);
				List.Add(d);
			}
		}

		public void Import(IFormsPage p)
		{
			Name = string.Copy(p.Name);
			Title = string.Copy(p.Title);
			Enable = p.Enable;
			Visible = p.Visible;
			Paper = p.Paper;
			TheCanvas.Import(p.TheCanvas);
			List.Clear();
			foreach (IFormsData d in p.List)
			{
				// Each copy is a new object of the field's exact class, made by its parameterless
				// constructor and filled by its own Import.
				IFormsData n = (IFormsData)Activator.CreateInstance(d.GetType());
				n.Parent = this;
				n.Import(d);
				List.Add(n);
			}
		}

		/// <summary>The first visible field whose status is not empty (an entry still wanted).</summary>
		public IFormsStatus DataStatus()
		{
			if (Visible)
			{
				for (int i = 0; i < List.Count; i++)
				{
					IFormsData d = (IFormsData)List[i];
					string s = d.Status;
					if (s.Length > 0) return new IFormsStatus(0, i, s);
				}
			}
			return null;
		}

		public IFormsData GetData(string name)
		{
			string n = name.Trim();
			if (n.Length > 0)
			{
				foreach (IFormsData d in List)
				{
					if (string.Compare(n, d.Name, true) == 0) return d;
				}
			}
			return null;
		}

		/// <summary>The index of the topmost visible field at x, y (1/1440 inch), or -1.</summary>
		public int HitTest(int x, int y)
		{
			// Searching from the end finds the field drawn last, which is the one on top.
			for (int i = List.Count - 1; i >= 0; i--)
			{
				IFormsData d = (IFormsData)List[i];
				if (d.Visible && d.HitTest(x, y)) return i;
			}
			return -1;
		}

		/// <summary>The page's artwork drawn at rx by ry pixels per inch.</summary>
		public Bitmap MakePage(int rx, int ry)
		{
			// Paper in 1/1440 inch scaled to pixels, at least 1 each way: Letter at 96 per inch is
			// 816 × 1056.
			int w = Math.Max(1, Paper.Width * rx / 1440);
			int h = Math.Max(1, Paper.Height * ry / 1440);
			Bitmap b = new Bitmap(w, h);
			using (Graphics g = Graphics.FromImage(b))
			{
				g.Clear(Color.White);
				if (TheCanvas.PageTotal > 0)
				{
					TheCanvas.DrawResolution = rx;
					// The canvas drawing is stretched to fill the page bitmap.
					using (Bitmap art = TheCanvas.Draw(1)) g.DrawImage(art, 0, 0, w, h);
				}
			}
			return b;
		}

		/// <summary>bdata becomes bpage with the visible fields painted on it (and design marks).</summary>
		public void DrawData(Bitmap bpage, Bitmap bdata, int rx, int ry)
		{
			using (Graphics g = Graphics.FromImage(bdata))
			{
				g.DrawImage(bpage, 0, 0, bpage.Width, bpage.Height);
				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				foreach (IFormsData d in List)
				{
					if (d.Visible) d.Paint(rx, ry, g);
				}
				// Design marks are drawn after all fields, so no field paints over them.
				if (Parent != null && Parent.Design)
				{
					foreach (IFormsData d in List) d.Show(rx, ry, g, true);
				}
			}
		}

		/// <summary>
		/// bview becomes bdata with tracking marks: hilite bit 2 shades the fields that take
		/// entries, bit 1 shades them more; the field at focus gets an outline in focus_color.
		/// </summary>
		public void DrawView(Bitmap bdata, Bitmap bview, int rx, int ry, int hilite, int focus, Color track_color, Color focus_color)
		{
			using (Graphics g = Graphics.FromImage(bview))
			{
				g.DrawImage(bdata, 0, 0, bdata.Width, bdata.Height);
				if ((hilite & 2) != 0)
				{
					// Bit 1 only deepens the shade when bit 2 is set: alpha 96 instead of 48.
					int alpha = (hilite & 1) != 0 ? 96 : 48;
					using (SolidBrush b = new SolidBrush(Color.FromArgb(alpha, track_color)))
					{
						foreach (IFormsData d in List)
						{
							if (d.Visible && d.Track)
							{
								using (System.Drawing.Drawing2D.GraphicsPath p = d.GetPathRounded(rx, ry)) g.FillPath(b, p);
							}
						}
					}
				}
				if (focus >= 0 && focus < List.Count)
				{
					IFormsData d = (IFormsData)List[focus];
					// Only an entry field gets the outline; fields with Mode 0, such as plain
					// strings, never do.
					if (d.Visible && d.Enable && d.Mode > 0)
					{
						using (Pen pen = new Pen(focus_color))
						using (System.Drawing.Drawing2D.GraphicsPath p = d.GetPathRounded(rx, ry)) g.DrawPath(pen, p);
					}
				}
			}
		}

		/// <summary>Appends the page's artwork to c and puts the visible fields on it.</summary>
		public void ToCanvas(Canvas c)
		{
			c.Import(TheCanvas, true);
			// The fields are drawn on the page just appended, which is the canvas's last one.
			c.PageNumber = c.PageTotal;
			foreach (IFormsData d in List)
			{
				if (d.Visible) d.ToCanvas(c);
			}
		}

		/// <summary>Prints the page on the named printer; true when it could not be printed.</summary>
		public bool Print(string printer)
		{
			// A hidden page prints nothing.
			if (!Visible) return false;
			Canvas c = new Canvas();
			c.Reset(printer);
			ToCanvas(c);
			c.Print(Title);
			return false;
		}

		public object PropGet(string n)
		{
			switch (n.Trim().ToUpper())
			{
				case "NAME": return Name;
				case "TITLE": return Title;
				case "ENABLE": return Enable;
				case "VISIBLE": return Visible;
			}
			throw new Exception("Property \"" + n.Trim() + "\" not found");
		}

		public bool PropSet(string n, object data)
		{
			string head = "Property \"" + n.Trim() + "\"";
			string key = n.Trim().ToUpper();
			switch (key)
			{
				case "NAME":
				case "TITLE":
					throw new Exception(head + " is read-only");
				case "ENABLE":
				case "VISIBLE":
					// null counts as false; the form is marked dirty only when the value changes.
					if (data == null) data = false;
					if (!(data is bool)) throw new Exception(head + " type mismatch");
					bool b = (bool)data;
					if ((key == "ENABLE" ? Enable : Visible) != b)
					{
						if (key == "ENABLE") Enable = b;
						else Visible = b;
						Parent.Dirty = true;
					}
					return true;
			}
			throw new Exception(head + " not found");
		}
	}
}
