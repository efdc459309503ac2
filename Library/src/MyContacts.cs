/*
 * Resolves a per-user storage folder from TheGate, the optional TheBuild and FileDir, then shows a
 * modal chooser over that folder and loads the chosen file into a Packet. Callers set the public
 * fields before calling Select. PathToStore throws when TheGate or FileDir is empty.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

using System.Windows;
using System.Windows.Forms;

namespace Library {
public class MyContacts {

	public string TheGate;
	public string TheBuild;
	public string FileDir;
	public string SortBy;
	public ArrayList Columns;

	public MyContacts () {
		TheGate = string.Empty;
		TheBuild = string.Empty;
		FileDir = string.Empty;
		SortBy = string.Empty;
		Columns = new ArrayList ();
	}

	/// <summary>
	/// Uses the build folder when TheBuild is set and the gate folder otherwise, then appends
	/// FileDir and a directory separator.
	/// </summary>
	public string PathToStore {
		get {
			string s = string.Empty;
			if (TheGate.Length > 0) {
				if (TheBuild.Length > 0) {
					s = WorkPath.FolderBuild (
						WorkPathType.UserLocal, 
						TheGate, 
						TheBuild
					);
				} else {
					s = WorkPath.FolderGate (
						WorkPathType.UserLocal, 
						TheGate
					);
				}
				if (FileDir.Length > 0) {
					s += FileDir + Path.DirectorySeparatorChar;
				} else {
					throw (new Exception ("Invalid \"FileDir\""));
				}
			} else {
				throw (new Exception ("Invalid \"TheGate\""));
			}
			return (s);
		}
	}
	public string PathToBackup {
		get {
			string s = WorkPath.FolderRoot (WorkPathType.UserLocal);
			s += "Backup" + Path.DirectorySeparatorChar;
			return (s);
		}
	}

	public Packet Select (
			Window owner,
			InitFile parent_init,
			XmlElement lang_element,
			float grow_rate,
			StateList s_list
		) {
		// The WPF overload only converts the owner window to a Form and delegates to the Forms
		// overload.
		Form parent_form = UIThunk.WindowToForm (owner);
		return (Select (parent_form, parent_init, lang_element, grow_rate, s_list));
	}

	public Packet Select (
			Form parent_form, 
			InitFile parent_init, 
			XmlElement lang_element,
			float grow_rate, 
			StateList s_list
		) {
		Packet p = null;
		// Both folders are created before the dialog is built; CreateDirectory does nothing when a
		// folder already exists.
		Directory.CreateDirectory (PathToStore);
		Directory.CreateDirectory (PathToBackup);
		FormContactList f = new FormContactList (
			grow_rate, 
			s_list, 
			PathToStore,
			PathToBackup, 
			SortBy, 
			Columns
		);
		if (lang_element != null) {
			LangManager.PullControl (lang_element, f);
		}
		f.Init.Parent = parent_init;
		// Returns null when the dialog is cancelled or nothing is selected.
		if (f.ShowDialog (parent_form) == System.Windows.Forms.DialogResult.OK) {
			string s = f.Selected;
			if (s.Length > 0) {
				Packet pp = new Packet ();
				// A read or parse failure is swallowed, and the caller still gets the new Packet
				// in whatever state MarkupIn left it.
				try {
					pp.MarkupIn (
						TextFile.Read (
							s
						),
						"Packet"
						);
				} catch {
				}
				p = pp;
			}
		}
		f.Dispose ();
		return (p);
	}
}
}
