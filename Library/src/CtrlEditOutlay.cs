/*
===============================================================================

  Library.CtrlEditOutlay

  CtrlEditOutlay.cs

===============================================================================
*/

#region Using directives

using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Library;

#endregion

namespace Library
{
/// <summary>
/// Implements a data entry control for discrete event life tables and the
/// like.
/// </summary>
public class CtrlEditOutlay : Control
	{
	#region Class data

	public CtrlLedger Ledger;

	private float font_scale;
	private bool can_menu;
	private NumberFormatInfo form_info;
	private bool suspended;
	private int index_mode;

	protected class MyData
		{
		public Color[] Back;
		public bool[] Enable;
		public decimal[] Copy;
		public decimal[] Data;
		public string[] Heading;
		public int Format;
		public int Digits;
		public decimal Min;
		public decimal Max;
		public ArrayList Keys;

		public MyData(int age_start, int age_stop)
			{
			int height = age_stop - age_start + 1;

			Back = new Color[height];
			for (int i = 0; i < height; i++)
				Back[i] = Color.Empty;

			Enable = new bool[height];
			for (int i = 0; i < height; i++)
				Enable[i] = true;

			Copy = new decimal[height];
			Data = new decimal[height];
			for (int i = 0; i < height; i++)
				{
				Copy[i] = 0m;
				Data[i] = 0m;
				}

			Heading = new string[0];
			Format = 0;
			Digits = 0;
			Min = decimal.MinValue;
			Max = decimal.MaxValue;

			Keys = new ArrayList();
			return;
			}

		public decimal Validate(decimal d)
			{
			return Math.Min(Max, Math.Max(Min, d));
			}

		public string KeyText(int i)
			{
			return ((MyKey)Keys[i]).Text;
			}

		public int KeyFind(decimal d)
			{
			int result = -1;

			int limit = Keys.Count;
			for (int i = 0; i < limit; i++)
				{
				MyKey key = (MyKey)Keys[i];
				if (key.Data == d)
					{
					result = i;
					break;
					}
				}

			return result;
			}

		public string TextOut(decimal d, NumberFormatInfo info)
			{
			string result = string.Empty;

			switch (Format)
				{
				case 0:
					result = TextForm.SetReal(d, Digits, info);
					break;

				case 1:
					result = TextForm.SetDollar(d, Digits, info);
					break;

				case 2:
					result = TextForm.SetPercent(d, Digits, info);
					break;
				}

			return result;
			}

		public bool CanRestoreThis(int i)
			{
			bool result = false;
			if (Data[i] != Copy[i])
				result = true;

			return result;
			}

		public bool CanRestoreData()
			{
			bool result = false;

			int limit = Data.Length;
			for (int i = 0; i < limit; i++)
				{
				if (CanRestoreThis(i))
					{
					result = true;
					break;
					}
				} 

			return result;
			}
		} // class MyData

	protected class MyKey
		{
		public string Text;
		public decimal Data;

		public MyKey()
			{
			Text = string.Empty;
			Data = 0m;
			}

		public MyKey(string the_text, decimal the_data)
			{
			Text = the_text;
			Data = the_data;
			return;
			}

		public override string ToString()
			{
			return Text;
			}
		} // class MyKey

	protected class MyCell
		{
		public int X;
		public int Y;

		public MyCell()
			{
			X = 0;
			Y = 0;
			}

		public MyCell(int x, int y)
			{
			X = x;
			Y = y;
			return;
			}

		public bool Test(int x, int y)
			{
			bool result = false;

			if (X == x && Y == y)
				result = true;

			return result;
			}
		} // class MyCell

	protected class MyMenu : ContextMenu
		{
		public int X;
		public int Y;

		public MyMenu(int x, int y)
			{
			X = x;
			Y = y;
			return;
			}
		} // class MyMenu

	protected class PopupTextBox : TextBox
		{
		protected override bool IsInputKey(Keys keyData)
			{
			bool result;

			switch (keyData)
				{
				case Keys.Tab:
				case Keys.Enter:
				case Keys.Escape:
				case Keys.Shift | Keys.Tab:
					result = true;
					break;

				default:
					result = base.IsInputKey(keyData);
					break;
				}

			return result;
			}
		} // class PopupTextBox

	protected class PopupComboBox : ComboBox
		{
		protected override bool IsInputKey(Keys keyData)
			{
			bool result;

			switch (keyData)
				{
				case Keys.Tab:
				case Keys.Enter:
				case Keys.Escape:
				case Keys.Shift | Keys.Tab:
					result = true;
					break;

				default:
					result = base.IsInputKey(keyData);
					break;
				}

			return result;
			}
		} // class PopupComboBox

	private int AgeStart;
	private int AgeStop;
	private ArrayList Data;
	private LangStrTable lang_table;
	private MyCell MouseOver;
	private MyCell MouseMark;
	private int wide_age;
	private int wide_pad;
	private int wide_data;

	public event EventEditOutlayChange Change;

	#endregion

	#region Constructor and Destructor

	/// <summary>
	/// Constructor for CtrlEditOutlay.
	/// </summary>
	public CtrlEditOutlay()
		{
		TabStop = false;

		Resize += new EventHandler(this.Control_Resize);
		FontChanged += new EventHandler(this.Control_FontChanged);

		Ledger = new CtrlLedger();
		Ledger.Location = new Point(0, 0);
		Ledger.Size = new Size(Size.Width, Size.Height);
		Ledger.Anchor =	AnchorStyles.Top | AnchorStyles.Bottom |
					AnchorStyles.Left | AnchorStyles.Right;
		Ledger.CellOver += new EventLedgerCellOver(this.Ledger_CellOver);
		Ledger.CellClick += new EventLedgerCellClick(this.Ledger_CellClick);
		Ledger.Scrolled += new EventLedgerScrolled(this.Ledger_Scrolled);
		Controls.Add(Ledger);

		font_scale = 1f;
		can_menu = true;

		form_info = (NumberFormatInfo)CultureInfo.CurrentCulture
			.NumberFormat.Clone();
		suspended = false;
		index_mode = 0;

		lang_table = new LangStrTable();
		lang_table["GridAge"] = "Age";
		lang_table["GridYear"] = "Year";
		lang_table["MenuCopy"] = "Copy";
		lang_table["MenuThroughAge"] = "Through Age...";
		lang_table["MenuThroughYear"] = "Through Year...";
		lang_table["MenuThroughEnd"] = "Through End";
		lang_table["MenuRevert"] = "Revert";
		lang_table["MenuThisItem"] = "This Item To";
		lang_table["MenuThisColumn"] = "This Column";
		lang_table["MenuAll"] = "All";

		Data = new ArrayList();
		Reset(0, 100);
		return;
		}
	#endregion

