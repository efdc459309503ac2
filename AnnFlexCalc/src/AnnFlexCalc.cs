/*
 * Projects a flexible-premium deferred annuity year by year on a guaranteed and an illustrated
 * basis, after checking the request against a product profile. DoCalc loads the profile and input
 * packets into instance fields, then acts on Action: GETINFO returns limits, FIND solves for a
 * premium, outlay or withdrawal that reaches a target value, and VALUES writes full yearly columns
 * and annuity payout examples. DoGuaranteed and DoIllustrated each build two pools of PremiumItem
 * deposits and call CalcThisYear once per age. CalcThisYear runs twelve monthly steps of deposits,
 * interest and withdrawals, then derives surrender, minimum and death values. All of these share
 * the age-indexed field arrays, so DoCalc must set every input field before a projection runs, and
 * DoExampleAnn reads TP after DoIllustrated has filled it.
 */
using System;
using Library;

namespace AnnFlexCalc
{
    public class AnnFlexCalc : ProdCalc
    {
        Debug TheDebug;

        /// <summary>
        /// Running state for one projection column, carried across the ages of a single
        /// DoGuaranteed or DoIllustrated call. Each plain field holds the value at the end of the
        /// current year. Its underscore twin holds the value at the start of that year, which BOY
        /// copies in and CalcThisYear then revises.
        /// </summary>
        private class CalcObj
        {
           /// <summary>
           /// CalcThisYear resets AV to the pool_v total after every month. SV is the surrender
           /// value derived from AV, DB is the larger of the two, and MSV is the minimum-value
           /// floor, set only when HasMinimum is true.
           /// </summary>
           public decimal AV, _AV, SV, _SV, DB, _DB, MSV, _MSV;
           /// <summary>
           /// TP, TW and TI add up AP, AW and AI over all years. TF adds up AF only when FreeTotal
           /// is 1; otherwise it restarts each year.
           /// </summary>
           public decimal TP, _TP, TW, _TW, TI, _TI, TF, _TF;
           /// <summary>
           /// AP, AW, AI and AF are the current year's deposits, withdrawals, credited interest and
           /// free amount. CalcThisYear zeroes them at the start of each year.
           /// </summary>
           public decimal AP, _AP, AW, _AW, AI, _AI, AF, _AF;

           public CalcObj()
           {
              AV = 0; _AV = 0;
              SV = 0; _SV = 0;
              DB = 0; _DB = 0;
              MSV = 0; _MSV = 0;

              TP = 0; _TP = 0;
              TW = 0; _TW = 0;
              TI = 0; _TI = 0;
              TF = 0; _TF = 0;

              AP = 0; _AP = 0;
              AW = 0; _AW = 0;
              AI = 0; _AI = 0;
              AF = 0; _AF = 0;
           }

           /// <summary>
           /// Start-of-year snapshot. CalcThisYear zeroes AP, AW, AI and AF just before calling
           /// this. As a result _AP, _AW, _AI and _AF begin each year at zero, while the balances
           /// and running totals keep last year's closing values.
           /// </summary>
           public void BOY()
           {
              _AV = AV; _SV = SV; _DB = DB; _MSV = MSV;
              _TP = TP; _TW = TW; _TI = TI; _TF = TF;
              _AP = AP; _AW = AW; _AI = AI; _AF = AF;
           }
        }

        /// <summary>
        /// Defaults to today, and is replaced by the caller's DateOfProposal when one is supplied.
        /// It drives the sales-window check, the age calculation and the dates sent to the annuity
        /// calculators.
        /// </summary>
        System.DateTime Today = new System.DateTime();
        System.DateTime DateOfProposal = new System.DateTime();
        string StateCode = null;
        string StateName = null;
        string ProdIndex = null;

        /// <summary>
        /// Lookup tables refilled on every DoCalc. Frequency turns a mode 0 to 3 into payments per
        /// year (1, 2, 4, 12). IndexType turns Type into the word used inside Outlay(...) profile
        /// keys.
        /// </summary>
        int[] Frequency = new int[4];
        string[] IndexType = new string[2];
        string[] IndexMode = new string[4];

        /// <summary>
        /// When true, FIND compares its target with the start-of-year (underscore) arrays instead
        /// of the end-of-year ones.
        /// </summary>
        bool BOY;
        int AgeStart;
        int AgeStop;
        int Sex;
        int Type;
        /// <summary>
        /// Outlay per payment, indexed by attained age. ModalTransStart places it
        /// Frequency[ModePrem] times in each policy year.
        /// </summary>
        decimal[] MP = new decimal[100];
        decimal Premium;
        int ModePrem;
        /// <summary>
        /// Scheduled withdrawal per payment by attained age, placed Frequency[ModeWith] times a
        /// year. WithType can replace it month by month.
        /// </summary>
        decimal[] MW = new decimal[100];
        string WithType;
        int ModeWith;
        int IncomeMode;

        /// <summary>
        /// Period is the guarantee length in policy years. It switches the surrender rules in
        /// CalcThisYear and sets the cycle length for repeated surrender schedules. Principal 1
        /// floors the surrender value at premiums paid less withdrawals.
        /// </summary>
        int Period, Principal;

        /// <summary>
        /// These are set only when the profile's Minimum().Mode is 1. MPerc is the percent of each
        /// deposit credited to the minimum pool, and MRate is the rate that pool earns. When the
        /// profile leaves them unset they stay zero on a fresh instance, so the minimum pool
        /// receives nothing.
        /// </summary>
        bool HasMinimum = false;
        decimal MPerc, MRate;
        int MSurrCharge;
        decimal[] AP = new decimal[100], _AP = new decimal[100];
        decimal[] TP = new decimal[100], _TP = new decimal[100];
        decimal[] GW = new decimal[100], _GW = new decimal[100];
        decimal[] GR = new decimal[100], _GR = new decimal[100];
        decimal[] GI = new decimal[100], _GI = new decimal[100];
        decimal[] GAV = new decimal[100], _GAV = new decimal[100];
        decimal[] GSV = new decimal[100], _GSV = new decimal[100];
        decimal[] GDB = new decimal[100], _GDB = new decimal[100];
        decimal[] GMSV = new decimal[100], _GMSV = new decimal[100];
        decimal[] IW = new decimal[100], _IW = new decimal[100];
        decimal[] IR = new decimal[100], _IR = new decimal[100];
        decimal[] II = new decimal[100], _II = new decimal[100];
        decimal[] IAV = new decimal[100], _IAV = new decimal[100];
        decimal[] ISV = new decimal[100], _ISV = new decimal[100];
        decimal[] IDB = new decimal[100], _IDB = new decimal[100];
        /// <summary>
        /// SC is the surrender charge percent by attained age, read from the profile schedule from
        /// AgeStart onward and zero elsewhere. RMD holds one factor per age and is fetched only
        /// when WithType is RMD.
        /// </summary>
        decimal[] SC = new decimal[100];
        decimal[] RMD = new decimal[100];

        /// <summary>
        /// Key prefix for state-specific profile sections, for example "StateSpecific(CA)." when
        /// the state code is CA.
        /// </summary>
        string specific;

        /// <summary>
        /// Annual percentages. GRate is the guaranteed rate looked up by state, and IRate is the
        /// product-wide illustrated rate. The bonus rates and years stay zero on a fresh instance
        /// when the profile lacks the matching section.
        /// </summary>
        decimal GRate, IRate;
        decimal RateBonusRate;
        int RateBonusYears;
        decimal PremBonusRate;
        int PremBonusYears;
        decimal ItemBonusRate;
        int ItemBonusYears;
        decimal MinBalance;

        /// <summary>
        /// FreeMode 1 makes FreeRate percent of the start-of-year value free of charge from policy
        /// year FreeYear onward. FreeTotal 1 lets those free amounts add up across years.
        /// </summary>
        int FreeMode;
        decimal FreeRate;
        int FreeTotal;
        int FreeYear;

        /// <summary>
        /// SingleBucket is set only for TSAIII. Each pool then holds exactly two items: index 0 for
        /// the single premium and index 1 for all modal outlays. TaxIn is a percent deducted from
        /// every deposit before crediting. NetIn and NetOut are one minus their percent.
        /// </summary>
        bool SingleBucket = false;
        decimal TaxIn = 0, TaxOut = 0;
        decimal NetIn = 0, NetOut = 0;

        /// <summary>
        /// GLapse and ILapse are one past the age in which the projection ran out of value, or
        /// AgeStop if it never did. SurrYears counts the leading nonzero years copied from the
        /// surrender schedule.
        /// </summary>
        int GLapse, ILapse, SurrMode, SurrYears;

        /// <summary>
        /// RPath from the assembly info is the folder for the debug file. It is also the base path
        /// passed to BaseCalcLoad when loading the RMD and annuity calculators.
        /// </summary>
        public AnnFlexCalc() : base()
        {
           AssemblyInfo assembly = new AssemblyInfo();

           VNum = assembly.Version.ToString();
           Comment = assembly.Description;
           RPath = assembly.RPath;

           VNum = "1";
        }

        /// <summary>
        /// One deposit tracked on its own: its balance, the months since it was made, and an
        /// optional bonus rate for its first BonusYears. Each item counts its own months, so rate
        /// resets, bonus expiry and surrender charges follow each deposit's own policy year.
        /// </summary>
        protected class PremiumItem
        {
           public decimal Balance, Rate, BonusRate;
           public int BonusYears, Month;

           public PremiumItem(decimal the_balance)
           {
              Balance = the_balance;
              Rate = 0;
              BonusRate = 0;
              BonusYears = 0;
              Month = 0;
           }

           public PremiumItem(decimal the_balance, decimal bonus_rate, int bonus_years)
           {
              Balance = the_balance;
              Rate = 0;
              BonusRate = bonus_rate;
              BonusYears = bonus_years;
              Month = 0;
           }

           /// <summary>
           /// Monthly growth rate equal to the annual percent Rate, plus BonusRate while Month is
           /// below BonusYears*12. For Rate 3 and no bonus, 1.03 raised to the 1/12 power minus 1
           /// gives about 0.002466 a month. The power is taken in double and then converted back to
           /// decimal.
           /// </summary>
           public decimal Factor
           {
              get
              {
                 decimal wk = Rate;

                 if (Month < BonusYears * 12)
                 {
                    wk = wk + BonusRate;
                 }

                 decimal retval = ((decimal) Math.Pow((double) (1 + (wk / 100)), 1 / 12.0)) - 1;
                 return retval;
              }
           }

