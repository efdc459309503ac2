/*
 * StateList builds one StateItem for each code-and-name pair of a fixed table, in table order. Its
 * copy constructor gives a second list with items of its own, so Override on one list leaves the
 * other unchanged. Override renames or drops states using an InitFile keyed by state code.
 * DropFill puts the items themselves into a ComboBox, which shows each one by its code through
 * ToString.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Library
{
	// A state or territory: its postal code, which a drop-down shows, and its name.
	public class StateItem
	{
		public string StateCode;
		public string StateName;

		public StateItem(string code, string name)
		{
			StateCode = code;
			StateName = name;
		}

		public override string ToString()
		{
			// The drop-down shows the code, while the selected item still carries the full name.
			return StateCode;
		}
	}

	// The US states, DC and territories, in name order, with a default state code.
	public class StateList
	{
		private static readonly string[] all = {
			"AL", "Alabama", "AK", "Alaska", "AS", "American Samoa", "AZ", "Arizona", "AR", "Arkansas",
			"CA", "California", "CO", "Colorado", "CT", "Connecticut", "DE", "Delaware",
			"DC", "District of Columbia", "FL", "Florida", "GA", "Georgia", "GU", "Guam", "HI", "Hawaii",
			"ID", "Idaho", "IL", "Illinois", "IN", "Indiana", "IA", "Iowa", "KS", "Kansas",
			"KY", "Kentucky", "LA", "Louisiana", "ME", "Maine", "MD", "Maryland", "MA", "Massachusetts",
			"MI", "Michigan", "MN", "Minnesota", "MS", "Mississippi", "MO", "Missouri", "MT", "Montana",
			"NE", "Nebraska", "NV", "Nevada", "NH", "New Hampshire", "NJ", "New Jersey", "NM", "New Mexico",
			"NY", "New York", "NC", "North Carolina", "ND", "North Dakota", "MP", "Northern Mariana Islands",
			"OH", "Ohio", "OK", "Oklahoma", "OR", "Oregon", "PA", "Pennsylvania", "PR", "Puerto Rico",
			"RI", "Rhode Island", "SC", "South Carolina", "SD", "South Dakota", "TN", "Tennessee",
			"TX", "Texas", "UT", "Utah", "VT", "Vermont", "VI", "Virgin Islands", "VA", "Virginia",
			"WA", "Washington", "WV", "West Virginia", "WI", "Wisconsin", "WY", "Wyoming" };

		public ArrayList States;
		public string Default;

		public StateList()
		{
			States = new ArrayList();
			// The table alternates code and name, so the loop steps by two; its 56 pairs give 56
			// items.
			for (int i = 0; i < all.Length; i += 2) States.Add(new StateItem(all[i], all[i + 1]));
			Default = string.Empty;
		}

		public StateList(StateList s)
		{
			States = new ArrayList();
			foreach (StateItem i in s.States) States.Add(new StateItem(i.StateCode, i.StateName));
			Default = s.Default;
		}

		// a state whose code the file sets takes that name; an empty name takes the state out
		public void Override(InitFile i_file)
		{
			// The walk runs from the end so that RemoveAt does not shift items not yet visited.
			for (int i = States.Count - 1; i >= 0; i--)
			{
				StateItem s = (StateItem)States[i];
				if (!i_file.Exists(s.StateCode)) continue;
				// Only a code the file holds is read here. An empty value then drops the state,
				// and any other value renames it.
				string name = i_file.GetString(s.StateCode);
				if (name.Length == 0) States.RemoveAt(i);
				else s.StateName = name;
			}
		}

		public void DropFill(ComboBox drop)
		{
			drop.Items.Clear();
			// The items are added by reference, so a later Override rename shows up in the items
			// already placed in the drop-down.
			foreach (StateItem s in States) drop.Items.Add(s);
		}
	}
}
