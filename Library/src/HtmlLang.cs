/*
 * French rewrites the caller's string in place, replacing accented French letters, the oe
 * ligatures and the right single quote with HTML character references. Ÿ and the quote use numeric
 * references.
 */
using System;

namespace Library
{
	public class HtmlLang
	{
		public static void French (ref string t)
		{
			// Every replacement inserts only ASCII, so no later line can match earlier output and
			// the order of the lines does not matter.
			t = t.Replace("À", "&Agrave;");
			t = t.Replace("à", "&agrave;");
			t = t.Replace("Â", "&Acirc;");
			t = t.Replace("â", "&acirc;");
			t = t.Replace("Ç", "&Ccedil;");
			t = t.Replace("ç", "&ccedil;");
			t = t.Replace("È", "&Egrave;");
			t = t.Replace("è", "&egrave;");
			t = t.Replace("É", "&Eacute;");
			t = t.Replace("é", "&eacute;");
			t = t.Replace("Ê", "&Ecirc;");
			t = t.Replace("ê", "&ecirc;");
			t = t.Replace("Ë", "&Euml;");
			t = t.Replace("ë", "&euml;");
			t = t.Replace("Î", "&Icirc;");
			t = t.Replace("î", "&icirc;");
			t = t.Replace("Ï", "&Iuml;");
			t = t.Replace("ï", "&iuml;");
			t = t.Replace("Ô", "&Ocirc;");
			t = t.Replace("ô", "&ocirc;");
			t = t.Replace("Œ", "&OElig;");
			t = t.Replace("œ", "&oelig;");
			t = t.Replace("Ù", "&Ugrave;");
			t = t.Replace("ù", "&ugrave;");
			t = t.Replace("Û", "&Ucirc;");
			t = t.Replace("û", "&ucirc;");
			t = t.Replace("Ü", "&Uuml;");
			t = t.Replace("ü", "&uuml;");
			t = t.Replace("Ÿ", "&#376;");
			t = t.Replace("ÿ", "&yuml;");
			t = t.Replace("’", "&#x2019;");
		}
	}
}
