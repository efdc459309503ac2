// Stand-in for a mail server: a local SMTP sink on 127.0.0.1 that accepts every message and keeps it
// as a file NNN.eml in a folder (no mail leaves the machine). Used by examples/WebSite and the tests
// for IllustrationEngine.EMailOutput.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
	public class SmtpSink
	{
		private TcpListener listener;
		private string folder;
		private int count;

		public SmtpSink(string host, int port, string folder)
		{
			this.folder = folder;
			Directory.CreateDirectory(folder);
			listener = new TcpListener(IPAddress.Parse(host), port);
			listener.Start();
			Thread t = new Thread(Accept);
			t.IsBackground = true;
			t.Start();
		}

		public void Stop()
		{
			listener.Stop();
		}

		private void Accept()
		{
			try
			{
				while (true) Talk(listener.AcceptTcpClient());
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private void Talk(TcpClient c)
		{
			using (c)
			{
				NetworkStream s = c.GetStream();
				StreamReader r = new StreamReader(s, Encoding.ASCII);
				StreamWriter w = new StreamWriter(s, Encoding.ASCII);
				w.NewLine = "\r\n";
				w.AutoFlush = true;
				w.WriteLine("220 localhost SMTP sink");
				string line;
				while ((line = r.ReadLine()) != null)
				{
					string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpper() : line.ToUpper();
					if (verb == "EHLO" || verb == "HELO") w.WriteLine("250 localhost");
					else if (verb == "DATA")
					{
						w.WriteLine("354 end with <CRLF>.<CRLF>");
						StringBuilder m = new StringBuilder();
						while ((line = r.ReadLine()) != null && line != ".") m.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
						File.WriteAllText(Path.Combine(folder, Interlocked.Increment(ref count).ToString("000") + ".eml"), m.ToString());
						w.WriteLine("250 queued");
					}
					else if (verb == "QUIT")
					{
						w.WriteLine("221 bye");
						break;
					}
					else w.WriteLine("250 ok");
				}
			}
		}
	}
}
