/*
 * Spells numbers in French words. Integer splits a value into millions, thousands and hundreds,
 * calling itself for each multiplier, and reads the part below 100 from a 100-entry table. Real
 * spells the integer part and adds the fraction as digits over a power of ten. Negative values are
 * prefixed with Moins.
 */
using System;

namespace Library
{
	public class NumberToText_fr : NumberToText
	{
		/// <summary>
		/// Words for 0 to 99, indexed by value and used for every remainder below 100.
		/// </summary>
		string[] One;
		string Hundred;
		string Thousand;
		string Million;

		public NumberToText_fr()
		{
			One = new string[100]
				  {
					  "Zéro",			// 00
					  "Un",				// 01
					  "Deux",				// 02
					  "Trois",			// 03
					  "Quatre",			// 04
					  "Cinq",				// 05
					  "Six",				// 06
					  "Sept",				// 07
					  "Huit",				// 08
					  "Neuf",				// 09
					  "Dix",				// 10
					  "Onze",				// 11
					  "Douze",			// 12
					  "Treize",			// 13
					  "Quatorze",			// 14
					  "Quinze",			// 15
					  "Seize",			// 16
					  "Dix-Sept",			// 17
					  "Dix-Huit",			// 18
					  "Dix-Neuf",			// 19
					  "Vingt",			// 20
					  "Vingt et Un",		// 21
					  "Vingt-Deux",		// 22
					  "Vingt-Trois",		// 23
					  "Vingt-Quatre",		// 24
					  "Vingt-Cinq",		// 25
					  "Vingt-Six",		// 26
					  "Vingt-Sept",		// 27
					  "Vingt-Huit",		// 28
					  "Vingt-Neuf",		// 29
					  "Trente",			// 30
					  "Trente et Un",		// 31
					  "Trente-Deux",		// 32
					  "Trente-Trois",		// 33
					  "Trente-Quatre",	// 34
					  "Trente-Cinq",		// 35
					  "Trente-Six",		// 36
					  "Trente-Sept",		// 37
					  "Trente-Huit",		// 38
					  "Trente-Neuf",		// 39
					  "Quarante",			// 40
					  "Quarante et Un",	// 41
					  "Quarante-Deux",		// 42
					  "Quarante-Trois",	// 43
					  "Quarante-Quatre",	// 44
					  "Quarante-Cinq",	// 45
					  "Quarante-Six",		// 46
					  "Quarante-Sept",	// 47
					  "Quarante-Huit",	// 48
					  "Quarante-Neuf",	// 49
					  "Cinquante",		// 50
					  "Cinquante et Un",	// 51
					  "Cinquante-Deux",	// 52
					  "Cinquante-Trois",	// 53
					  "Cinquante-Quatre",	// 54
					  "Cinquante-Cinq",	// 55
					  "Cinquante-Six",	// 56
					  "Cinquante-Sept",	// 57
					  "Cinquante-Huit",	// 58
					  "Cinquante-Neuf",	// 59
					  "Soixante",			// 60
					  "Soixante et Un",	// 61
					  "Soixante-Deux",	// 62
					  "Soixante-Trois",	// 63
					  "Soixante-Quatre",	// 64
					  "Soixante-Cinq",	// 65
					  "Soixante-Six",		// 66
					  "Soixante-Sept",	// 67
					  "Soixante-Huit",	// 68
					  "Soixante-Neuf",	// 69
					  "Soixante-Dix",		// 70
					  "Soixante et Onze",	// 71
					  "Soixante-Douze",	// 72
					  "Soixante-Treize",	// 73
					  "Soixante-Quatorze",// 74
					  "Soixante-Quinze",	// 75
					  "Soixante-Seize",	// 76
					  "Soixante-Dix-Sept",// 77
					  "Soixante-Dix-Huit",// 78
					  "Soixante-Dix-Neuf",// 79
					  "Quatre-Vingts",	// 80
					  "Quatre-Vingt-Un",	// 81
					  "Quatre-Vingt-Deux",// 82
					  "Quatre-Vingt-Trois",// 83
					  "Quatre-Vingt-Quatre",// 84
					  "Quatre-Vingt-Cinq",// 85
					  "Quatre-Vingt-Six",	// 86
					  "Quatre-Vingt-Sept",// 87
					  "Quatre-Vingt-Huit",// 88
					  "Quatre-Vingt-Neuf",// 89
					  "Quatre-Vingt-Dix",	// 90
					  "Quatre-Vingt-Onze",// 91
					  "Quatre-Vingt-Douze",// 92
					  "Quatre-Vingt-Treize",// 93
					  "Quatre-Vingt-Quatorze",// 94
					  "Quatre-Vingt-Quinze",// 95
					  "Quatre-Vingt-Seize",// 96
					  "Quatre-Vingt-Dix-Sept",// 97
					  "Quatre-Vingt-Dix-Huit",// 98
					  "Quatre-Vingt-Dix-Neuf",// 99
				  };
			
			Hundred = "Cent";
			Thousand = "Mille";
			Million = "Million";
		}

