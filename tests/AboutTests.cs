/*
 * NUnit tests for installing modules from zip files through the main window's
 * ExtractModuleZipFile, and for the About dialog's module list. Each zip is built with SharpZipLib
 * in a fresh temporary folder, and Rig is used in a using block so it is disposed after each test.
 * The About test changes the real modules folder beside the binaries and restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gtk;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace ad2usbgui.tests
{
	[TestFixture]
	public class AboutTests
	{
		/// <summary>
		/// Writes one entry as ASCII bytes. The next PutNextEntry or the disposal of the stream
		/// ends the entry.
		/// </summary>
		private static void Add(ZipOutputStream zip, string name, string text)
		{
			zip.PutNextEntry(new ZipEntry(name));
			byte[] data = System.Text.Encoding.ASCII.GetBytes(text);
			zip.Write(data, 0, data.Length);
		}

		/// <summary>
		/// The GUID in "N" format gives every run its own root. The modules path ends in "/"
		/// because callers append file names to it directly.
		/// </summary>
		private static string NewModulesFolder(out string modules)
		{
			string root = Path.Combine(Path.GetTempPath(), "ad2zip-" + Guid.NewGuid().ToString("N"));
			modules = Path.Combine(root, "modules") + "/";
			Directory.CreateDirectory(modules);
			return root;
		}

		[Test]
		public void InstallFromZipKeepsEntriesInsideModules()
		{
			string modules;
			string root = NewModulesFolder(out modules);
			// This pre-existing disabled marker is expected to be gone after the install, as
			// asserted further down.
			File.WriteAllText(modules + "extra.dll.disabled", "");
			string zipfile = Path.Combine(root, "extra.zip");
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipfile)))
			{
				// Entries sit under an "extra/" folder, yet the asserts expect them directly in
				// modules, so the folder part is dropped on extraction.
				Add(zip, "extra/extra.dll", "module");
				Add(zip, "extra/extra.config", "<Configuration/>");
				// An entry that climbs above the target folder; the test checks that nothing
				// reaches root.
				Add(zip, "../outside.dll", "escape");
			}
			// Starts with the zip signature letters but is not an archive; extraction must return
			// false rather than throw.
			File.WriteAllText(Path.Combine(root, "damaged.zip"), "PK not really a zip");
			using (Rig rig = new Rig())
			{
				Assert.IsTrue(rig.w.ExtractModuleZipFile(zipfile, null, modules));
				Assert.AreEqual("module", File.ReadAllText(modules + "extra.dll"));
				Assert.IsTrue(File.Exists(modules + "extra.config"));
				Assert.IsFalse(File.Exists(modules + "extra.dll.disabled"));
				Assert.IsFalse(File.Exists(Path.Combine(root, "outside.dll")));
				Assert.IsFalse(rig.w.ExtractModuleZipFile(Path.Combine(root, "damaged.zip"), null, modules));
			}
		}

		[Test]
		public void InstallFromZipKeepsAnExistingConfig()
		{
			string modules;
			string root = NewModulesFolder(out modules);
			// A user's config already present must survive, while the dll from the same zip is
			// still written.
			File.WriteAllText(modules + "keypadplugin.config", "mine");
			string zipfile = Path.Combine(root, "keypad.zip");
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipfile)))
			{
				Add(zip, "keypad/keypadplugin.config", "theirs");
				Add(zip, "keypad/keypad.dll", "module");
			}
			using (Rig rig = new Rig())
			{
				Assert.IsTrue(rig.w.ExtractModuleZipFile(zipfile, null, modules));
				Assert.AreEqual("mine", File.ReadAllText(modules + "keypadplugin.config"));
				Assert.AreEqual("module", File.ReadAllText(modules + "keypad.dll"));
			}
		}

		[Test]
		public void AboutListsModulesAndTogglesTheirDisabledFile()
		{
			// The disabled marker lives in the real bin modules folder; finally deletes it so a
			// failing assert cannot leave keypad disabled for later tests.
			string disabled = Path.Combine(Rig.BinDir, "modules", "keypad.dll.disabled");
			try
			{
				using (Rig rig = new Rig())
				{
					rig.qf.m_ad2usbVersionString = "!VER:ffffffff,V2.2a.8.8,TX";
					rig.qf.modules.Add(ad2usbgui.api.ModuleManager.getInstance(Path.Combine(Rig.BinDir, "modules", "keypad.dll")));
					About about = new About(rig.qf);
					List<CheckButton> checks = new List<CheckButton>();
					Notebook notebook = (Notebook)about.VBox.Children[0];
					StringAssert.Contains("!VER:ffffffff,V2.2a.8.8,TX", ((Label)notebook.GetNthPage(0)).Text);
					foreach (Widget w in ((Container)notebook.GetNthPage(1)).Children)
					{
						checks.Add((CheckButton)w);
					}
					Assert.AreEqual(4, checks.Count);
					CheckButton keypad = checks.Find(c => c.Label.StartsWith("keypad.dll"));
					StringAssert.Contains("keypad V1.0 - virtual keypad plugin", keypad.Label);
					Assert.IsTrue(keypad.Active);
					Assert.IsFalse(about.bModulesChanged);
					// Unchecking writes the marker file and sets bModulesChanged; checking again
					// removes the file.
					keypad.Active = false;
					Assert.IsTrue(File.Exists(disabled));
					Assert.IsTrue(about.bModulesChanged);
					keypad.Active = true;
					Assert.IsFalse(File.Exists(disabled));
					about.Destroy();
				}
			}
			finally
			{
				File.Delete(disabled);
			}
		}
	}
}
