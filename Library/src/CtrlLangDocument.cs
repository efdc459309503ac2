using System;
using System.Windows.Forms;
using System.Xml;

namespace Library
{
	// An unseen control holding the texts of the forms that a form opens: Add makes each form
	// type through its XmlElement constructor, which pushes the form's texts into Document.
	public class CtrlLangDocument : Control
	{
		private XmlDocument document;

		public CtrlLangDocument()
		{
			document = LangManager.NewDocument;
			Visible = false;
		}

		public XmlDocument Document
		{
			get { return document; }
		}

		public void Add(Type t)
		{
			object o = Activator.CreateInstance(t, new object[] { document.DocumentElement });
			if (o is IDisposable) ((IDisposable)o).Dispose();
		}

		public void Add(Type[] list)
		{
			foreach (Type t in list) Add(t);
		}
	}
}
