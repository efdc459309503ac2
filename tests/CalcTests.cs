/*
 * Runs each calculation plug-in by name through Run.Calc with a method such as VALUES, FIND,
 * ULTFactor or JointLife, then checks exact figures, relations between output columns and the
 * messages thrown for out-of-range input. The optional lambdas set one input, or one profile
 * field, before the run. A name with a suffix such as .badage or .badstate runs a variant whose
 * run must fail with the matching limit message. FIND results are fed back into VALUES to show
 * that the solved premium reaches its target.
 */
using System;
using Library;
using Xunit;

namespace Tests
{
	// Each calculation plug-in through the loaders, on the inputs of examples/Calc.
	public class CalcTests
	{
		[Fact]
		public void AnnDefValuesFindAndAgeLimit()
		{
			Packet v = Run.Calc("AnnDefCalc", "VALUES");
			// GAV and IAV are arrays read by age; at 64 IAV must lie above GAV.
			Assert.Equal(101000.00m, v.GetDecimal("GAV", 55));
			Assert.True(v.GetDecimal("IAV", 64) > v.GetDecimal("GAV", 64));

			// FIND solves for a premium. Feeding it back as Premium into VALUES must bring GAV at
			// 65 to within one of 150000, so the two methods agree on the target.
			decimal premium = Run.Calc("AnnDefCalc", "FIND").GetDecimal("Premium");
			Packet f = Run.Calc("AnnDefCalc", "VALUES", i => i["Premium"] = premium);
			Assert.InRange(f.GetDecimal("GAV", 65), 149999m, 150001m);
			// A TargAge of 100 is outside the range 55 to 99, so FIND refuses it.
			Exception t = Assert.Throws<Exception>(() => Run.Calc("AnnDefCalc", "FIND", i => i["TargAge"] = 100));
			Assert.Contains("\"TargAge\" must be from 55 to 99", t.Message);

			// The .badage variant must fail on its issue age, and the age is named in the message.
			Exception e = Assert.Throws<Exception>(() => Run.Calc("AnnDefCalc.badage", "VALUES"));
			Assert.Contains("not available at age 90", e.Message);
		}

		[Fact]
		public void AnnFlexValuesAndFind()
		{
			Packet v = Run.Calc("AnnFlexCalc", "VALUES");
			Assert.Equal(12512.98m, v.GetDecimal("GAV", 45));
			Assert.True(v.GetDecimal("GSV", 45) < v.GetDecimal("GAV", 45));
			Assert.Equal(2559.26m, Run.Calc("AnnFlexCalc", "FIND").GetDecimal("Premium"));
			Exception e = Assert.Throws<Exception>(() => Run.Calc("AnnFlexCalc.badprem", "VALUES"));
			Assert.Contains("\"Premium\" must be from 2000 to 1000000", e.Message);
			// A ModePrem of 4 is refused as an invalid mode.
			e = Assert.Throws<Exception>(() => Run.Calc("AnnFlexCalc", "VALUES", i => i["ModePrem"] = 4));
			Assert.Contains("Invalid \"ModePrem\"", e.Message);
			// a single-bucket product takes each withdrawal from both of its pools
			Assert.True(Run.Calc("AnnFlexCalc", "VALUES", null, p => p["Index"] = "TSAIII").GetDecimal("GW", 70) > 0);
		}

		[Fact]
		public void GALVAVANTwoTiersAndAgeLimit()
		{
			// The GAV and IAV tiers part at 60, with 50500 against 52000.
			Packet v = Run.Calc("GALVAVANCalc", "VALUES");
			Assert.Equal(50500.00m, v.GetDecimal("GAV", 60));
			Assert.Equal(52000.00m, v.GetDecimal("IAV", 60));
			Assert.Equal(67556.42m, Run.Calc("GALVAVANCalc", "FIND").GetDecimal("Premium"));
			Exception e = Assert.Throws<Exception>(() => Run.Calc("GALVAVANCalc.badage", "VALUES"));
			Assert.Contains("not available at age 90", e.Message);
		}