           /// <summary>
           /// Policy year from the month count, using truncating integer division. Months 0 through
           /// 12 give year 1 and month 13 gives year 2. Accumulate increments Month after
           /// crediting, so an item with twelve credits still reports year 1.
           /// </summary>
           public int Year
           {
              get
              {
                 return (((Month - 1) / 12) + 1);
              }
           }

           /// <summary>
           /// Credits one month of interest and returns the amount added. The rate is taken from
           /// the_rate only when Month is a multiple of 12, that is at the item's own
           /// anniversaries, so a new rate reaches this item at its next anniversary. Example: 1000
           /// at 3 percent earns about 2.47 in its first month.
           /// </summary>
           public decimal Accumulate(decimal the_rate)
           {
              decimal retval = 0;

              if (Month % 12 == 0)
              {
                 Rate = the_rate;
              }

              retval = retval + (Balance * Factor);
              Balance = Balance + retval;
              Month = Month + 1;
              return retval;
           }

           /// <summary>
           /// Pays the free amount first, then the charged amount grossed up by charge_rate
           /// percent, and lowers both ref amounts by what this item covered. Returns true when
           /// both amounts reach zero while balance remains, which tells the caller to stop.
           /// Returns false when the item is emptied or was already empty. Example: balance 1000,
           /// no free amount, 500 charged at 5 percent leaves 1000 - 525 = 475.
           /// </summary>
           public bool Withdrawal(ref decimal amount_free, ref decimal amount_charge, decimal charge_rate)
           {
              bool retval = false;

              while (Balance > 0)
              {
                 if (amount_free > 0)
                 {
                    if (amount_free > Balance)
                    {
                       amount_free = amount_free - Balance;
                       Balance = 0;
                    }
                    else
                    {
                       Balance = Balance - amount_free;
                       amount_free = 0;
                    }
                 }
                 else if (amount_charge > 0)
                 {
                    // Largest net sum this balance can pay once the charge is added; for example
                    // 1050 at 5 percent covers 1000.
                    decimal balance = Balance / (1 + ((charge_rate / 100)));

                    if (amount_charge > balance)
                    {
                       amount_charge = amount_charge - balance;
                       Balance = 0;
                    }
                    else
                    {
                       Balance = Balance - (amount_charge * (1 + ((charge_rate / 100))));
                       amount_charge = 0;
                    }
                 }
                 else
                 {
                    retval = true;
                    break;
                 }
              }

              return retval;
           }
        }

