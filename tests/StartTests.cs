/*
 * Starts the built program in a copied folder, or drives an in-process main window, and checks
 * start-up and shutdown. Module files must be loaded, skipped or reported, a bad sensor setting
 * must be logged without stopping the window, and both Exit and closing the window must end the
 * main loop. Ends runs the GTK main loop with a ten-second guard, so a loop that never quits fails
 * the test instead of hanging it.
 */
using System;
using System.IO;
using System.Threading;
using Gtk;
using NUnit.Framework;

namespace ad2usbgui.tests
{
	[TestFixture]
	public class StartTests
	{
		[Test]
		public void StartLoadsModulesAndWaitsForTheDevice()
		{
			string dir = App.Copy("floorplan_image", "");
			// A .disabled file next to keypad.dll is expected to make start-up skip keypad, and a
			// text file named as a .dll to be reported as not a module.
			File.WriteAllText(Path.Combine(dir, "modules", "keypad.dll.disabled"), "");
			File.WriteAllText(Path.Combine(dir, "modules", "broken.dll"), "not a module");
			using (Proc app = App.Start(dir))
			{
				app.WaitFor("Waiting for communication to AlarmDecoder to open", 60);
				// Gives output written right after the waited-for line a second to arrive.
				Thread.Sleep(1000);
				StringAssert.Contains("OnRealized", app.Output);
				StringAssert.Contains("Starting AlarmDecoderApp build #", app.Output);
				StringAssert.Contains("Skipping Loaded Module File: keypad.dll", app.Output);
				StringAssert.Contains("Error loading module 'broken.dll'. Is this a real module?", app.Output);
				foreach (string module in new string[] { "MyExample", "MyStuff", "webkit" })
				{
					StringAssert.Contains("Loaded Module File: " + module + ".dll", app.Output);
				}
				StringAssert.DoesNotContain("keypad V1.0 initialized", app.Output);
				Assert.IsFalse(File.Exists(Path.Combine(dir, "exception_error_log.txt")));
				Assert.IsFalse(app.p.HasExited);
			}
		}

		[Test]
		public void BadSensorCoordsAreLoggedAndTheWindowGoesOn()
		{
			string dir = App.Copy();
			string config = Path.Combine(dir, "alarmdecodergui.exe.config");
			// Makes one sensor coordinate non-numeric so Initialize fails while reading it.
			File.WriteAllText(config, File.ReadAllText(config).Replace("Coords=\"100,80\"", "Coords=\"100,eighty\""));
			using (Proc app = App.Start(dir))
			{
				app.WaitFor("Waiting for communication to AlarmDecoder to open", 60);
				string log = File.ReadAllText(Path.Combine(dir, "exception_error_log.txt"));
				StringAssert.Contains("Subject: Initialize", log);
				Assert.IsFalse(app.p.HasExited);
			}
		}
	
		/// <summary>
		/// Runs the main loop until act ends it; false when it was still running after ten seconds.
		/// </summary>
		private static bool Ends(Func<bool> act)
		{
			bool ended = true;
			// act runs every 100 ms for as long as it returns true; both callers return false, so
			// it runs once.
			GLib.Timeout.Add(100, delegate { return act(); });
			uint guard = GLib.Timeout.Add(10000, delegate { ended = false; Application.Quit(); return false; });
			Application.Run();
			// Removing the guard keeps it from quitting a later main loop.
			GLib.Source.Remove(guard);
			return ended;
		}

		/// <summary>
		/// System > Exit closes the log file and ends the main loop; closing the window tells the
		/// modules and ends it.
		/// </summary>
		[Test]
		public void ExitAndClosingTheWindowEndTheProgram()
		{
			using (Rig rig = new Rig())
			{
				StreamWriter stream = new StreamWriter(Path.GetTempFileName());
				typeof(MainWindow).GetField("m_LogStream", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(rig.w, stream);
				Assert.IsTrue(Ends(() => { rig.Get<Gtk.Action>("ExitAction").Activate(); return false; }));
				// Exit must have closed the log writer set above, so writing to it throws.
				Assert.Throws<ObjectDisposedException>(() => stream.Write("x"));
				bool told = false;
				rig.qf.OnDestroy += delegate { told = true; };
				Assert.IsTrue(Ends(() =>
				{
					// A Delete event on the main window's GDK window, with the window pointer at
					// byte 8, acts like the user closing it.
					Gdk.Event delete = Gdk.EventHelper.New(Gdk.EventType.Delete);
					System.Runtime.InteropServices.Marshal.WriteIntPtr(delete.Handle, 8, rig.w.GdkWindow.Handle);
					rig.w.ProcessEvent(delete);
					return false;
				}));
				Assert.IsTrue(told);
			}
		}
	}
}
