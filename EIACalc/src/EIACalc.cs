using System;
using System.Collections;
using Library;
using LibraryAge = Library.PersonAge;
namespace EIACalc {
	public partial class EIACalc : Library.ProdCalc {
		// declare members
		private bool				can_message;							// Mechanism to prevent repeat messages
		private Debug				TheDebug;								// Debug object library
		private Rate				TheRate;
		// Declare arraylists; for historical rates estimation
		private ArrayList			HistorySP500;							// List of historical products
		private ArrayList			HistoryGLD;								// List of historical products
		// Declare hashtables. Used for product parameter overrides.
		private Hashtable			Override;
		// Declare variables. Private stuff.
		private DateTime					Today;							// Today's date
		private DateTime					DateOfProposal;					// Date of proposal; not sure this is useful
		private string						StateCode;						// State code
		private string						StateName;						// State name
		private string						specific;						// Holds values associated with annotated contracts
		// Fund type content
		private string						ProdIndex;
		private string						ProdCompany;
		// Set timing and freqency of premium collection
		private int[]						Frequency		= new int[4];
		// Designates whether any premium of interest is collected at the beginning of the year (default is end of year)
		private bool						BOY;											// Begin of year process
		// Key values: dates and ages
		private DateTime					DateOfStart;									// Start of purchase year
		private DateTime					DateOfStop;										// End of purchase year
		private DateTime					DateOfRoof;										// Six years from start
		private DateTime					DateOfMin;										// Date minimum discussed
		private DateTime					DateOfMax;										// Date maximum discussed
		private int							AgeStart;										// Not sure why this is stored
		private int							AgeStop;										// Not sure why this is stored
		private int							AgeExpire;										// Expiration age
		private int							Sex;											// Sex of insured
		private int							Type;
		private string[]					IndexType		= new string[2];				// Designates benchmark type
		private string[]					IndexMode		= new string[4];				// Designates crediting mode
		// Keys for dates
		private DateTime					DateOfHistory;
		private bool						NonMVA;											// Special case for MYGA
		private bool						NoDR;											// Special case for MYGA
		// Declare variables. Private stuff.
		private string						CalcMethod0;
		private string						CalcMethod1;
		private string						CalcMethod2;
		private string						CalcMethod3;
		private string						CalcMethod4;
		private string						MethodName0;
		private string						MethodName1;
		private string						MethodName2;
		private string						MethodName3;
		private string						MethodName4;
		private Packet						Strategy0;			// Packet object for strategy 0
		private Packet						Strategy1;			// Packet object for strategy 1
		private Packet						Strategy2;			// Packet object for strategy 2
		private Packet						Strategy3;			// Packet object for strategy 3
		private Packet						Strategy4;			// Packet object for strategy 4
		// Key rates used for projection produced in one of two modes, knows as AV derived or not
		private decimal						GRateDeclared;				// Fixed account rate
		private decimal						GRateIndexed0Fixed;			// Fixed segment fixed interest rate
		private decimal						GRateIndexed0Part;			// Fixed segment participation rate
		private decimal						GRateIndexed0Spread;		// Fixed segment base cap spread rate
		private decimal						GRateIndexed0BaseInt;		// Fixed segment base cap interest rate
		private decimal						GRateIndexed0Base;			// Fixed segment base cap spread rate
		private decimal						GRateIndexed0CapInt;		// Fixed segment base cap interest cap
		private decimal						GRateIndexed0Cap;			// Fixed segment base cap declared rate cap
		private decimal						GRateIndexed0CapBail;		// Fixed segment base cap policy rate cap
		private decimal						GRateIndexed0Guar;			// Fixed segment guaranteed rate
		private bool						GRateIndexed0Zero;			// Fixed segment zero floor switch
		private decimal						GRateIndexed1Fixed;			// Fixed segment fixed interest rate
		private decimal						GRateIndexed1Part;			// Fixed segment participation rate
		private decimal						GRateIndexed1Spread;		// Fixed segment base cap spread rate
		private decimal						GRateIndexed1BaseInt;		// Fixed segment base cap interest rate
		private decimal						GRateIndexed1Base;			// Fixed segment base cap spread rate
		private decimal						GRateIndexed1CapInt;		// Fixed segment base cap interest cap
		private decimal						GRateIndexed1Cap;			// Fixed segment base cap declared rate cap
		private decimal						GRateIndexed1CapBail;		// Fixed segment base cap policy rate cap
		private decimal						GRateIndexed1Guar;			// Fixed segment guaranteed rate
		private bool						GRateIndexed1Zero;			// Fixed segment zero floor switch
		private decimal						GRateIndexed2Fixed;			// Fixed segment fixed interest rate
		private decimal						GRateIndexed2Part;			// Fixed segment participation rate
		private decimal						GRateIndexed2Spread;		// Fixed segment base cap spread rate
		private decimal						GRateIndexed2BaseInt;		// Fixed segment base cap interest rate
		private decimal						GRateIndexed2Base;			// Fixed segment base cap spread rate
		private decimal						GRateIndexed2CapInt;		// Fixed segment base cap interest cap
		private decimal						GRateIndexed2Cap;			// Fixed segment base cap declared rate cap
		private decimal						GRateIndexed2CapBail;		// Fixed segment base cap policy rate cap
		private decimal						GRateIndexed2Guar;			// Fixed segment guaranteed rate
		private bool						GRateIndexed2Zero;			// Fixed segment zero floor switch
		private decimal						GRateIndexed3Fixed;			// Fixed segment fixed interest rate
		private decimal						GRateIndexed3Part;			// Fixed segment participation rate
		private decimal						GRateIndexed3Spread;		// Fixed segment base cap spread rate
		private decimal						GRateIndexed3BaseInt;		// Fixed segment base cap interest rate
		private decimal						GRateIndexed3Base;			// Fixed segment base cap spread rate
		private decimal						GRateIndexed3CapInt;		// Fixed segment base cap interest cap
		private decimal						GRateIndexed3Cap;			// Fixed segment base cap declared rate cap
		private decimal						GRateIndexed3CapBail;		// Fixed segment base cap policy rate cap
		private decimal						GRateIndexed3Guar;			// Fixed segment guaranteed rate
		private bool						GRateIndexed3Zero;			// Fixed segment zero floor switch
		private decimal						GRateIndexed4Fixed;			// Fixed segment fixed interest rate
		private decimal						GRateIndexed4Part;			// Fixed segment participation rate
		private decimal						GRateIndexed4Spread;		// Fixed segment base cap spread rate
		private decimal						GRateIndexed4BaseInt;		// Fixed segment base cap interest rate
		private decimal						GRateIndexed4Base;			// Fixed segment base cap spread rate
		private decimal						GRateIndexed4CapInt;		// Fixed segment base cap interest cap
		private decimal						GRateIndexed4Cap;			// Fixed segment base cap declared rate cap
		private decimal						GRateIndexed4CapBail;		// Fixed segment base cap policy rate cap
		private decimal						GRateIndexed4Guar;			// Fixed segment guaranteed rate
		private bool						GRateIndexed4Zero;			// Fixed segment zero floor switch
		private decimal						IRateDeclared;				// Fixed account rate
		private decimal						IRateIndexed0Fixed;			// Fixed segment fixed interest rate
		private decimal						IRateIndexed0Part;			// Fixed segment participation rate
		private decimal						IRateIndexed0Spread;		// Fixed segment base cap spread rate
		private decimal						IRateIndexed0BaseInt;		// Fixed segment base cap interest rate
		private decimal						IRateIndexed0Base;			// Fixed segment base cap spread rate
		private decimal						IRateIndexed0CapInt;		// Fixed segment base cap interest cap
		private decimal						IRateIndexed0Cap;			// Fixed segment base cap declared rate cap
		private decimal						IRateIndexed0CapBail;		// Fixed segment base cap policy rate cap
		private decimal						IRateIndexed0Guar;			// Fixed segment guaranteed rate
		private bool						IRateIndexed0Zero;			// Fixed segment zero floor switch
		private decimal						IRateIndexed1Fixed;			// Fixed segment fixed interest rate
		private decimal						IRateIndexed1Part;			// Fixed segment participation rate
		private decimal						IRateIndexed1Spread;		// Fixed segment base cap spread rate
		private decimal						IRateIndexed1BaseInt;		// Fixed segment base cap interest rate
		private decimal						IRateIndexed1Base;			// Fixed segment base cap spread rate
		private decimal						IRateIndexed1CapInt;		// Fixed segment base cap interest cap
		private decimal						IRateIndexed1Cap;			// Fixed segment base cap declared rate cap
		private decimal						IRateIndexed1CapBail;		// Fixed segment base cap policy rate cap
		private decimal						IRateIndexed1Guar;			// Fixed segment guaranteed rate
		private bool						IRateIndexed1Zero;			// Fixed segment zero floor switch
		private decimal						IRateIndexed2Fixed;			// Fixed segment fixed interest rate
		private decimal						IRateIndexed2Part;			// Fixed segment participation rate
		private decimal						IRateIndexed2Spread;		// Fixed segment base cap spread rate
		private decimal						IRateIndexed2BaseInt;		// Fixed segment base cap interest rate
		private decimal						IRateIndexed2Base;			// Fixed segment base cap spread rate
		private decimal						IRateIndexed2CapInt;		// Fixed segment base cap interest cap
		private decimal						IRateIndexed2Cap;			// Fixed segment base cap declared rate cap
		private decimal						IRateIndexed2CapBail;		// Fixed segment base cap policy rate cap
		private decimal						IRateIndexed2Guar;			// Fixed segment guaranteed rate
		private bool						IRateIndexed2Zero;			// Fixed segment zero floor switch
		private decimal						IRateIndexed3Fixed;			// Fixed segment fixed interest rate
		private decimal						IRateIndexed3Part;			// Fixed segment participation rate
		private decimal						IRateIndexed3Spread;		// Fixed segment base cap spread rate
		private decimal						IRateIndexed3BaseInt;		// Fixed segment base cap interest rate
		private decimal						IRateIndexed3Base;			// Fixed segment base cap spread rate
		private decimal						IRateIndexed3CapInt;		// Fixed segment base cap interest cap
		private decimal						IRateIndexed3Cap;			// Fixed segment base cap declared rate cap
		private decimal						IRateIndexed3CapBail;		// Fixed segment base cap policy rate cap
		private decimal						IRateIndexed3Guar;			// Fixed segment guaranteed rate
		private bool						IRateIndexed3Zero;			// Fixed segment zero floor switch
		private decimal						IRateIndexed4Fixed;			// Fixed segment fixed interest rate
		private decimal						IRateIndexed4Part;			// Fixed segment participation rate
		private decimal						IRateIndexed4Spread;		// Fixed segment base cap spread rate
		private decimal						IRateIndexed4BaseInt;		// Fixed segment base cap interest rate
		private decimal						IRateIndexed4Base;			// Fixed segment base cap spread rate
		private decimal						IRateIndexed4CapInt;		// Fixed segment base cap interest cap
		private decimal						IRateIndexed4Cap;			// Fixed segment base cap declared rate cap
		private decimal						IRateIndexed4CapBail;		// Fixed segment base cap policy rate cap
		private decimal						IRateIndexed4Guar;			// Fixed segment guaranteed rate
		private bool						IRateIndexed4Zero;			// Fixed segment zero floor switch
		private decimal						PercDeclared;				// Fixed account rate
		private decimal						PercIndexed0;				// Crediting percentage, segment 0
		private decimal						PercIndexed1;				// Crediting percentage, segment 1
		private decimal						PercIndexed2;				// Crediting percentage, segment 2
		private decimal						PercIndexed3;				// Crediting percentage, segment 3
		private decimal						PercIndexed4;				// Crediting percentage, segment 4
		private decimal[]					GEscDeclared		= new decimal[10];	// Fixed escalation percentage
		private decimal[]					GEscIndexed0Cap		= new decimal[10];	// Translated declared rate escalation percentage, segment 0
		private decimal[]					GEscIndexed1Cap		= new decimal[10];	// Translated declared rate escalation percentage, segment 1
		private decimal[]					GEscIndexed2Cap		= new decimal[10];	// Translated declared rate escalation percentage, segment 2
		private decimal[]					GEscIndexed3Cap		= new decimal[10];	// Translated declared rate escalation percentage, segment 3
		private decimal[]					GEscIndexed4Cap		= new decimal[10];	// Translated declared rate escalation percentage, segment 4
		private decimal[]					IEscDeclared		= new decimal[10];
		private decimal[]					IEscIndexed0Cap		= new decimal[10];
		private decimal[]					IEscIndexed1Cap		= new decimal[10];
		private decimal[]					IEscIndexed2Cap		= new decimal[10];
		private decimal[]					IEscIndexed3Cap		= new decimal[10];
		private decimal[]					IEscIndexed4Cap		= new decimal[10];
		// Create vector of premiums
		private decimal						Premium				= new decimal();	// Initial premium
		private bool						Flexible			= new bool();		// Designates flexible premium mode
		private int							ModePrem			= new int();		// Designates premium withdrawal type
		private int							ModeWith;
		private string						WithType;
		private int							IncomeMode			= new int();		// Designates income mode
		private int							Period				= new int();		// Time diff in months for periodic payments
		private int							GYearsDeclared		= new int();		// Not sure why this is saved
		private int							GYearsIndexed		= new int();		// Not sure why this is saved
		private int							Principal			= new int();		// For bond comparison
		// Keys for MVA
		private bool						IsMVA				= new bool();		// Designates MVA product
		private decimal						MVA_A				= new decimal();	// MVA calculation parameter
		private decimal						MVA_B				= new decimal();	// MVA calculation parameter
		// Keys for minimum calc
		private bool						HasMinimum			= new bool();		// Designates has minimum switch
		private decimal						MPerc				= new decimal();	// Not sure why this is saved
		private decimal						MRate				= new decimal();	// Not sure why this is saved
		private int							MSurrCharge			= new int();		// Not sure why this is saved
		private decimal[]					MP					= new decimal[135];
		private decimal[]					MW					= new decimal[135];
		// Keys for various bonuses
		private decimal						RateBonusRate		= new decimal();
		private int							RateBonusYears		= new int();
		private decimal						PremBonusRate		= new decimal();
		private int							PremBonusYears		= new int();
		private decimal						TierBonusRate		= new decimal();
		private decimal						TierBonusAmount		= new decimal();
		private decimal						AnnBonusRate		= new decimal();
		private int							AnnBonusYear		= new int();
		private decimal						MinBalance			= new decimal();
		// Keys for free mode calculations; switch for free partial calcs
		private int							FreeMode			= new int();
		private decimal						FreeRate			= new decimal();
		private int							FreeTotal			= new int();
		private int							FreeYear			= new int();
		// Keys for LIBR calculations
		private LIBRList					MyList;
		private LIBRItem					MyItem;
		private ArrayList					LIBROption			= new ArrayList();
		private int							LIBRMode;
		private int							LIBRAge				= new int();
		private int							LIBRYear			= new int();
		private bool						LIBRNow				= new bool();
		private int							LIBRSpouseAge		= new int();
		private int							LIBRInsuredAge		= new int();
		// Keys for tax calculations
		private decimal						TaxIn				= new decimal();
		private decimal						TaxOut				= new decimal();
		private decimal						NetIn				= new decimal();
		private decimal						NetOut				= new decimal();
		// Keys for lapse calculations
		private int							GLapse				= new int();
		private int							ILapse				= new int();
		// Beginning of projection values
		private decimal						BOP_GDAV			= new decimal();
		private decimal						BOP_IDAV			= new decimal();
		private decimal						BOP_GI0AV			= new decimal();
		private decimal						BOP_II0AV			= new decimal();
		private decimal						BOP_GI1AV			= new decimal();
		private decimal						BOP_II1AV			= new decimal();
		private decimal						BOP_GI2AV			= new decimal();
		private decimal						BOP_II2AV			= new decimal();
		private decimal						BOP_GI3AV			= new decimal();
		private decimal						BOP_II3AV			= new decimal();
		private decimal						BOP_GI4AV			= new decimal();
		private decimal						BOP_II4AV			= new decimal();
		private decimal						BOP_GTAV			= new decimal();
		private decimal						BOP_ITAV			= new decimal();
		private decimal						BOP_GTSV			= new decimal();
		private decimal						BOP_ITSV			= new decimal();
		private decimal						BOP_GTRV			= new decimal();
		private decimal						BOP_ITRV			= new decimal();
		private decimal						BOP_GTDB			= new decimal();
		private decimal						BOP_ITDB			= new decimal();
		private decimal						BOP_GMSV			= new decimal();
		private decimal						BOP_IMSV			= new decimal();
		// Keys for 101035
		private decimal						_35_TP				= new decimal();
		private decimal						_35_MAV				= new decimal();
		// Surrender keys
		private int							SurrMode			= new int();
		private int							SurrYears			= new int();
		private int							years_0				= new int();
		private int							years_1				= new int();
		private int							years_2				= new int();
		private int							years_3				= new int();
		private int							years_4				= new int();
		// Vectors: ages
		private decimal[]					ADP					= new decimal[115];
		private decimal[]					_ADP				= new decimal[115];
		private decimal[]					AI0P				= new decimal[115];
		private decimal[]					_AI0P				= new decimal[115];
		private decimal[]					AI1P				= new decimal[115];
		private decimal[]					_AI1P				= new decimal[115];
		private decimal[]					AI2P				= new decimal[115];
		private decimal[]					_AI2P				= new decimal[115];
		private decimal[]					AI3P				= new decimal[115];
		private decimal[]					_AI3P				= new decimal[115];
		private decimal[]					AI4P				= new decimal[115];
		private decimal[]					_AI4P				= new decimal[115];
		private decimal[]					AP					= new decimal[115];
		private decimal[]					_AP					= new decimal[115];
		private decimal[]					TP					= new decimal[115];
		private decimal[]					_TP					= new decimal[115];
		// =====================================Declared===========================================
			private decimal[]					GDR					= new decimal[115];		// Declared value: Rate
			private decimal[]					_GDR				= new decimal[115];

