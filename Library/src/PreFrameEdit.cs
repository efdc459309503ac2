// ============================================================================
//  LibPresent.PreFrameEdit
// ----------------------------------------------------------------------------
//  Extends the PreFrame class to contain all attributes of an "edit" control.
//
//  Version 2 inherits PreFrame and is now a class rather than a struct.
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
    /// <summary>
    /// A single-line text input: my_text holds the value, and Design turns it into my_line for
    /// painting. At run time, DoEnter loads the text from the host's variable, InputOn lays a real
    /// TextBox over the area, InputOff copies the typed text back, and DoExit stores it in the
    /// variable. All area coordinates are in thousandths of the parent size.
    /// </summary>
    public class PreFrameEdit : PreFrame
    {
        // This class extends PreFrame, which should not be serialised. 
        // Therefore such serialisation is catered for in this class.
        public string Name;             // The name for the Name and Variable fields in the properties.
        /// <summary>
        /// Key passed to Parent.Parent.GetObject and SetObject in DoEnter and DoExit; an empty
        /// string turns that exchange off.
        /// </summary>
        public string Variable;
        /// <summary>
        /// Saved with its alpha, but Paint rebuilds the colour from R, G and B only, so painted
        /// text is always opaque.
        /// </summary>
        public Color  TheColor;         // Colour of the text
        /// <summary>
        /// Zero or less sets no MaxLength on the TextBox; it is saved as a 16-bit value.
        /// </summary>
        public int Length;              // Length to which the text will be limited - no input beyond that limit.
        /// <summary>
        /// Validate complains when this is set and the text is empty or only whitespace.
        /// </summary>
        public bool Required;           // Required if true.

        /// <summary>
        /// Not among the fields FileOut writes here; DoEnter, InputOff and the Text setter fill it.
        /// </summary>
        protected string my_text;       // Text of each section
        /// <summary>
        /// Rebuilt by Design; Paint draws only element 0, and only when the list is non-empty.
        /// </summary>
        protected ArrayList my_line;    // Lines of text for each template.
        protected string my_fname;      // Font name.
        protected int my_fsize;         // Font size in pixels.
        protected bool my_bold;         // Toggle bold.
        protected bool my_under;        // Toggle underline.
        protected bool my_italic;       // Toggle italics.
        /// <summary>
        /// Non-null only between InputOn and InputOff; InputOn throws if it is already set.
        /// </summary>
        protected Control my_input;     // Text input on (such as TextBox)

        /// <summary>
        /// my_line stays empty until some setter or DoEnter runs Design, so a fresh control paints
        /// only its frame.
        /// </summary>
        public PreFrameEdit()
        {
            Name = String.Empty;
            Variable = String.Empty;
            TheColor = Color.Black;
            Length = 0;
            Required = false;
            my_text = String.Empty;
            my_line = new ArrayList();
            my_fname = "Microsoft Sans Serif";
            my_fsize = 10;
            my_bold = false;
            my_under = false;
            my_italic = false;
            my_input = null;
        }

        public override string Type
        {
            get { return("Edit"); }
        }

        /// <summary>
        /// Format version of this class's data, written as the first byte after the base data;
        /// FileIn rejects any stored version above it.
        /// </summary>
        public int Version
        {
            get { return (0); }
        }

        public override int Mode
        {
            get { return (2); }
        }

        /// <summary>
        /// Each setter here and below calls Design, so my_line follows every change; setting
        /// several properties in a row rebuilds it once per property.
        /// </summary>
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

        /// <summary>
        /// Writes after the base data in a fixed order that FileIn must mirror: version, Name,
        /// Variable, colour, font name, size, three style flags, Length, Required. Each string is a
        /// 16-bit byte count followed by its UTF-8 bytes.
        /// </summary>
        public override void FileOut(FileStream f)
        {
            base.FileOut(f);

            UTF8Encoding code = new UTF8Encoding();     // To encode and decode the string.
            ByteStream.PutByte(f, (byte)Version);

            // The prefix counts bytes, not characters: "é" is one character but two UTF-8 bytes,
            // so the reader knows how large a buffer to read.
            byte[] buffer = code.GetBytes(Name);
            int count = buffer.Length;
            ByteStream.PutInt16(f, (short)count);
            f.Write(buffer, 0, count);

            buffer = code.GetBytes(Variable);
            count = buffer.Length;
            ByteStream.PutInt16(f, (short)count);
            f.Write(buffer, 0, count);

            // ToArgb packs alpha, red, green and blue into one int, which FileIn unpacks with
            // Color.FromArgb.
            ByteStream.PutInt32(f, TheColor.ToArgb());

            buffer = code.GetBytes(FontName);
            count = buffer.Length;
            ByteStream.PutInt16(f, (short)count);
            f.Write(buffer, 0, count);

            // Stored in one byte, so only sizes 0 to 255 survive a save and load.
            ByteStream.PutByte(f, (byte)FontSize);

            // Flags are written as 0xFF or 0; FileIn treats any nonzero byte as true.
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

            ByteStream.PutInt16(f, (short)Length);

            if (Required)
                ByteStream.PutByte(f, (byte)0xff);
            else
                ByteStream.PutByte(f, 0);
        }

        /// <summary>
        /// Reads fields in exactly the order FileOut wrote them, after the base class has read its
        /// own data. Assigning through the properties runs Design after each one.
        /// </summary>
        public override void FileIn(FileStream f)
        {
            base.FileIn(f);

            UTF8Encoding code = new UTF8Encoding();     // To encode and decode the string.
            byte[] buffer;
            int count;

            // Files from this version or older are accepted; a higher stored version throws before
            // any field is read.
            int version = ByteStream.GetByte(f);
            if (version > Version)
                throw new Exception("Library.PreFrameEdit.FileIn - Updated version required");

            // The 16-bit count sizes the buffer, and the bytes are decoded back into a string with
            // the same UTF-8 encoding.
            count = ByteStream.GetInt16(f);
            buffer = new byte[count];
            f.Read(buffer, 0, count);
            Name = code.GetString(buffer, 0, count);

            count = ByteStream.GetInt16(f);
            buffer = new byte[count];
            f.Read(buffer, 0, count);
            Variable = code.GetString(buffer, 0, count);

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

            Length = ByteStream.GetInt16(f);

            if (ByteStream.GetByte(f) == 0)
                Required = false;
            else
                Required = true;
        }

        // Import
        // ------
        // Import the data from a donor object.

        public override void Import(object data)
        {
            // The ancestor copies its own data first; this method then copies only the edit
            // settings. The current text is not copied.
            base.Import(data);      // Any additional action by ancestor method.

            // A donor of any other type fails this cast with InvalidCastException.
            PreFrameEdit your = (PreFrameEdit)data;
            // String.Copy gives this object its own string instances, not ones shared with the
            // donor.
            Name = String.Copy(your.Name);
            Variable = String.Copy(your.Variable);
            TheColor = your.TheColor;
            FontName = String.Copy(your.FontName);
            FontSize = your.FontSize;
            IsBold = your.IsBold;
            IsUnder = your.IsUnder;
            IsItalic = your.IsItalic;
            Length = your.Length;
            Required = your.Required;
        }

        /// <summary>
        /// Runs only when Variable is set and the host supplies GetObject. A null value leaves the
        /// current text as it is; otherwise the value is converted to a string and Design rebuilds
        /// the lines.
        /// </summary>
        public override void DoEnter()
        {
            if (Variable.Length > 0 && Parent.Parent.GetObject != null)
            {
                object data = Parent.Parent.GetObject(Variable);
                if (data != null)
                {
                    my_text = MyConvert.ToString(data);
                    Design();
                }
            }
        }

        /// <summary>
        /// Stores the text under the same key that DoEnter read, always as a string.
        /// </summary>
        public override void DoExit()
        {
            if (Variable.Length > 0 && Parent.Parent.SetObject != null)
            {
                Parent.Parent.SetObject(Variable, my_text);
            }
        }

        // Methods ...                          ... Following a MouseDown.

        public override bool InputOn(int mx, int my, Control parent, Point p_pos, Size p_size)
        {
            // Guards against two overlapping TextBoxes; InputOff must run before the next InputOn.
            if (my_input != null) throw new Exception("PreFrameEdit.InputOn () - input already on");
            // Scaling from thousandths: with my_area.X = 250 and a parent 800 wide, left = 250 *
            // 800 / 1000 = 200; integer division truncates.
            int left = my_area.X * p_size.Width / 1000;
            int top = my_area.Y * p_size.Height / 1000;
            int width = my_area.Width * p_size.Width / 1000;
            int height = my_area.Height * p_size.Height / 1000;
            // pitch is one line height, 1.2 times the font height; for h = 15 it is 18.
            float h = Font_Size(p_size.Height, my_fsize);
            int pitch = (int)(h * 1.2f);
            
            // Offset by p_pos into the parent control's coordinates and capped at one line pitch,
            // so a tall area still gets a single-line box. Inflating by 2 grows it 4 pixels each
            // way, matching the frame that Paint draws.
            Rectangle r = new Rectangle(p_pos.X + left, p_pos.Y + top, width, Math.Min(height, pitch));
            int len = 2;  r.Inflate(len, len);
            TextBox edit = new TextBox();   // Leave properties until last.
            edit.Name = "input";
            edit.Location = new Point(r.X, r.Y);
            edit.Size = new Size(r.Width, r.Height);
            // Without this, the TextBox would size its height from the font and ignore the
            // computed rectangle.
            edit.AutoSize = false;
            edit.TabStop = false;
            edit.WordWrap = false;
            if (Length > 0) edit.MaxLength = Length;
            edit.ForeColor = TheColor;
            // This Font belongs to the TextBox until InputOff disposes both of them.
            edit.Font = Make_Font(my_fname, h, Font_Style(my_bold, my_under, my_italic));
            edit.Text = my_text;
            // Selecting everything means the first keystroke replaces the old text.
            edit.Select(0, my_text.Length);       // Select all text.
            parent.Controls.Add(edit);
            edit.BringToFront();
            edit.Show();
            edit.Focus();

            my_input = edit;
            return (false);     // False means no additional info required.
        }

        /// <summary>
        /// Does nothing when no input is open. With cancel set, the typed text is dropped and
        /// my_text keeps its old value. Always returns false.
        /// </summary>
        public override bool InputOff(bool cancel)
        {
            if (my_input != null)
            {
                TextBox edit = (TextBox)my_input;
                if (!cancel)
                {
                    my_text = edit.Text;
                    Design();
                }
                // Focus leaves the TextBox before it is hidden and removed from its parent.
                edit.Parent.Focus();                        // Move focus away.
                edit.Hide();
                edit.Parent.Controls.Remove(edit);          // Remove, preserving.
                // The font reference is taken before Dispose so it can still be released
                // afterwards.
                Font font = edit.Font;
                edit.Dispose();
                font.Dispose();
                // Clearing this lets the next InputOn proceed.
                my_input = null;
            }
            return (false);
        }

        // Validate
        // --------
        public override bool Validate()
        {
            // Returns true when it complained. Text of only spaces counts as empty, since "
            // ".Trim() has length 0. The message comes from the host's "ErrInputEdit" string with
            // $Name replaced by Name.
            bool complaint = false;
            if (Required && my_text.Trim().Length == 0)
            {
                string name = Name;
                string head = Parent.Parent.GetString("ErrHeading");
                string msg = Parent.Parent.GetString("ErrInputEdit");
                msg = msg.Replace("$Name", name);

                MyMessageBox.Show(Form.ActiveForm, msg, head, MessageBoxButtons.OK, 
                    MessageBoxIcon.Exclamation, 1.0f, Parent.Parent.GetElement()); // OK

                complaint = true;
            }
            return (complaint);
        }

        // Paint
        // -----
        // Test output.
        // Size is as for the form.
        public override bool Paint(Graphics g, Size p_size, int step)
        {
            // Uses the same geometry as InputOn, but relative to the Graphics origin rather than
            // p_pos, so the frame lies where the TextBox will appear. It always returns true.
            bool changed = true;
            int left = my_area.X * p_size.Width / 1000;
            int top = my_area.Y * p_size.Height / 1000;
            int width = my_area.Width * p_size.Width / 1000;
            int height = my_area.Height * p_size.Height / 1000;
            float h = Font_Size(p_size.Height, my_fsize);
            int pitch = (int)(h * 1.2f);

            Rectangle r = new Rectangle(left, top, width, Math.Min(height, pitch));
            int len = 2;  r.Inflate(len, len);
            Draw_Input(g, r);
            if (my_line.Count > 0)
            {   // Assert: There is exactly one line in my_line ...
                Font the_font = Make_Font(my_fname, h, Font_Style(my_bold, my_under, my_italic));
                Color c = Color.FromArgb((int)(this.TheColor.R), (int)(this.TheColor.G), (int)(this.TheColor.B));
                SolidBrush text_brush = new SolidBrush(c);
                // Only the first formed line is drawn, at the area's top-left corner.
                Draw_Text(g, the_font, text_brush, ((LineItem)(my_line[0])).the_text, left, top);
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
            // Rebuilds my_line from my_text with the current font settings through Text_Form; no
            // substitution is applied to the text here.
            my_line = Text_Form(work, false, false, 0, my_fname, my_fsize, my_bold, my_under, my_italic);
        }
    }
}
