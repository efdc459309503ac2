using System;
using System.Drawing.Printing;

namespace Library
{
	public class Printer
	{
		// true when the named printer can't take a job (not installed, or its settings are not valid)
		public static bool StatusError(string name)
		{
			try
			{
				PrinterSettings ps = new PrinterSettings();
				ps.PrinterName = name;
				return !ps.IsValid;
			}
			catch (Exception)
			{
				return true;
			}
		}
	}
}
