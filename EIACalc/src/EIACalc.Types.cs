/*
 * Provides nested types and one graph routine for the EIACalc calculator. LIBRList.Append reads
 * one product-profile entry under a key prefix and keeps it only if three checks pass: the entry
 * is switched on for today's date, it is offered in the given state, and it is open to the issue
 * age. For each kept entry it builds a LIBRItem, which copies the entry's settings and derives an
 * election age window; GetInfo turns the list into indexed packets. RiderGraph reruns DoHistory
 * and DoValues over a series of history start years and keeps four snapshots of the resulting
 * arrays. CalcObj holds paired working values with a BOY snapshot step, and HistoryValue and
 * Maturity are plain records.
 */
using System;
using System.Data;
using System.Collections;
using Library;

namespace EIACalc
{
    public partial class EIACalc : ProdCalc
    {
        /// <summary>
        /// Pairs a date with a closing value; only the constructors set the fields in this code.
        /// </summary>
        public class HistoryValue
        {
            public DateTime the_date;
            public decimal the_close;

            /// <summary>
            /// Empty value: DateTime(0) is midnight on 1 January of year 1, and the close is zero.
            /// </summary>
            public HistoryValue()
            {
                the_date = new DateTime(0);
                the_close = 0;
            }

            /// <summary>
            /// Turns a day count into a date by adding it to 31 December 1899, so my_date 1 gives 1
            /// January 1900 and 365 gives 31 December 1900; a negative count lands before 1899.
            /// </summary>
            public HistoryValue(int my_date, decimal my_close)
            {
                the_date = new DateTime(1899, 12, 31).AddDays(my_date);
                the_close = my_close;
            }
        }

        /// <summary>
        /// Settings of one profile entry, read once in the constructor and written back out by
        /// ToPacket; nothing in this class changes them after construction.
        /// </summary>
        public class LIBRItem
        {
            /// <summary>
            /// code is the value the LIBRList string indexer matches against, ignoring case.
            /// </summary>
            public string code;
            public string name;

            public int elect_min;  // Issue election min
            public int elect_max;  // Issue election max

            /// <summary>
            /// These are year offsets, not ages: the constructor adds them to the issue age when it
            /// derives age_from and age_to.
            /// </summary>
            public int min_years;
            public int max_years;
            public int age_from;    // Calculation issue age from
            public int age_to;      // Calculation issue age to
            /// <summary>
            /// can_zero is derived in the constructor rather than copied; it comes from the
            /// AllowYearZero key but is exported as CanYearZero.
            /// </summary>
            public bool can_zero;
            public bool allow_prem;
            public bool allow_with;
            public string option;

            /// <summary>
            /// Each Has flag and its related values are read unconditionally, so the values are
            /// filled even when the flag is false.
            /// </summary>
            public bool has_insured;
            public int insured_min;
            public int insured_max;

            public decimal g_cost_fee;
            public decimal g_cost_rate;
            public bool g_cost_active;

            public decimal i_cost_fee;
            public decimal i_cost_rate;

            public bool has_base;

            public bool has_rollup;
            public decimal roll_rate;
            public int roll_term;
            public bool roll_int;

            public decimal cap;

            public bool has_pw;
            public int pw_max_num;
            public int pw_max_age;

            public bool has_refund;

            public bool has_db;
            public decimal ann_5;
            public decimal lump_sum;
            public int vest_per;

            public bool has_free;
            public decimal free_with;

            public bool has_benefit;
            public bool b_enhance;

            public string file_rate;
            public string form;

