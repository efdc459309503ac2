/*
 * Lists four symbol placements, numbered 0 to 3: prefix or suffix, with or without a space.
 */
namespace Library
{
	public enum CustomSymbol
	{
		PrefixSpace					= 0,
		Prefix						= 1,
		Suffix						= 2,
		SpaceSuffix					= 3
	}
}
