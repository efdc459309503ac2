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
			Assert.Equal(101000.00m, v.GetDecimal("GAV", 55));
			Assert.True(v.GetDecimal("IAV", 64) > v.GetDecimal("GAV", 64));

			decimal premium = Run.Calc("AnnDefCalc", "FIND").GetDecimal("Premium");
			Packet f = Run.Calc("AnnDefCalc", "VALUES", i => i["Premium"] = premium);
			Assert.InRange(f.GetDecimal("GAV", 65), 149999m, 150001m);

			Exception e = Assert.Throws<Exception>(() => Run.Calc("AnnDefCalc.badage", "VALUES"));
			Assert.Contains("not available at age 90", e.Message);
		}

		[Fact]
		public void UnknownPlugInIsReported()
		{
			Exception e = Assert.Throws<Exception>(() => ProdCalcLoad.Invoke(Run.Dir, "NoSuchCalc", new ProdProfile(), new Packet(), new Packet(), new Packet(), "VALUES"));
			Assert.StartsWith("ProdCalcLoad.Invoke - Cannot load assembly", e.Message);
		}
	}
}
