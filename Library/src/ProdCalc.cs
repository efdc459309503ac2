using System;
using Library;

namespace Library
{
    public abstract class ProdCalc
    {
        //-------------------------
        // fields
        //-------------------------

        // general
        public string VNum;   // version number
        public string Comment;
        public Packet Info;     // specifics

        // path
        public string RPath;    // root folder

        // caller
        public CallbackProdCalcProgress Progress;   // calculation progress indicator

        //-------------------------
        // initialize
        //-------------------------

        public ProdCalc()
        {
            // general
            this.VNum = String.Empty;
            this.Comment = String.Empty;
            this.Info = new Packet();

            // path
            this.RPath = String.Empty;

            // caller
            this.Progress = null;
        }

        //-------------------------
        // methods 
        //-------------------------

        public virtual void DoCalc
        (
        ProdProfile Profile,   // profile for this product
        Packet DataPerson, // person we're calculating for
        Packet DataIn,
        Packet DataOut,
        String Action
        )
        {
            // to be over-ridden
        }

		// helper methods for calculations

		// round down
		protected virtual decimal RoundDown(decimal n, int p)
		{
			decimal d = (decimal)Math.Pow(10, (double)p);
			return Math.Floor(n * d) / d;
		}

		// normal round
		protected virtual decimal Round(decimal n, int p)
		{
			return Math.Round(n, p, MidpointRounding.AwayFromZero);
		}

		// round up
		protected virtual decimal RoundUp(decimal n, int p)
		{
			decimal d = (decimal)Math.Pow(10, (double)p);
			return Math.Ceiling(n * d) / d;
		}

		// average
		protected virtual decimal Average(decimal a, decimal b)
		{
			return (a + b) / 2;
		}

	}
}
