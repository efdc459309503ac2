using Library;

namespace DataNetUtil
{
	/// <summary>
	/// This class packages the signal that activates a web service.
	/// </summary>
	public class UtilityRemote
	{
		public ProxySetup proxy_setup;
		public string the_url;
		public int the_timeout;
		public string the_gate;
		public string the_key;
		public string name_database;
		public UtilityRemote()
		{
			proxy_setup = null;
			the_url = string.Empty;
			the_timeout = 0;
			the_gate = string.Empty;
			the_key = string.Empty;
			name_database = string.Empty;
		}
	}
}
