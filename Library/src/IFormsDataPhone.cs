/*
 * A phone-number field: whatever is typed or assigned is cut down to at most ten digits and laid
 * into a pattern. The pattern is the built-in "(aaa) ppp-ssss" or "ppp-ssss", or the user's
 * Format, with underscores marking digits still missing. Each setter that changes layout calls
 * Design, which runs Process to rebuild the shown text, the edit string and caret, and the largest
 * font size that fits the field's area. During entry InputOn opens a TextBox, InputChange
 * re-filters every keystroke through the same Process, and InputOff commits the edit through Text.
 * Entry, exit and change scripts run at those points, and a change script that returns true undoes
 * the change.
 */
using System;
using System.Data;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Xml;

using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;

namespace Library
{
  // ===============================================

  public class IFormsDataPhone : IFormsData
  {
    /// <summary>
    /// Script bodies run on entry, exit and change; Scripts wraps each non-blank one in a Sub block
    /// named after the field.
    /// </summary>
    public string OnEntry;
    public string OnExit;
    public string OnChange;
    /// <summary>
    /// When above zero, drawing goes through the FixLen helpers instead of one text run at the
    /// area's top left.
    /// </summary>
    public int    FixedLen;

    /// <summary>
    /// 0 picks the built-in pattern by digit count and 1 uses my_format; the Style setter rejects
    /// any other value.
    /// </summary>
    private int    my_style;
    private string my_format;
    /// <summary>
    /// Formatted text with '_' in each digit slot still empty, e.g. "(555) 12_-____"; the Text
    /// getter shows those slots as spaces.
    /// </summary>
    private string my_text;
    /// <summary>
    /// The filtered string shown in the entry box, and the caret position in it, both produced by
    /// Process.
    /// </summary>
    private string my_edit;
    private int    my_caret;
    /// <summary>
    /// Size chosen by Process: the largest from font_size_max downward that fits the area, used for
    /// painting, the canvas and the entry box.
    /// </summary>
    private int    font_size;

    // ===============================================
    
    public IFormsDataPhone() : base()
    {
      OnEntry = string.Empty;
      OnExit  = string.Empty;
      OnChange = string.Empty;
      FixedLen = 0;

      my_style  = 0;
      my_format = string.Empty;
      my_text   = string.Empty;
      my_edit   = string.Empty;
      my_caret  = 0;

      font_size = 0;
    }
    
    // ===============================================
    // ===============================================
    
    public override string Scripts
    {
      get {
        // Appends a block for each script that is not blank, e.g. Name "Tel" with OnEntry "x" adds
        // "Sub Tel_Entry  {}", then x, then EndSub.
        string r = base.Scripts;

        string s;
        if(OnEntry.Trim().Length != 0)
          s = "\r\n\r\nSub " + Name +"_Entry  {}\r\n" + OnEntry + "\r\nEndSub\r\n";
        else s = string.Empty;

        string t;
        if(OnExit.Trim().Length != 0)
          t = "\r\n\r\nSub " + Name +"_Exit   {}\r\n" + OnExit  + "\r\nEndSub\r\n";
        else t = string.Empty;

        string u;
        if(OnChange.Trim().Length != 0)
          u = "\r\n\r\nSub " + Name +"_Change {}\r\n" + OnChange + "\r\nEndSub\r\n";
        else u = string.Empty;

        r = r + s + t + u;

        return r;
      }
    }
    
    // -----------------------------------------------
    
    public override string Status
    {
      get {
        string r = string.Empty;

        // A message is given only for a shown, enabled, required field whose digits are
        // incomplete; its prefix is looked up on the form by the key "RequireEnter".
        if(this.Visible && this.Enable && this.Require && !this.Valid)
          r = Parent.Parent.GetString("RequireEnter") + " " + Title;

        return r;
      }
    }

