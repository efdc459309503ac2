/*
 * Projects a contract's values year by year from AgeStart up to AgeExpire for one basis, writing
 * each age's results into class arrays: I-prefixed arrays for the illustrated basis and G-prefixed
 * arrays otherwise. A first loop works out each year's crediting rates for a declared bucket and
 * five indexed strategies and saves them per age. A backdating step then seeds TheBOY with the
 * premium split across buckets. The main loop reads those saved rates back, grows each bucket
 * through Accumulate, takes rider, withdrawal and charge amounts out through SplitWithdrawal, and
 * derives surrender, death-benefit and rider values, carrying state in TheBOY from year to year.
 * Afterwards the lapse age is recorded and the ages beyond it are filled with flat figures.
 */
using System;
using System.Windows.Forms;
using Library;
using Microsoft.Win32;

namespace EIACalc
{
	public partial class EIACalc : ProdCalc
	{
		#region Values

		/// <summary>
		/// TheIllGui selects the basis. Exactly "Illustrated" takes the illustrated rates and
		/// arrays; any other value takes the guaranteed ones, although a few branches further down
		/// test for exactly "Guaranteed". The rate inputs, allocation percentages, schedules,
		/// MyItem and the per-age input arrays must already be loaded, and every per-age array must
		/// be indexable up to AgeExpire - 1.
		/// </summary>
		private void DoValues(string TheIllGui)
		{
			// i is declared here so that its value after the main loop survives and becomes both
			// the lapse age and the start of the trailing fill loops.
			int i,j;
			// Local copies of the allocation percentages for the declared bucket and the five
			// indexed strategies; both the backdating and each year's TmpFac use them, and the six
			// bucket seeds add back to the whole premium only if these sum to 100.
			decimal dPercDeclared;
			decimal dPercIndexed0;
			decimal dPercIndexed1;
			decimal dPercIndexed2;
			decimal dPercIndexed3;
			decimal dPercIndexed4;
			// TheBOY holds the running state for every bucket and total; one instance serves the
			// rate loop, the backdating, the main loop and the trailing fills, so its fields carry
			// over between those passes.
			CalcObj TheBOY = new CalcObj();
			// TheMaturity is passed to CalculateMSV each year, and its Years, Free, Charge and
			// Value fields are read by the bonus snapshot and the debug line.
			Maturity TheMaturity = new Maturity();

			// Heads this basis's section of the debug trace; each year appends its own lines
			// below.
			TheDebug.AppendText("\r\n" + TheIllGui + " Values\r\n");
			TheDebug.AppendText("------------------\r\n");

			// With no single premium and no modal payment at the first age, nothing is projected:
			// the lapse age becomes AgeStart and every output array keeps whatever it already
			// held.
			if (Premium == 0 && MP[AgeStart] == 0)
			{
				if (TheIllGui == "Illustrated")
					ILapse = AgeStart;
				else
					GLapse = AgeStart;
				return;
			}

			dPercDeclared = PercDeclared;
			dPercIndexed0 = PercIndexed0;
			dPercIndexed1 = PercIndexed1;
			dPercIndexed2 = PercIndexed2;
			dPercIndexed3 = PercIndexed3;
			dPercIndexed4 = PercIndexed4;
 
			// The cumulative growth products start at 1, so after the first year each product
			// equals that year's growth factor alone.
			TheBOY.I0GP = 1.0M;
			TheBOY.I1GP = 1.0M;
			TheBOY.I2GP = 1.0M;
			TheBOY.I3GP = 1.0M;
			TheBOY.I4GP = 1.0M;


			// The Escal sums hold the guaranteed-basis step-ups and the Inter sums the illustrated
			// ones; they build from the escalation schedules during the first Period years and
			// return to zero at the start of each Period cycle.
			decimal DecEscal   = 0;
			decimal Ind0Escal  = 0;
			decimal Ind1Escal  = 0;
			decimal Ind2Escal  = 0;
			decimal Ind3Escal  = 0;
			decimal Ind4Escal  = 0;
			decimal DecInter   = 0;
			decimal Ind0Inter  = 0;
			decimal Ind1Inter  = 0;
			decimal Ind2Inter  = 0;
			decimal Ind3Inter  = 0;
			decimal Ind4Inter  = 0;


			// For each year...

			for (i=AgeStart; i<AgeExpire; i++)
			{
				// How many years is the policy in force?.

				int pif = i - AgeStart + 1;

				// Get the policy year.

				int vy = (i - AgeStart) % Period + 1;

				// Reset all guaranteed values.

				if (vy == 1)
				{
					// vy runs 1..Period and restarts, so with Period 10 it is 1 at pif 1, 11 and
					// 21. Because schedule entries are only added while pif <= Period, these sums
					// stay zero from the second cycle on. Period must be nonzero, or the integer
					// modulo throws.
					DecEscal     = 0;
					Ind0Escal    = 0;
					Ind1Escal    = 0;
					Ind2Escal    = 0;
					Ind3Escal    = 0;
					Ind4Escal    = 0;
					DecInter     = 0;
					Ind0Inter    = 0;
					Ind1Inter    = 0;
					Ind2Inter    = 0;
					Ind3Inter    = 0;
					Ind4Inter    = 0;
				}

				// Get the declared rate - for illustrated values, and for first years of guaranteed values.

				TheBOY.DR = 0;
				// The indexed rates and means are cleared each year; the I?GP products are left
				// alone because they carry the running product across years.
				TheBOY.I0R = 0;     TheBOY.I0GM = 0;
				TheBOY.I1R = 0;     TheBOY.I1GM = 0;
				TheBOY.I2R = 0;     TheBOY.I2GM = 0;
				TheBOY.I3R = 0;     TheBOY.I3GM = 0;
				TheBOY.I4R = 0;     TheBOY.I4GM = 0;

				// The illustrated basis, and the guaranteed basis during its first GYearsDeclared
				// years, use IRateDeclared plus the illustrated step-up, plus RateBonusRate during
				// the bonus years. Example: IRateDeclared 3, IEscDeclared starting at 0.5,
				// RateBonusYears 2 and RateBonusRate 1 give 4.5 in year 2.
				if (TheIllGui == "Illustrated" || pif <= GYearsDeclared)
				{
					TheBOY.DR = IRateDeclared + DecInter;

					if (pif <= RateBonusYears)
						TheBOY.DR += RateBonusRate;
				}
				else
				{
					// After GYearsDeclared, the guaranteed basis switches to GRateDeclared plus
					// the guaranteed step-up accumulated so far.
					TheBOY.DR = GRateDeclared + DecEscal;
				}

				// Get the hypothetical indexed rates for the current year.

				if (TheIllGui == "Illustrated" || pif <= GYearsIndexed)
				{	
					// The steps run in a fixed order: start from the per-age index rate, subtract
					// the spread, scale by the participation percent, raise to the base, lower to
					// the cap, replace with a fixed rate, raise to a floor, then zero. Any
					// parameter set to -1 skips its step. Example: raw 8, spread 1, part 50, base
					// 0, cap 3, guar 25 gives 7, 3.5, 3.5, 3; the floor of 2 leaves 3.
					TheBOY.I0R = II0H[i];

					if (IRateIndexed0Spread != -1)
						TheBOY.I0R -= IRateIndexed0Spread;

					if (IRateIndexed0Part != -1)
						TheBOY.I0R = TheBOY.I0R * IRateIndexed0Part / 100;

					if (IRateIndexed0Base != -1)
						if (TheBOY.I0R < IRateIndexed0Base)
							TheBOY.I0R = IRateIndexed0Base;

					if (IRateIndexed0Cap != -1)
						if (TheBOY.I0R > IRateIndexed0Cap)
							TheBOY.I0R = IRateIndexed0Cap;

					if (IRateIndexed0Fixed != -1)
						TheBOY.I0R = IRateIndexed0Fixed;

					// The floor is a percentage of the raw index for the age, with a negative
					// index counted as 0, not of the adjusted rate. Because it comes after the
					// fixed-rate step, it can lift a fixed rate.
					if (IRateIndexed0Guar != -1)
						if (TheBOY.I0R < Math.Max(0, II0H[i])  * IRateIndexed0Guar / 100)
							TheBOY.I0R = Math.Max(0, II0H[i])  * IRateIndexed0Guar / 100;

					// Applied last, so once pif passes Period this flag overrides every earlier
					// step, including the floor.
					if (IRateIndexed0Zero && pif > Period)
						TheBOY.I0R = 0;
				}
				else
				{
					// The guaranteed basis after GYearsIndexed runs the same step order, using the
					// G-prefixed parameters and the GI0H index rates.
					TheBOY.I0R = GI0H[i];

					if (GRateIndexed0Spread != -1)
						TheBOY.I0R -= GRateIndexed0Spread;

					if (GRateIndexed0Part != -1)
						TheBOY.I0R = TheBOY.I0R * GRateIndexed0Part / 100;

					if (GRateIndexed0Base != -1)
						if (TheBOY.I0R < GRateIndexed0Base)
							TheBOY.I0R = GRateIndexed0Base;

					if (GRateIndexed0Cap != -1)
						if (TheBOY.I0R > GRateIndexed0Cap)
							TheBOY.I0R = GRateIndexed0Cap;

					if (GRateIndexed0Fixed != -1)
						TheBOY.I0R = GRateIndexed0Fixed;

					if (GRateIndexed0Guar != -1)
						if (TheBOY.I0R < Math.Max(0, GI0H[i]) * GRateIndexed0Guar / 100)
							TheBOY.I0R = Math.Max(0, GI0H[i]) * GRateIndexed0Guar / 100;

					if (GRateIndexed0Zero && pif > Period)
						TheBOY.I0R = 0;
				}

			 // Get the value of post-contract interest rates for each year ahead.

				TheBOY.I0GP = TheBOY.I0GP * (decimal)(1 + TheBOY.I0R * 0.01M);
				// I0GP multiplies in each year's growth factor, and I0GM converts it to the
				// geometric-mean annual rate in percent over pif years. Example: 10 then 0 gives a
				// product of 1.10 and a mean of (1.10^(1/2) - 1) * 100 ≈ 4.88. The root is taken
				// in double and converted back to decimal.
				TheBOY.I0GM = ((decimal)Math.Pow((double)TheBOY.I0GP, 1.0 / pif) - 1) * 100;




   			// Strategy 1 repeats strategy 0's steps, in the same order, with its own parameters,
   			// index arrays and -1 switches.
   			if (TheIllGui == "Illustrated" || pif <= GYearsIndexed)
				{	
					TheBOY.I1R = II1H[i];

					if (IRateIndexed1Spread != -1)
						TheBOY.I1R -= IRateIndexed1Spread;

					if (IRateIndexed1Part != -1)
						TheBOY.I1R = TheBOY.I1R * IRateIndexed1Part / 100;

					if (IRateIndexed1Base != -1)
						if (TheBOY.I1R < IRateIndexed1Base)
							TheBOY.I1R = IRateIndexed1Base;

					if (IRateIndexed1Cap != -1)
						if (TheBOY.I1R > IRateIndexed1Cap)
							TheBOY.I1R = IRateIndexed1Cap;

					if (IRateIndexed1Fixed != -1)
						TheBOY.I1R = IRateIndexed1Fixed;

					if (IRateIndexed1Guar != -1)
						if (TheBOY.I1R < Math.Max(0, II1H[i]) * IRateIndexed1Guar / 100)
							TheBOY.I1R = Math.Max(0, II1H[i]) * IRateIndexed1Guar / 100;

					if (IRateIndexed1Zero && pif > Period)
						TheBOY.I1R = 0;
				}
				else
				{
					TheBOY.I1R = GI1H[i];

					if (GRateIndexed1Spread != -1)
						TheBOY.I1R -= GRateIndexed1Spread;

					if (GRateIndexed1Part != -1)
						TheBOY.I1R = TheBOY.I1R * GRateIndexed1Part / 100;

					if (GRateIndexed1Base != -1)
						if (TheBOY.I1R < GRateIndexed1Base)
							TheBOY.I1R = GRateIndexed1Base;

					if (GRateIndexed1Cap != -1)
						if (TheBOY.I1R > GRateIndexed1Cap)
							TheBOY.I1R = GRateIndexed1Cap;

					if (GRateIndexed1Fixed != -1)
						TheBOY.I1R = GRateIndexed1Fixed;

					if (GRateIndexed1Guar != -1)
						if (TheBOY.I1R < Math.Max(0, GI1H[i]) * GRateIndexed1Guar / 100)
							TheBOY.I1R = Math.Max(0, GI1H[i]) * GRateIndexed1Guar / 100;

					if (GRateIndexed1Zero && pif > Period)
						TheBOY.I1R = 0;
				}

			 // Get the value of post-contract interest rates for each year ahead.

				TheBOY.I1GP = TheBOY.I1GP * (decimal)(1 + TheBOY.I1R * 0.01M);
				TheBOY.I1GM = ((decimal)Math.Pow((double)TheBOY.I1GP, 1.0 / pif) - 1) * 100;





   			// Strategy 2 follows the same step order with its own parameters and arrays.
   			if (TheIllGui == "Illustrated" || pif <= GYearsIndexed)
				{	
					TheBOY.I2R = II2H[i];

					if (IRateIndexed2Spread != -1)
						TheBOY.I2R -= IRateIndexed2Spread;

					if (IRateIndexed2Part != -1)
						TheBOY.I2R = TheBOY.I2R * IRateIndexed2Part / 100;

					if (IRateIndexed2Base != -1)
						if (TheBOY.I2R < IRateIndexed2Base)
							TheBOY.I2R = IRateIndexed2Base;

					if (IRateIndexed2Cap != -1)
						if (TheBOY.I2R > IRateIndexed2Cap)
							TheBOY.I2R = IRateIndexed2Cap;

					if (IRateIndexed2Fixed != -1)
						TheBOY.I2R = IRateIndexed2Fixed;

					if (IRateIndexed2Guar != -1)
						if (TheBOY.I2R < Math.Max(0, II2H[i]) * IRateIndexed2Guar / 100)
							TheBOY.I2R = Math.Max(0, II2H[i]) * IRateIndexed2Guar / 100;

					if (IRateIndexed2Zero && pif > Period)
						TheBOY.I2R = 0;
				}
				else
				{
					TheBOY.I2R = GI2H[i];

					if (GRateIndexed2Spread != -1)
						TheBOY.I2R -= GRateIndexed2Spread;

					if (GRateIndexed2Part != -1)
						TheBOY.I2R = TheBOY.I2R * GRateIndexed2Part / 100;

					if (GRateIndexed2Base != -1)
						if (TheBOY.I2R < GRateIndexed2Base)
							TheBOY.I2R = GRateIndexed2Base;

					if (GRateIndexed2Cap != -1)
						if (TheBOY.I2R > GRateIndexed2Cap)
							TheBOY.I2R = GRateIndexed2Cap;

					if (GRateIndexed2Fixed != -1)
						TheBOY.I2R = GRateIndexed2Fixed;

					if (GRateIndexed2Guar != -1)
						if (TheBOY.I2R < Math.Max(0, GI2H[i]) * GRateIndexed2Guar / 100)
							TheBOY.I2R = Math.Max(0, GI2H[i]) * GRateIndexed2Guar / 100;

					if (GRateIndexed2Zero && pif > Period)
						TheBOY.I2R = 0;
				}

			 // Get the value of post-contract interest rates for each year ahead.

				TheBOY.I2GP = TheBOY.I2GP * (decimal)(1 + TheBOY.I2R * 0.01M);
				TheBOY.I2GM = ((decimal)Math.Pow((double)TheBOY.I2GP, 1.0 / pif) - 1) * 100;





   			// Strategy 3 follows the same step order with its own parameters and arrays.
   			if (TheIllGui == "Illustrated" || pif <= GYearsIndexed)
				{	
					TheBOY.I3R = II3H[i];

					if (IRateIndexed3Spread != -1)
						TheBOY.I3R -= IRateIndexed3Spread;

					if (IRateIndexed3Part != -1)
						TheBOY.I3R = TheBOY.I3R * IRateIndexed3Part / 100;

					if (IRateIndexed3Base != -1)
						if (TheBOY.I3R < IRateIndexed3Base)
							TheBOY.I3R = IRateIndexed3Base;

					if (IRateIndexed3Cap != -1)
						if (TheBOY.I3R > IRateIndexed3Cap)
							TheBOY.I3R = IRateIndexed3Cap;

					if (IRateIndexed3Fixed != -1)
						TheBOY.I3R = IRateIndexed3Fixed;

					if (IRateIndexed3Guar != -1)
						if (TheBOY.I3R < Math.Max(0, II3H[i]) * IRateIndexed3Guar / 100)
							TheBOY.I3R = Math.Max(0, II3H[i]) * IRateIndexed3Guar / 100;

					if (IRateIndexed3Zero && pif > Period)
						TheBOY.I3R = 0;
				}
				else
				{
					TheBOY.I3R = GI3H[i];

					if (GRateIndexed3Spread != -1)
						TheBOY.I3R -= GRateIndexed3Spread;

					if (GRateIndexed3Part != -1)
						TheBOY.I3R = TheBOY.I3R * GRateIndexed3Part / 100;

					if (GRateIndexed3Base != -1)
						if (TheBOY.I3R < GRateIndexed3Base)
							TheBOY.I3R = GRateIndexed3Base;

					if (GRateIndexed3Cap != -1)
						if (TheBOY.I3R > GRateIndexed3Cap)
							TheBOY.I3R = GRateIndexed3Cap;

					if (GRateIndexed3Fixed != -1)
						TheBOY.I3R = GRateIndexed3Fixed;

					if (GRateIndexed3Guar != -1)
						if (TheBOY.I3R < Math.Max(0, GI3H[i]) * GRateIndexed3Guar / 100)
							TheBOY.I3R = Math.Max(0, GI3H[i]) * GRateIndexed3Guar / 100;

					if (GRateIndexed3Zero && pif > Period)
						TheBOY.I3R = 0;
				}

			 // Get the value of post-contract interest rates for each year ahead.

				TheBOY.I3GP = TheBOY.I3GP * (decimal)(1 + TheBOY.I3R * 0.01M);
				TheBOY.I3GM = ((decimal)Math.Pow((double)TheBOY.I3GP, 1.0 / pif) - 1) * 100;





   			// Strategy 4 follows the same step order with its own parameters and arrays.
   			if (TheIllGui == "Illustrated" || pif <= GYearsIndexed)
				{	
					TheBOY.I4R = II4H[i];

					if (IRateIndexed4Spread != -1)
						TheBOY.I4R -= IRateIndexed4Spread;

					if (IRateIndexed4Part != -1)
						TheBOY.I4R = TheBOY.I4R * IRateIndexed4Part / 100;

					if (IRateIndexed4Base != -1)
						if (TheBOY.I4R < IRateIndexed4Base)
							TheBOY.I4R = IRateIndexed4Base;

					if (IRateIndexed4Cap != -1)
						if (TheBOY.I4R > IRateIndexed4Cap)
							TheBOY.I4R = IRateIndexed4Cap;

					if (IRateIndexed4Fixed != -1)
						TheBOY.I4R = IRateIndexed4Fixed;

					if (IRateIndexed4Guar != -1)
						if (TheBOY.I4R < Math.Max(0, II4H[i]) * IRateIndexed4Guar / 100)
							TheBOY.I4R = Math.Max(0, II4H[i]) * IRateIndexed4Guar / 100;

					if (IRateIndexed4Zero && pif > Period)
						TheBOY.I4R = 0;
				}
				else
				{
					TheBOY.I4R = GI4H[i];

					if (GRateIndexed4Spread != -1)
						TheBOY.I4R -= GRateIndexed4Spread;

					if (GRateIndexed4Part != -1)
						TheBOY.I4R = TheBOY.I4R * GRateIndexed4Part / 100;
				
					if (GRateIndexed4Base != -1)
						if (TheBOY.I4R < GRateIndexed4Base)
							TheBOY.I4R = GRateIndexed4Base;

					if (GRateIndexed4Cap != -1)
						if (TheBOY.I4R > GRateIndexed4Cap)
							TheBOY.I4R = GRateIndexed4Cap;

					if (GRateIndexed4Fixed != -1)
						TheBOY.I4R = GRateIndexed4Fixed;

					if (GRateIndexed4Guar != -1)
						if (TheBOY.I4R < Math.Max(0, GI4H[i]) * GRateIndexed4Guar / 100)
							TheBOY.I4R = Math.Max(0, GI4H[i]) * GRateIndexed4Guar / 100;

					if (GRateIndexed4Zero && pif > Period)
						TheBOY.I4R = 0;
				}

			 // Get the value of post-contract interest rates for each year ahead.

				TheBOY.I4GP = TheBOY.I4GP * (decimal)(1 + TheBOY.I4R * 0.01M);
				TheBOY.I4GM = ((decimal)Math.Pow((double)TheBOY.I4GP, 1.0 / pif) - 1) * 100;




				// Record interest rates.

				TheBOY._DR = TheBOY.DR;
				// In this pass the underscored copies equal the current rates, so both stored sets
				// hold identical values.
				TheBOY._I0R = TheBOY.I0R;     TheBOY._I0GP = TheBOY.I0GP;     TheBOY._I0GM = TheBOY.I0GM;
				TheBOY._I1R = TheBOY.I1R;     TheBOY._I1GP = TheBOY.I1GP;     TheBOY._I1GM = TheBOY.I1GM;
				TheBOY._I2R = TheBOY.I2R;     TheBOY._I2GP = TheBOY.I2GP;     TheBOY._I2GM = TheBOY.I2GM;
				TheBOY._I3R = TheBOY.I3R;     TheBOY._I3GP = TheBOY.I3GP;     TheBOY._I3GM = TheBOY.I3GM;
				TheBOY._I4R = TheBOY.I4R;     TheBOY._I4GP = TheBOY.I4GP;     TheBOY._I4GM = TheBOY.I4GM;

				// Save the BOY data.

				if (TheIllGui == "Illustrated")
				{
					// The main loop reads DR, the R rates, the GP products and the GM means back
					// from these per-age arrays rather than recomputing them, so this loop must
					// finish first.
					IDR[i] = TheBOY.DR;                                             _IDR[i]   = TheBOY._DR;
					II0R[i] = TheBOY.I0R;               II0GP[i] = TheBOY.I0GP;     II0GM[i] = TheBOY.I0GM;   _II0R[i] = TheBOY._I0R;  _II0GP[i] = TheBOY._I0GP;  _II0GM[i] = TheBOY._I0GM;
					II1R[i] = TheBOY.I1R;               II1GP[i] = TheBOY.I1GP;     II1GM[i] = TheBOY.I1GM;   _II1R[i] = TheBOY._I1R;  _II1GP[i] = TheBOY._I1GP;  _II1GM[i] = TheBOY._I1GM;
					II2R[i] = TheBOY.I2R;               II2GP[i] = TheBOY.I2GP;     II2GM[i] = TheBOY.I2GM;   _II2R[i] = TheBOY._I2R;  _II2GP[i] = TheBOY._I2GP;  _II2GM[i] = TheBOY._I2GM;
					II3R[i] = TheBOY.I3R;               II3GP[i] = TheBOY.I3GP;     II3GM[i] = TheBOY.I3GM;   _II3R[i] = TheBOY._I3R;  _II3GP[i] = TheBOY._I3GP;  _II3GM[i] = TheBOY._I3GM;
					II4R[i] = TheBOY.I4R;               II4GP[i] = TheBOY.I4GP;     II4GM[i] = TheBOY.I4GM;   _II4R[i] = TheBOY._I4R;	 _II4GP[i] = TheBOY._I4GP;  _II4GM[i] = TheBOY._I4GM;
				}
				else
				{
					// The guaranteed basis saves into the G-prefixed rate arrays, which the main
					// loop reads back for that basis.
					GDR[i] = TheBOY.DR;                                             _GDR[i]   = TheBOY._DR;
					GI0R[i] = TheBOY.I0R;              GI0GP[i] = TheBOY.I0GP;      GI0GM[i] = TheBOY.I0GM;   _GI0R[i] = TheBOY._I0R;  _GI0GP[i] = TheBOY._I0GP;  _GI0GM[i] = TheBOY._I0GM;
					GI1R[i] = TheBOY.I1R;              GI1GP[i] = TheBOY.I1GP;      GI1GM[i] = TheBOY.I1GM;   _GI1R[i] = TheBOY._I1R;  _GI1GP[i] = TheBOY._I1GP;  _GI1GM[i] = TheBOY._I1GM;
					GI2R[i] = TheBOY.I2R;              GI2GP[i] = TheBOY.I2GP;      GI2GM[i] = TheBOY.I2GM;   _GI2R[i] = TheBOY._I2R;  _GI2GP[i] = TheBOY._I2GP;  _GI2GM[i] = TheBOY._I2GM;
					GI3R[i] = TheBOY.I3R;              GI3GP[i] = TheBOY.I3GP;      GI3GM[i] = TheBOY.I3GM;   _GI3R[i] = TheBOY._I3R;  _GI3GP[i] = TheBOY._I3GP;  _GI3GM[i] = TheBOY._I3GM;
					GI4R[i] = TheBOY.I4R;              GI4GP[i] = TheBOY.I4GP;      GI4GM[i] = TheBOY.I4GM;   _GI4R[i] = TheBOY._I4R;	_GI4GP[i] = TheBOY._I4GP;  _GI4GM[i] = TheBOY._I4GM;
				}
				
				// Add the rest of the escalation to the cumulative increase.

				if (pif <= Period)
				{
					// A year's step-up is added after that year's rate was saved, so it first
					// shows in year pif + 1. Example: GEscDeclared {0.25, 0.25} gives base, base +
					// 0.25, then base + 0.5 for the rest of the cycle. A schedule shorter than pif
					// contributes 0, so schedules need no padding.
					DecEscal  += pif <= GEscDeclared.Length ? GEscDeclared[pif - 1] : 0;
					Ind0Escal += pif <= GEscIndexed0Cap.Length ? GEscIndexed0Cap[pif - 1] : 0;
					Ind1Escal += pif <= GEscIndexed1Cap.Length ? GEscIndexed1Cap[pif - 1] : 0;	
					Ind2Escal += pif <= GEscIndexed2Cap.Length ? GEscIndexed2Cap[pif - 1] : 0;	
					Ind3Escal += pif <= GEscIndexed3Cap.Length ? GEscIndexed3Cap[pif - 1] : 0;	
					Ind4Escal += pif <= GEscIndexed4Cap.Length ? GEscIndexed4Cap[pif - 1] : 0;	
					
					DecInter  += pif <= IEscDeclared.Length ? IEscDeclared[pif - 1] : 0;	
					Ind0Inter += pif <= IEscIndexed0Cap.Length ? IEscIndexed0Cap[pif - 1] : 0;
					Ind1Inter += pif <= IEscIndexed1Cap.Length ? IEscIndexed1Cap[pif - 1] : 0;
					Ind2Inter += pif <= IEscIndexed2Cap.Length ? IEscIndexed2Cap[pif - 1] : 0;
					Ind3Inter += pif <= IEscIndexed3Cap.Length ? IEscIndexed3Cap[pif - 1] : 0;
					Ind4Inter += pif <= IEscIndexed4Cap.Length ? IEscIndexed4Cap[pif - 1] : 0;
				}
			}




			// Now calculate the BOY backdating...


			decimal TmpNet = 0;
			decimal TmpBns = 0;
			decimal TmpFac = 0;
			decimal ASLoad;


			// The backdating seeds work like this: TD is the premium, TP adds PremBonusRate
			// percent, and TAV applies NetIn, each then split by the allocation percentages.
			// Example: Premium 100000, PremBonusRate 5, NetIn 1 give TP and TAV of 105000, and a
			// 60 percent declared share gives DAV 63000.
			TmpNet  = NetIn;
			TmpBns  = 1.0M + PremBonusRate * 0.01M;
			TmpFac  = 1.0M;

			TheBOY.TD  = Premium  * TmpFac;

			TheBOY.DD  = TheBOY.TD * dPercDeclared * 0.01M;
			TheBOY.I0D = TheBOY.TD * dPercIndexed0 * 0.01M;
			TheBOY.I1D = TheBOY.TD * dPercIndexed1 * 0.01M;
			TheBOY.I2D = TheBOY.TD * dPercIndexed2 * 0.01M;
			TheBOY.I3D = TheBOY.TD * dPercIndexed3 * 0.01M;
			TheBOY.I4D = TheBOY.TD * dPercIndexed4 * 0.01M;

			TheBOY.TP = TheBOY.TD * TmpBns;

			TheBOY.DP  = TheBOY.TP * dPercDeclared * 0.01M;
			TheBOY.I0P = TheBOY.TP * dPercIndexed0 * 0.01M;
			TheBOY.I1P = TheBOY.TP * dPercIndexed1 * 0.01M;
		 	TheBOY.I2P = TheBOY.TP * dPercIndexed2 * 0.01M;
		 	TheBOY.I3P = TheBOY.TP * dPercIndexed3 * 0.01M;
		 	TheBOY.I4P = TheBOY.TP * dPercIndexed4 * 0.01M;

			TheBOY.TAV  = TheBOY.TP * TmpNet;

			TheBOY.DAV  = TheBOY.TAV * dPercDeclared * 0.01M;
			TheBOY.I0AV = TheBOY.TAV * dPercIndexed0 * 0.01M;
			TheBOY.I1AV = TheBOY.TAV * dPercIndexed1 * 0.01M;
			TheBOY.I2AV = TheBOY.TAV * dPercIndexed2 * 0.01M;
			TheBOY.I3AV = TheBOY.TAV * dPercIndexed3 * 0.01M;
			TheBOY.I4AV = TheBOY.TAV * dPercIndexed4 * 0.01M;


			// TmpMinVal keeps the starting total for the whole run; the rollup caps on RBBA and on
			// mLIBRAmt are measured against it.
			decimal TmpTotal = TheBOY.TAV;
			decimal TmpMinVal = TheBOY.TAV;
			decimal TmpSec   = 0;
			decimal TmpYear  = 0;
			decimal TmpFAV   = 0;
			decimal TmpPreS  = 0;


			// Under IncomeMode 1 a yearly charge is the fixed TmpSec plus TmpYear percent of a
			// base. The guaranteed basis takes the g_cost values only when g_cost_active is set;
			// outside IncomeMode 1 both stay 0, so no charge arises from them.
			ASLoad = 0;
			if (IncomeMode == 1)
			{
				TmpSec  = MyItem.i_cost_fee;
				TmpYear = MyItem.i_cost_rate;

				if (TheIllGui == "Guaranteed" && MyItem.g_cost_active)
				{
					TmpSec  = MyItem.g_cost_fee;
					TmpYear = MyItem.g_cost_rate;
				}
			}


			// This rider state lives across all years: mRePosit gates the roll-up step, mliwups
			// counts years that had a withdrawal, and the mLIBR values track the rider
			// death-benefit amounts.
			bool mRePosit = false;
			int mliwups = 0;
			decimal mLIBRPer = 0;
			decimal mLIBRAmt = 0;
			decimal mLIBRLim = 0;
			decimal mReqMin = 0;
			string mReqRider = string.Empty;
			decimal mReqMinAge = 0;


		  // Rollup figures - TmpTotal is Min Val

			decimal mRollBasis = 0;
			decimal mRollAmt =0;

			if (IncomeMode == 1)
			{
				// The first LIBROption entry is the rider key passed to every GetRiderRate call
				// below.
				mReqRider = (string)LIBROption[0];

				// A base rider starts its benefit base at the starting total; if it also has a
				// death benefit and vest_per is 0, both death values start there too.
				if (MyItem.has_base)
				{
					mRollBasis = TmpTotal;
					TheBOY.RBBA = mRollBasis;

					if (MyItem.has_db && MyItem.vest_per == 0)
					{
						TheBOY.RDB0 = TmpTotal;
						TheBOY.RDB1 = TmpTotal;
					}
				}

				// For a roll-up rider, the yearly roll amount is the basis times roll_rate
				// percent. For example, 100000 at 7 gives 7000, which the main loop adds to RBBA
				// under its own conditions.
				if (MyItem.has_rollup)
				{
					mRollBasis = TmpTotal;
					TheBOY.RBBA = mRollBasis;

					mRollAmt = mRollBasis * MyItem.roll_rate * 0.01M;

					// When LIBRNow is set, the rider payment starts at issue: the year-1 rate from
					// GetRiderRate times RBBA becomes AB, is taken out of TAV (floored at 0),
					// split across the buckets, and added into TB.
					if (LIBRNow)
					{
						mReqMinAge = GetRiderRate(mReqRider, AgeStart, LIBRSpouseAge, 1);

						mReqMin = mReqMinAge * 0.01M * TheBOY.RBBA;
						TheBOY.AB = mReqMin;
						TheBOY.TAV = Math.Max(0, TheBOY.TAV - TheBOY.AB);

						SplitWithdrawal(TheBOY, ref TheBOY.AB, ref TheBOY.DB, ref TheBOY.I0B,
							ref TheBOY.I1B, ref TheBOY.I2B, ref TheBOY.I3B, ref TheBOY.I4B, false);
		
						TheBOY.TB += TheBOY.AB;
					}

					if (MyItem.has_db)
					{
						TheBOY.RDB0 = TmpTotal;
					}
				}
			}


		  // Minimum Value, assume no withdrawal.

			TmpBns = 1.0M;
			// The MAV and QAV seeds use MPerc percent of TD with NetIn and no bonus; MPerc 87.5 on
			// 100000 gives 87500. MAV later loses withdrawals and AB, while QAV never does.
			TmpFac = MPerc * 0.01M;

			TheBOY.MAV = TheBOY.TD * TmpFac * TmpBns * TmpNet;
			TheBOY.QAV = TheBOY.TD * TmpFac * TmpBns * TmpNet;

		

			decimal TmpDiv = 0;
	
			// The minimum-value rate is MRate for every year of the projection.
			decimal TmpMinRate = MRate;
	
			decimal TmpIIRate = 0;
			decimal TmpGARate;


			// With a free-amount rider, the free rate starts at 0 and builds up year by year in
			// the main loop instead of starting at FreeRate.
			decimal TmpFreeRate = FreeRate;
			if (IncomeMode == 1 && MyItem.has_free)
				TmpFreeRate = 0;


			for (i=AgeStart; i<AgeExpire; i++)
			{
				// py counts completed years (0 in the first year) and pif counts the current year
				// (1 in the first year); the start-of-year MVA factor uses py and the end-of-year
				// factor uses pif.
				int py  = i - AgeStart;
				int pif = i - AgeStart + 1;


			  // Special bonus.

				if (AnnBonusRate > 0 && pif == AnnBonusYear)
				{
					if (TheIllGui == "Illustrated")
					{
						BOP_IDAV  = TheBOY.DAV * (decimal)Math.Pow(1 + (double)IRateDeclared * 0.01, 1.0 / 365.0);
						BOP_II0AV = TheBOY.I0AV;
						BOP_II1AV = TheBOY.I1AV;
						BOP_II2AV = TheBOY.I2AV;
						BOP_II3AV = TheBOY.I3AV;
						BOP_II4AV = TheBOY.I4AV;

						BOP_ITAV  = BOP_IDAV + BOP_II0AV + BOP_II1AV + BOP_II2AV + BOP_II3AV + BOP_II4AV;
						BOP_ITRV  = BOP_ITAV * (1 + AnnBonusRate * 0.01M);

						// For the three listed ProdIndex codes, the minimum is the larger of MAV
						// grown one day at MR and a maturity value. That value is the total grown
						// at MR for TheMaturity.Years less one day, charged at Charge above Free,
						// then discounted at MR plus one percent. Other codes grow MAV plus MPerc
						// percent of MP[i] one year at MR.
						switch (ProdIndex)
						{
							case "EIA07":
							case "EIA10":
							case "EIA12":
								BOP_IMSV  = Math.Max(TheBOY.MAV * (decimal)Math.Pow(1 + (double)TheBOY.MR * 0.01, (1.0 / 365.0)),
									((BOP_ITAV * (decimal)Math.Pow(1 + (double)TheBOY.MR * 0.01, ((double)Math.Max(0, TheMaturity.Years) * 365 - 1) / 365) - TheMaturity.Free) 
									* (1 - TheMaturity.Charge) + TheMaturity.Free) / (decimal)Math.Pow(1 + (double)TheBOY.MR * 0.01 + 0.01, ((double)Math.Max(TheMaturity.Years, 0) * 365 - 1) / 365));
								break;
							default:
								BOP_IMSV  = (TheBOY.MAV + MP[i] * MPerc * 0.01M) * (1 + TheBOY.MR * 0.01M);
								break;
						}

						// The surrender value is the larger of the minimum and the total less
						// SC[i] percent of (total minus a tenth of TheBOY.TAV). Example: SC 8 with
						// both totals at 100000 gives 100000 - 0.08 * 90000 = 92800. The death
						// value is the larger of total and surrender.
						BOP_ITSV  = Math.Max(BOP_IMSV, BOP_ITAV - SC[i] * 0.01M * (BOP_ITAV - TheBOY.TAV * 0.1M));
						BOP_ITDB  = Math.Max(BOP_ITAV, BOP_ITSV);
					}
					else
					{
						BOP_GDAV  = TheBOY.DAV * (decimal)Math.Pow(1 + (double)IRateDeclared * 0.01, 1.0 / 365.0);
						BOP_GI0AV = TheBOY.I0AV;
						BOP_GI1AV = TheBOY.I1AV;
						BOP_GI2AV = TheBOY.I2AV;
						BOP_GI3AV = TheBOY.I3AV;
						BOP_GI4AV = TheBOY.I4AV;

						BOP_GTAV  = BOP_GDAV + BOP_GI0AV + BOP_GI1AV + BOP_GI2AV + BOP_GI3AV + BOP_GI4AV;
						BOP_GTRV  = BOP_GTAV * (1 + AnnBonusRate * 0.01M);

						switch (ProdIndex)
						{
							case "EIA07":
							case "EIA10":
							case "EIA12":
								BOP_GMSV  = Math.Max(TheBOY.MAV * (decimal)Math.Pow(1 + (double)TheBOY.MR * 0.01, (1.0 / 365.0)),
									((BOP_GTAV * (decimal)Math.Pow(1 + (double)TheBOY.MR * 0.01, ((double)Math.Max(0, TheMaturity.Years) * 365 - 1) / 365) - TheMaturity.Free) 
									* (1 - TheMaturity.Charge) + TheMaturity.Free) / (decimal)Math.Pow(1 + (double)TheBOY.MR * 0.01 + 0.01, ((double)Math.Max(TheMaturity.Years, 0) * 365 - 1) / 365));
								break;
							default:
								BOP_GMSV  = (TheBOY.MAV + MP[i] * MPerc * 0.01M) * (1 + TheBOY.MR * 0.01M);
								break;
						}

						BOP_GTSV  = Math.Max(BOP_GMSV, BOP_GTAV - SC[i] * 0.01M * (BOP_GTAV - TheBOY.TAV * 0.1M));
						BOP_GTDB  = Math.Max(BOP_GTAV, BOP_GTSV);

					}
				}

				// Every per-year amount and bucket flow is zeroed, so the += additions below
				// collect this year's figures only, while the running totals and bucket values
				// carry on.
				TheBOY.AD  = 0;
				TheBOY.AP  = 0;
				TheBOY.AW  = 0;
				TheBOY.AI  = 0;
				TheBOY.AR  = 0;
				TheBOY.AB  = 0;
				TheBOY.AC  = 0;
				TheBOY.AF  = 0;


				TheBOY.DR  = 0;
				TheBOY.DD  = 0;
				TheBOY.DP  = 0;
				TheBOY.DW  = 0;
				TheBOY.DI  = 0;
				TheBOY.DB  = 0;
				TheBOY.DC  = 0;

				TheBOY.I0R  = 0;
				TheBOY.I0GP = 0;
				TheBOY.I0GM = 0;
				TheBOY.I0D  = 0;
				TheBOY.I0P  = 0;
				TheBOY.I0W  = 0;
				TheBOY.I0I  = 0;
				TheBOY.I0B  = 0;
				TheBOY.I0C  = 0;

				TheBOY.I1R  = 0;
				TheBOY.I1GP = 0;
				TheBOY.I1GM = 0;
				TheBOY.I1D  = 0;
				TheBOY.I1P  = 0;
				TheBOY.I1W  = 0;
				TheBOY.I1I  = 0;
				TheBOY.I1B  = 0;
				TheBOY.I1C  = 0;

				TheBOY.I2R  = 0;
				TheBOY.I2GP = 0;
				TheBOY.I2GM = 0;
				TheBOY.I2D  = 0;
				TheBOY.I2P  = 0;
				TheBOY.I2W  = 0;
				TheBOY.I2I  = 0;
				TheBOY.I2B  = 0;
				TheBOY.I2C  = 0;

				TheBOY.I3R  = 0;
				TheBOY.I3GP = 0;
				TheBOY.I3GM = 0;
				TheBOY.I3D  = 0;
				TheBOY.I3P  = 0;
				TheBOY.I3W  = 0;
				TheBOY.I3I  = 0;
				TheBOY.I3B  = 0;
				TheBOY.I3C  = 0;

				TheBOY.I4R  = 0;
				TheBOY.I4GP = 0;
				TheBOY.I4GM = 0;
				TheBOY.I4D  = 0;
				TheBOY.I4P  = 0;
				TheBOY.I4W  = 0;
				TheBOY.I4I  = 0;
				TheBOY.I4B  = 0;
				TheBOY.I4C  = 0;


				// Runs after the zeroing and before the underscored fields such as _TAV, _MAV,
				// _RBBA and _TP are read below.
				TheBOY.BOY();

				if (i==AgeStart)
				{
					// In the first year the backdated TD and TP are dropped; the premium re-enters
					// through each bucket's i == AgeStart branch, so it is not counted twice in
					// the totals.
					TheBOY.TD = 0;
					TheBOY.TP = 0;
				}


				// The premium bonus percent applies in the first PremBonusYears years. TmpDiv
				// applies from AnnBonusYear onward, and in every year when AnnBonusYear is 1 or
				// less.
				decimal TmpBonRate = 0;
				if (pif <= PremBonusYears)
					TmpBonRate = PremBonusRate;

				TmpDiv = 0;
				if (pif >= AnnBonusYear)
					TmpDiv = AnnBonusRate;
			

				// ModalTransStart must return at least 12 entries for MP[i]. The first entry feeds
				// the start-of-year test values, and the first 12 summed give FirstPremium. For
				// this ProdCompany with ModePrem 3, the first entry is zeroed in the first year,
				// which lowers both.
				decimal[] MTrans = ModalTransStart(ModePrem, MP[i]);
	
				if (ProdCompany == "SYTEREL" && ModePrem == 3 && i==AgeStart)
					MTrans[0]  = 0;

				decimal FirstPremium = 0;
				for (j=0; j<12; j++)
					FirstPremium += MTrans[j];


				// The test values are the starting values plus the first entry after NetIn; the
				// bonus on that entry is added to TestTAV and TestRBBA but not to TestMAV.
				decimal TmpDip = MTrans[0] * NetIn;
				decimal TmpBon = MTrans[0] * TmpBonRate * 0.01M * NetIn;

				decimal TestTAV = TheBOY._TAV + TmpDip + TmpBon;
				decimal TestMAV = TheBOY._MAV + TmpDip;
				decimal TestRBBA  = TheBOY._RBBA  + TmpDip + TmpBon;


				if (IncomeMode == 1 && MyItem.has_free)
				{
					// While in the surrender years the free rate grows by FreeRate, capped at
					// free_with, and it is 0 after them. Example: FreeRate 10 and free_with 25
					// give 10, 20, 25, 25. Withdrawals lower it again further down.
					if (pif<=SurrYears)
						TmpFreeRate = Math.Min(TmpFreeRate + FreeRate, MyItem.free_with);
					else
						TmpFreeRate = 0;
				}


				// The start-of-year free amount is a percentage of TestTAV from FreeYear when
				// FreeMode is 1; otherwise _AF is not reassigned here. FreeTotal 0 keeps only this
				// year's amount; any other value accumulates it.
				if (pif >= FreeYear && FreeMode == 1)
					TheBOY._AF = TestTAV * TmpFreeRate * 0.01M;

				if (FreeTotal == 0)
					TheBOY._TF = TheBOY._AF;
				else	
					TheBOY._TF += TheBOY._AF;


				if (pif > SurrYears)
					TheBOY._TFWA = 0;
				else
					TheBOY._TFWA = TheBOY._TF;


				// Example of the start-of-year factor: MVA_A 0.03, MVA_B 0.04 and five years left
				// give (1.03 / 1.0425)^5 - 1 ≈ -0.0585, applied to _TAV less FreeRate percent.
				// Once py reaches Period the factor stays 0.
				TheBOY._TMVA = 0;
				if (IsMVA && (TheIllGui == "Illustrated"))
				{
					decimal MV = 0;
					if (py < Period) 
						MV = (decimal)(Math.Pow((double)((MVA_A + 1) / (MVA_B + 1.0025M)), (double)(Period - py)) - 1.0);
					TheBOY._TMVA = MV * TheBOY._TAV * (1 - FreeRate  * 0.01M);
				}


				TheBOY._TSC = 0;
				// SurrMode 0 charges SC[i] percent of the whole test total, and SurrMode 1 charges
				// only the part above the accumulated free amount; any other mode leaves no
				// charge.
				switch (SurrMode)
				{
					case 0:
						TheBOY._TSC = SC[i] * 0.01M * (TestTAV);
						break;
					case 1:
						TheBOY._TSC = SC[i] * 0.01M * (Math.Max(0, TestTAV - TheBOY._TF));
						break;
				}

				TheBOY._TSV = Math.Max(0, TestTAV - TheBOY._TSC);

				TheBOY._MSV = 0;
				// CalculateMSV gets the start-of-year test total, charge and minimum value
				// together with _MR, and its result is used both as the minimum and as GMSV.
				TheBOY._MSV = CalculateMSV(i, pif, TheMaturity, TestTAV, 
						TheBOY._TSC, TheBOY._MR, TestMAV);

				TheBOY._ROP = 0;
				// With Principal 1, the floor is premiums less withdrawals, AB totals and charges,
				// floored at 0, and the surrender value is raised to it.
				if (Principal == 1)
					TheBOY._ROP = Math.Max(0, TheBOY._TP - TheBOY._TW - TheBOY._TB - TheBOY._TC);

				if (TheBOY._TSV < TheBOY._ROP)
					TheBOY._TSV = TheBOY._ROP;

				TheBOY._GMSV = TheBOY._MSV;

				TheBOY._TSV0 = 0;
				TheBOY._TSV1 = 0;		
		
				// NonMVA copies the surrender value into both variants; the IsMVA branch
				// overwrites them, and with neither flag set both stay 0.
				if (NonMVA)
				{
					TheBOY._TSV0 = TheBOY._TSV;
					TheBOY._TSV1 = TheBOY._TSV;		
				}

		
				if (IsMVA)
				{			
					if (TheIllGui == "Illustrated")
					{
						// Only the part above AF bears the SC[i] percent charge. TmpIIRate is
						// reused here as an amount: the total discounted by (1 + m) / (1 + m +
						// 0.01) per year for the larger of 70 - (i + 1) and 10 - pif years.
						// Example: MRate 1, i 60, pif 1 gives 9 years and ≈ 0.9152 of _TAV.
						TheBOY._TSV0 = (TheBOY._TAV - TheBOY._AF) * (1 - SC[i] * 0.01M) + TheBOY._AF;

						TmpIIRate = TheBOY._TAV * (decimal)(Math.Pow(((double)TmpMinRate * 0.01 + 1) / ((double)TmpMinRate * 0.01 + 1.01), Math.Max(0, Math.Max(70 - (i + 1), 10 - pif))));
						TmpGARate = TheBOY._MSV;

						TheBOY._TSV1 = pif <= SurrYears ? Math.Max(TheBOY._TSV, Math.Max(TmpIIRate, TmpGARate)) : TheBOY._TSV;
					}
					else
					{
						// On the guaranteed basis with MVA, the second variant is the minimum
						// surrender value during the first Period years, and the plain surrender
						// value after them.
						TheBOY._TSV0 = TheBOY._TSV;
						TheBOY._TSV1 = TheBOY._TSV;
						if (pif <= Period)
							TheBOY._TSV1 = TheBOY._MSV;
					}
				}


				// The bonus value adds TmpDiv percent to the total, and the death value is the
				// largest of total, surrender and minimum surrender.
				TheBOY._TRV = TheBOY._TAV * (1 + TmpDiv * 0.01M);

				TheBOY._TDB = Math.Max(TheBOY._TAV, Math.Max(TheBOY._TSV, TheBOY._GMSV));




				// Allocate declared earnings to each fund type (for end of year)...

				TmpNet = NetIn;
				// The declared bucket uses NetIn, this year's premium-bonus factor and its
				// allocation share; each strategy below resets these three values for itself.
				TmpBns = 1 + TmpBonRate * 0.01M;
				TmpFac = dPercDeclared * 0.01M;


				TheDebug.AppendText("      Declared Strategy  ");
				TheDebug.AppendText(", net =");
				TheDebug.AppendNumber(8, TmpNet, 4);
				TheDebug.AppendText(", bonus =");
				TheDebug.AppendNumber(8, TmpBns, 4);
				TheDebug.AppendText(", factor =");
				TheDebug.AppendNumber(8, TmpFac, 4);
				TheDebug.EndOfLine();

				// These are the rates saved by the first loop for this age and basis.
				if (TheIllGui == "Illustrated")
					TheBOY.DR = IDR[i];
				else
					TheBOY.DR = GDR[i];

				// In the first year the declared share of Premium is added to DD, and DP receives
				// it with the bonus factor before Accumulate is given both by reference.
				if (i == AgeStart)
				{
					TheBOY.DD += Premium * TmpFac;
					TheBOY.DP += TheBOY.DD * TmpBns;
				}

				// Accumulate updates DAV and the DD, DP and DI references for year pif at rate DR;
				// how and when amounts are credited is decided inside it.
				Accumulate(pif, i, TheBOY.DR, ref TheBOY.DAV, TmpNet, TmpBns, TmpFac, ref TheBOY.DD, ref TheBOY.DP, ref TheBOY.DI);

				// For this ProdCompany, one day's growth at DR is taken back out of DAV and out of
				// interest, and D364 keeps the reduced interest; it is added back after the
				// withdrawals and charges. Example: DR 3 gives a daily rate ≈ 0.000081, so 100000
				// loses about 8.10.
				if (ProdCompany == "DRASALIX")
				{
					TmpIIRate = (decimal)(Math.Pow((double)TheBOY.DR * 0.01 + 1, 1.0 / 365.0) - 1.0);
					ASLoad = TheBOY.DAV * (1 - 1 / ( 1 + TmpIIRate));
					TheBOY.DAV -= ASLoad;
					TheBOY.DI  -= ASLoad;
					TheBOY.D364 = TheBOY.DI;
				}


				// Get the Total Value for the end of this year (Declared)...

				TheBOY.TAV = TheBOY.DAV + TheBOY.I0AV + TheBOY.I1AV + TheBOY.I2AV + TheBOY.I3AV + TheBOY.I4AV;


				// Calculate free amounts...

				if (pif >= FreeYear)
				{
					// The free amount is measured on the starting total plus FirstPremium, and TF
					// is this year's amount or a running sum according to FreeTotal.
					if (FreeMode == 1)
						TheBOY.AF = (TheBOY._TAV + FirstPremium) * TmpFreeRate * 0.01M;
				}

				if (FreeTotal == 0)
					TheBOY.TF = TheBOY.AF;
				else	
					TheBOY.TF += TheBOY.AF;


				// Calculate withdrawal amount...

				TheBOY.AW = MW[i];

				// The scheduled amount MW[i] is used as is for AMOUNT. For FREE and RMD, a nonzero
				// MW[i] only switches the withdrawal on, and the amount comes from AF or from _TAV
				// divided by RMD[i]; a zero divisor gives 0, and an unknown WithType gives no
				// withdrawal.
				switch (WithType)
				{
					case "AMOUNT":
						break;
					case "FREE":
						if (TheBOY.AW != 0)
							TheBOY.AW = TheBOY.AF;
						break;
					case "RMD":
						if (TheBOY.AW != 0)
							TheBOY.AW = RMD[i]==0 ? 0 : TheBOY._TAV / RMD[i];
						break;
					default:
						TheBOY.AW = 0;
						break;
				}


				// The indexed values in TAV here are still last year's, because their Accumulate
				// calls come later. A withdrawal that would leave less than MinBalance takes the
				// whole total: TAV 10000, MinBalance 2000 and AW 9000 give AW 10000.
				if (TheBOY.AW > 0 && TheBOY.AW > TheBOY.TAV - MinBalance)
					TheBOY.AW = TheBOY.TAV;


				// TmpTotal becomes the part of the withdrawal not treated as excess; by default it
				// is the free amount.
				TmpTotal = TheBOY.TF;

				TmpFAV = 0;
				if (IncomeMode == 1 && MyItem.has_pw)
				{
					mRePosit = false;
					// The withdrawal is in allowance only while the age is at most pw_max_age and
					// fewer than pw_max_num years have had a withdrawal. Type 0 allows TF; other
					// types allow the larger of TF and _TAV over RMD[i]; outside the allowance
					// nothing is allowed.
					if (i <= MyItem.pw_max_age && mliwups < MyItem.pw_max_num)
						mRePosit = true;

					if (mRePosit)
					{
						if (Type == 0)
							TmpTotal = TheBOY.TF;
						else
							TmpTotal = Math.Max(RMD[i]==0 ? 0 : TheBOY._TAV / RMD[i], TheBOY.TF);
					}
					else
					{
						TmpTotal = 0;
					}
				}


				// Example: AW 12000 with 10000 allowed gives an excess of 2000.
				if (TheBOY.AW > 0) 
				{
					TmpFAV = Math.Max(0, TheBOY.AW - TmpTotal);
				}


				if (IncomeMode == 1)
				{
					if (MyItem.has_base)
					{
						// The base rider's charge is TmpSec plus TmpYear percent of RBBA. Only the
						// excess reduces RBBA, in proportion, rounded to 4 places: TAV 100000, AW
						// 12000 and excess 2000 give 1 - 2000 / 90000 = 0.9778.
						TmpTotal = TmpSec + TmpYear * 0.01M * TheBOY.RBBA;
						TheBOY.AC = TmpTotal;

						if (TheBOY.AW > 0)
							TheBOY.RBBA = TheBOY.RBBA * Round(1 - TmpFAV / (TmpFAV + (TheBOY.TAV - TheBOY.AW)), 4);
					}


					if (MyItem.has_rollup)
					{
						// Premiums add to RBBA after NetIn (with the bonus factor, except for this
						// ProdCompany with ModePrem 3), and during roll_term they also raise the
						// yearly roll amount.
						if (FirstPremium > 0)
						{
							if (ProdCompany == "SYTEREL" && ModePrem == 3)
								TheBOY.RBBA += FirstPremium * NetIn;
							else
								TheBOY.RBBA += FirstPremium * TmpBns * NetIn;

							if (pif <= MyItem.roll_term)
							{
								if (ProdCompany == "SYTEREL" && ModePrem == 3)
								{
									// For this ProdCompany's first year, the roll amount is
									// recomputed from TestRBBA plus 5.5 times MP[i], and later
									// years add their premiums at roll_rate.
									if (i == AgeStart)
										mRollAmt = (TestRBBA + 5.5M * MP[i]) * MyItem.roll_rate * 0.01M;
									else
										mRollAmt += FirstPremium * NetIn * MyItem.roll_rate * 0.01M;
								}
								else
									mRollAmt += FirstPremium * TmpBns * NetIn * MyItem.roll_rate * 0.01M;
							}
						}


						// Both ProdCompany branches cut RBBA by AW / (TAV - mReqMin): 5000 out of
						// 100000 with mReqMin 0 keeps 0.95. This branch cuts before the charge is
						// worked out, and the later branch cuts after, so the two charge different
						// bases.
						if (ProdCompany == "DRASALIX" && TheBOY.AW > 0)
						{
							TheBOY.RBBA *= 1 - TheBOY.AW / (TheBOY.TAV - mReqMin);
							if (TheBOY.AW > TheBOY.AF)
								mRePosit = true;
						}


						TmpTotal = TmpSec + TmpYear * 0.01M * TheBOY.RBBA;


						if (ProdCompany == "SYTEREL" && TheBOY.AW > 0)
						{
							TheBOY.RBBA *= 1 - TheBOY.AW / (TheBOY.TAV - mReqMin);
							mRePosit = true;
						}


						// With a deferred start, the rider rate is looked up in LIBRYear. Until
						// then mReqMinAge is 0, so AB is 0 unless LIBRNow set it at issue, and
						// from then on AB follows RBBA each year.
						if (pif == LIBRYear && !LIBRNow)
							mReqMinAge = GetRiderRate(mReqRider,AgeStart,LIBRSpouseAge,LIBRYear);

						mReqMin = mReqMinAge * 0.01M * TheBOY.RBBA;
						TheBOY.AC = TmpTotal;
						TheBOY.AB = mReqMin;
					}
				}

			

				// Withdrawals...

				TheBOY.TAV = Math.Max(0, TheBOY.TAV - TheBOY.AB);
				// Amounts leave in a fixed order, rider payment AB first, then withdrawal AW, then
				// charge AC, and each step floors TAV at 0 before SplitWithdrawal spreads the
				// amount across the buckets.
				SplitWithdrawal(TheBOY, ref TheBOY.AB, ref TheBOY.DB, ref TheBOY.I0B,
					ref TheBOY.I1B, ref TheBOY.I2B, ref TheBOY.I3B, ref TheBOY.I4B, false);

				TheBOY.TAV = Math.Max(0, TheBOY.TAV - TheBOY.AW);
				SplitWithdrawal(TheBOY, ref TheBOY.AW, ref TheBOY.DW, ref TheBOY.I0W,
					ref TheBOY.I1W, ref TheBOY.I2W, ref TheBOY.I3W, ref TheBOY.I4W, true);


				// Counts years with a withdrawal, which the pw_max_num limit reads the following
				// year.
				if (TheBOY.AW > 0)
					mliwups++;



				// TmpTAV is the total after AB and AW but before the charge; the free-rider charge
				// and the roll-up basis cut are measured on it.
				decimal TmpTAV = TheBOY.TAV;

				if (IncomeMode == 1 && MyItem.has_free)
				{
					if (pif <= SurrYears)
					{
						// A withdrawal lowers the free rate by its percentage of _TAV, so 5000 out
						// of 100000 takes 5 points, floored at 0. The free-rider charge on TmpTAV
						// then replaces any AC set by the base or roll-up branches, and it is 0
						// after the surrender years.
						if (TheBOY.AW > 0)
							TmpFreeRate = Math.Max(0, TmpFreeRate - TheBOY.AW / TheBOY._TAV * 100);
				
						ASLoad = TmpSec + TmpYear * 0.01M * TmpTAV;
					}
					else
						ASLoad = 0;
					TheBOY.AC = ASLoad;
				}



				// The charge comes out last, after AB and AW.
				TheBOY.TAV = Math.Max(0, TheBOY.TAV - TheBOY.AC);
				SplitWithdrawal(TheBOY, ref TheBOY.AC, ref TheBOY.DC, ref TheBOY.I0C,
					ref TheBOY.I1C, ref TheBOY.I2C, ref TheBOY.I3C, ref TheBOY.I4C, true);


				// This puts back the day of growth removed earlier, now at the daily rate on the
				// reduced DAV, so the removal and return differ when money left in between.
				if (ProdCompany == "DRASALIX")
				{
					ASLoad = TheBOY.DAV * TmpIIRate;
					TheBOY.DAV += ASLoad;
					TheBOY.DI  += ASLoad;
				}


				// Charges build RDBR before LIBRYear, and from LIBRYear on it resets to 0 each
				// year; the death values add it during vesting.
				if (IncomeMode == 1 && MyItem.has_refund)
				{
					if (pif < LIBRYear)
						TheBOY.RDBR += TheBOY.AC;
					else
						TheBOY.RDBR  = 0;
				}




				TmpNet = NetIn;
				TmpBns = 1 + TmpBonRate * 0.01M;
				// Indexed strategy 0 runs the same path as the declared bucket, with its saved
				// rate and allocation share and without the one-day adjustment.
				TmpFac = dPercIndexed0 * 0.01M;


				TheDebug.AppendText("      Indexed Strategy 0 ");
				TheDebug.AppendText(", net =");
				TheDebug.AppendNumber(8, TmpNet, 4);
				TheDebug.AppendText(", bonus =");
				TheDebug.AppendNumber(8, TmpBns, 4);
				TheDebug.AppendText(", factor =");
				TheDebug.AppendNumber(8, TmpFac, 4);
				TheDebug.EndOfLine();


				if (TheIllGui == "Illustrated")
				{
					TheBOY.I0R  = II0R[i];
					TheBOY.I0GP = II0GP[i];
					TheBOY.I0GM = II0GM[i];
				}
				else
				{
					TheBOY.I0R  = GI0R[i];
					TheBOY.I0GP = GI0GP[i];
					TheBOY.I0GM = GI0GM[i];
				}

				// In the first year this strategy's share of Premium enters its deposit, and the
				// bonus factor is applied to that deposit.
				if (i == AgeStart)
				{
					TheBOY.I0D += Premium * TmpFac;
					TheBOY.I0P += TheBOY.I0D * TmpBns;
				}



				Accumulate(pif, i, TheBOY.I0R, ref TheBOY.I0AV, TmpNet, TmpBns, TmpFac, ref TheBOY.I0D, ref TheBOY.I0P, ref TheBOY.I0I);

				// Clips a negative strategy value to 0, so a bucket overdrawn by SplitWithdrawal
				// or a negative rate cannot pull the total below the other buckets.
				TheBOY.I0AV = Math.Max(0, TheBOY.I0AV);



				// Strategies 1 to 4 repeat strategy 0's steps with their own rates, allocation
				// shares and values.
				TmpNet = NetIn;
				TmpBns = 1 + TmpBonRate * 0.01M;
				TmpFac = dPercIndexed1 * 0.01M;


				TheDebug.AppendText("      Indexed Strategy 1 ");
				TheDebug.AppendText(", net =");
				TheDebug.AppendNumber(8, TmpNet, 4);
				TheDebug.AppendText(", bonus =");
				TheDebug.AppendNumber(8, TmpBns, 4);
				TheDebug.AppendText(", factor =");
				TheDebug.AppendNumber(8, TmpFac, 4);
				TheDebug.EndOfLine();


				if (TheIllGui == "Illustrated")
				{
					TheBOY.I1R  = II1R[i];
					TheBOY.I1GP = II1GP[i];
					TheBOY.I1GM = II1GM[i];
				}
				else
				{
					TheBOY.I1R  = GI1R[i];
					TheBOY.I1GP = GI1GP[i];
					TheBOY.I1GM = GI1GM[i];
				}

				if (i == AgeStart)
				{
					TheBOY.I1D += Premium * TmpFac;
					TheBOY.I1P += TheBOY.I1D * TmpBns;
				}



				Accumulate(pif, i, TheBOY.I1R, ref TheBOY.I1AV, TmpNet, TmpBns, TmpFac, ref TheBOY.I1D, ref TheBOY.I1P, ref TheBOY.I1I);

				TheBOY.I1AV = Math.Max(0, TheBOY.I1AV);



				TmpNet = NetIn;
				TmpBns = 1 + TmpBonRate * 0.01M;
				TmpFac = dPercIndexed2 * 0.01M;


				TheDebug.AppendText("      Indexed Strategy 2 ");
				TheDebug.AppendText(", net =");
				TheDebug.AppendNumber(8, TmpNet, 4);
				TheDebug.AppendText(", bonus =");
				TheDebug.AppendNumber(8, TmpBns, 4);
				TheDebug.AppendText(", factor =");
				TheDebug.AppendNumber(8, TmpFac, 4);
				TheDebug.EndOfLine();


				if (TheIllGui == "Illustrated")
				{
					TheBOY.I2R  = II2R[i];
					TheBOY.I2GP = II2GP[i];
					TheBOY.I2GM = II2GM[i];
				}
				else
				{
					TheBOY.I2R  = GI2R[i];
					TheBOY.I2GP = GI2GP[i];
					TheBOY.I2GM = GI2GM[i];
				}

				if (i == AgeStart)
				{
					TheBOY.I2D += Premium * TmpFac;
					TheBOY.I2P += TheBOY.I2D * TmpBns;
				}



				Accumulate(pif, i, TheBOY.I2R, ref TheBOY.I2AV, TmpNet, TmpBns, TmpFac, ref TheBOY.I2D, ref TheBOY.I2P, ref TheBOY.I2I);

				TheBOY.I2AV = Math.Max(0, TheBOY.I2AV);



				TmpNet = NetIn;
				TmpBns = 1 + TmpBonRate * 0.01M;
				TmpFac = dPercIndexed3 * 0.01M;


				TheDebug.AppendText("      Indexed Strategy 4 ");
				TheDebug.AppendText(", net =");
				TheDebug.AppendNumber(8, TmpNet, 4);
				TheDebug.AppendText(", bonus =");
				TheDebug.AppendNumber(8, TmpBns, 4);
				TheDebug.AppendText(", factor =");
				TheDebug.AppendNumber(8, TmpFac, 4);
				TheDebug.EndOfLine();


				if (TheIllGui == "Illustrated")
				{
					TheBOY.I3R  = II3R[i];
					TheBOY.I3GP = II3GP[i];
					TheBOY.I3GM = II3GM[i];
				}
				else
				{
					TheBOY.I3R  = GI3R[i];
					TheBOY.I3GP = GI3GP[i];
					TheBOY.I3GM = GI3GM[i];
				}

				if (i == AgeStart)
				{
					TheBOY.I3D += Premium * TmpFac;
					TheBOY.I3P += TheBOY.I3D * TmpBns;
				}



				Accumulate(pif, i, TheBOY.I3R, ref TheBOY.I3AV, TmpNet, TmpBns, TmpFac, ref TheBOY.I3D, ref TheBOY.I3P, ref TheBOY.I3I);

				TheBOY.I3AV = Math.Max(0, TheBOY.I3AV);



				TmpNet = NetIn;
				TmpBns = 1 + TmpBonRate * 0.01M;
				TmpFac = dPercIndexed4 * 0.01M;


				TheDebug.AppendText("      Indexed Strategy 5 ");
				TheDebug.AppendText(", net =");
				TheDebug.AppendNumber(8, TmpNet, 4);
				TheDebug.AppendText(", bonus =");
				TheDebug.AppendNumber(8, TmpBns, 4);
				TheDebug.AppendText(", factor =");
				TheDebug.AppendNumber(8, TmpFac, 4);
				TheDebug.EndOfLine();


				if (TheIllGui == "Illustrated")
				{
					TheBOY.I4R  = II4R[i];
					TheBOY.I4GP = II4GP[i];
					TheBOY.I4GM = II4GM[i];
				}
				else
				{
					TheBOY.I4R  = GI4R[i];
					TheBOY.I4GP = GI4GP[i];
					TheBOY.I4GM = GI4GM[i];
				}

				if (i == AgeStart)
				{
					TheBOY.I4D += Premium * TmpFac;
					TheBOY.I4P += TheBOY.I4D * TmpBns;
				}



				Accumulate(pif, i, TheBOY.I4R, ref TheBOY.I4AV, TmpNet, TmpBns, TmpFac, ref TheBOY.I4D, ref TheBOY.I4P, ref TheBOY.I4I);

				TheBOY.I4AV = Math.Max(0, TheBOY.I4AV);


				// The end-of-year total now includes every bucket grown for the year, replacing
				// the interim total used for the withdrawal tests.
				TheBOY.TAV = TheBOY.DAV + TheBOY.I0AV + TheBOY.I1AV + TheBOY.I2AV + TheBOY.I3AV + TheBOY.I4AV;


				// Because the A amounts were zeroed at the start of the year, these sums are this
				// year's deposits, premiums and interest, and the T fields add them into the
				// running totals.
				TheBOY.AD  += TheBOY.DD + TheBOY.I0D + TheBOY.I1D + TheBOY.I2D + TheBOY.I3D + TheBOY.I4D;
				TheBOY.AP  += TheBOY.DP + TheBOY.I0P + TheBOY.I1P + TheBOY.I2P + TheBOY.I3P + TheBOY.I4P;
				TheBOY.AI  += TheBOY.DI + TheBOY.I0I + TheBOY.I1I + TheBOY.I2I + TheBOY.I3I + TheBOY.I4I;

				TheBOY.TD  += TheBOY.AD;
				TheBOY.TP  += TheBOY.AP;
				TheBOY.TW  += TheBOY.AW;
				TheBOY.TI  += TheBOY.AI;
				TheBOY.TB  += TheBOY.AB;
				TheBOY.TC  += TheBOY.AC;


				// The end-of-year factor counts years left from pif rather than py, one fewer than
				// at the start of the year, and applies to the total less AF.
				TheBOY.TMVA = 0;
				if (IsMVA && (TheIllGui == "Illustrated"))
				{
					decimal MV = 0;
					if (pif < Period) 
						MV = (decimal)(Math.Pow(((double)((MVA_A + 1) / (MVA_B + 1.0025M))), (double)(Period - pif)) - 1.0);
					TheBOY.TMVA = MV * (TheBOY.TAV - TheBOY.AF);
				}


				// The free amount is used up by withdrawals and rider payments: TF 10000, AW 6000
				// and AB 2000 leave 2000.
				TheBOY.TF = Math.Max(0, TheBOY.TF - (TheBOY.AW + TheBOY.AB));

				if (pif > SurrYears)
					TheBOY.TFWA = 0;
				else
					TheBOY.TFWA = TheBOY.TF;


				// The same two charge modes are applied to the end-of-year total and free amount.
				TheBOY.TSC = 0;
				switch (SurrMode)
				{
					case 0:
						TheBOY.TSC = SC[i] * 0.01M * TheBOY.TAV;
						break;
					case 1:
						TheBOY.TSC = SC[i] * 0.01M * Math.Max(0, TheBOY.TAV - TheBOY.TF);
						break;
				}

				TheBOY.TSV = Math.Max(0, TheBOY.TAV - TheBOY.TSC);


				TmpNet = NetIn;
				TmpBns = 1;
				TmpFac = MPerc * 0.01M;


				TheDebug.AppendText("      Minimum Value      ");
				TheDebug.AppendText(", net =");
				TheDebug.AppendNumber(8, TmpNet, 4);
				TheDebug.AppendText(", bonus =");
				TheDebug.AppendNumber(8, TmpBns, 4);
				TheDebug.AppendText(", factor =");
				TheDebug.AppendNumber(8, TmpFac, 4);
				TheDebug.EndOfLine();


				// MAV grows at MRate, with the one-day adjustment for that ProdCompany. Only AW
				// and AB are taken out, not charges; QAV grows with no withdrawals at all.
				TheBOY.MR = TmpMinRate;

				Accumulate(pif, i, TheBOY.MR, ref TheBOY.MAV, TmpNet, TmpBns, TmpFac);

				if (ProdCompany == "DRASALIX")
				{
					TmpIIRate = (decimal)(Math.Pow((double)TheBOY.MR * 0.01 + 1, 1.0 / 365.0) - 1.0);
					ASLoad = TheBOY.MAV * (1 - 1 / ( 1 + TmpIIRate));
					TheBOY.MAV -= ASLoad;
				}


				TheBOY.MAV = Math.Max(0, TheBOY.MAV-TheBOY.AW);
				TheBOY.MAV = Math.Max(0, TheBOY.MAV-TheBOY.AB);

				if (ProdCompany == "DRASALIX")
				{
					ASLoad = TheBOY.MAV * TmpIIRate;
					TheBOY.MAV += ASLoad;
				}
	

				TheDebug.AppendText("      (no riders, no withdrawals)");
				TheDebug.EndOfLine();

				Accumulate(pif, i, TheBOY.MR, ref TheBOY.QAV, TmpNet, TmpBns, TmpFac);


				TheBOY.MSV = 0;
				// The end-of-year minimum surrender value is worked out from end-of-year figures,
				// which replace the test values.
				TheBOY.MSV = CalculateMSV(i,pif,TheMaturity,TheBOY.TAV,TheBOY.TSC,TheBOY.MR,TheBOY.MAV);

				TheBOY.ROP = 0;
				if (Principal == 1)
					TheBOY.ROP = Math.Max(0, TheBOY.TP - TheBOY.TW - TheBOY.TB - TheBOY.TC);

				if (TheBOY.TSV < TheBOY.ROP)
					TheBOY.TSV = TheBOY.ROP;
		
				TheBOY.GMSV = TheBOY.MSV;

				// On the guaranteed basis with MVA during the surrender years, the surrender value
				// becomes the larger of GMSV and ROP, so it can end up below TAV less the charge.
				if (TheIllGui == "Guaranteed" && IsMVA && pif <= SurrYears)
					TheBOY.TSV = Math.Max(TheBOY.GMSV, TheBOY.ROP);

				TheBOY.TSV0 = 0;
				TheBOY.TSV1 = 0;		

				if (NonMVA)
				{
					TheBOY.TSV0 = TheBOY.TSV;
					TheBOY.TSV1 = TheBOY.TSV;		
				}

				// The MVA variants repeat the start-of-year rules on end-of-year figures.
				if (IsMVA)
				{			
					if (TheIllGui == "Illustrated")
					{
						TheBOY.TSV0 = (TheBOY.TAV - TheBOY.AF) * (1 - SC[i] * 0.01M) + TheBOY.AF;

						TmpIIRate = TheBOY.TAV * (decimal)(Math.Pow(((double)TmpMinRate * 0.01 + 1) / ((double)TmpMinRate * 0.01 + 1.01), Math.Max(0, Math.Max(70 - (i + 1), 10 - pif))));
						TmpGARate = TheBOY.MSV;

						TheBOY.TSV1 = pif <= SurrYears ? Math.Max(TheBOY.TSV, Math.Max(TmpIIRate, TmpGARate)) : TheBOY.TSV;
					}
					else
					{
						TheBOY.TSV0 = TheBOY.TSV;
						TheBOY.TSV1 = TheBOY.TSV;
						if (pif <= Period)
							TheBOY.TSV1 = TheBOY.MSV;
					}
				}


				TheBOY.TRV = TheBOY.TAV * (1 + TmpDiv * 0.01M);
				TheBOY.TDB = Math.Max(TheBOY.TAV, Math.Max(TheBOY.TSV, TheBOY.GMSV));



				if (IncomeMode == 1)
				{
					if (MyItem.has_base && MyItem.has_db)
					{
						// After vest_per the base rider's death values are recomputed. Example:
						// RBBA 120000, TAV 130000 and lump_sum 50 give 130000 and 125000.
						if (pif > MyItem.vest_per)
						{
							TheBOY.RDB0 = Math.Max(TheBOY.RBBA, TheBOY.TAV);
							TheBOY.RDB1 = TheBOY.RBBA + MyItem.lump_sum * 0.01M * Math.Max(0, TheBOY.TAV - TheBOY.RBBA);
						}
					}


					if (MyItem.has_rollup)
					{
						// For this ProdCompany, after a withdrawal, the roll-up basis drops to
						// TmpTAV if that is lower, and during roll_term the roll amount is
						// recomputed from it.
						if (ProdCompany == "DRASALIX")
						{
							if (TheBOY.AW > 0)
							{
								mRollBasis = Math.Min(mRollBasis, TmpTAV);

								if (pif <= MyItem.roll_term)
									mRollAmt = mRollBasis * MyItem.roll_rate * 0.01M;
							}
						}


						// Without re-posit, the roll-up adds the roll amount before LIBRYear and
						// within roll_term, plus this year's interest if roll_int is set and the
						// total is positive, less any withdrawal. RBBA is capped at cap percent of
						// TmpMinVal: 200 on 100000 gives 200000.
						if (!mRePosit)
						{
							TheBOY.AR = 0;

							if (pif < LIBRYear && pif <= MyItem.roll_term)
								TheBOY.AR += mRollAmt;

							if (MyItem.roll_int)
								if (TheBOY.TAV > 0)
									TheBOY.AR += TheBOY.AI;

							if (TheBOY.AW > 0)
								TheBOY.AR = Math.Max(0, TheBOY.AR - TheBOY.AW);

							TheBOY.RBBA += TheBOY.AR;

							if (MyItem.cap != 0)
							{
								decimal mLimit = TmpMinVal * MyItem.cap * 0.01M;
								if (TheBOY.RBBA > mLimit)
									TheBOY.RBBA = mLimit;
							}
						}


						if (MyItem.has_db)
						{
							// The death-benefit amount for the period starts at the roll-up basis.
							// Later it is the prior amount plus this year's premiums, raised to
							// _TAV before and at LIBRYear, and capped at cap percent of the basis
							// before LIBRYear.
							if (i==AgeStart)
								mLIBRPer = mRollBasis;
							else
							{
								TmpPreS = mLIBRAmt + TheBOY.AP;

								if (pif < LIBRYear)
								{
									mLIBRPer = Math.Max(TmpPreS, TheBOY._TAV);

									if (MyItem.cap != 0)
									{
										mLIBRLim = mRollBasis * MyItem.cap * 0.01M;
										if (mLIBRPer > mLIBRLim)
											mLIBRPer = mLIBRLim;
									}
								}
								else if (pif == LIBRYear)
								{
									mLIBRPer = Math.Max(TmpPreS, TheBOY._TAV);
								}
								else
								{
									mLIBRPer = TmpPreS;
								}
							}


							// Decimal division by zero throws, so a zero denominator lands in the
							// catch and yields 0.
							try
							{
								// The amount is cut by AB's share of the starting total: with _TAV
								// 100000, D364 0 and AB 5000 it keeps 0.95 of mLIBRPer. The next
								// step cuts it again by AW's share of what was left.
								mLIBRAmt = Math.Max(0, 1 - TheBOY.AB / (TheBOY._TAV + TheBOY.D364)) * mLIBRPer;
							}
							catch
							{
								mLIBRAmt = 0;
							}

							try
							{
								TmpPreS = Math.Max(0, 1 - TheBOY.AW / (TheBOY._TAV + TheBOY.D364 - TheBOY.AB)) * mLIBRAmt;
							}
							catch
							{
								TmpPreS = 0;
							}





							// Before LIBRYear the roll-up addition AR is added and the result is
							// capped at cap percent of TmpMinVal; after that, only the reduced
							// amount remains.
							if (pif < LIBRYear)
							{
								mLIBRAmt = TheBOY.AR + TmpPreS;
								if (MyItem.cap != 0)
								{
									mLIBRLim = TmpMinVal * MyItem.cap * 0.01M;
									if (mLIBRAmt > mLIBRLim)
										mLIBRAmt = mLIBRLim;
								}			
							}
							else
							{
								mLIBRAmt = TmpPreS;
							}



							// _RDB0 keeps the period amount from the first year after vesting.
							if (pif == MyItem.vest_per + 1)
								TheBOY._RDB0 = mLIBRPer;

							if (pif > MyItem.vest_per)
								TheBOY.RDB0 = mLIBRAmt;
							else
								TheBOY.RDB0 = TheBOY.TAV + TheBOY.RDBR;



							// For Stacked and Simple codes the second death value is the total
							// plus RDBR; other codes use the total plus lump_sum percent of the
							// excess, not below GMSV, and raise RDB0 to at least that.
							if (MyItem.code == "Stacked" || MyItem.code == "Simple")
							{
								TheBOY.RDB1 = TheBOY.TAV + TheBOY.RDBR;
							}
							else
							{
								decimal mIntAmt = 0;						
								if (pif > MyItem.vest_per)
								{
									mIntAmt = Math.Max(mLIBRAmt - TheBOY.TAV, 0) * MyItem.lump_sum * 0.01M;
								}

								if (pif > MyItem.vest_per)
									TheBOY.RDB1 = Math.Max(TheBOY.TAV + mIntAmt, TheBOY.GMSV);
								else
									TheBOY.RDB1 = Math.Max(TheBOY.TAV + mIntAmt, TheBOY.GMSV) + TheBOY.RDBR;

								if (TheBOY.RDB0 < TheBOY.RDB1)
									TheBOY.RDB0 = TheBOY.RDB1;					
							}





						}
					}
				}



				// These underscored copies keep this year's amounts after the next year zeroes the
				// current fields at its start.
				TheBOY._AD  = TheBOY.AD;
				TheBOY._AP  = TheBOY.AP;
				TheBOY._AW  = TheBOY.AW;
				TheBOY._AR  = TheBOY.AR;
				TheBOY._AB  = TheBOY.AB;
				TheBOY._AC  = TheBOY.AC;
   
				TheBOY._DR = TheBOY.DR;
				TheBOY._DD = TheBOY.DD;
				TheBOY._DP = TheBOY.DP;
				TheBOY._DW = TheBOY.DW;
				TheBOY._DB = TheBOY.DB;
				TheBOY._DC = TheBOY.DC;

				TheBOY._I0R = TheBOY.I0R;  TheBOY._I0GP = TheBOY.I0GP;  TheBOY._I0GM = TheBOY.I0GM;
				TheBOY._I0D = TheBOY.I0D;  TheBOY._I0P  = TheBOY.I0P;   TheBOY._I0W  = TheBOY.I0W;
																TheBOY._I0B  = TheBOY.I0B;    TheBOY._I0C  = TheBOY.I0C;

				TheBOY._I1R = TheBOY.I1R;  TheBOY._I1GP = TheBOY.I1GP;  TheBOY._I1GM = TheBOY.I1GM;
				TheBOY._I1D = TheBOY.I1D;  TheBOY._I1P  = TheBOY.I1P;   TheBOY._I1W  = TheBOY.I1W;
																TheBOY._I1B  = TheBOY.I1B;    TheBOY._I1C  = TheBOY.I1C;

				TheBOY._I2R = TheBOY.I2R;  TheBOY._I2GP = TheBOY.I2GP;  TheBOY._I2GM = TheBOY.I2GM;
				TheBOY._I2D = TheBOY.I2D;  TheBOY._I2P  = TheBOY.I2P;   TheBOY._I2W  = TheBOY.I2W;
																TheBOY._I2B  = TheBOY.I2B;    TheBOY._I2C  = TheBOY.I2C;

				TheBOY._I3R = TheBOY.I3R;  TheBOY._I3GP = TheBOY.I3GP;  TheBOY._I3GM = TheBOY.I3GM;
				TheBOY._I3D = TheBOY.I3D;  TheBOY._I3P  = TheBOY.I3P;   TheBOY._I3W  = TheBOY.I3W;
																TheBOY._I3B  = TheBOY.I3B;    TheBOY._I3C  = TheBOY.I3C;

				TheBOY._I4R = TheBOY.I4R;	TheBOY._I4GP = TheBOY.I4GP;  TheBOY._I4GM = TheBOY.I4GM;
				TheBOY._I4D = TheBOY.I4D;  TheBOY._I4P  = TheBOY.I4P;   TheBOY._I4W  = TheBOY.I4W;
																TheBOY._I4B  = TheBOY.I4B;    TheBOY._I4C  = TheBOY.I4C;



				// Fix zero problems.

				if (TheBOY.TAV == 0)
				{
					// A zero total forces the bonus, surrender and death values to 0, overriding
					// the ROP and GMSV floors.
					TheBOY.TRV = 0;
					TheBOY.TSV = 0;
					TheBOY.TDB = 0;
				}



				// The start-of-year TAV, MAV and RBBA are stored from the test values, not from
				// underscored fields. Only the illustrated basis stores the premium arrays and TP.
				if (TheIllGui == "Illustrated")
				{
					ADP[i] = TheBOY.DP;       _ADP[i] = TheBOY._DP;
					AI0P[i] = TheBOY.I0P;     _AI0P[i] = TheBOY._I0P;
					AI1P[i] = TheBOY.I1P;     _AI1P[i] = TheBOY._I1P;
					AI2P[i] = TheBOY.I2P;     _AI2P[i] = TheBOY._I2P;
					AI3P[i] = TheBOY.I3P;     _AI3P[i] = TheBOY._I3P;
					AI4P[i] = TheBOY.I4P;     _AI4P[i] = TheBOY._I4P;
					AP[i] = TheBOY.AP;        _AP[i] = TheBOY._AP;
					TP[i] = TheBOY.TP;        _TP[i] = TheBOY._TP;


					IDAV[i] = TheBOY.DAV;     _IDAV[i] = TheBOY._DAV;
					IDW[i] = TheBOY.DW;       _IDW[i] = TheBOY._DW;
					IDI[i] = TheBOY.DI;       _IDI[i] = TheBOY._DI;
					IDRB[i] = TheBOY.DB;      _IDRB[i] = TheBOY._DB;
					IDCR[i] = TheBOY.DC;      _IDCR[i] = TheBOY._DC;



					II0AV[i] = TheBOY.I0AV;   _II0AV[i] = TheBOY._I0AV;
					II1AV[i] = TheBOY.I1AV;   _II1AV[i] = TheBOY._I1AV;
					II2AV[i] = TheBOY.I2AV;   _II2AV[i] = TheBOY._I2AV;
					II3AV[i] = TheBOY.I3AV;   _II3AV[i] = TheBOY._I3AV;
					II4AV[i] = TheBOY.I4AV;   _II4AV[i] = TheBOY._I4AV;

					II0W[i] = TheBOY.I0W;     _II0W[i] = TheBOY._I0W;
					II1W[i] = TheBOY.I1W;     _II1W[i] = TheBOY._I1W;
					II2W[i] = TheBOY.I2W;     _II2W[i] = TheBOY._I2W;
					II3W[i] = TheBOY.I3W;     _II3W[i] = TheBOY._I3W;
					II4W[i] = TheBOY.I4W;     _II4W[i] = TheBOY._I4W;

					II0I[i] = TheBOY.I0I;     _II0I[i] = TheBOY._I0I;
					II1I[i] = TheBOY.I1I;     _II1I[i] = TheBOY._I1I;
					II2I[i] = TheBOY.I2I;     _II2I[i] = TheBOY._I2I;
					II3I[i] = TheBOY.I3I;     _II3I[i] = TheBOY._I3I;
					II4I[i] = TheBOY.I4I;     _II4I[i] = TheBOY._I4I;

					II0RB[i] = TheBOY.I0B;    _II0RB[i] = TheBOY._I0B;
					II1RB[i] = TheBOY.I1B;    _II1RB[i] = TheBOY._I1B;
					II2RB[i] = TheBOY.I2B;    _II2RB[i] = TheBOY._I2B;
					II3RB[i] = TheBOY.I3B;    _II3RB[i] = TheBOY._I3B;
					II4RB[i] = TheBOY.I4B;    _II4RB[i] = TheBOY._I4B;

					II0CR[i] = TheBOY.I0C;    _II0CR[i] = TheBOY._I0C;
					II1CR[i] = TheBOY.I1C;    _II1CR[i] = TheBOY._I1C;
					II2CR[i] = TheBOY.I2C;    _II2CR[i] = TheBOY._I2C;
					II3CR[i] = TheBOY.I3C;    _II3CR[i] = TheBOY._I3C;
					II4CR[i] = TheBOY.I4C;    _II4CR[i] = TheBOY._I4C;

					IW[i] = TheBOY.AW;        _IW[i] = TheBOY._AW;
					II[i] = TheBOY.AI;        _II[i] = TheBOY._AI;
					IRR[i] = TheBOY.AR;       _IRR[i] = TheBOY._AR;
					IRB[i] = TheBOY.AB;       _IRB[i] = TheBOY._AB;
					ICR[i] = TheBOY.AC;       _ICR[i] = TheBOY._AC;

					ITAV[i] = TheBOY.TAV;     _ITAV[i] = TestTAV;
					ITMVA[i] = TheBOY.TMVA;   _ITMVA[i] = TheBOY._TMVA;
					ITFWA[i] = TheBOY.TFWA;   _ITFWA[i] = TheBOY._TFWA;   
					ITSC[i] = TheBOY.TSC;     _ITSC[i] = TheBOY._TSC;
					ITSV[i] = TheBOY.TSV;     _ITSV[i] = TheBOY._TSV;
					ITSV0[i] = TheBOY.TSV0;   _ITSV0[i] = TheBOY._TSV0;
					ITSV1[i] = TheBOY.TSV1;   _ITSV1[i] = TheBOY._TSV1;
					ITRV[i] = TheBOY.TRV;     _ITRV[i] = TheBOY._TRV;
					ITDB[i] = TheBOY.TDB;     _ITDB[i] = TheBOY._TDB;

					IFAV[i] = TheBOY.MAV;     _IFAV[i] = TestMAV;
					IFSV[i] = TheBOY.MSV;     _IFSV[i] = TheBOY._MSV;
					IROP[i] = TheBOY.ROP;     _IROP[i] = TheBOY._ROP;
					IMSV[i] = TheBOY.GMSV;    _IMSV[i] = TheBOY._GMSV;

					IBBA[i] = TheBOY.RBBA;    _IBBA[i] = TestRBBA;
					IDBR[i] = TheBOY.RDBR;    _IDBR[i] = TheBOY._RDBR;
					IDB0[i] = TheBOY.RDB0;    _IDB0[i] = TheBOY._RDB0;
					IDB1[i] = TheBOY.RDB1;    _IDB1[i] = TheBOY._RDB1;

					// Keeps TP and the no-withdrawal value at year 35 when the projection reaches
					// it; the trailing loop sets them otherwise.
					if (pif == 35)
					{
						_35_TP  = TheBOY.TP;
						_35_MAV = TheBOY.QAV;
					}
				}
				else
				{
					// The guaranteed basis stores the same values into G-prefixed arrays, without
					// the premium arrays.
					GDAV[i] = TheBOY.DAV;     _GDAV[i] = TheBOY._DAV;
					GDW[i] = TheBOY.DW;       _GDW[i] = TheBOY._DW;
					GDI[i] = TheBOY.DI;       _GDI[i] = TheBOY._DI;
					GDRB[i] = TheBOY.DB;      _GDRB[i] = TheBOY._DB;
					GDCR[i] = TheBOY.DC;      _GDCR[i] = TheBOY._DC;


					GI0AV[i] = TheBOY.I0AV;   _GI0AV[i] = TheBOY._I0AV;
					GI1AV[i] = TheBOY.I1AV;   _GI1AV[i] = TheBOY._I1AV;
					GI2AV[i] = TheBOY.I2AV;   _GI2AV[i] = TheBOY._I2AV;
					GI3AV[i] = TheBOY.I3AV;   _GI3AV[i] = TheBOY._I3AV;
					GI4AV[i] = TheBOY.I4AV;   _GI4AV[i] = TheBOY._I4AV;
				
					GI0W[i] = TheBOY.I0W;     _GI0W[i] = TheBOY._I0W;
					GI1W[i] = TheBOY.I1W;     _GI1W[i] = TheBOY._I1W;
					GI2W[i] = TheBOY.I2W;     _GI2W[i] = TheBOY._I2W;
					GI3W[i] = TheBOY.I3W;     _GI3W[i] = TheBOY._I3W;
					GI4W[i] = TheBOY.I4W;     _GI4W[i] = TheBOY._I4W;

					GI0I[i] = TheBOY.I0I;	  _GI0I[i] = TheBOY._I0I;
					GI1I[i] = TheBOY.I1I;     _GI1I[i] = TheBOY._I1I;
					GI2I[i] = TheBOY.I2I;     _GI2I[i] = TheBOY._I2I;
					GI3I[i] = TheBOY.I3I;     _GI3I[i] = TheBOY._I3I;
					GI4I[i] = TheBOY.I4I;     _GI4I[i] = TheBOY._I4I;

					GI0RB[i] = TheBOY.I0B;    _GI0RB[i] = TheBOY._I0B;
					GI1RB[i] = TheBOY.I1B;    _GI1RB[i] = TheBOY._I1B;
					GI2RB[i] = TheBOY.I2B;    _GI2RB[i] = TheBOY._I2B;
					GI3RB[i] = TheBOY.I3B;    _GI3RB[i] = TheBOY._I3B;
					GI4RB[i] = TheBOY.I4B;    _GI4RB[i] = TheBOY._I4B;

					GI0CR[i] = TheBOY.I0C;    _GI0CR[i] = TheBOY._I0C;
					GI1CR[i] = TheBOY.I1C;    _GI1CR[i] = TheBOY._I1C;
					GI2CR[i] = TheBOY.I2C;    _GI2CR[i] = TheBOY._I2C;
					GI3CR[i] = TheBOY.I3C;    _GI3CR[i] = TheBOY._I3C;
					GI4CR[i] = TheBOY.I4C;	_GI4CR[i] = TheBOY._I4C;

					GW[i] = TheBOY.AW;        _GW[i] = TheBOY._AW;
					GI[i] = TheBOY.AI;        _GI[i] = TheBOY._AI;
					GRR[i] = TheBOY.AR;       _GRR[i] = TheBOY._AR;
					GRB[i] = TheBOY.AB;       _GRB[i] = TheBOY._AB;
					GCR[i] = TheBOY.AC;       _GCR[i] = TheBOY._AC;

					GTAV[i] = TheBOY.TAV;     _GTAV[i] = TestTAV;
					GTMVA[i] = TheBOY.TMVA;   _GTMVA[i] = TheBOY._TMVA;
					GTFWA[i] = TheBOY.TFWA;   _GTFWA[i] = TheBOY._TFWA;
					GTSC[i] = TheBOY.TSC;     _GTSC[i] = TheBOY._TSC;
					GTSV[i] = TheBOY.TSV;     _GTSV[i] = TheBOY._TSV;
					GTSV0[i] = TheBOY.TSV0;   _GTSV0[i] = TheBOY._TSV0;
					GTSV1[i] = TheBOY.TSV1;   _GTSV1[i] = TheBOY._TSV1;
					GTRV[i] = TheBOY.TRV;     _GTRV[i] = TheBOY._TRV;
					GTDB[i] = TheBOY.TDB;     _GTDB[i] = TheBOY._TDB;

					GFAV[i] = TheBOY.MAV;     _GFAV[i] = TestMAV;
					GFSV[i] = TheBOY.MSV;     _GFSV[i] = TheBOY._MSV;
					GROP[i] = TheBOY.ROP;     _GROP[i] = TheBOY._ROP;
					GMSV[i] = TheBOY.GMSV;    _GMSV[i] = TheBOY._GMSV;

					GBBA[i] = TheBOY.RBBA;    _GBBA[i] = TestRBBA;
					GDBR[i] = TheBOY.RDBR;    _GDBR[i] = TheBOY._RDBR;
					GDB0[i] = TheBOY.RDB0;    _GDB0[i] = TheBOY._RDB0;
					GDB1[i] = TheBOY.RDB1;    _GDB1[i] = TheBOY._RDB1;
				}


				// Debug...

				TheDebug.AppendText("   End-Of-Year ="); TheDebug.AppendNumber(3, pif);
				// The age shown is i + 1, the age at the end of the year.
				TheDebug.AppendText(", Age =");         TheDebug.AppendNumber(3, (i+1));
				TheDebug.AppendText(", Minimum Rate =");  TheDebug.AppendNumber(12, TheBOY.MR, 2);
				TheDebug.AppendText(", Minimum Value ="); TheDebug.AppendNumber(12, TheBOY.MAV, 2);
				TheDebug.AppendText(", Declared Rate ="); TheDebug.AppendNumber(6, TheBOY.DR, 2);
				TheDebug.AppendText(", Declared Value =");TheDebug.AppendNumber(12, TheBOY.DAV, 2);
				TheDebug.AppendText(", Indexed 0 Rate =");  TheDebug.AppendNumber(6, TheBOY.I0R, 2);
				TheDebug.AppendText(", Indexed 0 Value ="); TheDebug.AppendNumber(12, TheBOY.I0AV, 2);
				TheDebug.AppendText(", Indexed 1 Rate =");  TheDebug.AppendNumber(6, TheBOY.I1R, 2);
				TheDebug.AppendText(", Indexed 1 Value ="); TheDebug.AppendNumber(12, TheBOY.I1AV, 2);
				TheDebug.AppendText(", Indexed 2 Rate =");  TheDebug.AppendNumber(6, TheBOY.I2R, 2);
				TheDebug.AppendText(", Indexed 2 Value ="); TheDebug.AppendNumber(12, TheBOY.I2AV, 2);
				TheDebug.AppendText(", Indexed 3 Rate =");  TheDebug.AppendNumber(6, TheBOY.I3R, 2);
				TheDebug.AppendText(", Indexed 3 Value ="); TheDebug.AppendNumber(12, TheBOY.I3AV, 2);
				TheDebug.AppendText(", Indexed 4 Rate =");  TheDebug.AppendNumber(6, TheBOY.I4R, 2);
				TheDebug.AppendText(", Indexed 4 Value ="); TheDebug.AppendNumber(12, TheBOY.I4AV, 2);
				TheDebug.AppendText(", Withdrawal =");   TheDebug.AppendNumber(12, TheBOY.AW, 2);
				TheDebug.AppendText(", Total Value =");  TheDebug.AppendNumber(12, TheBOY.TAV, 2);
				TheDebug.AppendText(", Surrender =");    TheDebug.AppendNumber(12, TheBOY.TSV, 2);
				TheDebug.AppendText(", Maturity Free =");  TheDebug.AppendNumber(12, TheMaturity.Free, 2);
				TheDebug.AppendText(", Maturity Value ="); TheDebug.AppendNumber(12, TheMaturity.Value, 2);
				TheDebug.AppendText(", GMSV =");           TheDebug.AppendNumber(12, TheBOY.GMSV, 2);
				TheDebug.EndOfLine();
				TheDebug.EndOfLine();


				// The lapse is detected at a zero total. i is stepped first, so the recorded lapse
				// age is one past the emptied year's age; a loop that runs to the end leaves i at
				// AgeExpire.
				if (TheBOY.TAV == 0)
				{
					i++;
					break;
				}

			}

			
			if (TheIllGui == "Illustrated")
				ILapse = i;
			else
				GLapse = i;



			// Minimum values out to 35 years...

			for (j=i; j<AgeStart+35; j++)
			{
				// QAV keeps growing at MRate for each year after the main loop stopped, up to year
				// 35. A stop after pif 20 gives 15 more years; a stop at or after year 35 skips
				// the loop.
				int pif = j - AgeStart + 1;

				TheBOY.QAV *= 1 + MRate * 0.01M;

				if (pif == 35)
				{
					_35_TP  = TheBOY.TP;
					_35_MAV = TheBOY.QAV;
				}
			}


		  // Loan calculations...


			decimal mYTP  = TheBOY.TP; // 35 year figures for loan.
			// The last year's TP, RBBA and AB are held flat for every remaining age.
			decimal mYAV  = TheBOY.RBBA;
			decimal mREQ  = TheBOY.AB;
			decimal mMLIR = 0;
			decimal mLIRA = 0;
			decimal mLIRD = 0;
			decimal mLIRW = 0;
			decimal mLIRR = 0;
			decimal mLIRC = 0;


			// WithUnfunded fills six multipliers by reference, and each one times mREQ gives the
			// per-bucket AB figures below.
			WithUnfunded(ref mMLIR, ref mLIRA, ref mLIRD, ref mLIRW, ref mLIRR, ref mLIRC);			


			// Fills every age from the lapse age up to AgeExpire - 1; the guaranteed branch leaves
			// TP untouched.
			for (; i<AgeExpire; i++)
			{
				if (TheIllGui == "Illustrated")
				{
					_TP[i] = mYTP;
					TP[i]  = mYTP;
					_IBBA[i] = mYAV;
					IBBA[i] = mYAV;
					_IRB[i] = mREQ;
					IRB[i] = mREQ;
					_IDRB[i] = mREQ * mMLIR;
					IDRB[i] = mREQ * mMLIR;
					_II0RB[i] = mREQ * mLIRA;
					II0RB[i] = mREQ * mLIRA;
					_II1RB[i] = mREQ * mLIRD;
					II1RB[i] = mREQ * mLIRD;
					_II2RB[i] = mREQ * mLIRW;
					II2RB[i] = mREQ * mLIRW;
					_II3RB[i] = mREQ * mLIRR;
					II3RB[i] = mREQ * mLIRR;
					_II4RB[i] = mREQ * mLIRC;
					II4RB[i] = mREQ * mLIRC;

				}
				else
				{
					_GBBA[i] = mYAV;
					GBBA[i] = mYAV;
					_GRB[i] = mREQ;
					GRB[i] = mREQ;
					_GDRB[i] = mREQ * mMLIR;
					GDRB[i] = mREQ * mMLIR;
					_GI0RB[i] = mREQ * mLIRA;
					GI0RB[i] = mREQ * mLIRA;
					_GI1RB[i] = mREQ * mLIRD;
					GI1RB[i] = mREQ * mLIRD;
					_GI2RB[i] = mREQ * mLIRW;
					GI2RB[i] = mREQ * mLIRW;
					_GI3RB[i] = mREQ * mLIRR;
					GI3RB[i] = mREQ * mLIRR;
					_GI4RB[i] = mREQ * mLIRC;
					GI4RB[i] = mREQ * mLIRC;
				}
			}

		}
		#endregion
	}
}
