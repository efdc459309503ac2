using System;

namespace Library
{
	// The locale line of a postal address: "City, ST Zip" in the USA, "City ST Zip, Country" elsewhere.
	public class AddressLocale
	{
		public static bool IsUSA(string country)
		{
			switch (country.Trim().ToUpper().Replace(".", ""))
			{
				case "US":
				case "USA":
				case "UNITED STATES":
				case "UNITED STATES OF AMERICA":
					return true;
			}
			return false;
		}

		public static string Assemble(string city, string state, string country, string zip)
		{
			city = (city == null) ? "" : city.Trim();
			state = (state == null) ? "" : state.Trim();
			country = (country == null) ? "" : country.Trim();
			zip = (zip == null) ? "" : zip.Trim();
			string s = city;
			if (state.Length > 0)
				s += (s.Length > 0 ? ", " : "") + state;
			if (zip.Length > 0)
				s += (s.Length > 0 ? " " : "") + zip;
			if (country.Length > 0 && !IsUSA(country))
				s += (s.Length > 0 ? ", " : "") + country;
			return s;
		}
	}
}
