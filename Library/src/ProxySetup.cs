/*
 * ProxySetup holds the optional proxy settings, and GetManager hands them to a new ManagerObj. The
 * manager keeps a reference to that setup and reads it on each Service call, so later changes to
 * the setup reach later calls. Service posts the request and signature as form fields named
 * "Request" and "Signature" to Url. It uses a WebClient whose requests get the manager's timeout,
 * and it decodes the reply as UTF-8.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Library
{
	// How the remote service is reached: an optional web proxy, and the managers that call it.
	public class ProxySetup
	{
		public string ProxyAddress;
		public string ProxyUser;
		public string ProxyPassword;

		public ProxySetup()
		{
			ProxyAddress = string.Empty;
			ProxyUser = string.Empty;
			ProxyPassword = string.Empty;
		}

		public ManagerObj GetManager()
		{
			return new ManagerObj(this);
		}
	}

	// Posts one signed request document to the service at Url and returns its response document.
	public class ManagerObj
	{
		public Form Parent;
		public XmlElement LangElement;
		public string Status;
		public string Url;
		public int Timeout;
		public bool UsePopup;
		private ProxySetup setup;

		public ManagerObj(ProxySetup a_setup)
		{
			setup = a_setup;
			Status = string.Empty;
			Url = string.Empty;
			// The timeout is in seconds: TimedClient multiplies it by 1000, so 60 gives a request
			// timeout of 60000 ms.
			Timeout = 60;
			UsePopup = true;
		}

		public string Service(string request, string signature)
		{
			using (TimedClient client = new TimedClient(Timeout))
			{
				// An empty ProxyAddress leaves the client's proxy as it is. Credentials are added
				// only when a proxy user is set.
				if (setup.ProxyAddress.Length != 0)
				{
					WebProxy p = new WebProxy(setup.ProxyAddress);
					if (setup.ProxyUser.Length != 0) p.Credentials = new NetworkCredential(setup.ProxyUser, setup.ProxyPassword);
					client.Proxy = p;
				}
				NameValueCollection form = new NameValueCollection();
				form["Request"] = request;
				form["Signature"] = signature;
				return Encoding.UTF8.GetString(client.UploadValues(Url, "POST", form));
			}
		}

		private class TimedClient : WebClient
		{
			private int seconds;

			public TimedClient(int a_seconds)
			{
				seconds = a_seconds;
			}

			protected override WebRequest GetWebRequest(Uri address)
			{
				WebRequest r = base.GetWebRequest(address);
				// Zero or a negative value keeps the WebRequest's own timeout.
				if (seconds > 0) r.Timeout = seconds * 1000;
				return r;
			}
		}
	}
}
