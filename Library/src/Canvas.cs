/*
 * Builds a document out of content objects placed on pages, measured in twips, where 1440 twips
 * make one inch. The constructor lists the installed printers, allocates the resource lists and
 * calls Reset, which sets the page size, the target device and all defaults. The properties read
 * and write layout state held in TheState. Setters that move the cursor, page or column first call
 * TextJustify(true) to flush pending text, and margin, indent and column setters call ResolveHome
 * to recompute home positions. The Put methods stamp each item with the current page and colours,
 * mark the page dirty and add the item to the ordered contents list. DictSet definitions supply
 * the text for "<key,fallback>" words and resolve references that were waiting for that key.
 */
using System;
using System.Security;
using System.Collections;
using System.Security.Cryptography;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;

namespace Library
{
  public partial class Canvas
  {
    // Printers Definitions
    string[]
      print;
    /// <summary>
    /// Name of the default printer; it stays empty when no printers were found or when listing them
    /// threw.
    /// </summary>
    string
      def;

    // Document Resources
    TheDevice
      device;
    /// <summary>
    /// fonts is indexed by the number LoadFont returns. contents is the ordered drawing list.
    /// contents, sigcaps and sigdates are all hashed, in that order, by MyCRC and MyMD5Hash.
    /// </summary>
    ArrayList
      fonts,
      contents,
      sigcaps,
      sigdates;
    /// <summary>
    /// Definitions keyed by the upper-cased key, so lookups that upper-case the key match
    /// regardless of case.
    /// </summary>
    Hashtable
      dictionary;
    /// <summary>
    /// MyRef entries waiting for a DictSet whose key matches theirs, compared without regard to
    /// case.
    /// </summary>
    ArrayList
      unresolved;
    Hashtable
      bookmarks;

    // Document Controls
    TheState
      state;
    Stack
      stack;

    // Current Event Handlers
    public CallbackCanvasOnNewPage
      OnNewPage;
    public CallbackCanvasDraw
      PagePre,
      PagePost;
    public CallbackCanvasCancel
      Cancel;

    // User Tag
    public object
      Tag;

    // Printing Options
    CanvasPrintPos
      print_pos;
    /// <summary>
    /// Reset sets this back to 0.
    /// </summary>
    int
      page_mark_base;

    // PushText Advanced Options
    int
      space_comma,
      space_period,
      space_exclamation,
      space_question,
      space_colon,
      space_semicolon;

    // Output Options
    string
      c_dir;
    bool
      p_win;
    string
      i_type;

    // Signature Option
    public bool
      SigLock;

    //#region INSTANCE

    //##############################
    // PUBLIC: 'CONSTRUCT/DESTRUCT'
    //##############################
    public Canvas()
    {
      Tag = null;
      print = null;
      def = string.Empty;

      // Listing printers can throw; an exception here is swallowed, leaving print null and def
      // empty while construction goes on.
      try
      {
        string text = string.Empty;

        // Extract list of Printer names installed on this system.
        foreach (string s in PrinterSettings.InstalledPrinters)
        {
          // Names are joined with tabs and split again: printers "A" and "B" give "A\tB", which
          // splits to ["A","B"].
          if(text.Length>0) text+='\t';
          text+=s;
        }

        // With no printers, print stays null, so the Printers property can return null.
        if(text.Length>0)
        {
          // Split the list into an array of individual printer names.
          print = text.Split('\t');

          // Search for the default printer name.
          def = new PrinterSettings().PrinterName;
        }
      }
      catch{}

      device = new TheDevice();

      fonts = new ArrayList();
      contents = new ArrayList();
      sigcaps = new ArrayList();
      sigdates = new ArrayList();
      dictionary = new Hashtable();
      unresolved = new ArrayList();
      bookmarks = new Hashtable();

      state = new TheState();
      stack = new Stack();

      // Reset with no name uses a generic 12240 by 15840 twip page, which is 8.5 by 11 inches,
      // with no printer attached.
      Reset();
    }

    ~Canvas()
    {
      // The finalizer frees resources through Free, which Reset also calls before it clears the
      // lists.
      Free();
    }
    //#endregion


    //#####################
    // PUBLIC: PROPERTIES
    //#####################
    //#region PROPERTIES

    //** INFORMATION **//
    public string[] Printers
    {
      // Null when no printers were found at construction.
      get { return print; }
    }

    public string DefaultPrinter
    {
      get { return def; }
    }

    public string PrinterName
    {
      get { return device.name; }
    }

    public CanvasPrintPos PrintPos
    {
      get { return print_pos; }
      set { print_pos = value; }
    }

