using System;
using System.IO;
using NUnit.Framework;

namespace ad2usbgui.tests
{
	[TestFixture]
	public class StartTests
	{
		[Test]
		public void StartLoadsModulesAndWaitsForTheDevice()
		{
			string dir = App.Copy();
			File.WriteAllText(Path.Combine(dir, "modules", "keypad.dll.disabled"), "");
			File.WriteAllText(Path.Combine(dir, "modules", "broken.dll"), "not a module");
			using (Proc app = App.Start(dir))
			{
				app.WaitFor("Waiting for communication to AlarmDecoder to open", 60);
				StringAssert.Contains("Starting AlarmDecoderApp build #", app.Output);
				StringAssert.Contains("Skipping Loaded Module File: keypad.dll", app.Output);
				StringAssert.Contains("Error loading module 'broken.dll'. Is this a real module?", app.Output);
				foreach (string module in new string[] { "MyExample", "MyStuff", "webkit" })
				{
					StringAssert.Contains("Loaded Module File: " + module + ".dll", app.Output);
				}
				StringAssert.DoesNotContain("keypad V1.0 initialized", app.Output);
				Assert.IsFalse(File.Exists(Path.Combine(dir, "exception_error_log.txt")));
			}
		}

		[Test]
		public void BadSensorCoordsAreLoggedAndTheWindowGoesOn()
		{
			string dir = App.Copy();
			string config = Path.Combine(dir, "alarmdecodergui.exe.config");
			File.WriteAllText(config, File.ReadAllText(config).Replace("Coords=\"100,80\"", "Coords=\"100,eighty\""));
			using (Proc app = App.Start(dir))
			{
				app.WaitFor("Waiting for communication to AlarmDecoder to open", 60);
				string log = File.ReadAllText(Path.Combine(dir, "exception_error_log.txt"));
				StringAssert.Contains("Subject: Initialize", log);
				Assert.IsFalse(app.p.HasExited);
			}
		}
	}
}
