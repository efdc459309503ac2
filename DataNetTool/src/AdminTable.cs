/*
 * Parses markup as XML and loads its root element into the table through XmlPull, swallowing any
 * failure.
 */
using System.Xml;
using Library;

namespace DataNetTool
{
	public class AdminTable
	{
		public static void ImportMarkup(TableBasic t, string markup)
		{
			try
			{
				XmlDocument xDoc = new XmlDocument();
				// Turns off external resource resolution.
				xDoc.XmlResolver = null;
				xDoc.LoadXml(markup);
				XmlElement xRoot = xDoc.DocumentElement;

				if (xRoot != null)
				{
					((Table)t).XmlPull(xRoot);
				}
			}
			catch
			{
				;
			}
		}
	}
}
