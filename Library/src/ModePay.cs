namespace Library
{
	// How often a payment is made; the values index the plug-ins' Frequency tables {1, 2, 4, 12}.
	public enum ModeE
	{
		Annually = 0,
		Semiannually = 1,
		Quarterly = 2,
		Monthly = 3,
	}

	public class ModePay
	{
		public const int Monthly = (int)ModeE.Monthly;
	}

	public class TaxMode
	{
		public const int QualQual = 2;
	}
}
