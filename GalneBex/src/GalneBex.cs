/*
 * Fills an RTF illustration template for a deferred annuity proposal and renders it onto a shared
 * canvas with a header and footer on each page. DoPrint reads client, agent, company and product
 * data from the profile and packets, then sets template tokens one by one. It builds
 * surrender-charge, annuitization and graph tokens and a ledger table, and runs template logic and
 * substitution before rendering. The class fields are filled during the call and reused when the
 * headers and footers are drawn. Every temporary file it creates is listed in pslist and deleted
 * in the finally block, even when an exception is thrown.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using Library;

namespace GalneBex
{
   public class GalneBex : ProdPrint
   {
      /// <summary>
      /// Takes Comment and RPath from the assembly info; RPath is the resource root used below to
      /// resolve the template resource and to load graphs.
      /// </summary>
      public GalneBex() : base()
      {
         AssemblyInfo Info = new AssemblyInfo();
         VNum = Info.Version.ToString();
         Comment = Info.Description;
         RPath = Info.RPath;
         VNum = "1";
      }

      // These don't change between passes
      private string NameCompany;
      private string NameProduct;
      private string NameAgent;
      private string NameClient;
      private string PropDate;
      private string PropVersion;
      private string CompIndex;
      private string ProdIndex;
      private string ProdType;
      private int Type;
      private string FormNumber;
      private string StateCode;
      private string StateName;
      private int AgeStart;
      private int AgeStop;
      private bool BOY;
      private int Period;
      /// <summary>
      /// Number of leading policy years with a nonzero surrender charge, recounted on each call by
      /// the surrender loop.
      /// </summary>
      private int Surrender;
      private int GLapse;
      private int ILapse;
      private int PageFrom;
      private int PageTo;
      /// <summary>
      /// PagePre counts leading pages that get no header (the cover); PagePost counts trailing
      /// pages that get no footer and are left out of the page count (graphs).
      /// </summary>
      private int PagePre;
      private int PagePost;
      private string specific;
      /// <summary>
      /// Indexed by Type (0 or 1) to build profile keys such as "Outlay(Qualified).WithMin";
      /// TypeName in DoPrint holds the display form of the same choice.
      /// </summary>
      private string[] IndexType = {"NonQualified","Qualified"};

      /// <summary>
      /// Sets tokens in the order shown; later SubToken calls for the same token replace earlier
      /// ones, and the ledger and page decoration need the fields set earlier in the call.
      /// </summary>
      public override void DoPrint(ProdProfile Profile, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Canvas TheCanvas)
      {
         int i,j,k;
         string path;
         string[] TypeName = {"Non-Qualified","Qualified"};
         string[] Sex = {"Male","Female"};
         string[] Modes = {"Annual","Semi-Annual","Quarterly","Monthly"};
         // The three ordinal tables hold 12 entries each, so any Period or surrender count used to
         // index them must lie between 2 and 12.
         string[] NoPers = {"1st","2nd","3rd","4th","5th","6th","7th","8th","9th","10th","11th","12th"};
         string[] NoRom = {"One","Two","Three","Four","Five","Six","Seven","Eight","Nine","Ten","Eleven","Twelve"};
         string[] NoWritten = {"First","Second","Third","Fourth","Fifth","Sixth","Seventh","Eighth","Ninth","Tenth","Eleventh","Twelfth"};
         ArrayList pslist = new ArrayList();
         // These fields outlive the call and are incremented below, so they must be reset at the
         // start of each call.
         PagePre = 0;
         PagePost = 0;
         try
         {

         // Input and configure miscellaneous properties

         NameCompany = Profile.GetString("Company().Name");
         string ProdName = Profile.GetString("Name");
         string RiderName = string.Empty;
         if (DataOut.TestValue("LIBRCode"))
            RiderName = DataOut.GetString("LIBRName");
         // With a rider, the two names are joined by " and "; without one, NameProduct is just the
         // base product name.
         NameProduct = ProdName + (RiderName.Length > 0 ? " and " + RiderName : string.Empty);
         NameAgent = DataPerson.GetString("AgentName");
         NameClient = DataPerson.GetString("ClientName");
         PropDate = DataIn.GetDateTime("DateOfProposal").ToString("MMMM d, yyyy");
         CompIndex = Profile.GetString("Company");
         ProdIndex = Profile.GetString("Index");
         string BaseType = "Flexible Premium Deferred Annuity";
         string RiderType = string.Empty;
         if (DataOut.TestValue("LIBRCode"))
         {
            // The comparison ignores case, so "ie" also selects the death benefit rider; any other
            // rider code gets the withdrawal benefit rider type.
            if (0 == string.Compare(DataOut.GetString("LIBRCode"),"IE",true))
               RiderType = "Death Benefit Rider";
            else
               RiderType = "Guaranteed Life Withdrawal Benefit Rider";
         }
         ProdType = BaseType + (RiderType.Length > 0 ? " and " + RiderType : string.Empty);
         // Roster Input, both for custom input and for rule
         StateCode = DataIn.GetString("PropStateCode").Trim().ToUpper();
         StateName = DataIn.GetString("PropStateName");
         AgeStart = DataOut.GetInt32("AgeStart");
         AgeStop = DataOut.GetInt32("AgeStop");
         // For StateCode "CA" the prefix is "StateSpecific(CA).", which is prepended to profile
         // keys to look up state overrides.
         specific = "StateSpecific(" + StateCode + ").";
         BOY = DataOut.GetBoolean("BOY");
         Type = DataIn.GetInt32("Type");
         string pf = specific;
         // Falls back to the general FormNumber entry when the state has no FormNumber of its own.
         if (!Profile.Exists(pf + "FormNumber().Root"))
            pf = string.Empty;
         string BaseForm = Profile.GetString(pf + "FormNumber().Text");
         string RiderForm = string.Empty;
         if (DataOut.TestValue("LIBRCode"))
            RiderForm = DataOut.GetString("LIBRFormNumber");
         FormNumber = BaseForm + (RiderForm.Length > 0 ? " and " + RiderForm : string.Empty);
         Period = Profile.GetInt32("Guarantee().Period");

         Template layout = new Template();
         ResLoad load = new ResLoad();

         // Create the Text template from the According.Resource

         string resource = "GalneBex.NETRes";
         // The template is extracted to a temp file, which is added to pslist so the finally block
         // deletes it.
         string tokens = Path.GetTempFileName();
         pslist.Add(tokens);
         path = ResResolve.FileName(RPath,resource,Profile.GetString("FileText"),"Default",".RTF");
         // Keeps the directory part of the resolved path, including the trailing '|' or '\'; if
         // the path contains neither, LastIndexOf gives -1 and pdir is empty.
         string pdir = path.Substring(0,(path.LastIndexOf("|") != -1 ? path.LastIndexOf("|") : path.LastIndexOf("\\"))+1);
         load.Extract(path,tokens);
         TemplateInfo config = layout.FileRead(tokens);
         string Ver1 = string.Empty;
         if (config.Comments.TestValue("VNum"))
            Ver1 = "." + config.Comments.GetString("VNum");
         PropVersion = DataIn.GetString("Version") + "." + DataOut.GetString("Version") + "." + VNum + Ver1;
         if (DataIn.TestValue("StampOutput"))
            PropVersion = DataIn.GetString("StampOutput");

         layout.DoRef(pslist,RPath);

         // Format fixed images
         string[] ckeys = config.Comments.ListValue();
         foreach(string item in ckeys)
         {
            // Each template comment key starting with "Image" names a file under pdir. $Company
            // and $Product in its value are replaced by the profile indexes before extraction.
            if (item.StartsWith("Image"))
            {
               string okey = config.Comments.GetString(item);
               okey = okey.Replace("$Company",CompIndex);
               okey = okey.Replace("$Product",ProdIndex);
               string image = Path.GetTempFileName();
               pslist.Add(image);
               load.Extract(pdir + okey,image);
               // The token is named after the comment key, for example "$Image1". The temp file
               // path is escaped, and its backslashes are doubled for the RTF text.
               layout.SubToken("$" + item,CanvasEscape.Out(image).Replace("\\","\\\\"));
            }
         }
         // Format input

         layout.SubToken("$CNameFirst",DataPerson.GetString("ClientNameFirst"));
         layout.SubToken("$CNameMiddle",DataPerson.GetString("ClientNameMiddle"));
         layout.SubToken("$CNameLast",DataPerson.GetString("ClientNameLast"));
         layout.SubToken("$CName",DataPerson.GetString("ClientName"));
         Conditional(layout,"$CAddress",DataPerson.GetString("ClientAddress"));
         Conditional(layout,"$CCity",DataPerson.GetString("ClientCity"));
         layout.SubToken("$CStateCode",DataPerson.GetString("ClientStateCode"));
         layout.SubToken("$CStateName",DataPerson.GetString("ClientStateName"));
         Conditional(layout,"$CZip",DataPerson.GetString("ClientZip"));
         Conditional(layout,"$CLocale",AddressLocale.Assemble(DataPerson.GetString("ClientCity"),DataPerson.GetString("ClientStateCode"),DataPerson.GetString("ClientCountry"),DataPerson.GetString("ClientZip")));
         layout.SubToken("$CDOB",DataPerson.GetDateTime("ClientDOB").ToString("MMMM d, yyyy"));
         layout.SubToken("$CAge",AgeStart.ToString());
         // ClientSex must be 0 or 1 to index Sex; any other value throws.
         layout.SubToken("$CSex",Sex[DataPerson.GetInt32("ClientSex")]);

         layout.SubToken("$ANameFirst",DataPerson.GetString("AgentNameFirst"));
         layout.SubToken("$ANameMiddle",DataPerson.GetString("AgentNameMiddle"));
         layout.SubToken("$ANameLast",DataPerson.GetString("AgentNameLast"));
         layout.SubToken("$AName",DataPerson.GetString("AgentName"));
         Conditional(layout,"$AAgency",DataPerson.GetString("AgentAgency"));
         Conditional(layout,"$AAddress",DataPerson.GetString("AgentAddress"));
         Conditional(layout,"$ACity",DataPerson.GetString("AgentCity"));
         layout.SubToken("$AStateCode",DataPerson.GetString("AgentStateCode"));
         layout.SubToken("$AStateName",DataPerson.GetString("AgentStateName"));
         Conditional(layout,"$AZip",DataPerson.GetString("AgentZip"));
         Conditional(layout,"$ALocale",AddressLocale.Assemble(DataPerson.GetString("AgentCity"),DataPerson.GetString("AgentStateCode"),DataPerson.GetString("AgentCountry"),DataPerson.GetString("AgentZip")));
         Conditional(layout,"$APhone",DataPerson.GetString("AgentPhone"));
         Conditional(layout,"$AEMail",DataPerson.GetString("AgentEmail"));
         Conditional(layout,"$ANumber",DataPerson.GetString("AgentNumber"));
         Conditional(layout,"$ALicense",DataPerson.GetString("AgentLicense"));

         // Format Configuration

         layout.SubToken("$" + Profile.GetString("Company"),string.Empty);

         string CompanyName = Profile.GetString("Company().Name");
         string CompanyAddress = Profile.GetString("Company().Address");
         string CompanyLocale = Profile.GetString("Company().Locale");
         string CompanyPhone = Profile.GetString("Company().Phone");
         string CompanyWebsite = Profile.GetString("Company().Website");
         layout.SubToken("$CompanyName",CompanyName);
         layout.SubToken("$CompanyAddress",CompanyAddress);
         layout.SubToken("$CompanyLocale",CompanyLocale);
         layout.SubToken("$CompanyPhone",CompanyPhone);
         layout.SubToken("$CompanyWebsite",CompanyWebsite);
         // Input Config
         layout.SubToken("$ProposalDate",PropDate);
         layout.SubToken("$ProposalVersion",PropVersion);
         layout.SubToken("$PStateCode",StateCode);
         layout.SubToken("$PStateName",StateName);
         layout.SubToken("$ProductNameBase",ProdName);
         if (RiderName.Length > 0)
            layout.SubToken("$ProductNameRider",RiderName);
         layout.SubToken("$ProductName",NameProduct);
         // The single-argument SubToken defines $IsBank as a flag without a value.
         if (Profile.GetBoolean("IsBank"))
            layout.SubToken("$IsBank");
         layout.SubToken("$ProductFormBase",BaseForm);
         if (RiderForm.Length > 0)
            layout.SubToken("$ProductFormRider",RiderForm);
         layout.SubToken("$ProductForm",FormNumber);
         layout.SubToken("$ProductTypeBase",BaseType);
         if (RiderType.Length > 0)
            layout.SubToken("$ProductTypeRider",RiderType);
         layout.SubToken("$ProductType",ProdType);
         // Type must be 0 or 1; the same value selects the Outlay profile keys and the $Qualified
         // flag below.
         layout.SubToken("$PolicyType",TypeName[Type]);
         if (BOY == true)
            layout.SubToken("$BOY",string.Empty);

         // Format Output

         layout.SubToken("$ModalPremium",TextForm.SetDollar(DataIn.GetDecimal("MP",AgeStart),2));
         layout.SubToken("$ModePrem",Modes[DataIn.GetInt32("ModePrem")]);
         layout.SubToken("$ModeWith",Modes[DataIn.GetInt32("ModeWith")]);
         layout.SubToken("$TaxIn",TextForm.SetPercent(DataOut.GetDecimal("TaxIn"),2));
         layout.SubToken("$TaxOut",TextForm.SetPercent(DataOut.GetDecimal("TaxOut"),2));
         // Period tokens are set only for periods longer than one year. For example, Period 3
         // gives "3", "3rd", "three" and "third".
         if (this.Period > 1)
         {
            layout.SubToken("$Period",Period.ToString());
            layout.SubToken("$PeriodDigitX",NoPers[Period-1]);
            layout.SubToken("$PeriodName",NoRom[Period-1].ToLower());
            layout.SubToken("$PeriodNameX",NoWritten[Period-1].ToLower());
         }
         decimal rateg = DataOut.GetDecimal("RateG");
         decimal rateav = DataOut.GetDecimal("RateAV");
         decimal ratesv = DataOut.GetDecimal("RateSV");
         layout.SubToken("$RateG",TextForm.SetPercent(rateg,2));
         layout.SubToken("$RateAV",TextForm.SetPercent(rateav,2));
         layout.SubToken("$RateSV",TextForm.SetPercent(ratesv,2));
         if (Type == 1)
            layout.SubToken("$Qualified",string.Empty);
         // Surrender key
         this.Surrender = 0;
         // Walks the surrender-charge series from the issue age. For charges 7%, 6%, 0 it sets
         // $SYear01 "1" and $SYear02 "2" with their rates, then $SYear03 "3+" with "0.00%", and
         // leaves Surrender at 2.
         for (i = AgeStart; i < AgeStop; i++)
         {
            int xi = i - AgeStart + 1;
            decimal descharge = DataOut.GetDecimal("SC",i);
            if (descharge == 0)
            {
               // The first zero-charge year is shown with a "+" and ends the table; if no charge
               // before AgeStop is zero, no "+" row is written.
               layout.SubToken("$SYear" + xi.ToString().PadLeft(2,'0'),xi.ToString() + "+");
               layout.SubToken("$SRate" + xi.ToString().PadLeft(2,'0'),"0.00%");
               break;
            }
            else
            {
               this.Surrender++;
               layout.SubToken("$SYear" + xi.ToString().PadLeft(2,'0'),xi.ToString());
               layout.SubToken("$SRate" + xi.ToString().PadLeft(2,'0'),TextForm.SetPercent(descharge,2));
            }
         }
         // As with Period, the count tokens appear only for counts above one, and the count must
         // not exceed 12.
         if (this.Surrender > 1)
         {
            layout.SubToken("$Surrender",this.Surrender.ToString());
            layout.SubToken("$SurrenderDigitX",NoPers[this.Surrender-1]);
            layout.SubToken("$SurrenderName",NoRom[this.Surrender-1].ToLower());
            layout.SubToken("$SurrenderNameX",NoWritten[this.Surrender-1].ToLower());
         }
         // StateCode was trimmed and upper-cased when read, so this exact comparison matches any
         // casing of the input.
         if (AgeStart >= 65 && StateCode == "CA")
            layout.SubToken("$Senior",string.Empty);
         layout.SubToken("$MinWithdrawal",TextForm.SetDollar(Profile.GetDecimal("Outlay(" + IndexType[Type] + ").WithMin"),0));

         layout.SubToken("$MinBalance",TextForm.SetDollar(Profile.GetDecimal("Outlay(" + IndexType[Type] + ").MinBalance"),0));

         layout.SubToken("$XAnn1Age",TextForm.SetInteger(DataOut.GetInt32("XAnn1Age")));
         layout.SubToken("$XAnn1Factor",TextForm.SetDollar(DataOut.GetDecimal("XAnn1GFactor2"),2));
         layout.SubToken("$XAnn1GPay",TextForm.SetDollar(DataOut.GetDecimal("XAnn1GPayout2"),2));
         layout.SubToken("$XAnn1IPay",TextForm.SetDollar(DataOut.GetDecimal("XAnn1IPayout2"),2));
         layout.SubToken("$XAnn2Age",TextForm.SetInteger(DataOut.GetInt32("XAnn2Age")));
         layout.SubToken("$XAnn2Factor",TextForm.SetDollar(DataOut.GetDecimal("XAnn2GFactor2"),2));
         layout.SubToken("$XAnn2GPay",TextForm.SetDollar(DataOut.GetDecimal("XAnn2GPayout2"),2));
         layout.SubToken("$XAnn2IPay",TextForm.SetDollar(DataOut.GetDecimal("XAnn2IPayout2"),2));
         layout.SubToken("$XAnn3Age",TextForm.SetInteger(DataOut.GetInt32("XAnn3Age")));
         layout.SubToken("$XAnn3Factor",TextForm.SetDollar(DataOut.GetDecimal("XAnn3GFactor2"),2));
         layout.SubToken("$XAnn3GPay",TextForm.SetDollar(DataOut.GetDecimal("XAnn3GPayout2"),2));
         layout.SubToken("$XAnn3IPay",TextForm.SetDollar(DataOut.GetDecimal("XAnn3IPayout2"),2));
         layout.SubToken("$XAnnPayMode",Modes[DataOut.GetInt32("XAnnPayMode")]);
         layout.SubToken("$XAnnTaxRate",TextForm.SetPercent(DataOut.GetDecimal("XAnnTaxRate"),2));
         // Defaults copied from the X values; the annuitization block below overwrites these three
         // tokens when income mode 2 applies, so these lines must come first.
         layout.SubToken("$AnnPayMode",layout.GetToken("$XAnnPayMode"));
         layout.SubToken("$GAnnTaxRate",layout.GetToken("$XAnnTaxRate"));
         layout.SubToken("$IAnnTaxRate",layout.GetToken("$XAnnTaxRate"));

         // Relate miscellaneous options

         // Option: Pages
         bool op = false;
         if (1 == DataOption.GetInt32("PageCover"))
         {
            op = true;
            layout.SubToken("$PageCover","");
            // The cover counts toward PagePre, so the header loop at the end skips the first page.
            PagePre ++;
         }
         if (1 == DataOption.GetInt32("PageLedger"))
         {
            op = true;
            layout.SubToken("$PageLedger","");
         }
         // Installment
         if (1 == DataOption.GetInt32("PageOption") && DataOut.TestValue("IncomeMode"))
         {
            int axim = DataOut.GetInt32("IncomeMode");
            if (axim == 2)
            {
               if (1 == Profile.GetInt32("Annuitize().GuarOnly"))
                  layout.SubToken("$AnnGuarOnly");
               layout.SubToken("$AnnCAge",DataIn.GetInt32("ClientAnnAge").ToString());
               layout.SubToken("$AnnCSex",Sex[DataPerson.GetInt32("ClientSex")]);
               if (DataIn.TestValue("AnnPeriod"))
                  layout.SubToken("$AnnPeriod",DataIn.GetInt32("AnnPeriod").ToString());
               if (DataIn.TestValue("JointName"))
               {
                  layout.SubToken("$AnnJoint","");
                  layout.SubToken("$AnnJAge",DataIn.GetInt32("JointAnnAge").ToString());
                  layout.SubToken("$AnnJSex",Sex[DataIn.GetInt32("JointSex")]);
               }

               layout.SubToken("$AnnPayMode",Modes[DataIn.GetInt32("ModePay")]);

               layout.SubToken("$GAnnGross",TextForm.SetDollar(DataOut.GetDecimal("GAnnGross"),2));
               layout.SubToken("$GAnnTaxRate",TextForm.SetPercent(DataOut.GetDecimal("GAnnTaxRate"),2));
               layout.SubToken("$GAnnTaxAmount",TextForm.SetDollar(DataOut.GetDecimal("GAnnTaxAmount"),2));
               layout.SubToken("$GAnnNet",TextForm.SetDollar(DataOut.GetDecimal("GAnnNet"),2));
               // Each AnnOption code becomes a token suffix. Code "A" at index 0 sets $GAnnFactorA
               // and $GAnnPayoutA from element 0 of the GAnnFactor2 and GAnnPayout2 arrays, so the
               // arrays must line up with AnnOption.
               if (DataIn.TestArray("AnnOption"))
               {
                  int xi = DataIn.SizeArray("AnnOption");
                  for (i = 0; i < xi; i++)
                  {
                     layout.SubToken("$GAnnFactor" + DataIn.GetString("AnnOption",i),TextForm.SetDollar(DataOut.GetDecimal("GAnnFactor2",i),2));
                     layout.SubToken("$GAnnPayout" + DataIn.GetString("AnnOption",i),TextForm.SetDollar(DataOut.GetDecimal("GAnnPayout2",i),2));
                  }
               }

               layout.SubToken("$IAnnGross",TextForm.SetDollar(DataOut.GetDecimal("IAnnGross"),2));
               layout.SubToken("$IAnnTaxRate",TextForm.SetPercent(DataOut.GetDecimal("IAnnTaxRate"),2));
               layout.SubToken("$IAnnTaxAmount",TextForm.SetDollar(DataOut.GetDecimal("IAnnTaxAmount"),2));
               layout.SubToken("$IAnnNet",TextForm.SetDollar(DataOut.GetDecimal("IAnnNet"),2));
               if (DataIn.TestArray("AnnOption"))
               {
                  int xi = DataIn.SizeArray("AnnOption");
                  for (i = 0; i < xi; i++)
                  {
                     layout.SubToken("$IAnnFactor" + DataIn.GetString("AnnOption",i),TextForm.SetDollar(DataOut.GetDecimal("IAnnFactor2",i),2));
                     layout.SubToken("$IAnnPayout" + DataIn.GetString("AnnOption",i),TextForm.SetDollar(DataOut.GetDecimal("IAnnPayout2",i),2));
                  }
               }
               if (DataOut.TestValue("OptionDMonths"))
                 layout.SubToken("$OptionDMonths",DataOut.GetInt32("OptionDMonths").ToString());
               op = true;
               layout.SubToken("$PageIncAnn","");
            }
         }
         // GraphList is comma-separated; an empty list adds no graph page and leaves op unchanged.
         if (DataOption.GetInt32("PageGraph") == 1)
         {
            // This no longer just refers to the illustration graph and now refers to any required graph with a config name of Graph(s)
            string l = DataOut.GetString("GraphList");
            if (l.Length > 0)
            {
               string[] m = l.Split(',');
               int n = m.Length;
               for (i = 0; i < n; i++)
               {
                  Graph gr = new Graph();
                  Packet o = new Packet();
                  o["Graph"] = m[i];
                  if (DataOption.TestValue("Layout" + m[i]))
                     o["Layout"] = DataOption.GetString("Layout" + m[i]);
                  o["Theme"] = 1;
                  // Each graph is loaded with theme 1 and with the per-graph layout option when
                  // one is set.
                  ProdGraphLoad.Invoke(RPath,Profile.GetString("ObjGraph"),Profile,DataPerson,DataIn,DataOut,o,gr);
                  string j3 = Path.GetTempFileName();
                  pslist.Add(j3);
                  // The graph is 300 units wide, and its height is 300 times the graph's ratio,
                  // truncated; for example, ratio 0.75 gives 225.
                  int jx = 300;
                  int jy = (int)(jx * gr.Ratio);
                  using (Image gimg = gr.Draw(jy,jx))
                     gimg.Save(j3,System.Drawing.Imaging.ImageFormat.Png);
                  // Each graph name yields a file token and a text token, for example
                  // $GraphFileIncome and $GraphTextIncome for the name "Income".
                  layout.SubToken("$GraphFile" + m[i],CanvasEscape.Out(j3).Replace("\\","\\\\"));
                  layout.SubToken("$GraphText" + m[i],gr.Description);
               }
               op = true;
               layout.SubToken("$PageGraph","");
               // PagePost is incremented once for the graph section, however many graphs the list
               // names.
               PagePost ++;
            }
         }
         if (op == false)
            throw new Exception("Empty output (\"Page...\" indicators all off)");

         // DoLogic runs after all tokens are set and before DoSub, so the template's conditions
         // see the final token set before substitution.
         layout.SubToken("$FilePath",CanvasEscape.Out(RPath).Replace("\\","\\\\"));
         layout.DoLogic();
         layout.DoSub();

         // z is the number of consecutive policy years listed in the ledger; a profile value of 0
         // means 20.
         int z = Profile.GetInt32("Age().Years");
         if (z == 0)
            z = 20;

         // LEDGER

         int[] cat = {((AgeStart + 20) - 1),((AgeStart + 30) - 1),95};
         GLapse = DataOut.GetInt32("GLapse");
         ILapse = DataOut.GetInt32("ILapse");

         layout.TableClear();
         j = 0;
         // j counts the rows added here; the loop stops after the row for age ILapse when that age
         // is reached before AgeStop.
         for(i = AgeStart; i < AgeStop; i++)
         {
            bool cas = false;
            if ((i < (AgeStart + z)) || (Array.IndexOf(cat,i) != -1))
               cas = true;
            if (cas == true)
            {
               string bas = string.Empty;
               // shift right subsequent year to display factor (ANNUITY ONLY)
               if (i >= (AgeStart + z))
                  bas = bas + "\\{CursorY,+80\\} ";
               // One row of "~"-separated fields: policy year (age minus AgeStart plus one), age,
               // then the AP, TP, IR, RateSV, I-, G-, _I- and _G-prefixed ledger values. GR is
               // written twice.
               bas = bas + (i - AgeStart + 1) + "~" + i + "~" +
                  TextForm.SetReal(DataOut.GetDecimal("AP",i),2) + "~" + TextForm.SetReal(DataOut.GetDecimal("TP",i),2) + "~" + TextForm.SetPercent(DataOut.GetDecimal("IR",i),2) + "~" + TextForm.SetPercent(DataOut.GetDecimal("RateSV"),2) + "~" + TextForm.SetReal(DataOut.GetDecimal("IW",i),0) + "~" + 
                  TextForm.SetReal(DataOut.GetDecimal("IAV",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("IAVB",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("ICV",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("ISV",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("IDB",i),0) + "~" + 
                  TextForm.SetPercent(DataOut.GetDecimal("GR",i),2) + "~" + TextForm.SetPercent(DataOut.GetDecimal("GR",i),2) + "~" + TextForm.SetReal(DataOut.GetDecimal("GW",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("GAV",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("GAVB",i),0) + "~" +  
                  TextForm.SetReal(DataOut.GetDecimal("GCV",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("GSV",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("GDB",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("_IAV",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("_IAVB",i),0) + "~" + 
                  TextForm.SetReal(DataOut.GetDecimal("_ICV",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("_ISV",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("_IDB",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("_GAV",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("_GAVB",i),0) + "~" +  
                  TextForm.SetReal(DataOut.GetDecimal("_GCV",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("_GSV",i),0) + "~" + TextForm.SetReal(DataOut.GetDecimal("_GDB",i),0);

              layout.TableEntry(bas);
              j++;
            }
            if (i == ILapse)
              break;
         }
         string tkey = "LEDGER_FULL";

         layout.DoTable(tkey);

         // Push-Drop: 1 out, 1 in
         PageFrom = TheCanvas.PageTotal;
         PageFrom ++;
         TheCanvas.PageNumber = PageFrom;
         TheCanvas.SetPageSize(PageFrom,new Size(config.PageXSize,config.PageYSize));
         TheCanvas.MarginTop = 1440;
         TheCanvas.MarginBottom = 1440;
         TheCanvas.MarginLeft = 1440;
         TheCanvas.MarginRight = 1440;
         TheCanvas.MarginIndent = 0;
         // The page mark base is the page count before this template's pages.
         TheCanvas.PageMarkBase = PageFrom-1;

         layout.ToCanvas(TheCanvas);

         // Pull-Print: 
         PageTo = TheCanvas.PageTotal;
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
         TheCanvas.ColorOfText = Color.FromArgb(87,102,127);
         j = PageTo-PageFrom+1;
         int p = 1;
         // Trailing graph pages are left out of the footer count. With 6 pages, one cover and one
         // graph page, pages 2–6 get headers, and pages 1–5 get footers numbered "Page 1 of 5" to
         // "Page 5 of 5".
         int pages = j-PagePost;
         for (i = 0; i < j; i++)
         {
            TheCanvas.PageNumber = PageFrom+i;
            // The first PagePre pages get no header; every later page gets the company and product
            // names near the top.
            if (i+1 > PagePre)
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

            // Every page except the last PagePost pages gets the company address block and a
            // status line.
            if (i < j-PagePost)
            {
               TheCanvas.CursorY = config.PageYSize-1080;
               TheCanvas.Justify = 1;
               TheCanvas.FontSize = 9;
               TheCanvas.PutText(CompanyName + ", " + CompanyAddress + ", " + CompanyLocale);
               TheCanvas.NewParagraph();
               TheCanvas.PutText(CompanyWebsite);
               TheCanvas.NewParagraph();
               TheCanvas.PutText(CompanyPhone);
               TheCanvas.NewParagraph();
               TheCanvas.CursorY += 80;
               // asx holds the status line's Y position. The notice, the date and version, and the
               // page number are each written at that Y with Justify 1, 0 and 2.
               int asx = TheCanvas.CursorY;
               TheCanvas.PutText("This illustration is not complete without all pages.");
               TheCanvas.NewParagraph();
               TheCanvas.CursorY = asx;
               TheCanvas.Justify = 0;
               TheCanvas.PutText(this.PropDate + ", Version " + this.PropVersion);
               TheCanvas.NewParagraph();
               TheCanvas.CursorY = asx;
               TheCanvas.Justify = 2;
               TheCanvas.PutText("Page " + p + " of " + pages);
               TheCanvas.NewParagraph();
               p++;
            }
         }
         }
         finally
         {
            // Runs whether or not DoPrint succeeded, deleting the template, image and graph temp
            // files listed in pslist.
            j = pslist.Count;
            for (i = 0; i < j; i ++)
               File.Delete((string)pslist[i]);
         }
      }
      /// <summary>
      /// Sets the token only when tdata is not blank after trimming, so whitespace-only values
      /// leave the token undefined.
      /// </summary>
      private void Conditional(Template layout, string tkey, string tdata)
      {
         if (tdata.Trim().Length > 0)
            layout.SubToken(tkey,tdata);
      }
   }
}
