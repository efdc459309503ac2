/*
 * Turns the canvas's stored page items into pixels, either on a printer Graphics (PagePrint) or in
 * a new white Bitmap (MakeBitmap), and parses the comma-separated text commands that place items
 * and change layout state. Both renderers find the page by its 1-based number in state.page.list
 * and scale each stored coordinate by a resolution over 1440. They walk the shared contents list,
 * then draw signature captures and then signature dates on top, all between the PagePre and
 * PagePost callbacks. PageQuery sets the Landscape flag that PagePrint later reads back from the
 * same PageSettings. TextCommand matches the command name ignoring case, converts arguments with
 * Relative and the String_ helpers, and hands them to the Put, New and layout members.
 */
#region Libraries

using System;
using System.Drawing;
using System.Drawing.Printing;

#endregion

namespace Library
{
    // ********************************** Canvas class **********************************
    public partial class Canvas
    {
    #region Canvas_Private_Functions

        //Image Drawing and Saving
        private void ImageDraw(Graphics g, Bitmap b, Rectangle r)
        {
            // Fits the bitmap inside r while keeping its aspect ratio and centres it on the axis
            // with room to spare. The image is never cropped, and only one side of r is filled
            // unless the two ratios match exactly.
            int x, y, w, h;
            float i, j;
            x = 0;			// Centered X
            y = 0;			// Centered Y
            w = 0;			// Resized width
            h = 0;			// Resized height
            // i and j are the width/height ratios of the image and the target, and comparing them
            // decides which side limits the fit. Callers only pass rectangles with positive width
            // and height, so j is finite.
            i = (float)b.Width / (float)b.Height;
            j = (float)r.Width / (float)r.Height;
            // Example: a 400x200 bitmap (i = 2) into a 300x300 rectangle at (10,10) gives j = 1,
            // so the else branch runs. Then h = 300 / 2 = 150, y = 10 + (300 - 150) / 2 = 85, and
            // the image is drawn 300x150 at (10,85).
            if (j > i)		// Filled vertically, centered horizontally
            {
                // The target is relatively wider than the image, so height limits the fit. Width
                // follows from the image ratio, and the spare width is split equally on both
                // sides, with integer division dropping an odd pixel.
                w = (int)((float)r.Height * i);
                x = r.X + (r.Width - w) / 2;		// Center
                y = r.Y;
                h = r.Height;
            }
            else			// Filled horizontally, centered vertically
            {
                // The cast truncates, so the drawn height can be up to one pixel short of the
                // exact ratio.
                h = (int)((float)r.Width / i);
                x = r.X;
                y = r.Y + (r.Height - h) / 2;		// Center
                w = r.Width;
            }
            g.DrawImage(b, x, y, w, h);
        }           // End: ImageDraw

        private void ImageSave(Bitmap b, string fname)
        {
            // Saves in the format named by i_type, but GIF and JPEG are replaced by PNG when
            // Imaging.IsMonochrome reports the bitmap as monochrome. Matching is exact and
            // case-sensitive, so a type other than the five upper-case names falls through both
            // switches and nothing is written.
            string t = i_type;
            switch (t)     // Change type for monochrome
            {
                case "GIF":
                case "JPEG":
                    if (Imaging.IsMonochrome(b))
                        t = "PNG";
                    break;
            }
            switch (t)
            {
                case "BMP":
                    b.Save(fname, System.Drawing.Imaging.ImageFormat.Bmp);
                    break;
                case "TIFF":
                    b.Save(fname, System.Drawing.Imaging.ImageFormat.Tiff);
                    break;
                case "PNG":
                    b.Save(fname, System.Drawing.Imaging.ImageFormat.Png);
                    break;
                case "GIF":
                    b.Save(fname, System.Drawing.Imaging.ImageFormat.Gif);
                    break;
                case "JPEG":
                    b.Save(fname, System.Drawing.Imaging.ImageFormat.Jpeg);
                    break;
            }
        }           // End: ImageSave

        // Query page settings
        private void PageQuery(int pnum, PageSettings s)
        {
            InfoPage pg;
            // pnum is 1-based, so page 1 is list entry 0. The Landscape flag set here is the value
            // PagePrint reads back from the same PageSettings to decide whether to swap axes.
            pg = (InfoPage)state.page.list[pnum - 1];
            s.Landscape = device.paper.PageRotate(pg);
        }           // End: PageQuery

