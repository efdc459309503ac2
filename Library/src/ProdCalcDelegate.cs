namespace Library
{
	// progress indicator
	public delegate bool CallbackProdCalcProgress(int Percent);
}
