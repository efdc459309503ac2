/*
 * A small XML reader with its helpers. Next reads one token from the shared position pos: a start,
 * empty or stop tag, or a content run. It returns null for whitespace, comments and declarations.
 * Parse feeds each token to the callback, and each tag token carries the parser itself, so a
 * callback can keep reading from the same position. MyXMLEscape converts entities in both
 * directions, and MyXMLText reflows markup. Call FileText before Parse, because it resets pos to
 * the start.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Library
{
	/// <summary>
	/// The user argument passes through from Parse unchanged, and item is a MyXMLTagStart,
	/// MyXMLTagEmpty, MyXMLTagStop or MyXMLContent.
	/// </summary>
	public delegate void EventMyXMLItem(object user, object item);

	// A small pull parser: Parse hands each tag, empty tag, stop tag and text to the callback,
	// and returns when the first element it opened is closed, so that a callback may hand the
	// same parser on to a nested reader (Packet does so for Type="Packet").
	public class MyXML
	{
		private string text;
		/// <summary>
		/// Index of the next unread character; a nested reader reached through a tag's parent field
		/// advances this same value.
		/// </summary>
		private int pos;

		public MyXML()
		{
			text = string.Empty;
			pos = 0;
		}

		public void FileText(string t)
		{
			text = (t == null) ? string.Empty : t;
			pos = 0;
		}

		public bool EndOfFile
		{
			get { return pos >= text.Length; }
		}

		/// <summary>
		/// Depth counts starts minus stops seen in this call; for "&lt;a&gt;&lt;b/&gt;&lt;/a&gt;"
		/// the stop of a brings depth back to 0 and Parse returns; a stop seen before any start
		/// makes depth negative but does not end the call, since started is still false.
		/// </summary>
		public void Parse(EventMyXMLItem item, object user)
		{
			int depth = 0;
			bool started = false;
			while (pos < text.Length)
			{
				object o = Next();
				if (o == null) continue;
				if (o is MyXMLTagStart) { depth++; started = true; }
				item(user, o);
				if (o is MyXMLTagStop)
				{
					depth--;
					if (started && depth <= 0) return;
				}
				// A document whose first tag is empty, such as "<b/>", has no element to close, so
				// Parse ends after that tag.
				if (o is MyXMLTagEmpty && !started) return;
			}
		}

		private object Next()
		{
			// Parse only calls this while pos is inside the text. A content run ends at the next
			// '<', is trimmed and then entity-decoded, and a whitespace-only run yields null.
			if (text[pos] != '<')
			{
				int e = text.IndexOf('<', pos);
				if (e == -1) e = text.Length;
				string s = text.Substring(pos, e - pos);
				pos = e;
				if (s.Trim().Length == 0) return null;
				return new MyXMLContent(MyXMLEscape.In(s.Trim()));
			}
			// An unterminated comment swallows the rest of the text.
			if (string.CompareOrdinal(text, pos, "<!--", 0, 4) == 0)
			{
				pos = Skip("-->");
				return null;
			}
			// CDATA content is returned raw, neither trimmed nor decoded; 9 is the length of
			// "<![CDATA[".
			if (string.CompareOrdinal(text, pos, "<![CDATA[", 0, 9) == 0)
			{
				int e = text.IndexOf("]]>", pos, StringComparison.Ordinal);
				if (e == -1) throw new Exception("Library.MyXML - Unterminated CDATA");
				string s = text.Substring(pos + 9, e - pos - 9);
				pos = e + 3;
				return new MyXMLContent(s);
			}
			// This branch must come after the comment and CDATA tests, which also begin with "<!";
			// it skips any other "<?" or "<!" construct up to its first '>'.
			if (pos + 1 < text.Length && (text[pos + 1] == '?' || text[pos + 1] == '!'))
			{
				pos = Skip(">");
				return null;
			}
			if (pos + 1 < text.Length && text[pos + 1] == '/')
			{
				int e = text.IndexOf('>', pos);
				if (e == -1) throw new Exception("Library.MyXML - Unterminated tag");
				string n = text.Substring(pos + 2, e - pos - 2).Trim();
				pos = e + 1;
				return new MyXMLTagStop(n, this);
			}
			// The tag name ends at whitespace, '>' or '/'.
			int i = pos + 1;
			while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '>' && text[i] != '/') i++;
			string name = text.Substring(pos + 1, i - pos - 1);
			MyXMLAttList list = new MyXMLAttList();
			while (true)
			{
				while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
				if (i >= text.Length) throw new Exception("Library.MyXML - Unterminated tag \"" + name + "\"");
				if (text[i] == '>')
				{
					pos = i + 1;
					return new MyXMLTagStart(name, list, this);
				}
				// Anything between '/' and the following '>' is ignored.
				if (text[i] == '/')
				{
					int e = text.IndexOf('>', i);
					if (e == -1) throw new Exception("Library.MyXML - Unterminated tag \"" + name + "\"");
					pos = e + 1;
					return new MyXMLTagEmpty(name, list, this);
				}
				int a = i;
				while (i < text.Length && text[i] != '=' && !char.IsWhiteSpace(text[i]) && text[i] != '>') i++;
				string an = text.Substring(a, i - a);
				while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
				if (i >= text.Length || text[i] != '=') throw new Exception("Library.MyXML - Attribute \"" + an + "\" has no value");
				i++;
				while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
				// The value closes at the next matching quote, so the other quote character may
				// appear inside it. The two-argument MyXMLAtt constructor assigns the type from
				// AutoType.Test.
				char q = text[i];
				if (q != '"' && q != '\'') throw new Exception("Library.MyXML - Attribute \"" + an + "\" is not quoted");
				int v = text.IndexOf(q, i + 1);
				if (v == -1) throw new Exception("Library.MyXML - Attribute \"" + an + "\" is not closed");
				list.Add(new MyXMLAtt(an, MyXMLEscape.In(text.Substring(i + 1, v - i - 1))));
				i = v + 1;
			}
		}

		/// <summary>
		/// Returns the index just past the end marker, or the text length when the marker is
		/// absent.
		/// </summary>
		private int Skip(string end)
		{
			int e = text.IndexOf(end, pos, StringComparison.Ordinal);
			return (e == -1) ? text.Length : e + end.Length;
		}
	}

	public class MyXMLTagStart
	{
		public string name;
		public MyXMLAttList list;
		public MyXML parent;

		public MyXMLTagStart(string n, MyXMLAttList l, MyXML p)
		{
			name = n;
			list = l;
			parent = p;
		}
	}

	public class MyXMLTagEmpty
	{
		public string name;
		public MyXMLAttList list;
		public MyXML parent;

		public MyXMLTagEmpty(string n, MyXMLAttList l, MyXML p)
		{
			name = n;
			list = l;
			parent = p;
		}
	}

	public class MyXMLTagStop
	{
		public string name;
		public MyXML parent;

		public MyXMLTagStop(string n, MyXML p)
		{
			name = n;
			parent = p;
		}
	}

	public class MyXMLContent
	{
		public string text;

		public MyXMLContent(string t)
		{
			text = t;
		}
	}

	public class MyXMLAttList : ArrayList
	{
		/// <summary>
		/// Matching is case-insensitive, and the first match wins when names repeat.
		/// </summary>
		public MyXMLAtt Find(string name)
		{
			foreach (MyXMLAtt a in this)
			{
				if (string.Compare(a.name, name, true) == 0) return a;
			}
			return null;
		}

		// the attribute, or, where it is missing, one holding the default data and type
		public MyXMLAtt Get(string name, string default_data, string default_type)
		{
			MyXMLAtt a = Find(name);
			if (a == null) a = new MyXMLAtt(name, default_data, default_type);
			return a;
		}
	}

	public class MyXMLAtt
	{
		public string name;
		public string data;
		public string type;

		public MyXMLAtt(string n, string d)
			: this(n, d, AutoType.Test(d))
		{
		}

		public MyXMLAtt(string n, string d, string t)
		{
			name = n;
			data = d;
			type = t;
		}

		public object GetObject()
		{
			// A "Null" type gives null whatever the data holds.
			if (type == "Null") return null;
			return AutoType.Data(data, type);
		}

		public string GetString() { return data; }
		public short GetInt16() { return MyConvert.ToInt16(data); }
		public int GetInt32() { return MyConvert.ToInt32(data); }
		public long GetInt64() { return MyConvert.ToInt64(data); }
		public float GetSingle() { return MyConvert.ToSingle(data); }
		public double GetDouble() { return MyConvert.ToDouble(data); }
		public decimal GetDecimal() { return MyConvert.ToDecimal(data); }
		public bool GetBoolean() { return MyConvert.ToBoolean(data); }
		public DateTime GetDateTime() { return MyConvert.ToDateTime(data); }
	}

	public class MyXMLEscape
	{
		/// <summary>
		/// CR, LF and tab become numeric references, which In turns back; this also lets leading or
		/// trailing line breaks survive the trim that Next applies to content. A null input gives
		/// an empty string.
		/// </summary>
		public static string Out(string t)
		{
			if (t == null) return string.Empty;
			StringBuilder b = new StringBuilder(t.Length);
			foreach (char c in t)
			{
				switch (c)
				{
					case '&': b.Append("&amp;"); break;
					case '<': b.Append("&lt;"); break;
					case '>': b.Append("&gt;"); break;
					case '"': b.Append("&quot;"); break;
					case '\'': b.Append("&apos;"); break;
					case '\r': b.Append("&#13;"); break;
					case '\n': b.Append("&#10;"); break;
					case '\t': b.Append("&#9;"); break;
					default: b.Append(c); break;
				}
			}
			return b.ToString();
		}

		/// <summary>
		/// For each '&amp;', the entity runs to the next ';'. Five names, "#x" hex and "#" decimal
		/// are decoded, so "a&amp;#x41;b" becomes "aAb". Unknown names are copied verbatim: in "a
		/// &amp; b; c" the name " b" is unknown, so the text stays unchanged.
		/// </summary>
		public static string In(string t)
		{
			if (t.IndexOf('&') == -1) return t;
			StringBuilder b = new StringBuilder(t.Length);
			int i = 0;
			while (i < t.Length)
			{
				int e = (t[i] == '&') ? t.IndexOf(';', i) : -1;
				// An '&' with no ';' after it is copied as a plain character.
				if (e == -1) { b.Append(t[i++]); continue; }
				string n = t.Substring(i + 1, e - i - 1);
				switch (n)
				{
					case "amp": b.Append('&'); break;
					case "lt": b.Append('<'); break;
					case "gt": b.Append('>'); break;
					case "quot": b.Append('"'); break;
					case "apos": b.Append('\''); break;
					default:
						if (n.StartsWith("#x")) b.Append((char)int.Parse(n.Substring(2), NumberStyles.HexNumber));
						else if (n.StartsWith("#")) b.Append((char)int.Parse(n.Substring(1), CultureInfo.InvariantCulture));
						else b.Append(t, i, e - i + 1);
						break;
				}
				i = e + 1;
			}
			return b.ToString();
		}
	}

	public class MyXMLText
	{
		// drops the line breaks and indents between tags
		public static string Collapse(string t)
		{
			StringBuilder b = new StringBuilder(t.Length);
			// Trimming each line also removes the '\r' of CRLF endings, so "<a>\r\n  <b/>\r\n</a>"
			// becomes "<a><b/></a>"; text content that spans lines loses its breaks and its pieces
			// are joined directly.
			foreach (string line in t.Split('\n'))
			{
				b.Append(line.Trim());
			}
			return b.ToString();
		}

		// puts each tag on a line of its own, indented by its depth
		public static string Expand(string t)
		{
			StringBuilder b = new StringBuilder(t.Length * 2);
			string c = Collapse(t);
			int depth = 0, i = 0;
			while (i < c.Length)
			{
				int e;
				if (c[i] == '<')
				{
					e = c.IndexOf('>', i);
					// An unterminated tag runs to the end of the text.
					if (e == -1) e = c.Length - 1;
					string tag = c.Substring(i, e - i + 1);
					bool stop = tag.StartsWith("</");
					bool single = tag.EndsWith("/>") || tag.StartsWith("<?") || tag.StartsWith("<!");
					// Depth drops before a stop tag is written, so the stop tag lines up with its
					// start tag.
					if (stop) depth--;
					int n = c.IndexOf('<', e + 1);
					// An element that holds only text is kept on one line with its stop tag, and
					// depth is left unchanged because the stop tag is consumed here:
					// "<a><b>x</b></a>" gives "<a>", "\t<b>x</b>" and "</a>".
					if (!stop && !single && n != -1 && n > e + 1 && c.Substring(n).StartsWith("</"))
					{
						int n2 = c.IndexOf('>', n);
						// Math.Max keeps the indent at zero when unmatched stop tags drive depth
						// negative.
						b.Append('\t', Math.Max(0, depth)).Append(c, i, n2 - i + 1).Append("\r\n");
						i = n2 + 1;
						continue;
					}
					b.Append('\t', Math.Max(0, depth)).Append(tag).Append("\r\n");
					if (!stop && !single) depth++;
					i = e + 1;
				}
				else
				{
					e = c.IndexOf('<', i);
					if (e == -1) e = c.Length;
					b.Append('\t', Math.Max(0, depth)).Append(c, i, e - i).Append("\r\n");
					i = e;
				}
			}
			return b.ToString();
		}
	}
}