			private decimal[]					GDAV				= new decimal[115];		// Declared value: Account value
			private decimal[]					_GDAV				= new decimal[115];

			private decimal[]					GDW					= new decimal[115];		// Declared value: Withdrawal
			private decimal[]					_GDW				= new decimal[115];

			private decimal[]					GDI					= new decimal[115];		// Declared value: Income billing
			private decimal[]					_GDI				= new decimal[115];

			private decimal[]					GDRB				= new decimal[115];		// Declared value: Rider billing
			private decimal[]					_GDRB				= new decimal[115];

			private decimal[]					GDCR				= new decimal[115];		// Declared value: Crediting rate
			private decimal[]					_GDCR				= new decimal[115];
		// ==========================================0==============================================
			private decimal[]					GI0H				= new decimal[115];		// Indexed 0 value: Hypothetical crediting rate
			private decimal[]					_GI0H				= new decimal[115];

			private decimal[]					GI0R				= new decimal[115];		// Indexed 0 value: Hypothetical return rate
			private decimal[]					_GI0R				= new decimal[115];

			private decimal[]					GI0GP				= new decimal[115];		// Indexed 0 value: Hypothetical return rate
			private decimal[]					_GI0GP				= new decimal[115];

			private decimal[]					GI0GM				= new decimal[115];		// Indexed 0 value: Hypothetical return rate
			private decimal[]					_GI0GM				= new decimal[115];

