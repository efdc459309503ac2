/*
 * Walks a Windows Forms control tree, its tool strip items and an ASP.NET control tree, writing
 * each named control's text into nested XML elements (Push) or reading it back (Pull). Push calls
 * replace any same-named element, so pushing a form again rebuilds its subtree, while Pull calls
 * only set texts the element holds. Pull expects the nesting Push wrote, since each level looks
 * only among the direct children of the element above.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace Library
{
	// Carries the texts of forms and controls to and from a language document. A control's texts
	// are an element named after the control, holding a Text attribute and its children's
	// elements; a CtrlStringTable holds one element per key, a CtrlLangDocument the forms it holds.
	public class LangManager
	{
		/// <summary>
		/// Each get builds a fresh document whose root is an empty Lang element; nothing is cached.
		/// </summary>
		public static XmlDocument NewDocument
		{
			get
			{
				XmlDocument d = new XmlDocument();
				d.AppendChild(d.CreateElement("Lang"));
				return d;
			}
		}

		/// <summary>
		/// Only direct child elements are searched, by case-sensitive exact name; the first match
		/// wins.
		/// </summary>
		private static XmlElement Child(XmlElement e, string name)
		{
			foreach (XmlNode n in e.ChildNodes)
			{
				if (n is XmlElement && n.Name == name) return (XmlElement)n;
			}
			return null;
		}

		/// <summary>
		/// Replacing rather than reusing drops the old element's attributes and children, and the
		/// new element goes to the end.
		/// </summary>
		private static XmlElement NewChild(XmlElement e, string name)
		{
			XmlElement x = Child(e, name);
			if (x != null) e.RemoveChild(x);
			x = e.OwnerDocument.CreateElement(name);
			e.AppendChild(x);
			return x;
		}

		/// <summary>
		/// Control and item names become element names, so a name XmlConvert.VerifyName rejects,
		/// such as one starting with a digit, is skipped instead of letting CreateElement throw.
		/// </summary>
		private static bool Named(string name)
		{
			if (name == null || name.Length == 0) return false;
			try
			{
				XmlConvert.VerifyName(name);
				return true;
			}
			catch
			{
				return false;
			}
		}

		// data controls keep what the program puts in them
		private static bool HasText(Control c)
		{
			return !(c is TextBoxBase || c is ListControl || c is UpDownBase || c is DateTimePicker);
		}

		public static void PushControl(XmlElement e, Control c)
		{
			if (e == null || !Named(c.Name)) return;
			XmlElement x = NewChild(e, c.Name);
			if (c is CtrlStringTable)
			{
				StringTable t = ((CtrlStringTable)c).Table;
				foreach (string k in t.Keys) PushText(x, k, t[k]);
				return;
			}
			if (c is CtrlLangDocument)
			{
				foreach (XmlNode n in ((CtrlLangDocument)c).Document.DocumentElement.ChildNodes)
				{
					// ImportNode copies the nodes into this document, since a node owned by
					// another document cannot be appended directly.
					x.AppendChild(e.OwnerDocument.ImportNode(n, true));
				}
				return;
			}
			if (HasText(c) && c.Text.Length > 0) x.SetAttribute("Text", c.Text);
			foreach (Control k in c.Controls) PushControl(x, k);
			if (c is ToolStrip)
			{
				foreach (ToolStripItem i in ((ToolStrip)c).Items) PushItem(x, i);
			}
		}

		private static void PushItem(XmlElement e, ToolStripItem i)
		{
			if (!Named(i.Name)) return;
			XmlElement x = NewChild(e, i.Name);
			if (i.Text.Length > 0) x.SetAttribute("Text", i.Text);
			if (i is ToolStripDropDownItem)
			{
				// Drop-down items nest under their parent's element, so a menu item's element
				// holds its sub-items' elements.
				foreach (ToolStripItem k in ((ToolStripDropDownItem)i).DropDownItems) PushItem(x, k);
			}
		}

		// a control or text the element lacks keeps what it has
		public static void PullControl(XmlElement e, Control c)
		{
			if (e == null || !Named(c.Name)) return;
			XmlElement x = Child(e, c.Name);
			if (x == null) return;
			if (c is CtrlStringTable)
			{
				StringTable t = ((CtrlStringTable)c).Table;
				foreach (XmlNode n in x.ChildNodes)
				{
					// GetAttribute gives an empty string when Text is missing, so such a key is
					// set to "".
					if (n is XmlElement) t[n.Name] = ((XmlElement)n).GetAttribute("Text");
				}
				return;
			}
			if (c is CtrlLangDocument)
			{
				XmlElement root = ((CtrlLangDocument)c).Document.DocumentElement;
				foreach (XmlNode n in x.ChildNodes)
				{
					if (!(n is XmlElement)) continue;
					// Elements already in the control's document with the same name are replaced;
					// its other elements stay.
					XmlElement old = Child(root, n.Name);
					if (old != null) root.RemoveChild(old);
					root.AppendChild(root.OwnerDocument.ImportNode(n, true));
				}
				return;
			}
			// An attribute that is present but empty does clear the text; Push never writes an
			// empty one.
			if (HasText(c) && x.HasAttribute("Text")) c.Text = x.GetAttribute("Text");
			foreach (Control k in c.Controls) PullControl(x, k);
			if (c is ToolStrip)
			{
				foreach (ToolStripItem i in ((ToolStrip)c).Items) PullItem(x, i);
			}
		}

		private static void PullItem(XmlElement e, ToolStripItem i)
		{
			if (!Named(i.Name)) return;
			XmlElement x = Child(e, i.Name);
			if (x == null) return;
			if (x.HasAttribute("Text")) i.Text = x.GetAttribute("Text");
			if (i is ToolStripDropDownItem)
			{
				foreach (ToolStripItem k in ((ToolStripDropDownItem)i).DropDownItems) PullItem(x, k);
			}
		}

		public static void PushText(XmlElement e, string key, string text)
		{
			if (e == null) return;
			// The key becomes an element name without a Named check, so it must be a valid XML
			// name or CreateElement throws.
			NewChild(e, key).SetAttribute("Text", text);
		}

		// "" when the element holds no such text
		public static string PullText(XmlElement e, string key)
		{
			if (e == null) return string.Empty;
			XmlElement x = Child(e, key);
			return (x == null) ? string.Empty : x.GetAttribute("Text");
		}

		// An ASP.NET form's texts, kept by control ID; returns the form's element.
		public static XmlElement PushWebUI(XmlElement e, System.Web.UI.Control form)
		{
			XmlElement x = NewChild(e, form.ID);
			PushWeb(x, form);
			return x;
		}

		private static void PushWeb(XmlElement x, System.Web.UI.Control c)
		{
			foreach (System.Web.UI.Control k in c.Controls)
			{
				// Editable text controls are skipped so user input is not stored; texts land flat
				// under the form element whatever their depth, so a repeated ID keeps only the
				// last.
				if (Named(k.ID) && k is System.Web.UI.ITextControl && !(k is System.Web.UI.IEditableTextControl))
				{
					string s = ((System.Web.UI.ITextControl)k).Text;
					if (s.Length > 0) PushText(x, k.ID, s);
				}
				else if (Named(k.ID) && k is System.Web.UI.WebControls.IButtonControl)
				{
					string s = ((System.Web.UI.WebControls.IButtonControl)k).Text;
					if (s.Length > 0) PushText(x, k.ID, s);
				}
				PushWeb(x, k);
			}
		}

		// the form's element, or null when the document has none
		public static XmlElement PullWebUI(XmlElement e, System.Web.UI.Control form)
		{
			XmlElement x = Child(e, form.ID);
			if (x != null) PullWeb(x, form);
			return x;
		}

		private static void PullWeb(XmlElement x, System.Web.UI.Control c)
		{
			foreach (System.Web.UI.Control k in c.Controls)
			{
				XmlElement t = Named(k.ID) ? Child(x, k.ID) : null;
				if (t != null && t.HasAttribute("Text"))
				{
					// ITextControl is tested first and includes editable controls, so an entry
					// under such an ID sets their text too.
					if (k is System.Web.UI.ITextControl) ((System.Web.UI.ITextControl)k).Text = t.GetAttribute("Text");
					else if (k is System.Web.UI.WebControls.IButtonControl) ((System.Web.UI.WebControls.IButtonControl)k).Text = t.GetAttribute("Text");
				}
				PullWeb(x, k);
			}
		}

		public static void PushStrTable(XmlElement e, LangStrTable table, string name)
		{
			XmlElement x = NewChild(e, name);
			foreach (string k in table.Keys) PushText(x, k, table[k]);
		}

		public static void PullStrTable(XmlElement e, LangStrTable table, string name)
		{
			// Unlike PushStrTable, a null parent element is allowed and leaves the table
			// unchanged.
			XmlElement x = (e == null) ? null : Child(e, name);
			if (x == null) return;
			foreach (XmlNode n in x.ChildNodes)
			{
				if (n is XmlElement) table[n.Name] = ((XmlElement)n).GetAttribute("Text");
			}
		}
	}
}
