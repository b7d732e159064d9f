using System;
using Gtk;

namespace Stetic
{
	/// <summary>
	/// The designer's support code that the generated Build methods call.
	/// </summary>
	internal class Gui
	{
		/// <summary>
		/// Nothing to set up: the stock icons come from the GTK theme.
		/// </summary>
		internal static void Initialize(Widget iconRenderer)
		{
		}
	}

	internal class IconLoader
	{
		/// <summary>
		/// Renders the stock icon at the given size, or a blank icon when the theme has none.
		/// </summary>
		public static Gdk.Pixbuf LoadIcon(Widget widget, string name, IconSize size)
		{
			Gdk.Pixbuf res = widget.RenderIcon(name, size, null);
			if (res == null)
			{
				int w, h;
				Icon.SizeLookup(size, out w, out h);
				res = new Gdk.Pixbuf(Gdk.Colorspace.Rgb, true, 8, w, h);
				res.Fill(0);
			}
			return res;
		}
	}
}
