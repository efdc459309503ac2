/*
 * Turns a form definition file into a filled record and a PDF. Run builds the definition only when
 * the file is absent, so an existing file is reused as it stands. The entry dialog then runs on
 * that file; the fields the user filled are written as XML to the console, and the same entry is
 * drawn onto a Canvas for export.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using Library;

// The desktop host's "form" word: builds a form definition (a page with text, a signature tag
// and fields), saves it as .NETIForms, opens it in FormEntry, and when it closes prints DataOut's
// XML and writes the filled form as PDF.
static class Forms
{
	public static int Run(string[] args)
	{
		string dir = AppDomain.CurrentDomain.BaseDirectory;
		// A second argument names the definition file; without one, the file sits beside the
		// program.
		string file = (args.Length > 1) ? args[1] : Path.Combine(dir, "Sample.NETIForms");
		if (!File.Exists(file)) Build(file);

		FormEntry entry = new FormEntry();
		entry.TheForm.FileIn(file);
		entry.DataNew();
		entry.DoSetup();
		entry.DoEntry();

		XmlDocument doc = new XmlDocument();
		XmlElement data = doc.CreateElement("Form");
		doc.AppendChild(data);
		// DataOut fills the "Form" element created just above, so the printed XML is rooted there.
		entry.DataOut(data);
		Console.WriteLine(data.OuterXml);

		Canvas c = new Canvas();
		c.Reset(string.Empty);
		entry.ToCanvas(c, true);
		// The PDF takes the definition's path and name with its extension swapped, e.g.
		// Sample.NETIForms becomes Sample.pdf.
		string pdf = Path.ChangeExtension(file, ".pdf");
		c.ExportToPDF(pdf);
		Console.WriteLine(pdf);
		return 0;
	}

	/// <summary>
	/// Every field goes on the same page, is required and uses the same column, width and height;
	/// only the top edge y varies, and it is chosen to sit beside its printed label.
	/// </summary>
	static void Add(IFormsPage page, IFormsData d, string name, string title, int y)
	{
		d.Parent = page;
		d.Name = name;
		d.Title = title;
		d.Require = true;
		d.Area = new Rectangle(3600, y, 4320, 300);
		page.List.Add(d);
	}

	static void Build(string file)
	{
		Canvas art = new Canvas();
		art.Reset(string.Empty);
		art.FontSize = 11;
		string[] labels = { "Name", "Amount", "Birth date", "Phone", "SSN", "Zip", "Card number", "Card expires" };
		for (int i = 0; i < labels.Length; i++)
		{
			art.CursorX = 1440;
			// Labels step down 480 units from 1440, so label i sits at 1440 + i*480: Name at 1440
			// and Card expires at 4800, matching the y values handed to Add below.
			art.CursorY = 1440 + i * 480;
			art.PutText(labels[i] + ":");
		}
		art.PutSigCap(1440, 6000, 4320, 720, "Client", false, false);
		art.CursorX = 6000;
		art.CursorY = 6360;
		art.PutText("Date:");
		art.CursorX = 6600;
		// The date is tied to the "Client" signature by name and stored as "ClientDate".
		art.PutSigDate("Client", "ClientDate");

		IFormsForm form = new IFormsForm();
		form.Title = "Sample application";
		form.AppendTemplate(art);
		// The page is the first entry of the form's list, which AppendTemplate fills from the
		// drawn Canvas.
		IFormsPage page = (IFormsPage)form.List[0];
		Add(page, new IFormsDataText(), "Name", "Client name", 1440);
		IFormsDataNumber amount = new IFormsDataNumber();
		Add(page, amount, "Amount", "Premium amount", 1920);
		// The limits are set after Add; this still takes effect because Add keeps the same object
		// in the page's list.
		amount.Precision = 2;
		amount.Max = 1000000m;
		IFormsDataDate birth = new IFormsDataDate();
		Add(page, birth, "Birth", "Date of birth", 2400);
		birth.Max = DateTime.Today;
		Add(page, new IFormsDataPhone(), "Phone", "Phone number", 2880);
		Add(page, new IFormsDataSSN(), "SSN", "Social security number", 3360);
		Add(page, new IFormsDataZip(), "Zip", "Zip code", 3840);
		Add(page, new IFormsDataCCNumber(), "Card", "Credit card number", 4320);
		Add(page, new IFormsDataCCExpire(), "Expires", "Card expiry", 4800);
		form.FileOut(file);
	}
}