        // Output to printer
        private bool PagePrint(int pnum, PageSettings s, Graphics g)
        {
            InfoPage pg;
            bool rotate, cancel;
            decimal scale;
            int k, m, o, p, q, r, q1, q2, r1, r2;
            int ppix, ppiy, pw, ph, cw, ch, clipw, cliph, shiftx, shifty;
            MyContent content;
            MyImage ip;
            Bitmap b;
            MyPoly pp;
            Point[] points;
            MyLine pl;
            Brush brush;
            Pen pen;
            MyWord pt;
            MyFont font;
            MySigCap sc;
            MySigDate sd;
            // The visible clip bounds are captured before any transform is applied. Their width
            // and height are used only by the UpperLeft position case.
            var s1 = g.VisibleClipBounds;

            // Draws page pnum onto the printer Graphics. Returns true when the Cancel callback
            // asks to stop, and false otherwise or when no callback is set.
            pg = (InfoPage)state.page.list[pnum - 1];
            rotate = s.Landscape;
            // The effective resolution is the paper's ppi times the page scale. In landscape the
            // horizontal and vertical values trade places, so each stored axis is scaled by the
            // resolution of the printed axis it lands on.
            scale = device.paper.PageScale(pg, rotate);
            ppix = (int)((decimal)device.paper.ppi.Width * scale);
            ppiy = (int)((decimal)device.paper.ppi.Height * scale);
            if (rotate)
                UtilSwap.Swap(ref ppix, ref ppiy);              // Swap x/y
            // These quality settings and pixel page units apply to everything drawn below,
            // including what the PagePre and PagePost callbacks draw on the same Graphics.
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            g.PageUnit = GraphicsUnit.Pixel;
            // Each size is multiplied before it is divided by 1440, so integer truncation happens
            // once, at the end. Example: a width of 12240 at ppix 600 gives 12240 * 600 / 1440 =
            // 5100 pixels.
            pw = pg.size.Width * ppix / 1440;                   // Content width
            ph = pg.size.Height * ppiy / 1440;                  // Content height
            // cw/ch is the paper size at the unscaled paper resolution, swapped for landscape,
            // while pw/ph above is the content size at the scaled resolution. The gap between the
            // two is what the position cases below distribute.
            cw = device.paper.size.Width * device.paper.ppi.Width / 1440;
            ch = device.paper.size.Height * device.paper.ppi.Height / 1440;
            if (rotate)
                UtilSwap.Swap(ref cw, ref ch);                  // Swap x/y
            clipw = (int)s1.Width;
            cliph = (int)s1.Height;
            shiftx = 0;
            shifty = 0;
            // Chooses the translation that places the content block on the paper. Example for
            // CenterCenter: cw 5100, pw 4800, ch 6600 and ph 6000 give a shift of (150, 300).
            // UpperLeft instead centres the paper size within the visible clip area, and a
            // print_pos value not listed leaves the shift at (0,0).
            switch (print_pos)
            {
                case CanvasPrintPos.UpperLeft:                  // Centered (Horz and Vert)
                    shiftx = (clipw - cw) / 2;
                    shifty = (cliph - ch) / 2;
                    break;
                case CanvasPrintPos.UpperCenter:                // Top margin centered (only)
                    shiftx = (cw - pw) / 2;
                    shifty = 0;
                    break;
                case CanvasPrintPos.UpperRight:                 // Upper-right corner
                    shiftx = cw - pw;
                    shifty = 0;
                    break;

                case CanvasPrintPos.CenterLeft:                 // Left margin centered (only)
                    shiftx = 0;
                    shifty = (ch - ph) / 2;
                    break;
                case CanvasPrintPos.CenterCenter:               // Centered (Horz and Vert)
                    shiftx = (cw - pw) / 2;
                    shifty = (ch - ph) / 2;
                    break;
                case CanvasPrintPos.CenterRight:                // Right margin centered (only)
                    shiftx = cw - pw;
                    shifty = (ch - ph) / 2;
                    break;

                case CanvasPrintPos.LowerLeft:                  // Lower-left corner
                    shiftx = 0;
                    shifty = ch - ph;
                    break;
                case CanvasPrintPos.LowerCenter:                // Bottom margin centered (only)
                    shiftx = (cw - pw) / 2;
                    shifty = ch - ph;
                    break;
                case CanvasPrintPos.LowerRight:                 // Lower-right corner
                    shiftx = cw - pw;
                    shifty = ch - ph;
                    break;
            }
            // Resetting first stops a transform left on the Graphics by an earlier page or
            // callback from adding to this page's shift.
            g.ResetTransform();
            g.TranslateTransform(shiftx, shifty);               // Shift to center page
            // PagePre draws beneath all page items. It receives the same resolution values the
            // items use, so callback drawing can share their coordinate scale.
            if (PagePre != null)
                PagePre(pnum, g, ppix, ppiy, this);             // Callback before
            r1 = 0;
            // With a render value of 0 the loop runs passes 1 to 4, each drawing only contents
            // whose type field equals the pass number, so type 1 items lie under type 2 and so on
            // whatever their list order. Any other render value gives a single pass 0 that draws
            // every item of the page in list order.
            if ((int)pg.render == 0)
                r1 = 4;                                         // Must: resources first
            for (r2 = Math.Sign(r1); r2 <= r1; r2++)            // 0=all,1=res,2=poly,3=line,4=text
            {
                // The count is re-read for each pass, and items of other pages are skipped, so one
                // page's items may be interleaved with other pages' items in the shared list.
                q1 = contents.Count;                                // Contents count
                for (q2 = 0; q2 < q1; q2++)
                {
                    content = (MyContent)contents[q2];
                    if (content.page == pnum)
                    {
                        // The pass selects by the type field, but how an item is drawn is chosen
                        // below by its runtime class. In the ordered mode, an item whose type is
                        // not 1 to 4 is never drawn.
                        if (r2 == 0 || r2 == content.type)
                        {
                            //@@@Image
                            if (content is MyImage)
                            {
                                ip = (MyImage)content;
                                // When refer is not -1, it is an index into contents whose bitmap
                                // is drawn in place of this item's own. Position and size still
                                // come from this item, so one bitmap can appear at several places.
                                b = ip.bshow;                       // Pre-edited
                                p = ip.refer;
                                if (p != -1)
                                    b = ((MyImage)contents[p]).bshow;
                                if (b != null)
                                {
                                    Rectangle rect = new Rectangle(
                                        ip.pdraw.X * ppix / 1440,   // X
                                        ip.pdraw.Y * ppiy / 1440,   // Y
                                        ip.sdraw.Width * ppix / 1440,   // Width
                                        ip.sdraw.Height * ppiy / 1440  // Height
                                        );
                                    // Rectangles that truncate to zero pixels on either side are
                                    // skipped, which also keeps ImageDraw from dividing by a zero
                                    // height.
                                    if (rect.Width > 0 && rect.Height > 0)
                                        ImageDraw(g, b, rect);
                                }
                            }
                            //@@@Polygon
                            if (content is MyPoly)
                            {
                                pp = (MyPoly)content;
                                // Each vertex is converted into a new array, so the polygon's
                                // stored points are left as they were.
                                p = pp.points.Length;
                                points = new Point[p];              // New array
                                for (m = 0; m < p; m++)
                                {
                                    points[m].X = pp.points[m].X * ppix / 1440;
                                    points[m].Y = pp.points[m].Y * ppiy / 1440;
                                }
                                // Stroke width uses the vertical resolution and is clamped to at
                                // least one pixel, so a width that truncates to 0 still draws a
                                // hairline. Example: wide 1 at ppiy 600 gives 600 / 1440 = 0,
                                // which is raised to 1.
                                k = pp.wide * ppiy / 1440;              // Line width
                                if (k < 1)
                                    k = 1;
                                // The fill is painted before the outline so the outline stays
                                // visible on top. d_fill and d_line turn each part on or off
                                // independently.
                                if (pp.d_fill)
                                {
                                    brush = new SolidBrush(pp.c_fill);
                                    g.FillPolygon(brush, points);
                                    brush.Dispose();
                                }
                                if (pp.d_line)
                                {
                                    pen = new Pen(pp.c_line, k);
                                    g.DrawPolygon(pen, points);
                                    pen.Dispose();
                                }
                            }
                            //@@@Line
                            if (content is MyLine)
                            {
                                pl = (MyLine)content;
                                // Both end points are converted independently, and the pen width
                                // follows the same one-pixel minimum as polygons.
                                o = pl.a.X * ppix / 1440;
                                p = pl.a.Y * ppiy / 1440;
                                q = pl.b.X * ppix / 1440;
                                r = pl.b.Y * ppiy / 1440;
                                k = pl.wide * ppiy / 1440;              // Line width
                                if (k < 1)
                                    k = 1;
                                pen = new Pen(pl.c_line, k);
                                g.DrawLine(pen, o, p, q, r);
                                pen.Dispose();
                            }
                            //@@@Text
                            if (content is MyWord)
                            {
                                pt = (MyWord)content;               // Text item
                                // fnum indexes the fonts list. Make receives ppiy, so the font is
                                // built for the vertical resolution of this output.
                                font = (MyFont)fonts[pt.fnum];
                                o = pt.pdraw.X * ppix / 1440;       // X position
                                p = pt.pdraw.Y * ppiy / 1440;       // Y position
                                brush = new SolidBrush(pt.c_text);
                                // The position is the top-left of the string box.
                                // GenericTypographic keeps the default layout padding from
                                // offsetting the text.
                                g.DrawString(pt.text, font.Make(ppiy),
                                    brush, o, p, StringFormat.GenericTypographic);
                                brush.Dispose();
                            }
                        }
                    }
                }
            }
            //@@@SigCap
            q1 = sigcaps.Count;                                 // SigCap count
            // Signature captures are drawn after every content pass, so they sit on top of all
            // page items in either render mode.
            for (q2 = 0; q2 < q1; q2++)
            {
                sc = (MySigCap)sigcaps[q2];
                if (sc.page == pnum)
                {
                    b = sc.bshow;
                    if (b != null)
                    {
                        // A copy is made so that turning white transparent does not alter
                        // sc.bshow. The page items underneath then show through the capture's
                        // white background, and the copy is disposed once drawn.
                        Bitmap z = new Bitmap(b);
                        z.MakeTransparent(Color.White);
                        Rectangle rect = new Rectangle(
                            sc.pdraw.X * ppix / 1440,           // X
                            sc.pdraw.Y * ppiy / 1440,           // Y
                            sc.sdraw.Width * ppix / 1440,       // Width
                            sc.sdraw.Height * ppiy / 1440       // Height
                            );
                        // Unlike content images, the capture is stretched to the rectangle without
                        // keeping its aspect ratio.
                        if (rect.Width > 0 && rect.Height > 0)
                            g.DrawImage(z, rect);
                        z.Dispose();
                    }
                }
            }
            //@@@SigDate
            q1 = sigdates.Count;                                // SigDate count
            // Signature dates are drawn last of all page items, and entries with empty text draw
            // nothing.
            for (q2 = 0; q2 < q1; q2++)
            {
                sd = (MySigDate)sigdates[q2];
                if (sd.page == pnum)
                {
                    if (sd.text.Length > 0)
                    {
                        font = (MyFont)fonts[sd.fnum];
                        o = sd.pdraw.X * ppix / 1440;           // X position
                        p = sd.pdraw.Y * ppiy / 1440;           // Y position
                        brush = new SolidBrush(sd.c_text);
                        g.DrawString(sd.text, font.Make(ppiy),
                            brush, o, p, StringFormat.GenericTypographic);
                        brush.Dispose();
                    }
                }
            }
            // PagePost runs after every item of the page, so its drawing lies on top.
            if (PagePost != null)
                PagePost(pnum, g, ppix, ppiy, this);            // Callback after
            // Cancel is asked once per page, after that page is fully drawn.
            cancel = false;
            if (Cancel != null)
                cancel = Cancel();  // Callback for user cancel check
            return cancel;
        }           // End: PagePrint

