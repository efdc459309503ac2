/*
 * Fills an RTF proposal template with values from a product profile and the person, input, output
 * and option packets, and draws the result onto a shared canvas. DoPrint first extracts the
 * template and its image resources to temporary files and sets a token for each value. It then
 * adds two ledger tables, writes the template to the canvas, and stamps a header and footer on
 * each page it added. The instance fields only carry values between these stages within one
 * DoPrint call. Every temporary file goes into one list, and that list is deleted in a finally
 * block.
 */
using System;
using System.Collections;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Library;

namespace StarsStripesPrint
{
  /// <summary>
  /// A print module: the base ProdPrint supplies VNum, Comment and RPath, and DoPrint is the single
  /// entry point.
  /// </summary>
  public class StarsStripesPrint : ProdPrint
  { private string NameCompany;
    private string NameProduct;
    private string NameAgent;
    private string NameClient;
    private string PropDate;
    private string PropVersion;
    private string CompIndex;
    private string ProdIndex;
    private string ProdType;
    private int Type;
    private bool NonMVA;
    private string FormNumber;
    private string StateCode;
    private string StateName;
    private int AgeStart;
    private int AgeStop;
    private bool BOY;
    private bool Flexible;
    private int Period;
    private bool Escalate;
    private int GLapse;
    private int ILapse;
    private int PageFrom;
    private int PageTo;
    private int PagePre;
    private int PagePost;
    private string specific;

      /// <summary>
      /// VNum is first set from the assembly version and then reassigned, so the version stamp
      /// built in DoPrint always uses "3".
      /// </summary>
      public StarsStripesPrint()
      { AssemblyInfo info=new AssemblyInfo();
        VNum=info.Version.ToString();
        Comment=info.Description;
        RPath=info.RPath;
        VNum="3";
      }

