using System;

namespace DataNetCommon
{
	// A bar code number: "<system>-<prefix><identity>", the identity padded with zeros to a width.
	public class DataNetBarcode
	{
		public static string Join(string system, string prefix, long identity, int digits)
		{
			return system + "-" + prefix + identity.ToString().PadLeft(digits, '0');
		}

		public static void Split(string code, ref string system, ref string prefix, ref long identity)
		{
			int dash = code.LastIndexOf('-');
			if (dash == -1)
				throw new Exception("DataNetBarcode.Split - Invalid bar code \"" + code + "\"");
			string rest = code.Substring(dash + 1);
			int digit = 0;
			while (digit < rest.Length && !char.IsDigit(rest[digit]))
				digit++;
			if (digit == rest.Length)
				throw new Exception("DataNetBarcode.Split - Invalid bar code \"" + code + "\"");
			system = code.Substring(0, dash);
			prefix = rest.Substring(0, digit);
			identity = long.Parse(rest.Substring(digit));
		}
	}

	// One kind of bar code: its prefix, the table it numbers, the identity field, the number field and a name.
	public class DataNetBarcodeField
	{
		public string the_prefix;
		public string name_table;
		public string field_identity;
		public string field_number;
		public string the_describe;

		public DataNetBarcodeField(string the_prefix, string name_table, string field_identity, string field_number, string the_describe)
		{
			this.the_prefix = the_prefix.Trim();
			this.name_table = name_table.Trim();
			this.field_identity = field_identity.Trim();
			this.field_number = field_number.Trim();
			this.the_describe = the_describe.Trim();
		}
	}
}