        // Make a Bitmap from page
        private Bitmap MakeBitmap(int pnum)
        {
            InfoPage pg;
            Size s;
            Bitmap b;
            Graphics g;

            // Renders page pnum into a new bitmap scaled by device.ppi on both axes, with no page
            // scale, landscape swap or position shift as in PagePrint. The caller owns the
            // returned bitmap. Example: a page width of 12240 at ppi 96 gives 12240 * 96 / 1440 =
            // 816 pixels.
            pg = (InfoPage)state.page.list[pnum - 1];
            s = new Size();
            s.Width = pg.size.Width * device.ppi / 1440;
            s.Height = pg.size.Height * device.ppi / 1440;
            b = new Bitmap(s.Width, s.Height);
            g = Graphics.FromImage(b);
            // Filling white first makes the areas no item covers white rather than transparent.
            // This background is also what shows through the transparent parts of signature
            // captures.
            g.FillRectangle(Brushes.White,
                0, 0, s.Width, s.Height);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
            // Text uses AntiAlias here, not the AntiAliasGridFit used for printing, so glyph
            // shapes can differ slightly between bitmap and print.
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            if (PagePre != null)
                PagePre(pnum, g, device.ppi, device.ppi, this); // Callback before
            int m, n, o;
            int z1 = 0;
            // The same pass selection as PagePrint keeps the bitmap's layering of items identical
            // to the printed page.
            if ((int)pg.render == 0)
                z1 = 4;                         // Must: resources first
            for (int z2 = Math.Sign(z1); z2 <= z1; z2++)        // 0=all,1=res,2=poly,3=line,4=text
            {
                n = contents.Count;             // Contents count
                o = 0;
                for (; o < n; o++)
                {
                    var item = (MyContent)contents[o];
                    if (item.page == pnum)
                    {
                        if (z2 == 0 || z2 == item.type)
                        {
                            //@@@Image
                            if (item is MyImage)
                            {
                                var ip = (MyImage)item;
                                var bb = ip.bshow;              // Pre-edited
                                m = ip.refer;
                                // A refer index swaps in another content image's bitmap at this
                                // item's position, as in PagePrint.
                                if (m != -1)
                                    bb = ((MyImage)contents[m]).bshow;
                                if (bb != null)
                                {
                                    var r = new Rectangle(
                                        ip.pdraw.X * device.ppi / 1440, // X
                                        ip.pdraw.Y * device.ppi / 1440, // Y
                                        ip.sdraw.Width * device.ppi / 1440, // Width
                                        ip.sdraw.Height * device.ppi / 1440  // Height
                                        );
                                    if (r.Width > 0 && r.Height > 0)
                                        ImageDraw(g, bb, r);
                                }
                            }
                            //@@@Polygon
                            if (item is MyPoly)
                            {
                                var pp = (MyPoly)item;
                                int p = pp.points.Length;
                                var points = new Point[p];      // New array
                                m = 0;
                                while (m < p)
                                {
                                    points[m].X = pp.points[m].X * device.ppi / 1440;
                                    points[m].Y = pp.points[m].Y * device.ppi / 1440;
                                    m++;
                                }
                                // The width is clamped to one pixel. At ppi 96 any wide of 14 or
                                // less truncates to 0 (14 * 96 / 1440 = 0) and becomes 1.
                                int q = pp.wide * device.ppi / 1440;        // Line width
                                if (q < 1)
                                    q = 1;
                                if (pp.d_fill)
                                {
                                    var brush = new SolidBrush(pp.c_fill);
                                    g.FillPolygon(brush, points);
                                    brush.Dispose();
                                }
                                if (pp.d_line)
                                {
                                    var pen = new Pen(pp.c_line, q);
                                    g.DrawPolygon(pen, points);
                                    pen.Dispose();
                                }
                            }
                            //@@@Line
                            if (item is MyLine)
                            {
                                var pl = (MyLine)item;
                                int p = pl.a.X * device.ppi / 1440;
                                int q = pl.a.Y * device.ppi / 1440;
                                int r = pl.b.X * device.ppi / 1440;
                                int u = pl.b.Y * device.ppi / 1440;
                                int t = pl.wide * device.ppi / 1440;       // Line width
                                if (t < 1)
                                    t = 1;
                                var pen = new Pen(pl.c_line, t);
                                g.DrawLine(pen, p, q, r, u);
                                pen.Dispose();
                            }
                            //@@@Text
                            if (item is MyWord)
                            {
                                var pt = (MyWord)item;      // Text item
                                var font = (MyFont)fonts[pt.fnum];
                                int p = pt.pdraw.X * device.ppi / 1440;     // X position
                                int q = pt.pdraw.Y * device.ppi / 1440;     // Y position
                                var brush = new SolidBrush(pt.c_text);
                                g.DrawString(pt.text, font.Make(device.ppi),
                                    brush, p, q, StringFormat.GenericTypographic);
                                brush.Dispose();
                            }
                        }
                    }
                }
            }
            //@@@SigCap
            n = sigcaps.Count;      // SigCap count
            o = 0;
            for (; o < n; o++)
            {
                var sc = (MySigCap)sigcaps[o];
                if (sc.page == pnum)
                {
                    var bb = sc.bshow;
                    if (bb != null)
                    {
                        // A copy takes the white-to-transparent change, leaving the stored capture
                        // bitmap as it was.
                        var z = new Bitmap(bb);
                        z.MakeTransparent(Color.White);
                        var r = new Rectangle(
                            sc.pdraw.X * device.ppi / 1440,     // X
                            sc.pdraw.Y * device.ppi / 1440,     // Y
                            sc.sdraw.Width * device.ppi / 1440, // Width
                            sc.sdraw.Height * device.ppi / 1440 // Height
                            );
                        if (r.Width > 0 && r.Height > 0)
                            g.DrawImage(z, r);
                        z.Dispose();
                    }
                }
            }
            //@@@SigDate
            n = sigdates.Count;     // SigDate count
            o = 0;
            for (; o < n; o++)
            {
                var sd = (MySigDate)sigdates[o];
                // Both conditions are checked together, so empty text skips the font lookup.
                if (sd.page == pnum && sd.text.Length > 0)
                {
                    var font = (MyFont)fonts[sd.fnum];
                    int p = sd.pdraw.X * device.ppi / 1440;      // X position
                    int q = sd.pdraw.Y * device.ppi / 1440;      // Y position
                    var brush = new SolidBrush(sd.c_text);
                    g.DrawString(sd.text, font.Make(device.ppi),
                        brush, p, q, StringFormat.GenericTypographic);
                    brush.Dispose();
                }
            }
            if (PagePost != null)
                PagePost(pnum, g, device.ppi, device.ppi, this);    // Callback after
            // Only the Graphics is disposed; the bitmap stays alive for the caller.
            g.Dispose();
            return b;
        }           // End: MakeBitmap

