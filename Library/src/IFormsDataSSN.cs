/*
 * Keeps a form field for a nine-digit number grouped 3-2-4, together with its entry, exit and
 * change scripts. Every change to Text, Style or Format goes through Design into Process. Process
 * cleans the input, lays the digits into a template with '_' for missing ones, and picks the
 * largest font size that fits the field area. While an input TextBox is open, InputChange runs the
 * same Process on each keystroke; InputOn opens that box after the entry script, and InputOff
 * writes the value back, runs the change script (which can veto) and then the exit script.
 * FileOut/FileIn, DataOut/DataIn, PropGet/PropSet and Import move values between files, XML,
 * scripts and other instances.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
    public class IFormsDataSSN : IFormsData
    {
        /// <summary>
        /// Script bodies run by InputOn, InputOff and PropSet; Scripts wraps each non-blank one in
        /// its own Sub block.
        /// </summary>
        public string OnEntry;
        public string OnExit;
        public string OnChange;
        /// <summary>
        /// When above zero, drawing goes through the FixLen helpers with this value instead of
        /// plain text at the area's top-left.
        /// </summary>
        public int FixedLen;

        /// <summary>
        /// 0 uses the built-in template "aaa-gg-ssss"; 1 uses my_format. The Style setter rejects
        /// every other value.
        /// </summary>
        private int my_style;
        /// <summary>
        /// my_text holds the formatted value with '_' for each missing digit, and my_edit holds the
        /// cleaned edit string that seeds the TextBox. Both are rewritten by Design.
        /// </summary>
        private string my_format, my_text, my_edit;
        private int my_caret;
        /// <summary>
        /// Set by Process to the largest size from font_size_max down that fits Area, and used as a
        /// point size by Paint, ToCanvas and InputOn.
        /// </summary>
        private int font_size;

        public IFormsDataSSN()
        {
            OnEntry = string.Empty;
            OnExit = string.Empty;
            OnChange = string.Empty;
            FixedLen = 0;

            my_style = 0;
            my_format = string.Empty;
            my_text = string.Empty;
            my_edit = string.Empty;
            my_caret = 0;
            font_size = 0;
        }

        public override string Scripts
        {
            get
            {
                // Blocks are appended after the base scripts in the order Entry, Exit, Change.
                // Blank or whitespace-only bodies add nothing.
                string scripts = base.Scripts;
                string sOnEntry;
                if (OnEntry.Trim().Length != 0)
                    sOnEntry = "\r\n\r\nSub " + Name +
                        "_Entry  {}\r\n" + OnEntry + "\r\nEndSub\r\n";
                else
                    sOnEntry = string.Empty;
                string sOnExit;
                if (OnExit.Trim().Length != 0)
                    sOnExit = "\r\n\r\nSub " + Name +
                        "_Exit   {}\r\n" + OnExit + "\r\nEndSub\r\n";
                else
                    sOnExit = string.Empty;
                string sOnChange;
                if (OnChange.Trim().Length != 0)
                    sOnChange = "\r\n\r\nSub " + Name +
                        "_Change {}\r\n" + OnChange + "\r\nEndSub\r\n";
                else
                    sOnChange = string.Empty;
                return scripts + sOnEntry + sOnExit + sOnChange;
            }
        }

        public override string Status
        {
            get
            {
                string msg = string.Empty;
                // Only a shown, enabled, required field that is not complete produces a message;
                // any other state returns an empty string.
                if (Visible && Enable && Require && !Valid)
                    msg = Parent.Parent.GetString(
                        "RequireEnter") + " " + Title;
                return msg;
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
                // Checked before Design runs, so an invalid value throws without changing the
                // field.
                switch (value)
                {
                    case 0:
                    case 1:
                        my_style = value;
                        break;
                    default:
                        throw new Exception("Invalid \"Style\" for " +
                            Type + "\"" + Name + "\"");
                }
                // Re-runs formatting because the template depends on the style.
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
                // The stored value keeps '_' for missing digits, but callers see spaces; for
                // example, a stored "123-45-____" reads as "123-45-    ".
                return my_text.Replace('_', ' ');
            }
            set
            {
                my_text = value;
                // Design replaces my_text with the formatted result, so the getter returns the
                // reformatted value, not the raw string that was assigned.
                Design();
            }
        }

        public bool Valid
        {
            get
            {
                bool state = false;
                // Complete only when the formatted text exists and no '_' placeholder is left,
                // that is, all nine digits were entered.
                if (my_text.Length > 0 && my_text.IndexOf('_') == -1)
                    state = true;
                return state;
            }
        }

        public override string Type
        {
            get
            {
                return "SSN";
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
            System.Text.UTF8Encoding utf8e = new System.Text.UTF8Encoding();
            // A single zero byte comes first; FileIn reads it and discards it. Everything after
            // must stay in the order FileIn reads it.
            ByteStream.PutByte(f, (byte)0);
            // The three scripts use Int32 byte-length prefixes, while Format and Text further down
            // use Int16 prefixes.
            byte[] buf = utf8e.GetBytes(OnEntry);
            int len = buf.Length;
            ByteStream.PutInt32(f, len);
            f.Write(buf, 0, len);
            buf = utf8e.GetBytes(OnExit);
            len = buf.Length;
            ByteStream.PutInt32(f, len);
            f.Write(buf, 0, len);
            buf = utf8e.GetBytes(OnChange);
            len = buf.Length;
            ByteStream.PutInt32(f, len);
            f.Write(buf, 0, len);
            ByteStream.PutInt16(f, (short)FixedLen);
            ByteStream.PutByte(f, (byte)Style);
            buf = utf8e.GetBytes(Format);
            len = buf.Length;
            ByteStream.PutInt16(f, (short)len);
            f.Write(buf, 0, len);
            // Writes the getter's value, so placeholders are stored as spaces; Process drops
            // spaces and '_' alike on reading, so the digits survive.
            buf = utf8e.GetBytes(Text);
            len = buf.Length;
            ByteStream.PutInt16(f, (short)len);
            f.Write(buf, 0, len);
        }

        public override void FileIn(FileStream f)
        {
            // Mirrors FileOut field for field. Style, Format and Text go through their setters, so
            // each one re-runs Design as it is read.
            base.FileIn(f);
            System.Text.UTF8Encoding utf8e = new System.Text.UTF8Encoding();
            ByteStream.GetByte(f);
            int len = ByteStream.GetInt32(f);
            byte[] buf = new byte[len];
            f.Read(buf, 0, len);
            OnEntry = utf8e.GetString(buf, 0, len);
            len = ByteStream.GetInt32(f);
            buf = new byte[len];
            f.Read(buf, 0, len);
            OnExit = utf8e.GetString(buf, 0, len);
            len = ByteStream.GetInt32(f);
            buf = new byte[len];
            f.Read(buf, 0, len);
            OnChange = utf8e.GetString(buf, 0, len);
            FixedLen = (int)ByteStream.GetInt16(f);
            Style = ByteStream.GetByte(f);
            len = ByteStream.GetInt16(f);
            buf = new byte[len];
            f.Read(buf, 0, len);
            Format = utf8e.GetString(buf, 0, len);
            len = ByteStream.GetInt16(f);
            buf = new byte[len];
            f.Read(buf, 0, len);
            Text = utf8e.GetString(buf, 0, len);
        }

        public override void DataOut(XmlElement e)
        {
            base.DataOut(e);
            // Only the value travels in XML; scripts and layout settings are not written here.
            e.SetAttribute("Text", Text);
        }

        public override void DataIn(XmlElement e)
        {
            base.DataIn(e);
            // A missing attribute leaves the current value unchanged rather than clearing it.
            if (e.HasAttribute("Text"))
                Text = e.GetAttribute("Text");
        }

        public override object PropGet(string n)
        {
            object o = null;
            // Names are trimmed and case-insensitive; names other than TEXT and VALID fall through
            // to the base class.
            switch (n.Trim().ToUpper())
            {
                case "TEXT":
                    o = Text;
                    break;
                case "VALID":
                    o = Valid;
                    break;
                default:
                    o = base.PropGet(n);
                    break;
            }
            return o;
        }

        public override bool PropSet(string n, object data)
        {
            bool state = false;
            string errmsg = "Property \"" + n.Trim() + "\"";
            switch (n.Trim().ToUpper())
            {
                case "TEXT":
                    // A null value is treated as an empty string, which clears the field.
                    if (data == null)
                        data = string.Empty;
                    if (data is string)
                    {
                        state = true;
                        string save = Text;
                        Text = (string)data;
                        // The comparison is between formatted values, so assigning "123456789" to
                        // a field showing "123-45-6789" counts as no change and runs no script.
                        if (Text != save)
                        {
                            object rc = Parent.Parent.DoScript(OnChange,
                                "Change for data " + Name);
                            // A change script that returns true vetoes the change: the old value
                            // is restored and the call reports false. Any other result marks the
                            // form dirty.
                            if (rc is bool && (bool)rc)
                            {
                                Text = save;
                                state = false;
                            }
                            else
                                Parent.Parent.Dirty = true;
                        }
                    }
                    else
                        throw new Exception(errmsg + " type mismatch");
                    break;
                case "VALID":
                    // VALID can only be used to clear the field. Null counts as false, and true
                    // throws because a valid value cannot be made up.
                    if (data == null)
                        data = false;
                    if (data is bool)
                    {
                        bool b = (bool)data;
                        if (b)
                            throw new Exception(
                                errmsg + " can only be set to false");
                        state = true;
                        string save = Text;
                        Text = string.Empty;
                        if (Text != save)
                        {
                            object rc = Parent.Parent.DoScript(OnChange,
                                "Change for data " + Name);
                            if (rc is bool && (bool)rc)
                            {
                                Text = save;
                                state = false;
                            }
                            else
                                Parent.Parent.Dirty = true;
                        }
                    }
                    else
                        throw new Exception(errmsg + " type mismatch");
                    break;
                default:
                    state = base.PropSet(n, data);
                    break;
            }
            return state;
        }

        public override void Import(object data)
        {
            base.Import(data);
            // The cast throws if the source is of another type. Style is copied before Format and
            // Text, so the template is settled by the time the text is reformatted.
            IFormsDataSSN o = (IFormsDataSSN)data;
            OnEntry = string.Copy(o.OnEntry);
            OnExit = string.Copy(o.OnExit);
            OnChange = string.Copy(o.OnChange);
            FixedLen = o.FixedLen;
            Style = o.Style;
            Format = string.Copy(o.Format);
            Text = string.Copy(o.Text);
        }

        public override void ToCanvas(Library.Canvas c)
        {
            string text = Text;
            if (text.Length > 0)
            {
                // font_size comes from the last Design, so the printed size matches the fitted
                // screen size.
                c.FontSize = font_size;
                if (FixedLen > 0)
                    FixLenCanvas(FixedLen, c, text);
                else
                {
                    int x = my_area.Left;
                    int y = my_area.Top;
                    c.CursorX = x;
                    c.CursorY = y;
                    c.PutText(text);
                }
            }
        }

        public override void Show(int rx, int ry, Graphics gview, bool mark)
        {
            // Draws nothing outside design mode, and inside it only the fixed-length guides of a
            // marked field.
            if (Parent.Parent.Design)
            {
                if (mark && FixedLen > 0)
                    FixLenShow(FixedLen, rx, ry, gview);
            }
        }

        public override void Paint(int rx, int ry, Graphics gview)
        {
            string text = Text;
            if (text.Length > 0)
            {
                Color color = Parent.Parent.ColorOfData;
                SolidBrush solidb = new SolidBrush(color);
                // Converts points to device pixels: 12 pt at ry = 96 gives 12 * 96 / 72 = 16
                // pixels.
                float newsize = font_size * ry / 72.00f;
                Font font = new Font(font_name, newsize, GraphicsUnit.Pixel);
                if (FixedLen > 0)
                    FixLenPaint(FixedLen, rx, ry, gview, font, solidb, text);
                else
                {
                    int x;
                    int y;
                    Rectangle r = Area;
                    // Area is in 1440 units per inch; at 96 dpi, a Left of 1440 maps to x = 96
                    // pixels.
                    x = r.Left * rx / 1440;
                    y = Area.Top * ry / 1440;
                    gview.DrawString(text, font, solidb, x, y);
                }
                font.Dispose();
                solidb.Dispose();
            }
        }

        public override bool InputOn(int rx, int ry, Control parent,
            int cx, int cy)
        {
            bool fail = false;
            // An entry script that returns true refuses entry and no TextBox is created. Clean
            // runs whether or not the script refused.
            object rc = Parent.Parent.DoScript(OnEntry, "Entry for data " + Name);
            Parent.Parent.Clean();
            if (rc is bool && (bool)rc)
                fail = true;
            else
            {
                InputTag i_tag = new InputTag();
                // Keeps the value from before editing so that InputOff can detect a change and
                // restore it after a veto.
                i_tag.UndoText = Text;
                i_tag.rx = rx;
                i_tag.ry = ry;
                // The box is moved up and left by 2 pixels and grown by 4 pixels each way, so its
                // frame sits around the field area.
                int f = 2;
                cx -= f;
                cy -= f;
                int f2 = f * 2;
                int c_dx, c_dy;
                Rectangle r = Area;
                c_dx = r.Width * rx / 1440 + f2;
                c_dy = Area.Height * ry / 1440 + f2;
                TextBox i;
                i = new TextBox();
                i.Name = "input";
                i.Tag = i_tag;
                i.Location = new Point(cx, cy);
                i.Size = new Size(c_dx, c_dy);
                i.AutoSize = false;
                i.Multiline = false;
                i.TabStop = false;
                i.WordWrap = false;
                // Fills the box before the TextChanged handler is attached, so the initial text is
                // not reprocessed as a keystroke.
                InputSetup(i, font_name, font_size, my_edit, my_caret);
                i.TextChanged += new EventHandler(InputChange);
                InputShow(parent, i);
            }
            return fail;
        }

        public override bool InputOff(Control input, bool cancel)
        {
            bool redo = false;
            TextBox c = (TextBox)input;
            InputTag i_tag = (InputTag)c.Tag;
            if (!cancel)
            {
                // Assigning the edit string reformats it through Design, and the formatted result
                // is compared with UndoText.
                Text = c.Text;
                if (Text != i_tag.UndoText)
                {
                    object rc = Parent.Parent.DoScript(OnChange,
                        "Change for data " + Name);
                    if (rc is bool && (bool)rc)
                    {
                        // A veto from the change script keeps the TextBox open with the old value
                        // restored; the caller learns this from the true return value.
                        redo = true;
                        Text = i_tag.UndoText;
                    }
                    else
                        Parent.Parent.Dirty = true;
                    Parent.Parent.Clean();
                }
            }
            if (!redo)
            {
                // Only fonts created by InputSetup are disposed. When LastFSize is still 0 the box
                // has its default font, which is left alone.
                Font oldfont = i_tag.LastFSize != 0 ? c.Font : null;
                InputHide(c);
                if (oldfont != null)
                    oldfont.Dispose();
                // The exit script runs only when the box actually closes, whether it was cancelled
                // or accepted.
                Parent.Parent.DoScript(OnExit, "Exit for data " + Name);
                Parent.Parent.Clean();
            }
            return redo;
        }

        protected override void Design()
        {
            string text = my_text;
            // A caret of -1 sends the caret to the end of the edit string, because no input
            // position matches it.
            int caretpos = -1;
            Process(text, caretpos, Area.Width, Area.Height,
                font_name, ref font_size, ref my_text, ref my_edit, ref my_caret);
        }

        /// <summary>
        /// Returns true when the text does not fit even at font_size_min; in that case fsize is
        /// left at the minimum. Design ignores the result, and InputChange uses it to reject the
        /// keystroke.
        /// </summary>
        private bool Process(string e_in, int c_in, int xmax, int ymax, string fname, ref int fsize,
            ref string text, ref string e_out, ref int c_out)
        {
            string digits = string.Empty;
            e_out = string.Empty;
            c_out = -1;
            for (int i = 0, n = e_in.Length; i < n; i++)
            {
                bool used = false;
                char ch = e_in[i];
                // Control characters become spaces. A space is kept only if it follows another
                // kept character that is not a space, so runs collapse and leading blanks are
                // dropped.
                if (ch <= ' ')
                {
                    ch = ' ';
                    if (e_out.Length > 0 && e_out[e_out.Length - 1] != ch)
                        used = true;
                }
                else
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
                            // Digits after the ninth are dropped, and so are '_' and letters.
                            // Other symbols such as '-' are kept in the edit string.
                            if (digits.Length < 9)
                            {
                                digits = digits.Insert(digits.Length, ch.ToString());
                                used = true;
                            }
                            break;
                        default:
                            if (!char.IsLetter(ch))
                                used = true;
                            break;
                    }
                if (used)
                {
                    // The caret lands before the first kept character at or after the input caret
                    // position; if no such character exists, it goes to the end.
                    if (c_out == -1 && c_in != -1 && c_in <= i)
                        c_out = e_out.Length;
                    e_out = e_out.Insert(e_out.Length, ch.ToString());
                }
            }
            if (c_out == -1)
                c_out = e_out.Length;
            if (digits.Length > 0)
            {
                if (my_style == 0)
                    text = "aaa-gg-ssss";
                else
                    text = my_format;
                // Missing digits become '_'. For example, "12345" pads to "12345____", which gives
                // "123", "45" and "____", and the default template yields "123-45-____".
                digits = digits.PadRight(9, '_');
                string g1 = digits.Substring(0, 3);
                string g2 = digits.Substring(3, 2);
                string g3 = digits.Substring(5, 4);
                text = text.Replace("aaa", g1);
                text = text.Replace("gg", g2);
                text = text.Replace("ssss", g3);
            }
            else
                text = string.Empty;
            // calculate the font size we need
            bool loop = false;
            Bitmap bitmap = new Bitmap(1, 1);
            Graphics graph = Graphics.FromImage(bitmap);
            fsize = Library.IFormsData.font_size_max;
            do
            {
                loop = false;
                // Converts points to 96-dpi pixels with 5% headroom, then measures both the edit
                // string and the formatted text; the wider and taller of the two must fit.
                float height = (float)fsize * 96 / 72;
                height = height * 1.05F;
                Font font = new Font(fname, height, GraphicsUnit.Pixel);
                Size size1 = graph.MeasureString(e_out, font,
                    0, StringFormat.GenericTypographic).ToSize();
                Size size2 = graph.MeasureString(text, font,
                    0, StringFormat.GenericTypographic).ToSize();
                // Pixels become 1440-per-inch units by multiplying by 15, the same units as xmax
                // and ymax from Area.
                int width = (int)(Math.Max(size1.Width, size2.Width)) * 1440 / 96;
                int height2 = (int)(Math.Max(size1.Height, size2.Height)) * 1440 / 96;
                if (width > xmax || height2 > ymax)
                    loop = true;
                font.Dispose();
                if (loop)
                {
                    // Stops at the minimum size with loop still true, so the caller learns that
                    // the text does not fit.
                    if (fsize == Library.IFormsData.font_size_min)
                        break;
                    fsize--;
                }
            }
            while (loop);
            graph.Dispose();
            bitmap.Dispose();
            return loop;
        }

        private void InputSetup(TextBox i, string fname, int fsize, string edit, int caret)
        {
            InputTag i_tag = (InputTag)i.Tag;
            // A new font is created only when the size changes, and the replaced one is disposed
            // if this method created it.
            if (i_tag.LastFSize != fsize)
            {
                Font oldfont = i_tag.LastFSize != 0 ? i.Font : null;
                i_tag.LastFSize = fsize;
                float height = (float)fsize * i_tag.ry / 72;
                i.Font = new Font(fname, height, GraphicsUnit.Pixel);
                if (oldfont != null)
                    oldfont.Dispose();
            }
            // LastEdit is set before i.Text is assigned. The TextChanged event this raises then
            // sees no difference, so InputChange does not recurse.
            i_tag.LastEdit = edit;
            i_tag.LastCaret = caret;
            i.Text = edit;
            i.Select(caret, 0);
        }

        private void InputChange(object sender, EventArgs e)
        {
            TextBox t = (TextBox)sender;
            InputTag i_tag = (InputTag)t.Tag;
            // Reacts only to edits by the user, not to the text that InputSetup has just written.
            if (i_tag.LastEdit != t.Text)
            {
                string o_text = t.Text;
                int o_c = t.SelectionStart;
                string o_fname = font_name;
                int o_fsize = Library.IFormsData.font_size_max;
                string out_text = string.Empty, out_text_e = string.Empty;
                int out_text_c = 0;
                // If the processed text cannot fit at any allowed size, the box goes back to the
                // last accepted edit, caret and font size, so that keystroke is undone.
                if (Process(o_text, o_c, Area.Width, Area.Height, o_fname, ref o_fsize,
                    ref out_text, ref out_text_e, ref out_text_c))
                    InputSetup(t, o_fname, i_tag.LastFSize, i_tag.LastEdit, i_tag.LastCaret);
                else
                    InputSetup(t, o_fname, o_fsize, out_text_e, out_text_c);
            }
        }

        /// <summary>
        /// Per-TextBox state stored in the control's Tag, shared by InputOn, InputSetup,
        /// InputChange and InputOff.
        /// </summary>
        protected class InputTag
        {
            public string UndoText;

            /// <summary>
            /// 0 means no font has been created for the box yet. The other fields record the last
            /// accepted edit state that InputChange falls back to.
            /// </summary>
            public int LastFSize;
            public string LastEdit;
            public int LastCaret;

            /// <summary>
            /// Device resolution captured at InputOn, used to size the box's font.
            /// </summary>
            public int rx, ry;

            public InputTag()
            {
                UndoText = string.Empty;

                LastFSize = 0;
                LastEdit = string.Empty;
                LastCaret = 0;

                rx = ry = 0;
            }
        }
    }
}