    public CanvasRenderMode RenderMode
    {
      get { return state.page.render; }
      set { state.page.render = value; }
    }

    public int PaperSizeWidth
    {
      get { return device.paper.size.Width; }
    }

    public int PaperSizeHeight
    {
      get { return device.paper.size.Height; }
    }

    public int PageSizeWidth
    {
      get { return state.page.psize.Width; }
    }

    public int PageSizeHeight
    {
      get { return state.page.psize.Height; }
    }

    public int PageMaxWidth
    {
      get
      {
        int retval = 0;

        int pages=state.page.total;
        // With no pages recorded, the current page width is returned. Otherwise the result is the
        // widest of pages 1 to total.
        if(pages==0) retval=retval=state.page.psize.Width;
        else for(int i=0;i<pages;i++)
        {
          // GetSize takes 1-based page numbers, hence i+1.
          Size hsize=state.page.GetSize(i+1);
          retval=Math.Max(retval, hsize.Width);
        }

        return retval;
      }
    }

    public int PageMaxHeight
    {
      get
      {
        int retval = 0;

        int pages=state.page.total;
        if(pages==0) retval=state.page.psize.Height;
        else for(int i=0;i<pages;i++)
        {
          Size hsize=state.page.GetSize(i+1);
          retval=Math.Max(retval, hsize.Height);
        }

        return retval;
      }
    }

    public int PageTotal
    {
      get { return state.page.total; }
    }

    public int PageNumber
    {
      get { return state.page.number; }
      set
      {
        int number=value;
        if(number<1)
          throw new Exception("Library.Canvas - Invalid \"PageNumber\"");

        // Flushes the pending line first, so buffered words stay on the page they were typed for
        // before the number changes.
        TextJustify(true);

        state.page.number=number;
        // Moves the cursor to the home position of the newly chosen page.
        HomePage();
      }
    }

    public int PageMarkBase
    {
      get { return page_mark_base; }
      set { page_mark_base=value; }
    }

    public int ColumnTotal
    {
      get { return state.column.total; }
      set
      {
        int total=value;
        if(total<1)
          throw new Exception("Library.Canvas - Invalid \"ColumnTotal\"");

        // Clears the per-column state before the new total takes effect; home positions are then
        // recomputed for the new layout.
        state.column.Reset();
        state.column.total=value;

        state.ResolveHome();
      }
    }

    public int ColumnSpace
    {
      get { return state.column.space; }
      set
      {
        int space=value;
        if(space<0)
          throw new Exception("Library.Canvas - Invalid \"ColumnSpace\"");

        state.column.space=value;

        // Copies the new spacing into every per-column entry that already exists, so they match
        // the global value.
        int count=state.column.list.Count;
        if(count>0)
        {
          for(int i=0;i<count;i++)
            ((InfoColumn)state.column.list[i]).space=value;
        }

        state.ResolveHome();
      }
    }

    public int ColumnNumber
    {
      get { return state.column.number; }
      set
      {
        int number=value;
        if(number<1)
          throw new Exception("Library.Canvas - Invalid \"ColumnNumber\"");

        TextJustify(true);

        state.column.number=value;
        HomeColumn();
      }
    }

    public Rectangle ColumnArea
    {
      get
      {
        // The rectangle of the current column on the current page.
        return state.GetArea(state.page.number, state.column.number);
      }
    }

    public int CursorX
    {
      get { return state.cursor.pdraw.X; }
      set
      {
        TextJustify(true);

        state.cursor.pdraw.X=value;
        // Setting X clears the whole home value, while setting Y below keeps only bit 0. For
        // example, a home of 3 becomes 1 after a Y change and 0 after an X change.
        state.cursor.home=0;
      }
    }

    public int CursorY
    {
      get { return state.cursor.pdraw.Y; }
      set
      {
        TextJustify(true);

        state.cursor.pdraw.Y=value;
        // Keeps bit 0 of home and clears the rest, so a later X change can still tell that X alone
        // was set by hand.
        state.cursor.home&=1;
      }
    }

    public int CursorHome
    {
      get { return state.cursor.home; }
    }

    public int MarginTop
    {
      get { return state.margin.top; }
      set
      {
        state.margin.top=value;

        // Every margin setter recomputes home positions so the cursor home follows the new
        // margins.
        state.ResolveHome();
      }
    }

    public int MarginBottom
    {
      get { return state.margin.bottom; }
      set
      {
        state.margin.bottom=value;

        state.ResolveHome();
      }
    }

    public int MarginLeft
    {
      get { return state.margin.left; }
      set
      {
        state.margin.left=value;

        state.ResolveHome();
      }
    }

