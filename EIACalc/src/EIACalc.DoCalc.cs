/*
 * Runs one request against an indexed annuity product, with the trimmed, upper-cased Action
 * choosing among five things: a history-range query, a product summary (GETINFO), a solve-for
 * search (FIND), a full year-by-year projection (VALUES) or a per-strategy analysis. DoCalc reads
 * product rules from Profile, client facts from DataPerson and request settings from DataIn,
 * validates them, and stores everything in instance fields that the other partial-class methods
 * read later, such as LoadEquityParam, LoadHistory, DoHistory, DoValues and StrategyAnalysis.
 * Order matters: strategy slots, bonuses, surrender charges, income riders, RMD factors and the
 * market history window must all be set before the action branch runs. Results go into DataOut as
 * named scalars and age-indexed arrays. An exception raised inside the main try block is passed to
 * the Debug object instead of being rethrown.
 */
using System;
using System.Collections;
using Library;

namespace EIACalc
{
    public partial class EIACalc : ProdCalc
    {
        /// <summary>
        /// Fills DataOut for one request. Action is trimmed and upper-cased before every
        /// comparison, so " values" and "VALUES" mean the same request. An Action that is blank
        /// after trimming throws before the try block starts, which makes it the only validation
        /// failure here that reaches the caller as an exception. Every later throw is caught at the
        /// end and passed to TheDebug.Exception, so callers must look at the debug output rather
        /// than expect an exception.
        /// </summary>
        public override void DoCalc(ProdProfile Profile, Packet DataPerson, Packet DataIn, Packet DataOut, string Action)
        {
            if (Action.Trim().Length == 0)
            {
                throw (new Exception("\"Action\" not valid"));
            }
            // GETINFO turns on estimate mode, which lets most range checks pass silently so a
            // product summary can still be returned for incomplete or out-of-range input. The
            // checks on ClientSex, Type, ModePrem, ModeWith, IncomeMode and the LIBR settings do
            // not look at this flag and still throw.
            bool estimate = false;
            if (Action.Trim().ToUpper() == "GETINFO")
            {
                estimate = true;
            }

            // These lookup tables are refilled on every call. Frequency maps a mode index to
            // periods per year: 0 gives 1, 1 gives 2, 2 gives 4 and 3 gives 12. It divides the
            // flexible premium minimum and the rider income later on. IndexType turns Type 0 or 1
            // into the segment of the Outlay(...) keys, so Type 1 reads
            // "Outlay(Qualified).MinBalance".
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

            // Output starts empty, apart from the calculator's version number, on every path
            // except the HISTORY early return.
            DataOut.Reset();
            DataOut["Version"] = this.VNum;
            string cDebug = string.Empty;

            //---Open debug file

            if (DataIn.GetBoolean("Debug"))
            {
                // A debug file path is built only when DataIn asks for Debug and the action is
                // VALUES. In every other case cDebug stays empty when the Debug object is
                // constructed, and the later AppendText, Exception and EndOfData calls all go
                // through that same object.
                switch (Action.Trim().ToUpper())
                {
                    case "VALUES":
                        cDebug = this.RPath + "Debug.txt";
                        DataOut["Debug"] = cDebug;
                        break;
                }
            }
            TheDebug = new Debug(cDebug);

            // HomeOffice turns off the premium and withdrawal amount range checks further down. It
            // has no effect on the age, state, allocation or mode checks.
            bool isHomeOffice = DataIn.GetBoolean("HomeOffice");
            try
            {
                //---Read history
                if (this.TheDebug != null)
                {
                    this.TheDebug.AppendText("\r\nRead S&P 500 History...\r\n");
                }
                // TheRate and the ResLoad instance R are created fresh for each request. R is the
                // loader handed to LoadHistory and LoadOverride, and it reads a LIBR rate file
                // into TheRate when the chosen rider names one.
                TheRate = new Rate();
                ResLoad R = new ResLoad();

                // The two history series and the Override table are rebuilt on every call, so
                // nothing loaded for an earlier request carries over into this one.
                HistorySP500 = new ArrayList();
                HistoryGLD = new ArrayList();

                Override = new Hashtable();

                // HISTORY only reports the date span of the two loaded series and the configured
                // year counts, then closes the debug output and returns. It skips all product
                // validation, so it works without a valid state, age or premium.
                if (Action.Trim().ToUpper() == "HISTORY")
                {
                    LoadHistory(R);
                    // Each series must hold at least one entry. Indexing an empty ArrayList
                    // throws, and the catch below routes that error to the debug output instead of
                    // DataOut.
                    DateTime tDateOfStart = ((HistoryValue)HistorySP500[0]).the_date;
                    DateTime tDateOfStop = ((HistoryValue)HistorySP500[HistorySP500.Count - 1]).the_date;
                    DateTime tDateOfStart2 = ((HistoryValue)HistoryGLD[0]).the_date;
                    DateTime tDateOfStop2 = ((HistoryValue)HistoryGLD[HistoryGLD.Count - 1]).the_date;
                    DataOut.Reset();
                    DataOut["HistorySP500Start"] = tDateOfStart;
                    DataOut["HistorySP500Stop"] = tDateOfStop;
                    DataOut["HistoryGLDStart"] = tDateOfStart2;
                    DataOut["HistoryGLDStop"] = tDateOfStop2;
                    DataOut["YearsShow"] = this.years_show;
                    DataOut["YearsWindow"] = this.years_window;
                    TheDebug.EndOfData();
                    return;
                }
                
                //---Validate Product

                if (this.TheDebug != null)
                {
                    this.TheDebug.AppendText("\r\nValidate Product...\r\n");
                }
                // Product identity and timing come from the profile. BOY is true for any nonzero
                // profile value, and it later decides whether FIND reads the underscore-prefixed
                // value arrays or the plain ones.
                ProdIndex = Profile.GetString("Index");
                ProdCompany = Profile.GetString("Company");
                BOY = (Profile.GetInt32("BOY") == 0 ? (int)0 : (int)1) != 0;
                Today = DateTime.Today;
                DateOfProposal = Today;

                // The proposal date defaults to today unless the request supplies one. It drives
                // the age calculation, the LIBR list filtering and the latest year of the market
                // history window.
                if (DataIn.TestValue("DateOfProposal"))
                {
                    DateOfProposal = DataIn.GetDateTime("DateOfProposal");
                }

                object oDateOn = Profile.GetData("DateOn");
                object oDateOff = Profile.GetData("DateOff");

                bool isActive = false;

                if (oDateOn is DateTime && DateOfProposal >= (DateTime)oDateOn)
                {
                    if (oDateOff is DateTime && DateOfProposal >= (DateTime)oDateOff)
                    {
                        isActive = true;
                    }
                }
                else
                {
                    isActive = true;
                }
                if (isActive)
                {
                    if (!estimate)
                    {
                        throw (new Exception("Product \"" + ProdIndex + "\" not active on " + DateOfProposal.ToString("d")));
                    }
                }
                // The state code is trimmed and upper-cased so it matches the "State().XX" keys. A
                // zero entry means the product is not sold there, which throws unless in estimate
                // mode, and inState is echoed as StateApproval by GETINFO.
                StateCode = DataIn.GetString("PropStateCode").Trim().ToUpper();
                StateName = DataIn.GetString("PropStateName");
                bool inState = true;
                if (Profile.GetInt32("State()." + StateCode) == 0)
                {
                    inState = false;
                    if (!estimate)
                    {
                        throw (new Exception("Product \"" + ProdIndex + "\" not available in state \"" + StateCode + "\""));
                    }
                }
                // Most rule groups are read with a prefix. When the "StateSpecific(XX)." version
                // of a group has a Root key that prefix is used; otherwise the prefix is reset to
                // empty and the generic group is read. This test is repeated, group by group,
                // throughout the method.
                specific = "StateSpecific(" + StateCode + ").";

                // Issue age comes from the date of birth when one is given. Age().Mode 1 uses the
                // nearest birthday and any other mode uses the last birthday. Without a DOB the
                // ClientAge integer is taken as given.
                if (DataPerson.TestValue("ClientDOB"))
                {
                    DateTime DOB = DataPerson.GetDateTime("ClientDOB");
                    switch (Profile.GetInt32("Age().Mode"))
                    {
                        case 1:
                            AgeStart = PersonAge.CalcAgeNearest(DOB, DateOfProposal);
                            break;
                        default:
                            AgeStart = PersonAge.CalcAgeLast(DOB, DateOfProposal);
                            break;
                    }
                }
                else
                {
                    AgeStart = DataPerson.GetInt32("ClientAge");
                }
                // The issue-age window is inclusive at both ends. With IssueMin 40 and IssueMax
                // 85, ages 40 and 85 pass and 86 throws unless in estimate mode.
                int issueMin = Profile.GetInt32("Age().IssueMin");
                int issueMax = Profile.GetInt32("Age().IssueMax");
                if (AgeStart < issueMin || AgeStart > issueMax)
                {
                    if (!estimate)
                    {
                        throw (new Exception("Product \"" + ProdIndex + "\" not available at age " + AgeStart.ToString()));
                    }
                }
                // The guarantee period, guarantee years and principal setting come from the
                // state-specific Guarantee() group when it exists, otherwise from the generic one.
                string prefix = specific;
                if (!Profile.Exists(prefix + "Guarantee().Root"))
                {
                    prefix = string.Empty;
                }

                Period = Profile.GetInt32(prefix + "Guarantee().Period");
                GYearsDeclared = Profile.GetInt32(prefix + "Guarantee().Years");
                GYearsIndexed = Profile.GetInt32(prefix + "Guarantee().Years");
                Principal = Profile.GetInt32(prefix + "Guarantee().Principal");

                // AgeStop marks the end of the illustrated span: AgeStart plus Age().Years, or
                // plus 15 when the profile gives 0. For AgeStart 62 and Years 0 that is 77.
                // AgeExpire is read separately and bounds the premium, withdrawal, RMD and output
                // loops.
                int years = Profile.GetInt32("Age().Years");
                if (years == 0)
                {
                    years = 15;
                }
                AgeStop = AgeStart + years;
                AgeExpire = Profile.GetInt32("Age().Expire");

                // Sex must be 0 or 1. This check ignores estimate mode, so even GETINFO fails on
                // any other value.
                Sex = DataPerson.GetInt32("ClientSex");
                if (Sex < 0 || Sex > 1)
                {
                    throw (new Exception("Invalid \"ClientSex\""));
                }

                if (this.TheDebug != null)
                {
                    this.TheDebug.AppendText("\r\nRead Product Parameters...\r\n");
                }
                // Type must be 0 or 1 because it indexes the two-entry IndexType table when Outlay
                // keys are built. This check also ignores estimate mode.
                Type = DataIn.GetInt32("Type");
                if (Type < 0 || Type > 1)
                {
                    throw (new Exception("Invalid \"Type\""));
                }
                // NonMVA is set purely by whether the product index string contains "NonMVA"
                // anywhere.
                NonMVA = false;
                if (ProdIndex.IndexOf("NonMVA") != -1)
                {
                    NonMVA = true;
                }
                // The declared-rate bucket is blocked only when the profile has a State(DR) table
                // and this state's entry in it is zero. Without the table, NoDR stays false for
                // every state.
                NoDR = false;
                if (Profile.Exists("State(DR).Root"))
                {
                    if (Profile.GetInt32("State(DR)." + StateCode) == 0)
                    {
                        NoDR = true;
                    }
                }
                GRateDeclared = 0;
                GEscDeclared.Initialize();

                IRateDeclared = 0;
                IEscDeclared.Initialize();

                // The guaranteed declared rate is looked up per state from StateRate() directly,
                // with no state-specific prefix fallback.
                GRateDeclared = Profile.GetDecimal("StateRate()." + StateCode);

                prefix = specific;
                if (!Profile.Exists(prefix + "InterestRate().Root"))
                {
                    prefix = string.Empty;
                }
                // The illustrated declared rate comes from the prefixed InterestRate() group. A
                // request may override it, but the override is floored at the guaranteed rate: an
                // override of 1.00 with GRateDeclared 1.50 becomes 1.50.
                IRateDeclared = Profile.GetDecimal(prefix + "InterestRate().Rate");
                if (DataIn.TestValue("OverrideIRate"))
                {
                    IRateDeclared = DataIn.GetDecimal("OverrideIRate");
                    IRateDeclared = Math.Max(IRateDeclared, GRateDeclared);
                }
                // Per-year escalation amounts are read as Year_1, Year_2 and so on, one for each
                // slot of IEscDeclared. They are then copied onto GEscDeclared, so the guaranteed
                // basis uses the same escalation as the illustrated one.
                if (Profile.Exists(prefix + "InterestRate().Escalate().Root"))
                {
                    for (int year = 0; year < IEscDeclared.Length; year++)
                    {
                        IEscDeclared[year] = Profile.GetDecimal(prefix + "InterestRate().Escalate().Year_" + (year + 1).ToString());
                    }
                }
                IEscDeclared.CopyTo(GEscDeclared, 0);

                // The five strategy slots have their method names, display names, profile packets
                // and scalar rate fields cleared before loading. A slot this profile does not fill
                // is left with an empty CalcMethod, which STRATEGYANALYSIS treats as unused.
                CalcMethod0 = string.Empty;
                CalcMethod1 = string.Empty;
                CalcMethod2 = string.Empty;
                CalcMethod3 = string.Empty;
                CalcMethod4 = string.Empty;

                MethodName0 = string.Empty;
                MethodName1 = string.Empty;
                MethodName2 = string.Empty;
                MethodName3 = string.Empty;
                MethodName4 = string.Empty;

                Strategy0 = new Packet();
                Strategy1 = new Packet();
                Strategy2 = new Packet();
                Strategy3 = new Packet();
                Strategy4 = new Packet();

                GRateIndexed0Fixed = 0;
                GRateIndexed0Part = 0;
                GRateIndexed0Spread = 0;
                GRateIndexed0BaseInt = 0;
                GRateIndexed0Base = 0;
                GRateIndexed0CapInt = 0;
                GRateIndexed0Cap = 0;
                GRateIndexed0CapBail = 0;
                GRateIndexed0Guar = 0;
                GRateIndexed0Zero = false;
                GEscIndexed0Cap.Initialize();

                GRateIndexed1Fixed = 0;
                GRateIndexed1Part = 0;
                GRateIndexed1Spread = 0;
                GRateIndexed1BaseInt = 0;
                GRateIndexed1Base = 0;
                GRateIndexed1CapInt = 0;
                GRateIndexed1Cap = 0;
                GRateIndexed1CapBail = 0;
                GRateIndexed1Guar = 0;
                GRateIndexed1Zero = false;
                GEscIndexed1Cap.Initialize();

                GRateIndexed2Fixed = 0;
                GRateIndexed2Part = 0;
                GRateIndexed2Spread = 0;
                GRateIndexed2BaseInt = 0;
                GRateIndexed2Base = 0;
                GRateIndexed2CapInt = 0;
                GRateIndexed2Cap = 0;
                GRateIndexed2CapBail = 0;
                GRateIndexed2Guar = 0;
                GRateIndexed2Zero = false;
                GEscIndexed2Cap.Initialize();

                GRateIndexed3Fixed = 0;
                GRateIndexed3Part = 0;
                GRateIndexed3Spread = 0;
                GRateIndexed3BaseInt = 0;
                GRateIndexed3Base = 0;
                GRateIndexed3CapInt = 0;
                GRateIndexed3Cap = 0;
                GRateIndexed3CapBail = 0;
                GRateIndexed3Guar = 0;
                GRateIndexed3Zero = false;
                GEscIndexed3Cap.Initialize();

                GRateIndexed4Fixed = 0;
                GRateIndexed4Part = 0;
                GRateIndexed4Spread = 0;
                GRateIndexed4BaseInt = 0;
                GRateIndexed4Base = 0;
                GRateIndexed4CapInt = 0;
                GRateIndexed4Cap = 0;
                GRateIndexed4CapBail = 0;
                GRateIndexed4Guar = 0;
                GRateIndexed4Zero = false;
                GEscIndexed4Cap.Initialize();

                IRateIndexed0Fixed = 0;
                IRateIndexed0Part = 0;
                IRateIndexed0Spread = 0;
                IRateIndexed0BaseInt = 0;
                IRateIndexed0Base = 0;
                IRateIndexed0CapInt = 0;
                IRateIndexed0Cap = 0;
                IRateIndexed0CapBail = 0;
                IRateIndexed0Guar = 0;
                IRateIndexed0Zero = false;
                IEscIndexed0Cap.Initialize();

                IRateIndexed1Fixed = 0;
                IRateIndexed1Part = 0;
                IRateIndexed1Spread = 0;
                IRateIndexed1BaseInt = 0;
                IRateIndexed1Base = 0;
                IRateIndexed1CapInt = 0;
                IRateIndexed1Cap = 0;
                IRateIndexed1CapBail = 0;
                IRateIndexed1Guar = 0;
                IRateIndexed1Zero = false;
                IEscIndexed1Cap.Initialize();

                IRateIndexed2Fixed = 0;
                IRateIndexed2Part = 0;
                IRateIndexed2Spread = 0;
                IRateIndexed2BaseInt = 0;
                IRateIndexed2Base = 0;
                IRateIndexed2CapInt = 0;
                IRateIndexed2Cap = 0;
                IRateIndexed2CapBail = 0;
                IRateIndexed2Guar = 0;
                IRateIndexed2Zero = false;
                IEscIndexed2Cap.Initialize();

                IRateIndexed3Fixed = 0;
                IRateIndexed3Part = 0;
                IRateIndexed3Spread = 0;
                IRateIndexed3BaseInt = 0;
                IRateIndexed3Base = 0;
                IRateIndexed3CapInt = 0;
                IRateIndexed3Cap = 0;
                IRateIndexed3CapBail = 0;
                IRateIndexed3Guar = 0;
                IRateIndexed3Zero = false;
                IEscIndexed3Cap.Initialize();

                IRateIndexed4Fixed = 0;
                IRateIndexed4Part = 0;
                IRateIndexed4Spread = 0;
                IRateIndexed4BaseInt = 0;
                IRateIndexed4Base = 0;
                IRateIndexed4CapInt = 0;
                IRateIndexed4Cap = 0;
                IRateIndexed4CapBail = 0;
                IRateIndexed4Guar = 0;
                IRateIndexed4Zero = false;
                IEscIndexed4Cap.Initialize();

                // The premium is read this early because strategy key-rate bonuses and the equity
                // parameter loads compare against it.
                Decimal premium = DataIn.GetDecimal("Premium");
                int idx = 0;

                // Whether strategies are read state-specifically is decided only by whether
                // "IndexStrategy(0)" exists under the state prefix. Every later strategy index is
                // then read under that same prefix.
                prefix = specific;
                if (!Profile.Exists(prefix + "IndexStrategy(0).Root"))
                {
                    prefix = string.Empty;
                }
                int strategyIdx = 0;
                // The loop walks IndexStrategy(0), (1), (2) and so on until an index has no Root.
                // Disabled strategies, and those whose own State() table excludes this state, are
                // skipped without taking a slot. The rest are packed into slots 0 to 4 in the
                // order they are found.
                while (true)
                {
                    string path = prefix + "IndexStrategy(" + strategyIdx.ToString() + ").";
                    if (!Profile.Exists(path + "Root"))
                    {
                        break;
                    }
                    if (Profile.GetBoolean(path + "Enabled"))
                    {
                        bool shouldLoad = true;
                        // A strategy with no State() table is loaded in every state. One with a
                        // table is loaded only where this state's entry is nonzero.
                        if (Profile.Exists(path + "State().Root") && Profile.GetInt32(path + "State()." + StateCode) == 0)
                        {
                            shouldLoad = false;
                        }
                        if (shouldLoad)
                        {
                            string strategyMethod = Profile.GetString(path + "Method");
                            string strategyName = Profile.GetString(path + "Name");
                            // prof collects display fields for one strategy. It becomes Strategy0
                            // to Strategy4 and is echoed to DataOut as a nested packet.
                            Packet prof = new Packet();

                            prof["MethodType"] = Profile.GetString(path + "MethodType");
                            prof["MethodSpan"] = Profile.GetInt32(path + "MethodSpan");
                            prof["MethodName"] = Profile.GetString(path + "MethodName");
                            prof["MethodIndexed"] = Profile.GetBoolean(path + "MethodIndexed");
                            prof["FundType"] = Profile.GetString(path + "FundType");
                            prof["FundName"] = Profile.GetString(path + "FundName");
                            prof["FundDescription"] = Profile.GetString(path + "FundDescription");
                            prof["FundIndex"] = Profile.GetString(path + "FundIndex");

                            // The key rate shown for a strategy is the illustrated equity field
                            // named by KeyRateField. A premium bonus is added when the strategy
                            // has a BonusAmount for that field and the premium reaches its Amount.
                            // With a cap of 5.00 and a bonus Rate of 0.50 on a qualifying premium,
                            // KeyRateValue is 5.50.
                            string keyRateField = Profile.GetString(path + "KeyRateField");
                            int keyRatePrecision = Profile.GetInt32(path + "KeyRatePrecision");
                            Decimal keyRateValue = Profile.GetDecimal(path + "Equity(Illustrated)." + keyRateField);
                            if (Profile.Exists(path + "Equity(Illustrated).BonusAmount(" + keyRateField + ").Root") && premium >= Profile.GetDecimal(path + "Equity(Illustrated).BonusAmount(" + keyRateField + ").Amount"))
                            {
                                keyRateValue += Profile.GetDecimal(path + "Equity(Illustrated).BonusAmount(" + keyRateField + ").Rate");
                            }
                            // The key rate is formatted to KeyRatePrecision places, and each
                            // "$Rate" placeholder in the suffix, caption and feature text is
                            // replaced with that formatted string.
                            string keyRateText = TextForm.SetPercent(keyRateValue, keyRatePrecision);
                            prof["KeyRateField"] = keyRateField;
                            prof["KeyRatePrecision"] = keyRatePrecision;
                            prof["KeyRateValue"] = keyRateValue;
                            prof["KeyRateText"] = keyRateText;
                            prof["KeyFeatureSuffix"] = Profile.GetString(path + "KeyFeatureSuffix").Replace("$Rate", keyRateText);
                            prof["KeyFeatureCaption"] = Profile.GetString(path + "KeyFeatureCaption").Replace("$Rate", keyRateText);
                            prof["KeyFeatureText"] = Profile.GetString(path + "KeyFeatureText").Replace("$Rate", keyRateText);
                            
                            prof["MethodType"] = Profile.GetString(path + "MethodType");
                            prof["MethodName"] = Profile.GetString(path + "MethodName");
                            prof["FundType"] = Profile.GetString(path + "FundType");
                            prof["FundName"] = Profile.GetString(path + "FundName");

                            if (idx == 0)
                            {
                                CalcMethod0 = strategyMethod;
                                MethodName0 = strategyName;
                                Strategy0 = prof;
                                LoadEquityParam(Profile, path + "Equity(Guaranteed)", premium, ref GRateIndexed0Fixed, ref GRateIndexed0Part, ref GRateIndexed0Spread, ref GRateIndexed0BaseInt, ref GRateIndexed0Base, ref GRateIndexed0CapInt, ref GRateIndexed0Cap, ref GRateIndexed0CapBail, ref GRateIndexed0Guar, ref GRateIndexed0Zero, GEscIndexed0Cap);
                                LoadEquityParam(Profile, path + "Equity(Illustrated)", premium, ref IRateIndexed0Fixed, ref IRateIndexed0Part, ref IRateIndexed0Spread, ref IRateIndexed0BaseInt, ref IRateIndexed0Base, ref IRateIndexed0CapInt, ref IRateIndexed0Cap, ref IRateIndexed0CapBail, ref IRateIndexed0Guar, ref IRateIndexed0Zero, IEscIndexed0Cap);
                                IEscIndexed0Cap.CopyTo(GEscIndexed0Cap, 0);
                            }

                            if (idx == 1)
                            {
                                CalcMethod1 = strategyMethod;
                                MethodName1 = strategyName;
                                Strategy1 = prof;
                                LoadEquityParam(Profile, path + "Equity(Guaranteed)", premium, ref GRateIndexed1Fixed, ref GRateIndexed1Part, ref GRateIndexed1Spread, ref GRateIndexed1BaseInt, ref GRateIndexed1Base, ref GRateIndexed1CapInt, ref GRateIndexed1Cap, ref GRateIndexed1CapBail, ref GRateIndexed1Guar, ref GRateIndexed1Zero, GEscIndexed1Cap);
                                LoadEquityParam(Profile, path + "Equity(Illustrated)", premium, ref IRateIndexed1Fixed, ref IRateIndexed1Part, ref IRateIndexed1Spread, ref IRateIndexed1BaseInt, ref IRateIndexed1Base, ref IRateIndexed1CapInt, ref IRateIndexed1Cap, ref IRateIndexed1CapBail, ref IRateIndexed1Guar, ref IRateIndexed1Zero, IEscIndexed1Cap);
                                IEscIndexed1Cap.CopyTo(GEscIndexed1Cap, 0);
                            }
                            if (idx == 2)
                            {
                                CalcMethod2 = strategyMethod;
                                MethodName2 = strategyName;
                                Strategy2 = prof;
                                LoadEquityParam(Profile, path + "Equity(Guaranteed)", premium, ref GRateIndexed2Fixed, ref GRateIndexed2Part, ref GRateIndexed2Spread, ref GRateIndexed2BaseInt, ref GRateIndexed2Base, ref GRateIndexed2CapInt, ref GRateIndexed2Cap, ref GRateIndexed2CapBail, ref GRateIndexed2Guar, ref GRateIndexed2Zero, GEscIndexed2Cap);
                                LoadEquityParam(Profile, path + "Equity(Illustrated)", premium, ref IRateIndexed2Fixed, ref IRateIndexed2Part, ref IRateIndexed2Spread, ref IRateIndexed2BaseInt, ref IRateIndexed2Base, ref IRateIndexed2CapInt, ref IRateIndexed2Cap, ref IRateIndexed2CapBail, ref IRateIndexed2Guar, ref IRateIndexed2Zero, IEscIndexed2Cap);
                                IEscIndexed2Cap.CopyTo(GEscIndexed2Cap, 0);
                            }
                            if (idx == 3)
                            {
                                CalcMethod3 = strategyMethod;
                                MethodName3 = strategyName;
                                Strategy3 = prof;
                                LoadEquityParam(Profile, path + "Equity(Guaranteed)", premium, ref GRateIndexed3Fixed, ref GRateIndexed3Part, ref GRateIndexed3Spread, ref GRateIndexed3BaseInt, ref GRateIndexed3Base, ref GRateIndexed3CapInt, ref GRateIndexed3Cap, ref GRateIndexed3CapBail, ref GRateIndexed3Guar, ref GRateIndexed3Zero, GEscIndexed3Cap);
                                LoadEquityParam(Profile, path + "Equity(Illustrated)", premium, ref IRateIndexed3Fixed, ref IRateIndexed3Part, ref IRateIndexed3Spread, ref IRateIndexed3BaseInt, ref IRateIndexed3Base, ref IRateIndexed3CapInt, ref IRateIndexed3Cap, ref IRateIndexed3CapBail, ref IRateIndexed3Guar, ref IRateIndexed3Zero, IEscIndexed3Cap);
                                IEscIndexed3Cap.CopyTo(GEscIndexed3Cap, 0);
                            }
                            if (idx == 4)
                            {
                                CalcMethod4 = strategyMethod;
                                MethodName4 = strategyName;
                                Strategy4 = prof;
                                LoadEquityParam(Profile, path + "Equity(Guaranteed)", premium, ref GRateIndexed4Fixed, ref GRateIndexed4Part, ref GRateIndexed4Spread, ref GRateIndexed4BaseInt, ref GRateIndexed4Base, ref GRateIndexed4CapInt, ref GRateIndexed4Cap, ref GRateIndexed4CapBail, ref GRateIndexed4Guar, ref GRateIndexed4Zero, GEscIndexed4Cap);
                                LoadEquityParam(Profile, path + "Equity(Illustrated)", premium, ref IRateIndexed4Fixed, ref IRateIndexed4Part, ref IRateIndexed4Spread, ref IRateIndexed4BaseInt, ref IRateIndexed4Base, ref IRateIndexed4CapInt, ref IRateIndexed4Cap, ref IRateIndexed4CapBail, ref IRateIndexed4Guar, ref IRateIndexed4Zero, IEscIndexed4Cap);
                                IEscIndexed4Cap.CopyTo(GEscIndexed4Cap, 0);
                            }
                            // idx counts every strategy that passed the Enabled and state filters.
                            // Only values 0 to 4 match a slot, but idx still advances past them.
                            idx++;
                        }
                    }
                    strategyIdx++;
                }
                // StrategiesGiven is the loaded-strategy count reported as StrategyTotal.
                // StrategiesUsed counts only the slots given a nonzero allocation.
                int StrategiesGiven = idx;

                // A market value adjustment applies only when the profile has an MVA() group, and
                // its A and B coefficients are read only in that case.
                IsMVA = false;
                if (Profile.Exists("MVA().Root"))
                {
                    IsMVA = true;
                    MVA_A = Profile.GetDecimal("MVA().A");
                    MVA_B = Profile.GetDecimal("MVA().B");
                }

                // A minimum guarantee is set up only for Minimum().Mode 1, taking its percent,
                // rate and surrender charge setting from the prefixed group. Any other mode leaves
                // HasMinimum as it was.
                prefix = specific;
                if (!Profile.Exists(prefix + "Minimum().Root"))
                {
                    prefix = string.Empty;
                }
                switch (Profile.GetInt32(prefix + "Minimum().Mode"))
                {
                    case 1:
                        HasMinimum = true;
                        MPerc = Profile.GetDecimal(prefix + "Minimum().Percent");
                        MRate = Profile.GetDecimal(prefix + "Minimum().Rate");
                        MSurrCharge = Profile.GetInt32(prefix + "Minimum().SurrCharge");
                        break;
                }

                // Free-withdrawal settings are read as-is from FreeWith(), with no state prefix
                // and no checks.
                FreeMode = Profile.GetInt32("FreeWith().Mode");
                FreeRate = Profile.GetDecimal("FreeWith().Rate");
                FreeTotal = Profile.GetInt32("FreeWith().Cumulative");
                FreeYear = Profile.GetInt32("FreeWith().Year");

                // The rate bonus uses a per-state InterestRate(XX) rate when one exists, otherwise
                // the general BonusRate().Rate. The bonus years are always taken from the general
                // group.
                if (Profile.Exists("BonusRate().Root"))
                {
                    RateBonusRate = Profile.GetDecimal("BonusRate().Rate");
                    if (Profile.Exists("BonusRate().InterestRate(" + StateCode + ").Root"))
                    {
                        RateBonusRate = Profile.GetDecimal("BonusRate().InterestRate(" + StateCode + ").Rate");
                    }
                    RateBonusYears = Profile.GetInt32("BonusRate().Years");
                }

                // A premium bonus comes from the first source the profile defines, in this order:
                // a flat BonusPremium() (only where the state flag is 1), age bands in
                // BonusPremAge(n), or amount tiers in BonusPremAmount(n).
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
                    // The age bands are searched from n = 1. The first band with AgeFrom <=
                    // AgeStart < AgeTo wins, so AgeTo is exclusive: a band from 60 to 70 covers
                    // ages 60 through 69.
                    int n = 1;
                    while (true)
                    {
                        string PremAge = "BonusPremAge(" + n.ToString() + ").";
                        if (!Profile.Exists(PremAge + "Root"))
                        {
                            break;
                        }
                        int min_age = Profile.GetInt32(PremAge + "AgeFrom");
                        int max_age = Profile.GetInt32(PremAge + "AgeTo");
                        if (AgeStart >= min_age && AgeStart < max_age)
                        {
                            PremBonusRate = Profile.GetDecimal(PremAge + "Rate");
                            PremBonusYears = Profile.GetInt32(PremAge + "Years");
                            break;
                        }
                        n++;
                    }
                }
                else if (Profile.Exists("BonusPremAmount(1).Root"))
                {
                    // The amount tiers are walked upward, and each tier whose Amount the premium
                    // reaches overwrites the rate and years. The walk stops at the first tier the
                    // premium misses. With tiers at 0, 100000 and 250000 and a premium of 150000,
                    // the second tier's values are kept.
                    int n = 1;
                    while (true)
                    {
                        string PremAmt = "BonusPremAmount(" + n.ToString() + ").";
                        if (!Profile.Exists(PremAmt + "Root") || DataIn.GetDecimal("Premium") < Profile.GetDecimal(PremAmt + "Amount"))
                        {
                            break;
                        }
                        PremBonusRate = Profile.GetDecimal(PremAmt + "Rate");
                        PremBonusYears = Profile.GetInt32(PremAmt + "Years");
                        n++;
                    }
                }

                // The tier bonus has two profile forms. A single BonusAmount() applies its rate
                // when the premium reaches its Amount; otherwise numbered BonusAmount(n) tiers are
                // walked like the premium tiers above. Each form checks the state-specific prefix
                // first.
                prefix = specific;
                if (!Profile.Exists(prefix + "BonusAmount().Root"))
                {
                    prefix = string.Empty;
                }
                if (Profile.Exists(prefix + "BonusAmount().Root"))
                {
                    if (DataIn.GetDecimal("Premium") >= Profile.GetDecimal(prefix + "BonusAmount().Amount"))
                    {
                        TierBonusRate = Profile.GetDecimal(prefix + "BonusAmount().Rate");
                        TierBonusAmount = Profile.GetDecimal(prefix + "BonusAmount().Amount");
                    }
                }
                else
                {
                    prefix = specific;
                    if (!Profile.Exists(prefix + "BonusAmount(1).Root"))
                    {
                        prefix = string.Empty;
                    }
                    if (Profile.Exists(prefix + "BonusAmount(1).Root"))
                    {
                        int n = 1;
                        while (true)
                        {
                            string Tier = prefix + "BonusAmount(" + n.ToString() + ").";
                            if (!Profile.Exists(Tier + "Root") || DataIn.GetDecimal("Premium") < Profile.GetDecimal(Tier + "Amount"))
                            {
                                break;
                            }
                            TierBonusRate = Profile.GetDecimal(Tier + "Rate");
                            TierBonusAmount = Profile.GetDecimal(Tier + "Amount");
                            n++;
                        }
                    }
                }

                // The tier bonus is added after the override floor, so it always sits on top of
                // the declared rate: 3.00 plus a 0.25 tier gives 3.25.
                IRateDeclared += TierBonusRate;

                // The annuitization bonus is active only when the group exists and this state's
                // flag is exactly 1. AnnBonusYear is later compared with the contract year of the
                // annuitization age.
                if (Profile.Exists("BonusAnnuitize().Root") && Profile.GetInt32("BonusAnnuitize().State()." + StateCode) == 1)
                {
                    AnnBonusRate = Profile.GetDecimal("BonusAnnuitize().Rate");
                    AnnBonusYear = Profile.GetInt32("BonusAnnuitize().Year");
                }

                // The minimum balance depends on qualified status through IndexType[Type].
                MinBalance = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").MinBalance");