    public int Style
    {
      get { return my_style; }
      set {
        // An out-of-range value throws before my_style changes, so the old style and layout stay.
        switch(value)
        {
          case 0:
          case 1:
            my_style = value;
            break;
          default: 
            throw new Exception("Invalid \"Style\" for " + Type + "\"" + Name + "\"");
        }
        Design();
      }
    }

    public string Format
    {
      get { return my_format; }
      set {
        // The pattern matters only when Style is 1; Process replaces "aaa", "ppp" and "ssss" in it
        // with digit groups.
        my_format = value;
        Design();
      }
    }

    public string Text
    {
      // Underscores are only placeholders, so callers see blanks: "123-45__" reads as "123-45  ".
      get { string r = my_text.Replace("_", " ");  return r;  }
      // Design reformats the assigned value, so Text reads back in the pattern, e.g. "5551234567"
      // with Style 0 reads "(555) 123-4567".
      set { my_text = value; Design(); }
    }

    public bool Valid
    {
      get {
        bool ok = false;
        // Complete means some text and no empty slot; with Style 0, seven or ten digits qualify,
        // while eight still leave "(123) 456-78__".
        if(my_text.Length > 0 && my_text.IndexOf("_") == -1)
          ok = true;
        return ok;
      }
    }

    // ===============================================
    
    public override string Type
    {
      get { return "Phone"; }
    }

    public override int Mode
    {
      get { return 2; } // text
    }
    
    // ===============================================
    
    public override string ToString()
    {
      return Text;
    }
    
    // ===============================================
    
    public override void FileOut(FileStream f)
    {
      base.FileOut(f);

      UTF8Encoding u = new UTF8Encoding();

      // Record layout: a version byte, three scripts with Int32 byte counts, FixedLen, Style, then
      // Format and Text with Int16 byte counts; FileIn reads them in the same order.
      ByteStream.PutByte(f, (byte)0); // version

      byte[] b  = u.GetBytes(OnEntry);
      int size = b.Length;
      ByteStream.PutInt32(f, size);
      f.Write(b, 0, size);
      
      b  = u.GetBytes(OnExit);
      size = b.Length;
      ByteStream.PutInt32(f, size);
      f.Write(b, 0, size);
	  
      b  = u.GetBytes(OnChange);
      size = b.Length;
      ByteStream.PutInt32(f, size);
      f.Write(b, 0, size);
      
      ByteStream.PutInt16(f, (short)FixedLen);

      ByteStream.PutByte(f, (byte)Style);
      
      b  = u.GetBytes(Format);
      size = b.Length;
      ByteStream.PutInt16(f, (short)size);
      f.Write(b, 0, size);

      // Text is written as displayed, with blanks for empty slots; on reading, Process drops the
      // blanks and rebuilds the same pattern from the digits.
      b  = u.GetBytes(Text);
      size = b.Length;
      ByteStream.PutInt16(f, (short)size);
      f.Write(b, 0, size);
    }
    
    public override void FileIn(FileStream f)
    {
      base.FileIn(f);
    
      UTF8Encoding u = new UTF8Encoding();

      // Skips the version byte written by FileOut.
      ByteStream.GetByte(f); // version

      byte[] b;
      int size;

      size = ByteStream.GetInt32(f);
      b = new byte[size];
      f.Read(b, 0, size);
      OnEntry = u.GetString(b, 0, size);
      
      size = ByteStream.GetInt32(f);
      b = new byte[size];
      f.Read(b, 0, size);
      OnExit = u.GetString(b, 0, size);
	  
      size = ByteStream.GetInt32(f);
      b = new byte[size];
      f.Read(b, 0, size);
      OnChange = u.GetString(b, 0, size);
      
      FixedLen = ByteStream.GetInt16(f);

      // Style and Format are restored before Text, so the final Design run by the Text setter lays
      // the digits into the loaded pattern.
      Style = ByteStream.GetByte(f);

      size = ByteStream.GetInt16(f);
      b = new byte[size];
      f.Read(b, 0, size);
      Format = u.GetString(b, 0, size);

      size = ByteStream.GetInt16(f);
      b = new byte[size];
      f.Read(b, 0, size);
      Text = u.GetString(b, 0, size);
    }
    