    public int MarginRight
    {
      get { return state.margin.right; }
      set
      {
        state.margin.right=value;

        state.ResolveHome();
      }
    }

    public int MarginIndent
    {
      get { return state.para.ifirst; }
      set
      {
        // MarginIndent zeroes the left and right indents and sets only the first-line indent. Its
        // getter returns the same value as IndentFirst.
        state.para.ileft=0;
        state.para.iright=0;
        state.para.ifirst=value;

        state.ResolveHome();
      }
    }

    public int IndentLeft
    {
      get { return state.para.ileft; }
      set
      {
        state.para.ileft=value;

        state.ResolveHome();
      }
    }

    public int IndentRight
    {
      get { return state.para.iright; }
      set
      {
        state.para.iright=value;

        state.ResolveHome();
      }
    }

    public int IndentFirst
    {
      get { return state.para.ifirst; }
      set
      {
        state.para.ifirst=value;

        state.ResolveHome();
      }
    }

    public int Justify
    {
      get { return state.para.justify; }
      set
      {
        int justify=value;

        // Only the values 0 to 3 are accepted; anything else throws and leaves the current setting
        // unchanged.
        switch(justify)
        {
          case 0:
          case 1:
          case 2:
          case 3: break;

          default: throw new Exception("Library.Canvas - Invalid \"Justify\"");
        }

        state.para.justify=justify;
      }
    }

    public decimal LineSpacing
    {
      get { return state.para.spacing; }
      set { state.para.spacing=value; }
    }

    public int SpaceAfterComma
    {
      get { return space_comma; }
      // All the punctuation spacing counts are clamped to at least 1, so 0 or a negative number
      // becomes 1. Reset defaults comma and semicolon to 1 and the others to 2.
      set { space_comma=Math.Max(1,value); }
    }

    public int SpaceAfterPeriod
    {
      get { return space_period; }
      set { space_period=Math.Max(1,value); }
    }

    public int SpaceAfterExclamation
    {
      get { return space_exclamation; }
      set { space_exclamation=Math.Max(1,value); }
    }

    public int SpaceAfterQuestion
    {
      get { return space_question; }
      set { space_question=Math.Max(1,value); }
    }

    public int SpaceAfterColon
    {
      get { return space_colon; }
      set { space_colon=Math.Max(1,value); }
    }

    public int SpaceAfterSemicolon
    {
      get { return space_semicolon; }
      set { space_semicolon=Math.Max(1,value); }
    }

    public string FontName
    {
      get { return state.font.name; }
      set { state.font.name=value; }
    }

    public int FontSize
    {
      get { return state.font.size; }
      set
      {
        int size=value;
        // Clamped to the range 4 to 72: a value of 100 is stored as 72 and a value of 2 as 4.
        if(size<4)  size=4;
        if(size>72) size=72;

        state.font.size=size;
      }
    }

    public bool FontBold
    {
      get { return state.font.bold; }
      set { state.font.bold=value; }
    }

    public bool FontUnder
    {
      get { return state.font.under; }
      set { state.font.under=value; }
    }

    public bool FontItalic
    {
      get { return state.font.italic; }
      set { state.font.italic=value; }
    }

    public bool FontSuper
    {
      get { return state.font.super; }
      set
      {
        state.font.super=value;
        // Superscript and subscript exclude each other. Turning one on clears the other, but
        // turning one off leaves the other as it is.
        if(value==true) state.font.sub=false;
      }
    }

    public bool FontSub
    {
      get { return state.font.sub; }
      set
      {
        state.font.sub=value;
        if(value==true) state.font.super=false;
      }
    }

    public int DrawResolution
    {
      get { return device.ppi; }
      set
      {
        int ppi=value;
        // Clamped to the range 48 to 192; Reset sets it to 96.
        if(ppi<48)  ppi=48;
        if(ppi>192) ppi=192;

        device.ppi=ppi;
      }
    }

    public Color ColorOfText
    {
      get { return state.color.c_text; }
      set { state.color.c_text=value; }
    }

    public Color ColorOfLine
    {
      get { return state.color.c_line; }
      set { state.color.c_line=value; }
    }

    public Color ColorOfFill
    {
      get { return state.color.c_fill; }
      set { state.color.c_fill=value; }
    }

    public string CacheDirectory
    {
      get { return c_dir; }
      // The value is trimmed, so a null value throws here.
      set { c_dir=value.Trim(); }
    }

    public bool PrintWindow
    {
      get { return p_win; }
      set { p_win=value; }
    }

