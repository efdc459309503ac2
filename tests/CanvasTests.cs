/*
 * Builds Canvas pages, exports them to a temporary PDF and searches the PDF text for drawing
 * operators, page counts and printed strings. The Template test writes a small RTF file, runs
 * token, logic and table substitution on it, and reads back what was written. Print runs one
 * examples/Calc input through a calculation loader and then through a print plug-in onto a Canvas.
 * This lets the ledger tests compare printed figures against the calculation's output packet.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Library;
using Xunit;

namespace Tests
{
	// Canvas to PDF, the rich text Template, and each print plug-in through ProdPrintLoad.
	public class CanvasTests
	{
		private static string Pdf(Canvas c)
		{
			// The PDF is read back as Latin-1 so that each byte becomes one char and operators and
			// strings such as (Hello can be matched. The finally block deletes the temp file even
			// when the export throws.
			string f = Path.GetTempFileName();
			try
			{
				c.ExportToPDF(f);
				return Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(f));
			}
			finally { File.Delete(f); }
		}

		[Fact]
		public void CanvasExportsTextPagesToPdf()
		{
			Canvas c = new Canvas();
			c.PutText("Hello from page one");
			c.NewPage();
			c.PutText("{FontBold,True} Second");
			string pdf = Pdf(c);
			Assert.StartsWith("%PDF-", pdf);
			Assert.Equal(2, c.PageTotal);
			Assert.Contains("(Hello", pdf);
			Assert.Contains("Second", pdf);
			// /Count is the page tree's total and must match PageTotal.
			Assert.Contains("/Count 2", pdf);
		}

		[Fact]
		public void DeletingAPageKeepsTheImagesSharedAfterIt()
		{
			Canvas c = new Canvas();
			System.Drawing.Bitmap b = new System.Drawing.Bitmap(8, 8);
			b.SetPixel(1, 1, System.Drawing.Color.Red);
			// The same bitmap goes on all three pages. After page 1 is deleted, both remaining
			// pages must still draw it as /I0, so an image shared by several pages survives the
			// removal of one page that used it.
			for (int i = 0; i < 3; i++)
			{
				if (i > 0) c.NewPage();
				c.PutImage(1440, 1440, 1440, 1440, b, false);
			}
			c.Delete(1);
			Assert.Equal(2, Regex.Matches(Pdf(c), "/I0 Do").Count);
		}

		[Fact]
		public void ColumnsFilledInBySetColWidthKeepTheirOwnWidth()
		{
			Canvas c = new Canvas();
			// Setting column 3 fills in the columns before it. Column 1 must keep its width, and
			// column 3 takes half of it.
			int width = c.GetColWidth(1);
			c.SetColWidth(3, width / 2);
			Assert.Equal(width, c.GetColWidth(1));
			Assert.Equal(width / 2, c.GetColWidth(3));
		}

		[Fact]
		public void AMissingImageAtItsNaturalSizeStillExports()
		{
			Canvas c = new Canvas();
			// A file that does not exist, drawn at zero size, must still export and be drawn as an
			// image.
			c.PutImage(0, 0, 0, 0, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png"), false);
			Assert.Contains("/I0 Do", Pdf(c));
		}

		[Fact]
		public void TemplateSubstitutesTokensLogicAndTables()
		{
			string rtf = Path.GetTempFileName();
			// The doccomm text becomes the Comments packet, with VNum and ImageA split at the \'0a
			// line break, and paperw becomes PageXSize. The OTHER table is never filled, so it
			// must stay as written.
			File.WriteAllText(rtf, "{\\rtf1{\\info{\\doccomm VNum=3\\'0aImageA=a.png}}\\paperw15840\\paperh12240 "
				+ "Dear $Name,$#if $Yes shown$#else hidden$#endif $#if $No gone$#endif "
				+ "$#table ROWS <head>$#entry [~2|~1|~9]$#endentry<tail>$#endtable $#table OTHER x$#entry y$#endentry$#endtable}");
			string outf = Path.GetTempFileName();
			try
			{
				Template t = new Template();
				TemplateInfo info = t.FileRead(rtf);
				Assert.Equal(15840, info.PageXSize);
				Assert.Equal("3", info.Comments.GetString("VNum"));
				Assert.Equal("a.png", info.Comments.GetString("ImageA"));
				t.SubToken("$Name", "Pat");
				// A SubToken with no value is enough for $#if $Yes to keep its first branch. $No
				// is never given, so its branch is dropped.
				t.SubToken("$Yes");
				t.DoLogic();
				t.DoSub();
				// Rows are split by | and their fields by ~. For the row 1~a, the template
				// [~2|~1|~9] gives [a|1|], and the absent ~9 becomes empty. DoTable("rows") finds
				// ROWS regardless of case.
				t.TableEntry("1~a|2~b");
				t.DoTable("rows");
				t.FileWrite(outf);
				string s = File.ReadAllText(outf);
				Assert.Contains("Dear Pat, shown ", s);
				Assert.DoesNotContain("hidden", s);
				Assert.DoesNotContain("gone", s);
				Assert.Contains("<head> [a|1|] [b|2|]<tail>", s);
				Assert.Contains("$#table OTHER", s);
			}
			finally { File.Delete(rtf); File.Delete(outf); }
		}

		// runs an input of examples/Calc, then the print plug-in into a Canvas, and returns the PDF's text
		private static string Print(string example, string print, Action<Packet> option, out Packet output)
		{
			XmlDocument doc = new XmlDocument();
			// The root element may carry Profile, Product and Base attributes. Without them the
			// ProductAnnDef.NETRes profile and the ADSAMPLE product are used. Base switches to
			// BaseCalcLoad, which takes no profile.
			doc.Load(Path.Combine(Run.Dir, "..", "examples", "Calc", example + ".xml"));
			XmlElement ex = doc.DocumentElement;
			Packet person = Run.Markup(ex["Person"].OuterXml, "Person");
			Packet input = Run.Markup(ex["In"].OuterXml, "In");
			output = new Packet();
			output["Client"] = person.GetString("ClientName");
			ProdProfile p = Run.Profile(ex.HasAttribute("Profile") ? ex.GetAttribute("Profile") : "ProductAnnDef.NETRes", ex.HasAttribute("Product") ? ex.GetAttribute("Product") : "ADSAMPLE");
			if (ex.HasAttribute("Base"))
				BaseCalcLoad.Invoke(Run.Dir, ex.GetAttribute("Base"), person, input, output, "VALUES");
			else
				ProdCalcLoad.Invoke(Run.Dir, p.GetString("ObjCalc"), p, person, input, output, "VALUES");
			Packet o = new Packet();
			option(o);
			Canvas c = new Canvas();
			// A null print name takes the profile's ObjPrint.
			ProdPrintLoad.Invoke(Run.Dir, print ?? p.GetString("ObjPrint"), p, person, input, output, o, c);
			return Pdf(c);
		}

		[Theory]
		[InlineData("AnnDefCalc", "IAV")]
		[InlineData("EIACalc", "ITAV")]
		[InlineData("GALVAVANCalc", "IAV")]
		[InlineData("StarsStripesCalc", "IAV")]
		public void PrintPlugInLaysOutTheLedger(string example, string value)
		{
			Packet output;
			Action<Packet> pages = o => { o["PageCover"] = 1; o["PageLedger"] = 1; o["PageOption"] = 1; };
			string pdf = Print(example, null, pages, out output);
			int age = output.GetInt32("AgeStart");
			Assert.Contains("Prepared for " + output.GetString("Client"), pdf);
			// The ledger must show the value for the year after AgeStart, formatted by SetReal
			// with no decimals, as a PDF string in parentheses.
			Assert.Contains("(" + TextForm.SetReal(output.GetDecimal(value, age + 1), 0) + ")", pdf);
			Assert.Contains("/Subtype /Image", pdf);
			// the footers count the pages; the graphs add one last page, which the footers leave out
			Func<string, int> count = s => int.Parse(Regex.Match(s, @"/Count (\d+)").Groups[1].Value);
			int n = count(pdf);
			Assert.Contains("(Page " + n + " of " + n + ")", pdf);
			pdf = Print(example, null, o => { pages(o); o["PageGraph"] = 1; }, out output);
			Assert.Equal(n + 1, count(pdf));
			Assert.Contains("(Page " + n + " of " + n + ")", pdf);
		}

		[Fact]
		public void AnnOptionPrintLaysOutTheReport()
		{
			Packet output;
			string pdf = Print("AnnOptionCalc", null, o => { o["PageCover"] = 1; o["PageReport"] = 1; }, out output);
			Assert.Contains("Pat Sample", pdf);
			Assert.Contains("April 15, 1960", pdf);
			Assert.Contains("Contract Form #SPIA-01", pdf);
			Assert.Contains("Page 2 of 2", pdf);
		}

		[Fact]
		public void EIAPrintFiguresIndexedInterestOnItsSummaryPage()
		{
			Packet output;
			string pdf = Print("EIACalc", null, o => { o["PageCover"] = 1; o["PageLedger"] = 1; }, out output);
			// No figure of -1 percent may appear, and the Gold strategy's 5 percent cap must be
			// printed in full.
			Assert.DoesNotContain(TextForm.SetPercent(-1m, 2), pdf);
			Assert.Contains("Gold Annual Point-to-Point with Cap has a Cap of " + TextForm.SetPercent(5m, 2) + ".", pdf);
			Assert.Contains("Page 4 of 4", pdf);
		}

		[Fact]
		public void PrintWithNoPagesGivesThePlugInsError()
		{
			Packet output;
			// The temp folder is listed first so the test can show that a print with no pages
			// selected fails without leaving new temp files behind.
			string[] before = Directory.GetFiles(Path.GetTempPath());
			Exception e = Assert.Throws<Exception>(() => Print("AnnDefCalc", null, o => { }, out output));
			Assert.Contains("AnnDefPrint", e.Message);
			Assert.Contains("Empty output", e.Message);
			Assert.Empty(Array.FindAll(Directory.GetFiles(Path.GetTempPath()), f => Array.IndexOf(before, f) < 0));
		}
	}
}