            /// <summary>
            /// Reads every setting from a profile key formed as prefix, a dot and the key name;
            /// age_issue feeds only the derived fields age_from, age_to and can_zero.
            /// </summary>
            public LIBRItem(ProdProfile profile, string prefix, int age_issue)
            {
                code = profile.GetString(prefix + ".Code");
                name = profile.GetString(prefix + ".Name");

                elect_min = profile.GetInt32(prefix + ".ElectMin");
                elect_max = profile.GetInt32(prefix + ".ElectMax");

                min_years = profile.GetInt32(prefix + ".MinYears");
                max_years = profile.GetInt32(prefix + ".MaxYears");

                // The window starts at the later of issue age plus min_years and elect_min, and
                // ends at the earlier of issue age plus max_years and elect_max. With issue age
                // 60, min_years 5, max_years 20, elect_min 70 and elect_max 85, age_from is 70 and
                // age_to is 80; with max_years 5 instead, age_to is 65, below age_from, and both
                // are stored as computed.
                age_from = Math.Max(age_issue + min_years, elect_min);
                age_to = Math.Min(age_issue + max_years, elect_max);

                // Year zero needs both the profile flag and an issue age that has already reached
                // ElectMin: issue age 70 with ElectMin 70 qualifies, 69 does not, and the flag
                // alone is not enough.
                can_zero = false;
                if (profile.GetBoolean(prefix + ".AllowYearZero") && age_issue >= profile.GetInt32(prefix + ".ElectMin"))
                {
                    can_zero = true;
                }

                allow_prem = profile.GetBoolean(prefix + ".AllowPrem");
                allow_with = profile.GetBoolean(prefix + ".AllowWith");

                option = profile.GetString(prefix + ".Option");

                has_insured = profile.GetBoolean(prefix + ".HasInsured");
                insured_min = profile.GetInt32(prefix + ".InsuredMin");
                insured_max = profile.GetInt32(prefix + ".InsuredMax");

                g_cost_fee = profile.GetDecimal(prefix + ".GCostFee");
                g_cost_rate = profile.GetDecimal(prefix + ".GCostRate");
                g_cost_active = profile.GetBoolean(prefix + ".GCostActive");

                i_cost_fee = profile.GetDecimal(prefix + ".ICostFee");
                i_cost_rate = profile.GetDecimal(prefix + ".ICostRate");

                has_base = profile.GetBoolean(prefix + ".HasBase");

                has_rollup = profile.GetBoolean(prefix + ".HasRollup");
                roll_rate = profile.GetDecimal(prefix + ".RollupRate");
                roll_term = profile.GetInt32(prefix + ".RollupTerm");
                roll_int = profile.GetBoolean(prefix + ".RollupInterest");

                cap = profile.GetDecimal(prefix + ".CapRate");

                has_pw = profile.GetBoolean(prefix + ".HasPW");
                pw_max_num = profile.GetInt32(prefix + ".PWMaxNum");
                pw_max_age = profile.GetInt32(prefix + ".PWMaxAge");

                has_refund = profile.GetBoolean(prefix + ".HasRefund");

                has_db = profile.GetBoolean(prefix + ".HasDB");
                ann_5 = profile.GetDecimal(prefix + ".DBAnn5");
                lump_sum = profile.GetDecimal(prefix + ".DBLumpSum");
                vest_per = profile.GetInt32(prefix + ".DBVestPer");

                has_free = profile.GetBoolean(prefix + ".HasFree");
                free_with = profile.GetDecimal(prefix + ".FreeWith");

                has_benefit = profile.GetBoolean(prefix + ".HasBenefit");
                b_enhance = profile.GetBoolean(prefix + ".BenefitEnhance");

                file_rate = profile.GetString(prefix + ".FileRate");
                form = profile.GetString(prefix + ".FormNumber");
            }

            /// <summary>
            /// Copies every field into a new Packet under the same key names the constructor reads,
            /// except the three derived fields, which go out as AgeFrom, AgeTo and CanYearZero.
            /// </summary>
            public Packet ToPacket()
            {
                Packet p = new Packet();

                p["Code"] = code;
                p["Name"] = name;

                p["ElectMin"] = elect_min;
                p["ElectMax"] = elect_max;

                p["MinYears"] = min_years;
                p["MaxYears"] = max_years;
                p["AgeFrom"] = age_from;
                p["AgeTo"] = age_to;
                p["CanYearZero"] = can_zero;
                p["AllowPrem"] = allow_prem;
                p["AllowWith"] = allow_with;
                p["Option"] = option;

                p["HasInsured"] = has_insured;
                p["InsuredMin"] = insured_min;
                p["InsuredMax"] = insured_max;

                p["GCostFee"] = g_cost_fee;
                p["GCostRate"] = g_cost_rate;
                p["GCostActive"] = g_cost_active;

                p["ICostFee"] = i_cost_fee;
                p["ICostRate"] = i_cost_rate;

                p["HasBase"] = has_base;

                p["HasRollup"] = has_rollup;
                p["RollupRate"] = roll_rate;
                p["RollupTerm"] = roll_term;
                p["RollupInterest"] = roll_int;

                p["CapRate"] = cap;

                p["HasPW"] = has_pw;
                p["PWMaxNum"] = pw_max_num;
                p["PWMaxAge"] = pw_max_age;

                p["HasRefund"] = has_refund;

                p["HasDB"] = has_db;
                p["DBAnn5"] = ann_5;
                p["DBLumpSum"] = lump_sum;
                p["DBVestPer"] = vest_per;

                p["HasFree"] = has_free;
                p["FreeWith"] = free_with;

                p["HasBenefit"] = has_benefit;
                p["BenefitEnhance"] = b_enhance;

                p["FileRate"] = file_rate;
                p["FormNumber"] = form;

                return p;
            }
        }