    public string ImageType
    {
      get { return i_type; }
      set
      {
        // Normalised before the check, so " png " is stored as "PNG".
        string type=value.Trim().ToUpper();

        switch(type)
        {
          case "BMP":
          case "TIFF":
          case "PNG":
          case "GIF":
          case "JPEG":
            i_type=type;
            break;

          default:
            throw new Exception("Library.Canvas - Invalid \"ImageType\"");
        }
      }
    }

    public long MyCRC
    {
      get
      {
        int
          i,h;

        ///////////////
        //SectionHead//
        ///////////////
        int cnum=contents.Count;
        int snum=sigcaps.Count;
        int dnum=sigdates.Count;

        // Eight bytes for each item's CRC. For example, 2 contents and 1 signature caption give a
        // 24-byte buffer. The order contents, sigcaps, sigdates shapes the result.
        int size=(cnum+snum+dnum)*8;

        ////////SECTION/////////
        byte[] work=new byte[size];

        h=0;
        for(i=0;i<cnum;i++)
          ByteStream.PutInt64(work, ref h, ((MyContent)contents[i]).MyCRC);
        for(i=0;i<snum;i++)
          ByteStream.PutInt64(work, ref h, ((MySigCap)sigcaps[i]).MyCRC);
        for(i=0;i<dnum;i++)
          ByteStream.PutInt64(work, ref h, ((MySigDate)sigdates[i]).MyCRC);
        ////////////////////////

        CRC32 crc32=new CRC32();

        // The checksum needs Start, then DoData over the whole buffer, then Stop before CRC is
        // read.
        crc32.Start();
        crc32.DoData(work, size);
        crc32.Stop();

        return crc32.CRC;
      }
    }

    public byte[] MyMD5Hash
    {
      get
      {
        int
          i,h;

        ///////////////
        //SectionHead//
        ///////////////
        int cnum=contents.Count;
        int snum=sigcaps.Count;
        int dnum=sigdates.Count;

        // Sixteen bytes for each item's MD5 digest, in the same contents, sigcaps, sigdates order
        // as MyCRC.
        int size=(cnum+snum+dnum)*16;

        ////////SECTION/////////
        byte[] work=new byte[size];

        h=0;
        // Each item's 16-byte digest is copied into the buffer at h, which moves forward by 16
        // each time.
        for(i=0;i<cnum;i++)
          ByteStream.PutFile(work, ref h, 16, ((MyContent)contents[i]).MyMD5Hash);
        for(i=0;i<snum;i++)
          ByteStream.PutFile(work, ref h, 16, ((MySigCap)sigcaps[i]).MyMD5Hash);
        for(i=0;i<dnum;i++)
          ByteStream.PutFile(work, ref h, 16, ((MySigDate)sigdates[i]).MyMD5Hash);
        ////////////////////////

        using(MD5CryptoServiceProvider md5=new MD5CryptoServiceProvider())
          return md5.ComputeHash(work);
      }
    }

    public bool IsSigned
    {
      get
      {
        bool status=true;

        foreach(MySigCap sigcap in sigcaps)
        {
          // True when every non-system signature caption is signed, including when there are none;
          // system captions are ignored.
          if(sigcap.system==false && sigcap.signed==false) 
          {
            status=false;
            break;
          }
        }

        return status;
      }
    }

    public bool IsClean
    {
      get
      {
        bool status=true;

        foreach(MySigCap sigcap in sigcaps)
        {
          // True when no non-system signature caption is signed. A document with no captions is
          // both clean and signed.
          if(sigcap.system==false && sigcap.signed==true) 
          {
            status=false;
            break;
          }
        }

        return status;
      }
    }
    //#endregion

    ///////////////////////
    // PUBLIC: FUNCTIONS //
    ///////////////////////
    //#region FUNCTIONS
    public bool Status()
    {
      return Status(device.name);
    }

    public bool Status(string name)
    {
      bool retval=true;

      // An empty name skips the printer query and reports true. device.name is empty after a Reset
      // with no printer.
      if(name.Length>0)
        retval=Printer.StatusError(name);

      return retval;
    }

    public void Reset()
    {
      string name = string.Empty;

      Reset(name);
    }
    
    public void Reset(string name)
    {
      // The default page is 12240 by 15840 twips, which is 8.5 by 11 inches.
      int x = 12240;
      int y = 15840;

      Reset(name, x, y);
    }

    public void Reset(string name, Size psize)
    {
      Reset(name, psize.Width, psize.Height);
    }

