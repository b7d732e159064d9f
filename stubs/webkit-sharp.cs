// Stand-in for webkit-sharp, the web engine binding, which no package here serves. WebView is a
// plain GTK text view that shows the address it was asked to open instead of rendering the page.
using System;
using Gtk;

namespace WebKit
{
	public class WebView : TextView
	{
		public float ZoomLevel = 1.0f;
		public bool FullContentZoom;

		public void Open(string url)
		{
			Editable = false;
			Buffer.Text = url;
		}
	}
}
