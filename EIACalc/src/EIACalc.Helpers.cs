/*
 * Supplies the helper arithmetic and data loading behind the calculator's yearly projections.
 * Accumulate spreads a year's modal deposits over twelve months through ModalTransStart and
 * compounds them monthly. SplitWithdrawal draws a withdrawal from the declared value and five
 * indexed values held on a CalcObj, taking its allocation shares from WithUnfunded, With12Month
 * and With18Month. LoadHistory, LoadOverride and LoadEquityParam fill shared fields and ref
 * outputs from resources and the product profile. StrategyAnalysis reruns DoHistory and DoValues
 * once per historical start year, overwriting the allocation percentages and AgeExpire, and
 * reports best, worst, last and guaranteed scenarios.
 */
using System;
using System.Collections;

using Library;

namespace EIACalc {
// EIACalc Class Definition

public partial class EIACalc : ProdCalc {

/// <summary>
/// Convenience overload for callers that only need the account value: it hands the full overload
/// three local totals and discards them afterwards.
/// </summary>
private void Accumulate(int y, int j, decimal R, ref decimal AV, decimal net, decimal bonus, decimal factor) {

  decimal ad = 0;
  decimal ap = 0;
  decimal ai = 0;

  Accumulate(y, j, R, ref AV,
    net, bonus, factor, ref ad, ref ap, ref ai);
  return;

}

/// <summary>
/// Works out one policy year month by month. Each month's deposit is added to AD, the deposit times
/// bonus is added to AP, and the deposit times bonus times net is added to AV. Interest on the
/// whole AV is then credited to AV and to AI. AV, AD, AP and AI are added to rather than reset, so
/// callers carry them from one year to the next.
/// </summary>
private void Accumulate(int y, int j, decimal R, ref decimal AV,
  decimal net, decimal bonus, decimal factor, ref decimal AD, ref decimal AP, ref decimal AI) {

  // Converts the annual percentage R to an equivalent monthly rate, computed in double. For
  // example, R = 6 gives 1.06^(1/12) - 1 ≈ 0.004868, and twelve such compoundings return 6 percent
  // for the year.
  decimal rate = (decimal)Math.Pow((double)(1 + R * 0.01M), (double)(1.0M / 12.0M)) - 1;
  // Yields twelve monthly slots holding MP[j] times factor in the months the premium mode pays.
  // For example, mode 2 fills months 0, 3, 6 and 9 and leaves the others at zero.
  decimal[] _MP = ModalTransStart(ModePrem, MP[j] * factor);

  // Disallow Premium in First Month
  if (ProdCompany == "AILIC" && ModePrem == 3 && j == AgeStart) {
    _MP[0] = 0;
  }

  decimal interest = 0;
  for (int i = 0; i < 12; i++) {
    AD += _MP[i];
    AP += _MP[i] * bonus;
    AV += _MP[i] * bonus * net;

    // Interest is taken on the balance after this month's deposit, so a deposit earns interest in
    // the month it arrives.
    interest = AV * rate;
    AV += interest;
    AI += interest;

    // Writes one debug row per month showing the deposit, premium, after-tax amount, interest and
    // running value.
    TheDebug.AppendText("         "
      + "End-Of-Month =");
    TheDebug.AppendNumber(3, i + 1);
    TheDebug.AppendText(", "
      + "Deposit =");
    TheDebug.AppendNumber(6, _MP[i], 2);
    TheDebug.AppendText(", "
      + "Premium =");
    TheDebug.AppendNumber(6, _MP[i] * bonus, 2);
    TheDebug.AppendText(", "
      + "After-Tax =");
    TheDebug.AppendNumber(6, _MP[i] * bonus * net, 2);
    TheDebug.AppendText(", "
      + "Interest =");
    TheDebug.AppendNumber(6, interest, 2);
    TheDebug.AppendText(", "
      + "Value =");
    TheDebug.AppendNumber(12, AV, 2);
    TheDebug.EndOfLine();

  }

  return;

}

/// <summary>
/// Chooses the surrender value from MSurrCharge. Mode 1 subtracts the precomputed charge TSC. Mode
/// 2 recomputes the charge as SC[j] percent of TAV; for example, SC[j] = 7 and TAV = 10000 give
/// 700, so MAV = 10500 yields 9800. Both modes floor the result at zero. Any other mode returns MAV
/// unchanged.
/// </summary>
private decimal CalculateMSV(int j, int y, Maturity q, decimal TAV, decimal TSC, decimal MR, decimal MAV) {

  decimal MSV = MAV;
  switch (MSurrCharge) {
  case 1:
    MSV = Math.Max(0, MAV - TSC);
    break;
  case 2:
    decimal MSC = SC[j] * 0.01M * TAV;
    MSV = Math.Max(0, MAV - MSC);
    break;
  default:
    break;
  }
  return MSV;

}

/// <summary>
/// Splits the withdrawal AW across the declared value DAV and the five indexed values I0AV to I4AV.
/// The portions come back through DW and I0W to I4W, and calc is debited in place. The indexed
/// portions are added to in some paths rather than assigned, so callers must pass them in as zero
/// for the portions to sum to AW.
/// </summary>
private void SplitWithdrawal(CalcObj calc, ref decimal AW,
  ref decimal DW, ref decimal I0W, ref decimal I1W, ref decimal I2W, ref decimal I3W, ref decimal I4W,
  bool can_reduce) {

  decimal remain = AW;
  if (remain > 0) {
    decimal pd = 0;
    decimal p0 = 0;
    decimal p1 = 0;
    decimal p2 = 0;
    decimal p3 = 0;
    decimal p4 = 0;

    // Must exceed all accumulated values
    if (remain > calc.DAV + calc.I0AV + calc.I1AV + calc.I2AV + calc.I3AV + calc.I4AV) {
      DW = calc.DAV;
      I0W = calc.I0AV;
      I1W = calc.I1AV;
      I2W = calc.I2AV;
      I3W = calc.I3AV;
      I4W = calc.I4AV;
      calc.DAV = 0;
      calc.I0AV = 0;
      calc.I1AV = 0;
      calc.I2AV = 0;
      calc.I3AV = 0;
      calc.I4AV = 0;
      if (can_reduce) {
        AW = DW + I0W + I1W + I2W + I3W + I4W;
      } else {
        remain -= (DW + I0W + I1W + I2W + I3W + I4W);
        WithUnfunded(ref pd, ref p0, ref p1, ref p2, ref p3, ref p4);
        DW += remain * pd;
        I0W += remain * p0;
        I1W += remain * p1;
        I2W += remain * p2;
        I3W += remain * p3;
        I4W += remain * p4;
      }
    } else {
      // Deduct declared accumulation
      if (calc.DAV >= remain) {
        DW = remain;
      } else {
        DW = calc.DAV;
        remain -= DW;

        // Compute Proportional out of remaining account
        decimal PI = 0;
        if (!CalcMethod0.StartsWith("18"))
          PI += calc.I0AV;
        if (!CalcMethod1.StartsWith("18"))
          PI += calc.I1AV;
        if (!CalcMethod2.StartsWith("18"))
          PI += calc.I2AV;
        if (!CalcMethod3.StartsWith("18"))
          PI += calc.I3AV;
        if (!CalcMethod4.StartsWith("18"))
          PI += calc.I4AV;

        // If those strategies can cover the remainder, it is split by With12Month's shares, which
        // are based on the underscored _I*AV values rather than the current ones. For example,
        // shares built from 3000 and 1000 split a remainder of 2000 into 1500 and 500.
        if (PI >= remain) {
          With12Month(calc, ref p0, ref p1, ref p2, ref p3, ref p4);
          I0W += remain * p0;
          I1W += remain * p1;
          I2W += remain * p2;
          I3W += remain * p3;
          I4W += remain * p4;
        } else {
          // Otherwise every non-"18" strategy is emptied, and what is still owed is split among
          // the "18" strategies by With18Month's shares.
          if (!CalcMethod0.StartsWith("18"))
            I0W = calc.I0AV;
          if (!CalcMethod1.StartsWith("18"))
            I1W = calc.I1AV;
          if (!CalcMethod2.StartsWith("18"))
            I2W = calc.I2AV;
          if (!CalcMethod3.StartsWith("18"))
            I3W = calc.I3AV;
          if (!CalcMethod4.StartsWith("18"))
            I4W = calc.I4AV;
          // At this point only the non-"18" portions are set, so this subtracts exactly what was
          // just taken.
          remain -= (I0W + I1W + I2W + I3W + I4W);

          With18Month(calc, ref p0, ref p1, ref p2, ref p3, ref p4);
          I0W += remain * p0;
          I1W += remain * p1;
          I2W += remain * p2;
          I3W += remain * p3;
          I4W += remain * p4;
        }
      }
      // Debits calc by each computed portion. This is the only path that subtracts from calc
      // rather than zeroing it.
      calc.DAV -= DW;
      calc.I0AV -= I0W;
      calc.I1AV -= I1W;
      calc.I2AV -= I2W;
      calc.I3AV -= I3W;
      calc.I4AV -= I4W;
    }
  } else {
    // For a zero or negative AW, every portion is zero, and both calc and AW are left unchanged.
    DW = 0;
    I0W = 0;
    I1W = 0;
    I2W = 0;
    I3W = 0;
    I4W = 0;
  }

  return;

}

/// <summary>
/// Computes the shares used to spread a withdrawal shortfall, returned through pd and p0 to p4.
/// When PercDeclared is 100, everything goes to the declared value. Otherwise the declared share
/// stays zero, and the indexed shares are grouped by whether the method starts with "18".
/// </summary>
private void WithUnfunded(ref decimal pd, ref decimal p0, ref decimal p1, ref decimal p2, ref decimal p3, ref decimal p4) {

  pd = 0;
  p0 = 0;
  p1 = 0;
  p2 = 0;
  p3 = 0;
  p4 = 0;

  // All declared
  if (PercDeclared == 100) {
    pd = 1.0M;
    return;
  }

  // Compute indexed totals
  decimal i12 = 0;
  decimal i18 = 0;
  if (CalcMethod0.StartsWith("18")) {
    i18 = i18 + PercIndexed0;
  } else {
    i12 = i12 + PercIndexed0;
  }
  if (CalcMethod1.StartsWith("18")) {
    i18 = i18 + PercIndexed1;
  } else {
    i12 = i12 + PercIndexed1;
  }
  if (CalcMethod2.StartsWith("18")) {
    i18 = i18 + PercIndexed2;
  } else {
    i12 = i12 + PercIndexed2;
  }
  if (CalcMethod3.StartsWith("18")) {
    i18 = i18 + PercIndexed3;
  } else {
    i12 = i12 + PercIndexed3;
  }
  if (CalcMethod4.StartsWith("18")) {
    i18 = i18 + PercIndexed4;
  } else {
    i12 = i12 + PercIndexed4;
  }

  // All 18PTP
  if (i18 > 0) {
    if (CalcMethod0.StartsWith("18")) {
      p0 = PercIndexed0 / i18;
    }
    if (CalcMethod1.StartsWith("18")) {
      p1 = PercIndexed1 / i18;
    }
    if (CalcMethod2.StartsWith("18")) {
      p2 = PercIndexed2 / i18;
    }
    if (CalcMethod3.StartsWith("18")) {
      p3 = PercIndexed3 / i18;
    }
    if (CalcMethod4.StartsWith("18")) {
      p4 = PercIndexed4 / i18;
    }

  // All other methods
  } else {
    // With no positive "18" percentage, each strategy's share is its percentage over i12.
    p0 = PercIndexed0 / i12;
    p1 = PercIndexed1 / i12;
    p2 = PercIndexed2 / i12;
    p3 = PercIndexed3 / i12;
    p4 = PercIndexed4 / i12;
  }

}

/// <summary>
/// Returns each non-"18" strategy's _I*AV as a fraction of their combined _I*AV, and zero for the
/// "18" strategies. The shares therefore sum to 1 across the non-"18" group.
/// </summary>
private void With12Month(CalcObj calc, ref decimal p0, ref decimal p1, ref decimal p2, ref decimal p3, ref decimal p4) {

  p0 = 0;
  p1 = 0;
  p2 = 0;
  p3 = 0;
  p4 = 0;

  // Proportional from 12 month method series
  decimal c = 0;
  if (!CalcMethod0.StartsWith("18"))
    c += calc._I0AV;
  if (!CalcMethod1.StartsWith("18"))
    c += calc._I1AV;
  if (!CalcMethod2.StartsWith("18"))
    c += calc._I2AV;
  if (!CalcMethod3.StartsWith("18"))
    c += calc._I3AV;
  if (!CalcMethod4.StartsWith("18"))
    c += calc._I4AV;

  if (!CalcMethod0.StartsWith("18")) p0 = calc._I0AV / c;
  if (!CalcMethod1.StartsWith("18")) p1 = calc._I1AV / c;
  if (!CalcMethod2.StartsWith("18")) p2 = calc._I2AV / c;
  if (!CalcMethod3.StartsWith("18")) p3 = calc._I3AV / c;
  if (!CalcMethod4.StartsWith("18")) p4 = calc._I4AV / c;

}

/// <summary>
/// Mirror of With12Month: returns each "18" strategy's _I*AV over the combined _I*AV of the "18"
/// strategies, and zero for the others.
/// </summary>
private void With18Month(CalcObj calc, ref decimal p0, ref decimal p1, ref decimal p2, ref decimal p3, ref decimal p4) {

  p0 = 0;
  p1 = 0;
  p2 = 0;
  p3 = 0;
  p4 = 0;

  // Proportional from 18 month method series
  decimal c = 0;
  if (CalcMethod0.StartsWith("18"))
    c += calc._I0AV;
  if (CalcMethod1.StartsWith("18"))
    c += calc._I1AV;
  if (CalcMethod2.StartsWith("18"))
    c += calc._I2AV;
  if (CalcMethod3.StartsWith("18"))
    c += calc._I3AV;
  if (CalcMethod4.StartsWith("18"))
    c += calc._I4AV;

  if (CalcMethod0.StartsWith("18")) p0 = calc._I0AV / c;
  if (CalcMethod1.StartsWith("18")) p1 = calc._I1AV / c;
  if (CalcMethod2.StartsWith("18")) p2 = calc._I2AV / c;
  if (CalcMethod3.StartsWith("18")) p3 = calc._I3AV / c;
  if (CalcMethod4.StartsWith("18")) p4 = calc._I4AV / c;

}

/// <summary>
/// Returns r untouched. It sits beside the rounding and truncating variants below.
/// </summary>
private decimal RateRaw(decimal r) {
  return r;
}
/// <summary>
/// Math.Round with two decimals uses .NET's default round-half-to-even. For example, 2.345 becomes
/// 2.34 and 2.355 becomes 2.36.
/// </summary>
private decimal RateRound(decimal r) {
  return Math.Round(r, 2);
}
/// <summary>
/// Truncates toward zero at two decimals through the int cast. For example, 3.4567 gives 345, which
/// gives 3.45, and -1.239 gives -1.23.
/// </summary>
private decimal RateTruncate(decimal r) {
  return (int)(r * 100) / 100M;
}

// Prototype load history files
private void LoadHistory(ResLoad Loader) {

  // The local Rate shadows the HistorySP500 field, which is why the list additions below go
  // through this. Both resources are loaded into the same local Rate, and the SP500 and GLD
  // columns are then read from it.
  Rate HistorySP500 = new Rate();
  int l, u;

  // Load SP500 Historicals Daily
  HistorySP500.MarkupIn(
    Loader.LoadString(RPath + "Indexes.NETRes|SP500.xml"), "Rate");

  HistorySP500.MarkupIn(
    Loader.LoadString(RPath + "Indexes.NETRes|GLD.xml"), "Rate");

  // IndexRange returns inclusive bounds, so the loop runs to u. Each entry pairs the stored date
  // value, less one and cast to int, with that row's closing value.
  l = 0;
  u = 0;
  HistorySP500.IndexRange("SP500_Date", ref l, ref u);
  for (int i = l; i <= u; i++) {
    this.HistorySP500.Add(new
      HistoryValue((int)HistorySP500.GetRate("SP500_Date", i) - 1, HistorySP500.GetRate("SP500_Close", i)));
  }

  l = 0;
  u = 0;
  HistorySP500.IndexRange("GLD_Date", ref l, ref u);
  for (int i = l; i <= u; i++) {
    this.HistoryGLD.Add(new
      HistoryValue((int)HistorySP500.GetRate("GLD_Date", i) - 1, HistorySP500.GetRate("GLD_Close", i)));
  }

}

// Prototype load override files
private void LoadOverride(ResLoad Loader) {

  // Only the method "18PTP" is listed. When its resource exists, the Rate is Reset before loading
  // so earlier rows are not mixed in. The file's Override column is then stored as an ArrayList
  // under the method name in Override.
  Rate MyOverride = new Rate();
  int l, u;

  // Load Override tables
  ArrayList methods = new ArrayList();
  methods.Add("18PTP");

  foreach (String p_calc in methods) {
    String f = RPath + "EIACalc.NETRes|" + p_calc + ".xml";
    if (Loader.Exists(f)) {
      MyOverride.Reset();
      MyOverride.MarkupIn(Loader.LoadString(f), "Rate");
      l = 0;
      u = 0;
      MyOverride.IndexRange("Override", ref l, ref u);
      ArrayList v = new ArrayList();
      for (int i = l; i <= u; i++) {
        v.Add(MyOverride.GetRate("Override", i));
      }
      Override[p_calc] = v;
    }
  }

}

/// <summary>
/// Returns -1.0 when the profile lacks prefix.name. Otherwise it returns that value, plus the
/// BonusAmount rate when a BonusAmount section exists and the premium meets its threshold. For
/// example, a cap of 5 with a bonus of 0.5 above 100000 gives 5.5 for a premium of 150000.
/// </summary>
private decimal LoadEquityRate(ProdProfile profile, String prefix, decimal premium, String name) {

  decimal RateOut;
  if (profile.GetData(prefix + "." + name) == null) {
    RateOut = -1.0M;
  } else {
    RateOut = profile.GetDecimal(prefix + "." + name);
    if (profile.Exists(prefix + ".BonusAmount(" + name + ").Root")
      && premium >= profile.GetDecimal(prefix + ".BonusAmount(" + name + ").Amount")) {
      RateOut += profile.GetDecimal(prefix + ".BonusAmount(" + name + ").Rate");
    }
  }
  return RateOut;

}

/// <summary>
/// Loads the nine equity rates through LoadEquityRate, so any rate missing from the profile comes
/// back as -1.0, and reads the RateZero flag. When an Escalate(Cap) section exists, e_cap is filled
/// in place for its whole length from keys Year_1 through Year_n. Without that section, e_cap is
/// left as it was passed in.
/// </summary>
private void LoadEquityParam(ProdProfile profile, String prefix, decimal premium,
  ref decimal r_fixed, ref decimal r_part, ref decimal r_spread, ref decimal r_base_int,
  ref decimal r_base, ref decimal r_cap_int, ref decimal r_cap, ref decimal r_cap_bail,
  ref decimal r_guar, ref bool r_zero, decimal[] e_cap) {

  r_fixed = LoadEquityRate(profile, prefix, premium, "RateFixed");
  r_part = LoadEquityRate(profile, prefix, premium, "RateParticipation");
  r_spread = LoadEquityRate(profile, prefix, premium, "RateSpread");
  r_base_int = LoadEquityRate(profile, prefix, premium, "RateBaseInterim");
  r_base = LoadEquityRate(profile, prefix, premium, "RateBase");
  r_cap_int = LoadEquityRate(profile, prefix, premium, "RateCapInterim");
  r_cap = LoadEquityRate(profile, prefix, premium, "RateCap");
  r_cap_bail = LoadEquityRate(profile, prefix, premium, "RateCapBailOut");
  r_guar = LoadEquityRate(profile, prefix, premium, "RateGuar");
  r_zero = profile.GetBoolean(prefix + ".RateZero");

  if (profile.Exists(prefix + ".Escalate(Cap).Root")) {
    for (int i = 0; i < e_cap.Length; i++) {
      e_cap[i] = profile.GetDecimal(prefix + ".Escalate(Cap).Year_" + (i + 1));
    }
  }

}

/// <summary>
/// Places the per-payment amount at the start of each payment period within twelve months. Mode 3
/// fills every month, mode 2 fills months 0, 3, 6 and 9, and mode 1 fills months 0 and 6. Any other
/// mode puts it in month 0 only.
/// </summary>
private decimal[] ModalTransStart(int mode, decimal amount) {

  decimal[] trans = new decimal[12];
  switch (mode) {
    case 3:
      trans[0] = amount;
      trans[1] = amount;
      trans[2] = amount;
      trans[3] = amount;
      trans[4] = amount;
      trans[5] = amount;
      trans[6] = amount;
      trans[7] = amount;
      trans[8] = amount;
      trans[9] = amount;
      trans[10] = amount;
      trans[11] = amount;
      break;

    case 2:
      trans[0] = amount;
      trans[3] = amount;
      trans[6] = amount;
      trans[9] = amount;
      break;

    case 1:
      trans[0] = amount;
      trans[6] = amount;
      break;

    default:
      trans[0] = amount;
      break;
  }

  return trans;

}

/// <summary>
/// Same payment counts as ModalTransStart, but placed at the end of each period. Mode 2 uses months
/// 2, 5, 8 and 11, mode 1 uses months 5 and 11, and the default uses month 11.
/// </summary>
private decimal[] ModalTransEnd(int mode, decimal amount) {

  decimal[] trans = new decimal[12];
  switch (mode) {
    case 3:
      trans[0] = amount;
      trans[1] = amount;
      trans[2] = amount;
      trans[3] = amount;
      trans[4] = amount;
      trans[5] = amount;
      trans[6] = amount;
      trans[7] = amount;
      trans[8] = amount;
      trans[9] = amount;
      trans[10] = amount;
      trans[11] = amount;
      break;

    case 2:
      trans[2] = amount;
      trans[5] = amount;
      trans[8] = amount;
      trans[11] = amount;
      break;

    case 1:
      trans[5] = amount;
      trans[11] = amount;
      break;

    default:
      trans[11] = amount;
      break;
  }

  return trans;

}

// Load example annuity parameters
private void DoExampleAnn(Packet DataPerson, Packet DataOut, String ObjCalc) {

  // Runs the annuity calculator named by ObjCalc at three annuitization ages, twice per age. The
  // first call's factors and payouts go to the G-named keys and the second call's to the I-named
  // keys. DataInOut is reused, so each read reflects the call just made. The premium and cost are
  // TP[AgeStart] rounded to cents.
  Packet DataIn = new Packet();
  Packet DataInOut = new Packet();

  DataIn["Debug"] = false;
  DataIn["Version"] = VNum;
  DataIn["DateOfProposal"] = DateOfProposal;
  DataIn["PropStateCode"] = StateCode;
  DataIn["PropStateName"] = StateName;
  DataIn["Type"] = Type;
  DataIn["ModePay"] = 3;
  DataIn["AnnOption", 0] = "LifeWith10";
  DataIn["TaxMode"] = 2;

  // The first age is AgeStart, raised to at least 10.
  int c = System.Math.Max(10, AgeStart);
  DataIn["ClientAnnAge"] = c;
  DataOut["XAnn1Age"] = c;
  DataIn["AnnPremium"] = System.Math.Round(TP[AgeStart], 2);
  DataIn["AnnCost"] = DataIn["AnnPremium"];
  BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataIn, DataInOut, "Values");
  DataOut["XAnn1GFactor"] = DataInOut["AnnFactor", 0];
  DataOut["XAnn1GFactor2"] = DataInOut["AnnFactor2", 0];
  DataOut["XAnn1GPayout"] = DataInOut["AnnPayout", 0];
  DataOut["XAnn1GPayout2"] = DataInOut["AnnPayout2", 0];

