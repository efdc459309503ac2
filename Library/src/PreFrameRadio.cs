// ============================================================================
// LibPresent.PreFrameRadio
// ------------------------------------------------------------------------
// Contains the data of a radio input control. It has a name, variable name, 
// multiple lines of text in form of templates, design-time control, exe-time 
// control and mouse input. The control does not depend upon keyboard focus, 
// therefore no focus requests (TabStop = false always). It is like an OptionBox 
// VBasic control. The value of the Form variable must be an integer relating to 
// the zero based index of the lines. Definitely not like the Forms VBasic array 
// of radio buttons on one form. The v2 is a class now (v1 was a struct) so it 
// can play ball with the PreFrameMemo.TieList (System.Array.IndexOf () 
// requirement).
//
// Changes in version 2:         Removed opentype fonts.
//                               Changed from struct to class.
// ============================================================================

using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Text;                              // To discover byte count in injected text.

using Library;

namespace Library
{
    public class PreFrameRadio : PreFrame
    {
        // This class extends PreFrame, which should not be serialised. 
        // Therefore such serialisation is catered for in this class.
        public string Name;             // The name for the Name and Variable fields in the properties.
        public string Variable;
        public int    Storage;          // Storage type: 0 is integer, 1 is string.
        public Color  TheColor;         // Colour of the text
        
        protected string my_text;       // Text of each section
        protected ArrayList my_line;    // Lines of text for each template.
        protected string my_fname;      // Font name.
        protected int my_fsize;         // Font size in pixels.
        protected bool my_bold;         // Toggle bold.
        protected bool my_under;        // Toggle underline.
        protected bool my_italic;       // Toggle italics.
        protected int  my_value;        // Currently selected line. -1 for none

        public PreFrameRadio()
        {
            Name = String.Empty;
            Variable = String.Empty;
            Storage = 0;
            TheColor = Color.Black;
            my_text = String.Empty;
            my_line = new ArrayList();
            my_fname = "Microsoft Sans Serif";
            my_fsize = 10;
            my_bold = false;
            my_under = false;
            my_italic = false;
            my_value = -1;
        }

        public override string Type
        {
            get { return("Radio"); }
        }

        public int Version
        {
            get { return (0); }
        }

        public override int Mode
        {
            get { return (1); }
        }

        public string Text
        {
            get { return (my_text); }
            set { my_text = value; Design(); }
        }

        public string FontName
        {
            get { return (my_fname); }
            set { my_fname = value; Design(); }
        }

        public int FontSize
        {
            get { return (my_fsize); }
            set { my_fsize = value; Design(); }
        }

        public bool IsBold
        {
            get { return (my_bold); }
            set { my_bold = value; Design(); }
        }

        public bool IsUnder
        {
            get { return (my_under); }
            set { my_under = value; Design(); }
        }

        public bool IsItalic
        {
            get { return (my_italic); }
            set { my_italic = value; Design(); }
        }

        public override void FileOut(FileStream f)
        {
            base.FileOut(f);

            UTF8Encoding code = new UTF8Encoding();     // To encode and decode the string.
            ByteStream.PutByte(f, (byte)Version);

            byte[] buffer = code.GetBytes(Name);
            int count = buffer.Length;
            ByteStream.PutInt16(f, (short)count);
            f.Write(buffer, 0, count);

            buffer = code.GetBytes(Variable);
            count = buffer.Length;
            ByteStream.PutInt16(f, (short)count);
            f.Write(buffer, 0, count);

            ByteStream.PutByte(f, (byte) Storage);

            buffer = code.GetBytes(Text);
            count = buffer.Length;
            ByteStream.PutInt16(f, (short)count);
            f.Write(buffer, 0, count);

            ByteStream.PutInt32(f, TheColor.ToArgb());

            buffer = code.GetBytes(FontName);
            count = buffer.Length;
            ByteStream.PutInt16(f, (short)count);
            f.Write(buffer, 0, count);

            ByteStream.PutByte(f, (byte)FontSize);

            if (IsBold)
                ByteStream.PutByte(f, (byte)0xff);
            else
                ByteStream.PutByte(f, 0); 

            if (IsUnder)
                ByteStream.PutByte(f, (byte)0xff);
            else
                ByteStream.PutByte(f, 0);

            if (IsItalic)
                ByteStream.PutByte(f, (byte)0xff);
            else
                ByteStream.PutByte(f, 0);
        }

