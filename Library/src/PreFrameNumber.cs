// ============================================================================
// LibPresent.PreFrameNumber
// ------------------------------------------------------------------------
// Contains the data of a number input control. It has a name, variable name, 
// one line of text in form of templates and design-time and exe-time controls.
//
// Changes in version 2:        Changed from struct to class.
// ============================================================================

using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Text;                              // To discover byte count in injected text.

using Library;

namespace Library
{
    /// <summary>
    /// A decimal number input. my_value is the stored number, and Design formats it into my_text
    /// with NumberText using my_style and my_precision. InputOn edits that text in a right-aligned
    /// TextBox, and InputOff parses it back into my_value. Validate checks the value against Min
    /// and Max, which the host can replace through variables named after Variable.
    /// </summary>
    public class PreFrameNumber : PreFrame
    {
        // This class extends PreFrame, which should not be serialised. 
        // Therefore such serialisation is catered for in this class.
        public string Name;         // The name for the Name and Variable fields in the properties.
        /// <summary>
        /// Key for GetObject and SetObject; Validate also appends "Min" and "Max" to it to look up
        /// bounds.
        /// </summary>
        public string Variable;
        /// <summary>
        /// Saved with its alpha, but Paint uses only R, G and B, so painted text is opaque.
        /// </summary>
        public Color  TheColor;     // Colour of the text

        protected decimal my_value; // Current value
        /// <summary>
        /// Always derived from my_value by Design; nothing else writes it.
        /// </summary>
        protected string my_text;   // Text of each section
        protected string my_fname;  // Font name.
        protected int my_fsize;     // Font size in pixels.
        protected bool my_bold;     // Toggle bold.
        protected bool my_under;    // Toggle underline.
        protected bool my_italic;   // Toggle italics.
        /// <summary>
        /// Saved as one byte, along with the precision.
        /// </summary>
        protected int my_style;     // Numeric display is 0: decimal, 1: fixed, 2: exponential.
        protected int my_precision; // Decimal places
        /// <summary>
        /// The Min and Max setters keep my_min no greater than my_max.
        /// </summary>
        protected decimal my_min;   // Minimum value
        protected decimal my_max;   // Maximum value
        /// <summary>
        /// Non-null only between InputOn and InputOff.
        /// </summary>
        protected Control my_input; // Text input on if non nul.

        /// <summary>
        /// Min and Max both start at 0, so unless the host supplies bounds, Validate accepts only
        /// the value 0. my_text stays empty until Design first runs.
        /// </summary>
        public PreFrameNumber()
        {
            Name = String.Empty;
            Variable = String.Empty;
            TheColor = Color.Black;
            my_value = 0;
            my_style = 0;
            my_precision = 0;
            my_min = 0;
            my_max = 0;
            my_text = String.Empty;
            my_fname = "Microsoft Sans Serif";
            my_fsize = 10;
            my_bold = false;
            my_under = false;
            my_italic = false;
            my_input = null;
        }

        public override string Type
        {
            get { return("Number"); }
        }

        /// <summary>
        /// Format version written as the first byte of this class's data; FileIn rejects a higher
        /// stored version.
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
        /// Setting the value reformats the display text. The value is not among the fields FileOut
        /// writes.
        /// </summary>
        public decimal Value
        {
            get { return my_value; }
            set { my_value = value; Design(); }
        }
        
        /// <summary>
        /// The font setters also call Design, although the formatted text depends only on value,
        /// style and precision.
        /// </summary>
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
        /// Changing the style or precision reformats my_text at once.
        /// </summary>
        public int Style
        {
            get { return(my_style); }
            set { my_style = value; Design(); }
        }

        public int Precision
        {
            get { return(my_precision); }
            set { my_precision = value; Design(); }
        }

        /// <summary>
        /// Raising Min above Max drags Max up with it: with Min 0 and Max 10, setting Min to 20
        /// leaves both at 20. No Design call is made, since the display does not depend on the
        /// bounds.
        /// </summary>
        public decimal Min
        {
            get { return(my_min); }
            set
            {
                my_min = value;
                if (my_max < my_min) my_max = my_min;
            }
        }

        /// <summary>
        /// Lowering Max below Min drags Min down: with Min 5, setting Max to 3 leaves both at 3.
        /// </summary>
        public decimal Max
        {
            get { return(my_max); }
            set
            {
                my_max = value;
                if (my_min > my_max) my_min = my_max;
            }
        }

