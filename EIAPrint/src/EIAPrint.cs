/*
 * Declares the fields of this part of the partial EIAPrint class, a ProdPrint subclass, and a
 * constructor that fills the inherited VNum, Comment and RPath from one AssemblyInfo instance.
 */
using System;
using Library;

namespace EIAPrint {
	public partial class EIAPrint : ProdPrint {
		#region Var

		// Address
	    private string NameCompany;

		// Profile
	    private string NameProduct  ;
	    /// <summary>
	    /// String fields without an initializer start as null, and int fields as 0.
	    /// </summary>
	    private string NameAgent    ;
	    private string NameClient   ;
	    private string PropDate     ;
	    private string PropVersion  ;
	    private string CompIndex    ;
	    private string ProdIndex    ;  
	    private string ProdType     ;
        private int Type = 0; 
        private string TypeIndex    ;  
        private bool NonMVA = false;
        private bool NoDR = false;

        // Option
        private string CalcMethod0;
        /// <summary>
        /// Five parallel slots, indexed 0 through 4, each pair a calculation-method string and a
        /// method name with a Packet of the same index.
        /// </summary>
        private string CalcMethod1;
        private string CalcMethod2;
        private string CalcMethod3;
        private string CalcMethod4;
        private string MethodName0;
        private string MethodName1;
        private string MethodName2;
        private string MethodName3;
        private string MethodName4;
        private Packet Strategy0;
        private Packet Strategy1;
        private Packet Strategy2;
        private Packet Strategy3;
        private Packet Strategy4;

        // Basic
	    private string FormNumber  ;
	    private string StateCode   ;
	    private string StateName   ;
	    private int    AgeStart    ;
	    private int    AgeStop     ;
	    private int    AgeExpire   ;
        private bool BOY = false;
        private bool Flexible = false;
        private bool Withdrawal = false;
	    private int    Period      ;
        private bool IsMVA;
	    private int    GLapse      ;
        private int ILapse = 0;
        
	    /// <summary>
	    /// The page fields have no initializer, so each starts at 0.
	    /// </summary>
	    private int PageFrom;
	    private int PageTo  ;
	    private int PagePre ;
	    private int PagePost;
        
		private string specific;

		#endregion
		#region Construction

		public EIAPrint() {
			AssemblyInfo v = new AssemblyInfo();

			VNum		= v.Version.ToString();
			Comment		= v.Description;
			RPath		= v.RPath;
			// This overwrites the assembly version assigned above, so after construction VNum is
			// always "13".
			VNum = "13";
		}

		#endregion
	}
}
