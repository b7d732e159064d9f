/*
 * Feeds panel messages to an in-process main window running its state machine, then reads the
 * sensor tree or the screen. The tests check how unknown RF serials, expander and relay addresses
 * and a configured floor plan sensor are shown, and the last test drives the built program against
 * the device process instead. Feed injects one line at a time and pumps GTK until the window has
 * taken it. Rows flattens the tree so a whole table compares in one assertion.
 */
using System;
using System.Collections.Generic;
using Gtk;
using NUnit.Framework;

namespace ad2usbgui.tests
{
	[TestFixture]
	public class SensorTests
	{
		/// <summary>
		/// Each row as type|name|data|previous.
		/// </summary>
		private static List<string> Rows(Rig rig)
		{
			List<string> rows = new List<string>();
			TreeStore store = (TreeStore)rig.qf.m_RFTreeView.Model;
			TreeIter iter;
			if (store.GetIterFirst(out iter))
			{
				do
				{
					// Columns 0, 1, 5 and 6 hold type, name, data and previous value, and only
					// top-level rows are read.
					rows.Add(store.GetValue(iter, 0) + "|" + store.GetValue(iter, 1) + "|" + store.GetValue(iter, 5) + "|" + store.GetValue(iter, 6));
				}
				while (store.IterNext(ref iter));
			}
			return rows;
		}

		private static void Feed(Rig rig, params string[] lines)
		{
			foreach (string line in lines)
			{
				rig.qf.InjectMessage(line);
				// Waits up to five seconds for m_Buffer_Ready to clear, so each line is handled
				// before the next is injected.
				Rig.Pump(() => !rig.qf.m_Buffer_Ready, 5);
			}
		}

		[Test]
		public void UnknownRfAddsARowUnlessIgnored()
		{
			using (Rig rig = new Rig())
			{
				rig.Run(SystemState.RunMode);
				Feed(rig, "!RFX:0999999,80", "!RFX:0999999,02");
				// The second message from the same serial updates its row, moving 80 into the
				// previous column, instead of adding a row.
				CollectionAssert.AreEqual(new string[] { "RF|0999999|02|80" }, Rows(rig));
				rig.qf.m_Config.m_ignore_unknown_rf = true;
				Feed(rig, "!RFX:0888888,01");
				// With m_ignore_unknown_rf set, the new serial adds no row.
				Assert.AreEqual(1, Rows(rig).Count);
			}
		}

		[Test]
		public void ExpanderAndRelayBitsFromANewAddress()
		{
			using (Rig rig = new Rig())
			{
				rig.Run(SystemState.RunMode);
				Feed(rig, "!EXP:07,01,01");
				CollectionAssert.AreEqual(new string[] { "EXP|407|1|FE" }, Rows(rig));
				Feed(rig, "!EXP:07,02,01", "!EXP:07,01,00");
				// Later messages for address 07 rewrite the same row rather than adding one.
				CollectionAssert.AreEqual(new string[] { "EXP|407|2|3" }, Rows(rig));
				Feed(rig, "!REL:12,01,01", "!REL:12,04,01", "!REL:12,01,00");
				CollectionAssert.AreEqual(new string[] { "EXP|407|2|3", "REL|412|1|9" }, Rows(rig));
				// The check uses a relative path, so it looks in the test's working directory.
				Assert.IsFalse(System.IO.File.Exists("exception_error_log.txt"));
			}
		}

		/// <summary>
		/// Whether the Layout tab shows the overlay's red at floor plan point x, y.
		/// </summary>
		private static bool Red(Rig rig, int x, int y)
		{
			Rig.Pump(() => false, 1);
			DrawingArea area = rig.Get<DrawingArea>("floorplandrawingarea");
			// Scales floor plan coordinates to the drawing area, multiplying before dividing. For
			// example, a 600-pixel-wide image shown 400 pixels wide turns x = 300 into 300 * 400 /
			// 600 = 200.
			x = x * area.Allocation.Width / rig.qf.m_floorplanpixbuf.Width;
			y = y * area.Allocation.Height / rig.qf.m_floorplanpixbuf.Height;
			Gdk.Pixbuf shot = Gdk.Pixbuf.FromDrawable(area.GdkWindow, area.Colormap, x, y, 0, 0, 1, 1);
			// The pixel's first three bytes are red, green and blue. On a little-endian machine
			// the mask keeps them, and 0xFF means full red with no green or blue.
			return (System.Runtime.InteropServices.Marshal.ReadInt32(shot.Pixels) & 0xFFFFFF) == 0xFF;
		}

		[Test]
		public void FloorPlanOverlayEndsAfterItsAlert()
		{
			using (Rig rig = new Rig())
			{
				rig.Run(SystemState.RunMode);
				// The configured "Back Door", as Initialize adds it.
				Sensor door = new Sensor();
				door.Layout = "outline";
				// Point 300, 150 lies on the top edge of this outline, between x 200 and 390 at y
				// 150.
				door.Coords = new int[] { 200, 150, 390, 290 };
				door.SerialNumber = 234567;
				door.Name = "Back Door";
				door.Type = "DOOR";
				door.Active = true;
				rig.qf.m_floorplansensors.Add(door);
				rig.qf.m_floorplanpixbuf = rig.qf.GetImageFromCache("floorplan.png", "unknown-icon.png");
				rig.qf.m_notebook.CurrentPage = rig.qf.m_notebook.PageNum(rig.Get<Widget>("hbox3"));
				Feed(rig, "!RFX:0234567,02");
				rig.Call("updatefloorplangraphic");
				Assert.IsTrue(Red(rig, 300, 150));
				// Twenty more redraws must let the alert run out, after which the sensor is
				// inactive and the outline is no longer drawn red.
				for (int tick = 0; tick < 20; tick++)
				{
					rig.Call("updatefloorplangraphic");
				}
				Assert.IsFalse(door.Active);
				Assert.IsFalse(Red(rig, 300, 150));
			}
		}

		[Test]
		public void ConfiguredSensorsAreListedAndTheirChangesReachTheModules()
		{
			using (Device device = new Device())
			using (Proc app = App.Start(App.Copy("SocketClient", "true", "SocketClient_port", device.Port.ToString())))
			{
				device.WaitFor("client connected", 60);
				device.Send("!RFX:0123456,02");
				device.Send("!RFX:0234567,02");
				device.Send("!EXP:07,01,01");
				// The built program's standard output must name each sensor whose state changed,
				// and the expander appears under its generated name.
				app.WaitFor("!EX> Item List changed name: Hall Motion id: 123456");
				app.WaitFor("!EX> Item List changed name: Back Door id: 234567");
				app.WaitFor("!EX> Item List changed name: Expander 07 id: 407");
				Assert.IsFalse(app.p.HasExited);
			}
		}
	}
}