			private decimal[]					GI0AV				= new decimal[115];		// Indexed 0 value: Account value
			private decimal[]					_GI0AV				= new decimal[115];

			private decimal[]					GI0W				= new decimal[115];		// Indexed 0 value: Translated withdrawal or income
			private decimal[]					_GI0W				= new decimal[115];

			private decimal[]					GI0I				= new decimal[115];		// Indexed 0 value: Revised proposed income billing
			private decimal[]					_GI0I				= new decimal[115];

			private decimal[]					GI0RB				= new decimal[115];		// Indexed 0 value: Rider billing
			private decimal[]					_GI0RB				= new decimal[115];

			private decimal[]					GI0CR				= new decimal[115];		// Indexed 0 value: Rider billing
			private decimal[]					_GI0CR				= new decimal[115];
		// ==========================================1==============================================
			private decimal[]					GI1H				= new decimal[115];		// Indexed 1 value: Hypothetical crediting rate
			private decimal[]					_GI1H				= new decimal[115];

			private decimal[]					GI1R				= new decimal[115];		// Indexed 1 value: Hypothetical return rate
			private decimal[]					_GI1R				= new decimal[115];

			private decimal[]					GI1GP				= new decimal[115];		// Indexed 1 value: Hypothetical return rate
			private decimal[]					_GI1GP				= new decimal[115];