    public void Reset(string name, int x, int y)
    {
      // Each side must be from 1440 to 34560 twips (1 to 24 inches). The check runs before any
      // state is touched.
      if(x<1*1440 || x>24*1440 || y<1*1440 || y>24*1440)
        throw new Exception("Library.Canvas - Page size dimensions must be from 1 to 24 inches");

      //#region DEVICE-CONTROL

      //** CONNECT TO DEVICE OR USE GENERIC PAGE SIZE **//
      if(name.Length==0)
      {
        device.name=string.Empty;
        device.paper.size.Width=x;
        device.paper.size.Height=y;

        device.paper.ppi.Width=96;
        device.paper.ppi.Height=96;
      }
      else
      {
        PrinterSettings ps=new PrinterSettings();

        ps.PrinterName=name;
        if(ps.IsValid)
        {
          device.name=ps.PrinterName;
          // PaperSize is given in hundredths of an inch; multiplying by 1440/100 gives twips, so
          // 850 becomes 12240. The page size itself still comes from x and y.
          device.paper.size.Width=ps.DefaultPageSettings.PaperSize.Width*1440/100;
          device.paper.size.Height=ps.DefaultPageSettings.PaperSize.Height*1440/100;

          Graphics hgraphics=ps.CreateMeasurementGraphics();
          hgraphics.PageUnit=GraphicsUnit.Pixel;
          // The printer's real resolution comes from a measurement Graphics set to pixel units,
          // which is disposed right after.
          device.paper.ppi.Width=(int)hgraphics.DpiX;
          device.paper.ppi.Height=(int)hgraphics.DpiY;
          hgraphics.Dispose();
        }
        else
        {
          // An unknown printer throws before any handler, list or state has been cleared, so the
          // earlier document survives.
          throw new Exception("Library.Canvas - Invalid printer name");
        }
      }

      //** BITMAP RENDERING RESOLUTION **//
      device.ppi=96;

      //#endregion      

      //#region DOCUMENT-RESOURCES

      //** EVENT HANDLERS **//
      OnNewPage=null;
      // Reset detaches every event handler, so callers must attach them again after each Reset.
      PagePre=null;
      PagePost=null;
      Cancel=null;

      //** INTERNAL STATES **//      
      Free();
      // Resources are freed and every document list is emptied before the page state is rebuilt.
      stack.Clear();

      fonts.Clear();
      contents.Clear();
      sigcaps.Clear();
      sigdates.Clear();
      dictionary.Clear();
      unresolved.Clear();
      bookmarks.Clear();

      //#endregion

      //#region BUILD-A-PAGE

      //** (RE)INITIALIZE BASIC STATE **//
      state.Reset();

      //** PAGE SIZE **//
      state.page.psize.Width=x;
      state.page.psize.Height=y;

      //** PAGE RENDERING MODE **//
      state.page.render=CanvasRenderMode.RenderByGroup;

      //** BUILD THE FIRST PAGE **//
      state.page.number++;
      // The page number is advanced past its reset value to start the first page, and page marks
      // count from 0 again.
      page_mark_base=0;

      //#endregion

      //#region PRINTING-OPTIONS

      //** METHODS **//
      print_pos=CanvasPrintPos.UpperLeft;

      //#endregion

      HomePage();

      //#region TEXTINPUT-OPTIONS

      //** DEFAULT SPACING AFTER VARIOUS PUNCTUATION MARKS **//
      space_comma=1;
      // Default punctuation spacing: two spaces after sentence and clause marks, one after comma
      // and semicolon.
      space_period=2;
      space_exclamation=2;
      space_question=2;
      space_colon=2;
      space_semicolon=1;

      //#endregion

      //#region OUTPUT-OPTIONS

      //** BITMAP CACHE DIRECTORY **//
      c_dir=string.Empty;

      // Print window on, no cache directory and BMP output are the defaults.
      p_win=true;

      //** BITMAP OUTPUT FILE FORMAT **//
      i_type="BMP";

      //#endregion

      //#region SIGNATURES!
      SigLock=false;
      //#endregion
    }

    public void DictClear()
    {
      // Drops all definitions along with any references still waiting to be resolved.
      dictionary.Clear();
      unresolved.Clear();
    }

    public void DictSet(string key, string text)
    {
      // The new definition is built with an empty table.
      Hashtable table=new Hashtable(); // Used to create a Dictionary
      DictSet(key, text, table);
    }

    public void DictSet(string key, string text, Hashtable table)
    {
      MyDef def=new MyDef(key, text, table);
      // The key is stored upper-case, so a redefinition with any case replaces the old entry.
      dictionary[key.ToUpper()]=def;

      //** SCAN FOR ANY UNRESOLVED REFERENCES **//
      for(int i=unresolved.Count;i>0;i--)
      {
        // The loop walks backwards so that RemoveAt never shifts an entry that has not been
        // visited yet.
        int j=i-1;
        MyRef reference=(MyRef)unresolved[j];

        // Case-insensitive, matching the upper-cased dictionary keys.
        if(string.Compare(key, reference.key, true)==0)
        {
          reference.Resolve(def);
          unresolved.RemoveAt(j);
        }
      }
    }

