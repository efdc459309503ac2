/*
 * Prints a range of pages through System.Drawing.Printing and hands each page to two callbacks
 * supplied by the caller. Print creates a PrintDocument for the named printer and hooks its
 * events. Before each page, the query callback can adjust that page's settings; the print callback
 * then draws the page and can stop the job. page_out carries the current page number between the
 * events.
 */
using System.Drawing;
using System.Drawing.Printing;

namespace Library
{
    public partial class Canvas
    {
        protected delegate void CallbackPageQuery(int pnum, PageSettings s);
        protected delegate bool CallbackPagePrint(int pnum, PageSettings s, Graphics g);
        protected class MyPrint
        {
            private int page_from;
            private int page_to;
            /// <summary>
            /// Current page number, set to page_from when Print starts and advanced after each
            /// printed page.
            /// </summary>
            private int page_out;

            private string printer;
            private string document;

            private CallbackPageQuery PageQuery;
            private CallbackPagePrint PagePrint;

            public MyPrint(
                string document,
                int page_from,
                int page_to,
                string printer,
                CallbackPageQuery page_query,
                CallbackPagePrint page_print)
            {
                // A reversed range is swapped, so 5 to 3 prints pages 3, 4 and 5.
                if (page_to < page_from)
                    UtilSwap.Swap(ref page_from, ref page_to);

                this.page_from = page_from;
                this.page_to = page_to;
                this.page_out = 0;

                this.printer = printer;
                this.document = document;

                this.PageQuery += page_query;
                this.PagePrint += page_print;
            }

            public void Print()
            {
                using (PrintDocument doc = new PrintDocument())
                {
                    doc.PrinterSettings.PrinterName = printer;
                    doc.DocumentName = document;
                    doc.PrintController = new StandardPrintController();
                    doc.QueryPageSettings += new QueryPageSettingsEventHandler(this.EventQueryPage);
                    doc.PrintPage += new PrintPageEventHandler(this.EventPrintPage);

                    // Reset here so a second Print call starts again from the first page.
                    page_out = page_from;
                    doc.Print();
                }
            }

            private void EventQueryPage(object sender, QueryPageSettingsEventArgs e)
            {
                PageQuery(page_out, e.PageSettings);
            }

            private void EventPrintPage(object sender, PrintPageEventArgs e)
            {
                // A true return cancels the whole job at this page.
                if (PagePrint(page_out, e.PageSettings, e.Graphics))
                {
                    e.Cancel = true;
                    return;
                }

                // Asks for another page until page_to has been printed; on the last page
                // HasMorePages stays false and the job ends. With page_from equal to page_to,
                // exactly one page is printed.
                if (page_out < page_to)
                {
                    e.HasMorePages = true;
                    page_out++;
                }
            }
        }
    }
}
