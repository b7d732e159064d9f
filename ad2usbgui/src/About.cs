using System;
using System.IO;
using System.Reflection;
using Gtk;
using ad2usbgui.@dynamic.api;

namespace ad2usbgui
{
	/// <summary>
	/// System > About: the program's and the device's versions, and the modules with a check box
	/// that enables or disables each through its ".disabled" file.
	/// </summary>
	public class About : Dialog
	{
		public bool bModulesChanged = false;
		private cQuantumFoam m_qf;

		public About(cQuantumFoam qf) : base("About", qf.m_MainWindow, DialogFlags.DestroyWithParent)
		{
			m_qf = qf;
			Notebook notebook = new Notebook();
			Label about = new Label("AlarmDecoder Keypad App\nVersion " + Assembly.GetExecutingAssembly().GetName().Version
			                        + "\n\nAlarmDecoder: " + qf.m_ad2usbVersionString);
			about.Selectable = true;
			notebook.AppendPage(about, new Label("About"));
			VBox modules = new VBox(false, 4);
			modules.BorderWidth = 6;
			string moduledir = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(qf.m_exe.Location), "modules");
			foreach (FileInfo file in new DirectoryInfo(moduledir).GetFiles("*.dll"))
			{
				CheckButton check = new CheckButton(file.Name + "  " + Describe(file.FullName));
				check.Active = !File.Exists(file.FullName + ".disabled");
				string disabled = file.FullName + ".disabled";
				check.Toggled += delegate
				{
					if (check.Active)
					{
						File.Delete(disabled);
					}
					else
					{
						File.WriteAllText(disabled, string.Empty);
					}
					bModulesChanged = true;
				};
				modules.PackStart(check, false, false, 0);
			}
			notebook.AppendPage(modules, new Label("Modules"));
			VBox.PackStart(notebook, true, true, 0);
			AddButton(Stock.Close, ResponseType.Close);
			ShowAll();
		}

		/// <summary>
		/// Name, version and description of the module loaded from this file, if any was.
		/// </summary>
		private string Describe(string path)
		{
			foreach (ad2usbModule module in m_qf.modules)
			{
				if (module != null && module.GetType().Assembly.Location == path)
				{
					return module.getName() + " " + module.getVersion() + " - " + module.getDescription();
				}
			}
			return "(not loaded)";
		}
	}
}