  DataIn["AnnPremium"] = System.Math.Round(TP[AgeStart], 2);
  DataIn["AnnCost"] = DataIn["AnnPremium"];
  BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataIn, DataInOut, "Values");
  DataOut["XAnn1IFactor"] = DataInOut["AnnFactor", 0];
  DataOut["XAnn1IFactor2"] = DataInOut["AnnFactor2", 0];
  DataOut["XAnn1IPayout"] = DataInOut["AnnPayout", 0];
  DataOut["XAnn1IPayout2"] = DataInOut["AnnPayout2", 0];

  // The second age is ten years past AgeStart, but at least 70, and capped at 90 when Type is 1 or
  // 95 otherwise. For example, AgeStart 62 with Type 1 gives 72, and AgeStart 85 with Type 1 gives
  // 90.
  c = System.Math.Min(System.Math.Max(70, AgeStart + 10), (Type == 1) ? 90 : 95);
  DataIn["ClientAnnAge"] = c;
  DataOut["XAnn2Age"] = c;
  DataIn["AnnPremium"] = System.Math.Round(TP[AgeStart], 2);
  DataIn["AnnCost"] = DataIn["AnnPremium"];
  BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataIn, DataInOut, "Values");
  DataOut["XAnn2GFactor"] = DataInOut["AnnFactor", 0];
  DataOut["XAnn2GFactor2"] = DataInOut["AnnFactor2", 0];
  DataOut["XAnn2GPayout"] = DataInOut["AnnPayout", 0];
  DataOut["XAnn2GPayout2"] = DataInOut["AnnPayout2", 0];

  DataIn["AnnPremium"] = System.Math.Round(TP[AgeStart], 2);
  DataIn["AnnCost"] = DataIn["AnnPremium"];
  BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataIn, DataInOut, "Values");
  DataOut["XAnn2IFactor"] = DataInOut["AnnFactor", 0];
  DataOut["XAnn2IFactor2"] = DataInOut["AnnFactor2", 0];
  DataOut["XAnn2IPayout"] = DataInOut["AnnPayout", 0];
  DataOut["XAnn2IPayout2"] = DataInOut["AnnPayout2", 0];

  c = (Type == 1) ? 90 : 95;
  DataIn["ClientAnnAge"] = c;
  DataOut["XAnn3Age"] = c;
  DataIn["AnnPremium"] = System.Math.Round(TP[AgeStart], 2);
  DataIn["AnnCost"] = DataIn["AnnPremium"];
  BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataIn, DataInOut, "Values");
  DataOut["XAnn3GFactor"] = DataInOut["AnnFactor", 0];
  DataOut["XAnn3GFactor2"] = DataInOut["AnnFactor2", 0];
  DataOut["XAnn3GPayout"] = DataInOut["AnnPayout", 0];
  DataOut["XAnn3GPayout2"] = DataInOut["AnnPayout2", 0];

  DataIn["AnnPremium"] = System.Math.Round(TP[AgeStart], 2);
  DataIn["AnnCost"] = DataIn["AnnPremium"];
  BaseCalcLoad.Invoke(RPath, ObjCalc, DataPerson, DataIn, DataInOut, "Values");
  DataOut["XAnn3IFactor"] = DataInOut["AnnFactor", 0];
  DataOut["XAnn3IFactor2"] = DataInOut["AnnFactor2", 0];
  DataOut["XAnn3IPayout"] = DataInOut["AnnPayout", 0];
  DataOut["XAnn3IPayout2"] = DataInOut["AnnPayout2", 0];

  // The tax rate is read from the last call's DataInOut.
  DataOut["XAnnTaxRate"] = DataInOut["AnnTaxRate"];
  DataOut["XAnnPayMode"] = DataIn["ModePay"];
  return;

}

