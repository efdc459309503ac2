/*
 * Projects a deferred annuity's values year by year for one client and answers one of three
 * requests chosen by Action. GETINFO reports product limits, FIND bisects for a premium or
 * withdrawal that reaches a target value, and VALUES fills guaranteed and illustrated tables plus
 * example annuity payouts. DoCalc first validates the profile and inputs into instance fields.
 * DoGuaranteed and DoIllustrated then each run CalcThisYear once per policy year on a fresh
 * CalcObj, copying its results into age-indexed arrays. CalcThisYear reads the shared schedules
 * (MP, MW, SC, RMD) and rates that DoCalc sets up, so DoCalc's setup must run first. Payout
 * figures come from separate calculators loaded through BaseCalcLoad.Invoke.
 */
using System;
using System.Diagnostics;

using Library;

namespace StarsStripesCalc
{
  public class StarsStripesCalc : ProdCalc
  {
    /// <summary>
    /// RPath comes from AssemblyInfo and is the location later passed to BaseCalcLoad.Invoke for
    /// the RMD and annuity calculators, so it must be set before DoCalc runs.
    /// </summary>
    public StarsStripesCalc()
    {
      AssemblyInfo AssemblyInfo = new AssemblyInfo();
      VNum = AssemblyInfo.Version.ToString();
      Comment = AssemblyInfo.Description;
      RPath = AssemblyInfo.RPath;

      VNum = "3";
    }

    DateTime Today;
    DateTime DateOfProposal;

    string StateCode;
    string StateName;
    string specific;
    string ProdIndex;

    bool BOY;     // Beginning Of Year / End Of Year switch.
    int AgeStart; // Starting Age
    int AgeStop;  // Ending Age
    int Sex;      // Gender

    int Type;  // 0 = NonQualified, 1 = Qualified
    string TypeIndex;
    bool NonMVA;

    decimal Premium; // Single Premium

    int ModePrem; // Modal Premium
    int ModeWith; // Modal Withdrawal
    /// <summary>
    /// Payments per year for each mode index 0 to 3. ModePrem and ModeWith index this array, so
    /// both are checked to lie in 0..3 before use.
    /// </summary>
    int[] Frequency = new int[4]; // Premium Transmission Mode
    string[] IndexMode = new string[4];

    /// <summary>
    /// Scheduled amount per payment, indexed by attained age. Every age array here has 100 slots,
    /// so the projection ages, including AgeStop, must stay within 0..100.
    /// </summary>
    decimal[] MP = new decimal[100];
    decimal[] MW = new decimal[100];

    bool Escalate;
    decimal[] ER = new decimal[10];

    string WithType;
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
    decimal[] GSV = new decimal[100];
    decimal[] _GSV = new decimal[100];
    decimal[] IW = new decimal[100];
    decimal[] _IW = new decimal[100];
    decimal[] IR = new decimal[100];
    decimal[] _IR = new decimal[100];
    decimal[] II = new decimal[100];
    decimal[] _II = new decimal[100];
    decimal[] IAV = new decimal[100];
    decimal[] _IAV = new decimal[100];
    decimal[] ISV = new decimal[100];
    decimal[] _ISV = new decimal[100];

    int IncomeMode; // 0 = Interest; 1 = LIBR; 2 = Annuitization

    /// <summary>
    /// Length of the guarantee period in years. DoGuaranteed, DoIllustrated and the surrender
    /// repeat use it as a modulo divisor, so it must be nonzero.
    /// </summary>
    int Period;
    int Principal;
    decimal GRate;
    decimal IRate;

    decimal RateBonusRate;
    int RateBonusYears;

    decimal PremBonusRate;
    int PremBonusYears;

    decimal TierBonusRate;
    decimal TierBonusAmount;

    decimal MinBalance;

    int FreeMode;
    decimal FreeRate;
    int FreeTotal;
    int FreeYear;

    /// <summary>
    /// Premium-side and payout-side tax percentages set by SetStateTax. The projections lower every
    /// credited deposit by TaxIn percent, so 1.00 with no bonus gives a factor of 0.99.
    /// </summary>
    decimal TaxIn, TaxOut;
    decimal NetIn, NetOut;

    int SurrMode;
    int SurrYears;
    /// <summary>
    /// Surrender charge percentage by attained age, filled from the profile's SurrSchedule bands.
    /// SurrYears counts the nonzero leading entries of the first schedule.
    /// </summary>
    decimal[] SC = new decimal[100];

    decimal[] RMD = new decimal[100]; // Uniform-lifetime RMD factors
    /// <summary>
    /// First age no longer in force in the guaranteed or illustrated projection. It equals AgeStop
    /// when the account never empties and AgeStart when no premium is given.
    /// </summary>
    int GLapse;
    int ILapse;

