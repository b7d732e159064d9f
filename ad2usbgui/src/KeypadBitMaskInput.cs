/*
 * Shows a dialog of 32 toggle buttons, one for each address label 0 to 31, and converts between
 * their on/off states and a single 32-bit mask. The constructor unpacks the caller's mask into the
 * buttons after Build has created them. When the dialog closes, OnResponse packs the buttons back
 * into a mask, or keeps the original mask unless OK was chosen. SetImageState shows each button's
 * check image only while the button is active, and OnTogglebuttonClicked reapplies it on every
 * toggle. Callers read the result with getmask once the dialog has responded.
 */
namespace ad2usbgui
{
	using System;
	using System.ComponentModel;
	using Gtk;
	using System.Net.Sockets;
	using System.Web;


	public partial class KeypadBitMaskInput : Gtk.Dialog
	{
		cQuantumFoam myqf;

		/// <summary>
		/// Mask passed to the constructor; it becomes the result when the dialog closes with any
		/// response other than OK.
		/// </summary>
		uint savemask;
		/// <summary>
		/// Result returned by getmask; it stays 0 until OnResponse runs.
		/// </summary>
		uint newmask;

		/// <summary>
		/// Bits map to address labels byte-reversed: bits 0 to 7 are labels 24 to 31, bits 8 to 15
		/// are 16 to 23, bits 16 to 23 are 8 to 15, and bits 24 to 31 are 0 to 7. So label N sits
		/// at bit (3 - N/8)*8 + N%8; for example, label 29 is bit 5 (0x20) and label 0 is bit 24
		/// (0x01000000).
		/// </summary>
		public KeypadBitMaskInput(cQuantumFoam qf, uint currentmask)
		{
			myqf = qf;
			savemask = currentmask;
			// Build must run first because it creates the buttons. Its ShowAll makes every check
			// image visible, and the calls below then hide the images of cleared bits. They also
			// override the Active flag that Build sets on togglebutton30.
			this.Build();
			SetImageState(this.togglebutton25,((currentmask & 1)>0)?true:false);
			// Each shift moves the next bit into position 0, so these calls must keep this order
			// to stay the exact inverse of the packing in OnResponse.
			currentmask >>= 1;
			SetImageState(this.togglebutton26,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton27,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton28,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton29,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton30,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton31,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton32,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton17,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton18,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton19,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton20,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton21,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton22,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton23,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton24,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton9,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton10,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton11,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton12,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton13,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton14,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton15,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton16,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton1,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton2,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton3,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton4,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton5,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton6,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton7,((currentmask & 1)>0)?true:false);
			currentmask >>= 1;
			SetImageState(this.togglebutton8,((currentmask & 1)>0)?true:false);
		}

		/// <summary>
		/// Meaningful only after OnResponse has run; before that it returns 0.
		/// </summary>
		public UInt32 getmask()
		{
			return newmask;
		}

		/// <summary>
		/// Runs for OK, Cancel and any other response, such as closing the window. The dialog is
		/// destroyed in every case, so the result must be read through getmask afterwards, not from
		/// the widgets.
		/// </summary>
		protected virtual void OnResponse (object o, Gtk.ResponseArgs args)
		{
			if (args.ResponseId == Gtk.ResponseType.Ok)
			{
				// Packs in the reverse order of the constructor. togglebutton8 (label 7) is ORed
				// first and is shifted 31 times to reach bit 31, and togglebutton25 (label 24) is
				// ORed last at bit 0. Thirty-two ORs and 31 shifts fill exactly 32 bits.
				uint tmask = 0;

				tmask |= (uint)((this.togglebutton8.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton7.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton6.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton5.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton4.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton3.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton2.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton1.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton16.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton15.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton14.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton13.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton12.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton11.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton10.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton9.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton24.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton23.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton22.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton21.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton20.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton19.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton18.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton17.Active)?1:0);

				tmask <<= 1;
				tmask |= (uint)((this.togglebutton32.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton31.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton30.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton29.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton28.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton27.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton26.Active)?1:0);
				tmask <<= 1;
				tmask |= (uint)((this.togglebutton25.Active)?1:0);

				newmask = tmask;
			}
			else
				newmask = savemask;
			this.Destroy();
		}
		   /// <summary>
		   /// Sets Active when given a toggle button, then walks every descendant. It recurses into
		   /// nested containers and shows or hides each Image to match state. For a button built by
		   /// CreateAddressButton, this reaches the check image through the Alignment and HBox and
		   /// leaves the Label alone.
		   /// </summary>
		   public void  SetImageState(Gtk.Container parent, bool state)
		{
			
			if (parent is Gtk.ToggleButton)
				((Gtk.ToggleButton)parent).Active = state;
			
			foreach (Widget child in parent.AllChildren)
			{
				if (child is Gtk.Container)
				{
					Gtk.Container newparent = child as Gtk.Container;
					SetImageState(newparent,state);
				}
				else if (child is Gtk.Image)
				{
					child.Visible = state;
				}
				
			}
		}
		   /// <summary>
		   /// Passes the button's current Active back in, so the Active assignment in SetImageState
		   /// writes the value the button already holds and only the image visibility changes.
		   /// </summary>
		   protected  void OnTogglebuttonClicked (object sender,System.EventArgs e)
		{
			SetImageState((Gtk.Container)sender, ((Gtk.ToggleButton)sender).Active);
		}
	}
}