	#region Interface Properties

	/// <summary>
	/// GET: Draws the background of the container using the visual styles
	/// background. SET: Control whether the container draws the background
	/// color or the visual styles background.
	/// </summary>
	public bool UseVisualStyleBackColor
		{
		get
			{
			return Ledger.UseVisualStyleBackColor;
			}
		set
			{
			Ledger.UseVisualStyleBackColor = value;
			return;
			}
		}

	/// <summary>
	/// GET/SET: Control the magnification of the text used in the grid.
	/// </summary>
	public float FontScale
		{
		get
			{
			return font_scale;
			}
		set
			{
			font_scale = value;
			DisplayInit();
			return;
			}
		}

	/// <summary>
	/// GET/SET: Control whether pop-up menus are allowed.
	/// </summary>
	public bool CanMenu
		{
		get
			{
			return can_menu;
			}
		set
			{
			can_menu = value;
			return;
			}
		}

	/// <summary>
	/// GET/SET: Number format information.
	/// </summary>
	public NumberFormatInfo FormInfo
		{
		get
			{
			return form_info;
			}
		set
			{
			form_info = value;
			DisplayAll();
			return;
			}
		}

	/// <summary>
	/// GET: Whether suspended.
	/// </summary>
	public bool IsSuspended
		{
		get
			{
			return suspended;
			}
		}

	/// <summary>
	/// GET/SET: The variable index mode, Age or Year.
	/// </summary>
	public int IndexMode
		{
		get
			{
			return index_mode;
			}
		set
			{
			switch (value)
				{
				case 0:
				case 1:
					index_mode = value;
					DisplayInit();
					break;

				default:
					throw (new Exception(
						"Library.CtrlEditOutlay - Invalid \"IndexMode\""));
				}

			return;
			}
		}

	/// <summary>
	/// GET: Returns the language strings table.
	/// </summary>
	public LangStrTable LangTable
		{
		get
			{
			return lang_table;
			}
		}

	/// <summary>
	/// GET: Number of variables.
	/// </summary>
	public int Count
		{
		get
			{
			return Data.Count;
			}
		}

	/// <summary>
	/// GET: Returns the start index of the horizontal axis.
	/// </summary>
	public int XMin
		{
		get
			{
			return 0;
			}
		}

	/// <summary>
	/// GET: Returns the stop index of the horizontal axis.
	/// </summary>
	public int XMax
		{
		get
			{
			return Data.Count - 1;
			}
		}

	/// <summary>
	/// GET: Returns the start index of the vertical axis.
	/// </summary>
	public int YMin
		{
		get
			{
			return AgeStart;
			}
		}

	/// <summary>
	/// GET: Returns the stop index of the vertical axis.
	/// </summary>
	public int YMax
		{
		get
			{
			return AgeStop;
			}
		}
	#endregion

	#region Interface Methods

	/// <summary>
	/// Clear all the data and reset the range of ages used.
	/// </summary>
	public void Reset(int age_start, int age_stop)
		{
		Data.Clear();

		if (age_start > age_stop)
			UtilSwap.Swap(ref age_start, ref age_stop);

		AgeStart = age_start;
		AgeStop = age_stop;

		DisplayInit();
		return;
		}

	/// <summary>
	/// Clear all the data, but keep the range of ages.
	/// </summary>
	public void Clear()
		{
		Data.Clear();
		DisplayInit();
		return;
		}

	/// <summary>
	/// Suspend display updates.
	/// </summary>
	public void Suspend()
		{
		suspended = true;
		return;
		}

	/// <summary>
	/// Resume updates, and refresh the displays.
	/// </summary>
	public void Resume()
		{
		suspended = false;
		DisplayInit();
		return;
		}

	/// <summary>
	/// Adds a variable to the data table.
	/// </summary>
	/// <param name="heading">
	/// The heading for the variable.
	/// </param>
	/// <param name="format">
	/// The way entries are displayed; normal real (0), money (1), or
	/// percentage (2).
	/// </param>
	/// <param name="digits">
	/// The number of digits of precision to display.
	/// </param>
	/// <param name="min">
	/// The minimum allowed value.
	/// </param>
	/// <param name="max">
	/// The maximum allowed value.
	/// </param>
	public void Add(string heading, int format, int digits, decimal min,
		decimal max)
		{
		Add(new string[] { heading }, format, digits, min, max);
		return;
		}

	/// <summary>
	/// Adds a variable to the data table.
	/// </summary>
	/// <param name="heading">
	/// The heading for the variable.
	/// </param>
	/// <param name="format">
	/// The way entries are displayed; normal real (0), money (1), or
	/// percentage (2).
	/// </param>
	/// <param name="digits">
	/// The number of digits of precision to display.
	/// </param>
	/// <param name="min">
	/// The minimum allowed value.
	/// </param>
	/// <param name="max">
	/// The maximum allowed value.
	/// </param>
	/// <param name="keys">
	/// An list of text \t decimal strings of the preferred values.
	/// </param>
	public void Add(string heading, int format, int digits, decimal min,
		decimal max, ArrayList keys)
		{
		Add(new string[] { heading }, format, digits, min, max, keys);
		return;
		}

	/// <summary>
	/// Adds a variable to the data table.
	/// </summary>
	/// <param name="heading">
	/// The array of lines to serve as the headings for the variable.
	/// </param>
	/// <param name="format">
	/// The way entries are displayed; normal real (0), money (1), or
	/// percentage (2).
	/// </param>
	/// <param name="digits">
	/// The number of digits of precision to display.
	/// </param>
	/// <param name="min">
	/// The minimum allowed value.
	/// </param>
	/// <param name="max">
	/// The maximum allowed value.
	/// </param>
	public void Add(string[] heading, int format, int digits, decimal min,
		decimal max)
		{
		Add(heading, format, digits, min, max, null);
		}

