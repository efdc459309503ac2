/*
 * Declares callback signatures for percent progress and table reads, plus two markup modes.
 */
namespace Library
{
	public delegate bool BasicQueryProgress(int Percent);
	public delegate void TableBasicEventRead(TableBasic t);

	public enum ChainModeMarkup { Parameters, Data };

	public enum RootModeMarkup{ Parameters, Data };
}
