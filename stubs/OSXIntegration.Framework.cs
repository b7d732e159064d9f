// Stand-in for the Mac integration library OSXIntegration.Framework, which is only had on the
// Mac. It holds the application events the program subscribes to; nothing raises them here,
// since there is no dock or application menu.
using System;

namespace OSXIntegration.Framework
{
	public class ApplicationEventArgs : EventArgs
	{
		public bool Handled;
	}

	public class ApplicationQuitEventArgs : ApplicationEventArgs
	{
	}

	public static class ApplicationEvents
	{
		public static event EventHandler<ApplicationQuitEventArgs> Quit;
		public static event EventHandler<ApplicationEventArgs> Reopen;
	}
}
