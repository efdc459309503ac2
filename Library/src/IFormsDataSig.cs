/*
 * Holds a signature field whose Signed flag and bitmap are linked state: clearing Signed disposes
 * the bitmap, and assigning a non-null bitmap sets Signed. Click first runs OnClick. It then opens
 * either a certify dialog or a sign/remove flow. Each change runs OnChange, and a bool true result
 * puts the earlier state back. Accepted changes update linked date fields through ResolveDate and
 * mark the form dirty. The bitmap is saved as GIF through a temporary file and stored as raw bytes
 * in the binary stream or as base64 text in XML.
 */
using System;

namespace Library
{
	public class IFormsDataSig : IFormsData
	{
		public float Base = 0.65F;

		public string OnClick = String.Empty;
		public string OnChange = String.Empty;

		/// <summary>
		/// While true, Status never reports a missing signature, even when Require is set.
		/// </summary>
		public bool Complete = true;

		/// <summary>
		/// Switches Click to the certify dialog and is passed to PutSigCap.
		/// </summary>
		public bool Certify = false;

		private bool my_signed = false;

		private System.Drawing.Bitmap my_bitmap = null;

		public IFormsDataSig()
		{}

		public float Ratio
		{
			get
			{
				float r = 0;

				// Returns 0 when either side is zero, so no division by zero occurs.
				if(my_area.Width != 0 && my_area.Height != 0)
					r = ((float)my_area.Width) / ((float)my_area.Height);

				return r;
			}
		}

		public override string Scripts
		{
			get
			{
				string r = base.Scripts;

				string x0;

				if(OnClick.Trim().Length != 0)
					x0 = "\r\n\r\nSub " + Name + "_Click  {}\r\n" + OnClick + "\r\nEndSub\r\n";
				else
					x0 = String.Empty;

				string x1;

				// Handler bodies become separate Subs, with a _Click suffix and a _Change suffix,
				// each added only when non-blank.
				if(OnChange.Trim().Length != 0)
					x1 = "\r\n\r\nSub " + Name + "_Change {}\r\n" + OnChange + "\r\nEndSub\r\n";
				else
					x1 = String.Empty;
				
				r = r + x0 + x1;

				return r;
			}
		}

		public override string Status
		{
			get
			{
				string r = String.Empty;

				if(Visible && Enable && Require && !Complete && !Signed)
					r = Parent.Parent.GetString("RequireSign") + " " + Title;

				return r;
			}
		}

		public bool Signed
		{
			get
			{
				return my_signed;
			}
			set
			{
				my_signed = value;

				// Unsigning disposes and drops the bitmap, so callers that may restore it must
				// take a copy beforehand.
				if(my_signed == false)
				{
					if(my_bitmap != null)
						my_bitmap.Dispose();

					my_bitmap = null;
				}
			}
		}

		public System.Drawing.Bitmap Signature
		{
			get
			{
				return my_bitmap;
			}
			set
			{
				// The previous bitmap is disposed, so the object stored here becomes owned by the
				// field. Assigning null leaves my_signed unchanged.
				if(my_bitmap != null)
					my_bitmap.Dispose();

				my_bitmap = value;
				
				if(my_bitmap != null)
					my_signed = true;
			}
		}

		public override string Type
		{
			get
			{
				return "Signature";
			}
		}

		public override int Mode
		{
			get
			{
				return 1;
			}
		}

		public override string ToString()
		{
			return Signed.ToString();
		}

		public override void FileOut(System.IO.FileStream f)
		{
			base.FileOut(f);

			System.Text.UTF8Encoding x = new System.Text.UTF8Encoding();

			// Version 2. FileIn reads Complete only when the byte is above 0 and Certify only when
			// it is above 1; otherwise the field defaults stay.
			ByteStream.PutByte(f, 2);

			byte[] z = x.GetBytes(OnClick);
			int n = z.Length;

			ByteStream.PutInt32(f, n);
			f.Write(z, 0, n);

			z = x.GetBytes(OnChange);
			n = z.Length;

			ByteStream.PutInt32(f, n);
			f.Write(z, 0, n);

			if(Signed == true)
			{
				// A 255 flag, then the GIF length; a length of 0 means the field is signed without
				// an image.
				ByteStream.PutByte(f, 255);

				if(Signature != null)
				{
					string tname = System.IO.Path.GetTempFileName();

					// The bitmap is encoded to a temporary file and read back to get its GIF
					// bytes; the file is then deleted.
					Picture.SafeSave(Signature, tname, System.Drawing.Imaging.ImageFormat.Gif);

					System.IO.FileStream sigstream = new System.IO.FileStream(tname, System.IO.FileMode.Open, System.IO.FileAccess.Read);
					n = (int)sigstream.Length;
					z = new byte[n];
					sigstream.Read(z, 0, n);
					sigstream.Close();

					System.IO.File.Delete(tname);

					ByteStream.PutInt32(f, n);
					f.Write(z, 0, n);
				}
				else
					ByteStream.PutInt32(f, 0);
			}
			else
				ByteStream.PutByte(f, 0);

			if(Complete == true)
				ByteStream.PutByte(f, 255);
			else
				ByteStream.PutByte(f, 0);

			if(Certify == true)
				ByteStream.PutByte(f, 255);
			else
				ByteStream.PutByte(f, 0);
		}

