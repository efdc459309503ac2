/*
 * Holds a card security code field whose stored text is reduced to digits and checked by
 * CreditCardSecurity. The check can also require the card type of a named IFormsDataCCNumber field
 * in the same parent list. Every Text assignment runs Design, which calls Process to strip
 * non-digits, build the display string kept in my_draw and choose the largest font size that fits
 * Area. The TextBox editor repeats this filtering on each change through InputChange, keeping the
 * caret in place, and InputOff checks the code before accepting it. Changes from scripts and the
 * editor run OnChange, which vetoes them by returning true and otherwise marks the document dirty.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using Library;

namespace Library
{
	public class IFormsDataCCSecurity : IFormsData
	{
		public IFormsDataCCSecurity()
		{
			OnEntry   =string.Empty;
			OnExit    =string.Empty;
			OnChange  =string.Empty;
			FixedLen  =0;
			LinkToNum =string.Empty;
			my_draw   =string.Empty;
			my_text   =string.Empty;
			font_size =0;
		}

		public override string Scripts
		{
			get
			{
				string a=base.Scripts;
				string b=(0 < OnEntry.Trim().Length)
					   ? "\r\n\r\nSub " + Name + "_Entry  {}\r\n" + OnEntry + "\r\nEndSub\r\n" 
					   : string.Empty;
				string c=(0 < OnExit.Trim().Length)
					   ? "\r\n\r\nSub " + Name + "_Exit   {}\r\n" + OnExit  + "\r\nEndSub\r\n" 
					   : string.Empty;
				string d=(0 < OnChange.Trim().Length)
					   ? "\r\n\r\nSub " + Name + "_Change {}\r\n" + OnChange+ "\r\nEndSub\r\n" 
					   : string.Empty;
				return a+b+c+d;
			}
		}

		public override string Status
		{
			get
			{
				string s=string.Empty;
				// Only a visible, enabled, required field whose text fails Validate yields a
				// message.
				if (Visible && Enable && Require && !Valid) { s="Enter the "+Title; }
				return s;
			}
		}

		public bool Valid
		{
			get
			{
				// Validity is recomputed from my_text on every read. It can therefore change when
				// the linked number field's card type changes, even if this field does not.
				bool valid=false;
				valid=Validate(my_text);
				return valid;
			}
		}

		public string Text
		{
			get { return my_text; }
			set 
			{
				// Design writes back only the digits, so after setting "12-3" Text reads "123".
				// The same step also refreshes my_draw and font_size.
				my_text=value;
				Design();
			}
		}

        public override string Type
        {
            get { return "CCSecurity"; }
        }

        public override int Mode
        {
            get { return 2; }
        }

		public override string ToString()
		{
			return my_draw;
		}

		/// <summary>
		/// The layout matches the expiry field up to FixedLen. LinkToNum and Text follow with Int16
		/// byte counts, so each must fit that range. FileIn reads the fields in the same order.
		/// </summary>
		public override void FileOut(FileStream f)
		{
			base.FileOut(f);
			// OnEntry
			// OnExit
			// OnChange
            // FixedLen
            // LinkToNum
			// Text
			UTF8Encoding enc=new UTF8Encoding();
			ByteStream.PutByte(f, (byte)0);
                        byte[] buff=enc.GetBytes(OnEntry);
                        int    size=buff.Length;
                        ByteStream.PutInt32(f, size);
                        f.Write(buff, 0, size);
                        buff=enc.GetBytes(OnExit);
                        size=buff.Length;
                        ByteStream.PutInt32(f, size);
                        f.Write(buff, 0, size);
                        buff=enc.GetBytes(OnChange);
                        size=buff.Length;
                        ByteStream.PutInt32(f, size);
                        f.Write(buff, 0, size);
			ByteStream.PutInt16(f, (short)FixedLen);
			buff=enc.GetBytes(LinkToNum);
			size=buff.Length;
			ByteStream.PutInt16(f, (short)size);
			f.Write(buff, 0, size);
			buff=enc.GetBytes(Text);
			size=buff.Length;
			ByteStream.PutInt16(f, (short)size);
			f.Write(buff, 0, size);
		}

		public override void FileIn(FileStream f)
		{
			base.FileIn(f);
			UTF8Encoding enc=new UTF8Encoding();
			ByteStream.GetByte(f);
                        byte[] buff;
			int    size;
			size = ByteStream.GetInt32(f);
			buff = new byte[size];
			f.Read(buff, 0, size);
			OnEntry = enc.GetString(buff, 0, size);
                        size = ByteStream.GetInt32(f);
                        buff = new byte[size];
                        f.Read(buff, 0, size);
			OnExit = enc.GetString(buff, 0, size);
                        size = ByteStream.GetInt32(f);
                        buff = new byte[size];
                        f.Read(buff, 0, size);
			OnChange = enc.GetString(buff, 0, size);
			FixedLen = ByteStream.GetInt16(f);
			size     = ByteStream.GetInt16(f);
			buff     = new byte[size]; f.Read(buff, 0, size);
			LinkToNum= enc.GetString(buff, 0, size);
			size     = ByteStream.GetInt16(f);
			buff     = new byte[size]; f.Read(buff, 0, size);
			// Loading through Text filters the value to digits and refits the font to the current
			// Area.
			Text=enc.GetString(buff, 0, size);
		}

		public override void DataOut(XmlElement e)
		{
			base.DataOut(e);
			// Text
			e.SetAttribute("Text", Text);
		}

		public override void DataIn(XmlElement e)
		{
			base.DataIn(e);
			// Text
			if (e.HasAttribute("Text"))
			{
				Text=e.GetAttribute("Text");
			}
		}

		public override object PropGet(string n)
		{
			object r=null;
			switch (n.Trim().ToUpper())
			{
				case "TEXT":  r=Text; break;
				case "VALID": r=Valid; break;
				default:      r=base.PropGet(n);  break;
			}
			return r;
		}

		public override bool PropSet(string n, object data)
		{
			bool r=false;
			string msg="Property \""+n.Trim()+"\"";
			switch (n.Trim().ToUpper())
			{
				case "TEXT": 
					// Null counts as empty text, and anything other than a string throws. The
					// comparison is made after filtering, so input that reduces to the same digits
					// is not a change and runs no script.
					if (null==data) { data=string.Empty; }
					if (data is string)
					{
						r=true;
				
						string  undo_text  =Text;
						Text           =(string)data;

						if (Text!=undo_text)
						{
							object o=Parent.Parent.DoScript(OnChange, "Change for data "+Name);
							// A true result from OnChange vetoes the change: the old text comes
							// back and the method returns false.
							if (o is bool && (bool)o)
							{
								Text  =undo_text;
								r=false;
							}
							else
							{
								Parent.Parent.Dirty=true;
							}
						}
					}
                    else
                    {
						throw new Exception(msg+" type mismatch");
                    }
					break;
				case "VALID": 
					if (null==data) { data=false; }
					if (data is bool)
					{
						bool v=(bool)data;
						// Only false is accepted, meaning the text is cleared; true throws, since
						// validity can only come from the digits.
						if (v) { throw new Exception(msg+" can only be set to false"); }

						r=true;
				
						string  undo_text  =Text;
						Text  =string.Empty;

						if (Text!=undo_text)
						{
							object o=Parent.Parent.DoScript(OnChange, "Change for data "+Name);
							if (o is bool && (bool)o)
							{
								Text=undo_text;
								r=false;
							}
							else
							{
								Parent.Parent.Dirty=true;
							}
						}
					}
                    else
                    {
						throw new Exception(msg+" type mismatch");
                    }
					break;
				default:
					r=base.PropSet(n, data);
					break;
			}
			return r;
		}

		public override void Import(object data)
		{
			base.Import(data);
			IFormsDataCCSecurity idt=(IFormsDataCCSecurity)data;
			OnEntry=     string.Copy(idt.OnEntry);
			OnExit =     string.Copy(idt.OnExit);
			OnChange=    string.Copy(idt.OnChange);
			FixedLen=    idt.FixedLen;
			LinkToNum=   string.Copy(idt.LinkToNum);
			Text   =     string.Copy(idt.Text);
		}

		public override void ToCanvas(Canvas c)
		{
			// Uses my_draw, the display form built by Process, rather than the raw digits; empty
			// text draws nothing.
			string t=my_draw;
			if (0<t.Length)
			{
				c.FontSize=font_size;
				if (0<FixedLen)
				{
					FixLenCanvas(FixedLen, c, t);
				}
				else
				{
					int x=my_area.Left;
					int y=my_area.Top;
					c.CursorX=x;
					c.CursorY=y;
					c.PutText(t);
				}
			}
		}

		public override void Show(int rx, int ry, Graphics gview, bool mark)
		{
			if (Parent.Parent.Design)
			{
				if (mark && 0<FixedLen)
				{
					FixLenShow(FixedLen, rx, ry, gview);
				}
			}
		}

		public override void Paint(int rx, int ry, Graphics gview)
		{
			string t=my_draw;
			if (0<t.Length)
			{
                Color      pcolor =Parent.Parent.ColorOfData;

				SolidBrush pbrush =new SolidBrush(pcolor);
				float      f_size=(float)((((double)font_size*(double)ry)/72.0));
				Font       pfont =new Font(font_name, f_size, GraphicsUnit.Pixel);

				if (0<FixedLen)
				{
					FixLenPaint(FixedLen, rx, ry, gview, pfont, (Brush)pbrush, t);
				}
				else
				{
					int x=Area.Left*rx/1440;
					int y=Area.Top *ry/1440;
					gview.DrawString(t, pfont, (Brush)pbrush, x, y);
				}

				pfont.Dispose();
				pbrush.Dispose();
			}
		}

		public override bool InputOn(int rx, int ry, Control parent, int cx, int cy)
		{
			bool r=false;
			object o=Parent.Parent.DoScript(OnEntry, "Entry for data "+Name);
			Parent.Parent.Clean();
			// An OnEntry result of true refuses the edit without building a TextBox.
			if (o is bool && (bool)o) { r=true; }
			else
			{
				InputTag tag=new InputTag();
				tag.UndoText=Text;
				// The tag keeps rx and ry so that InputSetup can turn point sizes into pixels
				// whenever InputChange refits the font.
				tag.rx      =rx;
				tag.ry      =ry;

				int  extra=2;
				cx-=extra;
				cy-=extra;
				// The box overlaps the field by 2 pixels on every side, e.g. a 1440-twip area at
				// 96 dpi gives a 100-pixel box.
				int  w     =Area.Width *rx/1440+(extra*2);
				int  h     =Area.Height*ry/1440+(extra*2);
				
				TextBox input=new TextBox();
				input.Name    ="input";
				input.Tag     =tag;
				input.Location=new Point(cx, cy);
				input.Size    =new Size(w, h);
				input.AutoSize=false;
				input.Multiline=false;
				input.TabStop =false;
				input.WordWrap=false;
				InputSetup(input, font_name, font_size, my_text, my_text.Length);
				// The handler is attached after InputSetup, so the initial load does not trigger
				// it.
				input.TextChanged+=new EventHandler(InputChange);

				InputShow(parent, input);
			}
			return r;
		}

		public override bool InputOff(Control input, bool cancel)
		{
			bool r     =false;

			TextBox text=(TextBox)input;
			InputTag tag=(InputTag)text.Tag;

			if (!cancel)
			{
				string tex=text.Text;
				// Empty text is accepted as no code. Non-empty text that fails Validate shows the
				// ErrCardSecurity message and returns true, which keeps the editor open.
				if (0<tex.Length && !Validate(tex))
				{
					string caption=Parent.Parent.GetString("ErrHeading");
					string t=Parent.Parent.GetString("ErrCardSecurity");
					MyMessageBox.Show(Form.ActiveForm, t, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, 1.0f, Parent.Parent.GetElement());
					r=true;
				}

				if (!r)
				{
					Text=tex; if (Text!=tag.UndoText)
					{
						object o=Parent.Parent.DoScript(OnChange, "Change for data "+Name);
						if (o is bool && (bool)o)
						{
							r=true;
							Text=tag.UndoText; 
						}
						else
						{
							Parent.Parent.Dirty=true;
						}
						Parent.Parent.Clean();
					}
				}
			}
			
			if (!r)
			{
				InputHide(text);
				// A nonzero LastFSize means InputSetup created the current font, so it is disposed
				// here.
				if (0!=tag.LastFSize) { text.Font.Dispose(); }
				Parent.Parent.DoScript(OnExit, "Exit for data "+Name);
				Parent.Parent.Clean();
			}
			return r;
		}

		// ------------------------------------------------------------

		protected override void Design()
		{
			string tex    =my_text;
			// A caret of -1 tells Process there is no caret to map.
			int    caret  =-1;

			string e_out  ="";
			int    caret_out=0;

			Process(tex, caret, Area.Width, Area.Height, font_name, ref font_size, ref e_out, ref caret_out, ref my_draw, ref my_text);
		}

		/// <summary>
		/// Keeps only the digits 0-9 of e_in and maps the caret. It sets draw through
		/// CreditCardSecurity.Display and sets text to the digits. It then fits fsize as
		/// SetFontSize does, but against the widest and tallest of the digits and the display form.
		/// It returns true when even font_size_min is too big.
		/// </summary>
		private bool Process (
			string e_in,
			int  c_in,
			int  xmax, int  ymax,
			string fname,
			ref int  fsize,
			ref string e_out,
			ref int  c_out,
			ref string draw,
			ref string text)
		{
			bool r;

			e_out="";
			c_out=-1;

			int count=e_in.Length;
			for (int pos=0; pos<count; ++pos)
			{
				char e=e_in[pos];
				bool yes=false;
				switch (e)
				{
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
						yes=true;
						break;
				}
				if (yes)
				{
					// c_out counts the digits kept before the first kept digit at or after the
					// caret. For "1a2" with caret 2 it is 1, which puts the caret after "1". With
					// no such digit, or caret -1, the caret goes to the end.
					if (c_out==-1 && c_in!=-1 && c_in<=pos) { c_out=e_out.Length; }
					e_out+=e;
				}
			}
			if (c_out==-1) { c_out=e_out.Length; }

			draw=CreditCardSecurity.Display(e_out);
			text=e_out;

			r=false;
			Bitmap   area=new Bitmap((int)1, (int)1);
			Graphics gview=Graphics.FromImage((Image)area);
			fsize=font_size_max;
			do
			{
				r=false;
				float dpi_y=(float)(96);
				float f_size=(float)((((double)fsize*(double)dpi_y)/72.0));
						// font size is specified in typographic points (1/72 inch)
				f_size*=(float)(1.05);

				Font f_font=new Font(fname, f_size, GraphicsUnit.Pixel);
				Size s1=gview.MeasureString(e_out, f_font,
					0, StringFormat.GenericTypographic).ToSize();
				Size s2=gview.MeasureString(draw , f_font,
					0, StringFormat.GenericTypographic).ToSize();
				Size s3=gview.MeasureString(text , f_font,
					0, StringFormat.GenericTypographic).ToSize();
				int  xs =Math.Max(s1.Width , Math.Max(s2.Width , s3.Width ));
				int  ys =Math.Max(s1.Height, Math.Max(s2.Height, s3.Height));
				int  xp =xs*1440/(int)dpi_y;
				int  yp =ys*1440/(int)dpi_y;

				if (xp>xmax || yp>ymax) { r=true; }

				f_font.Dispose();

				if (r)
				{
					// At font_size_min the loop stops with r still true, and fsize stays at the
					// minimum.
					if (font_size_min==fsize) { break; }
					else { fsize--; }
				}
			}
			while(r);

			gview.Dispose();
			area .Dispose();

			return r;
		}

		/// <summary>
		/// Replaces the TextBox font only when the size changes, and disposes the old font only if
		/// this method created it (nonzero LastFSize). It records the text and caret so that
		/// InputChange can tell its own updates from typing.
		/// </summary>
		private	void InputSetup(TextBox i, string fname, int fsize, string edit, int caret)
		{
			InputTag tag=(InputTag)i.Tag;

			if (fsize!=tag.LastFSize)
			{
				Font old_font=(0!=tag.LastFSize) ? i.Font : null;
				tag.LastFSize=fsize;
				float f_size=(float)((((double)fsize*(double)tag.ry)/72.0));
				i.Font=new Font(fname, f_size, GraphicsUnit.Pixel);
				if (null!=old_font) { old_font.Dispose(); }
			}

			tag.LastEdit =edit;
			tag.LastCaret=caret;

			// Setting Text raises TextChanged again, but LastEdit already matches, so InputChange
			// ignores that event.
			i.Text=edit; 
			i.Select(caret, 0);
		}

		/// <summary>
		/// Requires non-empty text accepted by CreditCardSecurity.CanParse. With LinkToNum set, the
		/// code must also pass IsValid for the TypeCode of a sibling IFormsDataCCNumber whose name
		/// matches without regard to case. If no such sibling matches, the code is invalid.
		/// </summary>
		private bool Validate(string t)
		{
			bool r=false;
			if (0<t.Length && CreditCardSecurity.CanParse(t))
			{
				if (0<LinkToNum.Length)
				{
					int n=Parent.List.Count;
					for (int i=0; i<n; ++i)
					{
						IFormsData d=(IFormsData)Parent.List[i];
						if (d is IFormsDataCCNumber)
						{
							IFormsDataCCNumber cc=(IFormsDataCCNumber)d;
							if (0==string.Compare(cc.Name, LinkToNum, true)
								&& CreditCardSecurity.IsValid(t, cc.TypeCode))
							{
								r=true;
							}
						}
					}
				}
				else { r=true; }
			}
			return r;
		}

		private void InputChange(object sender, EventArgs e)
		{
			TextBox i=(TextBox)sender;
			InputTag tag=(InputTag)i.Tag;
			// Skipping text equal to LastEdit stops InputSetup's own assignment from recursing
			// back into this handler.
			if (tag.LastEdit!=i.Text)
			{
				string p_in   =i.Text;
				int    c_in   =i.SelectionStart;

				string fname =font_name;
				int    fsize =font_size_max;

				string e_out =string.Empty;
				int    c_out =0;

				string draw  =string.Empty;
				string text  =string.Empty;

				// When the digits cannot fit even at the minimum font, the box returns to the last
				// accepted text, caret and size, which undoes the keystroke. Otherwise it shows
				// only the digits, with the caret mapped. font_size itself changes only when
				// InputOff sets Text.
				if (Process(p_in, c_in, Area.Width, Area.Height, fname, ref fsize, ref e_out, ref c_out, ref draw, ref text))
				{
					InputSetup(i, fname, tag.LastFSize, tag.LastEdit, tag.LastCaret);
				}
				else
				{
					InputSetup(i, fname, fsize, e_out, c_out);
				}
			}
		}

		// ------------------------------------------------------------

		protected class InputTag
		{
			/// <summary>
			/// UndoText is the text when editing began. The Last fields hold the box state as
			/// InputSetup last set it, and a LastFSize of 0 means the box still has its initial
			/// font.
			/// </summary>
			public string UndoText;
			public int    LastFSize;
			public string LastEdit;
			public int    LastCaret;

			public int    rx;
			public int    ry;

			public InputTag()
			{
				UndoText  = string.Empty;
				LastFSize = 0;
				LastEdit  = string.Empty;
				LastCaret = 0;

				rx=0;
				ry=0;
			}
		}

		// data

		public string OnEntry;
		public string OnExit;
		public string OnChange;
		public int    FixedLen;
		public string LinkToNum;
		/// <summary>
		/// my_draw and font_size are recomputed from my_text each time Text is set.
		/// </summary>
		private string my_draw;
		private string my_text;
		private int    font_size;
	}
}
