/*
 * Fills the product's RTF template resource with client, agent, company and proposal values,
 * renders it onto the canvas, and then stamps header and footer text on each page it added.
 * DoPrint extracts the template, and every "Image..." resource named in the template's comments,
 * into temporary files. It then substitutes tokens, runs the template's logic and substitution,
 * and renders the result. A finally block deletes every temporary file recorded, whether or not
 * rendering succeeds. PageFrom and PageTo hold the pages this call added, and PagePre and PagePost
 * keep covering pages out of the header and out of the footer count.
 */
using System;
using System.Collections;
using System.IO;

using System.Drawing;

using Library;

namespace AnnOptionPrint
{
	public class AnnOptionPrint : ProdPrint
	{
		// identifying info

		string NameCompany;
		string NameProduct;
		string NameAgent;
		string NameClient;
		string PropDate;
		string PropVersion;
		string CompIndex;
		string ProdIndex;
		string ProdType;
		/// <summary>
		/// Index into Types, so only 0 and 1 are usable; any other value throws when $PolicyType is
		/// substituted.
		/// </summary>
		int Type;

		string FormNumber;

		string StateCode;
		string StateName;

		// covering pages

		int PageFrom;
		/// <summary>
		/// PageFrom and PageTo bound, inclusively, the pages added by the current DoPrint call.
		/// </summary>
		int PageTo;
		int PagePre;  // before table
		int PagePost; // after  table

		// --------

		public AnnOptionPrint()
		{
			// VNum ends as "1", replacing the assembly version written just before it.
			AssemblyInfo myInfo = new AssemblyInfo();
			VNum       = myInfo.Version.ToString();
			Comment    = myInfo.Description;
			RPath      = myInfo.RPath;
			VNum = "1";
		}

		// --------