	/// <summary>
	/// Adds a variable to the data table.
	/// </summary>
	/// <param name="heading">
	/// The array of lines to serve as the headings for the variable.
	/// </param>
	/// <param name="format">
	/// The way entries are displayed; normal real (0), money (1), or
	/// percentage (2).
	/// </param>
	/// <param name="digits">
	/// The number of digits of precision to display.
	/// </param>
	/// <param name="min">
	/// The minimum allowed value.
	/// </param>
	/// <param name="max">
	/// The maximum allowed value.
	/// </param>
	/// <param name="keys">
	/// An list of text \t decimal strings of the preferred values.
	/// </param>
	public void Add(string[] heading, int format, int digits, decimal min,
		decimal max, ArrayList keys)
		{
		MyData data = new MyData(AgeStart, AgeStop);
		if (heading != null)
			{
			int heading_lines = heading.Length;
			if (heading_lines > 0)
				{
				data.Heading = new string[heading_lines];
				heading.CopyTo(data.Heading, 0);
				}
			}
		switch (format)
			{
			case 0:
			case 1:
			case 2:
				data.Format = format;
				break;

			default:
				throw (new Exception(
					"Library.CtrlEditOutlay - Invalid \"Format\""));
			}
		data.Digits = digits;
		data.Min = min;
		data.Max = max;
		if (keys != null)
			{
			for (int i = 0; i < keys.Count; i++)
				{
				if (keys[i] is string)
					{
					string str = (string)keys[i];
					char[] c = new char[1];
					c[0] = '\t';
					string[] parts = str.Split(c);
					if (parts.Length == 2)
						{
						string k1 = parts[0];
						decimal k2 = MyConvert.ToDecimal(parts[1]);

						data.Keys.Add(new MyKey(k1, k2));
						}
					else
						{
						throw (new Exception(
							"Library.CtrlEditOutlay - Invalid key definition"));
						}
					}
				else
					{
					throw (new Exception(
						"Library.CtrlEditOutlay - Invalid key definition"));
					}
				}
			}
		Data.Add(data);
		DisplayInit();
		return;
		}

	/// <summary>
	/// Queries the variable [X].MIN.
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <returns>
	/// The minimum allowed value for editing.
	/// </returns>
	public decimal GetColumnMin(int x)
		{
		decimal result = 0m;

		if (x < 0)
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}

		if (x < Data.Count)
			{
			result = ((MyData)Data[x]).Min;
			}
		else
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}
		