                // The surrender schedules are tried in order until one's age band (AgeFrom
                // inclusive, AgeTo exclusive) contains AgeStart. Its charges are written into SC,
                // indexed by attained age, and SurrYears counts them.
                SurrMode = Profile.GetInt32("SurrCharge().Mode");
                SurrYears = 0;
                idx = 1;
                prefix = specific;
                if (!Profile.Exists(prefix + "SurrSchedule(" + idx.ToString() + ").Root"))
                {
                    prefix = string.Empty;
                }
                while (true)
                {
                    string path = prefix + "SurrSchedule(" + idx.ToString() + ").";
                    if (!Profile.Exists(path + "Root"))
                    {
                        break;
                    }
                    int min_age = Profile.GetInt32(path + "AgeFrom");
                    int max_age = Profile.GetInt32(path + "AgeTo");
                    if (AgeStart >= min_age && AgeStart < max_age)
                    {
                        // Charges are read as Year_1, Year_2 and so on until the first zero, and
                        // SurrYears counts only the nonzero ones. For AgeStart 60 with seven
                        // nonzero years and a zero Year_8, SC[60] to SC[66] hold the charges,
                        // SC[67] holds 0 and SurrYears is 7.
                        for (int i = 1; i <= (100 - AgeStart); i++)
                        {
                            int e = AgeStart + i - 1;
                            SC[e] = Profile.GetDecimal(path + "Year_" + i.ToString());
                            if (SC[e] == 0)
                            {
                                break;
                            }
                            SurrYears++;
                        }
                        // Repeat 1 restarts the same schedule every Period years. Repeat -1 reads
                        // the repeating charges from the generic "SurrSchedule(Repeat)." group
                        // instead. Any other value leaves the schedule as a single pass.
                        bool useRepeat = false;
                        switch (Profile.GetInt32("SurrCharge().Repeat"))
                        {
                            case 1:
                                useRepeat = true;
                                break;
                            case -1:
                                path = "SurrSchedule(Repeat).";
                                useRepeat = true;
                                break;
                        }
                        if (useRepeat)
                        {
                            // Starting Period years after issue, each age takes the charge for its
                            // position within the period. With AgeStart 60 and Period 5, age 65
                            // uses Year_1, age 67 uses Year_3 and age 70 uses Year_1 again, up to
                            // AgeExpire - 1.
                            for (int e = AgeStart + Period; e < AgeExpire; e++)
                            {
                                int segment = ((e - AgeStart) % Period) + 1;
                                SC[e] = Profile.GetDecimal(path + "Year_" + segment.ToString());
                            }
                        }
                        break;
                    }
                    idx++;
                }