        /// <summary>
        /// Entry point. Validates the inputs, loads every profile setting into fields, then acts on
        /// Action. For GETINFO the sales-date, state, age, amount and no-premium checks do not
        /// throw. The ClientSex, Type, mode, IncomeMode and FIND parameter checks throw for every
        /// action.
        /// </summary>
        public override void DoCalc(ProdProfile Profile, Packet DataPerson, Packet DataIn, Packet DataOut, string Action)
        {
           int i, j, k;

           // An empty or blank Action throws here. Any other unrecognised value throws only in the
           // final switch, after all loading has run.
           if( Action.Trim().Length == 0 )
              throw new Exception("\"Action\" not valid");

           bool guaranteedOnly = false;

           if( Action.Trim().ToUpper() == "GETINFO" )
              guaranteedOnly = true;

           Frequency[0] = 1;
           Frequency[1] = 2;
           Frequency[2] = 4;
           Frequency[3] = 12;

           IndexType[0] = "NonQualified";
           IndexType[1] = "Qualified";

           IndexMode[0] = "Annually";
           IndexMode[1] = "Semiannually";
           IndexMode[2] = "Quarterly";
           IndexMode[3] = "Monthly";

           /*
           **	If debug is enabled, set the path for our private log file. Otherwise,
           **	make sure the debugging flag is disabled.
           */

           string DebugName = string.Empty;

           // The debug file is named only for VALUES. In every other case Debug is constructed
           // with an empty name.
           if( DataIn.GetBoolean("Debug") )
           {
              switch( Action.Trim().ToUpper() )
              {
                 case "VALUES":
                 { 
                    DebugName = RPath+"Debug.txt";
                    DataOut["Debug"] = DebugName;

                    break;
                 }
              }
           }

           TheDebug = new Debug(DebugName);

           bool calculator = DataIn.GetBoolean("HomeOffice");

           Today = DateTime.Today;
           DateOfProposal = Today;

           if( DataIn.TestValue("DateOfProposal") )
              DateOfProposal = DataIn.GetDateTime("DateOfProposal");

           ProdIndex = Profile.GetString("Index");

           BOY = Profile.GetInt32("BOY") == 1;

           /*
           **	Are we selling this product today?
           */

           object ProfileAvailOn = Profile.GetData("DateOn");
           object ProfileAvailOff = Profile.GetData("DateOff");

           bool NotSellingToday = false;

           // The product sells only when DateOn is a date on or before the proposal and DateOff is
           // not a date on or before it. If DateOn is not a date, the product is treated as not
           // selling.
           if( ProfileAvailOn is System.DateTime && DateOfProposal >= (System.DateTime) ProfileAvailOn )
           {
              if( ProfileAvailOff is System.DateTime && DateOfProposal >= (System.DateTime) ProfileAvailOff )
                 NotSellingToday = true;
           }
           else
              NotSellingToday = true;

           if( NotSellingToday == true && guaranteedOnly != true )
              throw new Exception("Product \""+ProdIndex+"\" not active on "+DateOfProposal.ToString("d"));

           /*
           **	Get the Annuitant data.
           */

           StateCode = DataIn.GetString("PropStateCode").Trim().ToUpper();
           StateName = DataIn.GetString("PropStateName");

           bool StateApproved = true;

           // A zero State() flag for the trimmed, upper-case state code marks the product as
           // unapproved in that state. GETINFO reports this as StateApproval instead of throwing.
           if( Profile.GetInt32("State()."+StateCode) == 0 )
           {
              StateApproved = false;

              if( guaranteedOnly != true )
                 throw new Exception("Product \""+ProdIndex+"\" not available in state \""+StateCode+"\"");
           }

           specific = "StateSpecific("+StateCode+").";

           int AgeA;

           // When a birth date is given, the age comes from it: Age().Mode 1 means nearest
           // birthday and any other value means last birthday. Without a birth date, ClientAge is
           // used as supplied.
           if( DataPerson.TestValue("ClientDOB") )
           {
              DateTime DOB = DataPerson.GetDateTime("ClientDOB");
   
              switch( Profile.GetInt32("Age().Mode") )
              {
                 // Nearest Birthday.

                 case 1:
                 {
                    AgeA = PersonAge.CalcAgeNearest(DOB, DateOfProposal);

                    break;
                 }

                 // Last Birthday.

                 case 0:
                 default:
                 {
                    AgeA = PersonAge.CalcAgeLast(DOB, DateOfProposal);

                    break;
                 }
              }
           }
           else
              AgeA = DataPerson.GetInt32("ClientAge");

           int AgeLow = Profile.GetInt32("Age().IssueMin");
           int AgeHigh = Profile.GetInt32("Age().IssueMax");

           if( AgeA < AgeLow || AgeA > AgeHigh )
           {
              if( guaranteedOnly != true )
                 throw new Exception("Product \""+ProdIndex+"\" not available at age "+AgeA.ToString());
           }

           // Projections run from AgeStart up to, but not including, Age().Expire. The per-age
           // arrays hold ages 0 to 99.
           int AgeEnd = Profile.GetInt32("Age().Expire");

           AgeStart = AgeA;
           AgeStop = AgeEnd;
           Sex = DataPerson.GetInt32("ClientSex");

           if( Sex < 0 || Sex > 1 )
              throw new Exception("Invalid \"ClientSex\"");

           Type = DataIn.GetInt32("Type");

           if( Type < 0 || Type > 1 )
              throw new Exception("Invalid \"Type\"");

           ModePrem = DataIn.GetInt32("ModePrem");

           if( ModePrem < 0 || ModePrem > 3 )
              throw new Exception("Invalid \"ModePrem\"");

           // MP

           MP.Initialize();

           // The flexible minimum is divided by payments per year, but the maximum is not.
           // PremFlexMin 1200 with ModePrem 3 (monthly) gives a minimum of 100 per payment.
           decimal monthlyMin = Profile.GetDecimal("Outlay("+IndexType[Type]+").PremFlexMin")/Frequency[ModePrem];
           decimal monthlyMax = Profile.GetDecimal("Outlay("+IndexType[Type]+").PremFlexMax");

           // A zero maximum in the profile becomes 100000000. Above age 75 the cap becomes 750000,
           // and above 80 it becomes 500000, replacing any profile value.
           if( monthlyMax == 0 )
              monthlyMax = 100000000;

           if( AgeA > 75 )
           {
              monthlyMax = 750000;

              if( AgeA > 80 )
                 monthlyMax = 500000;
           }

           // Only nonzero outlays are range-checked, and HomeOffice requests skip the check
           // altogether.
           for( i = AgeA; i < AgeEnd; i++ )
           {
              MP[i] = DataIn.GetDecimal("MP",i);

              if( !calculator && MP[i] > 0 )
              {
                 if( MP[i] < monthlyMin || MP[i] > monthlyMax )
                 {
                    if( guaranteedOnly != true )
                       throw new Exception("MP[" + i.ToString() + "] must be from " + monthlyMin.ToString() + " to " + monthlyMax.ToString());
                 }
              }
           }

           // Premium

           Premium = DataIn.GetDecimal("Premium");

           decimal singleMin = Profile.GetDecimal("Outlay("+IndexType[Type]+").PremSingleMin");
           decimal singleMax = Profile.GetDecimal("Outlay("+IndexType[Type]+").PremSingleMax");

           // For these products a first-year outlay makes the single premium optional, so the
           // single minimum drops to zero.
           switch( ProdIndex )
           {
              case "GF5":
              case "GF6":
              case "ADV8":
              case "DII":
              case "TSA-GF6":
              {
                 if( MP[AgeStart] > 0 )
                    singleMin = 0;

                 break;
              }
           }

           if( singleMax == 0 )
              singleMax = 100000000;

           if( AgeA > 75 )
           {
              singleMax = 750000;

              if( AgeA > 80 )
                 singleMax = 500000;
           }

           if( !calculator && Premium > 0 )
           {
              if( Premium < singleMin || Premium > singleMax )
              {
                 if( guaranteedOnly != true )
                    throw new Exception("\"Premium\" must be from "+singleMin.ToString()+" to "+singleMax.ToString());
              }
           }

           // A single premium or a first-year outlay is required outside GETINFO. When both are
           // zero, each projection returns at once with its lapse age set to AgeStart.
           if( Premium == 0 && MP[AgeStart] == 0 && guaranteedOnly != true )
              throw new Exception("No premium given");

           // WithType

           WithType = DataIn.GetString("WithType").Trim().ToUpper();

           // A blank WithType becomes AMOUNT, meaning MW is withdrawn exactly as entered.
           if( WithType.Length == 0 )
              WithType = "AMOUNT";

           /*
           **  Calculate the RMD here in order to save processing time.
           */

           if( WithType == "RMD" )
           {
              // Calls the RMDCalc calculator once per projected age, reusing the same three
              // packets, and stores each RMDFactor. CalcThisYear later divides the start-of-year
              // value by RMD at that age.
              Packet packetIn = new Packet();
              Packet packetOut = new Packet();
              Packet packetLog = new Packet();

              for( i = AgeStart; i < AgeStop; i++ )
              {
                 packetIn["ClientAge"] = i;

                 BaseCalcLoad.Invoke(RPath,"RMDCalc",packetIn,packetOut,packetLog,"ULTFactor");

                 RMD[i] = packetLog.GetDecimal("RMDFactor");
              }
           }

           // ModeWith

           ModeWith = DataIn.GetInt32("ModeWith");

           if( ModeWith < 0 || ModeWith > 3 )
              throw new Exception("Invalid \"ModeWith\"");

           // MW

           MW.Initialize();

           // Same rule as for MP: a zero entry means no withdrawal and is not checked, and a zero
           // maximum becomes 100000000.
           decimal withMin = Profile.GetDecimal("Outlay("+IndexType[Type]+").WithMin");
           decimal withMax = Profile.GetDecimal("Outlay("+IndexType[Type]+").WithMax");

           if( withMax == 0 )
              withMax = 100000000;

           int freeAge = Profile.GetInt32("FreeWith().Year");

           for( i = AgeStart; i < AgeStop; i++ )
           {
              MW[i] = DataIn.GetDecimal("MW",i);

              if( !calculator && MW[i] > 0 )
              {
                 if( MW[i] < withMin || MW[i] > withMax )
                 {
                    if( guaranteedOnly != true )
                       throw new Exception("MW[" + i.ToString() + "] must be from " + withMin.ToString() + " to " + withMax.ToString());
                 }
              }
           }

           // IncomeMode

           IncomeMode = 0;

           // An explicit IncomeMode of 0 or 1 is kept. A value of 2 falls back to 0 when no
           // AnnOption array is supplied, and any other value throws. Without an explicit value,
           // any LIBR input selects 1, and an AnnOption array alone selects 2.
           if( DataIn.TestValue("IncomeMode") )
           {
              IncomeMode = DataIn.GetInt32("IncomeMode");

              switch( IncomeMode )
              {
                 case 0: // Use any options passed.
                 case 1: // Use standard income (Not supported at the moment).
                 {
                    break;
                 }

                 case 2:
                 {
                    if( DataIn.TestArray("AnnOption") != true )
                       IncomeMode = 0;

                    break;
                 }

                 default:
                 {
                    throw new Exception("Invalid \"IncomeMode\" {Unknown}");
                 }
              }
           }
           else
           {
              if( DataIn.GetInt32("LIBR") > 0 || DataIn.GetString("LIBRCode").Length > 0 )
              {
                 IncomeMode = 1;
              }
              else if( DataIn.TestArray("LIBROption") )
              {
                 IncomeMode = 1;
              }
              else if( DataIn.TestArray("AnnOption") )
              {
                 IncomeMode = 2;
              }
           }

           // Mode 1 always stops here. Mode 2 requires an Annuitize() section in the profile.
           if( IncomeMode == 1 )
              throw new Exception("Income Rider not yet supported.");

           if( IncomeMode == 2 && Profile.Exists("Annuitize().Root") != true )
              throw new Exception("Invalid \"IncomeMode\" {Annuitization not available}");

           /*
           **	Find all of the necessary rates for calculations.
           */

           Period = Profile.GetInt32("Guarantee().Period");
           Principal = Profile.GetInt32("Guarantee().Principal");

           GRate = Profile.GetDecimal("StateRate()."+StateCode);
           IRate = Profile.GetDecimal("InterestRate().Rate");

           // The rate bonus is the product value unless a state-specific InterestRate entry
           // exists. DoIllustrated adds it to the illustrated rate during the first RateBonusYears
           // policy years.
           if( Profile.Exists("BonusRate().Root") )
           {
              RateBonusRate = Profile.GetDecimal("BonusRate().Rate");

              if( Profile.Exists("BonusRate().InterestRate("+StateCode+").Root") )
                 RateBonusRate = Profile.GetDecimal("BonusRate().InterestRate("+StateCode+").Rate");

              RateBonusYears = Profile.GetInt32("BonusRate().Years");
           }

           // The premium bonus comes from the first source that exists. That is a flat
           // BonusPremium section, used only when flagged 1 for this state; otherwise an age-band
           // table; otherwise an amount-tier table.
           if( Profile.Exists("BonusPremium().Root") )
           {
              if( Profile.GetInt32("BonusPremium().State()."+StateCode) == 1 )
              {
                 PremBonusRate = Profile.GetDecimal("BonusPremium().Rate");
                 PremBonusYears = Profile.GetInt32("BonusPremium().Years");
              }
           }
           else
           {
              if( Profile.Exists("BonusPremAge(1).Root") )
              {
                 // Bands are read in order BonusPremAge(1), (2) and so on, until one is missing.
                 // The first band with AgeFrom <= AgeStart < AgeTo supplies the bonus.
                 for( i = 1; ; i++ )
                 {
                    string pre = "BonusPremAge("+i.ToString()+").";

                    if( Profile.Exists(pre+"Root") != true )
                       break;

                    int ageFrom = Profile.GetInt32(pre+"AgeFrom");
                    int ageTo = Profile.GetInt32(pre+"AgeTo");

                    if( AgeStart >= ageFrom && AgeStart < ageTo )
                    {
                       PremBonusRate = Profile.GetDecimal(pre+"Rate");
                       PremBonusYears = Profile.GetInt32(pre+"Years");

                       break;
                    }
                 }
              }
              else
              {
                 if( Profile.Exists("BonusPremAmount(1).Root") )
                 {
                    // Tiers are read in order, and each tier whose Amount the premium reaches
                    // overwrites the bonus. The walk stops at the first tier above the premium.
                    // With tiers at 0, 50000 and 100000, a 75000 premium keeps the 50000 tier.
                    for( i = 1; ; i++ )
                    {
                       string pre = "BonusPremAmount("+i.ToString()+").";

                       if( Profile.Exists(pre+"Root") != true )
                          break;

                       if( DataIn.GetDecimal("Premium") < Profile.GetDecimal(pre+"Amount") )
                          break;

                       PremBonusRate = Profile.GetDecimal(pre+"Rate");
                       PremBonusYears = Profile.GetInt32(pre+"Years");
                    }
                 }
              }            
           }

           // Per-deposit bonus that DoIllustrated attaches to each new PremiumItem for that item's
           // first ItemBonusYears.
           if( Profile.Exists("BonusPerItem().Root") )
           {
              ItemBonusRate = Profile.GetDecimal("BonusPerItem().Rate");

              if( Profile.Exists("BonusPerItem().InterestRate("+StateCode+").Root") )
                 ItemBonusRate = Profile.GetDecimal("BonusPerItem().InterestRate("+StateCode+").Rate");

              ItemBonusYears = Profile.GetInt32("BonusPerItem().Years");
           }

           // A state-specific Minimum() section replaces the general one when it exists. Only mode
           // 1 turns the minimum value on.
           string minSpecific = specific;

           if( Profile.Exists(minSpecific+"Minimum().Root") == false )
              minSpecific = String.Empty;

           switch( Profile.GetInt32(minSpecific+"Minimum().Mode") )
           {
              case 1: // Must be specified in the state.
              {
                 HasMinimum = true;

                 MPerc = Profile.GetDecimal(minSpecific+"Minimum().Percent");
                 MRate = Profile.GetDecimal(minSpecific+"Minimum().Rate");
                 MSurrCharge = Profile.GetInt32(minSpecific+"Minimum().SurrCharge");

                 break;
              }
           }

           MinBalance = Profile.GetDecimal("Outlay("+IndexType[Type]+").MinBalance");

           FreeMode = Profile.GetInt32("FreeWith().Mode");
           FreeRate = Profile.GetDecimal("FreeWith().Rate");
           FreeTotal = Profile.GetInt32("FreeWith().Cumulative");
           FreeYear = Profile.GetInt32("FreeWith().Year");

           SingleBucket = false;

           switch( ProdIndex )
           {
              case "TSAIII":
              {
                 SingleBucket = true; // SV = Premiums.balance + Interest.balance

                 break;
              }
           }

           SurrMode = Profile.GetInt32("SurrCharge().Mode");
           SurrYears = 0;

           for( i = 0; i < 100; i++ )
              SC[i] = 0;

           // Uses the first SurrSchedule(n) whose age band contains AgeStart. It copies Year_1,
           // Year_2 and so on into SC from AgeStart onward, stopping at the first zero or at age
           // 100. SurrYears counts the years copied.
           for( i = 1; ; i++ )
           {
              string pre = "SurrSchedule("+i.ToString()+").";

              if( Profile.Exists(pre+"Root") != true )
                 break;

              int ageFrom = Profile.GetInt32(pre+"AgeFrom");
              int ageTo = Profile.GetInt32(pre+"AgeTo");

              if( AgeStart >= ageFrom && AgeStart < ageTo )
              {
                 for( j = 1; ; j++ )
                 {
                    int counter = AgeStart+j-1;

                    if( counter >= 100 )
                       break;

                    SC[counter] = Profile.GetDecimal(pre+"Year_"+j.ToString());

                    if( SC[counter] == 0 )
                       break;

                    SurrYears++;
                 }

                 // Repeat 1 cycles this schedule, and -1 cycles the schedule named Repeat. Either
                 // way, each age from AgeStart+Period to AgeStop-1 is overwritten with
                 // Year_(((age-AgeStart) mod Period)+1). With AgeStart 60 and Period 5, age 65
                 // takes Year_1 and age 67 takes Year_3. The loop reuses i, the schedule counter,
                 // and the break that follows ends the outer loop.
                 Boolean repeat = false;

                 switch( Profile.GetInt32("SurrCharge().Repeat") )
                 {
                    case 1: // Use this SC until the end.
                    {
                       repeat = true;

                       break;
                    }

                    case -1: // Find schedule named Repeat and use that until the end.
                    {
                       pre = "SurrSchedule(Repeat).";

                       repeat = true;

                       break;
                    }
                 }

                 if( repeat == false )
                    break;

                 for( i = AgeStart+Period; i < AgeStop; i++ )
                 {
                    int counter = ((i-AgeStart)%Period)+1;

                    SC[i] = Profile.GetDecimal(pre+"Year_"+counter.ToString());
                 }

                 break;
              }
           }

           // PremTax

           TaxIn = 0;
           TaxOut = 0;

           // Premium tax applies only when the profile flags it for this Type. SetStateTax then
           // sets TaxIn or TaxOut by state.
           if( Profile.GetInt32("Outlay("+IndexType[Type]+").PremTax") == 1 )
              SetStateTax();

           // Calculated net decimals.

           NetIn = 1;
           NetOut = 1;

           // A tax of 1.25 percent gives NetIn 0.9875; with no tax both factors stay 1.
           if( TaxIn != 0 )
              NetIn = NetIn * (1 - ((TaxIn/100)));

           if( TaxOut != 0 )
              NetOut = NetOut * (1 - ((TaxOut/100)));

           /*
           **	Send back to caller.
           */

           DataOut.Reset();

           // DataOut is reset first so keys from an earlier call cannot remain. Everything up to
           // the switch is written for every action.
           DataOut["Version"] = VNum;

           DataOut["BOY"] = BOY;

           DataOut["AgeStart"] = AgeStart;
           DataOut["AgeStop"] = AgeStop;
           DataOut["AgeExpire"] = AgeStop;

           DataOut["GRate"] = GRate;
           DataOut["IRate"] = IRate;
           DataOut["RateBonusRate"] = RateBonusRate;
           DataOut["RateBonusYears"] = RateBonusYears;
           DataOut["PremBonusRate"] = PremBonusRate;
           DataOut["PremBonusYears"] = PremBonusYears;
           DataOut["ItemBonusRate"] = ItemBonusRate;
           DataOut["ItemBonusYears"] = ItemBonusYears;

           DataOut["TaxIn"] = TaxIn;

           DataOut["TaxOut"] = TaxOut;

           DataOut["GuarPeriod"] = Period;
           DataOut["GuarYears"] = 0; // 0: for life, positive number, years
           DataOut["GPeriod"] = Period;
           DataOut["GYears"] = 0; // 0: for life, positive number, years
           DataOut["GuarPrincipal"] = Principal;

           DataOut["HasMinimum"] = HasMinimum;

           if( HasMinimum == true )
           {
              DataOut["MPerc"] = MPerc;
              DataOut["MRate"] = MRate;
              DataOut["MSurrCharge"] = MSurrCharge;
           }

           DataOut["MinBalance"] = MinBalance;

           DataOut["SurrYears"] = SurrYears;

           // SC is written from AgeStart through the later of AgeStop-1 and the last schedule
           // year, so a schedule longer than the projection is still returned in full.
           for( i = AgeStart; i < Math.Max(AgeStop,AgeStart+SurrYears); i++ )
              DataOut["SC",i] = SC[i];

           switch( Action.Trim().ToUpper() )
           {
              case "GETINFO":
              {
                 DataOut["StateApproval"] = StateApproved;

                 DataOut["AgeMin"] = AgeLow;
                 DataOut["AgeMax"] = AgeHigh;

                 DataOut["PremSingleMin"] = singleMin;
                 DataOut["PremSingleMax"] = singleMax;

                 DataOut["PremFlexMin"] = monthlyMin;
                 DataOut["PremFlexMax"] = monthlyMax;

                 DataOut["GRate"] = GRate;
                 DataOut["IRate"] = IRate;
                 DataOut["BonusRate"] = RateBonusRate;
                 DataOut["BonusPremium"] = PremBonusRate;

                 break;
              }

              // Solves for one amount by a halving search. Each pass puts TheFind into the inputs
              // chosen by FindType, reruns one projection and compares its value at TargAge with
              // TargAmount. The sign of the difference decides which way the next step moves.
              case "FIND":
              {
                 int FindType = DataIn.GetInt32("FindType");

                 if( FindType < 0 || FindType > 2 )
                    throw new Exception("Invalid \"FindType\"");

                 int FindBasis = DataIn.GetInt32("FindBasis");

                 if( FindBasis < 0 || FindBasis > 1 )
                    throw new Exception("Invalid \"FindBasis\"");

                 int TargType = DataIn.GetInt32("TargType");

                 if( TargType < 0 || TargType > 1 )
                    throw new Exception("Invalid \"TargType\"");

                 int TargAge = DataIn.GetInt32("TargAge");

                 // A negative TargAge counts policy years; for example -10 with AgeStart 60 gives
                 // age 69, the tenth year.
                 if( TargAge < 0 )
                    TargAge = (AgeStart+(TargAge*(-1))) - 1;

                 if( TargAge < AgeStart || TargAge >= AgeStop )
                    throw new Exception("\"TargAge\" must be from "+AgeStart.ToString()+" to "+(AgeStop-1).ToString());

                 // Projections stop right after the target age, so later ages are not computed
                 // during the search.
                 AgeStop = TargAge+1;

                 decimal TargAmount = DataIn.GetDecimal("TargAmount");

                 if( TargAmount < 0 )
                    throw new Exception("Invalid \"TargAmount\"");

                 // The step starts at 2^30/100 = 10737418.24 and halves before each move. After 30
                 // tries the last step is 0.01, and TheFind can reach at most the sum of all
                 // steps, 10737418.23.
                 int Tries = 30;
                 decimal PlusMinus = ((decimal) Math.Pow(2.0,Tries)) / 100;
                 decimal TheFind = 0;

                 for( i = 0; i < Tries; i++ )
                 {
                    switch( FindType )
                    {
                       // The whole amount goes into the first-year outlay. Premium keeps its input
                       // value, so a nonzero single premium still counts in each pass.
                       case 0: // Premium
                       {
                          for( j = AgeStart; j < AgeStop; j++ )
                             MP[j] = 0;

                          MP[AgeStart] = TheFind;

                          break;
                       }

                       case 1: // Outlays
                       {
                          // Entries supplied as negative are the ones solved for; non-negative
                          // entries keep their input values.
                          for( j = AgeStart; j < AgeStop; j++ )
                          {
                             MP[j] = DataIn.GetDecimal("MP",j);

                             if( MP[j] < 0 )
                                MP[j] = TheFind;
                          }

                          break;
                       }

                       case 2: // Withdrawals
                       {
                          for( j = AgeStart; j < AgeStop; j++ )
                          {
                             MW[j] = DataIn.GetDecimal("MW",j);

                             if( MW[j] < 0 )
                                MW[j] = TheFind;
                          }

                          break;
                       }
                    }

                    int rtncode = 0;

                    if( FindBasis == 0 ) // Guaranteed
                    {
                       DoGuaranteed();

                       // A projection that lapses at or before TargAge counts as too small, giving
                       // code 1.
                       if( GLapse > TargAge )
                       {
                          switch( TargType )
                          {
                             case 0: // Surrender Value
                             {
                                rtncode = Math.Sign(TargAmount - (BOY ? _GSV[TargAge] : GSV[TargAge]));

                                break;
                             }

                             case 1: // Account Value
                             {
                                rtncode = Math.Sign(TargAmount - (BOY ? _GAV[TargAge] : GAV[TargAge]));

                                break;
                             }
                          }
                       }
                       else
                          rtncode = 1; // Found max av.
                    }
                    else // Illustrated
                    {
                       DoIllustrated();

                       if( ILapse > TargAge )
                       {
                          switch( TargType )
                          {
                             case 0: // Surrender Value
                             {
                                rtncode = Math.Sign(TargAmount - (BOY ? _ISV[TargAge] : ISV[TargAge]));

                                break;
                             }

                             case 1: // Account Value
                             {
                                rtncode = Math.Sign(TargAmount - (BOY ? _IAV[TargAge] : IAV[TargAge]));

                                break;
                             }
                          }
                       }
                       else
                          rtncode = 1; // Found max av.
                    }

                    // An exact match ends the search early.
                    if( rtncode == 0 )
                       break;

                    /*
                    **	If FindType == 2, we are moving withdrawals in the opposite direction.
                    */

                    if( FindType == 2)
                       rtncode = rtncode * -1;

                    /*
                    **	If rtncode is -1 is is because we are trying to make it dissapear at the target age. If this
                    **	is our first time through then there is no balance at the TargAge to find. Leave right away.
                    */

                    if( i == 0 && rtncode == -1 )
                        break;

                    PlusMinus = PlusMinus * ((decimal) 0.5);

                    // Example: a first pass at zero that falls short of the target moves TheFind
                    // up to 5368709.12. If the second pass then overshoots, TheFind moves back
                    // down by 2684354.56.
                    TheFind = TheFind + (PlusMinus * rtncode);
                 }

                 switch( FindType )
                 {
                    case 0: // Premium
                    {
                       // The solved premium sits in MP[AgeStart] and is reported under Premium,
                       // rounded to cents.
                       DataOut["Premium"] = Math.Round(MP[AgeStart],2);

                       break;
                    }

                    case 1: // Outlays
                    {
                       for( i = AgeStart; i < AgeStop; i++ )
                          DataOut["MP",i] = Math.Round(MP[i],2);

                       break;
                    }

                    case 2: // Withdrawals
                    {
                       for( i = AgeStart; i < AgeStop; i++ )
                          DataOut["MW",i] = Math.Round(MW[i],2);

                       break;
                    }
                 }

                 break;
              }

              case "VALUES":
              {
                 // Both projections run before any output is written. DoExampleAnn below reads TP,
                 // which DoIllustrated fills.
                 DoGuaranteed();
                 DoIllustrated();

                 DataOut["GLapse"] = GLapse;
                 DataOut["ILapse"] = ILapse;

                 // Amounts are rounded to cents, while the rate columns GR and IR are written
                 // unrounded.
                 for( i = AgeStart; i < AgeStop; i++ )
                 {
                    DataOut["AP",i] = Math.Round(AP[i],2);
                    DataOut["_AP",i] = Math.Round(_AP[i],2);

                    DataOut["TP",i] = Math.Round(TP[i],2);
                    DataOut["_TP",i] = Math.Round(_TP[i],2);

                    DataOut["GW",i] = Math.Round(GW[i],2);
                    DataOut["_GW",i] = Math.Round(_GW[i],2);

                    DataOut["GR",i] = GR[i];
                    DataOut["_GR",i] = _GR[i];

                    DataOut["GI",i] = Math.Round(GI[i],2);
                    DataOut["_GI",i] = Math.Round(_GI[i],2);

                    DataOut["GAV",i] = Math.Round(GAV[i],2);
                    DataOut["_GAV",i] = Math.Round(_GAV[i],2);

                    DataOut["GSV",i] = Math.Round(GSV[i],2);
                    DataOut["_GSV",i] = Math.Round(_GSV[i],2);

                    DataOut["GDB",i] = Math.Round(GDB[i],2);
                    DataOut["_GDB",i] = Math.Round(_GDB[i],2);

                    DataOut["GMSV",i] = Math.Round(GMSV[i],2);
                    DataOut["_GMSV",i] = Math.Round(_GMSV[i],2);

                    DataOut["IW",i] = Math.Round(IW[i],2);
                    DataOut["_IW",i] = Math.Round(_IW[i],2);

                    DataOut["IR",i] = IR[i];
                    DataOut["_IR",i] = _IR[i];

                    DataOut["II",i] = Math.Round(II[i],2);
                    DataOut["_II",i] = Math.Round(_II[i],2);

                    DataOut["IAV",i] = Math.Round(IAV[i],2);
                    DataOut["_IAV",i] = Math.Round(_IAV[i],2);

                    DataOut["ISV",i] = Math.Round(ISV[i],2);
                    DataOut["_ISV",i] = Math.Round(_ISV[i],2);

                    DataOut["IDB",i] = Math.Round(IDB[i],2);
                    DataOut["_IDB",i] = Math.Round(_IDB[i],2);
                 }

                 /*
                 **  Instructions to the UI for generating nifty graphs using the colors
                 **  of the product family.
                 */

                 string GraphList = "\t";

                 // GraphAgeBreak is the first age with an illustrated withdrawal before ILapse, or
                 // ILapse if there is none. TotalIncome is listed only when such an age exists.
                 i = ILapse;

                 int GraphAgeBreak = i;

                 decimal withdrawal;

                 for( j = AgeStart; j < i; j++ )
                 {
                    withdrawal = IW[j];

                    if( withdrawal > 0 )
                    {
                      GraphAgeBreak = j;

                      GraphList = GraphList + "TotalIncome\t";

                      break;
                    }
                 }

                 // The paid and value graphs are added when more than five ages lie from AgeStart
                 // through the break. The tab-delimited list is trimmed and its tabs turned into
                 // commas, giving for example TotalIncome,TotalPaid,AccountValue.
                 if( GraphAgeBreak - AgeStart + 1 > 5 )
                 {
                    GraphList = GraphList + "TotalPaid\t";
                    GraphList = GraphList + "AccountValue\t";
                 }

                 DataOut["GraphList"] = GraphList.Trim().Replace("\t",",");
                 DataOut["GraphAgeBreak"] = GraphAgeBreak;
                 DataOut["GraphAgeExpire"] = i;

                 // ObjCalc names the annuity calculator to load. A state entry under
                 // StateText(ObjCalc) replaces it.
                 string ObjCalc = Profile.GetString("Annuitize().ObjCalc");

                 if( Profile.Exists("Annuitize().StateText(ObjCalc).Root") && Profile.GetData("Annuitize().StateText(ObjCalc)."+StateCode) != null )
                    ObjCalc = Profile.GetString("Annuitize().StateText(ObjCalc)."+StateCode);

                 DoExampleAnn(DataPerson,DataOut,ObjCalc);

                 /*
                  **	Do the annuitization on the GAV.
                  */

                 DataOut["IncomeMode"] = IncomeMode;

                 if( IncomeMode == 2 )
                 {
                    // A supplied ClientAnnAge must lie within AgeStart..AgeStop. Otherwise the age
                    // is 65 when strictly between AgeStart and AgeStop, else 95 under the same
                    // test, else AgeStop.
                    int ageAnn = AgeStop;

                    if( DataIn.TestValue("ClientAnnAge") )
                    {
                       ageAnn = DataIn.GetInt32("ClientAnnAge");

                       if( ageAnn < AgeStart || ageAnn > AgeStop )
                          throw new Exception("Invalid annuitization age");
                    }
                    else
                    {
                       if( 65 > AgeStart && 65 < AgeStop )
                          ageAnn = 65;
                       else if( 95 > AgeStart && 95 < AgeStop )
                          ageAnn = 95;
                    }

                    Packet AnnIn = new Packet();
                    Packet AnnOut = new Packet();

                    AnnIn["Debug"] = false;

                    AnnIn["Version"] = VNum;

                    AnnIn["DateOfProposal"] = DateOfProposal;

                    AnnIn["PropStateCode"] = StateCode;
                    AnnIn["PropStateName"] = StateName;

                    AnnIn["Type"] = Type;

                    // The payout mode defaults to 3 unless ModePay is supplied.
                    int ModePay = 3;

                    if( DataIn.TestValue("ModePay") )
                       ModePay = DataIn.GetInt32("ModePay");

                    AnnIn["ModePay"] = ModePay;

                    if( DataIn.TestArray("AnnOption") )
                    {
                       int size = DataIn.SizeArray("AnnOption");

                       for( i = 0; i < size; i++ )
                          AnnIn["AnnOption",i] = DataIn["AnnOption",i];
                    }

                    if( DataIn.TestValue("AnnPeriod") )
                       AnnIn["AnnPeriod"] = DataIn["AnnPeriod"];

                    if( DataIn.TestValue("JointName") )
                    {
                       AnnIn["JointName"] = DataIn["JointName"];

                       if( DataIn.TestValue("JointDOB") )
                          AnnIn["JointDOB"] = DataIn["JointDOB"];

                       AnnIn["JointAge"] = DataIn["JointAge"];
                       AnnIn["JointSex"] = DataIn["JointSex"];
                       AnnIn["JointIsSpouse"] = DataIn["JointIsSpouse"];
                       AnnIn["JointAnnAge"] = DataIn["JointAnnAge"];
                    }

                    AnnIn["ClientAnnAge"] = ageAnn;

                    AnnIn["TaxMode"] = 2; // Use input formula tax rates.

                    // At AgeStart the single premium is used directly. A later age uses the prior
                    // age's closing guaranteed value, floored by GMSV and rounded to cents.
                    if( ageAnn == AgeStart )
                    {
                       AnnIn["AnnPremium"] = Premium;  
                       AnnIn["AnnCost"] = AnnIn["AnnPremium"];
                    }
                    else
                    {
                       /*
                       **	The GAV at the end of an AgeStart may be higher than the premium, but not allowed
                       **	to be less.
                       */

                       AnnIn["AnnPremium"] = Math.Round(Math.Max(GAV[ageAnn-1],GMSV[ageAnn-1]),2);
                       AnnIn["AnnCost"] = AnnIn["AnnPremium"];
                    }

                    // The guaranteed results are copied into the G-prefixed keys, one entry per
                    // payout option returned.
                    BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,AnnIn,AnnOut,"Values");

                    DataOut["GAnnGross"] = AnnOut["AnnGross"];
                    DataOut["GAnnTaxRate"] = AnnOut["AnnTaxRate"];
                    DataOut["GAnnTaxAmount"] = AnnOut["AnnTaxAmount"];
                    DataOut["GAnnNet"] = AnnOut["AnnNet"];

                    if( AnnOut.TestArray("AnnPayout") )
                    {
                       int size = AnnOut.SizeArray("AnnPayout");

                       for( i = 0; i < size; i++ )
                       {
                          DataOut["GAnnFactor",i] = AnnOut["AnnFactor",i];
                          DataOut["GAnnFactor2",i] = AnnOut["AnnFactor2",i];

                          DataOut["GAnnPayout",i] = AnnOut["AnnPayout",i];
                          DataOut["GAnnPayout2",i] = AnnOut["AnnPayout2",i];
                       }
                    }

                    // The illustrated request reuses AnnIn and AnnOut, changing only the premium.
                    // That premium is the larger of IAV and GMSV at the prior age.
                    if( ageAnn == AgeStart )
                    {
                       AnnIn["AnnPremium"] = Premium;  
                       AnnIn["AnnCost"] = AnnIn["AnnPremium"];
                    }
                    else
                    {
                       /*
                       **	The GAV at the end of an AgeStart may be higher than the premium, but not allowed
                       **	to be less.
                       */

                       AnnIn["AnnPremium"] = Math.Round(Math.Max(IAV[ageAnn-1],GMSV[ageAnn-1]),2);
                       AnnIn["AnnCost"] = AnnIn["AnnPremium"];
                    }

                    BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,AnnIn,AnnOut,"Values");

                    DataOut["IAnnGross"] = AnnOut["AnnGross"];
                    DataOut["IAnnTaxRate"] = AnnOut["AnnTaxRate"];
                    DataOut["IAnnTaxAmount"] = AnnOut["AnnTaxAmount"];
                    DataOut["IAnnNet"] = AnnOut["AnnNet"];

                    if( AnnOut.TestArray("AnnPayout") )
                    {
                       int size = AnnOut.SizeArray("AnnPayout");

                       for( i = 0; i < size; i++ )
                       {
                          DataOut["IAnnFactor",i] = AnnOut["AnnFactor",i];
                          DataOut["IAnnFactor2",i] = AnnOut["AnnFactor2",i];

                          DataOut["IAnnPayout",i] = AnnOut["AnnPayout",i];
                          DataOut["IAnnPayout2",i] = AnnOut["AnnPayout2",i];
                       }
                    }

                    if( AnnOut.TestValue("OptionDMonths") )
                       DataOut["OptionDMonths"] = AnnOut["OptionDMonths"];
                 }

                 break;
              }