		public override void FileIn(System.IO.FileStream f)
		{
			base.FileIn(f);

			System.Text.UTF8Encoding x = new System.Text.UTF8Encoding();

			byte[] z;
			int n;

			int v = ByteStream.GetByte(f);

			n = ByteStream.GetInt32(f);
			z = new byte[n];
			f.Read(z, 0, n);

			OnClick = x.GetString(z, 0, n);

			n = ByteStream.GetInt32(f);
			z = new byte[n];
			f.Read(z, 0, n);

			OnChange = x.GetString(z, 0, n);

			if(ByteStream.GetByte(f) == 0)
				Signed = false;
			else
			{
				// Signed is set before the image so that an empty image still leaves the field
				// signed.
				Signed = true;

				n = ByteStream.GetInt32(f);

				if(n != 0)
				{
					z = new byte[n];
					f.Read(z, 0, n);

					string tname = System.IO.Path.GetTempFileName();

					System.IO.FileStream sigstream = new System.IO.FileStream(tname, System.IO.FileMode.Create, System.IO.FileAccess.Write);
					sigstream.Write(z, 0, n);
					sigstream.Close();

					Signature = Picture.SafeLoad(tname);

					System.IO.File.Delete(tname);
				}
			}

			if(v > 0)
			{
				if(ByteStream.GetByte(f) == 0)
					Complete = false;
				else
					Complete = true;
			}

			if(v > 1)
			{
				if(ByteStream.GetByte(f) == 0)
					Certify = false;
				else
					Certify = true;
			}
		}

