using System;
using Gtk;

namespace ad2usbgui
{
	/// <summary>
	/// System > Configure: the keypad addresses on the first page, and a page for each module
	/// that offers settings (added by the caller through AddNoteTab).
	/// </summary>
	public class Configure : Dialog
	{
		private cQuantumFoam m_qf;
		private Notebook m_notebook = new Notebook();

		public Configure(cQuantumFoam qf) : base("Configure", qf.m_MainWindow, DialogFlags.DestroyWithParent)
		{
			m_qf = qf;
			VBox page = new VBox(false, 6);
			page.BorderWidth = 6;
			Label info = new Label("Only keypad messages sent to the chosen addresses are shown.");
			info.Wrap = true;
			page.PackStart(info, false, false, 0);
			Button keypad = new Button("Keypad addresses");
			keypad.Clicked += OnKeypadAddressesClicked;
			page.PackStart(keypad, false, false, 0);
			m_notebook.AppendPage(page, new Label("General"));
			VBox.PackStart(m_notebook, true, true, 0);
			AddButton(Stock.Close, ResponseType.Close);
			Response += delegate { Destroy(); };
			ShowAll();
		}

		public void AddNoteTab(Widget widget, Widget label)
		{
			m_notebook.AppendPage(widget, label);
			widget.ShowAll();
			label.ShowAll();
		}

		/// <summary>
		/// Ok uses the new mask at once and saves it in the hex form ReadConfig reads; Cancel keeps
		/// the old one.
		/// </summary>
		private void OnKeypadAddressesClicked(object sender, EventArgs e)
		{
			KeypadBitMaskInput input = new KeypadBitMaskInput(m_qf, m_qf.m_Config.m_keypad_address_mask);
			input.TransientFor = this;
			if (input.Run() == (int)ResponseType.Ok)
			{
				m_qf.m_Config.m_keypad_address_mask = input.getmask();
				m_qf.UpdateConfigKey("keypad_address_mask", input.getmask().ToString("X8"));
			}
		}
	}
}
