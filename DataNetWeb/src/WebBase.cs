/*
 * Loads a list of states from resources stored beside the assembly and answers state-name lookups.
 * It also forwards calculation, graph and print requests to their loaders, passing the assembly's
 * resource path along. RPath and RName are set once in the constructor. TheStateList stays null
 * until the first lookup calls LoadStateList, and the loaded list is then reused for the life of
 * the instance.
 */
using Library;

namespace DataNetWeb {
/// <summary>WebBase is a session-wide singleton.</summary>
public class WebBase {
	//============================================================ WebBase
	public WebBase() {
		AssemblyInfo MyInfo = new AssemblyInfo();
		RPath = MyInfo.RPath;
		// Resource keys are built as RName, then "|", then an entry name, for example RName +
		// "|StateList.Init".
		RName = RPath + DataNetWeb.RFile;
		TheStateList = null;
	}
	//============================================================ Accessors
	public StateList GetStateList() {
		LoadStateList();
		// Callers get a new StateList built from the cached one, not the cached instance itself.
		return new StateList(TheStateList);
	}
	public string GetStateName(string state_code) {
		string result = string.Empty;
		LoadStateList();
		// The match ignores case and stops at the first hit. An unknown code returns an empty
		// string.
		int count = TheStateList.States.Count;
		for(int i = 0; i < count; ++i) {
			StateItem temp_state = (StateItem)TheStateList.States[i];
			if(string.Compare(state_code, temp_state.StateCode, true) == 0) {
				result = temp_state.StateName;
				break;
			}
		}
		return result;
	}
	public void InvokeCalc(string obj_calc, Packet DataPerson, Packet DataIn, Packet DataOut, string action) {
		BaseCalcLoad.Invoke(RPath, obj_calc, DataPerson, DataIn, DataOut, action);
	}
	public void InvokeGraph(string obj_graph, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Graph g) {
		BaseGraphLoad.Invoke(RPath, obj_graph, DataPerson, DataIn, DataOut, DataOption, g);
	}
	public void InvokePrint(string obj_print, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Canvas c) {
		BasePrintLoad.Invoke(RPath, obj_print, DataPerson, DataIn, DataOut, DataOption, c);
	}
	//============================================================ Data
	//------------------------------------------------------------
	private void LoadStateList() {
		// The list loads once. Later calls return early while the field is non-null.
		if(TheStateList == null) {
			TheStateList = new StateList();
			ResLoad MyRes = new ResLoad();
			InitFile MyInit = new InitFile();
			string s_file = "StateList.Init";
			MyInit.FileText(MyRes.LoadString(RName + "|" + s_file));
			TheStateList.Override(MyInit);
			InitFile DefInit = new InitFile();
			DefInit.FileText(MyRes.LoadString(RName + "|DefaultState.Init"));
			// The default state is read from its own resource file, separate from the list itself.
			string standard = DefInit.GetString("DefaultState");
			TheStateList.Default = standard;
		}
	}
	//============================================================ Data
	private string RPath;
	private string RName;
	private StateList TheStateList;
}//class
}//namespace
