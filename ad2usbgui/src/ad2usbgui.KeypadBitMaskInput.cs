/*
 * Builds the dialog's widget tree: a table of 4 rows by 8 columns holding 32 toggle buttons, each
 * with a check image and an address label, plus Cancel and OK buttons in the action area.
 * CreateAddressButton constructs one button and attaches it to a single table cell, so table1 must
 * exist before it is called. Build places label N at row N/8 and column N%8 and shows the dialog.
 * Only after that does it connect the response and toggle handlers. Because ShowAll runs before
 * any handler exists, every check image starts visible whatever each button's Active state.
 */
namespace ad2usbgui
{
	public partial class KeypadBitMaskInput
	{
		/// <summary>
		/// Grid holding the 32 address buttons; CreateAddressButton attaches each button into it.
		/// </summary>
		private global::Gtk.Table table1;
		/// <summary>
		/// Each field number is one above the label its button shows: togglebutton1 shows 0 and
		/// togglebutton32 shows 31.
		/// </summary>
		private global::Gtk.ToggleButton togglebutton1;
		private global::Gtk.ToggleButton togglebutton10;
		private global::Gtk.ToggleButton togglebutton11;
		private global::Gtk.ToggleButton togglebutton12;
		private global::Gtk.ToggleButton togglebutton13;
		private global::Gtk.ToggleButton togglebutton14;
		private global::Gtk.ToggleButton togglebutton15;
		private global::Gtk.ToggleButton togglebutton16;
		private global::Gtk.ToggleButton togglebutton17;
		private global::Gtk.ToggleButton togglebutton18;
		private global::Gtk.ToggleButton togglebutton19;
		private global::Gtk.ToggleButton togglebutton2;
		private global::Gtk.ToggleButton togglebutton20;
		private global::Gtk.ToggleButton togglebutton21;
		private global::Gtk.ToggleButton togglebutton22;
		private global::Gtk.ToggleButton togglebutton23;
		private global::Gtk.ToggleButton togglebutton24;
		private global::Gtk.ToggleButton togglebutton25;
		private global::Gtk.ToggleButton togglebutton26;
		private global::Gtk.ToggleButton togglebutton27;
		private global::Gtk.ToggleButton togglebutton28;
		private global::Gtk.ToggleButton togglebutton29;
		private global::Gtk.ToggleButton togglebutton3;
		private global::Gtk.ToggleButton togglebutton30;
		private global::Gtk.ToggleButton togglebutton31;
		private global::Gtk.ToggleButton togglebutton32;
		private global::Gtk.ToggleButton togglebutton4;
		private global::Gtk.ToggleButton togglebutton5;
		private global::Gtk.ToggleButton togglebutton6;
		private global::Gtk.ToggleButton togglebutton7;
		private global::Gtk.ToggleButton togglebutton8;
		private global::Gtk.ToggleButton togglebutton9;
		/// <summary>
		/// Cancel and OK emit ResponseType.Cancel and ResponseType.Ok. OnResponse uses these ids to
		/// choose between the saved mask and the newly packed one.
		/// </summary>
		private global::Gtk.Button buttonCancel;
		private global::Gtk.Button buttonOk;

		/// <summary>
		/// Nests an Alignment, an HBox, an Image and a Label inside the button, so that
		/// SetImageState can reach the Image by walking containers. The image is always the stock
		/// apply icon at menu size; its visibility, not its picture, marks a selected address. left
		/// and top choose the cell, and the button spans exactly one column and one row.
		/// </summary>
		private global::Gtk.ToggleButton CreateAddressButton (string name, string label, int width, uint left, uint top)
		{
			global::Gtk.ToggleButton button = new global::Gtk.ToggleButton ();
			button.WidthRequest = width;
			// Every button has a 40-pixel height; only the width varies, 45 for row 0 and 40
			// elsewhere, as passed in by Build.
			button.HeightRequest = 40;
			button.CanFocus = true;
			button.Name = name;
			button.UseUnderline = true;
			// Zero scale keeps the image and label at their natural size, centred in the button.
			global::Gtk.Alignment alignment = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			global::Gtk.HBox box = new global::Gtk.HBox ();
			box.Spacing = 2;
			// Each call creates its own Image, so hiding one button's image leaves all the others
			// untouched.
			global::Gtk.Image image = new global::Gtk.Image ();
			image.Pixbuf = global::Stetic.IconLoader.LoadIcon (this, "gtk-apply", global::Gtk.IconSize.Menu);
			box.Add (image);
			global::Gtk.Label text = new global::Gtk.Label ();
			text.LabelProp = global::Mono.Unix.Catalog.GetString (label);
			text.UseUnderline = true;
			box.Add (text);
			alignment.Add (box);
			button.Add (alignment);
			// The button must be added before the TableChild lookup below, since table1 returns
			// attachment properties only for its own children.
			this.table1.Add (button);
			global::Gtk.Table.TableChild child = ((global::Gtk.Table.TableChild)(this.table1 [button]));
			child.TopAttach = top;
			child.BottomAttach = top + 1;
			child.LeftAttach = left;
			child.RightAttach = left + 1;
			// Fill without Expand lets the button fill its cell, while the cell itself takes no
			// extra space when the dialog grows.
			child.XOptions = global::Gtk.AttachOptions.Fill;
			child.YOptions = global::Gtk.AttachOptions.Fill;
			return button;
		}