		[Fact]
		public void SS7BonusYearAndStateLimit()
		{
			Packet v = Run.Calc("SS7Calc", "VALUES");
			Assert.Equal(104600.00m, v.GetDecimal("GAV", 65));
			// From age 80, GMSV must equal GAV.
			Assert.Equal(v.GetDecimal("GAV", 80), v.GetDecimal("GMSV", 80));
			Assert.Equal(105983.66m, Run.Calc("SS7Calc", "FIND").GetDecimal("Premium"));
			Exception e = Assert.Throws<Exception>(() => Run.Calc("SS7Calc.badstate", "VALUES"));
			Assert.Contains("not available in state \"NY\"", e.Message);
		}

		[Fact]
		public void StarsStripesStepRatesAndType()
		{
			Packet v = Run.Calc("StarsStripesCalc", "VALUES");
			Assert.Equal(74320.31m, v.GetDecimal("GAV", 72));
			Assert.Equal(64002.94m, Run.Calc("StarsStripesCalc", "FIND").GetDecimal("Premium"));
			Exception e = Assert.Throws<Exception>(() => Run.Calc("StarsStripesCalc.badtype", "VALUES"));
			Assert.Contains("Invalid \"Type\"", e.Message);
		}

		[Fact]
		public void BaseCalcsThroughTheirLoader()
		{
			// RMDCalc serves several methods. ULTFactor gives one factor, VALUES gives an RMD
			// amount, and JointLife gives a life expectancy for a SpouseAge of 47. AnnPayout is an
			// array, read at 0 and, with a JointAnnAge of 80, at 5.
			Assert.Equal(22.9m, Run.Calc("RMDCalc", "ULTFactor").GetDecimal("RMDFactor"));
			Assert.Equal(10416.67m, Run.Calc("RMDCalc", "VALUES").GetDecimal("RMD"));
			Assert.Equal(562.7m, Run.Calc("AnnOptionCalc", "VALUES").GetDecimal("AnnPayout", 0));
			Assert.Equal(710.5m, Run.Calc("AnnOptionCalc", "VALUES", i => i["JointAnnAge"] = 80).GetDecimal("AnnPayout", 5));
			Assert.Equal(36.3m, Run.Calc("RMDCalc", "JointLife", i => i["SpouseAge"] = 47).GetDecimal("LifeExpectancy"));
			Exception e = Assert.Throws<Exception>(() => Run.Calc("AnnOptionCalc.badmode", "VALUES"));
			// Errors from a base calculation come back wrapped by the loader, prefixed with the
			// loader and class name.
			Assert.StartsWith("BaseCalcLoad.Invoke - Error in class \"AnnOptionCalc\"", e.Message);
		}

		[Fact]
		public void EIAValuesFindAndAgeLimit()
		{
			Packet v = Run.Calc("EIACalc", "VALUES");
			Assert.Equal(104129.00m, v.GetDecimal("GTAV", 60));
			Assert.Equal(104429.00m, v.GetDecimal("ITAV", 60));
			// The underscored column at 61 must repeat GI0AV at 60.
			Assert.Equal(v.GetDecimal("GI0AV", 60), v.GetDecimal("_GI0AV", 61));
			decimal premium = Run.Calc("EIACalc", "FIND").GetDecimal("Premium");
			// The premium found by FIND must carry ITAV at 70 to within one of 150000.
			Assert.InRange(Run.Calc("EIACalc", "VALUES", i => i["Premium"] = premium).GetDecimal("ITAV", 70), 149999m, 150001m);
			Exception e = Assert.Throws<Exception>(() => Run.Calc("EIACalc.badage", "VALUES"));
			Assert.Contains("not available at age 88", e.Message);
			// a proposal in the year after the index history's first year
			Assert.True(Run.Calc("EIACalc", "VALUES", i => i["DateOfProposal"] = new DateTime(2005, 7, 1)).GetDecimal("ITAV", 60) > 0);
		}

		[Fact]
		public void UnknownPlugInIsReported()
		{
			// An unknown name fails while its assembly loads, before any calculation, even with
			// empty packets and profile.
			Exception e = Assert.Throws<Exception>(() => ProdCalcLoad.Invoke(Run.Dir, "NoSuchCalc", new ProdProfile(), new Packet(), new Packet(), new Packet(), "VALUES"));
			Assert.StartsWith("ProdCalcLoad.Invoke - Cannot load assembly", e.Message);
		}
	}
}
