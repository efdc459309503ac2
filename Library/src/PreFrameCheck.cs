/*
 * Implements a check-box frame: a boolean value with a label, where the label text and font
 * settings are re-laid into my_line by Design each time one of the matching properties is set.
 * DoEnter lays out the label and loads the value from the variable named by Variable through
 * Parent.Parent.GetObject. MouseDown flips the value on a click over the first laid-out line, and
 * Paint draws the box, the tick and that line. DoExit writes the value back through SetObject.
 * FileOut and FileIn store the settings in one fixed order after the base data, and the boolean
 * itself is not part of that record.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using Library;

namespace Library
{
  // The check-box frame mode
  //

  public class PreFrameCheck : PreFrame
  {
    //-----------
    // Input

    public string          Name;
    public string          Variable;
    public Color           TheColor;


    /// <summary>
    /// Backing fields for the properties below; my_line holds the LineItem entries built by Design,
    /// and only its first entry is drawn or hit-tested.
    /// </summary>
    protected string               my_text;
    protected ArrayList            my_line;
    protected string               my_fname;
    protected int                  my_fsize;
    protected bool                 my_bold;
    protected bool                 my_under;
    protected bool                 my_italic;
    /// <summary>
    /// The current checked state; it is loaded from the bound variable in DoEnter and changed only
    /// by MouseDown.
    /// </summary>
    protected bool                 my_value;

    //------------
    // Constructor

    public PreFrameCheck()
      : base()
    {
      // The constructor assigns the backing fields directly rather than through the properties, so
      // Design, which reads Parent.Parent, does not run before the frame has a parent.
      Name          = string.Empty;
      Variable      = string.Empty;
      TheColor      = Color.Black;
      my_text       = string.Empty;
      my_line       = new ArrayList();
      my_fname      = "Microsoft Sans Serif";
      my_fsize      = 10;
      my_bold       = false;
      my_under      = false;
      my_italic     = false;
      my_value      = false;
    }

    //----------
    // IO

    public    override string  Type { get { return "Check"; } }

    /// <summary>
    /// Written as the first byte of this class's record; FileIn refuses a record whose version byte
    /// is higher.
    /// </summary>
    public    int     Version { get { return 0; } }

    public    override int     Mode    { get { return(1); } }

    //-----------

    public string Text
    {
      get { return my_text; }
      // This setter and the five below all re-run Design, so the label layout follows every
      // change; because Design reads Parent.Parent, these setters need the parent chain to be in
      // place.
      set { my_text = value; Design(); }
    }

    public string FontName
    {
      get { return my_fname; }
      set { my_fname = value; Design(); }
    }

    public int FontSize
    {
      get { return my_fsize; }
      set { my_fsize = value; Design(); }
    }

    public bool IsBold
    {
      get { return my_bold; }
      set { my_bold = value; Design(); }
    }

    public bool IsUnder
    {
      get { return my_under; }
      set { my_under = value; Design(); }
    }

    public bool IsItalic
    {
      get { return my_italic; }
      set { my_italic = value; Design(); }
    }

    /// <summary>
    /// Record layout after the base data: version byte; Name, Variable and Text, each as a 16-bit
    /// byte count plus UTF-8 bytes; the color as a 32-bit ARGB value; the font name in the same
    /// string form; the font size as one byte; then bold, underline and italic as 255 or 0. FileIn
    /// must read the fields in exactly this order.
    /// </summary>
    public    override void FileOut(FileStream f)
    {
      base.FileOut(f);

      UTF8Encoding      utf = new UTF8Encoding();

      ByteStream.PutByte(f,(byte)Version);

      byte[] name = utf.GetBytes(Name);
      int n       = name.Length;
      ByteStream.PutInt16(f,(short)n);
      f.Write(name,0,n);

      byte[] var  = utf.GetBytes(Variable);
      int v       = var.Length;
      ByteStream.PutInt16(f,(short)v);
      f.Write(var,0,v);

      // Text returns the raw text, so any substitution applied by Design is not stored.
      byte[] txt  = utf.GetBytes(Text);
      int t       = txt.Length;
      ByteStream.PutInt16(f,(short)t);
      f.Write(txt,0,t);

      ByteStream.PutInt32(f,TheColor.ToArgb());

      byte[] fname= utf.GetBytes(FontName);
      int fn      = fname.Length;
      ByteStream.PutInt16(f,(short)fn);
      f.Write(fname,0,fn);

      // One byte holds only 0 to 255, so a size of 300 would be stored as 44.
      ByteStream.PutByte(f,(byte)FontSize);
      if (IsBold)
        ByteStream.PutByte(f,(byte)255);
      else
        ByteStream.PutByte(f,(byte)0);
      if (IsUnder)
        ByteStream.PutByte(f,(byte)255);
      else
        ByteStream.PutByte(f,(byte)0);
      if (IsItalic)
        ByteStream.PutByte(f,(byte)255);
      else
        ByteStream.PutByte(f,(byte)0);
    }

    public    override void FileIn(FileStream f)
    {
      base.FileIn(f);

      UTF8Encoding utf = new UTF8Encoding();

      int v = ByteStream.GetByte(f);
      // A newer record may hold fields this class cannot read, so reading stops here instead of
      // misreading them.
      if (v > Version)
        throw(new Exception("Library.PreFrameCheck.FileIn - Updated version required"));
      int n                 = ByteStream.GetInt16(f);
      byte[] name           = new byte[n];
      f.Read(name,0,n);
      Name                  = utf.GetString(name,0,n);

      n                     = ByteStream.GetInt16(f);
      byte[] var            = new byte[n];
      f.Read(var,0,n);
      Variable              = utf.GetString(var,0,n);

      n                     = ByteStream.GetInt16(f);
      byte[] txt            = new byte[n];
      f.Read(txt,0,n);
      // Text, FontName, FontSize and the three flags are assigned through their properties, so
      // Design runs after each one and the final layout uses the last values read.
      Text                  = utf.GetString(txt,0,n);

      TheColor              = Color.FromArgb(ByteStream.GetInt32(f));

      n                     = ByteStream.GetInt16(f);
      byte[] fname          = new byte[n];
      f.Read(fname,0,n);
      FontName              = utf.GetString(fname,0,n);
      FontSize              = ByteStream.GetByte(f);
      // Any nonzero byte reads as true, which accepts the 255 that FileOut writes.
      if (ByteStream.GetByte(f) == 0)
        IsBold              = false;
      else
        IsBold              = true;
      if (ByteStream.GetByte(f) == 0)
        IsUnder             = false;
      else
        IsUnder             = true;
      if (ByteStream.GetByte(f) == 0)
        IsItalic            = false;
      else
        IsItalic            = true;
    }

    public    override void  Import(object data)
    {
      base.Import(data);
      // The cast throws InvalidCastException if data is not a PreFrameCheck. The checked state is
      // not copied.
      PreFrameCheck src = (PreFrameCheck)data;
      Name              = string.Copy(src.Name);
      Variable          = string.Copy(src.Variable);
      Text              = string.Copy(src.Text);
      TheColor          = src.TheColor;
      FontName          = string.Copy(src.FontName);
      FontSize          = src.FontSize;
      IsBold            = src.IsBold;
      IsUnder           = src.IsUnder;
      IsItalic          = src.IsItalic;
    }

    public    override void DoEnter()
    {
      // Design runs first so the label picks up the current Substitute results before the frame is
      // shown.
      Design();

      // Read variable

      if (Variable.Length > 0 && Parent.Parent.GetObject != null)
      {
        object val    = Parent.Parent.GetObject(Variable);
        // A null result leaves the previous value in place, which starts as false.
        if (val != null)
          my_value    = MyConvert.ToBoolean(val);
      }
    }

    public    override void DoExit()
    {
      // Save result

      if (Variable.Length > 0 && Parent.Parent.SetObject != null)
        Parent.Parent.SetObject(Variable,my_value);
    }

    public    override bool MouseDown(int mx,int my,Control parent,Point p_pos,Size p_size)
    {
      bool rt     = false;
      if (my_line.Count > 0)
      {
        // my_area is in thousandths of the parent size; for example, X = 250 on an 800-pixel-wide
        // parent gives x = 200.
        int x             = my_area.X     * p_size.Width  / 1000;
        int y             = my_area.Y     * p_size.Height / 1000;
        int w             = my_area.Width * p_size.Width  / 1000;
        int h             = my_area.Height* p_size.Height / 1000;

        float f_size      = Font_Size(p_size.Height,my_fsize);
        // The line pitch is 1.2 times the font size, so a 20-pixel font gives 24-pixel lines;
        // dividing the click's vertical offset by the pitch picks the line.
        int line_d        = (int)(1.0f*f_size*1.2f);
        int line          = (my - y) / line_d;

        // Hit input box?

        if (line == 0)
        {
          // Only the first line is clickable, and because my_line is non-empty, index 0 exists. No
          // Graphics is passed in, so a 1x1 bitmap supplies one for measuring the text width; all
          // three objects are disposed afterwards.
          Font font           = Make_Font(my_fname,f_size,Font_Style(my_bold,my_under,my_italic));
          Bitmap the_bitmap   = new Bitmap(1,1);
          Graphics the_g      = Graphics.FromImage(the_bitmap);
          int ix              = mx - x;

          if (ix < Measure(the_g,font,((LineItem)my_line[line]).the_text).Width)
          {
            // A click left of the text's measured right edge toggles the value; the method returns
            // true only in that case.
            my_value          = !my_value;
            rt                = true;
          }

          the_g.Dispose();
          the_bitmap.Dispose();
          font.Dispose();
        }
      }

      return rt;
    }

    public    override bool Paint(Graphics g,Size p_size,int step)
    {
      bool done = true;

      // Empty?

      if (my_line.Count > 0)
      {
        //------------

        int x               = my_area.X     * p_size.Width  / 1000;
        int y               = my_area.Y     * p_size.Height / 1000;
        int w               = my_area.Width * p_size.Width  / 1000;
        int h               = my_area.Height* p_size.Height / 1000;

        float f_size        = Font_Size(p_size.Height,my_fsize);
        int line_d          = (int)(1.0f*f_size*1.2f);

        Font font           = Make_Font(my_fname,f_size,Font_Style(my_bold,my_under,my_italic));

        // The color is rebuilt from R, G and B only, so the label brush is opaque whatever alpha
        // TheColor holds.
        Color rb            = Color.FromArgb((int)TheColor.R,(int)TheColor.G,(int)TheColor.B);
        SolidBrush brush    = new SolidBrush(rb);

        // Draw check box

        Rectangle irt       = new Rectangle(x + (int)(line_d*0.2f),y + (int)(line_d*0.2f),(int)(line_d*0.6f),(int)(line_d*0.6f));
        // The box is 0.6 of the line pitch, inset by 0.2 of it; with a 24-pixel pitch it sits at x
        // + 4, y + 4 and is 14 pixels square.
        Draw_Input(g,irt);

        // Draw check

        if (my_value)
        {
          // The tick is two strokes through points at 0.2, 0.5 and 0.8 of the box side, drawn
          // three times at horizontal shifts of -1, 0 and +1 pixel to thicken it. With a 14-pixel
          // box it runs from (2,7) to (7,11) to (11,2) inside the box.
          for (int i = 0;i < 3;i++)
          {
            g.DrawLine(Pens.Black,irt.X + (int)(irt.Width*0.2) + i - 1,irt.Y + (int)(irt.Width*0.5),irt.X + (int)(irt.Width*0.5) + i - 1,irt.Y + (int)(irt.Width*0.8));
            g.DrawLine(Pens.Black,irt.X + (int)(irt.Width*0.5) + i - 1,irt.Y + (int)(irt.Width*0.8),irt.X + (int)(irt.Width*0.8) + i - 1,irt.Y + (int)(irt.Width*0.2));
          }
        }

        // Draw text

        Draw_Text(g,font,brush,((LineItem)my_line[0]).the_text,x,y);

        //------------

        brush.Dispose();
        font.Dispose();
      }

      // This frame has no animation, so it reports done at every step.
      return done;
    }

    //----------
    // Support

    protected override void Design()
    {
      // The label is laid out from the substituted text when a Substitute callback exists, and
      // my_line is replaced as a whole.
      string text       = my_text;
      if (Parent.Parent.Substitute != null)
        text            = Parent.Parent.Substitute(text);
      my_line           = Text_Form(text,false,false,4,my_fname,my_fsize,my_bold,my_under,my_italic);
    }
  }
}