        /// <summary>
        /// Ordered list of LIBRItem objects in an untyped ArrayList; Append is the only method here
        /// that adds to it, so indexes follow the order of successful Append calls.
        /// </summary>
        public class LIBRList
        {
            /// <summary>
            /// Public and untyped, so anything other than a LIBRItem placed here directly makes the
            /// casts in the indexers and GetInfo throw InvalidCastException.
            /// </summary>
            public ArrayList Items;

            public LIBRList()
            {
                Items = new ArrayList();
            }

            /// <summary>
            /// Returns null for any index outside 0 to Count - 1 instead of throwing; on an empty
            /// list hi is -1, so every index yields null.
            /// </summary>
            public LIBRItem this[int i]
            {
                get
                {
                    LIBRItem item = null;

                    int lo = 0;
                    int hi = Items.Count - 1;

                    if (i >= lo && i <= hi)
                    {
                        item = (LIBRItem)Items[i];
                    }

                    return item;
                }
            }
            /// <summary>
            /// Linear search that compares codes without regard to case, so "ab" finds an item
            /// coded "AB"; with duplicate codes the first one appended wins, and no match returns
            /// null.
            /// </summary>
            public LIBRItem this[string code]
            {
                get
                {
                    LIBRItem item = null;

                    int n = Items.Count;
                    int i;

                    for (i = 0; i < n; i++)
                    {
                        LIBRItem item_i = (LIBRItem)Items[i];
                        if (String.Compare(code, item_i.code, true) == 0)
                        {
                            item = item_i;
                            break;
                        }
                    }

                    return item;
                }
            }

            /// <summary>
            /// Adds an item only if the entry is switched on for d_today, the state list (when
            /// present) allows state_code, and age_issue lies inside the age range chosen by type.
            /// Rejected entries are dropped without any signal of which check failed.
            /// </summary>
            public void Append(
                ProdProfile profile, 
                string prefix, 
                DateTime d_today, 
                int age_issue, 
                string state_code, 
                int type
                )
            {
                bool ok_on = true;

                // Read as plain objects so that the type tests below decide whether a date was
                // given at all.
                object d_on = profile.GetData(prefix + ".DateOn");
                object d_off = profile.GetData(prefix + ".DateOff");

                // DateOn must be a DateTime on or before d_today, so a missing or non-date DateOn
                // always excludes the entry. DateOff is optional: when it is not a DateTime the
                // entry has no end, and when it is, the entry is already off on that day itself
                // because the test is >=.
                if (d_on is DateTime && d_today >= (DateTime)d_on)
                {
                    if (d_off is DateTime && d_today >= (DateTime)d_off)
                    {
                        ok_on = false;
                    }
                }
                else
                {
                    ok_on = false;
                }

                if (ok_on)
                {
                    bool not_available = false;

                    // The state check runs only when the entry has a State().Root key; without it
                    // every state passes. When present, a value of 0 for state_code blocks the
                    // entry and any other value allows it.
                    if (profile.Exists(prefix + ".State().Root"))
                    {
                        int q = profile.GetInt32(prefix + ".State()." + state_code);
                        if (q == 0)
                        {
                            not_available = true;
                        }
                    }

                    int age_min;
                    int age_max;

                    // type 1 selects the Qualified age limits; every other value, including 0 or a
                    // negative, falls to the NonQualified limits.
                    if (type == 1)
                    {
                        age_min = profile.GetInt32(prefix + ".QualifiedMin");
                        age_max = profile.GetInt32(prefix + ".QualifiedMax");
                    }
                    else
                    {
                        age_min = profile.GetInt32(prefix + ".NonQualifiedMin");
                        age_max = profile.GetInt32(prefix + ".NonQualifiedMax");
                    }

                    // Both limits are inclusive: with limits 0 and 85, issue ages 0 and 85 pass
                    // and 86 fails.
                    if (age_issue < age_min || age_issue > age_max)
                    {
                        not_available = true;
                    }

                    if (!not_available)
                    {
                        // The item is built from the same profile, prefix and issue age, so its
                        // derived age window reflects this age_issue.
                        LIBRItem item = new LIBRItem(profile, prefix, age_issue);
                        Items.Add(item);
                    }
                }
            }

