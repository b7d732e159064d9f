/*
 * Loads each built module from the modules folder into an in-process main window, or starts the
 * whole program as a child process, and checks what each module does. The keypad sends clicks and
 * key presses over the socket link, the example image swaps while pressed, the web tab gets its
 * page, and the mail module sends alerts. Load is the shared setup: it adds the module to the list
 * before calling init. Field reads private widgets so the tests can click them directly.
 */
using System;
using System.IO;
using System.Reflection;
using Gtk;
using NUnit.Framework;
using ad2usbgui.@dynamic.api;
using ad2usbgui.api;

namespace ad2usbgui.tests
{
	[TestFixture]
	public class ModuleTests
	{
		/// <summary>
		/// Loads and starts a module from bin/modules as LoadModules does.
		/// </summary>
		private static ad2usbModule Load(Rig rig, string dll)
		{
			ad2usbModule module = ModuleManager.getInstance(Path.Combine(Rig.BinDir, "modules", dll));
			rig.qf.modules.Add(module);
			// init must return 1, or the test fails here before any widget is touched.
			Assert.AreEqual(1, module.init(rig.qf));
			return module;
		}

		private static T Field<T>(object module, string name)
		{
			// Throws NullReferenceException when no private instance field of that name exists,
			// and InvalidCastException when its type is not T.
			return (T)module.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
		}

		[Test]
		public void KeypadSendsClickedAndTypedKeys()
		{
			using (Device device = new Device())
			using (Rig rig = new Rig())
			{
				rig.Link(device);
				ad2usbModule keypad = Load(rig, "keypad.dll");
				Assert.AreEqual(0, rig.qf.m_notebook.CurrentPage);
				Assert.AreSame(Field<HBox>(keypad, "layout"), rig.qf.m_notebook.GetNthPage(0));
				// The star image is clicked directly; lines in the device output that begin with
				// "<< " show what the device received.
				Rig.Mouse(Field<EventBox>(keypad, "ImageStarEventbox"), Gdk.EventType.ButtonPress);
				device.WaitFor("<< *", 10);
				Rig.Key(rig.w, (uint)Gdk.Key.Key_1, 0);
				device.WaitFor("<< 1", 10);
				Rig.Key(rig.w, (uint)Gdk.Key.KP_5, 0);
				device.WaitFor("<< 5", 10);
				// While the panel reads Armed, the 7 key is expected to be dropped, which the
				// DoesNotContain check below confirms.
				rig.qf.m_Panel_State = PanelState.Armed;
				Rig.Key(rig.w, (uint)Gdk.Key.Key_7, 0);
				rig.qf.m_Panel_State = PanelState.Disarmed;
				// Answer is queued before each Alt+B press because the press opens a
				// MessageDialog; the No answer must send nothing, and each Yes sends the \x02
				// sequence.
				Rig.Answer<MessageDialog>(ResponseType.No);
				Rig.Key(rig.w, (uint)Gdk.Key.b, Gdk.ModifierType.Mod1Mask);
				Rig.Answer<MessageDialog>(ResponseType.Yes);
				Rig.Key(rig.w, (uint)Gdk.Key.b, Gdk.ModifierType.Mod1Mask);
				device.WaitFor("<< \\x02\\x02\\x02", 10);
				Rig.Answer<MessageDialog>(ResponseType.Yes);
				// With NumLock (Mod2) also held, Alt+B must still be taken as the shortcut.
				Rig.Key(rig.w, (uint)Gdk.Key.b, Gdk.ModifierType.Mod1Mask | Gdk.ModifierType.Mod2Mask);
				rig.qf.SendKeys("END\r\n");
				device.WaitFor("<< END", 10);
				StringAssert.DoesNotContain("<< 7", device.Output);
				// Splitting on the literal \x02 text counts sends: two sends give six markers and
				// seven parts, so 7 / 3 = 2, while one send would give 4 / 3 = 1.
				Assert.AreEqual(2, device.Output.Split(new string[] { "\\x02" }, StringSplitOptions.None).Length / 3);
			}
		}

		[Test]
		public void ExampleImageLightsWhilePressed()
		{
			using (Rig rig = new Rig())
			{
				ad2usbModule example = Load(rig, "MyExample.dll");
				// The example page is the last one, and the one-second pump lets it be shown so
				// its event box has a window for the synthesized clicks.
				rig.qf.m_notebook.CurrentPage = rig.qf.m_notebook.NPages - 1;
				Rig.Pump(() => false, 1);
				Gtk.Image image = Field<Gtk.Image>(example, "ExampleImage");
				Rig.Mouse(Field<EventBox>(example, "ExampleEventBox"), Gdk.EventType.ButtonPress);
				// AreSame requires GetImageFromCache to return the very Pixbuf object the module
				// set, not an equal copy.
				Assert.AreSame(rig.qf.GetImageFromCache("0-large-on.png", "0-large-on.png"), image.Pixbuf);
				Rig.Mouse(Field<EventBox>(example, "ExampleEventBox"), Gdk.EventType.ButtonRelease);
				Assert.AreSame(rig.qf.GetImageFromCache("0-large.png", "0-large.png"), image.Pixbuf);
			}
		}

		[Test]
		public void WebkitTabOpensTheConfiguredAddress()
		{
			using (Rig rig = new Rig())
			{
				int pages = rig.qf.m_notebook.NPages;
				Load(rig, "webkit.dll");
				// The web page is appended, so its index is the old page count.
				Assert.AreEqual(pages + 1, rig.qf.m_notebook.NPages);
				Widget page = rig.qf.m_notebook.GetNthPage(pages);
				HBox tab = (HBox)rig.qf.m_notebook.GetTabLabel(page);
				Assert.AreEqual("Web", ((Label)tab.Children[0]).Text);
				ScrolledWindow scroll = (ScrolledWindow)((VBox)page).Children[0];
				Assert.AreEqual("http://localhost:5000/", ((WebKit.WebView)scroll.Child).Buffer.Text);
			}
		}

		[Test]
		public void MyStuffMailsArmDisarmAndOffline()
		{
			int port = Rig.FreePort();
			// A local SMTP server from the aiosmtpd package listens on a free port and prints each
			// message it receives, which WaitFor searches.
			using (Proc smtp = new Proc("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + port))
			using (Device device = new Device())
			{
				string dir = App.Copy("SocketClient", "true", "SocketClient_port", device.Port.ToString());
				string config = Path.Combine(dir, "modules", "mystuff.config");
				// The module's own config names the mail port, and rewriting it points mail at
				// this server.
				File.WriteAllText(config, File.ReadAllText(config).Replace("<mail_port>8025<", "<mail_port>" + port + "<"));
				using (Proc app = App.Start(dir))
				{
					smtp.WaitFor("Subject: AD2USBGUI Alert: mystuff initialized: DISARMED READY", 60);
					device.Send("armed");
					smtp.WaitFor("Subject: AD2USBGUI Alert: System Armed", 20);
					device.Send("ready");
					smtp.WaitFor("Subject: AD2USBGUI Alert: System Disarmed", 20);
					StringAssert.Contains("To: owner@localhost", smtp.Output);
					// Closing the window through X must make the module send an Offline alert and
					// the program exit within 20 seconds.
					App.CloseWindow();
					smtp.WaitFor("Subject: AD2USBGUI Alert: System Offline", 20);
					Assert.IsTrue(app.p.WaitForExit(20000));
				}
			}
		}
	}
}
