/*
 * Base for calculation classes: public fields that the loader reads or sets by reflection, an
 * empty overridable DoCalc, and decimal rounding helpers.
 */
using System;

namespace Library
{
	public abstract class BaseCalc
	{
		public string VNum;
		public string Comment;
		public Packet Info;
		public string RPath;

		public BaseCalc()
		{
			VNum=String.Empty;
			Comment=String.Empty;
			Info=new Packet();
			RPath=String.Empty;
		}

		public virtual void DoCalc(Packet DataPerson, Packet DataIn, Packet DataOut, string Action)
		{
		}

		/// <summary>
		/// Rounds toward negative infinity at p decimals: RoundDown(2.567m, 2) gives
		/// floor(256.7)/100 = 2.56, and -2.561m gives -2.57.
		/// </summary>
		protected virtual decimal RoundDown(decimal n, int p)
		{
			decimal x;

			x=(decimal)Math.Pow(10, p);
			return Math.Floor(n * x) / x;
		}

		protected virtual decimal Round(decimal n, int p)
		{
			return Math.Round(n, p, MidpointRounding.AwayFromZero);
		}

		protected virtual decimal RoundUp(decimal n, int p)
		{
			decimal x;

			x=(decimal)Math.Pow(10, p);
			return Math.Ceiling(n * x) / x;
		}

		protected virtual decimal Average(decimal a, decimal b)
		{
			return (a + b) / 2m;
		}
	}
}
