using System;
using System.Drawing;
using System.IO;
using Library;

// The desktop host's "show" word: builds a small show, saves it as .NETPresent, reads it back,
// plays it in FormShow, prints the DataBank the input frames wrote and offers the visited slides
// for print or PDF (Output).
static class Show
{
	public static int Run(string[] args)
	{
		PreShow show = new PreShow();
		show.Title = "Sample show";
		show.AspectX = 4;
		show.AspectY = 3;
		show.List.Add(Slide(show, "Welcome", "Hello, {Who}", null));
		show.List.Add(Slide(show, "Ask", "Your name:", "Who"));
		show.List.Add(Slide(show, "Thanks", "Thank you, {Who}.", null));
		string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.NETPresent");
		show.FileOut(file);

		FormShow form = new FormShow();
		form.TheShow.FileIn(file);
		form.DoShow();
		Console.WriteLine(form.DataBank.TextOut());
		form.Output(null, new InitFile(), 1f);
		return 0;
	}

	static PreSlide Slide(PreShow show, string name, string text, string variable)
	{
		PreSlide slide = new PreSlide();
		slide.Parent = show;
		slide.Name = name;
		PreFrameText t = new PreFrameText();
		t.Parent = slide;
		t.Area = new Rectangle(100, 100, 800, 250);
		t.Text = text;
		slide.List.Add(t);
		if (variable != null)
		{
			PreFrameEdit e = new PreFrameEdit();
			e.Parent = slide;
			e.Name = variable;
			e.Variable = variable;
			e.Area = new Rectangle(100, 450, 800, 100);
			slide.List.Add(e);
		}
		return slide;
	}
}
