/*
 * Defines the plain data holders a module hands to its host (parent types with their add entries,
 * menu items, categories) and the abstract Module base. Module keeps its descriptive settings plus
 * one callback field per host service, and its virtual members give default behaviour that
 * subclasses override. The default path loads the current record through GetData(GetID()) and then
 * either edits and stores it with SetData or draws it through GetDraw, MakeTheDraw and SetDraw.
 * ModuleQuery turns a sort list into an ORDER BY clause.
 */
using System;
using System.Collections;
using System.IO; 
using System.Drawing;
using Library;

namespace DataNetModule 
{

/// <summary>
/// Pairs a parent type name with the add entries, as MyAdd objects, that the type offers.
/// </summary>
public class MyParent
{
    public string Type;
    public ArrayList ListAdd;

    public MyParent()
    {
		Type = String.Empty;
		ListAdd = new ArrayList();
    }

    public MyParent(string Type)
    {
		this.Type = Type;
		ListAdd = new ArrayList();
    }

    public MyParent(string Type, string Text)
    {
		this.Type = Type;
		ListAdd = new ArrayList();
		ListAdd.Add(new MyAdd(Text));
    }

    public MyParent(string Type, MyAdd Add)
    {
		this.Type = Type;
		ListAdd = new ArrayList();
		ListAdd.Add(Add);
    }

    /// <summary>
    /// Keeps the caller's list itself rather than a copy, so later changes to that list show up
    /// here.
    /// </summary>
    public MyParent(string Type, ArrayList ListAdd)
    {
		this.Type = Type;
		this.ListAdd = ListAdd;
    }
} // class

/// <summary>
/// One add entry: its display text plus a Packet of initial data, which is an empty Packet unless
/// one is given.
/// </summary>
public class MyAdd
{
    public string Text;
    public Packet DataNew;

    public MyAdd()
    {
		Text = String.Empty;
		DataNew = new Packet();
    }

    public MyAdd(string Text)
    {
		this.Text = Text;
		DataNew = new Packet();
    }

    public MyAdd(string Text, Packet DataNew)
    {
		this.Text = Text;
		this.DataNew = DataNew;
    }
} // class

/// <summary>
/// Every constructor enables the item except the one that takes Enabled explicitly.
/// </summary>
public class MyMenu
{
    public string Text;
    public string Command;
    public bool Enabled;

    public MyMenu()
    {
		Text = String.Empty;
		Command = String.Empty;
		Enabled = true;
    }

    public MyMenu(string Text)
    {
		this.Text = Text;
		Command = String.Empty;
		Enabled = true;
    }

    public MyMenu(string Text, string Command)
    {
		this.Text = Text;
		this.Command = Command;
		Enabled = true;
    }

    public MyMenu(string Text, string Command, bool Enabled)
    {
		this.Text = Text;
		this.Command = Command;
		this.Enabled = Enabled;
    }
} // class

public class MyCategory
{
    public string Text;
    public string ID;

    public MyCategory()
    {
		Text = String.Empty;
		ID = String.Empty;
    }

    public MyCategory(string Text, string ID)
    {
		this.Text = Text;
		this.ID = ID;
    }

    /// <summary>
    /// Returning Text lets list and combo controls show a category by its text.
    /// </summary>
    public override string ToString()
    { 
		return Text;
    }

} // class

public enum UIAction
{
	Menu,Add,Edit,Delete,Undelete,Cut,Paste,Log
} //enum

/// <summary>
/// Base for modules. All settings start empty, not null, while every callback stays null until the
/// host assigns it.
/// </summary>
public abstract class Module
{
	public string RPath;
	public Packet Info;
	public string VNum;
	public string Comment;
	public string Company;
	public long Code;
	public string Table;
	public string Extension;
    public ArrayList ListData;
    public string[] SortBy;
    public string RootNode;
    public string RootStats;
	public ArrayList ListFilter;
	public bool LockUndelete;

	// callback members

