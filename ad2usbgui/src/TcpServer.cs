using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace ad2usbgui
{
	/// <summary>
	/// Shares the AlarmDecoder with network clients: every byte from the device goes to each
	/// client, and what a client sends goes to the device. Run is called on each idle pass and
	/// never waits on the network.
	/// </summary>
	public class TcpServer
	{
		/// <summary>
		/// One connected client and its pending read.
		/// </summary>
		public class Client
		{
			public TcpClient tcp;
			public Stream stream;
			public Task handshake;
			public Task<int> read;
			public byte[] buffer = new byte[1024];
		}

		private MainWindow m_window;
		private string m_host;
		private int m_port;
		private X509Certificate2 m_cert;
		private bool m_secure;
		private TcpListener m_listener;
		private List<Client> m_clients = new List<Client>();

		public TcpServer(MainWindow window, string host, int port, X509Certificate2 cert, bool secure)
		{
			m_window = window;
			m_host = host;
			m_port = port;
			m_cert = cert;
			m_secure = secure;
		}

		public void StartListening()
		{
			m_listener = new TcpListener(IPAddress.Parse(m_host), m_port);
			m_listener.Start();
			Console.WriteLine("Socket server listening on {0}:{1}", m_host, m_port);
		}

		public void Run()
		{
			while (m_listener.Pending())
			{
				Client c = new Client();
				c.tcp = m_listener.AcceptTcpClient();
				c.stream = c.tcp.GetStream();
				if (m_secure)
				{
					SslStream ssl = new SslStream(c.stream, false);
					c.handshake = ssl.AuthenticateAsServerAsync(m_cert, false, System.Security.Authentication.SslProtocols.Tls12, false);
					c.stream = ssl;
				}
				m_clients.Add(c);
				Console.WriteLine("Socket server client connected: {0}", c.tcp.Client.RemoteEndPoint);
			}
			foreach (Client c in m_clients.ToArray())
			{
				// A secure client takes part once its handshake is done.
				if (c.handshake != null)
				{
					if (!c.handshake.IsCompleted)
					{
						continue;
					}
					if (c.handshake.IsFaulted)
					{
						Drop(c);
						continue;
					}
					c.handshake = null;
				}
				if (c.read != null && c.read.IsCompleted)
				{
					if (c.read.IsFaulted || c.read.IsCanceled || c.read.Result <= 0)
					{
						Drop(c);
						continue;
					}
					m_window.SendKeys(Encoding.ASCII.GetString(c.buffer, 0, c.read.Result));
					c.read = null;
				}
				if (c.read == null)
				{
					c.read = c.stream.ReadAsync(c.buffer, 0, c.buffer.Length);
				}
			}
		}

		/// <summary>
		/// Writes the byte to every client but except. A client that can't be written to is dropped.
		/// </summary>
		public void SendToAll(Client except, byte data)
		{
			foreach (Client c in m_clients.ToArray())
			{
				if (c == except || c.handshake != null)
				{
					continue;
				}
				try
				{
					c.stream.WriteByte(data);
				}
				catch
				{
					Drop(c);
				}
			}
		}

		private void Drop(Client c)
		{
			Console.WriteLine("Socket server client left");
			m_clients.Remove(c);
			c.tcp.Close();
		}
	}
}