            /// <summary>
            /// Writes each item's packet under the indexed key LIBR at the same index the item has
            /// in Items, so p["LIBR", 2] matches this[2]; an empty list adds no LIBR entries.
            /// </summary>
            public void GetInfo(Packet p)
            {
                int n = Items.Count;
                int i;

                for (i = 0; i < n; i++)
                {
                    LIBRItem item = (LIBRItem)Items[i];
                    p["LIBR", i] = item.ToPacket();
                }
            }
        }

        /// <summary>
        /// Builds four result packets, Best, Worst, Last and Guaranteed, by stepping the history
        /// start year through the window and rerunning the calculation each time. It works through
        /// shared state: it writes DateOfHistory and AgeExpire, then reads SPGM, _IBBA, _IRB, _GBBA
        /// and _GRB after DoHistory and DoValues have run for the current start year.
        /// </summary>
        private Packet RiderGraph()
        {
            // Local copies of the two window fields; the loop below leaves them unchanged.
            int years_window = this.years_window;
            int years_show = this.years_show;

            // day_IP_start is the age whose SPGM entry ranks the runs, while the reported series
            // always runs to the fixed age 96.
            int day_IP_start = this.AgeStart + years_show;
            int day_IP_finish = 96;

            // AgeExpire is set before any run, so it is in place when DoHistory and DoValues are
            // called: with AgeStart 65 and years_show 10 it is 96, while AgeStart 90 gives 100.
            AgeExpire = Math.Max(day_IP_start, day_IP_finish);

            // Each packet gets its Analysis label up front, so it carries the label even if no run
            // fills it.
            Packet p_best = new Packet();
            Packet p_worst = new Packet();
            Packet p_last = new Packet();
            Packet p_zero = new Packet();

            p_best["Analysis"] = "Best";
            p_worst["Analysis"] = "Worst";
            p_last["Analysis"] = "Last";
            p_zero["Analysis"] = "Guaranteed";

            decimal d_of_max = 0;
            decimal d_of_min = 0;

            // One run per possible history start: years_window 20 and years_show 10 give 11 runs.
            // If years_show exceeds years_window, the count is zero or less, the loop never runs,
            // and each result packet holds only its label.
            int number_runs = years_window - years_show + 1;

            int run;
            for (run = 0; run < number_runs; run++)
            {
                // Each run starts history on 1 January, one year later than the run before; with a
                // DateOfRoof year Y and years_window 20, run 0 starts at Y - 19 and run 10 at Y -
                // 9.
                this.DateOfHistory = new DateTime(this.DateOfRoof.Year - years_window + 1 + run, 1, 1);
                this.DoHistory();

                // The Guaranteed pass happens once, on the last run only, and before the
                // Illustrated pass; the p_zero snapshot below reads _GBBA and _GRB after both
                // calls of that run.
                if (run == number_runs - 1)
                {
                    this.DoValues("Guaranteed");
                }
                this.DoValues("Illustrated");

                // Runs are ranked by SPGM at index day_IP_start - 1. Run 0 always seeds both best
                // and worst; after that, >= and <= mean a tie goes to the later run.
                if (run == 0 || this.SPGM[day_IP_start - 1] >= d_of_max)
                {
                    d_of_max = this.SPGM[day_IP_start - 1];

                    p_best["DateOfHistory"] = this.DateOfHistory;

                    // BBA index 0 holds the value at AgeStart, and index z holds the value at
                    // AgeStart + z, up to age 96. With AgeStart 65 that is indexes 0 through 31,
                    // ending with _IBBA[96]; if AgeStart is 96 or more, only index 0 is written.
                    p_best["BBA", 0] = Round(this._IBBA[this.AgeStart], 2);

                    int k;
                    for (k = this.AgeStart; k < day_IP_finish; k++)
                    {
                        int z = k - this.AgeStart + 1;
                        p_best["BBA", z] = Round(this._IBBA[k + 1], 2);
                    }

                    // Benefit is taken at index day_IP_finish - 1, which is 95, whatever the
                    // ranking age was.
                    p_best["Benefit"] = Round(this._IRB[day_IP_finish - 1], 2);
                }

                // Same ranking against the running minimum; with a single run, best and worst both
                // come from that run.
                if (run == 0 || this.SPGM[day_IP_start - 1] <= d_of_min)
                {
                    d_of_min = this.SPGM[day_IP_start - 1];

                    p_worst["DateOfHistory"] = this.DateOfHistory;

                    p_worst["BBA", 0] = Round(this._IBBA[this.AgeStart], 2);

                    int k;
                    for (k = this.AgeStart; k < day_IP_finish; k++)
                    {
                        int z = k - this.AgeStart + 1;
                        p_worst["BBA", z] = Round(this._IBBA[k + 1], 2);
                    }

                    p_worst["Benefit"] = Round(this._IRB[day_IP_finish - 1], 2);
                }

                // p_last and p_zero both come from the final run and carry the same DateOfHistory;
                // p_last copies the illustrated arrays and p_zero the guaranteed ones.
                if (run == number_runs - 1)
                {
                    p_last["DateOfHistory"] = this.DateOfHistory;

                    p_last["BBA", 0] = Round(this._IBBA[this.AgeStart], 2);

                    int k;
                    for (k = this.AgeStart; k < day_IP_finish; k++)
                    {
                        int z = k - this.AgeStart + 1;
                        p_last["BBA", z] = Round(this._IBBA[k + 1], 2);
                    }

                    p_last["Benefit"] = Round(this._IRB[day_IP_finish - 1], 2);
                }

                if (run == number_runs - 1)
                {
                    p_zero["DateOfHistory"] = this.DateOfHistory;

                    p_zero["BBA", 0] = Round(this._GBBA[this.AgeStart], 2);

                    int k;
                    for (k = this.AgeStart; k < day_IP_finish; k++)
                    {
                        int z = k - this.AgeStart + 1;
                        p_zero["BBA", z] = Round(this._GBBA[k + 1], 2);
                    }

                    p_zero["Benefit"] = Round(this._GRB[day_IP_finish - 1], 2);
                }
            }

            Packet p = new Packet();
            // YearsTotal is 96 - AgeStart, one less than the number of BBA entries because index 0
            // holds the starting value; AgeStart 65 gives 31, with entries 0 to 31.
            p["YearsTotal"] = day_IP_finish - this.AgeStart;
            p["DataBest"] = p_best;
            p["DataWorst"] = p_worst;
            p["DataLast"] = p_last;
            p["DataGuaranteed"] = p_zero;
            return p;
        }

