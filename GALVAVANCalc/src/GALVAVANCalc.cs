/*
 * Checks an illustration request against a product profile, then either reports the product's
 * limits, solves for one premium or withdrawal amount, or projects values for each age. DoCalc
 * reads the profile and input packets into instance fields: ages, premium and withdrawal arrays,
 * rates, surrender and vesting schedules, and premium tax. It writes the shared outputs and then
 * branches on Action. DoIllustrated and DoGuaranteed rebuild their per-age arrays from those
 * fields, calling CalcThisYear once per year. DoGuaranteed must run DoIllustrated first, because
 * the guaranteed step reads IWA. Inside each year every premium deposit is a PremiumItem whose
 * balance earns monthly interest, and surrender charges come from SC by that item's own year
 * count.
 */
namespace GALVAVANCalc
{
    using System;
    using System.Collections;
    using Library;

    /// <summary>
    /// All inputs and results live in instance fields that every DoCalc call overwrites, so the
    /// helper methods read whatever the latest DoCalc call loaded.
    /// </summary>
    public class GALVAVANCalc : ProdCalc
    {
        /// <summary>
        /// Fills the inherited VNum, Comment and RPath from AssemblyInfo. RPath later prefixes the
        /// debug file path and is passed to every BaseCalcLoad.Invoke call.
        /// </summary>
        public GALVAVANCalc()
        {
            AssemblyInfo theInfo = new AssemblyInfo();
            VNum = theInfo.Version.ToString();
            Comment = theInfo.Description;
            RPath = theInfo.RPath;

            // This assignment replaces the AssemblyInfo version, so DataOut["Version"] and the
            // packets sent to the annuitization calculation carry "2".
            VNum = "2";
        }

        /// <summary>
        /// Action ignores case and surrounding spaces. GETINFO skips most availability and amount
        /// checks so the limits can still be reported. FIND solves for one input. VALUES returns
        /// the projections. Any other nonblank Action passes all validation and then throws at the
        /// final switch. Every rejection is an Exception whose message names the bad input.
        /// </summary>
        public override void DoCalc(ProdProfile Profile, Packet DataPerson, Packet DataIn, Packet DataOut, string Action)
        {
            if (Action.Trim().Length == 0)
            {
                throw (new Exception("\"Action\" not valid"));
            }

            int i, j, k;

            bool isGetInfo = false;

            if (Action.Trim().ToUpper() == "GETINFO")
            {
                isGetInfo = true;
            }

            // Maps the mode codes 0 to 3 to payments per year. CalcThisYear divides by
            // Frequency[ModeWith] and resets interest every 12 / Frequency months, so each entry
            // has to divide 12 evenly.
            Frequency[0] = 1;
            Frequency[1] = 2;
            Frequency[2] = 4;
            Frequency[3] = 12;

            // IndexType[Type] builds profile keys such as "Outlay(Qualified).PremSingleMin", so
            // Type must already be 0 or 1 when these keys are read. The check that enforces this
            // comes earlier, at the "Type" input.
            IndexType[0] = "NonQualified";
            IndexType[1] = "Qualified";

            IndexMode[0] = "Annually";
            IndexMode[1] = "Semiannually";
            IndexMode[2] = "Quarterly";
            IndexMode[3] = "Monthly";

            string path = string.Empty;

            // A debug file path is built only for VALUES with Debug set. In every other case the
            // Debug object is created with the empty path.
            if (DataIn.GetBoolean("Debug") == true)
            {
                switch (Action.Trim().ToUpper())
                {
                    case "VALUES":
                        path = RPath + @"Debug.txt";
                        DataOut["Debug"] = path;
                        break;
                }
            }

            TheDebug = new Debug(path);

            bool isHome = DataIn.GetBoolean("HomeOffice");
            // Without a "DateOfProposal" input the proposal is dated today. This date decides
            // whether the product is active and is passed on to the annuitization calculations.
            Today = DateTime.Today;
            DateOfProposal = Today;

            if (DataIn.TestValue("DateOfProposal") == true)
            {
                DateOfProposal = DataIn.GetDateTime("DateOfProposal");
            }

            ProdIndex = Profile.GetString("Index");

            // Any nonzero profile value sets BOY. FIND then compares the underscore-prefixed
            // arrays, which hold start-of-year values.
            BOY = (Profile.GetInt32("BOY") == 0 ? false : true);

            // The product is inactive when DateOn is missing or not a DateTime, when the proposal
            // date is before DateOn, or when DateOff is a DateTime and the proposal date is on or
            // after it.
            object DateOn = Profile.GetData("DateOn");
            object DateOff = Profile.GetData("DateOff");

            bool prodInactive = false;

            if (DateOn is DateTime && DateOfProposal >= (DateTime)DateOn)
            {
                if (DateOff is DateTime && DateOfProposal >= (DateTime)DateOff)
                {
                    prodInactive = true;
                }
            }
            else
            {
                prodInactive = true;
            }

            // An inactive product still answers GETINFO, so its limits can be shown.
            if (prodInactive == true && isGetInfo == false)
            {
                throw (new Exception("Product \"" + ProdIndex + "\" not active on " + DateOfProposal.ToString("d")));
            }

            // The state code is trimmed and upper-cased before it forms profile keys. A zero
            // "State()." entry marks the product unavailable there, which is fatal except for
            // GETINFO.
            StateCode = DataIn.GetString("PropStateCode").Trim().ToUpper();
            StateName = DataIn.GetString("PropStateName");
            bool stateAvail = true;

            if (Profile.GetInt32("State()." + StateCode) == 0)
            {
                stateAvail = false;

                if (isGetInfo == false)
                {
                    throw (new Exception("Product \"" + ProdIndex + "\" not available in state \"" + StateCode + "\""));
                }
            }

            // Prefix for state-specific profile overrides, used when the interest rates are chosen
            // further down.
            specific = "StateSpecific(" + StateCode + ").";

            // A date of birth takes precedence. Profile Age().Mode 1 selects age nearest birthday
            // and any other mode selects age last birthday. Without a date of birth, "ClientAge"
            // is used as given.
            if (DataPerson.TestValue("ClientDOB") == true)
            {
                DateTime ClientDOB = DataPerson.GetDateTime("ClientDOB");

                switch (Profile.GetInt32("Age().Mode"))
                {
                    case 1:
                        AgeStart = PersonAge.CalcAgeNearest(ClientDOB, DateOfProposal);
                        break;

                    default:
                        AgeStart = PersonAge.CalcAgeLast(ClientDOB, DateOfProposal);
                        break;
                }
            }
            else
            {
                AgeStart = DataPerson.GetInt32("ClientAge");
            }

            int issueMin = Profile.GetInt32("Age().IssueMin");
            int issueMax = Profile.GetInt32("Age().IssueMax");

            if (AgeStart < issueMin || AgeStart > issueMax)
            {
                if (isGetInfo == false)
                {
                    throw (new Exception("Product \"" + ProdIndex + "\" not available at age " + AgeStart.ToString()));
                }
            }

            // Projections cover ages AgeStart up to AgeStop - 1. Every per-age array holds 100
            // entries, so loops bounded by AgeStop need AgeStop of at most 100.
            AgeStop = Profile.GetInt32("Age().Expire");

            Sex = DataPerson.GetInt32("ClientSex");

            if (Sex < 0 || Sex > 1)
            {
                throw (new Exception("Invalid \"ClientSex\""));
            }

            Type = DataIn.GetInt32("Type");

            if (Type < 0 || Type > 1)
            {
                throw (new Exception("Invalid \"Type\""));
            }

            // Number of policy years in which premiums may be paid. For example, with Multiple 1
            // and AgeStart 60, any positive premium at age 61 is rejected.
            Multiple = Profile.GetInt32("MultiplePremium().Maximum");

            ModePrem = DataIn.GetInt32("ModePrem");

            if (ModePrem < 0 || ModePrem > 4)
            {
                throw (new Exception("Invalid \"ModePrem\""));
            }

            // Only annual premiums are accepted, so ModalTransStart always puts the whole year's
            // premium into month 0.
            if (ModePrem != 0)
            {
                throw (new Exception("\"ModePrem\" must be set to 0 (Annual)"));
            }

            MP.Initialize();

            decimal premSingleMin = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").PremSingleMin");
            decimal premSingleMax = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").PremSingleMax");

            // A zero maximum in the profile means no profile limit and becomes 100000000.
            if (premSingleMax == 0) premSingleMax = 100000000;

