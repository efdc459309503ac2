using System;
using Library;
// basic system assembly
using System.Windows;
// thunk - convert WPF window to form
using System.Windows.Forms;
// file dialog box
// file utilities
using System.Xml;
// XML document object
using System.Reflection;
// reflection (for GetType and invoke)
// generic list object
using System.Threading;
// threads
// thread parallel
using System.Security.Cryptography;
using System.Text;
// needed for the hash encryption
using System.Security.Cryptography.X509Certificates;

namespace Library
{
	public class ProdCalcLoad
	{
		// ----------------------------------------------------
		// public methods
		// ----------------------------------------------------

		public static string GetInfoXML(string a_dir, string a_name)
		{
			Packet the_packet = ProdCalcLoad.GetInfo(a_dir, a_name);
			return the_packet.MarkupOut(false);
		}

		public static Packet GetInfo(string a_dir, string a_name)
		{
			Packet the_packet = new Packet();
			string the_err = String.Empty;
			string assy_name = a_dir + a_name + ".DLL";
			string class_name = a_name + "." + a_name;

			// build the assembly resolver
			AssemblyResolve assy_resolve = new AssemblyResolve(a_dir);
			AppDomain.CurrentDomain.AssemblyResolve += assy_resolve.EventHandler;

			// get information
			try
			{
				// get the assembly
				Assembly assy = AssemblyUtility.Get(assy_name);

				// get the object
				Type obj_type = assy.GetType(class_name);

				// check for error
				if (obj_type == null)
				{
					the_err = "Cannot find class \"" + a_name + "\" in file \"" + assy_name + "\"";
				}
				else
				{
					// make sure derived from ProdCalc
					if (obj_type.BaseType.FullName == "Library.ProdCalc")
					{
						// get info about the class fields
						FieldInfo vnum = obj_type.GetField("VNum");
						FieldInfo comment = obj_type.GetField("Comment");
						FieldInfo info = obj_type.GetField("Info");

						// try construct
						try
						{
							// get object
							object obj = Activator.CreateInstance(obj_type);

							// get values
							string the_vnum = (string)vnum.GetValue(obj);
							string the_comment = (string)comment.GetValue(obj);
							Packet the_info = (Packet)info.GetValue(obj);

							// set the user items
							the_packet["VNum"] = the_vnum;
							the_packet["Comment"] = the_comment;

							// set the info
							the_packet.Import(the_info);
						}
						catch (Exception ex)
						{
							the_err = "Cannot make class \"" + a_name + "\" {" + ex.GetBaseException().Message + "}";
						}
					}
					else
						the_err = "Class \"" + a_name + "\" was not derived from Library.ProdCalc";
				}
			}
			catch (Exception ex)
			{
				the_err = "Cannot load file \"" + assy_name + "\" {" + ex.GetBaseException().Message + "}";
			}

			// remove resolver
			AppDomain.CurrentDomain.AssemblyResolve -= assy_resolve.EventHandler;

			// throw if error
			if (the_err.Length != 0)
				throw new Exception("ProdCalcLoad.GetInfo - " + the_err);

			// it worked
			return the_packet;
		}

		public static void Invoke
		(
			string a_dir,
			string a_name,
			ProdProfile Profile,
			Packet DataPerson,
			Packet DataIn,
			Packet DataOut,
			string Action
		)
		{
			ProdCalcLoad.Invoke(a_dir, a_name, Profile, DataPerson, DataIn, DataOut, Action, null);
		}

