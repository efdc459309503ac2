namespace Library
{
	/// <summary>One entry of a pick list: the text shown and the data it stands for.</summary>
	public class DataListItem
	{
		public string text;
		public object data;

		public DataListItem(string text, object data)
		{
			this.text = text;
			this.data = data;
		}

		public override string ToString()
		{
			return text;
		}
	}
}
