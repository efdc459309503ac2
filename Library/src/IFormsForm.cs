/*
 * Holds an electronic form as a list of IFormsPage objects plus form-level settings, script bodies
 * and a Packet of custom properties. FileOut writes these to a binary file: a FileHead header, a
 * marker byte, length-prefixed UTF-8 fields, then one record per page. FileIn reads the same
 * layout back, and GetTitle and FormItem.Load read only its leading fields. Most of the other
 * methods walk List in order and hand the work to each page: rendering, printing, status,
 * signatures and data lookup. Host behaviour comes in through delegate fields, and each one is
 * called only when it is non-null.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text;
using System.Globalization;
using System.Collections;
using System.Windows.Forms;
using Library;

namespace Library
{
    /// <summary>
    /// Callers read and write the public fields directly, and nothing guards them. Only PropSet
    /// marks Dirty on its own. FileIn and Import rebuild the whole object and reset every stored
    /// field first.
    /// </summary>
    public class IFormsForm
    {
        #region Construct

        /// <summary>
        /// FileOut and FileIn set this to the full file name passed to them. Import copies it from
        /// the source form.
        /// </summary>
        public string FileName;
        /// <summary>
        /// Holds the folder part of FileName up to and including the last directory separator, as
        /// GetPath computes it.
        /// </summary>
        public string Path;
        /// <summary>
        /// Holds the file name without its folder, cut at the first '!' or, failing that, at the
        /// first '.' (see GetName).
        /// </summary>
        public string Name;
        /// <summary>
        /// Written as the first field after the marker byte. FileIn reads it only when the marker
        /// is above 8, so older files keep the default "1".
        /// </summary>
        public string Ver;
        public string Title;
        /// <summary>
        /// Stored with a 16-bit length prefix and read only when the marker is above 7. Otherwise
        /// it stays empty.
        /// </summary>
        public string Tree;
        /// <summary>
        /// This and the next three hold script bodies. Scripts wraps each non-blank one in a named
        /// Sub block, and the file stores each with a 32-bit length prefix.
        /// </summary>
        public string OnSetup;
        public string OnEntry;
        public string OnExit;
        public string OnStatus;
        /// <summary>
        /// Stored as a 16-bit length-prefixed string and always read, whatever the marker.
        /// </summary>
        public string Notes;
        /// <summary>
        /// Holds either literal text or a "{name}" reference to a data item. SortBy and FullTitle
        /// resolve a reference through GetData. The file format does not store it.
        /// </summary>
        public string Index;

        /// <summary>
        /// The file format does not store this. It can be set only directly or through PropSet with
        /// a Boolean.
        /// </summary>
        public bool AutoRecur;

        public string FontName;
        /// <summary>
        /// Both sizes are written as 16-bit values and read only when the marker is above 2.
        /// </summary>
        public int FontSizeMin;
        public int FontSizeMax;

        /// <summary>
        /// Both colors are stored as packed ARGB integers. ToCanvas uses ColorOfData for text and
        /// lines.
        /// </summary>
        public Color ColorOfData;
        public Color ColorOfSig;

        public string ImageType;
        public string PrintPack;
        public string Contract;
        /// <summary>
        /// Each flag is written as one byte, 255 for true and 0 for false. On reading, any nonzero
        /// byte counts as true.
        /// </summary>
        public bool NoPrint;
        public bool NoPartial;

        /// <summary>
        /// PropGet and PropSet fall back to this for any name that is not built in. The file stores
        /// it in its TextOut form.
        /// </summary>
        public Packet Custom;

        /// <summary>
        /// Stored as a 16-bit length-prefixed string and read only when the marker is above 6.
        /// </summary>
        public string LangKey;

        /// <summary>
        /// Every loop in this class casts each element to IFormsPage, so anything else placed here
        /// throws InvalidCastException when the list is next walked.
        /// </summary>
        public ArrayList List;

        /// <summary>
        /// When above zero, FullName and FullTitle append it as "#n". The file format does not
        /// store it, and FileIn and Import reset it to 0.
        /// </summary>
        public int Number;

        /// <summary>
        /// PropSet sets this when it changes a value. Clean reports it and clears it.
        /// </summary>
        public bool Dirty;

        /// <summary>
        /// Writable copies of the current culture's formats, taken at construction. FileIn and
        /// Import leave them untouched.
        /// </summary>
        public NumberFormatInfo InfoNumber;
        public DateTimeFormatInfo InfoDateTime;

        public bool Design;

        /// <summary>
        /// Host hooks. DoScript calls Execute, Clean calls Status and SignatureGet calls Signature,
        /// each only when the delegate is non-null. FileIn and Import leave all the delegates
        /// unchanged.
        /// </summary>
        public CallbackExecute Execute;
        public CallbackStatus Status;
        public CallbackSignature Signature;
        public CallbackGetString GetString;
        public CallbackGetElement GetElement;
        public CallbackGetInit GetInit;

        /// <summary>
        /// These defaults are repeated in FileIn and Import. A default changed here has to be
        /// changed in both of those as well, or a loaded or imported form will differ from a new
        /// one.
        /// </summary>
        public IFormsForm()
        {
            // Initialize Members
            FileName = string.Empty;
            Path = string.Empty;
            Name = string.Empty;
            Ver = "1";
            Title = string.Empty;
            Tree = string.Empty;
            OnSetup = string.Empty;
            OnEntry = string.Empty;
            OnExit = string.Empty;
            OnStatus = string.Empty;
            Notes = string.Empty;
            Index = string.Empty;
            AutoRecur = false;
            FontName = "Microsoft Sans Serif";
            FontSizeMin = 8;
            FontSizeMax = 11;
            ColorOfData = Color.Black;
            ColorOfSig = Color.Black;
            ImageType = "BMP";
            PrintPack = string.Empty;
            Contract = string.Empty;
            NoPrint = false;
            NoPartial = false;
            Custom = new Packet();
            LangKey = "en-us";
            List = new ArrayList();
            Number = 0;
            Dirty = false;
            // Clone returns an independent copy, so edits to these two objects do not reach the
            // culture shared by the rest of the process.
            InfoNumber = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            InfoDateTime = (DateTimeFormatInfo)CultureInfo.CurrentCulture.DateTimeFormat.Clone();
            Design = false;
        }

        /// <summary>
        /// Runs at garbage collection and passes Free on to every page. It neither clears List nor
        /// touches the file.
        /// </summary>
        ~IFormsForm()
        {
            // Clean up memory
            Free();
        }

        #endregion

        #region Accessors

        /// <summary>
        /// Builds one script text: the four form-level handlers in a fixed order, then each page's
        /// Scripts in List order. A handler that is empty or only whitespace after Trim is left out
        /// entirely. For example, OnEntry "x=1" alone yields "\r\n\r\nSub Entry
        /// {}\r\nx=1\r\nEndSub\r\n".
        /// </summary>
        public string Scripts
        {
            get
            {
                // Create
                string s = string.Empty;
                // Script
                s += (OnSetup.Trim().Length == 0) ? string.Empty : "\r\n\r\nSub Setup  {}\r\n" + OnSetup + "\r\nEndSub\r\n";
                // The extra spaces after Entry, Exit and Status bring all four Sub headers to the
                // same width.
                s += (OnEntry.Trim().Length == 0) ? string.Empty : "\r\n\r\nSub Entry  {}\r\n" + OnEntry + "\r\nEndSub\r\n";
                s += (OnExit.Trim().Length == 0) ? string.Empty : "\r\n\r\nSub Exit   {}\r\n" + OnExit + "\r\nEndSub\r\n";
                s += (OnStatus.Trim().Length == 0) ? string.Empty : "\r\n\r\nSub Status {}\r\n" + OnStatus + "\r\nEndSub\r\n";
                // Loop
                int count = List.Count;
                for (int i = 0; i < count; i++)
                {
                    // Cast
                    IFormsPage iPage = (IFormsPage)List[i];
                    // Add
                    s += iPage.Scripts;
                }
                // Return
                return s;
            }
        }

        /// <summary>
        /// Concatenates Title, the raw Index and, when Index has the "{name}" form, the resolved
        /// data value. With Title "Lease", Index "{Unit}" and Unit holding "A1", the result is
        /// "Lease{Unit}A1". If the reference matches no data, nothing is added after the raw Index.
        /// </summary>
        public string SortBy
        {
            get
            {
                string s = string.Empty;
                s += this.Title;
                s += this.Index;
                if (Index.StartsWith("{") && Index.EndsWith("}"))
                {
                    string idx = string.Empty;
                    // The substring drops the enclosing braces and Trim removes inner spaces, so
                    // "{ Unit }" looks up "Unit". "{}" looks up the empty name.
                    IFormsData iData = GetData(Index.Substring(1, Index.Length - 2).Trim());
                    if (iData != null) idx = iData.ToString();
                    s += idx;
                }
                return s;
            }
        }

        /// <summary>
        /// Uses "Unknown" when Title is empty. A literal Index is added in parentheses with a
        /// leading space. A "{name}" reference is left out rather than resolved, and Number is
        /// never shown.
        /// </summary>
        public string RootTitle
        {
            get
            {
                string s = string.Empty;
                if (Title.Length > 0)
                {
                    s += Title;
                }
                else
                {
                    s += "Unknown";
                }
                if (Index.Length > 0)
                {
                    if (!Index.StartsWith("{") || !Index.EndsWith("}"))
                    {
                        s += " (" + Index + ")";
                    }
                }
                return s;
            }
        }

        /// <summary>
        /// Joins Name and the raw Index with no space, braces included, so "Lease" with "{Unit}"
        /// gives "Lease({Unit})".
        /// </summary>
        public string RootName
        {
            get
            {
                string s = string.Empty;
                s += Name;
                if (Index.Length > 0)
                {
                    s += "(" + Index + ")";
                }
                return s;
            }
        }

        /// <summary>
        /// Like RootTitle, but it resolves a "{name}" reference and may append Number. With an
        /// empty Title, Index "B" and Number 2, it returns "Unknown (B) #2". With Index "{Ref}"
        /// resolving to "7", it returns "Unknown (7)" and Number is dropped.
        /// </summary>
        public string FullTitle
        {
            get
            {
                string s = string.Empty;
                if (Title.Length > 0)
                {
                    s += Title;
                }
                else
                {
                    s += "Unknown";
                }
                // The flag stays true for an empty or literal Index and becomes false once a
                // reference is handled. An unmatched reference still gives " ()" and also
                // suppresses the number.
                bool index = true;
                if (Index.Length > 0)
                {
                    if (Index.StartsWith("{") && Index.EndsWith("}"))
                    {
                        string idx = string.Empty;
                        IFormsData iData = GetData(Index.Substring(1, Index.Length - 2).Trim());
                        if (iData != null) idx = iData.ToString();
                        s += " (" + idx + ")";
                        index = false;
                    }
                    else
                    {
                        s += " (" + Index + ")";
                    }
                }
                if (index && Number > 0)
                {
                    s += " #" + Number.ToString();
                }
                return s;
            }
        }

        /// <summary>
        /// Builds Name, then "(Index)" when Index is set, then "#n" when Number is positive.
        /// "Lease" with no Index and Number 2 gives "Lease#2".
        /// </summary>
        public string FullName
        {
            get
            {
                string s = string.Empty;
                s += Name;
                if (Index.Length > 0)
                {
                    s += "(" + Index + ")";
                }
                if (Number > 0)
                {
                    s += "#" + Number.ToString();
                }
                return s;
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Calls Free on each page but leaves List and its entries in place. FileIn and Import call
        /// List.Clear right after this.
        /// </summary>
        public void Free()
        {
            // Loop
            int count = List.Count;
            for (int i = 0; i < count; i++)
            {
                // Cast
                IFormsPage fPage = (IFormsPage)List[i];
                // Free
                fPage.Free();
            }
        }

        #endregion

        #region Files

        /// <summary>
        /// Writes the whole form to the file. FileMode.Create replaces any existing file. The field
        /// order and prefix widths here must match FileIn, GetTitle and FormItem.Load exactly, or
        /// every field after the mismatch is misread. The name fields are updated only after the
        /// stream has closed without an exception.
        /// </summary>
        public void FileOut(string fname)
        {
            // Create file
            FileStream writeStream = new FileStream(fname, FileMode.Create, FileAccess.Write);
            try
            {

            // Write file header info
            IFormsHead head = new IFormsHead();
            // The header comes first, followed by the marker byte 9. Readers compare each optional
            // field against that marker, and 9 passes every gate, so a file written here is read
            // back in full.
            head.Write(writeStream);

            // Convert to UTF-8
            UTF8Encoding UTF8 = new UTF8Encoding();

            // Write Data

            // Header
            ByteStream.PutByte(writeStream, 9);

            // Version
            byte[] byteBuffer = UTF8.GetBytes(Ver);
            // Each length prefix counts UTF-8 bytes, not characters. A string holding one two-byte
            // character gets a prefix of 2.
            int count = byteBuffer.Length;
            ByteStream.PutInt16(writeStream, (short)count);
            writeStream.Write(byteBuffer, 0, count);

            // Title
            byteBuffer = UTF8.GetBytes(Title);
            count = byteBuffer.Length;
            ByteStream.PutInt16(writeStream, (short)count);
            writeStream.Write(byteBuffer, 0, count);

            // Tree
            byteBuffer = UTF8.GetBytes(Tree);
            count = byteBuffer.Length;
            ByteStream.PutInt16(writeStream, (short)count);
            writeStream.Write(byteBuffer, 0, count);

            // Setup
            byteBuffer = UTF8.GetBytes(OnSetup);
            count = byteBuffer.Length;
            // The four script bodies take 32-bit length prefixes, where every other string here
            // takes a 16-bit one. Readers check these four lengths with CheckCount.
            ByteStream.PutInt32(writeStream, count);
            writeStream.Write(byteBuffer, 0, count);

            // Entry
            byteBuffer = UTF8.GetBytes(OnEntry);
            count = byteBuffer.Length;
            ByteStream.PutInt32(writeStream, count);
            writeStream.Write(byteBuffer, 0, count);

            // Exit
            byteBuffer = UTF8.GetBytes(OnExit);
            count = byteBuffer.Length;
            ByteStream.PutInt32(writeStream, count);
            writeStream.Write(byteBuffer, 0, count);

            // Status
            byteBuffer = UTF8.GetBytes(OnStatus);
            count = byteBuffer.Length;
            ByteStream.PutInt32(writeStream, count);
            writeStream.Write(byteBuffer, 0, count);

            // Notes
            byteBuffer = UTF8.GetBytes(Notes);
            count = byteBuffer.Length;
            ByteStream.PutInt16(writeStream, (short)count);
            writeStream.Write(byteBuffer, 0, count);

            // Font
            byteBuffer = UTF8.GetBytes(FontName);
            count = byteBuffer.Length;
            ByteStream.PutInt16(writeStream, (short)count);
            writeStream.Write(byteBuffer, 0, count);
            // The sizes go out right after the font name, in the order min then max, which is the
            // order FileIn reads them back.
            ByteStream.PutInt16(writeStream, (short)FontSizeMin);
            ByteStream.PutInt16(writeStream, (short)FontSizeMax);

            // Color
            ByteStream.PutInt32(writeStream, ColorOfData.ToArgb());
            // ToArgb packs alpha, red, green and blue into one int, and Color.FromArgb in FileIn
            // unpacks it.
            ByteStream.PutInt32(writeStream, ColorOfSig.ToArgb());

            // Image
            byteBuffer = UTF8.GetBytes(ImageType);
            count = byteBuffer.Length;
            ByteStream.PutInt16(writeStream, (short)count);
            writeStream.Write(byteBuffer, 0, count);

            // Print Pack
            byteBuffer = UTF8.GetBytes(PrintPack);
            count = byteBuffer.Length;
            ByteStream.PutInt16(writeStream, (short)count);
            writeStream.Write(byteBuffer, 0, count);

            // Contract
            byteBuffer = UTF8.GetBytes(Contract);
            count = byteBuffer.Length;
            ByteStream.PutInt16(writeStream, (short)count);
            writeStream.Write(byteBuffer, 0, count);

            // Flag
            if (NoPrint)
            {
                // The flag bytes are written unconditionally, and FileIn reads them only when the
                // marker is above 4.
                ByteStream.PutByte(writeStream, 255);
            }
            else
            {
                ByteStream.PutByte(writeStream, 0);
            }

            // Flag
            if (NoPartial)
            {
                ByteStream.PutByte(writeStream, 255);
            }
            else
            {
                ByteStream.PutByte(writeStream, 0);
            }

            // Custom
            string s = Custom.TextOut();
            // The Packet's text form is stored like any other short string. FileIn passes it back
            // through TextIn.
            byteBuffer = UTF8.GetBytes(s);
            count = byteBuffer.Length;
            ByteStream.PutInt16(writeStream, (short)count);
            writeStream.Write(byteBuffer, 0, count);

            // Language
            byteBuffer = UTF8.GetBytes(LangKey);
            count = byteBuffer.Length;
            ByteStream.PutInt16(writeStream, (short)count);
            writeStream.Write(byteBuffer, 0, count);

            // Loop
            count = List.Count;
            // Each page record starts with the type byte 1, followed by whatever
            // IFormsPage.FileOut writes. A single 0 byte after the loop ends the list, and the
            // switch in FileIn stops on it.
            for (int i = 0; i < count; i++)
            {
                // Cast
                IFormsPage iPage = (IFormsPage)List[i];
                // Record Type Marker
                ByteStream.PutByte(writeStream, 1);
                // Write
                iPage.FileOut(writeStream);
            }

            // End of Records Marker
            ByteStream.PutByte(writeStream, 0);

            }
            finally
            {
                // Close output stream
                writeStream.Close();
            }

            // Track name
            FileName = fname;
            // Given "dir/sub/Lease!2.ext" with '/' as the separator, Path becomes "dir/sub/" and
            // Name becomes "Lease".
            Path = GetPath(fname);
            Name = GetName(fname);
        }

        /// <summary>
        /// Loads a form, replacing everything held now. Pages are freed and cleared and every
        /// stored field returns to its constructor default before the file is even checked. A
        /// missing file therefore leaves an empty form and throws. An exception partway through
        /// leaves the fields and pages read so far in place.
        /// </summary>
        public void FileIn(string fname)
        {
            // Free old
            Free();
            // Free runs first so each old page releases what it holds, and Clear then drops the
            // pages.
            List.Clear();

            // Init
            FileName = string.Empty;
            Path = string.Empty;
            Name = string.Empty;
            Ver = "1";
            Title = string.Empty;
            Tree = string.Empty;
            OnSetup = string.Empty;
            OnEntry = string.Empty;
            OnExit = string.Empty;
            OnStatus = string.Empty;
            Notes = string.Empty;
            Index = string.Empty;
            AutoRecur = false;
            FontName = "Microsoft Sans Serif";
            FontSizeMin = 8;
            FontSizeMax = 11;
            ColorOfData = Color.Black;
            ColorOfSig = Color.Black;
            ImageType = "BMP";
            PrintPack = string.Empty;
            Contract = string.Empty;
            NoPrint = false;
            NoPartial = false;
            Custom = new Packet();
            LangKey = "en-us";
            Number = 0;
            Dirty = false;

            // Check
            if (File.Exists(fname))
            {
                // Create stream for reading
                FileStream readStream = new FileStream(fname, FileMode.Open, FileAccess.Read);
                // The finally block closes the stream whether parsing finishes, throws on a bad
                // record type or fails inside a page.
                try
                {

                // Test head
                IFormsHead head = new IFormsHead();
                // The header is checked before any field is read, and the name fields are set only
                // after this call returns.
                head.Test(readStream);

                // Track name
                FileName = fname;
                // The name fields are set before the body is parsed, so they stay set even if a
                // later field fails to read.
                Path = GetPath(fname);
                Name = GetName(fname);

                // Convert to UTF-8
                UTF8Encoding UTF8 = new UTF8Encoding();

                // Read Data
                byte[] byteBuffer;
                int count;

                // Marker
                int variant = ByteStream.GetByte(readStream);

                // Version
                if (variant > 8)
                {
                    // Each optional field is read only above its own marker: colors above 0, image
                    // type above 1, font and print pack above 2, contract above 3, flags above 4,
                    // custom above 5, language above 6, tree above 7 and version above 8. A file
                    // with marker 5 is read up to the flags, and custom, language, tree and
                    // version keep their defaults.
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    Ver = UTF8.GetString(byteBuffer, 0, count);
                }
                
                // Title
                count = ByteStream.GetInt16(readStream);
                byteBuffer = new byte[count];
                readStream.Read(byteBuffer, 0, count);
                Title = UTF8.GetString(byteBuffer, 0, count);

                // Tree
                if (variant > 7)
                {
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    Tree = UTF8.GetString(byteBuffer, 0, count);
                }

                // Setup
                count = CheckCount(readStream, ByteStream.GetInt32(readStream));
                // CheckCount has already rejected a negative length or one larger than the bytes
                // left in the file, so this buffer is never bigger than the rest of the file.
                byteBuffer = new byte[count];
                readStream.Read(byteBuffer, 0, count);
                OnSetup = UTF8.GetString(byteBuffer, 0, count);
                
                // Entry
                count = CheckCount(readStream, ByteStream.GetInt32(readStream));
                byteBuffer = new byte[count];
                readStream.Read(byteBuffer, 0, count);
                OnEntry = UTF8.GetString(byteBuffer, 0, count);
                
                // Exit
                count = CheckCount(readStream, ByteStream.GetInt32(readStream));
                byteBuffer = new byte[count];
                readStream.Read(byteBuffer, 0, count);
                OnExit = UTF8.GetString(byteBuffer, 0, count);
                
                // Status
                count = CheckCount(readStream, ByteStream.GetInt32(readStream));
                byteBuffer = new byte[count];
                readStream.Read(byteBuffer, 0, count);
                OnStatus = UTF8.GetString(byteBuffer, 0, count);
                
                // Notes
                count = ByteStream.GetInt16(readStream);
                byteBuffer = new byte[count];
                readStream.Read(byteBuffer, 0, count);
                Notes = UTF8.GetString(byteBuffer, 0, count);
                
                // Font
                if (variant > 2)
                {
                    // The gates do not follow stream order: the font needs a marker above 2 yet
                    // comes before the colors (above 0) and the image type (above 1). Reordering
                    // these blocks breaks older files.
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    FontName = UTF8.GetString(byteBuffer, 0, count);
                    FontSizeMin = ByteStream.GetInt16(readStream);
                    FontSizeMax = ByteStream.GetInt16(readStream);
                }
                
                // Color
                if (variant > 0)
                {
                    // Both colors are read as one pair, data color first, matching the order
                    // FileOut writes them in.
                    ColorOfData = Color.FromArgb(ByteStream.GetInt32(readStream));
                    ColorOfSig = Color.FromArgb(ByteStream.GetInt32(readStream));
                }
                
                // Image
                if (variant > 1)
                {
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    ImageType = UTF8.GetString(byteBuffer, 0, count);
                }

                // Print Pack
                if (variant > 2)
                {
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    PrintPack = UTF8.GetString(byteBuffer, 0, count);
                }

                // Contract
                if (variant > 3)
                {
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    Contract = UTF8.GetString(byteBuffer, 0, count);
                }
                
                // No Print
                if (variant > 4)
                {
                    // Any nonzero byte sets the flag, so 1 reads as true just as 255 does.
                    byte pflag = ByteStream.GetByte(readStream);
                    if (pflag == 0)
                    {
                        NoPrint = false;
                    }
                    else
                    {
                        NoPrint = true;
                    }
                    byte qflag = ByteStream.GetByte(readStream);
                    if (qflag == 0)
                    {
                        NoPartial = false;
                    }
                    else
                    {
                        NoPartial = true;
                    }
                }
                
                // Custom
                if (variant > 5)
                {
                    // Custom is the fresh Packet created by the reset above, so TextIn fills an
                    // empty packet.
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    string s = UTF8.GetString(byteBuffer, 0, count);
                    Custom.TextIn(s);
                }

                // Language
                if (variant > 6)
                {
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    LangKey = UTF8.GetString(byteBuffer, 0, count);
                }

                // Parse

                bool quit = false;
                // Reads page records until the 0 marker. Each record is a type byte followed by
                // the page body.
                while (!quit)
                {
                    // Page
                    switch (ByteStream.GetByte(readStream))
                    {
                        case 0:
                            quit = true;
                            break;
                        case 1:
                            // Parent is assigned before the page parses its own record. The page
                            // is added to List only after its FileIn returns.
                            IFormsPage iPage = new IFormsPage();
                            iPage.Parent = this;
                            iPage.FileIn(readStream);
                            List.Add(iPage);
                            break;
                        default:
                            // Pages already read stay in List when this throws, and the finally
                            // block still closes the stream.
                            throw new Exception("Library.IFormsForm.FileIn - Unknown record type");
                    }
                }
                
                }
                finally
                {
                    // Close input stream
                    readStream.Close();
                }
            }
            else
            {
                // Thrown after the reset above, so the form is already empty when the caller sees
                // this.
                throw new Exception("Library.IFormsForm.FileIn - File \"" + fname + "\" not found.");
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Looks up a property by name. Built-in names are matched after Trim and ToUpper, so "
        /// title " returns Title. Any other name is looked up in Custom, trimmed but in its
        /// original case. An unknown name throws instead of returning null. AutoRecur comes back as
        /// a boxed bool.
        /// </summary>
        public virtual object PropGet(string n)
        {
            // Initialize
            object result = null;
            // The quoted name is built once here and used only in exception messages.
            string name = "Property \"" + n.Trim() + "\"";
            // Check for custom property
            switch (n.Trim().ToUpper())
            {
                case "NAME":
                    result = this.Name;
                    break;
                case "VERSION":
                    result = this.Ver;
                    break;
                case "TITLE":
                    result = this.Title;
                    break;
                case "INDEX":
                    result = this.Index;
                    break;
                case "AUTORECUR":
                    result = this.AutoRecur;
                    break;
                default:
                    string p = n.Trim();
                    // TestValue decides whether the name exists in Custom. A name it rejects
                    // throws "not found".
                    if (this.Custom.TestValue(p))
                    {
                        result = this.Custom[p];
                    }
                    else
                    {
                        throw new Exception(name + " not found");
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Sets a property by name. It returns true on success and never returns false: every
        /// failure throws, whether for a read-only name, a wrong value type or an unknown name.
        /// Built-in properties set Dirty only when the value actually changes.
        /// </summary>
        public virtual bool PropSet(string n, object data)
        {
            // Initialize
            bool result = false;
            string name = "Property \"" + n.Trim() + "\"";
            // Check for custom property
            switch (n.Trim().ToUpper())
            {
                // NAME, VERSION and TITLE can be read through PropGet but are rejected here, even
                // when the value would be unchanged.
                case "NAME":
                case "VERSION":
                case "TITLE":
                    throw new Exception(name + " is read-only");
                case "INDEX":
                    // A null value is treated as an empty string, so PropSet("Index", null) clears
                    // Index.
                    if (data == null) data = string.Empty;
                    if (data is string)
                    {
                        string s = (string)data;
                        if (this.Index != s)
                        {
                            this.Index = s;
                            this.Dirty = true;
                        }
                        result = true;
                    }
                    else
                    {
                        throw new Exception(name + " type mismatch");
                    }
                    break;
                case "AUTORECUR":
                    // A null value is treated as false. Any non-Boolean value, such as the string
                    // "true", throws a type mismatch.
                    if (data == null) data = false;
                    if (data is Boolean)
                    {
                        Boolean b = (Boolean)data;
                        if (this.AutoRecur != b)
                        {
                            this.AutoRecur = b;
                            this.Dirty = true;
                        }
                        result = true;
                    }
                    else
                    {
                        throw new Exception(name + " type mismatch");
                    }
                    break;
                default:
                    string p = n.Trim();
                    if (this.Custom.TestValue(p))
                    {
                        // Custom values are stored and mark Dirty even when the new value equals
                        // the old one. Values of any type are accepted.
                        this.Custom[p] = data;
                        this.Dirty = true;
                        result = true;
                    }
                    else
                    {
                        throw new Exception(name + " not found");
                    }
                    break;
            }
            return result;
        }

        #endregion

        #region Clone

        /// <summary>
        /// Makes this form a deep copy of f. Everything is reset first, then each stored field is
        /// copied. The pages are rebuilt through IFormsPage.Import with this form as their Parent.
        /// Number and Dirty are zeroed rather than copied. The delegates, Design and the format
        /// objects stay as they were.
        /// </summary>
        public void Import(IFormsForm f)
        {
            // Clean up
            Free();
            List.Clear();

            // Init
            FileName = string.Empty;
            Path = string.Empty;
            Name = string.Empty;
            Ver = "1";
            Title = string.Empty;
            Tree = string.Empty;
            OnSetup = string.Empty;
            OnEntry = string.Empty;
            OnExit = string.Empty;
            OnStatus = string.Empty;
            Notes = string.Empty;
            Index = string.Empty;
            AutoRecur = false;
            FontName = "Microsoft Sans Serif";
            FontSizeMin = 8;
            FontSizeMax = 11;
            ColorOfData = Color.Black;
            ColorOfSig = Color.Black;
            ImageType = "BMP";
            PrintPack = string.Empty;
            Contract = string.Empty;
            NoPrint = false;
            NoPartial = false;
            Custom = new Packet();
            LangKey = "en-us";

            // Copy data
            Number = 0;
            Dirty = false;
            // String.Copy creates new string instances, so nothing here shares a string object
            // with f.
            FileName = String.Copy(f.FileName);
            Path = String.Copy(f.Path);
            Name = String.Copy(f.Name);
            Ver = String.Copy(f.Ver);
            Title = String.Copy(f.Title);
            Tree = String.Copy(f.Tree);
            OnSetup = String.Copy(f.OnSetup);
            OnEntry = String.Copy(f.OnEntry);
            OnExit = String.Copy(f.OnExit);
            OnStatus = String.Copy(f.OnStatus);
            Notes = String.Copy(f.Notes);
            Index = String.Copy(f.Index);
            AutoRecur = f.AutoRecur;
            FontName = String.Copy(f.FontName);
            FontSizeMin = f.FontSizeMin;
            FontSizeMax = f.FontSizeMax;
            ColorOfData = f.ColorOfData;
            ColorOfSig = f.ColorOfSig;
            ImageType = String.Copy(f.ImageType);
            PrintPack = String.Copy(f.PrintPack);
            Contract = String.Copy(f.Contract);
            NoPrint = f.NoPrint;
            NoPartial = f.NoPartial;
            Custom.Reset();
            // Custom is copied by writing f's packet out as markup, wrapping it in a Packet root
            // element and parsing it back. The two forms therefore share no packet objects.
            Custom.MarkupIn("<Packet>" + f.Custom.MarkupOut(false) + "</Packet>", "Packet");
            LangKey = String.Copy(f.LangKey);

            // Loop
            int count = f.List.Count;
            for (int i = 0; i < count; i++)
            {
                // Clone
                IFormsPage iPage = new IFormsPage();
                // Each new page gets this form as Parent before Import, and pages are added in the
                // same order as in f.
                iPage.Parent = this;
                iPage.Import((IFormsPage)f.List[i]);
                // Add
                List.Add(iPage);
            }
        }

        #endregion

        #region Serialize
        
        /// <summary>
        /// Renders every page in List order into the caller's list, visible or not. Each page is
        /// drawn with MakePage, then DrawData copies it into a second bitmap of the same size. The
        /// first bitmap is disposed, and the copies in the list belong to the caller.
        /// </summary>
        public void ToImage(ArrayList i, int rx, int ry)
        {
            // Loop
            int count = List.Count;
            for (int j = 0; j < count; j++)
            {
                // Cast
                IFormsPage iPage = (IFormsPage)List[j];
                // Create quick draw
                Bitmap iForm1 = iPage.MakePage(rx, ry);
                // Create quick save
                Bitmap iForm2 = new Bitmap(iForm1.Width, iForm1.Height);
                // Copy
                iPage.DrawData(iForm1, iForm2, rx, ry);
                // Only the working bitmap is disposed here, and the copy lives on in the caller's
                // list.
                iForm1.Dispose();
                i.Add(iForm2);
            }
        }

        /// <summary>
        /// Resets the canvas text and line colors, font, style flags and margins, then exports each
        /// visible page in List order. Hidden pages are skipped, unlike ToImage.
        /// </summary>
        public void ToCanvas(Canvas c)
        {
            // Inital Canvas settings
            c.ColorOfText = ColorOfData;
            c.ColorOfLine = ColorOfData;
            c.FontName = FontName;
            c.FontBold = false;
            c.FontItalic = false;
            c.FontUnder = false;
            c.FontSub = false;
            c.FontSuper = false;
            c.MarginLeft = 0;
            c.MarginRight = 0;
            c.MarginTop = 0;
            c.MarginBottom = 0;
            c.MarginIndent = 0;
            // Loop
            int count = List.Count;
            for (int i = 0; i < count; i++)
            {
                // Cast
                IFormsPage iPage = (IFormsPage)List[i];
                // Export
                if (iPage.Visible)
                {
                    // Only pages with Visible set are exported, and each writes onto the same
                    // canvas.
                    iPage.ToCanvas(c);
                }
            }
        }

        #endregion
        
        #region Data

        /// <summary>
        /// Returns the first non-null status any page reports, or null when none do. For example,
        /// if only the second page reports, the result comes back with pnum 1.
        /// </summary>
        public IFormsStatus DataStatus()
        {
            // Initialize
            IFormsStatus results = null;
            // Loop
            int count = List.Count;
            for (int i = 0; i < count; i++)
            {
                // Cast
                IFormsPage iPage = (IFormsPage)List[i];
                // Get
                results = iPage.DataStatus();
                // Check
                if (results != null)
                {
                    // Overwrites pnum with the page's zero-based position in List, then stops, so
                    // later pages are not asked.
                    results.pnum = i;
                    break;
                }
            }
            return results;
        }

        #endregion

        #region Functions
        
        /// <summary>
        /// Runs a script only when it has non-whitespace text and an Execute delegate is set.
        /// Otherwise it returns null without calling anything, and n is passed to Execute
        /// unchanged.
        /// </summary>
        public object DoScript(string s, string n)
        {
            // Initialize
            object r = null;
            // Check
            if ((s.Trim().Length > 0) && (Execute != null))
            {
                r = Execute(s, n);
            }
            return r;
        }

        /// <summary>
        /// Returns Dirty, or when Status is set, whatever Status answers when given Dirty. Either
        /// way Dirty is false afterwards.
        /// </summary>
        public bool Clean()
        {
            bool state = this.Dirty;
            // Update
            if (this.Status != null)
            {
                // The delegate can override the reported state, but it cannot stop the reset on
                // the next line.
                state = this.Status(state);
            }
            this.Dirty = false;
            return state;
        }

        /// <summary>
        /// Finds a page by name, ignoring case. The name is trimmed first, and a blank name returns
        /// null without scanning. If several pages share a name, the first in List order wins.
        /// </summary>
        public IFormsPage GetPage(string name)
        {
            // Initialize
            IFormsPage page = null;
            // Strip off straggle spaces
            string n = name.Trim();
            // Check
            if (n.Length > 0)
            {
                // Loop
                int count = List.Count;
                for (int i = 0; i < count; i++)
                {
                    // Cast
                    IFormsPage iPage = (IFormsPage)List[i];
                    // Match case insensitive
                    if (String.Compare(n, iPage.Name, true) == 0)
                    {
                        // Return the data
                        page = iPage;
                        break;
                    }
                }
            }
            // Return
            return page;
        }
        
        /// <summary>
        /// Asks each page in List order and returns the first data item found, or null. The name is
        /// passed on untrimmed, and a name used on two pages resolves to the earlier page.
        /// </summary>
        public IFormsData GetData(string name)
        {
            // Initialize
            IFormsData data = null;
            // Loop
            int count = List.Count;
            for (int i = 0; i < count; i++)
            {
                // Cast
                IFormsPage iPage = (IFormsPage)List[i];
                // Check the page
                IFormsData iData = iPage.GetData(name);
                if (iData != null)
                {
                    // Return the data
                    data = iData;
                    break;
                }
            }
            // Return
            return data;
        }

        #endregion

        #region Signature
        
        /// <summary>
        /// Passes r and b straight to the Signature delegate. It returns null when no delegate is
        /// set.
        /// </summary>
        public Bitmap SignatureGet(float r, float b)
        {
            // Initialize
            Bitmap get = null;
            // Check
            if (Signature != null)
            {
                get = Signature(r, b);
            }
            return get;
        }

        /// <summary>
        /// Counts signature items that are enabled, required and complete across all pages. Signed
        /// ones go to capture and unsigned ones to required. The result is -1 when none qualify, 0
        /// when none are signed, 1 when some are signed and some are not, and 2 when all are
        /// signed. With two signed and one unsigned, it returns 1.
        /// </summary>
        public int SignatureStatus()
        {
            // Initialize
            int required = 0;
            int capture = 0;
            // Loop
            int count = List.Count;
            for (int i = 0; i < count; i++)
            {
                // Cast
                IFormsPage iPage = (IFormsPage)List[i];
                // Loop
                foreach (IFormsData iData in iPage.List)
                {
                    // Test type
                    if (iData is IFormsDataSig)
                    {
                        // Cast
                        IFormsDataSig iSig = (IFormsDataSig)iData;
                        // Check
                        if (iSig.Enable)
                        {
                            // An item missing any one of Enable, Require or Complete is not
                            // counted at all.
                            if (iSig.Require)
                            {
                                if (iSig.Complete)
                                {
                                    if (iSig.Signed)
                                    {
                                        capture++;
                                    }
                                    else
                                    {
                                        required++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Check
            int result = -1;
            // Starting from -1: any qualifying item lifts the result to 0, any signed item to 1,
            // and signed items with no unsigned ones to 2.
            if ((required > 0) || (capture > 0))
            {
                result = 0;
                if (capture > 0)
                {
                    result = 1;
                    if (required == 0)
                    {
                        result = 2;
                    }
                }
            }
            // Return
            return result;
        }

        /// <summary>
        /// Clears Signed on every enabled, complete signature item on every page, whether it is
        /// required or not.
        /// </summary>
        public void SignatureClear()
        {
            // Loop
            int count = List.Count;
            for (int i = 0; i < count; i++)
            {
                // Cast
                IFormsPage iPage = (IFormsPage)List[i];
                // Loop
                foreach (IFormsData iData in iPage.List)
                {
                    // Test type
                    if (iData is IFormsDataSig)
                    {
                        // Cast
                        IFormsDataSig iSig = (IFormsDataSig)iData;
                        // Check
                        if (iSig.Complete && iSig.Enable)
                        {
                            iSig.Signed = false;
                        }
                    }
                }
            }
        }

        #endregion

        #region Printer

        /// <summary>
        /// Returns the widest Paper.Width among the pages divided by 1440. A widest page of 12240
        /// gives 8.5, and an empty form gives 0.
        /// </summary>
        public decimal MeasureWidth()
        {
            // Initialize
            int width = 0;
            // Loop
            int count = List.Count;
            for (int i = 0; i < count; i++)
            {
                // Cast
                IFormsPage iPage = (IFormsPage)List[i];
                // Check
                if (width < iPage.Paper.Width)
                {
                    width = iPage.Paper.Width;
                }
            }
            // Decimal division keeps the fraction exactly, so 12240 / 1440 is 8.5, not 8.
            return ((decimal)width)/((decimal)1440);
        }

        /// <summary>
        /// Returns 0 for a form with no pages. Otherwise it passes the widest page width from
        /// MeasureWidth to the preview control's PixelPerInch.
        /// </summary>
        public int GetResolution(CtrlPreview c)
        {
            // Initialize
            int resolution = 0;
            // Check
            if (List.Count > 0)
            {
                resolution = c.PixelPerInch(this.MeasureWidth());
            }
            return resolution;
        }

        #endregion

        #region Insert
        
        /// <summary>
        /// Appends one page titled "Image" with paper of PageSize. Its canvas is reset to that size
        /// and the bitmap is drawn at DrawPoint, scaled to DrawSize.
        /// </summary>
        public void AppendImage(Bitmap TheBitmap, Point DrawPoint, Size DrawSize, Size PageSize)
        {
            // Create
            IFormsPage iPage = new IFormsPage();
            iPage.Parent = this;
            // Title
            iPage.Title = "Image";
            // Size
            iPage.Paper = PageSize;
            // The canvas is reset to the page size before the image is placed, so the page starts
            // empty.
            iPage.TheCanvas.Reset(string.Empty, PageSize);
            iPage.TheCanvas.PutImage(DrawPoint, DrawSize, TheBitmap, false);
            List.Add(iPage);
        }

        /// <summary>
        /// Appends one page per canvas page, in order, titled "Page 1", "Page 2" and so on. Page
        /// numbers passed to NewPage start at 1. A canvas with no pages adds nothing.
        /// </summary>
        public void AppendTemplate(Canvas TheCanvas)
        {
            // Loop
            int count = TheCanvas.PageTotal;
            if (count > 0)
            {
                // Loop
                for (int p = 0; p < count; p++)
                {
                    // Canvas page numbers are 1-based, so loop index 0 becomes page 1.
                    int n = p + 1;
                    // Build page title
                    string title = "Page " + n.ToString();
                    // Create new page
                    IFormsPage iPage = NewPage(TheCanvas, n, title);
                    // Add to list
                    List.Add(iPage);
                }
            }
        }

        public void AddPrefix(Canvas TheCanvas)
        {
            // Loop
            int count = TheCanvas.PageTotal;
            // Each new page is inserted at index 0, so the canvas pages end up in reverse order at
            // the front. A three-page canvas leaves List starting 3, 2, 1. These pages get empty
            // titles.
            if (count > 0)
            {
                // Loop
                for (int p = 0; p < count; p++)
                {
                    int n = p + 1;
                    // Build page title
                    string title = string.Empty;
                    // Create new page
                    IFormsPage iPage = NewPage(TheCanvas, n, title);
                    // Add to list
                    List.Insert(0, iPage);
                }
            }
        }

        /// <summary>
        /// Inserting at List.Count appends, so the canvas pages follow the existing ones in their
        /// own order, with empty titles.
        /// </summary>
        public void AddSuffix(Canvas TheCanvas)
        {
            // Loop
            int count = TheCanvas.PageTotal;
            if (count > 0)
            {
                // Loop
                for (int p = 0; p < count; p++)
                {
                    int n = p + 1;
                    // Build page title
                    string title = string.Empty;
                    // Create new page
                    IFormsPage iPage = NewPage(TheCanvas, n, title);
                    // Add to list
                    List.Insert(List.Count, iPage);
                }
            }
        }

        #endregion

        #region Print

        /// <summary>
        /// Asks each page in order to print and stops at the first page whose Print returns true.
        /// It returns whether any page did, and false for an empty form.
        /// </summary>
        public bool Print(string printer)
        {
            // Initialize
            bool printed = false;
            // Loop
            int count = List.Count;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    // Cast
                    IFormsPage iPage = (IFormsPage)List[i];
                    // Print
                    if (iPage.Print(printer))
                    {
                        // The loop ends here, so pages after the first successful one are never
                        // asked to print.
                        printed = true;
                        break;
                    }
                }
            }
            return printed;
        }

        #endregion

        #region Private

        /// <summary>
        /// Reads only the header, the marker and, when the marker is above 8, the version, then
        /// returns the title without building a form. A missing file throws.
        /// </summary>
        public static string GetTitle(string fname)
        {
            // Initialize
            string title = string.Empty;
            // Check
            if (File.Exists(fname))
            {
                // Create stream for reading
                FileStream readStream = new FileStream(fname, FileMode.Open, FileAccess.Read);
                try
                {

                // Test head
                IFormsHead head = new IFormsHead();
                head.Test(readStream);

                // Convert to UTF-8
                UTF8Encoding UTF8 = new UTF8Encoding();

                // Read Data
                byte[] byteBuffer;
                int count;

                // Marker
                int variant = ByteStream.GetByte(readStream);

                // Version
                if (variant > 8)
                {
                    // The version is read only to move the stream past it, and the decoded string
                    // is discarded.
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    UTF8.GetString(byteBuffer, 0, count);
                }

                // Title
                count = ByteStream.GetInt16(readStream);
                byteBuffer = new byte[count];
                readStream.Read(byteBuffer, 0, count);
                string t = UTF8.GetString(byteBuffer, 0, count);

                // Set
                title = t;

                }
                finally
                {
                    // Close input stream
                    readStream.Close();
                }
            }
            else
            {
                throw new Exception("Library.IFormsForm.LoadTitle - File \"" + fname + "\" not found.");
            }
            return title;
        }

        /// <summary>
        /// Returns everything up to and including the last directory separator. With '/' as the
        /// separator, "dir/sub/form.ext" gives "dir/sub/". With no separator, LastIndexOf gives -1
        /// and the result is empty.
        /// </summary>
        private string GetPath(string fname)
        {
            // Find last slash
            int pos = fname.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            // The length is pos + 1 so the separator itself is kept. The FormItem(path, name)
            // constructor relies on this when it appends the name directly.
            string hold = fname.Substring(0, pos + 1);
            return hold;
        }

        /// <summary>
        /// Rejects a length that is negative or longer than the bytes left in the stream. For
        /// example, a 100-byte file at position 40 rejects 70. The stream must support Length and
        /// Position.
        /// </summary>
        private static int CheckCount(Stream stream, int count)
        {
            // Length must fit in the rest of the file
            if (count < 0 || count > stream.Length - stream.Position)
            {
                throw new Exception("Library.IFormsForm.FileIn - Invalid record length");
            }
            return count;
        }

        /// <summary>
        /// Takes the text after the last separator and up to the first '!', or else up to the first
        /// '.', or else to the end. "dir/Lease!2.ext" gives "Lease", "dir/form.v1.ext" gives "form"
        /// and "form" gives "form".
        /// </summary>
        private string GetName(string fname)
        {
            // Find last slash
            int s = fname.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            // Find first marker after the slash
            int p = fname.IndexOf('!', s + 1);
            // Check, if not exist find the first period after the slash
            if (p == -1)
            {
                p = fname.IndexOf('.', s + 1);
                if (p == -1)
                {
                    p = fname.Length;
                }
            }
            // When there is no separator, s is -1, so the start becomes 0 and the length becomes
            // p.
            string hold = fname.Substring(s + 1, p - s - 1);
            return hold;
        }

        /// <summary>
        /// Builds a page from page PageNumber (1-based) of a canvas but does not add it to List.
        /// Callers insert it themselves. Each signature capture tag becomes an IFormsDataSig, and
        /// each date tag tied to that signature becomes an IFormsDataDate linked back to it.
        /// </summary>
        public IFormsPage NewPage(Canvas TheCanvas, int PageNumber, string PageTitle)
        {
            // Create
            IFormsPage iPage = new IFormsPage();
            iPage.Parent = this;

            // Title
            iPage.Title = PageTitle;

            // Size
            iPage.Paper = TheCanvas.GetPageSize(PageNumber);
            // The page canvas is reset to the page's paper size before the whole source canvas is
            // imported into it.
            iPage.TheCanvas.Reset(string.Empty, iPage.Paper);
            
            // Copy artwork
            iPage.TheCanvas.Import(TheCanvas);
            // Delete is called with the negated page number after the import. The page's tags are
            // queried only after this, so they reflect the canvas as Delete leaves it.
            iPage.TheCanvas.Delete(-PageNumber);

            // Check signature tags
            string[] sigList = iPage.TheCanvas.SigCapList();
            // The signature items take their names from the tag with the prefix "CanvasSigCap"
            // added. The area comes from the tag's position and size, and the bitmap from the
            // capture.
            foreach (string sigName in sigList)
            {
                // Get tag info
                CanvasSigTag sigTag = iPage.TheCanvas.GetSigTag(sigName);
                CanvasSigCap sigCap = iPage.TheCanvas.GetSigCap(sigName);

                IFormsDataSig iSig = new IFormsDataSig();
                iSig.Parent = iPage;
                iSig.Name = "CanvasSigCap" + sigName;
                iSig.Area = new Rectangle(sigTag.pos, sigTag.size);
                iSig.Signature = sigCap.bitmap;

                // Add
                iPage.List.Add(iSig);

                // Check for date tags
                string[] dateList = iPage.TheCanvas.SigDateList(sigName);
                foreach (string dateName in dateList)
                {
                    // Get tag info
                    CanvasSigDate dateTag = iPage.TheCanvas.GetSigDate(dateName);

                    // Date items are disabled and not required. They are tied to their signature
                    // through FromSig and use Style 2 with the tag's format.
                    IFormsDataDate iDate = new IFormsDataDate();
                    iDate.Parent = iPage;
                    iDate.Name = "CanvasSigDate" + dateName;
                    iDate.Area = new Rectangle(dateTag.pos, dateTag.size);
                    iDate.Enable = false;
                    iDate.Require = false;
                    // FromSig holds the prefixed signature name, so it matches the Name given to
                    // iSig above.
                    iDate.FromSig = iSig.Name;
                    iDate.Style = 2;
                    iDate.Format = dateTag.format;
                    // A date whose Ticks is 0 equals DateTime.MinValue, the default. In that case
                    // Value is left unset.
                    if (dateTag.date.Ticks > 0) iDate.Value = dateTag.date;

                    // Add
                    iPage.List.Add(iDate);
                }
            }

            // The date items follow their signature in the page's List, so the order is signature,
            // its dates, next signature.
            return iPage;
        }

        #endregion
    }

    /// <summary>
    /// The file header shared by FileOut and all three readers. It is written before the marker
    /// byte and checked with Test before any field is read.
    /// </summary>
    public class IFormsHead : FileHead
    {
        public IFormsHead()
            : base("IForms", 1, 0)
        {
        }
    }

    /// <summary>
    /// Carries one status report back from DataStatus.
    /// </summary>
    public class IFormsStatus
    {
        /// <summary>
        /// DataStatus overwrites pnum with the reporting page's position. dnum and text keep
        /// whatever the page set.
        /// </summary>
        public int pnum;
        public int dnum;
        public string text;

        public IFormsStatus()
        {
            pnum = 0;
            dnum = 0;
            text = string.Empty;
        }

        public IFormsStatus(int pnum, int dnum, string text)
        {
            this.pnum = pnum;
            this.dnum = dnum;
            this.text = text;
        }
    }

    /// <summary>
    /// A light listing entry for one form file. It reads only the header fields a listing needs,
    /// never the pages. ToString returns the title, so list controls show titles.
    /// </summary>
    public class FormItem
    {
        /// <summary>
        /// The default constructor leaves contract null. The file constructors set it only when
        /// Load finds a marker above 3.
        /// </summary>
        public string file;
        public string name;
        public string ver;
        public string title;
        public string tree;
        public string contract;
        /// <summary>
        /// Filled from the file's custom field through TextIn when the marker is above 5. Otherwise
        /// it stays an empty Packet.
        /// </summary>
        public Packet custom;
        public string lang_key;

        /// <summary>
        /// Creates an empty entry without reading any file.
        /// </summary>
        public FormItem()
        {
            file = string.Empty;
            name = string.Empty;
            ver = "1";
            title = string.Empty;
            tree = string.Empty;
            custom = new Packet();
            lang_key = string.Empty;
        }

        /// <summary>
        /// Derives name from the file name and then calls Load, which throws if the file does not
        /// exist.
        /// </summary>
        public FormItem(string file)
        {
            this.file = file;
            name = GetName(file);
            ver = "1";
            title = string.Empty;
            tree = string.Empty;
            custom = new Packet();
            lang_key = string.Empty;
            Load();
        }

        /// <summary>
        /// The file name is path, name and the fixed extension joined with no separator added. The
        /// path therefore has to end with one, as GetPath's result does.
        /// </summary>
        public FormItem(string path, string name)
        {
            file = path + name + ".NETIForms";
            this.name = GetName(file);
            ver = "1";
            title = string.Empty;
            tree = string.Empty;
            custom = new Packet();
            lang_key = string.Empty;
            Load();
        }

        /// <summary>
        /// An entry whose file has an empty title shows as an empty string.
        /// </summary>
        public override string ToString()
        {
            return title;
        }

        /// <summary>
        /// Reads the same layout as IFormsForm.FileIn, gate for gate. It keeps ver, title, tree,
        /// contract, custom and lang_key and reads every other field only to move past it. Any
        /// change to FileOut's field order has to be matched here.
        /// </summary>
        private void Load()
        {
            if (File.Exists(file))
            {
                // Create stream for reading
                FileStream readStream = new FileStream(file, FileMode.Open, FileAccess.Read);
                try
                {

                // Test head
                IFormsHead head = new IFormsHead();
                head.Test(readStream);

                // Convert to UTF-8
                UTF8Encoding UTF8 = new UTF8Encoding();

                // Read Data
                byte[] byteBuffer;
                int count;

                // Marker
                int variant = ByteStream.GetByte(readStream);

                // Version
                if (variant > 8)
                {
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    ver = UTF8.GetString(byteBuffer, 0, count);
                }

                // Title
                count = ByteStream.GetInt16(readStream);
                byteBuffer = new byte[count];
                readStream.Read(byteBuffer, 0, count);
                title = UTF8.GetString(byteBuffer, 0, count);

                // Tree
                if (variant > 7)
                {
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    tree = UTF8.GetString(byteBuffer, 0, count);
                }

                // Setup
                count = CheckCount(readStream, ByteStream.GetInt32(readStream));
                // The script bodies are read and thrown away. CheckCount still guards their 32-bit
                // lengths before each buffer is allocated.
                byteBuffer = new byte[count];
                readStream.Read(byteBuffer, 0, count);

                // Entry
                count = CheckCount(readStream, ByteStream.GetInt32(readStream));
                byteBuffer = new byte[count];
                readStream.Read(byteBuffer, 0, count);

                // Exit
                count = CheckCount(readStream, ByteStream.GetInt32(readStream));
                byteBuffer = new byte[count];
                readStream.Read(byteBuffer, 0, count);

                // Status
                count = CheckCount(readStream, ByteStream.GetInt32(readStream));
                byteBuffer = new byte[count];
                readStream.Read(byteBuffer, 0, count);

                // Notes
                count = ByteStream.GetInt16(readStream);
                byteBuffer = new byte[count];
                readStream.Read(byteBuffer, 0, count);

                // Font
                if (variant > 2)
                {
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    // The font sizes are read only to move the stream past them.
                    ByteStream.GetInt16(readStream);
                    ByteStream.GetInt16(readStream);
                }

                // Color
                if (variant > 0)
                {
                    ByteStream.GetInt32(readStream);
                    ByteStream.GetInt32(readStream);
                }

                // Image
                if (variant > 1)
                {
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                }


                // Print Pack
                if (variant > 2)
                {
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                }

                // Contract
                if (variant > 3)
                {
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    // This is the only place contract is set, so files with marker 3 or lower
                    // leave it as the constructor left it.
                    contract = UTF8.GetString(byteBuffer, 0, count);
                }

                // No Print
                if (variant > 4)
                {
                    ByteStream.GetByte(readStream);
                    ByteStream.GetByte(readStream);
                }

                // Custom
                if (variant > 5)
                {
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    string s = UTF8.GetString(byteBuffer, 0, count);
                    custom.TextIn(s);
                }

                // Language
                if (variant > 6)
                {
                    count = ByteStream.GetInt16(readStream);
                    byteBuffer = new byte[count];
                    readStream.Read(byteBuffer, 0, count);
                    lang_key = UTF8.GetString(byteBuffer, 0, count);
                }

                }
                finally
                {
                    // Close input stream
                    readStream.Close();
                }
            }
            else
            {
                throw new Exception("Library.FormItem.Load - File \"" + file + "\" not found.");
            }
        }

        /// <summary>
        /// Applies the same length rule as IFormsForm.CheckCount, but with this class's name in the
        /// message.
        /// </summary>
        private static int CheckCount(Stream stream, int count)
        {
            // Length must fit in the rest of the file
            if (count < 0 || count > stream.Length - stream.Position)
            {
                throw new Exception("Library.FormItem.Load - Invalid record length");
            }
            return count;
        }

        /// <summary>
        /// Applies the same name rule as IFormsForm.GetName, cutting at '!' first and then at the
        /// first '.'.
        /// </summary>
        private string GetName(string fname)
        {
            // Find last slash
            int s = fname.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            // Find first marker after the slash
            int p = fname.IndexOf('!', s + 1);
            // Check, if not exist find the first period after the slash
            if (p == -1)
            {
                p = fname.IndexOf('.', s + 1);
                if (p == -1)
                {
                    p = fname.Length;
                }
            }
            string hold = fname.Substring(s + 1, p - s - 1);
            return hold;
        }
    }
}
