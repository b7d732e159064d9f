/*
 * A plug-in module for the host GUI, it wires itself into a host object passed to init. init logs
 * a start line, subscribes four handlers to the host's events, loads a Glade layout that fills the
 * widget fields, then adds a notebook page. Pressing and releasing the page's event box swaps its
 * large image between two cached pictures. Only the item-list handler does work; it logs the
 * changed row. Everything else needs init to have run first, since it sets the host reference and
 * widgets.
 */
using System;
using Gtk;
using Glade;
using ad2usbgui.@dynamic.api;

namespace ad2usbgui.@dynamic.modules
{
	public class MyExample : ad2usbModule
	{
		private cQuantumFoam QuantumFoam;
		//Glade Widgets
		[Glade.Widget("Example")] Gtk.VBox layout = null;
		[Glade.Widget("ExampleImage")] Gtk.Image ExampleImage = null;
		[Glade.Widget("ExampleEventBox")] Gtk.EventBox ExampleEventBox = null;
		
		public MyExample ()
		{
		}
		
		public string getName (){
			return "Example";	
		}
		
		public string getVersion (){
			return "V1.0";		
		}
		
		public string getDescription (){
			return "Example module start here to make your own.";
		}
		
		public int init (object qf)
		{
			// qf must be a cQuantumFoam, or the cast yields null and the next line throws.
			QuantumFoam = qf as cQuantumFoam;
			QuantumFoam.InsertTextView(getName()+" "+getVersion()+" initialized",false,true);
			
			QuantumFoam.AlphaMessageParsed += new MessageAlphaParsedHandler(myAlphaMessageParsed);
			QuantumFoam.MessageReceived += new MessageReceivedHandler(myMessageRecieved);
			QuantumFoam.IdleLoop += new IdleLoopHandler(myIdleLoop);
			QuantumFoam.ItemsListChanged += new ItemsListChangedHandler(MyItemsListChanged);
			
			//to connect to main gui
    		Glade.XML gxml = new Glade.XML (null, "glade-example.glade", "Example", null);
            // Autoconnect fills the Glade.Widget fields by name, so it must come before
            // addnotebook, which uses all three.
            gxml.Autoconnect (this);
            addnotebook ();
			
			// return 1 for success
			return 1;
		}
		
		public void addnotebook()
		{
			string title="Plugin API\nPut Your\nCustom\nModule Here";
			
			Gtk.VBox vbox = new Gtk.VBox(false, 0);
			
			Label label = new Gtk.Label(title);
			label.WidthRequest=80;
			
			Gtk.Image newimage = new Gtk.Image(QuantumFoam.GetImageFromCache ("myownexample-icon.png", "unknown-icon.png"));
			vbox.PackStart (newimage);
			
			ExampleImage.Pixbuf = QuantumFoam.GetImageFromCache ("0-large.png", "unknown-icon.png");
			
			vbox.PackStart(label);
			vbox.ShowAll();
			
			// The Glade layout becomes the page body and the icon-over-label box becomes its tab.
			QuantumFoam.m_notebook.AppendPage(layout,vbox);
			QuantumFoam.m_notebook.ShowAll();
						
			ExampleEventBox.ButtonPressEvent += new ButtonPressEventHandler(OnButtonClicked);
			ExampleEventBox.ButtonReleaseEvent += new ButtonReleaseEventHandler(OnButtonReleased);	
					
		}
		
		protected virtual void OnButtonClicked (object o, Gtk.ButtonPressEventArgs args)
		{
			ExampleImage.Pixbuf = QuantumFoam.GetImageFromCache ("0-large-on.png", "0-large-on.png");
			ExampleImage.QueueDraw();
		}
		
		protected virtual void OnButtonReleased (object o, Gtk.ButtonReleaseEventArgs args)
		{
			ExampleImage.Pixbuf = QuantumFoam.GetImageFromCache ("0-large.png", "0-large.png");
			ExampleImage.QueueDraw();
		}
		
		// event to proccess devices, alarms and zones
		public void MyItemsListChanged(TreeIter iter)
		{
			// This cast holds only if the tree view's model is a TreeStore; column 8 holds the id
			// and column 1 the name.
			TreeStore store =(TreeStore) QuantumFoam.m_RFTreeView.Model;
			
			// Convert.ToUInt32 throws if the stored value is negative or too large.
			uint id = Convert.ToUInt32(store.GetValue(iter,8)) ;
			string name =(string) store.GetValue(iter,1);
			
			QuantumFoam.InsertTextView("!EX> Item List changed name: "+name+" id: "+id,false,true);	
		}
		
		//Idleloop checks system
		// return value must be integer
		// return 1 for success
		public int myIdleLoop()
		{
			
			return 1;
		}
		
		//this is the raw messages
		public void myMessageRecieved(string message)
		{
		}
		
		//Used for processing system messages
		public void myAlphaMessageParsed(Message m_Message)
		{
		}
	}
}
