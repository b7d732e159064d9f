/*
 * Integration tests that take the program from an open link through the version and config
 * handshake into run mode, over a plain socket, a serial pty bridged by socat, and a TLS socket
 * bridged by socat. Device listens on Port, records what it receives in Output (with "<< " before
 * each line it receives) and sends panel lines on request. Rig.Pump runs the GUI loop until a
 * condition holds or its time runs out.
 */
using System;
using System.IO;
using System.Threading;
using Gtk;
using NUnit.Framework;

namespace ad2usbgui.tests
{
	[TestFixture]
	public class LinkTests
	{
		/// <summary>
		/// The handshake from an open link to run mode, then the keypad lines into the display state.
		/// </summary>
		private static void Handshake(Rig rig, Device device)
		{
			// After the link is open the program sends V and then C; the two WaitFor calls expect
			// them in that order.
			rig.Run(SystemState.WaitComOpen);
			device.WaitFor("<< V", 30);
			device.WaitFor("<< C", 30);
			// Checking Text for null before Contains avoids an exception while no keypad line has
			// been parsed yet.
			Rig.Pump(() => rig.qf.m_System_State == SystemState.RunMode && rig.qf.m_Message.Text != null && rig.qf.m_Message.Text.Contains("DISARMED"), 30);
			StringAssert.Contains(",V2.2a.8.8,", rig.qf.m_ad2usbVersionString);
			StringAssert.StartsWith("!CONFIG>ADDRESS=18&", rig.qf.m_ad2usbConfigString);
		}

		[Test]
		public void SocketHandshakeAndKeypadDisplay()
		{
			using (Device device = new Device())
			using (Rig rig = new Rig())
			{
				rig.Link(device);
				Handshake(rig, device);
				Assert.IsTrue(rig.qf.m_Message.Ready);
				Assert.AreEqual(PanelState.Disarmed, rig.qf.m_Panel_State);
				device.Send("armed");
				device.Send("program");
				device.Send("cursor 5");
				Rig.Pump(() => rig.qf.m_Message.Armed_Away, 10);
				Assert.AreEqual(PanelState.Armed, rig.qf.m_Panel_State);
				Assert.AreEqual("ARMED ***AWAY***May Exit Now    ", rig.qf.m_Message.Text);
				Rig.Pump(() => rig.qf.m_Message.Cursor == 5, 10);
				Assert.AreEqual("Panel Progamming Mode", rig.Get<Label>("lblStatus").Text);
				device.Send("text FAULT {ZONE 3}");
				Rig.Pump(() => rig.qf.m_Message.Text.StartsWith("FAULT {ZONE 3}"), 10);
			}
		}

		[Test]
		public void LinesForOtherAddressesChangeNothing()
		{
			using (Device device = new Device())
			using (Rig rig = new Rig())
			{
				rig.Link(device);
				rig.Run(SystemState.RunMode);
				// The mask is set only after run mode is reached. Pump with a condition that is
				// never true acts as a fixed wait of up to 3 seconds.
				rig.qf.m_Config.m_keypad_address_mask = 0x00000001;
				Rig.Pump(() => false, 3);
				Assert.IsNull(rig.qf.m_Message.Text);
				device.Send("address 24");
				Rig.Pump(() => rig.qf.m_Message.Text != null, 10);
				Assert.IsTrue(rig.qf.m_Message.Ready);
			}
		}