        /// <summary>
        /// Working record of decimal values in which each name has an underscore twin. The
        /// constructor zeroes all of them, and BOY copies each plain field into its twin, so
        /// between BOY calls the twins keep the values as they stood at the last call while the
        /// plain fields change.
        /// </summary>
        private class CalcObj
        {
            /// <summary>
            /// I0 through I4 are five groups sharing the same ten suffixes (R, GP, GM, D, P, W, I,
            /// B, C, AV). Any field added here needs its twin, a zeroing line in the constructor
            /// and a copy line in BOY, or the snapshot will leave it out.
            /// </summary>
            public decimal MR;
            public decimal _MR;
            public decimal MAV;
            public decimal _MAV;
            public decimal MSV;
            public decimal _MSV;
            public decimal QAV;
            public decimal _QAV;
            public decimal ROP;
            public decimal _ROP;
            public decimal GMSV;
            public decimal _GMSV;
            public decimal DR;
            public decimal _DR;
            public decimal DD;
            public decimal _DD;
            public decimal DP;
            public decimal _DP;
            public decimal DW;
            public decimal _DW;
            public decimal DI;
            public decimal _DI;
            public decimal D364;
            public decimal _D364;
            public decimal DB;
            public decimal _DB;
            public decimal DC;
            public decimal _DC;
            public decimal DAV;
            public decimal _DAV;
            public decimal I0R;
            public decimal _I0R;
            public decimal I0GP;
            public decimal _I0GP;
            public decimal I0GM;
            public decimal _I0GM;
            public decimal I0D;
            public decimal _I0D;
            public decimal I0P;
            public decimal _I0P;
            public decimal I0W;
            public decimal _I0W;
            public decimal I0I;
            public decimal _I0I;
            public decimal I0B;
            public decimal _I0B;
            public decimal I0C;
            public decimal _I0C;
            public decimal I0AV;
            public decimal _I0AV;
            public decimal I1R;
            public decimal _I1R;
            public decimal I1GP;
            public decimal _I1GP;
            public decimal I1GM;
            public decimal _I1GM;
            public decimal I1D;
            public decimal _I1D;
            public decimal I1P;
            public decimal _I1P;
            public decimal I1W;
            public decimal _I1W;
            public decimal I1I;
            public decimal _I1I;
            public decimal I1B;
            public decimal _I1B;
            public decimal I1C;
            public decimal _I1C;
            public decimal I1AV;
            public decimal _I1AV;
            public decimal I2R;
            public decimal _I2R;
            public decimal I2GP;
            public decimal _I2GP;
            public decimal I2GM;
            public decimal _I2GM;
            public decimal I2D;
            public decimal _I2D;
            public decimal I2P;
            public decimal _I2P;
            public decimal I2W;
            public decimal _I2W;
            public decimal I2I;
            public decimal _I2I;
            public decimal I2B;
            public decimal _I2B;
            public decimal I2C;
            public decimal _I2C;
            public decimal I2AV;
            public decimal _I2AV;
            public decimal I3R;
            public decimal _I3R;
            public decimal I3GP;
            public decimal _I3GP;
            public decimal I3GM;
            public decimal _I3GM;
            public decimal I3D;
            public decimal _I3D;
            public decimal I3P;
            public decimal _I3P;
            public decimal I3W;
            public decimal _I3W;
            public decimal I3I;
            public decimal _I3I;
            public decimal I3B;
            public decimal _I3B;
            public decimal I3C;
            public decimal _I3C;
            public decimal I3AV;
            public decimal _I3AV;
            public decimal I4R;
            public decimal _I4R;
            public decimal I4GP;
            public decimal _I4GP;
            public decimal I4GM;
            public decimal _I4GM;
            public decimal I4D;
            public decimal _I4D;
            public decimal I4P;
            public decimal _I4P;
            public decimal I4W;
            public decimal _I4W;
            public decimal I4I;
            public decimal _I4I;
            public decimal I4B;
            public decimal _I4B;
            public decimal I4C;
            public decimal _I4C;
            public decimal I4AV;
            public decimal _I4AV;
            public decimal TAV;
            public decimal _TAV;
            public decimal TMVA;
            public decimal _TMVA;
            public decimal TFWA;
            public decimal _TFWA;
            public decimal TSC;
            public decimal _TSC;
            public decimal TSV;
            public decimal _TSV;
            public decimal TSV0;
            public decimal _TSV0;
            public decimal TSV1;
            public decimal _TSV1;
            public decimal TRV;
            public decimal _TRV;
            public decimal TDB;
            public decimal _TDB;
            public decimal RBBA;
            public decimal _RBBA;
            public decimal RDBR;
            public decimal _RDBR;
            public decimal RDB0;
            public decimal _RDB0;
            public decimal RDB1;
            public decimal _RDB1;
            public decimal TD;
            public decimal _TD;
            public decimal TP;
            public decimal _TP;
            public decimal TW;
            public decimal _TW;
            public decimal TI;
            public decimal _TI;
            public decimal TB;
            public decimal _TB;
            public decimal TC;
            public decimal _TC;
            public decimal TF;
            public decimal _TF;
            public decimal AD;
            public decimal _AD;
            public decimal AP;
            public decimal _AP;
            public decimal AW;
            public decimal _AW;
            public decimal AI;
            public decimal _AI;
            public decimal AR;
            public decimal _AR;
            public decimal AB;
            public decimal _AB;
            public decimal AC;
            public decimal _AC;
            public decimal AF;
            public decimal _AF;

