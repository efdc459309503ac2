using System;

namespace Library
{
	// What Template.FileRead finds in a rich text file's header: the \info group and the page size.
	// The document comment (\doccomm) holds a Packet in text form (e.g. "VNum" and the "Image..." entries).
	public class TemplateInfo
	{
		public string Title;
		public string Author;
		public string Company;
		public Packet Comments;
		public int Revision;
		public int NumPages;
		public int NumWords;
		public int NumChars;
		public int PageXSize;
		public int PageYSize;

		public TemplateInfo()
		{
			Title = "";
			Author = "";
			Company = "";
			Comments = new Packet();
			PageXSize = 12240;
			PageYSize = 15840;
		}
	}

	// Called by Template.ToCanvas with the percent done.
	public delegate void TemplateProgress(int percent);

	// Canvas.Justify values.
	public enum TextJustification
	{
		jLeft = 0,
		jCenter = 1,
		jRight = 2
	}
}
