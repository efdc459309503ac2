/*
 * Holds one credit card expiry date field of a form. The field is a validity flag plus a date kept
 * between month 1 of CtrlCCExpire.MinYear and month 12 of CtrlCCExpire.MaxYear. The date comes in
 * through the Value and Valid setters: from the binary file (FileIn), XML data (DataIn), script
 * calls (PropSet), a copy (Import) or the CtrlCCExpire editor that InputOn opens and InputOff
 * closes. Changes from scripts and the editor run the OnChange script, which vetoes them by
 * returning true and otherwise leaves the owning document marked dirty.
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
	public class IFormsDataCCExpire : IFormsData
	{
		public IFormsDataCCExpire()
		{
			OnEntry= string.Empty;
			OnExit = string.Empty;
			OnChange=string.Empty;
			FixedLen=0;
			my_valid=false;
			my_value=DateTime.Today;
			font_size=0;
		}

		/// <summary>
		/// Appends each non-blank event script after the base scripts, wrapped as a Sub named after
		/// the field with suffix _Entry, _Exit or _Change; a blank script adds nothing.
		/// </summary>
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
				// Only a visible, enabled, required field without a valid date yields a message;
				// every other case gives an empty status.
				if (Visible && Enable && Require && !Valid) { s= Parent.Parent.GetString("RequireEnter")+" "+Title; }
				return s;
			}
		}

		public bool           Valid
		{
			get { return my_valid; }
			// Clearing validity also resets the stored date to the normalized current date, so a
			// later Valid=true with no Value assignment shows that date.
			set
			{
				my_valid=value;
				if (!my_valid)
				{
					my_value=CreditCardDate.Normalize(DateTime.Today);
				}
			}
		}

		public DateTime Value
		{
			// Clamping on read as well as on write keeps the date that the Valid setter stores
			// inside the range too.
			get 
			{
				DateTime min=CreditCardDate.Normalize(CtrlCCExpire.MinYear, 1);
				DateTime max=CreditCardDate.Normalize(CtrlCCExpire.MaxYear, 12);
				DateTime val=CreditCardDate.Normalize(my_value);
				if (val<min) { val=min; }
				if (val>max) { val=max; }
				return val;
			}
			// Any assignment makes the field valid, even one out of range. A date before month 1
			// of MinYear is stored as that month, and one after month 12 of MaxYear as that month.
			set 
			{
				DateTime min=CreditCardDate.Normalize(CtrlCCExpire.MinYear, 1);
				DateTime max=CreditCardDate.Normalize(CtrlCCExpire.MaxYear, 12);
				DateTime val=CreditCardDate.Normalize(value);
				if (val<min) { val=min; }
				if (val>max) { val=max; }
				my_value=val;
				my_valid=true;
			}
		}

        public override string Type
        {
            get { return "CCExpire"; }
        }

        public override int Mode
        {
            get { return 2; }
        }

		public override string ToString()
		{
			return CreditCardDate.ToString(Value);
		}

		/// <summary>
		/// After the base data the record holds a zero byte and then OnEntry, OnExit and OnChange,
		/// each as an Int32 byte count plus UTF-8 bytes. FixedLen follows as an Int16. Last comes
		/// either 0xff plus the date when valid, or a single 0x00. FileIn reads in exactly this
		/// order, so the two must change together.
		/// </summary>
		public override void FileOut(FileStream f)
		{
			base.FileOut(f);
			// OnEntry
			// OnExit
			// OnChange
            // FixedLen
            // Valid, Value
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
			if (Valid)
			{
				ByteStream.PutByte(f, 0xff);
				ByteStream.PutDateTime(f, Value);
			}
			else
			{
				ByteStream.PutByte(f, 0x00);
			}
		}

		public override void FileIn(FileStream f)
		{
			base.FileIn(f);
			UTF8Encoding enc=new UTF8Encoding();
			// Skips the zero byte written by FileOut.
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
			// Any nonzero flag byte counts as valid, and only then does a date follow in the
			// stream.
			if (ByteStream.GetByte(f)==0)
			{
				Valid=false;
			}
			else
			{
				Valid=true;
				// Loading goes through the Value setter, so a stored date outside the year range
				// is clamped.
				Value=ByteStream.GetDateTime(f);
			}
		}

		public override void DataOut(XmlElement e)
		{
			base.DataOut(e);
			// Valid, Value
			e.SetAttribute("Valid", MyConvert.ToString((object)Valid));
			// The date is written only for a valid field, which is what DataIn expects.
			if (Valid)
			{
				e.SetAttribute("Value", MyConvert.ToString((object)Value));
			}
		}

		public override void DataIn(XmlElement e)
		{
			base.DataIn(e);
			// Valid, Value
			if (e.HasAttribute("Valid"))
			{
				Valid=MyConvert.ToBoolean(e.GetAttribute("Valid"));
			}
			// The Value attribute is read only if the field is valid after the Valid attribute is
			// applied. A missing Valid attribute leaves the current flag unchanged.
			if (Valid && e.HasAttribute("Value"))
			{
				Value=MyConvert.ToDateTime(e.GetAttribute("Value"));
			}
		}

		public override object PropGet(string n)
		{
			object r=null;
			switch (n.Trim().ToUpper())
			{
				case "VALID":			r=Valid;			break;
				case "VALUE": 			r=Value;			break;
				default:		r=base.PropGet(n);	break;
			}
			return r;
		}

		public override bool PropSet(string n, object data)
		{
			bool r=false;
			string msg="Property \""+n.Trim()+"\"";
			switch (n.Trim().ToUpper())
			{
				// Null counts as false, and any non-bool throws. When OnChange vetoes by returning
				// true, the old flag and date come back and the method returns false.
				case "VALID": 
					if (null==data) { data=false; }
					if (data is bool)
					{
						r=true;
				
						bool  undo_valid=Valid;
						// For a field that was invalid, the undo date is the normalized current
						// date, the same date the Valid setter stores.
						DateTime undo_value=CreditCardDate.Normalize(DateTime.Today);
						if (Valid) { undo_value=my_value; }

						Valid         =(bool)data;

						bool differ=false;
						// A change is a flipped flag, or a different date when the field is valid
						// both before and after. Setting the same state again runs no script and
						// leaves Dirty alone.
						if (Valid!=undo_valid) { differ=true; }
						else if (Valid && Value!=undo_value) { differ=true; }
						if (differ)
						{
							object o=Parent.Parent.DoScript(OnChange, "Change for data "+Name);
							if (o is bool && (bool)o)
							{
								Valid=undo_valid;
								if (Valid) { Value=undo_value; }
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
				case "VALUE":  
					if (null==data)
					{
						// Null clears the field through the Valid case, so the same OnChange and
						// undo rules apply.
						r=PropSet("Valid", false);
					}
					else if (data is DateTime)
					{
						r=true;
				
						bool  undo_valid=Valid;
						DateTime undo_value=CreditCardDate.Normalize(DateTime.Today);
						if (Valid) { undo_value=my_value; }

						// The Value setter also sets Valid, so a field that was invalid counts as
						// changed even if the date equals the undo date.
						Value         =CreditCardDate.Normalize((DateTime)data);

						bool differ=false;
						if (Valid!=undo_valid) { differ=true; }
						else if (Valid && Value!=undo_value) { differ=true; }
						if (differ)
						{
							object o=Parent.Parent.DoScript(OnChange, "Change for data "+Name);
							if (o is bool && (bool)o)
							{
								Valid=undo_valid;
								if (Valid) { Value=undo_value; }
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
			// The source must be an IFormsDataCCExpire, or the cast throws. Copying Valid=false
			// resets the date through the Valid setter, so the source date is copied only when the
			// source is valid.
			IFormsDataCCExpire idt=(IFormsDataCCExpire)data;
			OnEntry=     string.Copy(idt.OnEntry);
			OnExit =     string.Copy(idt.OnExit);
			OnChange=    string.Copy(idt.OnChange);
			FixedLen=    idt.FixedLen;
			Valid  =     idt.Valid;
			if (Valid)
			{
				Value=   idt.Value;
			}
		}

		public override void ToCanvas(Canvas c)
		{
			// An invalid field draws nothing. With FixedLen above zero the text goes through
			// FixLenCanvas; otherwise it starts at the top-left of my_area.
			if (Valid)
			{
				string t=CreditCardDate.ToString(Value);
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
			if (Valid)
			{
				string t=CreditCardDate.ToString(Value);

                Color      pcolor =Parent.Parent.ColorOfData;

				SolidBrush pbrush =new SolidBrush(pcolor);
				// font_size is in points, so points*ry/72 gives pixels, e.g. 9 points at 96 dpi
				// gives 12 pixels. Area is in twips, so x=Left*rx/1440, e.g. 2880 twips gives 192
				// pixels.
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
			// An OnEntry result of true refuses the edit: no editor is built and the method
			// returns true.
			if (o is bool && (bool)o) { r=true; }
			else
			{
				InputTag tag=new InputTag();
				tag.UndoValid=Valid;
				if (Valid) { tag.UndoValue=Value; }

				int  scroll=SystemInformation.VerticalScrollBarWidth;
				cx-=2;
				cy-=2;
				// At 96 dpi with a 17-pixel scroll bar, a 1440-twip area gives 96+17+4 = 117
				// pixels.
				int  w     =Area.Width *rx/1440+scroll+4;
				int  h     =Area.Height*ry/1440+4;
				
				CtrlCCExpire input=new CtrlCCExpire();
				input.Name    ="input";
				input.Tag     =tag;
				input.Location=new Point(cx, cy);
				input.Size    =new Size(w, h);
				input.TabStop =false;
				float f_size  =(float)((((double)font_size*(double)ry)/72.0));
				input.Font    =new Font(font_name, f_size, GraphicsUnit.Pixel);
				input.AllowNull=true;
				// A null editor value stands for an invalid field, and InputOff maps it back to
				// Valid=false.
				input.NullValue=!Valid;
				if (Valid) { input.Value=Value; }

				InputShow(parent, input);
			}
			return r;
		}

		public override bool InputOff(Control input, bool cancel)
		{
			bool r     =false;

			CtrlCCExpire cc=(CtrlCCExpire)input;
			InputTag tag=(InputTag)cc.Tag;

			if (!cancel)
			{
				cc.Text=cc.Text;

				Valid     =!cc.NullValue;
				if (Valid) { Value=cc.Value; }

				bool differ=false;
				if (Valid!=tag.UndoValid) { differ=true; }
				else if (Valid && Value!=tag.UndoValue) { differ=true; }
				if (differ)
				{
					object o=Parent.Parent.DoScript(OnChange, "Change for data "+Name);
					// A veto restores the undo state and returns true, which skips hiding the
					// editor and running OnExit, so editing continues.
					if (o is bool && (bool)o)
					{
						r=true;
						Valid=tag.UndoValid; 
						if (Valid) { Value=tag.UndoValue; }
					}
					else
					{
						Parent.Parent.Dirty=true;
					}
					Parent.Parent.Clean();
				}
			}
			
			if (!r)
			{
				InputHide(cc);
				Parent.Parent.DoScript(OnExit, "Exit for data "+Name);
				Parent.Parent.Clean();
			}
			return r;
		}

		// ------------------------------------------------------------

		protected override void Design()
		{
			// Fits the font to a sample date, month 2 of year 2000, formatted by
			// CreditCardDate.ToString.
			DateTime t=CreditCardDate.Normalize(2000, 2);
			SetFontSize(CreditCardDate.ToString(t));
		}

		// ------------------------------------------------------------

		private bool SetFontSize(string t)
		{
			// f stays true while the text is too big. Starting at font_size_max, font_size drops
			// one point per pass until the text fits Area. The result is true only when even
			// font_size_min is too big.
			bool f=true;

			Bitmap   area=new Bitmap((int)1, (int)1);
			Graphics gview=Graphics.FromImage((Image)area);
			font_size=font_size_max;
			do
			{
				float dpi_y=(float)(96);
				float f_size=(float)((((double)font_size*(double)dpi_y)/72.0));
						// font size is specified in typographic points (1/72 inch)
				f_size*=(float)(1.05);

				Font f_font=new Font(font_name, f_size, GraphicsUnit.Pixel);
				Size msize=gview.MeasureString(t, f_font, 0, StringFormat.GenericTypographic).ToSize();
				int  xp   =msize.Width *1440/(int)dpi_y;
				int  yp   =msize.Height*1440/(int)dpi_y;

				f_font.Dispose();

				if (xp>Area.Width || yp>Area.Height)
				{
					if (font_size_min==font_size) { break; }
					else { font_size--; }
					continue;
				}
				f=false;
			}
			while(f);

			gview.Dispose();
			area .Dispose();

			return f;
		}

		// ------------------------------------------------------------

		protected class InputTag
		{
			/// <summary>
			/// Snapshot taken when the editor opens and carried in its Tag; UndoValue matters only
			/// when UndoValid is true.
			/// </summary>
			public bool UndoValid;
			public DateTime UndoValue;

			public InputTag()
			{
				UndoValid=false;
				UndoValue=CreditCardDate.Normalize(DateTime.Today);
			}
		}

		// data

		public string OnEntry;
		public string OnExit;
		public string OnChange;
		public int    FixedLen;
		private bool     my_valid;
		private DateTime my_value;
		private int      font_size;
	}
}