		public static void Invoke
		(
			string a_dir,
			string a_name,
			ProdProfile Profile,
			Packet DataPerson,
			Packet DataIn,
			Packet DataOut,
			string Action,
			CallbackProdCalcProgress f_progress
		)
		{
			string the_err = String.Empty;
			// this will hold whatever error occurs during the process
			string assy_name = a_dir + a_name + ".DLL";
			// this is name of our assembly/DLL that contains the class for calculations
			string class_name = a_name + "." + a_name;
			// the spec for the class in the assembly that we want

			// build the assembly resolver
			AssemblyResolve assy_resolve = new AssemblyResolve(a_dir);
			AppDomain.CurrentDomain.AssemblyResolve += assy_resolve.EventHandler;

			// invoke the calc
			try
			{
				// get the assembly
				Assembly assy = AssemblyUtility.Get(assy_name);

				// get the object
				Type obj_type = assy.GetType(class_name);

				// check for error
				if (obj_type == null)
				{
					the_err = "Cannot find class \"" + a_name + "\" in assembly \"" + assy_name + "\"";
				}
				else
				{
					// make sure derived from ProdCalc
					if (obj_type.BaseType.FullName == "Library.ProdCalc")
					{
						// get info about the class fields
						FieldInfo vnum = obj_type.GetField("VNum");
						FieldInfo comment = obj_type.GetField("Comment");
						FieldInfo rpath = obj_type.GetField("RPath");
						FieldInfo progress = obj_type.GetField("Progress");

						// get info about the class method we want to execute
						MethodInfo docalc = obj_type.GetMethod("DoCalc");

						// try construct
						try
						{
							// get object
							object obj = Activator.CreateInstance(obj_type);

							// set root path
							rpath.SetValue(obj, a_dir);

							// set progress
							if (f_progress != null)
							{
								progress.SetValue(obj, f_progress);
							}

							// try invoking
							try
							{
								// build the args
								object[] args = new object[5];
								args[0] = Profile;
								args[1] = DataPerson;
								args[2] = DataIn;
								args[3] = DataOut;
								args[4] = Action;

								// do the calc
								docalc.Invoke(obj, args);
							}
							catch (Exception ex)
							{
								the_err =
								   "Error in class \"" + a_name + "\" ("
								   + comment.GetValue(obj).ToString()
								   + " Version "
								   + vnum.GetValue(obj).ToString()
								   + ") {"
								   + ex.GetBaseException().Message
								   + "}";
							}
						}
						catch (Exception ex)
						{
							the_err = "Cannot make class \"" + a_name + "\" {" + ex.GetBaseException().Message + "}";
						}
					}
					else
						the_err = "Class \"" + a_name + "\" was not derived from Library.ProdCalc";
				}
			}
			catch (Exception ex)
			{
				the_err = "Cannot load assembly \"" + assy_name + "\" {" + ex.Message + "}";
			}

			// remove resolver
			AppDomain.CurrentDomain.AssemblyResolve -= assy_resolve.EventHandler;

			// throw if error
			if (the_err.Length != 0)
				throw new Exception("ProdCalcLoad.Invoke - " + the_err);
		}

		public static void Service
		(
			Window owner,
			ProxySetup proxy_setup,
			String the_url,
			Int32 the_timeout,
			String the_gate,
			String the_key,
			String the_product,
			Packet DataPerson,
			Packet DataIn,
			Packet DataOut,
			String Action
		)
		{
			// convert
			Form formowner = UIThunk.WindowToForm(owner);

			// call service
			ProdCalcLoad.Service(
				formowner,
				proxy_setup,
				the_url,
				the_timeout,
				the_gate,
				the_key,
				the_product,
				DataPerson,
				DataIn,
				DataOut,
				Action
				);
		}

		public static void Service
		(
			Form owner,
			ProxySetup proxy_setup,
			String the_url,
			Int32 the_timeout,
			String the_gate,
			String the_key,
			String the_product,
			Packet DataPerson,
			Packet DataIn,
			Packet DataOut,
			String Action
		)
		{
			// implement service call
			try
			{
				// defines
				string the_service = "Product";
				string the_command = "Calculate " + Action;

				// build up request document
				string the_request =
					"<Data>" + "\r\n" +
					"\t<Gate Data=\"" + the_gate + "\" />" + "\r\n" +
					"\t<Service Data=\"" + the_service + "\" />" + "\r\n" +
					"\t<Command Data=\"" + the_command + "\" />" + "\r\n" +

					"\t<Parameter>" + "\r\n" +

					"\t\t<Product Data=\"" + the_product + "\" />" + "\r\n" +

					"\t\t<Personal>" + "\r\n" +
					DataPerson.MarkupOut(false) +
					"\t\t</Personal>" + "\r\n" +

					"\t\t<In>" + "\r\n" +
					DataIn.MarkupOut(false) +
					"\t\t</In>" + "\r\n" +

					"\t</Parameter>" + "\r\n" +
					"</Data>" + "\r\n";

				// collapse the document
				the_request =
					MyXMLText.Collapse(
						the_request
						);

				//-------------------------
				// build secure document
				//-------------------------

				// build the the_secure chunk
				string the_secure =
					Convert.ToBase64String(
					new MD5CryptoServiceProvider().ComputeHash(
					new System.Text.UTF8Encoding().GetBytes(
					the_request + the_key
					)));

				//-------------------------
				// service document
				//-------------------------

				// create document for service response
				XmlDocument response_doc = new XmlDocument();

				// setup
				ManagerObj mgr = proxy_setup.GetManager();
				mgr.Parent = owner;
				mgr.Url = the_url;
				mgr.Timeout = the_timeout;

				// service
				response_doc.LoadXml(
					mgr.Service(the_request, the_secure)
					);

				// error
				if (response_doc["Data"]["Error"] != null)
				{
					throw new Exception(
						response_doc["Data"]["Error"].GetAttribute("Data")
						);
				}

				// load the data out from the response
				DataOut.Reset();
				DataOut.MarkupIn(
					response_doc["Data"]["Out"].OuterXml,
					"Out"
					);
			}
			catch (Exception e)
			{
				throw new Exception("ProdCalcLoad.Service - " + e.Message);
			}
		}
	} // end of class ProdCalcLoad
} //end of namespace Library