// Extract the best and worst historical scenarios
private Packet StrategyAnalysis(int strategy) {

  // Compute and Limit HistoryWindow
  int HistoryWindow = 0;
  int HistoryYears = 0;
  // The window is the strategy's history span from GraphWindow, and the years shown are that
  // window capped at years_show. A strategy outside 0 to 4 leaves both at zero.
  switch (strategy) {
    case 0:
    HistoryWindow = GraphWindow(this.CalcMethod0, this.DateOfRoof, years_window);
    HistoryYears = Math.Min(HistoryWindow, years_show);
    break;

    case 1:
    HistoryWindow = GraphWindow(this.CalcMethod1, this.DateOfRoof, years_window);
    HistoryYears = Math.Min(HistoryWindow, years_show);
    break;

    case 2:
    HistoryWindow = GraphWindow(this.CalcMethod2, this.DateOfRoof, years_window);
    HistoryYears = Math.Min(HistoryWindow, years_show);
    break;

    case 3:
    HistoryWindow = GraphWindow(this.CalcMethod3, this.DateOfRoof, years_window);
    HistoryYears = Math.Min(HistoryWindow, years_show);
    break;

    case 4:
    HistoryWindow = GraphWindow(this.CalcMethod4, this.DateOfRoof, years_window);
    HistoryYears = Math.Min(HistoryWindow, years_show);
    break;
  }

  // Create Variables
  int AgeMaturity = AgeStart + HistoryYears;
  // AgeExpire is overwritten on the object and stays that way after the method returns.
  this.AgeExpire = AgeStart + HistoryYears;

  decimal Premium = this.Premium;
  int YearStart = HistoryYears;
  decimal[] Deposit = new decimal[YearStart];
  // Deposit holds the modal premium for each shown year, and Mode is the payment frequency looked
  // up for ModePrem. Both are inputs to the IRR calls below.
  for (int y = 0; y < YearStart; y++) Deposit[y] = this.MP[AgeStart + y];
  int Mode = this.Frequency[this.ModePrem];

  // Puts 100 percent in the chosen strategy and zero everywhere else so DoValues projects that
  // strategy alone. These allocation fields remain changed on return.
  this.PercDeclared = 0;
  this.PercIndexed0 = 0;
  this.PercIndexed1 = 0;
  this.PercIndexed2 = 0;
  this.PercIndexed3 = 0;
  this.PercIndexed4 = 0;

  switch (strategy) {
    case 0: this.PercIndexed0 = 100; break;
    case 1: this.PercIndexed1 = 100; break;
    case 2: this.PercIndexed2 = 100; break;
    case 3: this.PercIndexed3 = 100; break;
    case 4: this.PercIndexed4 = 100; break;
  }

  // BOY selects the underscored versions of the rate and total-value arrays.
  decimal[] II = null;
  decimal[] GI = null;
  switch (strategy) {
    case 0:
    II = this.BOY ? this._II0R : this.II0R;
    GI = this.BOY ? this._GI0R : this.GI0R;
    break;

    case 1:
    II = this.BOY ? this._II1R : this.II1R;
    GI = this.BOY ? this._GI1R : this.GI1R;
    break;

    case 2:
    II = this.BOY ? this._II2R : this.II2R;
    GI = this.BOY ? this._GI2R : this.GI2R;
    break;

    case 3:
    II = this.BOY ? this._II3R : this.II3R;
    GI = this.BOY ? this._GI3R : this.GI3R;
    break;

    case 4:
    II = this.BOY ? this._II4R : this.II4R;
    GI = this.BOY ? this._GI4R : this.GI4R;
    break;
  }

  decimal[] ITAV = this.BOY ? this._ITAV : this.ITAV;
  decimal[] GTAV = this.BOY ? this._GTAV : this.GTAV;

  // Initialize Packet
  Packet best = new Packet();
  best["Analysis"] = "Best";
  Packet worst = new Packet();
  worst["Analysis"] = "Worst";
  Packet last = new Packet();
  last["Analysis"] = "Last";
  Packet guaranteed = new Packet();
  guaranteed["Analysis"] = "Guaranteed";

  // Best and Worst of the Set
  decimal b = 0;
  decimal w = 0;

  // Slides a HistoryYears-long period across the window. For example, a window of 20 and 10 shown
  // years give 11 start years, running from roof year minus 19 through roof year minus 9.
  int years = HistoryWindow - HistoryYears + 1;
  for (int iY = 0; iY < years; iY++) {
    this.DateOfHistory = new DateTime(this.DateOfRoof.Year - HistoryWindow + 1 + iY, 1, 1);
    // DoHistory rebuilds the rates from DateOfHistory, which is set to 1 January of the start
    // year.
    this.DoHistory();

    // AgeExpire is raised by one only while DoValues runs, so the value arrays reach index
    // AgeExpire for the j + 1 reads below. Guaranteed values are computed only on the final pass.
    this.AgeExpire++;
    if (iY == years - 1)
      this.DoValues("Guaranteed");

    this.DoValues("Illustrated");
    this.AgeExpire--;

    // Ranks each scenario by SPGM at the last shown age, with the first pass seeding both best and
    // worst. Because the comparisons use >= and <=, ties go to the later start year. Index 0
    // records the starting values, and k runs from 1 to HistoryYears.
    if (iY == 0 || SPGM[AgeMaturity - 1] >= b) {
      b = SPGM[AgeMaturity - 1];

      best["DateOfHistory"] = this.DateOfHistory;
      best["AV", 0] = this.Round(this._ITAV[this.AgeStart], 2);
      best["SV", 0] = this.Round(this._ITSV[this.AgeStart], 2);
      for (int j = AgeStart; j < this.AgeExpire; j++) {
        int k = j - AgeStart + 1;
        best["R", k] = this.Round(II[j], 2);
        best["AV", k] = this.Round(this._ITAV[j + 1], 2);
        best["SV", k] = this.Round(this._ITSV[j + 1], 2);
      }
      best["GeometricMean"] = RoundDown(Financial.IRR(Premium, ITAV[AgeExpire - 1], Deposit.Length, Deposit, Mode), 2);
    }

    if (iY == 0 || SPGM[AgeMaturity - 1] <= w) {
      w = SPGM[AgeMaturity - 1];

      worst["DateOfHistory"] = this.DateOfHistory;
      worst["AV", 0] = this.Round(this._ITAV[this.AgeStart], 2);
      worst["SV", 0] = this.Round(this._ITSV[this.AgeStart], 2);
      for (int j = AgeStart; j < this.AgeExpire; j++) {
        int k = j - AgeStart + 1;
        worst["R", k] = this.Round(II[j], 2);
        worst["AV", k] = this.Round(this._ITAV[j + 1], 2);
        worst["SV", k] = this.Round(this._ITSV[j + 1], 2);
      }
      worst["GeometricMean"] = RoundDown(Financial.IRR(Premium, ITAV[AgeExpire - 1], Deposit.Length, Deposit, Mode), 2);
    }

    // Last of the Set
    if (iY == years - 1) {

      last["DateOfHistory"] = this.DateOfHistory;
      last["AV", 0] = this.Round(this._ITAV[this.AgeStart], 2);
      last["SV", 0] = this.Round(this._ITSV[this.AgeStart], 2);
      for (int j = AgeStart; j < this.AgeExpire; j++) {
        int k = j - AgeStart + 1;
        last["R", k] = this.Round(II[j], 2);
        last["AV", k] = this.Round(this._ITAV[j + 1], 2);
        last["SV", k] = this.Round(this._ITSV[j + 1], 2);
      }
      last["GeometricMean"] = RoundDown(Financial.IRR(Premium, ITAV[AgeExpire - 1], Deposit.Length, Deposit, Mode), 2);
    }

    // Guaranteed of the Set
    if (iY == years - 1) {

      guaranteed["DateOfHistory"] = this.DateOfHistory;
      guaranteed["AV", 0] = this.Round(this._GTAV[this.AgeStart], 2);
      guaranteed["SV", 0] = this.Round(this._GTSV[this.AgeStart], 2);
      for (int j = AgeStart; j < this.AgeExpire; j++) {
        int k = j - AgeStart + 1;
        guaranteed["R", k] = this.Round(GI[j], 2);
        guaranteed["AV", k] = this.Round(this._GTAV[j + 1], 2);
        guaranteed["SV", k] = this.Round(this._GTSV[j + 1], 2);
      }
      guaranteed["GeometricMean"] = RoundDown(Financial.IRR(Premium, GTAV[AgeExpire - 1], Deposit.Length, Deposit, Mode), 2);
    }
  }

  // Save out results
  Packet data = new Packet();
  data["Strategy"] = strategy;
  switch (strategy) {
    case 0:
      data["Method"] = this.CalcMethod0;
      data["Name"] = this.MethodName0;
      break;
    case 1:
      data["Method"] = this.CalcMethod1;
      data["Name"] = this.MethodName1;
      break;
    case 2:
      data["Method"] = this.CalcMethod2;
      data["Name"] = this.MethodName2;
      break;
    case 3:
      data["Method"] = this.CalcMethod3;
      data["Name"] = this.MethodName3;
      break;
    case 4:
      data["Method"] = this.CalcMethod4;
      data["Name"] = this.MethodName4;
      break;
  }
  data["YearsWindow"] = HistoryWindow;
  data["YearsShow"] = HistoryYears;
  data["DataBest"] = best;
  data["DataWorst"] = worst;
  data["DataLast"] = last;
  data["DataGuaranteed"] = guaranteed;
  return data;

}