	public CallbackMessage Message;
	public CallbackViewRefresh ViewRefresh;
	public CallbackCorrOut CorrOut;
	public CallbackCorrIn CorrIn;
	public CallbackCorrHistory CorrHistory;
	public CallbackCorrGet CorrGet;
	public CallbackCorrOpen CorrOpen;
	public CallbackGetID GetID;
	public CallbackGetData GetData;
	public CallbackSetData SetData;
	public CallbackUnloggedUpdate UnloggedUpdate;
	public CallbackGetReference GetReference;
	public CallbackGetDraw GetDraw;
	public CallbackSetDraw SetDraw;
	public CallbackDefaultMenu DefaultMenu;
	public CallbackCategoryList CategoryList;
	public CallbackCategoryAdd CategoryAdd;
	public CallbackCategoryDelete CategoryDelete;
	public CallbackWhatIsType WhatIsType;
	public CallbackWhatCanAddTo WhatCanAddTo;
    public CallbackWhoIsParent WhoIsParent;
    public CallbackWhoIsChild WhoIsChild;
	public CallbackModuleImport ModuleImport;
	public CallbackModuleAdd ModuleAdd;
	public CallbackModuleEdit ModuleEdit;
	public CallbackModuleDelete ModuleDelete;
	public CallbackModuleMove ModuleMove;
	public CallbackModuleAction ModuleAction;
	public CallbackMasterAction MasterAction;
	public CallbackEngineAction EngineAction;
	public CallbackSystemAction SystemAction;
	public CallbackToolboxExist ToolboxExist;
	public CallbackToolboxAction ToolboxAction;
	public CallbackUserProfile UserProfile;

    public Module()
    {
		RPath = String.Empty;
		Info = new Packet();
		VNum = String.Empty;
		Comment = String.Empty;
		Company = String.Empty;
		Code = 0;
		Table = String.Empty;
		Extension = String.Empty;
	    ListData = new ArrayList();
	    SortBy = new string[0];
        RootNode = String.Empty;
        RootStats = String.Empty;
		ListFilter = new ArrayList();
		LockUndelete = false;
    } // constructor

    public virtual string Label
    {
	get {
		return Comment;
	} // get

    } // property
    /// <summary>
    /// Built with the same DataNetType.Join as ModuleData.Type, so the two can be compared
    /// directly.
    /// </summary>
    public string Type
    {
	get {
		return DataNetCommon.DataNetType.Join(Table, Extension);
	} // get

    } // property
    public virtual ArrayList ListParent
    {
	get {
		return new ArrayList();
	} // get

    } // property
    public virtual string TreeNode
    {
	get {
		return String.Empty;
	} // get

    } // property
    public virtual float SizeRootIcon
    {
	get {
		return 0;
	} // get

    } // property
    public virtual float SizeTreeIcon
    {
	get {
		return 0;
	} // get

    } // property
    public virtual ArrayList ListMenu
    {
	get {
		return new ArrayList();
	} // get

    } // property

    public virtual string GetHint()
    {
		return String.Empty;
    }

    public virtual void GetAlert(DataNetCommon.AlertList Alerts)
    {
    }

    public virtual void DoRefresh()
    {
    }

    /// <summary>
    /// Loads the current record, replaces its fields from the markup through the ModuleData.Markup
    /// setter, then stores it. The setter throws if the markup's root is not the record's Type.
    /// </summary>
    public virtual void DoImport(string Markup)
    {
		ModuleData MyData = GetData(GetID());

		MyData.Markup = Markup;
		SetData(MyData, null);
    }

    /// <summary>
    /// By default the new data is not used; adding is routed to DoEdit with an empty Path.
    /// </summary>
    public virtual void DoAdd(Packet DataNew)
    {
		this.DoEdit(String.Empty);
    }

    /// <summary>
    /// The record is stored only when OpenTheData returns true. The base OpenTheData returns false,
    /// so a subclass must override it for edits to be saved.
    /// </summary>
    public virtual void DoEdit(string Path)
    {
		ModuleData MyData = GetData(GetID());
		if (OpenTheData(MyData, Path))
			SetData(MyData, null);
    }

    /// <summary>
    /// The draw surface is requested with Size.Empty; the host's GetDraw decides what that size
    /// means.
    /// </summary>
    public virtual void DoShow()
    {
		ModuleData MyData = GetData(GetID());
		ModuleDraw MyDraw = GetDraw(Size.Empty);
		MakeTheDraw(MyData, MyDraw);
		SetDraw(MyDraw);
    }