              default:
                 throw new Exception("Unknown action \""+Action+"\"");
           }
        }

        /// <summary>
        /// Sets the premium tax for the proposal state. TaxIn reduces every deposit credited in the
        /// projections through ntrans_m, while TaxOut is stored and reported. Several states apply
        /// only to nonqualified Type 0, and unlisted states leave both at zero.
        /// </summary>
        private void SetStateTax()
        {
           switch( StateCode )
           {
              case "CA": // 2% premium tax.
              {
                 if( Type == 0 ) // nonqualified
                    TaxOut = 2;
                 else
                    TaxOut = .5m;

                 break;
              }

              case "NV": // 3.5% premium tax.
              {
                 if( Type == 0 ) // nonqualified
                    TaxOut = 3.5m;

                 break;
              }

              case "PR": // 1% premium tax.
              {
                 TaxIn = 1;

                 break;
              }

              case "SD":  // 1.25% premium tax.
              {
                 if( Type == 0 ) // nonqualified
                    TaxIn = 1.25m;

                 break;
              }

              case "VI": // 5% premium tax.
              {
                 TaxIn = 5;

                 break;
              }

              case "WV": // 1% premium tax.
              {
                 TaxOut = 1;

                 break;
              }

              case "WY": // 1% premium tax.
              {
                 if( Type == 0 ) // nonqualified
                    TaxIn = 1;

                 break;
              }

              default:
              {
                 break;
              }
           }
        }

        /// <summary>
        /// Guaranteed projection. It credits GRate to the value pool and MRate to the minimum pool,
        /// with no premium or item bonus, and stores each year in the G arrays. It stops after the
        /// first year that closes at zero or less. GLapse is then one past that age, for example 71
        /// for a lapse during age 70; otherwise it is AgeStop.
        /// </summary>
        private void DoGuaranteed()
        {
           int i;

           for( i = 0; i < 100; i++ )
           {
              GW[i] = 0;
                 _GW[i] = 0;
                 GR[i] = 0;
                 _GR[i] = 0;
                 GI[i] = 0;
                 _GI[i] = 0;
                 GAV[i] = 0;
                 _GAV[i] = 0;
                 GSV[i] = 0;
                 _GSV[i] = 0;
                 GDB[i] = 0;
                 _GDB[i] = 0;
                 GMSV[i] = 0;
                 _GMSV[i] = 0;
           }

           /*
           **	We have no premium and no MP.
           */

           if( Premium == 0 && MP[AgeStart] == 0 )
           {
              GLapse = AgeStart;

              return;
           }

           /*
           **	Calculate the guaranteed column.
           */

           System.Collections.ArrayList pool_m = new System.Collections.ArrayList();

           // In single-bucket mode both pools start with two empty items, so CalcThisYear can
           // address index 0 and 1 directly. Otherwise a new item is added per deposit.
           if( SingleBucket == true )
           {
              pool_m.Add(new PremiumItem(0));
              pool_m.Add(new PremiumItem(0));
           }

           System.Collections.ArrayList pool_v = new System.Collections.ArrayList();

           if( SingleBucket == true )
           {
              pool_v.Add(new PremiumItem(0));
              pool_v.Add(new PremiumItem(0));
           }

           CalcObj calc = new CalcObj();

           for( i = AgeStart; i < AgeStop; i++ )
           {
              // The policy year is 1 at AgeStart.
              int year = i-AgeStart+1;

              GR[i] = GRate;

              decimal premMult = 0;
              // balMult sends MPerc percent of each deposit to the minimum pool. ntrans_m credits
              // the deposit less TaxIn percent, so TaxIn 1 gives 0.99.
              decimal balMult = MPerc/100;

              decimal ntrans_m = ((premMult - TaxIn)/100)+1;

              if( i == AgeStart )
              {
                 if( Premium > 0 )
                 {
                    if( SingleBucket == true )
                    {
                       ((PremiumItem) pool_m[0]).Balance = ((PremiumItem) pool_m[0]).Balance + (Premium*balMult);
                       ((PremiumItem) pool_v[0]).Balance = ((PremiumItem) pool_v[0]).Balance + (Premium*ntrans_m);
                    }
                    else
                    {
                       pool_m.Add(new PremiumItem(Premium*balMult));
                       pool_v.Add(new PremiumItem(Premium*ntrans_m));
                    }
                 }

                 // Seeds the first year's opening value, which CalcThisYear snapshots into _AV.
                 // Later years carry AV over from the previous call.
                 calc.AV = Premium*ntrans_m;
                 calc.DB = calc.AV;
              }

              /*
              **	Perform all of the transactions for this age.
              */

              CalcThisYear("Guaranteed",year,i,pool_m,pool_v,calc,MRate,GR[i],balMult,ntrans_m);

              /*
              **	Save calculations here.
              */

              GW[i] = calc.AW;
              _GW[i] = calc._AW;

              GI[i] = calc.AI;
              _GI[i] = calc._AI;

              GAV[i] = calc.AV;
              _GAV[i] = calc._AV;

              GSV[i] = calc.SV;
              _GSV[i] = calc._SV;

              GDB[i] = calc.DB;
              _GDB[i] = calc._DB;

              GMSV[i] = calc.MSV;
              _GMSV[i] = calc._MSV;

              // The increment makes the lapse age one past the last computed age.
              if( calc.AV <= 0 )
              {
                 i++;

                 break;
              }
           }

           GLapse = i;
        }

        private void DoIllustrated()
        {
           int i;

           for( i = 0; i < 100; i++ )
           {
              AP[i] = 0;
                 _AP[i] = 0;
                 TP[i] = 0;
                 _TP[i] = 0;
                 IW[i] = 0;
                 _IW[i] = 0;
                 IR[i] = 0;
                 _IR[i] = 0;
                 II[i] = 0;
                 _II[i] = 0;
                 IAV[i] = 0;
                 _IAV[i] = 0;
                 ISV[i] = 0;
                 _ISV[i] = 0;
                 IDB[i] = 0;
                 _IDB[i] = 0;
           }

           /*
           **	We have no premium and no MP.
           */

           if( Premium == 0 && MP[AgeStart] == 0 )
           {
              ILapse = AgeStart;

              return;
           }

           /*
           **	Calculate the illustrated column.
           */

           System.Collections.ArrayList pool_m = new System.Collections.ArrayList();

           if( SingleBucket == true )
           {
              pool_m.Add(new PremiumItem(0));
              pool_m.Add(new PremiumItem(0));
           }

           System.Collections.ArrayList pool_v = new System.Collections.ArrayList();

           if( SingleBucket == true )
           {
              pool_v.Add(new PremiumItem(0));
              pool_v.Add(new PremiumItem(0));
           }

           CalcObj calc = new CalcObj();

           for( i = AgeStart; i < AgeStop; i++ )
           {
              int year = i-AgeStart+1;

              IR[i] = IRate;

              // The rate bonus is added by policy year of the contract, not by the year of each
              // deposit.
              if( year <= RateBonusYears )
                 IR[i] += RateBonusRate;

              decimal premMult = 0;

              // The premium bonus depends on the policy year in which the deposit is made.
              // PremBonusRate 5 with TaxIn 0 credits 1.05 times each deposit during the bonus
              // years.
              if( year <= PremBonusYears )
                 premMult = PremBonusRate;

              decimal balMult = MPerc/100;

              decimal ntrans_m = ((premMult - TaxIn)/100)+1;

              if( i == AgeStart )
              {
                 if( Premium > 0 )
                 {
                    if( SingleBucket == true )
                    {
                       ((PremiumItem) pool_m[0]).Balance = ((PremiumItem) pool_m[0]).Balance + (Premium*balMult);
                       ((PremiumItem) pool_v[0]).Balance = ((PremiumItem) pool_v[0]).Balance + (Premium*ntrans_m);
                    }
                    else
                    {
                       pool_m.Add(new PremiumItem(Premium*balMult));
                       pool_v.Add(new PremiumItem(Premium*ntrans_m,ItemBonusRate,ItemBonusYears));
                    }
                 }

                 calc.AV = Premium*ntrans_m;
                 calc.DB = calc.AV;
              }

              /*
              **	Perform all of the transactions for this age.
              */

              CalcThisYear("Illustrated",year,i,pool_m,pool_v,calc,MRate,IR[i],balMult,ntrans_m);

              /*
              **	Save calculations here.
              */

              AP[i] = calc.AP;
              _AP[i] = calc._AP;

              TP[i] = calc.TP;
              _TP[i] = calc._TP;

              IW[i] = calc.AW;
              _IW[i] = calc._AW;

              II[i] = calc.AI;
              _II[i] = calc._AI;

              IAV[i] = calc.AV;
              _IAV[i] = calc._AV;
              ISV[i] = calc.SV;
              _ISV[i] = calc._SV;

              IDB[i] = calc.DB;
              _IDB[i] = calc._DB;

              if( calc.AV <= 0 )
              {
                 i++;

                 break;
              }
           }

           ILapse = i;

           // After a lapse, total paid stays flat at its last value for the remaining ages.
           for( ; i < AgeStop; i++ )
           {
              TP[i] = TP[i-1];

              _TP[i] = _TP[i-1];
           }
        }

        /// <summary>
        /// Runs one policy year for one column: y is the policy year, j the attained age, and
        /// rate_m, net_m, rate_v and net_v the rate and deposit multiplier of each pool. It first
        /// sets opening free, surrender and floor values from last year's closing state. It then
        /// steps twelve months of deposits, interest and withdrawals, and finally sets closing
        /// totals and surrender and death values. Deposits land before interest each month, so a
        /// payment earns that month's interest.
        /// </summary>
        private void CalcThisYear(string v, int y, int j, System.Collections.ArrayList pool_m, System.Collections.ArrayList pool_v, CalcObj calc, decimal rate_m, decimal rate_v, decimal net_m, decimal net_v)
        {
           calc.AP = 0;
           calc.AW = 0;
           calc.AI = 0;
           calc.AF = 0;

           calc.BOY();

           /*
           **	Free charges are always assigned to the beginning of the period. First, calculate
           **	any free charges that should be made for the policy year.
           */

           if( FreeMode > 0 && y >= FreeYear )
           {
              // The free amount is FreeRate percent of the opening value; 10 percent of 50000
              // gives 5000.
              switch( FreeMode )
              {
                 case 1: // x.xx% of the premium for the year is available.
                 {
                    calc._AF = calc._AV * FreeRate * .01m;

                    break;
                 }
              }
           }

           if( FreeTotal == 1 )
              calc._TF += calc._AF;
           else
              calc._TF = calc._AF;

           // Only the outlay item bears the surrender charge. With 10000 in item 0, 5000 in item 1
           // and SC 7, SV is 10000 + 5000/1.07, about 14672.90.
           if( SingleBucket == true ) // Special case. SV = Premiums.balance + Interest.balance
           {
              calc._SV = ((PremiumItem) pool_v[0]).Balance+(((PremiumItem) pool_v[1]).Balance/(1+(SC[j]*.01m)));
           }
           else
           {
              switch(ProdIndex)
              {
                 case "GF5":
                 case "TSA-GF6":
                 {
                    // GF5 and TSA-GF6 charge SC percent of the value above the free total. A value
                    // of 10000, free total 1000 and SC 6 gives 10000 - 540 = 9460.
                    calc._SV = calc._AV-((calc._AV-calc._TF)*SC[j]*.01m);

                    break;
                 }

                 default:
                 {
                    // For other products, no charge applies after the guarantee period. Within it,
                    // GetTotalSV charges each deposit by its own policy year.
                    if( y > Period )
                    {//Begin Renewal.
                    
                       calc._SV = calc._AV;

                    }

                    else //Guarantee Period.
                    {  //Get policy Surrender.

                       calc._SV = GetTotalSV(pool_v,calc._TF);

                    }

                    break;
                 }
              }
           }

           // The minimum value is the larger of the minimum pool and the value scaled by
           // (1+(GRate-1)%)/(1+GRate%) for each year left until age max(70, AgeStart+10). With
           // GRate 3, five years left and a value of 10000, the ratio 1.02^5/1.03^5 is about
           // 0.9524, giving about 9524. Once that age is reached, diff is 0 and the scaled value
           // equals the value.
           if( HasMinimum == true )
           {
              decimal balance = GetTotalAV(pool_m);

              int minAge = Math.Max(70,AgeStart+10);

              int diff = Math.Max(0,minAge-(j+1));

              decimal msv = calc._AV*((decimal) Math.Pow((double) (1+(((GRate-1)*.01m)/1)),diff))/((decimal) Math.Pow((double) (1+((GRate*.01m)/1)),diff));

              calc._MSV =  Math.Max(balance,msv);

              if( calc._SV < calc._MSV )
                 calc._SV = calc._MSV;
           }

           // This floor is applied after the minimum value, so it wins whenever it is higher.
           if( Principal == 1 && calc._SV < (calc._TP-calc._TW) ) // Minimum cashout value.
              calc._SV = calc._TP-calc._TW;

           /*
           **	First transaction for calc column. If j is the AgeStart then add premium.
           */

           if( j == AgeStart )
              calc.AP = calc.AP + Premium;

           /*
           **	Free charges are always assigned to the beginning of the period. First, calculate
           **	any free charges that should be made for the year.
           */

           if( FreeMode > 0 && y >= FreeYear )
           {
              switch( FreeMode )
              {
                 case 1: // x.xx% of the premium for the year is available.
                 {
                    // The closing free amount is also based on the opening value _AV, so it equals
                    // _AF unless TSA-GF6 adds interest below.
                    calc.AF = calc._AV * FreeRate * .01m;

                    break;
                 }
              }
           }

           if( FreeTotal == 1 )
              calc.TF += calc.AF;
           else
              calc.TF = calc.AF;

           /*
           **	Transform a transaction into modal translated transactions.
           */

           decimal[] trans_m = ModalTransStart(ModePrem,MP[j]);
           // Both schedules put the full per-payment amount in the first month of each period;
           // ModePrem 2 fills months 0, 3, 6 and 9.
           decimal[] with_m = ModalTransStart(ModeWith,MW[j]);

           decimal temp = 0;

           // Each month runs deposit, interest on both pools, withdrawal and then the new value.
           // The loop ends early once the value reaches zero.
           for( int i = 0; i < 12; i++ )
           {
              if( trans_m[i] > 0 )
              {
                 if( SingleBucket == true )
                 {
                    ((PremiumItem) pool_m[1]).Balance = ((PremiumItem) pool_m[1]).Balance + ( trans_m[i] * net_m );
                    ((PremiumItem) pool_v[1]).Balance = ((PremiumItem) pool_v[1]).Balance + ( trans_m[i] * net_v );
                 }
                 else
                 {
                    // Guaranteed deposits carry no item bonus. Illustrated deposits each get
                    // ItemBonusRate for ItemBonusYears.
                    if( v == "Guaranteed" )
                    {
                       pool_m.Add(new PremiumItem(trans_m[i]*net_m));
                       pool_v.Add(new PremiumItem(trans_m[i]*net_v));
                    }
                    else
                    {
                       pool_m.Add(new PremiumItem(trans_m[i]*net_m));
                       pool_v.Add(new PremiumItem(trans_m[i]*net_v,ItemBonusRate,ItemBonusYears));
                    }    
                 }

                 calc.AP += trans_m[i];
              }

              // Only the value pool's interest counts toward AI. The minimum pool grows at rate_m
              // without being reported.
              Accumulate(pool_m,rate_m);
              temp = Accumulate(pool_v,rate_v);

              calc.AI += temp;

              // Before FreeYear, TSA-GF6 makes credited interest free of charge as it is earned.
              if( FreeMode > 0 && y < FreeYear )
              {
                 switch( ProdIndex )
                 {
                    case "TSA-GF6":
                    {
                       calc.AF += temp;
                       calc.TF += temp;

                       break;
                    }
                 }
              }

              // WithType only reshapes months that already hold a scheduled withdrawal, so a zero
              // month stays zero. INTEREST takes the year's interest so far less what was already
              // withdrawn. FREE spreads AF over the payments. RMD divides the opening value by the
              // factor, for example 100000 / 25 / 4 = 1000 per quarterly payment.
              switch( WithType )
              {
                 case "AMOUNT":
                    break;

                 case "INTEREST":
                 {
                    if( with_m[i] != 0 )
                       with_m[i] = calc.AI-calc.AW;

                    break;
                 }

                 case "FREE":
                 {
                    if( with_m[i] != 0 )
                       with_m[i] = calc.AF / Frequency[ModeWith];

                    break;
                 }

                 case "RMD":
                 {
                    if( with_m[i] != 0 )
                    {
                       if( RMD[j] == 0 )
                          with_m[i] = 0;
                       else
                          with_m[i] = (calc._AV / RMD[j]) / Frequency[ModeWith];
                    }

                    break;
                 }

                 default:
                    with_m[i] = 0;

                    break;
              }

              if(with_m[i] > 0 )
              {
                 decimal the_with = with_m[i];

                 // The withdrawal is split pro rata over the two value items, each cut capped at
                 // the item's balance. Taking 1000 from balances of 6000 and 4000 removes 600 and
                 // 400. The same cuts are then taken from the minimum pool items.
                 if( SingleBucket == true )
                 {
                    PremiumItem holderM = (PremiumItem) pool_v[0];
                    PremiumItem holderV = (PremiumItem) pool_v[1];

                    decimal originalM = holderM.Balance;
                    decimal originalV = holderV.Balance;

                    holderM.Balance = Math.Max(0,holderM.Balance-((holderM.Balance/(originalM+originalV))*with_m[i]));
                    holderV.Balance = Math.Max(0,holderV.Balance-((holderV.Balance/(originalM+originalV))*with_m[i]));

                    decimal diffM = originalM - holderM.Balance;
                    decimal diffV = originalV - holderV.Balance;

                    the_with = diffM + diffV;

                    PremiumItem avM = (PremiumItem) pool_m[0];
                    PremiumItem avV = (PremiumItem) pool_m[1];

                    avM.Balance = Math.Max(0,avM.Balance-diffM);
                    avV.Balance = Math.Max(0,avV.Balance-diffV);
                 }
                 else
                 {
                    // Only a free amount is passed, so deposits pay at face value, oldest first.
                    // Within the guarantee period the withdrawal also uses up the free total.
                    // the_with becomes what pool_v actually paid, and that same sum is then taken
                    // from pool_m.
                    decimal amount_free = the_with;
                    decimal amount_charge = 0;

                    if( y <= Period )
                       calc.TF = Math.Max(0,calc.TF - amount_free);

                    Withdrawal(pool_v,ref amount_free,ref amount_charge);

                    the_with = the_with - (amount_free+amount_charge);

                    amount_free = the_with;
                    amount_charge = 0;

                    Withdrawal(pool_m,ref amount_free,ref amount_charge);
                 }

                 calc.AW += the_with;
              }

              // The value is read again after every month, so the lapse test sees the effect of
              // each withdrawal.
              calc.AV = GetTotalAV(pool_v);

              if( calc.AV <= 0 )
              {
                 i++;

                 break;
              }
           }

           // Yearly flows roll into the running totals. Because _AP and _AW are set after the
           // month loop, they report this year's flows.
           calc.TP += calc.AP;
           calc.TW += calc.AW;
           calc.TI += calc.AI;

           calc._AP = calc.AP;
           calc._AW = calc.AW;

           // A year that lapses closes with zero surrender value. Otherwise the opening-value
           // rules are applied again to closing values, although the GF5 and TSA-GF6 charge base
           // still uses the opening value _AV.
           if( calc.AV <= 0 )
           {
              calc.SV = 0;
           }
           else
           {
              if( SingleBucket == true ) // Special case. SV = Premiums.balance + Interest.balance
              {
                 calc.SV = ((PremiumItem) pool_v[0]).Balance+(((PremiumItem) pool_v[1]).Balance/(1+(SC[j]*.01m)));
              }
              else
              {
                 switch(ProdIndex)
                 {
                    case "GF5":
                    case "TSA-GF6":
                    {
                       calc.SV = calc.AV-((calc._AV-calc.TF)*SC[j]*.01m);

                       break;
                    }

                    default:
                    {
                       if( y > Period )
                       {//Begin Renewal.

                          calc.SV = calc.AV;

                       }

                       else //Guarantee Period.
                       {  //Get policy Surrender.

                          calc.SV = GetTotalSV(pool_v,calc.TF);

                       }

                       break;
                    }
                 }
              }

              if( HasMinimum == true )
              {
                 decimal balance = GetTotalAV(pool_m);

                 int minAge = Math.Max(70,AgeStart+10);

                 int diff = Math.Max(0,minAge-(j+1));

                 decimal msv = calc.AV*((decimal) Math.Pow((double) (1+(((GRate-1)*.01m)/1)),diff))/((decimal) Math.Pow((double) (1+((GRate*.01m)/1)),diff));

                 calc.MSV =  Math.Max(balance,msv);

                 if( calc.SV < calc.MSV )
                    calc.SV = calc.MSV;
              }

              if( Principal == 1 && calc.SV < (calc.TP-calc.TW) ) // Minimum cashout value.
                 calc.SV = calc.TP-calc.TW;
           }

           // The death benefit is the larger of value and surrender value, so a minimum or
           // principal floor can lift it above the value.
           calc.DB = Math.Max(calc.AV,calc.SV);
        }

        /// <summary>
        /// Walks deposits oldest first, charging each at SC for its own policy year counted from
        /// AgeStart, until one reports both amounts covered. Amounts still nonzero on return are
        /// what the pool could not pay.
        /// </summary>
        private void Withdrawal(System.Collections.ArrayList pool, ref decimal amount_free, ref decimal amount_charge)
        {
           int size = pool.Count;

           for( int i = 0; i < size; i++ )
           {
              PremiumItem holder = (PremiumItem) pool[i];

              if( holder.Withdrawal(ref amount_free,ref amount_charge,SC[AgeStart+holder.Year-1]) )
                 break;
           }
        }

        /// <summary>
        /// Credits one month to every item and returns the pool's total interest. Each call
        /// advances every item's month counter, so it must run exactly once per month.
        /// </summary>
        private decimal Accumulate(System.Collections.ArrayList pool, decimal the_rate)
        {
           decimal retval = 0;

           int size = pool.Count;

           for( int i = 0; i < size; i++ )
           {
              PremiumItem holder = (PremiumItem) pool[i];

              retval = retval + (holder.Accumulate(the_rate));
           }

           return retval;
        }

        /// <summary>
        /// Sum of item balances; an empty pool gives zero.
        /// </summary>
        private decimal GetTotalAV(System.Collections.ArrayList pool)
        {
           decimal retval = 0;

           int size = pool.Count;

           for( int i = 0; i < size; i++ )
           {
              PremiumItem holder = (PremiumItem) pool[i];

              decimal wk = holder.Balance;

              retval = retval + wk;
           }

           return retval;
        }

        /// <summary>
        /// Surrender value of a pool. The free amount is applied to items oldest first at no
        /// charge, and the rest of each item is reduced by SC percent for its own policy year.
        /// Items of 600 and 400 in year 1, with free 100 and SC 7, give 100 + 500*0.93 + 400*0.93 =
        /// 937. amount_free is a local copy, so the caller's free total is unchanged.
        /// </summary>
        private decimal GetTotalSV(System.Collections.ArrayList pool, decimal amount_free)
        {
           decimal retval = 0;

           int size = pool.Count;

           for( int i = 0; i < size; i++ )
           {
              PremiumItem holder = (PremiumItem) pool[i];

              decimal wk = holder.Balance;

              if( wk > amount_free )
              {
                 wk = wk - amount_free;

                 retval = retval + amount_free;
                 amount_free = 0;

                 // Once the free amount is used up, every later item is charged on its whole
                 // balance.
                 retval = retval + (wk*(1 - (SC[AgeStart+holder.Year-1]*.01m)));
              }
              else
              {
                 retval = retval + wk;
                 amount_free = amount_free - wk;
              }
           }

           return retval;
        }

        /// <summary>
        /// Lays one modal amount onto twelve monthly slots at the start of each payment period,
        /// leaving other slots zero. The amount is not divided. Modes other than 1 to 3 are treated
        /// as annual.
        /// </summary>
        private decimal[] ModalTransStart(int mode, decimal amount)
        {
           decimal[] retval = new decimal[12];

           switch( mode )
           {
              case 3: // Monthly
              {
                 retval[0] = amount;
                 retval[1] = amount;
                 retval[2] = amount;
                 retval[3] = amount;
                 retval[4] = amount;
                 retval[5] = amount;
                 retval[6] = amount;
                 retval[7] = amount;
                 retval[8] = amount;
                 retval[9] = amount;
                 retval[10] = amount;
                 retval[11] = amount;

                 break;
              }

              case 2: // Quarterly
              {
                 retval[0] = amount;
                 retval[3] = amount;
                 retval[6] = amount;
                 retval[9] = amount;

                 break;
              }

              case 1: // Semiannually
              {
                 retval[0] = amount;
                 retval[6] = amount;

                 break;
              }

              default: // Once a year
              {
                 retval[0] = amount;

                 break;
              }
           }

           return retval;
        }

        /// <summary>
        /// Same layout as ModalTransStart, but each payment goes in the last month of its period,
        /// for example months 2, 5, 8 and 11 for quarterly.
        /// </summary>
        private decimal[] ModalTransEnd(int mode, decimal amount)
        {
           decimal[] retval = new decimal[12];

           switch( mode )
           {
              case 3: // Monthly
              {
                 retval[0] = amount;
                 retval[1] = amount;
                 retval[2] = amount;
                 retval[3] = amount;
                 retval[4] = amount;
                 retval[5] = amount;
                 retval[6] = amount;
                 retval[7] = amount;
                 retval[8] = amount;
                 retval[9] = amount;
                 retval[10] = amount;
                 retval[11] = amount;

                 break;
              }

              case 2: // Quarterly
              {
                 retval[2] = amount;
                 retval[5] = amount;
                 retval[8] = amount;
                 retval[11] = amount;

                 break;
              }

              case 1: // Semiannually
              {
                 retval[5] = amount;
                 retval[11] = amount;

                 break;
              }

              default: // Once a year
              {
                 retval[11] = amount;

                 break;
              }
           }

           return retval;
        }

    private void DoExampleAnn(Packet DataPerson, Packet DataOut, string ObjCalc)
    {
      Packet Ann1In, Ann1Out;

      Ann1In = new Packet();
      Ann1Out = new Packet();

      Ann1In["Debug"] = false;

      Ann1In["Version"] = VNum;

      Ann1In["DateOfProposal"] = DateOfProposal;

      Ann1In["PropStateCode"] = StateCode;
      Ann1In["PropStateName"] = StateName;

      Ann1In["Type"] = Type;

      Ann1In["ModePay"] = 3;

      Ann1In["AnnOption",0] = "LifeWith10";
      Ann1In["TaxMode"] = 2; // Use input formula tax rates.

      // The first example age is at least 10. With AgeStart 65 and Type 0 the three ages are 65,
      // 75 and 95.
      int ageAnn = Math.Max(10,AgeStart);

      Ann1In["ClientAnnAge"] = ageAnn;
      DataOut["XAnn1Age"] = ageAnn;

      Ann1In["AnnPremium"] = Math.Round(TP[AgeStart],2);
      Ann1In["AnnCost"] = Ann1In["AnnPremium"];

      BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,Ann1In,Ann1Out,"Values");

      DataOut["XAnn1GFactor"] = Ann1Out["AnnFactor",0];
      DataOut["XAnn1GFactor2"] = Ann1Out["AnnFactor2",0];

      DataOut["XAnn1GPayout"] = Ann1Out["AnnPayout",0];
      DataOut["XAnn1GPayout2"] = Ann1Out["AnnPayout2",0];

      Ann1In["AnnPremium"] = Math.Round(TP[AgeStart],2);
      Ann1In["AnnCost"] = Ann1In["AnnPremium"];

      BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,Ann1In,Ann1Out,"Values");

      DataOut["XAnn1IFactor"] = Ann1Out["AnnFactor",0];
      DataOut["XAnn1IFactor2"] = Ann1Out["AnnFactor2",0];

      DataOut["XAnn1IPayout"] = Ann1Out["AnnPayout",0];
      DataOut["XAnn1IPayout2"] = Ann1Out["AnnPayout2",0];

      // The second age is the later of 70 and ten years after issue, capped at 90 for Type 1 or 95
      // otherwise. The third age is that cap itself.
      ageAnn = Math.Min(Math.Max(70,AgeStart+10),Type == 1 ? 90 : 95);

      Ann1In["ClientAnnAge"] = ageAnn;
      DataOut["XAnn2Age"] = ageAnn;

      Ann1In["AnnPremium"] = Math.Round(TP[AgeStart],2);
      Ann1In["AnnCost"] = Ann1In["AnnPremium"];

      BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,Ann1In,Ann1Out,"Values");

      DataOut["XAnn2GFactor"] = Ann1Out["AnnFactor",0];
      DataOut["XAnn2GFactor2"] = Ann1Out["AnnFactor2",0];

      DataOut["XAnn2GPayout"] = Ann1Out["AnnPayout",0];
      DataOut["XAnn2GPayout2"] = Ann1Out["AnnPayout2",0];

      Ann1In["AnnPremium"] = Math.Round(TP[AgeStart],2);
      Ann1In["AnnCost"] = Ann1In["AnnPremium"];

      BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,Ann1In,Ann1Out,"Values");

      DataOut["XAnn2IFactor"] = Ann1Out["AnnFactor",0];
      DataOut["XAnn2IFactor2"] = Ann1Out["AnnFactor2",0];

      DataOut["XAnn2IPayout"] = Ann1Out["AnnPayout",0];
      DataOut["XAnn2IPayout2"] = Ann1Out["AnnPayout2",0];

      ageAnn = Type == 1 ? 90 : 95;

      Ann1In["ClientAnnAge"] = ageAnn;
      DataOut["XAnn3Age"] = ageAnn;

      Ann1In["AnnPremium"] = Math.Round(TP[AgeStart],2);
      Ann1In["AnnCost"] = Ann1In["AnnPremium"];

      BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,Ann1In,Ann1Out,"Values");

      DataOut["XAnn3GFactor"] = Ann1Out["AnnFactor",0];
      DataOut["XAnn3GFactor2"] = Ann1Out["AnnFactor2",0];

      DataOut["XAnn3GPayout"] = Ann1Out["AnnPayout",0];
      DataOut["XAnn3GPayout2"] = Ann1Out["AnnPayout2",0];

      Ann1In["AnnPremium"] = Math.Round(TP[AgeStart],2);
      Ann1In["AnnCost"] = Ann1In["AnnPremium"];

      BaseCalcLoad.Invoke(RPath,ObjCalc,DataPerson,Ann1In,Ann1Out,"Values");

      DataOut["XAnn3IFactor"] = Ann1Out["AnnFactor",0];
      DataOut["XAnn3IFactor2"] = Ann1Out["AnnFactor2",0];

      DataOut["XAnn3IPayout"] = Ann1Out["AnnPayout",0];
      DataOut["XAnn3IPayout2"] = Ann1Out["AnnPayout2",0];

      DataOut["XAnnTaxRate"] = Ann1Out["AnnTaxRate"];
      DataOut["XAnnPayMode"] = Ann1In["ModePay"];
    }
    }
}