/// <summary>
/// Returns zero unless the item has a benefit. The age used is the client's age, or the younger of
/// the two ages for options containing "Spouse", advanced by p_year - 1. A rate is looked up only
/// from age 55 and when a rate file is named, with age capped at 90; the enhancement adds a rate
/// keyed by policy year capped at 6. For example, ages 60 and 58, a "Spouse" option and year 3 give
/// age 60.
/// </summary>
private decimal GetRiderRate(String p_option, int a_client, int a_spouse, int p_year) {

  decimal rate = 0;
  if (MyItem.has_benefit) {
    int age = a_client;
    if (p_option.IndexOf("Spouse") != -1) {
      age = Math.Min(a_client, a_spouse);
    }
    age += p_year - 1;
    if (age >= 55 && MyItem.file_rate.Length > 0) {
      rate = TheRate.GetRate(p_option, Math.Max(55, Math.Min(90, age)));
      if (MyItem.b_enhance) {
        rate += TheRate.GetRate("Enhance", Math.Min(p_year, 6));
      }
    }
  }
  return rate;

}

/// <summary>
/// Uses element 0 of the SP500 history, or the GLD history for method "GPTP" (case-insensitive), as
/// the series start, so LoadHistory must already have filled that list. The window is w capped at
/// d_max.Year - start.Year. For example, a start year 25 years before d_max with w = 20 gives 20.
/// </summary>
private int GraphWindow(String calc_method, DateTime d_max, int w) {

  DateTime start = ((HistoryValue)this.HistorySP500[0]).the_date;
  if (String.Compare(calc_method, "GPTP", true) == 0) {
    start = ((HistoryValue)this.HistoryGLD[0]).the_date;
  }

  int window = Math.Min(w, d_max.Year - (start.Year + 1) + 1);
  return window;
}