		return result;
		}

	/// <summary>
	/// Queries the variable [X].MAX.
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <returns>
	/// The maximum allowed value for editing.
	/// </returns>
	public decimal GetColumnMax(int x)
		{
		decimal result = 0m;

		if (x < 0)
			{
			throw(new Exception("Library.CtrlEditOutlay - Invalid index {X = "
					+ x.ToString() + "}"));
			}

		if (x < Data.Count)
			{
			result = ((MyData)Data[x]).Max;
			}
		else
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}
		
		return result;
		}

	/// <summary>
	/// Queries the variable [X].KEYS.
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <returns>
	/// The vector of preferred values, which is a list of "text \t decimal"
	/// strings.
	/// </returns>
	public ArrayList GetColumnKeys(int x)
		{
		ArrayList result = new ArrayList();

		if (x < 0)
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}

		if (x < Data.Count)
			{
			ArrayList keys = ((MyData)Data[x]).Keys;
			foreach (MyKey key in keys)
				{
				result.Add(key.Text + "\t" + MyConvert.ToString(key.Data));
				}
			}
		else
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}
	
		return result;
		}

	/// <summary>
	/// Queries the variable [X,1...].BACK[Y]
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <param name="y">
	/// The age row index.
	/// </param>
	/// <returns>
	/// The return color.
	/// </returns>
	public Color GetBackColor(int x, int y)
		{
		Color result = Color.Empty;

		if (x < 0)
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}

		if (x < Data.Count)
			{
			if (y < AgeStart || y > AgeStop)
				{
				throw (new Exception("Library.CtrlEditOutlay - Invalid index "
					+ "{Y = " + y.ToString() + "}"));
				}

			int i = y - AgeStart;
			result = ((MyData)Data[x]).Back[i];
			}
		else
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}

		return result;
		}

	/// <summary>
	/// Sets the variable [X,1...].BACK[Y]
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <param name="y">
	/// The age row index.
	/// </param>
	/// <param name="c">
	/// The return color.
	/// </param>
	public void SetBackColor(int x, int y, Color c)
		{
		if (x < 0)
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}

		if (x < Data.Count)
			{
			if (y < AgeStart || y > AgeStop)
				{
				throw (new Exception("Library.CtrlEditOutlay - Invalid index "
					+ "{Y = " + y.ToString() + "}"));
				}

			int i = y - AgeStart;
			MyData data = (MyData)Data[x];
			data.Back[i] = c;
			Display(x, i);
			return;
			}
		else
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}
		}

	/// <summary>
	/// Queries the variable [X,1...].ENABLE[Y]
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <param name="y">
	/// The age row index.
	/// </param>
	/// <returns>
	/// The return flag.
	/// </returns>
	public bool GetEnable(int x, int y)
		{
		bool result = true;

		if (x < 0)
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}

		if (x < Data.Count)
			{
			if (y < AgeStart || y > AgeStop)
				{
				throw (new Exception("Library.CtrlEditOutlay - Invalid index "
					+ "{Y = " + y.ToString() + "}"));
				}

			int i = y - AgeStart;
			result = ((MyData)Data[x]).Enable[i];
			}
		else
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}

		return result;
		}

	/// <summary>
	/// Sets the variable [X,1...].ENABLE[Y]
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <param name="y">
	/// The age row index.
	/// </param>
	/// <param name="e">
	/// The return flag.
	/// </param>
	public void SetEnable(int x, int y, bool e)
		{
		if (x < 0)
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}

		if (x < Data.Count)
			{
			if (y < AgeStart || y > AgeStop)
				{
				throw (new Exception("Library.CtrlEditOutlay - Invalid index "
					+ "{Y = " + y.ToString() + "}"));
				}

			int i = y - AgeStart;
			MyData data = (MyData)Data[x];
			data.Enable[i] = e;
			Display(x, i);
			return;
			}
		else
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}
		}

	/// <summary>
	/// Limits an age row index to the range of ages.
	/// </summary>
	/// <param name="y">
	/// The age row index.
	/// </param>
	/// <returns>
	/// The closest age within the range of ages.
	/// </returns>
	public int ValidateAge(int y)
		{
		return Math.Min(AgeStop, Math.Max(AgeStart, y));
		}

	/// <summary>
	/// Gets the value closest to D that variable [X] may have.
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <param name="d">
	/// The value.
	/// </param>
	/// <returns>
	/// The closest value within the limits of variable X.
	/// </returns>
	public decimal ValidateData(int x, decimal d)
		{
		decimal result = 0m;

		if (x < 0)
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
					+ x.ToString() + "}"));
			}

		if (x < Data.Count)
			{
			result = ((MyData)Data[x]).Validate(d);
			}
		else
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}
		
		return result;
		}

	/// <summary>
	/// Gets the value of cell [X].DATA[Y].
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <param name="y">
	/// The age row index.
	/// </param>
	/// <returns>
	/// The decimal data value.
	/// </returns>
	public decimal Get(int x, int y)
		{
		decimal result = 0m;

		if (x < 0)
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}

		if (x < Data.Count)
			{
			if (y < AgeStart || y > AgeStop)
				{
				throw (new Exception("Library.CtrlEditOutlay - Invalid index "
					+ "{Y = " + y.ToString() + "}"));
				}

			MyData data = (MyData)Data[x];
			int z = y - AgeStart;
			result = data.Data[z];
			}
		else
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}

		return result;
		}

	/// <summary>
	/// Sets the value of cell [X].DATA[Y] and copy.
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <param name="y">
	/// The age row index.
	/// </param>
	/// <param name="d">
	/// The decimal data value.
	/// </param>
	public void Set(int x, int y, decimal d)
		{
		if (x < 0)
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}

		if (x < Data.Count)
			{
			if (y < AgeStart || y > AgeStop)
				{
				throw (new Exception(
					"Library.CtrlEditOutlay - Invalid index {Y = " + y.ToString() + "}"));
				}

			MyData data = (MyData)Data[x];
			int z = y - AgeStart;
			data.Copy[z] = d;
			data.Data[z] = d;

			Display(x, z);
			return;
			}
		else
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}
		}

	/// <summary>
	/// Access to cell value.
	/// </summary>
	public decimal this[int x, int y]
		{
		get
			{
			return Get(x, y);
			}

		set
			{
			Set(x, y, value);
			return;
			}
		}

	/// <summary>
	/// Sets the value of cell [X].DATA[Y] only.
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <param name="y">
	/// The age row index.
	/// </param>
	/// <param name="d">
	/// The decimal data value.
	/// </param>
	public void Put(int x, int y, decimal d)
		{
		if (x < 0)
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}

		if (x < Data.Count)
			{
			MyData data = (MyData)Data[x];

			if (y < AgeStart || y > AgeStop)
				{
				throw (new Exception(
					"Library.CtrlEditOutlay - Invalid index {Y = " + y.ToString() + "}"));
				}

			int z = y - AgeStart;
			if (data.Data[z] != d)
				{
				data.Data[z] = d;
				if (Change != null)
					Change(x, y);
				}

			Display(x, z);
			return;
			}
		else
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}
		}

	/// <summary>
	/// Sets the value of cell [X,Y_START...Y_STOP].DATA.
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <param name="y_start">
	/// The lower age row index.
	/// </param>
	/// <param name="y_stop">
	/// The upper age row index.
	/// </param>
	/// <param name="d">
	/// The decimal data value.
	/// </param>
	public void Put(int x, int y_start, int y_stop, decimal d)
		{
		if (x < 0)
			{
			throw (new Exception(
				"Library.CtrlEditOutlay - Invalid index {X = " + x.ToString() + "}"));
			}

		if (x < Data.Count)
			{
			if (y_start > y_stop)
				UtilSwap.Swap(ref y_start, ref y_stop);

			if (y_start < AgeStart || y_stop > AgeStop)
				{
				throw (new Exception("Library.CtrlEditOutlay - Invalid index "
					+ "range {Y = " + y_start.ToString() + " to " 
					+ y_stop.ToString() + "}"));
				}

			MyData data = (MyData)Data[x];

			for (int y = y_start; y <= y_stop; y++)
				{
				int z = y - AgeStart;
				if (data.Data[z] != d)
					{
					data.Data[z] = d;
					if (Change != null)
						Change(x, y);
					}
				}

			DisplayAll();
			return;
			}
		else
			{
			throw (new Exception("Library.CtrlEditOutlay - Invalid index {X = "
				+ x.ToString() + "}"));
			}
		}

	/// <summary>
	/// Calculates the pixel width of the control.
	/// </summary>
	/// <param name="x">
	/// The number of variable columns.
	/// </param>
	/// <returns>
	/// The preferred pixel width.
	/// </returns>
	public int Wide(int x)
		{
		return wide_age + wide_pad + wide_data * x +
			SystemInformation.VerticalScrollBarWidth;
		}

	#endregion

	#region Private Methods

	/// <summary>
	/// Renders the content of a cell.
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <param name="y">
	/// The age row index.
	/// </param>
	private void Display(int x, int y)
		{
		if (!suspended)
			{
			MyData data = (MyData)Data[x];

			if (MouseMark != null && MouseMark.Test(x, y))
				{
				Ledger.FontBold = true;
				}
			else
				{
				Ledger.FontBold = false;
				}

			if (MouseOver != null && MouseOver.Test(x, y))
				{
				Ledger.ColorOfBack = Color
					.FromKnownColor(KnownColor.Window);
				}
			else if (data.Back[y] == Color.Empty)
				{
				Ledger.ColorOfBack = BackColor;
				}
			else
				{
				Ledger.ColorOfBack = data.Back[y];
				}

			string str = string.Empty;
			if (data.Keys.Count == 0)
				{
				str = data.TextOut(data.Data[y], form_info);
				Ledger.ColorOfText = Color
					.FromKnownColor(KnownColor.ControlText);
				}
			else
				{
				int k = data.KeyFind(data.Data[y]);
				if (k == -1)
					{
					str = data.TextOut(data.Data[y], form_info);
					Ledger.ColorOfText = Color
						.FromKnownColor(KnownColor.GrayText);
					}
				else
					{
					str = data.KeyText(k);	
					Ledger.ColorOfText = Color
						.FromKnownColor(KnownColor.ControlText);
					}
				}

			int u = x + 3;
			int v = Ledger.HeadingSize + y + 1;
			Ledger[u, v] = str;
			Ledger.SetEnable(u, v, data.Enable[y]);
			}
		}

	/// <summary>
	/// Renders the entire cell array.
	/// </summary>
	private void DisplayAll()
		{
		if (!suspended)
			{
			Ledger.Suspend();

			int limitj = Data.Count;
			int limiti = AgeStop - AgeStart + 1;
			for (int j = 0; j < limitj; j++)
				{
				for (int i = 0; i < limiti; i++)
					{
					Display(j, i);
					}
				}

			Ledger.Resume();
			}
		return;
		}

	/// <summary>
	/// Prepares the grid by setting cell sizes and other properties.
	/// </summary>
	private void DisplayInit()
		{
		if (!suspended)
			{
			string name = this.Font.Name;
			float base_font_size = Font.Size * font_scale;

			int num1_font_size = (int)(base_font_size * 1.2f);
			int num2_font_size = (int)(base_font_size * 1.0f);

			wide_age = (int)((float)num2_font_size * 2.5f);
			wide_pad = (int)((float)num2_font_size * 0.5f);
			wide_data = (int)((float)num2_font_size * 8f);

			Cursor = Cursors.Default;

			MouseOver = null;
			MouseMark = null;

			Ledger.Suspend();

			Ledger.Reset();
			Ledger.XSize(1, wide_age);
			Ledger.XSize(2, wide_pad);

			int header_limit = 1;
			int limitj = Data.Count;
			int j;
			for (j = 0; j < limitj; j++)
				{
				MyData data = (MyData)Data[j];
				int data_header_lines = data.Heading.Length;

				if (header_limit < data_header_lines)
					header_limit = data_header_lines;

				Ledger.XSize(j + 3, wide_data);
				}
			Ledger.HeadingSize = header_limit;

			for (int i = 0; i < header_limit; i++)
				{
				Ledger.YSize(i + 1, num1_font_size + 6);
				}

			Ledger.CellAlignX = 1;
			Ledger.FontName = name;
			Ledger.FontSize = num1_font_size;
			Ledger.FontBold = true;

			if (index_mode == 0)
				{
				Ledger[1, header_limit] = lang_table["GridAge"];
				}
			else
				{
				Ledger[1, header_limit] = lang_table["GridYear"];
				}

			j = 0;
			for (; j < limitj; j++)
				{
				MyData data = (MyData)Data[j];
				int data_header_lines = data.Heading.Length;

				for (int i = 0; i < data_header_lines; i++)
					{
					Ledger[j + 3, header_limit - data_header_lines + i + 1] = data.Heading[i];
					}
				}

			Ledger.CellAlignX = 2;
			Ledger.FontName = name;
			Ledger.FontSize = num2_font_size;
			Ledger.FontBold = false;

			int limiti = AgeStop - AgeStart + 1;
			int i1 = 0;
			for (; i1 < limiti; i1++)
				{
				Ledger.YSize(header_limit + i1 + 1, num2_font_size + 6);

				string i_str;
				if (index_mode == 0)
					{
					int age = AgeStart + i1;
					i_str = age.ToString();
					}
				else
					{
					i_str = (i1 + 1).ToString();
					}
				Ledger[1, header_limit + i1 + 1] = i_str;
				}

			j = 0;
			for (; j < limitj; j++)
				{
				i1 = 0;
				for (; i1 < limiti; i1++)
					{
					Display(j, i1);
					}
				}

			Ledger.Resume();
			}
		return;
		}

	/// <summary>
	/// Changes the mouse-over cell from its previous value to the current
	/// value.
	/// </summary>
	/// <param name="x">
	/// The new variable column index.
	/// </param>
	/// <param name="y">
	/// The new age row index.
	/// </param>
	private void Target(int x, int y)
		{
		if (MouseOver != null)
			{
			if (!MouseOver.Test(x, y))
				{
				MyCell old_cell = MouseOver;
				MouseOver = new MyCell(x, y);
				Cursor = Cursors.Hand;
				Display(old_cell.X, old_cell.Y);
				Display(x, y);
				}
			}
		else
			{
			MouseOver = new MyCell(x, y);
			Cursor = Cursors.Hand;
			Display(x, y);
			}
		return;
		}

	/// <summary>
	/// Closes any text boxes that have been added to the grid.
	/// </summary>
	private void CloseInput()
		{
		int limitk = Ledger.Controls.Count;
		for (int k = limitk; k > 0; k--)
			{
			int kk = k - 1;
			Control control = Ledger.Controls[kk];
			if (string.Compare(control.Name, "input", true) == 0)
				{
				control.Hide();
				control.Dispose();
				Ledger.Controls.Remove(control);
				return;
				}
			}
		return;
		}

	/// <summary>
	/// Checks whether there is something to restore.
	/// </summary>
	/// <returns>
	/// True or false.
	/// </returns>
	private bool CanRestoreAll()
		{
		bool result = false;

		int limit = Data.Count;
		for (int i = 0; i < limit; i++)
			{
			MyData data = (MyData)Data[i];
			if (data.CanRestoreData())
				{
				result = true;
				break;
				}
			} 

		return result;
		}
	#endregion

	#region Event Handlers

	/// <summary>
	/// Event handler for restoring this cell.
	/// </summary>
	/// <param name="sender">
	/// Sender class.
	/// </param>
	/// <param name="e">
	/// Event handler.
	/// </param>
	private void RestoreThis(Object sender, EventArgs e)
		{
		MyMenu menu = (MyMenu)((MenuItem)sender).GetContextMenu();
		int x = menu.X;
		MyData data = (MyData)Data[x];
		int y = menu.Y;
		int age = AgeStart + y;

		if (data.Data[y] != data.Copy[y])
			{
			data.Data[y] = data.Copy[y];
			if (Change != null)
				Change(x, age);
			}

		Display(x, y);
		return;
		}

	/// <summary>
	/// Event handler for restoring this column.
	/// </summary>
	/// <param name="sender">
	/// Sender class.
	/// </param>
	/// <param name="e">
	/// Event handler.
	/// </param>
	private void RestoreData(Object sender, EventArgs e)
		{
		MyMenu menu = (MyMenu)((MenuItem)sender).GetContextMenu();
		int x = menu.X;
		MyData data = (MyData)Data[x];

		for (int age = AgeStart; age <= AgeStop; age++)
			{
			int y = age - AgeStart;
			if (data.Data[y] != data.Copy[y])
				{
				data.Data[y] = data.Copy[y];
				if (Change != null)
					Change(x, age);
				}
			}

		DisplayAll();
		return;
		}

	/// <summary>
	/// Event handler for restoring all columns.
	/// </summary>
	/// <param name="sender">
	/// Sender class.
	/// </param>
	/// <param name="e">
	/// Event handler.
	/// </param>
	private void RestoreAll(Object sender, EventArgs e)
		{
		int limit = Data.Count;
		for (int x = 0; x < limit; x++)
			{
			MyData data = (MyData)Data[x];

			for (int age = AgeStart; age <= AgeStop; age++)
				{
				int y = age - AgeStart;
				if (data.Data[y] != data.Copy[y])
					{
					data.Data[y] = data.Copy[y];
					if (Change != null)
						Change(x, age);
					}
				}
			}

		DisplayAll();
		return;
		}

	/// <summary>
	/// Event handler to mark the cells that will be copied (copy until age).
	/// </summary>
	/// <param name="sender">
	/// Sender class.
	/// </param>
	/// <param name="e">
	/// Event handler.
	/// </param>
	private void CopyToAge(Object sender, EventArgs e)
		{
		MyMenu menu = (MyMenu)((MenuItem)sender).GetContextMenu();
		MouseMark = new MyCell(menu.X, menu.Y);
		Display(menu.X, menu.Y);
		return;
		}

	/// <summary>
	/// Event handler to copy the data (copy until end).
	/// </summary>
	/// <param name="sender">
	/// Sender class.
	/// </param>
	/// <param name="e">
	/// Event handler.
	/// </param>
	private void CopyToEnd(Object sender, EventArgs e)
		{
		MyMenu menu = (MyMenu)((MenuItem)sender).GetContextMenu();
		int x = menu.X;
		MyData data = (MyData)Data[x];
		int y = menu.Y;
		decimal d = data.Data[y];
		int age_start = AgeStart + y;
		int age_stop = AgeStop;
		SetData(x, age_start, age_stop, d);
		return;
		}

	/// <summary>
	/// Event handler for text post edit action.
	/// </summary>
	/// <param name="sender">
	/// Sender class.
	/// </param>
	/// <param name="e">
	/// Event handler.
	/// </param>
	private void Text_Leave(Object sender, EventArgs e)
		{
		TextBox text = (TextBox)sender;

		if (text.Tag != null && text.Tag is MyCell)
			{
			MyCell cell = (MyCell)text.Tag;
			int x = cell.X;
			MyData data = (MyData)Data[x];
			int y = cell.Y;
			int age = AgeStart + y;
			decimal d = Math.Max(data.Min, Math.Min(data.Max, Math.Round(
				TextForm.GetDecimal(text.Text, form_info), data.Digits)));
			if (data.Data[y] != d)
				{
				data.Data[y] = d;
				if (Change != null)
					Change(x, age);
				}

			Display(x, y);
			}

		text.Hide();
		if (text.Parent != null)
			text.Parent.Controls.Remove(text);
		text.Dispose();
		return;
		}

	/// <summary>
	/// Event handler for text navigation.
	/// </summary>
	/// <param name="sender">
	/// Sender class.
	/// </param>
	/// <param name="e">
	/// Event data.
	/// </param>
	private void Text_KeyDown(Object sender, KeyEventArgs e)
		{
		TextBox text = (TextBox)sender;

		switch (e.KeyCode)
			{
			case Keys.Tab:
				text.Parent.Focus();

				MyCell cell = (MyCell)text.Tag;
				int x = cell.X;
				int y = cell.Y;

				if (e.Shift)
					{
					bool flag = false;
					while (y > 0)
						{
						y--;
						if (((MyData)Data[x]).Enable[y])
							{
							flag = true;
							break;
							}
						}
					if (flag)
						Ledger.BringIntoView(x + 3,
							Ledger.HeadingSize + y + 1, MouseButtons.Left);
					}
				else
					{
					bool flag = false;
					while (y < AgeStop - AgeStart)
						{
						y++;
						if (((MyData)Data[x]).Enable[y])
							{
							flag = true;
							break;
							}
						}
					if (flag)
						Ledger.BringIntoView(x + 3,
							Ledger.HeadingSize + y + 1, MouseButtons.Left);
					}

				e.Handled = true;
				break;

			case Keys.Enter:
				text.Parent.Focus();
				e.Handled = true;
				break;

			case Keys.Escape:
				text.Tag = null;
 				text.Parent.Focus();
				e.Handled = true;
				break;
			}
		return;
		}

	/// <summary>
	/// Event handler for text post edit action.
	/// </summary>
	/// <param name="sender">
	/// Sender class.
	/// </param>
	/// <param name="e">
	/// Event handler.
	/// </param>
	private void List_Leave(Object sender, EventArgs e)
		{
		ComboBox combo = (ComboBox)sender;

		if (combo.Tag != null && combo.Tag is MyCell &&
			combo.SelectedItem != null)
			{
			MyCell cell = (MyCell)combo.Tag;
			int x = cell.X;
			MyData data = (MyData)Data[x];
			int y = cell.Y;
			int age = AgeStart + y;
			decimal d = ((MyKey)combo.SelectedItem).Data;
			if (data.Data[y] != d)
				{
				data.Data[y] = d;
				if (Change != null)
					Change(x, age);
				}

			Display(x, y);
			}

		combo.Hide();
		if (combo.Parent != null)
			combo.Parent.Controls.Remove(combo);
		combo.Dispose();
		return;
		}

	/// <summary>
	/// Event handler for text navigation.
	/// </summary>
	/// <param name="sender">
	/// Sender class.
	/// </param>
	/// <param name="e">
	/// Event data.
	/// </param>
	private void List_KeyDown(Object sender, KeyEventArgs e)
		{
		ComboBox combo = (ComboBox)sender;

		switch (e.KeyCode)
			{
			case Keys.Tab:
				combo.Parent.Focus();

				MyCell cell = (MyCell)combo.Tag;
				int x = cell.X;
				int y = cell.Y;

				if (e.Shift)
					{
					bool flag = false;
					while (y > 0)
						{
						y--;
						if (((MyData)Data[x]).Enable[y])
							{
							flag = true;
							break;
							}
						}
					if (flag)
						Ledger.BringIntoView(x + 3,
							Ledger.HeadingSize + y + 1, MouseButtons.Left);
					}
				else
					{
					bool flag = false;
					while (y < AgeStop - AgeStart)
						{
						y++;
						if (((MyData)Data[x]).Enable[y])
							{
							flag = true;
							break;
							}
						}
					if (flag)
						Ledger.BringIntoView(x + 3,
							Ledger.HeadingSize + y + 1, MouseButtons.Left);
					}

				e.Handled = true;
				break;

			case Keys.Enter:
				combo.Parent.Focus();
				e.Handled = true;
				break;

			case Keys.Escape:
				combo.Tag = null;
 				combo.Parent.Focus();
				e.Handled = true;
				break;
			}
		return;
		}
	#endregion

	#region Event handlers

	/// <summary>
	/// Sets the cells of a column in contiguous age rows to a single value.
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <param name="y_start">
	/// The lower age row index.
	/// </param>
	/// <param name="y_stop">
	/// The upper age row index.
	/// </param>
	/// <param name="d">
	/// The decimal data value.
	/// </param>
	private void SetData(int x, int y_start, int y_stop, decimal d)
		{
		if (y_start > y_stop)
			UtilSwap.Swap(ref y_start, ref y_stop);

		MyData data = (MyData)Data[x];

		Ledger.Suspend();
		for (int y = y_start; y <= y_stop; y++)
			{
			int z = y - AgeStart;
			if (data.Data[z] != d)
				{
				data.Data[z] = d;
				if (Change != null)
					Change(x, y);
				}

			Display(x, z);
			}
		Ledger.Resume();
		return;
		}

	/// <summary>
	/// Event handler to close text box when control geometry changes.
	/// </summary>
	/// <param name="sender">
	/// Generic class sender.
	/// </param>
	/// <param name="e">
	/// Generic class error message.
	/// </param>
	private void Control_Resize(object sender, EventArgs e)
		{
		CloseInput();
		return;
		}

	/// <summary>
	/// Event handler to close text box when control geometry changes.
	/// </summary>
	/// <param name="sender">
	/// Generic class sender.
	/// </param>
	/// <param name="e">
	/// Generic class error message.
	/// </param>
	private void Control_FontChanged(object sender, EventArgs e)
		{
		CloseInput();
		DisplayInit();
		return;
		}

	/// <summary>
	/// Event handler to recognize mouse-over targets.
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <param name="y">
	/// The age row index.
	/// </param>
	private void Ledger_CellOver(int x, int y)
		{
		int offset_x = 3;
		int offset_y = Ledger.HeadingSize + 1;

		x -= offset_x;
		y -= offset_y;

		if (x >= 0 && y >= 0)
			{
			Target(x, y);
			}
		else
			{
			if (MouseOver != null)
				{
				MyCell cell = MouseOver;
				MouseOver = null;
				Cursor = Cursors.Default;
				Display(cell.X, cell.Y);
				}
			}
		return;
		}

	/// <summary>
	/// Event handler to add text box to perform editing.
	/// </summary>
	/// <param name="x">
	/// The variable column index.
	/// </param>
	/// <param name="y">
	/// The age row index.
	/// </param>
	/// <param name="cell_rectangle">
	/// The rectangle bounding the cell.
	/// </param>
	/// <param name="mouse_offset">
	/// The mouse coordinates relative to the cell coordinates.
	/// </param>
	/// <param name="mouse_button">
	/// The mouse button that was clicked.
	/// </param>
	private void Ledger_CellClick(int x, int y,
		Rectangle cell_rectangle, Point mouse_offset,
		MouseButtons mouse_button)
		{
		Ledger_CellOver(x, y);
		if (MouseOver != null)
			{
			x = MouseOver.X;
			y = MouseOver.Y;

			switch (mouse_button)
				{
				case MouseButtons.Left:
					if (MouseMark != null)
						{
						MyCell old_cell = MouseMark;
						MouseMark = null;
						if (x == old_cell.X)
							{
							MyData data = (MyData)Data[x];
							int old_y = old_cell.Y;
							decimal d = data.Data[old_y];
							int age_start = AgeStart + old_y;
							int age_stop = AgeStart + y;

							SetData(x, age_start, age_stop, d);
							}
						else
							{
							Display(old_cell.X, old_cell.Y);
							}
						}
					else
						{
						cell_rectangle.Inflate(1, 1);
						MyData data = (MyData)Data[x];

						if (data.Keys.Count == 0)
							{
							PopupTextBox text = new PopupTextBox();
							text.Name = "input";
							System.Drawing.Font text_font = new System.Drawing.Font(Font.Name,
								Font.Size * font_scale, Font.Style,
								GraphicsUnit.Pixel);
							text.Font = text_font;
							text.Disposed += delegate { text_font.Dispose(); };
							text.Tag = new MyCell(x, y);
							text.TabIndex = 0;
							text.TabStop = false;

							text.Location = new Point(
								Ledger.Location.X + cell_rectangle.X,
								Ledger.Location.Y + cell_rectangle.Y);
							text.Size = cell_rectangle.Size;
							text.TextAlign = HorizontalAlignment.Right;
							text.Text = data.TextOut(data.Data[y],
								form_info);
							text.SelectAll();

							text.Leave += new EventHandler(this.Text_Leave);
							text.KeyDown += new KeyEventHandler(
								this.Text_KeyDown);

							Ledger.Controls.Add(text);
							text.BringToFront();
							text.Show();
							text.Focus();
							}
						else
							{
							PopupComboBox combo = new PopupComboBox();
							combo.Name = "input";
							System.Drawing.Font combo_font = new System.Drawing.Font(Font.Name,
								Font.Size * font_scale, Font.Style,
								GraphicsUnit.Pixel);
							combo.Font = combo_font;
							combo.Disposed += delegate { combo_font.Dispose(); };
							combo.Tag = new MyCell(x, y);
							combo.TabIndex = 0;
							combo.TabStop = false;

							combo.Location = new Point(
								Ledger.Location.X + cell_rectangle.X,
								Ledger.Location.Y + cell_rectangle.Y);
							combo.Size = cell_rectangle.Size;
							combo.DropDownStyle = ComboBoxStyle.DropDownList;
							int limit = data.Keys.Count;
							for (int i = 0; i < limit; i++)
								{
								MyKey key = (MyKey)data.Keys[i];
								combo.Items.Add(key);
								if (key.Data == data.Data[y])
									{
									combo.SelectedItem = key;
									}
								}
							decimal old_d = data.Copy[y];
							if (data.KeyFind(old_d) == -1)
								{
								MyKey key = new MyKey(
									data.TextOut(old_d, form_info), old_d);
								combo.Items.Add(key);
								if (key.Data == data.Data[y])
									{
									combo.SelectedItem = key;
									}
								}

							combo.Leave += new EventHandler(this.List_Leave);
							combo.KeyDown += new KeyEventHandler(
								this.List_KeyDown);

							Ledger.Controls.Add(combo);
							combo.BringToFront();
							combo.Show();
							combo.Focus();
							}
						}
					break;

				case MouseButtons.Right:
					if (MouseMark != null)
						{
						MyCell old_cell = MouseMark;
						MouseMark = null;
						Display(old_cell.X, old_cell.Y);
						}
					if (can_menu)
						{
						Cursor = Cursors.Default;
						MyData data = (MyData)Data[x];
						MyMenu menu = new MyMenu(x, y);

						bool value_is_custom = true;
						if (data.Keys.Count > 0 &&
							data.KeyFind(data.Data[y]) == -1)
							{
							value_is_custom = false;
							}

						MenuItem item1 = new MenuItem(
							lang_table["MenuCopy"]);

						if (value_is_custom)
							{
							if (index_mode == 0)
								{
								item1.MenuItems.Add(new MenuItem(
									lang_table["MenuThroughAge"],
									new System.EventHandler(this.CopyToAge)));
								}
							else
								{
								item1.MenuItems.Add(new MenuItem(
									lang_table["MenuThroughYear"],
									new System.EventHandler(this.CopyToAge)));
								}

							item1.MenuItems.Add(new MenuItem(
								lang_table["MenuThroughEnd"],
								new System.EventHandler(this.CopyToEnd)));
							}
						else
							{
							item1.Enabled = false;
							}

						MenuItem item2 = new MenuItem(
							lang_table["MenuRevert"]);

						bool item2_item = false;
						bool item2_data = false;
						bool item2_all = false;

						if (data.CanRestoreThis(y))
							{
							item2_item = true;
							item2_data = true;
							item2_all = true;
							}
						else if (data.CanRestoreData())
							{
							item2_data = true;
							item2_all = true;
							}
						else if (CanRestoreAll())
							{
							item2_all = true;
							}

						if (item2_item || item2_data || item2_all)
							{
							string str = string.Empty;
							if (data.Keys.Count == 0)
								{
								str = data.TextOut(data.Copy[y],
									form_info);
								}
							else
								{
								int k = data.KeyFind(data.Copy[y]);
								if (k == -1)
									{
									str = data.TextOut(data.Copy[y],
										form_info);
									}
								else
									{
									str = data.KeyText(k);	
									}
								} 

							MenuItem subitem0 = new MenuItem(
								lang_table["MenuThisItem"] + " " + str,
								new System.EventHandler(this.RestoreThis));

							if (!item2_item)
								{
								subitem0.Enabled = false;
								}

							item2.MenuItems.Add(subitem0);

							if (Data.Count > 1)
								{
								MenuItem subitem1 = new MenuItem(
									lang_table["MenuThisColumn"],
									new System.EventHandler(
									this.RestoreData));

								if (!item2_data)
									{
									subitem1.Enabled = false;
									}

								item2.MenuItems.Add(subitem1);
								}

							MenuItem subitem2 = new MenuItem(
								lang_table["MenuAll"],
								new System.EventHandler(this.RestoreAll));

							if (!item2_all)
								{
								subitem2.Enabled = false;
								}

							item2.MenuItems.Add(subitem2);
							}
						else
							{
							item2.Enabled = false;
							}

						menu.MenuItems.Add(item1);
						menu.MenuItems.Add(new MenuItem("-"));
						menu.MenuItems.Add(item2);

						Point p0 = Ledger.Location;
						Point p = new Point(
							p0.X + cell_rectangle.X + mouse_offset.X,
							Ledger.Location.Y + cell_rectangle.Y +
							mouse_offset.Y);

						menu.Show(this, p);
						}
					break;
				}
			}
		return;
		}

	/// <summary>
	/// Event handler to close text box when grid is scrolled.
	/// </summary>
	private void Ledger_Scrolled()
		{
		CloseInput();
		return;
		}
	#endregion
	} // class CtrlEditOutlay
} // namespace Library
