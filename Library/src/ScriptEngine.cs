using System;
using System.Collections;

namespace Library
{
	/// <summary>
	/// One statement word of a form script: Keyword names it, Process runs it with the script's
	/// Packet and its words (the commas between them left out). A non-null result ends the script
	/// and becomes its result.
	/// </summary>
	public abstract class ScriptCommand
	{
		public abstract string Keyword { get; }

		public abstract object Process(Packet bank, ArrayList words);

		/// <summary>A quoted word is its text; a word naming a variable of the bank is its value; else the word's value.</summary>
		protected object GetObject(TextParseWord w, Packet bank)
		{
			if (w.quoted) return w.data;
			if (bank.TestValue(w.text)) return bank[w.text];
			return w.data;
		}

		protected void SetVariable(TextParseWord w, Packet bank, object value)
		{
			if (w.quoted) throw new Exception("Variable name expected");
			bank[w.text] = value;
		}
	}

	/// <summary>The result of a command that ends the script with no value.</summary>
	public class NullReturn
	{
	}

	/// <summary>
	/// Runs form scripts. A script is lines of statements: "name = value" sets a variable of the
	/// Packet, "Return value" ends the script with that value, "Keyword word, word" runs the
	/// command given to Command under that keyword. "Sub name {}" and "EndSub" lines are skipped.
	/// </summary>
	public class ScriptEngine
	{
		private Hashtable commands = new Hashtable();

		public void Command(ScriptCommand c)
		{
			commands[c.Keyword.ToUpper()] = c;
		}

		public object Process(string script, Packet bank)
		{
			string[] lines = script.Replace("\r", string.Empty).Split('\n');
			for (int n = 0; n < lines.Length; n++)
			{
				string line = lines[n].Trim();
				if (line.Length == 0 || line.StartsWith("'") || line.StartsWith("//")) continue;
				ArrayList words = new ArrayList();
				TextParse p = new TextParse();
				p.FileText(line);
				while (!p.EndOfFile) words.Add(p.NextWord());
				TextParseWord first = (TextParseWord)words[0];
				string key = first.text.ToUpper();
				if (key == "SUB" || key == "ENDSUB") continue;
				try
				{
					if (words.Count >= 2 && ((TextParseWord)words[1]).text == "=" && !((TextParseWord)words[1]).quoted)
					{
						bank[first.text] = words.Count > 2 ? Value((TextParseWord)words[2], bank) : null;
						continue;
					}
					ArrayList args = new ArrayList();
					for (int i = 1; i < words.Count; i++)
					{
						TextParseWord w = (TextParseWord)words[i];
						if (!(w.text == "," && !w.quoted)) args.Add(w);
					}
					if (key == "RETURN")
					{
						return args.Count > 0 ? Value((TextParseWord)args[0], bank) : new NullReturn();
					}
					ScriptCommand c = (ScriptCommand)commands[key];
					if (c == null) throw new Exception("Unknown command \"" + first.text + "\"");
					object r = c.Process(bank, args);
					if (r != null) return r;
				}
				catch (Exception e)
				{
					throw new Exception(e.Message + " in line " + (n + 1));
				}
			}
			return null;
		}

		private static object Value(TextParseWord w, Packet bank)
		{
			if (w.quoted) return w.data;
			if (bank.TestValue(w.text)) return bank[w.text];
			return w.data;
		}
	}
}
