using System;
using Gtk;

namespace ad2usbgui
{
	/// <summary>
	/// Shows an exception to the user. The dialog is not modal, so the window goes on running
	/// behind it.
	/// </summary>
	public static class ErrorDialog
	{
		public static void Exception(Exception except)
		{
			Exception("Error", except);
		}

		public static void Exception(string subject, Exception except)
		{
			MessageDialog md = new MessageDialog(null, DialogFlags.DestroyWithParent, MessageType.Error,
			                                     ButtonsType.Close, false, "{0}", subject);
			md.Title = "AlarmDecoder Error";
			md.SecondaryText = except.Message + "\n(see exception_error_log.txt)";
			md.Response += delegate { md.Destroy(); };
			md.Show();
		}
	}
}