        /// <summary>
        /// Same layout as the edit control up to the italic flag, then style and precision as
        /// single bytes, then Min and Max as decimals. FileIn must read them in this order.
        /// </summary>
        public override void FileOut(FileStream f)
        {
            base.FileOut(f);

            UTF8Encoding code = new UTF8Encoding();     // To encode and decode the string.
            ByteStream.PutByte(f, (byte)Version);

            // Each string is a 16-bit UTF-8 byte count followed by the bytes themselves.
            byte[] buffer = code.GetBytes(Name);
            int count = buffer.Length;
            ByteStream.PutInt16(f, (short)count);
            f.Write(buffer, 0, count);

            buffer = code.GetBytes(Variable);
            count = buffer.Length;
            ByteStream.PutInt16(f, (short)count);
            f.Write(buffer, 0, count);

            ByteStream.PutInt32(f, TheColor.ToArgb());

            buffer = code.GetBytes(FontName);
            count = buffer.Length;
            ByteStream.PutInt16(f, (short)count);
            f.Write(buffer, 0, count);

            ByteStream.PutByte(f, (byte)FontSize);

            // Flags are written as 0xFF or 0; any nonzero byte reads back as true.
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

            ByteStream.PutByte(f, (byte)Style);
            ByteStream.PutByte(f, (byte)Precision);
            ByteStream.PutDecimal(f, Min);
            ByteStream.PutDecimal(f, Max);
        }

        /// <summary>
        /// Mirrors FileOut field for field after the base data. Assigning through the properties
        /// runs Design several times along the way.
        /// </summary>
        public override void FileIn(FileStream f)
        {
            base.FileIn(f);

            UTF8Encoding code = new UTF8Encoding();     // To encode and decode the string.
            byte[] buffer;
            int count;

            // A file from a newer format stops the load here with an exception.
            int version = ByteStream.GetByte(f);
            if (version > Version)
                throw new Exception("Library.PreFrameEdit.FileIn - Updated version required");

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

            // Style and precision read back from single bytes, so only 0 to 255 are kept.
            Style = ByteStream.GetByte(f);
            Precision = ByteStream.GetByte(f);
            // Min is set before Max so the clamping setters give back the stored pair. With a
            // current Max of 0 and a stored range of 5 to 10, Min = 5 first lifts Max to 5, then
            // Max = 10 restores the upper bound.
            Min = ByteStream.GetDecimal(f);
            Max = ByteStream.GetDecimal(f);
        }

        // Import
        // ------
        // Import the data from a donor object.

        public override void Import(object data)
        {
            // The ancestor copies its own data first. Only settings are copied here; the current
            // value is not.
            base.Import(data);      // Any additional action by ancestor method.

            // A donor that is not a PreFrameNumber fails this cast with InvalidCastException.
            PreFrameNumber your = (PreFrameNumber)data;
            Name = String.Copy(your.Name);
            Variable = String.Copy(your.Variable);
            TheColor = your.TheColor;
            FontName = String.Copy(your.FontName);
            FontSize = your.FontSize;
            IsBold = your.IsBold;
            IsUnder = your.IsUnder;
            IsItalic = your.IsItalic;
            Style = your.Style;
            Precision = your.Precision;
            Min = your.Min;
            Max = your.Max;
        }

        /// <summary>
        /// Converts the host value to decimal and reformats the display text. A null value, an
        /// empty Variable or a missing GetObject leaves the value unchanged.
        /// </summary>
        public override void DoEnter()
        {
            if (Variable.Length > 0 && Parent.Parent.GetObject != null)
            {
                object data = Parent.Parent.GetObject(Variable);
                if (data != null)
                {
                    my_value = MyConvert.ToDecimal(data);
                    Design();
                }
            }
        }

        // DoExit
        // ------
        // Called at exe-time whenever the user moves out of the control
        // to assign the data to a delivery variable or object.
        public override void DoExit()
        {
            if (Variable.Length > 0 && Parent.Parent.SetObject != null)
            {
                // Stores the value as a decimal, not as the display text.
                Parent.Parent.SetObject(Variable, my_value);
            }
        }

        // Methods ...                          ... Following a MouseDown.

