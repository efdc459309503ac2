using System.Windows;
using System.Windows.Forms;

namespace Library
{
	public class UIThunk
	{
		// the Windows Forms owner to use for a WPF window: the active form, if any
		public static Form WindowToForm(Window owner)
		{
			if (owner == null) return null;
			return Form.ActiveForm;
		}
	}
}