		public override void DataOut(System.Xml.XmlElement e)
		{
			base.DataOut(e);

			e.SetAttribute("Signed", MyConvert.ToString(Signed));

			// The image travels as one base64 text child; DataIn reads the first text node it
			// finds.
			if(Signed == true && Signature != null)
			{
				string tname = System.IO.Path.GetTempFileName();

				Picture.SafeSave(Signature, tname, System.Drawing.Imaging.ImageFormat.Gif);

				System.IO.FileStream sigstream = new System.IO.FileStream(tname, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				int n = (int)sigstream.Length;
				byte[] z = new byte[n];
				sigstream.Read(z, 0, n);
				sigstream.Close();

				System.IO.File.Delete(tname);

				System.Xml.XmlText t = e.OwnerDocument.CreateTextNode(System.Convert.ToBase64String(z));
				e.AppendChild(t);
			}
		}

		public override void DataIn(System.Xml.XmlElement e)
		{
			base.DataIn(e);

			if(e.HasAttribute("Signed") == true)
				Signed = MyConvert.ToBoolean(e.GetAttribute("Signed"));

			if(Signed == true)
			{
				System.Xml.XmlNodeList sl = e.ChildNodes;
				
				int x = 0;
				int n = sl.Count;
				while(x < n)
				{
					if(sl[x].NodeType == System.Xml.XmlNodeType.Text)
					{
						byte[] z = System.Convert.FromBase64String(sl[x].Value);
						int m = z.Length;

						string tname = System.IO.Path.GetTempFileName();

						System.IO.FileStream sigstream = new System.IO.FileStream(tname, System.IO.FileMode.Create, System.IO.FileAccess.Write);
						sigstream.Write(z, 0, m);
						sigstream.Close();

						Signature = Picture.SafeLoad(tname);

						System.IO.File.Delete(tname);

						break;
					}
					else
						x++;
				}
			}
		}

		public override object PropGet(string n)
		{
			object r = null;

			switch(n.Trim().ToUpper())
			{
				case "SIGNED":
					r = Signed;
					break;

				default:
					r = base.PropGet(n);
					break;
			}

			return r;
		}

		public override bool PropSet(string n, object data)
		{
			bool r = false;
			string en = "Property \"" + n.Trim() + "\"";

			switch(n.Trim().ToUpper())
			{
				case "SIGNED":
					if(data == null) data = false;
					if(data is bool)
					{
						bool b = (bool)data;

						// Through this path a signature can only be removed; a true value throws
						// instead of signing.
						if(b == true) throw new Exception(en + " can only be set to false");

						r = true;

						if(Signed != b)
						{
							// The bitmap is copied before unsigning, because unsigning disposes
							// the original.
							bool oss = Signed;
							System.Drawing.Bitmap osd = null;

							if(Signature != null)
								osd = new System.Drawing.Bitmap(Signature);

							Signed = b;

							object rds = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
							
							if(rds is bool && ((bool)rds) == true)
							{
								// Signed is restored before the image; when osd is null, setting
								// Signature to null leaves oss in place.
								Signed = oss;
								Signature = osd;
								r = false;
							}
							else
							{
								if(osd != null)
									osd.Dispose();

								ResolveDate();
								Parent.Parent.Dirty = true;
							}
						}
					}
					else
						throw new Exception(en + " type mismatch");
					break;

				default:
					r = base.PropSet(n, data);
					break;
			}

			return r;
		}

		public override void Import(object data)
		{
			base.Import(data);

			IFormsDataSig x = (IFormsDataSig)data;

			OnClick = String.Copy(x.OnClick);
			OnChange = String.Copy(x.OnChange);

			Signed = x.Signed;

			if(Signed == true && x.Signature != null)
			{
				Signature = new System.Drawing.Bitmap(x.Signature);
			}
			else
				Signature = null;

			Complete = x.Complete;
			Certify = x.Certify;
		}

		public override void ToCanvas(Canvas c)
		{
			// Canvas key is made from the grandparent, parent and own names joined by underscores,
			// and SetSigCap uses the same key.
			string n = Parent.Parent.Name + "_" + Parent.Name + "_" + Name;

			c.PutSigCap(my_area.X, my_area.Y, my_area.Width, my_area.Height, n, false, Certify);

			if(Signed == true)
			{
				CanvasSigCap sc = new CanvasSigCap();

				sc.signed = true;

				if(my_bitmap != null)
					sc.bitmap = new System.Drawing.Bitmap(my_bitmap);

				c.SetSigCap(n, sc);
			}
		}

		public override void Show(int rx, int ry, System.Drawing.Graphics gview, bool mark)
		{
			if(Parent.Parent.Design == true)
			{
				int sx = (Area.Left * rx) / 1440;
				int sy = (Area.Top * ry) / 1440;
				int w = (Area.Width * rx) / 1440;
				int h = (Area.Height * ry) / 1440;

				// Design mode draws only the baseline at the Base fraction of the height.
				int y = (int)((float)h * Base);

				gview.DrawLine(System.Drawing.Pens.DimGray, sx, sy + y, sx + w, sy + y);
			}
			else
			{
				if(Signed == false && Enable == true)
				{
					if(mark == true)
					{
						string st = Parent.Parent.GetString("DrawClickToSign");
						Text(rx, ry, gview, st, System.Drawing.Brushes.DimGray);
					}
				}
			}
		}

		public override void Paint(int rx, int ry, System.Drawing.Graphics gview)
		{
			if(Signed == true)
			{
				if(my_bitmap != null)
				{
					// Works on a copy so that making white transparent does not alter the stored
					// signature.
					System.Drawing.Bitmap mb = new System.Drawing.Bitmap(my_bitmap);
					mb.MakeTransparent(System.Drawing.Color.White);

					int sx = (Area.Left * rx) / 1440;
					int sy = (Area.Top * ry) / 1440;
					int w = (Area.Width * rx) / 1440;
					int h = (Area.Height * ry) / 1440;

					gview.DrawImage(mb, sx, sy, w, h);

					mb.Dispose();
				}
				else
				{
					// Signed without an image shows the certify text in place of a drawing.
					string st = Parent.Parent.GetString("DrawCertify");
					Text(rx, ry, gview, st, System.Drawing.Brushes.Black);
				}
			}
		}

		public override void Click(int rx, int ry, System.Windows.Forms.Control parent, int cx, int cy, int ax, int ay)
		{
			object r = Parent.Parent.DoScript(OnClick, "Click for data " + Name);

			Parent.Parent.Clean();

			// A bool true from OnClick stops all signing actions.
			if(r is bool && ((bool)r) == true)
				return;

			if(Certify == true)
			{
				// State code shared with the dialog: 0 unsigned, 1 signed without an image, 2
				// signed with an image.
				int x = 0;

				if(Signed == true)
				{
					x = 1;

					if(Signature != null)
						x = 2;
				}

				FormCertify fc = new FormCertify();
				LangManager.PullControl(Parent.Parent.GetElement(), fc);
				fc.Init.Parent = Parent.Parent.GetInit();
				fc.TheState = x;

				// Repeats only when state 2 was chosen and capture returned null. An applied
				// change breaks out; cancel or an unchanged state ends the loop.
				while(fc.ShowDialog(System.Windows.Forms.Form.ActiveForm) == System.Windows.Forms.DialogResult.OK && fc.TheState != x)
				{
					bool ts = false;
					System.Drawing.Bitmap tb = null;

					switch(fc.TheState)
					{
						case 0:
							break;

						case 1:
							ts = true;
							break;

						case 2:
							ts = true;
							// Passes the aspect ratio and baseline: Width 2880 and Height 720 give
							// 4.0.
							tb = Parent.Parent.SignatureGet((float)Area.Width / (float)Area.Height, Base);
							break;
					}

					if(fc.TheState == 2 && tb == null)
						continue;

					bool os = Signed;
					System.Drawing.Bitmap ob = null;

					if(Signature != null)
						ob = new System.Drawing.Bitmap(Signature);

					Signed = ts;
					Signature = tb;

					r = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
					
					if(r is bool && ((bool)r) == true)
					{
						Signed = os;
						Signature = ob;
					}
					else
					{
						if(ob != null)
							ob.Dispose();

						ResolveDate();
						Parent.Parent.Dirty = true;
					}

					Parent.Parent.Clean();

					break;
				}

				fc.Dispose();
			}
			else
			{
				if(Signed == true)
				{
					string ash = Parent.Parent.GetString("AskHeading");
					string asq = Parent.Parent.GetString("AskRemoveSig");

					if(MyMessageBox.Show(System.Windows.Forms.Form.ActiveForm, asq, ash, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, 1.0F, Parent.Parent.GetElement()) == System.Windows.Forms.DialogResult.Yes)
					{
						System.Drawing.Bitmap ob = null;

						if(Signature != null)
							ob = new System.Drawing.Bitmap(Signature);

						// Unsigning disposes the bitmap, which is why ob was copied first.
						Signed = false;

						r = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
						
						if(r is bool && ((bool)r) == true)
						{
							Signed = true;
							Signature = ob;
						}
						else
						{
							if(ob != null)
								ob.Dispose();

							ResolveDate();
							Parent.Parent.Dirty = true;
						}

						Parent.Parent.Clean();
					}
				}
				else
				{
					System.Drawing.Bitmap b = Parent.Parent.SignatureGet((float)Area.Width / (float)Area.Height, Base);

					if(b != null)
					{
						Signed = true;
						Signature = b;

						r = Parent.Parent.DoScript(OnChange, "Change for data " + Name);

						// A veto unsigns again, which also disposes the newly captured bitmap b.
						if(r is bool && ((bool)r) == true)
							Signed = false;
						else
						{
							ResolveDate();
							Parent.Parent.Dirty = true;
						}

						Parent.Parent.Clean();
					}
				}
			}
		}

		/// <summary>
		/// Releases the bitmap but leaves the Signed flag as it is.
		/// </summary>
		public override void Free()
		{
			if(my_bitmap != null)
			{
				my_bitmap.Dispose();

				my_bitmap = null;
			}
		}

		/// <summary>
		/// Any Design call clears the signature and disposes its bitmap.
		/// </summary>
		protected override void Design()
		{
			Signed = false;
		}

		/// <summary>
		/// Draws a 10 pt message centred across the area with its bottom resting on the baseline;
		/// text as wide as the area or wider is not drawn.
		/// </summary>
		protected void Text(int rx, int ry, System.Drawing.Graphics gview, string t, System.Drawing.Brush brush)
		{
			int sx = (Area.Left * rx) / 1440;
			int sy = (Area.Top * ry) / 1440;
			int w = (Area.Width * rx) / 1440;
			int h = (Area.Height * ry) / 1440;

			int y = (int)((float)h * Base);

			string fname = "Microsoft Sans Serif";
			int fsize = 10;
			float jfsize = ((float)fsize) * ((float)ry) / 72.0F;

			System.Drawing.Font font = new System.Drawing.Font(fname, jfsize, System.Drawing.GraphicsUnit.Pixel);
			System.Drawing.Size size = gview.MeasureString(t, font, 0, System.Drawing.StringFormat.GenericTypographic).ToSize();

			if(size.Width < w)
			{
				int sxx = sx + ((w - size.Width) / 2);
				// For example, sy 100, baseline y 65 and text height 15 put the text top at 150.
				int syy = sy + y - size.Height;
				gview.DrawString(t, font, brush, (float)sxx, (float)syy);
			}

			font.Dispose();
		}

		/// <summary>
		/// Finds sibling date fields whose FromSig matches this element's Name, ignoring case. Each
		/// gets today's date when signed, or is marked not valid when unsigned.
		/// </summary>
		protected void ResolveDate()
		{
			int ii = 0;
			int ni = Parent.List.Count;

			while(ii < ni)
			{
				IFormsData x = (IFormsData)Parent.List[ii];

				if(x is IFormsDataDate)
				{
					IFormsDataDate xd = (IFormsDataDate)x;

					if(xd.FromSig.Length > 0 && String.Compare(Name, xd.FromSig, true) == 0)
					{
						if(Signed == true)
							xd.PropSet("VALUE", DateTime.Today);
						else
							xd.PropSet("VALID", false);
					}
				}

				ii++;
			}
		}
	}
}
