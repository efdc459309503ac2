/*
 * Works out annuity payout figures for a list of payout options from rate tables. DoCalc receives
 * three Packet records and an action string. A PREPDATAIN action only turns the "Prep" shorthand
 * into option fields in DataIn and returns. Every other action resets DataOut, opens a Debug
 * writer, checks type, mode and state, and then dispatches. FIND, VALUES and PERIODLIMIT fill
 * TheRate through LoadRates before anything reads it, while GETINFO and VALID never touch the
 * tables. Table names are built from the key fields plus the mode or sex chosen in the same call,
 * and errors inside the main block go to the debug writer rather than out of DoCalc.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Library;

// ----------------------------------------------------------------------

namespace AnnOptionCalc
{
public class AnnOptionCalc : BaseCalc
{
	// ------------------------------------------------------------------
	// Functions

	private Debug TheDebug;
	/// <summary>
	/// Replaced with a new instance by each LoadRates call, so PeriodLimit and the VALUES option
	/// cases must run after LoadRates within the same DoCalc call.
	/// </summary>
	private Rate TheRate;

	/// <summary>
	/// Table-name fragments assigned inside DoCalc just before the action switch; PeriodLimit
	/// relies on key_mode having been set earlier in the same call.
	/// </summary>
	private string key_period, key_optiond, key_lifeonly, key_lifewith5, key_lifewith10, key_lifewith15, key_lifewith20;
	private string key_joint50, key_joint100;
	private string key_factor, key_lifeexp;
	private string key_mode, key_sex;

	public AnnOptionCalc()
	{
	AssemblyInfo AInfo = new AssemblyInfo();

	// Set Version Number, Comment, and Resource Path
	VNum = AInfo.Version.ToString();
	Comment = AInfo.Description;
	RPath = AInfo.RPath;

	// Overrides the assembly version read above, so DataOut "Version" carries this value.
	VNum = "1";
	}

	// ------------------------------------------------------------------

	public override void DoCalc(Packet DataPerson, Packet DataIn, Packet DataOut, string Action)
	{
	// This check and the whole PREPDATAIN branch sit outside the try block, so their exceptions
	// reach the caller instead of the debug writer.
	if (Action.Trim().Length == 0) throw new Exception("\"Action\" not valid");
	if (Action.Trim().ToUpper() == "PREPDATAIN")
		{
		// Used for "PREP" command, called before illustration starts
		// Preps "DataIn" record according to data in "Prep"
		// No debugging should be done here

		string p = DataIn.GetString("Prep");
		bool done = false;

		// The Prep text has already been copied into p, and everything this branch writes to
		// DataIn comes after this call.
		DataIn.Reset(); // Do this after accesing incoming data
		if (p.Trim().ToUpper() == "LIFE")
			{
			// Lifetime Income
			DataIn["AnnOption"] = "LifeOnly";
			done = true;
			}
		else if (p.Trim().ToUpper().StartsWith("LIFEWITH"))
			{
			// Lifetime Income With N years certain
			try {
				// Substring(8) takes the text after "LIFEWITH", so "LifeWith10" gives n = 10 and
				// the option "LifeWith10". Text that is not a number, or any value outside 5, 10,
				// 15 and 20, is swallowed by the empty catch and leaves done false.
				int n = System.Convert.ToInt32(p.Trim().Substring(8));
				if (n == 5 || n == 10 || n == 15 || n == 20)
					{
					DataIn["AnnOption"] = "LifeWith" + n.ToString();
					done = true;
					}
				}
			catch {}
			}
		else if (p.Trim().ToUpper().StartsWith("CERTAIN"))
			{
			// N Year Certain Period
			try {
				// Substring(7) takes the text after "CERTAIN", so "Certain12" gives option
				// "Period" with AnnPeriod 12. Only values from 1 to 20 are accepted.
				int n = System.Convert.ToInt32(p.Trim().Substring(7));
				if (0 < n && n <= 20)
					{
					DataIn["AnnOption"] = "Period";
					DataIn["AnnPeriod"] = n;
					done = true;
					}
				}
			catch {}
			}
		else if (p.Trim().ToUpper() == "JOINT50")
			{
			// Joint Life 50%
			DataIn["AnnOption"] = "Joint50";
			done = true;
			}
		else if (p.Trim().ToUpper() == "JOINT100")
			{
			// Joint Life 100%
			DataIn["AnnOption"] = "Joint100";
			done = true;
			}

		// Reached for any unmatched Prep text and for any number rejected above.
		if (!done) throw new Exception("Prep request \"" + p + "\" not supported.");
		return;
		}

	// Reset Data Out Record
	DataOut.Reset();
	DataOut["Version"] = VNum;

	// Setup debugging if requested
	string RDebug = string.Empty;
	if (DataIn.GetBoolean("Debug"))
		{
		// The debug file path sits under the resource path and is also returned in DataOut so the
		// caller can find it.
		RDebug = RPath + "Debug.txt";
		DataOut["Debug"] = RDebug;
		}
	TheDebug = new Debug(RDebug);

	// Main data processing
	try {
		// Get practical sex of client
		int sex = DataPerson.GetInt32("ClientSex");

		// Get state code - if code is missing or not valid, use standard
		string state = DataIn.GetString("PropStateCode").Trim().ToUpper();

		// Get immediate or deferred illustration
		int type = DataIn.GetInt32("Type");
		// Type 1 tightens the upper age limits of some options in GetAgeRange and the joint-age
		// minimum. It also changes which premium taxes apply.
		if (type < 0 || type > 1) throw new Exception("Invalid \"Type\"");

		// Get premium tax rates
		decimal tax_in = 0m, tax_out = 0m;
		// Both rates stay at zero for any state code that PremiumTax does not list.
		PremiumTax(state, type, ref tax_in, ref tax_out);

		// Get payment mode allowed
		int mode = DataIn.GetInt32("ModePay");
		if (mode < 0 || mode > 3) throw new Exception("Invalid \"ModePay\"");
		// Together with the range check, this leaves 3 as the only accepted value, so key_mode is
		// always "Monthly".
		if (mode != 3) throw new Exception("\"ModePay\" must be set to Monthly");

		// Source record keys
		key_period = "Period"; key_optiond = "OptionD";
		key_lifeonly = "LifeOnly";
		key_lifewith5 = "LifeWith5"; key_lifewith10 = "LifeWith10"; key_lifewith15 = "LifeWith15"; key_lifewith20 = "LifeWith20";
		key_joint50 = "Joint50"; key_joint100 = "Joint100";
		key_factor = "Factor"; key_lifeexp = "LifeExp";
		string[] key_array_mode = {"Annual", "SemiAnnual", "Quarterly", "Monthly"};
		string[] key_array_sex = {"Male", "Female"};
		// Fragments are joined into table names, for example key_lifeonly + key_mode gives
		// "LifeOnlyMonthly".
		key_mode = key_array_mode[mode];
		key_sex = key_array_sex[sex];

		// Perform specific task for action
		switch (Action.Trim().ToUpper())
			{
			// Returns fixed limits without loading any rate tables.
			case "GETINFO":
				DataOut["StateApproval"] = true;
				DataOut["AgeMin"] = 45;
				DataOut["AgeMax"] = 95;
				DataOut["PremSingleMin"] = 0;
				DataOut["PremSingleMax"] = 100000000;
				break;

			case "FIND":
				LoadRates();
				break;

			case "VALUES":
				// Get gross amount that is passed in
				decimal gross = System.Math.Round(DataIn.GetDecimal("AnnPremium"), 2);
				decimal cost = System.Math.Round(DataIn.GetDecimal("AnnCost"), 2);

				// Load rates
				LoadRates();

				// Set gross amount
				decimal vgross = gross;
				DataOut["AnnGross"] = vgross;

				// Set tax rate
				decimal ttax = 0m;
				// TaxMode 0, or any value other than 1 or 2, leaves ttax at 0.
				switch (DataIn.GetInt32("TaxMode"))
					{
					case 0:
						break;
					case 1: // in-state premium tax
						ttax = tax_in;
						break;
					case 2: // out-of-state premium tax
						ttax = tax_out;
						break;
					}
				// Tax rates are percentages, hence the 0.01. A gross of 100000.00 at 2.35 gives a
				// tax of 2350.00.
				decimal vtax = System.Math.Round(vgross * ttax * 0.01m, 2);
				DataOut["AnnTaxRate"] = ttax;
				DataOut["AnnTaxAmount"] = vtax;

				// Set load rate
				decimal tload = 0m;
				// tload is fixed at zero here, so vload is always 0.
				decimal vload = System.Math.Round(vgross * tload * 0.01m, 2);
				DataOut["AnnLoadRate"] = tload;
				DataOut["AnnLoadAmount"] = vload;

				// Set fee
				decimal vfee = 0m;
				DataOut["AnnFee"] = vfee;

				// Calculate net amount available after all deductions
				decimal vnet = vgross - vtax - vload - vfee;
				DataOut["AnnNet"] = vnet;

				// Show deductions
				TheDebug.AppendText("\r\nCalculate...\r\n");
				TheDebug.AppendText("  Gross       = " + vgross.ToString() + "\r\n");
				TheDebug.AppendText("  Tax Rate    = " + ttax.ToString() + "\r\n");
				TheDebug.AppendText("  Tax Amount  = " + vtax.ToString() + "\r\n");
				TheDebug.AppendText("  Load Rate   = " + tload.ToString() + "\r\n");
				TheDebug.AppendText("  Load Amount = " + vload.ToString() + "\r\n");
				TheDebug.AppendText("  Net         = " + vnet.ToString() + "\r\n\r\n");

				// Annuity payout for each option
				int size = 0;
				// If the AnnOption array is absent, size stays 0 and no per-option outputs are
				// written.
				if (DataIn.TestArray("AnnOption")) size = DataIn.SizeArray("AnnOption");
				for (int i = 0; i < size; i++)
					{
					string koption = DataIn.GetString("AnnOption", i);
					string kname = string.Empty;
					decimal kfactor = 0m;

					TheDebug.AppendText("  Option \"" + koption.PadRight(16) + "\" - ");

					// Any failure is rethrown with the option name attached. This leaves the loop,
					// and the outer catch reports it, so options after it are not processed.
					try {
						switch (koption)
							{
							case "Period":
								{
								// Client age allowed
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) throw new Exception("Invalid client annuitization age");

								// Period age allowed
								int period = DataIn.GetInt32("AnnPeriod");
								int p_min = 1, p_max = 20;
								if (period < p_min || period > p_max) throw new Exception("Invalid \"AnnPeriod\"");

								// Gross payout
								kfactor = TheRate.GetRate(key_period + key_mode, period);
								kname = "Fixed Period (" + period.ToString() + " Years)";
								break;
								}
							case "OptionD":
								{
								// Client age allowed
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) throw new Exception("Invalid client annuitization age");

								// Gross payout
								int par = 0;
								// A state-specific table is preferred when it exists. For state
								// "CA" and sex 0 that is "CA_OptionDFactorMale", otherwise
								// "OptionDFactorMale". Unlike the other options, OptionD tables
								// are keyed by sex rather than mode.
								if (TheRate.Exists(state + "_" + koption + key_factor + key_sex))
									{
									kfactor = TheRate.GetRate(state + "_" + koption + key_factor + key_sex, c1_age);
									par = (int)TheRate.GetRate(state + "_" + koption + key_lifeexp + key_sex, c1_age);
									}
								else
									{
									kfactor = TheRate.GetRate(koption + key_factor + key_sex, c1_age);
									par = (int)TheRate.GetRate(koption + key_lifeexp + key_sex, c1_age);
									}
								// The life-expectancy value is cast to int. A later OptionD entry
								// in the same list overwrites it.
								DataOut["OptionDMonths"] = par;
								kname = "Fixed Period, Not to Exceed Life Expectancy";
								break;
								}
							case "LifeOnly":
								{
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) throw new Exception("Invalid client annuitization age");
								kfactor = TheRate.GetRate(key_lifeonly + key_mode, c1_age);
								kname = "Life Income Only";
								break;
								}
							case "LifeWith5":
								{
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) throw new Exception("Invalid client annuitization age");
								kfactor = TheRate.GetRate(key_lifewith5 + key_mode, c1_age);
								kname = "Life Income With 5 Years Certain";
								break;
								}
							case "LifeWith10":
								{
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) throw new Exception("Invalid client annuitization age");
								kfactor = TheRate.GetRate(key_lifewith10 + key_mode, c1_age);
								kname = "Life Income With 10 Years Certain";
								break;
								}
							case "LifeWith15":
								{
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) throw new Exception("Invalid client annuitization age");
								kfactor = TheRate.GetRate(key_lifewith15 + key_mode, c1_age);
								kname = "Life Income With 15 Years Certain";
								break;
								}
							case "LifeWith20":
								{
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) throw new Exception("Invalid client annuitization age");
								kfactor = TheRate.GetRate(key_lifewith20 + key_mode, c1_age);
								kname = "Life Income With 20 Years Certain";
								break;
								}
							case "Joint50":
								{
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c2_age = DataIn.GetInt32("JointAnnAge");
								bool is_spouse = DataIn.GetBoolean("JointIsSpouse");

								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) throw new Exception("Invalid client annuitization age");

								int c2_min = c1_min, c2_max = c1_max;
								// For type 1 with a joint annuitant who is not the spouse, the
								// joint age must be at least the client age minus 10. A client
								// aged 70 gives a joint minimum of max(45, 60) = 60.
								if (type == 1 && !is_spouse) c2_min = System.Math.Max(c2_min, c1_age - 10);
								if (c2_age < c2_min || c2_age > c2_max) throw new Exception("Invalid joint annuitization age");

								// The joint age picks the table, for example
								// "Joint50Age60Monthly", and the client age picks the row.
								kfactor = TheRate.GetRate(key_joint50 + "Age" + c2_age.ToString() + key_mode, c1_age);
								kname = "Life & Survivor 50%, Life Only";
								break;
								}
							case "Joint100":
								{
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c2_age = DataIn.GetInt32("JointAnnAge");
								bool is_spouse = DataIn.GetBoolean("JointIsSpouse");

								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) throw new Exception("Invalid client annuitization age");

								int c2_min = c1_min, c2_max = c1_max;
								if (type == 1 && !is_spouse) c2_min = System.Math.Max(c2_min, c1_age - 10);
								if (c2_age < c2_min || c2_age > c2_max) throw new Exception("Invalid joint annuitization age");

								kfactor = TheRate.GetRate(key_joint100 + "Age" + c2_age.ToString() + key_mode, c1_age);
								kname = "Life & Survivor 100%, Life Only";
								break;
								}
							default:
								throw new Exception("Unknown option");
							}
						}
					catch (Exception e)
						{
						throw new Exception(e.Message + " for option \"" + koption + "\"");
						}

					DataOut["AnnName", i] = kname;
					DataOut["AnnFactor", i] = kfactor;
					// Factors apply per 1,000 of net, hence the 0.001. A factor of 5 on a net of
					// 97650.00 gives 488.25 before RoundDown.
					decimal kpayout = RoundDown(kfactor * vnet * 0.001m, 2);
					DataOut["AnnPayout", i] = kpayout;

					// Show non-diversified payout
					decimal kfactor2 = RoundDown(kfactor, 2);
					DataOut["AnnFactor2", i] = kfactor2;
					decimal kpayout2 = RoundDown(kfactor2 * vnet * 0.001m, 2);
					DataOut["AnnPayout2", i] = kpayout2;

					TheDebug.AppendText("Factor = " + kfactor.ToString() + ", Payout = " + kpayout.ToString() + "\r\n");
					}
				break;

			// Loads rates because PeriodLimit reads the Period and LifeOnly tables.
			case "PERIODLIMIT":
				LoadRates();
				int c_age = DataIn.GetInt32("ClientAnnAge");
				DataOut["Limit"] = PeriodLimit(c_age);
				break;

			// Only checks the client age range for each option. Joint age is not checked, no rates
			// are loaded, and an unknown option still throws.
			case "VALID":
				// Find valid/invalid options
				int size2 = 0;
				if (DataIn.TestArray("AnnOption")) size2 = DataIn.SizeArray("AnnOption");
				for (int i = 0; i < size2; i++)
					{
					bool kvalid = true;
					string koption = DataIn.GetString("AnnOption", i);
					try {
						switch (koption)
							{
							case "Period":
								{
								// Client age allowed
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) kvalid = false;
								break;
								}
							case "OptionD":
								{
								// Client age allowed
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) kvalid = false;
								break;
								}
							case "LifeOnly":
								{
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) kvalid = false;
								break;
								}
							case "LifeWith5":
								{
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) kvalid = false;
								break;
								}
							case "LifeWith10":
								{
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) kvalid = false;
								break;
								}
							case "LifeWith15":
								{
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) kvalid = false;
								break;
								}
							case "LifeWith20":
								{
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) kvalid = false;
								break;
								}
							case "Joint50":
								{
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) kvalid = false;
								break;
								}
							case "Joint100":
								{
								int c1_age = DataIn.GetInt32("ClientAnnAge");
								int c1_min = 0, c1_max = 0;
								GetAgeRange(koption, type, ref c1_min, ref c1_max);
								if (c1_age < c1_min || c1_age > c1_max) kvalid = false;
								break;
								}
							default:
								throw new Exception("Unknown option");
							}
						}
					catch (Exception e)
						{
						throw new Exception(e.Message + " for option \"" + koption + "\"");
						}
					DataOut["AnnValid", i] = kvalid;
					}
				break;

			default:
				throw new Exception("Unknown action \"" + Action + "\"");
			}
		}
	catch (Exception ex)
		{
		// Errors are recorded in the debug output and DoCalc returns normally. EndOfData runs
		// after both success and failure.
		TheDebug.Exception(ex.Message);
		}
	// End

	TheDebug.EndOfData();
	}

	// ------------------------------------------------------------------

	private void LoadRates()
	{
	TheDebug.AppendText("\r\nLoad Rates...\r\n");
	// A fresh Rate per call, with both XML resources read into this same instance under the "Rate"
	// markup.
	TheRate = new Rate();
	ResLoad RL = new ResLoad();
	TheRate.MarkupIn(RL.LoadString(RPath + "AnnOptionCalc.NETRes|" + "AnnOptionRate.xml"), "Rate");
	TheRate.MarkupIn(RL.LoadString(RPath + "AnnOptionCalc.NETRes|" + "OptionDRate.xml"), "Rate");
	}

	private int PeriodLimit(int c_age)
	{
	int max_period = 0;

	// Ages below 10 and above 95 return at once without reading tables. Otherwise the loop counts
	// down from 20 and returns the first period whose factor is not below the life-only factor for
	// the age, or 0 if none qualifies.
	if (c_age < 10) return 20;
	if (c_age > 95) return 0;

	// find largest period where lifetime factor for period is less than lifetime factor for life only
	max_period = 20;
	while (TheRate.GetRate(key_period + key_mode, max_period) < TheRate.GetRate(key_lifeonly + key_mode, c_age))
		{
		max_period--;
		if (max_period == 0) break;
		}
	return max_period;
	}

	private void GetAgeRange(string option, int type, ref int c_min, ref int c_max)
	{
	// These defaults of 0 to 99 are what "Period" keeps. Unknown options throw, and type 1 lowers
	// the maximum for LifeWith10, LifeWith15 and LifeWith20 to 90, 83 and 77.
	c_min = 0;
	c_max = 99;

	switch (option)
		{
		case "OptionD":
			c_min = 45; c_max = 95;
			break;
		case "LifeOnly":
			c_min = 10; c_max = 95;
			break;
		case "LifeWith5":
			c_min = 10; c_max = 95;
			break;
		case "LifeWith10":
			c_min = 10; c_max = 95;
			if (type == 1) c_max = 90;
			break;
		case "LifeWith15":
			c_min = 10; c_max = 95;
			if (type == 1) c_max = 83;
			break;
		case "LifeWith20":
			c_min = 10; c_max = 95;
			if (type == 1) c_max = 77;
			break;
		case "Joint50":
			c_min = 45; c_max = 95;
			break;
		case "Joint100":
			c_min = 45; c_max = 95;
			break;
		case "Period":
			break;
		default:
			throw new Exception("Unknown option");
		}
	return;
	}

	private void PremiumTax(string state, int type, ref decimal tax_in, ref decimal tax_out)
	{
	// Only the states listed set a rate, and CA is the only one that sets an out-of-state rate for
	// type 1. Under type 1 no rate is set for NV, SD or WY.
	switch (state)
		{
		default:
			break;
		case "CA":
			if (type == 0) tax_out = 2.35m;
			else tax_out = 0.50m;
			break;
		case "NV":
			if (type == 0) tax_out = 3.50m;
			break;
		case "PR":
			tax_in = 1.00m;
			break;
		case "SD":
			if (type == 0) tax_in = 1.25m;
			break;
		case "VI":
			tax_in = 5.00m;
			break;
		case "WV":
			tax_in = 1.00m;
			break;
		case "WY":
			if (type == 0) tax_in = 1.00m;
			break;
		}
	return;
	}

} // End of class
} // End of namespace
