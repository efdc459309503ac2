/*
 * Builds a printed annuity proposal from a product profile and person, input, output and option
 * packets. It extracts an RTF template from resources and fills its tokens through repeated
 * SubToken calls, after gathering names, form numbers, rates, surrender charges, bonuses,
 * annuitization figures, optional income and graph sections, and the client and agent details. It
 * then runs DoLogic and DoSub, builds two ledger tables row by row, and renders the result onto
 * the shared canvas after any pages already there. Finally it stamps a header and footer on the
 * new pages. The PagePre and PagePost counters set while choosing sections decide which pages skip
 * the header or footer. Every temp file goes into one list that the finally block deletes.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using Library;

namespace AnnDefPrint
{
	public class AnnDefPrint : ProdPrint
	{
		/// <summary>
		/// Indexed by Type (0 or 1) to build the Outlay(...) profile keys; any other Type value
		/// indexes past the array.
		/// </summary>
		private string[] IndexType = { "NonQualified", "Qualified" };
		private string NameCompany, NameProduct, NameAgent, NameClient, PropDate, PropVersion;
		private string CompIndex, ProdIndex, ProdType;
		private int Type;
		private string FormNumber, StateCode, StateName;
		private int AgeStart, AgeStop;
		/// <summary>
		/// BOY comes from the output packet; Flexible is true only when the profile Type is exactly
		/// "FPDA".
		/// </summary>
		private bool BOY, Flexible;
		private int Period, Surrender;
		private bool Escalate;
		private int GLapse, ILapse;
		/// <summary>
		/// First and last canvas page written by this call; their difference sizes the header and
		/// footer loop.
		/// </summary>
		private int PageFrom, PageTo;
		/// <summary>
		/// PagePre counts leading pages that get no header (cover); PagePost counts trailing pages
		/// that get no footer and are left out of the "Page n of m" total (graph).
		/// </summary>
		private int PagePre, PagePost;
		/// <summary>
		/// Profile key prefix for state overrides, e.g. StateCode "TX" gives "StateSpecific(TX).".
		/// </summary>
		private string specific;

		/// <summary>
		/// Reads the assembly's version, description and resource path into the members inherited
		/// from ProdPrint.
		/// </summary>
		public AnnDefPrint ()
		{
			AssemblyInfo info = new AssemblyInfo();
			VNum = info.Version.ToString();
			Comment = info.Description;
			RPath = info.RPath;
			VNum = "1";
		}

		/// <summary>
		/// Appends pages to TheCanvas starting after its current PageTotal. It throws when no
		/// "Page..." option selects any section. Temp files are deleted even when an exception
		/// escapes.
		/// </summary>
		public override void DoPrint(
			ProdProfile	Profile,
			Packet	DataPerson,
			Packet	DataIn,
			Packet	DataOut,
			Packet	DataOption,
			Canvas	TheCanvas
			)
		{
			int		i, j, k, l;
			string	s;
			// Indexed by Type, so it only covers 0 and 1.
			string[]	Ptitle		= {"Non-Qualified", "Qualified"};
			string[]	Sex			= {"Male", "Female"};
			// Indexed by the payment mode integers 0 to 3 from the packets.
			string[]	Payment		= {"Annual", "Semi-Annual", "Quarterly", "Monthly"};
			// d10, d10a and d10b are indexed by count minus one, so only counts from 1 through 12
			// have a word.
			string[]	d10			= {"1st", "2nd", "3rd", "4th", "5th", "6th", "7th", "8th", "9th", "10th", "11th", "12th"}; 
			string[]	d10a		= {"One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Eleven", "Twelve"};
			string[]	d10b		= {"First", "Second", "Third", "Fourth", "Fifth", "Sixth", "Seventh", "Eighth", "Ninth", "Tenth", "Eleventh", "Twelfth"};
			// Every temp file path is added right after it is created, so the finally block can
			// delete it.
			ArrayList	FileTemp = new ArrayList();
			try
			{
            // These fields keep their values between calls on the same instance, so they are reset
            // here.
            PagePre = 0;
            PagePost = 0;
			// Data - Basic Product
			s = Profile.GetString("Name");
			// NameProduct keeps these raw canvas escapes for PutText in the page header, while the
			// template tokens get escaped braces further down.
			s = s.Replace("[SM]"," {FontSuper,True} SM {FontSuper,False} ");
			s = s.Replace("®"," {FontSuper,True} ®  {FontSuper,False} ");
			string nameBase = s;
			// Data - Rider Product
			string nameRider = string.Empty;
			if (DataOut.TestValue("LIBRCode"))
			{
				nameRider = DataOut.GetString("LIBRName");
				nameRider = nameRider.Replace("[SM]"," {FontSuper,True} SM {FontSuper,False} ");
				nameRider = nameRider.Replace("®"," {FontSuper,True} ®  {FontSuper,False} ");
			}
			// Data - Combined Product
			string	NameBoth = nameBase + (nameRider.Length > 0 ? " and " + nameRider : string.Empty);
			// Data - Header Information
			NameCompany = Profile.GetString("Company().Name");
			NameProduct = NameBoth;
			NameAgent = DataPerson.GetString("AgentName");
			NameClient = DataPerson.GetString("ClientName");
			PropDate = DataIn.GetDateTime("DateOfProposal").ToString("MMMM d, yyyy");
			CompIndex = Profile.GetString("Company");
			ProdIndex = Profile.GetString("Index");
			// Data - Base Product Type
			string	TypeBase = string.Empty;
			// Any type other than SPDA or FPDA leaves TypeBase empty. Flexible further down
			// compares the raw string exactly, not this trimmed, upper-cased one.
			switch (Profile.GetString("Type").Trim().ToUpper())
			{
				case "SPDA":
					TypeBase = "Single Premium Deferred Annuity"; break;
				case "FPDA":
					TypeBase = "Flexible Premium Deferred Annuity"; break;
			}
			// Data - Rider Product Type
			string	TypeRider = string.Empty;
			if(DataOut.TestValue("LIBRCode"))
			{
				// Rider code "IE" matches in any case; every other rider code is labeled as the
				// withdrawal benefit rider.
				if (string.Compare(DataOut.GetString("LIBRCode"), "IE", true) == 0)
					TypeRider = "Death Benefit Rider";
				else
					TypeRider = "Guaranteed Life Withdrawal Benefit Rider";
			}
			// Data - Combined Product Type
			ProdType = TypeBase + (TypeRider.Length > 0 ? " and " + TypeRider : string.Empty);
			StateCode = DataIn.GetString("PropStateCode").Trim().ToUpper();
			StateName = DataIn.GetString("PropStateName");
			AgeStart = DataOut.GetInt32("AgeStart");
			AgeStop = DataOut.GetInt32("AgeStop");
			specific = "StateSpecific(" + StateCode + ").";
			// Date - Parameters
			BOY = DataOut.GetBoolean("BOY");
			if (Profile.GetString("Type") == "FPDA")
				Flexible = true;
			else
				Flexible = false;
			Type = DataIn.GetInt32("Type");
			// Form Number
			string	AdjPrefix = specific;
			// Uses the state prefix only when the profile holds that state's FormNumber entry,
			// otherwise it falls back to the general FormNumber().Text.
			if (!Profile.Exists(AdjPrefix + "FormNumber().Root"))
				AdjPrefix = string.Empty;
			string	FNumberBase = Profile.GetString(AdjPrefix + "FormNumber().Text");
			string	FNumberRider = string.Empty;
			if(DataOut.TestValue("LIBRCode"))
			{
				FNumberRider = DataOut.GetString("LIBRFormNumber");
			}
			FormNumber = FNumberBase + (FNumberRider.Length > 0 ? " and " + FNumberRider : string.Empty);
			Period = Profile.GetInt32("Guarantee().Period");
			if (Profile.Exists("Escalate().Root"))
				Escalate = true;
			else
				Escalate = false;
			// Layout
			Template	layout		= new Template();
			ResLoad		resl		= new ResLoad();
			string		RSName		= "AnnDefPrint.NETRes";
			// Receives the extracted template; the path is registered for deletion before anything
			// can fail.
			string		TName		= Path.GetTempFileName();
			FileTemp.Add(TName);
			string		RName		= ResResolve.FileName(RPath, RSName, Profile.GetString("FileText"), "Default", ".RTF");
			// Folder part of the resolved name, up to and including the last "|" or, failing that,
			// the last "\". Example: "res|sub|a.RTF" gives "res|sub|". With neither separator the
			// index is -1 and the folder is empty.
			string		RFolder		= RName.Substring(0, (RName.LastIndexOf("|") != -1 ? RName.LastIndexOf("|") : RName.LastIndexOf("\\")) + 1);
			resl.Extract(RName, TName);
			// The template's comment block holds the optional VNum and the Image entries used
			// below.
			TemplateInfo	TInfo	= layout.FileRead(TName);
			string		RefVersion	= string.Empty;
			if (TInfo.Comments.TestValue("VNum"))
				RefVersion = "."+TInfo.Comments.GetString("VNum");
			PropVersion	= (DataIn.GetString("Version") + "."
						+ DataOut.GetString("Version") + "."
						+ VNum + RefVersion);
			// Updated - Users Version Label
			if (DataIn.TestValue("StampOutput"))
				PropVersion = DataIn.GetString("StampOutput"); 
			// Output
			layout.DoRef(FileTemp, RPath);
			// Output - Images
			string[] strArr1 = TInfo.Comments.ListValue(); 
			// Each comment key starting with "Image" holds a resource path with $Company and
			// $Product placeholders. The image is extracted to a temp file, and token "$" plus the
			// key (e.g. "$ImageLogo") gets the escaped path with backslashes doubled.
			foreach (string strEach1 in strArr1)
			{
				if (strEach1.StartsWith("Image")) 
				{
					string	TRef	= TInfo.Comments.GetString(strEach1);
					TRef			= TRef.Replace("$Company", CompIndex);
					TRef			= TRef.Replace("$Product", ProdIndex);
					string	IName	= Path.GetTempFileName();
					FileTemp.Add(IName);
					resl.Extract(RFolder + TRef, IName);
					layout.SubToken("$" + strEach1, CanvasEscape.Out(IName).Replace(@"\",@"\\"));
				}
			}
			// Output - Client Information
			layout.SubToken("$CNameFirst", DataPerson.GetString("ClientNameFirst"));
			layout.SubToken("$CNameMiddle", DataPerson.GetString("ClientNameMiddle"));
			layout.SubToken("$CNameLast", DataPerson.GetString("ClientNameLast"));
			layout.SubToken("$CName", DataPerson.GetString("ClientName"));
			// Conditional skips blank values, so these tokens stay unset when the person field is
			// empty.
			Conditional(layout, "$CAddress", DataPerson.GetString("ClientAddress"));
			Conditional(layout, "$CCity", DataPerson.GetString("ClientCity"));
			layout.SubToken("$CStateCode", DataPerson.GetString("ClientStateCode"));
			layout.SubToken("$CStateName", DataPerson.GetString("ClientStateName"));
			Conditional(layout, "$CZip", DataPerson.GetString("ClientZip"));
			Conditional(layout, "$CLocale", AddressLocale.Assemble(
				DataPerson.GetString("ClientCity"),
				DataPerson.GetString("ClientStateCode"),
				DataPerson.GetString("ClientCountry"),
				DataPerson.GetString("ClientZip")));
			layout.SubToken("$CDOB", DataPerson.GetDateTime("ClientDOB").ToString("MMMM d, yyyy"));
			layout.SubToken("$CAge", AgeStart.ToString());
			// ClientSex must be 0 or 1.
			layout.SubToken("$CSex", Sex[DataPerson.GetInt32("ClientSex")]);
			// Output - Agent Information
			layout.SubToken("$ANameFirst", DataPerson.GetString("AgentNameFirst"));
			layout.SubToken("$ANameMiddle", DataPerson.GetString("AgentNameMiddle"));
			layout.SubToken("$ANameLast", DataPerson.GetString("AgentNameLast"));
			layout.SubToken("$AName", DataPerson.GetString("AgentName"));
			Conditional(layout, "$AAgency", DataPerson.GetString("AgentAgency"));
			Conditional(layout, "$AAddress", DataPerson.GetString("AgentAddress"));
			Conditional(layout, "$ACity", DataPerson.GetString("AgentCity"));
			layout.SubToken("$AStateCode", DataPerson.GetString("AgentStateCode"));
			layout.SubToken("$AStateName", DataPerson.GetString("AgentStateName"));
			Conditional(layout, "$AZip", DataPerson.GetString("AgentZip"));
			Conditional(layout, "$ALocale", AddressLocale.Assemble(
				DataPerson.GetString("AgentCity"),
				DataPerson.GetString("AgentStateCode"),
				DataPerson.GetString("AgentCountry"),
				DataPerson.GetString("AgentZip")));
			Conditional(layout, "$APhone", DataPerson.GetString("AgentPhone"));
			Conditional(layout, "$AEMail", DataPerson.GetString("AgentEmail"));
			Conditional(layout, "$ANumber", DataPerson.GetString("AgentNumber"));
			Conditional(layout, "$ALicense", DataPerson.GetString("AgentLicense"));
			// Output - Company Information
			layout.SubToken("$"+Profile.GetString("Company"), string.Empty);
			string	CompName	= Profile.GetString("Company().Name");
			string	CompAddr1	= Profile.GetString("Company().Address");
			string	CompAddr2	= Profile.GetString("Company().Locale");
			string	CompPhone	= Profile.GetString("Company().Phone");
			string	CompURL		= Profile.GetString("Company().Website");
			layout.SubToken("$CompanyName", CompName);
			layout.SubToken("$CompanyAddress", CompAddr1);
			layout.SubToken("$CompanyLocale", CompAddr2);
			layout.SubToken("$CompanyPhone", CompPhone);
			layout.SubToken("$CompanyWebsite", CompURL);
			layout.SubToken("$ProposalDate", PropDate);
			layout.SubToken("$ProposalVersion", PropVersion);
			// Output - Product Information
			layout.SubToken("$PStateCode", StateCode);
			layout.SubToken("$PStateName", StateName);
			layout.SubToken("$"+CompIndex, string.Empty);
			layout.SubToken("$"+ProdIndex, string.Empty);
			// Braces are escaped so the {FontSuper,...} markers added above reach the template as
			// literal text, not as layout commands.
			layout.SubToken("$ProductNameBase", nameBase.Replace("{", @"\{").Replace("}", @"\}"));
			if (nameRider.Length > 0)
				layout.SubToken("$ProductNameRider", nameRider.Replace("{", @"\{").Replace("}", @"\}"));
			layout.SubToken("$ProductName", NameBoth.Replace("{", @"\{").Replace("}", @"\}"));
			if (Profile.GetBoolean("IsBank"))
				layout.SubToken("$IsBank");
			layout.SubToken("$ProductFormBase", FNumberBase);
			if (FNumberRider.Length > 0)
				layout.SubToken("$ProductFormRider", FNumberRider);
			layout.SubToken("$ProductForm", FormNumber);
			layout.SubToken("$ProductTypeBase", TypeBase);
			if (TypeRider.Length > 0)
				layout.SubToken("$ProductTypeRider", TypeRider);
			layout.SubToken("$ProductType", ProdType);
			// Type 0 gives "Non-Qualified", 1 gives "Qualified".
			layout.SubToken("$PolicyType", Ptitle[Type]);
			if (BOY)
				layout.SubToken("$BOY", string.Empty);
			if (Flexible)
				layout.SubToken("$Flexible", string.Empty);
			layout.SubToken("$SinglePremium", TextForm.SetDollar(DataIn.GetDecimal("Premium"), 2));
			// MP is a per-age array, read at the issue age.
			layout.SubToken("$ModalPremium", TextForm.SetDollar(DataIn.GetDecimal("MP", AgeStart), 2));
			layout.SubToken("$ModePrem", Payment[DataIn.GetInt32("ModePrem")]);
			layout.SubToken("$ModeWith", Payment[DataIn.GetInt32("ModeWith")]);
			layout.SubToken("$TaxIn", TextForm.SetPercent(DataOut.GetDecimal("TaxIn"), 2));
			layout.SubToken("$TaxOut", TextForm.SetPercent(DataOut.GetDecimal("TaxOut"), 2));
			// Example: Period 3 gives "3", "3rd", "three", "third". Periods above 12 would index
			// past the word arrays.
			if (Period > 1)
			{
				layout.SubToken("$Period", Period.ToString());
				layout.SubToken("$PeriodDigitX", d10[Period-1]);
				layout.SubToken("$PeriodName", d10a[Period-1].ToLower());
				layout.SubToken("$PeriodNameX", d10b[Period-1].ToLower());
			}
			decimal GRate = DataOut.GetDecimal("GRate");
			decimal IRate = DataOut.GetDecimal("IRate");
			layout.SubToken("$GRate", TextForm.SetPercent(GRate, 2));
			layout.SubToken("$IRate", TextForm.SetPercent(IRate, 2));
			if (Profile.Exists("WaiverBailOut().Root"))
			{
				// The rate shown is the current rate less the profile's waiver rate, e.g. 4.00%
				// minus 1.00% gives 3.00%.
				decimal WRate = IRate - Profile.GetDecimal("WaiverBailOut().Rate");
				layout.SubToken("$WRate", TextForm.SetPercent(WRate, 2));
			}
			if (Escalate)
			{
				layout.SubToken("$Escalate", string.Empty);
				// Fills ten zero-padded rows, "$ERate00" through "$ERate09". Row 0 has no
				// escalation rate ("N/A"); row i reads ER at i-1, and IR and GR at age AgeStart+i.
				for (i = 0; i < 10; i++)
				{
					if (i == 0)
						layout.SubToken("$ERate" + i.ToString().PadLeft(2, '0'), "N/A");
					else
					{
						decimal ER = DataOut.GetDecimal("ER", i-1);
						layout.SubToken("$ERate" + i.ToString().PadLeft(2, '0'), TextForm.SetPercent(ER, 2));
					}
					decimal	IR2 = DataOut.GetDecimal("IR", (AgeStart + i));
					layout.SubToken("$IRate" + i.ToString().PadLeft(2, '0'), TextForm.SetPercent(IR2, 2));
					decimal	GR2 = DataOut.GetDecimal("GR", (AgeStart + i));
					layout.SubToken("$GRate" + i.ToString().PadLeft(2, '0'), TextForm.SetPercent(GR2, 2));
				}
			}
			if (Type == 1)
				layout.SubToken("$Qualified", string.Empty);
			// Walks issue ages from AgeStart and stops at the first zero charge, labeling that
			// year "j+" at 0.00%. Surrender counts only the nonzero years before it. Example:
			// charges 7, 6, 5, 0 give rows 01–03, row 04 as "4+", and Surrender 3. If no charge is
			// zero before AgeStop, there is no "+" row.
			Surrender = 0;
			for (i = AgeStart; i < AgeStop; i++)
			{
				j = i - AgeStart + 1;
				decimal	SC = DataOut.GetDecimal("SC", i);
				if (SC == 0)
				{
					layout.SubToken("$SYear" + j.ToString().PadLeft(2,'0'), j.ToString() + "+");
					layout.SubToken("$SRate" + j.ToString().PadLeft(2,'0'), "0.00%");
					break;
				}
				Surrender++;
				layout.SubToken("$SYear" + j.ToString().PadLeft(2,'0'), j.ToString());
				layout.SubToken("$SRate" + j.ToString().PadLeft(2,'0'), TextForm.SetPercent(SC, 2));
			}
			// Surrender must be 12 or less for the word lookups below.
			if (Surrender > 1)
			{
				layout.SubToken("$Surrender", Surrender.ToString());
				if (Surrender == 5)
					layout.SubToken("SurrPeriod5", "1");
				else if (Surrender == 7)
					layout.SubToken("SurrPeriod7", "1");
				layout.SubToken("$SurrenderDigitX", d10[Surrender-1]);
				layout.SubToken("$SurrenderName", d10a[Surrender-1].ToLower());
				layout.SubToken("$SurrenderNameX", d10b[Surrender-1].ToLower());
			}
			// 5 for the three listed product indexes, 7 for every other one.
			int	DefSurrenderDeadline = (ProdIndex == "AFSS5" || ProdIndex == "AF10ST" || ProdIndex == "IV10") ? 5 : 7;
			layout.SubToken("$PayoutMinimum", DefSurrenderDeadline.ToString());
			// Set only for issue age 65 or above with proposal state code "CA".
			if(AgeStart >= 65 && StateCode == "CA")
			{
				layout.SubToken("$Senior", string.Empty);
			}
			// The same bonus values fill two token families, RateBonus* and BonusRate*.
			if (DataOut.GetDecimal("RateBonusRate") > 0)
			{
				layout.SubToken("$RateBonus", string.Empty);
				layout.SubToken("$RateBonusRate", TextForm.SetPercent(DataOut.GetDecimal("RateBonusRate"), 2));
				layout.SubToken("$RateBonusYears", TextForm.SetInteger(DataOut.GetInt32("RateBonusYears")));
				layout.SubToken("$BonusRate", string.Empty);
				layout.SubToken("$BonusRateRate", TextForm.SetPercent(DataOut.GetDecimal("RateBonusRate"), 2));
				layout.SubToken("$BonusRateYears", TextForm.SetInteger(DataOut.GetInt32("RateBonusYears")));
			}
			// Output - Product Layout Text Blocks
			if (DataOut.GetDecimal("PremBonusRate") > 0)
			{
				layout.SubToken("$PremBonus", string.Empty);
				layout.SubToken("$PremBonusRate", TextForm.SetPercent(DataOut.GetDecimal("PremBonusRate"), 2));
				layout.SubToken("$PremBonusYears", TextForm.SetInteger(DataOut.GetInt32("PremBonusYears")));
			}
			if (DataOut.GetDecimal("ItemBonusRate") > 0)
			{
				layout.SubToken("$ItemBonus", string.Empty);
				layout.SubToken("$ItemBonusRate", TextForm.SetPercent(DataOut.GetDecimal("ItemBonusRate"), 2));
				layout.SubToken("$ItemBonusYears", TextForm.SetInteger(DataOut.GetInt32("ItemBonusYears")));
			}
			// Example: Type 1 reads "Outlay(Qualified).WithMin".
			layout.SubToken("$MinWithdrawal", TextForm.SetDollar(Profile.GetDecimal("Outlay("+IndexType[Type]+").WithMin"), 0));
			layout.SubToken("$MinBalance", TextForm.SetDollar(Profile.GetDecimal("Outlay("+IndexType[Type]+").MinBalance"), 0));
			if(DataOut.GetBoolean("HasDBF"))
				layout.SubToken("$HasDBF", string.Empty);
			string	AP_Name1 = "Purchase Payment";
			string	AP_Name2 = "Account";
			string	AP_Name4 = "Early Withdrawal";
			// Only AFC10 changes the wording; the early withdrawal word is the same for every
			// product.
			switch (ProdIndex)
			{
				case "AFC10":
					AP_Name1 = "Premium";
					AP_Name2 = "Annuity";
					break;
			}
			layout.SubToken("$WordPremium", AP_Name1);
			layout.SubToken("$WordAccount", AP_Name2);
			layout.SubToken("$WordSurrender", AP_Name4);
			// Output - Product Annuitization
			layout.SubToken("$XAnnPremium", TextForm.SetDollar(DataOut.GetDecimal("TP", AgeStart), 0));
			layout.SubToken("$XAnn1Age", TextForm.SetInteger(DataOut.GetInt32("XAnn1Age")));
			layout.SubToken("$XAnn1Factor", TextForm.SetDollar(DataOut.GetDecimal("XAnn1GFactor2"), 2));
			layout.SubToken("$XAnn1GPay", TextForm.SetDollar(DataOut.GetDecimal("XAnn1GPayout2"), 2));
			layout.SubToken("$XAnn1IPay", TextForm.SetDollar(DataOut.GetDecimal("XAnn1IPayout2"), 2));
			layout.SubToken("$XAnn2Age", TextForm.SetInteger(DataOut.GetInt32("XAnn2Age")));
			layout.SubToken("$XAnn2Factor", TextForm.SetDollar(DataOut.GetDecimal("XAnn2GFactor2"), 2));
			layout.SubToken("$XAnn2GPay", TextForm.SetDollar(DataOut.GetDecimal("XAnn2GPayout2"), 2));
			layout.SubToken("$XAnn2IPay", TextForm.SetDollar(DataOut.GetDecimal("XAnn2IPayout2"), 2));
			layout.SubToken("$XAnn3Age", TextForm.SetInteger(DataOut.GetInt32("XAnn3Age")));
			layout.SubToken("$XAnn3Factor", TextForm.SetDollar(DataOut.GetDecimal("XAnn3GFactor2"), 2));
			layout.SubToken("$XAnn3GPay", TextForm.SetDollar(DataOut.GetDecimal("XAnn3GPayout2"), 2));
			layout.SubToken("$XAnn3IPay", TextForm.SetDollar(DataOut.GetDecimal("XAnn3IPayout2"), 2));
			layout.SubToken("$XAnnPayMode", Payment[DataOut.GetInt32("XAnnPayMode")]);
			layout.SubToken("$XAnnTaxRate", TextForm.SetPercent(DataOut.GetDecimal("XAnnTaxRate"), 2));
			// These defaults copy the XAnn values; the income section below calls SubToken again
			// on these three names with its own values.
			layout.SubToken("$AnnPayMode", layout.GetToken("$XAnnPayMode"));
			layout.SubToken("$GAnnTaxRate", layout.GetToken("$XAnnTaxRate"));
			layout.SubToken("$IAnnTaxRate", layout.GetToken("$XAnnTaxRate"));
			// Required Product Sections
			bool Pages = false;
			if(DataOption.GetInt32("PageCover") == 1)
			{
                Pages = true;
                layout.SubToken("$PageCover", "");
                // The cover raises PagePre, so the header loop skips it.
                PagePre++;
			}
			if(DataOption.GetInt32("PageLedger") == 1)
			{
				Pages = true;
				layout.SubToken("$PageLedger", "");
			}
			// Outlay Section
			if(DataOption.GetInt32("PageOption") == 1 && DataOut.TestValue("IncomeMode"))
			{
				int IncomeMode = DataOut.GetInt32("IncomeMode");
				if (IncomeMode == 2)
				{
					if (Profile.GetInt32("Annuitize().GuarOnly") == 1)
					{	// GA Only product
						layout.SubToken("$AnnGuarOnly");
					}
					layout.SubToken("$AnnCAge", DataIn.GetInt32("ClientAnnAge").ToString());
					layout.SubToken("$AnnCSex", Sex[DataPerson.GetInt32("ClientSex")]);
					if (DataIn.TestValue("AnnPeriod"))
					{	// Certain Period
						layout.SubToken("$AnnPeriod", DataIn.GetInt32("AnnPeriod").ToString());
					}
					if (DataIn.TestValue("JointName"))
					{	// Joint Life
						layout.SubToken("$AnnJoint", "");
						layout.SubToken("$AnnJAge", DataIn.GetInt32("JointAnnAge").ToString());
						layout.SubToken("$AnnJSex", Sex[DataIn.GetInt32("JointSex")]);
					}
					layout.SubToken("$AnnPayMode", Payment[DataIn.GetInt32("ModePay")]);
					layout.SubToken("$GAnnGross", TextForm.SetDollar(DataOut.GetDecimal("GAnnGross"), 2));
					layout.SubToken("$GAnnTaxRate", TextForm.SetPercent(DataOut.GetDecimal("GAnnTaxRate"), 2));
					layout.SubToken("$GAnnTaxAmount", TextForm.SetDollar(DataOut.GetDecimal("GAnnTaxAmount"), 2));
					layout.SubToken("$GAnnNet", TextForm.SetDollar(DataOut.GetDecimal("GAnnNet"), 2));
					// Each option code in AnnOption names a token, e.g. code "X" gives
					// "$GAnnFactorX", filled from the output array at the same index i.
					if (DataIn.TestArray("AnnOption"))
					{
						j = DataIn.SizeArray("AnnOption");
						for (i = 0; i < j; i++)
						{
							layout.SubToken("$GAnnFactor" + DataIn.GetString("AnnOption", i), TextForm.SetDollar(DataOut.GetDecimal("GAnnFactor2", i), 2));
							layout.SubToken("$GAnnPayout" + DataIn.GetString("AnnOption", i), TextForm.SetDollar(DataOut.GetDecimal("GAnnPayout2", i), 2));
						}
					}
					layout.SubToken("$IAnnGross", TextForm.SetDollar(DataOut.GetDecimal("IAnnGross"), 2));
					layout.SubToken("$IAnnTaxRate", TextForm.SetPercent(DataOut.GetDecimal("IAnnTaxRate"), 2));
					layout.SubToken("$IAnnTaxAmount", TextForm.SetDollar(DataOut.GetDecimal("IAnnTaxAmount"), 2));
					layout.SubToken("$IAnnNet", TextForm.SetDollar(DataOut.GetDecimal("IAnnNet"), 2));
					if (DataIn.TestArray("AnnOption"))
					{
						j = DataIn.SizeArray("AnnOption");
						for (i = 0; i < j; i++)
						{
							layout.SubToken("$IAnnFactor" + DataIn.GetString("AnnOption", i), TextForm.SetDollar(DataOut.GetDecimal("IAnnFactor2", i), 2));
							layout.SubToken("$IAnnPayout" + DataIn.GetString("AnnOption", i), TextForm.SetDollar(DataOut.GetDecimal("IAnnPayout2", i), 2));
						}
					}
					if (DataOut.TestValue("OptionDMonths"))
					{
						layout.SubToken("$OptionDMonths", DataOut.GetInt32("OptionDMonths").ToString());
					}
					Pages = true;
					layout.SubToken("$PageIncAnn", "");
				}
			}
			// Graph Section
			if (DataOption.GetInt32("PageGraph") == 1)
			{
				// Comma-separated graph codes, e.g. "A,B" draws two graphs and fills
				// "$GraphFileA", "$GraphTextA" and so on. An empty list adds no page and leaves
				// PagePost unchanged.
				string	Graphs = DataOut.GetString("GraphList");
				if (Graphs.Length > 0)
				{
					string[]	GArr = Graphs.Split(",".ToCharArray());
					j = GArr.Length;
					for (i = 0; i < j; i++)
					{
						Graph	G	= new Graph();
						Packet	PG	= new Packet();
						PG["Graph"] = GArr[i];
						if (DataOption.TestValue("Layout"+GArr[i]))
							PG["Layout"] = DataOption.GetString("Layout"+GArr[i]);
						PG["Theme"] = 1;
						// Lets the profile's graph object fill G from the packets and the
						// per-graph settings in PG.
						ProdGraphLoad.Invoke(RPath,
							Profile.GetString("ObjGraph"),
							Profile, DataPerson, DataIn, DataOut,
							PG, G);
						string	RName2	= Path.GetTempFileName();
						FileTemp.Add(RName2);
						int	GH	= 300;
						// Width follows the graph's ratio at a fixed height, e.g. ratio 1.5 gives
						// 450; the cast truncates any fraction.
						int	GW	= (int)(GH*G.Ratio);
						using (Bitmap GB = G.Draw(GW, GH))
							GB.Save(RName2, ImageFormat.Png);
						layout.SubToken("$GraphFile" + GArr[i], CanvasEscape.Out(RName2).Replace(@"\",@"\\"));
						layout.SubToken("$GraphText" + GArr[i], G.Description);
					}
					Pages = true;
                    layout.SubToken("$PageGraph", "");
                    // The graph page is counted as trailing, so it gets no footer and is left out
                    // of the page total.
                    PagePost++;
				}
			}
			if (!Pages)
				throw new Exception("Empty output (\"Page...\" indicators all off)");
			layout.SubToken("$FilePath", CanvasEscape.Out(RPath).Replace(@"\",@"\\"));
			// These run only after every token above is set; the ledger tables are built after
			// them.
			layout.DoLogic();
			layout.DoSub();
			// Ledger Section
			int	mTerm = Profile.GetInt32("Age().Years");
			// A profile value of 0 means a 20-year term.
			if (mTerm == 0)
				mTerm = 20;
			// Milestone ages shown past the term: years 20 and 30 and age 95, e.g. AgeStart 60
			// gives 79, 89 and 95.
			int[]	mLife = new int[3] {AgeStart+20-1, AgeStart+30-1, 95};
			GLapse = DataOut.GetInt32("GLapse");
			ILapse = DataOut.GetInt32("ILapse");
			// Pass 0 fills LEDGER_TERM with the years inside Period. Pass 1 fills LEDGER_FULL with
			// the first mTerm years plus the milestone ages. Both passes stop after writing the
			// ILapse row.
			for	(k = 0; k < 2; k++)
			{
				layout.TableClear();
				j = 0;
				for (i = AgeStart; i < AgeStop; i++)
				{
					bool IsValid = false;
					if (k == 0 && i < AgeStart+Period)
						IsValid = true;
					if (k == 1)
					{
						if (i < AgeStart+mTerm || Array.IndexOf(mLife, i) != -1)
							IsValid = true;
					}
					if (IsValid)
					{
						string	LR =  string.Empty;
						// Rows past the term get a cursor offset escape before the year, which
						// spaces out the milestone rows.
						if (i >= AgeStart+mTerm)
							LR += "\\{CursorY,+80\\} ";
						// Each row is the policy year and age, then the output columns in template
						// order, all joined with "~".
						l = i - AgeStart + 1;
						LR += l.ToString();
						int	m = i;
						LR += "~" + m.ToString();
						LR += "~" + TextForm.SetPercent(DataOut.GetDecimal("SC", i), 0);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("AP", i), 0);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("TP", i), 0);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("GW", i), 0);
						LR += "~" + TextForm.SetPercent(DataOut.GetDecimal("GR", i), 2);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("GI", i), 0);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("GAV", i), 0);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("GSV", i), 0);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("IW", i), 0);
						LR += "~" + TextForm.SetPercent(DataOut.GetDecimal("IR", i), 2);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("II", i), 0);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("IAV", i), 0);
						LR += "~" + TextForm.SetReal(DataOut.GetDecimal("ISV", i), 0);
                        LR += "~" + TextForm.SetReal(DataOut.GetDecimal("APB", i), 0);
                        LR += "~" + TextForm.SetReal(DataOut.GetDecimal("DBF", i), 2);
                        LR += "~" + TextForm.SetReal(DataOut.GetDecimal("IDB", i), 0);
                        LR += "~" + TextForm.SetReal(DataOut.GetDecimal("GDB", i), 0);
                        LR += "~" + TextForm.SetReal(DataOut.GetDecimal("_GAV", i), 0);
                        LR += "~" + TextForm.SetReal(DataOut.GetDecimal("_GSV", i), 0);
                        LR += "~" + TextForm.SetReal(DataOut.GetDecimal("_GDB", i), 0);
                        LR += "~" + TextForm.SetReal(DataOut.GetDecimal("_IAV", i), 0);
                        LR += "~" + TextForm.SetReal(DataOut.GetDecimal("_ISV", i), 0);
                        LR += "~" + TextForm.SetReal(DataOut.GetDecimal("_IDB", i), 0);
						layout.TableEntry(LR);
						j++;
					}
					// The lapse age row is still written when it is valid; only later ages are cut
					// off.
					if (i == ILapse)
						break;
				}
				layout.DoTable(k == 0 ? "LEDGER_TERM" : "LEDGER_FULL");
			}
            // New pages start right after those already on the canvas, and page marks are based on
            // the page before the first new one.
            PageFrom = TheCanvas.PageTotal;
			PageFrom++;
			TheCanvas.PageNumber = PageFrom;
			TheCanvas.SetPageSize(PageFrom, new Size(TInfo.PageXSize, TInfo.PageYSize));
			TheCanvas.MarginTop = 1440;
			TheCanvas.MarginBottom = 1440;
			TheCanvas.MarginLeft = 1440;
			TheCanvas.MarginRight = 1440;
			TheCanvas.MarginIndent = 0;
			TheCanvas.PageMarkBase = PageFrom-1;
			// Body margins apply only while the template renders; the stamps below use their own.
			layout.ToCanvas(TheCanvas);
			PageTo = TheCanvas.PageTotal;
			// Header and footer stamp on each page
			TheCanvas.MarginTop = 0;
			TheCanvas.MarginBottom = 0;
			TheCanvas.MarginLeft = 720;
			TheCanvas.MarginRight = 720;
			TheCanvas.MarginIndent = 0;
			TheCanvas.FontName = "Arial";
			TheCanvas.FontSize = 11;
			TheCanvas.FontBold = false;
			TheCanvas.FontUnder = false;
			TheCanvas.FontItalic = false;
			TheCanvas.ColorOfText = Color.FromArgb(87, 102, 127);
			// Example: six new pages with PagePre 1 and PagePost 1 put the header on pages 2–6 and
			// the footer on pages 1–5, numbered "1 of 5" to "5 of 5", so the cover is counted.
			j = PageTo - PageFrom + 1;
            int PageNum = 1;
            int PageTotal = j - PagePost;
            for (i = 0; i < j; i++)
			{
				TheCanvas.PageNumber = PageFrom+i;
                if (i + 1 > PagePre)
                {
			        TheCanvas.CursorY = 504;
			        TheCanvas.Justify = 1;
			        TheCanvas.FontSize = 12;
			        TheCanvas.FontBold = true;
			        TheCanvas.PutText(NameCompany);
			        TheCanvas.FontBold = false;
			        TheCanvas.NewParagraph();
			        TheCanvas.CursorY += 20;
			        TheCanvas.FontSize = 10;
			        TheCanvas.PutText(NameProduct);
			        TheCanvas.NewParagraph();
                }
                if (i < j - PagePost)
                {
			        TheCanvas.CursorY = TInfo.PageYSize - 1080;
			        TheCanvas.Justify = 1;
			        TheCanvas.FontSize = 9;
			        TheCanvas.PutText(CompName + ", " + CompAddr1 + ", " + CompAddr2);
			        TheCanvas.NewParagraph();
			        TheCanvas.PutText(CompURL);
			        TheCanvas.NewParagraph();
			        TheCanvas.PutText(CompPhone);
			        TheCanvas.NewParagraph();
			        TheCanvas.CursorY += 80;
			        // The Y position is saved so the next two texts go on the same line with
			        // different Justify values.
			        k = TheCanvas.CursorY;
			        TheCanvas.PutText("This illustration is not complete without all pages.");
			        TheCanvas.NewParagraph();
			        TheCanvas.CursorY = k;
			        TheCanvas.Justify = 0;
			        TheCanvas.PutText(PropDate + ", Version " + PropVersion);
			        TheCanvas.NewParagraph();
			        TheCanvas.CursorY = k;
			        TheCanvas.Justify = 2;
			        TheCanvas.PutText("Page " + PageNum.ToString() + " of " + PageTotal.ToString());
			        TheCanvas.NewParagraph();
			        PageNum++;
                }
			}
			}
			finally
			{
			// Release Temps
			j = FileTemp.Count;
			// Runs even when an exception leaves the try block, so no extracted template, image or
			// graph file is left behind.
			for (i = 0; i < j; i++)
				File.Delete((string)FileTemp[i]);
			}
		}

		/// <summary>
		/// Substitutes only values with non-space text; a null value throws at Trim.
		/// </summary>
		private void Conditional(Template layout, string tkey, string tdata)
		{
			if (tdata.Trim().Length > 0)
				layout.SubToken(tkey, tdata);
		}
	}
}
