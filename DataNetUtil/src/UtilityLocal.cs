using System.Windows.Forms;
using System.Xml;
using Library;

namespace DataNetUtil
{
	/// <summary>
	/// This structure holds the context of the local client.
	/// </summary>
	public class UtilityLocal
	{
		/// <summary>
		/// This is the form that wants to keep the plug-in's progress form centered.
		/// </summary>
		public Form parent_form;
		/// <summary>
		/// This is the init parameters for the parent form.
		/// </summary>
		public InitFile parent_init;
		/// <summary>
		/// This is the factor by which the plug-in's dialog boxes will be scaled in size.
		/// </summary>
		public float font_scale;
		/// <summary>
		/// This points to the element that contains the language translation of the form that will show the progress.
		/// </summary>
		public XmlElement lang_element;
		/// <summary>
		/// Make an object that can report the caller's context.
		/// </summary>
		public UtilityLocal()
		{
			parent_form = Form.ActiveForm;
			parent_init = new InitFile();
			font_scale = 1.0f;
			lang_element = null;
		}
	}
}
