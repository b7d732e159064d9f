using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace ad2usbgui
{
	/// <summary>
	/// The link to an AlarmDecoder that is reached over TCP, plain or with TLS. Reads are started
	/// and collected in Run, so the GTK thread never waits on the network.
	/// </summary>
	public class SocketClient
	{
		private string m_host;
		private int m_port;
		private X509Certificate2Collection m_certs;
		private bool m_secure;
		private TcpClient m_client;
		private Stream m_stream;
		private Task<int> m_read;
		private byte[] m_readbuffer = new byte[4096];
		private Queue<byte> m_data = new Queue<byte>();
		public bool connected = false;

		public SocketClient(MainWindow window, string host, int port, X509Certificate2Collection certs, bool secure)
		{
			m_host = host;
			m_port = port;
			m_certs = certs;
			m_secure = secure;
		}

		public void connect()
		{
			Console.WriteLine("Connecting to AlarmDecoder at {0}:{1}", m_host, m_port);
			m_client = new TcpClient(m_host, m_port);
			m_stream = m_client.GetStream();
			if (m_secure)
			{
				SslStream ssl = new SslStream(m_stream, false, delegate { return true; });
				ssl.AuthenticateAsClient(m_host, m_certs, System.Security.Authentication.SslProtocols.Tls12, false);
				m_stream = ssl;
			}
			connected = true;
		}

		/// <summary>
		/// Collects a finished read and starts the next one. A closed or failed link ends it.
		/// </summary>
		public void Run()
		{
			if (!connected)
			{
				return;
			}
			if (m_read != null && m_read.IsCompleted)
			{
				if (m_read.IsFaulted || m_read.IsCanceled || m_read.Result <= 0)
				{
					Console.WriteLine("AlarmDecoder socket closed {0}", m_read.Exception);
					connected = false;
					m_client.Close();
					return;
				}
				for (int i = 0; i < m_read.Result; i++)
				{
					m_data.Enqueue(m_readbuffer[i]);
				}
				m_read = null;
			}
			if (m_read == null)
			{
				m_read = m_stream.ReadAsync(m_readbuffer, 0, m_readbuffer.Length);
			}
		}

		public bool DateReady()
		{
			return m_data.Count > 0;
		}

		/// <summary>
		/// The next received byte, or -1 when none is waiting.
		/// </summary>
		public int GetData()
		{
			if (m_data.Count == 0)
			{
				return -1;
			}
			return m_data.Dequeue();
		}

		public void SendText(string text)
		{
			if (!connected)
			{
				return;
			}
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			m_stream.Write(bytes, 0, bytes.Length);
			m_stream.Flush();
		}
	}
}
