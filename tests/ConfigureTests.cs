/*
 * Tests for the keypad address mask dialog, for Configure saving the mask, and for the program
 * reading the saved mask at its next start. The dialog's toggle buttons are private, so they are
 * reached by reflection. In the last test a separate App process is linked to a Device.
 */
using System;
using System.IO;
using System.Reflection;
using Gtk;
using NUnit.Framework;

namespace ad2usbgui.tests
{
	[TestFixture]
	public class ConfigureTests
	{
		/// <summary>
		/// Reads the private field "togglebutton" + n; renaming those fields makes GetField return
		/// null and GetValue throw.
		/// </summary>
		private static ToggleButton Address(KeypadBitMaskInput input, int n)
		{
			return (ToggleButton)typeof(KeypadBitMaskInput).GetField("togglebutton" + n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(input);
		}

		[Test]
		public void KeypadMaskRoundTripAndCancel()
		{
			using (Rig rig = new Rig())
			{
				// Worked mapping: 0x00000100 activates button 17. After clearing 17 and setting 1
				// and 25, Ok gives 0x01000001, so button 1 is 0x01000000 and button 25 is
				// 0x00000001.
				KeypadBitMaskInput input = new KeypadBitMaskInput(rig.qf, 0x00000100);
				Assert.IsTrue(Address(input, 17).Active);
				Address(input, 17).Active = false;
				Address(input, 1).Active = true;
				Address(input, 25).Active = true;
				input.Respond(ResponseType.Ok);
				Assert.AreEqual(0x01000001u, input.getmask());
				input = new KeypadBitMaskInput(rig.qf, 0x00000100);
				Address(input, 2).Active = true;
				// Cancel discards the toggled button 2, and getmask still returns the mask given
				// to the constructor.
				input.Respond(ResponseType.Cancel);
				Assert.AreEqual(0x00000100u, input.getmask());
			}
		}

		/// <summary>
		/// Ok in Configure's keypad dialog uses the mask at once and writes it to mysettings.config,
		/// which is made the first time and updated after.
		/// </summary>
		[Test]
		public void ConfigureSavesTheMaskThroughUpdateConfigKey()
		{
			string settings = Path.Combine(Rig.BinDir, "mysettings.config");
			// Deleted first so the test covers creating the file as well as updating it.
			File.Delete(settings);
			try
			{
				using (Rig rig = new Rig())
				{
					Configure configure = new Configure(rig.qf);
					Button keypad = null;
					foreach (Widget w in ((Container)((Notebook)configure.VBox.Children[0]).GetNthPage(0)).Children)
					{
						if (w is Button) { keypad = (Button)w; }
					}
					rig.qf.m_Config.m_keypad_address_mask = 0;
					Rig.Answer<KeypadBitMaskInput>(ResponseType.Ok, d => Address(d, 25).Active = true);
					keypad.Click();
					Assert.AreEqual(0x00000001u, rig.qf.m_Config.m_keypad_address_mask);
					// The second Ok only adds button 1, yet the result is 0x01000001, so the
					// dialog opens with the current mask: 0x00000001 | 0x01000000.
					Rig.Answer<KeypadBitMaskInput>(ResponseType.Ok, d => Address(d, 1).Active = true);
					keypad.Click();
					// Cancel with button 3 toggled must leave both the mask and the file as they
					// were.
					Rig.Answer<KeypadBitMaskInput>(ResponseType.Cancel, d => Address(d, 3).Active = true);
					keypad.Click();
					Assert.AreEqual(0x01000001u, rig.qf.m_Config.m_keypad_address_mask);
					string text = File.ReadAllText(settings);
					StringAssert.Contains("<add key=\"keypad_address_mask\" value=\"01000001\" />", text);
					// The key must occur exactly once, so a second save replaces the entry rather
					// than appending a new one.
					Assert.AreEqual(1, text.Split(new string[] { "keypad_address_mask" }, StringSplitOptions.None).Length - 1);
					configure.Destroy();
				}
			}
			finally
			{
				File.Delete(settings);
			}
		}

		[Test]
		public void SavedMaskIsReadAtTheNextStart()
		{
			using (Device device = new Device())
			{
				string dir = App.Copy("SocketClient", "true", "SocketClient_port", device.Port.ToString());
				// Seeds the mask read at startup; only lines for address 24 pass it.
				File.WriteAllText(Path.Combine(dir, "mysettings.config"), "<appSettings><add key=\"keypad_address_mask\" value=\"00000001\" /></appSettings>");
				using (Proc app = App.Start(dir))
				{
					app.WaitFor("Found and saving Config String", 60);
					Rig.Pump(() => false, 3);
					// No alert yet, because the lines the device sent so far are filtered out by
					// the mask.
					StringAssert.DoesNotContain("mystuff initialized", app.Output);
					device.Send("address 24");
					app.WaitFor("!MS> sending alert: AD2USBGUI Alert: mystuff initialized: DISARMED READY", 10);
				}
			}
		}
	}
}