		public override void DoPrint(
			ProdProfile  Profile,
			Packet       DataPerson,
			Packet       DataIn,
			Packet       DataOut,
			Packet       DataOption,
			Canvas       TheCanvas)
		{
			string[] Types = new string[] { "Non-Qualified", "Qualified" };
			string[] Sexes = new string[] { "Male", "Female" };

			// Every temporary path is recorded here as soon as it is created, so the finally block
			// can delete it even when a later step throws.
			ArrayList tempfiles = new ArrayList();

			PagePre  = 0;
			PagePost = 0;

			//  From these modules, using these methods, get all necessary data.

			NameCompany = Profile.GetString("Company().Name");
			NameProduct = Profile.GetString("Name");
			NameAgent   = DataPerson.GetString("AgentName");
			NameClient  = DataPerson.GetString("ClientName");

			// Formatted as full month name, day without a leading zero, and four-digit year; the
			// header stamp reuses it.
			PropDate    = DataIn.GetDateTime("DateOfProposal").ToString("MMMM d, yyyy");
			CompIndex = Profile.GetString("Company");
			ProdIndex = Profile.GetString("Index");

			StateCode   = DataIn.GetString("PropStateCode").Trim().ToUpper();
			StateName   = DataIn.GetString("PropStateName");

			ProdType    = "Single Premium Immediate Annuity";
			Type        = DataIn.GetInt32("Type");

			FormNumber  = Profile.GetString("FormNumber().Text");

			// ---- TEMPLATE PROCESSING ----

			Template layout  = new Template();
			ResLoad  loader  = new ResLoad();

			string   DLLFileName    = "AnnOptionPrint.NETRes";

			string   TempFileName   = System.IO.Path.GetTempFileName();
			string   TempFileName2  = string.Empty;

			// Added before the try block so that this file is also deleted if resolving or
			// extracting the resource fails.
			tempfiles.Add(TempFileName);

			try
			{

			string StampResource = ResResolve.FileName(RPath, DLLFileName, Profile.GetString("FileText"), "Default", ".RTF");
			// The folder part keeps everything up to and including the last "|", or else the last
			// "\\", so image resources are looked up beside the template. If neither character is
			// present, the folder is empty.
			string StampFolder   = StampResource.Substring(0,
				(StampResource.LastIndexOf("|") != -1 ? StampResource.LastIndexOf("|") : StampResource.LastIndexOf("\\")) + 1);


			loader.Extract(StampResource, TempFileName);

			TemplateInfo ti = layout.FileRead(TempFileName);

			string vloc = string.Empty;
			if (ti.Comments.TestValue("VNum"))
			{
				vloc = "." + ti.Comments.GetString("VNum");
			}

			// The version is built as input version, output version and VNum, plus the template's
			// own VNum when its comments carry one. A "StampOutput" input replaces the whole
			// string.
			PropVersion =
				DataIn.GetString("Version") + "." +
				DataOut.GetString("Version") + "." +
				VNum + vloc;

			if (DataIn.TestValue("StampOutput"))
			{
				PropVersion = DataIn.GetString("StampOutput");
			}

			layout.DoRef(tempfiles, RPath);

			string[] TIcomments = ti.Comments.ListValue();

			// Each comment key starting with "Image" names a resource, with "$Company" and
			// "$Product" replaced by the profile's company and product indexes. The resource is
			// extracted to a new temporary file, and the token "$" + key is replaced by that
			// file's escaped path with its backslashes doubled.
			foreach (string aString in TIcomments)
			{
				// charting.
				if (aString.StartsWith("Image"))
				{
					string ResName = ti.Comments.GetString(aString);
					ResName = ResName.Replace("$Company", CompIndex);
					ResName = ResName.Replace("$Product", ProdIndex);

					TempFileName2 = System.IO.Path.GetTempFileName();
					tempfiles.Add(TempFileName2);

					loader.Extract(StampFolder + ResName, TempFileName2);

					layout.SubToken ( "$" + aString, CanvasEscape.Out(TempFileName2).Replace("\\","\\\\"));
				}
			}

			layout.SubToken("$CNameFirst",  DataPerson.GetString("ClientNameFirst"));
			layout.SubToken("$CNameMiddle", DataPerson.GetString("ClientNameMiddle"));
			layout.SubToken("$CNameLast",   DataPerson.GetString("ClientNameLast"));
			layout.SubToken("$CName",       DataPerson.GetString("ClientName"));
			// Conditional leaves a token unreplaced when its value is empty or only whitespace.
			Conditional(layout, "$CAddress",  DataPerson.GetString("ClientAddress"));
			Conditional(layout, "$CCity",     DataPerson.GetString("ClientCity"));
			layout.SubToken("$CStateCode",  DataPerson.GetString("ClientStateCode"));
			layout.SubToken("$CStateName",  DataPerson.GetString("ClientStateName"));
			Conditional(layout, "$CZip",      DataPerson.GetString("ClientZip"));

			Conditional(layout, "$CLocale",
						AddressLocale.Assemble(
							DataPerson.GetString("ClientCity"),
							DataPerson.GetString("ClientStateCode"),
							DataPerson.GetString("ClientCountry"),
							DataPerson.GetString("ClientZip")));
			layout.SubToken("$CDOB",        DataPerson.GetDateTime("ClientDOB").ToString("MMMM d, yyyy"));
			layout.SubToken("$CAge",        DataPerson.GetInt32("ClientAge").ToString());
			// Index into Sexes: ClientSex must be 0 or 1, or this throws.
			layout.SubToken("$CSex",        Sexes[DataPerson.GetInt32("ClientSex")]);

			layout.SubToken("$ANameFirst",  DataPerson.GetString("AgentNameFirst"));
			layout.SubToken("$ANameMiddle", DataPerson.GetString("AgentNameMiddle"));
			layout.SubToken("$ANameLast",   DataPerson.GetString("AgentNameLast"));
			layout.SubToken("$AName",       DataPerson.GetString("AgentName"));
			Conditional(layout, "$AAgency",   DataPerson.GetString("AgentAgency"));
			Conditional(layout, "$AAddress",  DataPerson.GetString("AgentAddress"));
			Conditional(layout, "$ACity",     DataPerson.GetString("AgentCity"));
			layout.SubToken("$AStateCode",  DataPerson.GetString("AgentStateCode"));
			layout.SubToken("$AStateName",  DataPerson.GetString("AgentStateName"));
			Conditional(layout, "$AZip",      DataPerson.GetString("AgentZip"));
			Conditional(layout, "$ALocale",
						AddressLocale.Assemble(
							DataPerson.GetString("AgentCity"),
							DataPerson.GetString("AgentStateCode"),
							DataPerson.GetString("AgentCountry"),
							DataPerson.GetString("AgentZip")));
			Conditional(layout, "$APhone",    DataPerson.GetString("AgentPhone"));
			Conditional(layout, "$AEMail",    DataPerson.GetString("AgentEmail"));
			Conditional(layout, "$ANumber",   DataPerson.GetString("AgentNumber"));
			Conditional(layout, "$ALicense",  DataPerson.GetString("AgentLicense"));

			// The token named after the company index is replaced with empty text.
			layout.SubToken("$" + Profile.GetString("Company"), string.Empty);

			string CoName    = Profile.GetString("Company().Name");
			string CoAddress = Profile.GetString("Company().Address");
			string CoLocale  = Profile.GetString("Company().Locale");
			string CoPhone   = Profile.GetString("Company().Phone");
			string CoWebsite = Profile.GetString("Company().Website");

			layout.SubToken("$CompanyName",    CoName);
			layout.SubToken("$CompanyAddress", CoAddress);
			layout.SubToken("$CompanyLocale",  CoLocale);
			layout.SubToken("$CompanyPhone",   CoPhone);
			layout.SubToken("$CompanyWebsite", CoWebsite);
			layout.SubToken("$ProposalDate",   PropDate);
			layout.SubToken("$ProposalVersion",PropVersion);

			layout.SubToken("$PStateCode",     StateCode);
			layout.SubToken("$PStateName",     StateName);

			layout.SubToken("$ProductName",    NameProduct);
			layout.SubToken("$ProductForm",    string.Empty);
			layout.SubToken("$PolicyType",     Types[Type]);

			// Executes cover pages.
			bool noti = false;
			// A cover page counts toward PagePre, so the first rendered page gets no header. At
			// least one of the cover and report flags must be 1, or an exception is thrown.
			if (DataOption.GetInt32("PageCover") == 1)
			{
				noti = true;
				layout.SubToken("$PageCover",  "");
				PagePre++;
			}

			if (DataOption.GetInt32("PageReport") == 1)
			{
				noti = true;
				layout.SubToken("$PageReport", "");
			}

			if (noti == false)
			{
				throw new Exception("Empty output (\"Page...\" indicators all off)");
			}

			layout.SubToken("$FilePath", CanvasEscape.Out(RPath).Replace("\\","\\\\"));

			layout.DoLogic ();
			layout.DoSub   ();


			layout.TableClear();

			int PCT = 0; // Premium Count;

			int I;

			for (int PN = 0; PN < 0; PN++)
			{
				string space = string.Empty;

				if ((PCT > 0) && (PCT % 10 == 0))
				{
					layout.TableEntry(string.Empty);
				}
				layout.TableEntry(space);

				PCT++;
			}

			string TableRow = "";

			layout.DoTable(TableRow);

			// Rendering starts on the page after those already on the canvas, and that page's size
			// is taken from the template.
			PageFrom = TheCanvas.PageTotal;
			PageFrom ++;
			TheCanvas.PageNumber = PageFrom;
			TheCanvas.SetPageSize(PageFrom, new Size(ti.PageXSize, ti.PageYSize));

			TheCanvas.MarginTop    = 1440;
			TheCanvas.MarginBottom = 1440;
			TheCanvas.MarginLeft   = 1440;
			TheCanvas.MarginRight  = 1440;
			TheCanvas.MarginIndent = 0;

			layout.ToCanvas(TheCanvas);

			// After rendering, PageTo is the last page; margins and font are then reset for the
			// header and footer text.
			PageTo = TheCanvas.PageTotal;

			TheCanvas.MarginTop    = 0;
			TheCanvas.MarginBottom = 0;
			TheCanvas.MarginLeft   = 720;
			TheCanvas.MarginRight  = 720;
			TheCanvas.MarginIndent = 0;
			TheCanvas.FontName     = "Arial";
			TheCanvas.FontSize     = 11;
			TheCanvas.FontBold     = false;
			TheCanvas.FontUnder    = false;
			TheCanvas.FontItalic   = false;
			TheCanvas.ColorOfText  = Color.FromArgb(0x57, 0x66, 0x7F);

			// Example: cover on and four pages rendered gives I 4, PagePre 1 and PagePost 0.
			// Headers go on pages 2 to 4, and footers on all four pages, numbered "Page 1 of 4"
			// through "Page 4 of 4".
			I = PageTo - PageFrom + 1;

			// put page headers and footers.

			int Track = 1;

			int qRstop = I - PagePost;

			for (int Q = 0; Q < I; Q++)
			{
				TheCanvas.PageNumber = PageFrom + Q;
				if (Q+1 > PagePre)
				{
					TheCanvas.CursorY   = (7)*72;
					TheCanvas.Justify   = (int)TextJustification.jCenter;
					TheCanvas.FontSize  = 12;
					TheCanvas.FontBold  = true;
					TheCanvas.PutText(NameCompany);
					TheCanvas.FontBold  = false;
					TheCanvas.NewParagraph();
					TheCanvas.CursorY  += 20;
					TheCanvas.FontSize  = 10;
					TheCanvas.PutText(NameProduct);
					TheCanvas.NewParagraph();
					TheCanvas.FontSize  = 9;
					TheCanvas.PutText("Contract Form #" + FormNumber);
					TheCanvas.NewParagraph();
					TheCanvas.PutText(ProdType);
					TheCanvas.NewParagraph();
				}
				if (Q < I - PagePost)
				{
					TheCanvas.CursorY     = ti.PageYSize - 1080;
					TheCanvas.Justify     = (int)TextJustification.jCenter;
					TheCanvas.FontSize    = 9;
					TheCanvas.PutText (CoName + ", " + CoAddress + ", " + CoLocale);
					TheCanvas.NewParagraph();
					TheCanvas.PutText (CoWebsite );
					TheCanvas.NewParagraph();
					TheCanvas.PutText (CoPhone);
					TheCanvas.NewParagraph();
					TheCanvas.CursorY += 80;
					// The notice, the date/version line and the page count share one line: the
					// cursor returns to TYLoc before each, and only the justification changes.
					int TYLoc  = TheCanvas.CursorY;
					TheCanvas.PutText ("This illustration is not complete without all pages.");
					TheCanvas.NewParagraph();

					TheCanvas.CursorY  = TYLoc;
					TheCanvas.Justify  = (int)TextJustification.jLeft;
					TheCanvas.PutText (PropDate + ", Version " + PropVersion);
					TheCanvas.NewParagraph();

					TheCanvas.CursorY  = TYLoc;
					TheCanvas.Justify  = (int)TextJustification.jRight;
					TheCanvas.PutText ("Page " + Track.ToString() + " of " + qRstop.ToString());
					TheCanvas.NewParagraph();

					Track++;
				}
			}


			}
			finally
			{
			// 'cleanup' temporary files.

			int I = tempfiles.Count;

			// Deletes each recorded temporary file, whether the try block finished or threw.
			for (int T = 0; T < I; T++)
			{
				File.Delete(((string)(tempfiles[T])));
			}
			}
		}

		/// <summary>
		/// Substitutes the token only when the data has non-whitespace text; a null value would
		/// throw at the Trim call.
		/// </summary>
		void Conditional(Library.Template layout, string tkey, string tdata)
		{
			if (tdata.Trim().Length != 0)
			{
				layout.SubToken(tkey,   tdata);
			}
		}
	}
}
