/*
 * Lets the user pick one of five overwrite policies with radio buttons and remembers the choice
 * between uses. The Mode property converts between the checked radio button and a StoreWriteOver
 * value. The grow-rate constructor presets Choose. On load, the stored "WriteOver" number from the
 * "FormWriteOver.Init" settings replaces that preset, and on closing the current choice and the
 * form layout are written back.
 */
using System;
using System.Data;
using System.Resources;
using System.Windows.Forms;
using System.Xml;

namespace Library
{
//============================================================================
// FormWriteOver
//============================================================================
public partial class FormWriteOver: Form
{
//============================================================================
// FormWriteOver - Data - Private
//============================================================================
private string                IName;
/// <summary>
/// Public so a caller can reach the settings object, for example to set its Parent, before the
/// dialog is shown.
/// </summary>
public  InitFile              Init;
private Sizer                 TheSizer;
private float                 GrowRate;
//============================================================================
// FormWriteOver - Create / Destroy - Public
//============================================================================
public FormWriteOver(XmlElement e)
	{
	InitializeComponent();
	LangManager.PushControl(e, this);
	}
public FormWriteOver(float grow_rate)
	{
	InitializeComponent();

	IName    = "FormWriteOver.Init";
	Init    = new InitFile();
	TheSizer = new Sizer(this);
	GrowRate = grow_rate;

	// Gives a known starting choice, which Load keeps when the stored value is missing or out of
	// range.
	Mode = StoreWriteOver.Choose;
	}
//============================================================================
// FormWriteOver - Access - Public
//============================================================================
public StoreWriteOver Mode
	{
	get
		{
		// Starts at Choose so the getter still returns a defined value if no radio button is
		// checked.
		StoreWriteOver mode = StoreWriteOver.Choose;

		if (RadioNever.Checked)
			{mode = StoreWriteOver.Never;}
		else
		if (RadioAlways.Checked)
			{mode = StoreWriteOver.Always;}
		else
		if (RadioUpdate.Checked)
			{mode = StoreWriteOver.Update;}
		else
		if (RadioRestore.Checked)
			{mode = StoreWriteOver.Restore;}
		else
		if (RadioChoose.Checked)
			{mode = StoreWriteOver.Choose;}

		return(mode);
		}
	set
		{
		// Checking one radio button unchecks the others, because they share a container; values
		// outside the five cases leave the current selection unchanged.
		switch (value)
			{
			case StoreWriteOver.Never   : 
				{RadioNever.Checked = true;}
				break;
			case StoreWriteOver.Always  : 
				{RadioAlways.Checked = true;}
				break;
			case StoreWriteOver.Update  : 
				{RadioUpdate.Checked = true;}
				break;
			case StoreWriteOver.Restore : 
				{RadioRestore.Checked = true;}
				break;
			case StoreWriteOver.Choose  : 
				{RadioChoose.Checked = true;}
				break;
			default                     : 
				{return;}
			}
		}
	}
//============================================================================
// FormWriteOver - Events - Private
//============================================================================
private void FormWriteOver_Load(Object sender, EventArgs e)
	{
	TheSizer.Update(GrowRate);
	TheSizer.FormSize(GrowRate);

	Init.FileLoad(IName);
	Init.FormLoad(this);

	// Only the stored numbers -1 through 3 are cast back to a mode; any other number is ignored
	// rather than producing an undefined enum value.
	int i = Init.GetInt32("WriteOver");
	switch (i)
		{
		case -1 : 
		case  0 : 
		case  1 : 
		case  2 : 
		case  3 : 
			{
			Mode = (StoreWriteOver)i;
			}
			break;
		default : 
			break;
		}
	}
private void FormWriteOver_FormClosing(Object sender, FormClosingEventArgs e)
	{
	// A close that another handler has already cancelled saves nothing, so the stored choice
	// changes only when the form really closes.
	if (e.Cancel) {return;}

	// Stored as its integer value, which is the form the Load switch reads back.
	Init.TokenSet("WriteOver", (Int32)Mode);

	Init.FormSave(this);
	Init.FileSave(IName);
	}
//----------------------------------------------------------------------------
}//End of class FormWriteOver
//============================================================================
}//End of namespace Library
