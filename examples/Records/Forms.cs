// With --forms (under Xvfb): the host's dialogs on a record, FormBasicLog for its logbook and
// FormCrashBasic for a crash; each closes itself once shown, and the crash's choice is printed.
using System;
using System.Windows.Forms;
using Library;

namespace Records
{
	public static class Forms
	{
		public static void Show(TableBasic record, CrashBasic crash)
		{
			FormBasicLog log = new FormBasicLog(1.0f, record.TheLogbook);
			log.Text = "Logbook - " + record.MyName;
			Shut(log);
			log.ShowDialog();
			Console.WriteLine("FormBasicLog shown with " + record.TheLogbook.EntryCount + " entries");

			FormCrashBasic form = new FormCrashBasic(1.0f, crash);
			Shut(form);
			form.ShowDialog();
			Console.WriteLine("FormCrashBasic choice: " + crash.mode_resolve);
		}

		private static void Shut(Form f)
		{
			f.Shown += delegate
			{
				Timer t = new Timer();
				t.Interval = 500;
				t.Tick += delegate { t.Stop(); f.Close(); };
				t.Start();
			};
		}
	}
}