    // -----------------------------------------------
    
    public override void DataOut(XmlElement e)
    {
      base.DataOut(e);
      
      // Only the displayed text goes into the XML; scripts and layout settings are kept by FileOut
      // alone.
      e.SetAttribute("Text", Text);
    }

    public override void DataIn(XmlElement e)
    {
      base.DataIn(e);
      
      // A missing attribute leaves the current text as it is.
      if(e.HasAttribute("Text")) Text = e.GetAttribute("Text");
    }
    
    // ===============================================
    // ===============================================

    public override object PropGet(string n)
    {
      object r = null;

      // Names match without regard to case after trimming; any other name falls through to the
      // base class.
      switch(n.Trim().ToUpper())
      {
        case "TEXT":  r = this.Text;  break;
        case "VALID": r = this.Valid; break;

        default:
          r = base.PropGet(n);
          break;
      }

      return r;
    }

    public override bool PropSet(string n, object data)
    {
      bool r = false;

      string b = "Property \"" + n.Trim() + "\"";

      switch(n.Trim().ToUpper())
      {
        case "TEXT":
          // null counts as an empty string, which clears all digits.
          if(data == null) data = string.Empty;
          if(data is string)
          {
            r = true;
            // The change script runs only when the reformatted text differs; a true result
            // restores the old text and returns false, otherwise the form is marked dirty.
            string old_text = Text;
            Text = (string)data;
            if(Text != old_text)
            {
              object rr = Parent.Parent.DoScript(OnChange, "Change for data " + this.Name);
              if(rr is bool && (bool)rr == true)
              {
                Text = old_text;
                r = false; // undo
              }
              else Parent.Parent.Dirty = true;
            }
          }
          else
            throw new Exception(b + " type mismatch");
          break;

        case "VALID":
          // Valid can only be cleared: null counts as false, and false empties the text with the
          // same change-script veto as TEXT.
          if(data == null) data = false;
          if(data is bool)
          {
            bool v = (bool)data;
            if(v == true)
              throw new Exception(b + " can only be set to false");
            else
            {
              r = true;
              string old_text = Text;
              Text = string.Empty;
              if(Text != old_text)
              {
                object rr = Parent.Parent.DoScript(OnChange, "Change for data " + this.Name);
                if(rr is bool && (bool)rr == true)
                {
                  Text = old_text;
                  r = false; // undo
                }
                else Parent.Parent.Dirty = true;
              }
            }
          }
          else
            throw new Exception(b + " type mismatch");
          break;

        default:
          r = base.PropSet(n, data);
          break;
      }

      return r;
    }

    // ===============================================
    // ===============================================

    public override void Import(object data)
    {
      base.Import(data);

      // The cast throws unless data is an IFormsDataPhone; Style, Format and Text go through their
      // setters, each re-running Design, with Text last.
      IFormsDataPhone o = (IFormsDataPhone)data;

      this.OnEntry   = string.Copy(o.OnEntry);
      this.OnExit    = string.Copy(o.OnExit);
      this.OnChange  = string.Copy(o.OnChange);
      this.FixedLen  = o.FixedLen;

      this.Style     = o.Style;
      this.Format    = string.Copy(o.Format);
      this.Text      = string.Copy(o.Text);
    }
    
    // ===============================================
    // ===============================================

    public override void ToCanvas(Canvas c)
    {
      // Empty text draws nothing; otherwise the canvas gets the fitted font size and the text at
      // the area's top left.
      string s = this.Text;
      
      if(s.Length > 0)
      {
        c.FontSize = font_size;

        if(FixedLen > 0) FixLenCanvas(FixedLen, c, s);
        else
        {
          int x = my_area.Left;
          int y = my_area.Top;
          c.CursorX = x;
          c.CursorY = y;
          c.PutText(s);
        }
      }
    }
    
    // -----------------------------------------------
    