            /// <summary>
            /// Sets every field to zero explicitly, which is also the default for decimal fields,
            /// so a new CalcObj starts with each plain field equal to its twin.
            /// </summary>
            public CalcObj()
            {
                MR = 0;
                _MR = 0;
                MAV = 0;
                _MAV = 0;
                MSV = 0;
                _MSV = 0;
                QAV = 0;
                _QAV = 0;
                ROP = 0;
                _ROP = 0;
                GMSV = 0;
                _GMSV = 0;

                DR = 0;
                _DR = 0;
                DD = 0;
                _DD = 0;
                DP = 0;
                _DP = 0;
                DW = 0;
                _DW = 0;
                DI = 0;
                _DI = 0;
                D364 = 0;
                _D364 = 0;
                DB = 0;
                _DB = 0;
                DC = 0;
                _DC = 0;
                DAV = 0;
                _DAV = 0;

                I0R = 0;
                _I0R = 0;
                I0GP = 0;
                _I0GP = 0;
                I0GM = 0;
                _I0GM = 0;
                I0D = 0;
                _I0D = 0;
                I0P = 0;
                _I0P = 0;
                I0W = 0;
                _I0W = 0;
                I0I = 0;
                _I0I = 0;
                I0B = 0;
                _I0B = 0;
                I0C = 0;
                _I0C = 0;
                I0AV = 0;
                _I0AV = 0;

                I1R = 0;
                _I1R = 0;
                I1GP = 0;
                _I1GP = 0;
                I1GM = 0;
                _I1GM = 0;
                I1D = 0;
                _I1D = 0;
                I1P = 0;
                _I1P = 0;
                I1W = 0;
                _I1W = 0;
                I1I = 0;
                _I1I = 0;
                I1B = 0;
                _I1B = 0;
                I1C = 0;
                _I1C = 0;
                I1AV = 0;
                _I1AV = 0;

                I2R = 0;
                _I2R = 0;
                I2GP = 0;
                _I2GP = 0;
                I2GM = 0;
                _I2GM = 0;
                I2D = 0;
                _I2D = 0;
                I2P = 0;
                _I2P = 0;
                I2W = 0;
                _I2W = 0;
                I2I = 0;
                _I2I = 0;
                I2B = 0;
                _I2B = 0;
                I2C = 0;
                _I2C = 0;
                I2AV = 0;
                _I2AV = 0;

                I3R = 0;
                _I3R = 0;
                I3GP = 0;
                _I3GP = 0;
                I3GM = 0;
                _I3GM = 0;
                I3D = 0;
                _I3D = 0;
                I3P = 0;
                _I3P = 0;
                I3W = 0;
                _I3W = 0;
                I3I = 0;
                _I3I = 0;
                I3B = 0;
                _I3B = 0;
                I3C = 0;
                _I3C = 0;
                I3AV = 0;
                _I3AV = 0;

                I4R = 0;
                _I4R = 0;
                I4GP = 0;
                _I4GP = 0;
                I4GM = 0;
                _I4GM = 0;
                I4D = 0;
                _I4D = 0;
                I4P = 0;
                _I4P = 0;
                I4W = 0;
                _I4W = 0;
                I4I = 0;
                _I4I = 0;
                I4B = 0;
                _I4B = 0;
                I4C = 0;
                _I4C = 0;
                I4AV = 0;
                _I4AV = 0;

                TAV = 0;
                _TAV = 0;
                TMVA = 0;
                _TMVA = 0;
                TFWA = 0;
                _TFWA = 0;
                TSC = 0;
                _TSC = 0;
                TSV = 0;
                _TSV = 0;
                TSV0 = 0;
                _TSV0 = 0;
                TSV1 = 0;
                _TSV1 = 0;
                TRV = 0;
                _TRV = 0;
                TDB = 0;
                _TDB = 0;

                RBBA = 0;
                _RBBA = 0;
                RDBR = 0;
                _RDBR = 0;
                RDB0 = 0;
                _RDB0 = 0;
                RDB1 = 0;
                _RDB1 = 0;

                TD = 0;
                _TD = 0;
                TP = 0;
                _TP = 0;
                TW = 0;
                _TW = 0;
                TI = 0;
                _TI = 0;
                TB = 0;
                _TB = 0;
                TC = 0;
                _TC = 0;
                TF = 0;
                _TF = 0;

                AD = 0;
                _AD = 0;
                AP = 0;
                _AP = 0;
                AW = 0;
                _AW = 0;
                AI = 0;
                _AI = 0;
                AR = 0;
                _AR = 0;
                AB = 0;
                _AB = 0;
                AC = 0;
                _AC = 0;
                AF = 0;
                _AF = 0;
            }