			private decimal[]					GI1GM				= new decimal[115];		// Indexed 1 value: Hypothetical return rate
			private decimal[]					_GI1GM				= new decimal[115];

			private decimal[]					GI1AV				= new decimal[115];		// Indexed 1 value: Account value
			private decimal[]					_GI1AV				= new decimal[115];

			private decimal[]					GI1W				= new decimal[115];		// Indexed 1 value: Translated withdrawal or income
			private decimal[]					_GI1W				= new decimal[115];

			private decimal[]					GI1I				= new decimal[115];		// Indexed 1 value: Revised proposed income billing
			private decimal[]					_GI1I				= new decimal[115];

			private decimal[]					GI1RB				= new decimal[115];		// Indexed 1 value: Rider billing
			private decimal[]					_GI1RB				= new decimal[115];

			private decimal[]					GI1CR				= new decimal[115];		// Indexed 1 value: Rider billing
			private decimal[]					_GI1CR				= new decimal[115];
		// ==========================================2==============================================
			private decimal[]					GI2H				= new decimal[115];		// Indexed 2 value: Hypothetical crediting rate
			private decimal[]					_GI2H				= new decimal[115];

			private decimal[]					GI2R				= new decimal[115];		// Indexed 2 value: Hypothetical return rate
			private decimal[]					_GI2R				= new decimal[115];

