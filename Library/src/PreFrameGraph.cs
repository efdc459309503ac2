/*
 * Shows a graph that is carried as a byte array in the variable named by Variable. DoEnter fetches
 * those bytes through Parent.Parent.GetObject and rebuilds a Graph from them via a temporary file.
 * DoExit writes the graph back the same way through SetObject and drops the cached bitmap. Paint
 * fits a 4:3 rectangle in the centre of the area and redraws TheImage from the graph only when
 * that rectangle's size changes. It adds an optional shadow, fade-in and border, or draws a grey
 * placeholder when there is no image. When Adjust is set, MouseDown opens the graph in an edit
 * dialog on a click inside the same rectangle.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace Library
{
  // The graph mode
  //

  public class PreFrameGraph : PreFrame
  {
    //----------
    // Data

    public string          Variable;
    public bool            Adjust;
    public bool            Border;
    public bool            Shadow;
    public int             Animate;
    /// <summary>
    /// TheGraph is the live object edited through MouseDown; TheImage is a bitmap cache of it at
    /// the current drawn size.
    /// </summary>
    public Graph           TheGraph;
    public Bitmap          TheImage;

    //----------
    // Constructor

    public PreFrameGraph()
      : base()
    {
      Variable      = string.Empty;
      Adjust        = false;
      Border        = false;
      Shadow        = false;
      Animate       = 0;
      TheGraph      = null;
      TheImage      = null;
    }

    //----------
    // IO

    public    override string  Type { get { return "Graph"; } }

    /// <summary>
    /// Written as the first byte of this class's record; FileIn refuses a record whose version byte
    /// is higher.
    /// </summary>
    public    int     Version { get { return 0; } }

    public    override int     Mode    { get { return(1); } }

    public    override void FileOut(FileStream f)
    {
      base.FileOut(f);

      UTF8Encoding      utf = new UTF8Encoding();

      ByteStream.PutByte(f,(byte)Version);

      // Record layout after the base data: version byte, Variable as a 16-bit byte count plus
      // UTF-8 bytes, then Adjust, Border and Shadow as 255 or 0, and the Animate byte. The graph
      // itself is not stored here; it lives in the variable.
      byte[] name = utf.GetBytes(Variable);
      int n       = name.Length;
      ByteStream.PutInt16(f,(short)n);
      f.Write(name,0,n);

      if (Adjust)
        ByteStream.PutByte(f,(byte)255);
      else
        ByteStream.PutByte(f,(byte)0);
      if (Border)
        ByteStream.PutByte(f,(byte)255);
      else
        ByteStream.PutByte(f,(byte)0);
      if (Shadow)
        ByteStream.PutByte(f,(byte)255);
      else
        ByteStream.PutByte(f,(byte)0);
      ByteStream.PutByte(f,(byte)Animate);
    }

    public    override void FileIn(FileStream f)
    {
      base.FileIn(f);

      UTF8Encoding utf = new UTF8Encoding();

      int v = ByteStream.GetByte(f);
      if (v > Version)
        throw(new Exception("Library.PreFrameGraph.FileIn - Updated version required"));
      int n                 = ByteStream.GetInt16(f);
      byte[] name           = new byte[n];
      f.Read(name,0,n);
      Variable              = utf.GetString(name,0,n);

      if (ByteStream.GetByte(f) == 0)
        Adjust              = false;
      else
        Adjust              = true;
      if (ByteStream.GetByte(f) == 0)
        Border              = false;
      else
        Border              = true;
      if (ByteStream.GetByte(f) == 0)
        Shadow              = false;
      else
        Shadow              = true;
      // Animate is clamped to 0 or 1.
      Animate               = (int)Math.Min(1,Math.Max(0,(int)ByteStream.GetByte(f)));
    }

    public    override void  Import(object data)
    {
      base.Import(data);
      // Only the settings are copied; TheGraph and TheImage are left as they are.
      PreFrameGraph src = (PreFrameGraph)data;
      Variable          = string.Copy(src.Variable);
      Adjust            = src.Adjust;
      Border            = src.Border;
      Shadow            = src.Shadow;
      Animate           = src.Animate;
    }

    public    override void DoEnter()
    {
      if (Variable.Length > 0 && Parent.Parent.GetObject != null)
      {
        object ob = Parent.Parent.GetObject(Variable);
        // Values that are not byte arrays are ignored. Graph reads from a file path, so the bytes
        // are written to a temporary file first.
        if (ob != null && ob is byte[])
        {
          byte[] data         = (byte[])ob;
          int len             = data.Length;
          string file_name    = Path.GetTempFileName();
          FileStream f        = new FileStream(file_name,FileMode.Create,FileAccess.Write);
          f.Write(data,0,len);
          f.Close();

          // A parse failure is swallowed and TheGraph keeps its earlier value; the temporary file
          // is deleted either way.
          try
          {
            Graph graph       = new Graph();
            graph.FileIn(file_name);
            TheGraph          = graph;
          }
          catch
          {
          }
          File.Delete(file_name);
        }
      }
    }

    public    override void DoExit()
    {
      // Dropping the cache makes Paint draw a fresh bitmap after the next DoEnter.
      if (TheImage != null)
      {
        TheImage.Dispose();
        TheImage = null;
      }
      if (TheGraph != null)
      {
        // Graph writes to a file path, so the bytes are read back from a temporary file, handed to
        // SetObject, and the file is deleted; TheGraph is then cleared until DoEnter loads it
        // again.
        string file_name  = Path.GetTempFileName();
        TheGraph.FileOut(file_name);
        FileStream f      = new FileStream(file_name,FileMode.Open,FileAccess.Read);
        int len           = (int)f.Length;
        byte[]  data      = new byte[len];
        f.Read(data,0,len);
        f.Close();
        File.Delete(file_name);
        Parent.Parent.SetObject(Variable,data);
        TheGraph          = null;
      }
    }

    public    override bool MouseDown(int mx,int my,Control parent,Point p_pos,Size p_size)
    {
      bool rt         = false;

      // Verify that we have an adjustable graph

      if (Adjust)
      {
        // Calculate proportional rectangle

        int x = my_area.X     * p_size.Width  / 1000;
        int y = my_area.Y     * p_size.Height / 1000;
        int w = my_area.Width * p_size.Width  / 1000;
        int h = my_area.Height* p_size.Height / 1000;
        int pw = 0, ph = 0;
        float gar   = 1.3333333333f;  // 4 x 3

        // This rectangle must match the one Paint computes, so that a click lands on what is
        // drawn. An 800x300 area is wider than 4:3 and gives a 400x300 rectangle 200 pixels in
        // from x; a 400x600 area gives 400x300, 150 pixels down from y.
        float p_asp = ((float)w)/h;
        if (p_asp > gar)
        { pw = (int)(h*gar);
          ph = h;
        }
        else
        { pw = w;
          ph = (int)(w/gar);
        }

        Rectangle rt2   = new Rectangle(x + (w - pw) / 2,y + (h - ph) / 2,pw,ph);
        if (rt2.Contains(mx,my) && TheGraph != null) // Yes
        {
          FormGraphView f = new FormGraphView();
          f.TheGraph      = TheGraph;
          // On OK, the cached bitmap is replaced with a fresh drawing at the rectangle size and
          // true is returned; any other result returns false and keeps the cached bitmap.
          if (f.ShowDialog(parent) == DialogResult.OK) // Modified
          {
            if (TheImage != null)
            {
              TheImage.Dispose();
              TheImage      = null;
            }
            TheImage        = TheGraph.Draw(pw,ph);
            rt              = true;
          }
        }
      }

      return rt;
    }

    public    override bool Paint(Graphics g,Size p_size,int step)
    {
      bool done = true;

      // Size

      int x = my_area.X     * p_size.Width  / 1000;
      int y = my_area.Y     * p_size.Height / 1000;
      int w = my_area.Width * p_size.Width  / 1000;
      int h = my_area.Height* p_size.Height / 1000;
      int pw = 0, ph = 0;
      float gar   = 1.3333333333f;  // 4 x 3

      // This is the same 4:3 fit as in MouseDown, and the two must stay in step.
      float p_asp = ((float)w)/h;
      if (p_asp > gar)
      { pw = (int)(h*gar);
        ph = h;
      }
      else
      { pw = w;
        ph = (int)(w/gar);
      }

      Rectangle rt     = new Rectangle(x + (w - pw) / 2,y + (h - ph) / 2,pw,ph);

      // Modify image?

      switch (step)
      {
        // Only steps 0 and 1 check the cache; the bitmap is redrawn when it is missing or when the
        // rectangle size differs, so later animation steps reuse it.
        case 0:
        case 1:
          if (TheImage != null)                         // Yes
          {
            if (TheImage.Width != pw || TheImage.Height != ph)
            {
              TheImage.Dispose();
              TheImage      = null;
              if (TheGraph != null)
                TheImage    = TheGraph.Draw(pw,ph);
            }
          }
          else if (TheGraph != null)
            TheImage        = TheGraph.Draw(pw,ph);
          break;
      }

      // Animation

      int alpha     = 255;
      float opa     = 1.0f;
      if (step > 0)
      { 
        int an      = Animate;
        // With Animate set to 1, steps 1 to 7 fade in and report not done; step 2 gives an alpha
        // of 63 and an opa of 0.25.
        if (an == 1 && step < 8)
        {
          alpha     = (255*step)/8;
          opa       = (1.0f*step)/8;
          done      = false;
        }
      }

      // Shadow

      if (step >= 0 && Shadow)
      {
        // Negative steps skip the shadow. Each shadow layer has one eighth of the alpha, and the
        // offset is 3% of the rectangle's shorter side, 9 pixels for 400x300.
        int offs            = (int)(Math.Min(rt.Width,rt.Height)*0.03f);
        Color sc            = Color.FromArgb(alpha/8,0,0,0);
        SolidBrush shadow   = new SolidBrush(sc);
        
        g.FillRectangle(shadow,rt.X + offs,rt.Y + offs,rt.Width,rt.Height);
        g.FillRectangle(shadow,rt.X + offs + 1,rt.Y + offs + 1,rt.Width,rt.Height);
        g.FillRectangle(shadow,rt.X + offs + 2,rt.Y + offs + 2,rt.Width,rt.Height);
        shadow.Dispose();
      }

      // Image

      if (TheImage != null)
      {
        // Color matrix

        ColorMatrix cm  = new ColorMatrix();
        // An identity matrix except for Matrix33, which scales alpha by opa; the image is then
        // scaled into rt from its full pixel size.
        cm.Matrix00     = 1; cm.Matrix11 = 1; cm.Matrix22 = 1;
        cm.Matrix33     = opa; cm.Matrix44 = 1;

        // Create image

        ImageAttributes attr = new ImageAttributes();
        attr.SetColorMatrix(cm,ColorMatrixFlag.Default,ColorAdjustType.Bitmap);

        // Draw

        g.DrawImage(TheImage,rt,0,0,TheImage.Width,TheImage.Height,GraphicsUnit.Pixel,attr);
        attr.Dispose();
      }

      // No graph, draw a grey rectangle with the variable name in it

      else
      {
        // The placeholder is drawn in design and run mode alike. Its text shows the raw variable
        // name at one sixteenth of the rectangle height, centred by its typographic measure.
        Color gb          = Color.FromArgb(alpha,160,160,160);
        SolidBrush gray   = new SolidBrush(gb);
        g.FillRectangle(gray,rt.X,rt.Y,rt.Width,rt.Height);

        //------------

        Color rb            = Color.FromArgb(alpha,0,0,0);
        SolidBrush brush    = new SolidBrush(rb);
        Font font           = new Font("Arial",rt.Height/16,FontStyle.Regular,GraphicsUnit.Pixel);

        string the_text     = "Graph";
        if (Variable.Length > 0)
          the_text         += " \"" + Variable + "\"";
        Size size           = g.MeasureString(the_text,font,0,StringFormat.GenericTypographic).ToSize();
        Draw_Text(g,font,brush,the_text,rt.X + rt.Width/2 - size.Width/2,rt.Y + rt.Height/2 - size.Height/2);

        font.Dispose();
        brush.Dispose();
        gray.Dispose();
      }

      // Border

      if (Border)
      {
        // The one-pixel border fades in with the same alpha as the rest of the frame.
        Color bc    = Color.FromArgb(alpha,0,0,0);
        Pen pen     = new Pen(bc,1.0f);
        g.DrawRectangle(pen,rt);
        pen.Dispose();
      }

      return done;
    }
  }
}
