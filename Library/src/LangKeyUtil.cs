/*
 * Splits a locale key at its first '-' or '_'; with neither, the whole trimmed key is the
 * language.
 */
namespace Library
{
	public class LangKeyUtil
	{
		// "fr-CA" or "fr_CA" gives "fr" and "CA"
		public static void Parse(string key, out string lang, out string country)
		{
			string k = (key == null) ? string.Empty : key.Trim();
			int i = k.IndexOfAny(new char[] { '-', '_' });
			lang = (i == -1) ? k : k.Substring(0, i);
			country = (i == -1) ? string.Empty : k.Substring(i + 1);
		}
	}
}