		public override string Integer (int v)
		{
			string t = string.Empty;
		
			if (v < 0)
			{
				// Below -999999 the millions and the remainder are negated separately, because
				// negating int.MinValue would overflow: -2147483648 becomes Moins followed by
				// Integer(2147000000) and Integer(483648).
				return "Moins " + (v < -999999 ? Integer(-(v / 1000000) * 1000000) + (v % 1000000 != 0 ? " " + Integer(-(v % 1000000)) : string.Empty) : Integer(-v));
			}

			if (v > 999999)
			{
				int i = v / 1000000;
				if (i >= 1)
				{
					t = t + (t.Length > 0 ? " " : string.Empty) + Integer(i);
				}
				// Millions are always preceded by their count and take an s above one: Un Million,
				// Deux Millions.
				t = t + (t.Length > 0 ? " " : string.Empty) + Million + (i > 1 ? "s" : string.Empty);
				v = v % 1000000;
			}

			if (v > 999)
			{
				int i = v / 1000;
				// A lone thousand is just Mille, and Mille never takes an s: 1000 gives Mille and
				// 2000 gives Deux Mille.
				if (i > 1)
				{
					t = t + (t.Length > 0 ? " " : string.Empty) + Integer(i);
				}
				t = t + (t.Length > 0 ? " " : string.Empty) + Thousand;
				v = v % 1000;
			}

			if (v > 99)
			{
				int i = v / 100;
				if (i > 1)
				{
					t = t + (t.Length > 0 ? " " : string.Empty) + Integer(i);
				}
				t = t + (t.Length > 0 ? " " : string.Empty) + Hundred;
				v = v % 100;
				// Cent takes an s only when multiplied and nothing follows: 200 gives Deux Cents,
				// 250 gives Deux Cent Cinquante, and 100 gives Cent.
				if (i > 1 && v == 0)
				{
					t += "s";
				}
			}
			
			// Zéro appears only when nothing else was written, so 0 gives Zéro but 1000 gives just
			// Mille.
			if (v > 0 || t.Length == 0)
			{
				t = t + (t.Length > 0 ? " " : string.Empty) + One[v];
			}
			
			return t;
		}

		public override string Real (decimal v, int p)
		{
			string t = string.Empty;

			if (v < 0)
			{
				return "Moins " + Real(-v, p);
			}

			// The cast truncates toward zero. The fraction is likewise truncated to p digits and
			// left-padded, so 3.05 with p of 2 gives Trois et 05/100.
			int i = (int)v;
			t += Integer(i);

			// With p of 0 or less, no fraction is written.
			if (p > 0)
			{
				decimal d = v - i;
				decimal np = (decimal)Math.Pow(10, p);
				t = t + " et " + ((int)(d * np)).ToString().PadLeft(p, '0') + "/" + np.ToString();
			}

			return t;
		}

	}



}