			private decimal[]					GI2GP				= new decimal[115];		// Indexed 2 value: Hypothetical return rate
			private decimal[]					_GI2GP				= new decimal[115];

			private decimal[]					GI2GM				= new decimal[115];		// Indexed 2 value: Hypothetical return rate
			private decimal[]					_GI2GM				= new decimal[115];

			private decimal[]					GI2AV				= new decimal[115];		// Indexed 2 value: Account value
			private decimal[]					_GI2AV				= new decimal[115];

			private decimal[]					GI2W				= new decimal[115];		// Indexed 2 value: Translated withdrawal or income
			private decimal[]					_GI2W				= new decimal[115];

			private decimal[]					GI2I				= new decimal[115];		// Indexed 2 value: Revised proposed income billing
			private decimal[]					_GI2I				= new decimal[115];

			private decimal[]					GI2RB				= new decimal[115];		// Indexed 2 value: Rider billing
			private decimal[]					_GI2RB				= new decimal[115];

			private decimal[]					GI2CR				= new decimal[115];		// Indexed 2 value: Rider billing
			private decimal[]					_GI2CR				= new decimal[115];
		// ==========================================3==============================================
			private decimal[]					GI3H				= new decimal[115];		// Indexed 3 value: Hypothetical crediting rate
			private decimal[]					_GI3H				= new decimal[115];

			private decimal[]					GI3R				= new decimal[115];		// Indexed 3 value: Hypothetical return rate
			private decimal[]					_GI3R				= new decimal[115];

			private decimal[]					GI3GP				= new decimal[115];		// Indexed 3 value: Hypothetical return rate
			private decimal[]					_GI3GP				= new decimal[115];

			private decimal[]					GI3GM				= new decimal[115];		// Indexed 3 value: Hypothetical return rate
			private decimal[]					_GI3GM				= new decimal[115];

			private decimal[]					GI3AV				= new decimal[115];		// Indexed 3 value: Account value
			private decimal[]					_GI3AV				= new decimal[115];

			private decimal[]					GI3W				= new decimal[115];		// Indexed 3 value: Translated withdrawal or income
			private decimal[]					_GI3W				= new decimal[115];

			private decimal[]					GI3I				= new decimal[115];		// Indexed 3 value: Revised proposed income billing
			private decimal[]					_GI3I				= new decimal[115];

			private decimal[]					GI3RB				= new decimal[115];		// Indexed 3 value: Rider billing
			private decimal[]					_GI3RB				= new decimal[115];

			private decimal[]					GI3CR				= new decimal[115];		// Indexed 3 value: Rider billing
			private decimal[]					_GI3CR				= new decimal[115];
		// ==========================================4==============================================
			private decimal[]					GI4H				= new decimal[115];		// Indexed 4 value: Hypothetical crediting rate
			private decimal[]					_GI4H				= new decimal[115];

			private decimal[]					GI4R				= new decimal[115];		// Indexed 4 value: Hypothetical return rate
			private decimal[]					_GI4R				= new decimal[115];

			private decimal[]					GI4GP				= new decimal[115];		// Indexed 4 value: Hypothetical return rate
			private decimal[]					_GI4GP				= new decimal[115];

			private decimal[]					GI4GM				= new decimal[115];		// Indexed 4 value: Hypothetical return rate
			private decimal[]					_GI4GM				= new decimal[115];

			private decimal[]					GI4AV				= new decimal[115];		// Indexed 4 value: Account value
			private decimal[]					_GI4AV				= new decimal[115];

			private decimal[]					GI4W				= new decimal[115];		// Indexed 4 value: Translated withdrawal or income
			private decimal[]					_GI4W				= new decimal[115];