            // Issue ages over 75 cap the single premium at 750000 and ages over 80 cap it at
            // 500000. These caps replace the profile maximum even when the profile value is lower.
            if (AgeStart > 75)
            {
                premSingleMax = 750000;

                if (AgeStart > 80)
                {
                    premSingleMax = 500000;
                }
            }

            decimal premFlexMin = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").PremMultMin");
            decimal premFlexMax = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").PremMultMax");

            // Same zero-means-unlimited rule and the same age caps as for the single premium. The
            // total check below also uses this flex maximum.
            if (premFlexMax == 0) premFlexMax = 100000000;

            if (AgeStart > 75)
            {
                premFlexMax = 750000;

                if (AgeStart > 80)
                {
                    premFlexMax = 500000;
                }
            }

            decimal sumMP = 0;

            // Loads each year's premium, adding any "Premium" input to the first year. Years after
            // Multiple must be zero. A positive first-year premium is checked against the single
            // limits and later positive premiums against the flex limits. HomeOffice skips only
            // the range checks, not the Multiple check, and zero premiums skip the range checks.
            for (i = AgeStart; i < AgeStop; i++)
            {
                j = i - AgeStart + 1;
                MP[i] = DataIn.GetDecimal("MP", i);

                if (i == AgeStart && DataIn.TestValue("Premium") == true)
                {
                    MP[i] += DataIn.GetDecimal("Premium");
                }

                if (j > Multiple)
                {
                    if (MP[i] > 0 && isGetInfo == false)
                    {
                        throw (new Exception("Premiums valid for the first " + Multiple.ToString() + " years only"));
                    }
                }
                else
                {
                    if (isHome == false)
                    {
                        if (i == AgeStart)
                        {
                            if (MP[i] > 0 && (MP[i] < premSingleMin || MP[i] > premSingleMax))
                            {
                                if (isGetInfo == false)
                                {
                                    throw (new Exception("MP[" + i.ToString() + "] must be from " + premSingleMin.ToString() + " to " + premSingleMax.ToString()));
                                }
                            }
                        }
                        else if (MP[i] > 0)
                        {
                            if (MP[i] < premFlexMin || MP[i] > premFlexMax)
                            {
                                if (isGetInfo == false)
                                {
                                    throw (new Exception("MP[" + i.ToString() + "] must be from " + premFlexMin.ToString() + " to " + premFlexMax.ToString()));
                                }
                            }
                        }
                    }
                }

                sumMP += MP[i];
            }

            // A first-year premium is required, because both projections treat a zero first-year
            // premium as lapsing at issue.
            if (MP[AgeStart] == 0 && isGetInfo == false)
            {
                throw (new Exception("No initial premium given"));
            }

            // The total of all premiums is limited as well. For example, at age 78 with a 750000
            // flex maximum, 500000 plus 300000 is rejected even though each premium is within
            // range.
            if (sumMP > premFlexMax && isHome == false && isGetInfo == false)
            {
                throw (new Exception("Total premiums cannot exceed " + premFlexMax.ToString()));
            }

            // A blank withdrawal type means AMOUNT. CalcThisYear also recognises INTEREST, FREE
            // and RMD, and any other value produces zero withdrawals.
            WithType = DataIn.GetString("WithType").Trim().ToUpper();

            if (WithType.Length == 0)
            {
                WithType = "AMOUNT";
            }

            // For each projected age, the RMDCalc calculation runs with action "ULTFactor" on a
            // packet whose only value is that age, and the returned "RMDFactor" is stored in RMD.
            // CalcThisYear divides the start-of-year value by this factor.
            if (WithType == "RMD")
            {
                Packet tmpData = new Packet();
                Packet tmpValues = new Packet();
                Packet tmpCalc = new Packet();

                for (i = AgeStart; i < AgeStop; i++)
                {
                    tmpData["ClientAge"] = i;
                    BaseCalcLoad.Invoke(RPath, "RMDCalc", tmpData, tmpValues, tmpCalc, "ULTFactor");
                    RMD[i] = tmpCalc.GetDecimal("RMDFactor");
                }
            }

            // ModeWith indexes Frequency, so it must be between 0 and 3.
            ModeWith = DataIn.GetInt32("ModeWith");

            if (ModeWith < 0 || ModeWith > 3)
            {
                throw (new Exception("Invalid \"ModeWith\""));
            }

            MW.Initialize();

            decimal withMin = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").WithMin");
            decimal withMax = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").WithMax");

            if (withMax == 0) withMax = 100000000;

            FreeYear = Profile.GetInt32("FreeWith().Year");

            // Loads each year's withdrawal request. Outside HomeOffice, positive amounts must fall
            // within the withdrawal limits. Withdrawals are not restricted by policy year.
            for (i = AgeStart; i < AgeStop; i++)
            {
                MW[i] = DataIn.GetDecimal("MW", i);

                if (isHome == false && MW[i] > 0)
                {
                    if (MW[i] < withMin || MW[i] > withMax)
                    {
                        if (isGetInfo == false)
                        {
                            throw (new Exception("MW[" + i.ToString() + "] must be from " + withMin.ToString() + " to " + withMax.ToString()));
                        }
                    }
                }
            }

            // An explicit IncomeMode 2 without an "AnnOption" array falls back to 0. Without an
            // explicit mode, any LIBR input selects 1 and an "AnnOption" array selects 2. Mode 1
            // is then rejected, and mode 2 needs an Annuitize() section in the profile.
            IncomeMode = 0;

            if (DataIn.TestValue("IncomeMode") == true)
            {
                IncomeMode = DataIn.GetInt32("IncomeMode");

                switch (IncomeMode)
                {
                    case 0:
                        break;
                    case 1:
                        break;
                    case 2:
                        if (!DataIn.TestArray("AnnOption"))
                        {
                            IncomeMode = 0;
                        }

                        break;
                    default:
                        throw (new Exception("Invalid \"IncomeMode\" {Unknown}"));
                }
            }
            else
            {
                if (DataIn.GetInt32("LIBR") > 0 || DataIn.GetString("LIBRCode").Length > 0)
                {
                    IncomeMode = 1;
                }
                else if (DataIn.TestArray("LIBROption") == true)
                {
                    IncomeMode = 1;
                }
                else if (DataIn.TestArray("AnnOption") == true)
                {
                    IncomeMode = 2;
                }
            }

            if (IncomeMode == 1)
            {
                throw (new Exception("Income Rider not yet supported."));
            }

            if (IncomeMode == 2 && !Profile.Exists("Annuitize().Root"))
            {
                throw (new Exception("Invalid \"IncomeMode\" {Annuitization not available}"));
            }

            // Period must be nonzero, because DoIllustrated and DoGuaranteed take each year's age
            // offset modulo Period, as does the surrender repeat.
            Period = Profile.GetInt32("Guarantee().Period");
            Principal = Profile.GetInt32("Guarantee().Principal");

            RateG = Profile.GetDecimal("StateRate()." + StateCode);

            string tmp;

            // A state-specific interest rate is used only when its Root entry exists; otherwise
            // the general key is read. For example, state "TX" looks first for
            // "StateSpecific(TX).InterestRate(AV).Root".
            tmp = specific;

            if (!Profile.Exists(tmp + "InterestRate(AV).Root"))
            {
                tmp = string.Empty;
            }

            RateAV = Profile.GetDecimal(tmp + "InterestRate(AV).Rate");

            tmp = specific;

            if (!Profile.Exists(tmp + "InterestRate(SV).Root"))
            {
                tmp = string.Empty;
            }

            RateSV = Profile.GetDecimal(tmp + "InterestRate(SV).Rate");

            MinBalance = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").MinBalance");

            // FreeMode 1 grants FreeRate percent of the start-of-year value from policy year
            // FreeYear on. FreeTotal 1 lets unused free amounts carry into later years.
            FreeMode = Profile.GetInt32("FreeWith().Mode");
            FreeRate = Profile.GetDecimal("FreeWith().Rate");
            FreeTotal = Profile.GetInt32("FreeWith().Cumulative");
            FreeYear = Profile.GetInt32("FreeWith().Year");

            // BV is cleared and then filled by policy year at age AgeStart + year - 1. Leading
            // zero years are read through, and filling stops at the first zero after a nonzero
            // entry or at age 100. For example, Year_1 = 0, Year_2 = 3, Year_3 = 2 and Year_4 = 0
            // set BV at AgeStart+1 to 3 and at AgeStart+2 to 2.
            for (i = 0; i < 100; i++)
            {
                BV[i] = 0;
            }

            if (Profile.Exists("BonusVesting().Root") == true)
            {
                bool stopThis = false;

                for (j = 1; j <= 100; j++)
                {
                    i = AgeStart + j - 1;

                    if (i >= 100) break;

                    BV[i] = Profile.GetDecimal("BonusVesting().Year_" + j.ToString());

                    if (BV[i] == 0)
                    {
                        if (stopThis == true) break;
                    }
                    else
                    {
                        stopThis = true;
                    }
                }
            }

            SurrMode = Profile.GetInt32("SurrCharge().Mode");

            SurrYears = 0;

            // Schedules SurrSchedule(1), SurrSchedule(2) and so on are scanned until one lacks a
            // Root entry. The first schedule whose age range AgeFrom up to but excluding AgeTo
            // contains AgeStart fills SC with consecutive years until a zero, and SurrYears counts
            // the nonzero years. If no schedule matches, SC stays all zero.
            for (i = 0; i < 100; i++)
            {
                SC[i] = 0;
            }

            for (k = 1; ; k++)
            {
                tmp = "SurrSchedule(" + k.ToString() + ").";

                if (Profile.Exists(tmp + "Root") == false) break;

                int SurrAgeMin = Profile.GetInt32(tmp + "AgeFrom");
                int SurrAgeMax = Profile.GetInt32(tmp + "AgeTo");

                if (AgeStart >= SurrAgeMin && AgeStart < SurrAgeMax)
                {
                    for (j = 1; j <= 100; j++)
                    {
                        i = AgeStart + j - 1;

                        if (i >= 100) break;

                        SC[i] = Profile.GetDecimal(tmp + "Year_" + j.ToString());

                        if (SC[i] == 0)
                        {
                            break;
                        }
                        else
                        {
                            SurrYears++;
                        }
                    }

                    bool isAvail = false;

                    // Repeat 1 reuses the matched schedule and Repeat -1 switches to
                    // "SurrSchedule(Repeat).". Any other value keeps only the first pass.
                    switch (Profile.GetInt32("SurrCharge().Repeat"))
                    {
                        case 1:
                            isAvail = true;
                            break;
                        case -1:
                            tmp = "SurrSchedule(Repeat).";
                            isAvail = true;
                            break;
                    }

                    if (isAvail == false)
                    {
                        break;
                    }

                    // The repeat overwrites SC from AgeStart + Period onward, cycling through
                    // years 1 to Period. For example, with Period 7 and AgeStart 60, ages 67 and
                    // 74 take Year_1 and age 70 takes Year_4.
                    for (i = AgeStart + Period; i < AgeStop; i++)
                    {
                        int w = (i - AgeStart) % Period + 1;
                        SC[i] = Profile.GetDecimal(tmp + "Year_" + w.ToString());
                    }

                    break;
                }
            }

            // Both tax rates are percentages. They are set by state only when the profile's
            // PremTax flag is 1, and otherwise stay zero.
            TaxIn = 0;
            TaxOut = 0;

            if (Profile.GetInt32("Outlay(" + IndexType[Type] + ").PremTax") == 1)
            {
                SetStateTax();
            }

            // Each net factor is one minus its percentage. For example, TaxIn 1.25 gives 0.9875.
            NetIn = 1;
            NetOut = 1;

            if (TaxIn != 0)
            {
                NetIn *= (1 - TaxIn * (decimal)1 / 100);
            }

            if (TaxOut != 0)
            {
                NetOut *= (1 - TaxOut * (decimal)1 / 100);
            }

            // Output starts empty. The values written before the Action switch are returned for
            // every action that reaches it.
            DataOut.Reset();

            DataOut["Version"] = VNum;
            DataOut["BOY"] = BOY;

            DataOut["AgeStart"] = AgeStart;
            DataOut["AgeStop"] = AgeStop;
            DataOut["AgeExpire"] = AgeStop;

            DataOut["RateG"] = RateG;
            DataOut["RateAV"] = RateAV;
            DataOut["RateSV"] = RateSV;

            DataOut["TaxIn"] = TaxIn;
            DataOut["TaxOut"] = TaxOut;

            DataOut["GuarPeriod"] = Period;

            DataOut["GuarYears"] = 0;

            DataOut["GPeriod"] = Period;
            DataOut["GYears"] = 0;

            DataOut["GuarPrincipal"] = Principal;

            DataOut["MinBalance"] = MinBalance;

            DataOut["SurrYears"] = SurrYears;

            // Surrender charges are reported through the longer of the projection and the
            // schedule. For example, AgeStart 90, AgeStop 95 and SurrYears 7 report ages 90 to 96.
            // The index must stay below 100.
            for (i = AgeStart; i < Math.Max(AgeStop, AgeStart + SurrYears); i++)
            {
                DataOut["SC", i] = SC[i];
            }

            switch (Action.Trim().ToUpper())
            {
                // Reports the limits, including the age-adjusted maximums, and whether the state
                // is approved. The bonus values are always 0.
                case "GETINFO":
                    DataOut["StateApproval"] = stateAvail;

                    DataOut["AgeMin"] = issueMin;
                    DataOut["AgeMax"] = issueMax;

                    DataOut["PremSingleMin"] = premSingleMin;
                    DataOut["PremSingleMax"] = premSingleMax;

                    DataOut["PremFlexMin"] = premFlexMin;
                    DataOut["PremFlexMax"] = premFlexMax;

                    DataOut["GRate"] = RateG;
                    DataOut["IRate"] = RateAV;
                    DataOut["BonusRate"] = 0;
                    DataOut["BonusPremium"] = 0;

                    break;
                // FindType 0 solves for the single first-year premium, 1 replaces negative "MP"
                // inputs within the premium years, and 2 replaces negative "MW" inputs. FindBasis
                // 0 uses the guaranteed projection and 1 the illustrated one. TargType 0 targets
                // surrender value and 1 targets account value.
                case "FIND":
                    int p_findType = DataIn.GetInt32("FindType");

                    if (p_findType < 0 || p_findType > 2)
                    {
                        throw (new Exception("Invalid \"FindType\""));
                    }

                    int p_findBasis = DataIn.GetInt32("FindBasis");

                    if (p_findBasis < 0 || p_findBasis > 1)
                    {
                        throw (new Exception("Invalid \"FindBasis\""));
                    }

                    int p_targType = DataIn.GetInt32("TargType");

                    if (p_targType < 0 || p_targType > 1)
                    {
                        throw (new Exception("Invalid \"TargType\""));
                    }

                    int p_targAge = DataIn.GetInt32("TargAge");

                    // A negative target age counts policy years. For example, AgeStart 60 with
                    // TargAge -10 gives age 69.
                    if (p_targAge < 0)
                    {
                        p_targAge = AgeStart + (p_targAge * -1) - 1;
                    }

                    if (p_targAge < AgeStart || p_targAge >= AgeStop)
                    {
                        throw new Exception("\"TargAge\" must be from " + AgeStart.ToString() + " to " + (AgeStop - 1).ToString());
                    }

                    // The projection is shortened to end at the target age. The field stays
                    // shortened for the rest of this call.
                    AgeStop = p_targAge + 1;

                    decimal p_targAmount = DataIn.GetDecimal("TargAmount");

                    if (p_targAmount < 0)
                    {
                        throw (new Exception("Invalid \"TargAmount\""));
                    }

                    // Bisection with 30 steps. TARGET starts at 2^30 / 100, or 10737418.24, and is
                    // halved before each step, so the first step is 5368709.12 and the thirtieth
                    // is 0.01. The guess therefore resolves to a cent between 0 and about
                    // 10737418.
                    int ITER = 30;
                    decimal TARGET = (decimal)Math.Pow(2, ITER) / 100;
                    decimal p_guess = 0;

                    for (i = 0; i < ITER; i++)
                    {
                        switch (p_findType)
                        {
                            case 0:

                                for (j = AgeStart; j < AgeStart + Multiple; j++)
                                {
                                    MP[j] = 0;
                                }

                                MP[AgeStart] = p_guess;

                                break;
                            case 1:

                                for (j = AgeStart; j < AgeStart + Multiple; j++)
                                {
                                    MP[j] = DataIn.GetDecimal("MP", j);

                                    if (MP[j] < 0)
                                    {
                                        MP[j] = p_guess;
                                    }
                                }

                                break;
                            case 2:

                                for (j = AgeStart; j < AgeStop; j++)
                                {
                                    MW[j] = DataIn.GetDecimal("MW", j);

                                    if (MW[j] < 0)
                                    {
                                        MW[j] = p_guess;
                                    }
                                }

                                break;
                        }

                        // A positive sign means the projected value is below the target, or the
                        // contract lapses before the target age, so the guess must rise.
                        int sign = 0;

                        if (p_findBasis == 0)
                        {
                            DoGuaranteed();

                            if (GLapse > p_targAge)
                            {
                                if (p_targType == 0)
                                {
                                    sign = Math.Sign(p_targAmount - (BOY == true ? _GSV[p_targAge] : GSV[p_targAge]));
                                }
                                else
                                {
                                    sign = Math.Sign(p_targAmount - (BOY == true ? _GAV[p_targAge] : GAV[p_targAge]));
                                }
                            }
                            else
                            {
                                sign = 1;
                            }
                        }
                        else
                        {
                            DoIllustrated();

                            if (ILapse > p_targAge)
                            {
                                if (p_targType == 0)
                                {
                                    sign = Math.Sign(p_targAmount - (BOY == true ? _ISV[p_targAge] : ISV[p_targAge]));
                                }
                                else
                                {
                                    sign = Math.Sign(p_targAmount - (BOY == true ? _IAV[p_targAge] : IAV[p_targAge]));
                                }
                            }
                            else
                            {
                                sign = 1;
                            }
                        }

                        if (sign == 0) break;

                        // A larger withdrawal lowers the values, so for withdrawals the direction
                        // is reversed.
                        if (p_findType == 2)
                        {
                            sign = sign * -1;
                        }

                        // If the first trial at a guess of zero already points downward, the
                        // answer is zero and the search stops.
                        if (i == 0 && sign == -1)
                        {
                            break;
                        }

                        TARGET = TARGET * (decimal)0.5;
                        p_guess = p_guess + TARGET * sign;
                    }

                    // Results are read from the arrays as the last projection left them and are
                    // rounded to cents.
                    switch (p_findType)
                    {
                        case 0:

                            DataOut["Premium"] = Math.Round(MP[AgeStart], 2);

                            break;
                        case 1:

                            for (i = AgeStart; i < AgeStart + Multiple; i++)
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

                    break;
                case "VALUES":

                    // DoGuaranteed runs DoIllustrated first, so both the guaranteed and the
                    // illustrated arrays are filled.
                    DoGuaranteed();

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
                        DataOut["GR", i] = GR[i];
                        DataOut["_GR", i] = _GR[i];
                        DataOut["GI", i] = Math.Round(GI[i], 2);
                        DataOut["_GI", i] = Math.Round(_GI[i], 2);
                        DataOut["GAV", i] = Math.Round(GAV[i], 2);
                        DataOut["_GAV", i] = Math.Round(_GAV[i], 2);
                        DataOut["GAVB", i] = Math.Round(GAVB[i], 2);
                        DataOut["_GAVB", i] = Math.Round(_GAVB[i], 2);
                        DataOut["GCV", i] = Math.Round(GCV[i], 2);
                        DataOut["_GCV", i] = Math.Round(_GCV[i], 2);
                        DataOut["GSV", i] = Math.Round(GSV[i], 2);
                        DataOut["_GSV", i] = Math.Round(_GSV[i], 2);
                        DataOut["GDB", i] = Math.Round(GDB[i], 2);
                        DataOut["_GDB", i] = Math.Round(_GDB[i], 2);
                        DataOut["IW", i] = Math.Round(IW[i], 2);
                        DataOut["_IW", i] = Math.Round(_IW[i], 2);
                        DataOut["IR", i] = IR[i];
                        DataOut["_IR", i] = _IR[i];
                        DataOut["II", i] = Math.Round(II[i], 2);
                        DataOut["_II", i] = Math.Round(_II[i], 2);
                        DataOut["IAV", i] = Math.Round(IAV[i], 2);
                        DataOut["_IAV", i] = Math.Round(_IAV[i], 2);
                        DataOut["IAVB", i] = Math.Round(IAVB[i], 2);
                        DataOut["_IAVB", i] = Math.Round(_IAVB[i], 2);
                        DataOut["ICV", i] = Math.Round(ICV[i], 2);
                        DataOut["_ICV", i] = Math.Round(_ICV[i], 2);
                        DataOut["ISV", i] = Math.Round(ISV[i], 2);
                        DataOut["_ISV", i] = Math.Round(_ISV[i], 2);
                        DataOut["IDB", i] = Math.Round(IDB[i], 2);
                        DataOut["_IDB", i] = Math.Round(_IDB[i], 2);
                        DataOut["BV", i] = BV[i];
                    }

                    // "TotalIncome" is added when any illustrated withdrawal occurs before ILapse,
                    // and i2 becomes the first such age. "TotalPaid" and "AccountValue" are added
                    // when that age is more than five policy years in. For example, AgeStart 60
                    // with the first withdrawal at 63 gives only "TotalIncome". Trimming and
                    // replacing tabs turns the list into comma-separated text.
                    string graphList = "\t";

                    int i1 = ILapse;
                    int i2 = i1;

                    for (i = AgeStart; i < i1; i++)
                    {
                        if (IW[i] > 0)
                        {
                            i2 = i;
                            graphList += "TotalIncome\t";
                            break;
                        }
                    }

                    if (i2 - AgeStart + 1 > 5)
                    {
                        graphList += "TotalPaid\t";
                        graphList += "AccountValue\t";
                    }

                    DataOut["GraphList"] = graphList.Trim().Replace("\t", ",");
                    DataOut["GraphAgeBreak"] = i2;
                    DataOut["GraphAgeExpire"] = i1;

                    string tmpCalc;

                    // The annuitization calculation's name comes from the profile. A state entry
                    // under StateText(ObjCalc) overrides it when both that root exists and the
                    // state's value is not null.
                    tmpCalc = Profile.GetString("Annuitize().ObjCalc");

                    if (Profile.Exists("Annuitize().StateText(ObjCalc).Root") == true && Profile.GetData("Annuitize().StateText(ObjCalc)." + StateCode) != null)
                    {
                        tmpCalc = Profile.GetString("Annuitize().StateText(ObjCalc)." + StateCode);
                    }

                    // Sample annuitization figures are produced for every VALUES request, whatever
                    // the IncomeMode.
                    DoExampleAnn(DataPerson, DataOut, tmpCalc);

                    DataOut["IncomeMode"] = IncomeMode;

                    // The annuitization age is "ClientAnnAge" when given, and must lie between
                    // AgeStart and AgeStop inclusive. Otherwise it is 65 if that age lies strictly
                    // inside the projection, else 95, else AgeStop. For example, AgeStart 70 with
                    // AgeStop 100 gives 95.
                    if (IncomeMode == 2)
                    {
                        int p_Age = AgeStop;

                        if (DataIn.TestValue("ClientAnnAge"))
                        {
                            p_Age = DataIn.GetInt32("ClientAnnAge");

                            if (p_Age < AgeStart || p_Age > AgeStop)
                            {
                                throw (new Exception("Invalid annuitization age"));
                            }
                        }
                        else if (65 > AgeStart && 65 < AgeStop)
                        {
                            p_Age = 65;
                        }
                        else if (95 > AgeStart && 95 < AgeStop)
                        {
                            p_Age = 95;
                        }

                        // A fresh packet carries only the proposal, state, type, payment mode,
                        // options and joint-life inputs. ModePay defaults to ModePay.Monthly, and
                        // the joint values are copied only when "JointName" is given.
                        Packet p_Data = new Packet();
                        Packet p_Calc = new Packet();

                        p_Data["Debug"] = false;
                        p_Data["Version"] = VNum;
                        p_Data["DateOfProposal"] = DateOfProposal;

                        p_Data["PropStateCode"] = StateCode;
                        p_Data["PropStateName"] = StateName;

                        p_Data["Type"] = Type;

                        int p_ModePay = ModePay.Monthly;

                        if (DataIn.TestValue("ModePay") == true)
                        {
                            p_ModePay = DataIn.GetInt32("ModePay");
                        }

                        p_Data["ModePay"] = p_ModePay;

                        if (DataIn.TestArray("AnnOption") == true)
                        {
                            int p_bk;

                            p_bk = DataIn.SizeArray("AnnOption");

                            for (i = 0; i < p_bk; i++)
                            {
                                p_Data["AnnOption", i] = DataIn["AnnOption", i];
                            }
                        }

                        if (DataIn.TestValue("AnnPeriod") == true)
                        {
                            p_Data["AnnPeriod"] = DataIn["AnnPeriod"];
                        }

                        if (DataIn.TestValue("JointName") == true)
                        {
                            p_Data["JointName"] = DataIn["JointName"];

                            if (DataIn.TestValue("JointDOB") == true)
                            {
                                p_Data["JointDOB"] = DataIn["JointDOB"];
                            }

                            p_Data["JointAge"] = DataIn["JointAge"];

                            p_Data["JointSex"] = DataIn["JointSex"];
                            p_Data["JointIsSpouse"] = DataIn["JointIsSpouse"];

                            p_Data["JointAnnAge"] = DataIn["JointAnnAge"];
                        }

                        p_Data["ClientAnnAge"] = p_Age;

                        p_Data["TaxMode"] = TaxMode.QualQual;

                        // At issue the first-year premium is annuitized; later, the previous age's
                        // guaranteed GAVB is used, rounded to cents. Results go to keys prefixed
                        // "G".
                        if (p_Age == AgeStart)
                        {
                            p_Data["AnnPremium"] = MP[AgeStart];
                            p_Data["AnnCost"] = p_Data["AnnPremium"];
                        }
                        else
                        {
                            p_Data["AnnPremium"] = Math.Round(GAVB[p_Age - 1], 2);
                            p_Data["AnnCost"] = p_Data["AnnPremium"];
                        }

                        BaseCalcLoad.Invoke(RPath, tmpCalc, DataPerson, p_Data, p_Calc, "Values");

                        DataOut["GAnnGross"] = p_Calc["AnnGross"];
                        DataOut["GAnnTaxRate"] = p_Calc["AnnTaxRate"];
                        DataOut["GAnnTaxAmount"] = p_Calc["AnnTaxAmount"];
                        DataOut["GAnnNet"] = p_Calc["AnnNet"];

                        if (p_Calc.TestArray("AnnPayout") == true)
                        {
                            int p_bk;

                            p_bk = p_Calc.SizeArray("AnnPayout");

                            for (i = 0; i < p_bk; i++)
                            {
                                DataOut["GAnnFactor", i] = p_Calc["AnnFactor", i];
                                DataOut["GAnnFactor2", i] = p_Calc["AnnFactor2", i];
                                DataOut["GAnnPayout", i] = p_Calc["AnnPayout", i];
                                DataOut["GAnnPayout2", i] = p_Calc["AnnPayout2", i];
                            }
                        }

                        // The second run repeats the first with the illustrated IAVB, and its
                        // results go to keys prefixed "I".
                        if (p_Age == AgeStart)
                        {
                            p_Data["AnnPremium"] = MP[AgeStart];
                            p_Data["AnnCost"] = p_Data["AnnPremium"];
                        }
                        else
                        {
                            p_Data["AnnPremium"] = Math.Round(IAVB[p_Age - 1], 2);
                            p_Data["AnnCost"] = p_Data["AnnPremium"];
                        }

                        BaseCalcLoad.Invoke(RPath, tmpCalc, DataPerson, p_Data, p_Calc, "Values");

                        DataOut["IAnnGross"] = p_Calc["AnnGross"];
                        DataOut["IAnnTaxRate"] = p_Calc["AnnTaxRate"];
                        DataOut["IAnnTaxAmount"] = p_Calc["AnnTaxAmount"];
                        DataOut["IAnnNet"] = p_Calc["AnnNet"];

                        if (p_Calc.TestArray("AnnPayout") == true)
                        {
                            int p_bk;

                            p_bk = p_Calc.SizeArray("AnnPayout");

                            for (i = 0; i < p_bk; i++)
                            {
                                DataOut["IAnnFactor", i] = p_Calc["AnnFactor", i];
                                DataOut["IAnnFactor2", i] = p_Calc["AnnFactor2", i];
                                DataOut["IAnnPayout", i] = p_Calc["AnnPayout", i];
                                DataOut["IAnnPayout2", i] = p_Calc["AnnPayout2", i];
                            }
                        }

                        // "OptionDMonths" is taken only from the second, illustrated run.
                        if (p_Calc.TestValue("OptionDMonths") == true)
                        {
                            DataOut["OptionDMonths"] = p_Calc["OptionDMonths"];
                        }
                    }

                    break;
                default:
                    throw (new Exception("Unknown action \"" + Action + "\""));
            }
        }

        private Debug TheDebug;
        private DateTime Today;
        private DateTime DateOfProposal;
        private string StateCode;
        private string StateName;

        private string ProdIndex;

        private bool BOY;

        /// <summary>
        /// AgeStart is the issue age. AgeStop is the end of the projection and is shortened by
        /// FIND.
        /// </summary>
        private int AgeStart;
        private int AgeStop;

        private int Sex;
        private int Type;

        private int[] Frequency = new int[4];
        private string[] IndexType = new string[2];
        private string[] IndexMode = new string[4];

        private int ModePrem;
        private int ModeWith;

        private string WithType;

        private int IncomeMode;

        /// <summary>
        /// Premium and withdrawal arrays indexed by age. Only entries from AgeStart to AgeStop - 1
        /// are set by each DoCalc call.
        /// </summary>
        private decimal[] MP = new decimal[100];
        private decimal[] MW = new decimal[100];

        /// <summary>
        /// Result arrays in pairs indexed by age, where the underscore member holds the value taken
        /// at CalcObj.BOY. DoIllustrated fills the pairs from AP through IWA that it resets, and
        /// DoGuaranteed fills those from GW through GWA.
        /// </summary>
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
        private decimal[] GAVB = new decimal[100];
        private decimal[] _GAVB = new decimal[100];
        private decimal[] GCV = new decimal[100];
        private decimal[] _GCV = new decimal[100];
        private decimal[] GSV = new decimal[100];
        private decimal[] _GSV = new decimal[100];
        private decimal[] GDB = new decimal[100];
        private decimal[] _GDB = new decimal[100];
        private decimal[] GWA = new decimal[100];
        private decimal[] _GWA = new decimal[100];
        private decimal[] IW = new decimal[100];
        private decimal[] _IW = new decimal[100];
        private decimal[] IR = new decimal[100];
        private decimal[] _IR = new decimal[100];
        private decimal[] II = new decimal[100];
        private decimal[] _II = new decimal[100];
        private decimal[] IAV = new decimal[100];
        private decimal[] _IAV = new decimal[100];
        private decimal[] IAVB = new decimal[100];
        private decimal[] _IAVB = new decimal[100];
        private decimal[] ICV = new decimal[100];
        private decimal[] _ICV = new decimal[100];
        private decimal[] ISV = new decimal[100];
        private decimal[] _ISV = new decimal[100];
        private decimal[] IDB = new decimal[100];
        private decimal[] _IDB = new decimal[100];
        private decimal[] IWA = new decimal[100];
        private decimal[] _IWA = new decimal[100];

        /// <summary>
        /// Schedules indexed by age and loaded from the profile, or from RMDCalc for RMD.
        /// </summary>
        private decimal[] BV = new decimal[100];
        private decimal[] SC = new decimal[100];
        private decimal[] RMD = new decimal[100];

        private int Multiple;
        private int Period;
        private int Principal;

        private decimal RateG;
        private decimal RateAV;
        private decimal RateSV;

        private decimal MinBalance;

        private int FreeMode;
        private decimal FreeRate;
        private int FreeTotal;
        private int FreeYear;

        private decimal TaxIn;
        private decimal TaxOut;

        private decimal NetIn;
        private decimal NetOut;

        /// <summary>
        /// First age at which the contract is no longer in force: AgeStart when there is no
        /// first-year premium, and AgeStop when it never lapses.
        /// </summary>
        private int GLapse;
        private int ILapse;

        private int SurrMode;
        private int SurrYears;

        private string specific;

        /// <summary>
        /// Running state for one projection, carried from year to year. The plain members end the
        /// year, and BOY copies them into the underscore members before the year's activity. TP,
        /// TW, TI and TF accumulate across years, while AP, AW, AI and AF are reset each year by
        /// CalcThisYear.
        /// </summary>
        private class CalcObj
        {
            public decimal AV;
            public decimal _AV;

            public decimal AVB;
            public decimal _AVB;

            public decimal CV;
            public decimal _CV;

            public decimal SV;
            public decimal _SV;

            public decimal DB;
            public decimal _DB;

            public decimal WA;
            public decimal _WA;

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

            public CalcObj()
            {
                AV = 0;
                _AV = 0;

                AVB = 0;
                _AVB = 0;

                CV = 0;
                _CV = 0;

                SV = 0;
                _SV = 0;

                DB = 0;
                _DB = 0;

                WA = 0;
                _WA = 0;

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
            /// Takes the start-of-year snapshot. CalcThisYear zeroes the yearly amounts first, so
            /// _AI and _AF stay zero, and it sets _AP and _AW again at year end. It then adds this
            /// year's premium to _TP, _AV and _CV.
            /// </summary>
            public void BOY()
            {
                _AV = AV;
                _AVB = AVB;

                _CV = CV;
                _SV = SV;

                _DB = DB;
                _WA = WA;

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
        /// One premium deposit's remaining balance, with Period counting the months it has been
        /// credited.
        /// </summary>
        protected class PremiumItem
        {
            public decimal Balance;

            public int Period;
            /// <summary>
            /// Integer division in C# truncates toward zero, so Period 0 to 12 give year 1 and
            /// Period 13 gives year 2. A deposit stays in year 1 for its first twelve credits.
            /// </summary>
            public int Year
            {
                get
                {
                    return (Period - 1) / 12 + 1;
                }
            }

            public PremiumItem(decimal the_balance)
            {
                Balance = the_balance;
            }

            /// <summary>
            /// Adds interest at the given monthly factor and returns it. For example, a balance of
            /// 1000 at 0.004 returns 4 and becomes 1004.
            /// </summary>
            public decimal Accumulate(decimal the_factor)
            {
                decimal accretion = Balance * the_factor;

                Balance += accretion;
                Period++;

                return accretion;
            }

            /// <summary>
            /// Takes the free amount at par first, then the charged amount grossed up by
            /// charge_rate percent. It returns true when both amounts are used up, so the caller
            /// stops at this item, and false when this balance is exhausted first. For example, at
            /// a 7 percent charge a balance of 1070 supports 1000 of charged withdrawal: a request
            /// of 500 removes 535, and a request of 1500 empties it with 500 left over.
            /// </summary>
            public bool Withdrawal(ref decimal amount_free, ref decimal amount_charge, decimal charge_rate)
            {
                bool stopHere = false;

                while (Balance > 0)
                {
                    if (amount_free > 0)
                    {
                        if (amount_free > Balance)
                        {
                            amount_free -= Balance;
                            Balance = 0;
                        }
                        else
                        {
                            Balance -= amount_free;
                            amount_free = 0;
                        }
                    }
                    else if (amount_charge > 0)
                    {
                        decimal balance_free = Balance / (1 + charge_rate * (decimal)0.01);

                        if (amount_charge > balance_free)
                        {
                            amount_charge -= balance_free;
                            Balance = 0;
                        }
                        else
                        {
                            Balance -= amount_charge * (1 + charge_rate * (decimal)0.01);
                            amount_charge = 0;
                        }
                    }
                    else
                    {
                        stopHere = true;
                        break;
                    }
                }

                return stopHere;
            }
        }

        /// <summary>
        /// Sets premium tax percentages by state, some only for Type 0. Unlisted states keep the
        /// zero rates set before the call.
        /// </summary>
        private void SetStateTax()
        {
            switch (StateCode)
            {
                case "CA":
                    if (Type == 0)
                    {
                        TaxOut = (decimal)2.00;
                    }
                    else
                    {
                        TaxOut = (decimal)0.50;
                    }

                    break;

                case "NV":
                    if (Type == 0)
                    {
                        TaxOut = (decimal)3.50;
                    }

                    break;

                case "PR":
                    TaxIn = (decimal)1.00;

                    break;

                case "SD":
                    if (Type == 0)
                    {
                        TaxIn = (decimal)1.25;
                    }

                    break;

                case "VI":
                    TaxIn = (decimal)5.00;

                    break;

                case "WV":
                    TaxOut = (decimal)1.00;

                    break;

                case "WY":
                    if (Type == 0)
                    {
                        TaxIn = (decimal)1.00;
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Runs the illustrated projection first, because the guaranteed value step subtracts the
        /// IWA amounts it produces. It then credits RateG to both the account and the premium pool.
        /// The loop stops after the first year whose pool value is zero or less, so a lapse at age
        /// 75 sets GLapse to 76.
        /// </summary>
        private void DoGuaranteed()
        {
            DoIllustrated();

            int OVERFLOW = 100;
            int i;

            for (i = 0; i < OVERFLOW; i++)
            {
                GW[i] = 0;
                _GW[i] = 0;

                GR[i] = 0;
                _GR[i] = 0;

                GI[i] = 0;
                _GI[i] = 0;

                GAV[i] = 0;
                _GAV[i] = 0;

                GAVB[i] = 0;
                _GAVB[i] = 0;

                GCV[i] = 0;
                _GCV[i] = 0;

                GSV[i] = 0;
                _GSV[i] = 0;

                GDB[i] = 0;
                _GDB[i] = 0;

                GWA[i] = 0;
                _GWA[i] = 0;
            }

            // Without a first-year premium the contract lapses at issue and every guaranteed array
            // stays zero.
            if (MP[AgeStart] == 0)
            {
                GLapse = AgeStart;

                return;
            }

            ArrayList free_pool = new ArrayList();
            // Holds one PremiumItem per deposit, oldest first, for the whole projection.
            ArrayList accumulate_pool = new ArrayList();

            // HurdleInterest carries interest since the last withdrawal reset across years.
            // HurdleVesting keeps the latest nonzero BV, so vesting continues after the schedule
            // ends. For example, BV of 3 at age 61 and 2 at age 62 leave 2 in force from 62
            // onward.
            decimal HurdleInterest = 0;
            decimal HurdleVesting = 0;

            CalcObj calc = new CalcObj();

            for (i = AgeStart; i < AgeStop; i++)
            {
                int year = i - AgeStart + 1;
                int period = (i - AgeStart) % Period;

                GR[i] = RateG;

                if (BV[i] > 0)
                {
                    HurdleVesting = BV[i];
                }

                // Premiums are credited net of the TaxIn percentage.
                CalcThisYear("Guaranteed", year, i, free_pool, accumulate_pool, ref HurdleInterest, calc, GR[i], GR[i], SC[i], HurdleVesting, 1 - TaxIn * (decimal)0.01);

                GW[i] = calc.AW;
                _GW[i] = calc._AW;

                GI[i] = calc.AI;
                _GI[i] = calc._AI;

                GAV[i] = calc.AV;
                _GAV[i] = calc._AV;

                GAVB[i] = calc.AVB;
                _GAVB[i] = calc._AVB;

                GCV[i] = calc.CV;
                _GCV[i] = calc._CV;

                GSV[i] = calc.SV;
                _GSV[i] = calc._SV;

                GDB[i] = calc.DB;
                _GDB[i] = calc._DB;

                GWA[i] = calc.WA;
                _GWA[i] = calc._WA;

                if (calc.CV <= 0)
                {
                    i++;
                    break;
                }
            }

            GLapse = i;
        }

        /// <summary>
        /// The account value earns RateAV while the premium pool, which drives the cash and
        /// surrender values, earns RateSV. Lapse handling matches DoGuaranteed.
        /// </summary>
        private void DoIllustrated()
        {
            int OVERFLOW = 100;
            int i;

            for (i = 0; i < OVERFLOW; i++)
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

                IAVB[i] = 0;
                _IAVB[i] = 0;

                ICV[i] = 0;
                _ICV[i] = 0;

                ISV[i] = 0;
                _ISV[i] = 0;

                IDB[i] = 0;
                _IDB[i] = 0;

                IWA[i] = 0;
                _IWA[i] = 0;
            }

            if (MP[AgeStart] == 0)
            {
                ILapse = AgeStart;

                return;
            }

            ArrayList free_pool = new ArrayList();
            ArrayList accumulate_pool = new ArrayList();

            decimal HurdleInterest = 0;
            decimal HurdleVesting = 0;

            CalcObj calc = new CalcObj();

            decimal irwr = RateAV;

            for (i = AgeStart; i < AgeStop; i++)
            {
                int year = i - AgeStart + 1;
                int period = (i - AgeStart) % Period;

                IR[i] = irwr;

                if (BV[i] > 0)
                {
                    HurdleVesting = BV[i];
                }

                CalcThisYear("Illustrated", year, i, free_pool, accumulate_pool, ref HurdleInterest, calc, IR[i], RateSV, SC[i], HurdleVesting, 1 - TaxIn * (decimal)0.01);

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

                IAVB[i] = calc.AVB;
                _IAVB[i] = calc._AVB;

                ICV[i] = calc.CV;
                _ICV[i] = calc._CV;

                ISV[i] = calc.SV;
                _ISV[i] = calc._SV;

                IDB[i] = calc.DB;
                _IDB[i] = calc._DB;

                IWA[i] = calc.WA;
                _IWA[i] = calc._WA;

                if (calc.CV <= 0)
                {
                    i++;
                    break;
                }
            }

            ILapse = i;

            // After a lapse, total premiums paid are carried flat to AgeStop.
            for (; i < AgeStop; i++)
            {
                TP[i] = TP[i - 1];
                _TP[i] = _TP[i - 1];
            }
        }

        /// <summary>
        /// Steps one policy year month by month. Each month premiums are deposited, the withdrawal
        /// is taken, interest is credited, and the pool total is checked for lapse. Year-end values
        /// are then derived from these results.
        /// </summary>
        private void CalcThisYear(string toWhom, int year, int j, ArrayList p_AV, ArrayList p_CV, ref decimal p_int, CalcObj calc, decimal r_AV, decimal r_CV, decimal r_surr, decimal r_vest, decimal net)
        {
            // Annual percentage rates become monthly compound rates. For example, 3 percent gives
            // 1.03^(1/12) - 1, about 0.0024663 per month.
            decimal r_av_p = (decimal)Math.Pow((double)(1 + r_AV * (decimal)0.01), (double)(1m / 12)) - 1;
            decimal r_cv_p = (decimal)Math.Pow((double)(1 + r_CV * (decimal)0.01), (double)(1m / 12)) - 1;

            calc.WA = 0;

            calc.AP = 0;
            calc.AW = 0;
            calc.AI = 0;
            calc.AF = 0;

            calc.BOY();

            calc._TP += MP[j];

            calc._AV += MP[j] * net;
            calc._CV += MP[j] * net;

            // FreeMode 1 grants FreeRate percent of the start-of-year value, which includes this
            // year's premium. For example, 10 percent of 100000 grants 10000.
            if (FreeMode > 0 && year >= FreeYear)
            {
                switch (FreeMode)
                {
                    case 1:
                        calc.AF = calc._CV * FreeRate * (decimal)0.01;
                        break;
                }
            }

            if (FreeTotal == 1)
            {
                calc.TF += calc.AF;
            }
            else
            {
                calc.TF = calc.AF;
            }

            decimal theMW = MW[j];

            // AMOUNT withdrawals are capped so the year's total stays within the free amount. For
            // example, monthly requests of 1000 with 10000 free become 833.33 each.
            if (WithType == "AMOUNT")
            {
                theMW = Math.Min(calc.TF, theMW * Frequency[ModeWith]) / Frequency[ModeWith];
            }

            decimal[] amtPrem = ModalTransStart(ModePrem, MP[j]);
            decimal[] amtWith = ModalTransStart(ModeWith, theMW);

            decimal p_int2 = 0;

            for (int d1 = 0; d1 < 12; d1++)
            {
                if (amtPrem[d1] > 0)
                {
                    calc.AP += amtPrem[d1];
                    calc.AV += amtPrem[d1] * net;
                    // Each deposit, net of tax, starts its own item, so each deposit carries its
                    // own surrender-charge year.
                    p_CV.Add(new PremiumItem(amtPrem[d1] * net));
                }

                switch (WithType)
                {
                    case "AMOUNT":
                        break;
                    // INTEREST pays the interest collected since the last reset, FREE pays the
                    // year's free amount split across payments, and RMD pays the start-of-year
                    // value divided by the age's factor, or nothing when the factor is zero.
                    case "INTEREST":
                        if (amtWith[d1] != 0)
                        {
                            amtWith[d1] = p_int;
                        }

                        break;
                    case "FREE":
                        if (amtWith[d1] != 0)
                        {
                            amtWith[d1] = calc.AF / Frequency[ModeWith];
                        }

                        break;
                    case "RMD":
                        if (amtWith[d1] != 0)
                        {
                            if (RMD[j] == 0)
                            {
                                amtWith[d1] = 0;
                            }
                            else
                            {
                                amtWith[d1] = calc._AV / RMD[j] / Frequency[ModeWith];
                            }
                        }

                        break;
                    default:
                        amtWith[d1] = 0;
                        break;
                }

                if (amtWith[d1] > 0)
                {
                    calc.AW += amtWith[d1];

                    // The whole payment is drawn from the pool as free money, with nothing at
                    // charge, and the free allowance falls by that amount but not below zero.
                    decimal amount_free = amtWith[d1];
                    decimal amount_charge = 0;

                    calc.TF = Math.Max(0, calc.TF - amount_free);

                    decimal wa = amtWith[d1];

                    // After the first year, the illustrated account value drops in proportion to
                    // its ratio to the start-of-year pool value.
                    if (toWhom == "Illustrated" && year > 1)
                    {
                        wa *= calc._AV / calc._CV;
                    }

                    calc.AV -= wa;
                    calc.WA += wa;

                    Withdrawal(p_CV, amount_free, amount_charge);
                }

                p_int2 = calc.AV * r_av_p;
                calc.AV += p_int2;

                p_int2 = Accumulate(p_CV, r_cv_p);
                calc.AI += p_int2;

                // Interest collection restarts at the first month of each withdrawal period; for
                // example, quarterly restarts at months 0, 3, 6 and 9. Because the withdrawal
                // happens before this reset, an INTEREST withdrawal pays the previous period's
                // interest.
                if (d1 % (12 / Frequency[ModeWith]) == 0)
                {
                    p_int = 0;
                }

                p_int += p_int2;

                // The pool total reaching zero or less marks a lapse and ends the year early.
                calc.CV = GetTotalAV(p_CV);

                if (calc.CV <= 0)
                {
                    d1++;
                    break;
                }
            }

            calc.TP += calc.AP;
            calc.TW += calc.AW;
            calc.TI += calc.AI;

            calc._AP = calc.AP;
            calc._AW = calc.AW;

            // On lapse the year-end values are zeroed, but CV keeps the final pool total so
            // callers can detect the lapse.
            if (calc.CV <= 0)
            {
                calc.AV = 0;
                calc.AVB = 0;
                calc.SV = 0;
                calc.DB = 0;

                return;
            }

            if (toWhom == "Illustrated")
            {
                // Turns the year's withdrawals into an annuity-weighted amount at r_AV. At 3
                // percent with monthly payments the per-payment amount is multiplied by about
                // 11.84; with annual payments the factor is exactly 1.
                calc.WA = calc.WA / Frequency[ModeWith] * (1 - 1 / (1 + r_AV * (decimal)0.01)) / (1 - (decimal)Math.Pow((double)(1 + r_AV * (decimal)0.01), (double)((decimal)-1 / Frequency[ModeWith])));
                // Deducts the weighted withdrawals from the start-of-year value, then grows the
                // result by a year's interest and the vesting percentage. For example, 100000 at 3
                // percent interest and 2 percent vesting gives 105060.
                calc.AVB = (calc._AV - calc.WA) * (1 + r_AV * (decimal)0.01) * (1 + r_vest * (decimal)0.01);
            }
            else
            {
                // The guaranteed value subtracts the illustrated weighted withdrawal for the same
                // age, which is why DoIllustrated must run first.
                calc.AVB = (calc._AV - IWA[j]) * (1 + r_AV * (decimal)0.01) * (1 + r_vest * (decimal)0.01);
            }

            calc.SV = GetTotalSV(p_CV, calc.TF);
            // The death benefit is the larger of the pool value and premiums paid less
            // withdrawals.
            calc.DB = Math.Max(calc.CV, calc.TP - calc.TW);
        }

        /// <summary>
        /// Draws from deposits oldest first. Each deposit's charge comes from SC by its own year
        /// count, so every deposit runs the schedule from its first year.
        /// </summary>
        private void Withdrawal(ArrayList pool, decimal amount_free, decimal amount_charge)
        {
            int bk_yy = pool.Count;

            for (int i = 0; i < bk_yy; i++)
            {
                PremiumItem item = (PremiumItem)pool[i];

                if (item.Withdrawal(ref amount_free, ref amount_charge, SC[AgeStart + item.Year - 1]))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Credits every deposit and returns the total interest added.
        /// </summary>
        private decimal Accumulate(ArrayList pool, decimal the_factor)
        {
            decimal interest_add = 0;

            int bk_yy = pool.Count;

            for (int i = 0; i < bk_yy; i++)
            {
                PremiumItem item = (PremiumItem)pool[i];

                interest_add += item.Accumulate(the_factor);
            }

            return interest_add;
        }

        private decimal GetTotalAV(ArrayList pool)
        {
            decimal amount_cv = 0;

            int bk_yy = pool.Count;

            for (int i = 0; i < bk_yy; i++)
            {
                PremiumItem item = (PremiumItem)pool[i];

                decimal item_av = item.Balance;

                amount_cv += item_av;
            }

            return amount_cv;
        }

        /// <summary>
        /// The free amount is applied at par to deposits oldest first. Any remainder of a deposit
        /// is reduced by its surrender charge percentage. For example, deposits of 5000 and 3000
        /// with 6000 free, the second at an 8 percent charge, give 5000 + 1000 + 2000 × 0.92 =
        /// 7840.
        /// </summary>
        private decimal GetTotalSV(ArrayList pool, decimal amount_free)
        {
            decimal amount_sv = 0;

            int bk_yy = pool.Count;

            for (int i = 0; i < bk_yy; i++)
            {
                PremiumItem item = (PremiumItem)pool[i];

                decimal item_av = item.Balance;

                if (item_av > amount_free)
                {
                    item_av -= amount_free;
                    amount_sv += amount_free;

                    amount_free = 0;
                    amount_sv += item_av * (1 - SC[AgeStart + item.Year - 1] * (decimal)0.01);
                }
                else
                {
                    amount_sv += item_av;
                    amount_free -= item_av;
                }
            }

            return amount_sv;
        }

        /// <summary>
        /// Places the full per-payment amount in the first month of each payment period: all twelve
        /// months for mode 3, months 0, 3, 6 and 9 for mode 2, months 0 and 6 for mode 1, and month
        /// 0 otherwise.
        /// </summary>
        private decimal[] ModalTransStart(int mode, decimal amount)
        {
            decimal[] retValue = new decimal[12];

            switch (mode)
            {
                case 3:
                    retValue[0] = amount;
                    retValue[1] = amount;
                    retValue[2] = amount;
                    retValue[3] = amount;
                    retValue[4] = amount;
                    retValue[5] = amount;
                    retValue[6] = amount;
                    retValue[7] = amount;
                    retValue[8] = amount;
                    retValue[9] = amount;
                    retValue[10] = amount;
                    retValue[11] = amount;

                    break;
                case 2:
                    retValue[0] = amount;
                    retValue[3] = amount;
                    retValue[6] = amount;
                    retValue[9] = amount;

                    break;
                case 1:
                    retValue[0] = amount;
                    retValue[6] = amount;

                    break;
                default:
                    retValue[0] = amount;

                    break;
            }

            return retValue;
        }

        /// <summary>
        /// Same placement as ModalTransStart, but in the last month of each payment period.
        /// </summary>
        private decimal[] ModalTransEnd(int mode, decimal amount)
        {
            decimal[] retValue = new decimal[12];

            switch (mode)
            {
                case 3:
                    retValue[0] = amount;
                    retValue[1] = amount;
                    retValue[2] = amount;
                    retValue[3] = amount;
                    retValue[4] = amount;
                    retValue[5] = amount;
                    retValue[6] = amount;
                    retValue[7] = amount;
                    retValue[8] = amount;
                    retValue[9] = amount;
                    retValue[10] = amount;
                    retValue[11] = amount;

                    break;
                case 2:
                    retValue[2] = amount;
                    retValue[5] = amount;
                    retValue[8] = amount;
                    retValue[11] = amount;

                    break;
                case 1:
                    retValue[5] = amount;
                    retValue[11] = amount;

                    break;
                default:
                    retValue[11] = amount;

                    break;
            }

            return retValue;
        }

        private void DoExampleAnn(Packet DataPerson, Packet DataOut, string ObjCalc)
        {
            Packet p_Data = new Packet();
            Packet p_Calc = new Packet();

            p_Data["Debug"] = false;
            p_Data["Version"] = VNum;
            p_Data["DateOfProposal"] = DateOfProposal;

            p_Data["PropStateCode"] = StateCode;
            p_Data["PropStateName"] = StateName;

            p_Data["Type"] = Type;

            p_Data["ModePay"] = ModePay.Monthly;
            p_Data["AnnOption", 0] = "LifeWith10";

            p_Data["TaxMode"] = TaxMode.QualQual;

            int p_Age;

            p_Age = Math.Max(10, AgeStart);

            p_Data["ClientAnnAge"] = p_Age;
            DataOut["XAnn1Age"] = p_Age;

            p_Data["AnnPremium"] = Math.Round(TP[AgeStart], 2);
            p_Data["AnnCost"] = p_Data["AnnPremium"];

            BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, p_Data, p_Calc, "Values");

            DataOut["XAnn1GFactor"] = p_Calc["AnnFactor", 0];
            DataOut["XAnn1GFactor2"] = p_Calc["AnnFactor2", 0];
            DataOut["XAnn1GPayout"] = p_Calc["AnnPayout", 0];
            DataOut["XAnn1GPayout2"] = p_Calc["AnnPayout2", 0];

            p_Data["AnnPremium"] = Math.Round(TP[AgeStart], 2);
            p_Data["AnnCost"] = p_Data["AnnPremium"];

            BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, p_Data, p_Calc, "Values");

            DataOut["XAnn1IFactor"] = p_Calc["AnnFactor", 0];
            DataOut["XAnn1IFactor2"] = p_Calc["AnnFactor2", 0];
            DataOut["XAnn1IPayout"] = p_Calc["AnnPayout", 0];
            DataOut["XAnn1IPayout2"] = p_Calc["AnnPayout2", 0];

            int wk_age_70 = Math.Min(Math.Max(70, AgeStart + 10), Type == 1 ? 90 : 95);

            p_Data["ClientAnnAge"] = wk_age_70;
            DataOut["XAnn2Age"] = wk_age_70;

            p_Data["AnnPremium"] = Math.Round(TP[AgeStart], 2);
            p_Data["AnnCost"] = p_Data["AnnPremium"];

            BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, p_Data, p_Calc, "Values");

            DataOut["XAnn2GFactor"] = p_Calc["AnnFactor", 0];
            DataOut["XAnn2GFactor2"] = p_Calc["AnnFactor2", 0];
            DataOut["XAnn2GPayout"] = p_Calc["AnnPayout", 0];
            DataOut["XAnn2GPayout2"] = p_Calc["AnnPayout2", 0];

            p_Data["AnnPremium"] = Math.Round(TP[AgeStart], 2);
            p_Data["AnnCost"] = p_Data["AnnPremium"];

            BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, p_Data, p_Calc, "Values");

            DataOut["XAnn2IFactor"] = p_Calc["AnnFactor", 0];
            DataOut["XAnn2IFactor2"] = p_Calc["AnnFactor2", 0];
            DataOut["XAnn2IPayout"] = p_Calc["AnnPayout", 0];
            DataOut["XAnn2IPayout2"] = p_Calc["AnnPayout2", 0];

            int wk_age_85 = Type == 1 ? 90 : 95;

            p_Data["ClientAnnAge"] = wk_age_85;
            DataOut["XAnn3Age"] = wk_age_85;

            p_Data["AnnPremium"] = Math.Round(TP[AgeStart], 2);
            p_Data["AnnCost"] = p_Data["AnnPremium"];

            BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, p_Data, p_Calc, "Values");

            DataOut["XAnn3GFactor"] = p_Calc["AnnFactor", 0];
            DataOut["XAnn3GFactor2"] = p_Calc["AnnFactor2", 0];
            DataOut["XAnn3GPayout"] = p_Calc["AnnPayout", 0];
            DataOut["XAnn3GPayout2"] = p_Calc["AnnPayout2", 0];

            p_Data["AnnPremium"] = Math.Round(TP[AgeStart], 2);
            p_Data["AnnCost"] = p_Data["AnnPremium"];

            BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, p_Data, p_Calc, "Values");

            DataOut["XAnn3IFactor"] = p_Calc["AnnFactor", 0];
            DataOut["XAnn3IFactor2"] = p_Calc["AnnFactor2", 0];
            DataOut["XAnn3IPayout"] = p_Calc["AnnPayout", 0];
            DataOut["XAnn3IPayout2"] = p_Calc["AnnPayout2", 0];

            // The tax rate and payment mode come from the last run.
            DataOut["XAnnTaxRate"] = p_Calc["AnnTaxRate"];

            DataOut["XAnnPayMode"] = p_Data["ModePay"];
        }
    }
}
