// Stand-in for the SMTP mail server that WebEMail sends through (the EMail.Init "SmtpServer") and that
// IllustrationEngine.EMailOutput sends through (WebPageIllustration.Init "SmtpServer", port 25),
// which can't be had here. It listens on a local port, answers the plain SMTP dialogue with
// success codes and keeps each message it receives, as sent, in a file NNN.eml of a folder.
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

		public SmtpSink(int port, string folder)
		{
			this.folder = folder;
			Directory.CreateDirectory(folder);
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Thread t = new Thread(Serve);
			t.IsBackground = true;
			t.Start();
		}

		// the files of the messages received so far
		public string[] Messages
		{
			get { return Directory.GetFiles(folder, "*.eml"); }
		}

		public void Stop()
		{
			listener.Stop();
		}

		private void Serve()
		{
			try
			{
				while (true)
				{
					using (TcpClient c = listener.AcceptTcpClient())
					{
						Talk(c.GetStream());
					}
				}
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private void Talk(NetworkStream s)
		{
			StreamReader r = new StreamReader(s, Encoding.ASCII);
			StreamWriter w = new StreamWriter(s, Encoding.ASCII);
			w.NewLine = "\r\n";
			w.AutoFlush = true;
			w.WriteLine("220 localhost SMTP sink");
			string line;
			while ((line = r.ReadLine()) != null)
			{
				string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpper() : line.ToUpper();
				if (verb == "DATA")
				{
					w.WriteLine("354 End data with <CR><LF>.<CR><LF>");
					StringBuilder m = new StringBuilder();
					while ((line = r.ReadLine()) != null && line != ".")
					{
						m.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
					}
					count++;
					File.WriteAllText(Path.Combine(folder, count.ToString("000") + ".eml"), m.ToString());
					w.WriteLine("250 OK");
				}
				else if (verb == "QUIT")
				{
					w.WriteLine("221 Bye");
					return;
				}
				else
				{
					w.WriteLine("250 OK");
				}
			}
		}
	}
}
