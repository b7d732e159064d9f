/*
 * Initializes GTK, shows the main window and runs the event loop.
 */
using System;
using Gtk;

namespace ad2usbgui
{
	class MainClass
	{
		public static void Main(string[] args)
		{
			Application.Init();
			MainWindow win = new MainWindow();
			win.Show();
			Application.Run();
		}
	}
}
