/*
 * Looks up user profile and alias records through WebStore root queries, and reads a cached locale
 * format setting. Each query method has an overload that creates its own WebStore and one that
 * takes a caller's store, so several lookups can share one store. Every query builds a
 * BasicRootQuery holding QueryItems, runs it with Store.RootQuery and then reads root.result. The
 * locale format is read lazily from a resource init file whose name is built in the constructor.
 */
using System;
using System.Text;
using System.Collections;
using System.Web.UI.WebControls;

namespace DataNetWeb
{
	public class WebUser
	{
		private string RPath;
		private string RName;
		private int LocaleFormat;
		
		public WebUser()
		{
			Library.AssemblyInfo file = new Library.AssemblyInfo();
			
			RPath         = file.RPath;
			// LoadLocaleFormat later uses this combined path and file name as the resource to
			// read.
			RName         = RPath  + DataNetWeb.RFile;
			// -1 marks the format as not yet loaded.
			LocaleFormat  = -1;
		}
		
		public int TheFormat
		{
			// Every read calls the loader, but only the first read on this instance actually loads
			// the file.
			get	{ LoadLocaleFormat();
			      return LocaleFormat; } 
		}
		
		public Library.TableBasic QueryNumCompany(string my_number)
		{	WebStore Store = new WebStore();
			return QueryNumCompany(my_number, Store);
		}

		public Library.TableBasic QueryNumCompany(string my_number, WebStore Store)
		{
			// Default to null
			Library.TableBasic my_profile = null;
		
			Library.TableBasic user_profile = Store.GetTable("UserProfile");
			
			// Single quotes are doubled so the number stays inside the quoted literal, e.g. O'Neil
			// becomes 'O''Neil'; a null number becomes empty and only matches profiles with an
			// empty number.
			string q_where = "IsDeleted = 0 AND " +
				"CompanyNumber = '" + (my_number ?? string.Empty).Replace("'", "''") + "'";
			string q_order = string.Empty;
			
			Library.BasicRootQuery root = new Library.BasicRootQuery();
			// The lookup is scoped to the store's own root rather than a caller-supplied one.
			root.root_guid = Store.TheRoot.MyGuid;
			
			root.q_list.Add(new Library.QueryItem(
				user_profile, q_where, q_order));
			
			Store.RootQuery(root);
			
			// If multiple found throw exception
			switch (root.result.Count)
			{
				// No match returns null and more than one throws, so a company number must be
				// unique among non-deleted profiles.
				case 1: my_profile = (Library.TableBasic)root.result[0]; break;
				case 0: break;
				default: throw new Exception(
							"Mutiple UserProfile.CompanyNumber match");
			}
			
			return my_profile;
		}
		
		public Library.TableBasic QueryNumProducer(string my_number)
		{	WebStore Store = new WebStore();
			return QueryNumProducer(my_number, Store);
		}

		public Library.TableBasic QueryNumProducer(string my_number, WebStore Store)
		{
			// Default to null
			Library.TableBasic my_profile = null;
			
			Library.TableBasic user_profile = Store.GetTable("UserProfile");
			
			string q_where = "IsDeleted = 0 AND " +
				"ProducerNumber = '" + (my_number ?? string.Empty).Replace("'", "''") + "'";
			string q_order = string.Empty;
			
			Library.BasicRootQuery root = new Library.BasicRootQuery();
			root.root_guid = Store.TheRoot.MyGuid;
			
			root.q_list.Add(new Library.QueryItem(
				user_profile, q_where, q_order));
			
			Store.RootQuery(root);
			
			// If multiple found throw exception
			switch (root.result.Count)
			{
				// As with company numbers, no match returns null and duplicate producer numbers
				// throw.
				case 1: my_profile = (Library.TableBasic)root.result[0]; break;
				case 0: break;
				default: throw new Exception(
							"Mutiple UserProfile.ProducerNumber match");
			}
			
			return my_profile;
		}
		
		public ArrayList QueryUser(string root_guid, bool keep_deleted)
		{	WebStore Store = new WebStore();
			return QueryUser(root_guid, keep_deleted, Store);
		}

		public ArrayList QueryUser(string root_guid, 
			bool keep_deleted, WebStore Store)
		{
			// Create ArrayList object and root object
			ArrayList result = new ArrayList();
			Library.BasicRootQuery root = new Library.BasicRootQuery();
			// keep_deleted is set on the root and also removes the IsDeleted filter below, so
			// deleted rows are returned only when it is true.
			root.root_guid = root_guid; root.keep_deleted = keep_deleted;
			
			root.q_list.Add(new Library.QueryItem(Store["UserProfile"],
				keep_deleted ? string.Empty : "IsDeleted = 0", "Node",
				new string [] { "Photo" }));
			Store.RootQuery(root);
			
			// Copy Items to ArrayList
			foreach (Library.TableBasic node in root.result) { result.Add(node); }

			return result;
		}
		
		public ArrayList QueryUserAlias(string root_guid, bool keep_deleted)
		{	WebStore Store = new WebStore();
			return QueryUserAlias(root_guid, keep_deleted, Store);
		}

		public ArrayList QueryUserAlias(string root_guid, 
			bool keep_deleted, WebStore Store)
		{
			// Create ArrayList object and root object
			ArrayList result = new ArrayList();
			Library.BasicRootQuery root;

			root = new Library.BasicRootQuery();
			root.root_guid = root_guid; root.keep_deleted = keep_deleted;
			
			root.q_list.Add(new Library.QueryItem(Store["UserProfile"],
				keep_deleted ? string.Empty : "IsDeleted = 0", "Node",
				new string [] { "Photo" }));
			Store.RootQuery(root);
			
			// Copy Items to ArrayList
			foreach (Library.TableBasic node in root.result) { result.Add(node); }

			// A fresh root query is needed for the Alias table; the profile results were already
			// copied out.
			root = new Library.BasicRootQuery();
			root.root_guid = root_guid; root.keep_deleted = keep_deleted;
			
			root.q_list.Add(new Library.QueryItem(Store["Alias"],
				keep_deleted ? string.Empty : "IsDeleted = 0", "Node"));
			Store.RootQuery(root);
			
			// Copy Items to ArrayList
			foreach (Library.TableBasic node in root.result) { result.Add(node); }

			// Sort them by node
			for (int i=result.Count-1; i>0; i--)
			{	for (int j=0; j<i; j++)
				{
					Library.TableBasic t1, t2;
			
					t1 = (Library.TableBasic)result[j];
					t2 = (Library.TableBasic)result[j+1];
				
					// Each table came back ordered by Node on its own, so this bubble sort merges
					// profiles and aliases into one case-insensitive Node order. It swaps only
					// when strictly greater, so equal nodes keep their order; e.g. profile "b"
					// then alias "A" becomes "A", "b".
					if (string.Compare(t1["Node"].GetString(),
						          t2["Node"].GetString(), true) > 0)
					{					
						result[j  ] = t2;
						result[j+1] = t1;									
					}				
				}			
			}			
			
			return result;
		}	
		
		private void LoadLocaleFormat()
		{
			// The -1 sentinel makes the file load happen at most once per instance.
			if (LocaleFormat == -1)
			{
				Library.ResLoad     fr = new Library.ResLoad();
				string        section  = "LocaleFormat.Init";
				Library.InitFile    rf = new Library.InitFile();
				// The resource name is RName and the section joined by "|"; its text is parsed
				// before the LocaleFormat key is read as an integer.
				rf.FileText(fr.LoadString(RName + "|" + section));
				LocaleFormat = rf.GetInt32("LocaleFormat");
			}
		}
	}
}
