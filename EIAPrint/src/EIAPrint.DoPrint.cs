/*
 * Fills an RTF proposal template for a fixed indexed annuity and draws it onto a shared canvas,
 * then stamps a header and footer on each new page. DoPrint copies header, parameter and strategy
 * values from the profile and packets into class fields. It extracts the template and its images
 * to temp files and substitutes tokens, adding graph images when asked. It then runs the template
 * logic and substitution, fills two ledger tables and renders. PagePre and PagePost count the
 * cover and graph pages, which the stamping loop treats differently. Files listed in FileTemp are
 * deleted in the finally block, even when a step throws.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Library;

namespace EIAPrint
{
	public partial class EIAPrint : ProdPrint
	{
		/// <summary>
		/// Appends pages after those already on TheCanvas and leaves their range in PageFrom and
		/// PageTo.
		/// </summary>
		public override void DoPrint(
			ProdProfile Profile,
			Packet DataPerson,
			Packet DataIn,
			Packet DataOut,
			Packet DataOption,
			Canvas TheCanvas)
		{
			int i, j, k;
			// These lookups are indexed straight from input integers, so a Type, ClientSex or
			// ModePrem outside their range throws IndexOutOfRangeException; for example Type 1
			// gives "Qualified".
			string[] Ptitle = { "Non-Qualified", "Qualified" };
			string[] Sex = { "Male", "Female" };
			string[] Payment = { "Annual", "Semi-Annual", "Quarterly", "Monthly" };
			ArrayList FileTemp = new ArrayList();
			try
			{
			// These are class fields, so they are reset here; otherwise counts from an earlier
			// call would shift the header and footer logic.
			PagePre = 0;
			PagePost = 0;

			// Data - Header Information
			NameCompany = Profile.GetString("Company().Name");
			NameProduct = Profile.GetString("Name");
			if (DataOut.TestValue("LIBRName"))
				NameProduct += " with " + DataOut.GetString("LIBRName");
			NameAgent = DataPerson.GetString("AgentName");
			NameClient = DataPerson.GetString("ClientName");
			PropDate = DataIn.GetDateTime("DateOfProposal").ToString("MMMM d, yyyy");
			CompIndex = Profile.GetString("Company");
			ProdIndex = Profile.GetString("Index");
			ProdType = "Fixed Indexed Annuity";
			Type = DataIn.GetInt32("Type");
			TypeIndex = Ptitle[Type];
			StateCode = DataIn.GetString("PropStateCode").Trim().ToUpper();
			StateName = DataIn.GetString("PropStateName");
			// For StateCode "TX" the prefix is "StateSpecific(TX)."; it is kept only if that state
			// has its own FormNumber root, otherwise the general form number is read.
			specific = "StateSpecific(" + StateCode + ").";
			string AdjPrefix = specific;
			if (!Profile.Exists(AdjPrefix + "FormNumber().Root"))
				AdjPrefix = string.Empty;
			FormNumber = Profile.GetString(AdjPrefix + "FormNumber().Text");
			if (DataOut.TestValue("LIBRFormNumber"))
				FormNumber += " and " + DataOut.GetString("LIBRFormNumber");

			// Data - Parameters
			AgeStart = DataOut.GetInt32("AgeStart");
			AgeStop = DataOut.GetInt32("AgeStop");
			AgeExpire = DataOut.GetInt32("AgeExpire");
			BOY = DataOut.GetBoolean("BOY");
			Flexible = (Profile.GetString("Type") == "FPDA");
			Withdrawal = DataIn.TestArray("MW");
			Period = DataOut.GetInt32("GPeriod");
			IsMVA = DataOut.GetBoolean("IsMVA");
			NonMVA = DataOut.GetBoolean("NonMVA");
			NoDR = DataOut.GetBoolean("NoDR");
			GLapse = DataOut.GetInt32("GLapse");
			ILapse = DataOut.GetInt32("ILapse");

			// Data - Index strategies
			CalcMethod0 = DataOut.GetString("CalcMethod0");
			CalcMethod1 = DataOut.GetString("CalcMethod1");
			CalcMethod2 = DataOut.GetString("CalcMethod2");
			CalcMethod3 = DataOut.GetString("CalcMethod3");
			CalcMethod4 = DataOut.GetString("CalcMethod4");
			MethodName0 = DataOut.GetString("MethodName0");
			MethodName1 = DataOut.GetString("MethodName1");
			MethodName2 = DataOut.GetString("MethodName2");
			MethodName3 = DataOut.GetString("MethodName3");
			MethodName4 = DataOut.GetString("MethodName4");
			Strategy0 = DataOut.GetPacket("Strategy0");
			Strategy1 = DataOut.GetPacket("Strategy1");
			Strategy2 = DataOut.GetPacket("Strategy2");
			Strategy3 = DataOut.GetPacket("Strategy3");
			Strategy4 = DataOut.GetPacket("Strategy4");
			// Gathered into arrays so the strategy loop below can address slots 0 to 4 by index.
			string[] CalcMethod = { CalcMethod0, CalcMethod1, CalcMethod2, CalcMethod3, CalcMethod4 };
			string[] MethodName = { MethodName0, MethodName1, MethodName2, MethodName3, MethodName4 };
			Packet[] Strategy = { Strategy0, Strategy1, Strategy2, Strategy3, Strategy4 };

			// Layout
			Template layout = new Template();
			ResLoad resl = new ResLoad();
			// Each temp name is added to FileTemp before anything is written to it, so the finally
			// block removes it even if extraction fails.
			string TName = Path.GetTempFileName();
			FileTemp.Add(TName);
			string RName = ResResolve.FileName(RPath, "EIAPrint.NETRes", Profile.GetString("FileText"), "Default", ".RTF");
			// The folder ends at the last '|' when RName has one, otherwise at the last directory
			// separator, and the +1 keeps that character; with neither, the folder is empty and
			// image references are used as given.
			string RFolder = RName.Substring(0, (RName.LastIndexOf("|") != -1 ? RName.LastIndexOf("|") : RName.LastIndexOf(Path.DirectorySeparatorChar)) + 1);
			resl.Extract(RName, TName);
			TemplateInfo TInfo = layout.FileRead(TName);
			string RefVersion = string.Empty;
			if (TInfo.Comments.TestValue("VNum"))
				RefVersion = "." + TInfo.Comments.GetString("VNum");
			// With input version "A", output version "B" and a template VNum of "C", this gives
			// "A.B.<VNum>.C"; a StampOutput value replaces the whole string.
			PropVersion = DataIn.GetString("Version") + "." + DataOut.GetString("Version") + "." + VNum + RefVersion;
			if (DataIn.TestValue("StampOutput"))
				PropVersion = DataIn.GetString("StampOutput");
			layout.DoRef(FileTemp, RPath);

			// Output - Images
			foreach (string key in TInfo.Comments.ListValue())
			{
				// Template comments whose keys start with "Image" name image resources; each is
				// extracted next to the template and its token gets the escaped temp path with
				// backslashes doubled.
				if (key.StartsWith("Image"))
				{
					string TRef = TInfo.Comments.GetString(key).Replace("$Company", CompIndex).Replace("$Product", ProdIndex);
					string IName = Path.GetTempFileName();
					FileTemp.Add(IName);
					resl.Extract(RFolder + TRef, IName);
					layout.SubToken("$" + key, CanvasEscape.Out(IName).Replace(@"\", @"\\"));
				}
			}

			// Output - Client, Agent and Company Information
			layout.SubToken("$CName", NameClient);
			Conditional(layout, "$CLocale", AddressLocale.Assemble(
				DataPerson.GetString("ClientCity"),
				DataPerson.GetString("ClientStateCode"),
				DataPerson.GetString("ClientCountry"),
				DataPerson.GetString("ClientZip")));
			layout.SubToken("$CAge", AgeStart.ToString());
			layout.SubToken("$CSex", Sex[DataPerson.GetInt32("ClientSex")]);
			layout.SubToken("$AName", NameAgent);
			Conditional(layout, "$APhone", DataPerson.GetString("AgentPhone"));
			layout.SubToken("$CompanyName", NameCompany);
			layout.SubToken("$ProposalDate", PropDate);
			layout.SubToken("$ProposalVersion", PropVersion);

			// Output - Product Information
			layout.SubToken("$PStateName", StateName);
			layout.SubToken("$ProductName", NameProduct);
			layout.SubToken("$ProductType", ProdType);
			layout.SubToken("$ProductForm", FormNumber);
			layout.SubToken("$PolicyType", TypeIndex);
			layout.SubToken("$SinglePremium", TextForm.SetDollar(DataIn.GetDecimal("Premium"), 2));
			layout.SubToken("$ModePrem", Payment[DataIn.GetInt32("ModePrem")]);
			layout.SubToken("$GRate", TextForm.SetPercent(DataOut.GetDecimal("GRateDeclared"), 2));
			layout.SubToken("$IRate", TextForm.SetPercent(DataOut.GetDecimal("IRateDeclared"), 2));
			layout.SubToken("$Period", Period.ToString());
			// Value-less tokens are only set when their condition holds, so the template sees an
			// absent token as false.
			if (BOY)
				layout.SubToken("$BOY");
			if (Flexible)
				layout.SubToken("$Flexible");
			if (Withdrawal)
				layout.SubToken("$Withdrawal");
			// The MVA marker needs IsMVA true and NonMVA false together.
			if (IsMVA && !NonMVA)
				layout.SubToken("$IsMVA");
			if (!NoDR)
				layout.SubToken("$Declared");
			if (Type == 1)
				layout.SubToken("$Qualified");
			if (DataOut.TestValue("LIBRName"))
				layout.SubToken("$Rider", DataOut.GetString("LIBRName"));
			EscalateRate(DataOut, "GEscDeclared", layout);
			EscalateRate(DataOut, "IEscDeclared", layout);

			// Output - Index strategies and their examples
			// the examples of one method type stand together (a monthly sum's after the others)
			int[] TypeRate = { -1, -1 };
			int[] TypeIndexRate = { -1, -1 };
			string[] RateText = { string.Empty, string.Empty };
			string[] IndexText = { string.Empty, string.Empty };
			for (i = 0; i < 5; i++)
			{
				// An empty calculation method leaves slot i unused, so its numbered tokens are not
				// substituted.
				if (CalcMethod[i].Length == 0)
					continue;
				string n = i.ToString();
				string p = "IRateIndexed" + n;
				string t_growth = "Change";
				string t_factor = "Spread";
				string[] heading = ExampleHeading(MethodName[i]);
				layout.SubToken("$Strategy" + n, "");
				layout.SubToken("$MethodName" + n, MethodName[i]);
				layout.SubToken("$MethodHead" + n + "A", heading[0]);
				layout.SubToken("$MethodHead" + n + "B", heading[1]);
				layout.SubToken("$FundName" + n, Strategy[i].GetString("FundName"));
				layout.SubToken("$KeyRate" + n, Strategy[i].GetString("KeyRateText"));
				layout.SubToken("$Percent" + n, TextForm.SetPercent(DataIn.GetDecimal("PercIndexed" + n), 0));
				// the examples know the method types (a gold or 18-month strategy is a PTP); EIACalc gives -1 for a term not set,
				// which they read as none: 100 for a participation rate or cap, 0 for a spread, no floor for a base
				string m = Strategy[i].GetString("MethodType");
				// For example, a Part of -1 becomes 100, while a Part of 90 is kept as 90.
				decimal part = NotSet(DataOut.GetDecimal(p + "Part"), 100), spread = NotSet(DataOut.GetDecimal(p + "Spread"), 0), cap = NotSet(DataOut.GetDecimal(p + "Cap"), 100);
				layout.SubToken("$MethodNote" + n, ExampleDescription(m, MethodName[i], t_factor,
					DataOut.GetDecimal(p + "Fixed"), part, spread, DataOut.GetDecimal(p + "BaseInt"), DataOut.GetDecimal(p + "Base"),
					NotSet(DataOut.GetDecimal(p + "CapInt"), 0), cap, DataOut.GetDecimal(p + "Guar")));
				int g = (m == "MS") ? 1 : 0;
				RateText[g] += ExampleSP500Rate(ref TypeRate[g], m, MethodName[i], t_growth) + "\\par ";
				IndexText[g] += ExampleIndexRate(ref TypeIndexRate[g], m, MethodName[i], t_growth, t_factor,
					DataOut.GetDecimal(p + "Fixed"), part, spread, NotSet(DataOut.GetDecimal(p + "Base"), -100), cap) + "\\par ";
				EscalateRate(DataOut, "GEscIndexed" + n + "Cap", layout);
			}
			layout.SubToken("$PercDeclared", TextForm.SetPercent(DataIn.GetDecimal("PercDeclared"), 0));
			layout.SubToken("$ExampleIndex", RateText[0] + RateText[1]);
			layout.SubToken("$ExampleRate", IndexText[0] + IndexText[1]);

			// Required Product Sections
			bool Pages = false;
			if (DataOption.GetInt32("PageCover") == 1)
			{
				Pages = true;
				layout.SubToken("$PageCover");
				PagePre++;
			}
			if (DataOption.GetInt32("PageLedger") == 1)
			{
				Pages = true;
				layout.SubToken("$PageLedger");
			}
			// Graph Section
			if (DataOption.GetInt32("PageGraph") == 1 && DataOut.GetString("GraphList").Length > 0)
			{
				foreach (string name in DataOut.GetString("GraphList").Split(','))
				{
					Graph G = new Graph();
					Packet PG = new Packet();
					PG["Graph"] = name;
					if (DataOption.TestValue("Layout" + name))
						PG["Layout"] = DataOption.GetString("Layout" + name);
					PG["Theme"] = 1;
					ProdGraphLoad.Invoke(RPath, Profile.GetString("ObjGraph"), Profile, DataPerson, DataIn, DataOut, PG, G);
					string GName = Path.GetTempFileName();
					FileTemp.Add(GName);
					int GH = 300;
					using (Bitmap GB = G.Draw((int)(GH * G.Ratio), GH))
						GB.Save(GName, ImageFormat.Png);
					layout.SubToken("$GraphFile" + name, CanvasEscape.Out(GName).Replace(@"\", @"\\"));
					layout.SubToken("$GraphText" + name, G.Description);
				}
				Pages = true;
				layout.SubToken("$PageGraph");
				PagePost++;
			}
			if (!Pages)
				throw new Exception("Empty output (\"Page...\" indicators all off)");
			layout.DoLogic();
			layout.DoSub();

			// Ledger Section - guarantee period, then to the last age
			int[] mLife = { AgeStart + 20 - 1, AgeStart + 30 - 1, AgeExpire - 1 };
			// Pass 0 builds LEDGER_TERM from the guarantee Period only; pass 1 builds LEDGER_FULL
			// from the first 20 years plus the ages in mLife. With AgeStart 60 and Period 7, the
			// term rows are ages 60 to 66.
			for (k = 0; k < 2; k++)
			{
				layout.TableClear();
				for (i = AgeStart; i < AgeStop; i++)
				{
					if ((k == 0 && i < AgeStart + Period) || (k == 1 && (i < AgeStart + 20 || Array.IndexOf(mLife, i) != -1)))
					{
						// Rows past the first 20 years begin with an escaped CursorY +80
						// directive.
						string LR = (i >= AgeStart + 20) ? "\\{CursorY,+80\\} " : string.Empty;
						// Cells are separated by '~': policy year (age minus AgeStart plus one),
						// age, then the yearly values rounded to whole numbers.
						LR += (i - AgeStart + 1).ToString() + "~" + i.ToString();
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("AP", i), 0);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("IW", i), 0);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("GTAV", i), 0);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("GTSV", i), 0);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("ITAV", i), 0);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("ITSV", i), 0);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("ITDB", i), 0);
						layout.TableEntry(LR);
					}
					// The test comes after the row is added, so the ILapse row is included and the
					// loop ends there even before AgeStop.
					if (i == ILapse)
						break;
				}
				layout.DoTable(k == 0 ? "LEDGER_TERM" : "LEDGER_FULL");
			}

			// New pages follow the existing ones, and PageMarkBase is set to the count before
			// them.
			PageFrom = TheCanvas.PageTotal + 1;
			TheCanvas.PageNumber = PageFrom;
			TheCanvas.SetPageSize(PageFrom, new Size(TInfo.PageXSize, TInfo.PageYSize));
			TheCanvas.MarginTop = 1440;
			TheCanvas.MarginBottom = 1440;
			TheCanvas.MarginLeft = 1440;
			TheCanvas.MarginRight = 1440;
			TheCanvas.MarginIndent = 0;
			TheCanvas.PageMarkBase = PageFrom - 1;
			layout.ToCanvas(TheCanvas);
			PageTo = TheCanvas.PageTotal;

			// Header and footer stamp on each page
			TheCanvas.MarginTop = 0;
			TheCanvas.MarginBottom = 0;
			TheCanvas.MarginLeft = 720;
			TheCanvas.MarginRight = 720;
			TheCanvas.MarginIndent = 0;
			TheCanvas.FontName = "Arial";
			TheCanvas.FontBold = false;
			TheCanvas.FontUnder = false;
			TheCanvas.FontItalic = false;
			TheCanvas.ColorOfText = Color.FromArgb(87, 102, 127);
			// j counts the pages just drawn and PageTotal leaves out the trailing graph pages.
			// With 6 pages, one cover and one graph page, headers go on pages 2 to 6 and footers
			// read "Page 1 of 5" through "Page 5 of 5".
			j = PageTo - PageFrom + 1;
			int PageTotal = j - PagePost;
			for (i = 0; i < j; i++)
			{
				TheCanvas.PageNumber = PageFrom + i;
				if (i + 1 > PagePre)
				{
					TheCanvas.CursorY = 504;
					TheCanvas.Justify = (int)TextJustification.jCenter;
					TheCanvas.FontSize = 12;
					TheCanvas.FontBold = true;
					TheCanvas.PutText(NameCompany);
					TheCanvas.FontBold = false;
					TheCanvas.NewParagraph();
					TheCanvas.FontSize = 10;
					TheCanvas.PutText(NameProduct);
					TheCanvas.NewParagraph();
				}
				if (i < PageTotal)
				{
					TheCanvas.CursorY = TInfo.PageYSize - 1080;
					TheCanvas.FontSize = 9;
					TheCanvas.Justify = (int)TextJustification.jCenter;
					TheCanvas.PutText("This illustration is not complete without all pages.");
					TheCanvas.NewParagraph();
					// k is reused to hold the line's CursorY, so the left-aligned date and the
					// right-aligned page number print on the same line.
					k = TheCanvas.CursorY;
					TheCanvas.Justify = (int)TextJustification.jLeft;
					TheCanvas.PutText(PropDate + ", Version " + PropVersion);
					TheCanvas.NewParagraph();
					TheCanvas.CursorY = k;
					TheCanvas.Justify = (int)TextJustification.jRight;
					TheCanvas.PutText("Page " + (i + 1).ToString() + " of " + PageTotal.ToString());
					TheCanvas.NewParagraph();
				}
			}

			}
			finally
			{
			// Release Temps
			foreach (string f in FileTemp)
				File.Delete(f);
			}
		}

		/// <summary>
		/// Only -1 is replaced by none; any other value, zero included, is returned as given.
		/// </summary>
		private static decimal NotSet(decimal v, decimal none)
		{
			return (v == -1) ? none : v;
		}
	}
}
