/*
 * Builds forms and presentations in memory, writes them to temporary files, reads them back, and
 * checks their data, validation, drawing and playback. NewForm makes a one-page form holding a
 * text field and an empty required date field; most tests extend it. The last test plays a
 * three-slide show in FormShow, driving it with a timer that sends keys.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Library;
using Xunit;

public class FormsTests
{
	static IFormsForm NewForm()
	{
		IFormsForm form = new IFormsForm();
		form.Title = "Test form";
		// The string callback returns each key unchanged, so text lookups give back their own
		// keys.
		form.GetString = new CallbackGetString(delegate(string n) { return n; });
		IFormsPage page = new IFormsPage();
		page.Parent = form;
		page.Name = "P1";
		// The page canvas is reset to the page's paper before text is put on it.
		page.TheCanvas.Reset(string.Empty, page.Paper);
		page.TheCanvas.PutText("Name:");
		form.List.Add(page);
		IFormsDataString s = new IFormsDataString();
		s.Parent = page;
		s.Name = "Name";
		s.Area = new Rectangle(1440, 1440, 4320, 360);
		s.Text = "Jane Doe";
		page.List.Add(s);
		IFormsDataDate d = new IFormsDataDate();
		d.Parent = page;
		d.Name = "When";
		d.Require = true;
		d.Area = new Rectangle(1440, 2160, 2880, 360);
		page.List.Add(d);
		return form;
	}

	[Fact]
	public void FormFileRoundTripAndData()
	{
		string file = Path.Combine(Path.GetTempPath(), "Test.NETIForms");
		IFormsForm made = NewForm();
		// a list whose items take more than 32767 bytes comes back whole
		IFormsDataList list = new IFormsDataList();
		list.Parent = (IFormsPage)made.List[0];
		list.Name = "Pick";
		list.Area = new Rectangle(1440, 2880, 2880, 360);
		string[] items = new string[2000];
		for (int i = 0; i < items.Length; i++) items[i] = "Choice number " + i;
		list.List = string.Join("\r\n", items);
		list.Parent.List.Add(list);
		made.FileOut(file);
		IFormsForm form = new IFormsForm();
		// The form read back is expected to take its Name from the file name, Test.
		form.FileIn(file);
		Assert.Equal(list.List, ((IFormsDataList)form.GetData("Pick")).List);
		// The string callback is set again on the form that was read back.
		form.GetString = new CallbackGetString(delegate(string n) { return n; });
		Assert.Equal("Test", form.Name);
		Assert.Equal("Test form", form.Title);
		// The lookup by "name" finds the field named Name, so matching ignores case.
		Assert.Equal("Jane Doe", ((IFormsDataString)form.GetData("name")).Text);
		Assert.IsType<IFormsDataDate>(form.GetData("When"));
		// A required date still empty is what the form reports as missing.
		IFormsStatus status = form.DataStatus();
		Assert.Equal(1, status.dnum);
		XmlDocument doc = new XmlDocument();
		XmlElement e = doc.CreateElement("Data");
		form.GetData("Name").DataOut(e);
		Assert.Equal("Name", e.GetAttribute("Name"));
		Assert.Equal("Jane Doe", e.GetAttribute("Text"));
		System.Collections.ArrayList images = new System.Collections.ArrayList();
		// One image is expected for the single page.
		form.ToImage(images, 48, 48);
		Assert.Single(images);
	}

	[Fact]
	public void EntryTakesDataInAndGivesItOut()
	{
		IFormsForm form = NewForm();
		IFormsPage page = (IFormsPage)form.List[0];
		IFormsDataCCExpire x = new IFormsDataCCExpire();
		x.Parent = page;
		x.Name = "Exp";
		x.Area = new Rectangle(1440, 2880, 1440, 360);
		page.List.Add(x);
		string file = Path.Combine(Path.GetTempPath(), "Entry.NETIForms");
		form.FileOut(file);
		// FormEntry makes each of its dialogs once with the language document
		FormEntry entry = new FormEntry();
		entry.TheForm.FileIn(file);
		XmlDocument doc = new XmlDocument();
		XmlElement e = doc.CreateElement("Form");
		e.InnerXml = "<Data Name=\"Name\" Text=\"Ann Lee\" />";
		// DataIn sets the Name field from the Data element, and DataOut writes the fields back
		// into the same element, where the XPath finds the new text.
		entry.DataIn(e);
		entry.DataOut(e);
		Assert.Equal("Ann Lee", ((XmlElement)e.SelectSingleNode("Data[@Name='Name']")).GetAttribute("Text"));
		// a field read from the file is sized for its input box
		System.Windows.Forms.Panel host = new System.Windows.Forms.Panel();
		// InputOn is expected to return false and add a control named input to the host panel.
		Assert.False(entry.TheForm.GetData("Exp").InputOn(96, 96, host, 0, 0));
		Assert.Equal("input", host.Controls[0].Name);
	}

	[Fact]
	public void FieldValidation()
	{
		IFormsForm form = NewForm();
		IFormsPage page = (IFormsPage)form.List[0];
		IFormsDataCCNumber cc = new IFormsDataCCNumber();
		cc.Parent = page;
		cc.Area = new Rectangle(0, 0, 4320, 360);
		cc.Require = true;
		cc.Number = "4111111111111112";
		// The two card numbers differ only in their last digit, which decides Valid.
		Assert.False(cc.Valid);
		cc.Number = "4111111111111111";
		Assert.True(cc.Valid, "card");
		// style 3 draws the number with its decimals and no group separator
		IFormsDataNumber num = new IFormsDataNumber();
		num.Parent = page;
		num.Area = new Rectangle(0, 0, 4320, 360);
		num.Max = 100000M;
		num.Precision = 2;
		num.Style = 3;
		num.Value = 1234.5M;
		// Style 3 with precision 2 is expected to print 1234.5 as 1234.50, formatted with the
		// form's number info.
		Assert.Equal(1234.5M.ToString("F2", form.InfoNumber), num.ToString());
		IFormsDataDate d = (IFormsDataDate)form.GetData("When");
		d.Max = new DateTime(2000, 1, 1);
		// Setting Max switches the date's maximum test to the Value type.
		Assert.Equal((int)my_template.MaxValueType.Value, d.MaxTest);
		CtrlCCExpire x = new CtrlCCExpire();
		x.AllowNull = true;
		x.NullValue = true;
		// Month 13 is not accepted, so the control stays null.
		x.Text = "13/40";
		Assert.True(x.NullValue);
		// A two-digit year five years ahead is read in the current century, and the value is the
		// first day of December.
		x.Text = "12/" + ((DateTime.Today.Year + 5) % 100).ToString("00");
		Assert.Equal(new DateTime(DateTime.Today.Year + 5, 12, 1), x.Value);
	}

	[Fact]
	public void ScriptsSetVariablesAndRunCommands()
	{
		ScriptEngine engine = new ScriptEngine();
		Packet bank = new Packet();
		// The script assigns a string and returns it; Process hands the value back.
		object r = engine.Process("a = \"x\"\r\nReturn a", bank);
		Assert.Equal("x", r);
		// An unknown command makes Process throw.
		Assert.Throws<Exception>(() => engine.Process("Nothing 1", bank));
	}

	[Fact]
	public void ShowFileRoundTripAndDraw()
	{
		PreShow show = new PreShow();
		show.AspectX = 4;
		show.AspectY = 3;
		PreSlide slide = new PreSlide();
		slide.Parent = show;
		slide.Name = "One";
		PreFrameText text = new PreFrameText();
		text.Parent = slide;
		text.Area = new Rectangle(100, 100, 800, 200);
		text.Text = "Hello";
		slide.List.Add(text);
		PreFrameEdit edit = new PreFrameEdit();
		edit.Parent = slide;
		edit.Variable = "Who";
		edit.Area = new Rectangle(100, 500, 800, 100);
		slide.List.Add(edit);
		show.List.Add(slide);
		// a click far above the radio buttons picks none
		PreFrameRadio radio = new PreFrameRadio();
		radio.Parent = slide;
		radio.Area = new Rectangle(100, 700, 800, 200);
		radio.Text = "Yes\rNo";
		// The frame starts at y 700, so a click at y 0 hits no button and MouseDown returns false.
		Assert.False(radio.MouseDown(10, 0, null, Point.Empty, new Size(320, 240)));
		string file = Path.Combine(Path.GetTempPath(), "Test.NETPresent");
		show.FileOut(file);
		PreShow back = new PreShow();
		back.FileIn(file);
		PreSlide s = (PreSlide)back.List[0];
		Assert.Equal("Hello", ((PreFrameText)s.List[0]).Text);
		Assert.Equal("Who", ((PreFrameEdit)s.List[1]).Variable);
		Bitmap b = s.DrawSlide(new Size(320, 240), SlideMode.MakePreview);
		bool ink = false;
		// Any pixel differing from the corner pixel counts as ink; the loops stop at the first
		// one.
		for (int y = 0; y < b.Height && !ink; y++)
			for (int x = 0; x < b.Width && !ink; x++)
				ink = b.GetPixel(x, y).ToArgb() != b.GetPixel(0, 0).ToArgb();
		Assert.True(ink);
	}

	// the show read back from its file plays in FormShow: Enter goes on, a required edit frame that is
	// left empty opens its input, the value typed reaches DataBank, Backspace goes back
	[Fact]
	public void ShowPlaysForwardBackAndKeepsTheInput()
	{
		PreShow show = new PreShow();
		show.AspectX = 4;
		show.AspectY = 3;
		foreach (string n in new string[] { "Welcome", "Ask", "Thanks" })
		{
			PreSlide slide = new PreSlide();
			slide.Parent = show;
			slide.Name = n;
			show.List.Add(slide);
		}
		PreFrameEdit edit = new PreFrameEdit();
		edit.Parent = (PreSlide)show.List[1];
		edit.Name = edit.Variable = "Who";
		edit.Required = true;
		// The edit frame sits on the second slide, Ask, and is required, which makes the empty
		// input complain.
		edit.Area = new Rectangle(100, 450, 800, 100);
		edit.Parent.List.Add(edit);
		string file = Path.Combine(Path.GetTempPath(), "Play.NETPresent");
		show.FileOut(file);
		FormShow form = new FormShow();
		form.RPath = Tests.Run.Dir;
		form.TheShow.FileIn(file);

		string trail = string.Empty;
		int step = 0, ticks = 0;
		// A WinForms timer ticks on the UI thread inside DoShow's modal loop, so each tick can
		// inspect and drive the form.
		Timer t = new Timer();
		t.Interval = 100;
		t.Tick += delegate
		{
			Form box = null;
			foreach (Form f in Application.OpenForms) if (f is FormMessageBox) box = f;
			Control[] input = form.Controls.Find("input", true);
			// After 300 ticks, about 30 seconds, the test cancels the message box and the show so
			// that DoShow returns and the assertions fail instead of hanging.
			if (++ticks > 300)
				foreach (Form f in new Form[] { box, form }) if (f != null) f.DialogResult = DialogResult.Cancel;
			// A step runs only when the screen matches it: at step 2 the message box must be open,
			// at step 3 the input must be open, and at every other step neither may be.
			if (!form.Visible || ticks > 300 || (step == 2) != (box != null) || (step == 3) != (input.Length > 0)) return;
			trail += form.GetStackCount();
			if (step == 2) ((Button)box.Controls.Find("PushOK", true)[0]).PerformClick();
			if (step == 3) input[0].Text = "Ann";
			Keys k = (step == 5) ? Keys.Back : Keys.Return;
			// the key as the form takes it (KeyPreview), once the tick has returned
			if (step++ != 2) form.BeginInvoke((MethodInvoker)delegate
			{
				// OnKeyDown is protected, so it is called by reflection.
				typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.Invoke(form, new object[] { new KeyEventArgs(k) });
			});
		};
		t.Start();
		DialogResult r = form.DoShow();
		t.Stop();
		// slides on the run stack before each step: Welcome, Ask (Enter: the empty input complains, OK,
		// type and Enter), Thanks, back to Ask, Thanks, and Enter past the last slide ends the show
		Assert.Equal("12222323", trail);
		Assert.Equal(DialogResult.OK, r);
		Assert.Equal("Ann", form.DataBank.GetString("Who"));
	}
}
