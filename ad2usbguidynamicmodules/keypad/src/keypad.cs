/*
 * Adds a keypad tab to the host's notebook and turns both mouse clicks on its pictures and key
 * presses in the main window into character strings passed to the host's SendKeys. init must run
 * first: it stores the host object, subscribes to the main window's key presses, fills the
 * key-to-character table, loads the settings file, builds the tab through addnotebook and hooks an
 * idle callback, and every handler depends on the host reference and settings it sets. Each
 * on-screen button has a press handler that sends its character and swaps in an "-on" picture, and
 * a release handler that puts the normal picture back. The four function buttons, and Alt with A
 * to D on the keyboard, send three copies of a control character numbered 1 to 4, and when the
 * settings ask for it they first require a Yes in a warning dialog. Keyboard input is acted on
 * only while the host reports the panel as disarmed, while clicks on the pictures are not checked
 * against that state.
 */
using System;
using ad2usbgui;
using ad2usbgui.@dynamic.api;
using Gtk;
using Glade;
using System.IO;
using System.Collections.Generic;
using Gdk;
using Image = Gtk.Image;

namespace ad2usbgui.@dynamic.modules
{
    /// <summary>
    /// Implements ad2usbModule; the host calls getName, getVersion, getDescription and init, and
    /// everything else runs from GTK events or the host's idle loop once init has finished.
    /// </summary>
    public class keypad : ad2usbModule
    {
        /// <summary>
        /// Settings deserialized from keypadplugin.config in init; only confirm_function_keys is
        /// read here, and it decides whether function keys ask for confirmation before sending. It
        /// is null until init has loaded it.
        /// </summary>
        private Configuration myConfig;
        /// <summary>
        /// Time stamp written only by myIdleLoop; it starts as DateTime.MinValue.
        /// </summary>
        private DateTime m_LastTime;
        #pragma warning restore 649

        /// <summary>
        /// Host object handed to init; it supplies the main window, notebook, image cache, panel
        /// state, idle event and SendKeys, so every handler needs it set first.
        /// </summary>
        private cQuantumFoam QuantumFoam;

        /// <summary>
        /// Each Widget attribute binds its field to the Glade widget with that id when addnotebook
        /// calls Autoconnect; until then the field is null.
        /// </summary>
        [Widget("Config")]
        private HBox config = null;
        [Widget("Keypad")]
        private HBox layout = null;

        /// <summary>
        /// Each button is an Image inside an EventBox: the Image shows the picture and the EventBox
        /// receives the mouse presses and releases, since a plain Gtk Image has no window of its
        /// own to get button events.
        /// </summary>
        [Widget("ImageF1")]
        private Image ImageF1 = null;
        [Widget("ImageF1EventBox")]
        private EventBox ImageF1Eventbox = null;

        [Widget("ImageF2")]
        private Image ImageF2 = null;
        [Widget("ImageF2EventBox")]
        private EventBox ImageF2Eventbox = null;

        [Widget("ImageF3")]
        private Image ImageF3 = null;
        [Widget("ImageF3EventBox")]
        private EventBox ImageF3Eventbox = null;

        [Widget("ImageF4")]
        private Image ImageF4 = null;
        [Widget("ImageF4EventBox")]
        private EventBox ImageF4Eventbox = null;

        [Widget("Image1")]
        private Image Image1 = null;
        [Widget("Image1EventBox")]
        private EventBox Image1Eventbox = null;

        [Widget("Image2")]
        private Image Image2 = null;
        [Widget("Image2EventBox")]
        private EventBox Image2Eventbox = null;

        [Widget("Image3")]
        private Image Image3 = null;
        [Widget("Image3EventBox")]
        private EventBox Image3Eventbox = null;

        [Widget("Image4")]
        private Image Image4 = null;
        [Widget("Image4EventBox")]
        private EventBox Image4Eventbox = null;

        [Widget("Image5")]
        private Image Image5 = null;
        [Widget("Image5EventBox")]
        private EventBox Image5Eventbox = null;

        [Widget("Image6")]
        private Image Image6 = null;
        [Widget("Image6EventBox")]
        private EventBox Image6Eventbox = null;

        [Widget("Image7")]
        private Image Image7 = null;
        [Widget("Image7EventBox")]
        private EventBox Image7Eventbox = null;

        [Widget("Image8")]
        private Image Image8 = null;
        [Widget("Image8EventBox")]
        private EventBox Image8Eventbox = null;

