/*
 * Defines the base class for administrative tools: the host fills in the public fields and the
 * callback delegates, then uses the overridable members to build menus, show forms and run
 * commands. The base implementations do nothing: no menu entries, no form, a null action result,
 * and start is always allowed.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Library;

namespace DataNetTool
{
	public abstract class AdminTool
	{
		public string RPath;
		public Packet Info;
		public string VNum;
		public string Comment;
		public string Company;
		public long Code;

		/// <summary>
		/// The callbacks start null, so a tool must check that the host assigned one before
		/// invoking it.
		/// </summary>
		public CallbackToolMessage ToolMessage;
		public CallbackToolDefaultMenu ToolDefaultMenu;
		public CallbackToolViewRefresh ToolViewRefresh;
		public CallbackToolUserProfile ToolUserProfile;
		public CallbackToolToolboxExist ToolToolboxExist;
		public CallbackToolToolboxAction ToolToolboxAction;
		public CallbackToolSystemAction ToolSystemAction;
		public CallbackToolMasterAction ToolMasterAction;
		public CallbackToolModuleAction ToolModuleAction;
		public CallbackToolModuleParent ToolModuleParent;
		public CallbackToolModuleChild ToolModuleChild;
		public CallbackToolModuleImport ToolModuleImport;
		public CallbackToolModuleUpdate ToolModuleUpdate;
		public CallbackToolModuleDelete ToolModuleDelete;
		public CallbackToolGetModule ToolGetModule;
		public CallbackToolGetMaster ToolGetMaster;
		public CallbackToolGetInternal ToolGetInternal;
		public CallbackToolCorrOut ToolCorrOut;
		public CallbackToolCorrIn ToolCorrIn;
		public CallbackToolCorrHistory ToolCorrHistory;
		public CallbackToolCorrGet ToolCorrGet;
		public CallbackToolCorrOpen ToolCorrOpen;
		public CallbackToolQuery ToolQuery;
		public CallbackToolList ToolList;
		public CallbackToolCount ToolCount;
		public CallbackToolPingIdentity ToolPingIdentity;
		public CallbackToolTree ToolTree;
		public CallbackToolTreeCache ToolTreeCache;
		public CallbackToolChainRead ToolChainRead;
		public CallbackToolChainList ToolChainList;
		public CallbackToolRootQuery ToolRootQuery;
		public CallbackToolRootList ToolRootList;
		public CallbackToolTableAdd ToolTableAdd;
		public CallbackToolTableRead ToolTableRead;
		public CallbackToolTableWrite ToolTableWrite;
		public CallbackToolTableUpdate ToolTableUpdate;
		public CallbackToolTableDelete ToolTableDelete;
		public CallbackToolTableUndelete ToolTableUndelete;
		public CallbackToolTableMove ToolTableMove;
		public CallbackToolDrillDown ToolDrillDown;
		public CallbackToolGetSysNotes ToolGetSysNotes;
		public CallbackToolSetSysNotes ToolSetSysNotes;

		/// <summary>
		/// Text fields start empty rather than null and Info starts as an empty packet, so a
		/// subclass can read them before the host has set them.
		/// </summary>
		public AdminTool()
		{
			this.RPath = string.Empty;
			this.Info = new Packet();
			this.VNum = string.Empty;
			this.Comment = string.Empty;
			this.Company = string.Empty;
			this.Code = 0;
		}

		/// <summary>
		/// Each get returns a new empty list, so entries a caller adds to it are not kept.
		/// </summary>
		public virtual ArrayList ListMenu
		{
			get { return new ArrayList(); }
		}

		public virtual void DoForm(Packet DataParam)
		{
		}

		/// <summary>
		/// The base returns null for any command.
		/// </summary>
		public virtual Object DoAction(string Command)
		{
			return null;
		}

		public virtual bool CanStart()
		{
			return true;
		}
	}
}