		[Test]
		public void SerialLinkThroughAPty()
		{
			// Eight hex characters of a GUID give a pty path of its own; socat links that pty to
			// the device's TCP port.
			string pty = Path.Combine(Path.GetTempPath(), "ttyAD2-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			using (Device device = new Device())
			using (Proc socat = new Proc("socat", "pty,raw,echo=0,link=" + pty + " tcp:127.0.0.1:" + device.Port))
			using (Rig rig = new Rig())
			{
				// Waits until socat has created the link before the program tries to open it.
				Rig.Pump(() => File.Exists(pty), 10);
				rig.qf.m_Config.m_SerialPortEnabled = true;
				rig.qf.m_Config.CommPort_Name = pty;
				rig.qf.m_Config.CommPort_Baud = 115200;
				rig.qf.m_Config.CommPort_DataBits = 8;
				rig.qf.m_Config.CommPort_StopBits = System.IO.Ports.StopBits.One;
				Handshake(rig, device);
				// Closes the port before socat is disposed.
				rig.qf.m_SerialPort.Close();
			}
		}

		[Test]
		public void SecureSocketLink()
		{
			string dir = Certificates.Make();
			using (Device device = new Device())
			using (Proc socat = new Proc("socat", "openssl-listen:" + (device.Port + 1) + ",reuseaddr,verify=0,cert=" + dir + "/server.pem tcp:127.0.0.1:" + device.Port))
			using (Rig rig = new Rig())
			{
				// A fixed pause gives socat time to start listening, since there is no readiness
				// check.
				Thread.Sleep(500);
				System.Security.Cryptography.X509Certificates.X509Certificate2Collection certs = new System.Security.Cryptography.X509Certificates.X509Certificate2Collection();
				// The empty password matches "-passout pass:" in Certificates.Make.
				certs.Import(dir + "/clientCert.p12", string.Empty, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.DefaultKeySet);
				rig.qf.m_socketclient = new SocketClient(rig.w, "127.0.0.1", device.Port + 1, certs, true);
				rig.qf.m_socketclient.connect();
				Handshake(rig, device);
			}
		}

		[Test]
		public void RestartAndCustomCommandButtons()
		{
			using (Device device = new Device())
			using (Rig rig = new Rig())
			{
				rig.Link(device);
				rig.Get<Button>("buttonReset").Click();
				device.WaitFor("<< =", 10);
				// Ok with L171 sends it, Cancel with L999 sends nothing, and Ok with the entry
				// left as is adds nothing. The count of three then covers "=", L171 and END.
				Rig.Answer<MessageDialog>(ResponseType.Ok, d => FindEntry(d).Text = "L171");
				rig.Get<Button>("buttonCustom").Click();
				device.WaitFor("<< L171", 10);
				Rig.Answer<MessageDialog>(ResponseType.Cancel, d => FindEntry(d).Text = "L999");
				rig.Get<Button>("buttonCustom").Click();
				Rig.Answer<MessageDialog>(ResponseType.Ok);
				rig.Get<Button>("buttonCustom").Click();
				// END marks the end: once it arrives, every earlier send has been received.
				rig.qf.SendKeys("END\r\n");
				device.WaitFor("<< END", 10);
				StringAssert.DoesNotContain("L999", device.Output);
				Assert.AreEqual(3, device.Output.Split(new string[] { "<< " }, StringSplitOptions.None).Length - 1);
			}
		}

		/// <summary>
		/// Searches depth first through AllChildren, which also lists internal children, so an
		/// entry inside a dialog's nested boxes is found.
		/// </summary>
		private static Entry FindEntry(Container c)
		{
			foreach (Widget child in c.AllChildren)
			{
				if (child is Entry) { return (Entry)child; }
				if (child is Container && FindEntry((Container)child) != null) { return FindEntry((Container)child); }
			}
			return null;
		}
	}

	/// <summary>
	/// A self-signed certificate made with openssl, as PEM for socat and as the program's p12 files.
	/// </summary>
	public static class Certificates
	{
		/// <summary>
		/// Makes one key and one self-signed certificate. server.pem joins the certificate and the
		/// key for socat, and both p12 files hold the same pair under an empty password, with SHA1
		/// and 3DES chosen for their protection.
		/// </summary>
		public static string Make()
		{
			string dir = Path.Combine(Path.GetTempPath(), "ad2certs-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Run("req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=localhost -days 2", dir);
			File.WriteAllText(Path.Combine(dir, "server.pem"), File.ReadAllText(Path.Combine(dir, "cert.pem")) + File.ReadAllText(Path.Combine(dir, "key.pem")));
			foreach (string name in new string[] { "clientCert.p12", "serverCert.p12" })
			{
				Run("pkcs12 -export -out " + name + " -inkey key.pem -in cert.pem -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1", dir);
			}
			return dir;
		}

		private static void Run(string args, string dir)
		{
			using (Proc p = new Proc("openssl", args, dir))
			{
				// Waits up to 30 seconds for openssl to exit, so the next step finds its output
				// files.
				p.p.WaitForExit(30000);
			}
		}
	}
}