        // Find signature capture in SigCaps-list
        private MySigCap FindSigCap(string name)
        {
            // Returns the first capture whose name matches ignoring case, or null when none does.
            // With duplicate names, the earlier list entry always wins.
            MySigCap m = null;
            foreach (MySigCap item in sigcaps)
                if (string.Compare(name, item.name, true) == 0)
                {
                    m = item;
                    break;
                }
            return m;
        }           // End: FindSigCap

        // Find signature date(time) in SigDates-list
        private MySigDate FindSigDate(string name)
        {
            // Same search over sigdates: the first case-insensitive match, or null.
            MySigDate m = null;
            foreach (MySigDate item in sigdates)
                if (string.Compare(name, item.name, true) == 0)
                {
                    m = item;
                    break;
                }
            return m;
        }           // End: FindSigDate

    #endregion

    #region Private_Functions

        private int Relative(string s, int n)
        {
            // A leading + or - makes the value an offset from n, so with n = 100, "+5" gives 105
            // and "-5" gives 95. Anything else is absolute, so a leading minus always means an
            // offset and never a negative absolute value.
            if (s.StartsWith("+"))						// Relative
                return n + String_Int(s.Substring(1));
            else if (s.StartsWith("-"))					// Relative
                return n - String_Int(s.Substring(1));
            return String_Int(s);						// Absolute
        }

