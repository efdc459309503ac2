/*
 * Fills per-age rate tables for five crediting slots from historical index data, then builds a
 * reference series from S&P 500 history. DoHistory first zeroes the slot arrays and finds the
 * first SP500 and gold entries dated on or after DateOfHistory. For each slot it walks ages
 * AgeStart to AgeExpire-1. It takes rates from an Override list when one is keyed by that slot's
 * method name; otherwise it computes them by method (PTP, MA, DA, MS, GPTP, 18PTP) through
 * HistoryGainAverage or HistorySum. Each age reads a history year found by cycling through
 * years_show years, and a final loop records yearly point-to-point gains with their compounded
 * growth and geometric mean.
 */
using System;
namespace EIACalc {
public partial class EIACalc : Library.ProdCalc
{
	/// <summary>
	/// Writes only fields of this partial class and returns nothing, so callers read GI0H through
	/// _II4H, SPH, SPGP and SPGM afterwards. HistorySP500, HistoryGLD, DateOfHistory, DateOfRoof,
	/// years_show, AgeStart, AgeExpire, the five CalcMethod names, Override and the base and cap
	/// fields must all be set before it runs. years_show must be nonzero, because each computed
	/// branch takes yearIndex % years_show, and integer modulo by zero throws
	/// DivideByZeroException.
	/// </summary>
	private void DoHistory()
	{
		// Resets indices 0 through 99 of all twenty slot arrays. Any age that a branch below skips
		// then reads 0 rather than whatever the array held before: an unknown method name, or an
		// 18PTP year whose offset is divisible by 3. The loops below index these arrays by age
		// directly, so every age from AgeStart to AgeExpire-1 has to be a valid index.
		for(int i=0;i<100;i++){
			GI0H[i] = 0;
			_GI0H[i] = 0;
			GI1H[i] = 0;
			_GI1H[i] = 0;
			GI2H[i] = 0;
			_GI2H[i] = 0;
			GI3H[i] = 0;
			_GI3H[i] = 0;
			GI4H[i] = 0;
			_GI4H[i] = 0;
			II0H[i] = 0;
			_II0H[i] = 0;
			II1H[i] = 0;
			_II1H[i] = 0;
			II2H[i] = 0;
			_II2H[i] = 0;
			II3H[i] = 0;
			_II3H[i] = 0;
			II4H[i] = 0;
			_II4H[i] = 0;
		}
		int sp500Start = 0;
		// Stops at the first SP500 entry whose the_date is not earlier than DateOfHistory. The
		// check has no Count bound, so the list needs at least one entry dated on or after
		// DateOfHistory, or the ArrayList indexer throws ArgumentOutOfRangeException. The index
		// found becomes the search start for every SP500 call and for the DA day scans.
		for(;((HistoryValue)HistorySP500[sp500Start]).the_date<DateOfHistory;sp500Start++){}
		int goldStart = 0;
		// Runs the same scan over the gold history. goldStart is used only by the GPTP branches,
		// but the scan runs whether or not any slot uses GPTP, so HistoryGLD also needs an entry
		// dated on or after DateOfHistory.
		for(;((HistoryValue)HistoryGLD[goldStart]).the_date<DateOfHistory;goldStart++){}
		// Writes a heading that names slot 0's method to the debug text; this method appends no
		// rows beneath it.
		TheDebug.AppendText("\r\nHistorical Rate\r\n  ("+CalcMethod0+")\r\n-----------------------\r\n");
			for(int age = AgeStart;age<AgeExpire;age++){
			// yearIndex counts policy years from 0, so age AgeStart maps to 0; rates are stored
			// under the age itself, not under yearIndex.
			int yearIndex = age-AgeStart;
			// An Override entry keyed by the method name replaces the historical computation for
			// every age of this slot. This holds for any name, including names the switch below
			// does not handle.
			if(Override.ContainsKey(CalcMethod0)){
				System.Collections.ArrayList oList = (System.Collections.ArrayList)Override[CalcMethod0];
				int oIndex;
				decimal oRate;
				// Cycles through the override list: with three rates and yearIndex 7, 7 % 3 = 1
				// picks the second rate. An empty list makes the modulo divide by zero and throw.
				// Each element must be a boxed decimal, or the cast on the next line fails.
				oIndex = (int)(yearIndex % oList.Count);
				oRate = (decimal)oList[oIndex];
				GI0H[age] = oRate;
				_GI0H[age] = oRate;
				II0H[age] = oRate;
				_II0H[age] = oRate;
			} else  {
				// The switch has no default, so a method name outside these six leaves this slot's
				// arrays at the zeros set above.
				switch(CalcMethod0){
					case "PTP": {
						// Maps each policy year onto a year of history, repeating after years_show
						// years. With years_show 10, yearIndex 12 gives offset 2, so the year runs
						// from DateOfHistory plus two years.
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						// DateTime.AddYears keeps the month and day, except that 29 February
						// becomes 28 February in a non-leap target year.
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						pointDates.Add(startDate);
						pointDates.Add(startDate.AddYears(1));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						// Passes two dates: the start and one year later. HistoryGainAverage fills
						// startValue, endValue and averageValue by reference; only startValue and
						// endValue are used here. Every SP500 call in this method passes 0 as the
						// sixth argument, while the gold calls pass -1.
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, pointDates, 0, ref startValue, ref endValue, ref averageValue);
						// Point-to-point percentage: a start of 1000 and an end of 1100 give
						// 100*(100/1000) = 10 before RateTruncate. A startValue of 0
						// short-circuits to a rate of 0, which also keeps decimal division from
						// throwing DivideByZeroException.
						decimal rate = startValue == 0 ? 0 : RateTruncate(100*((endValue-startValue)/startValue));
						GI0H[age] = rate;
						_GI0H[age] = rate;
						II0H[age] = rate;
						_II0H[age] = rate;
					} break;
					case "MA": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList monthDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						// Builds thirteen monthly dates, from the start through the same day
						// twelve months later, so the average includes both ends of the year.
						monthDates.Add(startDate); monthDates.Add(startDate.AddMonths(1)); monthDates.Add(startDate.AddMonths(2)); monthDates.Add(startDate.AddMonths(3)); monthDates.Add(startDate.AddMonths(4)); monthDates.Add(startDate.AddMonths(5));
						monthDates.Add(startDate.AddMonths(6)); monthDates.Add(startDate.AddMonths(7)); monthDates.Add(startDate.AddMonths(8)); monthDates.Add(startDate.AddMonths(9)); monthDates.Add(startDate.AddMonths(10)); monthDates.Add(startDate.AddMonths(11));
						monthDates.Add(startDate.AddMonths(12));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, ref startValue, ref endValue, ref averageValue);
						// Monthly-average gain relative to the start value: an average of 1050
						// over a start of 1000 gives (1.05 - 1)*100 = 5, then RateTruncate.
						decimal rate = startValue == 0 ? 0 : RateTruncate(((averageValue/startValue) - 1)*100);
						GI0H[age] = rate;
						_GI0H[age] = rate;
						II0H[age] = rate;
						_II0H[age] = rate;
					} break;
					// Daily average: the date list is built from the SP500 entries themselves
					// rather than fixed months, so averageValue draws on every recorded day in the
					// year.
					case "DA": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList dayDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						System.DateTime endDate = startDate.AddYears(1);
						int historyIndex = sp500Start;
						// Scans from sp500Start for the first entry dated after startDate and adds
						// startDate itself, not that entry's date, as the list's first point.
						// historyIndex is left on that entry. If no entry follows startDate,
						// dayDates stays empty and both loops end at Count.
						for(;historyIndex<HistorySP500.Count;){
							System.DateTime historyDate = ((HistoryValue)HistorySP500[historyIndex]).the_date;
							if(historyDate > startDate){
							   dayDates.Add(startDate);
							   break;
							}
							historyIndex++;
						}
						// Appends each entry's date from there up to and including endDate,
						// stopping at the first later one. The scan relies on the entries
						// ascending by date.
						for(;historyIndex<HistorySP500.Count;){
							System.DateTime historyDate = ((HistoryValue)HistorySP500[historyIndex]).the_date;
							if(historyDate > endDate){ break;}
							dayDates.Add(historyDate);
							historyIndex++;
						}
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						// The list opens with startDate and the rest are dates that exist in the
						// history. The rate then follows the MA formula, averageValue over
						// startValue.
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, dayDates, 0, ref startValue, ref endValue, ref averageValue);
						decimal rate = startValue == 0 ? 0 : RateTruncate(((averageValue/startValue) - 1)*100);
						GI0H[age] = rate;
						_GI0H[age] = rate;
						II0H[age] = rate;
						_II0H[age] = rate;
					} break;
					case "MS": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList monthDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						monthDates.Add(startDate); monthDates.Add(startDate.AddMonths(1)); monthDates.Add(startDate.AddMonths(2)); monthDates.Add(startDate.AddMonths(3)); monthDates.Add(startDate.AddMonths(4)); monthDates.Add(startDate.AddMonths(5));
						monthDates.Add(startDate.AddMonths(6)); monthDates.Add(startDate.AddMonths(7)); monthDates.Add(startDate.AddMonths(8)); monthDates.Add(startDate.AddMonths(9)); monthDates.Add(startDate.AddMonths(10)); monthDates.Add(startDate.AddMonths(11));
						monthDates.Add(startDate.AddMonths(12));
						decimal rate;
						// HistoryGainSum returns the rate itself over the thirteen monthly dates,
						// given slot 0's G base and cap; no startValue check is made here.
						rate = HistoryGainSum(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, GRateIndexed0BaseInt, GRateIndexed0CapInt);
						GI0H[age] = rate;
						_GI0H[age] = rate;
						rate = HistoryGainSum(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, IRateIndexed0BaseInt, IRateIndexed0CapInt);
						II0H[age] = rate;
						_II0H[age] = rate;
					} break;
					// Gold point-to-point: the same one-year start and end dates as PTP, but read
					// from HistoryGLD starting at goldStart.
					case "GPTP": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						pointDates.Add(startDate);
						pointDates.Add(startDate.AddYears(1));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistoryGLD, goldStart, DateOfRoof, DateOfHistory, pointDates, -1, ref startValue, ref endValue, ref averageValue);
						// Uses RateRaw rather than RateTruncate on the point-to-point percentage.
						decimal rate = startValue == 0 ? 0 : RateRaw(100*((endValue-startValue)/startValue));
						GI0H[age] = rate;
						_GI0H[age] = rate;
						II0H[age] = rate;
						_II0H[age] = rate;
					} break;
					// Eighteen-month point-to-point over SP500 history, credited in only two of
					// every three offsets.
					case "18PTP": {
						decimal rate;
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						// Splits each run of three offsets into two back-to-back 18-month terms.
						// Offset 1 spans DateOfHistory plus 1 year minus 12 months to plus 1 year
						// plus 6 months, that is months 0 to 18. Offset 2 spans plus 2 years minus
						// 6 months to plus 2 years plus 12 months, that is months 18 to 36. Offset
						// 0 adds no dates.
						switch(yearOffset%3){
							case 0: break;
							case 1: pointDates.Add(startDate.AddMonths(-12)); pointDates.Add(startDate.AddMonths(6)); break;
							case 2: pointDates.Add(startDate.AddMonths(-6)); pointDates.Add(startDate.AddMonths(12)); break;
						}
						// With no dates nothing is written, so those ages keep the 0 from the
						// reset; rate is assigned and read only inside this block.
						if(pointDates.Count > 0){
							decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
							HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, pointDates, 0, ref startValue, ref endValue, ref averageValue);
							// The whole 18-month gain is stored as a single rate, through RateRaw:
							// a start of 2000 and an end of 2300 give 15.
							rate = startValue == 0 ? 0 : RateRaw(100*((endValue-startValue)/startValue));
							GI0H[age] = rate;
							_GI0H[age] = rate;
							II0H[age] = rate;
							_II0H[age] = rate;
						}
					} break;
				}
			}
		}
		// Slot 1 repeats slot 0's logic with CalcMethod1 and writes GI1H, _GI1H, II1H and _II1H.
		// The history start indices found above are shared by all five slots.
		TheDebug.AppendText("\r\nHistorical Rate\r\n  ("+CalcMethod1+")\r\n-----------------------\r\n");
			for(int age = AgeStart;age<AgeExpire;age++){
			int yearIndex = age-AgeStart;
			// Override is looked up by method name, not by slot, so two slots with the same method
			// name draw the same list with the same cycling index.
			if(Override.ContainsKey(CalcMethod1)){
				System.Collections.ArrayList iList = (System.Collections.ArrayList)Override[CalcMethod1];
				int iIndex; decimal iRate;
				// A list longer than the number of ages is only partly used, and a shorter one
				// repeats from its first rate.
				iIndex = (int)(yearIndex % iList.Count);
				iRate = (decimal)iList[iIndex];
				GI1H[age] = iRate;
				_GI1H[age] = iRate;
				II1H[age] = iRate;
				_II1H[age] = iRate;
			} else  {
				switch(CalcMethod1){
					case "PTP": {
						// years_show applies to every slot alike, so slots with different methods
						// still read the same history year for a given age.
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						pointDates.Add(startDate);
						pointDates.Add(startDate.AddYears(1));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, pointDates, 0, ref startValue, ref endValue, ref averageValue);
						decimal rate = startValue == 0 ? 0 : RateTruncate(100*((endValue-startValue)/startValue));
						GI1H[age] = rate;
						_GI1H[age] = rate;
						II1H[age] = rate;
						_II1H[age] = rate;
					} break;
					case "MA": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList monthDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						monthDates.Add(startDate); monthDates.Add(startDate.AddMonths(1)); monthDates.Add(startDate.AddMonths(2)); monthDates.Add(startDate.AddMonths(3)); monthDates.Add(startDate.AddMonths(4)); monthDates.Add(startDate.AddMonths(5));
						monthDates.Add(startDate.AddMonths(6)); monthDates.Add(startDate.AddMonths(7)); monthDates.Add(startDate.AddMonths(8)); monthDates.Add(startDate.AddMonths(9)); monthDates.Add(startDate.AddMonths(10)); monthDates.Add(startDate.AddMonths(11));
						monthDates.Add(startDate.AddMonths(12));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, ref startValue, ref endValue, ref averageValue);
						decimal rate = startValue == 0 ? 0 : RateTruncate(((averageValue/startValue) - 1)*100);
						GI1H[age] = rate;
						_GI1H[age] = rate;
						II1H[age] = rate;
						_II1H[age] = rate;
					} break;
					case "DA": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList dayDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						System.DateTime endDate = startDate.AddYears(1);
						int historyIndex = sp500Start;
						for(;historyIndex<HistorySP500.Count;){
							System.DateTime historyDate = ((HistoryValue)HistorySP500[historyIndex]).the_date;
							// The comparison is strict, so an entry dated exactly on startDate is
							// passed over and the list still opens with startDate.
							if(historyDate > startDate){
							   dayDates.Add(startDate);
							   break;
							}
							historyIndex++;
						}
						for(;historyIndex<HistorySP500.Count;){
							System.DateTime historyDate = ((HistoryValue)HistorySP500[historyIndex]).the_date;
							// An entry dated exactly on endDate is kept, because only a later date
							// ends the loop.
							if(historyDate > endDate){ break;}
							dayDates.Add(historyDate);
							historyIndex++;
						}
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, dayDates, 0, ref startValue, ref endValue, ref averageValue);
						decimal rate = startValue == 0 ? 0 : RateTruncate(((averageValue/startValue) - 1)*100);
						GI1H[age] = rate;
						_GI1H[age] = rate;
						II1H[age] = rate;
						_II1H[age] = rate;
					} break;
					case "MS": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList monthDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						monthDates.Add(startDate); monthDates.Add(startDate.AddMonths(1)); monthDates.Add(startDate.AddMonths(2)); monthDates.Add(startDate.AddMonths(3)); monthDates.Add(startDate.AddMonths(4)); monthDates.Add(startDate.AddMonths(5));
						monthDates.Add(startDate.AddMonths(6)); monthDates.Add(startDate.AddMonths(7)); monthDates.Add(startDate.AddMonths(8)); monthDates.Add(startDate.AddMonths(9)); monthDates.Add(startDate.AddMonths(10)); monthDates.Add(startDate.AddMonths(11));
						monthDates.Add(startDate.AddMonths(12));
						decimal rate;
						// Slot 1's MS rates use the GRateIndexed1 and IRateIndexed1 base and cap
						// fields, so each slot's settings affect only its own tables.
						rate = HistoryGainSum(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, GRateIndexed1BaseInt, GRateIndexed1CapInt);
						GI1H[age] = rate;
						_GI1H[age] = rate;
						rate = HistoryGainSum(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, IRateIndexed1BaseInt, IRateIndexed1CapInt);
						II1H[age] = rate;
						_II1H[age] = rate;
					} break;
					case "GPTP": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						pointDates.Add(startDate);
						pointDates.Add(startDate.AddYears(1));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						// Like every GPTP case, this reads gold prices and ignores the SP500 start
						// index.
						HistoryGainAverage(HistoryGLD, goldStart, DateOfRoof, DateOfHistory, pointDates, -1, ref startValue, ref endValue, ref averageValue);
						decimal rate = startValue == 0 ? 0 : RateRaw(100*((endValue-startValue)/startValue));
						GI1H[age] = rate;
						_GI1H[age] = rate;
						II1H[age] = rate;
						_II1H[age] = rate;
					} break;
					case "18PTP": {
						decimal rate;
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						// yearOffset is already reduced by years_show, so the three-offset pattern
						// restarts with each history cycle. With years_show 10, offsets 0, 3, 6
						// and 9 get no 18PTP rate, and offset 9 is followed by offset 0, so two
						// zero years fall together at the wrap.
						switch(yearOffset%3){
							case 0: break;
							case 1: pointDates.Add(startDate.AddMonths(-12)); pointDates.Add(startDate.AddMonths(6)); break;
							case 2: pointDates.Add(startDate.AddMonths(-6)); pointDates.Add(startDate.AddMonths(12)); break;
						}
						if(pointDates.Count > 0){
							decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
							HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, pointDates, 0, ref startValue, ref endValue, ref averageValue);
							rate = startValue == 0 ? 0 : RateRaw(100*((endValue-startValue)/startValue));
							GI1H[age] = rate;
							_GI1H[age] = rate;
							II1H[age] = rate;
							_II1H[age] = rate;
						}
					} break;
				}
			}
		}
		// Slot 2 uses the same structure with CalcMethod2 and writes the GI2H and II2H tables and
		// their copies.
		TheDebug.AppendText("\r\nHistorical Rate\r\n  ("+CalcMethod2+")\r\n-----------------------\r\n");
			for(int age = AgeStart;age<AgeExpire;age++){
			int yearIndex = age-AgeStart;
			if(Override.ContainsKey(CalcMethod2)){
				System.Collections.ArrayList kList = (System.Collections.ArrayList)Override[CalcMethod2];
				int kIndex;
				decimal kRate;
				// With two override rates, ages alternate between them: yearIndex 0, 2 and 4 take
				// the first rate, and 1, 3 and 5 take the second.
				kIndex = (int)(yearIndex % kList.Count);
				kRate = (decimal)kList[kIndex];
				GI2H[age] = kRate;
				_GI2H[age] = kRate;
				II2H[age] = kRate;
				_II2H[age] = kRate;
			} else  {
				switch(CalcMethod2){
					case "PTP": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						pointDates.Add(startDate);
						pointDates.Add(startDate.AddYears(1));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, pointDates, 0, ref startValue, ref endValue, ref averageValue);
						// A falling year gives a negative rate: a start of 1200 and an end of 1080
						// give 100*(-120/1200) = -10 before RateTruncate.
						decimal rate = startValue == 0 ? 0 : RateTruncate(100*((endValue-startValue)/startValue));
						GI2H[age] = rate;
						_GI2H[age] = rate;
						II2H[age] = rate;
						_II2H[age] = rate;
					} break;
					case "MA": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList monthDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						monthDates.Add(startDate); monthDates.Add(startDate.AddMonths(1)); monthDates.Add(startDate.AddMonths(2)); monthDates.Add(startDate.AddMonths(3)); monthDates.Add(startDate.AddMonths(4)); monthDates.Add(startDate.AddMonths(5));
						monthDates.Add(startDate.AddMonths(6)); monthDates.Add(startDate.AddMonths(7)); monthDates.Add(startDate.AddMonths(8)); monthDates.Add(startDate.AddMonths(9)); monthDates.Add(startDate.AddMonths(10)); monthDates.Add(startDate.AddMonths(11));
						monthDates.Add(startDate.AddMonths(12));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, ref startValue, ref endValue, ref averageValue);
						// An average below the start also goes negative: 950 over 1000 gives (0.95
						// - 1)*100 = -5.
						decimal rate = startValue == 0 ? 0 : RateTruncate(((averageValue/startValue) - 1)*100);
						GI2H[age] = rate;
						_GI2H[age] = rate;
						II2H[age] = rate;
						_II2H[age] = rate;
					} break;
					case "DA": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList dayDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						System.DateTime endDate = startDate.AddYears(1);
						// Each DA case restarts its scan at sp500Start for every age rather than
						// continuing from the previous age's position.
						int historyIndex = sp500Start;
						for(;historyIndex<HistorySP500.Count;){
							System.DateTime historyDate = ((HistoryValue)HistorySP500[historyIndex]).the_date;
							if(historyDate > startDate){
							   dayDates.Add(startDate);
							   break;
							}
							historyIndex++;
						}
						for(;historyIndex<HistorySP500.Count;){
							System.DateTime historyDate = ((HistoryValue)HistorySP500[historyIndex]).the_date;
							if(historyDate > endDate){ break;}
							dayDates.Add(historyDate);
							historyIndex++;
						}
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, dayDates, 0, ref startValue, ref endValue, ref averageValue);
						decimal rate = startValue == 0 ? 0 : RateTruncate(((averageValue/startValue) - 1)*100);
						GI2H[age] = rate;
						_GI2H[age] = rate;
						II2H[age] = rate;
						_II2H[age] = rate;
					} break;
					case "MS": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList monthDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						monthDates.Add(startDate); monthDates.Add(startDate.AddMonths(1)); monthDates.Add(startDate.AddMonths(2)); monthDates.Add(startDate.AddMonths(3)); monthDates.Add(startDate.AddMonths(4)); monthDates.Add(startDate.AddMonths(5));
						monthDates.Add(startDate.AddMonths(6)); monthDates.Add(startDate.AddMonths(7)); monthDates.Add(startDate.AddMonths(8)); monthDates.Add(startDate.AddMonths(9)); monthDates.Add(startDate.AddMonths(10)); monthDates.Add(startDate.AddMonths(11));
						monthDates.Add(startDate.AddMonths(12));
						decimal rate;
						// Slot 2's MS pair reads the GRateIndexed2 and IRateIndexed2 base and cap
						// values.
						rate = HistoryGainSum(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, GRateIndexed2BaseInt, GRateIndexed2CapInt);
						GI2H[age] = rate;
						_GI2H[age] = rate;
						rate = HistoryGainSum(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, IRateIndexed2BaseInt, IRateIndexed2CapInt);
						II2H[age] = rate;
						_II2H[age] = rate;
					} break;
					case "GPTP": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						pointDates.Add(startDate);
						pointDates.Add(startDate.AddYears(1));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistoryGLD, goldStart, DateOfRoof, DateOfHistory, pointDates, -1, ref startValue, ref endValue, ref averageValue);
						decimal rate = startValue == 0 ? 0 : RateRaw(100*((endValue-startValue)/startValue));
						GI2H[age] = rate;
						_GI2H[age] = rate;
						II2H[age] = rate;
						_II2H[age] = rate;
					} break;
					case "18PTP": {
						decimal rate;
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						// Offsets cycle 0, 1, 2 within each group of three, so at most two of
						// every three consecutive ages receive a rate here.
						switch(yearOffset%3){
							case 0: break;
							case 1: pointDates.Add(startDate.AddMonths(-12)); pointDates.Add(startDate.AddMonths(6)); break;
							case 2: pointDates.Add(startDate.AddMonths(-6)); pointDates.Add(startDate.AddMonths(12)); break;
						}
						if(pointDates.Count > 0){
							decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
							HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, pointDates, 0, ref startValue, ref endValue, ref averageValue);
							rate = startValue == 0 ? 0 : RateRaw(100*((endValue-startValue)/startValue));
							GI2H[age] = rate;
							_GI2H[age] = rate;
							II2H[age] = rate;
							_II2H[age] = rate;
						}
					} break;
				}
			}
		}
		// Slot 3 mirrors the earlier slots, using CalcMethod3 and the slot-3 arrays.
		TheDebug.AppendText("\r\nHistorical Rate\r\n  ("+CalcMethod3+")\r\n-----------------------\r\n");
			for(int age = AgeStart;age<AgeExpire;age++){
			int yearIndex = age-AgeStart;
			if(Override.ContainsKey(CalcMethod3)){
				System.Collections.ArrayList nList = (System.Collections.ArrayList)Override[CalcMethod3];
				int nIndex;
				decimal nRate;
				// The modulo keeps nIndex between 0 and nList.Count - 1, so every age maps to an
				// existing list position.
				nIndex = (int)(yearIndex % nList.Count);
				nRate = (decimal)nList[nIndex];
				GI3H[age] = nRate;
				_GI3H[age] = nRate;
				II3H[age] = nRate;
				_II3H[age] = nRate;
			} else  {
				switch(CalcMethod3){
					case "PTP": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						pointDates.Add(startDate);
						pointDates.Add(startDate.AddYears(1));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, pointDates, 0, ref startValue, ref endValue, ref averageValue);
						decimal rate = startValue == 0 ? 0 : RateTruncate(100*((endValue-startValue)/startValue));
						GI3H[age] = rate;
						_GI3H[age] = rate;
						II3H[age] = rate;
						_II3H[age] = rate;
					} break;
					case "MA": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList monthDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						monthDates.Add(startDate); monthDates.Add(startDate.AddMonths(1)); monthDates.Add(startDate.AddMonths(2)); monthDates.Add(startDate.AddMonths(3)); monthDates.Add(startDate.AddMonths(4)); monthDates.Add(startDate.AddMonths(5));
						monthDates.Add(startDate.AddMonths(6)); monthDates.Add(startDate.AddMonths(7)); monthDates.Add(startDate.AddMonths(8)); monthDates.Add(startDate.AddMonths(9)); monthDates.Add(startDate.AddMonths(10)); monthDates.Add(startDate.AddMonths(11));
						monthDates.Add(startDate.AddMonths(12));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, ref startValue, ref endValue, ref averageValue);
						decimal rate = startValue == 0 ? 0 : RateTruncate(((averageValue/startValue) - 1)*100);
						GI3H[age] = rate;
						_GI3H[age] = rate;
						II3H[age] = rate;
						_II3H[age] = rate;
					} break;
					case "DA": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList dayDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						System.DateTime endDate = startDate.AddYears(1);
						int historyIndex = sp500Start;
						for(;historyIndex<HistorySP500.Count;){
							System.DateTime historyDate = ((HistoryValue)HistorySP500[historyIndex]).the_date;
							// On finding the first later entry, the loop records startDate and
							// leaves historyIndex there, so the next loop begins with that entry.
							if(historyDate > startDate){
							   dayDates.Add(startDate);
							   break;
							}
							historyIndex++;
						}
						for(;historyIndex<HistorySP500.Count;){
							System.DateTime historyDate = ((HistoryValue)HistorySP500[historyIndex]).the_date;
							if(historyDate > endDate){ break;}
							dayDates.Add(historyDate);
							historyIndex++;
						}
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, dayDates, 0, ref startValue, ref endValue, ref averageValue);
						decimal rate = startValue == 0 ? 0 : RateTruncate(((averageValue/startValue) - 1)*100);
						GI3H[age] = rate;
						_GI3H[age] = rate;
						II3H[age] = rate;
						_II3H[age] = rate;
					} break;
					case "MS": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList monthDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						monthDates.Add(startDate); monthDates.Add(startDate.AddMonths(1)); monthDates.Add(startDate.AddMonths(2)); monthDates.Add(startDate.AddMonths(3)); monthDates.Add(startDate.AddMonths(4)); monthDates.Add(startDate.AddMonths(5));
						monthDates.Add(startDate.AddMonths(6)); monthDates.Add(startDate.AddMonths(7)); monthDates.Add(startDate.AddMonths(8)); monthDates.Add(startDate.AddMonths(9)); monthDates.Add(startDate.AddMonths(10)); monthDates.Add(startDate.AddMonths(11));
						monthDates.Add(startDate.AddMonths(12));
						decimal rate;
						// Slot 3's MS rates use the GRateIndexed3 and IRateIndexed3 base and cap
						// fields.
						rate = HistoryGainSum(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, GRateIndexed3BaseInt, GRateIndexed3CapInt);
						GI3H[age] = rate;
						_GI3H[age] = rate;
						rate = HistoryGainSum(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, IRateIndexed3BaseInt, IRateIndexed3CapInt);
						II3H[age] = rate;
						_II3H[age] = rate;
					} break;
					case "GPTP": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						pointDates.Add(startDate);
						pointDates.Add(startDate.AddYears(1));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						// goldStart was found from the same DateOfHistory as sp500Start, so both
						// histories are searched from the same point in time.
						HistoryGainAverage(HistoryGLD, goldStart, DateOfRoof, DateOfHistory, pointDates, -1, ref startValue, ref endValue, ref averageValue);
						decimal rate = startValue == 0 ? 0 : RateRaw(100*((endValue-startValue)/startValue));
						GI3H[age] = rate;
						_GI3H[age] = rate;
						II3H[age] = rate;
						_II3H[age] = rate;
					} break;
					case "18PTP": {
						decimal rate;
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						switch(yearOffset%3){
							case 0: break;
							case 1: pointDates.Add(startDate.AddMonths(-12)); pointDates.Add(startDate.AddMonths(6)); break;
							case 2: pointDates.Add(startDate.AddMonths(-6)); pointDates.Add(startDate.AddMonths(12)); break;
						}
						if(pointDates.Count > 0){
							decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
							HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, pointDates, 0, ref startValue, ref endValue, ref averageValue);
							rate = startValue == 0 ? 0 : RateRaw(100*((endValue-startValue)/startValue));
							GI3H[age] = rate;
							_GI3H[age] = rate;
							II3H[age] = rate;
							_II3H[age] = rate;
						}
					} break;
				}
			}
		}
		// Slot 4, the last of the five, follows the same pattern into the GI4H and II4H arrays and
		// their copies.
		TheDebug.AppendText("\r\nHistorical Rate\r\n  ("+CalcMethod4+")\r\n-----------------------\r\n");
			for(int age = AgeStart;age<AgeExpire;age++){
			int yearIndex = age-AgeStart;
			if(Override.ContainsKey(CalcMethod4)){
				System.Collections.ArrayList qList = (System.Collections.ArrayList)Override[CalcMethod4];
				int qIndex;
				decimal qRate;
				// Override lists are shared by name here as well, so a name already used by an
				// earlier slot yields the same rates by age.
				qIndex = (int)(yearIndex % qList.Count);
				qRate = (decimal)qList[qIndex];
				GI4H[age] = qRate;
				_GI4H[age] = qRate;
				II4H[age] = qRate;
				_II4H[age] = qRate;
			} else  {
				switch(CalcMethod4){
					case "PTP": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						pointDates.Add(startDate);
						pointDates.Add(startDate.AddYears(1));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, pointDates, 0, ref startValue, ref endValue, ref averageValue);
						decimal rate = startValue == 0 ? 0 : RateTruncate(100*((endValue-startValue)/startValue));
						GI4H[age] = rate;
						_GI4H[age] = rate;
						II4H[age] = rate;
						_II4H[age] = rate;
					} break;
					case "MA": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList monthDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						monthDates.Add(startDate); monthDates.Add(startDate.AddMonths(1)); monthDates.Add(startDate.AddMonths(2)); monthDates.Add(startDate.AddMonths(3)); monthDates.Add(startDate.AddMonths(4)); monthDates.Add(startDate.AddMonths(5));
						monthDates.Add(startDate.AddMonths(6)); monthDates.Add(startDate.AddMonths(7)); monthDates.Add(startDate.AddMonths(8)); monthDates.Add(startDate.AddMonths(9)); monthDates.Add(startDate.AddMonths(10)); monthDates.Add(startDate.AddMonths(11));
						monthDates.Add(startDate.AddMonths(12));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, ref startValue, ref endValue, ref averageValue);
						decimal rate = startValue == 0 ? 0 : RateTruncate(((averageValue/startValue) - 1)*100);
						GI4H[age] = rate;
						_GI4H[age] = rate;
						II4H[age] = rate;
						_II4H[age] = rate;
					} break;
					case "DA": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList dayDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						System.DateTime endDate = startDate.AddYears(1);
						int historyIndex = sp500Start;
						for(;historyIndex<HistorySP500.Count;){
							System.DateTime historyDate = ((HistoryValue)HistorySP500[historyIndex]).the_date;
							if(historyDate > startDate){
							   dayDates.Add(startDate);
							   break;
							}
							historyIndex++;
						}
						for(;historyIndex<HistorySP500.Count;){
							System.DateTime historyDate = ((HistoryValue)HistorySP500[historyIndex]).the_date;
							if(historyDate > endDate){ break;}
							dayDates.Add(historyDate);
							historyIndex++;
						}
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, dayDates, 0, ref startValue, ref endValue, ref averageValue);
						// A DA list that stays empty goes to HistoryGainAverage as is; the rate is
						// 0 only if startValue comes back 0.
						decimal rate = startValue == 0 ? 0 : RateTruncate(((averageValue/startValue) - 1)*100);
						GI4H[age] = rate;
						_GI4H[age] = rate;
						II4H[age] = rate;
						_II4H[age] = rate;
					} break;
					case "MS": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList monthDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						monthDates.Add(startDate); monthDates.Add(startDate.AddMonths(1)); monthDates.Add(startDate.AddMonths(2)); monthDates.Add(startDate.AddMonths(3)); monthDates.Add(startDate.AddMonths(4)); monthDates.Add(startDate.AddMonths(5));
						monthDates.Add(startDate.AddMonths(6)); monthDates.Add(startDate.AddMonths(7)); monthDates.Add(startDate.AddMonths(8)); monthDates.Add(startDate.AddMonths(9)); monthDates.Add(startDate.AddMonths(10)); monthDates.Add(startDate.AddMonths(11));
						monthDates.Add(startDate.AddMonths(12));
						decimal rate;
						// Slot 4's MS rates read the GRateIndexed4 and IRateIndexed4 base and cap
						// fields.
						rate = HistoryGainSum(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, GRateIndexed4BaseInt, GRateIndexed4CapInt);
						GI4H[age] = rate;
						_GI4H[age] = rate;
						rate = HistoryGainSum(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, monthDates, 0, IRateIndexed4BaseInt, IRateIndexed4CapInt);
						II4H[age] = rate;
						_II4H[age] = rate;
					} break;
					case "GPTP": {
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						pointDates.Add(startDate);
						pointDates.Add(startDate.AddYears(1));
						decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
						HistoryGainAverage(HistoryGLD, goldStart, DateOfRoof, DateOfHistory, pointDates, -1, ref startValue, ref endValue, ref averageValue);
						decimal rate = startValue == 0 ? 0 : RateRaw(100*((endValue-startValue)/startValue));
						GI4H[age] = rate;
						_GI4H[age] = rate;
						II4H[age] = rate;
						_II4H[age] = rate;
					} break;
					case "18PTP": {
						decimal rate;
						int yearOffset = (int)(yearIndex % years_show);
						System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
						System.DateTime startDate = DateOfHistory.AddYears(yearOffset);
						switch(yearOffset%3){
							case 0: break;
							case 1: pointDates.Add(startDate.AddMonths(-12)); pointDates.Add(startDate.AddMonths(6)); break;
							case 2: pointDates.Add(startDate.AddMonths(-6)); pointDates.Add(startDate.AddMonths(12)); break;
						}
						if(pointDates.Count > 0){
							decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
							HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, pointDates, 0, ref startValue, ref endValue, ref averageValue);
							// For offset 2 the window ends at startDate plus 12 months, which is
							// where the next offset's history year begins.
							rate = startValue == 0 ? 0 : RateRaw(100*((endValue-startValue)/startValue));
							GI4H[age] = rate;
							_GI4H[age] = rate;
							II4H[age] = rate;
							_II4H[age] = rate;
						}
					} break;
				}
			}
		}
		// Builds a reference series that ignores the five methods and Override. It always uses
		// SP500 point-to-point rates, truncated as in PTP.
		decimal growth = 0;
		decimal geometricMean = 0;
		// growth holds the compounded value of one unit and starts at 1, so the first year's
		// factor becomes the first stored product.
		growth = 1;
		for(int age = AgeStart; age<AgeExpire;age++){
			int yearIndex = age-AgeStart;
			System.Collections.ArrayList pointDates = new System.Collections.ArrayList();
			// Uses the same history-year cycling as the slot loops, so for each age SPH equals the
			// rate a PTP slot without an override computes.
			System.DateTime startDate = DateOfHistory.AddYears(yearIndex % years_show);
			pointDates.Add(startDate);
			pointDates.Add(startDate.AddYears(1));
			decimal startValue = 0; decimal endValue = 0; decimal averageValue = 0;
			HistoryGainAverage(HistorySP500, sp500Start, DateOfRoof, DateOfHistory, pointDates, 0, ref startValue, ref endValue, ref averageValue);
			decimal rate = startValue == 0 ? 0 : RateTruncate(100*((endValue-startValue)/startValue));
			SPH[age] = rate;
			// Each year multiplies growth by 1 + rate/100: rates of 10 and then -5 give 1.1 and
			// then 1.1*0.95 = 1.045. A rate of -100 makes growth 0, and it stays 0 for every later
			// year.
			SPGP[age] = growth = growth*(1 + rate/100);
			// Annualised rate over yearIndex+1 years, computed in double and converted back to
			// decimal. For growth 1.045 after two years, 1.045^(1/2) ≈ 1.0223, so SPGM ≈ 2.23. In
			// the first year it equals that year's rate.
			SPGM[age] = geometricMean = ((decimal)Math.Pow((double)growth,1.0/(yearIndex+1))-1)*100;
		}
	}
}
}