			private decimal[]					GI4I				= new decimal[115];		// Indexed 4 value: Revised proposed income billing
			private decimal[]					_GI4I				= new decimal[115];

			private decimal[]					GI4RB				= new decimal[115];		// Indexed 4 value: Rider billing
			private decimal[]					_GI4RB				= new decimal[115];

			private decimal[]					GI4CR				= new decimal[115];		// Indexed 4 value: Rider billing
			private decimal[]					_GI4CR				= new decimal[115];
		// ==========================================sum==============================================
			private decimal[]					GW					= new decimal[115];		// Summed value: Withdrawal
			private decimal[]					_GW					= new decimal[115];

			private decimal[]					GI					= new decimal[115];		// Summed value: Income billing
			private decimal[]					_GI					= new decimal[115];

			private decimal[]					GRR					= new decimal[115];		// Summed value: Rate
			private decimal[]					_GRR				= new decimal[115];

			private decimal[]					GRB					= new decimal[115];		// Summed value: Rider billing
			private decimal[]					_GRB				= new decimal[115];

			private decimal[]					GCR					= new decimal[115];		// Summed value: Rider billing
			private decimal[]					_GCR				= new decimal[115];
		// ===================================Cash===========================================
			private decimal[]					GTAV				= new decimal[115];		// Cash value: Account value
			private decimal[]					_GTAV				= new decimal[115];

			private decimal[]					GTMVA				= new decimal[115];		// Cash value: MVA value
			private decimal[]					_GTMVA				= new decimal[115];

			private decimal[]					GTFWA				= new decimal[115];		// Cash value: Amount from the free corridor
			private decimal[]					_GTFWA				= new decimal[115];

			private decimal[]					GTSC				= new decimal[115];		// Cash value: Surrender charge
			private decimal[]					_GTSC				= new decimal[115];

			private decimal[]					GTSV				= new decimal[115];		// Surrender value: Account value
			private decimal[]					_GTSV				= new decimal[115];

			private decimal[]					GTSV0				= new decimal[115];		// Surrender value: Pre expiree
			private decimal[]					_GTSV0				= new decimal[115];

			private decimal[]					GTSV1				= new decimal[115];		// Surrender value: Post expiree
			private decimal[]					_GTSV1				= new decimal[115];

			private decimal[]					GTRV				= new decimal[115];		// Residual value: Account value
			private decimal[]					_GTRV				= new decimal[115];

			private decimal[]					GTDB				= new decimal[115];		// Death value: Account value
			private decimal[]					_GTDB				= new decimal[115];
		// ===========================================Fund==========================================
			private decimal[]					GFAV				= new decimal[115];		// Fund value: Account value
			private decimal[]					_GFAV				= new decimal[115];

			private decimal[]					GFSV				= new decimal[115];		// Fund value: Surrender value
			private decimal[]					_GFSV				= new decimal[115];
		// ======================================Other==============================================
			private decimal[]					GROP				= new decimal[115];		// Reserve
			private decimal[]					_GROP				= new decimal[115];

			private decimal[]					GMSV				= new decimal[115];		// Measurement
			private decimal[]					_GMSV				= new decimal[115];

			private decimal[]					GBBA				= new decimal[115];		// Benefit Base AV
			private decimal[]					_GBBA				= new decimal[115];

			private decimal[]					GDBR				= new decimal[115];		// Death Benefit Rider
			private decimal[]					_GDBR				= new decimal[115];

			private decimal[]					GDB0				= new decimal[115];		// Death Benefit 0
			private decimal[]					_GDB0				= new decimal[115];

			private decimal[]					GDB1				= new decimal[115];		// Death Benefit 1
			private decimal[]					_GDB1				= new decimal[115];

			private decimal[]					SPH					= new decimal[115];		// S&P500 History
			private decimal[]					SPGP				= new decimal[115];		// S&P500 rate annual positive
			private decimal[]					SPGM				= new decimal[115];		// S&P500 rate annual negative

			private decimal[]					SC					= new decimal[115];		// Surrender charge percentage

		// ====================================Declared===========================================
			private decimal[]					IDR					= new decimal[115];		// Declared value: Rate
			private decimal[]					_IDR				= new decimal[115];

			private decimal[]					IDAV				= new decimal[115];		// Declared value: Account value
			private decimal[]					_IDAV				= new decimal[115];

			private decimal[]					IDW					= new decimal[115];		// Declared value: Withdrawal
			private decimal[]					_IDW				= new decimal[115];

			private decimal[]					IDI					= new decimal[115];		// Declared value: Income billing
			private decimal[]					_IDI				= new decimal[115];

			private decimal[]					IDRB				= new decimal[115];		// Declared value: Rider billing
			private decimal[]					_IDRB				= new decimal[115];

			private decimal[]					IDCR				= new decimal[115];		// Declared value: Crediting rate
			private decimal[]					_IDCR				= new decimal[115];
		// ==========================================0==============================================
			private decimal[]					II0H				= new decimal[115];		// Indexed 0 value: Hypothetical crediting rate
			private decimal[]					_II0H				= new decimal[115];

			private decimal[]					II0R				= new decimal[115];		// Indexed 0 value: Hypothetical return rate
			private decimal[]					_II0R				= new decimal[115];

