/*
 * Builds the main window's widget tree in code. A UIManager turns the actions into a menu, the top
 * pane holds the status row of menu, status label and two LED images above the LCD, and the bottom
 * pane is a notebook with Log, Layout and Items pages. Every field here stays null until Build
 * assigns it, so Build must run before any of them is used. Handlers for the menu actions, the two
 * buttons and the floorplan's expose are connected at the end of Build.
 */
namespace ad2usbgui {
    using System;
    using Gtk;


    // Represents the window and all its contents
    public partial class MainWindow : Gtk.Window {

        /// <summary>
        /// Holds the action group and builds the menubar from the XML string in Build; its
        /// accelerator group is added to the window.
        /// </summary>
        private Gtk.UIManager UIManager;

        /// <summary>
        /// Build sets this action invisible, and with it the System menu, which is the only menu in
        /// the menubar, until Visible is set back to true.
        /// </summary>
        private Gtk.Action SystemAction;

        /// <summary>
        /// The Firmware Upload menu item; Build connects its Activated event to
        /// OnFirmwareUploadActionActivated.
        /// </summary>
        private Gtk.Action harddiskAction;

        private Gtk.Action HelpAction;

        private Gtk.Action infoAction;

        private Gtk.Action ExitAction;

        private Gtk.Action preferencesAction;

        private Gtk.Action asdfAction;

        private Gtk.Action installpluginAction;

        /// <summary>
        /// Splits the window into the status row and LCD on top and the notebook below.
        /// </summary>
        private Gtk.VPaned vpaned;

        private Gtk.HBox hbox4;

        private Gtk.VBox vbox2;

        private Gtk.HBox hbox5;

        private Gtk.MenuBar menubar;

        private Gtk.Label lblStatus;

        private Gtk.Image imgLed1;

        private Gtk.Image imgLed2;

        private Gtk.HBox lcd_hbox;

        /// <summary>
        /// Blank drawing areas on either side of the LCD that share the spare width of lcd_hbox
        /// with it.
        /// </summary>
        private Gtk.DrawingArea lcd_left_da;

        /// <summary>
        /// The character LCD; Build sets its event mask so it receives button presses.
        /// </summary>
        private MyLCDDisplay.MyLCD mylcd;

        /// <summary>
        /// The right-hand twin of lcd_left_da.
        /// </summary>
        private Gtk.DrawingArea lcd_right_da;

        private Gtk.Notebook notebook1;

        private Gtk.HPaned hpaned1;

        private Gtk.VButtonBox vbuttonbox1;

        private Gtk.Button buttonReset;

        private Gtk.Button buttonCustom;

        private Gtk.ScrolledWindow GtkScrolledWindow;

        /// <summary>
        /// The Log page's text view, inside GtkScrolledWindow so that long text scrolls.
        /// </summary>
        private Gtk.TextView txtLog;

        private Gtk.VBox vboxlogtab;

        private Gtk.Image imgLogIcon;

        private Gtk.Label labellogtab;

        private Gtk.HBox hbox3;

        private Gtk.HBox hpaned3;

        private Gtk.Fixed fixed2;

        private Gtk.VButtonBox vbuttonbox2;

        /// <summary>
        /// The Layout page's canvas, painted by OnFloorplandrawingareaExposeEvent.
        /// </summary>
        private Gtk.DrawingArea floorplandrawingarea;

        private Gtk.VBox vboxlayouttab;

        private Gtk.Image imgLayoutIcon;

        private Gtk.Label labellayouttab;

        private Gtk.ScrolledWindow GtkScrolledWindow1;

        /// <summary>
        /// The Items page's list; Build gives it no model or columns.
        /// </summary>
        private Gtk.TreeView RFTreeView;

        private Gtk.VBox vboxitemstab;

        private Gtk.Image imgItemsIcon;

        private Gtk.Label label4;