        [Widget("Image9")]
        private Image Image9 = null;
        [Widget("Image9EventBox")]
        private EventBox Image9Eventbox = null;

        [Widget("ImageStar")]
        private Image ImageStar = null;
        [Widget("ImageStarEventBox")]
        private EventBox ImageStarEventbox = null;

        [Widget("Image0")]
        private Image Image0 = null;
        [Widget("Image0EventBox")]
        private EventBox Image0Eventbox = null;

        [Widget("ImagePound")]
        private Image ImagePound = null;
        [Widget("ImagePoundEventBox")]
        private EventBox ImagePoundEventbox = null;

        /// <summary>
        /// Maps keyboard keys to the character sent for them; filled once in init, where keypad and
        /// main-row digit keys map to the same digits. Keys absent from it are ignored by
        /// HandleKey.
        /// </summary>
        private Dictionary<Gdk.Key, string> keyDict = new Dictionary<Gdk.Key, string>();

        public keypad()
        {
        }

        /// <summary>
        /// Shows a modal Yes/No warning over the main window and returns true only when Yes is
        /// chosen; No, closing the dialog or any other response all give false.
        /// </summary>
        protected bool confirm_danger()
        {
            bool retval = false;

            MessageDialog msg = new MessageDialog ( QuantumFoam.m_MainWindow,
            DialogFlags.DestroyWithParent, MessageType.Warning,
            ButtonsType.YesNo, "Are you sure?\nThis may alert the authorities.");
            // With No as the default response, pressing Enter without choosing declines, so
            // nothing is sent.
            msg.DefaultResponse = ResponseType.No;
           
            // Run blocks in a nested main loop until the user responds, so the caller gets the
            // answer before deciding whether to send.
            int result = msg.Run ();
            if (result == (int) Gtk.ResponseType.Yes){
              retval = true;
            }
            // Run only returns the response and leaves the window open, so the dialog is destroyed
            // here before returning.
            msg.Destroy();

            return retval;
        }

        /// <summary>
        /// Alt with A, B, C or D, in either case, sends three copies of control character 1, 2, 3
        /// or 4 after an optional confirmation; any other key is looked up in keyDict. keyval is
        /// not read.
        /// </summary>
        private void HandleKey(Gdk.Key key, uint keyval, bool isAlt)
        {
            // These are the non-short-circuit & and |, so every comparison is evaluated, but the
            // result matches && and ||. For Alt+b, isAlt is true and the (b or B) group is true,
            // so the branch is taken.
            if (isAlt & (((key == Gdk.Key.a) | (key == Gdk.Key.A)) | ((key == Gdk.Key.b) | (key == Gdk.Key.B)) | ((key == Gdk.Key.c) | (key == Gdk.Key.C)) | ((key == Gdk.Key.d) | (key == Gdk.Key.D))))
            {
                // Starts as true, so when confirmation is off the key is sent without asking.
                bool hit = true;

                // && short-circuits, so the dialog opens only when confirmation is switched on in
                // the settings.
                if ((myConfig.confirm_function_keys) && !(confirm_danger()))
                {
                    hit = false;
                }

                // When the user declines, hit is false, the return below is skipped and the key
                // falls through to the keyDict lookup; letter keys have no entry there, so nothing
                // is sent.
                if (hit)
                {
                    // Gdk.Key.A and Gdk.Key.a print as their own letter, so lowering the name lets
                    // one test cover both cases: Gdk.Key.C gives "C", then "c", and three copies
                    // of character 3 are sent.
                    if (key.ToString().ToLower().Equals("a"))
                    {
                        QuantumFoam.SendKeys(Convert.ToChar(1).ToString() + Convert.ToChar(1).ToString() + Convert.ToChar(1).ToString());
                    }
                    if (key.ToString().ToLower().Equals("b"))
                    {
                        QuantumFoam.SendKeys(Convert.ToChar(2).ToString() + Convert.ToChar(2).ToString() + Convert.ToChar(2).ToString());
                    }
                    if (key.ToString().ToLower().Equals("c"))
                    {
                        QuantumFoam.SendKeys(Convert.ToChar(3).ToString() + Convert.ToChar(3).ToString() + Convert.ToChar(3).ToString());
                    }
                    if (key.ToString().ToLower().Equals("d"))
                    {
                        QuantumFoam.SendKeys(Convert.ToChar(4).ToString() + Convert.ToChar(4).ToString() + Convert.ToChar(4).ToString());
                    }
                    // Returning here keeps a handled function key from also reaching the keyDict
                    // lookup.
                    return;
                }
            }
            // ContainsKey guards the indexer, which would throw KeyNotFoundException for a key
            // with no mapping, such as a letter pressed without Alt.
            if (keyDict.ContainsKey(key))
            {
                QuantumFoam.SendKeys(keyDict[key]);
            }
        }