/// <summary>
/// Like GraphWindow, but it also caps y by the inclusive year span from d_floor to d_roof. For
/// example, d_floor nine years before d_roof allows at most 10 years.
/// </summary>
private int HistoryYears(String calc_method, DateTime d_roof, DateTime d_floor, int y) {

  DateTime start = ((HistoryValue)this.HistorySP500[0]).the_date;
  if (String.Compare(calc_method, "GPTP", true) == 0) {
    start = ((HistoryValue)this.HistoryGLD[0]).the_date;
  }

  int years = Math.Min(y,
    Math.Min(d_roof.Year - d_floor.Year + 1, d_roof.Year - (start.Year + 1) + 1));
  return years;
}

/// <summary>
/// Returns true when any element is positive; an empty or all-non-positive array gives false.
/// </summary>
private bool EscalateTest(decimal[] rate) {

  bool result = false;
  for (int i = 0; i < rate.Length; i++) {
    if (rate[i] > 0) {
      result = true;
      break;
    }
  }
  return result;

}
/// <summary>
/// Writes every element, zeros included, under name at indexes from 0, but only when EscalateTest
/// finds a positive rate. Otherwise data is left unchanged.
/// </summary>
private void EscalateOut(decimal[] rate, String name, Packet data) {

  if (EscalateTest(rate)) {
    for (int i = 0; i < rate.Length; i++) {
      data[name, i] = rate[i];
    }
  }

}

}
}
