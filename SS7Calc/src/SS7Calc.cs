/*
 * Validates an annuity proposal against a product profile and then, depending on Action, reports
 * product limits, searches for a premium or withdrawal that hits a target value, or projects
 * guaranteed and illustrated values by attained age. DoCalc loads inputs, rates, bonuses,
 * surrender charges and state tax into instance fields and writes the outputs every action shares.
 * DoGuaranteed and DoIllustrated read those fields and fill parallel per-age arrays, using
 * GCalcObj and ICalcObj for running balances and ModalTransStart and ModalTransEnd to spread each
 * year's payments over twelve months. DoExampleAnn and the IncomeMode 2 branch pass projected
 * amounts to an external annuity calculator through BaseCalcLoad.Invoke. The projections depend on
 * fields that DoCalc sets earlier in the same call.
 */
using System;
using Library;

namespace SS7Calc
{
/// <summary>
/// DoCalc leaves every input, rate and projected array in instance fields, so DoGuaranteed,
/// DoIllustrated and DoExampleAnn see only what the latest DoCalc call loaded. The FIND action also
/// shortens AgeStop in place.
/// </summary>
public class SS7Calc : ProdCalc
{
	System.DateTime Today;
	System.DateTime DateOfProposal;
	string StateCode;
	string StateName;
	string specific;
	string ProdIndex;
	/// <summary>
	/// When true, FIND compares the target with the start-of-year (underscore) array at the target
	/// age instead of the end-of-year one.
	/// </summary>
	bool BOY;

	/// <summary>
	/// AgeStart and AgeStop bound every per-age loop as the range from AgeStart up to but not
	/// including AgeStop. The arrays below have 100 slots indexed by attained age, so AgeStop must
	/// stay at or below 100.
	/// </summary>
	int AgeStart;
	int AgeStop;
	int Sex;
	int Type;
	bool NonMVA;
	decimal Premium;
	int ModePrem;
	/// <summary>
	/// Planned amount per payment for each attained age; ModePrem decides which months of that year
	/// receive it.
	/// </summary>
	decimal[] MP = new decimal[100];
	int ModeWith;
	decimal[] MW = new decimal[100];
	string WithType;
	int IncomeMode;
	/// <summary>
	/// Payments per year for modes 0 to 3 (1, 2, 4, 12); ModePrem and ModeWith index into it, as
	/// IncomeMode-style codes index IndexMode.
	/// </summary>
	int[] Frequency = new int[4];
	string[] IndexMode = new string[4];
	string[] IndexType = new string[2];

	int Period;
	int Principal;
	/// <summary>
	/// Escalation increments for contract years 1 to Period, read only when an Escalate block
	/// exists; with ten slots it fits a Period of at most ten.
	/// </summary>
	decimal[] ER = new decimal[10];

	// interest
	decimal GRate;
	/// <summary>
	/// IRate ends as the profile rate plus any tiered bonus rate. GRate, the per-state rate above,
	/// is what the guaranteed projection credits after the guarantee period, and both projections
	/// use it to grow MV and to discount AV for the SV1 and MSV figures.
	/// </summary>
	decimal IRate;
	decimal CMT5;
	decimal IndexSpread;
	decimal IndexRate;
	bool Escalate;
	decimal RateBonusRate;
	int RateBonusYears;
	decimal PremBonusRate;
	int PremBonusYears;
	decimal TierBonusRate;
	decimal TierBonusAmount;

	// outlays
	decimal MinBalance;
	/// <summary>
	/// FreeMode picks the base of the yearly free amount: 1 the start-of-year AV, 2 total premiums,
	/// 3 total interest; any other value leaves it zero. A FreeTotal of zero keeps the free amount
	/// from accumulating across years.
	/// </summary>
	int FreeMode;
	decimal FreeRate;
	int FreeTotal;
	int FreeYear;
	/// <summary>
	/// Plain arrays hold end-of-year figures and underscore twins hold the figures captured at the
	/// start of the same year. The exceptions are AP and AW, whose twins are overwritten with the
	/// year's own totals before being stored.
	/// </summary>
	decimal[] AP = new decimal[100];
	decimal[] _AP = new decimal[100];
	decimal[] TP = new decimal[100];
	decimal[] _TP = new decimal[100];
	decimal[] GW = new decimal[100];
	decimal[] _GW = new decimal[100];
	decimal[] GR = new decimal[100];
	decimal[] _GR = new decimal[100];
	decimal[] GI = new decimal[100];
	decimal[] _GI = new decimal[100];
	decimal[] GAV = new decimal[100];
	decimal[] _GAV = new decimal[100];
	decimal[] GMIR = new decimal[100];
	decimal[] _GMIR = new decimal[100];
	decimal[] GFW = new decimal[100];
	decimal[] _GFW = new decimal[100];
	decimal[] GSV = new decimal[100];
	decimal[] _GSV = new decimal[100];
	decimal[] GCVT = new decimal[100];
	decimal[] _GCVT = new decimal[100];
	decimal[] GMSV = new decimal[100];
	decimal[] _GMSV = new decimal[100];
	decimal[] GSV0 = new decimal[100];
	decimal[] _GSV0 = new decimal[100];
	decimal[] GSV1 = new decimal[100];
	decimal[] _GSV1 = new decimal[100];
	decimal[] IW = new decimal[100];
	decimal[] _IW = new decimal[100];
	decimal[] IR = new decimal[100];
	decimal[] _IR = new decimal[100];
	decimal[] II = new decimal[100];
	decimal[] _II = new decimal[100];
	decimal[] IAV = new decimal[100];
	decimal[] _IAV = new decimal[100];
	decimal[] IFW = new decimal[100];
	decimal[] _IFW = new decimal[100];
	decimal[] IMVA = new decimal[100];
	decimal[] _IMVA = new decimal[100];
	decimal[] ISA = new decimal[100];
	decimal[] _ISA = new decimal[100];
	decimal[] ISV = new decimal[100];
	decimal[] _ISV = new decimal[100];
	decimal[] ISV0 = new decimal[100];
	decimal[] _ISV0 = new decimal[100];
	decimal[] ISV1 = new decimal[100];
	decimal[] _ISV1 = new decimal[100];
	/// <summary>
	/// Age at which each projection stopped: AgeStop when the value never ran out, one past the
	/// first age whose AV fell to zero or below, or AgeStart when there was no premium at all.
	/// </summary>
	int GLapse;
	int ILapse;

	// surr chg & tax
	int SurrMode;
	/// <summary>
	/// Counts the leading nonzero Year_n charges of the matching surrender schedule.
	/// </summary>
	int SurrYears;
	/// <summary>
	/// Surrender-charge percentages by attained age; RMD below holds per-age divisors from RMDCalc,
	/// where a zero divisor means no withdrawal that year.
	/// </summary>
	decimal[] SC = new decimal[100];
	decimal[] RMD = new decimal[100];
	/// <summary>
	/// All four are percentages or multipliers. TaxIn is taken off each credited premium through
	/// PInt, and NetIn and NetOut turn the tax percentages into factors, e.g. TaxIn 1.25 gives
	/// NetIn 0.9875.
	/// </summary>
	decimal TaxIn;
	decimal TaxOut;
	decimal NetIn;
	decimal NetOut;

	public SS7Calc()
	{
		// Version, Description and RPath come from AssemblyInfo, and RPath is the location passed
		// to every BaseCalcLoad.Invoke call. VNum ends as "1" because the final assignment
		// replaces the assembly version string.
		var info = new AssemblyInfo();
		VNum = info.Version.ToString();
		Comment = info.Description;
		RPath = info.RPath;
		VNum = "1";
	}

