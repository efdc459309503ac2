/*
 * Computes required minimum distributions from retirement accounts, or returns single life
 * expectancy, joint-and-last-survivor and uniform lifetime table factors by age, depending on the
 * action string given to DoCalc. Each call clears the output packet, picks a debug file only for a
 * debugged VALUES request, creates a new rate store and sets the column keys. It then runs one
 * action, which fills the needed rate column through a loader helper and writes its results to
 * DataOut. The uniform lifetime factors are set in code, while the single and joint factors are
 * read from a resource file under RPath. Any exception is logged when debug is recording and then
 * rethrown to the caller.
 */
using System;
using System.Diagnostics;
using Library;

namespace RMDCalc
{
    /// <summary>
    /// Calculator plugged into the Library.BaseCalc framework; it keeps no results between calls
    /// because DoCalc rebuilds all of its working state every time.
    /// </summary>
    public class RMDCalc : Library.BaseCalc
    {
        #region Variables
            /// <summary>
            /// Debug recorder created anew in each DoCalc; its file name is empty unless a debugged
            /// VALUES action was asked for.
            /// </summary>
            private Library.Debug MyDebug;
            /// <summary>
            /// Rate table holding the factor columns for one call; the loader helpers fill it and
            /// the actions read it by column key and age.
            /// </summary>
            private Library.Rate MyRate;
            /// <summary>
            /// Column keys are set in DoCalc before any loader runs, so the loaders depend on
            /// DoCalc having run first.
            /// </summary>
            private string key_ult;
            private string key_single;
            private string key_joint;
        #endregion