        public override void FileIn(FileStream f)
        {
            base.FileIn(f);

            UTF8Encoding code = new UTF8Encoding();     // To encode and decode the string.
            byte[] buffer;
            int count;

            int version = ByteStream.GetByte(f);
            if (version > Version)
                throw new Exception("Library.PreFrameRadio.FileIn - Updated version required");

            count = ByteStream.GetInt16(f);
            buffer = new byte[count];
            f.Read(buffer, 0, count);
            Name = code.GetString(buffer, 0, count);

            count = ByteStream.GetInt16(f);
            buffer = new byte[count];
            f.Read(buffer, 0, count);
            Variable = code.GetString(buffer, 0, count);

            Storage = (int)Math.Min(1, Math.Max(0, (int)ByteStream.GetByte(f)));

            count = ByteStream.GetInt16(f);
            buffer = new byte[count];
            f.Read(buffer, 0, count);
            Text = code.GetString(buffer, 0, count);

            TheColor = Color.FromArgb(ByteStream.GetInt32(f));

            count = ByteStream.GetInt16(f);
            buffer = new byte[count];
            f.Read(buffer, 0, count);
            FontName = code.GetString(buffer, 0, count);

            FontSize = ByteStream.GetByte(f);

            if (ByteStream.GetByte(f) == 0)
                IsBold = false;
            else
                IsBold = true;

            if (ByteStream.GetByte(f) == 0)
                IsUnder = false;
            else
                IsUnder = true;

            if (ByteStream.GetByte(f) == 0)
                IsItalic = false;
            else
                IsItalic = true;
        }

        // Import
        // ------
        // Import the data from a donor object.

        public override void Import(object data)
        {
            base.Import(data);      // Any additional action by ancestor method.

            PreFrameRadio your = (PreFrameRadio)data;
            Name = String.Copy(your.Name);
            Variable = String.Copy(your.Variable);
            Storage = your.Storage;
            Text = String.Copy(your.Text);
            TheColor = your.TheColor;
            FontName = String.Copy(your.FontName);
            FontSize = your.FontSize;
            IsBold = your.IsBold;
            IsUnder = your.IsUnder;
            IsItalic = your.IsItalic;
        }

        public override void DoEnter()
        {
            Design();
            if (Variable.Length > 0 && Parent.Parent.GetObject != null)
            {
                object data = Parent.Parent.GetObject(Variable);
                if (data != null)
                {
                    int v = -1;
                    if (Storage == 0)
                    {   // Numeric integer value.
                        v = MyConvert.ToInt32(data);
                        if (v < 0) v = -1;
                        if (v > my_line.Count - 1) v = -1;
                    }
                    else
                    {   // String value
                        string s = MyConvert.ToString(data);
                        int n = my_line.Count;
                        for (int i = 0; i < n; i++)
                        {
                            if (String.Compare(((LineItem)(my_line[i])).the_text, s, true) == 0)
                            {
                                v = i;
                                break;
                            }
                        }
                    }
                    my_value = v;
                }
            }
        }

        public override void DoExit()
        {
            if (Variable.Length > 0 && Parent.Parent.SetObject != null)
            {
                if (Storage == 0)
                {
                    Parent.Parent.SetObject(Variable, my_value);
                }
                else
                {
                    string s = String.Empty;
                    if (my_value != -1)
                    {
                        s = ((LineItem)(my_line[my_value])).the_text;
                    }
                    Parent.Parent.SetObject(Variable, s);
                }
            }
        }