            /// <summary>
            /// Copies every plain field into its underscore twin in one step. It reads only plain
            /// fields and writes only twins, so the order of lines within it does not matter, and
            /// calling it twice in a row gives the same result as calling it once.
            /// </summary>
            public void BOY()
            {
                this._MR = MR;
                this._MAV = MAV;
                this._MSV = MSV;
                this._QAV = QAV;
                this._ROP = ROP;
                this._GMSV = GMSV;


                this._DR = DR;
                this._DD = DD;
                this._DP = DP;
                this._DW = DW;
                this._DI = DI;
                this._D364 = D364;
                this._DB = DB;
                this._DC = DC;
                this._DAV = DAV;

                this._I0R = I0R;
                this._I0GP = I0GP;
                this._I0GM = I0GM;
                this._I0D = I0D;
                this._I0P = I0P;
                this._I0W = I0W;
                this._I0I = I0I;
                this._I0B = I0B;
                this._I0C = I0C;
                this._I0AV = I0AV;

                this._I1R = I1R;
                this._I1GP = I1GP;
                this._I1GM = I1GM;
                this._I1D = I1D;
                this._I1P = I1P;
                this._I1W = I1W;
                this._I1I = I1I;
                this._I1B = I1B;
                this._I1C = I1C;
                this._I1AV = I1AV;

                this._I2R = I2R;
                this._I2GP = I2GP;
                this._I2GM = I2GM;
                this._I2D = I2D;
                this._I2P = I2P;
                this._I2W = I2W;
                this._I2I = I2I;
                this._I2B = I2B;
                this._I2C = I2C;
                this._I2AV = I2AV;


                this._I3R = I3R;
                this._I3GP = I3GP;
                this._I3GM = I3GM;
                this._I3D = I3D;
                this._I3P = I3P;
                this._I3W = I3W;
                this._I3I = I3I;
                this._I3B = I3B;
                this._I3C = I3C;
                this._I3AV = I3AV;

                this._I4R = I4R;
                this._I4GP = I4GP;
                this._I4GM = I4GM;
                this._I4D = I4D;
                this._I4P = I4P;
                this._I4W = I4W;
                this._I4I = I4I;
                this._I4B = I4B;
                this._I4C = I4C;
                this._I4AV = I4AV;

                this._TAV = TAV;
                this._TMVA = TMVA;
                this._TFWA = TFWA;
                this._TSC = TSC;
                this._TSV = TSV;
                this._TSV0 = TSV0;
                this._TSV1 = TSV1;
                this._TRV = TRV;
                this._TDB = TDB;

                this._RBBA = RBBA;
                this._RDBR = RDBR;
                this._RDB0 = RDB0;
                this._RDB1 = RDB1;


                this._TD = TD;
                this._TP = TP;
                this._TW = TW;
                this._TI = TI;
                this._TB = TB;
                this._TC = TC;
                this._TF = TF;

                this._AD = AD;
                this._AP = AP;
                this._AW = AW;
                this._AI = AI;
                this._AR = AR;
                this._AB = AB;
                this._AC = AC;
                this._AF = AF;
            }
        }

        /// <summary>
        /// Plain record of a year count and three decimal amounts, all starting at zero; nothing in
        /// this code fills it.
        /// </summary>
        public class Maturity
        {
            public int Years;
            public decimal Free;
            public decimal Charge;
            public decimal Value;

            public Maturity()
            {
                Years = 0;
                Free = 0;
                Charge = 0;
                Value = 0;
            }
        }
    }
}