      /// <summary>
      /// The order of steps matters. Tokens are set first, then DoLogic/DoSub and the tables run,
      /// then the canvas output, and finally the per-page stamping that needs the page range
      /// ToCanvas produced.
      /// </summary>
      public override void DoPrint(ProdProfile Profile,Packet DataPerson,Packet DataIn,
                Library.Packet DataOut,Library.Packet DataOption,Library.Canvas TheCanvas)
      { string[] type=new string[] { "Non-Qualified","Qualified" };
        string[] sex=new string[] { "Male","Female" };
        string[] mode=new string[] { "Annual","Semi-Annual","Quarterly","Monthly" };
        ArrayList list=new ArrayList();
	    string prodname,proddata,prodnamex,prodprefix,prodtypex;
	    string formbase,formrider;
	    Template layout=new Template();
	    ResLoad resload=new ResLoad();
	    string tempres,tempfile;
	    string resname,respath;
	    TemplateInfo info;
	    string tver;
	    string[] extra;
	    int y,i,j,m,n;
	    string key,file,proofdate;
	    decimal gross,inter,years;
	    bool enter;
      string lapsegraph;
	    Graph graph;
	    Packet gp;
	    string temppath;
	    int nbase,nrati,nwide;
	    int[] anno;
      string[] annarray;

      // The finally block deletes every temp file added to list, including when a lookup or the
      // empty-output check throws.
      try
      { PagePre=0;
        PagePost=0;
	    NameCompany=Profile.GetString("Company().Name");
	    prodname=Profile.GetString("Name");
	    prodnamex=string.Empty;
	    // The rider name is used only when the output has a LIBRCode. For example, base "X" with
	    // rider "Y" gives "X and Y"; with no rider it gives just "X".
	    if(DataOut.TestValue("LIBRCode")) prodnamex=DataOut.GetString("LIBRName");
	    NameProduct=prodname+(prodnamex.Length>0?" and "+prodnamex:string.Empty);
	    NameAgent=DataPerson.GetString("AgentName");
	    NameClient=DataPerson.GetString("ClientName");
	    PropDate=DataIn.GetDateTime("DateOfProposal").ToString("MMMM d, yyyy");
	    CompIndex=Profile.GetString("Company");
	    ProdIndex=Profile.GetString("Index");
	    prodprefix=string.Empty;
	    // Only SPDA and FPDA produce a type text. Any other profile type leaves prodprefix empty,
	    // so ProdType may be only the rider text or empty.
	    switch(Profile.GetString("Type").Trim().ToUpper())
	    {
	      case "SPDA": prodprefix="Single Premium Deferred Annuity";break;
	      case "FPDA": prodprefix="Flexible Premium Deferred Annuity";break;
	    }
	    prodtypex=string.Empty;
      // A LIBRCode of "IE" (case-insensitive) selects the death benefit rider text. Any other code
      // selects the withdrawal benefit rider text.
      if(DataOut.TestValue("LIBRCode"))
      { if(string.Compare(DataOut.GetString("LIBRCode"),"IE",true)==0)
            prodtypex="Death Benefit Rider";
            else prodtypex="Guaranteed Life Withdrawal Benefit Rider";
      }
      ProdType=prodprefix+(prodtypex.Length>0?" and "+prodtypex:string.Empty);
	    StateCode=DataIn.GetString("PropStateCode").Trim().ToUpper();
	    StateName=DataIn.GetString("PropStateName");
	    AgeStart=DataOut.GetInt32("AgeStart");
	    AgeStop=DataOut.GetInt32("AgeStop");
	    // Gives a profile key prefix such as "StateSpecific(TX)." for state code TX.
	    specific="StateSpecific("+StateCode+").";
  	  BOY=DataOut.GetBoolean("BOY");
  	  // This is an exact, case-sensitive match on the raw profile type, without the Trim/ToUpper
  	  // used by the switch above.
  	  Flexible=Profile.GetString("Type")=="FPDA"?true:false;
  	  Type=DataIn.GetInt32("Type");
  	  NonMVA=DataOut.GetBoolean("NonMVA");
	    proddata=specific;
      // If the state has no FormNumber node of its own, the prefix is dropped and the form text is
      // read from the profile root. The indented lines below run in both cases.
      if(Profile.Exists(proddata+"FormNumber().Root").Equals(false))
        proddata=string.Empty;
        formbase=Profile.GetString(proddata+"FormNumber().Text");
        formrider=string.Empty;
        if(DataOut.TestValue("LIBRCode")) formrider=DataOut.GetString("LIBRFormNumber");
        FormNumber=formbase+(formrider.Length>0?" and "+formrider:string.Empty);
	    Period=Profile.GetInt32("Guarantee().Period");
	    Escalate=Profile.Exists("Escalate().Root")?true:false;
	    tempres="StarsStripesPrint.NETRes";
	    tempfile=Path.GetTempFileName();list.Add(tempfile);
	    resname=ResResolve.FileName(RPath,tempres,Profile.GetString("FileText"),"Default",".RTF");
	    // respath keeps everything up to and including the last '|', or the last '\' if there is
	    // no '|'. For "a\b|t.rtf" it is "a\b|". With neither character present, -1+1 gives an
	    // empty path.
	    respath=resname.Substring(0,(resname.LastIndexOf("|")!=-1?resname.LastIndexOf("|"):resname.LastIndexOf("\\"))+1);
	    resload.Extract(resname,tempfile);
	    info=layout.FileRead(tempfile);
	    tver=string.Empty;
	    if(info.Comments.TestValue("VNum")) tver="."+info.Comments.GetString("VNum");
      PropVersion=DataIn.GetString("Version")+"."+DataOut.GetString("Version")+"."+VNum+tver;
      if(DataIn.TestValue("StampOutput")) PropVersion=DataIn.GetString("StampOutput");
	    layout.DoRef(list,RPath);
	    extra=info.Comments.ListValue();
	    // Each template comment whose name starts with "Image" holds a resource name; $Company and
	    // $Product in it become the profile indices. For example, "ImageLogo" = "$Company.png"
	    // with company "AB" extracts respath+"AB.png" and sets $ImageLogo to the escaped temp path
	    // with backslashes doubled.
	    for(i=0;i<extra.Length;i++)
	    { if(extra[i].StartsWith("Image"))
	      { key=info.Comments.GetString(extra[i]);
	        key=key.Replace("$Company",CompIndex);
	        key=key.Replace("$Product",ProdIndex);
        	tempfile=Path.GetTempFileName();list.Add(tempfile);
        	resload.Extract(respath+key,tempfile);
	        layout.SubToken("$"+extra[i],CanvasEscape.Out(tempfile).Replace("\\","\\\\"));
	      }
	    }

      layout.SubToken("$CNameFirst",DataPerson.GetString("ClientNameFirst"));
      layout.SubToken("$CNameMiddle",DataPerson.GetString("ClientNameMiddle"));
      layout.SubToken("$CNameLast",DataPerson.GetString("ClientNameLast"));
      layout.SubToken("$CName",DataPerson.GetString("ClientName"));
      // Conditional leaves the token unset when the value is blank. Plain SubToken calls set the
      // token even when the value is empty.
      Conditional(layout,"$CAddress",DataPerson.GetString("ClientAddress"));
      Conditional(layout,"$CCity",DataPerson.GetString("ClientCity"));
      layout.SubToken("$CStateCode",DataPerson.GetString("ClientStateCode"));
      layout.SubToken("$CStateName",DataPerson.GetString("ClientStateName"));
      Conditional(layout,"$CZip",DataPerson.GetString("ClientZip"));
      Conditional(layout,"$CLocale",AddressLocale.Assemble(DataPerson.GetString("ClientCity"),DataPerson.GetString("ClientStateCode"),DataPerson.GetString("ClientCountry"),DataPerson.GetString("ClientZip")));
      layout.SubToken("$CDOB",DataPerson.GetDateTime("ClientDOB").ToString("MMMM d, yyyy"));
      layout.SubToken("$CAge",AgeStart.ToString());
      // ClientSex indexes the two-entry array: 0 gives Male and 1 gives Female. Any other value
      // throws IndexOutOfRangeException, as do out-of-range indexes into type and mode.
      layout.SubToken("$CSex",sex[DataPerson.GetInt32("ClientSex")]);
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
      // Sets a token named after the company index with empty text. A company index "AB" sets
      // "$AB".
      layout.SubToken("$"+Profile.GetString("Company"),string.Empty);
      string cname=Profile.GetString("Company().Name");
      string caddr=Profile.GetString("Company().Address");
      string cloca=Profile.GetString("Company().Locale");
      string cphon=Profile.GetString("Company().Phone");
      string cwebs=Profile.GetString("Company().Website");
      layout.SubToken("$CompanyName",cname);
      layout.SubToken("$CompanyAddress",caddr);
      layout.SubToken("$CompanyLocale",cloca);
      layout.SubToken("$CompanyPhone",cphon);
      layout.SubToken("$CompanyWebsite",cwebs);
      layout.SubToken("$ProposalDate",PropDate);
      layout.SubToken("$ProposalVersion",PropVersion);
      layout.SubToken("$PStateCode",StateCode);
      layout.SubToken("$PStateName",StateName);
      layout.SubToken("$ProductNameBase",prodname);
      if(prodnamex.Length>0) layout.SubToken("$ProductNameRider",prodnamex);
      layout.SubToken("$ProductName",NameProduct);
      // The one-argument SubToken call is used only when the profile flag is true.
      if(Profile.GetBoolean("IsBank")) layout.SubToken("$IsBank");
      layout.SubToken("$ProductFormBase",formbase);
      if(formrider.Length>0) layout.SubToken("$ProductFormRider",formrider);
      layout.SubToken("$ProductForm",FormNumber);
      layout.SubToken("$ProductTypeBase",prodprefix);
      if(prodtypex.Length>0) layout.SubToken("$ProductTypeRider",prodtypex);
      layout.SubToken("$ProductType",ProdType);
      layout.SubToken("$PolicyType",type[Type]);
      // These flag tokens are set, with empty text, only when their condition holds, so false
      // leaves them absent.
      if(BOY) layout.SubToken("$BOY",string.Empty);
      if(Flexible) layout.SubToken("$Flexible",string.Empty);
      if(NonMVA) layout.SubToken("$NonMVA",string.Empty);
        layout.SubToken("$SinglePremium",TextForm.SetDollar(DataIn.GetDecimal("Premium"),2));
        // The modal premium is read at index AgeStart, the first illustrated age.
        layout.SubToken("$ModalPremium",TextForm.SetDollar(DataIn.GetDecimal("MP",AgeStart),2));
        layout.SubToken("$ModePrem",mode[DataIn.GetInt32("ModePrem")]);
        layout.SubToken("$ModeWith",mode[DataIn.GetInt32("ModeWith")]);
        layout.SubToken("$TaxIn",TextForm.SetPercent(DataOut.GetDecimal("TaxIn"),2));
        layout.SubToken("$TaxOut",TextForm.SetPercent(DataOut.GetDecimal("TaxOut"),2));
        // $Period is set only for periods above one year.
        if(Period>1) layout.SubToken("$Period",Period.ToString());
        gross=DataOut.GetDecimal("GRate");
        inter=DataOut.GetDecimal("IRate");
        layout.SubToken("$GRate",TextForm.SetPercent(gross,2));
        layout.SubToken("$IRate",TextForm.SetPercent(inter,2));
        // years is reused here as a decimal scratch value. An IRate of 4.50% and a bail-out rate
        // of 1.00% give a $WRate of 3.50%.
        if(Profile.Exists("WaiverBailOut().Root"))
        { years=inter-Profile.GetDecimal("WaiverBailOut().Rate");
          layout.SubToken("$WRate",TextForm.SetPercent(years,2));
        }
	    if(Escalate)
        { layout.SubToken("$Escalate",string.Empty);
          // ER is indexed from 0 but the tokens are numbered from 01. A Period of 3 fills $ERate01
          // to $ERate03.
          for(i=0;i<Period;i++)
          { years=DataOut.GetDecimal("ER",i);
            layout.SubToken("$ERate"+(i+1).ToString().PadLeft(2,'0'),TextForm.SetPercent(years,2));
          }
        }
        if(Type==1) layout.SubToken("$Qualified",string.Empty);
        // j is the policy year counting from 1, and SC is indexed by age. The first zero charge
        // ends the schedule with "j+". For example, with AgeStart 60 and SC nonzero for ages
        // 60–66, $SYear01–07 get rates, $SYear08 is "8+" and $SRate08 is "0.00%".
        for(i=AgeStart;i<AgeStop;i++)
        { j=i-AgeStart+1;
          years=DataOut.GetDecimal("SC",i);
          if(years==0)
          { layout.SubToken("$SYear"+j.ToString().PadLeft(2,'0'),j.ToString()+"+");
            layout.SubToken("$SRate"+j.ToString().PadLeft(2,'0'),"0.00%");
            break;
          }
          layout.SubToken("$SYear"+j.ToString().PadLeft(2,'0'),j.ToString());
          layout.SubToken("$SRate"+j.ToString().PadLeft(2,'0'),TextForm.SetPercent(years,2));
        }
        // $Senior is set only when both conditions hold: the proposal state is CA and the start
        // age is 65 or more.
        if(AgeStart>=65&&StateCode=="CA")
          layout.SubToken("$Senior",string.Empty);
        // gross is reused to total the bonus rates. A rate bonus of 2% plus an amount bonus of 1%
        // gives a $BonusTotalRate of 3.00%. With neither bonus, it gives 0.00%.
        gross=new decimal(0);
        if(Profile.Exists("BonusRate().Root")&&Profile.GetDecimal("BonusRate().Rate")>new Decimal(0))
        { layout.SubToken("$BonusRate","");
          layout.SubToken("$BonusRateRate",TextForm.SetPercent(Profile.GetDecimal("BonusRate().Rate"),2));
          layout.SubToken("$BonusRateYears",TextForm.SetInteger(Profile.GetInt32("BonusRate().Years")));
          gross+=Profile.GetDecimal("BonusRate().Rate");
        }
        if(Profile.Exists("BonusAmount().Root")&&Profile.GetDecimal("BonusAmount().Rate")>new Decimal(0))
        { layout.SubToken("$BonusAmount","");
          layout.SubToken("$BonusAmountRate",TextForm.SetPercent(Profile.GetDecimal("BonusAmount().Rate"),2));
          layout.SubToken("$BonusAmountAmount",TextForm.SetDollar(Profile.GetDecimal("BonusAmount().Amount"),0));
          gross+=Profile.GetDecimal("BonusAmount().Rate");
        }
        layout.SubToken("$BonusTotalRate",TextForm.SetPercent(gross,2));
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
        layout.SubToken("$XAnnPayMode",mode[DataOut.GetInt32("XAnnPayMode")]);
        layout.SubToken("$XAnnTaxRate",TextForm.SetPercent(DataOut.GetDecimal("XAnnTaxRate"),2));
        // These copy the XAnn values already set as defaults. They must come before the
        // income-option block, which overwrites all three when IncomeMode is 2.
        layout.SubToken("$AnnPayMode",layout.GetToken("$XAnnPayMode"));
        layout.SubToken("$GAnnTaxRate",layout.GetToken("$XAnnTaxRate"));
        layout.SubToken("$IAnnTaxRate",layout.GetToken("$XAnnTaxRate"));
        // enter records whether any page section is on. PagePre counts the leading cover page,
        // which gets no header. PagePost counts the trailing graph page, which gets no footer.
        enter=false;
        if(DataOption.GetInt32("PageCover")==1)
        { enter=true;
          layout.SubToken("$PageCover","");
          PagePre++;
        }
        if(DataOption.GetInt32("PageLedger")==1)
        { enter=true;
          layout.SubToken("$PageLedger","");
        }
        // Only IncomeMode 2 is handled. Any other mode adds no tokens and does not set enter.
        if(DataOption.GetInt32("PageOption")==1&&DataOut.TestValue("IncomeMode"))
        { j=DataOut.GetInt32("IncomeMode");
          switch(j)
          {
            case 2: if(Profile.GetInt32("Annuitize().GuarOnly")==1)
                      layout.SubToken("$AnnGuarOnly");
              layout.SubToken("$AnnCAge",DataIn.GetInt32("ClientAnnAge").ToString());
              layout.SubToken("$AnnCSex",sex[DataPerson.GetInt32("ClientSex")]);
              if(DataIn.TestValue("AnnPeriod")) layout.SubToken("$AnnPeriod",DataIn.GetInt32("AnnPeriod").ToString());
              if(DataIn.TestValue("JointName"))
              { layout.SubToken("$AnnJoint","");
                layout.SubToken("$AnnJAge",DataIn.GetInt32("JointAnnAge").ToString());
                layout.SubToken("$AnnJSex",sex[DataIn.GetInt32("JointSex")]);
              }
              layout.SubToken("$AnnPayMode",mode[DataIn.GetInt32("ModePay")]);
              layout.SubToken("$GAnnGross",TextForm.SetDollar(DataOut.GetDecimal("GAnnGross"),2));
              layout.SubToken("$GAnnTaxRate",TextForm.SetPercent(DataOut.GetDecimal("GAnnTaxRate"),2));
              layout.SubToken("$GAnnTaxAmount",TextForm.SetDollar(DataOut.GetDecimal("GAnnTaxAmount"),2));
              layout.SubToken("$GAnnNet",TextForm.SetDollar(DataOut.GetDecimal("GAnnNet"),2));
              // Each AnnOption string becomes a token suffix, and its index selects the factor and
              // payout. Option "A" at index 0 sets $GAnnFactorA from GAnnFactor2[0].
              if(DataIn.TestArray("AnnOption"))
              { nbase=DataIn.SizeArray("AnnOption");
                for(i=0;i<nbase;i++)
                { layout.SubToken("$GAnnFactor"+DataIn.GetString("AnnOption",i),TextForm.SetDollar(DataOut.GetDecimal("GAnnFactor2",i),2));
                  layout.SubToken("$GAnnPayout"+DataIn.GetString("AnnOption",i),TextForm.SetDollar(DataOut.GetDecimal("GAnnPayout2",i),2));
                }
              }
              layout.SubToken("$IAnnGross",TextForm.SetDollar(DataOut.GetDecimal("IAnnGross"),2));
              layout.SubToken("$IAnnTaxRate",TextForm.SetPercent(DataOut.GetDecimal("IAnnTaxRate"),2));
              layout.SubToken("$IAnnTaxAmount",TextForm.SetDollar(DataOut.GetDecimal("IAnnTaxAmount"),2));
              layout.SubToken("$IAnnNet",TextForm.SetDollar(DataOut.GetDecimal("IAnnNet"),2));
              if(DataIn.TestArray("AnnOption"))
              { nbase=DataIn.SizeArray("AnnOption");
                for(i=0;i<nbase;i++)
                { layout.SubToken("$IAnnFactor"+DataIn.GetString("AnnOption",i),TextForm.SetDollar(DataOut.GetDecimal("IAnnFactor2",i),2));
                  layout.SubToken("$IAnnPayout"+DataIn.GetString("AnnOption",i),TextForm.SetDollar(DataOut.GetDecimal("IAnnPayout2",i),2));
                }
              }
              if(DataOut.TestValue("OptionDMonths"))
                  layout.SubToken("$OptionDMonths",DataOut.GetInt32("OptionDMonths").ToString());
              enter=true;
              layout.SubToken("$PageIncAnn","");
              break;
          }
        }
        // GraphList is comma-separated. Each graph is drawn 300 pixels high and 300×Ratio wide,
        // for example 450×300 for a Ratio of 1.5, and saved as a PNG temp file. An empty list adds
        // no graph page and leaves enter unchanged.
        if(DataOption.GetInt32("PageGraph")==1)
        { lapsegraph=DataOut.GetString("GraphList");
          if(lapsegraph.Length>0)
          { annarray=lapsegraph.Split(',');
            nbase=annarray.Length;
            for(i=0;i<nbase;i++)
            { graph=new Graph();
              gp=new Packet();
              gp["Graph"]=annarray[i];
              if(DataOption.TestValue("Layout"+annarray[i]))
                gp["Layout"]=DataOption.GetString("Layout"+annarray[i]);
              gp["Theme"]=1;
              ProdGraphLoad.Invoke(RPath,Profile.GetString("ObjGraph"),Profile,DataPerson,DataIn,DataOut,gp,graph);
              temppath=Path.GetTempFileName();
              list.Add(temppath);
              nrati=300;
              nwide=(int)(nrati*(double)graph.Ratio);
              using(Bitmap gb=graph.Draw(nwide,nrati)) gb.Save(temppath,ImageFormat.Png);
              layout.SubToken("$GraphFile"+annarray[i],CanvasEscape.Out(temppath).Replace("\\","\\\\"));
              layout.SubToken("$GraphText"+annarray[i],graph.Description);
            }
            enter=true;
            layout.SubToken("$PageGraph","");
            PagePost++;
          }
        }
        // Thrown when no section was switched on. The finally block still deletes the temp files.
        if(!enter) throw new Exception("Empty output (\"Page...\" indicators all off)");
	      // These run only after every token above has been set.
	      layout.SubToken("$FilePath",CanvasEscape.Out(RPath).Replace("\\","\\\\"));
        layout.DoLogic();
        layout.DoSub();
        // y is how many consecutive years the full ledger shows. A profile value of 0 falls back
        // to 20.
        y=Profile.GetInt32("Age().Years");
        if(y==0) y=20;
        // anno holds the ages in policy years 20 and 30, plus age 95. AgeStart 60 gives 79, 89 and
        // 95.
        anno=new int[] { AgeStart+20-1,AgeStart+30-1,95 };
	    GLapse=DataOut.GetInt32("GLapse");
	    ILapse=DataOut.GetInt32("ILapse");
	      // The first pass (m=0) fills LEDGER_TERM with the guarantee-period years. The second
	      // pass (m=1) fills LEDGER_FULL with the first y years plus the anno ages. With AgeStart
	      // 60, Period 5 and y 20, the term rows are ages 60–64 and the full rows are 60–79, 89
	      // and 95. Both passes need AgeStop above those ages and no earlier ILapse.
	      for(m=0;m<2;m++)
	      { layout.TableClear();
	        n=0;
	        for(i=AgeStart;i<AgeStop;i++)
	        { enter=false;
		        if(m==0&&i<AgeStart+Period) enter=true;
		        if(m==1)
		        { if(i<AgeStart+y||Array.IndexOf(anno,i)>=0) enter=true;	      
		        }
		        if(enter)
		        { file=string.Empty;
			        // Rows after the first y years, which are only the anno ages, start with the
			        // escape \{CursorY,+80\}. Its backslashes are doubled in the literal.
			        if(i>=AgeStart+y) file="\\{CursorY,+80\\} ";
			        // Fields are tilde-separated in a fixed order: policy year, age, surrender
			        // charge, then the value columns. Any change to this order must match the
			        // template table.
			        file+=(i-AgeStart+1).ToString();
			        file+="~"+i.ToString();
			        file+="~"+TextForm.SetPercent(DataOut.GetDecimal("SC",i),0);
			        file+="~"+TextForm.SetReal(DataOut.GetDecimal("AP",i),2);
			        file+="~"+TextForm.SetReal(DataOut.GetDecimal("TP",i),2);
			        file+="~"+TextForm.SetReal(DataOut.GetDecimal("GW",i),2);
			        file+="~"+TextForm.SetPercent(DataOut.GetDecimal("GR",i),2);
			        file+="~"+TextForm.SetReal(DataOut.GetDecimal("GI",i),2);
			        file+="~"+TextForm.SetReal(DataOut.GetDecimal("GAV",i),0);
			        file+="~"+TextForm.SetReal(DataOut.GetDecimal("GSV",i),0);
			        file+="~"+TextForm.SetReal(DataOut.GetDecimal("IW",i),2);
			        file+="~"+TextForm.SetPercent(DataOut.GetDecimal("IR",i),2);
			        file+="~"+TextForm.SetReal(DataOut.GetDecimal("II",i),2);
			        file+="~"+TextForm.SetReal(DataOut.GetDecimal("IAV",i),0);
			        file+="~"+TextForm.SetReal(DataOut.GetDecimal("ISV",i),0);
			        file+="~"+TextForm.SetReal(DataOut.GetDecimal("_GAV",i),0);
			        file+="~"+TextForm.SetReal(DataOut.GetDecimal("_GSV",i),0);
			        file+="~"+TextForm.SetReal(DataOut.GetDecimal("_IAV",i),0);
			        file+="~"+TextForm.SetReal(DataOut.GetDecimal("_ISV",i),0);
			        layout.TableEntry(file);
			        n++;
		        }
		        // Both passes stop after the row for age ILapse, so no later ages appear.
		        if(i==ILapse) break;
	        }
	        if(m==0) key="LEDGER_TERM";
	          else key="LEDGER_FULL";
	        layout.DoTable(key);
	      }
      // Output starts on the page after those already on the shared canvas. A canvas with 4 pages
      // gives PageFrom 5.
      PageFrom=TheCanvas.PageTotal;
      PageFrom++;
      TheCanvas.PageNumber=PageFrom;
      TheCanvas.SetPageSize(PageFrom,new Size(info.PageXSize,info.PageYSize));
      TheCanvas.MarginTop=1440;TheCanvas.MarginBottom=1440;TheCanvas.MarginLeft=1440;TheCanvas.MarginRight=1440;
      TheCanvas.MarginIndent=0;
      TheCanvas.PageMarkBase=PageFrom-1;
      layout.ToCanvas(TheCanvas);
      // PageTo is the last page ToCanvas produced. Only pages PageFrom to PageTo are stamped
      // below.
      PageTo=TheCanvas.PageTotal;
      // The margins and font are switched for stamping so that the header and footer text sits
      // outside the 1440 template margins.
      TheCanvas.MarginTop=0;TheCanvas.MarginBottom=0;TheCanvas.MarginLeft=720;TheCanvas.MarginRight=720;
      TheCanvas.MarginIndent=0;
      TheCanvas.FontName="Arial";TheCanvas.FontSize=11;TheCanvas.FontBold=false;TheCanvas.FontUnder=false;
      TheCanvas.FontItalic=false;TheCanvas.ColorOfText=Color.FromArgb(87,102,127);
      // n is the number of pages added. m excludes the trailing graph page from the "of" count.
      // For example, with n=8, PagePre=1 and PagePost=1, pages 2–8 get the header and pages 1–7
      // get footers numbered 1 of 7 to 7 of 7.
      n=PageTo-PageFrom+1;
      j=1;
      m=n-PagePost;
      for(i=0;i<n;i++)
      { TheCanvas.PageNumber=PageFrom+i;
        if(i+1>PagePre)
        { TheCanvas.CursorY=504;
          TheCanvas.Justify=1;
          TheCanvas.FontSize=12;
          TheCanvas.FontBold=true;
          TheCanvas.PutText(NameCompany);
          TheCanvas.FontBold=false;TheCanvas.NewParagraph();
          TheCanvas.CursorY+=20;
          TheCanvas.FontSize=10;
          TheCanvas.PutText(NameProduct);
          TheCanvas.NewParagraph();
        }
        if(i<n-PagePost)
        { TheCanvas.CursorY=info.PageYSize-1080;
          TheCanvas.Justify=1;TheCanvas.FontSize=9;
          TheCanvas.PutText(cname+", "+caddr+", "+cloca);TheCanvas.NewParagraph();
          TheCanvas.PutText(cwebs);TheCanvas.NewParagraph();
          TheCanvas.PutText(cphon);TheCanvas.NewParagraph();
          TheCanvas.CursorY+=80;
          proofdate=TheCanvas.CursorY.ToString();
          TheCanvas.PutText("This illustration is not complete without all pages.");
          TheCanvas.NewParagraph();
          // Restores the saved line position so the next text starts on the same line as the
          // disclaimer.
          TheCanvas.CursorY=int.Parse(proofdate);
          TheCanvas.Justify=0;
          TheCanvas.PutText(PropDate+", Version "+PropVersion);
          TheCanvas.NewParagraph();
          TheCanvas.CursorY=int.Parse(proofdate);
          TheCanvas.Justify=2;
          TheCanvas.PutText("Page "+j.ToString()+" of "+m.ToString());
          TheCanvas.NewParagraph();j++;
        }
      }
      }
      finally
      { n=list.Count;
	    // Runs whether DoPrint succeeded or threw.
	    for(i=0;i<n;i++) File.Delete((string)list[i]);
      }
      }

      /// <summary>
      /// Sets the token only when the value has non-whitespace text. Empty or whitespace-only
      /// values leave it unset, and a null value throws on Trim.
      /// </summary>
      private void Conditional(Template layout,string tkey,string tdata)
      { if(tdata.Trim().Length!=0) layout.SubToken(tkey,tdata);
      }
  }
}
