/*
 * Shows an image loaded from a file path inside the frame's area. ImageMode picks the layout: 0
 * draws nothing, 1 tiles the image, and 2 scales it to fit while keeping its aspect ratio. DoEnter
 * loads TheImage from the substituted path and DoExit disposes it, so Paint has an image only
 * between those two calls. Paint builds a laid-out copy on each call and centres it. It can add a
 * soft shadow, applies Opacity through a color matrix, and can fade in over the first steps. In
 * design mode with no image, it draws a grey placeholder naming the file.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace Library
{
  // The file image mode
  //

  public class PreFrameFile : PreFrame
  {
    //----------
    // Data

    public int                 ImageMode;
    public string              FileName;
    public bool                Shadow;
    public int                 Animate;
    /// <summary>
    /// An alpha from 0 to 255 applied to the whole image; FileIn reduces the stored value modulo
    /// 256.
    /// </summary>
    public int                 Opacity;
    public Bitmap              TheImage;

    //----------
    // Constructor

    public PreFrameFile()
      : base()
    {
      ImageMode     = 0;
      FileName      = string.Empty;
      Shadow        = false;
      Animate       = 0;
      Opacity       = 255;
      TheImage      = null;
    }

    //----------
    // IO

    public    override string  Type { get { return "File"; } }

    /// <summary>
    /// Version 1 added the Opacity field; FileIn reads it only from records of version 1 or later.
    /// </summary>
    public    int     Version { get { return 1; } }

    public    override int     Mode    { get { return(0); } }

    public    override void FileOut(FileStream f)
    {
      base.FileOut(f);

      UTF8Encoding utf = new UTF8Encoding();

      ByteStream.PutByte(f,(byte)Version);

      // Record layout after the base data: version byte, ImageMode byte, file name as a 16-bit
      // byte count plus UTF-8 bytes, shadow as 255 or 0, Animate byte, then Opacity as a 16-bit
      // value.
      ByteStream.PutByte(f,(byte)ImageMode);
      byte[] name = utf.GetBytes(FileName);
      int n = name.Length;
      ByteStream.PutInt16(f,(short)n);
      f.Write(name,0,n);

      if (Shadow)
        ByteStream.PutByte(f,(byte)255);
      else
        ByteStream.PutByte(f,(byte)0);
      ByteStream.PutByte(f,(byte)Animate);
      ByteStream.PutInt16(f,(short)Opacity);
    }

    public    override void FileIn(FileStream f)
    {
      base.FileIn(f);

      UTF8Encoding utf = new UTF8Encoding();

      int v = ByteStream.GetByte(f);
      if (v > Version)
        throw(new Exception("Library.PreFrameFile.FileIn - Updated version required"));
      // Out-of-range modes are clamped, so a stored 5 reads as 2.
      ImageMode             = Math.Min(2,(int)Math.Max(0,(int)ByteStream.GetByte(f)));
      int n                 = ByteStream.GetInt16(f);
      byte[] name           = new byte[n];
      f.Read(name,0,n);
      FileName              = utf.GetString(name,0,n);
      if (ByteStream.GetByte(f) == 0)
        Shadow              = false;
      else
        Shadow              = true;

      Animate               = (int)Math.Min(1,Math.Max(0,(int)ByteStream.GetByte(f)));
      // Version 0 records have no opacity, so the field keeps its current value, which is 255 for
      // a new frame. A stored 300 would read as 44.
      if (v > 0)
        Opacity             = ByteStream.GetInt16(f)%256;
    }

    public    override void  Import(object data)
    {
      base.Import(data);
      PreFrameFile src  = (PreFrameFile)data;
      ImageMode         = src.ImageMode;
      FileName          = string.Copy(src.FileName);
      Shadow            = src.Shadow;
      Animate           = src.Animate;
      Opacity           = src.Opacity;
    }

    public    override void DoEnter()
    {
      if (ImageMode > 0 && FileName.Length > 0)
      {
        string fname = FileName;
        if (Parent.Parent.Substitute != null)
          fname = Parent.Parent.Substitute(fname);
        try
        {
          // A path containing '|' is loaded through ResLoad, and any other path is read from disk.
          // Any failure is swallowed and TheImage keeps its previous value, which is null after
          // DoExit; Paint then shows the placeholder or nothing.
          if (fname.IndexOf('|') == -1)
            TheImage = new Bitmap(fname);
          else
          {
            ResLoad rs   = new ResLoad();
            TheImage     = rs.LoadImage(fname);
          }
        }
        catch
        {
        }
      }
    }

    public    override void DoExit()
    {
      // Disposing and clearing the image here means the next DoEnter loads the file again, picking
      // up a newly substituted path.
      if (TheImage != null)
      {
        TheImage.Dispose();
        TheImage = null;
      }
    }

    public    override bool Paint(Graphics g,Size p_size,int step)
    {
      bool done = true;

      if (ImageMode > 0)
      {
        int x = my_area.X     * p_size.Width  / 1000;
        int y = my_area.Y     * p_size.Height / 1000;
        int w = my_area.Width * p_size.Width  / 1000;
        int h = my_area.Height* p_size.Height / 1000;

        // Animation

        int alpha = Opacity;
        float opa = (1.0f*alpha)/255;
        // With Animate set to 1, steps 1 to 7 scale the alpha by step/8 and report not done; for
        // Opacity 255 at step 4, the alpha is 127 and opa is about 0.5. Step 0 and steps from 8 on
        // draw at full Opacity.
        if (step > 0)
        { 
          int an = Animate;
          if (an == 1 && step < 8)
          {
            alpha = (Opacity*step)/8;
            opa   = (1.0f*alpha)/255;
            done  = false;
          }
        }

        // Draw image

        if (TheImage != null)
        {
          // Shadow brush image
      
          Color bc      = Color.FromArgb(alpha/8,0,0,0);
          // The shadow uses one eighth of the alpha, which is 31 at full opacity; the three
          // rectangles drawn below, each shifted by one more pixel, darken where they overlap.
          SolidBrush br = new SolidBrush(bc);

          // Color matrix

          ColorMatrix cm   = new ColorMatrix();
          // An identity matrix except that Matrix33 scales every pixel's alpha by opa.
          cm.Matrix00  = 1; cm.Matrix11 = 1; cm.Matrix22 = 1;
          cm.Matrix33  = opa; cm.Matrix44 = 1;

          // Create image

          ImageAttributes attr  = new ImageAttributes();
          attr.SetColorMatrix(cm,ColorMatrixFlag.Default,ColorAdjustType.Bitmap);

          Bitmap image  = null;
          switch (ImageMode)
          {
            case 1:
              // Tile image
          
              image         = new Bitmap(w,h);
              Graphics ig   = Graphics.FromImage(image);
        
              // Copies are drawn left to right. Drawing moves to the next row once x passes w and
              // stops once y passes h, so at least one copy is drawn. For w = 100 and a
              // 40-pixel-wide image, the copies land at x = 0, 40 and 80 in each row, and parts
              // past the bitmap edge are clipped.
              int ix = 0, iy = 0;
              bool last = false;
              do
              {
                ig.DrawImage(TheImage,ix,iy);

                ix += TheImage.Size.Width;
                if (ix > w)
                { ix = 0; iy += TheImage.Size.Height;
                  if (iy > h) last = true;
                }
              }
              while (!last);
              ig.Dispose();
              break;

            case 2:
              // Stretch image

              float p_asp = ((float)w)/h;
              float i_asp = ((float)TheImage.Size.Width)/TheImage.Size.Height;
              int ww, wh;
              // The image fills the area's limiting side: for a 400x300 area and an 800x400 image,
              // the image is wider in proportion, so it becomes 400x200.
              if (i_asp > p_asp)
              { ww = w;
                wh = (int)(w/i_asp);
              }
              else
              { ww = (int)(h*i_asp);
                wh = h;
              }

              image       = new Bitmap(ww,wh);
              Graphics ig2= Graphics.FromImage(image);
              ig2.DrawImage(TheImage,new Rectangle(0,0,ww,wh));
              ig2.Dispose();
              break;
          }

          // Compute the coordinates

          Rectangle rt = new Rectangle(x + (w - image.Width) / 2, y + (h - image.Height) / 2, image.Width, image.Height);
          // The result is centred in the area, so the 400x200 example sits 50 pixels down. The
          // shadow offset is 3% of its shorter side, 6 pixels for 400x200.
          int   offs = (int)(Math.Min(rt.Width, rt.Height) * 0.03f);

          // Draw shadow

          if (Shadow)
          {
            g.FillRectangle(br,rt.X + offs,rt.Y + offs,rt.Width,rt.Height);
            g.FillRectangle(br,rt.X + offs + 1,rt.Y + offs + 1,rt.Width,rt.Height);
            g.FillRectangle(br,rt.X + offs + 2,rt.Y + offs + 2,rt.Width,rt.Height);
          }

          // Draw image

          g.DrawImage(image,rt,0,0,rt.Width,rt.Height,GraphicsUnit.Pixel,attr);

          // Clean up

          image.Dispose();
          br.Dispose();
          attr.Dispose();
        }

        // If we have no image, and this is the design mode,
        // draw a grey rectangle with the file name in it

        else if (Parent.Parent.Design)
        {
          // This placeholder appears only in design mode; its text is one sixteenth of the area
          // height and is centred by its typographic measure.
          Color gb          = Color.FromArgb(alpha,160,160,160);
          SolidBrush gray   = new SolidBrush(gb);
          g.FillRectangle(gray,x,y,w,h);

          //------------

          Color rb            = Color.FromArgb(alpha,0,0,0);
          SolidBrush brush    = new SolidBrush(rb);
          Font font           = new Font("Arial",h/16,FontStyle.Regular,GraphicsUnit.Pixel);

          string the_text     = "File";
          if (FileName.Length > 0)
          {
            string fname      = FileName;
            if (Parent.Parent.Substitute != null)
              fname           = Parent.Parent.Substitute(fname);
            the_text         += " \"" + fname + "\"";
          }
          Size size           = g.MeasureString(the_text,font,0,StringFormat.GenericTypographic).ToSize();
          Draw_Text(g,font,brush,the_text,x + w/2 - size.Width/2,y + h/2 - size.Height/2);

          font.Dispose();
          brush.Dispose();
          gray.Dispose();
        }
      }

      return(done);
    }
  }
}