		/// <summary>
		/// Must run once from the constructor before any button is read, because every widget field
		/// is null until this method assigns it.
		/// </summary>
		protected virtual void Build ()
		{
			global::Stetic.Gui.Initialize (this);
			// Widget ad2usbgui.KeypadBitMaskInput
			this.Name = "ad2usbgui.KeypadBitMaskInput";
			this.Title = global::Mono.Unix.Catalog.GetString ("Select Addresses");
			this.Icon = global::Gdk.Pixbuf.LoadFromResource ("BrileRel-1.ico");
			this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
			// Internal child ad2usbgui.KeypadBitMaskInput.VBox
			global::Gtk.VBox w1 = this.VBox;
			w1.Name = "dialog1_VBox";
			w1.BorderWidth = 2;
			// Container child dialog1_VBox.Gtk.Box+BoxChild
			this.table1 = new global::Gtk.Table (4, 8, false);
			this.table1.Name = "table1";
			this.table1.RowSpacing = 6;
			this.table1.ColumnSpacing = 6;
			// Arguments are field name, label, width, column and row. For example, togglebutton10
			// shows 9 at column 1 of row 1, since 9 = 8*1 + 1.
			this.togglebutton1 = CreateAddressButton ("togglebutton1", "0", 45, 0, 0);
			this.togglebutton10 = CreateAddressButton ("togglebutton10", "9", 40, 1, 1);
			this.togglebutton11 = CreateAddressButton ("togglebutton11", "10", 40, 2, 1);
			this.togglebutton12 = CreateAddressButton ("togglebutton12", "11", 40, 3, 1);
			this.togglebutton13 = CreateAddressButton ("togglebutton13", "12", 40, 4, 1);
			this.togglebutton14 = CreateAddressButton ("togglebutton14", "13", 40, 5, 1);
			this.togglebutton15 = CreateAddressButton ("togglebutton15", "14", 40, 6, 1);
			this.togglebutton16 = CreateAddressButton ("togglebutton16", "15", 40, 7, 1);
			this.togglebutton17 = CreateAddressButton ("togglebutton17", "16", 40, 0, 2);
			this.togglebutton18 = CreateAddressButton ("togglebutton18", "17", 40, 1, 2);
			this.togglebutton19 = CreateAddressButton ("togglebutton19", "18", 40, 2, 2);
			this.togglebutton2 = CreateAddressButton ("togglebutton2", "1", 45, 1, 0);
			this.togglebutton20 = CreateAddressButton ("togglebutton20", "19", 40, 3, 2);
			this.togglebutton21 = CreateAddressButton ("togglebutton21", "20", 40, 4, 2);
			this.togglebutton22 = CreateAddressButton ("togglebutton22", "21", 40, 5, 2);
			this.togglebutton23 = CreateAddressButton ("togglebutton23", "22", 40, 6, 2);
			this.togglebutton24 = CreateAddressButton ("togglebutton24", "23", 40, 7, 2);
			this.togglebutton25 = CreateAddressButton ("togglebutton25", "24", 40, 0, 3);
			this.togglebutton26 = CreateAddressButton ("togglebutton26", "25", 40, 1, 3);
			this.togglebutton27 = CreateAddressButton ("togglebutton27", "26", 40, 2, 3);
			this.togglebutton28 = CreateAddressButton ("togglebutton28", "27", 40, 3, 3);
			this.togglebutton29 = CreateAddressButton ("togglebutton29", "28", 40, 4, 3);
			this.togglebutton3 = CreateAddressButton ("togglebutton3", "2", 45, 2, 0);
			this.togglebutton30 = CreateAddressButton ("togglebutton30", "29", 40, 5, 3);
			// Set before any handler is connected, so it runs no OnTogglebuttonClicked. The
			// constructor's SetImageState calls later replace it with bit 5 of the caller's mask.
			this.togglebutton30.Active = true;
			this.togglebutton31 = CreateAddressButton ("togglebutton31", "30", 40, 6, 3);
			this.togglebutton32 = CreateAddressButton ("togglebutton32", "31", 40, 7, 3);
			this.togglebutton4 = CreateAddressButton ("togglebutton4", "3", 45, 3, 0);
			this.togglebutton5 = CreateAddressButton ("togglebutton5", "4", 45, 4, 0);
			this.togglebutton6 = CreateAddressButton ("togglebutton6", "5", 45, 5, 0);
			this.togglebutton7 = CreateAddressButton ("togglebutton7", "6", 45, 6, 0);
			this.togglebutton8 = CreateAddressButton ("togglebutton8", "7", 45, 7, 0);
			this.togglebutton9 = CreateAddressButton ("togglebutton9", "8", 40, 0, 1);
			w1.Add (this.table1);
			// Position 0 with Expand and Fill false keeps the table at its natural height at the
			// top of the VBox.
			global::Gtk.Box.BoxChild w2 = ((global::Gtk.Box.BoxChild)(w1 [this.table1]));
			w2.Position = 0;
			w2.Expand = false;
			w2.Fill = false;
			// Internal child ad2usbgui.KeypadBitMaskInput.ActionArea
			global::Gtk.HButtonBox w3 = this.ActionArea;
			w3.Name = "dialog1_ActionArea";
			w3.Spacing = 10;
			w3.BorderWidth = 5;
			// End packs the action buttons against the right edge, with Cancel first.
			w3.LayoutStyle = global::Gtk.ButtonBoxStyle.End;
			// Container child dialog1_ActionArea.Gtk.ButtonBox+ButtonBoxChild
			this.buttonCancel = new global::Gtk.Button ();
			this.buttonCancel.CanDefault = true;
			this.buttonCancel.CanFocus = true;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseStock = true;
			this.buttonCancel.UseUnderline = true;
			this.buttonCancel.Label = "gtk-cancel";
			// AddActionWidget ties the button to a response id, so a click emits Response with
			// that id and needs no Clicked handler.
			this.AddActionWidget (this.buttonCancel, global::Gtk.ResponseType.Cancel);
			global::Gtk.ButtonBox.ButtonBoxChild w4 = ((global::Gtk.ButtonBox.ButtonBoxChild)(w3 [this.buttonCancel]));
			w4.Expand = false;
			w4.Fill = false;
			// Container child dialog1_ActionArea.Gtk.ButtonBox+ButtonBoxChild
			this.buttonOk = new global::Gtk.Button ();
			this.buttonOk.CanDefault = true;
			this.buttonOk.CanFocus = true;
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.UseStock = true;
			this.buttonOk.UseUnderline = true;
			this.buttonOk.Label = "gtk-ok";
			this.AddActionWidget (this.buttonOk, global::Gtk.ResponseType.Ok);
			global::Gtk.ButtonBox.ButtonBoxChild w5 = ((global::Gtk.ButtonBox.ButtonBoxChild)(w3 [this.buttonOk]));
			// Position 1 places OK after Cancel in the action area.
			w5.Position = 1;
			w5.Expand = false;
			w5.Fill = false;
			// ShowAll makes every descendant visible, including each check image, whether or not
			// its button is active. The constructor hides the images of cleared bits afterwards.
			if ((this.Child != null)) {
				this.Child.ShowAll ();
			}
			// Default size of 412 by 247 pixels; the table's size requests still set the minimum.
			this.DefaultWidth = 412;
			this.DefaultHeight = 247;
			// Handlers are connected only after Show, so none of the setup above triggers
			// OnResponse or OnTogglebuttonClicked.
			this.Show ();
			// Response drives OnResponse, which sets the result mask and then destroys the dialog.
			this.Response += new global::Gtk.ResponseHandler (this.OnResponse);
			// All 32 buttons share OnTogglebuttonClicked, which acts only on its sender. The order
			// of these connections therefore has no effect.
			this.togglebutton9.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton8.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton7.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton6.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton5.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton4.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton32.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton31.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton30.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton3.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton29.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton28.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton27.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton26.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton25.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton24.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton23.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton22.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton21.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton20.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton2.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton19.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton18.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton17.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton16.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton15.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton14.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton13.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton12.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton11.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton10.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
			this.togglebutton1.Toggled += new global::System.EventHandler (this.OnTogglebuttonClicked);
		}
	}
}