        /// <summary>
        /// All numeric parsing goes through MyConvert, so its handling of blank or malformed text
        /// decides what bad command arguments do.
        /// </summary>
        private int String_Int(string s)
        {
            return MyConvert.ToInt32(s);
        }

        private decimal String_Decimal(string s)
        {
            return MyConvert.ToDecimal(s);
        }


        private bool String_Bool(string s)
        {
            return MyConvert.ToBoolean(s);
        }

        // Args "true" if all alphabetics-whitespaces
        private bool ParamIsAlpha(string s)
        {
            // An empty string returns true because the loop never runs. The first character that
            // is neither a letter nor whitespace ends the scan with false.
            bool v = true;
            for (int i = s.Length, j = 0; j < i; j++)
            {
                char c = s[j];
                if (!char.IsWhiteSpace(c) && !char.IsLetter(c))
                {
                    v = false;
                    break;
                }
            }
            return v;
        }

        // Args "true" if all digits-whitespaces-plus-minus
        private bool ParamIsNumeric(string s)
        {
            // Signs may appear anywhere, so text such as "5-3" or a lone "+" passes. In
            // TextCommand this only chooses between a cursor value and a bookmark name; MyConvert
            // then does the actual parsing.
            bool v = true;
            for (int i = s.Length, j = 0; j < i; j++)
            {
                char c = s[j];
                if (!char.IsWhiteSpace(c) && c != '+' && c != '-' && !char.IsDigit(c))
                {
                    v = false;
                    break;
                }
            }
            return v;
        }