    public void NewParagraph()
    {
      // TextJustify flushes the pending line and returns a size that NextParagraph uses to
      // advance.
      int size=TextJustify(true);
      NextParagraph(size);
    }

    public void NewColumn()
    {
      TextJustify(true);

      NextColumn();
    }

    public void NewPage()
    {
      TextJustify(true);

      NextPage();
    }

    public Size Measure(string text)
    {
      //** FIGURE THE SIZE **//
      Bitmap hbitmap=new Bitmap(1,1);
      // A 1x1 bitmap exists only to obtain a Graphics object for measuring text.
      Graphics hgraphics=Graphics.FromImage(hbitmap);

      string data=string.Empty;
      // Split() with no arguments splits on any whitespace, and runs of whitespace give empty
      // entries, which the size check below skips.
      string[] words=text.Split();
      int nword=words.Length;

      if(nword>0)
      {
        for(int i=0;i<nword;i++)
        {
          string word=words[i];
          int size=word.Length;

          if(size>0)
          {
            // From here size is the index of the last character.
            size--;

            //** IGNORE MACRO WORDS; THEY MAY CONTAIN SPACE **//
            if(word[0]=='{' && word[size]=='}') continue;

            //** CHECK FOR DEFINED WORDS **//
            if(word[0]=='<' && word[size]=='>')
            {
              // Strips both brackets: "<NAME,Bob>" has length 10, size goes from 9 to 8, and
              // Substring(1,8) gives "NAME,Bob".
              size--;
              string[] split=word.Substring(1, size).Split(',');
              word=string.Empty;

              // Anything other than exactly one comma leaves the word empty, so it is dropped.
              if(split.Length==2)
              {
                object res=dictionary[split[0].ToUpper()];

                // A defined key supplies its resolved text; an undefined key falls back to the
                // text after the comma.
                if(res is MyDef) 
                  word=((MyDef)res).Resolve(split[1]);
                else
                  word=split[1];
              }                
            }

            //** TEST FOR TEXT **//
            if(word.Length>0)
            {
              if(data.Length>0)
              {
                char c=data[data.Length-1];
                // Measurement puts two spaces after '.' or ':' and one after anything else; it
                // does not use the SpaceAfter settings.
                if(c=='.' || c==':') data+="  "; else data+=" ";
              }
              data+=word;
            }
          }
        }
      }
      // Underscores are turned into spaces only after splitting, so "a_b" stays one word yet
      // measures as "a b".
      data=data.Replace('_',' ');

      // Macro words were skipped, so font commands inside the text do not change the font used
      // here; only the current font state counts.
      int nfont=LoadFont(state.font.name,
        state.font.size, state.font.bold,state.font.under,state.font.italic, state.font.super, state.font.sub);
      MyFont mfont=(MyFont)fonts[nfont];

      // Measured at the device's vertical resolution.
      Size retval=TextSize(data, mfont, device.paper.ppi.Height, hgraphics);

      hgraphics.Dispose();
      hbitmap.Dispose();

      return retval;
    }

    public void PutImage(Point pdraw, Size sdraw, string fname, bool cache)
    {
      PutImage(pdraw.X, pdraw.Y, sdraw.Width, sdraw.Height, fname, cache);
    }

    public void PutImage(Point pdraw, Size sdraw, Bitmap bshow, bool cache)
    {
      PutImage(pdraw.X, pdraw.Y, sdraw.Width, sdraw.Height, bshow, cache);
    }

    public void PutImage(int px, int py, int sx, int sy, string fname, bool cache)
    {
      if(File.Exists(fname))
      {
        Bitmap bshow=Picture.SafeLoad(fname);
        PutImage(px, py, sx, sy, bshow, cache);
      }
      else
      {
        // The placeholder size converts twips to pixels at 96 per inch, so 1440 twips give 96
        // pixels, with at least 1 pixel per side.
        int wide=Math.Max(1, sx*96/1440);
        int tall=Math.Max(1, sy*96/1440);

        Bitmap bshow=new Bitmap(wide, tall);
        Graphics g=Graphics.FromImage(bshow);

        g.FillRectangle(Brushes.LightGray, 0,0, wide,tall);
        g.DrawRectangle(Pens.DarkGray, 0,0, wide,tall);
  
        Font f=new Font("Microsoft Sans Serif", 12, FontStyle.Regular, GraphicsUnit.Pixel);
        Size m=g.MeasureString(fname, f).ToSize();
        // Centres the missing file's name; the offset goes negative when the name is wider than
        // the box.
        int cx=(wide-m.Width)/2;
        int cy=(tall-m.Height)/2;
        g.DrawString(fname, f, Brushes.Black, cx, cy);
        f.Dispose();

        g.Dispose();

        PutImage(px, py, sx, sy, bshow, cache);
      }
    }