    public override void Show(int rx, int ry, Graphics gview, bool mark)
    {      
      // Only in design mode, when marking, and for fixed-length fields, are the marks drawn;
      // otherwise nothing is drawn here.
      if(Parent.Parent.Design)
      {
        if(mark && FixedLen > 0)
          FixLenShow(FixedLen, rx, ry, gview);
      }
    }

    public override void Paint(int rx, int ry, Graphics gview)
    {      
      string s = this.Text;

      if(s.Length > 0)
      {
        Color color = Parent.Parent.ColorOfData;
        SolidBrush brush = new SolidBrush(color);
        
        // Points become pixels at ry pixels per inch, e.g. size 12 at 96 gives 16 px.
        float fs = ( (float)font_size * (float)ry) / ( (float)72 );
        Font font = new Font(font_name, fs, GraphicsUnit.Pixel);
                          
        if(FixedLen > 0) FixLenPaint(FixedLen, rx, ry, gview, font, brush, s);
        else
        {
          int x;
          int y;
          // Area is in 1/1440 inch, so a Left of 1440 at rx 96 puts the text at x 96.
          x = (this.Area.Left * rx) / (1440);
          y = (this.Area.Top  * ry) / (1440);
          gview.DrawString(s, font, brush, (float)x, (float)y);
        }
        
        // The font and brush are made for each paint and freed here.
        font.Dispose();
        brush.Dispose();
      }
    }

    // -----------------------------------------------

    public override bool InputOn(int rx, int ry, Control parent, int cx, int cy)
    {
      bool abort = false;
      
      // A true result from the entry script cancels entry, no box is opened, and true is returned
      // to the caller.
      object r = Parent.Parent.DoScript(OnEntry, "Entry for data " + this.Name);
      Parent.Parent.Clean();
      if(r is bool && (bool)r == true)
        abort = true;
      else
      {
        // --------------------
        
        InputTag tag = new InputTag();
        
        // The text before editing, kept so InputOff can detect a change and restore it on a veto.
        tag.UndoText = this.Text;
        
        tag.rx = rx;
        tag.ry = ry;

        // The box is moved up and left by the border and grown by twice it so its text lines up
        // with the field, e.g. width 2880 at rx 96 gives 192 + 4 = 196 px.
        int border = 2;
        cx -= border;
        cy -= border;
        
        int w = (this.Area.Width  * rx) / (1440) + border * 2;
        int h = (this.Area.Height * ry) / (1440) + border * 2;

        // --------------------

        TextBox input = new TextBox();
        
        input.Name = "input";
        input.Tag                 = tag;
        input.Location            = new Point(cx, cy);
        input.Size                = new Size(w, h);
        input.AutoSize            = false;
        input.Multiline           = false;
        input.TabStop             = false;
        input.WordWrap            = false;

        // Loads the edit string and caret left by the last Design, so typing resumes from the
        // filtered digits rather than from the pattern.
        InputSetup(input, font_name, font_size, my_edit, my_caret);

        // --------------------

        input.TextChanged += new EventHandler(InputChange);

        // --------------------

        InputShow(parent, input);
      }
      return abort;
    }

    public override bool InputOff(Control input, bool cancel)
    {
      bool abort = false;

      TextBox t = (TextBox)input;
      InputTag tag = (InputTag)(t.Tag);

      if(! cancel)
      {
        // Committing assigns the raw box text to Text, whose Design reformats it before it is
        // compared with UndoText.
        this.Text = t.Text;
        if(this.Text != tag.UndoText)
        {
          object r = Parent.Parent.DoScript(OnChange, "Change for data " + this.Name);
          
          // A veto restores UndoText and returns true, which keeps the box open.
          if(r is bool && (bool)r == true)
          {
            abort = true;
            this.Text = tag.UndoText;
          }
          else Parent.Parent.Dirty = true;
          Parent.Parent.Clean();
        }
      }
      
      // The box is closed and the exit script run only when the change was accepted or entry was
      // cancelled.
      if(! abort)
      {
        InputHide(t);
        // A non-zero LastFSize means InputSetup replaced the box's font, so that font is freed
        // here.
        if(tag.LastFSize != 0) t.Font.Dispose();

        Parent.Parent.DoScript(OnExit, "Exit for data " + this.Name);
        Parent.Parent.Clean();
      }

      return abort;
    }
    