	/// <summary>
	/// Runs in two phases. The first validates inputs, loads every rate, bonus, charge and tax into
	/// fields, and writes the shared outputs. The second acts on Action (GETINFO, FIND or VALUES,
	/// in any letter case). With GETINFO, date, state, age, premium and withdrawal limit failures
	/// are tolerated so product limits can still be reported, while bad ClientSex, Type, ModePrem
	/// or ModeWith codes still throw.
	/// </summary>
	public override void DoCalc(ProdProfile Profile, Packet DataPerson, Packet DataIn, Packet DataOut, string Action)
	{
		if(Action.Trim().Length == 0) { throw new Exception("\"Action\" not valid"); }

		int I,J,K;
		string SpecialCode;
		decimal Sum,Factor;
		bool GetInfo = false;
		if(Action.Trim().ToUpper() == "GETINFO") { GetInfo = true; }

		bool HomeOffice = DataIn.GetBoolean("HomeOffice");
		// Mode and type lookup tables are refilled on every call before anything indexes them.
		Frequency[0] = 1; Frequency[1] = 2; Frequency[2] = 4; Frequency[3] = 12;
		IndexMode[0] = "Annually"; IndexMode[1] = "Semiannually"; IndexMode[2] = "Quarterly"; IndexMode[3] = "Monthly";
		IndexType[0] = "NonQualified"; IndexType[1] = "Qualified";
		Today = System.DateTime.Today;
		DateOfProposal = Today;
		// Proposal date defaults to today when the input gives none.
		if(DataIn.TestValue("DateOfProposal")) { DateOfProposal = DataIn.GetDateTime("DateOfProposal"); }
		ProdIndex = Profile.GetString("Index");
		BOY = (Profile.GetInt32("BOY") == 0 ? false : true);
		var DateOn = Profile.GetData("DateOn");
		var DateOff = Profile.GetData("DateOff");
		bool NotActive = false;
		// The product is active only when DateOn is a date on or before the proposal date and
		// DateOff is either not a date or later than the proposal date. A DateOn that is missing
		// or not a date makes the product inactive.
		if(DateOn is System.DateTime && DateOfProposal >= (System.DateTime)DateOn) { if(DateOff is System.DateTime && DateOfProposal >= (System.DateTime)DateOff) { NotActive = true; } }
		else { NotActive = true; }
		if(NotActive)
			if(!GetInfo)
				throw new Exception("Product \"" + ProdIndex + "\" not active on " + DateOfProposal.ToString("d"));
		StateCode = DataIn.GetString("PropStateCode").Trim().ToUpper();
		StateName = DataIn.GetString("PropStateName");
		bool StateApproval = true;
		// A zero state entry marks the product unapproved there; GETINFO still reports
		// StateApproval as false instead of throwing.
		if(Profile.GetInt32("State()." + StateCode) == 0)
		{
			StateApproval = false;
			if(!GetInfo)
				throw new Exception("Product \"" + ProdIndex + "\" not available in state \"" + StateCode + "\"");
		}
		// Prefix for state-specific profile keys, tried first by the tiered bonus lookup below.
		specific = "StateSpecific(" + StateCode + ").";
		if(DataPerson.TestValue("ClientDOB"))
		{
			var DOB = DataPerson.GetDateTime("ClientDOB");
			// Age().Mode 1 uses age nearest birthday; 0 and any other value use age last birthday.
			// ClientAge is read only when no ClientDOB is given.
			switch (Profile.GetInt32("Age().Mode"))
			{
				case 0:
				default:AgeStart = Library.PersonAge.CalcAgeLast(DOB, DateOfProposal); break;
				case 1:AgeStart = Library.PersonAge.CalcAgeNearest(DOB, DateOfProposal); break;
			}
		} 
		else
		{
			AgeStart = DataPerson.GetInt32("ClientAge");
		}
		int AgeMin = Profile.GetInt32("Age().IssueMin");
		int AgeMax = Profile.GetInt32("Age().IssueMax");
		// The issue-age range is inclusive at both ends.
		if(AgeStart < AgeMin || AgeStart > AgeMax) { if(!GetInfo) { throw new Exception("Product \"" + ProdIndex + "\" not available at age " + AgeStart.ToString()); } }
		AgeStop = Profile.GetInt32("Age().Expire");
		Sex = DataPerson.GetInt32("ClientSex");
		if(Sex < 0 || Sex > 1) { throw new Exception("Invalid \"ClientSex\""); }
		Type = DataIn.GetInt32("Type");
		// Type indexes IndexType, so 0 selects the NonQualified outlay keys and 1 the Qualified
		// ones. It also changes several state taxes and the example annuitization ages.
		if(Type < 0 || Type > 1) { throw new Exception("Invalid \"Type\""); }
		NonMVA = false;
		// A product index containing "NonMVA" turns off the MVA term in the illustrated projection
		// and leaves CMT5, IndexSpread and IndexRate out of the output.
		if(ProdIndex.IndexOf("NonMVA") != -1) { NonMVA = true; }
		Premium = DataIn.GetDecimal("Premium");
		decimal PremMin = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").PremSingleMin");
		decimal PremMax = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").PremSingleMax");
		// A zero maximum means no cap and becomes 100,000,000. The age caps then replace the
		// profile maximum outright: issue ages 76 to 80 get 750,000 and ages above 80 get 500,000,
		// even when the profile figure was lower.
		if(PremMax == 0M) { PremMax = 100000000M; }
		if(AgeStart > 75) { PremMax = 750000M; if(AgeStart > 80) { PremMax = 500000M; } }
		// HomeOffice skips the limits. A zero single premium is not checked, because premiums may
		// come through MP instead.
		if(!HomeOffice && Premium > 0M) 
		{ 
			if(Premium < PremMin || Premium > PremMax)
			{
				if(!GetInfo)
					throw new Exception("\"Premium\" must be from " + PremMin.ToString() + " to " + PremMax.ToString());
			}
		}
		ModePrem = DataIn.GetInt32("ModePrem");
		if(ModePrem < 0 || ModePrem > 3) { throw new Exception("Invalid \"ModePrem\""); }
		MP.Initialize();
		// The profile's flexible minimum is annual and is split by payment frequency, e.g. 1,200
		// paid monthly gives 100 per payment. The maximum is applied per payment without
		// splitting.
		decimal MinPrem = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").PremFlexMin") / Frequency[ModePrem];
		decimal MaxPrem = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").PremFlexMax");
		if(MaxPrem == 0M) { MaxPrem = 100000000M; }
		if(AgeStart > 75) { MaxPrem = 750000M; if(AgeStart > 80) { MaxPrem = 500000M; } }
		// Zero entries mean no payment that year and skip the range check.
		for(I = AgeStart; I < AgeStop; I++)
		{
			MP[I] = DataIn.GetDecimal("MP", I);
			if(!HomeOffice && MP[I] > 0M) { if(MP[I] < MinPrem || MP[I] > MaxPrem) 
				{ if(!GetInfo) throw new Exception("MP[" + I.ToString() + "] must be from " + MinPrem.ToString() + " to " + MaxPrem.ToString()); } }
		}
		ModeWith = DataIn.GetInt32("ModeWith");
		if(ModeWith < 0 || ModeWith > 3) { throw new Exception("Invalid \"ModeWith\""); }
		MW.Initialize();
		decimal MinWith = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").WithMin");
		decimal MaxWith = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").WithMax");
		if(MaxWith == 0M) { MaxWith = 100000000M; }
		FreeYear = Profile.GetInt32("FreeWith().Year");
		for(I = AgeStart; I < AgeStop; I++)
		{
			MW[I] = DataIn.GetDecimal("MW", I);
			if(!HomeOffice && MW[I] > 0M) { if(MW[I] < MinWith || MW[I] > MaxWith) 
				{ if(!GetInfo) throw new Exception("MW[" + I.ToString() + "] must be from " + MinWith.ToString() + " to " + MaxWith.ToString()); } }
		}
		// Some premium must exist, either as the single Premium or as a planned payment in the
		// first year.
		if(Premium == 0M && MP[AgeStart] == 0M) { if(!GetInfo) throw new Exception("No premium given"); }
		WithType = DataIn.GetString("WithType").Trim().ToUpper();
		// A blank type defaults to AMOUNT, which withdraws MW as given. INTEREST, FREE and RMD
		// recompute the scheduled amounts month by month in the projections, and any other text
		// turns withdrawals off.
		if(WithType.Length == 0) { WithType = "AMOUNT"; }
		if(WithType == "RMD")
		{
			// One RMDCalc run per age fills RMD. The same three packets are reused with only
			// ClientAge changed, and RMDFactor is read from p3 after each run.
			var p1 = new Packet();
			var p2 = new Packet();
			var p3 = new Packet();
			for(I = AgeStart; I < AgeStop; I++)
			{
				p1["ClientAge"] = I;
				BaseCalcLoad.Invoke(RPath,"RMDCalc",p1,p2,p3,"ULTFactor");
				RMD[I] = p3.GetDecimal("RMDFactor");
			}
		}
		IncomeMode = 0;
		// An explicit IncomeMode must be 0, 1 or 2, and 2 drops back to 0 without an AnnOption
		// array. Otherwise the mode is inferred: LIBR data or a LIBROption array implies 1, and an
		// AnnOption array alone implies 2.
		if(DataIn.TestValue("IncomeMode"))
		{
			IncomeMode = DataIn.GetInt32("IncomeMode");
			switch(IncomeMode)
			{
				case 0: break;
				case 1: break;
				case 2: 
					if(!DataIn.TestArray("AnnOption")) {IncomeMode = 0; }
					break;
				default: throw new Exception("Invalid \"IncomeMode\" {Unknown}");
			}
		}
		else
		{
			if(DataIn.GetInt32("LIBR") > 0 || DataIn.GetString("LIBRCode").Length > 0)
			{
				IncomeMode = 1;
			}
			else if(DataIn.TestArray("LIBROption")) { IncomeMode = 1; }
			else if(DataIn.TestArray("AnnOption")) { IncomeMode = 2; }
		}

		// Mode 1 is rejected here for every action, and mode 2 needs an Annuitize block in the
		// profile.
		if(IncomeMode == 1) { throw new Exception("Income Rider not yet supported."); }
		if(IncomeMode == 2 && !Profile.Exists("Annuitize().Root")) { throw new Exception("Invalid \"IncomeMode\" {Annuitization not available}"); }
		
		FreeMode = Profile.GetInt32("FreeWith().Mode");
		FreeRate = Profile.GetDecimal("FreeWith().Rate");
		FreeTotal = Profile.GetInt32("FreeWith().Cumulative");
		FreeYear = Profile.GetInt32("FreeWith().Year");

		// Period is the guarantee length in years. It is used as a modulus in the surrender repeat
		// and in both projections, so it must be positive.
		Period = Profile.GetInt32("Guarantee().Period");
		Principal = Profile.GetInt32("Guarantee().Principal");
		GRate = Profile.GetDecimal("StateRate()." + StateCode);
		IRate = Profile.GetDecimal("InterestRate().Rate");

		if(!NonMVA)
		{
			CMT5 = Profile.GetDecimal("MVA().CMT5");
			IndexSpread = Profile.GetDecimal("MVA().IndexSpread");
			// IndexRate drives the illustrated MVA factor.
			IndexRate = CMT5 + IndexSpread;
		}

		if(Profile.Exists("Escalate().Root"))
		{
			Escalate = true;
			// ER[I] holds the increment for contract year I + 1, read from Year_1 onward.
			for(I = 0; I < Period; I++)
			{
				J = I + 1;
				ER[I] = Profile.GetDecimal("Escalate().Year_" + J.ToString());
			}
		}
		// bonus rate
		if(Profile.Exists("BonusRate().Root"))
		{
			// A state-specific InterestRate block overrides the base bonus rate; the bonus years
			// always come from the base block.
			RateBonusRate = Profile.GetDecimal("BonusRate().Rate");
			if(Profile.Exists("BonusRate().InterestRate(" + StateCode + ").Root")) { RateBonusRate = Profile.GetDecimal("BonusRate().InterestRate(" + StateCode + ").Rate"); }
			RateBonusYears = Profile.GetInt32("BonusRate().Years");
		}
		// single bonus premium
		if(Profile.Exists("BonusPremium().Root"))
		{
			// The premium bonus comes from one source, in priority order: a flat block, then age
			// bands, then amount bands. A flat BonusPremium block whose state flag is not 1 gives
			// no bonus, and the band sources are then not tried.
			if(Profile.GetInt32("BonusPremium().State()." + StateCode) == 1)
			{
				PremBonusRate = Profile.GetDecimal("BonusPremium().Rate");
				PremBonusYears = Profile.GetInt32("BonusPremium().Years");
			}
		}
		// age based bonus premium
		else if(Profile.Exists("BonusPremAge(1).Root"))
		{
			// The first band with AgeFrom <= AgeStart < AgeTo wins; if no band matches, there is
			// no bonus.
			var Index = 1;
			while(true)
			{
				var Root = "BonusPremAge(" + Index.ToString() + ").";
				if(!Profile.Exists(Root + "Root")) { break; }
				var AgeFrom = Profile.GetInt32(Root + "AgeFrom");
				var AgeTo = Profile.GetInt32(Root + "AgeTo");
				if(AgeStart >= AgeFrom && AgeStart < AgeTo)
				{
					PremBonusRate = Profile.GetDecimal(Root + "Rate");
					PremBonusYears = Profile.GetInt32(Root + "Years");
					break;
				}
				Index = Index + 1;
			}
		}
		// premium amount based bonus premium
		else if(Profile.Exists("BonusPremAmount(1).Root"))
		{
			// Bands are walked while the single premium reaches each Amount, so the last band
			// reached wins, and the bands must ascend. Example: amounts 100,000 and 250,000 with a
			// premium of 300,000 end on band 2, while 50,000 gets no bonus.
			var Index = 1;
			while(true)
			{
				var Root = "BonusPremAmount(" + Index.ToString() + ").";
				if(!Profile.Exists(Root + "Root") || DataIn.GetDecimal("Premium") < Profile.GetDecimal(Root + "Amount")) { break; }
				PremBonusRate = Profile.GetDecimal(Root + "Rate");
				PremBonusYears = Profile.GetInt32(Root + "Years");
				Index = Index + 1;
			}
		}

		// tiered bonus
		SpecialCode = specific;
		// A state-specific single BonusAmount block is preferred to the generic one, and it
		// applies only when the premium reaches its Amount. Numbered bands, again state-specific
		// first, are tried only when neither single block exists.
		if(!Profile.Exists(SpecialCode + "BonusAmount().Root")) { SpecialCode = string.Empty; }
		if(Profile.Exists(SpecialCode + "BonusAmount().Root"))
		{
			if(DataIn.GetDecimal("Premium") >= Profile.GetDecimal(SpecialCode + "BonusAmount().Amount"))
			{
				TierBonusRate = Profile.GetDecimal(SpecialCode + "BonusAmount().Rate");
				TierBonusAmount = Profile.GetDecimal(SpecialCode + "BonusAmount().Amount");
			}
		}
		else
		{
			SpecialCode = specific;
			if(!Profile.Exists(SpecialCode + "BonusAmount(1).Root")) { SpecialCode = string.Empty; }
			if(Profile.Exists(SpecialCode + "BonusAmount(1).Root"))
			{
				// Same upward walk as the amount bands: the highest band the premium reaches sets
				// both rate and amount.
				var Index = 1;
				while(true)
				{
					var Root = SpecialCode + "BonusAmount(" + Index.ToString() + ").";
					if(!Profile.Exists(Root + "Root") || DataIn.GetDecimal("Premium") < Profile.GetDecimal(Root + "Amount")) { break; }
					TierBonusRate = Profile.GetDecimal(Root + "Rate");
					TierBonusAmount = Profile.GetDecimal(Root + "Amount");
					Index = Index + 1;
				}
			}
		}


		// Folding the tier bonus into IRate means both projections and the IRate output already
		// include it.
		IRate = IRate + TierBonusRate;			// add tiered bonus

		MinBalance = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").MinBalance");

		SurrMode = Profile.GetInt32("SurrCharge().Mode");
		SurrYears = 0;
		// Finds the first SurrSchedule band containing AgeStart, copies Year_1, Year_2 and onward
		// into SC by age until a zero charge, then optionally repeats. With no matching band,
		// SurrYears stays zero and SC stays all zero.
		I = 1;
		while(true)
		{
			var Root = "SurrSchedule(" + I.ToString() + ").";
			if(!Profile.Exists(Root + "Root")) { break; }
			var AgeFrom = Profile.GetInt32(Root + "AgeFrom");
			var AgeTo = Profile.GetInt32(Root + "AgeTo");
			if(AgeStart >= AgeFrom && AgeStart < AgeTo)
			{
				for(J = 1; ; J++)
				{
					var Charge = Profile.GetDecimal(Root + "Year_" + J.ToString());
					if(Charge == 0M) { break; }
					SurrYears = SurrYears + 1;
					K = AgeStart + J - 1;
					// The bound keeps long schedules inside the 100 age slots.
					if(K < 100) { SC[K] = Charge; }
				}
				bool Repeat = false;
				// Repeat 1 reuses the same band and -1 switches to the SurrSchedule(Repeat) block;
				// any other value stops after the first schedule.
				switch (Profile.GetInt32("SurrCharge().Repeat"))
				{
					case 1: Repeat = true; break;
					case -1: Root = "SurrSchedule(Repeat)."; Repeat = true; break;
				}
				if(!Repeat) { break; }
				// From AgeStart + Period onward, each age takes the schedule year of its position
				// within the repeating Period. With AgeStart 60 and Period 5, age 65 takes Year_1
				// and age 67 takes Year_3. These writes replace any longer first-schedule charges.
				for(K = AgeStart + Period; K < AgeStop; K++)
				{
					J = ((K - AgeStart) % Period) + 1;
					SC[K] = Profile.GetDecimal(Root + "Year_" + J.ToString());
				}
				break;
			}
			I = I + 1;
		}

		TaxIn = 0M;
		TaxOut = 0M;
		// state tax
		if(Profile.GetInt32("Outlay(" + IndexType[Type] + ").PremTax") == 1) { SetStateTax(); }

		// Rates are set only when the outlay's PremTax flag is 1; otherwise both stay zero and
		// both multipliers stay 1.
		NetIn = 1M;
		NetOut = 1M;
		if(TaxIn != 0M) { NetIn = NetIn * (1M - (TaxIn * 0.01M)); }
		if(TaxOut != 0M) { NetOut = NetOut * (1M - (TaxOut * 0.01M)); }

		// return basic data
		DataOut.Reset();
		// Outputs shared by all actions. AgeExpire repeats AgeStop, and GuarPeriod, GuarYears,
		// GPeriod and GYears all repeat Period.
		DataOut["Version"] = VNum;
		DataOut["BOY"] = BOY;
		DataOut["AgeStart"] = AgeStart;
		DataOut["AgeStop"] = AgeStop;
		DataOut["AgeExpire"] = AgeStop;
		DataOut["NonMVA"] = NonMVA;
		DataOut["GRate"] = GRate;
		DataOut["IRate"] = IRate;
		if(Escalate)
		{
			for(I = 0; I < Period; I++) { DataOut["ER", I] = ER[I]; }
		}
		if(!NonMVA)
		{
			DataOut["CMT5"] = CMT5;
			DataOut["IndexSpread"] = IndexSpread;
			DataOut["IndexRate"] = IndexRate;
		}
		DataOut["RateBonusRate"] = RateBonusRate;
		DataOut["RateBonusYears"] = RateBonusYears;
		DataOut["PremBonusRate"] = PremBonusRate;
		DataOut["PremBonusYears"] = PremBonusYears;
		DataOut["TierBonusRate"] = TierBonusRate;
		DataOut["TierBonusAmount"] = TierBonusAmount;
		DataOut["TaxIn"] = TaxIn;
		DataOut["TaxOut"] = TaxOut;
		DataOut["GuarPeriod"] = Period;
		DataOut["GuarYears"] = Period;
		DataOut["GPeriod"] = Period;
		DataOut["GYears"] = Period;
		DataOut["GuarPrincipal"] = Principal;
		DataOut["MinBalance"] = MinBalance;
		DataOut["SurrYears"] = SurrYears;
		// The SC output runs to the later of AgeStop and the end of the first surrender schedule.
		for(I = AgeStart; I < Math.Max(AgeStop,AgeStart + SurrYears); I++)
		{
			DataOut["SC",I] = SC[I];
		}

		// run specified action
		switch (Action.Trim().ToUpper())
		{
			case "GETINFO":
				// output detailed product info
				DataOut["StateApproval"] = StateApproval;
				// GETINFO adds the limits computed above, including the age-capped premium maxima
				// and the per-payment flexible minimum.
				DataOut["AgeMin"] = AgeMin;
				DataOut["AgeMax"] = AgeMax;
				DataOut["PremSingleMin"] = PremMin;
				DataOut["PremSingleMax"] = PremMax;
				DataOut["PremFlexMin"] = MinPrem;
				DataOut["PremFlexMax"] = MaxPrem;
				DataOut["BonusRate"] = RateBonusRate;
				DataOut["BonusPremium"] = PremBonusRate;
				break;

			case "FIND":
				// find required premium or withdrawal given target
				var FindType = DataIn.GetInt32("FindType");
				// FIND bisects one unknown outlay. FindType 0 solves for the single Premium, 1 for
				// the MP entries given as negative, and 2 for the MW entries given as negative.
				// FindBasis picks the guaranteed or illustrated projection, and TargType compares
				// the target with the SV array or the AV array.
				if(FindType < 0 || FindType > 2) { throw new Exception("Invalid \"FindType\""); }
				var FindBasis = DataIn.GetInt32("FindBasis");
				if(FindBasis < 0 || FindBasis > 1) { throw new Exception("Invalid \"FindBasis\""); }
				var TargType = DataIn.GetInt32("TargType");
				if(TargType < 0 || TargType > 1) { throw new Exception("Invalid \"TargType\""); }
				var TargAge = DataIn.GetInt32("TargAge");
				// A negative TargAge counts years from issue: -1 means AgeStart and -10 means
				// AgeStart + 9.
				if(TargAge < 0) { TargAge = AgeStart + (TargAge * -1) - 1; }
				if(TargAge < AgeStart || TargAge >= AgeStop) { throw new Exception("\"TargAge\" must be from " + AgeStart.ToString() + " to " + (AgeStop - 1).ToString()); }
				// AgeStop is cut so the projections stop at the target age; the shortened value
				// stays in the field for the rest of this call.
				AgeStop = TargAge + 1;
				var TargAmount = DataIn.GetDecimal("TargAmount");
				if(TargAmount < 0M) { throw new Exception("Invalid \"TargAmount\""); }
				// Thirty halving steps start from Base = 2^30 / 100 = 10,737,418.24. The first
				// step moves 5,368,709.12 and the last moves 0.01, so the search covers 0 to about
				// 10.7 million to the cent.
				I = 30;
				decimal Base = (decimal)Math.Pow(2,I) / 100;
				decimal Outlay = 0.0M;
				for(J = 0; J < I; J++)
				{
					switch (FindType)
					{
						case 0:
							// find premium given target
							Premium = Outlay;
							break;
						case 1:
							// find premium outlay schedule
							for(K = AgeStart; K < AgeStop; K++)
							{
								// Non-negative entries stay fixed; only the negative ones are
								// replaced by the trial outlay on each step.
								MP[K] = DataIn.GetDecimal("MP",K);
								if(MP[K] < 0) { MP[K] = Outlay; }
							}
							break;
						case 2:
							// find withdrawal outlay schedule
							for(K = AgeStart; K < AgeStop; K++)
							{
								MW[K] = DataIn.GetDecimal("MW",K);
								if(MW[K] < 0) { MW[K] = Outlay; }
							}
							break;
					}
					Sum = 0.0M;
					switch (FindBasis)
					{
						case 0:
							DoGuaranteed();
							// Sum becomes +1 when the value at TargAge is below the target or the
							// projection lapsed before it, -1 when the value is above the target,
							// and 0 on an exact match.
							if(GLapse > TargAge)
							{
								switch (TargType)
								{
									case 0: Sum = Math.Sign(TargAmount - (BOY ? _GSV[TargAge] : GSV[TargAge])); break;
									case 1: Sum = Math.Sign(TargAmount - (BOY ? _GAV[TargAge] : GAV[TargAge])); break;
								}
							}
							else
							{
								Sum = 1;
							}
							break;
						case 1:
							DoIllustrated();
							if(ILapse > TargAge)
							{
								switch (TargType)
								{
									case 0: Sum = Math.Sign(TargAmount - (BOY ? _ISV[TargAge] : ISV[TargAge])); break;
									case 1: Sum = Math.Sign(TargAmount - (BOY ? _IAV[TargAge] : IAV[TargAge])); break;
								}
							}
							else
							{
								Sum = 1;
							}
							break;
					}
					if(Sum == 0M) { break; }
					// A larger withdrawal lowers the value, so the direction flips for FindType 2.
					if(FindType == 2) { Sum = Sum * -1; }
					// If a zero outlay already overshoots on the first step, the search stops at
					// zero.
					if(J == 0 && Sum == -1) { break; }
					Base = Base * 0.5M;
					// Example: a first Sum of +1 moves Outlay from 0 to 5,368,709.12, and a
					// following -1 brings it back by 2,684,354.56.
					Outlay = Outlay + Base * Sum;
				}
				switch (FindType)
				{
					// The last trial written into Premium, MP or MW is returned rounded to cents.
					case 0: DataOut["Premium"] = Math.Round(Premium,2); break;
					case 1: for(J = AgeStart; J < AgeStop; J++) { DataOut["MP",J] = Math.Round(MP[J],2); } break;
					case 2: for(J = AgeStart; J < AgeStop; J++) { DataOut["MW",J] = Math.Round(MW[J],2); } break;
				}
				break;

			case "VALUES":
				// output guaranteed & illustrated
				DoGuaranteed();
				// VALUES runs both projections from the same fields and writes every per-age
				// array.
				DoIllustrated();
				DataOut["GLapse"] = GLapse;
				DataOut["ILapse"] = ILapse;
				for(J = AgeStart; J < AgeStop; J++)
				{
					DataOut["AP",J] = Math.Round(AP[J],2);
					DataOut["_AP",J] = Math.Round(_AP[J],2);
					DataOut["TP",J] = Math.Round(TP[J],2);
					DataOut["_TP",J] = Math.Round(_TP[J],2);
					DataOut["GW",J] = Math.Round(GW[J],2);
					DataOut["_GW",J] = Math.Round(_GW[J],2);
					// Credited rates are written unrounded, unlike the amounts.
					DataOut["GR",J] = GR[J];
					DataOut["_GR",J] = _GR[J];
					DataOut["GI",J] = Math.Round(GI[J],2);
					DataOut["_GI",J] = Math.Round(_GI[J],2);
					DataOut["GAV",J] = Math.Round(GAV[J],2);
					DataOut["_GAV",J] = Math.Round(_GAV[J],2);
					DataOut["GMIR",J] = Math.Round(GMIR[J],2);
					DataOut["_GMIR",J] = Math.Round(_GMIR[J],2);
					DataOut["GFW",J] = Math.Round(GFW[J],2);
					DataOut["_GFW",J] = Math.Round(_GFW[J],2);
					// Output keys do not map one to one onto arrays. GCV and ICV carry GSV and
					// ISV, while GSV and ISV carry GSV0 and ISV0, which the GSV0 and ISV0 keys
					// also repeat. On the guaranteed side GSV0 equals GSV; on the illustrated side
					// ISV0 leaves out the MVA term and the principal floor.
					DataOut["GCV",J] = Math.Round(GSV[J],2);
					DataOut["_GCV",J] = Math.Round(_GSV[J],2);
					DataOut["GSV",J] = Math.Round(GSV0[J],2);
					DataOut["_GSV",J] = Math.Round(_GSV0[J],2);
					DataOut["GCVT",J] = Math.Round(GCVT[J],2);
					DataOut["_GCVT",J] = Math.Round(_GCVT[J],2);
					DataOut["GMSV",J] = Math.Round(GMSV[J],2);
					DataOut["_GMSV",J] = Math.Round(_GMSV[J],2);
					DataOut["GSV0",J] = Math.Round(GSV0[J],2);
					DataOut["_GSV0",J] = Math.Round(_GSV0[J],2);
					DataOut["GSV1",J] = Math.Round(GSV1[J],2);
					DataOut["_GSV1",J] = Math.Round(_GSV1[J],2);
					DataOut["IW",J] = Math.Round(IW[J],2);
					DataOut["_IW",J] = Math.Round(_IW[J],2);
					DataOut["IR",J] = IR[J];
					DataOut["_IR",J] = _IR[J];
					DataOut["II",J] = Math.Round(II[J],2);
					DataOut["_II",J] = Math.Round(_II[J],2);
					DataOut["IAV",J] = Math.Round(IAV[J],2);
					DataOut["_IAV",J] = Math.Round(_IAV[J],2);
					DataOut["IFW",J] = Math.Round(IFW[J],2);
					DataOut["_IFW",J] = Math.Round(_IFW[J],2);
					DataOut["IMVA",J] = Math.Round(IMVA[J],2);
					DataOut["_IMVA",J] = Math.Round(_IMVA[J],2);
					DataOut["ISA",J] = Math.Round(ISA[J],2);
					DataOut["_ISA",J] = Math.Round(_ISA[J],2);
					DataOut["ICV",J] = Math.Round(ISV[J],2);
					DataOut["_ICV",J] = Math.Round(_ISV[J],2);
					DataOut["ISV",J] = Math.Round(ISV0[J],2);
					DataOut["_ISV",J] = Math.Round(_ISV0[J],2);
					DataOut["ISV0",J] = Math.Round(ISV0[J],2);
					DataOut["_ISV0",J] = Math.Round(_ISV0[J],2);
					DataOut["ISV1",J] = Math.Round(ISV1[J],2);
					DataOut["_ISV1",J] = Math.Round(_ISV1[J],2);
				}
				// Break is the first age before ILapse with an illustrated withdrawal, or ILapse
				// when there is none. TotalIncome is listed only when such an age exists, and
				// TotalPaid and AccountValue are added when AgeStart through Break covers more
				// than five ages. Example: AgeStart 60 with a first withdrawal at 63 lists only
				// TotalIncome.
				var GraphList = "\t";
				I = ILapse;
				var Break = I;
				for(J = AgeStart; J < I; J++) { if(IW[J] > 0M) { Break = J; GraphList = GraphList + "TotalIncome\t"; break; } }
				if(Break - AgeStart + 1 > 5)
				{
					GraphList = GraphList + "TotalPaid\t";
					GraphList = GraphList + "AccountValue\t";
				}
				// Trimming and then replacing tabs turns "\tTotalIncome\tTotalPaid\t" into
				// "TotalIncome,TotalPaid".
				DataOut["GraphList"] = GraphList.Trim().Replace("\t",",");
				DataOut["GraphAgeBreak"] = Break;
				DataOut["GraphAgeExpire"] = I;

				// example ann
				var ObjCalc = Profile.GetString("Annuitize().ObjCalc");
				if(Profile.Exists("Annuitize().StateText(ObjCalc).Root"))
				{
					if(Profile.GetData("Annuitize().StateText(ObjCalc)." + StateCode) != null)
					{
						ObjCalc = Profile.GetString("Annuitize().StateText(ObjCalc)." + StateCode);
					}
				}
				DoExampleAnn(DataPerson,DataOut,ObjCalc);

				// illustrated or guaranteed annuity
				DataOut["IncomeMode"] = IncomeMode;
				if(IncomeMode == 2)			// annuity
				{
					// An explicit ClientAnnAge must lie from AgeStart to AgeStop inclusive.
					// Otherwise 65 is used when it lies strictly inside that range, then 95 on the
					// same condition, and AgeStop when neither does.
					var ClientAnnAge = AgeStop;
					if(DataIn.TestValue("ClientAnnAge"))
					{
						ClientAnnAge = DataIn.GetInt32("ClientAnnAge");
						if(ClientAnnAge < AgeStart || ClientAnnAge > AgeStop)
						{
							throw new Exception("Invalid annuitization age");
						}
					}
					else if(65 > AgeStart && 65 < AgeStop)
					{
						ClientAnnAge = 65;
					}
					else if(95 > AgeStart && 95 < AgeStop)
					{
						ClientAnnAge = 95;
					}
					
					var k1 = new Packet();
					var k2 = new Packet();
					k1["Debug"] = false;
					k1["Version"] = VNum;
					k1["DateOfProposal"] = DateOfProposal;
					k1["PropStateCode"] = StateCode;
					k1["PropStateName"] = StateName;
					k1["Type"] = Type;
					// ModePay defaults to 3 unless the input gives one.
					var ModePay = 3;
					if(DataIn.TestValue("ModePay"))
					{
						ModePay = DataIn.GetInt32("ModePay");
					}
					k1["ModePay"] = ModePay;
					if(DataIn.TestArray("AnnOption"))
					{
						// Factor holds the element count here, so the loop copies every AnnOption
						// entry.
						Factor = DataIn.SizeArray("AnnOption");
						for (I = 0; I < Factor; I++) { k1["AnnOption",I] = DataIn["AnnOption",I]; }
					}
					if(DataIn.TestValue("AnnPeriod"))
					{
						k1["AnnPeriod"] = DataIn["AnnPeriod"];
					}
					if(DataIn.TestValue("JointName"))
					{
						k1["JointName"] = DataIn["JointName"];
						if(DataIn.TestValue("JointDOB"))
						{
							k1["JointDOB"] = DataIn["JointDOB"];
						}
						k1["JointAge"] = DataIn["JointAge"];
						k1["JointSex"] = DataIn["JointSex"];
						k1["JointIsSpouse"] = DataIn["JointIsSpouse"];
						k1["JointAnnAge"] = DataIn["JointAnnAge"];
					}
					k1["ClientAnnAge"] = ClientAnnAge;
					k1["TaxMode"] = 2;
					// Annuitizing at issue uses the single Premium. Later ages use the value at
					// the end of the age before, GAV here and IAV in the second call, which is the
					// value at the start of ClientAnnAge.
					if(ClientAnnAge == AgeStart)
					{
						k1["AnnPremium"] = Premium;
						k1["AnnCost"] = k1["AnnPremium"];
					}
					else
					{
						k1["AnnPremium"] = Math.Round(GAV[ClientAnnAge - 1],2);
						k1["AnnCost"] = k1["AnnPremium"];
					}
					BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,k1,k2,"Values");
					DataOut["GAnnGross"] = k2["AnnGross"];
					DataOut["GAnnTaxRate"] = k2["AnnTaxRate"];
					DataOut["GAnnTaxAmount"] = k2["AnnTaxAmount"];
					DataOut["GAnnNet"] = k2["AnnNet"];

					if(k2.TestArray("AnnPayout"))
					{
						Factor = k2.SizeArray("AnnPayout");
						for(I = 0; I < Factor; I++)
						{
							DataOut["GAnnFactor",I] = k2["AnnFactor",I];
							DataOut["GAnnFactor2",I] = k2["AnnFactor2",I];
							DataOut["GAnnPayout",I] = k2["AnnPayout",I];
							DataOut["GAnnPayout2",I] = k2["AnnPayout2",I];
						}
					}

					if(ClientAnnAge == AgeStart)
					{
						k1["AnnPremium"] = Premium;
						k1["AnnCost"] = k1["AnnPremium"];
					}
					else
					{
						k1["AnnPremium"] = Math.Round(IAV[ClientAnnAge - 1],2);
						k1["AnnCost"] = k1["AnnPremium"];
					}
					BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,k1,k2,"Values");
					DataOut["IAnnGross"] = k2["AnnGross"];
					DataOut["IAnnTaxRate"] = k2["AnnTaxRate"];
					DataOut["IAnnTaxAmount"] = k2["AnnTaxAmount"];
					DataOut["IAnnNet"] = k2["AnnNet"];

					if(k2.TestArray("AnnPayout"))
					{
						Factor = k2.SizeArray("AnnPayout");
						for(I = 0; I < Factor; I++)
						{
							DataOut["IAnnFactor",I] = k2["AnnFactor",I];
							DataOut["IAnnFactor2",I] = k2["AnnFactor2",I];
							DataOut["IAnnPayout",I] = k2["AnnPayout",I];
							DataOut["IAnnPayout2",I] = k2["AnnPayout2",I];
						}
					}
					if(k2.TestValue("OptionDMonths"))
					{
						DataOut["OptionDMonths"] = k2["OptionDMonths"];
					}
				}
				break;
			default: throw new Exception("Unknown action \"" + Action + "\"");
		}
	}

	/// <summary>
	/// Sets percentages by state code and Type (0 NonQualified, 1 Qualified); states not listed
	/// leave both taxes at zero. Example: CA gives TaxOut 2.00 for Type 0 and 0.50 for Type 1, and
	/// VI gives TaxIn 5.00, which lowers PInt by 0.05.
	/// </summary>
	void SetStateTax()
	{
		switch (StateCode)
		{
			case "CA": if(Type == 0) { TaxOut = 2.00M; } else { TaxOut = 0.50M; } break;
			case "NV": if(Type == 0) { TaxOut = 3.50M; } break;
			case "PR": TaxIn = 1.00M; break;
			case "SD": if(Type == 0) { TaxIn = 1.25M; } break;
			case "VI": TaxIn = 5.00M; break;
			case "WV": TaxOut = 1.00M; break;
			case "WY": if(Type == 0) { TaxIn = 1.00M; } break;
		}
	}

	/// <summary>
	/// Runs a per-age loop with a twelve-month inner loop. During the first Period years AV earns
	/// IRate plus the rate bonus and escalation; afterwards it earns GRate. GV and MV always grow
	/// at GRate. The arrays are cleared first, so ages past the lapse read zero.
	/// </summary>
	void DoGuaranteed()
	{
		int I,J,K;
		for(I = 0; I < 100; I++)
		{
			GW[I] = 0M; _GW[I] = 0M; GR[I] = 0M; _GR[I] = 0M; GI[I] = 0M; _GI[I] = 0M; GAV[I] = 0M; _GAV[I] = 0M;
			GMIR[I] = 0M; _GMIR[I] = 0M; GFW[I] = 0M; _GFW[I] = 0M; GSV[I] = 0M; _GSV[I] = 0M; GCVT[I] = 0M; _GCVT[I] = 0M;
			GMSV[I] = 0M; _GMSV[I] = 0M; GSV0[I] = 0M; _GSV0[I] = 0M; GSV1[I] = 0M; _GSV1[I] = 0M;
		}
		// With no premium at all, the projection lapses at issue and the arrays stay empty.
		if(Premium == 0.0M && MP[AgeStart] == 0.0M) { GLapse = AgeStart; return; }

		decimal ESum = 0M;
		var GCalc = new GCalcObj();
		for(I = AgeStart; I < AgeStop; I++)
		{
			var Year = I - AgeStart + 1;						// illustration year
			// ContractYear cycles from 1 to Period. ESum resets at each cycle start and, only
			// within the first Period years, gains the ER of the year just ended. Example: ER[0]
			// 0.10 and ER[1] 0.15 add 0.10 in year 2 and 0.25 in year 3.
			var ContractYear = ((I - AgeStart) % Period) + 1;	// contract year, skipping Period years (escalation)
			if(ContractYear == 1) { ESum = 0M; }
			decimal BonusPrem = 0.0M;
			decimal WI = GRate;
			decimal Int = GRate;								// guaranteed interest rate
			if(Year <= Period)
			{
				Int = IRate;
				if(Year <= RateBonusYears) { Int = Int + RateBonusRate; }	// rate bonus
				if(Year <= PremBonusYears) { BonusPrem = PremBonusRate; }	// premium bonus
				if(ContractYear != 1) { Int = Int + ESum; }					// escalated rate
			}
			// Example: a bonus of 3 and TaxIn of 1 give PInt 1.02, so a premium of 100,000 credits
			// 102,000 while AP still records 100,000.
			var PInt = 1.0M + ((BonusPrem - TaxIn) * 0.01M);
			if(I == AgeStart)
			{
				GCalc.AV = GCalc.AV + (Premium * PInt);
				GCalc.GV = GCalc.GV + (Premium * PInt);
				// MV starts at 87.5% of the credited single premium and later gets the same share
				// of each flexible payment.
				GCalc.MV = GCalc.MV + (Premium * PInt * 0.875M);
			}
			// Converts an annual percentage to the monthly rate that compounds back to it: 3 gives
			// about 0.0024663 per month.
			decimal GFinRate = (decimal)Math.Pow((double)(1.0M + (WI * 0.01M)),1.0/12.0) - 1.0M;		// guaranteed interest rate factor
			decimal IFinRate = (decimal)Math.Pow((double)(1.0M + (Int * 0.01M)),1.0/12.0) - 1.0M;	// illustrated interest rate factor
			// Premiums land at the start of their months and withdrawals at the end, so a month's
			// withdrawal comes after that month's interest.
			decimal[] MPPM = ModalTransStart(ModePrem,MP[I]);
			decimal[] MWPM = ModalTransEnd(ModeWith,MW[I]);
			decimal IInt;
			// The yearly accumulators are zeroed before BOY, so the snapshot's _AP, _AW, _AI and
			// _AF are zero while _AV and the totals carry last year's end values.
			GCalc.AP = 0.0M; GCalc.AW = 0.0M; GCalc.AI = 0.0M; GCalc.AF = 0.0M;
			GCalc.BOY();
			// Start-of-year free amount, e.g. FreeRate 10 with _AV 50,000 gives 5,000.
			switch (FreeMode)
			{
				case 1: GCalc._AF = GCalc._AV * FreeRate * 0.01M; break;
				case 2: GCalc._AF = (GCalc._TP + GCalc._AP) * FreeRate * 0.01M; break;
				case 3: GCalc._AF = (GCalc._TI + GCalc._AI) * FreeRate * 0.01M; break;
			}
			if(FreeTotal == 0) { GCalc._TF = GCalc._AF; }
			else { GCalc._TF = GCalc._TF + GCalc._AF; }
			// The charge applies only above the free amount. With AV 100,000, AF 10,000 and SC 7,
			// the result is 90,000 × 0.93 + 10,000 = 93,700.
			GCalc._SV = ((GCalc._AV - GCalc._AF) * (1.0M - (SC[I] * 0.01M))) + GCalc._AF;
			// Principal 1 floors the value at premiums paid less withdrawals.
			if(Principal == 1 && GCalc._SV < (GCalc._TP - GCalc._TW)) { GCalc._SV = GCalc._TP - GCalc._TW; }
			// MSV is the larger of MV and AV discounted by (1 + WI) / (1 + WI + 1%) per year. The
			// discount runs for the largest of 0, 70 − (age + 1) and 10 − Year years, so age 60 in
			// year 1 gives 9 years.
			GCalc._MSV = Math.Max(GCalc._MV,GCalc._AV * (decimal)Math.Pow((double)((1.0M + (WI * 0.01M)) / (1.0M + ((WI + 1.0M) * 0.01M))),Math.Max(0,Math.Max(70 - (I + 1),10 - Year))));
			GCalc._SV0 = GCalc._SV;
			GCalc._SV1 = GCalc._SV;
			if(Year <= Period) { GCalc._SV1 = GCalc._MSV; }
			if(I == AgeStart) { GCalc.AP = GCalc.AP + Premium; }
			switch (FreeMode)
			{
				// End-of-year free amount, computed before the monthly flows, so mode 1 still uses
				// the start-of-year AV.
				case 1: GCalc.AF = GCalc._AV * FreeRate * 0.01M; break;
				case 2: GCalc.AF = (GCalc.TP + GCalc.AP) * FreeRate * 0.01M; break;
				case 3: GCalc.AF = (GCalc.TI + GCalc.AI) * FreeRate * 0.01M; break;
			}
			if(FreeTotal == 0) { GCalc.TF = GCalc.AF; }
			else { GCalc.TF = GCalc.TF + GCalc.AF; }
			// Each month adds the premium, credits interest on AV at IFinRate, grows GV and MV at
			// GFinRate, and then withdraws.
			for(K = 0; K < 12; K++)
			{
				GCalc.AV = GCalc.AV + (MPPM[K] * PInt);
				GCalc.GV = GCalc.GV + (MPPM[K] * PInt);
				GCalc.MV = GCalc.MV + (MPPM[K] * PInt * 0.875M);
				GCalc.AP = GCalc.AP + MPPM[K];
				IInt = GCalc.AV * IFinRate;
				GCalc.AV = GCalc.AV + IInt;
				GCalc.GV = GCalc.GV + (GCalc.GV * GFinRate);
				GCalc.MV = GCalc.MV + (GCalc.MV * GFinRate);
				GCalc.AI = GCalc.AI + IInt;
				// Only months that MW schedules with a nonzero amount are recomputed. INTEREST
				// takes interest credited so far this year less what was already withdrawn; FREE
				// takes a per-payment share of AF; RMD takes the start-of-year AV divided by the
				// factor, per payment.
				switch (WithType)
				{
					case "AMOUNT": break;
					case "INTEREST": if(MWPM[K] != 0M) { MWPM[K] = GCalc.AI - GCalc.AW; } break;
					case "FREE": if(MWPM[K] != 0M) { MWPM[K] = GCalc.AF / Frequency[ModeWith]; } break;
					case "RMD": if(MWPM[K] != 0M)
						{ if(RMD[I] == 0) { MWPM[K] = 0; } else { MWPM[K] = GCalc._AV / RMD[I] / Frequency[ModeWith]; } }
						break;
					default: MWPM[K] = 0M; break;
				}
				if(MWPM[K] > 0M)
				{
					// A withdrawal that would leave less than MinBalance takes the whole AV.
					// Example: AV 5,000, MinBalance 2,000 and a request of 3,500 withdraw 5,000.
					if(MWPM[K] > (GCalc.AV - MinBalance)) { MWPM[K] = GCalc.AV; }
					GCalc.AV = GCalc.AV - MWPM[K];
					GCalc.GV = GCalc.GV - MWPM[K];
					GCalc.MV = GCalc.MV - MWPM[K];
					GCalc.AW = GCalc.AW + MWPM[K];
				}
				// Once AV is exhausted, the remaining months of the year are skipped.
				if(GCalc.AV <= 0.0M) { K = K + 1; break; }
			}
			// Truncates to whole cents, e.g. 1,234.5678 becomes 1,234.56.
			GCalc.AV = (decimal)Math.Floor((double)(GCalc.AV * 100M)) * 0.01M;
			GCalc.TP = GCalc.TP + GCalc.AP;
			GCalc.TW = GCalc.TW + GCalc.AW;
			GCalc.TI = GCalc.TI + GCalc.AI;
			GCalc.SV = ((GCalc.AV - GCalc.AF) * (1.0M - (SC[I] * 0.01M))) + GCalc.AF;
			if(Principal == 1 && GCalc.SV < (GCalc.TP - GCalc.TW)) { GCalc.SV = GCalc.TP - GCalc.TW; }
			GCalc.MSV = Math.Max(GCalc.MV,GCalc.AV * (decimal)Math.Pow((double)((1.0M + (WI * 0.01M)) / (1.0M + ((WI + 1.0M) * 0.01M))),Math.Max(0,Math.Max(70 - (I + 1),10 - Year))));
			GCalc.SV0 = GCalc.SV;
			GCalc.SV1 = GCalc.SV;
			if(Year <= Period) { GCalc.SV1 = GCalc.MSV; }
			GCalc._AP = GCalc.AP;
			GCalc._AW = GCalc.AW;
			GW[I] = GCalc.AW;		_GW[I] = GCalc._AW;
			// GR records the rate credited that year.
			GR[I] = Int;			_GR[I] = Int;
			GI[I] = GCalc.AI;		_GI[I] = GCalc._AI;
			GAV[I] = Math.Max(0.0M,GCalc.AV);	_GAV[I] = Math.Max(0.0M,GCalc._AV);
			GMIR[I] = Math.Max(0.0M,GCalc.GV);	_GMIR[I] = Math.Max(0.0M,GCalc._GV);
			GFW[I] = GCalc.AF;		_GFW[I] = GCalc._AF;
			GSV[I] = Math.Max(0.0M,GCalc.SV);	_GSV[I] = Math.Max(0.0M,GCalc._SV);
			GCVT[I] = Math.Max(0.0M,GCalc.MV);	_GCVT[I] = Math.Max(0.0M,GCalc._MV);
			GMSV[I] = Math.Max(0.0M,GCalc.MSV);	_GMSV[I] = Math.Max(0.0M,GCalc._MSV);
			GSV0[I] = Math.Max(0.0M,GCalc.SV0);	_GSV0[I] = Math.Max(0.0M,GCalc._SV0);
			GSV1[I] = Math.Max(0.0M,GCalc.SV1);	_GSV1[I] = Math.Max(0.0M,GCalc._SV1);
			// Adds this contract year's increment so the next year's rate escalates.
			if(Escalate && Year <= Period) { ESum = ESum + ER[ContractYear - 1]; }
			// Lapse stops the projection, leaving later ages at zero and GLapse one past the lapse
			// age.
			if(GCalc.AV <= 0.0M) { I = I + 1; break; }
		}
		GLapse = I;
	}

	/// <summary>
	/// Uses the same monthly scheme as DoGuaranteed, but AV always earns IRate plus any rate bonus
	/// and escalation, and there is no GV. The values add the MVA term and an SV1 floor tied to
	/// SurrYears, and TP is carried past the lapse.
	/// </summary>
	void DoIllustrated()
	{
		int I,J,K;
		for(I = 0; I < 100; I++)
		{
			AP[I] = 0M; _AP[I] = 0M; TP[I] = 0M; _TP[I] = 0M; IW[I] = 0M; _IW[I] = 0M; IR[I] = 0M; _IR[I] = 0M; II[I] = 0M; _II[I] = 0M;
			IAV[I] = 0M; _IAV[I] = 0M; IFW[I] = 0M; _IFW[I] = 0M; IMVA[I] = 0M; _IMVA[I] = 0M; ISA[I] = 0M; _ISA[I] = 0M;
			ISV[I] = 0M; _ISV[I] = 0M; ISV0[I] = 0M; _ISV0[I] = 0M; ISV1[I] = 0M; _ISV1[I] = 0M;
		}
		if(Premium == 0.0M && MP[AgeStart] == 0.0M) { ILapse = AgeStart; return; }

		decimal ESum = 0M;
		var ICalc = new ICalcObj();
		for(I = AgeStart; I < AgeStop; I++)
		{
			var Year = I - AgeStart + 1;						// illustration year
			var ContractYear = ((I - AgeStart) % Period) + 1;	// contract year, skipping Period years (escalation)
			if(ContractYear == 1) { ESum = 0M; }
			decimal BonusPrem = 0.0M;
			decimal WI = GRate;
			decimal Int = IRate;								// illustrated interest rate
			if(Year <= RateBonusYears) { Int = Int + RateBonusRate; }	// rate bonus
			if(Year <= PremBonusYears) { BonusPrem = PremBonusRate; }	// premium bonus
			// ESum is zero outside the first guarantee period, so escalation applies only there.
			Int = Int + ESum;											// escalated rate
			var PInt = 1.0M + ((BonusPrem - TaxIn) * 0.01M);
			if(I == AgeStart)
			{
				ICalc.AV = ICalc.AV + (Premium * PInt);
				ICalc.MV = ICalc.MV + (Premium * PInt * 0.875M);
			}
			decimal GFinRate = (decimal)Math.Pow((double)(1.0M + (WI * 0.01M)),1.0/12.0) - 1.0M;		// guaranteed interest rate factor
			decimal IFinRate = (decimal)Math.Pow((double)(1.0M + (Int * 0.01M)),1.0/12.0) - 1.0M;	// illustrated interest rate factor
			decimal[] MPPM = ModalTransStart(ModePrem,MP[I]);
			decimal[] MWPM = ModalTransEnd(ModeWith,MW[I]);
			decimal Factor,IInt;
			decimal TMP1,TMP2;
			ICalc.AP = 0.0M; ICalc.AW = 0.0M; ICalc.AI = 0.0M; ICalc.AF = 0.0M;
			ICalc.BOY();
			switch (FreeMode)
			{
				case 1: ICalc._AF = ICalc._AV * FreeRate * 0.01M; break;
				case 2: ICalc._AF = (ICalc._TP + ICalc._AP) * FreeRate * 0.01M; break;
				case 3: ICalc._AF = (ICalc._TI + ICalc._AI) * FreeRate * 0.01M; break;
			}
			if(FreeTotal == 0) { ICalc._TF = ICalc._AF; }
			else { ICalc._TF = ICalc._TF + ICalc._AF; }
			Factor = 0;
			if(!NonMVA)
			{
				// The MVA factor is ((1 + IndexRate) / (1 + IndexRate + 0.25%))^(Period − Year) −
				// 1 before the last guarantee year. IndexRate 4, Period 5 and year 1 give about
				// −0.0096, so 100,000 above the free amount adjusts by about −956.
				if(Year < Period)
				{
					Factor = (decimal)Math.Pow((double)((1.0M + (IndexRate * 0.01M))/(1.0M + ((IndexRate + 0.25M) * 0.01M))),(Period - Year)) - 1;
				}
			}
			ICalc._MVA = (ICalc._AV - ICalc._AF) * Factor;
			// SA charges SC percent on the amount above the free amount plus the MVA term, and SV
			// is AV plus MVA less SA.
			ICalc._SA = ((ICalc._AV - ICalc._AF + ICalc._MVA) * SC[I]) * 0.01M;
			ICalc._SV = ICalc._AV + ICalc._MVA - ICalc._SA;
			if(Principal == 1 && ICalc._SV < (ICalc._TP - ICalc._TW)) { ICalc._SV = ICalc._TP - ICalc._TW; }
			// SV0 uses the guaranteed charge-only formula, without the MVA term or the principal
			// floor.
			ICalc._SV0 = ((ICalc._AV - ICalc._AF) * (1.0M - (SC[I] * 0.01M))) + ICalc._AF;
			TMP1 = ICalc._AV * (decimal)Math.Pow((double)((1.0M + (WI * 0.01M))/(1.0M + ((WI + 1.0M) * 0.01M))),Math.Max(0,Math.Max(70 - (I + 1),10 - Year)));
			TMP2 = ICalc._MV;
			// Within the surrender years, SV1 is the largest of SV, AV discounted as in MSV, and
			// MV; afterwards it is SV.
			ICalc._SV1 = ((Year <= SurrYears) ? Math.Max(ICalc._SV, Math.Max(TMP1, TMP2)) : ICalc._SV );
			if(I == AgeStart) { ICalc.AP = ICalc.AP + Premium; }
			switch (FreeMode)
			{
				case 1: ICalc.AF = ICalc._AV * FreeRate * 0.01M; break;
				case 2: ICalc.AF = (ICalc.TP + ICalc.AP) * FreeRate * 0.01M; break;
				case 3: ICalc.AF = (ICalc.TI + ICalc.AI) * FreeRate * 0.01M; break;
			}
			if(FreeTotal == 0) { ICalc.TF = ICalc.AF; }
			else { ICalc.TF = ICalc.TF + ICalc.AF; }
			for(K = 0; K < 12; K++)
			{
				ICalc.AV = ICalc.AV + (MPPM[K] * PInt);
				ICalc.MV = ICalc.MV + (MPPM[K] * PInt * 0.875M);
				ICalc.AP = ICalc.AP + MPPM[K];
				IInt = ICalc.AV * IFinRate;
				ICalc.AV = ICalc.AV + IInt;
				ICalc.MV = ICalc.MV + (ICalc.MV * GFinRate);
				ICalc.AI = ICalc.AI + IInt;
				switch (WithType)
				{
					case "AMOUNT": break;
					case "INTEREST": if(MWPM[K] != 0M) { MWPM[K] = ICalc.AI - ICalc.AW; } break;
					case "FREE": if(MWPM[K] != 0M) { MWPM[K] = ICalc.AF / Frequency[ModeWith]; } break;
					case "RMD": if(MWPM[K] != 0M)
						{ if(RMD[I] == 0) { MWPM[K] = 0; } else { MWPM[K] = ICalc._AV / RMD[I] / Frequency[ModeWith]; } }
						break;
					default: MWPM[K] = 0M; break;
				}
				if(MWPM[K] > 0M)
				{
					if(MWPM[K] > (ICalc.AV - MinBalance)) { MWPM[K] = ICalc.AV; }
					ICalc.AV = ICalc.AV - MWPM[K];
					ICalc.MV = ICalc.MV - MWPM[K];
					ICalc.AW = ICalc.AW + MWPM[K];
				}
				if(ICalc.AV <= 0.0M) { K = K + 1; break; }
			}
			ICalc.AV = (decimal)Math.Floor((double)(ICalc.AV * 100M)) * 0.01M;
			ICalc.TP = ICalc.TP + ICalc.AP;
			ICalc.TW = ICalc.TW + ICalc.AW;
			ICalc.TI = ICalc.TI + ICalc.AI;
			Factor = 0;
			if(!NonMVA)
			{
				if(Year < Period)
				{
					Factor = (decimal)Math.Pow((double)((1.0M + (IndexRate * 0.01M))/(1.0M + ((IndexRate + 0.25M) * 0.01M))),(Period - Year)) - 1;
				}
			}
			ICalc.MVA = (ICalc.AV - ICalc.AF) * Factor;
			ICalc.SA = ((ICalc.AV - ICalc.AF + ICalc.MVA) * SC[I]) * 0.01M;
			ICalc.SV = ICalc.AV + ICalc.MVA - ICalc.SA;
			if(Principal == 1 && ICalc.SV < (ICalc.TP - ICalc.TW)) { ICalc.SV = ICalc.TP - ICalc.TW; }
			ICalc.SV0 = ((ICalc.AV - ICalc.AF) * (1.0M - (SC[I] * 0.01M))) + ICalc.AF;
			TMP1 = ICalc.AV * (decimal)Math.Pow((double)((1.0M + (WI * 0.01M))/(1.0M + ((WI + 1.0M) * 0.01M))),Math.Max(0,Math.Max(70 - (I + 1),10 - Year)));
			TMP2 = ICalc.MV;
			ICalc.SV1 = ((Year <= SurrYears) ? Math.Max(ICalc.SV, Math.Max(TMP1, TMP2)) : ICalc.SV );
			ICalc._AP = ICalc.AP;
			ICalc._AW = ICalc.AW;
			AP[I] = ICalc.AP;		_AP[I] = ICalc._AP;
			TP[I] = ICalc.TP;		_TP[I] = ICalc._TP;
			IW[I] = ICalc.AW;		_IW[I] = ICalc._AW;
			IR[I] = Int;			_IR[I] = Int;
			II[I] = ICalc.AI;		_II[I] = ICalc._AI;
			IAV[I] = Math.Max(0.0M,ICalc.AV);	_IAV[I] = Math.Max(0.0M,ICalc._AV);
			IFW[I] = ICalc.AF;		_IFW[I] = ICalc._AF;
			IMVA[I] = ICalc.MVA;	_IMVA[I] = ICalc._MVA;
			ISA[I] = Math.Max(0.0M,ICalc.SA);	_ISA[I] = Math.Max(0.0M,ICalc._SA);
			ISV[I] = Math.Max(0.0M,ICalc.SV);	_ISV[I] = Math.Max(0.0M,ICalc._SV);
			ISV0[I] = Math.Max(0.0M,ICalc.SV0);	_ISV0[I] = Math.Max(0.0M,ICalc._SV0);
			ISV1[I] = Math.Max(0.0M,ICalc.SV1);	_ISV1[I] = Math.Max(0.0M,ICalc._SV1);
			if(Escalate && Year <= Period) { ESum = ESum + ER[ContractYear - 1]; }
			if(ICalc.AV <= 0.0M) { I = I + 1; break; }
		}
		ILapse = I;
		// Total paid is carried forward from the lapse to AgeStop so paid-to-date stays
		// continuous.
		for(; I < AgeStop; I++)
		{
			TP[I] = TP[I-1]; _TP[I] = _TP[I-1];
		}
	}
	/// <summary>
	/// Places the per-payment amount in the first month of each period: all twelve months for mode
	/// 3, months 0, 3, 6 and 9 for mode 2, months 0 and 6 for mode 1, and month 0 otherwise. The
	/// amount is not split, so 500 paid quarterly totals 2,000 a year.
	/// </summary>
	decimal[] ModalTransStart(int mode, decimal amount)
	{
		var ret = new decimal[12];
		switch(mode)
		{
			case 3:
				ret[0] = amount;	ret[1] = amount;	ret[2] = amount;	ret[3] = amount;
				ret[4] = amount;	ret[5] = amount;	ret[6] = amount;	ret[7] = amount;
				ret[8] = amount;	ret[9] = amount;	ret[10] = amount;	ret[11] = amount;
				break;
			case 2:
				ret[0] = amount;	ret[3] = amount;	ret[6] = amount;	ret[9] = amount;
				break;
			case 1:
				ret[0] = amount;	ret[6] = amount;
				break;
			default: ret[0] = amount; break;
		}
		return ret;
	}
	/// <summary>
	/// Places the amount in the last month of each period: months 2, 5, 8 and 11 for mode 2, months
	/// 5 and 11 for mode 1, and month 11 for annual or unknown modes.
	/// </summary>
	decimal[] ModalTransEnd(int mode, decimal amount)
	{
		var ret = new decimal[12];
		switch(mode)
		{
			case 3:
				ret[0] = amount;	ret[1] = amount;	ret[2] = amount;	ret[3] = amount;
				ret[4] = amount;	ret[5] = amount;	ret[6] = amount;	ret[7] = amount;
				ret[8] = amount;	ret[9] = amount;	ret[10] = amount;	ret[11] = amount;
				break;
			case 2:
				ret[2] = amount;	ret[5] = amount;	ret[8] = amount;	ret[11] = amount;
				break;
			case 1:
				ret[5] = amount;	ret[11] = amount;
				break;
			default: ret[11] = amount; break;
		}
		return ret;
	}
	void DoExampleAnn(Packet DataPerson, Packet DataOut, string ObjCalc)
	{
		var p1 = new Packet();
		var p2 = new Packet();

		// build command packet
		p1["Debug"] = false;
		p1["Version"] = VNum;
		p1["DateOfProposal"] = DateOfProposal;
		p1["PropStateCode"] = StateCode;
		p1["PropStateName"] = StateName;
		p1["Type"] = Type;
		p1["ModePay"] = 3;
		p1["AnnOption",0] = "LifeWith10";
		p1["TaxMode"] = 2;
		// The first sample age is never below 10 or below AgeStart.
		var EAge = Math.Max(10,AgeStart);
		p1["ClientAnnAge"] = EAge;
		DataOut["XAnn1Age"] = EAge;
		p1["AnnPremium"] = Math.Round(TP[AgeStart],2);
		p1["AnnCost"] = p1["AnnPremium"];
		BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,p1,p2,"Values");
		DataOut["XAnn1GFactor"] = p2["AnnFactor",0];
		DataOut["XAnn1GFactor2"] = p2["AnnFactor2",0];
		DataOut["XAnn1GPayout"] = p2["AnnPayout",0];
		DataOut["XAnn1GPayout2"] = p2["AnnPayout2",0];
		p1["AnnPremium"] = Math.Round(TP[AgeStart],2);
		p1["AnnCost"] = p1["AnnPremium"];
		BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,p1,p2,"Values");
		DataOut["XAnn1IFactor"] = p2["AnnFactor",0];
		DataOut["XAnn1IFactor2"] = p2["AnnFactor2",0];
		DataOut["XAnn1IPayout"] = p2["AnnPayout",0];
		DataOut["XAnn1IPayout2"] = p2["AnnPayout2",0];

		// build command packet
		EAge = Math.Min(Math.Max(70,AgeStart + 10),Type == 1 ? 90 : 95);
		// Second sample age: AgeStart 55 gives 70, 65 gives 75, and 88 with Type 0 gives 95.
		p1["ClientAnnAge"] = EAge;
		DataOut["XAnn2Age"] = EAge;
		p1["AnnPremium"] = Math.Round(TP[AgeStart],2);
		p1["AnnCost"] = p1["AnnPremium"];
		BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,p1,p2,"Values");
		DataOut["XAnn2GFactor"] = p2["AnnFactor",0];
		DataOut["XAnn2GFactor2"] = p2["AnnFactor2",0];
		DataOut["XAnn2GPayout"] = p2["AnnPayout",0];
		DataOut["XAnn2GPayout2"] = p2["AnnPayout2",0];
		p1["AnnPremium"] = Math.Round(TP[AgeStart],2);
		p1["AnnCost"] = p1["AnnPremium"];
		BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,p1,p2,"Values");
		DataOut["XAnn2IFactor"] = p2["AnnFactor",0];
		DataOut["XAnn2IFactor2"] = p2["AnnFactor2",0];
		DataOut["XAnn2IPayout"] = p2["AnnPayout",0];
		DataOut["XAnn2IPayout2"] = p2["AnnPayout2",0];

		// build command packet
		EAge = (Type == 1 ? 90 : 95);
		// The third sample age is 90 for Type 1 and 95 otherwise; XAnnTaxRate is taken from this
		// last call.
		p1["ClientAnnAge"] = EAge;
		DataOut["XAnn3Age"] = EAge;
		p1["AnnPremium"] = Math.Round(TP[AgeStart],2);
		p1["AnnCost"] = p1["AnnPremium"];
		BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,p1,p2,"Values");
		DataOut["XAnn3GFactor"] = p2["AnnFactor",0];
		DataOut["XAnn3GFactor2"] = p2["AnnFactor2",0];
		DataOut["XAnn3GPayout"] = p2["AnnPayout",0];
		DataOut["XAnn3GPayout2"] = p2["AnnPayout2",0];
		p1["AnnPremium"] = Math.Round(TP[AgeStart],2);
		p1["AnnCost"] = p1["AnnPremium"];
		BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,p1,p2,"Values");
		DataOut["XAnn3IFactor"] = p2["AnnFactor",0];
		DataOut["XAnn3IFactor2"] = p2["AnnFactor2",0];
		DataOut["XAnn3IPayout"] = p2["AnnPayout",0];
		DataOut["XAnn3IPayout2"] = p2["AnnPayout2",0];
		DataOut["XAnnTaxRate"] = p2["AnnTaxRate"];
		DataOut["XAnnPayMode"] = p1["ModePay"];
	}
	/// <summary>
	/// Holds running state for one guaranteed projection: balances AV, GV and MV with their value
	/// figures, running totals TP, TW, TI and TF, and yearly accumulators AP, AW, AI and AF. Each
	/// field has an underscore twin for the start-of-year snapshot, and all fields start at zero.
	/// </summary>
	class GCalcObj
	{
		public decimal AV,_AV;
		public decimal GV,_GV;
		public decimal SV,_SV;
		public decimal MV,_MV;
		public decimal MSV,_MSV;
		public decimal SV0,_SV0;
		public decimal SV1,_SV1;
		public decimal TP,_TP;
		public decimal TW,_TW;
		public decimal TI,_TI;
		public decimal TF,_TF;
		public decimal AP,_AP;
		public decimal AW,_AW;
		public decimal AI,_AI;
		public decimal AF,_AF;
		public GCalcObj()
		{
			AV = 0M; _AV = 0M;
			GV = 0M; _GV = 0M;
			SV = 0M; _SV = 0M;
			MV = 0M; _MV = 0M;
			MSV = 0M; _MSV = 0M;
			SV0 = 0M; _SV0 = 0M;
			SV1 = 0M; _SV1 = 0M;
			TP = 0M; _TP = 0M;
			TW = 0M; _TW = 0M;
			TI = 0M; _TI = 0M;
			TF = 0M; _TF = 0M;
			AP = 0M; _AP = 0M;
			AW = 0M; _AW = 0M;
			AI = 0M; _AI = 0M;
			AF = 0M; _AF = 0M;
		}
		/// <summary>
		/// Copies each current figure into its twin. DoGuaranteed calls it once a year, after
		/// resetting the yearly accumulators.
		/// </summary>
		public void BOY()
		{
			_AV = AV;
			_GV = GV;
			_SV = SV;
			_MV = MV;
			_MSV = MSV;
			_SV0 = SV0;
			_SV1 = SV1;
			_TP = TP;
			_TW = TW;
			_TI = TI;
			_TF = TF;
			_AP = AP;
			_AW = AW;
			_AI = AI;
			_AF = AF;
		}
	}
	/// <summary>
	/// Holds the same running state for the illustrated projection, with MVA and SA in place of GV
	/// and MSV.
	/// </summary>
	class ICalcObj
	{
		public decimal AV,_AV;
		public decimal MV,_MV;
		public decimal MVA,_MVA;
		public decimal SA,_SA;
		public decimal SV,_SV;
		public decimal SV0,_SV0;
		public decimal SV1,_SV1;
		public decimal TP,_TP;
		public decimal TW,_TW;
		public decimal TI,_TI;
		public decimal TF,_TF;
		public decimal AP,_AP;
		public decimal AW,_AW;
		public decimal AI,_AI;
		public decimal AF,_AF;
		public ICalcObj()
		{
			AV = 0M; _AV = 0M;
			MV = 0M; _MV = 0M;
			MVA = 0M; _MVA = 0M;
			SA = 0M; _SA = 0M;
			SV = 0M; _SV = 0M;
			SV0 = 0M; _SV0 = 0M;
			SV1 = 0M; _SV1 = 0M;
			TP = 0M; _TP = 0M;
			TW = 0M; _TW = 0M;
			TI = 0M; _TI = 0M;
			TF = 0M; _TF = 0M;
			AP = 0M; _AP = 0M;
			AW = 0M; _AW = 0M;
			AI = 0M; _AI = 0M;
			AF = 0M; _AF = 0M;
		}
		/// <summary>
		/// Snapshot step for DoIllustrated, called once a year after the yearly accumulators are
		/// zeroed.
		/// </summary>
		public void BOY()
		{
			_AV = AV;
			_MV = MV;
			_MVA = MVA;
			_SA = SA;
			_SV = SV;
			_SV0 = SV0;
			_SV1 = SV1;
			_TP = TP;
			_TW = TW;
			_TI = TI;
			_TF = TF;
			_AP = AP;
			_AW = AW;
			_AI = AI;
			_AF = AF;
		}
	}
}
}