        #pragma warning disable 169
        /// <summary>
        /// ConnectBefore runs this ahead of the window's default key handling, which passes keys to
        /// the focused widget and can stop further handlers; without it, keys taken by a focused
        /// widget would never reach this method.
        /// </summary>
        [GLib.ConnectBefore]
        protected virtual void OnKeyPressEvent (object o, KeyPressEventArgs args)
        {
            bool isAlt = false;

            // Lock bits such as Caps Lock and Num Lock are masked off first; then this is an exact
            // match, so isAlt is set only when Mod1 is the single modifier held.
            if ((args.Event.State & Accelerator.DefaultModMask) == ModifierType.Mod1Mask)
            {
                isAlt = true;
            }

            // Keys go on only while the host reports the panel as Disarmed; in any other state the
            // press is dropped here. args.RetVal is left unset, so the key still continues to the
            // window's normal handling.
            if (QuantumFoam.m_Panel_State == PanelState.Disarmed)
            {
                HandleKey(args.Event.Key, args.Event.KeyValue, isAlt);
            }           
        }

        /// <summary>
        /// Builds the tab header, loads the Glade layout, inserts it as the first page, sets every
        /// button picture and attaches the press and release handlers. init calls it once.
        /// </summary>
        public void addnotebook()
        {
            // The tab header is a VBox holding the cached icon above the text "Keypad", with the
            // label asking for 80 pixels of width.
            Image img = new Image(QuantumFoam.GetImageFromCache("keypad-icon.png", "keypad-icon.png"));
            string strMyTabName = "Keypad";
            VBox tabitem = new VBox(false, 0);
            Label _label = new Label(strMyTabName);
            _label.WidthRequest = 80;
            tabitem.PackStart(img);
            tabitem.PackStart(_label);
            tabitem.ShowAll();

            // Builds only the widget tree rooted at the widget named Keypad from
            // glade-keypad.glade.
            Glade.XML gxml = new Glade.XML (null, "glade-keypad.glade", "Keypad", null);
            // Autoconnect fills every Widget-tagged field from the tree just built; layout and the
            // image fields used below are null before this line, so it must come before InsertPage
            // and the picture assignments.
            gxml.Autoconnect (this);

            // Page index 0 places the keypad tab before the host's existing tabs, and selecting
            // page 0 makes it the one shown.
            QuantumFoam.m_notebook.InsertPage(layout, tabitem, 0);
            QuantumFoam.m_notebook.CurrentPage = 0;

            // The Glade object is no longer needed once Autoconnect has filled the fields; layout
            // is already inside the notebook.
            gxml.Dispose();

            //Buttons
            ImageF1.Pixbuf  = QuantumFoam.GetImageFromCache("f1-fire.png", "f1-fire.png");
            ImageF2.Pixbuf  = QuantumFoam.GetImageFromCache("f2-police.png", "f2-police.png");
            ImageF3.Pixbuf  = QuantumFoam.GetImageFromCache("f3-medical.png", "f3-medical.png");
            ImageF4.Pixbuf  = QuantumFoam.GetImageFromCache("f4-led-text.png", "f4-led-text.png");
            Image1.Pixbuf   = QuantumFoam.GetImageFromCache("1-large.png", "1-large.png");
            Image2.Pixbuf   = QuantumFoam.GetImageFromCache("2-large.png", "2-large.png");
            Image3.Pixbuf   = QuantumFoam.GetImageFromCache("3-large.png", "3-large.png");
            Image4.Pixbuf   = QuantumFoam.GetImageFromCache("4-large.png", "4-large.png");
            Image5.Pixbuf   = QuantumFoam.GetImageFromCache("5-large.png", "5-large.png");
            Image6.Pixbuf   = QuantumFoam.GetImageFromCache("6-large.png", "6-large.png");
            Image7.Pixbuf   = QuantumFoam.GetImageFromCache("7-large.png", "7-large.png");
            Image8.Pixbuf   = QuantumFoam.GetImageFromCache("8-large.png", "8-large.png");
            Image9.Pixbuf   = QuantumFoam.GetImageFromCache("9-large.png", "9-large.png");
            ImageStar.Pixbuf= QuantumFoam.GetImageFromCache("star-large.png", "star-large.png");
            Image0.Pixbuf   = QuantumFoam.GetImageFromCache("0-large.png", "0-large.png");
            ImagePound.Pixbuf = QuantumFoam.GetImageFromCache("pound-large.png", "pound-large.png");

            // Presses and releases are wired separately so each button shows its "-on" picture
            // only between press and release. Each pair is attached only here, so a second call to
            // addnotebook would attach second copies of every handler.
            ImageF1Eventbox.ButtonPressEvent += new Gtk.ButtonPressEventHandler(OnButtonF1Clicked);
            ImageF2Eventbox.ButtonPressEvent += new Gtk.ButtonPressEventHandler(OnButtonF2Clicked);
            ImageF3Eventbox.ButtonPressEvent += new Gtk.ButtonPressEventHandler(OnButtonF3Clicked);
            ImageF4Eventbox.ButtonPressEvent += new Gtk.ButtonPressEventHandler(OnButtonF4Clicked);
            Image1Eventbox.ButtonPressEvent  += new Gtk.ButtonPressEventHandler(OnButton1Clicked);
            Image2Eventbox.ButtonPressEvent  += new Gtk.ButtonPressEventHandler(OnButton2Clicked);
            Image3Eventbox.ButtonPressEvent  += new Gtk.ButtonPressEventHandler(OnButton3Clicked);
            Image4Eventbox.ButtonPressEvent  += new Gtk.ButtonPressEventHandler(OnButton4Clicked);
            Image5Eventbox.ButtonPressEvent  += new Gtk.ButtonPressEventHandler(OnButton5Clicked);
            Image6Eventbox.ButtonPressEvent  += new Gtk.ButtonPressEventHandler(OnButton6Clicked);
            Image7Eventbox.ButtonPressEvent  += new Gtk.ButtonPressEventHandler(OnButton7Clicked);
            Image8Eventbox.ButtonPressEvent  += new Gtk.ButtonPressEventHandler(OnButton8Clicked);
            Image9Eventbox.ButtonPressEvent  += new Gtk.ButtonPressEventHandler(OnButton9Clicked);
            Image0Eventbox.ButtonPressEvent  += new Gtk.ButtonPressEventHandler(OnButton0Clicked);
            ImageStarEventbox.ButtonPressEvent += new Gtk.ButtonPressEventHandler(OnButtonStarClicked);
            ImagePoundEventbox.ButtonPressEvent += new Gtk.ButtonPressEventHandler(OnButtonPoundClicked);
            //Released
            ImageF1Eventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButtonF1Released);
            ImageF2Eventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButtonF2Released);
            ImageF3Eventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButtonF3Released);
            ImageF4Eventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButtonF4Released);
            Image1Eventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButton1Released);
            Image2Eventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButton2Released);
            Image3Eventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButton3Released);
            Image4Eventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButton4Released);
            Image5Eventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButton5Released);
            Image6Eventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButton6Released);
            Image7Eventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButton7Released);
            Image8Eventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButton8Released);
            Image9Eventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButton9Released);
            Image0Eventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButton0Released);
            ImageStarEventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButtonStarReleased);
            ImagePoundEventbox.ButtonReleaseEvent += new Gtk.ButtonReleaseEventHandler(OnButtonPoundReleased);
            //Display
            QuantumFoam.m_notebook.ShowAll();           
        }

        #pragma warning disable 169
        /// <summary>
        /// Lights F1, optionally asks for confirmation, then sends three copies of control
        /// character 1, the same string Alt+A sends from the keyboard.
        /// </summary>
        protected virtual void OnButtonF1Clicked (object o, ButtonPressEventArgs args)
        {
            // GTK also delivers 2ButtonPress and 3ButtonPress events through ButtonPressEvent on
            // double and triple clicks; this test keeps only plain presses, so a double click
            // (press, press, 2ButtonPress) sends twice, not three times.
            if (args.Event.Type == EventType.ButtonPress)
            {
                // The lit picture is set before the dialog opens, and the dialog's nested loop
                // redraws it, so it shows while the user decides.
                ImageF1.Pixbuf = QuantumFoam.GetImageFromCache("f1-fire-on.png", "f1-fire-on.png");
                ImageF1.QueueDraw();

				bool hit = true;

				if (myConfig.confirm_function_keys)
                {
                    if (!(confirm_danger()))
                    {
                        hit = false;
                    }
                    // With confirmation on, the normal picture is put back after the dialog
                    // whatever the answer; without it, the picture stays lit until
                    // OnButtonF1Released runs.
                    ImageF1.Pixbuf = QuantumFoam.GetImageFromCache("f1-fire.png", "f1-fire.png");
                    ImageF1.QueueDraw();
                }

                if (hit)
                {
                    // Sent only after a Yes, or straight away when confirmation is off.
                    QuantumFoam.SendKeys(Convert.ToChar(1).ToString() + Convert.ToChar(1).ToString() + Convert.ToChar(1).ToString());
                }
            }
        }
        #pragma warning disable 169
        /// <summary>
        /// Restores F1's normal picture on a button release over its event box, whether or not
        /// anything was sent.
        /// </summary>
        protected virtual void OnButtonF1Released (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                ImageF1.Pixbuf = QuantumFoam.GetImageFromCache("f1-fire.png", "f1-fire.png");
                ImageF1.QueueDraw();
            }           
        }

        #pragma warning disable 169
        /// <summary>
        /// Same flow as OnButtonF1Clicked with the police pictures and control character 2,
        /// matching Alt+B.
        /// </summary>
        protected virtual void OnButtonF2Clicked (object o, ButtonPressEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonPress)
            {
                ImageF2.Pixbuf = QuantumFoam.GetImageFromCache("f2-police-on.png", "f2-police-on.png");
                ImageF2.QueueDraw();
				bool hit = true;
			
				if (myConfig.confirm_function_keys)
				{
                    if (!(confirm_danger()))
                    {
                        hit = false;
                    }
                    ImageF2.Pixbuf = QuantumFoam.GetImageFromCache("f2-police.png", "f2-police.png");
                    ImageF2.QueueDraw();
                }

                if (hit)
                {
                    QuantumFoam.SendKeys(Convert.ToChar(2).ToString() + Convert.ToChar(2).ToString() + Convert.ToChar(2).ToString());
                }
            }
        }
        #pragma warning disable 169
        /// <summary>
        /// Restores F2's normal picture on release.
        /// </summary>
        protected virtual void OnButtonF2Released (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                ImageF2.Pixbuf = QuantumFoam.GetImageFromCache("f2-police.png", "f2-police.png");
                ImageF2.QueueDraw();
            }
        }

        #pragma warning disable 169
        /// <summary>
        /// Same flow as OnButtonF1Clicked with the medical pictures and control character 3,
        /// matching Alt+C.
        /// </summary>
        protected virtual void OnButtonF3Clicked (object o, ButtonPressEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonPress)
            {
				ImageF3.Pixbuf = QuantumFoam.GetImageFromCache("f3-medical-on.png", "f3-medical-on.png");
                ImageF3.QueueDraw();
				bool hit = true;
			
				if (myConfig.confirm_function_keys)
				{
                    if (!(confirm_danger()))
                    {
                        hit = false;
                    }
                    ImageF3.Pixbuf = QuantumFoam.GetImageFromCache("f3-medical.png", "f3-medical.png");
                    ImageF3.QueueDraw();
                }
				
				if (hit)
                {
                    QuantumFoam.SendKeys(Convert.ToChar(3).ToString() + Convert.ToChar(3).ToString() + Convert.ToChar(3).ToString());
				}
            }
        }
        #pragma warning disable 169
        /// <summary>
        /// Restores F3's normal picture on release.
        /// </summary>
        protected virtual void OnButtonF3Released (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                ImageF3.Pixbuf = QuantumFoam.GetImageFromCache("f3-medical.png", "f3-medical.png");
                ImageF3.QueueDraw();
            }
        }

        #pragma warning disable 169
        /// <summary>
        /// Same flow as OnButtonF1Clicked with the led-text pictures and control character 4,
        /// matching Alt+D.
        /// </summary>
        protected virtual void OnButtonF4Clicked (object o, ButtonPressEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonPress)
            {
                ImageF4.Pixbuf = QuantumFoam.GetImageFromCache("f4-led-text-on.png", "f4-led-text-on.png");
                ImageF4.QueueDraw();
				bool hit = true;
			
				if (myConfig.confirm_function_keys)
				{
                    if (!(confirm_danger()))
                    {
                        hit = false;
                    }
                    ImageF4.Pixbuf = QuantumFoam.GetImageFromCache("f4-led-text.png", "f4-led-text.png");
                    ImageF4.QueueDraw();
                }
				
				if (hit)
                {
                    QuantumFoam.SendKeys(Convert.ToChar(4).ToString() + Convert.ToChar(4).ToString() + Convert.ToChar(4).ToString());
				}
            }
        }
        #pragma warning disable 169
        /// <summary>
        /// Restores F4's normal picture on release.
        /// </summary>
        protected virtual void OnButtonF4Released (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                ImageF4.Pixbuf = QuantumFoam.GetImageFromCache("f4-led-text.png", "f4-led-text.png");
                ImageF4.QueueDraw();
            }
        }

        #pragma warning disable 169
        /// <summary>
        /// Digit buttons send their character at once, with no confirmation and no panel-state
        /// check, then light their picture; the matching Released handler turns it off again.
        /// </summary>
        protected virtual void OnButton1Clicked (object o, ButtonPressEventArgs args)
        {       
			if (args.Event.Type == EventType.ButtonPress)
            {
                // The same "1" the keyboard's Key_1 and KP_1 entries in keyDict send.
                QuantumFoam.SendKeys("1");
                Image1.Pixbuf = QuantumFoam.GetImageFromCache("1-large-on.png", "1-large-on.png");
                Image1.QueueDraw();
            }   
        }
        #pragma warning disable 169
        /// <summary>
        /// Puts back the normal picture for button 1 on any plain release, even one that follows a
        /// double-click press event that sent nothing.
        /// </summary>
        protected virtual void OnButton1Released (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                Image1.Pixbuf = QuantumFoam.GetImageFromCache("1-large.png", "1-large.png");
                Image1.QueueDraw();
            }
        }

        #pragma warning disable 169
        /// <summary>
        /// Sends "2"; the pattern is the same as OnButton1Clicked, as are the handlers for 3 to 9
        /// and 0 below.
        /// </summary>
        protected virtual void OnButton2Clicked (object o, ButtonPressEventArgs args)
        {
			if (args.Event.Type == EventType.ButtonPress)
            {
                QuantumFoam.SendKeys("2");
                Image2.Pixbuf = QuantumFoam.GetImageFromCache("2-large-on.png", "2-large-on.png");
                Image2.QueueDraw();
            }
        }
        #pragma warning disable 169
        protected virtual void OnButton2Released (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                Image2.Pixbuf = QuantumFoam.GetImageFromCache("2-large.png", "2-large.png");
                Image2.QueueDraw();
            }
        }

        #pragma warning disable 169
        protected virtual void OnButton3Clicked (object o, ButtonPressEventArgs args)
        {
			if (args.Event.Type == EventType.ButtonPress)
            {
                QuantumFoam.SendKeys("3");
                Image3.Pixbuf = QuantumFoam.GetImageFromCache("3-large-on.png", "3-large-on.png");
                Image3.QueueDraw();
            }
        }
        #pragma warning disable 169
        protected virtual void OnButton3Released (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                Image3.Pixbuf = QuantumFoam.GetImageFromCache("3-large.png", "3-large.png");
                Image3.QueueDraw();
            }
        }

        #pragma warning disable 169
        protected virtual void OnButton4Clicked (object o, ButtonPressEventArgs args)
        {
			if (args.Event.Type == EventType.ButtonPress)
            {
                QuantumFoam.SendKeys("4");
                Image4.Pixbuf = QuantumFoam.GetImageFromCache("4-large-on.png", "4-large-on.png");
                Image4.QueueDraw();
            }            
        }
        #pragma warning disable 169
        protected virtual void OnButton4Released (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                Image4.Pixbuf = QuantumFoam.GetImageFromCache("4-large.png", "4-large.png");
                Image4.QueueDraw();
            }
        }

        #pragma warning disable 169
        protected virtual void OnButton5Clicked (object o, ButtonPressEventArgs args)
        {
			if (args.Event.Type == EventType.ButtonPress)
            {
                QuantumFoam.SendKeys("5");
                Image5.Pixbuf = QuantumFoam.GetImageFromCache("5-large-on.png", "5-large-on.png");
                Image5.QueueDraw();
            }
        }
        #pragma warning disable 169
        protected virtual void OnButton5Released (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                Image5.Pixbuf = QuantumFoam.GetImageFromCache("5-large.png", "5-large.png");
                Image5.QueueDraw();
            }
        }

        #pragma warning disable 169
        protected virtual void OnButton6Clicked (object o, ButtonPressEventArgs args)
        {
			if (args.Event.Type == EventType.ButtonPress)
            {
                QuantumFoam.SendKeys("6");
                Image6.Pixbuf = QuantumFoam.GetImageFromCache("6-large-on.png", "6-large-on.png");
                Image6.QueueDraw();
            }
        }
        #pragma warning disable 169
        protected virtual void OnButton6Released (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                Image6.Pixbuf = QuantumFoam.GetImageFromCache("6-large.png", "6-large.png");
                Image6.QueueDraw();
            }
        }

        #pragma warning disable 169
        protected virtual void OnButton7Clicked (object o, ButtonPressEventArgs args)
        {
			if (args.Event.Type == EventType.ButtonPress)
            {
                QuantumFoam.SendKeys("7");
                Image7.Pixbuf = QuantumFoam.GetImageFromCache("7-large-on.png", "7-large-on.png");
                Image7.QueueDraw();
            }
        }
        #pragma warning disable 169
        protected virtual void OnButton7Released (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                Image7.Pixbuf = QuantumFoam.GetImageFromCache("7-large.png", "7-large.png");
                Image7.QueueDraw();
			}
        }

        #pragma warning disable 169
        protected virtual void OnButton8Clicked (object o, ButtonPressEventArgs args)
        {
			if (args.Event.Type == EventType.ButtonPress)
            {
                QuantumFoam.SendKeys("8");
                Image8.Pixbuf = QuantumFoam.GetImageFromCache("8-large-on.png", "8-large-on.png");
                Image8.QueueDraw();
            }
        }
        #pragma warning disable 169
        protected virtual void OnButton8Released (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                Image8.Pixbuf = QuantumFoam.GetImageFromCache("8-large.png", "8-large.png");
                Image8.QueueDraw();
            }
        }

        #pragma warning disable 169
        protected virtual void OnButton9Clicked (object o, ButtonPressEventArgs args)
        {
			if (args.Event.Type == EventType.ButtonPress)
            {
                QuantumFoam.SendKeys("9");
                Image9.Pixbuf = QuantumFoam.GetImageFromCache("9-large-on.png", "9-large-on.png");
                Image9.QueueDraw();
            }
        }
        #pragma warning disable 169
        protected virtual void OnButton9Released (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                Image9.Pixbuf = QuantumFoam.GetImageFromCache("9-large.png", "9-large.png");
                Image9.QueueDraw();
            }
        }

        #pragma warning disable 169
        protected virtual void OnButton0Clicked (object o, ButtonPressEventArgs args)
        {
			if (args.Event.Type == EventType.ButtonPress)
            {
                QuantumFoam.SendKeys("0");
                Image0.Pixbuf = QuantumFoam.GetImageFromCache("0-large-on.png", "0-large-on.png");
                Image0.QueueDraw();
            }
        }
        #pragma warning disable 169
        protected virtual void OnButton0Released (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                Image0.Pixbuf = QuantumFoam.GetImageFromCache("0-large.png", "0-large.png");
                Image0.QueueDraw();
            }
        }

        #pragma warning disable 169
        /// <summary>
        /// Sends "#", the character the keyboard's numbersign key also maps to in keyDict.
        /// </summary>
        protected virtual void OnButtonPoundClicked (object o, ButtonPressEventArgs args)
        {
			if (args.Event.Type == EventType.ButtonPress)
            {
                QuantumFoam.SendKeys("#");
                ImagePound.Pixbuf = QuantumFoam.GetImageFromCache("pound-large-on.png", "pound-large-on.png");
                ImagePound.QueueDraw();
            }
        }
        #pragma warning disable 169
        protected virtual void OnButtonPoundReleased (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                ImagePound.Pixbuf = QuantumFoam.GetImageFromCache("pound-large.png", "pound-large.png");
                ImagePound.QueueDraw();
            }
        }

        #pragma warning disable 169
        /// <summary>
        /// Sends "*", matching the keyDict entries for KP_Multiply and asterisk.
        /// </summary>
        protected virtual void OnButtonStarClicked (object o, ButtonPressEventArgs args)
        {
			if (args.Event.Type == EventType.ButtonPress)
            {
                QuantumFoam.SendKeys("*");
                ImageStar.Pixbuf = QuantumFoam.GetImageFromCache("start-large-on.png", "star-large-on.png");
                ImageStar.QueueDraw();
            }
        }
        #pragma warning disable 169
        protected virtual void OnButtonStarReleased (object o, ButtonReleaseEventArgs args)
        {
            if (args.Event.Type == EventType.ButtonRelease)
            {
                ImageStar.Pixbuf = QuantumFoam.GetImageFromCache("star-large.png", "star-large.png");
                ImageStar.QueueDraw();
            }
        }

        /// <summary>
        /// Fixed identity strings for the host; getName and getVersion also form the start-up
        /// message init writes to the main window.
        /// </summary>
        public string getDescription()
        {
            return "virtual keypad plugin";
        }
        public string getName() {
            return "keypad";
        }
        public string getVersion()
        {
            return "V1.0";
        } 

        /// <summary>
        /// Must run once per instance: a second call would hit keyDict.Add with keys already
        /// present and throw ArgumentException, and would also attach the key handler a second
        /// time.
        /// </summary>
        public int init(object qf)
        {
            // as yields null for an object of any other type, and the next line would then throw
            // NullReferenceException, so the host must pass a cQuantumFoam.
            QuantumFoam = qf as cQuantumFoam;
            QuantumFoam.m_MainWindow.KeyPressEvent += new KeyPressEventHandler(OnKeyPressEvent);

            // Keypad keys and main-row digits map to the same characters; star has two entries,
            // KP_Multiply and asterisk, while # comes only from numbersign.
            keyDict.Add(Gdk.Key.KP_1, "1");
            keyDict.Add(Gdk.Key.KP_2, "2");
            keyDict.Add(Gdk.Key.KP_3, "3");
            keyDict.Add(Gdk.Key.KP_4, "4");
            keyDict.Add(Gdk.Key.KP_5, "5");
            keyDict.Add(Gdk.Key.KP_6, "6");
            keyDict.Add(Gdk.Key.KP_7, "7");
            keyDict.Add(Gdk.Key.KP_8, "8");
            keyDict.Add(Gdk.Key.KP_9, "9");
            keyDict.Add(Gdk.Key.KP_0, "0");
            keyDict.Add(Gdk.Key.KP_Multiply, "*");
            keyDict.Add(Gdk.Key.numbersign, "#");

            keyDict.Add(Gdk.Key.Key_1, "1");
            keyDict.Add(Gdk.Key.Key_2, "2");
            keyDict.Add(Gdk.Key.Key_3, "3");
            keyDict.Add(Gdk.Key.Key_4, "4");
            keyDict.Add(Gdk.Key.Key_5, "5");
            keyDict.Add(Gdk.Key.Key_6, "6");
            keyDict.Add(Gdk.Key.Key_7, "7");
            keyDict.Add(Gdk.Key.Key_8, "8");
            keyDict.Add(Gdk.Key.Key_9, "9");
            keyDict.Add(Gdk.Key.Key_0, "0");
            keyDict.Add(Gdk.Key.asterisk, "*");


            // The settings file sits in a modules folder beside the host's executable: with the
            // executable in folder D, the file read is D/modules/keypadplugin.config, with the
            // platform's separator.
            string configpath = Path.Combine(Path.GetDirectoryName(QuantumFoam.m_exe.Location), "modules" + Path.DirectorySeparatorChar);
            // Loaded before addnotebook attaches the function-button handlers, which read
            // confirm_function_keys on every press.
            myConfig = Configuration.Deserialize(configpath + "keypadplugin.config");

            QuantumFoam.m_MainWindow.InsertTextView(getName() + " " + getVersion() + " initialized (" + layout + ")", false, true, true);
            // Builds the tab and fills the widget fields; the button handlers exist only after
            // this call.
            addnotebook();
	        // Hooked last, once the tab and every handler are in place.
	        QuantumFoam.IdleLoop += new IdleLoopHandler(myIdleLoop);	
            return 1;
        }

        #pragma warning disable 169
        /// <summary>
        /// Called through the host's IdleLoop event; it replaces m_LastTime with the current time
        /// when the Seconds part of the elapsed span is over 10, and returns 1 in every case.
        /// </summary>
        public int myIdleLoop()
        {
            DateTime timeX = DateTime.Now;

            // Seconds is the seconds component of the TimeSpan, not TotalSeconds; a gap of 12
            // seconds gives 12 and updates the stamp.
            if (((timeX - m_LastTime).Seconds > 10))
            {
                m_LastTime = timeX;
            }
			return 1;
        }
    }
}
