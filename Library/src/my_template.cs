namespace Library
{
	/// <summary>The choices of a date field: its display style and the kinds of its lower and upper limits.</summary>
	public class my_template
	{
		public enum DateStyle
		{
			Short,
			Long,
			Custom
		}

		public enum MinValueType
		{
			None,
			Value,
			Today
		}

		public enum MaxValueType
		{
			None,
			Value,
			Today
		}
	}
}