    // ===============================================
    // internal
    // ===============================================
    
    protected override void Design()
    {
      // Reformats from the stored text with no caret (-1), which puts the caret at the end of the
      // new edit string; whether the text fits is ignored here.
      string text_in   = my_text;
      int    caret_in  = -1;
      
      Process(text_in, caret_in, (int)this.Area.Width, (int)this.Area.Height, font_name, ref font_size, ref my_text, ref my_edit, ref my_caret);

    }
    
    // -----------------------------------------------
    
    private bool Process(string e_in, int c_in, int xmax, int ymax, string fname, ref int fsize, ref string text, ref string e_out, ref int c_out)
    {
      // Filters e_in into e_out, maps caret c_in to c_out, builds text from the digits and picks
      // fsize; it returns true only when even font_size_min exceeds xmax by ymax in 1/1440 inch.
      string data = string.Empty;

      e_out   = string.Empty;
      c_out   = -1;
      {
        int len = e_in.Length;
        for(int i = 0; i < len; i++)
        {
          bool save = false;
          char ch   = e_in[i];

          // Whitespace and control characters become one space, kept only after another kept
          // character and never twice in a row, so "  5  5" yields "5 5".
          if(ch <= ' ')
          {
            ch = ' ';
            if(e_out.Length > 0 && e_out[e_out.Length-1] != ch)
              save = true;
          }
          else
          {
            switch(ch)
            {
              // Underscores are placeholders and are dropped, so a reformatted text fed back in
              // loses them.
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
                // At most ten digits are kept; further digits are dropped from both the data and
                // the edit string.
                if(data.Length < 10)
                {
                  data = data + ch;
                  save = true;
                }
                break;

              default:
                // Letters are discarded; punctuation such as '(' or '-' stays in the edit string
                // but adds no digit.
                if(! char.IsLetter(ch))
                  save = true;
                break;
            }
          }
          
          if(save)
          {
            // The caret lands before the first kept character at or after the input caret, e.g.
            // "55a5" with caret 3 gives "555" with caret 2; if none follows, it goes to the end.
            if(c_out == -1 && c_in != -1 && c_in <= i)
              c_out = e_out.Length;
            e_out = e_out + ch;
          }
        }
      }
      if(c_out == -1) c_out = e_out.Length;

      // --------------------

      if(data.Length > 0)
      {
        // Style 0 chooses by count: more than seven digits use the area-code pattern, and fewer
        // fill the local one.
        if(my_style == 0)
        {
          if(data.Length > 7) text = "(aaa) ppp-ssss";
          else                text = "ppp-ssss";
        }
        else text = my_format;

        string aaa, ppp, ssss;

        // Missing digits are padded with '_': "12345678" gives "(123) 456-78__", while "12345"
        // gives "123-45__" and an area group of "___" for a custom Format.
        if(data.Length > 7)
        {
          data = data.PadRight(10, '_');
          aaa  = data.Substring(0, 3);
          ppp  = data.Substring(3, 3);
          ssss = data.Substring(6, 4);
        }
        else
        {
          data = data.PadRight(7, '_');
          aaa  = "___";
          ppp  = data.Substring(0, 3);
          ssss = data.Substring(3, 4);
        }

        text = text.Replace("aaa",  aaa);
        text = text.Replace("ppp",  ppp);
        text = text.Replace("ssss", ssss);
      }
      else text = string.Empty;

      // --------------------
      
      bool exceed;
      Bitmap     bitmap   = new Bitmap(1, 1);
      Graphics   graphics = Graphics.FromImage((Image)bitmap);
      
      // Tries sizes from font_size_max downward until both the edit string and the formatted text
      // fit the area, stopping at font_size_min even if they still do not fit.
      for(fsize = font_size_max; true; )
      {
        exceed = false;
        
        // Points become pixels at 96 per inch plus 5% slack, e.g. 12 gives 16.8 px; pixel sizes
        // are then turned into 1/1440 inch by multiplying by 1440/96 = 15.
        float fs = ( (float)fsize * (float)96) / ( (float)72 );
        fs = fs * 1.05f;
        Font font = new Font(fname, fs, GraphicsUnit.Pixel);
        System.Drawing.Size size_e = graphics.MeasureString(e_out, font, 0, StringFormat.GenericTypographic).ToSize();
        System.Drawing.Size size_t = graphics.MeasureString(text,  font, 0, StringFormat.GenericTypographic).ToSize();
        
        int max_x   = Math.Max(size_e.Width,  size_t.Width);
        int max_y   = Math.Max(size_e.Height, size_t.Height);
        int size_x = (max_x * (int)1440) / (int)96;
        int size_y = (max_y * (int)1440) / (int)96;
        if(size_x > xmax || size_y > ymax) exceed = true;

        font.Dispose();
        
        if(exceed)
        {
          if(fsize == font_size_min) break; // out of room, text will be clipped
          fsize = fsize - 1;
        }
        else break;
      }

      graphics.Dispose();
      bitmap.Dispose();
      
      return exceed;
    }
    