    public void PutImage(int px, int py, int sx, int sy, Bitmap bshow, bool cache)
    {
      int
        i,count;

      MyImage content=new MyImage();

      content.page=state.page.number;

      // Zero means use the cursor, so an explicit coordinate of 0 can't be given here.
      if(px==0) content.pdraw.X=state.cursor.pdraw.X; else content.pdraw.X=px;
      if(py==0) content.pdraw.Y=state.cursor.pdraw.Y; else content.pdraw.Y=py;

      // A zero size means natural size at 96 pixels per inch: a 192-pixel-wide bitmap becomes 2880
      // twips.
      if(sx==0) content.sdraw.Width=bshow.Width*1440/96;  else content.sdraw.Width=sx;
      if(sy==0) content.sdraw.Height=bshow.Height*1440/96;else content.sdraw.Height=sy;

      long crc=0;
      // A long in Tag is used as a ready-made CRC; otherwise the checksum is computed from the
      // bitmap.
      if(bshow.Tag is long) crc=(long)bshow.Tag;
      else crc=Imaging.CRC32(bshow);

      //** HUNT FOR REFERENCE IMAGE **//
      if(crc!=0)
      {
        count=contents.Count;
        // The loop does not stop at a match, so the last earlier image with the same CRC becomes
        // the reference.
        for(i=0;i<count;i++)
        {
          MyContent data=(MyContent)contents[i];
          if(data is MyImage)
            if(((MyImage)data).crc==crc) content.refer=i;
        }
      }

      // Only an image that refers to no earlier one keeps its own bitmap, CRC and cache flag, so a
      // repeated bitmap is stored once.
      if(content.refer==-1)
      {
        content.crc=crc;
        content.cache=cache;
        content.bshow=bshow;
      }
 
      Dirty(content.page, 2);
      contents.Add(content);
    }

    public void PutPolygon(Point[] points, int wide, bool d_line, bool d_fill)
    { 
      bool insert = false;
      PutPolygon(points, wide, d_line, d_fill, insert);
    }

    public void PutPolygon(Point[] points, int wide, bool d_line, bool d_fill, bool insert)
    {
      int
        i;

      // Fewer than three points throw, since they cannot form a polygon.
      if(points.Length<3)
        throw new Exception("Library.Canvas - Invalid number of points");

      // With neither outline nor fill requested, nothing is added.
      if(d_line==true || d_fill==true)
      {
        // Line width is clamped to the range 1 to 360.
        if(wide<1)   wide=1;
        if(wide>360) wide=360;

        MyPoly content=new MyPoly();

        content.page=state.page.number;
        content.points=points;
        content.wide=wide;
        content.d_line=d_line;
        content.d_fill=d_fill;
        content.c_line=state.color.c_line;
        content.c_fill=state.color.c_fill;

        // The page is marked dirty once for each colour actually used, tested by ColorTest.
        if(content.d_line==true) 
          Dirty(content.page, ColorTest(content.c_line));
        if(content.d_fill==true) 
          Dirty(content.page, ColorTest(content.c_fill));

        if(insert==true)
        {
          // Insert mode places the shape right after the last image: with [text, image, line] it
          // goes in at index 2. With no image at all it goes to the front.
          for(i=contents.Count;i>0;i--)
          {
            if(((MyContent)contents[i-1]) is MyImage) break;
          }
          contents.Insert(i, content);
        }
        else contents.Add(content);
      }
    }

    public void PutLine(Point a, Point b, int wide)
    {
      bool insert=false;

      PutLine(a, b, wide, insert);
    }

    public void PutLine(Point a, Point b, int wide, bool insert)
    {
      PutLine(a.X, a.Y, b.X, b.Y, wide, insert);
    }

    public void PutLine(int ax, int ay, int bx, int by, int wide)
    {
      bool insert=false;
      PutLine(ax, ay, bx, by, wide, insert);
    }

    public void PutLine(int ax, int ay, int bx, int by, int wide, bool insert)
    {
      int
        i;

      if(wide<1)   wide=1;
      if(wide>360) wide=360;

      MyLine content=new MyLine();

      content.page=state.page.number;

      content.a.X=ax;
      content.a.Y=ay;
      content.b.X=bx;
      content.b.Y=by;

      content.wide=wide;

      content.c_line=state.color.c_line;

      // The page is marked dirty according to the line colour before the line is added.
      Dirty(content.page, ColorTest(content.c_line));

      if(insert==true)
      {
        for(i=contents.Count;i>0;i--)
        {
          // Same placement as polygons: right after the last image, or at the front when there is
          // none.
          if(((MyContent)contents[i-1]) is MyImage) break;
        }
        contents.Insert(i, content);
      }
      else contents.Add(content);
    }

