/*
 * Projects a deferred annuity contract year by year from a product profile and the case inputs, on
 * a guaranteed and an illustrated interest basis, and writes the results into an output packet.
 * DoCalc reads and checks the profile and inputs into the class fields, then acts on the action
 * name: GETINFO reports limits, VALUES runs both projections and calls a separate annuitization
 * calculator, and FIND bisects on premium, flexible premium or withdrawal to reach a target value.
 * DoIllustrated and DoGuaranteed each drive CalcThisYear once per age through shared field arrays,
 * and DoIllustrated must run first because the AP5 and AP7 guaranteed surrender value reads the
 * illustrated arrays. Every per-age array is indexed directly by age, so ages must stay below 100.
 */
using System;
using Library;

namespace AnnDefCalc
{
    /// <summary>
    /// Keeps the case inputs, profile settings and projection results in instance fields that
    /// DoCalc fills and the projection methods read, so the methods depend on the order in which
    /// DoCalc calls them.
    /// </summary>
    public class AnnDefCalc : ProdCalc
    {
        private DateTime Today;
        private DateTime DateOfProposal;
        private string StateCode;
        private string StateName;
        private string specific;
        private string ProdIndex;
        /// <summary>
        /// Profile flag; in FIND it makes the target test read the beginning-of-year (underscore)
        /// arrays at the target age instead of the end-of-year ones.
        /// </summary>
        private bool BOY;
        /// <summary>
        /// Issue age, computed from the date of birth or taken as given; it is the first index used
        /// in every per-age array.
        /// </summary>
        private int AgeStart;
        /// <summary>
        /// Projection runs over ages AgeStart up to but excluding AgeStop; FIND shortens it to the
        /// target age plus one.
        /// </summary>
        private int AgeStop;
        /// <summary>
        /// Checked to be 0 or 1; it is never used in this file's arithmetic, only passed along in
        /// DataPerson.
        /// </summary>
        private int Sex;
        /// <summary>
        /// 0 selects the NonQualified and 1 the Qualified branch of the Outlay profile settings; it
        /// also changes state tax and the example annuitization ages.
        /// </summary>
        private int Type;
        private string TypeIndex;
        private decimal Premium;
        /// <summary>
        /// Index 0 to 3 into Frequency, giving 1, 2, 4 or 12 premium installments a year.
        /// </summary>
        private int ModePrem;
        /// <summary>
        /// Same 0 to 3 scale as ModePrem, used for the withdrawal schedule.
        /// </summary>
        private int ModeWith;
        /// <summary>
        /// Upper-cased withdrawal rule: AMOUNT, INTEREST, FREE or RMD; an empty input becomes
        /// AMOUNT and any other value makes CalcThisYear withdraw nothing.
        /// </summary>
        private string WithType;
        private int IncomeMode;
        /// <summary>
        /// Length in years of the guarantee period; it is also the cycle length for escalation,
        /// death-benefit factors and repeated surrender schedules and a modulus in both
        /// projections, so it must be positive.
        /// </summary>
        private int Period;
        /// <summary>
        /// When 1, the surrender value is floored at total premiums minus total withdrawals.
        /// </summary>
        private int Principal;
        /// <summary>
        /// Installments per year for mode indexes 0 to 3; IndexMode holds the matching labels.
        /// </summary>
        private int[] Frequency = new int[4];
        private string[] IndexMode = new string[4];
        /// <summary>
        /// Guaranteed annual rate in percent, looked up per state.
        /// </summary>
        private decimal GRate;
        /// <summary>
        /// Illustrated annual rate in percent; DoCalc adds the tier bonus rate to it, so the tier
        /// bonus never reaches the guaranteed basis.
        /// </summary>
        private decimal IRate;
        /// <summary>
        /// Set only when the profile has an Escalate section; it stays set on this instance for
        /// later calls.
        /// </summary>
        private bool Escalate;
        private decimal RateBonusRate;
        private int RateBonusYears;
        private decimal PremBonusRate;
        private int PremBonusYears;
        private decimal TierBonusRate;
        private decimal TierBonusAmount;
        private decimal MinBalance;
        /// <summary>
        /// Selects the free-withdrawal base once FreeYear is reached: 1 account value, 2 premium, 3
        /// interest; other values leave the free amount unchanged.
        /// </summary>
        private int FreeMode;
        private decimal FreeRate;
        /// <summary>
        /// Zero means each year's free amount replaces the last; non-zero lets unused free amounts
        /// accumulate.
        /// </summary>
        private int FreeTotal;
        /// <summary>
        /// Policy years below this use the prior year's interest as the free amount instead of
        /// FreeMode.
        /// </summary>
        private int FreeYear;
        /// <summary>
        /// Flexible premium per installment, indexed by age; it is not divided by the frequency, so
        /// a monthly mode pays this amount twelve times.
        /// </summary>
        private decimal[] MP = new decimal[100];
        /// <summary>
        /// Withdrawal per installment, indexed by age; for INTEREST, FREE and RMD only a non-zero
        /// entry matters, as it switches on the computed withdrawal.
        /// </summary>
        private decimal[] MW = new decimal[100];
        /// <summary>
        /// Escalation additions in percent for policy years 1 to Period, stored at index year minus
        /// 1.
        /// </summary>
        private decimal[] ER = new decimal[10];
        /// <summary>
        /// Death-benefit multipliers per age, applied to the account value when HasDBF is set.
        /// </summary>
        private decimal[] DBF = new decimal[100];
        /// <summary>
        /// State premium tax in percent taken from deposits through the net factor; TaxOut is the
        /// percent reported as a tax on payouts.
        /// </summary>
        private decimal TaxIn;
        private decimal TaxOut;
        private decimal NetIn;
        private decimal NetOut;
        // ---
        private decimal[] AP = new decimal[100];
        private decimal[] _AP = new decimal[100];
        private decimal[] TP = new decimal[100];
        private decimal[] _TP = new decimal[100];
        private decimal[] GW = new decimal[100];
        private decimal[] _GW = new decimal[100];
        private decimal[] GR = new decimal[100];
        private decimal[] _GR = new decimal[100];
        private decimal[] GI = new decimal[100];
        private decimal[] _GI = new decimal[100];
        private decimal[] GAV = new decimal[100];
        private decimal[] _GAV = new decimal[100];
        private decimal[] GSC = new decimal[100];
        private decimal[] _GSC = new decimal[100];
        private decimal[] GSV = new decimal[100];
        private decimal[] _GSV = new decimal[100];
        private decimal[] GDB = new decimal[100];
        private decimal[] _GDB = new decimal[100];
        private decimal[] IW = new decimal[100];
        private decimal[] _IW = new decimal[100];
        private decimal[] IR = new decimal[100];
        private decimal[] _IR = new decimal[100];
        private decimal[] II = new decimal[100];
        private decimal[] _II = new decimal[100];
        private decimal[] IAV = new decimal[100];
        private decimal[] _IAV = new decimal[100];
        private decimal[] ISC = new decimal[100];
        private decimal[] _ISC = new decimal[100];
        private decimal[] ISV = new decimal[100];
        private decimal[] _ISV = new decimal[100];
        private decimal[] IDB = new decimal[100];
        private decimal[] _IDB = new decimal[100];
        /// <summary>
        /// First age after the year in which the guaranteed account value fell to zero or below,
        /// AgeStop when it never did, and AgeStart when there is no premium; ILapse is the same for
        /// the illustrated basis.
        /// </summary>
        private int GLapse;
        private int ILapse;
        private bool HasDBF;
        /// <summary>
        /// 0 charges the surrender rate on the whole account value, 1 only on the value above the
        /// free amount; other values give no charge.
        /// </summary>
        private int SurrMode;
        /// <summary>
        /// Count of non-zero surrender-charge years read from the matching age band.
        /// </summary>
        private int SurrYears;
        /// <summary>
        /// Surrender-charge percent by age, zero where no charge applies.
        /// </summary>
        private decimal[] SC = new decimal[100];
        /// <summary>
        /// Divisor per age from the RMD calculator; filled only when WithType is RMD.
        /// </summary>
        private decimal[] RMD = new decimal[100];
        //---
        public AnnDefCalc()
        {
            // Reads the version, description and load path from the assembly; RPath is the folder
            // BaseCalcLoad uses to load other calculators.
            AssemblyInfo Info = new AssemblyInfo();
            VNum = Info.Version.ToString();
            Comment = Info.Description;
            RPath = Info.RPath;

            // version-specific stuff in constructor follows:

            VNum = "1";
        }
        /// <summary>
        /// Loads and checks the case, fills the class fields in a fixed order, writes the common
        /// outputs and then branches on Action. GETINFO turns off most range checks so limits can
        /// be shown for a case that would fail them, but the Sex, Type, mode and IncomeMode checks
        /// still throw. Action is compared after trimming and upper-casing, so "values" and "
        /// VALUES " both work.
        /// </summary>
        public override void DoCalc(ProdProfile Profile, Packet DataPerson, Packet DataIn, Packet DataOut, string Action)
        {
            if (Action.Trim().Length == 0)
            {
                throw new Exception("\"Action\" not valid");
            }
            int f, g, h;
            string s;
            bool Preview = false;
            // Preview marks the GETINFO call, which reports limits instead of rejecting a case
            // outside them.
            if (Action.Trim().ToUpper() == "GETINFO")
            {
                Preview = true;
            }
            // Home office cases skip the premium and withdrawal amount range checks below.
            bool HomeOffice = DataIn.GetBoolean("HomeOffice");
            Frequency[0] = 1;
            Frequency[1] = 2;
            Frequency[2] = 4;
            Frequency[3] = 12;
            IndexMode[0] = "Annually";
            IndexMode[1] = "Semiannually";
            IndexMode[2] = "Quarterly";
            IndexMode[3] = "Monthly";
            Today = DateTime.Today;
            DateOfProposal = Today;
            // Without a supplied date the proposal is dated today.
            if (DataIn.TestValue("DateOfProposal"))
            {
                DateOfProposal = DataIn.GetDateTime("DateOfProposal");
            }
            ProdIndex = Profile.GetString("Index");
            BOY = Profile.GetInt32("BOY") != 0;
            object oDateOn = Profile.GetData("DateOn");
            object oDateOff = Profile.GetData("DateOff");
            bool Inactive = false;
            // A product is active only when DateOn is a date on or before the proposal date and
            // DateOff is either absent or after it; a missing DateOn always makes it inactive.
            if (oDateOn is DateTime && DateOfProposal >= (DateTime)oDateOn)
            {
                if (oDateOff is DateTime && DateOfProposal >= (DateTime)oDateOff)
                {
                    Inactive = true;
                }
            }
            else
            {
                Inactive = true;
            }

            if (Inactive && Preview == false)
            {
                throw new Exception("Product \"" + ProdIndex + "\" not active on " + DateOfProposal.ToString("d"));
            }

            // The state code is trimmed and upper-cased because it is used in profile keys and in
            // the SetStateTax switch.
            StateCode = DataIn.GetString("PropStateCode").Trim().ToUpper();
            StateName = DataIn.GetString("PropStateName");
            bool StateExists = true;
            // A zero or missing State() entry means the product is not approved in that state.
            if (Profile.GetInt32("State()." + StateCode) == 0)
            {
                StateExists = false;
                if (Preview == false)
                {
                    throw new Exception("Product \"" + ProdIndex + "\" not available in state \"" + StateCode + "\"");
                }
            }

            // Prefix for profile keys that have a state-specific version, tried before the general
            // one.
            specific = "StateSpecific(" + StateCode + ").";

            if (DataPerson.TestValue("ClientDOB"))
            {
                DateTime DOB = DataPerson.GetDateTime("ClientDOB");
                // Age().Mode 0 uses age last birthday, any other value age nearest birthday.
                if (Profile.GetInt32("Age().Mode") == 0)
                {
                    AgeStart = PersonAge.CalcAgeLast(DOB, DateOfProposal);
                }
                else
                {
                    AgeStart = PersonAge.CalcAgeNearest(DOB, DateOfProposal);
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
                if (Preview == false)
                {
                    throw new Exception("Product \"" + ProdIndex + "\" not available at age " + AgeStart.ToString());
                }
            }
            AgeStop = Profile.GetInt32("Age().Expire");

            Sex = DataPerson.GetInt32("ClientSex");
            if (Sex < 0 || Sex > 1)
            {
                throw new Exception("Invalid \"ClientSex\"");
            }

            Type = DataIn.GetInt32("Type");
            switch (Type)
            {
                case 0:
                    TypeIndex = "NonQualified";
                    break;
                case 1:
                    TypeIndex = "Qualified";
                    break;
                default:
                    throw new Exception("Invalid \"Type\"");
            }

            Premium = DataIn.GetDecimal("Premium");
            decimal PremSingleMin = Profile.GetDecimal("Outlay(" + TypeIndex + ").PremSingleMin");
            decimal PremSingleMax = Profile.GetDecimal("Outlay(" + TypeIndex + ").PremSingleMax");
            // A zero maximum in the profile means no practical limit.
            if (PremSingleMax == 0)
            {
                PremSingleMax = 100000000;
            }
            // Ages above 75 cap the single premium at 750000 and above 80 at 500000, replacing the
            // profile maximum even when it was lower.
            if (AgeStart > 75)
            {
                PremSingleMax = 750000;
                if (AgeStart > 80)
                {
                    PremSingleMax = 500000;
                }
            }
            // A zero premium is allowed here and only rejected later if there is also no
            // first-year flexible premium.
            if (HomeOffice == false && Premium > 0)
            {
                if (Premium < PremSingleMin || Premium > PremSingleMax)
                {
                    if (Preview == false)
                    {
                        throw new Exception("\"Premium\" must be from " + PremSingleMin.ToString() + " to " + PremSingleMax.ToString());
                    }
                }
            }

            ModePrem = DataIn.GetInt32("ModePrem");
            if (ModePrem < 0 || ModePrem > 3)
            {
                throw new Exception("Invalid \"ModePrem\"");
            }
            // Initialize does nothing useful on a decimal array; the loop below writes every age
            // in range, and ages outside it keep whatever earlier calls left.
            MP.Initialize();
            // The flexible minimum is annual, so it is divided into installments: a profile
            // minimum of 1200 with monthly mode (3) gives 100 per payment.
            decimal PremFlexMin = Profile.GetDecimal("Outlay(" + TypeIndex + ").PremFlexMin") / (decimal)Frequency[ModePrem];
            decimal PremFlexMax = Profile.GetDecimal("Outlay(" + TypeIndex + ").PremFlexMax");
            if (PremFlexMax == 0)
            {
                PremFlexMax = 100000000;
            }
            if (AgeStart > 75)
            {
                PremFlexMax = 750000;
                if (AgeStart > 80)
                {
                    PremFlexMax = 500000;
                }
            }
            // Reads one flexible premium per age; each non-zero amount must lie within the
            // installment limits.
            for (f = AgeStart; f < AgeStop; f++)
            {
                MP[f] = DataIn.GetDecimal("MP", f);
                if (HomeOffice == false && MP[f] > 0)
                {
                    if (MP[f] < PremFlexMin || MP[f] > PremFlexMax)
                    {
                        if (Preview == false)
                        {
                            throw new Exception("MP[" + f.ToString() + "] must be from " + PremFlexMin.ToString() + " to " + PremFlexMax.ToString());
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
                WithMax = 100000000;
            }
            // Reads one withdrawal per age with the same range rule, using the unscaled WithMin
            // and WithMax.
            for (f = AgeStart; f < AgeStop; f++)
            {
                MW[f] = DataIn.GetDecimal("MW", f);
                if (HomeOffice == false && MW[f] > 0)
                {
                    if (MW[f] < WithMin || MW[f] > WithMax)
                    {
                        if (Preview == false)
                        {
                            throw new Exception("MW[" + f.ToString() + "] must be from " + WithMin.ToString() + " to " + WithMax.ToString());
                        }
                    }
                }
            }

            // Some money must go in at issue, either as the single premium or as the first-age
            // flexible premium.
            if (Premium == 0 && MP[AgeStart] == 0 && Preview == false)
            {
                throw new Exception("No premium given");
            }
            WithType = DataIn.GetString("WithType").Trim().ToUpper();
            if (WithType.Length == 0)
            {
                WithType = "AMOUNT";
            }
            // For RMD withdrawals the RMD calculator is run once per age with the ULTFactor
            // action, and its RMDFactor becomes the divisor CalcThisYear uses.
            if (WithType == "RMD")
            {
                Packet PersonRMD = new Packet();
                Packet DataInRMD = new Packet();
                Packet DataOutRMD = new Packet();
                for (f = AgeStart; f < AgeStop; f++)
                {
                    // The same three packets are reused for every age; only ClientAge changes
                    // between calls.
                    PersonRMD["ClientAge"] = f;
                    BaseCalcLoad.Invoke(RPath, "RMDCalc", PersonRMD, DataInRMD, DataOutRMD, "ULTFactor");
                    RMD[f] = DataOutRMD.GetDecimal("RMDFactor");
                }
            }

            // IncomeMode 0 is plain accumulation, 1 an income rider and 2 annuitization.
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
                        // An explicit annuitization request with no AnnOption array falls back to
                        // plain accumulation.
                        if (DataIn.TestArray("AnnOption") == false)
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
                // Without an explicit mode it is inferred: any LIBR input means the income rider,
                // else an AnnOption array means annuitization.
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
            // The income rider path is rejected here, so only modes 0 and 2 reach the projection.
            if (IncomeMode == 1)
            {
                throw new Exception("Income Rider not yet supported.");
            }
            if (IncomeMode == 2 && Profile.Exists("Annuitize().Root") == false)
            {
                throw new Exception("Invalid \"IncomeMode\" {Annuitization not available}");
            }

            FreeMode = Profile.GetInt32("FreeWith().Mode");
            FreeRate = Profile.GetDecimal("FreeWith().Rate");
            FreeTotal = Profile.GetInt32("FreeWith().Cumulative");
            FreeYear = Profile.GetInt32("FreeWith().Year");

            Period = Profile.GetInt32("Guarantee().Period");
            Principal = Profile.GetInt32("Guarantee().Principal");

            GRate = Profile.GetDecimal("StateRate()." + StateCode);

            IRate = Profile.GetDecimal("InterestRate().Rate");

            // Reads one escalation addition per policy year of the guarantee period into ER[0] to
            // ER[Period-1].
            if (Profile.Exists("Escalate().Root"))
            {
                Escalate = true;
                for (f = 0; f < Period; f++)
                {
                    g = f + 1;
                    ER[f] = Profile.GetDecimal("Escalate().Year_" + g.ToString());
                }
            }

            // The general rate bonus can be replaced by a state-specific rate; the number of bonus
            // years stays general.
            if (Profile.Exists("BonusRate().Root"))
            {
                RateBonusRate = Profile.GetDecimal("BonusRate().Rate");
                if (Profile.Exists("BonusRate().InterestRate(" + StateCode + ").Root"))
                {
                    RateBonusRate = Profile.GetDecimal("BonusRate().InterestRate(" + StateCode + ").Rate");
                }
                RateBonusYears = Profile.GetInt32("BonusRate().Years");
            }

            // The premium bonus comes from one of three sources in priority order: a single rate
            // approved per state, age bands, or premium amount tiers.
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
                int i;
                // Age bands are half-open, AgeFrom inclusive and AgeTo exclusive; the first band
                // that contains the issue age wins and the scan stops at the first missing band.
                for (i = 1; ; i++)
                {
                    s = "BonusPremAge(" + i.ToString() + ").";
                    if (Profile.Exists(s + "Root") == false)
                    {
                        break;
                    }
                    int BonusPremAgeMin = Profile.GetInt32(s + "AgeFrom");
                    int BonusPremAgeMax = Profile.GetInt32(s + "AgeTo");
                    if (AgeStart >= BonusPremAgeMin && AgeStart < BonusPremAgeMax)
                    {
                        PremBonusRate = Profile.GetDecimal(s + "Rate");
                        PremBonusYears = Profile.GetInt32(s + "Years");
                        break;
                    }
                }
            }
            else if (Profile.Exists("BonusPremAmount(1).Root"))
            {
                int i;
                // Amount tiers must ascend: each tier whose Amount is at or below the premium
                // overwrites the bonus, and the loop stops at the first higher tier, so tiers at
                // 25000 and 100000 with a 50000 premium keep the first tier.
                for (i = 1; ; i++)
                {
                    s = "BonusPremAmount(" + i.ToString() + ").";
                    if (Profile.Exists(s + "Root") == false || DataIn.GetDecimal("Premium") < Profile.GetDecimal(s + "Amount"))
                    {
                        break;
                    }
                    PremBonusRate = Profile.GetDecimal(s + "Rate");
                    PremBonusYears = Profile.GetInt32(s + "Years");
                }
            }

            // The single tier bonus uses the state-specific section when it exists and the general
            // section otherwise, and applies only when the premium reaches its Amount.
            s = specific;
            if (Profile.Exists(s + "BonusAmount().Root") == false)
            {
                s = string.Empty;
            }
            if (Profile.Exists(s + "BonusAmount().Root"))
            {
                if (DataIn.GetDecimal("Premium") >= Profile.GetDecimal(s + "BonusAmount().Amount"))
                {
                    TierBonusRate = Profile.GetDecimal(s + "BonusAmount().Rate");
                    TierBonusAmount = Profile.GetDecimal(s + "BonusAmount().Amount");
                }
            }
            else
            {
                // Numbered tiers follow the same state-then-general choice and the same ascending
                // scan as the premium amount tiers.
                s = specific;
                if (Profile.Exists(s + "BonusAmount(1).Root") == false)
                {
                    s = string.Empty;
                }
                if (Profile.Exists(s + "BonusAmount(1).Root"))
                {
                    int i;
                    for (i = 1; ; i++)
                    {
                        string ss = s + "BonusAmount(" + i.ToString() + ").";
                        if (Profile.Exists(ss + "Root") == false || DataIn.GetDecimal("Premium") < Profile.GetDecimal(ss + "Amount"))
                        {
                            break;
                        }
                        TierBonusRate = Profile.GetDecimal(ss + "Rate");
                        TierBonusAmount = Profile.GetDecimal(ss + "Amount");
                    }
                }
            }
            // The tier bonus is folded into the illustrated rate only, so DataOut IRate includes
            // it.
            IRate += TierBonusRate;

            MinBalance = Profile.GetDecimal("Outlay(" + TypeIndex + ").MinBalance");

            // Death-benefit factors exist for policy years 1 to Period; later ages repeat the last
            // factor read.
            HasDBF = false;
            if (Profile.Exists("DeathBenefitFactor().Root"))
            {
                HasDBF = true;
                int i;
                for (f = AgeStart; f < AgeStop; f++)
                {
                    i = f - AgeStart + 1;
                    if (i <= Period)
                    {
                        DBF[f] = Profile.GetDecimal("DeathBenefitFactor().Year_" + i.ToString());
                    }
                    else
                    {
                        DBF[f] = DBF[f - 1];
                    }
                }
            }

            // Finds the surrender schedule band that contains the issue age and copies its yearly
            // percents into SC by age, starting at AgeStart.
            SurrMode = Profile.GetInt32("SurrCharge().Mode");
            SurrYears = 0;
            int j;
            for (j = 1; ; j++)
            {
                s = "SurrSchedule(" + j.ToString() + ").";
                if (Profile.Exists(s + "Root") == false)
                {
                    break;
                }
                int SurrAgeMin = Profile.GetInt32(s + "AgeFrom");
                int SurrAgeMax = Profile.GetInt32(s + "AgeTo");
                if (AgeStart >= SurrAgeMin && AgeStart < SurrAgeMax)
                {
                    for (g = 1; ; g++)
                    {
                        // Reading stops at the first zero percent or at age 100, and SurrYears
                        // counts the non-zero years read.
                        f = AgeStart + g - 1;
                        if (f >= 100)
                        {
                            break;
                        }
                        SC[f] = Profile.GetDecimal(s + "Year_" + g.ToString());
                        if (SC[f] == 0)
                        {
                            break;
                        }
                        SurrYears++;
                    }
                    bool Repeat = false;
                    // Repeat 1 cycles the same band's schedule after the period and Repeat -1
                    // cycles the shared SurrSchedule(Repeat) schedule; other values leave later
                    // ages at zero charge.
                    switch (Profile.GetInt32("SurrCharge().Repeat"))
                    {
                        case 1:
                            Repeat = true;
                            break;
                        case -1:
                            s = "SurrSchedule(Repeat).";
                            Repeat = true;
                            break;
                        default:
                            break;
                    }
                    if (Repeat == false)
                    {
                        break;
                    }
                    // Ages from AgeStart plus Period onward reuse the schedule years in a cycle:
                    // with Period 5 and issue age 60, age 65 reads Year_1 and age 67 reads Year_3.
                    for (f = AgeStart + Period; f < AgeStop; f++)
                    {
                        h = (f - AgeStart) % Period + 1;
                        SC[f] = Profile.GetDecimal(s + "Year_" + h.ToString());
                    }
                    // Only the first band that matches the age is used.
                    break;
                }
            }

            TaxIn = 0;
            TaxOut = 0;
            // State premium tax applies only when the Outlay branch for this Type enables it.
            if (Profile.GetInt32("Outlay(" + TypeIndex + ").PremTax") == 1)
            {
                SetStateTax();
            }
            // Net factors are 1 minus the tax percent, so a TaxIn of 1.25 gives 0.9875.
            NetIn = 1;
            NetOut = 1;
            if (TaxIn != 0)
            {
                NetIn *= 1 - TaxIn * 0.01m;
            }
            if (TaxOut != 0)
            {
                NetOut *= 1 - TaxOut * 0.01m;
            }
            //---
            DataOut.Reset();

            DataOut["Version"] = VNum;
            DataOut["BOY"] = BOY;
            DataOut["AgeStart"] = AgeStart;
            DataOut["AgeStop"] = AgeStop;
            // AgeExpire carries the same value as AgeStop.
            DataOut["AgeExpire"] = AgeStop;

            DataOut["GRate"] = GRate;
            DataOut["IRate"] = IRate;
            if (Escalate)
            {
                for (f = 0; f < Period; f++)
                {
                    DataOut["ER", f] = ER[f];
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

            DataOut["GuarPeriod"] = Period;
            DataOut["GuarYears"] = 0;
            DataOut["GPeriod"] = Period;
            DataOut["GYears"] = 0;
            DataOut["GuarPrincipal"] = Principal;
            DataOut["MinBalance"] = MinBalance;

            DataOut["HasDBF"] = HasDBF;
            if (HasDBF)
            {
                for (f = AgeStart; f < AgeStop; f++)
                {
                    DataOut["DBF", f] = DBF[f];
                }
            }

            DataOut["SurrYears"] = SurrYears;
            // Surrender charges are written out to whichever ends later, AgeStop or the end of the
            // charge schedule.
            for (f = AgeStart; f < Math.Max(AgeStop, AgeStart + SurrYears); f++)
            {
                DataOut["SC", f] = SC[f];
            }

            switch (Action.Trim().ToUpper())
            {
                // GETINFO reports approval and the limits computed above without running any
                // projection.
                case "GETINFO":
                    DataOut["StateApproval"] = StateExists;
                    DataOut["AgeMin"] = AgeMin;
                    DataOut["AgeMax"] = AgeMax;
                    DataOut["PremSingleMin"] = PremSingleMin;
                    DataOut["PremSingleMax"] = PremSingleMax;
                    DataOut["PremFlexMin"] = PremFlexMin;
                    DataOut["PremFlexMax"] = PremFlexMax;
                    DataOut["BonusRate"] = RateBonusRate;
                    DataOut["BonusPremium"] = PremBonusRate;
                    break;
                case "FIND":
                    // in these instances, find means to "Find" a certain set of conditions (like from inverse annuity calc)
                    int FindType = DataIn.GetInt32("FindType");
                    // FindType 0 solves for the single premium, 1 for flexible premiums, 2 for
                    // withdrawals; FindBasis 0 tests the guaranteed values and 1 the illustrated
                    // ones; TargType 0 targets surrender value and 1 account value.
                    if (FindType < 0 || FindType > 2)
                    {
                        throw new Exception("Invalid \"FindType\"");
                    }
                    int FindBasis = DataIn.GetInt32("FindBasis");
                    if (FindBasis < 0 || FindBasis > 1)
                    {
                        throw new Exception("Invalid \"FindBasis\"");
                    }
                    int TargType = DataIn.GetInt32("TargType");
                    if (TargType < 0 || TargType > 1)
                    {
                        throw new Exception("Invalid \"TargType\"");
                    }
                    int TargAge = DataIn.GetInt32("TargAge");
                    // A negative target age counts policy years from issue: -10 with an issue age
                    // of 60 gives age 69, the tenth policy year.
                    if (TargAge < 0)
                    {
                        TargAge = AgeStart + (TargAge * -1) - 1;
                    }
                    if (TargAge < AgeStart || TargAge >= AgeStop)
                    {
                        throw new Exception("\"TargAge\" must be from " + AgeStart.ToString() + " to " + (AgeStop - 1).ToString());
                    }
                    // The projection is cut off just after the target age, so nothing past it is
                    // computed or reported.
                    AgeStop = TargAge + 1;
                    decimal TargAmount = DataIn.GetDecimal("TargAmount");
                    if (TargAmount < 0)
                    {
                        throw new Exception("Invalid \"TargAmount\"");
                    }

                    // Bisection over 30 halvings: Unit starts at 2^30/100 = 10737418.24 and after
                    // 30 halvings reaches 0.01, so the answer moves in steps down to one cent,
                    // with a largest reachable value of 10737418.23.
                    int n = 30;
                    decimal Unit = (decimal)Math.Pow(2, n) / 100;
                    decimal Result = 0;
                    int Sign;
                    for (j = 0; j < n; j++)
                    {
                        switch (FindType)
                        {
                            case 0:
                                Premium = Result;
                                break;
                            case 1:
                                // Only the ages whose input entry is negative are solved for; the
                                // others keep their given amounts.
                                for (f = AgeStart; f < AgeStop; f++)
                                {
                                    MP[f] = DataIn.GetDecimal("MP", f);
                                    if (MP[f] < 0)
                                    {
                                        MP[f] = Result;
                                    }
                                }
                                break;
                            case 2:
                                for (f = AgeStart; f < AgeStop; f++)
                                {
                                    MW[f] = DataIn.GetDecimal("MW", f);
                                    if (MW[f] < 0)
                                    {
                                        MW[f] = Result;
                                    }
                                }
                                break;
                        }

                        Sign = 0;
                        // Illustrated values are computed first because the guaranteed pass reads
                        // them for AP5 and AP7.
                        DoIllustrated();
                        DoGuaranteed();
                        if (FindBasis == 0)
                        {
                            // A lapse at or before the target age counts as too little value, so
                            // the solved amount is pushed up.
                            if (GLapse > TargAge)
                            {
                                if (TargType == 0)
                                {
                                    // Sign is +1 when the target is above the projected value, -1
                                    // when below and 0 on an exact hit, which ends the search.
                                    Sign = Math.Sign(TargAmount - (BOY ? _GSV[TargAge] : GSV[TargAge]));
                                }
                                else
                                {
                                    Sign = Math.Sign(TargAmount - (BOY ? _GAV[TargAge] : GAV[TargAge]));
                                }
                            }
                            else
                            {
                                Sign = 1;
                            }
                        }
                        else
                        {
                            if (ILapse > TargAge)
                            {
                                if (TargType == 0)
                                {
                                    Sign = Math.Sign(TargAmount - (BOY ? _ISV[TargAge] : ISV[TargAge]));
                                }
                                else
                                {
                                    Sign = Math.Sign(TargAmount - (BOY ? _IAV[TargAge] : IAV[TargAge]));
                                }
                            }
                            else
                            {
                                Sign = 1;
                            }
                        }
                        if (Sign == 0)
                        {
                            break;
                        }
                        // A larger withdrawal lowers the value, so the direction is reversed when
                        // solving for withdrawals.
                        if (FindType == 2)
                        {
                            Sign *= -1;
                        }
                        // If the very first trial at zero already exceeds the target, no positive
                        // amount can help and the search stops at zero.
                        if (j == 0 && Sign == -1)
                        {
                            break;
                        }
                        // Halves the step and moves the trial amount up or down; on the first pass
                        // it jumps to 5368709.12.
                        Unit *= 0.5m;
                        Result += Unit * Sign;
                    }
                    // Reports the amount used in the last projection run, rounded to cents.
                    switch (FindType)
                    {
                        case 0:
                            DataOut["Premium"] = Math.Round(Premium, 2);
                            break;
                        case 1:
                            for (f = AgeStart; f < AgeStop; f++)
                            {
                                DataOut["MP", f] = Math.Round(MP[f], 2);
                            }
                            break;
                        case 2:
                            for (f = AgeStart; f < AgeStop; f++)
                            {
                                DataOut["MW", f] = Math.Round(MW[f], 2);
                            }
                            break;
                    }
                    break;
                case "VALUES":
                    // Order matters here as in FIND: the illustrated arrays must exist before the
                    // guaranteed pass reads them.
                    DoIllustrated();
                    DoGuaranteed();

                    DataOut["GLapse"] = GLapse;
                    DataOut["ILapse"] = ILapse;

                    for (f = AgeStart; f < AgeStop; f++)
                    {
                        DataOut["AP", f] = Math.Round(AP[f], 2);
                        DataOut["_AP", f] = Math.Round(_AP[f], 2);
                        DataOut["TP", f] = Math.Round(TP[f], 2);
                        DataOut["_TP", f] = Math.Round(_TP[f], 2);

                        DataOut["GW", f] = Math.Round(GW[f], 2);
                        DataOut["_GW", f] = Math.Round(_GW[f], 2);
                        // Rates are written unrounded while money values are rounded to cents.
                        DataOut["GR", f] = GR[f];
                        DataOut["_GR", f] = _GR[f];
                        DataOut["GI", f] = Math.Round(GI[f], 2);
                        DataOut["_GI", f] = Math.Round(_GI[f], 2);
                        DataOut["GAV", f] = Math.Round(GAV[f], 2);
                        DataOut["_GAV", f] = Math.Round(_GAV[f], 2);
                        DataOut["GSV", f] = Math.Round(GSV[f], 2);
                        DataOut["_GSV", f] = Math.Round(_GSV[f], 2);
                        DataOut["GDB", f] = Math.Round(GDB[f], 2);
                        DataOut["_GDB", f] = Math.Round(_GDB[f], 2);

                        DataOut["IW", f] = Math.Round(IW[f], 2);
                        DataOut["_IW", f] = Math.Round(_IW[f], 2);
                        DataOut["IR", f] = IR[f];
                        DataOut["_IR", f] = _IR[f];
                        DataOut["II", f] = Math.Round(II[f], 2);
                        DataOut["_II", f] = Math.Round(_II[f], 2);
                        DataOut["IAV", f] = Math.Round(IAV[f], 2);
                        DataOut["_IAV", f] = Math.Round(_IAV[f], 2);
                        DataOut["ISV", f] = Math.Round(ISV[f], 2);
                        DataOut["_ISV", f] = Math.Round(_ISV[f], 2);
                        DataOut["IDB", f] = Math.Round(IDB[f], 2);
                        DataOut["_IDB", f] = Math.Round(_IDB[f], 2);
                    }

                    // Builds the chart series list: TotalIncome when an illustrated withdrawal
                    // occurs before the illustrated lapse, then TotalPaid and AccountValue when
                    // more than five years run up to the break age.
                    string ss = "\t";
                    int GraphList_AgeStop = ILapse;
                    int GraphList_AgeBreak = GraphList_AgeStop;
                    for (f = AgeStart; f < GraphList_AgeStop; f++)
                    {
                        if (IW[f] > 0)
                        {
                            GraphList_AgeBreak = f;
                            ss += "TotalIncome\t";
                            break;
                        }
                    }
                    // With issue age 60 and the first withdrawal at 62, 62 - 60 + 1 = 3 is not
                    // above 5, so only TotalIncome is listed; with no withdrawal the break age is
                    // ILapse.
                    if (GraphList_AgeBreak - AgeStart + 1 > 5)
                    {
                        ss += "TotalPaid\t";
                        ss += "AccountValue\t";
                    }
                    // The list starts and ends with tabs, so trimming before replacing gives a
                    // clean comma list such as "TotalIncome,TotalPaid,AccountValue".
                    DataOut["GraphList"] = ss.Trim().Replace("\t", ",");
                    DataOut["GraphAgeBreak"] = GraphList_AgeBreak;
                    DataOut["GraphAgeExpire"] = GraphList_AgeStop;

                    // The annuitization calculator name comes from the profile and can be replaced
                    // per state.
                    string ObjCalc = Profile.GetString("Annuitize().ObjCalc");
                    if (Profile.Exists("Annuitize().StateText(ObjCalc).Root") && Profile.GetData("Annuitize().StateText(ObjCalc)." + StateCode) != null)
                    {
                        ObjCalc = Profile.GetString("Annuitize().StateText(ObjCalc)." + StateCode);
                    }
                    DoExampleAnn(DataPerson, DataOut, ObjCalc);

                    DataOut["IncomeMode"] = IncomeMode;
                    if (IncomeMode == 2)
                    {
                        Packet DataInAnn = new Packet();
                        Packet DataOutAnn = new Packet();

                        // The annuitization age defaults to AgeStop, or to 65 or else 95 when that
                        // age lies strictly inside the projection; a supplied age must be within
                        // AgeStart to AgeStop inclusive.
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

                        DataInAnn["Debug"] = false;
                        DataInAnn["Version"] = VNum;
                        DataInAnn["DateOfProposal"] = DateOfProposal;
                        DataInAnn["PropStateCode"] = StateCode;
                        DataInAnn["PropStateName"] = StateName;
                        DataInAnn["Type"] = Type;

                        // Payout mode defaults to 3, the monthly index on the same 0 to 3 scale.
                        int ModePay = 3;
                        if (DataIn.TestValue("ModePay"))
                        {
                            ModePay = DataIn.GetInt32("ModePay");
                        }
                        DataInAnn["ModePay"] = ModePay;

                        if (DataIn.TestArray("AnnOption"))
                        {
                            int m = DataIn.SizeArray("AnnOption");
                            for (f = 0; f < m; f++)
                            {
                                DataInAnn["AnnOption", f] = DataIn["AnnOption", f];
                            }
                        }

                        if (DataIn.TestValue("AnnPeriod"))
                        {
                            DataInAnn["AnnPeriod"] = DataIn["AnnPeriod"];
                        }

                        // joint stuff...
                        if (DataIn.TestValue("JointName"))
                        {
                            DataInAnn["JointName"] = DataIn["JointName"];
                            if (DataIn.TestValue("JointDOB"))
                            {
                                DataInAnn["JointDOB"] = DataIn["JointDOB"];
                            }
                            DataInAnn["JointAge"] = DataIn["JointAge"];
                            DataInAnn["JointSex"] = DataIn["JointSex"];
                            DataInAnn["JointIsSpouse"] = DataIn["JointIsSpouse"];
                            DataInAnn["JointAnnAge"] = DataIn["JointAnnAge"];
                        }

                        DataInAnn["ClientAnnAge"] = ClientAnnAge;
                        DataInAnn["TaxMode"] = 2;

                        // Annuitizing at issue uses the premium itself; later ages use the
                        // guaranteed account value at the end of the year before the annuitization
                        // age.
                        if (ClientAnnAge == AgeStart)
                        {
                            DataInAnn["AnnPremium"] = Premium;
                            DataInAnn["AnnCost"] = DataInAnn["AnnPremium"];
                        }
                        else
                        {
                            DataInAnn["AnnPremium"] = Math.Round(GAV[ClientAnnAge - 1], 2);
                            DataInAnn["AnnCost"] = DataInAnn["AnnPremium"];
                        }
                        // Each call reuses DataOutAnn, so the copies below must be taken before
                        // the next call overwrites it.
                        BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataInAnn, DataOutAnn, "Values");
                        DataOut["GAnnGross"] = DataOutAnn["AnnGross"];
                        DataOut["GAnnTaxRate"] = DataOutAnn["AnnTaxRate"];
                        DataOut["GAnnTaxAmount"] = DataOutAnn["AnnTaxAmount"];
                        DataOut["GAnnNet"] = DataOutAnn["AnnNet"];
                        if (DataOutAnn.TestArray("AnnPayout"))
                        {
                            int count = DataOutAnn.SizeArray("AnnPayout");
                            for (f = 0; f < count; f++)
                            {
                                DataOut["GAnnFactor", f] = DataOutAnn["AnnFactor", f];
                                DataOut["GAnnFactor2", f] = DataOutAnn["AnnFactor2", f];
                                DataOut["GAnnPayout", f] = DataOutAnn["AnnPayout", f];
                                DataOut["GAnnPayout2", f] = DataOutAnn["AnnPayout2", f];
                            }
                        }

                        // The second call repeats the first on the illustrated account value, and
                        // its results go to the I-prefixed outputs.
                        if (ClientAnnAge == AgeStart)
                        {
                            DataInAnn["AnnPremium"] = Premium;
                            DataInAnn["AnnCost"] = DataInAnn["AnnPremium"];
                        }
                        else
                        {
                            DataInAnn["AnnPremium"] = Math.Round(IAV[ClientAnnAge - 1], 2);
                            DataInAnn["AnnCost"] = DataInAnn["AnnPremium"];
                        }
                        BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataInAnn, DataOutAnn, "Values");
                        DataOut["IAnnGross"] = DataOutAnn["AnnGross"];
                        DataOut["IAnnTaxRate"] = DataOutAnn["AnnTaxRate"];
                        DataOut["IAnnTaxAmount"] = DataOutAnn["AnnTaxAmount"];
                        DataOut["IAnnNet"] = DataOutAnn["AnnNet"];
                        if (DataOutAnn.TestArray("AnnPayout"))
                        {
                            int count = DataOutAnn.SizeArray("AnnPayout");
                            for (f = 0; f < count; f++)
                            {
                                DataOut["IAnnFactor", f] = DataOutAnn["AnnFactor", f];
                                DataOut["IAnnFactor2", f] = DataOutAnn["AnnFactor2", f];
                                DataOut["IAnnPayout", f] = DataOutAnn["AnnPayout", f];
                                DataOut["IAnnPayout2", f] = DataOutAnn["AnnPayout2", f];
                            }
                        }

                        if (DataOutAnn.TestValue("OptionDMonths"))
                        {
                            DataOut["OptionDMonths"] = DataOutAnn["OptionDMonths"];
                        }
                    }

                    break;
                default:
                    throw new Exception("Unknown action \"" + Action + "\"");
            }
        }
        /// <summary>
        /// Sets the premium tax percents for the states listed, some only for nonqualified
        /// contracts (Type 0); every other state keeps both at zero as DoCalc reset them.
        /// </summary>
        private void SetStateTax()
        {
            switch (StateCode)
            {
                case "CA":
                    if (Type == 0)
                    {
                        TaxOut = 2.00m;
                    }
                    else
                    {
                        TaxOut = 0.50m;
                    }
                    break;
                case "NV":
                    if (Type == 0)
                    {
                        TaxOut = 3.50m;
                    }
                    break;
                case "PR":
                    TaxIn = 1.00m;
                    break;
                case "SD":
                    if (Type == 0)
                    {
                        TaxIn = 1.25m;
                    }
                    break;
                case "VI":
                    TaxIn = 5.00m;
                    break;
                case "WV":
                    TaxOut = 1.00m;
                    break;
                case "WY":
                    if (Type == 0)
                    {
                        TaxIn = 1.00m;
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Projects the guaranteed basis: clears the G arrays, starts the account from the single
        /// premium and calls CalcThisYear for each age until AgeStop or until the account value
        /// reaches zero.
        /// </summary>
        private void DoGuaranteed()
        {
            int f;
            for (f = 0; f < 100; f++)
            {
                GW[f] = 0;
                _GW[f] = 0;
                GR[f] = 0;
                _GR[f] = 0;
                GI[f] = 0;
                _GI[f] = 0;
                GAV[f] = 0;
                _GAV[f] = 0;
                GSV[f] = 0;
                _GSV[f] = 0;
                GDB[f] = 0;
                _GDB[f] = 0;
            }
            // No single premium and no first-year flexible premium means nothing to project, and
            // the contract counts as lapsed at issue.
            if (Premium == 0 && MP[AgeStart] == 0)
            {
                GLapse = AgeStart;
                return;
            }

            decimal ER_Total = 0;
            CalcObj Calc = new CalcObj();

            for (f = AgeStart; f < AgeStop; f++)
            {
                int i = f - AgeStart + 1;
                // j is the policy year within the current guarantee cycle; with Period 5, policy
                // years 1 and 6 both give j = 1.
                int j = (f - AgeStart) % Period + 1;
                if (j == 1)
                {
                    ER_Total = 0;
                }
                // The guaranteed basis gets no premium bonus, so the net factor only removes
                // TaxIn: a 1 percent tax gives 0.99, and a 100000 premium starts the account at
                // 99000.
                decimal r = 0;
                GR[f] = GRate;
                // The rate bonus enters the guaranteed rate only for product AFC10.
                if (ProdIndex == "AFC10" && i <= RateBonusYears)
                {
                    GR[f] += RateBonusRate;
                }

                decimal net = 1 + (r - TaxIn) * 0.01m;
                if (f == AgeStart)
                {
                    // The single premium is placed in the account before the first year runs,
                    // which is why CalcThisYear only counts it in the premium totals.
                    Calc.AV = Premium * net;
                }
                CalcThisYear("Guaranteed", i, f, Calc, GR[f], SC[f], net);

                GW[f] = Calc.AW;
                _GW[f] = Calc._AW;
                GI[f] = Calc.AI;
                _GI[f] = Calc._AI;
                GAV[f] = Math.Max(0, Calc.AV);
                _GAV[f] = Math.Max(0, Calc._AV);
                GSC[f] = Calc.SC;
                _GSC[f] = Calc._SC;
                GSV[f] = Calc.SV;
                _GSV[f] = Calc._SV;
                GDB[f] = Calc.DB;
                _GDB[f] = Calc._DB;

                if (Escalate)
                {
                    if (i <= Period)
                    {
                        ER_Total += ER[j - 1];
                    }
                }

                // On lapse f is advanced past the lapsed year before leaving, so GLapse names the
                // first age with no value.
                if (Calc.AV <= 0)
                {
                    f++;
                    break;
                }
            }
            GLapse = f;
        }
        /// <summary>
        /// Projects the illustrated basis like DoGuaranteed, but with the illustrated rate plus
        /// rate bonus and escalation, and with the premium bonus in the net factor.
        /// </summary>
        private void DoIllustrated()
        {
            int f;
            for (f = 0; f < 100; f++)
            {
                AP[f] = 0;
                _AP[f] = 0;
                TP[f] = 0;
                _TP[f] = 0;
                IW[f] = 0;
                _IW[f] = 0;
                IR[f] = 0;
                _IR[f] = 0;
                II[f] = 0;
                _II[f] = 0;
                IAV[f] = 0;
                _IAV[f] = 0;
                ISC[f] = 0;
                _ISC[f] = 0;
                ISV[f] = 0;
                _ISV[f] = 0;
            }
            if (Premium == 0 && MP[AgeStart] == 0)
            {
                ILapse = AgeStart;
                return;
            }

            decimal ER_Total = 0;
            CalcObj Calc = new CalcObj();

            for (f = AgeStart; f < AgeStop; f++)
            {
                int i = f - AgeStart + 1;
                int j = (f - AgeStart) % Period + 1;
                if (j == 1)
                {
                    ER_Total = 0;
                }
                // Escalation raises the rate by the sum of the earlier yearly additions in the
                // current cycle: with Period 3 and additions 0.1, 0.2, 0.3 the first three years
                // get +0, +0.1 and +0.3, and year 4 restarts at zero with no further additions
                // once past Period.
                IR[f] = IRate;
                if (i <= RateBonusYears)
                {
                    IR[f] += RateBonusRate;
                }
                IR[f] += ER_Total;

                decimal PremBonusRate_Adj = 0;
                if (i <= PremBonusYears)
                {
                    PremBonusRate_Adj = PremBonusRate;
                }
                // The premium bonus lifts the net factor during the bonus years: a 5 percent bonus
                // and no tax gives 1.05, so a 100000 premium starts the account at 105000; the
                // same factor applies to flexible premiums in those years.
                decimal net = 1 + (PremBonusRate_Adj - TaxIn) * 0.01m;
                if (f == AgeStart)
                {
                    Calc.AV = Premium * net;
                }
                CalcThisYear("Illustrated", i, f, Calc, IR[f], SC[f], net);

                AP[f] = Calc.AP;
                _AP[f] = Calc._AP;
                TP[f] = Calc.TP;
                _TP[f] = Calc._TP;
                IW[f] = Calc.AW;
                _IW[f] = Calc._AW;
                II[f] = Calc.AI;
                _II[f] = Calc._AI;
                IAV[f] = Math.Max(0, Calc.AV);
                _IAV[f] = Math.Max(0, Calc._AV);
                ISC[f] = Calc.SC;
                _ISC[f] = Calc._SC;
                ISV[f] = Calc.SV;
                _ISV[f] = Calc._SV;
                IDB[f] = Calc.DB;
                _IDB[f] = Calc._DB;

                if (Escalate)
                {
                    if (i <= Period)
                    {
                        ER_Total += ER[j - 1];
                    }
                }

                if (Calc.AV <= 0)
                {
                    f++;
                    break;
                }
            }
            ILapse = f;

            // After a lapse, total premiums paid are carried forward to AgeStop so the output
            // shows a flat total rather than zeros.
            for (; f < AgeStop; f++)
            {
                TP[f] = TP[f - 1];
                _TP[f] = _TP[f - 1];
            }
        }
        /// <summary>
        /// Runs one policy year y at age j for the basis named in v: snapshots the prior year end,
        /// computes the beginning-of-year free amount, charge, surrender value and death benefit,
        /// then walks twelve months of premiums, interest and withdrawals, and finally sets the
        /// year-end values. The calc object carries running totals between calls, so years must be
        /// run in order on one object.
        /// </summary>
        private void CalcThisYear(string v, int y, int j, CalcObj calc, decimal r_int, decimal r_surr, decimal net)
        {
            // Turns the annual percent into an equal monthly compounding rate: 3 percent gives
            // 1.03^(1/12) - 1, about 0.002466 a month; the work is done in double and cast back.
            decimal c_int = (decimal)Math.Pow((double)(1 + r_int * 0.01m), 1 / 12.0) - 1;

            decimal[] ModalPrem = ModalTransStart(ModePrem, MP[j]);
            decimal[] ModalWith = ModalTransEnd(ModeWith, MW[j]);
            decimal IntCredit = 0;
            bool RMDFlag = false;

            calc.AP = 0;
            calc.AW = 0;
            calc.AI = 0;
            calc.AF = 0;
            // Copies last year's end values into the underscore fields before the monthly loop
            // changes AV, so the beginning-of-year figures below use the opening balance.
            calc.BOY();
            if (RMDFlag)
            {
                // should have no free balance, as all earnings (at least) are taken
                calc._AF = 0;
            }
            else
            {
                // Before FreeYear the free amount is the prior year's interest, except for IV10,
                // where the free amount from the year before is kept.
                if (y < FreeYear)
                {
                    if (ProdIndex != "IV10")
                    {
                        calc._AF = calc._AI;
                    }
                }
                else
                {
                    switch (FreeMode)
                    {
                        case 1:
                            calc._AF = calc._AV * FreeRate * 0.01m;
                            break;
                        case 2:
                            calc._AF = calc._AP * FreeRate * 0.01m;
                            break;
                        case 3:
                            calc._AF = calc._AI * FreeRate * 0.01m;
                            break;
                    }
                }
            }
            // Non-cumulative mode resets the available free amount each year; cumulative mode adds
            // to what is left over.
            if (FreeTotal == 0)
            {
                calc._TF = calc._AF;
            }
            else
            {
                calc._TF += calc._AF;
            }

            calc._SC = 0;
            switch (SurrMode)
            {
                case 0:
                    calc._SC = r_surr * 0.01m * calc._AV;
                    break;
                case 1:
                    calc._SC = r_surr * 0.01m * Math.Max(0, calc._AV - calc._TF);
                    break;
            }
            calc._SV = Math.Max(0, calc._AV - calc._SC);
            // For AP5 and AP7 the guaranteed surrender value is the larger of net premiums and the
            // illustrated surrender value at this age, but never more than the account value.
            if (v == "Guaranteed")
            {
                switch (ProdIndex)
                {
                    case "AP5":
                    case "AP7":
                        calc._SV = Math.Min(calc._AV, Math.Max(calc._TP - calc._TW, _IAV[j] - _ISC[j]));
                        break;
                    default:
                        break;
                }
            }
            // Principal guarantee: the surrender value never falls below total premiums minus
            // total withdrawals.
            if (Principal == 1 && calc._SV < calc._TP - calc._TW)
            {
                calc._SV = calc._TP - calc._TW;
            }

            if (HasDBF)
            {
                calc._DB = calc._AV * DBF[j];
            }
            else
            {
                calc._DB = calc._AV;
            }

            // premium
            if (j == AgeStart)
            {
                calc.AP += Premium;
            }

            // transactions
            int k;
            for (k = 0; k < 12; k++)
            {
                // Each installment is credited at the net factor before that month's interest, so
                // it earns interest in the month it arrives.
                calc.AV += ModalPrem[k] * net;
                calc.AP += ModalPrem[k];

                IntCredit = calc.AV * c_int;
                calc.AV += IntCredit;
                calc.AI += IntCredit;

                switch (WithType)
                {
                    case "AMOUNT":
                        break;
                    // INTEREST pays out the interest credited so far this year less what was
                    // already withdrawn, so after 250 of interest with nothing withdrawn the
                    // payment is 250.
                    case "INTEREST":
                        if (ModalWith[k] != 0)
                        {
                            ModalWith[k] = calc.AI - calc.AW;
                        }
                        break;
                    // FREE pays interest in the first year; later, in FreeMode 1, it pays the
                    // opening account value times the free rate divided by the installments per
                    // year, such as 100000 at 10 percent quarterly giving 2500.
                    case "FREE":
                        if (ModalWith[k] != 0)
                        {
                            if (y == 1)
                            {
                                ModalWith[k] = calc.AI - calc.AW;
                            }
                            else
                            {
                                switch (FreeMode)
                                {
                                    case 1:
                                        ModalWith[k] = calc._AV * FreeRate * 0.01m / Frequency[ModeWith];
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        break;
                    // RMD divides the opening account value by the age's factor and by the
                    // installments per year; a zero factor means no withdrawal.
                    case "RMD":
                        if (ModalWith[k] != 0)
                        {
                            if (RMD[j] == 0)
                            {
                                ModalWith[k] = 0;
                            }
                            else
                            {
                                ModalWith[k] = calc._AV / RMD[j] / Frequency[ModeWith];
                            }
                        }
                        break;
                    default:
                        ModalWith[k] = 0;
                        break;
                }
                // A withdrawal that would leave less than MinBalance takes the whole account value
                // instead, which ends the contract at the next check.
                if (ModalWith[k] > 0)
                {
                    if (ModalWith[k] > calc.AV - MinBalance)
                    {
                        ModalWith[k] = calc.AV;
                    }
                    calc.AV -= ModalWith[k];
                    calc.AW += ModalWith[k];
                }
                // Once the account is empty no further months are run; advancing k has no effect
                // after the break.
                if (calc.AV <= 0)
                {
                    k++;
                    break;
                }
            }
            // Year totals are added into the running totals only after all months, so TP, TW and
            // TI are end-of-year figures.
            calc.TP += calc.AP;
            calc.TW += calc.AW;
            calc.TI += calc.AI;

            // An emptied account has no charge, surrender value or death benefit for the year.
            if (calc.AV <= 0)
            {
                calc.SC = 0;
                calc.SV = 0;
                calc.DB = 0;
            }
            else
            {
                // income and floor charge
                if (RMDFlag)
                {
                    calc.AF = 0;
                }
                else
                {
                    // The year-end free amount follows the same rules as the beginning-of-year
                    // one, but FreeMode 2 and 3 use this year's premium and interest, and FreeMode
                    // 1 still uses the opening account value.
                    if (y < FreeYear)   // not with IV10
                    {
                        if (ProdIndex != "IV10")
                        {
                            calc.AF = calc.AI;
                        }
                    }
                    else
                    {
                        switch (FreeMode)
                        {
                            case 1:
                                calc.AF = calc._AV * FreeRate * 0.01m;
                                break;
                            case 2:
                                calc.AF = calc.AP * FreeRate * 0.01m;
                                break;
                            case 3:
                                calc.AF = calc.AI * FreeRate * 0.01m;
                                break;
                        }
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
                // Withdrawals above the available free amount cost an extra charge on the excess,
                // grossed up by the surrender rate: an excess of 10000 at 7 percent costs 10000
                // times (1/0.93 - 1), about 752.69; the surrender rate must be below 100.
                if (calc.AW > calc.TF)
                {
                    IntCredit = (calc.AW - calc.TF) * (1 / (1 - r_surr * 0.01m) - 1);
                    calc.AV = Math.Max(0, calc.AV - IntCredit);
                    // Any excess withdrawal uses up the whole free amount; otherwise the free
                    // amount is reduced by what was taken.
                    calc.TF = 0;
                }
                else
                {
                    calc.TF -= calc.AW;
                }

                // surrender charge and value
                calc.SC = 0;
                switch (SurrMode)
                {
                    case 0:
                        calc.SC = r_surr * 0.01m * calc.AV;
                        break;
                    case 1:
                        calc.SC = r_surr * 0.01m * Math.Max(0, calc.AV - calc.TF);
                        break;
                }
                calc.SV = Math.Max(0, calc.AV - calc.SC);
                if (v == "Guaranteed")
                {
                    switch (ProdIndex)
                    {
                        case "AP5":
                        case "AP7":
                            // Same AP5 and AP7 rule as at the start of the year, now reading the
                            // illustrated end-of-year arrays, which DoIllustrated must already
                            // have filled for this age.
                            calc.SV = Math.Min(calc.AV, Math.Max(calc.TP - calc.TW, IAV[j] - ISC[j]));
                            break;
                        default:
                            break;
                    }
                }
                if (Principal == 1 && calc.SV < calc.TP - calc.TW)
                {
                    calc.SV = calc.TP - calc.TW;
                }

                if (HasDBF)
                {
                    calc.DB = calc.AV * DBF[j];
                }
                else
                {
                    calc.DB = calc.AV;
                }
            }

            // The underscore premium and withdrawal fields end up holding this year's amounts, so
            // _AP and _AW in the output equal AP and AW.
            calc._AP = calc.AP;
            calc._AW = calc.AW;
        }
        /// <summary>
        /// Spreads a per-installment amount over twelve months, paying at the start of each period:
        /// month 0 for annual, 0 and 6 for semiannual, 0, 3, 6 and 9 for quarterly, every month for
        /// monthly; a mode outside 0 to 3 acts as annual.
        /// </summary>
        private decimal[] ModalTransStart(int mode, decimal amount)
        {
            decimal[] ModalTrans = new decimal[12];
            switch (mode)
            {
                case 3:
                    ModalTrans[0] = amount;
                    ModalTrans[1] = amount;
                    ModalTrans[2] = amount;
                    ModalTrans[3] = amount;
                    ModalTrans[4] = amount;
                    ModalTrans[5] = amount;
                    ModalTrans[6] = amount;
                    ModalTrans[7] = amount;
                    ModalTrans[8] = amount;
                    ModalTrans[9] = amount;
                    ModalTrans[10] = amount;
                    ModalTrans[11] = amount;
                    break;
                case 2:
                    ModalTrans[0] = amount;
                    ModalTrans[3] = amount;
                    ModalTrans[6] = amount;
                    ModalTrans[9] = amount;
                    break;
                case 1:
                    ModalTrans[0] = amount;
                    ModalTrans[6] = amount;
                    break;
                default:
                    ModalTrans[0] = amount;
                    break;
            }
            return ModalTrans;
        }
        /// <summary>
        /// Same spreading as ModalTransStart but paid at the end of each period: month 11 for
        /// annual, 5 and 11 for semiannual, 2, 5, 8 and 11 for quarterly, every month for monthly.
        /// </summary>
        private decimal[] ModalTransEnd(int mode, decimal amount)
        {
            decimal[] ModalTrans = new decimal[12];
            switch (mode)
            {
                case 3:
                    ModalTrans[0] = amount;
                    ModalTrans[1] = amount;
                    ModalTrans[2] = amount;
                    ModalTrans[3] = amount;
                    ModalTrans[4] = amount;
                    ModalTrans[5] = amount;
                    ModalTrans[6] = amount;
                    ModalTrans[7] = amount;
                    ModalTrans[8] = amount;
                    ModalTrans[9] = amount;
                    ModalTrans[10] = amount;
                    ModalTrans[11] = amount;
                    break;
                case 2:
                    ModalTrans[2] = amount;
                    ModalTrans[5] = amount;
                    ModalTrans[8] = amount;
                    ModalTrans[11] = amount;
                    break;
                case 1:
                    ModalTrans[5] = amount;
                    ModalTrans[11] = amount;
                    break;
                default:
                    ModalTrans[11] = amount;
                    break;
            }
            return ModalTrans;
        }
        /// <summary>
        /// Runs the annuitization calculator six times, two for each of three example ages, with a
        /// fixed LifeWith10 option and monthly payout, and copies the first payout line of each
        /// call into the XAnn outputs; the premium used is the total paid at the issue age, rounded
        /// to cents.
        /// </summary>
        private void DoExampleAnn(Packet DataPerson, Packet DataOut, string ObjCalc)
        {
            Packet DataInAnn = new Packet();
            Packet DataOutAnn = new Packet();

            DataInAnn["Debug"] = false;
            DataInAnn["Version"] = VNum;
            DataInAnn["DateOfProposal"] = DateOfProposal;
            DataInAnn["PropStateCode"] = StateCode;
            DataInAnn["PropStateName"] = StateName;
            DataInAnn["Type"] = Type;
            DataInAnn["ModePay"] = 3;

            DataInAnn["AnnOption", 0] = "LifeWith10";
            DataInAnn["TaxMode"] = 2;

            // The first example age is the issue age, or 10 if that were lower.
            int f = Math.Max(10, AgeStart);   // life with 10-year certain
            DataInAnn["ClientAnnAge"] = f;
            DataOut["XAnn1Age"] = f;
            DataInAnn["AnnPremium"] = Math.Round(TP[AgeStart], 2);
            DataInAnn["AnnCost"] = DataInAnn["AnnPremium"];
            BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataInAnn, DataOutAnn, "Values");
            DataOut["XAnn1GFactor"] = DataOutAnn["AnnFactor", 0];
            DataOut["XAnn1GFactor2"] = DataOutAnn["AnnFactor2", 0];
            DataOut["XAnn1GPayout"] = DataOutAnn["AnnPayout", 0];
            DataOut["XAnn1GPayout2"] = DataOutAnn["AnnPayout2", 0];
            DataInAnn["AnnPremium"] = Math.Round(TP[AgeStart], 2);
            DataInAnn["AnnCost"] = DataInAnn["AnnPremium"];
            BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataInAnn, DataOutAnn, "Values");
            DataOut["XAnn1IFactor"] = DataOutAnn["AnnFactor", 0];
            DataOut["XAnn1IFactor2"] = DataOutAnn["AnnFactor2", 0];
            DataOut["XAnn1IPayout"] = DataOutAnn["AnnPayout", 0];
            DataOut["XAnn1IPayout2"] = DataOutAnn["AnnPayout2", 0];

            // The second example age is 10 years after issue but at least 70, capped at 90 for
            // qualified and 95 for nonqualified contracts: issue age 55 gives 70, 65 gives 75 and
            // 88 gives 95 for a nonqualified contract.
            f = Math.Min(Math.Max(70, AgeStart + 10), Type == 1 ? 90 : 95);   // age-based ideal age
            DataInAnn["ClientAnnAge"] = f;
            DataOut["XAnn2Age"] = f;
            DataInAnn["AnnPremium"] = Math.Round(TP[AgeStart], 2);
            DataInAnn["AnnCost"] = DataInAnn["AnnPremium"];
            BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataInAnn, DataOutAnn, "Values");
            DataOut["XAnn2GFactor"] = DataOutAnn["AnnFactor", 0];
            DataOut["XAnn2GFactor2"] = DataOutAnn["AnnFactor2", 0];
            DataOut["XAnn2GPayout"] = DataOutAnn["AnnPayout", 0];
            DataOut["XAnn2GPayout2"] = DataOutAnn["AnnPayout2", 0];
            DataInAnn["AnnPremium"] = Math.Round(TP[AgeStart], 2);
            DataInAnn["AnnCost"] = DataInAnn["AnnPremium"];
            BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataInAnn, DataOutAnn, "Values");
            DataOut["XAnn2IFactor"] = DataOutAnn["AnnFactor", 0];
            DataOut["XAnn2IFactor2"] = DataOutAnn["AnnFactor2", 0];
            DataOut["XAnn2IPayout"] = DataOutAnn["AnnPayout", 0];
            DataOut["XAnn2IPayout2"] = DataOutAnn["AnnPayout2", 0];

            f = Type == 1 ? 90 : 95;   // fixed age...
            DataInAnn["ClientAnnAge"] = f;
            DataOut["XAnn3Age"] = f;
            DataInAnn["AnnPremium"] = Math.Round(TP[AgeStart], 2);
            DataInAnn["AnnCost"] = DataInAnn["AnnPremium"];
            BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataInAnn, DataOutAnn, "Values");
            DataOut["XAnn3GFactor"] = DataOutAnn["AnnFactor", 0];
            DataOut["XAnn3GFactor2"] = DataOutAnn["AnnFactor2", 0];
            DataOut["XAnn3GPayout"] = DataOutAnn["AnnPayout", 0];
            DataOut["XAnn3GPayout2"] = DataOutAnn["AnnPayout2", 0];
            DataInAnn["AnnPremium"] = Math.Round(TP[AgeStart], 2);
            DataInAnn["AnnCost"] = DataInAnn["AnnPremium"];
            BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataInAnn, DataOutAnn, "Values");
            DataOut["XAnn3IFactor"] = DataOutAnn["AnnFactor", 0];
            DataOut["XAnn3IFactor2"] = DataOutAnn["AnnFactor2", 0];
            DataOut["XAnn3IPayout"] = DataOutAnn["AnnPayout", 0];
            DataOut["XAnn3IPayout2"] = DataOutAnn["AnnPayout2", 0];

            // The reported tax rate comes from the last call, the third age on the illustrated
            // side.
            DataOut["XAnnTaxRate"] = DataOutAnn["AnnTaxRate"];
            DataOut["XAnnPayMode"] = DataInAnn["ModePay"];
        }

        #region inner class
        /// <summary>
        /// Working state for one projection run: unprefixed fields hold the current or end-of-year
        /// figures and underscore fields the beginning-of-year snapshot taken by BOY. AV is the
        /// running balance, the T fields running totals over all years, and the A fields this
        /// year's premium, withdrawal, interest and free amounts.
        /// </summary>
        private class CalcObj
        {
            public decimal AV;
            public decimal _AV;

            public decimal SC;
            public decimal _SC;
            public decimal SV;
            public decimal _SV;

            public decimal DB;
            public decimal _DB;

            public decimal TP;
            public decimal _TP;
            public decimal TW;
            public decimal _TW;
            public decimal TI;
            public decimal _TI;
            public decimal TF;
            public decimal _TF;

            public decimal AP;
            public decimal _AP;
            public decimal AW;
            public decimal _AW;
            public decimal AI;
            public decimal _AI;
            public decimal AF;
            public decimal _AF;
            //---
            public CalcObj()
            {
                AV = 0;
                _AV = 0;

                SC = 0;
                _SC = 0;
                SV = 0;
                _SV = 0;

                DB = 0;
                _DB = 0;

                TP = 0;
                _TP = 0;
                TW = 0;
                _TW = 0;
                TI = 0;
                _TI = 0;
                TF = 0;
                _TF = 0;

                AP = 0;
                _AP = 0;
                AW = 0;
                _AW = 0;
                AI = 0;
                _AI = 0;
                AF = 0;
                _AF = 0;
            }
            /// <summary>
            /// Copies every current value into its underscore partner; CalcThisYear calls it once
            /// at the start of each year before anything changes, so the snapshot reflects the
            /// previous year's end.
            /// </summary>
            public void BOY()
            {
                _AV = AV;

                _SC = SC;
                _SV = SV;

                _DB = DB;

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
        #endregion
    }
}
