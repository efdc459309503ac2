/*
 * Keeps a postal-code field of a form: free typing is reduced to at most nine digits, then laid
 * into a template that gives the display text and the largest font that fits the field's area.
 * Every change to Style, Format or Text runs Design, which rebuilds the display text, the editor
 * string, the caret and the font size through Process. Editing goes InputOn, then InputChange on
 * each keystroke, then InputOff. Entry, change and exit scripts run through the grandparent
 * object, and a true result from the entry or change script vetoes the action. Values are saved to
 * a binary stream and to XML, and drawn to a canvas or a Graphics view.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
    /// <summary>
    /// Display text keeps '_' for missing digits; Text shows them as spaces and Valid rejects them.
    /// </summary>
    public class IFormsDataZip : IFormsData
    {
        /// <summary>
        /// Script bodies for the entry, change and exit events; Scripts wraps each one that is not
        /// blank in a named Sub.
        /// </summary>
        public string OnEntry;
        public string OnExit;
        public string OnChange;

        /// <summary>
        /// When above zero, drawing goes through the base FixLen helpers instead of free placement
        /// at the area's top-left corner.
        /// </summary>
        public int FixedLen;

        /// <summary>
        /// 0 fills the built-in template and 1 fills my_format; the Style setter rejects any other
        /// value.
        /// </summary>
        private int my_style;
        private string my_format;

        /// <summary>
        /// Formatted display text, with '_' where digits are missing, written only by Design.
        /// </summary>
        private string my_text;

        /// <summary>
        /// Filtered editor string and caret position from the last Design, used to seed the TextBox
        /// in InputOn.
        /// </summary>
        private string my_edit;
        private int my_caret;

        /// <summary>
        /// Point size found by Process so that both the editor string and the display text fit
        /// inside Area.
        /// </summary>
        private int font_size;

        public IFormsDataZip()
            : base()
        {
            OnEntry = String.Empty;
            OnExit = String.Empty;
            OnChange = String.Empty;

            FixedLen = 0;

            my_style = 0;
            my_format = String.Empty;

            my_text = String.Empty;

            my_edit = String.Empty;
            my_caret = 0;

            font_size = 0;
        }

        public override string Scripts
        {
            get
            {
                // Each non-blank script becomes a block "Sub <Name>_Entry {}" (or _Exit, _Change)
                // ending with EndSub, appended in entry, exit, change order after the base
                // scripts.
                string rv = base.Scripts;

                string e;
                if (OnEntry.Trim().Length != 0)
                    e = "\r\n\r\nSub " + Name + "_Entry  {}\r\n"
                    + OnEntry + "\r\nEndSub\r\n";
                else
                    e = String.Empty;

                string x;
                if (OnExit.Trim().Length != 0)
                    x = "\r\n\r\nSub " + Name + "_Exit   {}\r\n"
                    + OnExit + "\r\nEndSub\r\n";
                else
                    x = String.Empty;

                string c;
                if (OnChange.Trim().Length != 0)
                    c = "\r\n\r\nSub " + Name + "_Change {}\r\n"
                    + OnChange + "\r\nEndSub\r\n";
                else
                    c = String.Empty;

                rv = rv + e + x + c;

                return rv;
            }
        }

        public override string Status
        {
            get
            {
                string rv = String.Empty;

                // Gives a prompt only for a field that is visible, enabled, required and still
                // invalid, such as one holding fewer than five digits.
                if ((Visible) && (Enable) && (Require) && (!Valid))
                    rv = Parent.Parent.GetString("RequireEnter") + " " + Title;

                return rv;
            }
        }

        public int Style
        {
            get
            {
                return my_style;
            }

            set
            {
                switch (value)
                {
                    case 0:         // 郵便番号
                    case 1:         // 旧型郵便番号
                        my_style = value;
                        break;

                    default:
                        throw new Exception("Invalid \"Style\" for " + Type + "\"" + Name + "\"");
                }

                // Rebuilds the display text so it uses the new template.
                Design();
            }
        }

        public string Format
        {
            get
            {
                return my_format;
            }

            set
            {
                my_format = value;
                Design();
            }
        }

        public string Text
        {
            get
            {
                // Missing digits are kept as '_' inside my_text, so callers see spaces, e.g.
                // "12345-6   ".
                return my_text.Replace("_", " ");
            }

            set
            {
                my_text = value;
                Design();
            }
        }

        public bool Valid
        {
            get
            {
                // True only for non-empty text with every placeholder filled. With style 1 and
                // five or fewer digits, "____" replaces any "xxxx" in the format, so such a value
                // never counts as valid.
                bool rv = false;

                if ((my_text.Length > 0) && (my_text.IndexOf("_") == -1))
                    rv = true;

                return rv;
            }
        }

        public override string Type
        {
            get
            {
                return "Zip";
            }
        }

        public override int Mode
        {
            get
            {
                return 2;
            }
        }

        public override string ToString()
        {
            return Text;
        }

        public override void FileOut(FileStream f)
        {
            base.FileOut(f);

            System.Text.UTF8Encoding u = new System.Text.UTF8Encoding();

            // Layout marker byte, followed by three Int32-length UTF-8 scripts, the Int16
            // FixedLen, the Style byte, then Int16-length Format and Text. FileIn reads the same
            // sequence.
            ByteStream.PutByte(f, (byte)0);            // format zero を意味する

            byte[] b = u.GetBytes(OnEntry);
            int n = b.Length;
            ByteStream.PutInt32(f, n);
            f.Write(b, 0, n);

            b = u.GetBytes(OnExit);
            n = b.Length;
            ByteStream.PutInt32(f, n);
            f.Write(b, 0, n);

            b = u.GetBytes(OnChange);
            n = b.Length;
            ByteStream.PutInt32(f, n);
            f.Write(b, 0, n);

            ByteStream.PutInt16(f, (Int16)FixedLen);

            ByteStream.PutByte(f, (byte)Style);

            b = u.GetBytes(Format);
            n = b.Length;
            ByteStream.PutInt16(f, (Int16)n);
            f.Write(b, 0, n);

            b = u.GetBytes(Text);
            n = b.Length;
            ByteStream.PutInt16(f, (Int16)n);
            f.Write(b, 0, n);
        }

        public override void FileIn(FileStream f)
        {
            base.FileIn(f);

            System.Text.UTF8Encoding u = new System.Text.UTF8Encoding();

            // The marker byte is read and discarded.
            ByteStream.GetByte(f);      // format zero を意味する

            byte[] b;
            int n;

            n = ByteStream.GetInt32(f);
            b = new byte[n];
            f.Read(b, 0, n);
            OnEntry = u.GetString(b, 0, n);

            n = ByteStream.GetInt32(f);
            b = new byte[n];
            f.Read(b, 0, n);
            OnExit = u.GetString(b, 0, n);

            n = ByteStream.GetInt32(f);
            b = new byte[n];
            f.Read(b, 0, n);
            OnChange = u.GetString(b, 0, n);

            FixedLen = ByteStream.GetInt16(f);

            // Style and Format must be set before Text: each setter runs Design, and only the last
            // one, run by Text, sees the loaded template.
            Style = ByteStream.GetByte(f);

            n = ByteStream.GetInt16(f);
            b = new byte[n];
            f.Read(b, 0, n);
            Format = u.GetString(b, 0, n);

            n = ByteStream.GetInt16(f);
            b = new byte[n];
            f.Read(b, 0, n);
            // Text was saved with spaces in place of '_'; Design filters it again and restores the
            // placeholders.
            Text = u.GetString(b, 0, n);
        }

        public override void DataOut(XmlElement e)
        {
            base.DataOut(e);

            e.SetAttribute("Text", Text);
        }

        public override void DataIn(XmlElement e)
        {
            base.DataIn(e);

            if (e.HasAttribute("Text"))
                Text = e.GetAttribute("Text");
        }

        public override object PropGet(string n)
        {
            object rv = null;

            switch (n.Trim().ToUpper())
            {
                case "TEXT":
                    rv = Text;
                    break;

                case "VALID":
                    rv = Valid;
                    break;

                default:
                    rv = base.PropGet(n);
                    break;
            }

            return rv;
        }

        public override bool PropSet(string n, object data)
        {
            bool rv = false;
            string ei = "Property \"" + n.Trim() + "\"";

            switch (n.Trim().ToUpper())
            {
                case "TEXT":
                    // Null counts as an empty string; any other non-string type throws.
                    if (data == null) data = String.Empty;
                    if (data is string)
                    {
                        rv = true;

                        // The old value is kept so a change script that returns true can undo the
                        // assignment; the call then returns false.
                        string edit = Text;
                        Text = (string)data;

                        // Compares formatted text, so input that formats to the current value,
                        // such as "12 345" for "12345", runs no script and does not mark the
                        // document dirty.
                        if (Text != edit)
                        {
                            object res = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
                            if ((res is bool) && (bool)res)
                            {
                                Text = edit;
                                rv = false;
                            }
                            else
                            {
                                Parent.Parent.Dirty = true;
                            }
                        }
                    }
                    else
                        throw new Exception(ei + " type mismatch");
                    break;

                case "VALID":
                    if (data == null) data = false;
                    if (data is bool)
                    {
                        // Only clearing is allowed; false empties the text with the same
                        // change-script veto as TEXT.
                        if ((bool)data)
                            throw new Exception(ei + " can only be set to false");

                        rv = true;

                        string edit = Text;
                        Text = String.Empty;

                        if (Text != edit)
                        {
                            object res = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
                            if ((res is bool) && (bool)res)
                            {
                                Text = edit;
                                rv = false;
                            }
                            else
                            {
                                Parent.Parent.Dirty = true;
                            }
                        }
                    }
                    else
                        throw new Exception(ei + " type mismatch");
                    break;

                default:
                    rv = base.PropSet(n,data);
                    break;
            }

            return rv;
        }

        public override void Import(object data)
        {
            base.Import(data);

            // Throws when data is not an IFormsDataZip. Style and Format are copied before Text
            // for the same reason as in FileIn.
            IFormsDataZip src = (IFormsDataZip)data;

            OnEntry = String.Copy(src.OnEntry);
            OnExit  = String.Copy(src.OnExit);
            OnChange = String.Copy(src.OnChange);

            FixedLen = src.FixedLen;

            Style  = src.Style;
            Format = String.Copy(src.Format);

            Text = String.Copy(src.Text);
        }

        public override void ToCanvas(Canvas c)
        {
            string t = Text;
            if (t.Length > 0)
            {
                // Uses the size that Design found, so canvas output shrinks along with a long
                // value.
                c.FontSize = font_size;

                if (FixedLen > 0)
                {
                    FixLenCanvas(FixedLen, c, t);
                }
                else
                {
                    int cx = my_area.Left;
                    int cy = my_area.Top;

                    c.CursorX = cx;
                    c.CursorY = cy;

                    c.PutText(t);
                }
            }
        }

        public override void Show(int rx, int ry, Graphics gview, bool mark)
        {
            if (Parent.Parent.Design)
                if ((mark) && (FixedLen > 0))
                    FixLenShow(FixedLen, rx, ry, gview);
        }

        public override void Paint(int rx, int ry, Graphics gview)
        {
            string t = Text;
            if (t.Length > 0)
            {
                Color color = Parent.Parent.ColorOfData;

                SolidBrush brush = new SolidBrush(color);
                // Converts points to pixels at ry pixels per inch, e.g. 12 pt at 96 gives 16 px.
                float fs = ((float)font_size * (float)ry) / (float)72;
                Font font = new Font(font_name, fs, GraphicsUnit.Pixel);

                if (FixedLen > 0)
                {
                    FixLenPaint(FixedLen,rx,ry,gview,font,brush,t);
                }
                else
                {
                    int cx, cy;
                    Rectangle r = Area;

                    // Area is held in twips (1440 per inch), e.g. Left 1440 at rx 96 gives x 96.
                    cx = r.Left * rx / 1440;
                    cy = r.Top * ry / 1440;

                    gview.DrawString(t, font, brush, (float)cx, (float)cy);
                }

                font.Dispose();
                brush.Dispose();
            }
        }

        public override bool InputOn(int rx, int ry, Control parent, int cx, int cy)
        {
            bool rv = false;

            // A true result from the entry script refuses editing; InputOn then returns true and
            // creates no editor.
            object res = Parent.Parent.DoScript(OnEntry, "Entry for data " + Name);
            Parent.Parent.Clean();

            if ((res is bool) && (bool)res)
            {
                rv = true;
            }
            else
            {
                InputTag tag = new InputTag();

                // UndoText lets InputOff restore the value when the change script vetoes the edit.
                tag.UndoText = Text;

                tag.rx = rx;
                tag.ry = ry;

                // The editor grows by n pixels on every side, so the text inside lines up with the
                // painted text.
                int n = 2;

                cx = cx - n;
                cy = cy - n;

                int w = Area.Width * rx / 1440 + (n * 2);
                int h = Area.Height * ry / 1440 + (n * 2);

                TextBox input = new TextBox();
                input.Name = "input";
                input.Tag = tag;

                input.Location = new Point(cx, cy);
                input.Size = new Size(w, h);

                input.AutoSize = false;
                input.Multiline = false;
                input.TabStop = false;
                input.WordWrap = false;

                // Seeds the box with the filtered editor string and caret from the last Design,
                // not with the display text.
                InputSetup(input, font_name, font_size, my_edit, my_caret);

                // The handler is attached after setup, so the initial Text assignment is not
                // filtered a second time.
                input.TextChanged += InputChange;

                InputShow(parent, input);
            }

            return rv;
        }

        public override bool InputOff(Control input, bool cancel)
        {
            bool bid = false;

            TextBox ti = (TextBox)input;
            InputTag tag = (InputTag)ti.Tag;

            if (!cancel)
            {
                // Committing runs Design, which formats the typed string into display text.
                Text = ti.Text;

                if (Text != tag.UndoText)
                {
                    object res = Parent.Parent.DoScript(OnChange, "Change for data " + Name);

                    // On a veto the old value comes back, and bid stays true so the editor stays
                    // open and the exit script does not run.
                    if ((res is bool) && (bool)res)
                    {
                        bid = true;

                        Text = tag.UndoText;
                    }
                    else
                    {
                        Parent.Parent.Dirty = true;
                    }

                    Parent.Parent.Clean();
                }
            }

            if (!bid)
            {
                InputHide(ti);
                // A font exists only when InputSetup created one, which it marks by a non-zero
                // LastFSize.
                if (tag.LastFSize != 0) ti.Font.Dispose();

                Parent.Parent.DoScript(OnExit, "Exit for data " + Name);
                Parent.Parent.Clean();
            }

            return bid;
        }

        protected override void Design()
        {
            // Runs the current display text through Process with no caret (-1), so my_caret lands
            // at the end of my_edit. '-' survives and '_' is dropped, e.g. "12345-6___" gives edit
            // "12345-6".
            string edit = my_text;
            int cedit = -1;
            Process(edit, cedit, Area.Width, Area.Height, font_name, out font_size, out my_text, out my_edit, out my_caret);
        }

        /// <summary>
        /// Per-editor state kept in TextBox.Tag: the value to restore, the last font size, edit and
        /// caret that were applied, and the resolution used to scale the font.
        /// </summary>
        protected class InputTag
        {
            public string UndoText;

            public int LastFSize;
            public string LastEdit;
            public int LastCaret;

            public int rx;
            public int ry;

            public InputTag()
                : base()
            {
                UndoText = String.Empty;

                LastFSize = 0;
                LastEdit = String.Empty;
                LastCaret = 0;

                rx = 0;
                ry = 0;
            }
        }

        /// <summary>
        /// Returns true when the text still overflows xmax or ymax at font_size_min; the outputs
        /// are set either way.
        /// </summary>
        private bool Process(string e_in, int c_in, int xmax, int ymax,
            string fname, out int fsize, out string text, out string e_out, out int c_out)
        {
            string s = String.Empty;

            e_out = String.Empty;
            c_out = -1;

            // Filters e_in into e_out. Control characters and spaces become one space, never
            // leading and never doubled. '_' and letters are dropped. Digits are kept up to nine.
            // Other symbols are kept. Digits also collect in s.
            for (int n = 0, c = e_in.Length; n < c; n++)
            {
                bool bok = false;
                char ch = e_in[n];

                if (ch <= ' ')
                {
                    ch = ' ';

                    if ((e_out.Length > 0) && (e_out[e_out.Length - 1] != ch))
                        bok = true;
                }
                else
                {
                    switch (ch)
                    {
                        case '_':
                            break;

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
                            // A tenth digit is left out of both s and the editor string, so typing
                            // stops taking digits.
                            if (s.Length < 9)
                            {
                                s = s + ch;
                                bok = true;
                            }
                            break;

                        default:
                            if (!Char.IsLetter(ch))
                                bok = true;
                            break;
                    }
                }

                if (bok)
                {
                    // The caret maps to the place in e_out of the first kept character at or after
                    // c_in. Example: "12a3" with c_in 3 drops 'a' and gives c_out 2, just before
                    // '3'.
                    if ((c_out == -1) && (c_in != -1) && (c_in <= n))
                        c_out = e_out.Length;

                    e_out = e_out + ch;
                }
            }

            // With no caret given, or nothing kept after it, the caret moves to the end.
            if (c_out == -1)
                c_out = e_out.Length;

            if (s.Length > 0)
            {
                // The built-in template has its second part only when more than five digits were
                // typed.
                if (my_style == 0)      // 郵便番号
                {
                    if (s.Length > 5)
                        text = "zzzzz-xxxx";
                    else
                        text = "zzzzz";
                }
                else
                {
                    text = my_format;
                }

                if (s.Length > 5)
                {
                    // Pads to nine, e.g. "123456" becomes "123456___", and the template gives
                    // "12345-6___".
                    s = s.PadRight(9, '_');

                    string zz = s.Substring(0, 5);
                    string xx = s.Substring(5, 4);

                    text = text.Replace("zzzzz", zz);
                    text = text.Replace("xxxx", xx);
                }
                else
                {
                    // Five or fewer digits fill only zzzzz; e.g. "123" becomes "123__". Any "xxxx"
                    // in my_format becomes "____".
                    s = s.PadRight(5, '_');

                    string zz = s.Substring(0, 5);
                    string xx = "____";

                    text = text.Replace("zzzzz", zz);
                    text = text.Replace("xxxx", xx);
                }
            }
            else
            {
                text = String.Empty;
            }

            bool rv = false;

            // A 1×1 bitmap gives a Graphics object just for measuring strings.
            Bitmap surface = new Bitmap(1, 1);
            Graphics gsurface = Graphics.FromImage(surface);

            // Tries sizes downward from font_size_max until both strings fit, or font_size_min is
            // reached.
            fsize = font_size_max;

            do
            {
                rv = false;

                // Points become pixels at 96 per inch, plus 5% margin; e.g. 12 pt gives 16.8 px.
                float fs = ((float)fsize * (float)96) / (float)72;

                fs = fs * 1.05f;

                Font font = new Font(fname, fs, GraphicsUnit.Pixel);

                Size size1 = gsurface.MeasureString(e_out, font, 0,
                    System.Drawing.StringFormat.GenericTypographic).ToSize();

                Size size2 = gsurface.MeasureString(text, font, 0,
                    System.Drawing.StringFormat.GenericTypographic).ToSize();

                // The larger measured pixel size becomes twips (×1440/96) to compare with Area,
                // which is held in twips.
                int x = (int)((long)(Math.Max(size1.Width, size2.Width) * 1440) / 96);
                int y = (int)((long)(Math.Max(size1.Height, size2.Height) * 1440) / 96);
                if ((x > xmax) || (y > ymax))
                    rv = true;

                font.Dispose();

                if (rv)
                {
                    // At the minimum size the loop ends with rv still true, which reports
                    // overflow.
                    if (fsize == font_size_min)
                        break;

                    fsize = fsize - 1;
                }
            } while (rv);

            gsurface.Dispose();
            surface.Dispose();

            return rv;
        }

        private void InputSetup(TextBox i, string fname, int fsize, string edit, int caret)
        {
            InputTag tag = (InputTag)i.Tag;

            // Makes a new font only when the size changes. It disposes the old font only if this
            // method created it, since a LastFSize of 0 means the box still has its default font.
            if (tag.LastFSize != fsize)
            {
                Font old = (tag.LastFSize != 0) ? i.Font : null;
                tag.LastFSize = fsize;

                float fs = ((float)fsize * (float)tag.ry) / (float)72;
                i.Font = new Font(fname, fs, GraphicsUnit.Pixel);
                if (old != null) old.Dispose();
            }

            // LastEdit is saved before Text is assigned: that assignment fires InputChange, which
            // sees no difference and stops instead of filtering again.
            tag.LastEdit = edit;
            tag.LastCaret = caret;

            i.Text = edit;
            i.Select(caret, 0);
        }

        private void InputChange(object sender, EventArgs e)
        {
            TextBox ti = (TextBox)sender;
            InputTag tag = (InputTag)ti.Tag;

            // Skips the events that InputSetup itself causes.
            if (tag.LastEdit != ti.Text)
            {
                string edit = ti.Text;
                int cedit = ti.SelectionStart;

                string f = font_name;
                int fsize = font_size_max;
                string text;
                string e_out;
                int c = 0;

                // If the filtered text cannot fit even at the smallest font, the keystroke is
                // undone by restoring the last accepted edit, caret and size. Otherwise the
                // filtered string, the mapped caret and the new size are applied. my_text changes
                // only at InputOff.
                if (Process(edit, cedit, Area.Width, Area.Height, f, out fsize, out text, out e_out, out c))
                {
                    InputSetup(ti, f, tag.LastFSize, tag.LastEdit, tag.LastCaret);
                }
                else
                {
                    InputSetup(ti, f, fsize, e_out, c);
                }
            }
        }
    }
}