                // Income riders come from a single LIBR() group or from numbered LIBR(1), LIBR(2)
                // and so on. Each Append receives the proposal date, age, state and type, and the
                // list decides inside Append which riders to keep.
                MyList = new LIBRList();
                if (Profile.Exists("LIBR().Root"))
                {
                    MyList.Append(Profile, "LIBR()", DateOfProposal, AgeStart, StateCode, Type);
                }
                else
                {
                    idx = 1;
                    while (true)
                    {
                        string path = "LIBR(" + idx.ToString() + ")";
                        if (!Profile.Exists(path + ".Root"))
                        {
                            break;
                        }
                        MyList.Append(Profile, path, DateOfProposal, AgeStart, StateCode, Type);
                        idx++;
                    }
                }

                // TaxIn and TaxOut are zeroed first and only SetStateTax can change them, and it
                // is called only when the Outlay group's PremTax flag is 1.
                TaxIn = 0;
                TaxOut = 0;
                if (Profile.GetInt32("Outlay(" + IndexType[Type] + ").PremTax") == 1)
                {
                    SetStateTax();
                }
                // The tax percentages become net multipliers. A TaxIn of 2.35 gives NetIn = 1 -
                // 0.0235 = 0.9765, and a zero tax leaves the factor at 1.
                NetIn = 1;
                NetOut = 1;
                if (TaxIn != 0)
                {
                    NetIn *= (1 - TaxIn * (decimal).01);
                }
                if (TaxOut != 0)
                {
                    NetOut *= (1 - TaxOut * (decimal).01);
                }

                if (this.TheDebug != null)
                {
                    this.TheDebug.AppendText("\r\nRead Calculation Parameters...\r\n");
                }
                
                // The allocation percentages are read for the declared bucket and each of the five
                // strategy slots. Each must lie from 0 to 100 inclusive; outside estimate mode a
                // failure names the offending field.
                PercDeclared = DataIn.GetDecimal("PercDeclared"); // % to Declared Rate
                PercIndexed0 = DataIn.GetDecimal("PercIndexed0"); // % to 1st Index Rate
                PercIndexed1 = DataIn.GetDecimal("PercIndexed1"); // % to 2nd Index Rate
                PercIndexed2 = DataIn.GetDecimal("PercIndexed2"); // % to 3rd Index Rate
                PercIndexed3 = DataIn.GetDecimal("PercIndexed3"); // % to 4th Index Rate
                PercIndexed4 = DataIn.GetDecimal("PercIndexed4"); // % to 5th Index Rate

                Decimal minPercent = 0;
                Decimal maxPercent = 100;

                if (PercDeclared < minPercent || PercDeclared > maxPercent)
                {
                    if (!estimate)
                    {
                        throw (new Exception("\"PercDeclared\" must be from " + minPercent.ToString() + " to " + maxPercent.ToString()));
                    }
                }
                if (PercIndexed0 < minPercent || PercIndexed0 > maxPercent)
                {
                    if (!estimate)
                    {
                        throw (new Exception("\"PercIndexed0\" must be from " + minPercent.ToString() + " to " + maxPercent.ToString()));
                    }
                }
                if (PercIndexed1 < minPercent || PercIndexed1 > maxPercent)
                {
                    if (!estimate)
                    {
                        throw (new Exception("\"PercIndexed1\" must be from " + minPercent.ToString() + " to " + maxPercent.ToString()));
                    }
                }
                if (PercIndexed2 < minPercent || PercIndexed2 > maxPercent)
                {
                    if (!estimate)
                    {
                        throw (new Exception("\"PercIndexed2\" must be from " + minPercent.ToString() + " to " + maxPercent.ToString()));
                    }
                }
                if (PercIndexed3 < minPercent || PercIndexed3 > maxPercent)
                {
                    if (!estimate)
                    {
                        throw (new Exception("\"PercIndexed3\" must be from " + minPercent.ToString() + " to " + maxPercent.ToString()));
                    }
                }
                if (PercIndexed4 < minPercent || PercIndexed4 > maxPercent)
                {
                    if (!estimate)
                    {
                        throw (new Exception("\"PercIndexed4\" must be from " + minPercent.ToString() + " to " + maxPercent.ToString()));
                    }
                }
                // The allocations must sum to exactly 100. An all-zero request defaults to 100%
                // declared, so 0/0/0 becomes PercDeclared 100. A split of 40 declared and 50 in
                // slot 0 throws unless in estimate mode.
                Decimal PercAny = PercDeclared + PercIndexed0 + PercIndexed1 + PercIndexed2 + PercIndexed3 + PercIndexed4;
                if (PercAny == 0)
                {
                    PercAny = 100;
                    PercDeclared = 100;
                }
                if (PercAny != 100)
                {
                    if (!estimate)
                    {
                        throw (new Exception("Percent allocations must total 100%"));
                    }
                }
                // Money cannot go to the declared bucket in a state where NoDR blocked it.
                if (PercDeclared > 0 && NoDR)
                {
                    if (!estimate)
                    {
                        throw (new Exception("Declared rate not available"));
                    }
                }

                // The used-strategy count includes only slots with a nonzero allocation. A slot
                // that is loaded but given 0% does not count.
                int StrategiesUsed = 0;
                if (PercIndexed0 != 0)
                {
                    StrategiesUsed++;
                }
                if (PercIndexed1 != 0)
                {
                    StrategiesUsed++;
                }
                if (PercIndexed2 != 0)
                {
                    StrategiesUsed++;
                }
                if (PercIndexed3 != 0)
                {
                    StrategiesUsed++;
                }
                if (PercIndexed4 != 0)
                {
                    StrategiesUsed++;
                }