        #region Constructors
        public RMDCalc()
        {
	        // AssemblyInfo supplies the version, description and the resource path RPath from
	        // which the single and joint tables are loaded.
	        Library.AssemblyInfo AI = new Library.AssemblyInfo();

	        // The assembly version set here is replaced by the fixed value assigned a few lines
	        // below, so that fixed value is what DoCalc reports as "Version".
	        VNum = AI.Version.ToString();
	        Comment = AI.Description;
	        RPath = AI.RPath;

	        // Version
	        VNum = "4";  // Require 2001 or later for year
	        // 2: 2006 Add ULTFactorArray, ULTAmount, SingleLifeArray Actions.
            // 4: 2009 Add Special RBD Rules, and no RMD for 2009 only
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs one action named by Action, matched without regard to case or surrounding spaces.
        /// DataPerson gives the client's birth date or age, DataIn gives the other inputs, and
        /// DataOut receives results (scalars, or age-indexed arrays for the ARRAY actions).
        /// </summary>
        public override void DoCalc (Library.Packet DataPerson, Library.Packet DataIn, Library.Packet DataOut, string Action)
        {
            // Clearing DataOut first keeps values from an earlier call out of this call's result.
            DataOut.Reset();

            // Set output version
            DataOut["Version"] = VNum;

            // Stays empty for every action except VALUES with Debug set, so only that request gets
            // a debug file.
            string fname = string.Empty;

            // Record debug output when requested
            if (DataIn.GetBoolean("Debug"))
            {
                switch (Action.Trim().ToUpper())
                {
                    case "VALUES":
                        fname = RPath + "Debug.txt";
                        break;
                }
            }

            // The keys must be assigned before the try block, because every loader and lookup
            // below builds its column names from them.
            MyDebug = new Library.Debug(fname);
            MyRate = new Library.Rate();
            key_ult = "UniformLifetimeTable";
            key_single = "SingleLifeExpectancy";
            key_joint = "JointLastSurvivor";

            // Perform calculation
            try
            {
                switch (Action.Trim().ToUpper())
                {
                    case "VALUES":
                        {
                            // No client date of birth - we can't do a calculation
                            if (!DataPerson.TestValue("ClientDOB"))
                                throw new System.Exception("The client date of birth is required.");
                            // Ages in VALUES use calendar years only, so the month and day of
                            // birth do not change the age.
                            DateTime DateClientDOB = DataPerson.GetDateTime("ClientDOB");

                            // Determine Calculation Mode - 0=Age 70; 1=Inherited; 2=Distribute within five years
                            int CalcMode = DataIn.GetInt32("CalcMode");

                            // Determine Calculation Year
                            int CalcYear = DataIn.GetInt32("CalcYear");

                            // Check Calculation Year must be 2001 or later
                            if (CalcYear < 2001)
                                throw new System.Exception("The calculation year must be 2001 or later");

                            // Check Calculation Year must be after client's date of birth
                            if (CalcYear < DateClientDOB.Year)
                                throw new System.Exception("The calculation year must be on or after the client's birth");

                            // Determine Client Age based on Calculation Year
                            int AgeClient = Math.Max(0, Math.Min(115, (CalcYear - DateClientDOB.Year)));
                            // Example: born 1938, CalcYear 2010 gives age 72; the result is
                            // clamped to 0..115, the age range of the rate columns.
                            DataOut["ClientAgeRMD"] = AgeClient;

                            string RMDTable = string.Empty;
                            decimal RMDFactor = 0;

                            // Each mode sets RMDTable, a readable description of which table and
                            // ages were used, and RMDFactor, the divisor applied to the account
                            // value.
                            switch (CalcMode)
                            {
                                case 0: // At/After Age 70
                                    {
                                     // Date70 is reported as the 70th birthday plus six months,
                                     // and the required beginning date is 1 April of the following
                                     // year. Example: born 1950-03-15 gives 2020-09-15 and RBD
                                     // 2021-04-01; born 1950-08-01 gives 2021-02-01 and RBD
                                     // 2022-04-01.
                                     DateTime _Date70 = DateClientDOB.AddYears (70);
                                    DateTime DateRBD = new DateTime(_Date70.AddMonths(6).Year + 1, 4, 1);
                                    DataOut["Date70"] = _Date70.AddMonths(6);
                                    DataOut["DateRBD"] = DateRBD;

                                    // With UseSpouse the joint table is used; without it, the
                                    // uniform lifetime table.
                                    bool UseSpouse = DataIn.GetBoolean("UseSpouse");
                                    if (UseSpouse)
                                    {
                                        // No spouse date of birth - we can't do a calculation
                                        if (!DataIn.TestValue("SpouseDOB"))
                                            throw new System.Exception("The spouse date of birth is required.");
                                        // The spouse's birth date must be at least ten years after
                                        // the client's, which makes the spouse's age in CalcYear
                                        // at least ten below the client's.
                                        DateTime DateSpouseDOB = DataIn.GetDateTime("SpouseDOB");

                                        // Check relationship rule
                                        if (DateSpouseDOB < DateClientDOB.AddYears(10))
                                            throw new System.Exception("The spouse must be at least ten years younger than the client");

                                        int AgeSpouse = Math.Max(0, Math.Min(115, (CalcYear - DateSpouseDOB.Year)));
                                        DataOut ["SpouseAgeRMD"] = AgeSpouse;

                                        RMDTable = "IRS Joint Life Expectancy Table for age " + AgeClient + " / " + AgeSpouse;

                                        // Find joint life expectancy
                                        Load_Rate_Joint();
                                        // The joint table is stored as one column per spouse age,
                                        // named with the age padded to three digits. Example:
                                        // spouse 62 and client 74 read column
                                        // "JointLastSurvivor_062" at row 74.
                                        RMDFactor = MyRate[key_joint + "_" + AgeSpouse.ToString().PadLeft(3,'0'), AgeClient];
                                    }
                                    else
                                    {
                                        RMDTable = "IRS Uniform Lifetime Table for age " + AgeClient;

                                        // Find uniform lifetime
                                        Load_Rate_ULT();
                                        // The uniform lifetime table is filled only for ages
                                        // 70..115, so a client under 70 reads whatever the column
                                        // held after MakeColumn.
                                        RMDFactor = MyRate[key_ult, AgeClient];
                                    }
                                    }
                                    break;

                                case 1:  // Inherited plan
                                    {
                                        // The original planholder's dates of birth and death are
                                        // read from DataIn without a presence check, unlike the
                                        // client's birth date.
                                        DateTime OriginalDOB = DataIn.GetDateTime("OriginalDOB");
                                        DateTime OriginalDOD = DataIn.GetDateTime("OriginalDOD");

                                        if (OriginalDOD < OriginalDOB)
                                            throw new System.Exception("The original planholder's date of death must be on or after the original planholder's date of birth");
                                        if (OriginalDOD < DateClientDOB)
                                            throw new System.Exception("The original planholder's date of death must be on or after the client's date of birth");

                                        // Example: death in 2005 requires CalcYear 2006 or later,
                                        // and the beginning date becomes 2006-12-31.
                                        if (CalcYear < OriginalDOD.Year + 1)
                                            throw new System.Exception("The calculation year must be at least one year after the orginal planholder's death");

                                        DateTime DateRBD = new DateTime(OriginalDOD.Year + 1, 12, 31);
                                        DataOut["DateRBD"] = DateRBD;

                                        // The special rule compares the end of the year in which
                                        // the original planholder would have reached 70½ with the
                                        // normal beginning date. Example: born 1940-02-01 gives
                                        // 2010-12-31, which is later than 2006-12-31, so RuleRBD
                                        // is output and SpecialRule is true.
                                        DateTime RuleRBD = new DateTime(OriginalDOB.AddYears(70).AddMonths(6).Year, 12, 31);
                                        if (RuleRBD > DateRBD)
                                        {
                                            DataOut["RuleRBD"] = RuleRBD;
                                            DataOut["SpecialRule"] = true;
                                        }
                                        else
                                        {
                                            DataOut["SpecialRule"] = false;
                                        }

                                        // ClientAgeRBD is output for reference only; this mode
                                        // looks up the factor by the client's age in CalcYear.
                                        int ClientAgeRBD = Math.Max(0, Math.Min(115, (DateRBD.Year - DateClientDOB.Year)));
                                        DataOut["ClientAgeRBD"] = ClientAgeRBD;

                                        RMDTable = "IRS Single Life Expectancy Table for age " + AgeClient;

                                        // Find single life expectancy
                                        Load_Rate_Single();
                                        RMDFactor = MyRate[key_single, AgeClient];
                                    }
                                    break;

                                case 2:  // Distibute within Five Years
                                    {
                                        // The five-year mode starts from the single life factor at
                                        // the client's age in the year after the death and
                                        // subtracts one for each year since then.
                                        DateTime OriginalDOD = DataIn.GetDateTime("OriginalDOD");

                                        if (OriginalDOD < DateClientDOB)
                                            throw new System.Exception("The original planholder's date of death must be on or after the client's date of birth");

                                        if (CalcYear < OriginalDOD.Year + 1)
                                            throw new System.Exception("The calculation year must be at least one year after the orginal planholder's death");

                                        DateTime DateRBD = new DateTime(OriginalDOD.Year + 1, 12, 31);
                                        DataOut["DateRBD"] = DateRBD;

                                        int ClientAgeRBD = Math.Max(0, Math.Min(115, (DateRBD.Year - DateClientDOB.Year)));
                                        DataOut["ClientAgeRBD"] = ClientAgeRBD;

                                        // Example: client born 1960, death in 2005, CalcYear 2008
                                        // gives ClientAgeRBD 46, AgeClient 48 and Years 2.
                                        int Years = AgeClient - ClientAgeRBD;
                                        DataOut["Years"] = Years;

                                        RMDTable = "IRS Single Life Expectancy Table for age " + ClientAgeRBD + " minus " + Years;

                                        // Find single life expectancy
                                        Load_Rate_Single();
                                        // The factor is floored at 1, so later years divide by 1
                                        // and distribute the whole account value instead of
                                        // dividing by zero or a negative number.
                                        RMDFactor = Math.Max(1, MyRate[key_single, ClientAgeRBD] - Years);
                                    }
                                    break;

                                default:
                                    throw new System.Exception("Invalid calculation mode");
                            }

                            // The factor is written before the 2009 check, so a 2009 request still
                            // reports the table factor while the RMD comes out as zero.
                            DataOut["RMDTable"] = RMDTable;
                            DataOut["RMDFactor"] = RMDFactor;

                            if (CalcYear == 2009)
                                RMDFactor = 0;

                            // Example: account value 100000 with factor 25.6 (age 72, uniform
                            // table) gives RMD 3906.25, rounded to cents.
                            decimal AccountValue = DataIn.GetDecimal("AccountValue");
                            decimal RMD = 0;
                            // A zero factor, whether from 2009 or from an unfilled table age,
                            // leaves RMD at 0 instead of dividing by zero.
                            if (RMDFactor > 0)
                                RMD = Math.Round(AccountValue / RMDFactor, 2);
                            DataOut["RMD"] = RMD;

                            break;
                        }

                    case "ULTFACTOR":   // Provides a ULT factor for a given age
                        {
                            // The lookup actions read an age directly from "ClientAge" instead of
                            // computing it from a birth date, and clamp it to 0..115.
                            int AgeClient = DataPerson.GetInt32("ClientAge");
                            AgeClient = Math.Max(0, Math.Min(115, AgeClient));

                            Load_Rate_ULT();
                            decimal RMDFactor = MyRate[key_ult, AgeClient];
                            DataOut["RMDFactor"] = RMDFactor;
                        }
                        break;

                    case "ULTFACTORARRAY":   // Returns an array of ULT factors
                        {
                            int AgeClient = DataPerson.GetInt32("ClientAge");
                            AgeClient = Math.Max(0, Math.Min(115, AgeClient));

                            // Recalc picks between reading the table factor for every age, and
                            // taking the starting age's factor and reducing it by one per year.
                            bool Recalc = DataIn.GetBoolean("Recalc");

                            Load_Rate_ULT();
                            if (Recalc)
                            {
                                // Writes one value per age from the client's age through 115,
                                // indexed by age in DataOut.
                                for (int i = AgeClient; i <= 115; ++i)
                                {
                                    decimal RMDFactor = MyRate[key_ult, i];
                                    DataOut["RMDFactor", i] = RMDFactor;
                                }
                            }
                            else
                            {
                                decimal RMDFactor = MyRate[key_ult, AgeClient];
                                for (int i = AgeClient; i <= 115; ++i)
                                {
                                    DataOut["RMDFactor", i] = RMDFactor;
                                    // Example: starting at 113 without Recalc gives 2.4, 1.4, 0.4;
                                    // with Recalc the table gives 2.4, 2.1, 1.9. Each value is
                                    // floored at 0.
                                    RMDFactor = Math.Max(0, RMDFactor - 1);
                                }
                            }
                        }
                        break;

                    case "ULTAMOUNT":   // Determines the RMD on a given amount based on ULT
                        {
                            int AgeClient = DataPerson.GetInt32("ClientAge");
                            AgeClient = Math.Max(0, Math.Min(115, AgeClient));

                            decimal LumpSum = DataIn.GetDecimal("LumpSum");

                            decimal RMD = 0;
                            decimal RMDFactor = 0;
                            // Ages 69 and under return factor 0 and RMD 0 without loading the
                            // table.
                            if (AgeClient > 69)
                            {
                                Load_Rate_ULT();
                                RMDFactor = MyRate[key_ult, AgeClient];
                                if (RMDFactor > 0)
                                    RMD = Math.Round(LumpSum / RMDFactor, 2);
                            }
                            DataOut["RMDFactor"] = RMDFactor;
                            DataOut["RMD"] = RMD;
                        }
                        break;

                    case "SINGLELIFE":   // Provides a Single Life factor for a given age
                        {
                            int AgeClient = DataPerson.GetInt32("ClientAge");
                            AgeClient = Math.Max(0, Math.Min(115, AgeClient));

                            Load_Rate_Single();
                            decimal LifeExpectancy = MyRate[key_single, AgeClient];
                            DataOut["LifeExpectancy"] = LifeExpectancy;
                        }
                        break;

                    case "SINGLELIFEARRAY":   // Returns an array of Single Life factors
                        {
                            int AgeClient = DataPerson.GetInt32("ClientAge");
                            AgeClient = Math.Max(0, Math.Min(115, AgeClient));

                            bool Recalc = DataIn.GetBoolean("Recalc");

                            Load_Rate_Single();
                            // Same two ways of stepping as ULTFACTORARRAY, applied to the single
                            // life column.
                            if (Recalc)
                            {
                                for (int i = AgeClient; i <= 115; ++i)
                                {
                                    decimal LifeExpectancy = MyRate[key_single, i];
                                    DataOut["LifeExpectancy", i] = LifeExpectancy;
                                }
                            }
                            else
                            {
                                decimal LifeExpectancy = MyRate[key_single, AgeClient];
                                for (int i = AgeClient; i <= 115; ++i)
                                {
                                    DataOut["LifeExpectancy", i] = LifeExpectancy;
                                    LifeExpectancy = Math.Max(0, LifeExpectancy - 1);
                                }
                            }
                        }
                        break;

                    case "JOINTLIFE":   // Provides a Joint-Last-Survivor factor for a given age
                        {
                            int AgeClient = DataPerson.GetInt32("ClientAge");
                            AgeClient = Math.Max(0, Math.Min(115, AgeClient));

                            int AgeSpouse = DataIn.GetInt32("SpouseAge");
                            AgeSpouse = Math.Max(0, Math.Min(115, AgeSpouse));

                            // The joint lookup always uses the younger age as the column and the
                            // older as the row, so swapping client and spouse gives the same
                            // factor.
                            int AgeMin = Math.Min(AgeClient, AgeSpouse);
                            int AgeMax = Math.Max(AgeClient, AgeSpouse);
                            DataOut["AgeMin"] = AgeMin;
                            DataOut["AgeMax"] = AgeMax;

                            Load_Rate_Joint();
                            decimal LifeExpectancy = MyRate[key_joint + "_" + AgeMin.ToString().PadLeft(3, '0'), AgeMax];
                            DataOut["LifeExpectancy"] = LifeExpectancy;
                        }
                        break;

                    case "JOINTLIFEARRAY":   // Returns an array of Joint-Last-Survivor factors
                        {
                            int AgeClient = DataPerson.GetInt32("ClientAge");
                            AgeClient = Math.Max(0, Math.Min(115, AgeClient));

                            int AgeSpouse = DataIn.GetInt32("SpouseAge");
                            AgeSpouse = Math.Max(0, Math.Min(115, AgeSpouse));

                            bool Recalc = DataIn.GetBoolean("Recalc");

                            int AgeMin = Math.Min(AgeClient, AgeSpouse);
                            int AgeMax = Math.Max(AgeClient, AgeSpouse);
                            DataOut["AgeMin"] = AgeMin;
                            DataOut["AgeMax"] = AgeMax;

                            Load_Rate_Joint();
                            if (Recalc)
                            {
                                // With Recalc both ages advance one year per step; once the older
                                // age passes 115 the value written is 0 instead of reading beyond
                                // the table.
                                for (int i = AgeClient; i <= 115; ++i)
                                {
                                    decimal LifeExpectancy = 0;
                                    if (AgeMax <= 115)
                                        LifeExpectancy = MyRate[key_joint + "_" + AgeMin.ToString().PadLeft(3, '0'), AgeMax];
                                    DataOut["LifeExpectancy", i] = LifeExpectancy;
                                    ++AgeMin;
                                    ++AgeMax;
                                }
                            }
                            else
                            {
                                // Without Recalc the starting joint factor is reduced by one per
                                // year, floored at 0, over the client's ages up to 115.
                                decimal LifeExpectancy = MyRate[key_joint + "_" + AgeMin.ToString().PadLeft(3, '0'), AgeMax];
                                for (int i = AgeClient; i <= 115; ++i)
                                {
                                    DataOut["LifeExpectancy", i] = LifeExpectancy;
                                    LifeExpectancy = Math.Max(0, LifeExpectancy - 1);
                                }
                            }
                        }
                        break;

                    default:
                        // Action matching ignores case, but the message repeats the caller's
                        // original text.
                        throw new System.Exception("Unknown action \"" + Action + "\"");
                }
            }
            catch (System.Exception e)
            {
                // Only a recording debug gets the message; the bare throw then passes the original
                // exception on with its stack trace.
                if (MyDebug.IsRecording)
                    MyDebug.Exception(e.Message);
                throw;
            }

            // The end-of-data marker is written only when the action finished without an
            // exception.
            if (MyDebug.IsRecording)
                MyDebug.EndOfData();
        } // DoCalc
        #endregion

        #region Methods - Helpers
        /// <summary>
        /// Makes the uniform lifetime column for ages 0..115 and sets factors for ages 70..115,
        /// each a little smaller than the age before.
        /// </summary>
        private void Load_Rate_ULT()
        {
            // MakeColumn must run before the assignments, so that ages 70..115 are inside the
            // column's range.
            MyRate.MakeColumn(key_ult, 0, 115);
            MyRate[key_ult, 70] = 27.4M;
            MyRate[key_ult, 71] = 26.5M;
            MyRate[key_ult, 72] = 25.6M;
            MyRate[key_ult, 73] = 24.7M;
            MyRate[key_ult, 74] = 23.8M;
            MyRate[key_ult, 75] = 22.9M;
            MyRate[key_ult, 76] = 22.0M;
            MyRate[key_ult, 77] = 21.2M;
            MyRate[key_ult, 78] = 20.3M;
            MyRate[key_ult, 79] = 19.5M;
            MyRate[key_ult, 80] = 18.7M;
            MyRate[key_ult, 81] = 17.9M;
            MyRate[key_ult, 82] = 17.1M;
            MyRate[key_ult, 83] = 16.3M;
            MyRate[key_ult, 84] = 15.5M;
            MyRate[key_ult, 85] = 14.8M;
            MyRate[key_ult, 86] = 14.1M;
            MyRate[key_ult, 87] = 13.4M;
            MyRate[key_ult, 88] = 12.7M;
            MyRate[key_ult, 89] = 12.0M;
            MyRate[key_ult, 90] = 11.4M;
            MyRate[key_ult, 91] = 10.8M;
            MyRate[key_ult, 92] = 10.2M;
            MyRate[key_ult, 93] = 9.6M;
            MyRate[key_ult, 94] = 9.1M;
            MyRate[key_ult, 95] = 8.6M;
            MyRate[key_ult, 96] = 8.1M;
            MyRate[key_ult, 97] = 7.6M;
            MyRate[key_ult, 98] = 7.1M;
            MyRate[key_ult, 99] = 6.7M;
            MyRate[key_ult, 100] = 6.3M;
            MyRate[key_ult, 101] = 5.9M;
            MyRate[key_ult, 102] = 5.5M;
            MyRate[key_ult, 103] = 5.2M;
            MyRate[key_ult, 104] = 4.9M;
            MyRate[key_ult, 105] = 4.5M;
            MyRate[key_ult, 106] = 4.2M;
            MyRate[key_ult, 107] = 3.9M;
            MyRate[key_ult, 108] = 3.7M;
            MyRate[key_ult, 109] = 3.4M;
            MyRate[key_ult, 110] = 3.1M;
            MyRate[key_ult, 111] = 2.9M;
            MyRate[key_ult, 112] = 2.6M;
            MyRate[key_ult, 113] = 2.4M;
            MyRate[key_ult, 114] = 2.1M;
            MyRate[key_ult, 115] = 1.9M;
        } // Load_Rate_ULT

        /// <summary>
        /// Loads the single life expectancy column from the SingleLifeExpectancy.xml entry in the
        /// RMDCalc.NETRes resource file under RPath, and throws if that file is missing.
        /// </summary>
        private void Load_Rate_Single()
        {
            string RMDFile = RPath + "RMDCalc.NETRes";

            if (System.IO.File.Exists(RMDFile))
            {
                Library.ResLoad MR = new Library.ResLoad();
                // The path and entry name are joined with "|" into one argument to ResLoad, and
                // MarkupIn reads the loaded text into MyRate under the "Rate" element name.
                MyRate.MarkupIn(MR.LoadString(RMDFile + "|SingleLifeExpectancy.xml"), "Rate");
            }
            else
                throw new System.Exception("File \"" + RMDFile + "\" not found.");
        } // Load_Rate_Single

        /// <summary>
        /// Loads the joint-and-last-survivor columns, one per younger age, from the
        /// JointLastSurvivor.xml entry of the same resource file, and throws if the file is
        /// missing.
        /// </summary>
        private void Load_Rate_Joint()
        {
            string RMDFile = RPath + "RMDCalc.NETRes";

            if (System.IO.File.Exists(RMDFile))
            {
                Library.ResLoad MR = new Library.ResLoad();
                MyRate.MarkupIn(MR.LoadString(RMDFile + "|JointLastSurvivor.xml"), "Rate");
            }
            else
                throw new System.Exception("File \"" + RMDFile + "\" not found.");
        } // Load_Rate_Joint
        #endregion
    } // class RMDCalc
} // namespace RMDCalc
