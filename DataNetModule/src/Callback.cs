/*
 * Declares the delegate types a module uses to call back into its host. Through them a module
 * fetches and stores records, draws, manages categories, walks the parent/child tree, handles
 * correspondence, shows messages and runs commands. Module in Data.cs holds one public field per
 * delegate, and the host must assign them. Module's default DoImport, DoEdit and DoShow call
 * GetID, GetData, SetData, GetDraw and SetDraw without null checks.
 */
using System;
using System.IO; 
using System.Collections;

namespace DataNetModule 
{

public delegate MyCategory CallbackCategoryAdd(string Type, string Text);
public delegate void CallbackCategoryDelete(MyCategory Item);
public delegate ArrayList CallbackCategoryList(string Type);
public delegate Library.TableBasic CallbackCorrGet(System.Windows.Forms.Form Parent, string ID);
public delegate void CallbackCorrHistory(System.Windows.Forms.Form Parent, string Table, string ID);
public delegate string CallbackCorrIn(System.Windows.Forms.Form Parent, string Table, string ID);
public delegate void CallbackCorrOpen(System.Windows.Forms.Form Parent, string ID);
public delegate string CallbackCorrOut(System.Windows.Forms.Form Parent, Library.Packet DataEvent);
public delegate void CallbackDefaultMenu(System.Windows.Forms.TextBox Input, string Type);
public delegate object CallbackEngineAction(string Command);
public delegate ModuleData CallbackGetData(string ID);
public delegate ModuleDraw CallbackGetDraw(System.Drawing.Size BSize);
public delegate string CallbackGetID();
public delegate ModuleData CallbackGetReference(string Table, string ID);
public delegate object CallbackMasterAction(string Type, string Command);
/// <summary>
/// Takes the same parameters as the owner overload of MessageBox.Show, so a host can route it
/// straight to that call.
/// </summary>
public delegate System.Windows.Forms.DialogResult CallbackMessage(System.Windows.Forms.Form owner, string text, string caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon);
public delegate object CallbackModuleAction(string ID, string Command);
public delegate string CallbackModuleAdd(string IDParent, string Type, Library.Packet DataNew);
public delegate bool CallbackModuleDelete(string ID);
public delegate void CallbackModuleEdit(string ID, string Path);
public delegate string CallbackModuleImport(string IDParent, string Type, string Markup);
public delegate bool CallbackModuleMove(string ID, string IDParent);
/// <summary>
/// Module's default DoEdit and DoImport always pass null for LimitList.
/// </summary>
public delegate object CallbackSetData(ModuleData MyData, ArrayList LimitList);
public delegate void CallbackSetDraw(ModuleDraw MyDraw);
public delegate object CallbackSystemAction(string Command);
public delegate object CallbackToolboxAction(string Name, string Command);
public delegate bool CallbackToolboxExist(string Name);
public delegate void CallbackUnloggedUpdate(ModuleData MyData);
public delegate object CallbackUserProfile(string Item);
public delegate void CallbackViewRefresh();
public delegate string[] CallbackWhatCanAddTo(string Type);
/// <summary>
/// Module.WhoIsAncestor compares the returned type with DataNetType.IsMatch on each step up the
/// tree.
/// </summary>
public delegate string CallbackWhatIsType(string ID);
public delegate string[] CallbackWhoIsChild(string IDParent, string Type);
/// <summary>
/// An empty string means the record has no parent; WhoIsAncestor stops and throws on it.
/// </summary>
public delegate string CallbackWhoIsParent(string IDChild);

} // namespace
