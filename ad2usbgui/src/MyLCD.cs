/*
 * Keeps a 24 by 2 grid of character codes and highlight flags and paints it on each expose.
 * DrawChar and Clear only change the grid, so the caller must call Repaint to queue a redraw,
 * while Colors queues one itself.
 */
using System;
using Gtk;

namespace MyLCDDisplay
{
	/// <summary>
	/// A character LCD of 24 columns by 2 rows. Codes 16 to 19 are bars 1/5 to 4/5 of a cell wide
	/// and 20 a full cell; a highlighted cell is drawn with its colors swapped, which marks the
	/// cursor. Cells off the grid are skipped.
	/// </summary>
	public class MyLCD : DrawingArea
	{
		public const int COLUMNS = 24;
		public const int ROWS = 2;
		private const int CELL_WIDTH = 12;
		private const int CELL_HEIGHT = 20;
		private int[,] m_codes = new int[COLUMNS, ROWS];
		private bool[,] m_highlight = new bool[COLUMNS, ROWS];
		private Gdk.Color m_background = new Gdk.Color(0, 0, 0);
		private Gdk.Color m_charbackground = new Gdk.Color(0, 40, 0);
		private Gdk.Color m_charforeground = new Gdk.Color(0, 255, 0);

		public MyLCD()
		{
			// Each cell is 12x20 with a 2-pixel gap, plus 2 pixels of margin: 24*14+2 = 338 wide
			// and 2*22+2 = 46 high.
			SetSizeRequest(COLUMNS * (CELL_WIDTH + 2) + 2, ROWS * (CELL_HEIGHT + 2) + 2);
			Clear();
		}

		public void Colors(string background, string charBackground, string charForeground)
		{
			Gdk.Color.Parse(background, ref m_background);
			Gdk.Color.Parse(charBackground, ref m_charbackground);
			Gdk.Color.Parse(charForeground, ref m_charforeground);
			QueueDraw();
		}

		public void Clear()
		{
			for (int x = 0; x < COLUMNS; x++)
			{
				for (int y = 0; y < ROWS; y++)
				{
					// A space draws only the cell background, since only codes above 32 get a
					// glyph.
					m_codes[x, y] = ' ';
					m_highlight[x, y] = false;
				}
			}
		}

		public void DrawChar(int col, int row, int code, bool highlight)
		{
			if (col < 0 || col >= COLUMNS || row < 0 || row >= ROWS)
			{
				return;
			}
			m_codes[col, row] = code;
			m_highlight[col, row] = highlight;
		}

		public void Repaint()
		{
			QueueDraw();
		}

		protected override bool OnExposeEvent(Gdk.EventExpose evnt)
		{
			Gdk.Window win = evnt.Window;
			Gdk.GC gc = new Gdk.GC(win);
			gc.RgbFgColor = m_background;
			win.DrawRectangle(gc, true, 0, 0, Allocation.Width, Allocation.Height);
			// Centers the grid across the width; below 336 pixels the offset is clamped to 0 and
			// the right end is cut off.
			int left = Math.Max(0, (Allocation.Width - COLUMNS * (CELL_WIDTH + 2)) / 2);
			Pango.Layout layout = CreatePangoLayout(string.Empty);
			layout.FontDescription = Pango.FontDescription.FromString("Monospace Bold 11");
			for (int y = 0; y < ROWS; y++)
			{
				for (int x = 0; x < COLUMNS; x++)
				{
					int cx = left + 1 + x * (CELL_WIDTH + 2);
					int cy = 1 + y * (CELL_HEIGHT + 2);
					Gdk.Color back = m_highlight[x, y] ? m_charforeground : m_charbackground;
					Gdk.Color fore = m_highlight[x, y] ? m_charbackground : m_charforeground;
					gc.RgbFgColor = back;
					win.DrawRectangle(gc, true, cx, cy, CELL_WIDTH, CELL_HEIGHT);
					gc.RgbFgColor = fore;
					int code = m_codes[x, y];
					if (code >= 16 && code <= 20)
					{
						// Bar width in fifths with integer division: code 16 gives 12*1/5 = 2
						// pixels, 18 gives 36/5 = 7, and 20 the full 12.
						win.DrawRectangle(gc, true, cx, cy, CELL_WIDTH * (code - 15) / 5, CELL_HEIGHT);
					}
					else if (code > 32)
					{
						// Codes 0 to 15 and 21 to 32 fall through both branches and leave the cell
						// blank; a glyph is measured so it can be centered in its cell.
						layout.SetText(((char)code).ToString());
						int w, h;
						layout.GetPixelSize(out w, out h);
						win.DrawLayout(gc, cx + (CELL_WIDTH - w) / 2, cy + (CELL_HEIGHT - h) / 2, layout);
					}
				}
			}
			// Returning true marks the expose as handled, so no other handler paints over the LCD.
			return true;
		}
	}
}
