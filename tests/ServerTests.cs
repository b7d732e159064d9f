/*
 * Runs the program's TCP server next to a socket link to the device process. It checks that every
 * connected client receives the panel display, and that a client's keys are passed on to the
 * device even after another client has left. Read drains only what has already arrived, so Pump
 * can poll it without blocking.
 */
using System;
using System.Net.Sockets;
using System.Text;
using NUnit.Framework;

namespace ad2usbgui.tests
{
	[TestFixture]
	public class ServerTests
	{
		[Test]
		public void ClientsGetTheStreamAndTheirKeysReachTheDevice()
		{
			using (Device device = new Device())
			using (Rig rig = new Rig())
			{
				rig.Link(device);
				int port = Rig.FreePort();
				rig.qf.m_socketserver = new TcpServer(rig.w, "127.0.0.1", port, null, false);
				rig.qf.m_socketserver.StartListening();
				rig.Run(SystemState.RunMode);
				TcpClient first = new TcpClient("127.0.0.1", port);
				TcpClient second = new TcpClient("127.0.0.1", port);
				StringBuilder got = new StringBuilder();
				Rig.Pump(() => Read(second, got).Contains("Ready to Arm  \"\r\n"), 15);
				StringAssert.Contains("\"****DISARMED****  Ready to Arm  \"\r\n", got.ToString());
				// Only the first client sends, so the device seeing "<< L171" shows the server
				// forwarded that client's keys.
				first.GetStream().Write(Encoding.ASCII.GetBytes("L171\r\n"), 0, 6);
				device.WaitFor("<< L171", 10);
				first.Close();
				// After the first client closes, the second must still get the armed display.
				device.Send("armed");
				Rig.Pump(() => Read(second, got).Contains("ARMED ***AWAY***"), 15);
				StringAssert.Contains("ARMED ***AWAY***", got.ToString());
				second.Close();
			}
		}

		private static string Read(TcpClient client, StringBuilder got)
		{
			byte[] buffer = new byte[4096];
			while (client.Available > 0)
			{
				int n = client.GetStream().Read(buffer, 0, buffer.Length);
				got.Append(Encoding.ASCII.GetString(buffer, 0, n));
			}
			return got.ToString();
		}
	}
}