			private decimal[]					II0GP				= new decimal[115];		// Indexed 0 value: Hypothetical return rate
			private decimal[]					_II0GP				= new decimal[115];

			private decimal[]					II0GM				= new decimal[115];		// Indexed 0 value: Hypothetical return rate
			private decimal[]					_II0GM				= new decimal[115];

			private decimal[]					II0AV				= new decimal[115];		// Indexed 0 value: Account value
			private decimal[]					_II0AV				= new decimal[115];

			private decimal[]					II0W				= new decimal[115];		// Indexed 0 value: Translated withdrawal or income
			private decimal[]					_II0W				= new decimal[115];

			private decimal[]					II0I				= new decimal[115];		// Indexed 0 value: Revised proposed income billing
			private decimal[]					_II0I				= new decimal[115];

			private decimal[]					II0RB				= new decimal[115];		// Indexed 0 value: Rider billing
			private decimal[]					_II0RB				= new decimal[115];

			private decimal[]					II0CR				= new decimal[115];		// Indexed 0 value: Rider billing
			private decimal[]					_II0CR				= new decimal[115];
		// ==========================================1==============================================
			private decimal[]					II1H				= new decimal[115];		// Indexed 1 value: Hypothetical crediting rate
			private decimal[]					_II1H				= new decimal[115];

			private decimal[]					II1R				= new decimal[115];		// Indexed 1 value: Hypothetical return rate
			private decimal[]					_II1R				= new decimal[115];

			private decimal[]					II1GP				= new decimal[115];		// Indexed 1 value: Hypothetical return rate
			private decimal[]					_II1GP				= new decimal[115];

			private decimal[]					II1GM				= new decimal[115];		// Indexed 1 value: Hypothetical return rate
			private decimal[]					_II1GM				= new decimal[115];

			private decimal[]					II1AV				= new decimal[115];		// Indexed 1 value: Account value
			private decimal[]					_II1AV				= new decimal[115];

			private decimal[]					II1W				= new decimal[115];		// Indexed 1 value: Translated withdrawal or income
			private decimal[]					_II1W				= new decimal[115];

			private decimal[]					II1I				= new decimal[115];		// Indexed 1 value: Revised proposed income billing
			private decimal[]					_II1I				= new decimal[115];

			private decimal[]					II1RB				= new decimal[115];		// Indexed 1 value: Rider billing
			private decimal[]					_II1RB				= new decimal[115];

			private decimal[]					II1CR				= new decimal[115];		// Indexed 1 value: Rider billing
			private decimal[]					_II1CR				= new decimal[115];
		// ==========================================2==============================================
			private decimal[]					II2H				= new decimal[115];		// Indexed 2 value: Hypothetical crediting rate
			private decimal[]					_II2H				= new decimal[115];

			private decimal[]					II2R				= new decimal[115];		// Indexed 2 value: Hypothetical return rate
			private decimal[]					_II2R				= new decimal[115];

			private decimal[]					II2GP				= new decimal[115];		// Indexed 2 value: Hypothetical return rate
			private decimal[]					_II2GP				= new decimal[115];

			private decimal[]					II2GM				= new decimal[115];		// Indexed 2 value: Hypothetical return rate
			private decimal[]					_II2GM				= new decimal[115];

			private decimal[]					II2AV				= new decimal[115];		// Indexed 2 value: Account value
			private decimal[]					_II2AV				= new decimal[115];

			private decimal[]					II2W				= new decimal[115];		// Indexed 2 value: Translated withdrawal or income
			private decimal[]					_II2W				= new decimal[115];

			private decimal[]					II2I				= new decimal[115];		// Indexed 2 value: Revised proposed income billing
			private decimal[]					_II2I				= new decimal[115];

			private decimal[]					II2RB				= new decimal[115];		// Indexed 2 value: Rider billing
			private decimal[]					_II2RB				= new decimal[115];

			private decimal[]					II2CR				= new decimal[115];		// Indexed 2 value: Rider billing
			private decimal[]					_II2CR				= new decimal[115];
		// ==========================================3==============================================
			private decimal[]					II3H				= new decimal[115];		// Indexed 3 value: Hypothetical crediting rate
			private decimal[]					_II3H				= new decimal[115];

			private decimal[]					II3R				= new decimal[115];		// Indexed 3 value: Hypothetical return rate
			private decimal[]					_II3R				= new decimal[115];

			private decimal[]					II3GP				= new decimal[115];		// Indexed 3 value: Hypothetical return rate
			private decimal[]					_II3GP				= new decimal[115];

			private decimal[]					II3GM				= new decimal[115];		// Indexed 3 value: Hypothetical return rate
			private decimal[]					_II3GM				= new decimal[115];

			private decimal[]					II3AV				= new decimal[115];		// Indexed 3 value: Account value
			private decimal[]					_II3AV				= new decimal[115];

			private decimal[]					II3W				= new decimal[115];		// Indexed 3 value: Translated withdrawal or income
			private decimal[]					_II3W				= new decimal[115];

			private decimal[]					II3I				= new decimal[115];		// Indexed 3 value: Revised proposed income billing
			private decimal[]					_II3I				= new decimal[115];

			private decimal[]					II3RB				= new decimal[115];		// Indexed 3 value: Rider billing
			private decimal[]					_II3RB				= new decimal[115];