    // -----------------------------------------------
    
    protected class InputTag
    {
      public string UndoText;
      public int LastFSize;
      public string LastEdit;
      public int LastCaret;
      
      public int rx;
      public int ry;

      public InputTag()
      {
        UndoText = string.Empty;
        LastFSize = 0;
        LastEdit = string.Empty;
        LastCaret = 0;
        
        rx = 0;
        ry = 0;
      }
    }

    // -----------------------------------------------
    
    private void InputSetup(TextBox i, string fname, int fsize, string edit, int caret)
    {
      InputTag tag = (InputTag)i.Tag;

      // The font is rebuilt only when the size changes; the old one is freed unless LastFSize is
      // 0, meaning it is still the box's initial font.
      if(tag.LastFSize != fsize)
      {
        Font old_font = (tag.LastFSize != 0) ? i.Font : null;
        tag.LastFSize = fsize;
        float fs = ( (float)fsize * (float)tag.ry) / ( (float)72 );
        i.Font = new Font(fname, fs, GraphicsUnit.Pixel);
        if(old_font != null) old_font.Dispose();
      }
      
      // LastEdit is set before i.Text so that InputChange sees the TextChanged raised by this
      // assignment as no change and does not process it again.
      tag.LastEdit  = edit;
      tag.LastCaret = caret;
      
      i.Text = edit;
      i.Select(caret, 0);
    }

    private void InputChange(object sender, EventArgs e)
    {
      TextBox i = (TextBox)sender;
      InputTag tag = (InputTag)i.Tag;

      // Each keystroke is re-filtered through Process starting at the maximum font size; if even
      // the smallest size cannot fit, the last accepted edit, caret and font are put back, which
      // rejects the keystroke.
      if(tag.LastEdit != i.Text)
      {
        string edit_in  = i.Text;
        int    caret_in = i.SelectionStart;
        
        string fname    = font_name;
        int    fsize    = font_size_max;
        
        string text     = string.Empty;
        string edit_out = string.Empty;
        int    caret_out= 0;
        
        // The formatted text built here is discarded; the field's Text changes only in InputOff.
        bool exceed = Process(edit_in, caret_in, (int)this.Area.Width, (int)this.Area.Height, fname, ref fsize, ref text, ref edit_out, ref caret_out);
        
        if(exceed) InputSetup(i, fname, tag.LastFSize, tag.LastEdit,  tag.LastCaret); // undo
        else       InputSetup(i, fname,          fsize, edit_out,     caret_out);
      }
    }
  }
}