    public virtual object DoAction(string Command)
    {
		return null;
    }

    public virtual bool DoSetup()
    {
		return false;
    }

    public virtual bool CanStart()
    {
		return true;
    }

    public virtual bool CanUI(UIAction Request)
    {
		return true;
    }
    public virtual bool CanDelete()
    {
		return true;
    }

    public virtual bool CanUndelete()
    {
		return true;
    }

    public virtual bool CanCut()
    {
		return true;
    }

    public virtual bool CanPaste()
    {
		return true;
    }

    public virtual void OnStart()
    {
    }

    public virtual void OnStop()
    {
    }

    public virtual void OnEnter()
    {
    }

    public virtual void OnExit()
    {
    }

    public virtual void OnTimer()
    {
    }

    public virtual void OnMouseOff()
    {
    }

    public virtual bool OnMouseOver(Point MPos)
    {
		return false;
    }

    public virtual bool OnMouseDown(Point MPos)
    {
		return false;
    }

    public virtual string OnMouseHint(Point MPos)
    {
		return String.Empty;
    }

    /// <summary>
    /// A new setup and new data both just redraw through DoShow unless overridden.
    /// </summary>
    public virtual void OnNewSetup()
    {
		DoShow();
    }

    public virtual void OnNewData()
    {
		DoShow();
    }

    public virtual void OnNewBitmap(Bitmap b)
    {
    }

    public virtual void OnIsDeleted()
    {
    }
    public virtual void OnEventChild()
    {
    }

    public virtual void OnEventTree()
    {
    }

    public virtual string MakeRootHint(string Stats)
    {
		return String.Empty;
    }
    public virtual Bitmap MakeRootIcon(string Stats, int Height)
    {
		return null;
    }
    public virtual Bitmap MakeTreeIcon(ModuleData MyData, int Height)
    {
		return null;
    }
    /// <summary>
    /// Defaults to Label, which itself defaults to Comment.
    /// </summary>
    public virtual string MakeTheTag(ModuleData MyData)
    {
		return this.Label;
    }

    public virtual void MakeTheDraw(ModuleData MyData, ModuleDraw MyDraw)
    {
    }

    public virtual bool OpenTheData(ModuleData MyData, string Path)
    {
		return false;
    }

    public virtual void UserStatAccum(System.Xml.XmlElement e_user, string xml_root)
    {
    }

    public virtual ThumbItem UserStatThumb(bool is_self, string xml_user)
    {
		return null;
    }

    public virtual void UserStatLink(string xml_user, string command)
    {
    }



    // --- Helpers ---

    protected string WhoIsAncestor(string ID, string Type)
    {
		// The walk starts at the parent, so ID itself is never tested. For C under B under A,
		// asking for A's type gives ID = B (no match) and then ID = A (match), so A is returned.
		// If the root is reached first, WhoIsParent returns an empty string and this throws.
		string git = String.Empty;

		do {
			ID = WhoIsParent(ID);
			if (ID.Length == 0) {
				throw new Exception("Ancestor \"" + Type + "\" not found."); 
			}
		} while (!DataNetCommon.DataNetType.IsMatch(Type, WhatIsType(ID)));
		git = ID;

		return git;
    }

} // class

public class ModuleQuery
{
    /// <summary>
    /// A leading "&lt;" is stripped and a leading "&gt;" becomes a trailing " DESC"; entries are
    /// joined with ", ". For example, {"&lt;Name", "&gt;Date"} gives "Name, Date DESC" and an empty
    /// array gives "". Both checks run, so "&lt;&gt;X" also ends as "X DESC".
    /// </summary>
    public static string OrderBy(string[] sort)
    {
		string git = String.Empty;

		for (int i = 0, e = sort.Length; i < e; i++) {
			string s = (string)sort[i];
			if (s.StartsWith("<")) {
				s = s.Substring(1);
			}
			if (s.StartsWith(">")) {
				s = s.Substring(1) + " DESC";
			}

			if (git.Length > 0) {
				git += ", ";
			}
			git += s;
		}

		return git;
    }
} // class

} // namespace
