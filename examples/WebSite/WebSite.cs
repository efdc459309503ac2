using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;

namespace WebSite
{
	// The illustration web site's host: lays the site run/WebSite/ (its bin/ gets the run folder's assemblies
	// and data, which is the engine's RPath; the engine writes to Output/ beside it) and serves it through
	// ASP.NET in this process, from an HttpListener on 127.0.0.1.
	// mono run/WebSite.exe [port]  (mail sent by the page lands in run/WebSite/Mail/)
	public class Program
	{
		public static void Main(string[] args)
		{
			string port = (args.Length > 0) ? args[0] : "8080";
			string run = AppDomain.CurrentDomain.BaseDirectory;
			string site = Path.Combine(run, "WebSite");
			Lay(run, Path.Combine(site, "bin"));
			// the e-mail of the page goes to the SMTP sink (stubs/) when the settings name this machine
			Library.InitFile init = new Library.InitFile();
			init.FileLoad(Path.Combine(run, "WebPageIllustration.Init"));
			if (init.GetString("SmtpServer") == "127.0.0.1") new Stubs.SmtpSink(25, Path.Combine(site, "Mail"));
			Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
			host.Listen("http://127.0.0.1:" + port + "/");
		}

		private static void Lay(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
			foreach (string d in new string[] { "Product", "Database" })
			{
				if (Directory.Exists(Path.Combine(from, d))) Lay(Path.Combine(from, d), Path.Combine(to, d));
			}
		}
	}

	public class Host : MarshalByRefObject
	{
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Listen(string prefix)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			Console.WriteLine("Serving " + prefix + "Default.aspx");
			while (true)
			{
				HttpRuntime.ProcessRequest(new ListenerRequest(listener.GetContext()));
			}
		}
	}

	// One request of the listener handed to ASP.NET; the answer is sent when the request ends.
	public class ListenerRequest : SimpleWorkerRequest
	{
		private HttpListenerContext context;
		private byte[] body;
		private MemoryStream answer = new MemoryStream();

		public ListenerRequest(HttpListenerContext c)
			: base(c.Request.Url.AbsolutePath.TrimStart('/'), c.Request.Url.Query.TrimStart('?'), TextWriter.Null)
		{
			context = c;
			MemoryStream m = new MemoryStream();
			if (c.Request.HasEntityBody) c.Request.InputStream.CopyTo(m);
			body = m.ToArray();
		}

		public override string GetHttpVerbName() { return context.Request.HttpMethod; }
		public override string GetFilePath() { return context.Request.Url.AbsolutePath; }
		public override string GetPathInfo() { return String.Empty; }
		public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, context.Request.Url.AbsolutePath.TrimStart('/')); }
		public override string GetKnownRequestHeader(int index) { return context.Request.Headers[GetKnownRequestHeaderName(index)]; }
		public override string GetUnknownRequestHeader(string name) { return context.Request.Headers[name]; }
		public override byte[] GetPreloadedEntityBody() { return body; }
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }
		public override void SendStatus(int code, string text) { context.Response.StatusCode = code; }
		public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }

		public override void SendUnknownResponseHeader(string name, string value)
		{
			if (string.Compare(name, "Content-Type", true) == 0) context.Response.ContentType = value;
			else if (string.Compare(name, "Content-Length", true) != 0) context.Response.AddHeader(name, value);
		}

		public override void SendResponseFromMemory(byte[] data, int length) { answer.Write(data, 0, length); }

		public override void SendResponseFromFile(string name, long offset, long length)
		{
			using (FileStream f = File.OpenRead(name))
			{
				if (length < 0) length = f.Length - offset;
				f.Seek(offset, SeekOrigin.Begin);
				byte[] b = new byte[length];
				f.Read(b, 0, b.Length);
				answer.Write(b, 0, b.Length);
			}
		}

		public override void EndOfRequest()
		{
			context.Response.ContentLength64 = answer.Length;
			answer.WriteTo(context.Response.OutputStream);
			context.Response.Close();
		}
	}
}