        // Process one command - return "true" if font change command
        private bool TextCommand(string text)
        {
            // Handles one command of the form NAME,arg1,arg2,... Returns true only for the font
            // commands, and false for all other commands and for unrecognized names, which are
            // ignored without error.
            bool rc = false;
            // Splitting on commas with no quoting means an argument cannot contain a raw comma.
            // CanvasEscape.In is applied only to the image name, the macro text and the font name.
            string[] args = text.Split(',');
            int a, i, j, k, l, m;
            string s;
            bool b, b2, b3;
            Point[] p;

            // Process command
            a = args.Length;
            // Split always yields at least one element, so this holds even for empty text; the
            // empty name then matches no command.
            if (a > 0)
            {
                // After the decrement, a is the number of arguments after the command name, so
                // each check a < n requires at least n arguments. Extra arguments are ignored.
                a--;
                if (string.Compare(args[0], "IMAGE", true) == 0)
                {
                    if (a < 6)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"Image\" command");
                    // X and Y may be offsets from the current cursor, while width and height are
                    // always absolute.
                    i = Relative(args[1], CursorX);
                    j = Relative(args[2], CursorY);
                    k = String_Int(args[3]);
                    l = String_Int(args[4]);
                    s = CanvasEscape.In(args[5]);
                    b = String_Bool(args[6]);
                    PutImage(i, j, k, l, s, b);
                }
                else if (string.Compare(args[0], "POLYGON", true) == 0)
                {
                    if (a < 4)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"Polygon\" command");
                    // Errors from ParsePoints and the three-point minimum are thrown again as a
                    // new Exception with the command name appended to the message.
                    try
                    {
                        p = ParsePoints(args[1]);
                        if (p.Length < 3)
                            throw new Exception("Library.Canvas - Invalid number of points");
                    }
                    catch (Exception x)
                    {
                        throw new Exception(x.Message + " in \"Polygon\" command");
                    }
                    l = String_Int(args[2]);
                    b = String_Bool(args[3]);
                    b2 = String_Bool(args[4]);
                    b3 = false;
                    // The fifth argument is optional and defaults to false.
                    if (a > 4)
                        b3 = String_Bool(args[5]);
                    PutPolygon(p, l, b, b2, b3);
                }
                else if (string.Compare(args[0], "LINE", true) == 0)
                {
                    if (a < 5)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"Line\" command");
                    // Both end points are relative to the same cursor. For example,
                    // "+0,+0,+100,+0" draws a 100-unit horizontal line starting at the cursor.
                    i = Relative(args[1], CursorX);
                    j = Relative(args[2], CursorY);
                    k = Relative(args[3], CursorX);
                    l = Relative(args[4], CursorY);
                    m = String_Int(args[5]);
                    PutLine(i, j, k, l, m);
                }
                else if (string.Compare(args[0], "MACRO", true) == 0)
                {
                    if (a < 5)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"Macro\" command");
                    i = Relative(args[1], CursorX);
                    j = Relative(args[2], CursorY);
                    k = String_Int(args[3]);
                    l = String_Int(args[4]);
                    s = CanvasEscape.In(args[5]);
                    PutMacro(i, j, k, l, s);
                }
                else if (string.Compare(args[0], "SIGCAP", true) == 0)
                {
                    if (a < 7)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"SigCap\" command");
                    i = Relative(args[1], CursorX);
                    j = Relative(args[2], CursorY);
                    k = String_Int(args[3]);
                    l = String_Int(args[4]);
                    // The name is passed as written, without CanvasEscape.In.
                    s = args[5];
                    b = String_Bool(args[6]);
                    b2 = String_Bool(args[7]);
                    PutSigCap(i, j, k, l, s, b, b2);
                }
                else if (string.Compare(args[0], "SIGDATE", true) == 0)
                {
                    if (a < 3)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"SigDate\" command");
                    // All three arguments are passed through as strings, without conversion.
                    string n1 = args[1];
                    string n2 = args[2];
                    string d = args[3];
                    PutSigDate(n1, n2, d);
                }
                else if (string.Compare(args[0], "BULLET", true) == 0)
                {
                    // The bullet goes through the normal text path, so it takes the current font
                    // and colour like any other text.
                    PutText("•");
                }
                else if (string.Compare(args[0], "NEWPARAGRAPH", true) == 0)
                {
                    NewParagraph();
                }
                else if (string.Compare(args[0], "NEWCOLUMN", true) == 0)
                {
                    NewColumn();
                }
                else if (string.Compare(args[0], "NEWPAGE", true) == 0)
                {
                    NewPage();
                }
                else if (string.Compare(args[0], "FONTNAME", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"FontName\" command");
                    // This and the following font commands set one property each and return true
                    // to the caller.
                    FontName = CanvasEscape.In(args[1]);
                    rc = true;
                }
                else if (string.Compare(args[0], "FONTSIZE", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"FontSize\" command");
                    FontSize = String_Int(args[1]);
                    rc = true;
                }
                else if (string.Compare(args[0], "FONTBOLD", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"FontBold\" command");
                    FontBold = String_Bool(args[1]);
                    rc = true;
                }
                else if (string.Compare(args[0], "FONTUNDER", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"FontUnder\" command");
                    FontUnder = String_Bool(args[1]);
                    rc = true;
                }
                else if (string.Compare(args[0], "FONTITALIC", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"FontItalic\" command");
                    FontItalic = String_Bool(args[1]);
                    rc = true;
                }
                else if (string.Compare(args[0], "FONTSUPER", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"FontSuper\" command");
                    FontSuper = String_Bool(args[1]);
                    rc = true;
                }
                else if (string.Compare(args[0], "FONTSUB", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"FontSub\" command");
                    FontSub = String_Bool(args[1]);
                    rc = true;
                }
                else if (string.Compare(args[0], "MARGINTOP", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"MarginTop\" command");
                    // Margins, indents and Justify take absolute integers only; a leading + or -
                    // is not treated as an offset here.
                    MarginTop = String_Int(args[1]);
                }
                else if (string.Compare(args[0], "MARGINBOTTOM", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"MarginBottom\" command");
                    MarginBottom = String_Int(args[1]);
                }
                else if (string.Compare(args[0], "MARGINLEFT", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"MarginLeft\" command");
                    MarginLeft = String_Int(args[1]);
                }
                else if (string.Compare(args[0], "MARGINRIGHT", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"MarginRight\" command");
                    MarginRight = String_Int(args[1]);
                }
                else if (string.Compare(args[0], "MARGININDENT", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"MarginIndent\" command");
                    MarginIndent = String_Int(args[1]);
                }
                else if (string.Compare(args[0], "INDENTLEFT", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"IndentLeft\" command");
                    IndentLeft = String_Int(args[1]);
                }
                else if (string.Compare(args[0], "INDENTRIGHT", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"IndentRight\" command");
                    IndentRight = String_Int(args[1]);
                }
                else if (string.Compare(args[0], "INDENTFIRST", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"IndentFirst\" command");
                    IndentFirst = String_Int(args[1]);
                }
                else if (string.Compare(args[0], "JUSTIFY", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"Justify\" command");
                    Justify = String_Int(args[1]);
                }
                else if (string.Compare(args[0], "LINESPACING", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"LineSpacing\" command");
                    // The line spacing is parsed as a decimal, so fractional values are allowed.
                    LineSpacing = String_Decimal(args[1]);
                }
                else if (string.Compare(args[0], "CURSORMARK", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"CursorMark\" command");
                    var name = args[1];
                    // Stores the current cursor under the name, and reusing a name overwrites the
                    // earlier mark.
                    bookmarks[name] = new Point(CursorX, CursorY);
                }
                else if (string.Compare(args[0], "CURSORX", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"CursorX\" command");
                    // Numeric-looking arguments move the cursor to an absolute or relative value.
                    // Anything else is taken as a bookmark name set by CURSORMARK. If the lookup
                    // does not yield a Point, the cursor stays unchanged, and only the mark's X is
                    // used here.
                    if (ParamIsNumeric(args[1]))
                        CursorX = Relative(args[1], CursorX);
                    else
                    {
                        var bookmark = bookmarks[args[1]];
                        if (bookmark is Point)
                            CursorX = ((Point)bookmark).X;
                    }
                }
                else if (string.Compare(args[0], "CURSORY", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"CursorY\" command");
                    // Same as CURSORX but takes the mark's Y, so restoring both axes of a mark
                    // takes two commands.
                    if (ParamIsNumeric(args[1]))
                        CursorY = Relative(args[1], CursorY);
                    else
                    {
                        var bookmark = bookmarks[args[1]];
                        if (bookmark is Point)
                            CursorY = ((Point)bookmark).Y;
                    }
                }
                else if (string.Compare(args[0], "SETPAGESIZE", true) == 0)
                {
                    if (a < 2)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"SetPageSize\" command");
                    // Width and height are absolute integers.
                    SetPageSize(new Size(String_Int(args[1]), String_Int(args[2])));
                }
                else if (string.Compare(args[0], "PAGENUMBER", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"PageNumber\" command");
                    // "+1" advances the page number by one, while a bare number sets it outright.
                    PageNumber = Relative(args[1], PageNumber);
                }
                else if (string.Compare(args[0], "COLUMNNUMBER", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"ColumnNumber\" command");
                    // Column numbers follow the same relative-or-absolute rule as page numbers.
                    ColumnNumber = Relative(args[1], ColumnNumber);
                }
                else if (string.Compare(args[0], "COLOROFTEXT", true) == 0)
                {
                    if (a < 3)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"ColorOfText\" command");
                    // The arguments are red, green and blue, and the colour is fully opaque.
                    // Color.FromArgb throws ArgumentException when any of them is outside 0 to
                    // 255.
                    ColorOfText = Color.FromArgb(String_Int(args[1]),
                        String_Int(args[2]), String_Int(args[3]));
                }
                else if (string.Compare(args[0], "COLOROFLINE", true) == 0)
                {
                    if (a < 3)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"ColorOfLine\" command");
                    ColorOfLine = Color.FromArgb(String_Int(args[1]),
                        String_Int(args[2]), String_Int(args[3]));
                }
                else if (string.Compare(args[0], "COLOROFFILL", true) == 0)
                {
                    if (a < 3)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"ColorOfFill\" command");
                    ColorOfFill = Color.FromArgb(String_Int(args[1]),
                        String_Int(args[2]), String_Int(args[3]));
                }
                else if (string.Compare(args[0], "DEPTH", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"Depth\" command");
                    // The single integer argument is passed directly to Depth.
                    Depth(String_Int(args[1]));
                }
                else if (string.Compare(args[0], "PAGEMARK", true) == 0)
                {
                    if (a < 1)
                        throw new Exception("Library.Canvas - Missing parameter(s) in \"PageMark\" command");
                    // The argument is passed to PageMark as written, without conversion or
                    // escaping.
                    PageMark(args[1]);
                }
            }
            // rc stays false unless a font command ran.
            return rc;
        }

    #endregion

    }
}
