// Stand-in for the Mac integration library IgeMacIntegration (ige-mac-integration-sharp), which
// is only had on the Mac. It lets the program build and run elsewhere: it keeps what it is given
// and moves nothing, since there is no application menu to move the items to.
using System;
using System.Collections.Generic;
using Gtk;

namespace IgeMacIntegration
{
	public static class IgeMacMenu
	{
		public static bool GlobalKeyHandlerEnabled;
		public static MenuItem QuitMenuItem;

		public static IgeMacMenuGroup AddAppMenuGroup()
		{
			return new IgeMacMenuGroup();
		}
	}

	public class IgeMacMenuGroup
	{
		public List<MenuItem> Items = new List<MenuItem>();

		public void AddMenuItem(MenuItem item, string label)
		{
			Items.Add(item);
		}
	}
}