        /// <summary>
        /// Creates each field in order, parents before their children, then shows the window and
        /// connects the handlers.
        /// </summary>
        protected virtual void Build() {
            // Stetic.Gui.Initialize has an empty body, so this call sets nothing up.
            Stetic.Gui.Initialize(this);
            // Widget ad2usbgui.MainWindow
            this.UIManager = new Gtk.UIManager();
            // The group named "Default" collects the actions before it is inserted into UIManager.
            Gtk.ActionGroup w1 = new Gtk.ActionGroup("Default");
            // Each label passes through Mono.Unix.Catalog.GetString so it can be translated; an
            // underscore marks the mnemonic letter that follows it.
            this.SystemAction = new Gtk.Action("SystemAction", Mono.Unix.Catalog.GetString("_System"), null, null);
            this.SystemAction.ShortLabel = Mono.Unix.Catalog.GetString("System");
            this.SystemAction.Visible = false;
            w1.Add(this.SystemAction, null);
            // The fourth argument is a GTK stock id, which gives the menu item its icon.
            this.harddiskAction = new Gtk.Action("harddiskAction", Mono.Unix.Catalog.GetString("Firmware Upload"), Mono.Unix.Catalog.GetString("Upload new firmware to the AlarmDecoder"), "gtk-harddisk");
            this.harddiskAction.ShortLabel = Mono.Unix.Catalog.GetString("Firmware _Upload");
            w1.Add(this.harddiskAction, null);
            this.HelpAction = new Gtk.Action("HelpAction", Mono.Unix.Catalog.GetString("_Help"), null, null);
            this.HelpAction.ShortLabel = Mono.Unix.Catalog.GetString("Help");
            w1.Add(this.HelpAction, null);
            this.infoAction = new Gtk.Action("infoAction", Mono.Unix.Catalog.GetString("About"), null, "gtk-info");
            this.infoAction.ShortLabel = Mono.Unix.Catalog.GetString("About");
            w1.Add(this.infoAction, null);
            this.ExitAction = new Gtk.Action("ExitAction", Mono.Unix.Catalog.GetString("_Exit"), null, "gtk-close");
            this.ExitAction.ShortLabel = Mono.Unix.Catalog.GetString("_Exit");
            w1.Add(this.ExitAction, null);
            this.preferencesAction = new Gtk.Action("preferencesAction", Mono.Unix.Catalog.GetString("Configure"), Mono.Unix.Catalog.GetString("Configureation and settings"), "gtk-preferences");
            this.preferencesAction.ShortLabel = Mono.Unix.Catalog.GetString("Configure");
            w1.Add(this.preferencesAction, null);
            this.asdfAction = new Gtk.Action("asdfAction", Mono.Unix.Catalog.GetString("asdf"), null, null);
            this.asdfAction.ShortLabel = Mono.Unix.Catalog.GetString("asdf");
            w1.Add(this.asdfAction, null);
            this.installpluginAction = new Gtk.Action("installpluginAction", Mono.Unix.Catalog.GetString("Install Plugin Module"), null, "gtk-properties");
            this.installpluginAction.ShortLabel = Mono.Unix.Catalog.GetString("Install Plugin");
            w1.Add(this.installpluginAction, null);
            // Inserted at index 0, so the XML below finds its actions by their names.
            this.UIManager.InsertActionGroup(w1, 0);
            // Without this group in the window, accelerators bound to the actions would not fire.
            this.AddAccelGroup(this.UIManager.AccelGroup);
            this.Name = "ad2usbgui.MainWindow";
            this.Title = Mono.Unix.Catalog.GetString("AlarmDecoder Keypad App");
            // Loaded from a resource embedded in this assembly, so the name must match the
            // embedded resource's name exactly.
            this.Icon = Gdk.Pixbuf.LoadFromResource("BrileRel.ico");
            this.WindowPosition = Gtk.WindowPosition.Center;
            this.BorderWidth = 1;
            // Container child ad2usbgui.MainWindow.Gtk.Container+ContainerChild
            this.vpaned = new Gtk.VPaned();
            this.vpaned.Name = "vpaned";
            // The divider starts 123 pixels from the top, which is the first height of the status
            // row and LCD.
            this.vpaned.Position = 123;
            // Container child vpaned.Gtk.Paned+PanedChild
            this.hbox4 = new Gtk.HBox();
            this.hbox4.Name = "hbox4";
            this.hbox4.Spacing = 6;
            // Container child hbox4.Gtk.Box+BoxChild
            this.vbox2 = new Gtk.VBox();
            // A height request of 1 lets the pane shrink this box almost to nothing instead of
            // holding it at its natural height.
            this.vbox2.HeightRequest = 1;
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            // Container child vbox2.Gtk.Box+BoxChild
            this.hbox5 = new Gtk.HBox();
            this.hbox5.Name = "hbox5";
            this.hbox5.Spacing = 6;
            // Container child hbox5.Gtk.Box+BoxChild
            this.UIManager.AddUiFromString("<ui><menubar name='menubar'><menu name='SystemAction' action='SystemAction'><menuitem name='infoAction' action='infoAction'/><menuitem name='harddiskAction' action='harddiskAction'/><menuitem name='installpluginAction' action='installpluginAction'/><menuitem name='preferencesAction' action='preferencesAction'/><menuitem name='ExitAction' action='ExitAction'/></menu></menubar></ui>");
            // The path comes from the menubar's name in the XML.
            this.menubar = ((Gtk.MenuBar)(this.UIManager.GetWidget("/menubar")));
            this.menubar.TooltipMarkup = "Configuration menu and utilities";
            this.menubar.Name = "menubar";
            this.hbox5.Add(this.menubar);
            // Expand and Fill set to false keep the menubar at its natural width, while lblStatus,
            // left at the default packing, takes the spare width of the row.
            Gtk.Box.BoxChild w7 = ((Gtk.Box.BoxChild)(this.hbox5[this.menubar]));
            w7.Position = 0;
            w7.Expand = false;
            w7.Fill = false;
            // Container child hbox5.Gtk.Box+BoxChild
            this.lblStatus = new Gtk.Label();
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.LabelProp = Mono.Unix.Catalog.GetString("Initializing");
            // Justify only aligns the lines of multi-line text against one another; it doesn't
            // move a single line within the label.
            this.lblStatus.Justify = Gtk.Justification.Right;
            this.hbox5.Add(this.lblStatus);
            Gtk.Box.BoxChild w8 = ((Gtk.Box.BoxChild)(this.hbox5[this.lblStatus]));
            w8.Position = 1;
            // Container child hbox5.Gtk.Box+BoxChild
            this.imgLed1 = new Gtk.Image();
            this.imgLed1.TooltipMarkup = "Ready Indicator";
            this.imgLed1.Name = "imgLed1";
            this.imgLed1.Pixbuf = Gdk.Pixbuf.LoadFromResource("led-off.png");
            this.hbox5.Add(this.imgLed1);
            Gtk.Box.BoxChild w9 = ((Gtk.Box.BoxChild)(this.hbox5[this.imgLed1]));
            w9.Position = 2;
            w9.Expand = false;
            w9.Fill = false;
            // Container child hbox5.Gtk.Box+BoxChild
            this.imgLed2 = new Gtk.Image();
            this.imgLed2.TooltipMarkup = "Armed Indicator";
            this.imgLed2.Name = "imgLed2";
            // Adds 5 pixels of padding around imgLed2 only, so the two LEDs are spaced unevenly.
            this.imgLed2.Xpad = 5;
            this.imgLed2.Ypad = 5;
            this.imgLed2.Pixbuf = Gdk.Pixbuf.LoadFromResource("led-off.png");
            this.hbox5.Add(this.imgLed2);
            Gtk.Box.BoxChild w10 = ((Gtk.Box.BoxChild)(this.hbox5[this.imgLed2]));
            w10.Position = 3;
            w10.Expand = false;
            w10.Fill = false;
            this.vbox2.Add(this.hbox5);
            Gtk.Box.BoxChild w11 = ((Gtk.Box.BoxChild)(this.vbox2[this.hbox5]));
            w11.Position = 0;
            w11.Expand = false;
            w11.Fill = false;
            // Container child vbox2.Gtk.Box+BoxChild
            this.lcd_hbox = new Gtk.HBox();
            this.lcd_hbox.Name = "lcd_hbox";
            // Container child lcd_hbox.Gtk.Box+BoxChild
            this.lcd_left_da = new Gtk.DrawingArea();
            this.lcd_left_da.Name = "lcd_left_da";
            this.lcd_hbox.Add(this.lcd_left_da);
            Gtk.Box.BoxChild w12 = ((Gtk.Box.BoxChild)(this.lcd_hbox[this.lcd_left_da]));
            // Positions follow the order of Add, so the LCD sits between the two blank areas.
            w12.Position = 0;
            // Container child lcd_hbox.Gtk.Box+BoxChild
            this.mylcd = new global::MyLCDDisplay.MyLCD();
            this.mylcd.Events = Gdk.EventMask.ButtonPressMask;
            this.mylcd.Name = "mylcd";
            this.lcd_hbox.Add(this.mylcd);
            Gtk.Box.BoxChild w13 = ((Gtk.Box.BoxChild)(this.lcd_hbox[this.mylcd]));
            w13.Position = 1;
            // Container child lcd_hbox.Gtk.Box+BoxChild
            this.lcd_right_da = new Gtk.DrawingArea();
            this.lcd_right_da.Name = "lcd_right_da";
            this.lcd_hbox.Add(this.lcd_right_da);
            Gtk.Box.BoxChild w14 = ((Gtk.Box.BoxChild)(this.lcd_hbox[this.lcd_right_da]));
            w14.Position = 2;
            this.vbox2.Add(this.lcd_hbox);
            Gtk.Box.BoxChild w15 = ((Gtk.Box.BoxChild)(this.vbox2[this.lcd_hbox]));
            w15.Position = 1;
            this.hbox4.Add(this.vbox2);
            Gtk.Box.BoxChild w16 = ((Gtk.Box.BoxChild)(this.hbox4[this.vbox2]));
            w16.Position = 0;
            this.vpaned.Add(this.hbox4);
            Gtk.Paned.PanedChild w17 = ((Gtk.Paned.PanedChild)(this.vpaned[this.hbox4]));
            // With Resize false, the top pane keeps its height when the window grows, and the
            // notebook gets the extra height.
            w17.Resize = false;
            // Container child vpaned.Gtk.Paned+PanedChild
            this.notebook1 = new Gtk.Notebook();
            this.notebook1.CanFocus = true;
            this.notebook1.Name = "notebook1";
            this.notebook1.CurrentPage = 0;
            this.notebook1.ShowBorder = false;
            // Container child notebook1.Gtk.Notebook+NotebookChild
            this.hpaned1 = new Gtk.HPaned();
            this.hpaned1.CanFocus = true;
            this.hpaned1.Name = "hpaned1";
            // Gives the button column 62 pixels at the left of the Log page.
            this.hpaned1.Position = 62;
            // Container child hpaned1.Gtk.Paned+PanedChild
            this.vbuttonbox1 = new Gtk.VButtonBox();
            this.vbuttonbox1.Name = "vbuttonbox1";
            // Packs the buttons at the top of the column.
            this.vbuttonbox1.LayoutStyle = Gtk.ButtonBoxStyle.Start;
            // Container child vbuttonbox1.Gtk.ButtonBox+ButtonBoxChild
            this.buttonReset = new Gtk.Button();
            this.buttonReset.TooltipMarkup = "Restart the AD2USB device.";
            // 40 pixels tall to fit the two-line label.
            this.buttonReset.HeightRequest = 40;
            this.buttonReset.CanFocus = true;
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.UseUnderline = true;
            this.buttonReset.Label = Mono.Unix.Catalog.GetString("Restart\nAd2usb");
            this.vbuttonbox1.Add(this.buttonReset);
            // No Position is set, so the button keeps index 0, which Add gave it as the first
            // child.
            Gtk.ButtonBox.ButtonBoxChild w2 = ((Gtk.ButtonBox.ButtonBoxChild)(this.vbuttonbox1[this.buttonReset]));
            w2.Expand = false;
            w2.Fill = false;
            // Container child vbuttonbox1.Gtk.ButtonBox+ButtonBoxChild
            this.buttonCustom = new Gtk.Button();
            this.buttonCustom.TooltipMarkup = "Send a custom message to the AD2USB device. Example L171 to fault zone 17 on a zone expander we are emulating.";
            this.buttonCustom.CanFocus = true;
            this.buttonCustom.Name = "buttonCustom";
            this.buttonCustom.UseUnderline = true;
            this.buttonCustom.Label = Mono.Unix.Catalog.GetString("Custom\nCommand");
            this.vbuttonbox1.Add(this.buttonCustom);
            Gtk.ButtonBox.ButtonBoxChild w3 = ((Gtk.ButtonBox.ButtonBoxChild)(this.vbuttonbox1[this.buttonCustom]));
            w3.Position = 1;
            w3.Expand = false;
            w3.Fill = false;
            this.hpaned1.Add(this.vbuttonbox1);
            Gtk.Paned.PanedChild w18 = ((Gtk.Paned.PanedChild)(this.hpaned1[this.vbuttonbox1]));
            w18.Resize = false;
            // Container child hpaned1.Gtk.Paned+PanedChild
            this.GtkScrolledWindow = new Gtk.ScrolledWindow();
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
            // Container child GtkScrolledWindow.Gtk.Container+ContainerChild
            this.txtLog = new Gtk.TextView();
            this.txtLog.CanFocus = true;
            this.txtLog.Name = "txtLog";
            this.GtkScrolledWindow.Add(this.txtLog);
            this.hpaned1.Add(this.GtkScrolledWindow);
            // Added first, so the Log page is page 0; SetTabLabel below replaces its default tab
            // text.
            this.notebook1.Add(this.hpaned1);
            // Notebook tab
            this.vboxlogtab = new Gtk.VBox();
            this.vboxlogtab.Name = "vboxlogtab";
            // Container child vboxlogtab.Gtk.Box+BoxChild
            this.imgLogIcon = new Gtk.Image();
            this.imgLogIcon.Name = "imgLogIcon";
            // This name includes the namespace and folder, while the window icon and the LEDs use
            // bare names; each must match its resource's name as it was embedded.
            this.imgLogIcon.Pixbuf = global::Gdk.Pixbuf.LoadFromResource("ad2usbgui.resources.log-icon.png");
            this.vboxlogtab.Add(this.imgLogIcon);
            Gtk.Box.BoxChild w19 = ((Gtk.Box.BoxChild)(this.vboxlogtab[this.imgLogIcon]));
            w19.Position = 0;
            // Container child vboxlogtab.Gtk.Box+BoxChild
            this.labellogtab = new Gtk.Label();
            this.labellogtab.TooltipMarkup = "Log Window";
            // Each of the three tab labels asks for 80 pixels, which keeps the tabs the same
            // width.
            this.labellogtab.WidthRequest = 80;
            this.labellogtab.Name = "labellogtab";
            this.labellogtab.LabelProp = Mono.Unix.Catalog.GetString("Log");
            this.vboxlogtab.Add(this.labellogtab);
            Gtk.Box.BoxChild w20 = ((Gtk.Box.BoxChild)(this.vboxlogtab[this.labellogtab]));
            w20.Position = 1;
            // ShowAll on a container doesn't reach a notebook's tab labels, so each tab box is
            // shown here on its own.
            this.notebook1.SetTabLabel(this.hpaned1, this.vboxlogtab);
            this.vboxlogtab.ShowAll();
            // Container child notebook1.Gtk.Notebook+NotebookChild
            this.hbox3 = new Gtk.HBox();
            this.hbox3.Name = "hbox3";
            this.hbox3.Spacing = 6;
            // Container child hbox3.Gtk.Box+BoxChild
            this.hpaned3 = new Gtk.HBox();
            this.hpaned3.Name = "hpaned3";
            this.hpaned3.Spacing = 6;
            // Container child hpaned3.Gtk.Box+BoxChild
            this.fixed2 = new Gtk.Fixed();
            this.fixed2.WidthRequest = 50;
            this.fixed2.Name = "fixed2";
            // Draws into its parent's window rather than a GDK window of its own.
            this.fixed2.HasWindow = false;
            // Container child fixed2.Gtk.Fixed+FixedChild
            this.vbuttonbox2 = new Gtk.VButtonBox();
            this.vbuttonbox2.Name = "vbuttonbox2";
            this.fixed2.Add(this.vbuttonbox2);
            Gtk.Fixed.FixedChild w21 = ((Gtk.Fixed.FixedChild)(this.fixed2[this.vbuttonbox2]));
            // Puts the empty button box 36 pixels left of fixed2's origin, outside fixed2's
            // 50-pixel width.
            w21.X = -36;
            w21.Y = 73;
            this.hpaned3.Add(this.fixed2);
            Gtk.Box.BoxChild w22 = ((Gtk.Box.BoxChild)(this.hpaned3[this.fixed2]));
            w22.Position = 0;
            // fixed2 keeps its 50 pixels, and floorplandrawingarea, left at the default packing,
            // takes the rest of the width.
            w22.Expand = false;
            // Container child hpaned3.Gtk.Box+BoxChild
            this.floorplandrawingarea = new Gtk.DrawingArea();
            this.floorplandrawingarea.Name = "floorplandrawingarea";
            this.hpaned3.Add(this.floorplandrawingarea);
            Gtk.Box.BoxChild w23 = ((Gtk.Box.BoxChild)(this.hpaned3[this.floorplandrawingarea]));
            w23.Position = 1;
            this.hbox3.Add(this.hpaned3);
            Gtk.Box.BoxChild w24 = ((Gtk.Box.BoxChild)(this.hbox3[this.hpaned3]));
            w24.Position = 0;
            // The second page added, so the Layout page is index 1.
            this.notebook1.Add(this.hbox3);
            Gtk.Notebook.NotebookChild w25 = ((Gtk.Notebook.NotebookChild)(this.notebook1[this.hbox3]));
            w25.Position = 1;
            // Notebook tab
            this.vboxlayouttab = new Gtk.VBox();
            this.vboxlayouttab.Name = "vboxlayouttab";
            // Container child vboxlayouttab.Gtk.Box+BoxChild
            this.imgLayoutIcon = new Gtk.Image();
            this.imgLayoutIcon.Name = "imgLayoutIcon";
            this.imgLayoutIcon.Pixbuf = global::Gdk.Pixbuf.LoadFromResource("ad2usbgui.resources.layout-icon.png");
            this.vboxlayouttab.Add(this.imgLayoutIcon);
            Gtk.Box.BoxChild w26 = ((Gtk.Box.BoxChild)(this.vboxlayouttab[this.imgLayoutIcon]));
            w26.Position = 0;
            // Container child vboxlayouttab.Gtk.Box+BoxChild
            this.labellayouttab = new Gtk.Label();
            this.labellayouttab.TooltipMarkup = "Visual floorplan view of the system.";
            this.labellayouttab.WidthRequest = 80;
            this.labellayouttab.Name = "labellayouttab";
            this.labellayouttab.LabelProp = Mono.Unix.Catalog.GetString("Layout");
            this.vboxlayouttab.Add(this.labellayouttab);
            Gtk.Box.BoxChild w27 = ((Gtk.Box.BoxChild)(this.vboxlayouttab[this.labellayouttab]));
            w27.Position = 1;
            this.notebook1.SetTabLabel(this.hbox3, this.vboxlayouttab);
            this.vboxlayouttab.ShowAll();
            // Container child notebook1.Gtk.Notebook+NotebookChild
            this.GtkScrolledWindow1 = new Gtk.ScrolledWindow();
            this.GtkScrolledWindow1.Name = "GtkScrolledWindow1";
            this.GtkScrolledWindow1.ShadowType = Gtk.ShadowType.In;
            // Container child GtkScrolledWindow1.Gtk.Container+ContainerChild
            this.RFTreeView = new Gtk.TreeView();
            this.RFTreeView.CanFocus = true;
            this.RFTreeView.Name = "RFTreeView";
            this.GtkScrolledWindow1.Add(this.RFTreeView);
            // The third page added, so the Items page is index 2.
            this.notebook1.Add(this.GtkScrolledWindow1);
            Gtk.Notebook.NotebookChild w29 = ((Gtk.Notebook.NotebookChild)(this.notebook1[this.GtkScrolledWindow1]));
            w29.Position = 2;
            // Notebook tab
            this.vboxitemstab = new Gtk.VBox();
            this.vboxitemstab.Name = "vboxitemstab";
            // Container child vboxitemstab.Gtk.Box+BoxChild
            this.imgItemsIcon = new Gtk.Image();
            this.imgItemsIcon.Name = "imgItemsIcon";
            this.imgItemsIcon.Pixbuf = global::Gdk.Pixbuf.LoadFromResource("ad2usbgui.resources.items-icon.png");
            this.vboxitemstab.Add(this.imgItemsIcon);
            Gtk.Box.BoxChild w30 = ((Gtk.Box.BoxChild)(this.vboxitemstab[this.imgItemsIcon]));
            w30.Position = 0;
            // Container child vboxitemstab.Gtk.Box+BoxChild
            this.label4 = new Gtk.Label();
            this.label4.TooltipMarkup = "System Sensors and Devices";
            this.label4.WidthRequest = 80;
            this.label4.Name = "label4";
            this.label4.LabelProp = Mono.Unix.Catalog.GetString("Items");
            this.vboxitemstab.Add(this.label4);
            Gtk.Box.BoxChild w31 = ((Gtk.Box.BoxChild)(this.vboxitemstab[this.label4]));
            w31.Position = 1;
            this.notebook1.SetTabLabel(this.GtkScrolledWindow1, this.vboxitemstab);
            this.vboxitemstab.ShowAll();
            this.vpaned.Add(this.notebook1);
            this.Add(this.vpaned);
            // Shows every widget under the window; the window itself is shown further down.
            if ((this.Child != null)) {
                this.Child.ShowAll();
            }
            // These defaults take effect when the window is first shown, so they are set before
            // Show.
            this.DefaultWidth = 612;
            this.DefaultHeight = 537;
            // Realized is connected before Show, which realizes the window. The other handlers are
            // connected after the window is built and shown, so none of them fire while the widget
            // tree is only partly built.
            this.Realized += new System.EventHandler(this.OnRealized);
            this.Show();
            this.DeleteEvent += new Gtk.DeleteEventHandler(this.OnDeleteEvent);
            // Each menu action's Activated event goes to its own handler method of this class.
            this.harddiskAction.Activated += new System.EventHandler(this.OnFirmwareUploadActionActivated);
            this.infoAction.Activated += new System.EventHandler(this.OnInfoActionActivated);
            this.ExitAction.Activated += new System.EventHandler(this.OnExitActionActivated);
            this.preferencesAction.Activated += new System.EventHandler(this.OnConfigureActionActivated);
            this.installpluginAction.Activated += new System.EventHandler(this.OnLoadmoduleActionActivated);
            this.buttonReset.Clicked += new System.EventHandler(this.OnButtonResetClicked);
            this.buttonCustom.Clicked += new System.EventHandler(this.OnButtonCustomClicked);
            // The Layout page is painted by this handler on each expose; no other widget gets a
            // draw handler here.
            this.floorplandrawingarea.ExposeEvent += new Gtk.ExposeEventHandler(this.OnFloorplandrawingareaExposeEvent);
        }
    }
}