        // MouseDown
        // ---------
        // Detect its intrusion into the button (if any).
        // This version ignores the location of the parent - the location of the current mouse 
        // position is sufficient here because the parent is a screen area, captured by rectangle.
        public override bool MouseDown(int mx, int my, Control parent, Point p_pos, Size p_size)
        {
            bool changed = false;
            if (my_line.Count > 0)
            {
                int left = my_area.X * p_size.Width / 1000;
                int top = my_area.Y * p_size.Height / 1000;
                int width = my_area.Width * p_size.Width / 1000;
                int height = my_area.Height * p_size.Height / 1000;
                float h = Font_Size(p_size.Height, my_fsize);
                int pitch = (int)(h * 1.2f);

                int wanted = (my - top) / pitch;                // Line within Rect
                if (wanted >= 0 && wanted < my_line.Count)
                {
                    if (my_value != wanted)
                    {
                        Font the_font = Make_Font(my_fname, h, Font_Style(my_bold, my_under, my_italic));
                        Bitmap bm = new Bitmap(1, 1);
                        Graphics gbm = Graphics.FromImage(bm);
                        int dx = mx - left;
                        Size measure = Measure(gbm, the_font, ((LineItem)(my_line[wanted])).the_text);
                        if (dx < measure.Width)
                        {
                            my_value = wanted;
                            changed = true;
                        }
                        gbm.Dispose();
                        bm.Dispose();
                        the_font.Dispose();
                    }
                }
            }
            return (changed);
        }

        // Validate
        // --------
        public override bool Validate()
        {
            bool complaint = false;
            if (my_value == -1)
            {   // Nothing selected.
                string name = Name;
                string head = Parent.Parent.GetString("ErrHeading");
                string msg = Parent.Parent.GetString("ErrInputRadio");
                msg = msg.Replace("$Name", name);

                MyMessageBox.Show(Form.ActiveForm, msg, head, MessageBoxButtons.OK, 
                    MessageBoxIcon.Exclamation, 1.0f, Parent.Parent.GetElement()); // OK

                complaint = true;
            }
            return (complaint);
        }

        // Paint
        // -----
        // Paint the outer frame and all lines except the selected one.
        // Also paint the selected one.
        // The size must be valid eg nonzero.
        public override bool Paint(Graphics g, Size p_size, int step)
        {
            bool changed = true;
            if (my_line.Count > 0)
            {
                int left = my_area.X * p_size.Width / 1000;
                int top = my_area.Y * p_size.Height / 1000;
                int width = my_area.Width * p_size.Width / 1000;
                int height = my_area.Height * p_size.Height / 1000;

                float h = Font_Size(p_size.Height, my_fsize);
                int pitch = (int)(h * 1.2f);
                Font the_font = Make_Font(my_fname, h, Font_Style(my_bold, my_under, my_italic));

                Color c = Color.FromArgb((int)(this.TheColor.R), (int)(this.TheColor.G), (int)(this.TheColor.B));
                SolidBrush text_brush = new SolidBrush(c);
                int n = my_line.Count;
                for (int k = 0; k < n; k++)
                {
                    Rectangle r = new Rectangle(left + (int)(pitch * .2f), top + (int)(pitch * .2f), 
                        (int)(pitch * 0.6f), (int)(pitch * 0.6f));
                    g.FillEllipse(Brushes.White, r);
                    g.DrawArc(Pens.DarkGray, r, 135.0f, 180.0f);      // Inner border.

                    r.Inflate(-1, -1);
                    g.DrawArc(Pens.Black, r, 135.0f, 180.0f);         // Outer border.

                    g.DrawArc(Pens.LightGray, r, 315.0f, 180.0f);      // Shadow.

                    if (my_value == k)
                    {
                        g.FillEllipse(Brushes.Black, r.X + (int)(r.Width * .3f), 
                            r.Y + (int)(r.Height * .3f), 
                            (int)(r.Width * .5f), (int)(r.Height * .5f)); 
                    }
                    Draw_Text(g, the_font, text_brush, ((LineItem)(my_line[k])).the_text, left, top);
                    top += pitch;
                }
                text_brush.Dispose();
                the_font.Dispose();
            }
            return (changed);
        }

        // Design
        // ------
        // Design the output, ready for exe time.
        protected override void Design()
        {
            string work = my_text;                      // Text, which may contain substitutions.
            if (Parent.Parent.Substitute != null)
            {                                           // Text of each label.
                work = Parent.Parent.Substitute(work);
            }
            my_line = Text_Form(work, false, false, 4, my_fname, my_fsize, 
                my_bold, my_under, my_italic);
        }
    }
}