			private decimal[]					II3CR				= new decimal[115];		// Indexed 3 value: Rider billing
			private decimal[]					_II3CR				= new decimal[115];
		// ==========================================4==============================================
			private decimal[]					II4H				= new decimal[115];		// Indexed 4 value: Hypothetical crediting rate
			private decimal[]					_II4H				= new decimal[115];

			private decimal[]					II4R				= new decimal[115];		// Indexed 4 value: Hypothetical return rate
			private decimal[]					_II4R				= new decimal[115];

			private decimal[]					II4GP				= new decimal[115];		// Indexed 4 value: Hypothetical return rate
			private decimal[]					_II4GP				= new decimal[115];

			private decimal[]					II4GM				= new decimal[115];		// Indexed 4 value: Hypothetical return rate
			private decimal[]					_II4GM				= new decimal[115];

			private decimal[]					II4AV				= new decimal[115];		// Indexed 4 value: Account value
			private decimal[]					_II4AV				= new decimal[115];

			private decimal[]					II4W				= new decimal[115];		// Indexed 4 value: Translated withdrawal or income
			private decimal[]					_II4W				= new decimal[115];

			private decimal[]					II4I				= new decimal[115];		// Indexed 4 value: Revised proposed income billing
			private decimal[]					_II4I				= new decimal[115];

			private decimal[]					II4RB				= new decimal[115];		// Indexed 4 value: Rider billing
			private decimal[]					_II4RB				= new decimal[115];

			private decimal[]					II4CR				= new decimal[115];		// Indexed 4 value: Rider billing
			private decimal[]					_II4CR				= new decimal[115];
		// ==========================================sum==============================================
			private decimal[]					IW					= new decimal[115];		// Summed value: Withdrawal
			private decimal[]					_IW					= new decimal[115];

			private decimal[]					II					= new decimal[115];		// Summed value: Income billing
			private decimal[]					_II					= new decimal[115];

			private decimal[]					IRR					= new decimal[115];		// Summed value: Rate
			private decimal[]					_IRR				= new decimal[115];

			private decimal[]					IRB					= new decimal[115];		// Summed value: Rider billing
			private decimal[]					_IRB				= new decimal[115];

			private decimal[]					ICR					= new decimal[115];		// Summed value: Rider billing
			private decimal[]					_ICR				= new decimal[115];
		// ===================================Cash===========================================
			private decimal[]					ITAV				= new decimal[115];		// Cash value: Account value
			private decimal[]					_ITAV				= new decimal[115];

			private decimal[]					ITMVA				= new decimal[115];		// Cash value: MVA value
			private decimal[]					_ITMVA				= new decimal[115];

			private decimal[]					ITFWA				= new decimal[115];		// Cash value: Amount from the free corridor
			private decimal[]					_ITFWA				= new decimal[115];

			private decimal[]					ITSC				= new decimal[115];		// Cash value: Surrender charge
			private decimal[]					_ITSC				= new decimal[115];

			private decimal[]					ITSV				= new decimal[115];		// Surrender value: Account value
			private decimal[]					_ITSV				= new decimal[115];

			private decimal[]					ITSV0				= new decimal[115];		// Surrender value: Pre expiree
			private decimal[]					_ITSV0				= new decimal[115];

			private decimal[]					ITSV1				= new decimal[115];		// Surrender value: Post expiree
			private decimal[]					_ITSV1				= new decimal[115];

			private decimal[]					ITRV				= new decimal[115];		// Residual value: Account value
			private decimal[]					_ITRV				= new decimal[115];

			private decimal[]					ITDB				= new decimal[115];		// Death value: Account value
			private decimal[]					_ITDB				= new decimal[115];
		// ===========================================Fund==========================================
			private decimal[]					IFAV				= new decimal[115];		// Fund value: Account value
			private decimal[]					_IFAV				= new decimal[115];

			private decimal[]					IFSV				= new decimal[115];		// Fund value: Surrender value
			private decimal[]					_IFSV				= new decimal[115];
		// ======================================Other==============================================
			private decimal[]					IROP				= new decimal[115];		// Reserve
			private decimal[]					_IROP				= new decimal[115];

			private decimal[]					IMSV				= new decimal[115];		// Measurement
			private decimal[]					_IMSV				= new decimal[115];

			private decimal[]					IBBA				= new decimal[115];		// Benefit Base AV
			private decimal[]					_IBBA				= new decimal[115];

			private decimal[]					IDBR				= new decimal[115];		// Death Benefit Rider
			private decimal[]					_IDBR				= new decimal[115];

			private decimal[]					IDB0				= new decimal[115];		// Death Benefit 0
			private decimal[]					_IDB0				= new decimal[115];

			private decimal[]					IDB1				= new decimal[115];		// Death Benefit 1
			private decimal[]					_IDB1				= new decimal[115];

		private int							years_window				= 20;	// For operations having a moving 10-year window
		private int							years_show					= 10;
		private decimal[]					RMD					= new decimal[100];
		public EIACalc() {
			// Load defaults
			AssemblyInfo	A;
			A						= new AssemblyInfo();
			VNum					= A.Version.ToString();
			Comment					= A.Description;
			RPath					= A.RPath;
			VNum					= "16";
		}
	}
}