        public override bool InputOn(int mx, int my, Control parent, Point p_pos, Size p_size)
        {
            // Two overlapping TextBoxes are refused; InputOff must run before the next InputOn.
            if (my_input != null) throw new Exception("PreFrameNumber.InputOn () - input already on");
            int left = my_area.X * p_size.Width / 1000;
            int top = my_area.Y * p_size.Height / 1000;
            int width = my_area.Width * p_size.Width / 1000;
            int height = my_area.Height * p_size.Height / 1000;
            // pitch is one line height, 1.2 times the font height: h = 15 gives 18.
            float h = Font_Size(p_size.Height, my_fsize);
            int pitch = (int)(h * 1.2f);
            
            // Offset by p_pos into the parent's coordinates and limited to one line. Inflating by
            // 2 matches the frame that Paint draws.
            Rectangle r = new Rectangle(p_pos.X + left, p_pos.Y + top, width, Math.Min(height, pitch));
            int len = 2;  r.Inflate(len, len);
            TextBox edit = new TextBox();   // Leave properties until last.
            edit.Name = "input";
            edit.Location = new Point(r.X, r.Y);
            edit.Size = new Size(r.Width, r.Height);
            // Right alignment matches Paint, which draws the number against the area's right edge.
            edit.TextAlign = HorizontalAlignment.Right;
            edit.AutoSize = false;
            edit.TabStop = false;
            edit.WordWrap = false;
            edit.ForeColor = TheColor;
            edit.Font = Make_Font(my_fname, h, Font_Style(my_bold, my_under, my_italic));
            // Editing starts from the formatted text, so the user sees the number as styled and
            // with its set precision.
            edit.Text = my_text;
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
        /// my_value is kept.
        /// </summary>
        public override bool InputOff(bool cancel)
        {
            if (my_input != null)
            {
                TextBox edit = (TextBox)my_input;
                if (!cancel)
                {
                    // The typed text is parsed and then reformatted by Design, so the displayed
                    // text becomes the canonical form of the parsed number, not what was typed.
                    my_value = TextForm.GetDecimal(edit.Text);
                    Design();
                }
                edit.Parent.Focus();                        // Move focus away.
                edit.Hide();
                edit.Parent.Controls.Remove(edit);          // Remove, preserving.
                edit.Dispose();
                my_input = null;
            }
            return (false);
        }

        // Validate
        // --------
        public override bool Validate()
        {
            // Bounds start from the stored Min and Max. With Variable "Age", non-null host values
            // for "AgeMin" and "AgeMax" each replace one bound on their own. Returns true when it
            // complained.
            bool complaint = false;
            decimal the_min = my_min;
            decimal the_max = my_max;
            if (Variable.Length > 0 && Parent.Parent.GetObject != null)
            {
                object data = Parent.Parent.GetObject(Variable + "Min");
                if (data != null)
                {
                    the_min = MyConvert.ToDecimal(data);
                }
                object data2 = Parent.Parent.GetObject(Variable + "Max");
                if (data2 != null)
                {
                    the_max = MyConvert.ToDecimal(data2);
                }
            }
            // Both bounds are inclusive, so a value equal to either passes. Host bounds are not
            // clamped like the setters, so if the host's minimum exceeds its maximum, every value
            // fails.
            if (my_value < the_min || my_value > the_max)
            {
                string name = Name;
                // The bounds are formatted with the value's own style and precision, filling $Min
                // and $Max in the "ErrInputNumber" message.
                string min = NumberText(the_min, my_style, my_precision);
                string max = NumberText(the_max, my_style, my_precision);
                string head = Parent.Parent.GetString("ErrHeading");
                string msg = Parent.Parent.GetString("ErrInputNumber");
                msg = msg.Replace("$Name", name);
                msg = msg.Replace("$Min", min);
                msg = msg.Replace("$Max", max);

                MyMessageBox.Show(Form.ActiveForm, msg, head, MessageBoxButtons.OK, 
                    MessageBoxIcon.Exclamation, 1.0f, Parent.Parent.GetElement()); // OK

                complaint = true;
            }
            return (complaint);
        }

        // Paint
        // -----
        // Paint the outer frame and all text.
        // Size is as for the form.
        public override bool Paint(Graphics g, Size p_size, int step)
        {
            // Draws the frame at the same place InputOn puts the TextBox, then the formatted text.
            // It always returns true.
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
            Font the_font = Make_Font(my_fname, h, Font_Style(my_bold, my_under, my_italic));
            Color c = Color.FromArgb((int)(this.TheColor.R), (int)(this.TheColor.G), (int)(this.TheColor.B));
            SolidBrush text_brush = new SolidBrush(c);
            // The text is measured so its right edge meets the area's right edge: with left 100,
            // width 200 and text 50 wide, drawing starts at x = 250.
            Size measure = Measure(g, the_font, my_text);
            Draw_Text(g, the_font, text_brush, my_text, left + width - measure.Width, top);
            text_brush.Dispose();
            the_font.Dispose();
            return (changed);
        }

        // Design
        // ------
        // Design the output, ready for exe time.
        protected override void Design()
        {
            // my_text depends only on my_value, my_style and my_precision.
            my_text = NumberText(my_value, my_style, my_precision);
        }

    }

}