    /// <summary>
    /// Validation and setup run for every action before the branch, so even GETINFO throws on
    /// checks that HomeOffice does not gate, such as sex, type, mode and IncomeMode codes.
    /// </summary>
    public override void DoCalc(ProdProfile Profile,
                                Packet DataPerson, Packet DataIn,
                                Packet DataOut,
                                string Action)
    {
      if (Action.Trim().Length == 0)
      {
        throw new Exception("\"Action\" not valid");
      }

      int i;
      int j;
      int k;
      string s;

      // Added option to ignore all validations and limitations; used to create a product for HomeOffice
      bool HomeOffice = false;
      // GETINFO makes the activity, state, age, premium, withdrawal and no-premium checks
      // non-fatal, so limits can be reported for any input. HomeOffice2 instead skips only the
      // premium and withdrawal range checks.
      if (Action.Trim().ToUpper() == "GETINFO")
      {
        HomeOffice = true;
      }
      bool HomeOffice2 = DataIn.GetBoolean("HomeOffice");

      Frequency[0] = 1;
      Frequency[1] = 2;
      Frequency[2] = 4;
      Frequency[3] = 12;

      IndexMode[0] = "Annually";
      IndexMode[1] = "Semiannually";
      IndexMode[2] = "Quarterly";
      IndexMode[3] = "Monthly";

      // DateOfProposal defaults to today and drives both the product activity window and the
      // attained age.
      Today = DateTime.Today;
      DateOfProposal = Today;
      if (DataIn.TestValue("DateOfProposal"))
      {
        DateOfProposal = DataIn.GetDateTime("DateOfProposal");
      }

      //
      // Verify Profile 
      //
      ProdIndex = Profile.GetString("Index");
      // Any nonzero BOY setting makes FIND compare targets against beginning-of-year values
      // instead of end-of-year ones.
      BOY = (Profile.GetInt32("BOY") == 0) ? false : true;

      Object v1;
      Object v2;

      v1 = Profile.GetData("DateOn");
      v2 = Profile.GetData("DateOff");

      bool bDObj = false;

      // The product counts as inactive when DateOn is not a date or is later than the proposal
      // date. It also counts as inactive when DateOff is a date on or before the proposal date.
      if (v1 is DateTime && DateOfProposal >= (DateTime) v1)
      {
        if (v2 is DateTime && DateOfProposal >= (DateTime) v2)
        {
          bDObj = true;
        }
      }
      else
      {
        bDObj = true;
      }

      if (bDObj == true)
      {
        if (HomeOffice == false)
        {
          throw new Exception("Product \"" + ProdIndex + "\" not active on " + DateOfProposal.ToString("d"));
        }
      }

      // Verify Input

      StateCode = DataIn.GetString("PropStateCode").Trim().ToUpper();
      // StateCode is trimmed and upper-cased because it is concatenated into profile keys and
      // compared against literal codes in SetStateTax and CalcThisYear.
      StateName = DataIn.GetString("PropStateName");

      bool StateApproval = true;
      // A zero State().XX entry marks the state as unapproved. The flag is still reported by
      // GETINFO.
      if (Profile.GetInt32("State()." + StateCode) == 0)
      {
        StateApproval = false;

        if (HomeOffice == false)
        {
          throw new Exception("Product \"" + ProdIndex + "\" not available in state \"" + StateCode + "\"");
        }
      }

      // Prefix for state-specific profile keys. Only the tier bonus lookup below uses it.
      specific = "StateSpecific(" + StateCode + ").";

      if (DataPerson.TestValue("ClientDOB"))
      {
        DateTime ClientDOB = DataPerson.GetDateTime("ClientDOB");
        // Age().Mode 0 uses age last birthday and any other value uses age nearest. Without a DOB
        // the ClientAge input is taken as is.
        if (Profile.GetInt32("Age().Mode") == 0)
        {
          AgeStart = PersonAge.CalcAgeLast(ClientDOB, DateOfProposal);
        }
        else
        {
          AgeStart = PersonAge.CalcAgeNearest(ClientDOB, DateOfProposal);
        }
      }
      else
      {
        AgeStart = DataPerson.GetInt32("ClientAge");
      }

      int AgeMin = Profile.GetInt32("Age().IssueMin");
      int AgeMax = Profile.GetInt32("Age().IssueMax");

      if (AgeStart < AgeMin || AgeStart > AgeMax)
      {
        if (HomeOffice == false)
        {
          throw new Exception("Product \"" + ProdIndex + "\" not available at age " + AgeStart.ToString());
        }
      }

      // The projection runs from AgeStart up to, but not including, Age().Expire.
      AgeStop = Profile.GetInt32("Age().Expire");

      Sex = DataPerson.GetInt32("ClientSex");
      if (Sex < 0 || Sex > 1)
      {
        throw new Exception("Invalid \"ClientSex\"");
      }


      Type = DataIn.GetInt32("Type");
      switch (Type)
      {
        case  0: TypeIndex = "NonQualified"; break;
        case  1: TypeIndex = "Qualified"; break;
        default: throw new Exception("Invalid \"Type\"");
      }

      NonMVA = false;
      // Any product index containing NonMVA switches CalcThisYear to the plain surrender-charge
      // formula instead of the market value formulas.
      if (ProdIndex.IndexOf("NonMVA") != -1)
      {
        NonMVA = true;
      }

      Premium = DataIn.GetDecimal("Premium");
      decimal PremMin = Profile.GetDecimal("Outlay(" + TypeIndex + ").PremSingleMin");
      decimal PremMax = Profile.GetDecimal("Outlay(" + TypeIndex + ").PremSingleMax");
      // A profile maximum of zero means no limit and is replaced with 100,000,000.
      if (PremMax == 0)
      {
        PremMax = 100000000M;
      }

      // Issue Limitations
      // Added limit at >75 => $750,000 and >80 => 500,000

      if(AgeStart > 75)
      {
        // Math.Min keeps a lower profile maximum. For example, a PremMax of 1,000,000 at age 82
        // becomes 750,000 and then 500,000.
        PremMax = Math.Min(PremMax, 750000M);
        if (AgeStart > 80) 
        {
            PremMax = Math.Min(PremMax, 500000M);
        }
      }

      // Added limit at >80 => $500,000 for AFP5 AFG7;
      switch (ProdIndex)
      {
          // For these two indexes the over-80 cap replaces PremMax outright rather than taking the
          // minimum.
          case "AFP5":
          case "AFG7":
              if(AgeStart > 80)
              {
                  PremMax = 500000M;
              }
              break;
          default: 
              // Nothing to do
              break;
      }

      // A zero single premium is not range checked, so a plan funded only by flexible premiums
      // passes here. The check that some premium exists comes after MW is loaded.
      if (HomeOffice2 == false && Premium > 0M)
      {
        if (Premium < PremMin || Premium > PremMax)
        {
          if (HomeOffice == false)
          {
            throw new Exception("\"Premium\" must be from " + PremMin.ToString() + " to " + PremMax.ToString());
          }
        }
      }

      ModePrem = DataIn.GetInt32("ModePrem");
      if (ModePrem < 0 || ModePrem > 3)
      {
        throw new Exception("Invalid \"ModePrem\"");
      }

      MP.Initialize();
      // The flexible minimum is an annual figure divided by payments per year, so each MP entry is
      // a per-payment amount. For example, 1,200 with ModePrem 3 gives 100 per monthly payment.
      decimal PremFlexMin = Profile.GetDecimal("Outlay(" + TypeIndex + ").PremFlexMin")/Frequency[ModePrem];
      decimal PremFlexMax = Profile.GetDecimal("Outlay(" + TypeIndex + ").PremFlexMax");
      if (PremFlexMax == 0)
      {
        PremFlexMax = 100000000M;
      }

      // Added limit at >75 => $750,000 and >80 => 500,000
      if (AgeStart > 75)
      {
        // Unlike the single-premium cap, these assignments set PremFlexMax directly instead of
        // taking the minimum with the profile value.
        PremFlexMax = 750000M;
        if (AgeStart > 80)
        {
            PremFlexMax = 500000M;
        }
      }

      // MP is read for every projection age, and zero entries skip validation. FIND later rereads
      // it from DataIn on each trial.
      for (i = AgeStart; i < AgeStop; i++)
      {
        MP[i] = DataIn.GetDecimal("MP", i);
        if (HomeOffice2 == false && MP[i] > 0M)
        {
          if (MP[i] < PremFlexMin || MP[i] > PremFlexMax)
          {
            if (HomeOffice == false)
            {
              throw new Exception("MP[" + i.ToString() + "] must be from " + PremFlexMin.ToString() + " to " + PremFlexMax.ToString());
            }
          }
        }
      }

      ModeWith = DataIn.GetInt32("ModeWith");
      if (ModeWith < 0 || ModeWith > 3)
      {
        throw new Exception("Invalid \"ModeWith\"");
      }

      MW.Initialize();
      decimal WithMin = Profile.GetDecimal("Outlay(" + TypeIndex + ").WithMin");
      decimal WithMax = Profile.GetDecimal("Outlay(" + TypeIndex + ").WithMax");
      if (WithMax == 0)
      {
        WithMax = 100000000M;
      }

      FreeYear = Profile.GetInt32("FreeWith().Year");
      for (i = AgeStart; i < AgeStop; i++)
      {
        MW[i] = DataIn.GetDecimal("MW", i);
        if (HomeOffice2 == false && MW[i] > 0M)
        {
          if (MW[i] < WithMin || MW[i] > WithMax)
          {
            if (HomeOffice == false)
            {
              throw new Exception("MW[" + i.ToString() + "] must be from " + WithMin.ToString() + " to " + WithMax.ToString());
            }
          }
        }
      }

      // Requires either a single premium or a first-year flexible premium. DoGuaranteed and
      // DoIllustrated use the same test to return an immediate lapse at AgeStart.
      if (Premium == 0 && MP[AgeStart] == 0)
      {
        if (HomeOffice == false)
        {
          throw new Exception("No premium given");
        }
      }

      // A blank WithType defaults to AMOUNT, which takes MW literally. CalcThisYear zeroes
      // withdrawals for any name it does not recognise.
      WithType = DataIn.GetString("WithType").Trim().ToUpper();
      if (WithType.Length == 0)
      {
        WithType = "AMOUNT";
      }
      // RMD withdrawals need a factor per age, fetched one age at a time from RMDCalc with the
      // ULTFactor action. CalcThisYear divides the prior year-end account value by that factor.
      if (WithType == "RMD")
      {
        Packet DataIn2 = new Packet();
        Packet DataOut2 = new Packet();
        Packet InfOut2 = new Packet();

        for (i = AgeStart; i < AgeStop; i++)
        {
          DataIn2["ClientAge"] = i;
          BaseCalcLoad.Invoke(RPath, "RMDCalc", DataIn2, DataOut2, InfOut2, "ULTFactor");
          RMD[i] = InfOut2.GetDecimal("RMDFactor");
        }
      }

      // An explicit IncomeMode is used as given, except that 2 without an AnnOption array falls
      // back to 0. Without the input, LIBR values or a LIBROption array select 1, and an AnnOption
      // array selects 2.
      IncomeMode = 0;
      if (DataIn.TestValue("IncomeMode"))
      {
        IncomeMode = DataIn.GetInt32("IncomeMode");
        switch (IncomeMode)
        {
          case 0:
          case 1:
            break;
          case 2:
            if (DataIn.TestArray("AnnOption")) { }
            else // Auto Detect
            {
              IncomeMode = 0;
            }
            break;
          default:
            throw new Exception("Invalid \"IncomeMode\" {Unknown}");
        }
      }
      else
      {
        if (DataIn.GetInt32("LIBR") > 0 || DataIn.GetString("LIBRCode").Length > 0)
        {
          IncomeMode = 1;
        }
        else if (DataIn.TestArray("LIBROption"))
        {
          IncomeMode = 1;
        }
        else if (DataIn.TestArray("AnnOption"))
        {
          IncomeMode = 2;
        }
      }

      // Mode 1 stops here in every case, so only interest (0) and annuitization (2) reach the
      // calculations.
      if(IncomeMode == 1)
      {
        // LIBR

        throw new Exception("Income Rider not yet supported.");
      }
      if (IncomeMode == 2 && !Profile.Exists("Annuitize().Root"))
      {
        throw new Exception("Invalid \"IncomeMode\" {Annuitization not available}");
      }

      FreeMode = Profile.GetInt32("FreeWith().Mode");
      FreeRate = Profile.GetDecimal("FreeWith().Rate");
      FreeTotal = Profile.GetInt32("FreeWith().Cumulative");
      FreeYear = Profile.GetInt32("FreeWith().Year");

      Period = Profile.GetInt32("Guarantee().Period");
      Principal = Profile.GetInt32("Guarantee().Principal");
      // GRate is the state's guaranteed rate and IRate the current rate, both in percent. IRate
      // later gains any tier bonus.
      GRate = Profile.GetDecimal("StateRate()." + StateCode); // Guaranteed Interest Rate
      IRate = Profile.GetDecimal("InterestRate().Rate");

      // Escalation steps for years 1..Period are read into ER, which has 10 slots, so an
      // escalating product needs a Period of at most 10.
      if (Profile.Exists("Escalate().Root"))
      {
        Escalate = true;
        for (j = 0; j < Period; j++)
        {
          k = j + 1;
          ER[j] = Profile.GetDecimal("Escalate().Year_" + k );
        }
      }
      // A state-specific bonus rate, when present, overrides the default rate.
      if (Profile.Exists("BonusRate().Root"))
      {
        RateBonusRate = Profile.GetDecimal("BonusRate().Rate"); // Default

        if (Profile.Exists("BonusRate().InterestRate(" + StateCode + ").Root"))
        {
          RateBonusRate = Profile.GetDecimal("BonusRate().InterestRate(" + StateCode + ").Rate");
        }
        RateBonusYears = Profile.GetInt32("BonusRate().Years");
      }
      // The premium bonus comes from the first of three profile layouts that exists: a flat rate
      // gated by a per-state flag of 1, age bands, or premium tiers.
      if (Profile.Exists("BonusPremium().Root"))
      {
        if (Profile.GetInt32("BonusPremium().State()." + StateCode) == 1)
        {
          PremBonusRate = Profile.GetDecimal("BonusPremium().Rate");
          PremBonusYears = Profile.GetInt32("BonusPremium().Years");
        }
      }
      else if (Profile.Exists("BonusPremAge(1).Root"))
      {
        // Age bands are scanned in order, and the first with AgeFrom <= AgeStart < AgeTo sets the
        // rate and years. For example, bands 0-70 and 70-86 put age 70 in the second band.
        i = 1;
        while (true)
        {
          s = "BonusPremAge(" + i.ToString() + ").";
          if (Profile.Exists(s + "Root") == false)
          {
            break;
          }

          int j1 = Profile.GetInt32(s + "AgeFrom");
          int j2 = Profile.GetInt32(s + "AgeTo");
          if (AgeStart >= j1 && AgeStart < j2)
          {
            PremBonusRate = Profile.GetDecimal(s + "Rate");
            PremBonusYears = Profile.GetInt32(s + "Years");
            break;
          }
          i++;
        }
      }
      else if (Profile.Exists("BonusPremAmount(1).Root"))
      {
        // Each tier whose Amount is at most the input premium replaces the rate and years, and the
        // first larger Amount stops the scan. For example, tiers 25,000 and 100,000 with a premium
        // of 50,000 keep the first tier.
        i = 1;
        while (true)
        {
          s = "BonusPremAmount(" + i.ToString() + ").";
          if (Profile.Exists(s + "Root") == false)
          {
            break;
          }

          decimal dBA = Profile.GetDecimal(s + "Amount");
          if (DataIn.GetDecimal("Premium") < dBA)
          {
            break;
          }
          PremBonusRate = Profile.GetDecimal(s + "Rate");
          PremBonusYears = Profile.GetInt32(s + "Years");
          i++;
        }
      }
      // Fix Bonus Amount -- Bonus is conditional based on Premium
      // Only pay last allowable Bonus
      s = specific;
      // State-specific keys are used when the state block defines them, otherwise the generic
      // keys. The single BonusAmount() form is tried before the numbered list.
      if (Profile.Exists(s + "BonusAmount().Root") == false)
      {
        s = "";
      }
      if (Profile.Exists(s + "BonusAmount().Root"))
      {
        decimal dBA = Profile.GetDecimal(s + "BonusAmount().Amount");
        if (DataIn.GetDecimal("Premium") >= dBA)
        {
          TierBonusRate = Profile.GetDecimal(s + "BonusAmount().Rate");
          TierBonusAmount = Profile.GetDecimal(s + "BonusAmount().Amount");
        }
      }
      else
      {
        s = specific;
        if (Profile.Exists(s + "BonusAmount(1).Root") == false)
        {
          s = "";
        }
        // Same walk as the premium tiers: the last tier whose Amount does not exceed the input
        // premium sets TierBonusRate and TierBonusAmount.
        if (Profile.Exists(s + "BonusAmount(1).Root"))
        {
          i = 1;
          while (true)
          {
            string s2 = s + "BonusAmount(" + i.ToString() + ").";
            if (Profile.Exists(s2 + "Root") == false)
            {
              break;
            }

            decimal dBA = Profile.GetDecimal(s2 + "Amount");
            if (DataIn.GetDecimal("Premium") < dBA)
            {
              break;
            }

            TierBonusRate = Profile.GetDecimal(s2 + "Rate");
            TierBonusAmount = Profile.GetDecimal(s2 + "Amount");

            i++;
          }
        }
      }
      // Folding the tier bonus into IRate makes both projections and the IRate output include it.
      // The tier is chosen from the Premium input, so a FIND on premium keeps the tier of the
      // entered value.
      IRate += TierBonusRate;

      MinBalance = Profile.GetDecimal("Outlay(" + TypeIndex + ").MinBalance");

      SurrMode = Profile.GetInt32("SurrCharge().Mode");


      // Finds the surrender band containing AgeStart and copies Year_1, Year_2 and so on into SC
      // from AgeStart. Copying stops at the first zero value or at age 100, and SurrYears counts
      // the values copied.
      SurrYears = 0;
      i = 1; 
      while (true)
      {
        s = "SurrSchedule(" + i.ToString() + ").";
        if (Profile.Exists(s + "Root") == false)
        {
          break;
        }

        int Age1 = Profile.GetInt32(s + "AgeFrom");
        int Age2 = Profile.GetInt32(s + "AgeTo");
        if (AgeStart >= Age1 && AgeStart < Age2)
        {
          for (int w = 1; ; w++)
          {
            j = AgeStart + w - 1;
            if (j >= 100)
            {
              break;
            }
            SC[j] = Profile.GetDecimal(s + "Year_" + w.ToString());
            if (SC[j] == 0)
            {
              break;
            }
            SurrYears++;
          }
          bool bSC = false;
          // Repeat -1 switches to the SurrSchedule(Repeat) block and 1 reuses the matched band.
          // Any other value keeps only the first schedule.
          switch (Profile.GetInt32("SurrCharge().Repeat"))
          {
            case -1: s = "SurrSchedule(Repeat)."; bSC = true; break;
            case  1: bSC = true; break;
          }
          if (bSC == false)
          {
            break;
          }

          // From the second guarantee period on, each age takes the year that matches its position
          // in the period. For example, Period 5 and AgeStart 60 give age 65 Year_1 and age 67
          // Year_3.
          for (j = AgeStart + Period; j < AgeStop; j++)
          {
            int k2 = ((j - AgeStart) % Period) + 1;
            SC[j] = Profile.GetDecimal(s + "Year_" + k2.ToString());
          }
          break;
        }
        i++;
      }

      // Tax & Expenses 

      TaxIn = 0M;
      TaxOut = 0M;
      // State premium tax applies only when the profile flags it for this contract type.
      if (Profile.GetInt32("Outlay(" + TypeIndex + ").PremTax") == 1)
      {
        SetStateTax();
      }

      // These turn the tax percentages into multipliers, so a TaxIn of 1.25 gives 0.9875. The
      // projections build their own premium factor from TaxIn instead.
      NetIn = 1M;
      NetOut = 1M;
      if (TaxIn != 0M)
      {
        NetIn *= (1M - TaxIn * .01M);
      }
      if (TaxOut != 0M)
      {
        NetOut *= (1M - TaxOut * .01M);
      }

      //
      // Build Output
      //
      DataOut.Reset();

      // Output is cleared and the fields common to every action are written before the action
      // switch.
      DataOut["Version"] = VNum;
      DataOut["BOY"] = BOY;
      DataOut["AgeStart"] = AgeStart;
      DataOut["AgeStop"] = AgeStop;
      DataOut["AgeExpire"] = AgeStop;
      DataOut["NonMVA"] = NonMVA;

      DataOut["GRate"] = GRate;
      DataOut["IRate"] = IRate;
      if (Escalate)
      {
        for (j = 0; j < Period; j++)
        {
          DataOut["ER", j] = ER[j];
        }
      }
      DataOut["RateBonusRate"] = RateBonusRate;
      DataOut["RateBonusYears"] = RateBonusYears;
      DataOut["PremBonusRate"] = PremBonusRate;
      DataOut["PremBonusYears"] = PremBonusYears;
      DataOut["TierBonusRate"] = TierBonusRate;
      DataOut["TierBonusAmount"] = TierBonusAmount;

      DataOut["TaxIn"] = TaxIn;
      DataOut["TaxOut"] = TaxOut;

      // The same Period is published under four keys.
      DataOut["GuarPeriod"] = Period;
      DataOut["GuarYears"] = Period;
      DataOut["GPeriod"] = Period;
      DataOut["GYears"] = Period;
      DataOut["GuarPrincipal"] = Principal;
      DataOut["MinBalance"] = MinBalance;

      DataOut["SurrYears"] = SurrYears;
      // Charges are written through the later of AgeStop and the end of the initial schedule.
      for (j = AgeStart; j < Math.Max(AgeStop, AgeStart + SurrYears); j++)
      {
        DataOut["SC", j] = SC[j];
      }

      // An unrecognised action throws only after the common output has been written.
      switch (Action.Trim().ToUpper())
      {
        default:
          {
            throw new Exception("Unknown action \"" + Action + "\"");
          }
        case "GETINFO":
          {
            // Profile Validation Information
            DataOut["StateApproval"] = StateApproval;
            DataOut["AgeMin"] = AgeMin;
            DataOut["AgeMax"] = AgeMax;
            DataOut["PremSingleMin"] = PremMin;
            DataOut["PremSingleMax"] = PremMax;
            DataOut["PremFlexMin"] = PremFlexMin;
            DataOut["PremFlexMax"] = PremFlexMax;
            DataOut["BonusRate"] = RateBonusRate;
            DataOut["BonusPremium"] = PremBonusRate;
          }
          break;
        case "FIND":
          {
            //
            // Find Premium / Withdrawal Amounts
            //

            // Begin Variables
            int FindType;
            int FindBasis;
            int TargType;
            int TargAge;
            decimal TargAmount;
            // End

            //
            // Verify Input
            //

            FindType = DataIn.GetInt32("FindType");
            // FindType chooses what is solved: 0 the single premium, 1 the flexible premiums, 2
            // the withdrawals. FindBasis 0 targets guaranteed values and 1 illustrated values.
            // TargType 0 targets surrender value and 1 account value.
            if (FindType < 0 || FindType > 2)
            {
              throw new Exception("Invalid \"FindType\"");
            }
            FindBasis = DataIn.GetInt32("FindBasis");
            if (FindBasis < 0 || FindBasis > 1)
            {
              throw new Exception("Invalid \"FindBasis\"");
            }
            TargType = DataIn.GetInt32("TargType");
            if (TargType < 0 || TargType > 1)
            {
              throw new Exception("Invalid \"TargType\"");
            }
            TargAge = DataIn.GetInt32("TargAge");
            // A negative TargAge counts policy years, so -n means the n-th year. For example,
            // AgeStart 60 and -10 give age 69.
            if (TargAge < 0)
            {
              TargAge = AgeStart + (TargAge * -1) - 1;
            }
            if (TargAge < AgeStart || TargAge >= AgeStop)
            {
              throw new Exception("\"TargAge\" must be from " + AgeStart.ToString() + " to " + (AgeStop - 1).ToString());
            }
            // Shortening AgeStop to TargAge + 1 ends each trial projection at the target year and
            // limits the MP or MW rows that are output.
            AgeStop = TargAge + 1;
            TargAmount = DataIn.GetDecimal("TargAmount");
            if (TargAmount < 0)
            {
              throw new Exception("Invalid \"TargAmount\"");
            }

            //
            // Calculate
            //

            k = 30;
            // The bisection takes at most 30 steps. The step size starts at 2^30/100 =
            // 10,737,418.24 and halves before each move, so the final step is exactly 0.01 and the
            // largest reachable value is just under the starting size.
            decimal start = (decimal)Math.Pow(2, k) / 100M;
            decimal BisectValue;
            BisectValue = 0M;
            for (j = 0; j < k; j++)
            {
              switch (FindType)
              {
                case 0:
                  Premium = BisectValue;
                  break;
                case 1:
                  // Only entries entered as negative are replaced with the trial value.
                  // Non-negative entries keep their input amounts on every trial.
                  for (i = AgeStart; i < AgeStop; i++)
                  {
                    MP[i] = DataIn.GetDecimal("MP", i);
                    if (MP[i] < 0M) MP[i] = BisectValue;
                  }
                  break;
                case 2:
                  for (i = AgeStart; i < AgeStop; i++)
                  {
                    MW[i] = DataIn.GetDecimal("MW", i);
                    if (MW[i] < 0M) MW[i] = BisectValue;
                  }
                  break;
              }

              int v;
              v = 0;

              if (FindBasis == 0)
              {
                DoGuaranteed();
                // If the account lapses at or before the target age, the trial counts as too small
                // (v = 1).
                if (GLapse > TargAge)
                {
                  if (TargType == 0)
                  {
                    // The BOY field picks the beginning-of-year value at the target age, otherwise
                    // the end-of-year one. v is the sign of the target minus the projected value.
                    v = Math.Sign((TargAmount - (BOY ? _GSV[TargAge] : GSV[TargAge])));
                  }
                  else
                  {
                    v = Math.Sign((TargAmount - (BOY == true ? _GAV[TargAge] : GAV[TargAge])));
                  }
                }
                else
                {
                  v = 1;
                }
              }
              else
              {
                DoIllustrated();
                if (ILapse > TargAge)
                {
                  if (TargType == 0)
                  {
                    v = Math.Sign((TargAmount - (BOY == true ? _ISV[TargAge] : ISV[TargAge])));
                  }
                  else
                  {
                    v = Math.Sign((TargAmount - (BOY == true ? _IAV[TargAge] : IAV[TargAge])));
                  }
                }
                else
                {
                  v = 1;
                }
              }

              if (v == 0)
              {
                break;
              }

              // A larger withdrawal lowers the values, so the direction is inverted for FindType
              // 2.
              if (FindType == 2)
              {
                v *= -1;
              }

              // On the first trial the value is zero. Here v = -1 means moving up from zero cannot
              // help: for premiums the result already exceeds the target, and for withdrawals it
              // already falls short. Zero is therefore kept.
              if (j == 0 && v == -1)
              {
                break;
              }

              // Halving before adding makes the first move 5,368,709.12. After an upward move, the
              // next trial is 8,053,063.68 or 2,684,354.56.
              start *= 0.5M;
              BisectValue += (start * v);
            }
            // Output is the amount used in the last projection run, rounded to cents.
            switch (FindType)
            {
              case 0:
                DataOut["Premium"] = Math.Round(Premium, 2);
                break;
              case 1:
                for (i = AgeStart; i < AgeStop; i++)
                {
                  DataOut["MP", i] = Math.Round(MP[i], 2);
                }
                break;
              case 2:
                for (i = AgeStart; i < AgeStop; i++)
                {
                  DataOut["MW", i] = Math.Round(MW[i], 2);
                }
                break;
            }
          }
          break;
        case "VALUES":
          {
            //
            // Build a Table
            //

            DoGuaranteed();
            // DoIllustrated must run before DoExampleAnn, which reads TP from it.
            DoIllustrated();



            // Values
            DataOut["GLapse"] = GLapse;
            DataOut["ILapse"] = ILapse;
            for (i = AgeStart; i < AgeStop; i++)
            {
              DataOut["AP", i] = Math.Round(AP[i], 2);
              DataOut["_AP", i] = Math.Round(_AP[i], 2);
              DataOut["TP", i] = Math.Round(TP[i], 2);
              DataOut["_TP", i] = Math.Round(_TP[i], 2);

              DataOut["GW", i] = Math.Round(GW[i], 2);
              DataOut["_GW", i] = Math.Round(_GW[i], 2);
              // Rates are passed through unrounded, while amounts are rounded to cents.
              DataOut["GR", i] = GR[i];
              DataOut["_GR", i] = _GR[i];
              DataOut["GI", i] = Math.Round(GI[i], 2);
              DataOut["_GI", i] = Math.Round(_GI[i], 2);
              DataOut["GAV", i] = Math.Round(GAV[i], 2);
              DataOut["_GAV", i] = Math.Round(_GAV[i], 2);
              DataOut["GSV", i] = Math.Round(GSV[i], 2);
              DataOut["_GSV", i] = Math.Round(_GSV[i], 2);

              DataOut["IW", i] = Math.Round(IW[i], 2);
              DataOut["_IW", i] = Math.Round(_IW[i], 2);
              DataOut["IR", i] = IR[i];
              DataOut["_IR", i] = _IR[i];
              DataOut["II", i] = Math.Round(II[i], 2);
              DataOut["_II", i] = Math.Round(_II[i], 2);
              DataOut["IAV", i] = Math.Round(IAV[i], 2);
              DataOut["_IAV", i] = Math.Round(_IAV[i], 2);
              DataOut["ISV", i] = Math.Round(ISV[i], 2);
              DataOut["_ISV", i] = Math.Round(_ISV[i], 2);
            }

            // GraphList is built tab-separated and then converted to commas. TotalIncome is added
            // when an illustrated withdrawal occurs before ILapse. TotalPaid and AccountValue are
            // added when the break age spans more than 5 years counting AgeStart. For example,
            // AgeStart 60 with a first withdrawal at 62 gives a span of 3 and the list
            // TotalIncome.
            string gli = "\t";                 // Graph List
            int gaf = Math.Max(ILapse, ILapse); // Graph Age Finish
            int gab = gaf;                      // Graph Age Break

            for (i = AgeStart; i < ILapse; i++)
            {
              if (IW[i] > 0)
              {
                gab = i;

                gli += "TotalIncome\t";
                break;
              }
            }
            if ((gab - AgeStart + 1) > 5)
            {
              gli += "TotalPaid\t";
              gli += "AccountValue\t";
            }

            DataOut["GraphList"] = gli.Trim().Replace("\t", ",");
            DataOut["GraphAgeBreak"] = gab;
            DataOut["GraphAgeExpire"] = gaf;

            //
            // Example Annuity
            //
            String ObjCalc = Profile.GetString("Annuitize().ObjCalc");
            // Annuitize().ObjCalc names the payout calculator. A non-null state entry under
            // StateText(ObjCalc) replaces it.
            if ((Profile.Exists("Annuitize().StateText(ObjCalc).Root") == true) && (Profile.GetData("Annuitize().StateText(ObjCalc)." + StateCode) != null)) {
              ObjCalc = Profile.GetString("Annuitize().StateText(ObjCalc)." + StateCode);
            }

            DoExampleAnn(DataPerson, DataOut, ObjCalc);

            DataOut["IncomeMode"] = IncomeMode;
            if (IncomeMode == 2)
            {
              // The annuitization age defaults to AgeStop. It moves to 65, or else 95, when that
              // age lies strictly inside the projection. An explicit ClientAnnAge must lie in
              // AgeStart..AgeStop.
              int ClientAnnAge = AgeStop;
              if (DataIn.TestValue("ClientAnnAge"))
              {
                ClientAnnAge = DataIn.GetInt32("ClientAnnAge");
                if (ClientAnnAge < AgeStart || ClientAnnAge > AgeStop)
                {
                  throw new Exception("Invalid annuitization age");
                }
              }
              else if (65 > AgeStart && 65 < AgeStop)
              {
                ClientAnnAge = 65;
              }
              else if (95 > AgeStart && 95 < AgeStop)
              {
                ClientAnnAge = 95;
              }


              Packet DataIn2 = new Packet();
              Packet DataOut2 = new Packet();
              DataIn2["Debug"] = false;
              DataIn2["Version"] = VNum;
              DataIn2["DateOfProposal"] = DateOfProposal;
              DataIn2["PropStateCode"] = StateCode;
              DataIn2["PropStateName"] = StateName;
              DataIn2["Type"] = Type;
              int ModePay = 3;
              if (DataIn.TestValue("ModePay"))
              {
                ModePay = DataIn.GetInt32("ModePay");
              }
              DataIn2["ModePay"] = ModePay;
              if (DataIn.TestArray("AnnOption"))
              {
                j = DataIn.SizeArray("AnnOption");
                for (k = 0; k < j; k++)
                {
                  DataIn2["AnnOption", k] = DataIn["AnnOption", k];
                }
              }
              if (DataIn.TestValue("AnnPeriod"))
              {
                DataIn2["AnnPeriod"] = DataIn["AnnPeriod"];
              }
              if (DataIn.TestValue("JointName"))
              {
                DataIn2["JointName"] = DataIn["JointName"];
                if (DataIn.TestValue("JointDOB"))
                {
                  DataIn2["JointDOB"] = DataIn["JointDOB"];
                }
                DataIn2["JointAge"] = DataIn["JointAge"];
                DataIn2["JointSex"] = DataIn["JointSex"];
                DataIn2["JointIsSpouse"] = DataIn["JointIsSpouse"];
                DataIn2["JointAnnAge"] = DataIn["JointAnnAge"];
              }

              DataIn2["ClientAnnAge"] = ClientAnnAge;
              DataIn2["TaxMode"] = 2;
              // Annuitizing at issue uses the single premium. Later ages use the prior age's
              // end-of-year guaranteed value, so ClientAnnAge 70 reads GAV[69].
              if (ClientAnnAge == AgeStart)
              {
                DataIn2["AnnPremium"] = Premium;
                DataIn2["AnnCost"] = DataIn2["AnnPremium"];
              }
              else
              {
                DataIn2["AnnPremium"] = Math.Round(GAV[(ClientAnnAge - 1)], 2);
                DataIn2["AnnCost"] = DataIn2["AnnPremium"];
              }
              BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataIn2, DataOut2, "Values");
              DataOut["GAnnGross"] = DataOut2["AnnGross"];
              DataOut["GAnnTaxRate"] = DataOut2["AnnTaxRate"];
              DataOut["GAnnTaxAmount"] = DataOut2["AnnTaxAmount"];
              DataOut["GAnnNet"] = DataOut2["AnnNet"];
              if (DataOut2.TestArray("AnnPayout"))
              {
                j = DataOut2.SizeArray("AnnPayout");
                for (k = 0; k < j; k++)
                {
                  DataOut["GAnnFactor", k] = DataOut2["AnnFactor", k];
                  DataOut["GAnnFactor2", k] = DataOut2["AnnFactor2", k];
                  DataOut["GAnnPayout", k] = DataOut2["AnnPayout", k];
                  DataOut["GAnnPayout2", k] = DataOut2["AnnPayout2", k];
                }
              }

              if (ClientAnnAge == AgeStart)
              {
                DataIn2["AnnPremium"] = Premium;
                DataIn2["AnnCost"] = DataIn2["AnnPremium"];
              }
              else
              {
                DataIn2["AnnPremium"] = Math.Round(IAV[(ClientAnnAge - 1)], 2);
                DataIn2["AnnCost"] = DataIn2["AnnPremium"];
              }
              BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataIn2, DataOut2, "Values");
              DataOut["IAnnGross"] = DataOut2["AnnGross"];
              DataOut["IAnnTaxRate"] = DataOut2["AnnTaxRate"];
              DataOut["IAnnTaxAmount"] = DataOut2["AnnTaxAmount"];
              DataOut["IAnnNet"] = DataOut2["AnnNet"];
              if (DataOut2.TestArray("AnnPayout"))
              {
                j = DataOut2.SizeArray("AnnPayout");
                for (k = 0; k < j; k++)
                {
                  DataOut["IAnnFactor", k] = DataOut2["AnnFactor", k];
                  DataOut["IAnnFactor2", k] = DataOut2["AnnFactor2", k];
                  DataOut["IAnnPayout", k] = DataOut2["AnnPayout", k];
                  DataOut["IAnnPayout2", k] = DataOut2["AnnPayout2", k];
                }
              }

              // OptionDMonths is copied only when the illustrated run returns it.
              if (DataOut2.TestValue("OptionDMonths"))
              {
                DataOut["OptionDMonths"] = DataOut2["OptionDMonths"];
              }

            } // if(IncomeMode == 2)
          }
          break;
      }
      // End of Action
    }

    //
    // State Routines
    //

    void SetStateTax()
    {
      // Sets TaxIn or TaxOut percentages for the listed states, some only for nonqualified
      // contracts (Type 0). Any other state leaves both at the zero set by DoCalc.
      switch (StateCode)
      {
        // 
        // SSTax.inc
        // These are the taxes that were input for all of the products on July 8, 1994.
        // We use these taxes on all products "not shown" in our rate manuals.
        //
        case "CA":
          {
            if (Type == 0) TaxOut = 2.00M;
            else TaxOut = 0.50M;
          }
          break;
        case "NV": if (Type == 0) TaxOut = 3.50M; break;
        case "PR": TaxIn = 1.00M; break;
        case "SD": if (Type == 0) TaxIn = 1.25M; break;
        case "VI": TaxIn = 5.00M; break;
        case "WV": TaxOut = 1.00M; break;
        case "WY":
          {
            if (Type == 0) TaxIn = 1.00M;
          }
          break;
      }

    }

    /// <summary>
    /// Projects guaranteed values on a fresh CalcObj, writes each age's results into the G arrays
    /// and sets GLapse. Within the guarantee period the rate is IRate plus any rate bonus and
    /// accumulated escalation. After the period, GRate applies.
    /// </summary>
    void DoGuaranteed()
    {
      //
      // Guaranteed Calculations
      //
      int i;
      // The arrays are cleared first because FIND calls this once per trial, and a shorter run
      // must not leave values from an earlier trial.
      for (i = 0; i < 100; i++)
      {
        GW[i] = 0M;
        _GW[i] = 0M;
        GR[i] = 0M;
        _GR[i] = 0M;
        GI[i] = 0M;
        _GI[i] = 0M;
        GAV[i] = 0M;
        _GAV[i] = 0M;
        GSV[i] = 0M;
        _GSV[i] = 0M;
      }

      if (Premium == 0 && MP[AgeStart] == 0)
      {
        GLapse = AgeStart;
        return;
      }

      decimal BonusRate = 0M;

      CalcObj New = new CalcObj();
      decimal adjust = 1.0M;
      int j;
      for (i = AgeStart; i < AgeStop; i++)
      {
        // j is the policy year and j2 the year within the current guarantee period. With Period 3,
        // j2 runs 1, 2, 3, 1 and so on, and escalation resets at each 1.
        j = (i - AgeStart + 1);
        int j2 = (((i - AgeStart) % Period) + 1);
        if (j2 == 1)
        {
          BonusRate = 0M;
        }
        decimal bonus = 0M;

        if (j <= Period)
        {
          GR[i] = IRate;
          if (j <= RateBonusYears)
          {
            GR[i] += RateBonusRate;
          }
          if (j <= PremBonusYears)
          {
            bonus = PremBonusRate;
          }
          GR[i] += BonusRate;
        }
        else
        {
          GR[i] = GRate;
        }
        // Premium factor applied to every deposit this year: the premium bonus percent minus the
        // premium tax percent. For example, a bonus of 5 and tax of 1 give 1.04.
        decimal net = (1M + (bonus - TaxIn) * 0.01M);

        // For MVA products, adjust is the fixed factor raised to the years left in the period, so
        // it reaches 1 in the period's last year. NonMVA products keep 1.
        if (NonMVA == false)
        {
          adjust = (decimal)Math.Pow(0.9975062344139651, (double)(Period - j2));
        }
        // The single premium is credited once, before the first year. MV starts at 87.5 percent of
        // the credited amount and later serves as the floor for the guaranteed surrender value.
        if (i == AgeStart)
        {
          New.MV += Premium * net * .875M;
          New.GV += Premium * net;
          New.AV += Premium * net;
        }

        CalcThisYear("Guaranteed", j, i, New, GR[i], SC[i], net, adjust);
        GW[i] = New.AW;
        _GW[i] = New._AW;
        GI[i] = New.AI;
        _GI[i] = New._AI;
        GAV[i] = Math.Max(0, New.AV);
        _GAV[i] = Math.Max(0, New._AV);
        GSV[i] = New.SV;
        _GSV[i] = New._SV;

        // Escalation added after a year is computed applies from the next year. With ER values 0.1
        // and 0.2 and Period 3, years 1 to 3 get +0, +0.1 and +0.3, and year 4 resets.
        if (Escalate)
        {
          if (j <= Period)
          {
            BonusRate += ER[(j2 - 1)];
          }
        }

        // On lapse, i is advanced past the lapsing age so GLapse marks the first age not in force.
        // Without a lapse, the loop leaves GLapse equal to AgeStop.
        if (New.AV <= 0)
        {
          i++;
          break;
        }
      }
      GLapse = i;
    }

    /// <summary>
    /// Runs the same projection as DoGuaranteed, but the rate stays IRate plus bonuses in every
    /// year. It also records premiums paid (AP, TP) and sets ILapse.
    /// </summary>
    void DoIllustrated()
    {
      //
      // Illustrated Calculations
      //
      int i;
      for (i = 0; i < 100; i++)
      {
        AP[i] = 0M;
        _AP[i] = 0M;
        TP[i] = 0M;
        _TP[i] = 0M;
        IW[i] = 0M;
        _IW[i] = 0M;
        IR[i] = 0M;
        _IR[i] = 0M;
        II[i] = 0M;
        _II[i] = 0M;
        IAV[i] = 0M;
        _IAV[i] = 0M;
        ISV[i] = 0M;
        _ISV[i] = 0M;
      }

      if (Premium == 0 && MP[AgeStart] == 0)
      {
        ILapse = AgeStart;
        return;
      }

      decimal BonusRate = 0M;

      CalcObj New = new CalcObj();
      decimal adjust = 1.0M;
      int j;
      for (i = AgeStart; i < AgeStop; i++)
      {
        j = (i - AgeStart + 1);
        int j2 = (((i - AgeStart) % Period) + 1);
        if (j2 == 1)
        {
          BonusRate = 0M;
        }

        IR[i] = IRate;
        if (j <= RateBonusYears)
        {
          IR[i] += RateBonusRate;
        }
        IR[i] += BonusRate;
        decimal bonus = 0M;
        if (j <= PremBonusYears)
        {
          bonus = PremBonusRate;
        }

        decimal net = (1M + (bonus - TaxIn) * 0.01M);
        if (NonMVA == false)
        {
          adjust = (decimal)Math.Pow(0.9975062344139651, (double)(Period - j2));
        }
        if (i == AgeStart)
        {
          New.MV += Premium * net * .875M;
          New.GV += Premium * net;
          New.AV += Premium * net;
        }

        decimal xrit = SC[i];
        // For the AFSS5 indexes, the surrender charge is dropped in the last year of the surrender
        // schedule.
        if (j == SurrYears)
        {
          switch(ProdIndex)
          {
              case "AFSS5":
              case "AFSS5NonMVA":
                  xrit = 0M;
                  break;
              default: 
                  // Nothing to do
                  break;
          }
        }

        CalcThisYear("Illustrated", j, i, New, IR[i], xrit, net, adjust);
        AP[i] = New.AP;
        _AP[i] = New._AP;
        TP[i] = New.TP;
        _TP[i] = New._TP;
        IW[i] = New.AW;
        _IW[i] = New._AW;
        II[i] = New.AI;
        _II[i] = New._AI;
        IAV[i] = Math.Max(0, New.AV);
        _IAV[i] = Math.Max(0, New._AV);
        ISV[i] = New.SV;
        _ISV[i] = New._SV;

        if (Escalate)
        {
          if (j <= Period)
          {
            BonusRate += ER[(j2 - 1)];
          }
        }

        if (New.AV <= 0)
        {
          i++;
          break;
        }
      }
      ILapse = i;

      // After a lapse, total premiums are carried forward so TP stays filled through AgeStop.
      for (; i < AgeStop; i++)
      {
        TP[i] = TP[i - 1];
        _TP[i] = _TP[i - 1];
      }
    }

    /// <summary>
    /// Running state of one projection. Each pair holds an end-of-year value and, with the
    /// underscore, its beginning-of-year copy. MV, GV and AV are balances, the T fields cumulative
    /// totals, and AP, AW, AI and AF this year's amounts.
    /// </summary>
    class CalcObj
    {
      public decimal MV, _MV; // Market Value
      public decimal GV, _GV; // Guaranteed Value
      public decimal AV, _AV; // Account Value
      public decimal SV, _SV; // Surrender Value

      public decimal TP, _TP; // Total Premium
      public decimal TW, _TW; // Total Withdrawal
      public decimal TI, _TI; // Total Interest Credited
      public decimal TF, _TF; // Free With Total

      public decimal AP, _AP; // Premium
      public decimal AW, _AW; // Withdrawal
      public decimal AI, _AI; // Interest Credited
      public decimal AF, _AF; // Free Withdrawal 

      public CalcObj()
      {
        MV = 0M; _MV = 0M;
        GV = 0M; _GV = 0M;
        AV = 0M; _AV = 0M;
        SV = 0M; _SV = 0M;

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
      /// Snapshots every field into its underscore twin. CalcThisYear calls it after zeroing the
      /// yearly amounts, so the yearly twins start at zero while balances and totals keep the prior
      /// year-end values.
      /// </summary>
      public void BOY()
      {
        _MV = MV;
        _GV = GV;
        _AV = AV;
        _SV = SV;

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
    /// Advances calc by one policy year y at age j in twelve monthly steps, using rate r_int and
    /// surrender charge percent r_surr. v selects the Illustrated or guaranteed surrender formula
    /// for MVA products. It sets the beginning-of-year free amount and surrender value, posts
    /// deposits, interest and withdrawals monthly, then computes year-end totals, free amount and
    /// surrender value.
    /// </summary>
    void CalcThisYear(string v, int y, int j, CalcObj calc, decimal r_int, decimal r_surr, decimal net, decimal adjust)
    {
      // Annual percentages become monthly compound rates. For example, 3 percent gives 1.03^(1/12)
      // - 1, about 0.002466 per month.
      decimal IntDaily = (decimal)Math.Pow((double)((r_int * .01M) + 1M), (1.0 / (double)12.0)) - 1M;
      decimal GuarDaily = (decimal)Math.Pow((double)((GRate * .01M) + 1M), (1.0 / (double)12.0)) - 1M;
      // Premiums land at the start of their payment months and withdrawals at the end.
      decimal[] ModeP = ModalTransStart(ModePrem, MP[j]);
      decimal[] ModeW = ModalTransEnd(ModeWith, MW[j]);
      decimal Int = 0;
      bool bSC = false;

      calc.AP = 0;
      calc.AW = 0;
      calc.AI = 0;
      calc.AF = 0;
      calc.BOY();

      // Beginning-of-year free amount. In year 1 it takes _AI, which BOY has just copied as zero.
      // Later it is FreeRate percent of the prior year-end account value (FreeMode 1), _AP (2) or
      // _AI (3). Other modes leave the zero set above.
      if (bSC == true)
      {
        calc._AF = 0;
      }
      else if (y == 1)
      {
        calc._AF = calc._AI;
      }
      else
      {
        switch (FreeMode)
        {
          case 1: calc._AF = (calc._AV * (FreeRate * .01M)); break;
          case 2: calc._AF = (calc._AP * (FreeRate * .01M)); break;
          case 3: calc._AF = (calc._AI * (FreeRate * .01M)); break;
        }
      }

      // FreeTotal 0 gives a free amount that does not accumulate. Any other value adds it up
      // across years.
      if (FreeTotal == 0)
      {
        calc._TF = calc._AF;
      }
      else
      {
        calc._TF += calc._AF;
      }

      // For NonMVA products the charge applies to the whole account (SurrMode 0) or to the part
      // above the free total (1). For example, AV 100,000, a charge of 7 and TF 10,000 in mode 1
      // give 6,300 and an SV of 93,700.
      if (NonMVA)
      {
        decimal x = 0;
        switch (SurrMode)
        {
          case 0: x = (r_surr * .01M) * calc._AV; break;
          case 1: x = (r_surr * .01M) * Math.Max(0, calc._AV - calc._TF); break;
        }
        calc._SV = Math.Max(0, calc._AV - x);
      }
      else
      {
        // Illustrated MVA value: the charged amount is scaled by adjust, and in SurrMode 1 the
        // free total is added back unscaled.
        if(v == "Illustrated")
        {switch(SurrMode)
        {
            case 0: calc._SV = (1M - (r_surr * .01M)) * calc._AV * adjust;
                break;
            case 1: calc._SV = (1M - (r_surr * .01M)) * Math.Max(0, calc._AV - calc._TF) * adjust + calc._TF;
                break;
        }
            }
        else
        {
          // Guaranteed MVA value: in year 1 the charge applies to the whole beginning guaranteed
          // value. Later years exempt 10 percent of _GV from the charge and net out withdrawals.
          // The result is floored at zero and then at MV.
          if (y == 1)
          {
            calc._SV = (1M - (r_surr * .01M)) * calc._GV + ((calc._GV + calc._AW - calc._GV) - calc._AW);
          }
          else
          {
            calc._SV = (1M - (r_surr * .01M)) * (calc._GV + calc._AW - (calc._GV * .1M)) + (calc._GV * .1M) - calc._AW;
          }
          calc._SV = Math.Max(0, calc._SV);
          decimal minSV = calc._MV;
          switch (ProdIndex)
          {
            case "AFSS5":
              {
                // For AFSS5 in MN or WA, the floor is instead the account value discounted over dy
                // years at a rate one point above GRate. dy is the larger of 70 - (age + 1) and 10
                // - year, not below zero, so age 55 in year 3 gives dy 14.
                if (StateCode == "MN" || StateCode == "WA")
                {
                  int dy = Math.Max(Math.Max((70 - (j + 1)), (10 - (y))), 0);
                  decimal v_fix = (GRate * .01M);
                  minSV = (calc._AV * (decimal)Math.Pow((double)((1M + v_fix) / (1M + v_fix + .01M)), dy));
                }
              }
              break;
          }
          if (calc._SV < minSV)
          {
            calc._SV = minSV;
          }
        }
      }

      // With a principal guarantee, the surrender value is raised to at least premiums paid minus
      // withdrawals.
      if (Principal == 1)
      {
        if (calc._SV < (calc._TP - calc._TW))
        {
          calc._SV = (calc._TP - calc._TW);
        }
      }

      // The single premium counts toward AP at the issue age, although the caller already added
      // its balance.
      if (j == AgeStart)
      {
        calc.AP += Premium;
      }
      // Monthly order: deposit times net, grow MV and GV at the guaranteed rate and AV at r_int,
      // then withdraw. The loop stops early once AV is exhausted.
      for (int i = 0; i < 12; i++)
      {
        calc.MV = (calc.MV + (ModeP[i] * net)); // Market Value
        calc.GV = (calc.GV + (ModeP[i] * net)); // Guaranteed Value
        calc.AV = (calc.AV + (ModeP[i] * net)); // Account Value

        calc.AP = (calc.AP + ModeP[i]);

        calc.MV = calc.MV * (1M + GuarDaily); // Market Value
        calc.GV = calc.GV * (1M + GuarDaily); // Guaranteed Value

        Int = (calc.AV * IntDaily);
        calc.AV = (calc.AV + Int); // Account Value
        calc.AI = (calc.AI + Int);

        // INTEREST pays the interest credited so far this year less what was already withdrawn,
        // but only in months where the MW schedule has a nonzero payment.
        switch (WithType)
        {
          default:
            {
              ModeW[i] = 0M;
            }
            break;
          case "AMOUNT": break;
          case "INTEREST":
            {
              if (ModeW[i] != 0M)
              {
                ModeW[i] = (calc.AI - calc.AW);
              }
            }
            break;
          // FREE behaves like INTEREST in year 1. Later, FreeMode 1 spreads FreeRate percent of
          // the prior year-end value over the withdrawal payments, and other modes keep the
          // scheduled amount.
          case "FREE":
            {
              if (ModeW[i] != 0M)
              {
                if (y == 1)
                {
                  ModeW[i] = (calc.AI - calc.AW);
                }
                else
                {
                  switch (FreeMode)
                  {
                    case 1: ModeW[i] = ((calc._AV * (FreeRate * .01M)) / Frequency[ModeWith]); break;
                  }
                }
              }
            }
            break;
          // RMD pays the prior year-end value divided by the age's factor, split by payments per
          // year. For example, 100,000 with a factor of 20 paid monthly gives about 416.67, and a
          // zero factor pays nothing.
          case "RMD":
            {
              if (ModeW[i] != 0M)
              {
                if (RMD[j] == 0)
                {
                  ModeW[i] = 0M;
                }
                else
                {
                  ModeW[i] = (calc._AV / RMD[j]) / Frequency[ModeWith];
                }
              }
            }
            break;
        }

        // A withdrawal that would leave less than MinBalance takes the whole account instead. For
        // example, AV 3,000, MinBalance 2,000 and a 1,500 request withdraw 3,000.
        if (ModeW[i] > 0M)
        {
          if (ModeW[i] > (calc.AV - MinBalance))
          {
            ModeW[i] = calc.AV;
          }
          calc.MV = (calc.MV - ModeW[i]);
          calc.GV = (calc.GV - ModeW[i]);
          calc.AV = (calc.AV - ModeW[i]);

          calc.AW = (calc.AW + ModeW[i]);
        }

        if (calc.AV <= 0)
        {
          i++;
          break;
        }
      }

      // This year's premiums, withdrawals and interest are rolled into the running totals.
      calc.TP= (calc.TP + calc.AP);
      calc.TW = (calc.TW + calc.AW);
      calc.TI = (calc.TI + calc.AI);

      // A depleted account has zero surrender value. Otherwise, the year-end free amount and
      // surrender value repeat the beginning-of-year rules on end-of-year figures.
      if (calc.AV <= 0)
      {
        calc.SV = 0;
      }
      else
      {
        if (bSC == true)
        {
          calc.AF = 0;
        }
        else if (y == 1)
        {
          calc.AF = calc.AI;
        }
        else
        {
          switch (FreeMode)
          {
            case 1: calc.AF = (calc._AV * (FreeRate * .01M)); break;
            case 2: calc.AF = (calc.AP * (FreeRate * .01M)); break;
            case 3: calc.AF = (calc.AI * (FreeRate * .01M)); break;
          }
        }

        if (FreeTotal == 0)
        {
          calc.TF = calc.AF;
        }
        else
        {
          calc.TF += calc.AF;
        }

        // The free total is reduced by this year's withdrawals and cannot go below zero.
        if (calc.AW > calc.TF)
        {
          calc.TF = 0;
        }
        else
        {
          calc.TF = (calc.TF - calc.AW);
        }

        if (NonMVA)
        {
          decimal x = 0;
          switch (SurrMode)
          {
            case 0:
              x = (r_surr * .01M)*calc.AV;
              break;
            case 1: x = (r_surr * .01M) * Math.Max(0, calc.AV - calc.TF); break;
          }
          calc.SV = Math.Max(0, calc.AV - x);
        }
        else
        {
          if(v == "Illustrated")
          {switch(SurrMode)
            {
                case 0: calc.SV = (1M - (r_surr* .01M)) * calc.AV * adjust;
                    break;
                case 1: calc.SV = ((1M - (r_surr * .01M)) * Math.Max(0, calc.AV - calc.TF)) * adjust + calc.TF;
                    break;
            }
            }
          else
          {
            if (y == 1)
            {
              calc.SV = (1M - (r_surr * .01M)) * calc._GV + ((calc.GV + calc.AW - calc._GV) - calc.AW);
            }
            else
            {
              calc.SV = ((1M - (r_surr* .01M)) * (calc.GV + calc.AW - (calc._GV * .1M))) + (calc._GV * .1M )- calc.AW;
            }
            calc.SV = Math.Max(0, calc.SV);
            decimal minSV = calc.MV;
            switch (ProdIndex)
            {
              case "AFSS5":
                {
                  if (StateCode == "MN" || StateCode == "WA")
                  {
                    int dy = Math.Max(Math.Max((70 - (j + 1)), (10 - (y))), 0);
                    decimal v_fix = (GRate * .01M);
                    minSV = (calc.AV * (decimal)Math.Pow((double)((1M + v_fix) / (1M + v_fix + .01M)), dy));
                  }
                }
                break;
            }
            if (calc.SV < minSV)
            {
              calc.SV = minSV;
            }
          }
        }

        if (Principal == 1)
        {
          if (calc.SV < (calc.TP - calc.TW))
          {
            calc.SV = (calc.TP - calc.TW);
          }
        }
      }

      // The underscore yearly premium and withdrawal are overwritten with this year's amounts, so
      // _AP and _AW equal AP and AW when copied out.
      calc._AP = calc.AP;
      calc._AW = calc.AW;

    }


    /// <summary>
    /// Spreads one per-payment amount over twelve months at the start of each payment period. Each
    /// payment is the full amount, not a share. Any mode value other than monthly, quarterly or
    /// semiannual falls to a single payment in month 0.
    /// </summary>
    decimal[] ModalTransStart(int mode, decimal amount)
    {
      decimal[] tmp = new decimal[12];

      switch (mode)
      {
        case (int)ModeE.Monthly:
          tmp[0] = amount;
          tmp[1] = amount;
          tmp[2] = amount;
          tmp[3] = amount;
          tmp[4] = amount;
          tmp[5] = amount;
          tmp[6] = amount;
          tmp[7] = amount;
          tmp[8] = amount;
          tmp[9] = amount;
          tmp[10] = amount;
          tmp[11] = amount;
          break;
        case (int)ModeE.Quarterly:
          tmp[0] = amount;
          tmp[3] = amount;
          tmp[6] = amount;
          tmp[9] = amount;
          break;
        case (int)ModeE.Semiannually:
          tmp[0] = amount;
          tmp[6] = amount;
          break;
        default:
          tmp[0] = amount;
          break;
      }

      return (tmp);
    }

    /// <summary>
    /// Mirror of ModalTransStart that places each payment at the end of its period: quarterly in
    /// months 2, 5, 8 and 11, and the default in month 11.
    /// </summary>
    decimal[] ModalTransEnd(int mode, decimal amount)
    {
      decimal[] tmp = new decimal[12];

      switch (mode)
      {
        case (int)ModeE.Monthly:
          tmp[0] = amount;
          tmp[1] = amount;
          tmp[2] = amount;
          tmp[3] = amount;
          tmp[4] = amount;
          tmp[5] = amount;
          tmp[6] = amount;
          tmp[7] = amount;
          tmp[8] = amount;
          tmp[9] = amount;
          tmp[10] = amount;
          tmp[11] = amount;
          break;
        case (int)ModeE.Quarterly:
          tmp[2] = amount;
          tmp[5] = amount;
          tmp[8] = amount;
          tmp[11] = amount;
          break;
        case (int)ModeE.Semiannually:
          tmp[5] = amount;
          tmp[11] = amount;
          break;
        default:
          tmp[11] = amount;
          break;

      }
      return (tmp);

    }

    // Yields Example Annuity Numbers

    void DoExampleAnn(Packet DataPerson, Packet DataOut, String ObjCalc)
    {
      Packet DataIn2 = new Packet();
      Packet DataOut2 = new Packet();
      DataIn2["Debug"] = false;
      DataIn2["Version"] = VNum;
      DataIn2["DateOfProposal"] = DateOfProposal;
      DataIn2["PropStateCode"] = StateCode;
      DataIn2["PropStateName"] = StateName;
      DataIn2["Type"] = Type;
      DataIn2["ModePay"] = 3;
      DataIn2["AnnOption", 0] = "LifeWith10";
      DataIn2["TaxMode"] = 2;
      // The first example annuitizes at the issue age, but never below age 10.
      int ClientAnnAge = Math.Max(10, AgeStart);
      DataIn2["ClientAnnAge"] = ClientAnnAge;
      DataOut["XAnn1Age"] = ClientAnnAge;
      DataIn2["AnnPremium"] = Math.Round(TP[AgeStart], 2);
      DataIn2["AnnCost"] = DataIn2["AnnPremium"];
      BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataIn2, DataOut2, "Values");
      DataOut["XAnn1GFactor"] = DataOut2["AnnFactor", 0];
      DataOut["XAnn1GFactor2"] = DataOut2["AnnFactor2", 0];
      DataOut["XAnn1GPayout"] = DataOut2["AnnPayout", 0];
      DataOut["XAnn1GPayout2"] = DataOut2["AnnPayout2", 0];
      DataIn2["AnnPremium"] = Math.Round(TP[AgeStart], 2);
      DataIn2["AnnCost"] = DataIn2["AnnPremium"];
      BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataIn2, DataOut2, "Values");
      DataOut["XAnn1IFactor"] = DataOut2["AnnFactor", 0];
      DataOut["XAnn1IFactor2"] = DataOut2["AnnFactor2", 0];
      DataOut["XAnn1IPayout"] = DataOut2["AnnPayout", 0];
      DataOut["XAnn1IPayout2"] = DataOut2["AnnPayout2", 0];

      // The second age is AgeStart + 10 but at least 70, capped at 90 for qualified and 95
      // otherwise. For example, AgeStart 55 nonqualified gives 70, and AgeStart 65 gives 75.
      ClientAnnAge = Math.Min(Math.Max(70, (AgeStart + 10)), ((Type == 1) ? 90 : 95));
      DataIn2["ClientAnnAge"] = ClientAnnAge;
      DataOut["XAnn2Age"] = ClientAnnAge;
      DataIn2["AnnPremium"] = Math.Round(TP[AgeStart], 2);
      DataIn2["AnnCost"] = DataIn2["AnnPremium"];
      BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataIn2, DataOut2, "Values");
      DataOut["XAnn2GFactor"] = DataOut2["AnnFactor", 0];
      DataOut["XAnn2GFactor2"] = DataOut2["AnnFactor2", 0];
      DataOut["XAnn2GPayout"] = DataOut2["AnnPayout", 0];
      DataOut["XAnn2GPayout2"] = DataOut2["AnnPayout2", 0];
      DataIn2["AnnPremium"] = Math.Round(TP[AgeStart], 2);
      DataIn2["AnnCost"] = DataIn2["AnnPremium"];
      BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataIn2, DataOut2, "Values");
      DataOut["XAnn2IFactor"] = DataOut2["AnnFactor", 0];
      DataOut["XAnn2IFactor2"] = DataOut2["AnnFactor2", 0];
      DataOut["XAnn2IPayout"] = DataOut2["AnnPayout", 0];
      DataOut["XAnn2IPayout2"] = DataOut2["AnnPayout2", 0];
      // The third example is the cap age itself, 90 for qualified and 95 otherwise.
      ClientAnnAge = ((Type == 1) ? 90 : 95);
      DataIn2["ClientAnnAge"] = ClientAnnAge;
      DataOut["XAnn3Age"] = ClientAnnAge;
      DataIn2["AnnPremium"] = Math.Round(TP[AgeStart], 2);
      DataIn2["AnnCost"] = DataIn2["AnnPremium"];
      BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataIn2, DataOut2, "Values");
      DataOut["XAnn3GFactor"] = DataOut2["AnnFactor", 0];
      DataOut["XAnn3GFactor2"] = DataOut2["AnnFactor2", 0];
      DataOut["XAnn3GPayout"] = DataOut2["AnnPayout", 0];
      DataOut["XAnn3GPayout2"] = DataOut2["AnnPayout2", 0];
      DataIn2["AnnPremium"] = Math.Round(TP[AgeStart], 2);
      DataIn2["AnnCost"] = DataIn2["AnnPremium"];
      BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataIn2, DataOut2, "Values");
      DataOut["XAnn3IFactor"] = DataOut2["AnnFactor", 0];
      DataOut["XAnn3IFactor2"] = DataOut2["AnnFactor2", 0];
      DataOut["XAnn3IPayout"] = DataOut2["AnnPayout", 0];
      DataOut["XAnn3IPayout2"] = DataOut2["AnnPayout2", 0];

      // The tax rate comes from the last run, and the pay mode is the fixed 3 set above.
      DataOut["XAnnTaxRate"] = DataOut2["AnnTaxRate"];
      DataOut["XAnnPayMode"] = DataIn2["ModePay"];

    }
  }
}
