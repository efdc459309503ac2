/*
 * Declares the delegate types through which this tool namespace hands work to outside code:
 * reading and changing tables, chains, roots and trees, managing modules, showing messages and
 * refreshing views. No code is implemented here; a caller supplies any method whose signature
 * matches. Many signatures begin with a Form Parent and a string Status, which carry the owning
 * window and a status text. Results come back as return values or, for void delegates, only
 * through the passed objects or side effects.
 */
using Library;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace DataNetTool
{
	/// <summary>
	/// Both chain delegates return nothing, so any result reaches the caller only by changing the
	/// passed chain object or by side effects.
	/// </summary>
	public delegate void CallbackToolChainList(Form Parent, string Status, BasicChainList Chain);
	public delegate void CallbackToolChainRead(Form Parent, string Status, BasicChainRead Chain);
	public delegate TableBasic CallbackToolCorrGet(Form Parent, string ID);

	public delegate void CallbackToolCorrHistory(Form Parent, string Table, string ID);

	public delegate string CallbackToolCorrIn(Form Parent, string Table, string ID);

	public delegate void CallbackToolCorrOpen(Form Parent, string ID);

	public delegate string CallbackToolCorrOut(Form Parent, Packet DataEvent);

	/// <summary>
	/// The int result and the untyped ArrayList mean callers and handlers must agree on element
	/// types themselves.
	/// </summary>
	public delegate int CallbackToolCount(Form Parent, string Status, ArrayList CountList);

	public delegate void CallbackToolDefaultMenu(TextBox Input, string Type);

	public delegate void CallbackToolDrillDown(string Path);

	public delegate TableBasic CallbackToolGetInternal(string Type);

	public delegate TableBasic CallbackToolGetMaster(string Type);

	public delegate TableBasic CallbackToolGetModule(string ID);

	public delegate XmlDocument CallbackToolGetSysNotes(string n);

	public delegate ArrayList CallbackToolList(Form Parent, string Status, ArrayList ListList);

	public delegate object CallbackToolMasterAction(string Type, string Command);

	/// <summary>
	/// The parameters match MessageBox.Show, whose IWin32Window owner accepts a Form by parameter
	/// contravariance, so that method can be assigned directly.
	/// </summary>
	public delegate DialogResult CallbackToolMessage(Form owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);

	public delegate object CallbackToolModuleAction(string ID, string Command);

	public delegate string[] CallbackToolModuleChild(string IDParent, string Type);

	public delegate bool CallbackToolModuleDelete(string ID);

	public delegate string CallbackToolModuleImport(string IDParent, string Type, string Markup);

	public delegate string CallbackToolModuleParent(string ID);

	public delegate void CallbackToolModuleUpdate(string ID, TableBasic t);

	public delegate int CallbackToolPingIdentity(Form Parent, string Status, string NameTable, string NameIdentity);

	public delegate ArrayList CallbackToolQuery(Form Parent, string Status, ArrayList QueryList);

	public delegate void CallbackToolRootList(Form Parent, string Status, BasicRootList Root);

	public delegate void CallbackToolRootQuery(Form Parent, string Status, BasicRootQuery Root);

	public delegate bool CallbackToolSetSysNotes(Form Parent, XmlDocument d);

	public delegate object CallbackToolSystemAction(string Command);

	/// <summary>
	/// Add, update and write return object while delete, move and undelete return bool.
	/// </summary>
	public delegate object CallbackToolTableAdd(Form Parent, string Status, TableBasic t, ArrayList limit_list, string parent_tag);
	public delegate bool CallbackToolTableDelete(Form Parent, string Status, string tag, TableBasic t);
	public delegate bool CallbackToolTableMove(Form Parent, string Status, string tag, TableBasic t, string parent_tag);

	public delegate void CallbackToolTableRead(Form Parent, string Status, TableBasic t);
	public delegate bool CallbackToolTableUndelete(Form Parent, string Status, string tag, TableBasic t);
	public delegate object CallbackToolTableUpdate(Form Parent, string Status, string tag, TableBasic t, ArrayList limit_list);
	public delegate object CallbackToolTableWrite(Form Parent, string Status, string tag, TableBasic t, ArrayList limit_list);

	public delegate object CallbackToolToolboxAction(string Name, string Command);

	public delegate bool CallbackToolToolboxExist(string Name);

	/// <summary>
	/// This delegate and CallbackToolTreeCache have identical signatures, but as distinct delegate
	/// types one cannot be assigned to the other without wrapping or conversion.
	/// </summary>
	public delegate BasicTreeData CallbackToolTree(Form Parent, string Status, BasicTreeSchema Tree, string ParentGuid);

	public delegate BasicTreeData CallbackToolTreeCache(Form Parent, string Status, BasicTreeSchema Tree, string ParentGuid);

	public delegate object CallbackToolUserProfile(string Item);

	public delegate void CallbackToolViewRefresh();
}
