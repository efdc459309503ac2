using System;
using System.Text;

namespace Library
{
	// One word of a TextParse: its text as written, and its value (a quoted string unescaped,
	// anything else typed as AutoType guesses).
	public class TextParseWord
	{
		public string text;
		public object data;
		public bool quoted;

		public TextParseWord(string t, object d, bool q)
		{
			text = t;
			data = d;
			quoted = q;
		}
	}

	// Splits a text into words: quoted strings, the marks = { } , ( ) ; and runs of other characters.
	public class TextParse
	{
		private string text;
		private int pos;
		private int line;

		public TextParse()
		{
			FileText(string.Empty);
		}

		public void FileText(string t)
		{
			text = (t == null) ? string.Empty : t;
			pos = 0;
			line = 1;
			SkipBlank(false);
		}

		public int LineNumber
		{
			get { return line; }
		}

		public bool EndOfFile
		{
			get
			{
				for (int i = pos; i < text.Length; i++)
				{
					if (!char.IsWhiteSpace(text[i])) return false;
				}
				return true;
			}
		}

		// true when the word last read was the last one of its line
		public bool EndOfLine
		{
			get { return end_of_line; }
		}
		private bool end_of_line;

		private void SkipBlank(bool stop_at_line)
		{
			while (pos < text.Length)
			{
				char c = text[pos];
				if (c == '\n')
				{
					if (stop_at_line) return;
					line++;
				}
				else if (!char.IsWhiteSpace(c)) return;
				pos++;
			}
		}

		public TextParseWord NextWord()
		{
			SkipBlank(false);
			if (pos >= text.Length) throw new Exception("Library.TextParse - End of text in line " + line);
			TextParseWord w;
			char c = text[pos];
			if (c == '"')
			{
				StringBuilder b = new StringBuilder();
				int start = pos++;
				while (true)
				{
					if (pos >= text.Length) throw new Exception("Library.TextParse - Unterminated string in line " + line);
					c = text[pos++];
					if (c == '"') break;
					if (c == '\\' && pos < text.Length)
					{
						c = text[pos++];
						switch (c)
						{
							case 't': c = '\t'; break;
							case 'r': c = '\r'; break;
							case 'n': c = '\n'; break;
						}
					}
					b.Append(c);
				}
				w = new TextParseWord(text.Substring(start, pos - start), b.ToString(), true);
			}
			else if ("={},();".IndexOf(c) != -1)
			{
				pos++;
				w = new TextParseWord(c.ToString(), c.ToString(), false);
			}
			else
			{
				int start = pos;
				while (pos < text.Length && !char.IsWhiteSpace(text[pos]) && "={},();\"".IndexOf(text[pos]) == -1) pos++;
				string t = text.Substring(start, pos - start);
				w = new TextParseWord(t, AutoType.Data(t), false);
			}
			SkipBlank(true);
			end_of_line = (pos >= text.Length) || (text[pos] == '\n');
			return w;
		}
	}
}