                // The single-premium limits come from the Outlay group for this Type, and a
                // maximum of 0 means 1,000,000.
                Premium = DataIn.GetDecimal("Premium");
                Decimal PremSingleMin = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").PremSingleMin");
                Decimal PremSingleMax = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").PremSingleMax");
                if (PremSingleMax == 0)
                {
                    PremSingleMax = 1000000;
                }
                // The maximum is cut for older clients, but never below a floor. Above age 75 it
                // becomes the larger of 750000 and 75% of itself; above 80 it is then halved with
                // a 500000 floor. A 2,000,000 limit at age 82 becomes 1,500,000, then 750,000.
                if (AgeStart > 75)
                {
                    PremSingleMax = Math.Max(750000, PremSingleMax * .75M);
                    if (AgeStart > 80)
                    {
                        PremSingleMax = Math.Max(500000, PremSingleMax * .5M);
                    }
                }
                // The single premium is range-checked when the product requires one or when one is
                // given, so a zero premium on a product that does not require one skips the check.
                // Home-office requests skip this check entirely.
                if (!isHomeOffice)
                {
                    bool PremReq = Profile.GetBoolean("Outlay(" + IndexType[Type] + ").PremSingleRequired");
                    if (PremReq || Premium > 0)
                    {
                        if (Premium < PremSingleMin || Premium > PremSingleMax)
                        {
                            if (!estimate)
                            {
                                throw (new Exception("\"Premium\" must be from " + PremSingleMin.ToString() + " to " + PremSingleMax.ToString()));
                            }
                        }
                    }
                }
                bool useMP = false;
                // Flexible premiums are enabled only for FPDA products. For every other product MP
                // is not refilled here.
                if (Profile.GetString("Type") == "FPDA")
                {
                    Flexible = true;
                }
                Decimal PremFlexMin = 0;
                Decimal PremFlexMax = 0;
                if (Flexible)
                {
                    ModePrem = DataIn.GetInt32("ModePrem");
                    if (ModePrem < 0 || ModePrem > 3)
                    {
                        throw (new Exception("Invalid \"ModePrem\""));
                    }
                    MP.Initialize();
                    // The flexible minimum is an annual figure spread over the payment mode. With
                    // a PremFlexMin of 1200 and ModePrem 3 (12 per year), each payment must be at
                    // least 100. The maximum defaults to the single-premium maximum and gets the
                    // same age reductions.
                    PremFlexMin = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").PremFlexMin") / Frequency[ModePrem];
                    PremFlexMax = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").PremFlexMax");
                    if (PremFlexMax == 0)
                    {
                        PremFlexMax = PremSingleMax;
                    }
                    if (AgeStart > 75)
                    {
                        PremFlexMax = Math.Max(750000, PremFlexMax * .75M);
                        if (AgeStart > 80)
                        {
                            PremFlexMax = Math.Max(500000, PremFlexMax * .50M);
                        }
                    }
                    // Per-age planned premiums are read for AgeStart to AgeExpire - 1. A positive
                    // amount must fall within the flexible limits unless the request is
                    // home-office, and any nonzero entry sets useMP, which a LIBR that forbids
                    // premiums later rejects.
                    for (int a = AgeStart; a < AgeExpire; a++)
                    {
                        MP[a] = DataIn.GetDecimal("MP", a);
                        if (!isHomeOffice)
                        {
                            if (MP[a] > 0)
                            {
                                if (MP[a] < PremFlexMin || MP[a] > PremFlexMax)
                                {
                                    if (!estimate)
                                    {
                                        throw (new Exception("MP[" + a.ToString() + "] must be from " + PremFlexMin.ToString() + " to " + PremFlexMax.ToString()));
                                    }
                                }
                            }
                        }
                        if (MP[a] != 0)
                        {
                            useMP = true;
                        }
                    }
                }
                // Outside estimate mode there must be money going in, either a single premium or a
                // first-year planned premium.
                if (Premium == 0 && MP[AgeStart] == 0 && !estimate)
                {
                    throw (new Exception("No premium given"));
                }

                bool useMW = false;
                // ModeWith accepts 0 to 4 as a value but must currently be 0, annual, or the
                // request throws even in estimate mode.
                ModeWith = DataIn.GetInt32("ModeWith");
                if (ModeWith < 0 || ModeWith > 4)
                {
                    throw (new Exception("Invalid \"ModeWith\""));
                }
                if (ModeWith > 0)
                {
                    throw (new Exception("\"ModeWith\" must be set to 0 (Annual)"));
                }

                MW.Initialize();
                // The withdrawal limits come from the Outlay group for this Type, and a maximum of
                // 0 means 100,000,000.
                Decimal WithMin = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").WithMin");
                Decimal WithMax = Profile.GetDecimal("Outlay(" + IndexType[Type] + ").WithMax");
                if (WithMax == 0)
                {
                    WithMax = 100000000;
                }
                // Per-age withdrawals follow the same pattern as the planned premiums: positive
                // amounts are range-checked unless home-office, and any nonzero entry sets useMW
                // for the LIBR checks.
                for (int a = AgeStart; a < AgeExpire; a++)
                {
                    MW[a] = DataIn.GetDecimal("MW", a);
                    if (!isHomeOffice)
                    {
                        if (MW[a] > 0)
                        {
                            if (MW[a] < WithMin || MW[a] > WithMax)
                            {
                                if (!estimate)
                                {
                                    throw (new Exception("MW[" + a.ToString() + "] must be from " + WithMin.ToString() + " to " + WithMax.ToString()));
                                }
                            }
                        }
                    }
                    if (MW[a] != 0)
                    {
                        useMW = true;
                    }
                }

                // The withdrawal type is normalised to upper case and defaults to "AMOUNT" when
                // left blank.
                WithType = DataIn.GetString("WithType").Trim().ToUpper();
                if (WithType.Length == 0)
                {
                    WithType = "AMOUNT";
                }

                // An RMD factor is fetched for every age from AgeStart to AgeExpire - 1 by calling
                // the RMDCalc calculator with action "ULTFactor". The same packets are reused, and
                // only ClientAge is rewritten before each call.
                Packet pcalc = new Packet();
                Packet pprof = new Packet();
                Packet pout = new Packet();
                for (int year = AgeStart; year < AgeExpire; year++)
                {
                    pcalc["ClientAge"] = year;
                    BaseCalcLoad.Invoke(RPath, "RMDCalc", pcalc, pprof, pout, "ULTFactor");
                    this.RMD[year] = pout.GetDecimal("RMDFactor");
                }

                //---Read history

                LoadHistory(R);
                // The combined history window runs from the earlier of the two series' start dates
                // to the later of their stop dates.
                DateTime tDateHistory1 = ((HistoryValue)HistorySP500[0]).the_date;
                DateTime tDateHistory2 = ((HistoryValue)HistorySP500[HistorySP500.Count - 1]).the_date;
                DateTime tDateHistory3 = ((HistoryValue)HistoryGLD[0]).the_date;
                DateTime tDateHistory4 = ((HistoryValue)HistoryGLD[HistoryGLD.Count - 1]).the_date;
                DateOfStart = tDateHistory1;
                if (DateOfStart > tDateHistory3)
                {
                    DateOfStart = tDateHistory3;
                }
                DateOfStop = tDateHistory2;
                if (DateOfStop < tDateHistory4)
                {
                    DateOfStop = tDateHistory4;
                }
                // DateOfRoof is the 31 December before the earlier of the proposal year and the
                // history stop year. DateOfMin is the 1 January after the start year. DateOfMax
                // reaches years_show years back from the roof. For proposal year P with later data
                // and years_show 10, the roof is the end of P-1 and DateOfMax is 1 January of
                // P-10.
                DateOfRoof = new DateTime(Math.Min(DateOfProposal.Year, DateOfStop.Year) - 1, 12, 31);
                DateOfMin = new DateTime(DateOfStart.Year + 1, 1, 1);
                DateOfMax = new DateTime(DateOfRoof.Year - years_show + 1, 1, 1);
                DateOfHistory = DateOfMax;
                // The history start defaults to DateOfMax. A requested date has its time part
                // dropped and is clamped into the range DateOfMin to DateOfMax.
                if (DataIn.TestValue("DateOfHistory"))
                {
                    DateOfHistory = DataIn.GetDateTime("DateOfHistory").Date;
                    if (DateOfHistory < DateOfMin)
                    {
                        DateOfHistory = DateOfMin;
                    }
                    if (DateOfHistory > DateOfMax)
                    {
                        DateOfHistory = DateOfMax;
                    }
                }

                // A history year count is worked out for all five slots, including slots whose
                // CalcMethod is empty, and each is echoed as Years0 to Years4.
                years_0 = HistoryYears(CalcMethod0, DateOfRoof, DateOfHistory, years_show);
                years_1 = HistoryYears(CalcMethod1, DateOfRoof, DateOfHistory, years_show);
                years_2 = HistoryYears(CalcMethod2, DateOfRoof, DateOfHistory, years_show);
                years_3 = HistoryYears(CalcMethod3, DateOfRoof, DateOfHistory, years_show);
                years_4 = HistoryYears(CalcMethod4, DateOfRoof, DateOfHistory, years_show);

                // An explicit IncomeMode must be 0, 1 or 2. Mode 2 quietly falls back to 0 when no
                // AnnOption array is supplied, and any other value throws.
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
                    // Without an explicit mode it is inferred from the request. A LIBR number, a
                    // LIBRCode or a LIBROption array selects rider income (1); otherwise an
                    // AnnOption array selects annuitization (2); otherwise it stays 0.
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
                if (IncomeMode == 1)
                {
                    if (MyList.Items.Count > 0)
                    {
                        // LIBR is a one-based position in the rider list, so LIBR 2 selects
                        // MyList[1]. A position with no rider throws.
                        int LIBRNum = DataIn.GetInt32("LIBR");
                        if (LIBRNum > 0)
                        {
                            MyItem = MyList[LIBRNum - 1];
                            if (MyItem == null)
                            {
                                throw (new Exception("Invalid \"LIBR\""));
                            }
                        }
                        else
                        {
                            // Without a number the rider is found by its code. A blank code takes
                            // the first rider in the list, and an unknown code throws naming that
                            // code.
                            switch (DataIn.GetString("LIBRCode").Length)
                            {
                                case 0:
                                    MyItem = MyList[0];
                                    break;
                                default:
                                    string cLIBRCode = DataIn.GetString("LIBRCode");
                                    MyItem = MyList[cLIBRCode];
                                    if (MyItem == null)
                                    {
                                        throw (new Exception("Invalid \"LIBRCode\" {Code \"" + cLIBRCode + "\" not available}"));
                                    }
                                    break;
                            }
                        }
                        // Income starts at issue when LIBRNow is set, otherwise at the requested
                        // LIBRAge.
                        LIBRNow = DataIn.GetBoolean("LIBRNow");
                        if (LIBRNow)
                        {
                            LIBRAge = AgeStart;
                        }
                        else
                        {
                            LIBRAge = DataIn.GetInt32("LIBRAge");
                        }
                        // LIBRYear is the contract year in which income starts: AgeStart 60 and
                        // LIBRAge 65 give year 6.
                        LIBRYear = LIBRAge - AgeStart + 1;
                        // The start age must lie from age_from to age_to - 1. The one exception is
                        // a rider with can_zero, which may start at issue even if AgeStart is
                        // outside that range.
                        if (LIBRAge != AgeStart || !MyItem.can_zero)
                        {
                            if (LIBRAge < MyItem.age_from || LIBRAge > (MyItem.age_to - 1))
                            {
                                throw (new Exception("Invalid \"LIBRAge\""));
                            }
                        }
                        // A rider that forbids extra premiums or withdrawals rejects any request
                        // that set a nonzero MP or MW at any age.
                        if (!MyItem.allow_prem)
                        {
                            if (useMP)
                            {
                                throw (new Exception("LIBR \"" + MyItem.code + "\" does not allow contract premiums"));
                            }
                        }
                        if (!MyItem.allow_with)
                        {
                            if (useMW)
                            {
                                throw (new Exception("LIBR \"" + MyItem.code + "\" does not allow contract withdrawals"));
                            }
                        }
                        // LIBRMode picks the rider payment frequency from the Frequency table, so
                        // it is limited to 0 through 3.
                        LIBRMode = DataIn.GetInt32("LIBRMode");
                        if (LIBRMode < 0 || LIBRMode > 3)
                        {
                            throw (new Exception("Invalid \"LIBRMode\""));
                        }
                        // The rider options to quote come from the request's LIBROption array, or
                        // default to the single "LifeOwner" option.
                        if (DataIn.TestArray("LIBROption"))
                        {
                            int os = DataIn.SizeArray("LIBROption");
                            if (os > 0)
                            {
                                for (int i = 0; i < os; i++)
                                {
                                    string opt = DataIn.GetString("LIBROption", i);
                                    LIBROption.Add(opt);
                                }
                            }
                        }
                        else
                        {
                            LIBROption.Add("LifeOwner");
                        }
                        LIBRSpouseAge = DataIn.GetInt32("LIBRSpouseAge");
                        // For riders with an insured, the older of the client and the insured must
                        // lie within the rider's insured age range, inclusive at both ends.
                        if (MyItem.has_insured)
                        {
                            LIBRInsuredAge = DataIn.GetInt32("LIBRInsuredAge");
                            int LIBRagemax = Math.Max(AgeStart, LIBRInsuredAge);
                            int LIBRagemin = MyItem.insured_min;
                            int LIBRaggmax = MyItem.insured_max;
                            if (LIBRagemax < LIBRagemin || LIBRagemax > LIBRaggmax)
                            {
                                throw (new Exception("The older of client and insured must be from age " + LIBRagemin.ToString() + " to " + LIBRaggmax.ToString()));
                            }
                        }
                        // A rider that names a rate file has it resolved under the calculator's
                        // resource path and loaded into TheRate under the "Rate" element, where
                        // GetRiderRate can read it.
                        if (MyItem.file_rate.Length > 0)
                        {
                            string cPath = ResResolve.FileName(RPath, "EIACalc.NETRes", MyItem.file_rate, "Default", ".XML");
                            TheRate.MarkupIn(R.LoadString(cPath), "Rate");
                        }
                        // Once income begins, all later planned premiums and withdrawals are
                        // forced to zero, from the age after LIBRAge up to AgeExpire - 1.
                        for (int a = LIBRAge + 1; a < AgeExpire; a++)
                        {
                            MP[a] = 0;
                            MW[a] = 0;
                        }
                    }
                    else
                    {
                        // Rider income was requested but the product offers no riders for this
                        // case.
                        throw (new Exception("Invalid \"IncomeMode\" {Rider not available}"));
                    }
                }
                // Annuitization income needs an Annuitize() group in the profile, and without one
                // the request throws.
                if (IncomeMode == 2)
                {
                    if (!Profile.Exists("Annuitize().Root"))
                    {
                        throw (new Exception("Invalid \"IncomeMode\" {Annuitization not available}"));
                    }
                }
                // All the validated setup is echoed back, so the caller can see the history
                // window, ages, rates, strategy slots and bonus settings the projection actually
                // used.
                DataOut["HistorySP500Start"] = tDateHistory1;
                DataOut["HistorySP500Stop"] = tDateHistory2;
                DataOut["HistoryGLDStart"] = tDateHistory3;
                DataOut["HistoryGLDStop"] = tDateHistory4;
                DataOut["YearsWindow"] = this.years_window;
                DataOut["YearsShow"] = this.years_show;
                DataOut["Years0"] = this.years_0;
                DataOut["Years1"] = this.years_1;
                DataOut["Years2"] = this.years_2;
                DataOut["Years3"] = this.years_3;
                DataOut["Years4"] = this.years_4;
                DataOut["DateOfHistory"] = DateOfHistory;
                DataOut["BOY"] = BOY;
                DataOut["AgeStart"] = AgeStart;
                DataOut["AgeStop"] = AgeStop;
                DataOut["AgeExpire"] = AgeExpire;
                DataOut["NonMVA"] = NonMVA;
                DataOut["NoDR"] = NoDR;
                DataOut["GRateDeclared"] = GRateDeclared;
                // EscalateOut writes an escalation array into DataOut under the given name, and is
                // used for both declared bases and for every slot's cap escalation.
                EscalateOut(GEscDeclared, "GEscDeclared", DataOut);
                DataOut["IRateDeclared"] = IRateDeclared;
                EscalateOut(IEscDeclared, "IEscDeclared", DataOut);
                DataOut["CalcMethod0"] = CalcMethod0;
                DataOut["CalcMethod1"] = CalcMethod1;
                DataOut["CalcMethod2"] = CalcMethod2;
                DataOut["CalcMethod3"] = CalcMethod3;
                DataOut["CalcMethod4"] = CalcMethod4;
                DataOut["MethodName0"] = MethodName0;
                DataOut["MethodName1"] = MethodName1;
                DataOut["MethodName2"] = MethodName2;
                DataOut["MethodName3"] = MethodName3;
                DataOut["MethodName4"] = MethodName4;
                DataOut["Strategy0"] = Strategy0;
                DataOut["Strategy1"] = Strategy1;
                DataOut["Strategy2"] = Strategy2;
                DataOut["Strategy3"] = Strategy3;
                DataOut["Strategy4"] = Strategy4;
                // StrategyTotal counts all strategies the profile loaded for this state, while
                // StrategyUsed counts only the slots given money.
                DataOut["StrategyTotal"] = StrategiesGiven;
                DataOut["StrategyUsed"] = StrategiesUsed;

                // Each slot's guaranteed and illustrated parameters are echoed under names that
                // carry the slot number, so slot 3's cap appears as GRateIndexed3Cap and
                // IRateIndexed3Cap.
                DataOut["GRateIndexed0Fixed"] = GRateIndexed0Fixed;
                DataOut["GRateIndexed0Part"] = GRateIndexed0Part;
                DataOut["GRateIndexed0Spread"] = GRateIndexed0Spread;
                DataOut["GRateIndexed0BaseInt"] = GRateIndexed0BaseInt;
                DataOut["GRateIndexed0Base"] = GRateIndexed0Base;
                DataOut["GRateIndexed0CapInt"] = GRateIndexed0CapInt;
                DataOut["GRateIndexed0Cap"] = GRateIndexed0Cap;
                DataOut["GRateIndexed0CapBail"] = GRateIndexed0CapBail;
                DataOut["GRateIndexed0Guar"] = GRateIndexed0Guar;
                DataOut["GRateIndexed0Zero"] = GRateIndexed0Zero;
                EscalateOut(GEscIndexed0Cap, "GEscIndexed0Cap", DataOut);

                DataOut["GRateIndexed1Fixed"] = GRateIndexed1Fixed;
                DataOut["GRateIndexed1Part"] = GRateIndexed1Part;
                DataOut["GRateIndexed1Spread"] = GRateIndexed1Spread;
                DataOut["GRateIndexed1BaseInt"] = GRateIndexed1BaseInt;
                DataOut["GRateIndexed1Base"] = GRateIndexed1Base;
                DataOut["GRateIndexed1CapInt"] = GRateIndexed1CapInt;
                DataOut["GRateIndexed1Cap"] = GRateIndexed1Cap;
                DataOut["GRateIndexed1CapBail"] = GRateIndexed1CapBail;
                DataOut["GRateIndexed1Guar"] = GRateIndexed1Guar;
                DataOut["GRateIndexed1Zero"] = GRateIndexed1Zero;
                EscalateOut(GEscIndexed1Cap, "GEscIndexed1Cap", DataOut);

                DataOut["GRateIndexed2Fixed"] = GRateIndexed2Fixed;
                DataOut["GRateIndexed2Part"] = GRateIndexed2Part;
                DataOut["GRateIndexed2Spread"] = GRateIndexed2Spread;
                DataOut["GRateIndexed2BaseInt"] = GRateIndexed2BaseInt;
                DataOut["GRateIndexed2Base"] = GRateIndexed2Base;
                DataOut["GRateIndexed2CapInt"] = GRateIndexed2CapInt;
                DataOut["GRateIndexed2Cap"] = GRateIndexed2Cap;
                DataOut["GRateIndexed2CapBail"] = GRateIndexed2CapBail;
                DataOut["GRateIndexed2Guar"] = GRateIndexed2Guar;
                DataOut["GRateIndexed2Zero"] = GRateIndexed2Zero;
                EscalateOut(GEscIndexed2Cap, "GEscIndexed2Cap", DataOut);

                DataOut["GRateIndexed3Fixed"] = GRateIndexed3Fixed;
                DataOut["GRateIndexed3Part"] = GRateIndexed3Part;
                DataOut["GRateIndexed3Spread"] = GRateIndexed3Spread;
                DataOut["GRateIndexed3BaseInt"] = GRateIndexed3BaseInt;
                DataOut["GRateIndexed3Base"] = GRateIndexed3Base;
                DataOut["GRateIndexed3CapInt"] = GRateIndexed3CapInt;
                DataOut["GRateIndexed3Cap"] = GRateIndexed3Cap;
                DataOut["GRateIndexed3CapBail"] = GRateIndexed3CapBail;
                DataOut["GRateIndexed3Guar"] = GRateIndexed3Guar;
                DataOut["GRateIndexed3Zero"] = GRateIndexed3Zero;
                EscalateOut(GEscIndexed3Cap, "GEscIndexed3Cap", DataOut);

                DataOut["GRateIndexed4Fixed"] = GRateIndexed4Fixed;
                DataOut["GRateIndexed4Part"] = GRateIndexed4Part;
                DataOut["GRateIndexed4Spread"] = GRateIndexed4Spread;
                DataOut["GRateIndexed4BaseInt"] = GRateIndexed4BaseInt;
                DataOut["GRateIndexed4Base"] = GRateIndexed4Base;
                DataOut["GRateIndexed4CapInt"] = GRateIndexed4CapInt;
                DataOut["GRateIndexed4Cap"] = GRateIndexed4Cap;
                DataOut["GRateIndexed4CapBail"] = GRateIndexed4CapBail;
                DataOut["GRateIndexed4Guar"] = GRateIndexed4Guar;
                DataOut["GRateIndexed4Zero"] = GRateIndexed4Zero;
                EscalateOut(GEscIndexed4Cap, "GEscIndexed4Cap", DataOut);

                DataOut["IRateIndexed0Fixed"] = IRateIndexed0Fixed;
                DataOut["IRateIndexed0Part"] = IRateIndexed0Part;
                DataOut["IRateIndexed0Spread"] = IRateIndexed0Spread;
                DataOut["IRateIndexed0BaseInt"] = IRateIndexed0BaseInt;
                DataOut["IRateIndexed0Base"] = IRateIndexed0Base;
                DataOut["IRateIndexed0CapInt"] = IRateIndexed0CapInt;
                DataOut["IRateIndexed0Cap"] = IRateIndexed0Cap;
                DataOut["IRateIndexed0CapBail"] = IRateIndexed0CapBail;
                DataOut["IRateIndexed0Guar"] = IRateIndexed0Guar;
                DataOut["IRateIndexed0Zero"] = IRateIndexed0Zero;
                EscalateOut(IEscIndexed0Cap, "IEscIndexed0Cap", DataOut);

                DataOut["IRateIndexed1Fixed"] = IRateIndexed1Fixed;
                DataOut["IRateIndexed1Part"] = IRateIndexed1Part;
                DataOut["IRateIndexed1Spread"] = IRateIndexed1Spread;
                DataOut["IRateIndexed1BaseInt"] = IRateIndexed1BaseInt;
                DataOut["IRateIndexed1Base"] = IRateIndexed1Base;
                DataOut["IRateIndexed1CapInt"] = IRateIndexed1CapInt;
                DataOut["IRateIndexed1Cap"] = IRateIndexed1Cap;
                DataOut["IRateIndexed1CapBail"] = IRateIndexed1CapBail;
                DataOut["IRateIndexed1Guar"] = IRateIndexed1Guar;
                DataOut["IRateIndexed1Zero"] = IRateIndexed1Zero;
                EscalateOut(IEscIndexed1Cap, "IEscIndexed1Cap", DataOut);

                DataOut["IRateIndexed2Fixed"] = IRateIndexed2Fixed;
                DataOut["IRateIndexed2Part"] = IRateIndexed2Part;
                DataOut["IRateIndexed2Spread"] = IRateIndexed2Spread;
                DataOut["IRateIndexed2BaseInt"] = IRateIndexed2BaseInt;
                DataOut["IRateIndexed2Base"] = IRateIndexed2Base;
                DataOut["IRateIndexed2CapInt"] = IRateIndexed2CapInt;
                DataOut["IRateIndexed2Cap"] = IRateIndexed2Cap;
                DataOut["IRateIndexed2CapBail"] = IRateIndexed2CapBail;
                DataOut["IRateIndexed2Guar"] = IRateIndexed2Guar;
                DataOut["IRateIndexed2Zero"] = IRateIndexed2Zero;
                EscalateOut(IEscIndexed2Cap, "IEscIndexed2Cap", DataOut);

                DataOut["IRateIndexed3Fixed"] = IRateIndexed3Fixed;
                DataOut["IRateIndexed3Part"] = IRateIndexed3Part;
                DataOut["IRateIndexed3Spread"] = IRateIndexed3Spread;
                DataOut["IRateIndexed3BaseInt"] = IRateIndexed3BaseInt;
                DataOut["IRateIndexed3Base"] = IRateIndexed3Base;
                DataOut["IRateIndexed3CapInt"] = IRateIndexed3CapInt;
                DataOut["IRateIndexed3Cap"] = IRateIndexed3Cap;
                DataOut["IRateIndexed3CapBail"] = IRateIndexed3CapBail;
                DataOut["IRateIndexed3Guar"] = IRateIndexed3Guar;
                DataOut["IRateIndexed3Zero"] = IRateIndexed3Zero;
                EscalateOut(IEscIndexed3Cap, "IEscIndexed3Cap", DataOut);

                DataOut["IRateIndexed4Fixed"] = IRateIndexed4Fixed;
                DataOut["IRateIndexed4Part"] = IRateIndexed4Part;
                DataOut["IRateIndexed4Spread"] = IRateIndexed4Spread;
                DataOut["IRateIndexed4BaseInt"] = IRateIndexed4BaseInt;
                DataOut["IRateIndexed4Base"] = IRateIndexed4Base;
                DataOut["IRateIndexed4CapInt"] = IRateIndexed4CapInt;
                DataOut["IRateIndexed4Cap"] = IRateIndexed4Cap;
                DataOut["IRateIndexed4CapBail"] = IRateIndexed4CapBail;
                DataOut["IRateIndexed4Guar"] = IRateIndexed4Guar;
                DataOut["IRateIndexed4Zero"] = IRateIndexed4Zero;
                EscalateOut(IEscIndexed4Cap, "IEscIndexed4Cap", DataOut);

                // The MVA, minimum guarantee and bonus details are written only when they apply:
                // IsMVA or HasMinimum true, or a bonus rate above zero. A caller should test for
                // the key instead of expecting zeros.
                DataOut["IsMVA"] = IsMVA;
                if (IsMVA)
                {
                    DataOut["MVA_A"] = MVA_A;
                    DataOut["MVA_B"] = MVA_B;
                }
                DataOut["HasMinimum"] = HasMinimum;
                if (HasMinimum)
                {
                    DataOut["MPerc"] = MPerc;
                    DataOut["MRate"] = MRate;
                    DataOut["MSurrCharge"] = MSurrCharge;
                }
                if (RateBonusRate > 0)
                {
                    DataOut["RateBonusRate"] = RateBonusRate;
                    DataOut["RateBonusYears"] = RateBonusYears;
                }
                if (PremBonusRate > 0)
                {
                    DataOut["PremBonusRate"] = PremBonusRate;
                    DataOut["PremBonusYears"] = PremBonusYears;
                }
                if (TierBonusRate > 0)
                {
                    DataOut["TierBonusRate"] = TierBonusRate;
                    DataOut["TierBonusAmount"] = TierBonusAmount;
                }
                if (AnnBonusRate > 0)
                {
                    DataOut["AnnBonusRate"] = AnnBonusRate;
                    DataOut["AnnBonusYear"] = AnnBonusYear;
                }
                DataOut["TaxIn"] = TaxIn;
                DataOut["TaxOut"] = TaxOut;
                // The guarantee settings are written twice, under the Guar* names and the shorter
                // G* names, carrying identical values.
                DataOut["GuarPeriod"] = Period;
                DataOut["GuarYearsDeclared"] = GYearsDeclared;
                DataOut["GuarYearsIndexed"] = GYearsIndexed;
                DataOut["GPeriod"] = Period;
                DataOut["GYearsDeclared"] = GYearsDeclared;
                DataOut["GYearsIndexed"] = GYearsIndexed;
                DataOut["GuarPrincipal"] = Principal;
                DataOut["MinBalance"] = MinBalance;
                DataOut["SurrYears"] = SurrYears;
                // The surrender charges are output to whichever is later, AgeExpire or the end of
                // the schedule. A schedule running past the projection still appears in full.
                for (int a = AgeStart; a < Math.Max(AgeExpire, AgeStart + SurrYears); a++)
                {
                    DataOut["SC", a] = SC[a];
                }
                if(this.TheDebug != null)
                {
                    this.TheDebug.AppendText("\r\nProcess Action...\r\n");
                }
                // The action runs only after all shared setup is done. Only GETINFO, FIND, VALUES
                // and STRATEGYANALYSIS are accepted here, because HISTORY already returned above.
                switch (Action.Trim().ToUpper())
                {
                    // GETINFO reports the product limits and rates worked out above, even when
                    // estimate mode let invalid inputs through, and then asks the rider list to
                    // add its own summary.
                    case "GETINFO":
                        DataOut["StateApproval"] = inState;
                        DataOut["AgeMin"] = issueMin;
                        DataOut["AgeMax"] = issueMax;
                        DataOut["PremSingleMin"] = PremSingleMin;
                        DataOut["PremSingleMax"] = PremSingleMax;
                        DataOut["PremFlexMin"] = PremFlexMin;
                        DataOut["PremFlexMax"] = PremFlexMax;
                        DataOut["GRate"] = GRateDeclared;
                        DataOut["IRate"] = IRateDeclared;
                        DataOut["BonusRate"] = RateBonusRate;
                        DataOut["BonusPremium"] = PremBonusRate;
                        MyList.GetInfo(DataOut);
                        break;

                    // FIND solves for one unknown amount by repeated projection: the single
                    // premium (FindType 0), planned premiums (1) or withdrawals (2). The target is
                    // a value at TargAge on the guaranteed minimum (FindBasis -1), guaranteed (0)
                    // or illustrated (1) basis. TargType picks surrender value (0) or account
                    // value (1).
                    case "FIND":
                        LoadOverride(R);
                        int FindType = DataIn.GetInt32("FindType");
                        if (FindType < 0 || FindType > 2)
                        {
                            throw (new Exception("Invalid \"FindType\""));
                        }
                        int FindBasis = DataIn.GetInt32("FindBasis");
                        if (FindBasis < -1 || FindBasis > 1)
                        {
                            throw (new Exception("Invalid \"FindBasis\""));
                        }
                        int TargType = DataIn.GetInt32("TargType");
                        if (TargType < 0 || TargType > 1)
                        {
                            throw (new Exception("Invalid \"TargType\""));
                        }
                        // A negative TargAge counts contract years from issue. With AgeStart 60,
                        // -10 means age 69. The result must still fall within AgeStart to
                        // AgeExpire - 1.
                        int TargAge = DataIn.GetInt32("TargAge");
                        if (TargAge < 0)
                        {
                            TargAge = AgeStart + (TargAge * -1) - 1;
                        }
                        if (TargAge < AgeStart || TargAge >= AgeExpire)
                        {
                            throw (new Exception("\"TargAge\" must be from " + AgeStart.ToString() + " to " + (AgeExpire - 1).ToString()));
                        }
                        // The projection is shortened to end at the target age, which also limits
                        // the MP and MW loops and the output rows below.
                        AgeExpire = TargAge + 1;
                        Decimal TargAmount = DataIn.GetDecimal("TargAmount");
                        if (TargAmount < 0)
                        {
                            throw (new Exception("Invalid \"TargAmount\""));
                        }
                        // History is prepared once before the search, because the trial amounts
                        // change only premiums or withdrawals.
                        DoHistory();
                        // The search starts with a step of 2^30 / 100 = 10737418.24 and halves it
                        // before each move, so the first move is 5368709.12 and the thirtieth is
                        // 0.01. Thirty iterations therefore settle to the cent, with a largest
                        // reachable amount of about 10.7 million.
                        int FIterations = 30;
                        Decimal Step = (decimal)(Math.Pow(2, FIterations)) / 100;
                        Decimal Discovered = 0;
                        for (int i = 0; i < FIterations; i++)
                        {
                            // The current guess is applied before each projection. For planned
                            // premiums or withdrawals, every age is re-read from the request and
                            // only ages marked with a negative input receive the guess, so fixed
                            // amounts stay as given.
                            switch (FindType)
                            {
                                case 0:
                                    Premium = Discovered;
                                    break;
                                case 1:
                                    for (int a = AgeStart; a < AgeExpire; a++)
                                    {
                                        MP[a] = DataIn.GetDecimal("MP", a);
                                        if (MP[a] < 0)
                                        {
                                            MP[a] = Discovered;
                                        }
                                    }
                                    break;
                                case 2:
                                    for (int a = AgeStart; a < AgeExpire; a++)
                                    {
                                        MW[a] = DataIn.GetDecimal("MW", a);
                                        if (MW[a] < 0)
                                        {
                                            MW[a] = Discovered;
                                        }
                                    }
                                    break;
                            }
                            // Tried is the sign of target minus projected value at TargAge: +1
                            // means the value is short, so the guess goes up. A policy that lapses
                            // at or before TargAge also gives +1. FindBasis -1 always compares the
                            // minimum surrender value and ignores TargType.
                            int Tried = 0;

                            switch (FindBasis)
                            {
                                case -1:
                                    DoValues("Guaranteed");
                                    if (GLapse > TargAge)
                                    {
                                        Tried = Math.Sign(TargAmount - (BOY ? _GMSV[TargAge] : GMSV[TargAge]));
                                    }
                                    else
                                    {
                                        Tried = +1;
                                    }
                                    break;
                                case 0:
                                    DoValues("Guaranteed");
                                    if (GLapse > TargAge)
                                    {
                                        switch (TargType)
                                        {
                                            case 0:
                                                Tried = Math.Sign(TargAmount - (BOY ? _GTSV[TargAge] : GTSV[TargAge]));
                                                break;
                                            case 1:
                                                Tried = Math.Sign(TargAmount - (BOY ? _GTAV[TargAge] : GTAV[TargAge]));
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        Tried = +1;
                                    }
                                    break;
                                case 1:
                                    DoValues("Illustrated");
                                    if (ILapse > TargAge)
                                    {
                                        switch (TargType)
                                        {
                                            case 0:
                                                Tried = Math.Sign(TargAmount - (BOY ? _ITSV[TargAge] : ITSV[TargAge]));
                                                break;
                                            case 1:
                                                Tried = Math.Sign(TargAmount - (BOY ? _ITAV[TargAge] : ITAV[TargAge]));
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        Tried = +1;
                                    }
                                    break;
                            }
                            // An exact hit ends the search early at the current guess.
                            if (Tried == 0)
                            {
                                break;
                            }
                            // A larger withdrawal lowers the value, so the direction is reversed
                            // for FindType 2: a shortfall or lapse makes the withdrawal guess go
                            // down.
                            if (FindType == 2)
                            {
                                Tried *= -1;
                            }
                            // If the first trial, with a guess of 0, already overshoots, no
                            // positive amount can help and the search stops at 0.
                            if (i == 0 & Tried == -1)
                            {
                                break;
                            }
                            // The guess moves after the projection, so the output below holds the
                            // last amount actually projected, not Discovered after its final move.
                            Step *= (decimal).5;
                            Discovered += Step * Tried;
                        }

                        // Only the solved quantity is returned, rounded to cents, with planned
                        // premiums or withdrawals listed for every age up to the target age.
                        switch (FindType)
                        {
                            case 0:
                                DataOut["Premium"] = Math.Round(Premium, 2);
                                break;
                            case 1:
                                for (int a = AgeStart; a < AgeExpire; a++)
                                {
                                    DataOut["MP", a] = Math.Round(MP[a], 2);
                                }
                                break;
                            case 2:
                                for (int a = AgeStart; a < AgeExpire; a++)
                                {
                                    DataOut["MW", a] = Math.Round(MW[a], 2);
                                }
                                break;
                        }
                        break;

                    // VALUES runs the full projection on both bases and outputs every yearly
                    // array, then adds annuitization, rider income or example-annuity data
                    // depending on IncomeMode.
                    case "VALUES":
                        LoadOverride(R);
                        DoHistory();
                        // can_message is raised only around these two DoValues calls, so FIND's
                        // repeated calls never run with it set.
                        can_message = true;
                        DoValues("Guaranteed");
                        DoValues("Illustrated");
                        can_message = false;
                        DataOut["GLapse"] = GLapse;
                        DataOut["ILapse"] = ILapse;
                        // Each array is written for every age from AgeStart to AgeExpire - 1 in
                        // two forms, plain and underscore-prefixed, each rounded to cents. Keys
                        // follow the field names, for example GTAV and _GTAV.
                        for (int a = AgeStart; a < AgeExpire; a++)
                        {
                            DataOut["ADP", a] = Math.Round(ADP[a], 2);
                            DataOut["_ADP", a] = Math.Round(_ADP[a], 2);

                            DataOut["AI0P", a] = Math.Round(AI0P[a], 2);
                            DataOut["_AI0P", a] = Math.Round(_AI0P[a], 2);

                            DataOut["AI1P", a] = Math.Round(AI1P[a], 2);
                            DataOut["_AI1P", a] = Math.Round(_AI1P[a], 2);

                            DataOut["AI2P", a] = Math.Round(AI2P[a], 2);
                            DataOut["_AI2P", a] = Math.Round(_AI2P[a], 2);

                            DataOut["AI3P", a] = Math.Round(AI3P[a], 2);
                            DataOut["_AI3P", a] = Math.Round(_AI3P[a], 2);

                            DataOut["AI4P", a] = Math.Round(AI4P[a], 2);
                            DataOut["_AI4P", a] = Math.Round(_AI4P[a], 2);

                            DataOut["AP", a] = Math.Round(AP[a], 2);
                            DataOut["_AP", a] = Math.Round(_AP[a], 2);

                            DataOut["TP", a] = Math.Round(TP[a], 2);
                            DataOut["_TP", a] = Math.Round(_TP[a], 2);

                            DataOut["GDR", a] = Math.Round(GDR[a], 2);
                            DataOut["_GDR", a] = Math.Round(_GDR[a], 2);

                            DataOut["GDAV", a] = Math.Round(GDAV[a], 2);
                            DataOut["_GDAV", a] = Math.Round(_GDAV[a], 2);

                            DataOut["GDW", a] = Math.Round(GDW[a], 2);
                            DataOut["_GDW", a] = Math.Round(_GDW[a], 2);

                            DataOut["GDI", a] = Math.Round(GDI[a], 2);
                            DataOut["_GDI", a] = Math.Round(_GDI[a], 2);

                            DataOut["GDRB", a] = Math.Round(GDRB[a], 2);
                            DataOut["_GDRB", a] = Math.Round(_GDRB[a], 2);

                            DataOut["GDCR", a] = Math.Round(GDCR[a], 2);
                            DataOut["_GDCR", a] = Math.Round(_GDCR[a], 2);

                            DataOut["GI0H", a] = Math.Round(GI0H[a], 2);
                            DataOut["_GI0H", a] = Math.Round(_GI0H[a], 2);

                            DataOut["GI0R", a] = Math.Round(GI0R[a], 2);
                            DataOut["_GI0R", a] = Math.Round(_GI0R[a], 2);

                            DataOut["GI0AV", a] = Math.Round(GI0AV[a], 2);
                            DataOut["_GI0AV", a] = Math.Round(_GI0AV[a], 2);

                            DataOut["GI0W", a] = Math.Round(GI0W[a], 2);
                            DataOut["_GI0W", a] = Math.Round(_GI0W[a], 2);

                            DataOut["GI0I", a] = Math.Round(GI0I[a], 2);
                            DataOut["_GI0I", a] = Math.Round(_GI0I[a], 2);

                            DataOut["GI0RB", a] = Math.Round(GI0RB[a], 2);
                            DataOut["_GI0RB", a] = Math.Round(_GI0RB[a], 2);

                            DataOut["GI0CR", a] = Math.Round(GI0CR[a], 2);
                            DataOut["_GI0CR", a] = Math.Round(_GI0CR[a], 2);

                            DataOut["GI1H", a] = Math.Round(GI1H[a], 2);
                            DataOut["_GI1H", a] = Math.Round(_GI1H[a], 2);

                            DataOut["GI1R", a] = Math.Round(GI1R[a], 2);
                            DataOut["_GI1R", a] = Math.Round(_GI1R[a], 2);

                            DataOut["GI1AV", a] = Math.Round(GI1AV[a], 2);
                            DataOut["_GI1AV", a] = Math.Round(_GI1AV[a], 2);

                            DataOut["GI1W", a] = Math.Round(GI1W[a], 2);
                            DataOut["_GI1W", a] = Math.Round(_GI1W[a], 2);

                            DataOut["GI1I", a] = Math.Round(GI1I[a], 2);
                            DataOut["_GI1I", a] = Math.Round(_GI1I[a], 2);

                            DataOut["GI1RB", a] = Math.Round(GI1RB[a], 2);
                            DataOut["_GI1RB", a] = Math.Round(_GI1RB[a], 2);

                            DataOut["GI1CR", a] = Math.Round(GI1CR[a], 2);
                            DataOut["_GI1CR", a] = Math.Round(_GI1CR[a], 2);

                            DataOut["GI2H", a] = Math.Round(GI2H[a], 2);
                            DataOut["_GI2H", a] = Math.Round(_GI2H[a], 2);

                            DataOut["GI2R", a] = Math.Round(GI2R[a], 2);
                            DataOut["_GI2R", a] = Math.Round(_GI2R[a], 2);

                            DataOut["GI2AV", a] = Math.Round(GI2AV[a], 2);
                            DataOut["_GI2AV", a] = Math.Round(_GI2AV[a], 2);

                            DataOut["GI2W", a] = Math.Round(GI2W[a], 2);
                            DataOut["_GI2W", a] = Math.Round(_GI2W[a], 2);

                            DataOut["GI2I", a] = Math.Round(GI2I[a], 2);
                            DataOut["_GI2I", a] = Math.Round(_GI2I[a], 2);

                            DataOut["GI2RB", a] = Math.Round(GI2RB[a], 2);
                            DataOut["_GI2RB", a] = Math.Round(_GI2RB[a], 2);

                            DataOut["GI2CR", a] = Math.Round(GI2CR[a], 2);
                            DataOut["_GI2CR", a] = Math.Round(_GI2CR[a], 2);

                            DataOut["GI3H", a] = Math.Round(GI3H[a], 2);
                            DataOut["_GI3H", a] = Math.Round(_GI3H[a], 2);

                            DataOut["GI3R", a] = Math.Round(GI3R[a], 2);
                            DataOut["_GI3R", a] = Math.Round(_GI3R[a], 2);

                            DataOut["GI3AV", a] = Math.Round(GI3AV[a], 2);
                            DataOut["_GI3AV", a] = Math.Round(_GI3AV[a], 2);

                            DataOut["GI3W", a] = Math.Round(GI3W[a], 2);
                            DataOut["_GI3W", a] = Math.Round(_GI3W[a], 2);

                            DataOut["GI3I", a] = Math.Round(GI3I[a], 2);
                            DataOut["_GI3I", a] = Math.Round(_GI3I[a], 2);

                            DataOut["GI3RB", a] = Math.Round(GI3RB[a], 2);
                            DataOut["_GI3RB", a] = Math.Round(_GI3RB[a], 2);

                            DataOut["GI3CR", a] = Math.Round(GI3CR[a], 2);
                            DataOut["_GI3CR", a] = Math.Round(_GI3CR[a], 2);

                            DataOut["GI4H", a] = Math.Round(GI4H[a], 2);
                            DataOut["_GI4H", a] = Math.Round(_GI4H[a], 2);

                            DataOut["GI4R", a] = Math.Round(GI4R[a], 2);
                            DataOut["_GI4R", a] = Math.Round(_GI4R[a], 2);

                            DataOut["GI4AV", a] = Math.Round(GI4AV[a], 2);
                            DataOut["_GI4AV", a] = Math.Round(_GI4AV[a], 2);

                            DataOut["GI4W", a] = Math.Round(GI4W[a], 2);
                            DataOut["_GI4W", a] = Math.Round(_GI4W[a], 2);

                            DataOut["GI4I", a] = Math.Round(GI4I[a], 2);
                            DataOut["_GI4I", a] = Math.Round(_GI4I[a], 2);

                            DataOut["GI4RB", a] = Math.Round(GI4RB[a], 2);
                            DataOut["_GI4RB", a] = Math.Round(_GI4RB[a], 2);

                            DataOut["GI4CR", a] = Math.Round(GI4CR[a], 2);
                            DataOut["_GI4CR", a] = Math.Round(_GI4CR[a], 2);

                            DataOut["GW", a] = Math.Round(GW[a], 2);
                            DataOut["_GW", a] = Math.Round(_GW[a], 2);

                            DataOut["GI", a] = Math.Round(GI[a], 2);
                            DataOut["_GI", a] = Math.Round(_GI[a], 2);

                            DataOut["GRR", a] = Math.Round(GRR[a], 2);
                            DataOut["_GRR", a] = Math.Round(_GRR[a], 2);

                            DataOut["GRB", a] = Math.Round(GRB[a], 2);
                            DataOut["_GRB", a] = Math.Round(_GRB[a], 2);

                            DataOut["GCR", a] = Math.Round(GCR[a], 2);
                            DataOut["_GCR", a] = Math.Round(_GCR[a], 2);

                            DataOut["GTAV", a] = Math.Round(GTAV[a], 2);
                            DataOut["_GTAV", a] = Math.Round(_GTAV[a], 2);

                            DataOut["GTMVA", a] = Math.Round(GTMVA[a], 2);
                            DataOut["_GTMVA", a] = Math.Round(_GTMVA[a], 2);

                            DataOut["GTFWA", a] = Math.Round(GTFWA[a], 2);
                            DataOut["_GTFWA", a] = Math.Round(_GTFWA[a], 2);

                            DataOut["GTSC", a] = Math.Round(GTSC[a], 2);
                            DataOut["_GTSC", a] = Math.Round(_GTSC[a], 2);

                            DataOut["GTSV", a] = Math.Round(GTSV[a], 2);
                            DataOut["_GTSV", a] = Math.Round(_GTSV[a], 2);

                            DataOut["GTSV0", a] = Math.Round(GTSV0[a], 2);
                            DataOut["_GTSV0", a] = Math.Round(_GTSV0[a], 2);

                            DataOut["GTSV1", a] = Math.Round(GTSV1[a], 2);
                            DataOut["_GTSV1", a] = Math.Round(_GTSV1[a], 2);

                            DataOut["GTRV", a] = Math.Round(GTRV[a], 2);
                            DataOut["_GTRV", a] = Math.Round(_GTRV[a], 2);

                            DataOut["GTDB", a] = Math.Round(GTDB[a], 2);
                            DataOut["_GTDB", a] = Math.Round(_GTDB[a], 2);

                            DataOut["GFAV", a] = Math.Round(GFAV[a], 2);
                            DataOut["_GFAV", a] = Math.Round(_GFAV[a], 2);

                            DataOut["GFSV", a] = Math.Round(GFSV[a], 2);
                            DataOut["_GFSV", a] = Math.Round(_GFSV[a], 2);

                            DataOut["GROP", a] = Math.Round(GROP[a], 2);
                            DataOut["_GROP", a] = Math.Round(_GROP[a], 2);

                            DataOut["GMSV", a] = Math.Round(GMSV[a], 2);
                            DataOut["_GMSV", a] = Math.Round(_GMSV[a], 2);

                            // GAV and GSV repeat the total account and surrender values under
                            // shorter names, and IAV and ISV do the same on the illustrated side.
                            DataOut["GAV", a] = Math.Round(GTAV[a], 2);
                            DataOut["_GAV", a] = Math.Round(_GTAV[a], 2);
                            DataOut["GSV", a] = Math.Round(GTSV[a], 2);
                            DataOut["_GSV", a] = Math.Round(_GTSV[a], 2);

                            DataOut["GBBA", a] = Math.Round(GBBA[a], 2);
                            DataOut["_GBBA", a] = Math.Round(_GBBA[a], 2);

                            DataOut["GDBR", a] = Math.Round(GDBR[a], 2);
                            DataOut["_GDBR", a] = Math.Round(_GDBR[a], 2);

                            DataOut["GDB0", a] = Math.Round(GDB0[a], 2);
                            DataOut["_GDB0", a] = Math.Round(_GDB0[a], 2);

                            DataOut["GDB1", a] = Math.Round(GDB1[a], 2);
                            DataOut["_GDB1", a] = Math.Round(_GDB1[a], 2);

                            DataOut["IDR", a] = Math.Round(IDR[a], 2);
                            DataOut["_IDR", a] = Math.Round(_IDR[a], 2);

                            DataOut["IDAV", a] = Math.Round(IDAV[a], 2);
                            DataOut["_IDAV", a] = Math.Round(_IDAV[a], 2);

                            DataOut["IDW", a] = Math.Round(IDW[a], 2);
                            DataOut["_IDW", a] = Math.Round(_IDW[a], 2);

                            DataOut["IDI", a] = Math.Round(IDI[a], 2);
                            DataOut["_IDI", a] = Math.Round(_IDI[a], 2);

                            DataOut["IDRB", a] = Math.Round(IDRB[a], 2);
                            DataOut["_IDRB", a] = Math.Round(_IDRB[a], 2);

                            DataOut["IDCR", a] = Math.Round(IDCR[a], 2);
                            DataOut["_IDCR", a] = Math.Round(_IDCR[a], 2);

                            DataOut["II0H", a] = Math.Round(II0H[a], 2);
                            DataOut["_II0H", a] = Math.Round(_II0H[a], 2);

                            DataOut["II0R", a] = Math.Round(II0R[a], 2);
                            DataOut["_II0R", a] = Math.Round(_II0R[a], 2);

                            DataOut["II0AV", a] = Math.Round(II0AV[a], 2);
                            DataOut["_II0AV", a] = Math.Round(_II0AV[a], 2);

                            DataOut["II0W", a] = Math.Round(II0W[a], 2);
                            DataOut["_II0W", a] = Math.Round(_II0W[a], 2);

                            DataOut["II0I", a] = Math.Round(II0I[a], 2);
                            DataOut["_II0I", a] = Math.Round(_II0I[a], 2);

                            DataOut["II0RB", a] = Math.Round(II0RB[a], 2);
                            DataOut["_II0RB", a] = Math.Round(_II0RB[a], 2);

                            DataOut["II0CR", a] = Math.Round(II0CR[a], 2);
                            DataOut["_II0CR", a] = Math.Round(_II0CR[a], 2);

                            DataOut["II1H", a] = Math.Round(II1H[a], 2);
                            DataOut["_II1H", a] = Math.Round(_II1H[a], 2);

                            DataOut["II1R", a] = Math.Round(II1R[a], 2);
                            DataOut["_II1R", a] = Math.Round(_II1R[a], 2);

                            DataOut["II1AV", a] = Math.Round(II1AV[a], 2);
                            DataOut["_II1AV", a] = Math.Round(_II1AV[a], 2);

                            DataOut["II1W", a] = Math.Round(II1W[a], 2);
                            DataOut["_II1W", a] = Math.Round(_II1W[a], 2);

                            DataOut["II1I", a] = Math.Round(II1I[a], 2);
                            DataOut["_II1I", a] = Math.Round(_II1I[a], 2);

                            DataOut["II1RB", a] = Math.Round(II1RB[a], 2);
                            DataOut["_II1RB", a] = Math.Round(_II1RB[a], 2);

                            DataOut["II1CR", a] = Math.Round(II1CR[a], 2);
                            DataOut["_II1CR", a] = Math.Round(_II1CR[a], 2);

                            DataOut["II2H", a] = Math.Round(II2H[a], 2);
                            DataOut["_II2H", a] = Math.Round(_II2H[a], 2);

                            DataOut["II2R", a] = Math.Round(II2R[a], 2);
                            DataOut["_II2R", a] = Math.Round(_II2R[a], 2);

                            DataOut["II2AV", a] = Math.Round(II2AV[a], 2);
                            DataOut["_II2AV", a] = Math.Round(_II2AV[a], 2);

                            DataOut["II2W", a] = Math.Round(II2W[a], 2);
                            DataOut["_II2W", a] = Math.Round(_II2W[a], 2);

                            DataOut["II2I", a] = Math.Round(II2I[a], 2);
                            DataOut["_II2I", a] = Math.Round(_II2I[a], 2);

                            DataOut["II2RB", a] = Math.Round(II2RB[a], 2);
                            DataOut["_II2RB", a] = Math.Round(_II2RB[a], 2);

                            DataOut["II2CR", a] = Math.Round(II2CR[a], 2);
                            DataOut["_II2CR", a] = Math.Round(_II2CR[a], 2);

                            DataOut["II3H", a] = Math.Round(II3H[a], 2);
                            DataOut["_II3H", a] = Math.Round(_II3H[a], 2);

                            DataOut["II3R", a] = Math.Round(II3R[a], 2);
                            DataOut["_II3R", a] = Math.Round(_II3R[a], 2);

                            DataOut["II3AV", a] = Math.Round(II3AV[a], 2);
                            DataOut["_II3AV", a] = Math.Round(_II3AV[a], 2);

                            DataOut["II3W", a] = Math.Round(II3W[a], 2);
                            DataOut["_II3W", a] = Math.Round(_II3W[a], 2);

                            DataOut["II3I", a] = Math.Round(II3I[a], 2);
                            DataOut["_II3I", a] = Math.Round(_II3I[a], 2);

                            DataOut["II3RB", a] = Math.Round(II3RB[a], 2);
                            DataOut["_II3RB", a] = Math.Round(_II3RB[a], 2);

                            DataOut["II3CR", a] = Math.Round(II3CR[a], 2);
                            DataOut["_II3CR", a] = Math.Round(_II3CR[a], 2);

                            DataOut["II4H", a] = Math.Round(II4H[a], 2);
                            DataOut["_II4H", a] = Math.Round(_II4H[a], 2);

                            DataOut["II4R", a] = Math.Round(II4R[a], 2);
                            DataOut["_II4R", a] = Math.Round(_II4R[a], 2);

                            DataOut["II4AV", a] = Math.Round(II4AV[a], 2);
                            DataOut["_II4AV", a] = Math.Round(_II4AV[a], 2);

                            DataOut["II4W", a] = Math.Round(II4W[a], 2);
                            DataOut["_II4W", a] = Math.Round(_II4W[a], 2);

                            DataOut["II4I", a] = Math.Round(II4I[a], 2);
                            DataOut["_II4I", a] = Math.Round(_II4I[a], 2);

                            DataOut["II4RB", a] = Math.Round(II4RB[a], 2);
                            DataOut["_II4RB", a] = Math.Round(_II4RB[a], 2);

                            DataOut["II4CR", a] = Math.Round(II4CR[a], 2);
                            DataOut["_II4CR", a] = Math.Round(_II4CR[a], 2);

                            DataOut["IW", a] = Math.Round(IW[a], 2);
                            DataOut["_IW", a] = Math.Round(_IW[a], 2);

                            DataOut["II", a] = Math.Round(II[a], 2);
                            DataOut["_II", a] = Math.Round(_II[a], 2);

                            DataOut["IRR", a] = Math.Round(IRR[a], 2);
                            DataOut["_IRR", a] = Math.Round(_IRR[a], 2);

                            DataOut["IRB", a] = Math.Round(IRB[a], 2);
                            DataOut["_IRB", a] = Math.Round(_IRB[a], 2);

                            DataOut["ICR", a] = Math.Round(ICR[a], 2);
                            DataOut["_ICR", a] = Math.Round(_ICR[a], 2);

                            DataOut["ITAV", a] = Math.Round(ITAV[a], 2);
                            DataOut["_ITAV", a] = Math.Round(_ITAV[a], 2);

                            DataOut["ITMVA", a] = Math.Round(ITMVA[a], 2);
                            DataOut["_ITMVA", a] = Math.Round(_ITMVA[a], 2);

                            DataOut["ITFWA", a] = Math.Round(ITFWA[a], 2);
                            DataOut["_ITFWA", a] = Math.Round(_ITFWA[a], 2);

                            DataOut["ITSC", a] = Math.Round(ITSC[a], 2);
                            DataOut["_ITSC", a] = Math.Round(_ITSC[a], 2);

                            DataOut["ITSV", a] = Math.Round(ITSV[a], 2);
                            DataOut["_ITSV", a] = Math.Round(_ITSV[a], 2);

                            DataOut["ITSV0", a] = Math.Round(ITSV0[a], 2);
                            DataOut["_ITSV0", a] = Math.Round(_ITSV0[a], 2);

                            DataOut["ITSV1", a] = Math.Round(ITSV1[a], 2);
                            DataOut["_ITSV1", a] = Math.Round(_ITSV1[a], 2);

                            DataOut["ITRV", a] = Math.Round(ITRV[a], 2);
                            DataOut["_ITRV", a] = Math.Round(_ITRV[a], 2);

                            DataOut["ITDB", a] = Math.Round(ITDB[a], 2);
                            DataOut["_ITDB", a] = Math.Round(_ITDB[a], 2);

                            DataOut["IFAV", a] = Math.Round(IFAV[a], 2);
                            DataOut["_IFAV", a] = Math.Round(_IFAV[a], 2);

                            DataOut["IFSV", a] = Math.Round(IFSV[a], 2);
                            DataOut["_IFSV", a] = Math.Round(_IFSV[a], 2);

                            DataOut["IROP", a] = Math.Round(IROP[a], 2);
                            DataOut["_IROP", a] = Math.Round(_IROP[a], 2);

                            DataOut["IMSV", a] = Math.Round(IMSV[a], 2);
                            DataOut["_IMSV", a] = Math.Round(_IMSV[a], 2);

                            DataOut["IAV", a] = Math.Round(ITAV[a], 2);
                            DataOut["_IAV", a] = Math.Round(_ITAV[a], 2);
                            DataOut["ISV", a] = Math.Round(ITSV[a], 2);
                            DataOut["_ISV", a] = Math.Round(_ITSV[a], 2);

                            DataOut["IBBA", a] = Math.Round(IBBA[a], 2);
                            DataOut["_IBBA", a] = Math.Round(_IBBA[a], 2);

                            DataOut["IDBR", a] = Math.Round(IDBR[a], 2);
                            DataOut["_IDBR", a] = Math.Round(_IDBR[a], 2);

                            DataOut["IDB0", a] = Math.Round(IDB0[a], 2);
                            DataOut["_IDB0", a] = Math.Round(_IDB0[a], 2);

                            DataOut["IDB1", a] = Math.Round(IDB1[a], 2);
                            DataOut["_IDB1", a] = Math.Round(_IDB1[a], 2);
                        }
                        // The BOP single values are output only when an annuitization bonus
                        // applies, and they are what the annuity premium uses in the bonus year
                        // below.
                        if (AnnBonusRate > 0)
                        {
                            DataOut["BOP_GDAV"] = Math.Round(BOP_GDAV, 2);
                            DataOut["BOP_GI0AV"] = Math.Round(BOP_GI0AV, 2);
                            DataOut["BOP_GI1AV"] = Math.Round(BOP_GI1AV, 2);
                            DataOut["BOP_GI2AV"] = Math.Round(BOP_GI2AV, 2);
                            DataOut["BOP_GI3AV"] = Math.Round(BOP_GI3AV, 2);
                            DataOut["BOP_GI4AV"] = Math.Round(BOP_GI4AV, 2);

                            DataOut["BOP_GTAV"] = Math.Round(BOP_GTAV, 2);
                            DataOut["BOP_GTSV"] = Math.Round(BOP_GTSV, 2);
                            DataOut["BOP_GTRV"] = Math.Round(BOP_GTRV, 2);
                            DataOut["BOP_GTDB"] = Math.Round(BOP_GTDB, 2);

                            DataOut["BOP_GMSV"] = Math.Round(BOP_GMSV, 2);

                            DataOut["BOP_IDAV"] = Math.Round(BOP_IDAV, 2);
                            DataOut["BOP_II0AV"] = Math.Round(BOP_II0AV, 2);
                            DataOut["BOP_II1AV"] = Math.Round(BOP_II1AV, 2);
                            DataOut["BOP_II2AV"] = Math.Round(BOP_II2AV, 2);
                            DataOut["BOP_II3AV"] = Math.Round(BOP_II3AV, 2);
                            DataOut["BOP_II4AV"] = Math.Round(BOP_II4AV, 2);

                            DataOut["BOP_ITAV"] = Math.Round(BOP_ITAV, 2);
                            DataOut["BOP_ITSV"] = Math.Round(BOP_ITSV, 2);
                            DataOut["BOP_ITRV"] = Math.Round(BOP_ITRV, 2);
                            DataOut["BOP_ITDB"] = Math.Round(BOP_ITDB, 2);

                            DataOut["BOP_IMSV"] = Math.Round(BOP_IMSV, 2);
                        }

                        // These two totals are passed through unrounded from fields that DoValues
                        // is expected to have filled.
                        DataOut["PTotal35"] = _35_TP;
                        DataOut["MTotal35"] = _35_MAV;

                        // The graph list names the two series a chart of this output draws.
                        string RowData = "AccountValue,Outlay";
                        DataOut["GraphList"] = RowData;

                        // The annuity calculator name comes from the profile. A state-specific
                        // ObjCalc entry replaces it when its value for this state is not null.
                        string cIncalculator = Profile.GetString("Annuitize().ObjCalc");
                        if (Profile.Exists("Annuitize().StateText(ObjCalc).Root"))
                        {
                            if (Profile.GetData("Annuitize().StateText(ObjCalc)." + StateCode) != null)
                            {
                                cIncalculator = Profile.GetString("Annuitize().StateText(ObjCalc)." + StateCode);
                            }
                        }
                        // The example annuity is worked for every VALUES request, before and
                        // regardless of the IncomeMode branches that follow.
                        DoExampleAnn(DataPerson, DataOut, cIncalculator);

                        DataOut["IncomeMode"] = IncomeMode;
                        // The rider description comes from the chosen list item. The main quoted
                        // income uses the LifeOwner rate applied to the underscore benefit base at
                        // the income start age.
                        if (IncomeMode == 1)
                        {
                            DataOut["LIBRCode"] = MyItem.code;
                            DataOut["LIBRName"] = MyItem.name;
                            DataOut["LIBRBenMinYears"] = MyItem.min_years;
                            DataOut["LIBRBenMinAge"] = MyItem.elect_min;
                            DataOut["LIBRHasInsured"] = MyItem.has_insured;
                            DataOut["LIBRHasBase"] = MyItem.has_base;
                            DataOut["LIBRHasRollup"] = MyItem.has_rollup;
                            DataOut["LIBRHasPW"] = MyItem.has_pw;
                            DataOut["LIBRHasRefund"] = MyItem.has_refund;
                            DataOut["LIBRHasDB"] = MyItem.has_db;
                            DataOut["LIBRHasFree"] = MyItem.has_free;
                            DataOut["LIBRHasBenefit"] = MyItem.has_benefit;
                            string ride = "LifeOwner";
                            // The income is the base times the rate percent, divided by the
                            // payments per year and rounded to cents. A base of 100000 at 5% paid
                            // monthly gives 100000 * 5 * 0.01 / 12 = 416.67.
                            Decimal rate = GetRiderRate(ride, AgeStart, LIBRSpouseAge, LIBRYear);
                            DataOut["LIBRPayRate"] = rate;
                            Decimal valu = Math.Round(_IBBA[LIBRAge], 2);
                            DataOut["LIBRPayValue"] = valu;
                            int freq = Frequency[LIBRMode];
                            Decimal inco = Math.Round((valu * rate * .01M / freq), 2);
                            DataOut["LIBRPayIncome"] = inco;
                            // The same base and frequency are quoted for each requested rider
                            // option, indexed in the same order as LIBROption.
                            int n = LIBROption.Count;
                            for (int i = 0; i < n; i++)
                            {
                                ride = (string)LIBROption[i];
                                rate = GetRiderRate(ride, AgeStart, LIBRSpouseAge, LIBRYear);
                                inco = Math.Round((valu * rate * .01M / freq), 2);
                                DataOut["LIBROptRate", i] = rate;
                                DataOut["LIBROptIncome", i] = inco;
                            }
                            DataOut["LIBRRollRate"] = MyItem.roll_rate;
                            DataOut["LIBRRollTerm"] = MyItem.roll_term;
                            DataOut["LIBRCap"] = MyItem.cap;
                            DataOut["LIBRGCostFee"] = MyItem.g_cost_fee;
                            DataOut["LIBRGCostRate"] = MyItem.g_cost_rate;
                            DataOut["LIBRGCostActive"] = MyItem.g_cost_active;
                            DataOut["LIBRICostFee"] = MyItem.i_cost_fee;
                            DataOut["LIBRICostRate"] = MyItem.i_cost_rate;
                            DataOut["LIBRFreeWith"] = MyItem.free_with;
                            DataOut["LIBRFormNumber"] = MyItem.form;
                            DataOut["IncAgeFloor"] = Math.Max(AgeStart, MyItem.elect_min);
                            int fromAge = MyItem.age_from;
                            int toAge = MyItem.age_to;
                            DataOut["IncAgeFrom"] = fromAge;
                            DataOut["IncAgeTo"] = toAge;
                            n = LIBROption.Count;
                            // For a deferred start, each option also gets a table of income for
                            // earlier start ages, from the rider's age_from up to but not
                            // including LIBRAge. It is computed on both the illustrated (IInc) and
                            // guaranteed (GInc) underscore bases. An immediate start leaves these
                            // tables empty.
                            for (int i = 0; i < n; i++)
                            {
                                ride = (string)LIBROption[i];
                                if (LIBRAge > AgeStart)
                                {
                                    for (int e = fromAge; e < toAge; e++)
                                    {
                                        if (e == LIBRAge)
                                        {
                                            break;
                                        }
                                        rate = GetRiderRate(ride, AgeStart, LIBRSpouseAge, (e - AgeStart + 1));

                                        valu = Math.Round(_IBBA[e], 2);
                                        inco = Math.Round((valu * rate * .01M / freq), 2);
                                        DataOut["IInc" + ride, e] = inco;

                                        valu = Math.Round(_GBBA[e], 2);
                                        inco = Math.Round((valu * rate * .01M / freq), 2);
                                        DataOut["GInc" + ride, e] = inco;
                                    }
                                }
                            }
                            // RiderGraph builds a nested packet of rider data, returned as
                            // DataRider.
                            Packet pd = RiderGraph();
                            DataOut["DataRider"] = pd;
                        }
                        // Annuitization quotes the external annuity calculator twice, once with
                        // guaranteed-basis proceeds and once with illustrated-basis proceeds, at
                        // the chosen annuitization age.
                        if (IncomeMode == 2)
                        {
                            int ClientAnnAge = AgeStop;
                            if (DataIn.TestValue("ClientAnnAge"))
                            {
                                ClientAnnAge = DataIn.GetInt32("ClientAnnAge");
                                if (ClientAnnAge < AgeStart || ClientAnnAge > AgeExpire)
                                {
                                    throw (new Exception("Invalid annuitization age"));
                                }
                            }
                            else
                            {
                                // Without a requested age, 65 is used when it lies strictly
                                // between AgeStart and AgeExpire, then 95 under the same test,
                                // otherwise AgeStop. A requested age may equal AgeStart or
                                // AgeExpire.
                                if (65 > AgeStart && 65 < AgeExpire)
                                {
                                    ClientAnnAge = 65;
                                }
                                else
                                {
                                    if (95 > AgeStart && 95 < AgeExpire)
                                    {
                                        ClientAnnAge = 95;
                                    }
                                }
                            }

                            // Fresh packets carry the request to the annuity calculator. Debug is
                            // off, and the client's person data is passed separately as
                            // DataPerson.
                            pcalc = new Packet();
                            pout = new Packet();

                            pcalc["Debug"] = false;
                            pcalc["Version"] = VNum;
                            pcalc["DateOfProposal"] = DateOfProposal;
                            pcalc["PropStateCode"] = StateCode;
                            pcalc["PropStateName"] = StateName;
                            pcalc["Type"] = Type;
                            // The payout mode defaults to 3 (monthly in the Frequency table) when
                            // the request gives none.
                            int ModePay = 3;
                            if (DataIn.TestValue("ModePay"))
                            {
                                ModePay = DataIn.GetInt32("ModePay");
                            }
                            pcalc["ModePay"] = ModePay;

                            // The annuity options, period and joint-annuitant details are copied
                            // through unchanged. JointDOB is copied only when present, but the
                            // other joint fields are copied whenever JointName exists.
                            if (DataIn.TestArray("AnnOption"))
                            {
                                int os = DataIn.SizeArray("AnnOption");
                                for (int i = 0; i < os; i++)
                                {
                                    pcalc["AnnOption", i] = DataIn["AnnOption", i];
                                }
                            }
                            if (DataIn.TestValue("AnnPeriod"))
                            {
                                pcalc["AnnPeriod"] = DataIn["AnnPeriod"];
                            }
                            if (DataIn.TestValue("JointName"))
                            {
                                pcalc["JointName"] = DataIn["JointName"];
                                if (DataIn.TestValue("JointDOB"))
                                {
                                    pcalc["JointDOB"] = DataIn["JointDOB"];
                                }
                                pcalc["JointAge"] = DataIn["JointAge"];
                                pcalc["JointSex"] = DataIn["JointSex"];
                                pcalc["JointIsSpouse"] = DataIn["JointIsSpouse"];
                                pcalc["JointAnnAge"] = DataIn["JointAnnAge"];
                            }
                            pcalc["ClientAnnAge"] = ClientAnnAge;
                            pcalc["TaxMode"] = 2;

                            // Annuitizing at issue uses the premium itself. In the annuitization
                            // bonus year the beginning-of-year bonus value is used. Otherwise the
                            // proceeds are the larger of two values from the prior year: for
                            // ClientAnnAge 70 these are GTRV[69] and GMSV[69].
                            if (ClientAnnAge == AgeStart)
                            {
                                pcalc["AnnPremium"] = Premium;
                                pcalc["AnnCost"] = pcalc["AnnPremium"];
                            }
                            else
                            {
                                if (AnnBonusRate > 0 && ((ClientAnnAge - AgeStart + 1) == AnnBonusYear))
                                {
                                    pcalc["AnnPremium"] = Math.Round(BOP_GTRV, 2);
                                    pcalc["AnnCost"] = pcalc["AnnPremium"];
                                }
                                else
                                {
                                    pcalc["AnnPremium"] = Math.Round(Math.Max(GTRV[ClientAnnAge - 1], GMSV[ClientAnnAge - 1]), 2);
                                    pcalc["AnnCost"] = pcalc["AnnPremium"];
                                }
                            }
                            // The first call fills pout with guaranteed-basis results, which are
                            // copied to the G-prefixed output keys.
                            BaseCalcLoad.Invoke(RPath, cIncalculator, DataPerson, pcalc, pout, "Values");

                            DataOut["GAnnGross"] = pout["AnnGross"];
                            DataOut["GAnnTaxRate"] = pout["AnnTaxRate"];
                            DataOut["GAnnTaxAmount"] = pout["AnnTaxAmount"];
                            DataOut["GAnnNet"] = pout["AnnNet"];
                            // The payout arrays are copied only when the calculator returns
                            // AnnPayout. The factor arrays are assumed to have the same length.
                            if (pout.TestArray("AnnPayout"))
                            {
                                int n = pout.SizeArray("AnnPayout");
                                for (int i = 0; i < n; i++)
                                {
                                    DataOut["GAnnFactor", i] = pout["AnnFactor", i];
                                    DataOut["GAnnFactor2", i] = pout["AnnFactor2", i];
                                    DataOut["GAnnPayout", i] = pout["AnnPayout", i];
                                    DataOut["GAnnPayout2", i] = pout["AnnPayout2", i];
                                }
                            }
                            // For the illustrated quote the same pcalc and pout packets are
                            // reused, and only AnnPremium and AnnCost are replaced.
                            if (ClientAnnAge == AgeStart)
                            {
                                pcalc["AnnPremium"] = Premium;
                                pcalc["AnnCost"] = pcalc["AnnPremium"];
                            }
                            else
                            {
                                if (AnnBonusRate > 0 && ((ClientAnnAge - AgeStart + 1) == AnnBonusYear))
                                {
                                    pcalc["AnnPremium"] = Math.Round(BOP_ITRV, 2);
                                    pcalc["AnnCost"] = pcalc["AnnPremium"];
                                }
                                else
                                {
                                    pcalc["AnnPremium"] = Math.Round(Math.Max(ITRV[ClientAnnAge - 1], GMSV[ClientAnnAge - 1]), 2);
                                    pcalc["AnnCost"] = pcalc["AnnPremium"];
                                }
                            }
                            BaseCalcLoad.Invoke(RPath, cIncalculator, DataPerson, pcalc, pout, "Values");

                            DataOut["IAnnGross"] = pout["AnnGross"];
                            DataOut["IAnnTaxRate"] = pout["AnnTaxRate"];
                            DataOut["IAnnTaxAmount"] = pout["AnnTaxAmount"];
                            DataOut["IAnnNet"] = pout["AnnNet"];
                            if (pout.TestArray("AnnPayout"))
                            {
                                int n = pout.SizeArray("AnnPayout");
                                for (int i = 0; i < n; i++)
                                {
                                    DataOut["IAnnFactor", i] = pout["AnnFactor", i];
                                    DataOut["IAnnFactor2", i] = pout["AnnFactor2", i];
                                    DataOut["IAnnPayout", i] = pout["AnnPayout", i];
                                    DataOut["IAnnPayout2", i] = pout["AnnPayout2", i];
                                }
                            }
                            // OptionDMonths is passed through only when the annuity calculator
                            // returns it.
                            if (pout.TestValue("OptionDMonths"))
                            {
                                DataOut["OptionDMonths"] = pout["OptionDMonths"];
                            }
                        }
                        break;

                    // Strategy analysis clears the income mode and withdrawal type, then analyses
                    // each slot that has a method. Results are packed densely: if only slots 0 and
                    // 2 are filled, they come back as DataStrategy 0 and 1.
                    case "STRATEGYANALYSIS":
                        IncomeMode = 0;
                        WithType = string.Empty;
                        int num = 0;
                        if (CalcMethod0.Length > 0)
                        {
                            Packet pd = StrategyAnalysis(0);
                            DataOut["DataStrategy", num++] = pd;
                        }
                        if (CalcMethod1.Length > 0)
                        {
                            Packet pd = StrategyAnalysis(1);
                            DataOut["DataStrategy", num++] = pd;
                        }
                        if (CalcMethod2.Length > 0)
                        {
                            Packet pd = StrategyAnalysis(2);
                            DataOut["DataStrategy", num++] = pd;
                        }
                        if (CalcMethod3.Length > 0)
                        {
                            Packet pd = StrategyAnalysis(3);
                            DataOut["DataStrategy", num++] = pd;
                        }
                        if (CalcMethod4.Length > 0)
                        {
                            Packet pd = StrategyAnalysis(4);
                            DataOut["DataStrategy", num++] = pd;
                        }
                        break;

                    default:
                        // Any other action ends in an exception, which the catch below reports
                        // through the debug object.
                        throw (new Exception("Unknown action \"" + Action + "\""));
                }
            }
            catch (Exception e)
            {
                // Every failure inside the try, from validation throws to history indexing errors,
                // is reported only through TheDebug.Exception, and DataOut keeps whatever had been
                // written before the failure.
                TheDebug.Exception(e.Message);
            }
            // The debug output is closed both after a normal finish and after a caught failure.
            // The HISTORY path closes it itself before returning early.
            TheDebug.EndOfData();
        }
    }
}