    public void PutText(string text)
    {
      bool join=false;

      PutText(text, join);
    }

    public void PutText(string text, bool join)
    {
      //** FIGURE THE SIZE **//
      Bitmap hbitmap=new Bitmap(1, 1);
      Graphics hgraphics=Graphics.FromImage(hbitmap);

      // -1 means the font must be loaded again before the next visible word.
      int
        nfont=-1;

      //** WORD WRAP **//
      //** {} MACRO COMMANDS WITHIN **//
      //** <> DEFINED COMMANDS WITHIN **//
      string[] words=text.Split();

      int
        nword=words.Length;

      if(nword>0)
      {
        //** SUCCESSIVE WORD PROCESSING **//
        for(int i=0;i<nword;i++)
        {
          string word=words[i];
          int size=word.Length;

          if(size>0)
          {
            size--;            

            if(word[0]=='{' && word[size]=='}')
            {
              //** MACRO WORD PROCESSING **//
              size--;
              // "{}" leaves size at 0 and is skipped; "{X}" passes "X" to TextCommand.
              if(size>0)
              {
                // A true result means the command changed font state, so the next word loads the
                // font again.
                if(TextCommand(word.Substring(1,size)))
                  nfont=-1;
              }
              continue;
            }

            //** CHECK FOR FONT CHANGE **//
            if(nfont==-1)
              nfont=LoadFont(state.font.name,
                state.font.size, state.font.bold,state.font.under,state.font.italic, state.font.super, state.font.sub);

            //** CHECK FOR DEFINED WORDS **//
            string found=string.Empty;
            if(word[0]=='<' && word[size]=='>')
            {
              size--;
              string[] split=word.Substring(1, size).Split(',');
              word=string.Empty;

              if(split.Length==2)
              {
                object res=dictionary[split[0].ToUpper()];

                if(res is MyDef) 
                  word=((MyDef)res).Resolve(split[1]);
                else
                {
                  word=split[1];
                  // The undefined key is handed to WordAppend together with the fallback text.
                  found=split[0];
                }
              }                
            }

            //** TEST FOR TEXT **//
            if(word.Length>0)
            {
              WordAppend(word, join, nfont, hgraphics, found);
              // join applies only to the first word that produces text; later words are separated
              // normally.
              join=false;
            }
          }
        }
      }

      hgraphics.Dispose();
      hbitmap.Dispose();
    }

    public void PutMacro(Point pdraw, Size sdraw, string fname)
    {
      PutMacro(pdraw.X, pdraw.Y, sdraw.Width, sdraw.Height, fname);
    }

    public void PutMacro(Point pdraw, Size sdraw, MacroList macro)
    {
      PutMacro(pdraw.X, pdraw.Y, sdraw.Width, sdraw.Height, macro);
    }

    public void PutMacro(int px, int py, int sx, int sy, string fname)
    {
      if(File.Exists(fname))
      {
        // The macro is built from the file's whole text.
        MacroList macro=new MacroList(TextFile.Read(fname));
        PutMacro(px, py, sx, sy, macro);
      }
      else
      {
        MacroList macro=new MacroList();

        // Placeholder macro: a light grey filled unit square with a dark grey border and the file
        // name centred at (0.5, 0.5), size 0.1.
        RectangleF norm=new RectangleF(0.0f, 0.0f, 1.0f, 1.0f);

        MacroPath fill=new MacroPath();
        fill.TheColor=Color.LightGray;
        fill.Path.AddRectangle(norm);
        fill.Fill=true;

        MacroPath draw=new MacroPath();
        draw.TheColor=Color.DarkGray;
        draw.Path.AddRectangle(norm);
        draw.Draw=true;
        draw.Wide=0.01f;

        macro.Add(fill);
        macro.Add(draw);

        MacroText text=new MacroText();
        text.TheColor=Color.Black;
        text.ThePoint=new PointF(0.5f, 0.5f);
        text.XAlign=MacroXAlign.Center;
        text.YAlign=MacroYAlign.Center;
        text.Text=fname;
        text.FName="Microsoft Sans Serif";
        text.FSize=0.1f;

        macro.Add(text);

        PutMacro(px, py, sx, sy, macro);
      }
    }

    //#endregion
  }
}
