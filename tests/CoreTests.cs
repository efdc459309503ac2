/*
 * Checks the Library core: Packet round trips through markup and through text, array size on
 * Import, and defaults for missing keys. It also checks age last and age nearest, amounts in words
 * in English and French, and reading a .NETRes zip through ResLoad, ResResolve, ResFile and
 * ProdProfile.
 */
using System;
using System.IO;
using System.IO.Compression;
using Library;
using Xunit;

namespace Tests
{
	public class CoreTests
	{
		[Fact]
		public void PacketMarkupRoundTrip()
		{
			Packet p = new Packet();
			// The name holds <, >, quotes and &, which the markup must escape and restore.
			p["Name"] = "Ann <\"Lee\"> & Co";
			p["Age"] = 65;
			p["Rate"] = 3.25m;
			p["Code"] = "0123";
			p["When"] = new DateTime(2020, 2, 29);
			p["Yes"] = true;
			// MP is an array with index 2 left unset.
			p["MP", 1] = 100m;
			p["MP", 3] = 300m;
			Packet inner = new Packet();
			inner["X"] = "y";
			p["Inner"] = inner;
			p["File"] = new byte[] { 1, 2, 3 };

			// MarkupOut(false) is wrapped in a Packet element before it is parsed back.
			Packet q = Run.Markup("<Packet>\r\n" + p.MarkupOut(false) + "</Packet>", "Packet");

			Assert.Equal("Ann <\"Lee\"> & Co", q.GetString("Name"));
			Assert.Equal(65, q.GetData("Age"));
			Assert.Equal(3.25m, q.GetData("Rate"));
			// "0123" must return as a string rather than a number, just as Age returns as an int
			// and Rate as a decimal.
			Assert.Equal("0123", q.GetData("Code"));
			Assert.Equal(new DateTime(2020, 2, 29), q.GetDateTime("When"));
			Assert.True(q.GetBoolean("Yes"));
			Assert.Equal(300m, q.GetDecimal("MP", 3));
			Assert.False(q.TestValue("Missing"));
			Assert.Equal("y", q.GetPacket("Inner").GetString("X"));
			Assert.Equal(new byte[] { 1, 2, 3 }, q.GetFile("File"));
		}

		[Fact]
		public void PacketTextRoundTrip()
		{
			Packet p = new Packet();
			p["Name"] = "a \"quoted\"\tword";
			p["List", 0] = 1;
			p["List", 1] = "two";
			Packet q = new Packet();
			q.TextIn(p.TextOut());
			Assert.Equal("a \"quoted\"\tword", q.GetString("Name"));
			Assert.Equal("two", q.GetString("List", 1));
			// A text line holding only a name, with no value, must throw.
			Assert.Throws<Exception>(() => new Packet().TextIn("Lonely\r\n"));
		}

		[Fact]
		public void PacketImportKeepsANegativeBaseArraysSize()
		{
			Packet p = new Packet();
			// Indexes -1 and 0 make the array two long, and Import must keep that size.
			p["A", -1] = "x";
			p["A", 0] = "y";
			Packet q = new Packet();
			q.Import(p);
			Assert.Equal(2, q.SizeArray("A"));
			Assert.Equal("y", q.GetString("A", 0));
		}

		[Fact]
		public void MissingKeysReadAsEmpty()
		{
			Packet p = new Packet();
			Assert.Equal(string.Empty, p.GetString("None"));
			Assert.Equal(0, p.GetInt32("None"));
			Assert.Equal(0m, p.GetDecimal("None"));
			Assert.False(p.GetBoolean("None"));
		}

		[Theory]
		[InlineData("1950-06-15", "2020-06-14", 69, 70)]
		[InlineData("1950-06-15", "2020-06-15", 70, 70)]
		[InlineData("1950-06-15", "2020-12-14", 70, 70)]
		[InlineData("1950-06-15", "2020-12-15", 70, 71)]
		[InlineData("1952-02-29", "2020-02-28", 67, 68)]
		public void AgeLastAndNearest(string dob, string on, int last, int nearest)
		{
			DateTime b = DateTime.Parse(dob), d = DateTime.Parse(on);
			Assert.Equal(last, PersonAge.CalcAgeLast(b, d));
			Assert.Equal(nearest, PersonAge.CalcAgeNearest(b, d));
		}

		[Fact]
		public void AmountsInWords()
		{
			Assert.Equal("Minus Five and 50/100", new NumberToText_en().Real(-5.5m, 2));
			// In French, Million takes its plural s after Deux, and one hundred is plain Cent.
			Assert.Equal("Un Million", new NumberToText_fr().Integer(1000000));
			Assert.Equal("Deux Millions Cent", new NumberToText_fr().Integer(2000100));
		}

		[Fact]
		public void ResourceArchiveEntries()
		{
			string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".NETRes");
			// The zip holds two entries. The archive|entry paths below reach them regardless of
			// case.
			using (ZipArchive z = ZipFile.Open(f, ZipArchiveMode.Create))
			{
				using (StreamWriter w = new StreamWriter(z.CreateEntry("Default.RTF").Open())) w.Write("{\\rtf1 default}");
				using (StreamWriter w = new StreamWriter(z.CreateEntry("_Prod.XML").Open())) w.Write("<Profile><Product Index=\"P1\"><Index Data=\"P1\"/><Age><IssueMin Data=\"40\"/></Age></Product></Profile>");
			}
			try
			{
				ResLoad r = new ResLoad();
				Assert.Equal("{\\rtf1 default}", r.LoadString(f + "|default.rtf"));
				Assert.True(r.Exists(f + "|_PROD.XML"));
				Assert.False(r.Exists(f + "|Other.RTF"));
				// When there is no Other.RTF entry, the Default entry is returned under its stored
				// name.
				Assert.Equal(f + "|Default.RTF", ResResolve.FileName("", f, "Other", "Default", ".RTF"));
				Assert.Equal(2, new ResFile().GetDir(f).Directory.Count);

				ProdProfile p = new ProdProfile();
				p.LoadResource(f);
				// Root selects the Product with Index P1, so Age().IssueMin reads the 40 inside
				// it.
				p.Root = "Product(P1)";
				Assert.Equal(40, p.GetInt32("Age().IssueMin"));
				Assert.Throws<Exception>(() => r.LoadString(f + "|Other.RTF"));
			}
			finally
			{
				File.Delete(f);
			}
		}
	}
}
