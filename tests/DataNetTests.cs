/*
 * Tests the DataNet helpers that need no store: CashStream rates and annualizing, barcode and type
 * joining, link discounts, and the company, certify, funds and member lists. It also covers
 * reconcile totals over rows built by hand and the error for a missing utility plug-in. Example
 * loads examples/DataNet/Input.xml, whose elements feed the list tests here and the record tests.
 */
using System;
using System.IO;
using System.Xml;
using Library;
using DataNetCommon;
using DataNetModule;
using DataNetUtil;
using Xunit;

namespace Tests
{
	public class DataNetTests
	{
		static string Input = Path.Combine(Run.Dir, "..", "examples", "DataNet", "Input.xml");

		public static XmlElement Example()
		{
			XmlDocument x = new XmlDocument();
			x.Load(Input);
			return x.DocumentElement;
		}

		[Fact]
		public void CashStreamRateAndAnnualize()
		{
			CashStream s = new CashStream();
			// With PerYear 12, 100 at 60 and 105 at 61, the rate at 60 is the 5 percent rise to
			// 61, and 61 has no next year, so 0. Annualize gives 105 times 12, which is 1260, with
			// PerYear 1. A later MarkupIn replaces the old values, so 60 reads 0.
			s.MarkupIn("<Stream PerYear=\"12\"><_60 Data=\"100\"/><_61 Data=\"105\"/></Stream>");
			Assert.Equal(5.00m, s.GetRate(60));
			Assert.Equal(0m, s.GetRate(61));
			s.Annualize();
			Assert.Equal(1, s.PerYear);
			Assert.Equal(1260m, s.GetData(61));
			s.MarkupIn("<Stream><_61 Data=\"1\"/></Stream>");
			Assert.Equal(0m, s.GetData(60));
		}

		[Fact]
		public void BarcodeAndTypeSplitJoin()
		{
			// The number 42 is zero-padded to nine digits after the prefix and type. Split throws
			// on a code without the prefix part.
			string code = DataNetBarcode.Join("DN", "T", 42, 9);
			Assert.Equal("DN-T000000042", code);
			string c = null, n = null;
			long i = 0;
			DataNetBarcode.Split(code, ref c, ref n, ref i);
			Assert.Equal(new object[] { "DN", "T", 42L }, new object[] { c, n, i });
			Assert.Throws<Exception>(() => DataNetBarcode.Split("T42", ref c, ref n, ref i));
			Assert.Equal("Person.TelnoVio", DataNetType.Join("Person", "TelnoVio"));
			// Type matching ignores the case of the first part but not a differing second part.
			Assert.True(DataNetType.IsMatch("Person", "person.TelnoVio"));
			Assert.False(DataNetType.IsMatch("Person.Other", "Person.TelnoVio"));
		}

		[Fact]
		public void LinkItemDiscountPacket()
		{
			LinkList links = new LinkList(Example()["LinkList"].OuterXml);
			Assert.Equal(42L, links[0].group_identity);
			// The product code matches regardless of case. On a date in 2019 no link applies, so
			// MakePacket returns null.
			Packet p = links.MakePacket(new DateTime(2024, 1, 1), "flx");
			Assert.Equal(1.5m, p.GetDecimal("DRate"));
			Assert.True(p.GetBoolean("HasCommission"));
			Assert.Equal(3m, p.GetDecimal("CRate", 1));
			Assert.False(links.MakePacket(new DateTime(2024, 1, 1), "OTHER").GetBoolean("HasCommission"));
			Assert.Null(links.MakePacket(new DateTime(2019, 1, 1), "FLX"));
		}

		[Fact]
		public void ListsSortAndFind()
		{
			XmlElement e = Example();
			CompanyList companies = new CompanyList(e["CompanyList"].OuterXml);
			Assert.Equal("American Mutual", companies.GetAt(0).name);
			Assert.Equal("100", companies.Find("pl").number);
			CertifyList certify = new CertifyList(e["CertifyList"].OuterXml);
			Assert.Equal("Ethics", certify.GetAt(0).c_name);
			Packet funds = new FundsList(e["FundsList"].OuterXml).Data;
			Assert.Equal(3m, funds.GetDecimal("FundsListRate"));
			Assert.Equal(60000m, funds.GetDecimal("FundsListBalance"));
			GroupStats stats = new GroupStats();
			stats.Compile(new MemberList(e["MemberList"].OuterXml));
			Assert.Equal("<Stats><Count Total=\"2\" /></Stats>", stats.Stats);
		}

		[Fact]
		public void ReconcileStreamTotals()
		{
			TableBasic t = new TableBasic("CashTransItem");
			t.MarkupIn(TableModeMarkup.Query, "<Table Name=\"CashTransItem\"><Class Type=\"Integer\"/><Amount Type=\"Decimal\"/><ClearedState Type=\"Integer\"/></Table>");
			System.Collections.ArrayList rows = new System.Collections.ArrayList();
			// Rows are given as Class, Amount and ClearedState. All four are counted, but only 100
			// and 30 make the 70: the ClearedState 3 row and the class 2 row leave the balance
			// unchanged.
			foreach (object[] r in new object[][] { new object[] { 1, 100m, 0 }, new object[] { 0, 30m, 0 }, new object[] { 0, 20m, 3 }, new object[] { 2, 99m, 0 } })
			{
				TableBasic c = (TableBasic)t.Clone(false);
				c["Class"].MyData = r[0];
				c["Amount"].MyData = r[1];
				c["ClearedState"].MyData = r[2];
				rows.Add(c);
			}
			Packet total = ReconcileStream.Total(rows);
			Assert.Equal(4, total.GetInt32("Count"));
			Assert.Equal(70m, total.GetDecimal("Balance", 1));
			Assert.Equal(70m, total.GetDecimal("Total"));
		}

		[Fact]
		public void UnknownUtilityPlugIn()
		{
			// A missing utility fails while its file is loaded, with the loader's name in the
			// message.
			Exception x = Assert.Throws<Exception>(() => UtilityPlugIn.Direct(Run.Dir, "NoSuchUtility", "Run", "", new UtilityStore(), new Packet(), null));
			Assert.StartsWith("UtilityPlugIn.Direct - Cannot load file", x.Message);
		}
	}
}
