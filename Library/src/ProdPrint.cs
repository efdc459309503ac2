using System;

namespace Library
{
	// Base of the print plug-ins: DoPrint lays the illustration of a calculated product out on a Canvas.
	public abstract class ProdPrint
	{
		public string VNum;		// version number
		public string Comment;
		public Packet Info;		// specifics
		public string RPath;	// root folder

		public ProdPrint()
		{
			VNum = String.Empty;
			Comment = String.Empty;
			Info = new Packet();
			RPath = String.Empty;
		}

		public virtual void DoPrint(ProdProfile Profile, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Canvas TheCanvas)
		{
			// to be over-ridden
		}
	}

	// Base of the print plug-ins of the base (non-product) tools.
	public abstract class BasePrint
	{
		public string VNum;
		public string Comment;
		public Packet Info;
		public string RPath;

		public BasePrint()
		{
			VNum = String.Empty;
			Comment = String.Empty;
			Info = new Packet();
			RPath = String.Empty;
		}

		public virtual void DoPrint(Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Canvas TheCanvas)
		{
		}
	}

	// Base of the plug-ins a profile names as "ObjRemote": DoRemote brings a product's remote data up to date.
	public abstract class ProdRemote
	{
		public string VNum;
		public string Comment;
		public Packet Info;
		public string RPath;

		public ProdRemote()
		{
			VNum = String.Empty;
			Comment = String.Empty;
			Info = new Packet();
			RPath = String.Empty;
		}

		public virtual void DoRemote(ProdProfile Profile, Packet DataPerson, Packet DataIn)
		{
		}
	}
}
