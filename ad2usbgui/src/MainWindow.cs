/*
 * Runs a desktop keypad for an alarm panel decoder: a GTK window whose GLib idle handler drives a
 * state machine that starts up, loads plugin modules, plays an LCD splash, then opens a serial
 * port or socket client and reads the device one byte at a time. Complete lines are parsed either
 * as "!"-prefixed event messages, which update the device tree and floor-plan sensors, or as
 * comma-separated keypad messages, which set the shared message, LEDs and LCD. Shared state lives
 * in qf, which also holds delegates back into this window so modules can send keys, inject lines,
 * log and write settings. A 100 ms timer only raises a redraw flag, and the idle handler then runs
 * the floor-plan animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Gtk;
using MyLCDDisplay;
using System.Threading;
using System.Xml;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using ad2usbgui.@dynamic.api;
using ad2usbgui.api;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using OSXIntegration.Framework;

namespace ad2usbgui {
public partial class MainWindow : Gtk.Window
{
	/// <summary>
	/// While true, the idle handler returns at once but stays registered, so the state machine,
	/// device reads and floor-plan animation pause and resume when it is cleared.
	/// </summary>
	public bool b_halt = false;
	/// <summary>
	/// Number of icon slots in each status strip; RenderImageStrip makes its pixmap this many image
	/// widths wide.
	/// </summary>
	private const int STRIP_WIDTH=9;
	/// <summary>
	/// Settings file next to the executable; KeyExists reads it, and UpdateConfigKey falls back to
	/// it when its own settings file can't be created.
	/// </summary>
	private string configfile_name = "alarmdecodergui.exe.config";
	/// <summary>
	/// Splash counter, raised by 3 per BootSplash call; its value decides when scrolling stops,
	/// when the ready screen shows and when the splash ends.
	/// </summary>
	private int scroll_timer = 0;
	/// <summary>
	/// Index into the splash text where the next scrolled frame starts; it wraps to 0 at the text's
	/// length.
	/// </summary>
	private int m_offsetsave=0;
	/// <summary>
	/// Held in a field so the 100 ms timer object stays referenced while the window exists.
	/// </summary>
	private System.Threading.Timer floorplantimer;
	/// <summary>
	/// Visible area of the floor-plan drawing area, captured on each expose and reused by the
	/// animation pass to scale sensor coordinates.
	/// </summary>
	private Gdk.Rectangle m_layout_rectangle;
	/// <summary>
	/// Character-wrapping, read-only tag applied to every insert into the log view.
	/// </summary>
	private TextTag tagWrap;
	/// <summary>
	/// True while a device line is being echoed character by character; log messages that end in a
	/// newline are then queued so they don't split the partial line.
	/// </summary>
	private bool m_queue_messages = false;
	/// <summary>
	/// Log messages held back while m_queue_messages is set; InsertTextView writes them once
	/// queuing is off again.
	/// </summary>
	private ArrayList m_szqueue_messages = new ArrayList();
	private FileStream m_SaveStream;
	/// <summary>
	/// Firmware file opened by the upload action and read one line per completed device line in
	/// UploadMode3.
	/// </summary>
	private StreamReader m_UploadStream;
	/// <summary>
	/// Optional log file from the log_file_name setting; each completed log-view line is appended
	/// to it.
	/// </summary>
	private StreamWriter m_LogStream;
	/// <summary>
	/// Characters of firmware lines sent so far, the numerator of the upload progress.
	/// </summary>
	private long m_UploadCount;

	/// <summary>
	/// Shared state and callbacks handed to plugin modules; Initialize fills in its delegates and
	/// widget references.
	/// </summary>
	public cQuantumFoam qf = new cQuantumFoam();

	/// <summary>
	/// Builds the widgets and registers the idle handler; the heavy setup runs later from the idle
	/// handler's Initialize state, after the constructor has returned.
	/// </summary>
	public MainWindow () : base (Gtk.WindowType.Toplevel)
	{
		// A history length is set before any log output, because ReadConfig only loads the
		// configured value later, during Initialize.
		qf.m_Config.m_log_history_length=500;
		// An exception that no handler catches on any thread is written to the error log file and
		// shown in a dialog.
		AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

		Build ();
		// ShowAll in Build also shows the menu items of the hidden System action; they are hidden
		// again until the Ready state makes the action visible.
		foreach (Widget proxy in SystemAction.Proxies) { proxy.Hide(); }
		UIManager uimanager=this.UIManager;
		// On a Mac the System menu items move into the application menu and the window's own menu
		// bar is hidden.
		if(PlatformSupport.Platform  == PlatformType.Mac)
		{
			IgeMacIntegration.IgeMacMenu.GlobalKeyHandlerEnabled = true;
			IgeMacIntegration.IgeMacMenu.QuitMenuItem = uimanager.GetWidget("/menubar/SystemAction/ExitAction") as Gtk.MenuItem;
			Gtk.MenuItem infoitem = uimanager.GetWidget("/menubar/SystemAction/infoAction") as Gtk.MenuItem;
			Gtk.MenuItem preferencesitem = uimanager.GetWidget("/menubar/SystemAction/preferencesAction") as Gtk.MenuItem;
			Gtk.MenuItem installitem = uimanager.GetWidget("/menubar/SystemAction/installpluginAction") as Gtk.MenuItem;
			Gtk.MenuItem hdupload = uimanager.GetWidget("/menubar/SystemAction/harddiskAction") as Gtk.MenuItem;
			IgeMacIntegration.IgeMacMenuGroup group1 = IgeMacIntegration.IgeMacMenu.AddAppMenuGroup ();
			group1.AddMenuItem(infoitem, "About AlarmDecoder App");
			group1.AddMenuItem(hdupload, "Upload Firmware");
			group1.AddMenuItem(installitem, "Install Plugin Module");
			group1.AddMenuItem(preferencesitem, "Configure");
			this.menubar.Hide();
			// Quitting from the dock ends the GTK main loop; marking the event handled stops
			// further quit handling.
			ApplicationEvents.Quit += delegate(object sender, ApplicationQuitEventArgs e)
			{
				Application.Quit();
				e.Handled = true;
			};
			// Reopening from the dock restores a minimized or hidden window.
			ApplicationEvents.Reopen += delegate(object sender, ApplicationEventArgs e)
			{
				this.Deiconify();
			    this.Visible = true;
			    e.Handled = true;
			};
		}
		// The idle handler always returns true, so GLib calls it again whenever the main loop has
		// no other work; this is what drives the whole state machine.
		GLib.Idle.Add (new GLib.IdleHandler (MyIdleHandler));
	
	}
	/// <summary>
	/// Writes the exception chain to the error log file and then shows it to the user.
	/// </summary>
	private static void HandleException(string subject, Exception except)
	{
		log_exception(subject,except);
		ErrorDialog.Exception(except);
	}

	/// <summary>
	/// A GLib-level unhandled exception is logged and shown, and GLib is told to exit the
	/// application afterwards.
	/// </summary>
	private static void HandleGlibException(GLib.UnhandledExceptionArgs args)
	{
		args.ExitApplication=true;
		Exception except = (Exception)args.ExceptionObject;
		log_exception("GLib.UnhandledExceptionHandler",except);
		ErrorDialog.Exception((Exception)args.ExceptionObject);
	}

	public static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
	{
		log_exception("Application_ThreadException",e.Exception);
		ErrorDialog.Exception("Application_ThreadException", e.Exception);
	}
	private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		// The console line carries only the top-level message; the full chain goes to the log
		// file.
		Exception excep=(Exception)e.ExceptionObject;
		string exception_message="Application Exception " + excep.Message +" ]";
		Console.WriteLine(exception_message);
		log_exception("CurrentDomain_UnhandledException",excep);
		ErrorDialog.Exception((Exception)e.ExceptionObject);
	}
	/// <summary>
	/// Builds one text from the quoted message and stack trace of the exception and of each inner
	/// exception, joined by a cause marker, then appends it with the time and subject to
	/// exception_error_log.txt in the working directory, creating the file when it is absent.
	/// </summary>
	private static void log_exception(string subject, Exception except)
	{
		string exceptionmessage = string.Empty;
		do
		{
			exceptionmessage+="\"" + except.Message + "\"" +"\n" ;
			exceptionmessage+=except.StackTrace;
			if (except.InnerException != null)
			{
				exceptionmessage+="\n\n--Caused by--\n\n";
			}
			except = except.InnerException;
		}
		while (except != null);
		StreamWriter SaveStream;
		string filename= "exception_error_log.txt";
		if(!File.Exists(filename))
		{
			SaveStream = new StreamWriter(filename);
		}
		else
		{
			SaveStream = File.AppendText(filename);
		}
		// Each entry starts with the current time and the subject so entries can be told apart.
		SaveStream.WriteLine(DateTime.Now);
		SaveStream.WriteLine("Subject: " + subject);
		// Split lines to make them parsable by linux tools
		string[] lines = exceptionmessage.Split(new string[] {"\r\n", "\n"}, StringSplitOptions.None);
		foreach (string line in lines)
			SaveStream.WriteLine(line);
		SaveStream.Close();
	}
	/// <summary>
	/// Appends one raw line to the same error log file as log_exception.
	/// </summary>
	private static void log_something(string data)
	{
		StreamWriter SaveStream;
		string filename= "exception_error_log.txt";
		if(!File.Exists(filename))
		{
			SaveStream = new StreamWriter(filename);
		}
		else
		{
			SaveStream = File.AppendText(filename);
		}
		SaveStream.WriteLine(data);
		SaveStream.Close();
	}


	/// <summary>
	/// Closing the window lets qf and its modules clean up first, then closes the serial port and
	/// quits; RetVal true stops GTK from destroying the window itself.
	/// </summary>
	protected void OnDeleteEvent (object sender, DeleteEventArgs a)
	{
		qf.ProcessOnDestroy();
		if(qf.m_SerialPort !=null)
		{
			qf.m_SerialPort.Close();
		}
		Console.WriteLine("Calling quit");

		Gtk.Application.Quit ();
		a.RetVal = true;
	}
	
	/// <summary>
	/// Loads every .dll in the modules folder beside the executable, skipping any that has a
	/// sibling named like it plus .disabled. A module is added to qf.modules before its init runs,
	/// so a module whose init throws stays listed; a failure loading one file only skips that file,
	/// while a missing folder aborts the whole pass.
	/// </summary>
	private void LoadModules()
	{
		try
		{
			InsertTextView("Loding modules. To remove modules use the modules tab under the about menu",false,true,true);
			string moduledir=System.IO.Path.Combine(System.IO.Path.GetDirectoryName(qf.m_exe.Location) , "modules" + System.IO.Path.DirectorySeparatorChar);
			DirectoryInfo dinfo = new DirectoryInfo(moduledir);
			FileInfo[] Files = dinfo.GetFiles("*.dll");
			foreach(FileInfo file in Files)
			{
				// A *.dll search pattern can also match longer extensions such as .dllx, so the
				// extension is checked exactly as well.
				if (file.Extension.ToLower() != ".dll")
				{
					continue;
				}
				try
				{			
					if(File.Exists(file.FullName + ".disabled"))
					{
						Console.WriteLine("Skipping Loaded Module File: {0}",file.Name);
					}
					else
					{
						ad2usbModule module=ModuleManager.getInstance(file.FullName);
						qf.modules.Add(module);
						Console.WriteLine("Loaded Module File: {0} Name: {1} Version: {2}",file.Name,module.getName(),module.getVersion());
						try
						{
							// init receives the shared qf object, through which the module reaches
							// this window's delegates.
							module.init(qf);
						}
						catch(Exception err)
						{
							InsertTextView("Error running Init in module '" + file.Name +" ",false,true,true);
							logexecption(err);

						}
					}
				}
				catch(Exception e)
				{

					InsertTextView("Error loading module '" + file.Name + "'. Is this a real module?",false,true,true);
					logexecption(e);
				}
			}
		}
		catch(Exception e)
		{
			HandleException("LoadModules",e);
			InsertTextView("Error loading modules. Is the module directory missing?",false,true,true);
		}
	}
	/// <summary>
	/// Writes the message and stack trace of the exception and of each inner exception to the log
	/// view, with a cause marker between them.
	/// </summary>
	private void logexecption(System.Exception e)
	{
		InsertTextView(e.Message, false, true,true);
		do
		{
			InsertTextView(e.Message, false, true,true);
			InsertTextView(e.StackTrace, false, true,true);
			if (e.InnerException != null)
			{
				InsertTextView("\n\n--Caused by--\n\n", false, true,true);
			}
			e = e.InnerException;
		}
		while (e != null);
	}
	/// <summary>
	/// Runs once from the Initialize state. It wires qf to the widgets and to this window's
	/// methods, reads settings, starts the socket server or else the socket client, builds the tree
	/// view's columns, loads floor-plan sensors from the config section and starts the redraw
	/// timer. Any exception is reported, and the state machine still moves on to loading modules.
	/// </summary>
	void Initialize ()
	{
		try
		{
			GLib.ExceptionManager.UnhandledException +=new GLib.UnhandledExceptionHandler(HandleGlibException);

			qf.m_notebook = this.notebook1;
			qf.m_MainWindow=this;
			qf.m_RFTreeView = this.RFTreeView;
			// These delegates let qf and modules call back into this window to inject a device
			// line, log, send keys and write settings.
			qf.InjectMessage=new InjectMessageDelegate(InjectBuffer);
			qf.InsertTextView=new InsertTextViewDelegate(InsertTextViewPrivate);
			qf.SendKeys=new SendKeysDelegate(SendKeys);
			qf.UpdateConfigKey = new UpdateConfigKeyDelegate(UpdateConfigKey);

			// ProcessBuffer dispatches event lines through these qf delegates, which point back to
			// the handlers further down.
			qf.ProcessRFXMessage=new ProcessRFXMessageDelegate(ProcessRFXMessage);
			qf.ProcessRELMessage=new ProcessRELMessageDelegate(ProcessRELMessage);
			qf.ProcessEXPMessage=new ProcessEXPMessageDelegate(ProcessEXPMessage);
			qf.ProcessLRRMessage=new ProcessLRRMessageDelegate(ProcessLRRMessage);
			qf.ProcessKPEMessage=new ProcessKPEMessageDelegate(ProcessKPEMessage);

			qf.m_exe=Assembly.GetEntryAssembly();
			// resources holds the bundled images; myresources is searched first, so a file placed
			// there replaces the bundled one of the same name.
			qf.m_resourcePath = System.IO.Path.Combine ( System.IO.Path.GetDirectoryName(qf.m_exe.Location) , "resources" + System.IO.Path.DirectorySeparatorChar);
			qf.m_extra_resourcePath=System.IO.Path.Combine ( System.IO.Path.GetDirectoryName(qf.m_exe.Location) , "myresources" + System.IO.Path.DirectorySeparatorChar);
			// Typed section holding sensors and templates, read below for the floor plan and by
			// the icon-strip renderer.
			qf.m_configmanager =ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).GetSection("AD2USBConfig") as AD2USBConfig;
			string configpath = System.IO.Path.Combine ( System.IO.Path.GetDirectoryName(qf.m_exe.Location) , configfile_name);
	
			qf.ReadConfig = new ReadConfigDelegate(ReadConfig);
			qf.GetImageFromCache = new GetImageFromCacheDeligate(GetImageFromCache);

			// The LCD widget is shared through qf so modules can draw on the same display.
			qf.LCDdisplay=this.mylcd;
			
			tagWrap = new TextTag("wrap");
			tagWrap.WrapMode = WrapMode.Char;
			tagWrap.Editable = false;
			txtLog.Buffer.TagTable.Add(tagWrap);

			InsertTextView("Starting AlarmDecoderApp build #" + Assembly.GetExecutingAssembly().GetName().Version,false,true,true);

			// ReadConfig must run before the font, socket, window-size and LCD-color steps below,
			// which all read the settings it fills in.
			ReadConfig();
			Pango.FontDescription myfont=new Pango.FontDescription();
			myfont.Family="Monospace";
			// Pango sizes are in scale units, so a font size of 10 becomes 10 times PangoScale.
			myfont.Size=(int)(Pango.Scale.PangoScale*qf.m_Config.m_fontsize);
			txtLog.ModifyFont(myfont);
			// Thirty-two spaces, so UpdateDisplay draws a blank two-row screen.
			qf.m_Message.Text="                                ";
			UpdateDisplay();

			string serversecurepath=System.IO.Path.Combine ( System.IO.Path.GetDirectoryName(qf.m_exe.Location) , "serverCert.p12");
			string clientsecurepath=System.IO.Path.Combine ( System.IO.Path.GetDirectoryName(qf.m_exe.Location) , "clientCert.p12");
			X509Certificate2 cert=null;
			X509Certificate2 cert2=null;
			X509Certificate2Collection certCollection=null;
			// Server and client are exclusive; the client is only tried when the server is
			// disabled.
			if (qf.m_Config.m_SocketServerEnabled)
			{
				
				try
				{
					Console.WriteLine("Loading Server Cert From: {0}",serversecurepath);
					// If loading fails, cert stays null and the server below is still started with
					// it.
					cert= new X509Certificate2(serversecurepath, string.Empty);
				}
				catch (System.Exception)
				{
					string subject="Error loading server cert : " + serversecurepath;
					Console.WriteLine("Error Loading Server Cert");
				}
				try
				{

					qf.m_socketserver = new TcpServer(this,qf.m_Config.m_SocketServer_host,qf.m_Config.m_SocketServer_port,cert,qf.m_Config.m_SocketServer_secure);
					qf.m_socketserver.StartListening();

				}
				catch (System.Exception e)
				{
					string subject="Exception Error starting socket server";
					HandleException(subject,e);
				}
			}
			else if (qf.m_Config.m_SocketClientEnabled)
			{
				
				// A secure client imports every certificate in clientCert.p12 and prints each
				// subject; the collection is passed to the client whether or not the import
				// worked.
				if (qf.m_Config.m_SocketClient_secure)
				{
					try
					{
						certCollection = new X509Certificate2Collection();
						certCollection.Import(clientsecurepath, string.Empty, X509KeyStorageFlags.DefaultKeySet);
						
						X509Certificate2Enumerator enumerator = certCollection.GetEnumerator();
						while (enumerator.MoveNext())
						{
							X509Certificate2 currentCertificate = enumerator.Current;
							Console.WriteLine("certificate name: {0}",currentCertificate.Subject);
						}
					}
					catch (System.Exception e)
					{
						string subject="Error loading client cert : " + clientsecurepath;
						HandleException(subject,e);
					}

				}
				try
				{
					
					// connect is called right away; WaitComOpen later checks the client's
					// connected flag before the handshake begins.
					qf.m_socketclient = new SocketClient(this,qf.m_Config.m_SocketClient_host,qf.m_Config.m_SocketClient_port,certCollection,qf.m_Config.m_SocketClient_secure);
					qf.m_socketclient.connect();
				}
				catch (System.Exception e)
				{
					string subject= "Exception Error starting socket client.";
					HandleException(subject,e);
				}
				
			}
			// Width and height come from ReadConfig, defaulting to 640 by 480 when the keys are
			// absent.
			this.WidthRequest=qf.m_Config.m_DefaultWidth;
			this.HeightRequest=qf.m_Config.m_DefaultHeight;
			if(qf.m_Config.m_MaxamizeWindow)
			{
				this.Maximize();
			}
			// Column layout used by every row added here and by the RFX, EXP and REL handlers: 0
			// type, 1 name, 2 date text, 3 image, 4 text, 5 current data in hex, 6 previous data,
			// 7 tick count as text, 8 device id, 9 index into qf.m_floorplansensors or -1.
			TreeStore treestore = new TreeStore (typeof (string), typeof (string),typeof (string), typeof (Gdk.Pixbuf), typeof (string), typeof (string),typeof (string), typeof (string), typeof (uint), typeof (int));
			qf.m_RFTreeView.Model = treestore;
			TreeViewColumn type_column = new TreeViewColumn ("TYPE", new CellRendererText (),"text", TreeStoreColumns.TYPE);
			type_column.Clickable=true;
			type_column.SortIndicator=true;
			type_column.SortColumnId=TreeStoreColumns.TYPE;
			qf.m_RFTreeView.AppendColumn (type_column);
			TreeViewColumn id_column = new TreeViewColumn ("ID", new CellRendererText (),"text", TreeStoreColumns.NAME);
			id_column.Clickable=true;
			id_column.SortIndicator=true;
			id_column.SortColumnId=TreeStoreColumns.NAME;
			qf.m_RFTreeView.AppendColumn (id_column);
			TreeViewColumn date_column = new TreeViewColumn ("Date", new CellRendererText (),"text", TreeStoreColumns.DATESTRING);
			date_column.Clickable=true;
			date_column.SortIndicator=true;
			// The date column sorts by column 7, the tick count, rather than by the date text.
			date_column.SortColumnId=7;
			qf.m_RFTreeView.AppendColumn (date_column);
			// Newest updates start at the top.
			treestore.SetSortColumnId(7,SortType.Descending);
			CellRendererPixbuf strip_renderer = new CellRendererPixbuf ();
			TreeViewColumn strip_column = new TreeViewColumn ("STATUS ICONS", strip_renderer, "pixbuf", TreeStoreColumns.IMAGE_STRIP);
			// The strip cell is drawn by RenderImageStrip for each row, not taken from the stored
			// image column.
			strip_column.SetCellDataFunc(strip_renderer, new Gtk.TreeCellDataFunc(RenderImageStrip));
			strip_column.Alignment=0.5f;
			
			qf.m_RFTreeView.AppendColumn (strip_column);
			qf.m_RFTreeView.AppendColumn (String.Empty, new CellRendererText (),"text", TreeStoreColumns.SPACER);


			// The drawing areas on both sides of the LCD are painted with the LCD background
			// color.
			mylcd.Colors(qf.m_Config.m_szBGColor,qf.m_Config.m_szCBGColor,qf.m_Config.m_szCFGColor);
			Gdk.Color color=new Gdk.Color();
			Gdk.Color.Parse(qf.m_Config.m_szBGColor,ref color);
			lcd_left_da.ModifyBg(Gtk.StateType.Normal, color);
			lcd_right_da.ModifyBg(Gtk.StateType.Normal, color);

			if(qf.m_Config.m_floorplan_image.Length > 0)
			{
				// Loaded through the image cache, so a missing file falls back to the unknown
				// icon.
				qf.m_floorplanpixbuf=qf.GetImageFromCache(qf.m_Config.m_floorplan_image,"unknown-icon.png");
			}
			
			// Each configured sensor becomes a floor-plan entry and a tree row with data 00;
			// Coords must be a comma list of integers and Id an unsigned number, or the exception
			// ends the rest of Initialize.
			foreach(SensorElement sensor in qf.m_configmanager.Sensors)
			{
				Sensor f_sensor = new Sensor();
				f_sensor.Layout=sensor.Layout.ToLower();
				List<int> coords = new List<int>();
				string [] split_c = sensor.Coords.Split(new Char [] {','});
				foreach(string sval in split_c)
				{
					coords.Add(Convert.ToInt32(sval));
				}
				f_sensor.Coords=coords.ToArray();
				// Radius and alert start at 0, so nothing animates until a message for this sensor
				// arrives.
				f_sensor.RADIUS=0;
				f_sensor.AlertDuration=0;
				f_sensor.Template=sensor.Template;
				f_sensor.SerialNumber=Convert.ToUInt32(sensor.Id);
				f_sensor.Name=sensor.Name;
				f_sensor.Type=sensor.Type;
				DateTime now=DateTime.Now;
				f_sensor.Active=true;
				qf.m_floorplansensors.Add(f_sensor);
				
				// Looked up after adding, so this is the sensor's own index unless an earlier
				// sensor has the same id.
				int inx = getSensor(f_sensor.SerialNumber);
				treestore.AppendValues (f_sensor.Type.ToString () , f_sensor.Name.ToString () ,now.ToString(),null,null,"00","00",Convert.ToString(now.Ticks),f_sensor.SerialNumber,inx);
			}

			//
			//  setup up timer to redraw imagery for animation
			TimerCallback timercb = new TimerCallback(floorplantimertick);
			AutoResetEvent resetevent = new AutoResetEvent(false);
			// Fires every 100 ms on a thread-pool thread; the callback only sets qf.m_redraw, and
			// drawing happens in the idle handler.
			floorplantimer = new Timer(timercb, resetevent , 100, 100);

			Version v = Assembly.GetExecutingAssembly().GetName().Version;
			// The title shows the major, minor and build numbers of this assembly.
			this.Title=string.Concat("AlarmDecoder Keypad App  V",v.Major,".",v.Minor,".",v.Build);
		}
		catch (Exception e)
		{
			HandleException("Initialize",e);
		}
	}
	
	/// <summary>
	/// Sets a button image from the cache, with the named file doubling as its own fallback.
	/// </summary>
	private void SetButtonImage(Gtk.Button b, String ImageFile)
	{
		Gtk.Image img = new Gtk.Image (GetImageFromCache(ImageFile,ImageFile));
		b.Image = img;
		img.Dispose();
	}
	/// <summary>
	/// Linear search of the floor-plan sensors by serial number; returns the first matching index
	/// or -1.
	/// </summary>
	private int getSensor(uint sn)
	{
		for (int i=0;i < qf.m_floorplansensors.Count ;i++)
		{
			Sensor f_sensor=(Sensor)qf.m_floorplansensors[i];
			if(f_sensor.SerialNumber == sn)
			{
				return i;
			}
		}
		return -1;
	}
	/// <summary>
	/// Finds an image by trying, in order: the file under myresources, the file under resources, an
	/// embedded resource with exactly that name, the fallback file under resources, an embedded
	/// resource with the fallback name, and finally the embedded unknown-icon.png. Each Gtk.Image
	/// only loads the file; its pixbuf is kept after the image is disposed.
	/// </summary>
	private Gdk.Pixbuf GetPixbufFromFileAssured(String ImageFile, String alt)
	{
		Gdk.Pixbuf img=null;
		string ImgPath;
		bool success=false;
		string[] names = qf.m_exe.GetManifestResourceNames();
		//we are going to check the passed filename first for the file if it fails
		//then we will try the passed file in the resource dirs if that fails we use the alt name
		ImgPath = System.IO.Path.Combine(qf.m_extra_resourcePath,ImageFile);
		if (File.Exists(ImgPath))
		{
			Gtk.Image imgz = new Gtk.Image (ImgPath);
			img=imgz.Pixbuf;
			imgz.Dispose();
		}
		else
		{
			ImgPath = System.IO.Path.Combine(qf.m_resourcePath,ImageFile);
			if (File.Exists(ImgPath))
			{
				Gtk.Image imgz = new Gtk.Image (ImgPath);
				img=imgz.Pixbuf;
				imgz.Dispose();
			}
			else
			{
				success=false;
				// The loop goes on after a match, so success only records whether any manifest
				// name was equal.
				foreach(string name in names)
				{
					if(name == ImageFile)
					{
						img = Gdk.Pixbuf.LoadFromResource(ImageFile);
						success=true;
					}
				}
				if(!success)
				{
					ImgPath = System.IO.Path.Combine(qf.m_resourcePath,alt);
					if (File.Exists(ImgPath))
					{
						Gtk.Image imgz = new Gtk.Image (ImgPath);
						img=imgz.Pixbuf;
						imgz.Dispose();
					}
					else
					{
						success=false;
						foreach(string name in names)
						{
							if(name == alt)
							{
								img = Gdk.Pixbuf.LoadFromResource(alt);
								success=true;
							}
						}
						if(!success)
						{
							img=Gdk.Pixbuf.LoadFromResource("unknown-icon.png");
						}
					}
				}
			}
		}
		return img;
	}
	/// <summary>
	/// Caches by the requested name, so a name that fell back to another image keeps returning that
	/// fallback. Each new image is copied onto a fresh RGBA pixbuf cleared to transparent, so every
	/// cached image has an alpha channel and its source's size.
	/// </summary>
	private Gdk.Pixbuf GetImageFromCache(String ImageFile,String DefaultImage)
	{
		Gdk.Pixbuf image_img=null;
		if(!qf.m_pixbufDict.ContainsKey(ImageFile))
		{
			Gdk.Pixbuf ff_img=GetPixbufFromFileAssured (ImageFile,DefaultImage);
			image_img = new Gdk.Pixbuf (Gdk.Colorspace.Rgb, true, 8,ff_img.Width, ff_img.Height);
			image_img.Fill(0x00000000);
			ff_img.CopyArea(0, 0, ff_img.Width, ff_img.Height, image_img, 0, 0);
			qf.m_pixbufDict.Add(ImageFile,image_img);
		}
		else
		{
			image_img=(Gdk.Pixbuf)qf.m_pixbufDict[ImageFile];
		}
		return image_img;
	}
	
	/// <summary>
	/// Draws a row's status strip: a white pixmap nine images wide holding the template's type
	/// image in slot 0, then, for each template icon, its On image at its Position when any of its
	/// mask bits is set in the row's hex data, otherwise its Off image if one is named. Rows
	/// without a sensor or template get only the unknown icon. The final copy uses the width and
	/// height of the last image loaded.
	/// </summary>
	private void RenderImageStrip(Gtk.TreeViewColumn column, Gtk.CellRenderer cell,Gtk.TreeModel model, Gtk.TreeIter iter){
		int currentx = 0;
		string mygraph=String.Empty;
		string mytemplate=String.Empty;
		TemplateElement t_element=null;
		// Column 9 holds the sensor index; -1 means the row has no configured sensor.
		int sensorinx=Convert.ToInt16(model.GetValue(iter,9));
		//Draw our first image as the type of the item
		if(sensorinx >=0)
		{
			Sensor f_sensor=(Sensor)qf.m_floorplansensors[sensorinx];
			mytemplate = f_sensor.Template;
			t_element = qf.m_configmanager.Templates[mytemplate];
			if(t_element != null)
			{
			
				mygraph=t_element.Image;
			}
		}
		
		Gdk.Pixbuf f_img=null;
		f_img=GetImageFromCache(mygraph,"unknown-icon.png");
		Gdk.Pixmap pixmap = new Gdk.Pixmap (Gdk.Screen.Default .RootWindow, f_img.Width  *STRIP_WIDTH, f_img.Height);
		Gdk.GC gc = new Gdk.GC ( pixmap);
		gc.RgbFgColor = new Gdk.Color (255, 255, 255);
		pixmap.DrawRectangle ( gc,true,0,0, f_img.Width  *STRIP_WIDTH, f_img.Height);
		pixmap.DrawPixbuf(gc, f_img, 0, 0, currentx*f_img.Width, 0, f_img.Width,f_img.Height, Gdk.RgbDither.None,0,0); 
		currentx++;
		//Draw our next image based on widget tempalte
		
		Int16 bitfield =Int16.Parse(model.GetValue(iter,5).ToString(),System.Globalization.NumberStyles.HexNumber);
		// Data 05 parsed as hex sets bits 0 and 2, so an icon with mask 1, or with bits "3", shows
		// its On image.
		if(t_element != null)
		{
	          
			foreach(IconElement i_element in t_element.Icons)
			{
				Int16 icon_mask=i_element.Mask;
				if(i_element.Bits.Length > 0)
				{
					// Bits listed by number are added to the fixed mask; see makemask.
					icon_mask|= makemask(i_element.Bits);
				}
				
				if((icon_mask & bitfield) > 0)
				{
					f_img=GetImageFromCache(i_element.On,"unknown-icon.png");
					pixmap.DrawPixbuf(gc, f_img, 0, 0, i_element.Position*f_img.Width, 0, f_img.Width,f_img.Height, Gdk.RgbDither.None,0,0);
				}
				else
				{
					if(i_element.Off != null)
					{
						if(i_element.Off.Length >0)
						{
							f_img=GetImageFromCache(i_element.Off,"unknown-icon.png");
							pixmap.DrawPixbuf(gc, f_img, 0, 0, i_element.Position*f_img.Width, 0, f_img.Width,f_img.Height, Gdk.RgbDither.None,0,0);
						}
					}
				}
			}
		}
	
		(cell as Gtk.CellRendererPixbuf).Pixbuf  = Gdk.Pixbuf.FromDrawable (pixmap,pixmap.Colormap,0,0,0,0, f_img.Width  *STRIP_WIDTH, f_img.Height);
	}

	/// <summary>
	/// Turns 1-based bit numbers separated by spaces or commas into a mask: "1, 3" gives 0x0005.
	/// Empty input gives 0.
	/// </summary>
	private Int16 makemask(string maskstring)
	{
		//getthe list of values seperated by spaces or commas
		Int16 mask=0;
		string [] bits= maskstring.Split(new Char [] {' ',','},StringSplitOptions.RemoveEmptyEntries);
		foreach(string s in bits)
		{
			Int16 bit=System.Convert.ToInt16 (s);
			mask |= (Int16)(1 <<(bit-1));
		}
		return mask;
	}

	/// <summary>
	/// One step of the state machine per idle call. Start, Initialize and LoadModules each last one
	/// call; the splash states repeat until BootSplash returns false; Ready shows the System menu
	/// and moves to waiting for the port. Every device-facing state shares one branch: it reads the
	/// device through ReadThread unless a SetState pause is still running, and services the socket
	/// server and client either way. The floor-plan animation runs after any state once the timer
	/// has set the redraw flag.
	/// </summary>
	private bool MyIdleHandler()
	{
		if(b_halt){ return true;}
		switch (qf.m_System_State)
		{
			case SystemState.Idle:
				break;
			case SystemState.Start:
				qf.m_System_State=SystemState.Initialize;
				break;
			case SystemState.Initialize:
				Initialize();
				qf.m_System_State=SystemState.LoadModules;
				break;
			case SystemState.LoadModules:
				LoadModules();
				qf.m_System_State=SystemState.Splash1;
				break;
			case SystemState.Splash1:
				if(!BootSplash())
				{
					qf.m_System_State=SystemState.Ready;
				}
				break;
			case SystemState.Splash2:
				if(!BootSplash())
				{
					qf.m_System_State=SystemState.Ready;
				}
				break;
			case SystemState.Ready:
				qf.m_notebook.GrabFocus();
				// The System menu is only made visible here, after startup; the constructor hid
				// its items until now.
				SystemAction.Visible=true;
				DrawLCDMessage("Waiting For AlarmDecoder"," Communications To Open ");
				InsertTextView("Waiting for communication to AlarmDecoder to open",false,true,true); 
				// No pause, so the next idle call already checks whether the port is open.
				SetState(SystemState.WaitComOpen,0);
				break;
			case	SystemState.RunMode: 
			case	SystemState.WaitReady: 
			case	SystemState.WaitVersion: 
			case	SystemState.UploadMode: 
			case	SystemState.UploadMode2: 
			case	SystemState.UploadMode3: 
			case	SystemState.WaitComOpen:
			case	SystemState.WaitConfig:
			case	SystemState.EscapeConifg:
				//if we are waiting on a timeout dont even check for socket or serial data
				if(qf.m_System_State_Sleep_Time >0)
				{
					if((DateTime.Now - qf.m_System_State_Sleep_Start).TotalMilliseconds > qf.m_System_State_Sleep_Time )
					{
						// The pause ends by zeroing the sleep time; the read then happens on the
						// next idle call.
						qf.m_System_State_Sleep_Time =0;
					}
				}
				else
				{
					ReadThread();
				}
				// Sockets are serviced even during a pause.
				if(qf.m_socketserver != null)
				{
					qf.m_socketserver.Run();
				}
				if(qf.m_socketclient != null)
				{
					qf.m_socketclient.Run();
				}
				break;
		}
		
		if(qf.m_redraw)
		{
			updatefloorplangraphic();
		}
		return true;
	}
	/// <summary>
	/// Builds LCD text for a percentage: one character of code 20 for each full 5 percent, then one
	/// of codes 16 to 19 for the remainder, then 24 spaces so callers can always read 24
	/// characters. For 47 that is nine code-20 characters, a code-17 character, then the spaces.
	/// </summary>
	string ProgressBarString(int percent)
	{
		string bar;
		int len = percent/5;
		bar= new string((char)20,len);
		if((percent %5) > 0)
		{
			bar+=(char)(15 +(percent %5));
		}
		bar+=new string((char)32,24);
		return bar;
	}
	/// <summary>
	/// Clears the LCD and writes up to 24 characters of each line to rows 0 and 1; longer text is
	/// cut off and shorter text leaves the rest blank.
	/// </summary>
	private void DrawLCDMessage(string Line1, string Line2)
	{
		mylcd.Clear();
		for(int x = 0; x < 24; x++)
		{
			if(x < Line1.Length )
			{
				mylcd.DrawChar(x, 0,(int)(Line1[x]),false);
			}
		}
		for(int x = 0; x < 24; x++)
		{
			if(x < Line2.Length)
			{
				mylcd.DrawChar(x, 1,(int)(Line2[x]),false);
			}
		}
		mylcd.Repaint();
	}

	/// <summary>
	/// Draws one splash frame and reports whether more frames remain. scroll_timer starts at 0 and
	/// grows by 3 per call: while below 100 the top row scrolls one character, while below 101 the
	/// bottom row shows it as a progress bar, and at exactly 102 a fixed ready screen replaces
	/// both. The call starting at 108 raises it to 111 and returns false, so there are 37 calls,
	/// each sleeping 150 ms on the main loop.
	/// </summary>
	private bool BootSplash()
	{
		string splash1;
		if(scroll_timer < 100)
		{
			mylcd.Clear();
			splash1="     www.brilerel.com         Loading Please Stand By";
			int j=0;
			j=m_offsetsave;
			// Reads 24 characters from the saved offset, wrapping to the text's start, so the text
			// loops around.
			for(int x = 0; x < 24; x++)
			{
				mylcd.DrawChar(x, 0,(int)(splash1[j]),false);
				j++;
				if(j==splash1.Length)
				{
					j=0;
				}
			}
			m_offsetsave++;
			if(m_offsetsave == splash1.Length)
			{
				m_offsetsave=0;
			}
		}
		if(scroll_timer < 101)
		{
			// Drawn from column 2, so the bar occupies columns 2 through 25.
			splash1=ProgressBarString(scroll_timer);
			for(int x = 0; x < 24; x++)
			{
				mylcd.DrawChar(2+x, 1,(int)(splash1[x]),false);
			}
		}
		if(scroll_timer == 102)
		{
			mylcd.Clear();
			splash1="     WWW.BRILEREL.COM     ";
			for(int x = 0; x < 24; x++)
			{
				mylcd.DrawChar(x, 0, (int)(splash1[x]),false);
			}
			splash1="         READY          ";
			for(int x = 0; x < 24; x++)
			{
				mylcd.DrawChar(x, 1, (int)(splash1[x]),false);
			}
		}
		mylcd.Repaint();
		Thread.Sleep(150);
		scroll_timer+=3;
		if(scroll_timer < 110)
    {
      return true;
    }
    else
    {
      return false;
    }
	}
	/// <summary>
	/// Does one unit of device I/O per call: lets qf send queued commands, opens the serial port if
	/// enabled and not yet created, then takes at most one byte from the open serial port or else
	/// from the socket client. The byte goes to socket-server clients and into qf.m_Buffer; a line
	/// feed, or the closing '&gt;' of a line starting "!&gt;", marks the buffer complete. The state
	/// switch then advances the startup handshake, and a complete buffer is parsed and cleared.
	/// </summary>
	private bool ReadThread()
	{
		int currbyte=-1;
		bool bread_serial=false;
		//send the commands from the queue 
		qf.ProcessIdleLoop();
		//if we are set to open a serial port
		//and we didnt open it then try and open the serial port
		if(qf.m_Config.m_SerialPortEnabled & qf.m_SerialPort == null)
		{
			OpenCom();
		}
		//if we have an opened serial port then read from it
		if(qf.m_SerialPort != null && qf.m_SerialPort.IsOpen)
		{
			bread_serial=true;
			try
			{
				// Checking BytesToRead first avoids waiting; a read timeout is still caught and
				// treated as no byte.
				if(qf.m_SerialPort.BytesToRead > 0)
				{
					currbyte = qf.m_SerialPort.ReadByte();
				}
			}
			catch (System.TimeoutException)
			{
			}
		}
		//otherwise if we actually enabled  a socket client and we dont have a serial port
		//read from it
		if( !bread_serial && qf.m_socketclient != null && qf.m_socketclient.DateReady())
		{
			currbyte = qf.m_socketclient.GetData();
		}
		//message from serial port or socket client, but we dont check if the daa was garbage yet
		if(currbyte != -1)
		{
			// Every raw byte, carriage returns and line feeds included, goes to socket-server
			// clients before local handling.
			if(qf.m_socketserver != null)
			{
				qf.m_socketserver.SendToAll(null,(byte)currbyte);
			}
			//catch the start of the >following command prompt, and sometimes doesnt
			//send the \n no more \r or \n until the user puts in another key
			//this is always a command so we process it.
			if(qf.m_Buffer.Length > 2)
			{
				// The buffer must already hold more than two characters, so a bare "!>" doesn't
				// trigger this.
				if(currbyte == 62 && qf.m_Buffer.Substring(0,2) == "!>")
				{
					char tchar=Convert.ToChar(currbyte);
					qf.m_Buffer+=tchar;
					qf.ProcessOnMessage(qf.m_Buffer);
					m_queue_messages=false;
					InsertTextView(string.Empty,false,true,true);
					qf.m_Buffer_Ready=true;
				}
			}
			//if it is newline then assume we have a full packet and process it
			if(currbyte == 10)
			{
				// The buffer is marked complete even when empty, so the end of ReadThread still
				// runs ProcessBuffer and resets it.
				try
				{
					qf.m_Buffer_Ready=true;
					if(qf.m_Buffer.Length > 0)
					{
						// Turning queuing off and logging an empty line ends the echoed line,
						// which flushes any queued log messages after it.
						m_queue_messages=false;
						InsertTextView(string.Empty,false,true,true);
						qf.ProcessOnMessage(qf.m_Buffer);
						//log last valid packet
						if(qf.m_Buffer.Length > 1 && qf.m_Buffer.Substring(0,1) == "!" && qf.m_Buffer.Substring(0,2) != "!>")
						{
							// Kept as the last event line; the "!>" prompt is excluded.
							qf.m_LastBuffer=qf.m_Buffer;
						}
					}
				}
				catch(Exception e)
				{
					HandleException("ReadThread->ProcessOnMessage",e);
				}
			}
			else if (currbyte == 13)
			{
				//just gulp it down
			}
			else
			{
				// Other bytes are appended and echoed without a newline, which turns on log
				// queuing until the line ends.
				char tchar=Convert.ToChar(currbyte);
				qf.m_Buffer+=tchar;
				m_queue_messages=true;
				InsertTextView(tchar.ToString(),false,false,true);
				// With ShowBang on, an event line being received is mirrored live on the LCD's
				// second row, up to 24 characters, clearing the LCD on its first character.
				if(qf.m_Config.m_show_bang && qf.m_Buffer.Substring(0,1) == "!")
				{
					if(qf.m_Buffer.Length == 1)
					{
						mylcd.Clear();
					}
					for(int x=0;x < 24;x++)
					{
						if(x == qf.m_Buffer.Length)
						{
							break;
						}else
						{
							mylcd.DrawChar(x, 1,(int)(qf.m_Buffer[x]),false);
						}
					}
					mylcd.Repaint();
				}
			}
		}
		switch (qf.m_System_State)
		{
			// Waits until the serial port is open or the socket client reports connected, then
			// announces it and sends twelve CR LF pairs 200 ms apart, blocking the main loop for
			// about 2.4 s, before pausing one second in EscapeConifg.
			case SystemState.WaitComOpen:
				if(qf.m_System_State_First_Time)
				{
					qf.m_System_State_First_Time=false;
				}
				if( (qf.m_SerialPort != null && qf.m_SerialPort.IsOpen) || (qf.m_socketclient != null && qf.m_socketclient.connected) )
				{
					qf.m_CommunicationActive=true;
					DrawLCDMessage("      AlarmDecoder      ","Communications Now Open ");
					InsertTextView("Communicaiton to AlarmDecoder established",false,true,true);
					SetState(SystemState.EscapeConifg,1000);
					//send some \r\n and wait try and clear the config state
					InsertTextView("Trying to make sure we are not in config mode sending \\r\\n A Bunch!",false,true,true);
					for(int i=0;i < 12;i++)
					{
						SendKeys("\r\n");
						//wait for a sec or so and see if we see something
						Thread.Sleep(200);
					}
					
				}
				break;
			// After the pause, sends one more CR LF. A buffer starting with "!>" means the device
			// is still prompting, so CR LF goes out again and the timeout restarts; otherwise, 3 s
			// after the state began, it moves on to asking for the version. The 3 s count from
			// SetState and include the 1 s pause.
			case SystemState.EscapeConifg:
				if(qf.m_System_State_First_Time)
				{
					InsertTextView("Sending '\\r\\n' to check if in config mode.",false,true,true);
					SendKeys("\r\n");
					qf.m_System_State_First_Time=false;
				}
				//make sure we didnt see a \r\n while waiting for packets in !Ready or !CONFIG> if we
				//did then the AD2USB is still in config mode currently this shouldnt happen so
				//this check is just incase
				if(qf.m_Buffer.Length > 2 && qf.m_Buffer.Substring(0,2) == "!>")
				{
					// Resetting the start time gives the device another full 3 s to leave the
					// prompt.
					DrawLCDMessage("    Trying to Exit      ","      Config Mode       ");
					InsertTextView("Found config line clearing and wait again.",false,true,true);
					SendKeys("\r\n");
					qf.m_System_State_Sleep_Start=DateTime.Now;
				}
				//have a timeout if it doesnt see anything move on
				//this will always timeout as kp1 and other keypads wont respond to the \n
				else if(LastEventTimeSpan()>3000)
				{
					DrawLCDMessage("      AlarmDecoder      ","Not in config mode      ");
					InsertTextView("The AlarmDecoder not in config mode. Continuing to initialize.",false,true,true);
					SetState(SystemState.WaitVersion,1000);
				}
				break;
			//catch the ready promt after sending the = to go into packet
			//upload mode
			case SystemState.UploadMode:
				//find the boot packet
				if(qf.m_Buffer.Contains("!boot"))
				{
					//send = in response to signify our firmware uploader is ready
					InsertTextView("Found boot sending '='",false,true,true);
					// Set directly rather than through SetState, so the pause and first-time flags
					// stay as they were.
					qf.m_System_State=SystemState.UploadMode2;
					SendKeys("=\r\n");
				}
				break;
			//find the boot login packet
			case SystemState.UploadMode2:
				//find the boot packet
				if(qf.m_Buffer.Contains("!load"))
				{
					InsertTextView("Found load setting state to UploadMode3",false,true,true);
					qf.m_System_State=SystemState.UploadMode3;
				}
				break;
			//--------------------------------------------------------------------
			//CONFIG MODE PROCESSING
			case SystemState.WaitVersion:
				// Asks for the version once; the reply must be a complete line containing "!VER:".
				// The text after its first comma is shown as the version, or ERROR when there is
				// no comma. Without a reply 5 s after SetState, startup skips the config read and
				// goes to RunMode.
				if(qf.m_System_State_First_Time)
				{
					InsertTextView("Sending 'V' command to the AlarmDecoder",false,true,true);
					SendKeys("V\r\n");
					qf.m_System_State_First_Time=false;
				}
				//FAILSAFE
				if(qf.m_Buffer_Ready && qf.m_Buffer.Contains("!VER:"))
				{
					string[] split = qf.m_Buffer.Split(new Char [] {','});
					InsertTextView("Found Version String",false,true,true);
					string verstr=String.Empty;
					try
					{
						verstr=split[1];
					}
					catch
					{
						verstr="ERROR";
					}
					DrawLCDMessage("   Found AlarmDecoder   ","Version: " + verstr);
					// The whole version line is kept for other code to read.
					qf.m_ad2usbVersionString=qf.m_Buffer;
					SetState(SystemState.WaitConfig,1000);
					
				}
				else if(LastEventTimeSpan()>5000)
				{
					DrawLCDMessage(	"Timeout waiting for !VER","message                 ");
					InsertTextView("Timeout waiting for !VER message from the AlarmDecoder",false,true,true);
					SetState(SystemState.RunMode,1000);
				}
				break;
			// Reached after a firmware upload. When "!Ready." arrives, the saved config line is
			// split at each '>' and the part after the first one is sent back as a C command; if
			// it has no '>', FOO=BAR is sent instead. Without "!Ready." within 10 s the config is
			// not restored.
			case SystemState.WaitReady:
				if(qf.m_System_State_First_Time)
				{
					InsertTextView("Restoring configuration to the AlarmDecoder",false,true,true);
					qf.m_System_State_First_Time=false;
				}
				//FAILSAFE
				if(qf.m_Buffer.Contains("!Ready."))
				{
					DrawLCDMessage("   Found AlarmDecoder   "," Restoring Configuraiton");
					
					// The state changes before the send, so the version check runs again after the
					// one-second pause.
					SetState(SystemState.WaitVersion,1000);
					string [] split_c = qf.m_ad2usbConfigString.Split(new Char [] {'>'});
					string keyvaluepair = String.Empty;
					try
					{
						keyvaluepair=split_c[1];
					}
					catch
					{
						keyvaluepair="FOO=BAR";
					}
					InsertTextView("Send>" + keyvaluepair ,false,true,true);
					SendKeys("C" + keyvaluepair +"\r\n");
				}
				else if(LastEventTimeSpan()>10000)
				{
					DrawLCDMessage("Timeout waiting for     ","Ready message           ");
					InsertTextView("Timeout waiting for !Ready message. Config not restored.",false,true,true);
					SetState(SystemState.RunMode,1000);
				}
				break;
			// Requests the config once and stores the complete "!CONFIG>" line, which WaitReady
			// later sends back after an upload. The timeout test is not an else, but after a match
			// SetState has just reset the start time, so it doesn't fire.
			case SystemState.WaitConfig:
				if(qf.m_System_State_First_Time)
				{
					InsertTextView("Sending 'C' command to the AlarmDecoder",false,true,true);
					SendKeys("C\r\n");
					qf.m_System_State_First_Time=false;
				}
				//FAILSAFE
				if(qf.m_Buffer_Ready && qf.m_Buffer.Contains("!CONFIG>"))
				{
					InsertTextView("Found and saving Config String",false,true,true);
					qf.m_ad2usbConfigString=qf.m_Buffer;
					SetState(SystemState.RunMode,1000);
				}
				if(LastEventTimeSpan()>5000)
				{
					DrawLCDMessage("  Timeout waiting for   ","!CONFIG> message        ");
					InsertTextView("Timeout waiting for !CONFIG> message from the AlarmDecoder",false,true,true);
					SetState(SystemState.RunMode,1000);
				}
				break;
			// RunMode only sends one CR LF on entry to prompt a first status line; after that
			// ReadThread just reads and parses.
			case SystemState.RunMode:
				if(qf.m_System_State_First_Time)
				{
					DrawLCDMessage(" Entering Running Mode  "," Waiting first message  ");
					InsertTextView("Sending '\\r\\n' command to the AlarmDecoder",false,true,true);
					//trigger the first !Ready message
					SendKeys("\r\n");
					qf.m_System_State_First_Time=false;
				}
				break;
		}
		
		//wait for a new line to be read or timeout
		if(qf.m_Buffer_Ready )
		{
			try
			{
				// Runs for every complete line in every state. The buffer is cleared only after
				// parsing returns; if it throws, the buffer and ready flag stay set and the line
				// is parsed again on the next call.
				ProcessBuffer();
				qf.m_Buffer=string.Empty;
				qf.m_Buffer_Ready=false;
			}
			catch(Exception e)
			{
				HandleException("RunThread->ProcessBuffer",e);
			}
		}
		// Sleeps 1 ms only when no byte was read, so a burst of input is read at one byte per idle
		// call without delay.
		if(currbyte == -1)
		{
			Thread.Sleep(1);
		}
		return true;
	}
	/// <summary>
	/// Lets qf or a module feed a whole line as if the device sent it; ignored while another
	/// complete line is still waiting, otherwise parsed at the end of the next ReadThread call.
	/// </summary>
	public void InjectBuffer(string buffer)
	{
		if(!qf.m_Buffer_Ready)
		{
			qf.m_Buffer=buffer;
			qf.m_Buffer_Ready=true;
		}
	}
	/// <summary>
	/// Handles an "!RFX:" line. The seven characters at index 5 are a decimal serial number and the
	/// two at index 13 are hex data. Every tree row with that id gets the time, its old data moved
	/// from column 5 to 6, the new data and a fresh tick count. A configured sensor with that
	/// serial gets an alert and the data, and supplies its name and type. With no matching row, one
	/// is added unless the type is still RF and unknown RF devices are ignored.
	/// </summary>
	public void ProcessRFXMessage(string Buffer, string Type)
	{
		TreeIter iter;
		String name = string.Empty;
		if(Type.Length == 0){Type="RF";}
		bool updated=false;
		UInt32 RFDevice=Convert.ToUInt32(Buffer.Substring(5,7));
		DateTime now=DateTime.Now;
		TreeStore store=(TreeStore) qf.m_RFTreeView.Model;
		if ( store.GetIterFirst(out iter))
		{
			do
			{
				UInt32 id =Convert.ToUInt32((store.GetValue(iter,8)));
				if(id == RFDevice)
				{
					updated=true;
					store.SetValue (	iter,2, now.ToString ());
					store.SetValue (	iter,6,		store.GetValue (	iter,5));
					store.SetValue (	iter,5,		Buffer.Substring(13,2));
					store.SetValue (	iter,7,		Convert.ToString(now.Ticks));
					// Lets qf react to each changed row.
					qf.ProcessItemsListChanged(iter);
				}
			}while (store.IterNext(ref iter));
		}
		int inx = getSensor(RFDevice);
		if(inx >= 0)
		{
			
			Sensor f=(Sensor)qf.m_floorplansensors[inx];
			// An alert of 10 lasts ten 100 ms timer ticks, about one second of animation.
			f.AlertDuration=10;
			f.Active=true;
			f.Data=Buffer.Substring(13,2);
			qf.m_floorplansensors[inx]=f;
			name=f.Name;
			if(f.Type != String.Empty)
			{Type=f.Type;}
		}
		if(qf.m_Config.m_ignore_unknown_rf && Type == "RF")
		{
			return;
		}
		if(!updated)
		{
			if(name.Length == 0){name=Buffer.Substring(5,7);}
			string data=Buffer.Substring(13,2);
			// A new row's column 6 holds the last two hex digits of the inverted data: data 0C
			// gives FFFFFFF3, so F3.
			UInt32 temp = ~ (Convert.ToUInt32 (data, 16));
			string szloop=temp.ToString("X");
			szloop=szloop.Substring(szloop.Length-2);
			int isns=getSensor(RFDevice);
			store.AppendValues (Type ,name ,DateTime.Now.ToString (),null, null, data,szloop, Convert.ToString(now.Ticks),RFDevice,isns);
		}
	}
	/// <summary>
	/// Handles an "!EXP:" line. The address is "4" followed by the two digits at index 5, so 07
	/// gives 407; the two digits at index 8 are a 1-based channel and those at index 11 the new
	/// state. The channel becomes a bit, channel 3 giving 4, and a state of 0 turns it into a mask
	/// with only that bit clear. The first row with the address merges the bit into its hex data,
	/// and the matching floor-plan sensor gets the result.
	/// </summary>
	public void ProcessEXPMessage(string Buffer, string Type)
	{
		TreeIter iter;
		String name = string.Empty;
		if(Type.Length == 0){Type="EXP";}
		bool updated=false;
		UInt32 expaddress=Convert.ToUInt32("4" + Buffer.Substring(5,2));
		UInt32 echannel=Convert.ToUInt32(Buffer.Substring(8,2));
		UInt32 estate=Convert.ToUInt32(Buffer.Substring(11,2));
		UInt32 eind = 1;
		eind <<=(int)(echannel-1);
		if(estate == 0)
		{
			eind=~eind;
		}
		DateTime now=DateTime.Now;
		TreeStore store=(TreeStore) qf.m_RFTreeView.Model;
		if ( store.GetIterFirst(out iter))
		{
			do
			{
				UInt32 id =Convert.ToUInt32((store.GetValue(iter,8)));
				if(id == expaddress)
				{
					updated=true;
					// Merging examples: data 5 with channel 3 off gives ~4 & 5 = 1; data 1 with
					// channel 2 on gives 2 | 1 = 3. ANDing with the 16-bit value also drops the
					// mask's upper bits.
					UInt16 udval = UInt16.Parse (store.GetValue (iter, 5).ToString	(), System.Globalization.NumberStyles.HexNumber);
					if(estate > 0)
					{
						eind |= udval;
					}
					else
					{
						eind &= udval;
					}
					store.SetValue (	iter,2, now.ToString ());
					store.SetValue (	iter,6,		store.GetValue (	iter,5));
					store.SetValue (	iter,5,		eind.ToString("x"));
					store.SetValue (	iter,7,		Convert.ToString(now.Ticks));
					qf.ProcessItemsListChanged(iter);
					// Only the first matching row is updated.
					break;
				}
			}while (store.IterNext(ref iter));
		}
		int inx = getSensor(expaddress);
		if(inx >= 0)
		{
			
			Sensor f=(Sensor)qf.m_floorplansensors[inx];
			f.AlertDuration=10;
			f.Active=true;
			f.Data=eind.ToString("x");
			qf.m_floorplansensors[inx]=f;
			name=f.Name;
			if(f.Type != String.Empty)
			{Type=f.Type;}
		}
		if(!updated)
		{
			// A new address has no earlier state to merge with, so it starts from zero and its row
			// is named by the address.
			if(name.Length == 0){name=expaddress.ToString();}
			string data=((estate > 0) ? eind : 0).ToString("x");
			
			// As for RF rows, column 6 holds the last two hex digits of the inverted bit mask.
			UInt32 temp = ~ eind;
			string szloop=temp.ToString("X");
			szloop=szloop.Substring(szloop.Length-2);
			int isns=getSensor(expaddress);
			store.AppendValues (Type ,name ,DateTime.Now.ToString (),null, null, data,szloop, Convert.ToString(now.Ticks),expaddress,isns);
		}
	}
	public void ProcessLRRMessage(string Buffer, string Type)
	{
	}
	public void ProcessKPEMessage(string Buffer, string Type)
	{
	}
	/// <summary>
	/// Handles an "!REL:" line like an expander line with one difference: the channel number is
	/// subtracted from 4 before shifting, so channel 01 sets bit 3 (8) and channel 04 sets bit 0
	/// (1). Unlike the expander handler, every row with the address is updated, not only the first.
	/// </summary>
	public void ProcessRELMessage(string Buffer, string Type)
	{
		TreeIter iter;
		String name = string.Empty;
		if(Type.Length == 0){Type="REL";}
		bool updated=false;
		UInt32 expaddress=Convert.ToUInt32("4" + Buffer.Substring(5,2));
		UInt32 echannel=4 - Convert.ToUInt32(Buffer.Substring(8,2));
		UInt32 estate=Convert.ToUInt32(Buffer.Substring(11,2));
		UInt32 eind  = 1;
		eind <<=(int)(echannel);
		if(estate == 0)
		{
			eind=~eind;
		}
		DateTime now=DateTime.Now;
		TreeStore store=(TreeStore) qf.m_RFTreeView.Model;
		if ( store.GetIterFirst(out iter))
		{
			do
			{
				UInt32 id =Convert.ToUInt32((store.GetValue(iter,8)));
				if(id == expaddress)
				{
					updated=true;

					UInt16 udval = UInt16.Parse (store.GetValue (iter, 5).ToString	(), System.Globalization.NumberStyles.HexNumber);
					if(estate > 0)
					{
						eind |= udval;
					}
					else
					{
						eind &= udval;
					}
					store.SetValue (	iter,2,		now.ToString ());
					store.SetValue (	iter,6,		store.GetValue (	iter,5));
					store.SetValue (	iter,5,		eind.ToString("x"));
					store.SetValue (	iter,7,		Convert.ToString(now.Ticks));
					qf.ProcessItemsListChanged(iter);
				}
			}while (store.IterNext(ref iter));
		}
		int inx = getSensor(expaddress);
		if(inx >= 0)
		{
			
			Sensor f=(Sensor)qf.m_floorplansensors[inx];
			f.AlertDuration=10;
			f.Active=true;
			f.Data=eind.ToString("x");
			qf.m_floorplansensors[inx]=f;
			name=f.Name;
			
			if(f.Type != String.Empty)
			{Type=f.Type;}
		}
		if(!updated)
		{
			if(name.Length == 0){name=expaddress.ToString();}
			string data=((estate > 0) ? eind : 0).ToString("x");
			UInt32 temp = ~ eind;
			string szloop=temp.ToString("X");
			szloop=szloop.Substring(szloop.Length-2);
			int isns=getSensor(expaddress);
			store.AppendValues (Type ,name ,DateTime.Now.ToString (),null, null, data,szloop, Convert.ToString(now.Ticks),expaddress,isns);
		}
	}
	/// <summary>
	/// Milliseconds since the state's start time was last set, by SetState or by the config-escape
	/// retry.
	/// </summary>
	private double LastEventTimeSpan()
	{
		return (DateTime.Now - qf.m_System_State_Sleep_Start).TotalMilliseconds;
	}
	/// <summary>
	/// Each state change through here records the start time, arms the first-time flag so the new
	/// state's one-off step runs, and sets a pause during which the idle handler skips ReadThread.
	/// A timeout of 1000 therefore delays the new state's first step by about a second.
	/// </summary>
	private void SetState(SystemState State,int timeout)
	{
		qf.m_System_State=State;
		qf.m_System_State_Sleep_Start=DateTime.Now;
		qf.m_System_State_First_Time=true;
		qf.m_System_State_Sleep_Time=timeout;
	}
	/// <summary>
	/// Parses one complete line. In UploadMode3 each received line first triggers the next firmware
	/// line. A line starting with "!" is dispatched by its first five characters when longer than
	/// five, and then dropped. Any other line must split into four comma fields; its address field
	/// is tested against the keypad address mask, and a match fills the shared message and redraws
	/// the keypad.
	/// </summary>
	void ProcessBuffer ()
	{
		try
		{
			if(qf.m_System_State == SystemState.UploadMode3)
			{
				UploadFile();
			}
			if(qf.m_Buffer.Length == 0){return;}
			if(qf.m_Buffer.Substring(0,1) == "!")
			{
				if(qf.m_Buffer.Length > 5)
				{
					
					switch (qf.m_Buffer.Substring(0,5))
					{
						case "!RFX:":
							qf.ProcessRFXMessage(qf.m_Buffer,"RF");
							break;
						case "!REL:":
							qf.ProcessRELMessage(qf.m_Buffer,"REL");
							break;
						case "!EXP:":
							qf.ProcessEXPMessage(qf.m_Buffer,"EXP");
							break;
						case "!LRR:":
							qf.ProcessLRRMessage(qf.m_Buffer,"LRR");
							break;
						case "!KPE:":
							qf.ProcessKPEMessage(qf.m_Buffer,"KPE");
							break;
					}
				}
				// Event lines are cleared here so they never reach the keypad parser below.
				qf.m_Buffer=string.Empty;
				return;
			}
			// Regex.Split puts each captured group in its result, so a line matched once yields
			// six parts: the empty text before the match, the four fields in order, and whatever
			// follows the fourth field. Any other count is rejected.
			string[] split = Regex.Split(qf.m_Buffer, "(\"(?:[^\"]|\"\")*\"|[^,]*),(\"(?:[^\"]|\"\")*\"|[^,]*),(\"(?:[^\"]|\"\")*\"|[^,]*),(\"(?:[^\"]|\"\")*\"|[^,]*)");
			
			if(split.Length != 6)
			{
				Console.WriteLine("Bad Packet or parse error: '{0}'",qf.m_Buffer);
				return;
			}
			uint address=0;
			try
			{
				//00f7000000
				//0123456789
				string fieldstr=split[3].Substring(3,8);
				// The eight hex digits from index 3 of the third field form the address; on a
				// parse error it stays 0, so the mask test fails and the line is ignored.
				address= Convert.ToUInt32(fieldstr,16);
			}
			catch
			{
				Console.WriteLine("Bad Packet or parse error: '{0}'",qf.m_Buffer);
			}
			// Only lines whose address shares a bit with keypad_address_mask update the keypad.
			if((address & qf.m_Config.m_keypad_address_mask ) > 0)
			{
				Message m = new Message();
				m.Text=string.Empty;
				//  wrap everything in a try block so we never die
				try
				{
					// The first field holds one digit per flag from index 1 to 16; index 6 is the
					// beep count and the rest are read as 0 for false, anything else for true.
					m.Ready= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(1,1))); 
					m.Armed_Away= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(2,1))); 
					m.Armed_Home= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(3,1))); 
					m.Back_Light= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(4,1))); 
					m.Programming_Mode= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(5,1))); 
					m.Beeps= Convert.ToInt16(split[1].Substring(6,1)); 
					m.Bypass= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(7,1))); 
					m.AC= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(8,1))); 
					m.Chime_Mode= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(9,1))); 
					m.AlarmEventOccured= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(10,1))); 
					m.AlarmBell= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(11,1))); 
					m.LowBattery= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(12,1))); 
					m.EntryDelayOff= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(13,1))); 
					m.FireAlarm= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(14,1))); 
					m.CheckZone= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(15,1))); 
					m.PerimeterOnly= Convert.ToBoolean(Convert.ToInt16(split[1].Substring(16,1))); 
					m.Numeric=split[2];
					// Display text is the 32 characters after the fourth field's first character.
					m.Text=split[4].Substring(1,32);
					// Characters 19 and 20 of the third field are a hex byte; when its bit 0 is
					// set, characters 21 and 22 give the cursor position, otherwise -1 means no
					// cursor.
					int cbyte = Convert.ToInt16(split[3].Substring(19,2),16);
					if((cbyte & 1) >0)
					{
						m.Cursor=Convert.ToInt16(split[3].Substring(21,2),16); 
					}
					else
					{
						m.Cursor=-1;
					}
				}
				catch
				{
					Console.WriteLine("Bad Packet or parse error: '{0}'",qf.m_Buffer);
				}
				finally
				{
					// Runs even after a parse error: flags parsed before the failure keep their
					// values, later ones keep whatever m held, and Text stays empty, so
					// UpdateDisplay leaves the LCD text alone.
					qf.m_Message.Ready=m.Ready;
					qf.m_Message.Armed_Away=m.Armed_Away;
					qf.m_Message.Armed_Home=m.Armed_Home;
					qf.m_Message.Back_Light=m.Back_Light;
					qf.m_Message.Programming_Mode=m.Programming_Mode;
					qf.m_Message.Beeps=m.Beeps;
					qf.m_Message.Bypass=m.Bypass;
					qf.m_Message.AC=m.AC;
					qf.m_Message.Chime_Mode=m.Chime_Mode;
					qf.m_Message.AlarmEventOccured=m.AlarmEventOccured;
					qf.m_Message.AlarmBell=m.AlarmBell;
					qf.m_Message.LowBattery=m.LowBattery;
					qf.m_Message.EntryDelayOff=m.EntryDelayOff;
					qf.m_Message.FireAlarm=m.FireAlarm;
					qf.m_Message.CheckZone=m.CheckZone;
					qf.m_Message.PerimeterOnly=m.PerimeterOnly;
					qf.m_Message.Numeric=m.Numeric;
					qf.m_Message.Text=m.Text;
					qf.m_Message.Cursor=m.Cursor;
					qf.ProcessOnAlphaMessageParsed(qf.m_Message);
					UpdateDisplay();
				}
			}
		}
		catch(Exception e)
		{	
			HandleException("ProcessBuffer",e);
			Console.WriteLine("Bad Packet or parse error: '{0}'",qf.m_Buffer);
		}
		finally
		{
		}
	}
	/// <summary>
	/// Sends the next firmware line for each line the device returns. Only lines starting with ':'
	/// are sent, ending in CR; blank and other lines are read and skipped. At end of file the
	/// stream is closed and a one-second pause leads into WaitReady, which restores the saved
	/// config.
	/// </summary>
	void UploadFile()
	{
		//if attempting to upload a firmware file, do the build next line from main set

		if(!m_UploadStream.EndOfStream)
		{
			mylcd.Clear();
			string line=m_UploadStream.ReadLine();
			if(line.Length  > 0)
			{
				if(line[0] == ':')
				{
					m_UploadCount+=line.Length;
					InsertTextView("Sending " + line,false,true,true);
					SendKeys(line + "\r");
					string splash1 = "       UPLOADING        ";
					for(int x = 0; x < 24; x++)
					{
						mylcd.DrawChar(x, 0,(int)(splash1[x]),false);
					}
					// Progress is characters sent over file length: 5,000 of a 10,000-byte file
					// gives 50. Line endings are not counted, so it ends a little below 100.
					int percent=(int)(((float)m_UploadCount/(float)m_UploadStream.BaseStream.Length)*100);
					string bar=ProgressBarString(percent);
					for(int x = 0; x < 24; x++)
					{
						mylcd.DrawChar(2+x, 1,(int)(bar[x]),false);
					}
					mylcd.Repaint();
				}
			}
			Thread.Sleep(10);
		}
		else
		{
			InsertTextView("Uploading done resetting the AlarmDecoder and waiting for Ready.",false,true,true);
			m_UploadStream.Close();
			mylcd.Clear();
			SetState(SystemState.WaitReady,1000);
		}
	}
	/// <summary>
	/// Refreshes the status label, the two LEDs and the LCD from qf.m_Message. LED 1 follows Ready
	/// and LED 2 lights red for either armed mode. Text of at least 32 characters is drawn as two
	/// rows of 16 from LCD column 4, highlighting the character whose index equals Cursor: Cursor
	/// 18 marks row 1 at column 6. Shorter text leaves the LCD as it was.
	/// </summary>
	void UpdateDisplay()
	{
		if(qf.m_Message.Programming_Mode)
		{
			this.lblStatus.Text="Panel Progamming Mode";
		}
		else
		{
			this.lblStatus.Text=String.Empty;
		}
		/////////////////////////Start of Lights
		ToggleLED(imgLed1,qf.m_Message.Ready,false);
		ToggleLED(imgLed2,qf.m_Message.Armed_Away || qf.m_Message.Armed_Home,true);
		if(qf.m_Message.Beeps > 0)
		{
			for(int x=qf.m_Message.Beeps;x > 0;x--)
			{
			}
		}
		////////////////////////////End of Lights
		if(qf.m_Message.Text!=null)
		{
			if(qf.m_Message.Text.Length >= 32)
			{
				mylcd.Clear();
				for(int j=0;j<2;j++)
				{
					for(int i=0;i<16;i++)
					{
						if(i+(j*16+1) == qf.m_Message.Cursor+1)
						{
							
							mylcd.DrawChar(i+4, j, (int)(qf.m_Message.Text[i+j*16]),true);
						}
						else
						{
							
							mylcd.DrawChar(i+4, j, (int)(qf.m_Message.Text[i+j*16]),false);
						}
					}
				}
			}
		}
		mylcd.Repaint();
	}
	/// <summary>
	/// Delegate target for qf; it always logs with a newline, so while a device line is being
	/// echoed these messages are queued.
	/// </summary>
	public void InsertTextViewPrivate(string strText, bool bClear,bool bConsole)
	{
		//now here we call it with new line true to force it to queue the messages
		InsertTextView (strText,bClear,true, bConsole);
	}
	/// <summary>
	/// Adds text to the log view, optionally clearing it first and echoing to the console. A
	/// message with a newline that arrives while a device line is half-echoed is queued instead,
	/// then written after the next message logged once queuing is off. The view scrolls to the end
	/// only when its bottom is within 10 lines of the end, so a view scrolled further back stays
	/// where it is.
	/// </summary>
	public void InsertTextView(string strText, bool bClear,bool bNewLine, bool bConsole)
	{
		if(m_queue_messages && bNewLine)
		{
			m_szqueue_messages.Add(strText);
			return;
		}
		// Same lock as SendKeys.
		lock(qf.m_thread_lock)
		{
			string tempstring = strText;
			if(bNewLine)
			{
				tempstring+="\n";
			}
			if(bConsole)
			{
				Console.Write(tempstring);
			}
			
			if(bClear)
			{
				txtLog.Buffer.Clear ();
			}
			//this function hopefully handles autoscrolling
			Gdk.Rectangle v = txtLog.VisibleRect;
			TextIter bottom = txtLog.GetIterAtLocation (v.Left, v.Bottom);
			TextIter end = txtLog.Buffer.EndIter;
			
			//only scroll if we are within 10 lines of the end
			if((end.Line - bottom.Line) < 10)
			{
				txtLog.ScrollToIter(txtLog.Buffer.EndIter ,0,false,0,0);
			}
			
			addstringtotextlog(tempstring);
			if(!m_queue_messages)
			{
				foreach (string qstr in m_szqueue_messages)
				{
					string tmpstr = qstr + "\n";
					addstringtotextlog(tmpstr);
				}
				m_szqueue_messages.Clear ();
			}
		}
	}
	/// <summary>
	/// Text accumulated until a log line is complete.
	/// </summary>
	string logstringcache=string.Empty;
	/// <summary>
	/// Appends text to the log view by whole lines. Text waits in the cache until it holds a line
	/// feed or carriage return, starts with '.', or an empty string is passed; then the whole cache
	/// is inserted, with a time prefix when timestamps are on and a line ending was seen. After
	/// inserting, the oldest line is removed once the line count exceeds the history length, and a
	/// completed line is copied to the log file.
	/// </summary>
	private void addstringtotextlog(string myString)
	{
		bool addstring=false;
		bool linedetect=false;
		logstringcache+=myString;
		if(myString.Length==0)
		{
			addstring=true;
		}
		if(logstringcache.Contains("\n"))
		{
			linedetect=true;
			addstring=true;
		}
		if(logstringcache.Contains("\r"))
		{
			linedetect=true;
			addstring=true;
		}
		if(logstringcache.StartsWith("."))
		{
			addstring=true;
		}
		if(addstring)
		{
			if(qf.m_Config.m_log_view_show_timestamp && linedetect)
			{
				System.DateTime currentDate = System.DateTime.Now;
				myString=currentDate.ToString() + " " + logstringcache;
			}
			else
			{
				myString=logstringcache;
			}
			logstringcache=string.Empty;
			TextIter iter = txtLog.Buffer.EndIter;
			txtLog.Buffer.InsertWithTags(ref iter,myString,tagWrap);
			//try to do some autoscoll
			Gdk.Rectangle v = txtLog.VisibleRect;
			TextIter bottom = txtLog.GetIterAtLocation (v.Left, v.Bottom);
			TextIter end = txtLog.Buffer.EndIter;
			
			//only scroll if we are within 10 lines of the end
			if((end.Line - bottom.Line) < 10)
			{
				txtLog.ScrollToIter(txtLog.Buffer.EndIter ,0,false,0,0);
			}
			// One oldest line is removed per insert.
			if(txtLog.Buffer.LineCount > (qf.m_Config.m_log_history_length))
			{
				txtLog.Buffer.Delete(txtLog.Buffer.StartIter ,txtLog.Buffer.GetIterAtLine(1));
			}
			if(m_LogStream != null)
			{
				try
				{
					if(linedetect)
					{
						// The inserted text ends with a newline, leaving an empty last line, so
						// the completed line is the second-to-last; the file gets a time prefix
						// only when the view doesn't already show one.
						TextIter start  = txtLog.Buffer.GetIterAtLine (txtLog.Buffer.LineCount-2);
						TextIter lineend = start;
						lineend.LineOffset = start.CharsInLine;
						if(!qf.m_Config.m_log_view_show_timestamp)
						{
							m_LogStream.Write(DateTime.Now);
							m_LogStream.Write(" ");
						}
						m_LogStream.Write(txtLog.Buffer.GetText(start,lineend,false));
					}
				}
				catch
				{
				}
			}
		}
	}
	/// <summary>
	/// Sets an LED image: led-on-red.png or led-on.png when on, led-off.png when off.
	/// </summary>
	private void ToggleLED( Gtk.Image img, bool status, bool red)
	{
		string szimagefile;
		if(status)
		{
			if(red)
			{
				szimagefile="led-on-red.png";
			}else
			{
				szimagefile="led-on.png";
			}
		}
		else
		{
			szimagefile="led-off.png";
		}
		img.Pixbuf=GetImageFromCache(szimagefile,szimagefile);
		img.QueueDraw();
	}
	/// <summary>
	/// Sends text to the device over the open serial port, or else through the socket client if one
	/// exists; with neither, nothing is sent but the send time is still updated. Holds the same
	/// lock as InsertTextView.
	/// </summary>
	public void SendKeys(String strKeys)
	{
		lock(qf.m_thread_lock)
		{
			bool serialsent=false;
			if(qf.m_SerialPort != null && qf.m_SerialPort.IsOpen)
			{
				qf.m_SerialPort.Write(strKeys);
				qf.m_LastSendTime=DateTime.Now.Ticks;
				serialsent =true;
			}
			if(!serialsent && qf.m_socketclient != null)
			{
				qf.m_socketclient.SendText(strKeys);
			}
			qf.m_LastSendTime=DateTime.Now.Ticks;
		}
	}
	/// <summary>
	/// Loads appSettings into qf.m_Config. Missing numbers read as 0 and are replaced by defaults
	/// for font size (10) and history length (500); DefaultWidth, DefaultHeight and MaxamizeWindow
	/// also have defaults when absent. Most switches compare the text with "true" exactly, so
	/// "True" reads as false, and keys read without a null check must exist or the exception ends
	/// the read at that key.
	/// </summary>
	public void ReadConfig()
	{
		string configpath = System.IO.Path.Combine ( System.IO.Path.GetDirectoryName(qf.m_exe.Location) , configfile_name);
		Configuration userConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
		Console.WriteLine("Loading configfile " + userConfig.FilePath);
		qf.m_Config.m_log_file_name = Convert.ToString(ConfigurationSettings.AppSettings["log_file_name"]);
		if(qf.m_Config.m_log_file_name == string.Empty)
		{qf.m_Config.m_log_file_name=string.Empty;}
		try
		{
			// A log file that can't be opened is skipped without a message.
			if(qf.m_Config.m_log_file_name.Length > 0)
			{
				if(!File.Exists(qf.m_Config.m_log_file_name))
				{
					m_LogStream = new StreamWriter(qf.m_Config.m_log_file_name);
				}
				else
				{
					m_LogStream=File.AppendText(qf.m_Config.m_log_file_name);
				}
				m_LogStream.AutoFlush=true;
			}
		}
		catch
		{
		}
		qf.m_Config.NormalFields = ConfigurationSettings.AppSettings["NormalFields"].Split(new Char [] {','});
		qf.m_Config.BasicZones = ConfigurationSettings.AppSettings["BasicZones"].Split(new Char [] {','});
		qf.m_Config.AdditionalZones = ConfigurationSettings.AppSettings["AdditionalZones"].Split(new Char [] {','});
		qf.m_Config.KeyfobZones = ConfigurationSettings.AppSettings["KeyfobZones"].Split(new Char [] {','});
		qf.m_Config.m_fontsize = Convert.ToInt16(ConfigurationSettings.AppSettings["log_font_size"]);
		if(qf.m_Config.m_fontsize == 0)
		{
			qf.m_Config.m_fontsize=10;
		}
		qf.m_Config.m_log_history_length = Convert.ToInt16(ConfigurationSettings.AppSettings["log_history_length"]);
		if(qf.m_Config.m_log_history_length == 0)
		{
			qf.m_Config.m_log_history_length=500;
		}
		// The mask is hex text; a missing key gives 0, so no keypad line would match.
		qf.m_Config.m_keypad_address_mask = Convert.ToUInt32(ConfigurationSettings.AppSettings["keypad_address_mask"],16);
		//  if we cant get the timestamp value just restore the defaults
		try
		{
			if(ConfigurationSettings.AppSettings["log_view_show_timestamp"].Equals("true"))
			{
				qf.m_Config.m_log_view_show_timestamp=true;
			}
			else
			{
				qf.m_Config.m_log_view_show_timestamp=false;
			}
		}
		catch
		{
			qf.m_Config.m_log_view_show_timestamp=true;
		}
		if(ConfigurationSettings.AppSettings["IgnoreUnknownRF"].Equals("true"))
		{
			qf.m_Config.m_ignore_unknown_rf=true;
		}
		else
		{
			qf.m_Config.m_ignore_unknown_rf=false;
		}
		if(ConfigurationSettings.AppSettings["ShowBang"].Equals("true"))
		{
			qf.m_Config.m_show_bang=true;
		}
		else
		{
			qf.m_Config.m_show_bang=false;
		}
		if(ConfigurationSettings.AppSettings["DefaultWidth"] != null)
		{
			qf.m_Config.m_DefaultWidth = Convert.ToInt16(ConfigurationSettings.AppSettings["DefaultWidth"].ToString());
		}
		else
		{
			qf.m_Config.m_DefaultWidth=640;
		}
		if(ConfigurationSettings.AppSettings["DefaultHeight"] != null)
		{
			qf.m_Config.m_DefaultHeight = Convert.ToInt16(ConfigurationSettings.AppSettings["DefaultHeight"].ToString());
		}else
		{
			qf.m_Config.m_DefaultHeight=480;
		}

		if(ConfigurationSettings.AppSettings["MaxamizeWindow"] != null)
		{
			if(ConfigurationSettings.AppSettings["MaxamizeWindow"].Equals("true"))
			{
				qf.m_Config.m_MaxamizeWindow=true;
			}
			else
			{
				qf.m_Config.m_MaxamizeWindow=false;
			}
		}
		else
		{
			qf.m_Config.m_MaxamizeWindow=false;
		}
		qf.m_Config.m_szBGColor=ConfigurationSettings.AppSettings["lcd_background_color"].ToString();
		qf.m_Config.m_szCFGColor=ConfigurationSettings.AppSettings["lcd_char_forground_color"].ToString();
		qf.m_Config.m_szCBGColor=ConfigurationSettings.AppSettings["lcd_char_background_color"].ToString();
		qf.m_Config.m_floorplan_image=ConfigurationSettings.AppSettings["floorplan_image"];

		//Serial port settings
		if(ConfigurationSettings.AppSettings["CommPort"].Equals("true"))
		{
			qf.m_Config.m_SerialPortEnabled=true;
		}else
		{
			qf.m_Config.m_SerialPortEnabled=false;
		}
		qf.m_Config.CommPort_Name=ConfigurationSettings.AppSettings["CommPort_Name"];
		qf.m_Config.CommPort_Baud=Convert.ToInt32(ConfigurationSettings.AppSettings["CommPort_Baud"]);
		qf.m_Config.CommPort_DataBits=Convert.ToInt32(ConfigurationSettings.AppSettings["CommPort_DataBits"]);
		// Parity and StopBits must be enum member names such as None or One, or parsing throws.
		qf.m_Config.CommPort_Parity=(Parity)Enum.Parse(typeof(Parity),ConfigurationSettings.AppSettings["CommPort_Parity"]);
		qf.m_Config.CommPort_StopBits=(StopBits)Enum.Parse(typeof(StopBits),ConfigurationSettings.AppSettings["CommPort_StopBits"]);


		//socket client settings
		if(ConfigurationSettings.AppSettings["SocketClient"].Equals("true"))
		{
			qf.m_Config.m_SocketClientEnabled=true;
		}else
		{
			qf.m_Config.m_SocketClientEnabled=false;
		}
		if(ConfigurationSettings.AppSettings["SocketClient_secure"].Equals("true"))
		{
			qf.m_Config.m_SocketClient_secure=true;
		}else
		{
			qf.m_Config.m_SocketClient_secure=false;
		}
		qf.m_Config.m_SocketClient_host=ConfigurationSettings.AppSettings["SocketClient_host"];
		qf.m_Config.m_SocketClient_port=Convert.ToUInt16(ConfigurationSettings.AppSettings["SocketClient_port"]);

		//socket server settings
		if(ConfigurationSettings.AppSettings["SocketServer"].Equals("true"))
		{
			qf.m_Config.m_SocketServerEnabled=true;
		}else
		{
			qf.m_Config.m_SocketServerEnabled=false;
		}
		if(ConfigurationSettings.AppSettings["SocketServer_secure"].Equals("true"))
		{
			qf.m_Config.m_SocketServer_secure=true;
		}else
		{
			qf.m_Config.m_SocketServer_secure=false;
		}
		qf.m_Config.m_SocketServer_host=ConfigurationSettings.AppSettings["SocketServer_host"];
		qf.m_Config.m_SocketServer_port=Convert.ToUInt16(ConfigurationSettings.AppSettings["SocketServer_port"]);
	}
	/// <summary>
	/// Creates and opens the serial port from the settings with no handshake, a 10 ms read timeout
	/// and a 500 ms write timeout. A failure is printed and logged.
	/// </summary>
	private void OpenCom()
	{
		string comstr="Opening com port: '" + qf.m_Config.CommPort_Name + "'";
		Console.WriteLine (comstr);
		try	
		{
			qf.m_SerialPort = new SerialPort(qf.m_Config.CommPort_Name, qf.m_Config.CommPort_Baud, qf.m_Config.CommPort_Parity,qf.m_Config.CommPort_DataBits, qf.m_Config.CommPort_StopBits);
			qf.m_SerialPort.Handshake = Handshake.None;
			qf.m_SerialPort.WriteBufferSize=1;
			qf.m_SerialPort.ReadTimeout=10;
			qf.m_SerialPort.WriteTimeout=500;
			qf.m_SerialPort.Open();
		}
		catch (System.Exception)
		{
			Console.WriteLine("Failed to open com port: '{0}'",qf.m_Config.CommPort_Name);
			InsertTextView (comstr,false,true,true);
		}
	}
	protected virtual void OnRealized (object sender, System.EventArgs e)
	{
		Console.WriteLine("OnRealized");
	}
	/// <summary>
	/// Shows a modal OK/Cancel question with a text entry and returns the text entered, or an empty
	/// string on Cancel or close; Enter in the entry activates OK.
	/// </summary>
	protected string GetText(string question, string secondary, string prompt)
	{
		MessageDialog md = new MessageDialog(this,
		                                     DialogFlags.DestroyWithParent | DialogFlags.Modal,
		                                     MessageType.Question,
		                                     ButtonsType.OkCancel, null);
		md.Text=question;
		md.DefaultResponse=ResponseType.Ok;
		Entry entry = new Entry();
		entry.ActivatesDefault = true;
		HBox hbox = new HBox();
		hbox.PackStart(new Label(prompt), false, false, 5);
		hbox.PackEnd(entry);
		md.SecondaryText = secondary;
		md.VBox.PackEnd(hbox, true, true, 0);
		md.ShowAll();
		int result = md.Run() ;
		string text="";
		if((ResponseType) result == ResponseType.Ok)
		{
			text = entry.Text;
		}
		md.Destroy();
		return text;
	}
	/// <summary>
	/// Sends '=' with no line ending.
	/// </summary>
	protected virtual void OnButtonResetClicked (object sender, System.EventArgs e)
	{
		SendKeys("=");
	}
	/// <summary>
	/// Asks for any command text and sends it with CR LF; empty input sends nothing. The prompt
	/// text is stored in qf.m_LastBuffer, replacing the last event line.
	/// </summary>
	protected virtual void OnButtonCustomClicked (object sender, System.EventArgs e)
	{
		qf.m_LastBuffer="Enter a custom message to send";
		
		string commandstring=GetText(qf.m_LastBuffer,"Enter a string",string.Empty);
		if(commandstring.Length > 0)
		{
			SendKeys(commandstring + "\r\n");
		}
	}
	/// <summary>
	/// Each keypad button sends one character with no line ending.
	/// </summary>
	protected virtual void OnButton1Clicked (object sender, EventArgs e)
	{
		SendKeys("1");
	}
	protected virtual void OnButton2Clicked (object sender, EventArgs e)
	{
		SendKeys("2");
	}
	protected virtual void OnButton3Clicked (object sender, EventArgs e)
	{
		SendKeys("3");
	}
	protected virtual void OnButton4Clicked (object sender, EventArgs e)
	{
		SendKeys("4");
	}
	protected virtual void OnButton5Clicked (object sender, EventArgs e)
	{
		SendKeys("5");
	}
	protected virtual void OnButton6Clicked (object sender, EventArgs e)
	{
		SendKeys("6");
	}
	protected virtual void OnButton7Clicked (object sender, EventArgs e)
	{
		SendKeys("7");
	}
	protected virtual void OnButton8Clicked (object sender, EventArgs e)
	{
		SendKeys("8");
	}
	protected virtual void OnButton9Clicked (object sender, EventArgs e)
	{
		SendKeys("9");
	}
	protected virtual void OnButtonStarClicked (object sender, EventArgs e)
	{
		SendKeys("*");
	}
	protected virtual void OnButtonZeroClicked (object sender, EventArgs e)
	{
		SendKeys("0");
	}
	protected virtual void OnButtonPoundClicked (object sender, EventArgs e)
	{
		SendKeys("#");
	}
	protected virtual void OnButtonF1Clicked (object sender, EventArgs e)
	{
	}
	protected virtual void OnButtonF2Clicked (object sender, EventArgs e)
	{
	}
	protected virtual void OnButtonF3Clicked (object sender, EventArgs e)
	{
	}
	protected virtual void OnButtonF4Clicked (object sender, EventArgs e)
	{
	}
	/// <summary>
	/// Opens the chosen file for line reading, resets the upload count and sends '=' with CR LF;
	/// the state machine then waits for the device's boot and load prompts before UploadFile sends
	/// lines.
	/// </summary>
	protected virtual void OnFirmwareUploadActionActivated (object sender, EventArgs e)
	{
		
		FileChooserDialog openfiledlg = new FileChooserDialog ("Select the file to upload",this,FileChooserAction.Open,
		                                                       "Cancel",ResponseType.Cancel,
		                                                       "Open",ResponseType.Accept);
		
		if (openfiledlg.Run () == (int)ResponseType.Accept)
		{
			m_UploadStream = new System.IO.StreamReader(openfiledlg.Filename);
			m_UploadCount=0;
			qf.m_System_State=SystemState.UploadMode;
			//trigger the bootmode sequence
			SendKeys("=\r\n");
		}
		openfiledlg.Destroy();
	}
	
	///--------------------------------------------------------
	///	FLOORPLAN CODE
	///--------------------------------------------------------
	public void floorplantimertick(object stateInfo)
	{
		qf.m_redraw=true;
	}

	/// <summary>
	/// Checks the floorplan for any updates.
	/// This function is called once every 100ms ( see floorplantimertick )
	/// 
	/// This function is really simple and just queues a draw update events
	/// to the floorplan drawing area for any required
	/// animations.
	/// </summary>
	protected void updatefloorplangraphic()
	{
		// Without a floor plan image there is nothing to animate, as in the expose handler.
		if(qf.m_floorplanpixbuf==null){return;}
		int h = qf.m_floorplanpixbuf.Height;
		int w = qf.m_floorplanpixbuf.Width;
		int iAllocatedWidth=0;
		int iAllocatedheight=0;
		
		double dWidthstretch=2f;
		double dHeightstretch=2f;
		iAllocatedheight = m_layout_rectangle.Height;
		iAllocatedWidth = m_layout_rectangle.Width;
		// Stretch factors map plan coordinates to the drawn size, taken from the last expose: a
		// 400-pixel-wide plan drawn 800 wide gives 2.0.
		dWidthstretch=(double)iAllocatedWidth / (double)w;
		dHeightstretch=(double)iAllocatedheight / (double)h;
		bool changed=false;
		for (int i=0;i < qf.m_floorplansensors.Count; i++)
		{
			Sensor s = (Sensor)qf.m_floorplansensors[i];
			// The alert count before this tick's decrement decides whether the sensor animates
			// this tick.
			int alertduration = s.AlertDuration;
			// Each tick uses up one of the alert's ten, so an idle sensor's overlay is cleared.
			if (s.AlertDuration > 0){s.AlertDuration--;}
			if (s.Layout == "radar")
			{
				
				// A radar ring grows by 5 per tick and returns to 0 after passing 50; it keeps
				// cycling until the alert has run out and the radius has wrapped, and then the
				// sensor is marked inactive once.
				if (alertduration>0|s.RADIUS>0)
				{
					s.RADIUS+=5;
					if (s.RADIUS>50)
					{
						s.RADIUS=0;
					}
				}
				else if (s.Active != false)
				{
					changed=true;
					s.Active=false;
				}
				
				int RadarWidth=(int)((50)*dWidthstretch);
				int RadarHeight=(int)((50)*dHeightstretch);
				
				// The redraw square reaches 10 pixels past the larger scaled ring size on every
				// side of the sensor point.
				int tmp = Math.Max (RadarWidth,RadarHeight)+10;
				
				int X=(int)(s.Coords[0] * dWidthstretch);
				int Y=(int)(s.Coords[1] * dHeightstretch);
				
				if(alertduration >0 |changed|s.RADIUS>0)
				{
					//only update area we need to cover animating item + 5 pixels exactly twice the widht or height + roughly 10 units
					floorplandrawingarea.QueueDrawArea(X-tmp,Y-tmp,tmp*2,tmp*2);
				}
				// The changed sensor is written back into the list.
				qf.m_floorplansensors[i]=s;
			}
			// Binary sensors are redrawn every tick in a fixed 94 by 9 pixel area at their scaled
			// origin.
			if (s.Layout == "binary")
			{
				int binarywidth = 94;
				int binaryheight = 9;
				// only update 9px in the  y and 94 in the x
				
				int X=(int)(s.Coords[0] * dWidthstretch);
				int Y=(int)(s.Coords[1] * dHeightstretch);
				floorplandrawingarea.QueueDrawArea(X,Y,binarywidth,binaryheight);
				qf.m_floorplansensors[i]=s;
			}
			// Outline sensors step their radius from 1 to 5 and back to 0, redrawing the whole
			// area while animating.
			if (s.Layout == "outline")
			{
				if (alertduration>0|s.RADIUS>0)
				{
					s.RADIUS+=1;
					if (s.RADIUS>5)
					{
						s.RADIUS=0;
					}
				}
				else if (s.Active != false)
				{
					changed=true;
					s.Active=false;
				}
				if(alertduration >0 |changed|s.RADIUS>0)
				{
					floorplandrawingarea.QueueDrawArea(0,0,iAllocatedWidth,iAllocatedheight);
				}
			}
		}
		qf.m_redraw=false;
	}
	
	/// <summary>
	/// Paints the scaled floor plan and the overlays for sensors that are both active and alerting.
	/// The plan is rescaled only when the visible size changes, and only the exposed area is
	/// copied. Outlines draw rectangles, radar draws circles every 10 units up to the current
	/// radius, and binary draws a row of squares, filled for each set bit of its hex data, lowest
	/// bit first.
	/// </summary>
	protected virtual void OnFloorplandrawingareaExposeEvent (object o, Gtk.ExposeEventArgs args)
	{
		if(qf.m_floorplanpixbuf==null){return;}
		
		int iAllocatedheight,iAllocatedWidth;
		
		int h = qf.m_floorplanpixbuf.Height;
		int w = qf.m_floorplanpixbuf.Width;
		Gdk.Region reg = floorplandrawingarea.GdkWindow.VisibleRegion;
		// The first rectangle of the visible region is taken as the drawing area's size, and the
		// animation pass reuses it.
		m_layout_rectangle = reg.GetRectangles()[0];
		iAllocatedheight = m_layout_rectangle.Height;
		iAllocatedWidth = m_layout_rectangle.Width;
		double dWidthstretch=(double)iAllocatedWidth / (double)w;
		double dHeightstretch=(double)iAllocatedheight / (double)h;
		Gdk.Rectangle Area = args.Event.Area;
		if(qf.m_prescaledfloorplanpixbuf == null)
		{
			qf.m_prescaledfloorplanpixbuf = qf.m_floorplanpixbuf.ScaleSimple (iAllocatedWidth, iAllocatedheight, Gdk.InterpType.Bilinear);
		}
		if(qf.m_prescaledfloorplanpixbuf != null)
		{
			if( (qf.m_prescaledfloorplanpixbuf.Width != iAllocatedWidth) | (qf.m_prescaledfloorplanpixbuf.Height != iAllocatedheight))
			{
				qf.m_prescaledfloorplanpixbuf = qf.m_floorplanpixbuf.ScaleSimple (iAllocatedWidth, iAllocatedheight, Gdk.InterpType.Bilinear);
			}
			qf.m_prescaledfloorplanpixbuf.RenderToDrawable (floorplandrawingarea.GdkWindow, Style.WhiteGC, Area.X , Area.Y , Area.X,Area.Y, Area.Width, Area.Height, Gdk.RgbDither.None, 0,0);
			Gdk.Window win = args.Event.Window;
			Gdk.GC gc = new Gdk.GC (win);
			gc.RgbFgColor = new Gdk.Color (255, 00, 00);
			for (int i=0;i < qf.m_floorplansensors.Count; i++)
			{
				Sensor s = (Sensor)qf.m_floorplansensors[i];
				if (s.AlertDuration == 0){continue;}
				if (s.Active != true){continue;}
				if (s.Layout == "outline")
				{
					if (s.RADIUS > 0)
					{
						gc.SetLineAttributes(3,Gdk.LineStyle.Solid,Gdk.CapStyle.Round,Gdk.JoinStyle.Round);
						// Coords are read as x1, y1, x2, y2 per rectangle: 10,20,30,40 draws the
						// box from (10,20) to (30,40) before scaling.
						for (int j=0;j < s.Coords.Length;j+=4)
						{
							win.DrawLine (gc,
							              (int)(s.Coords[j] * dWidthstretch),(int)(s.Coords[(j+1)] * dHeightstretch),
							              (int)(s.Coords[(j+2)] * dWidthstretch),(int)(s.Coords[(j+1)] * dHeightstretch)
							             );
							win.DrawLine (gc,
							              (int)(s.Coords[(j+2)] * dWidthstretch),(int)(s.Coords[(j+1)] * dHeightstretch),
							              (int)(s.Coords[(j+2)] * dWidthstretch),(int)(s.Coords[(j+3)] * dHeightstretch)
							             );
							win.DrawLine (gc,
							              (int)(s.Coords[(j+2)] * dWidthstretch),(int)(s.Coords[(j+3)] * dHeightstretch),
							              (int)(s.Coords[j] * dWidthstretch),(int)(s.Coords[(j+3)] * dHeightstretch)
							             );
							win.DrawLine (gc,
							              (int)(s.Coords[j] * dWidthstretch),(int)(s.Coords[(j+3)] * dHeightstretch),
							              (int)(s.Coords[j] * dWidthstretch),(int)(s.Coords[(j+1)] * dHeightstretch)
							             );
						}
					}
				}
				if (s.Layout == "radar")
				{
					if (s.RADIUS > 0)
					{
						gc.SetLineAttributes(2,Gdk.LineStyle.Solid,Gdk.CapStyle.Butt,Gdk.JoinStyle.Round);
						int start=10;
						double scalerline = (20-s.AlertDuration)*0.01;
						// Circles grow in steps of 10 up to RADIUS: radius 35 draws diameters 10,
						// 20 and 30, all scaled by the width factor so they stay round.
						for (int j=start; j <=s.RADIUS; j+=10)
						{
							win.DrawArc(gc,false,
							            (int)(s.Coords[0] * dWidthstretch) -(int)(j*dWidthstretch/2),(int)(s.Coords[1]* dHeightstretch) -(int)(j*dWidthstretch/2),(int)((j)*dWidthstretch),(int)((j)*dWidthstretch),
							            0,360*64
							           );
						}
					}
				}
				if (s.Layout == "binary")
				{
					gc.SetLineAttributes(1,Gdk.LineStyle.Solid,Gdk.CapStyle.Round,Gdk.JoinStyle.Round);
					// Data 05 with the default 8 squares fills the first and third, each 8 pixels
					// wide and 11 apart; a third coordinate sets the square count.
					ushort bval= Convert.ToUInt16 (s.Data,16);
					int cb;
					int Len=8;
					try
					{
						if(s.Coords.Length > 2)
							{Len =Convert.ToUInt16 (s.Coords[2]);}
					}
					catch
					{
					}
					ushort mask = 1;
					for (int j=0; j < Len; j++)
					{
						cb = bval & mask;
						win.DrawRectangle(gc,(cb > 0), (int)(s.Coords[0] * dWidthstretch) + (j*11), (int)(s.Coords[1]* dHeightstretch), 8 ,8);
						bval>>= 1;
					}
				}
			}
			
		}
		args.RetVal=true;

	}
	/// <summary>
	/// Reports whether the executable's settings file has an appSettings add element with this key,
	/// printing each key it passes.
	/// </summary>
	public bool KeyExists(string strKey)
	{
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		string configpath = System.IO.Path.Combine ( System.IO.Path.GetDirectoryName(qf.m_exe.Location) , configfile_name);

		doc.Load(configpath);
		XmlNode node = doc.SelectSingleNode("configuration/appSettings");
		foreach (XmlNode snode in node)
		{
			if(snode.Name == "add")
			{
				Console.WriteLine(snode.Attributes["key"].Value);
				if(snode.Attributes["key"].Value == strKey)
				{
					return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Writes a setting into mysettings.config beside the executable, creating it with an empty
	/// appSettings root when missing; only if that creation fails does it edit the main settings
	/// file instead. Every existing add element with the key gets the new value; otherwise a new
	/// add element is appended to the document root.
	/// </summary>
	public void UpdateConfigKey(string strKey,string newValue)
	{
		bool smap = false;
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		string docpath,baseitem;
		string mysettings = System.IO.Path.Combine ( System.IO.Path.GetDirectoryName(qf.m_exe.Location) , "mysettings.config");
		string origsetings = System.IO.Path.Combine ( System.IO.Path.GetDirectoryName(qf.m_exe.Location) , configfile_name);
		if(File.Exists(mysettings))
		{
			docpath=mysettings;
			baseitem="appSettings";
		}
		else
		{
			try
			{
				XmlTextWriter textWritter = new XmlTextWriter(mysettings,System.Text.Encoding.UTF8);
				textWritter.Formatting=Formatting.Indented;
				textWritter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
				textWritter.WriteStartElement("appSettings");
				textWritter.Close();
				docpath=mysettings;
				baseitem="appSettings";
			}
			catch
			{
				docpath=origsetings;
				baseitem="configuration/appSettings";
			}
		}
		doc.Load(docpath);
		XmlNode node = doc.SelectSingleNode(baseitem);
		foreach (XmlNode snode in node)
		{
			if(snode.Name == "add")
			{
				//update the key if it already exists
				if(snode.Attributes["key"].Value == strKey)
				{
					snode.Attributes["value"].Value=newValue;
					smap = true;
				}
			}
		}
		if(!smap)
		{
			//need to make the item
			// Create a new element node.
			XmlElement elem = doc.CreateElement("add");
			//// Create a new attribute node.
			XmlAttribute attr = doc.CreateAttribute("key");

			XmlAttribute attr2 = doc.CreateAttribute("value");

			// Set the value of the new node.
			attr.Value = strKey;
			attr2.Value = newValue;
			// Append the node to the document.
			elem.Attributes.Append(attr);
			elem.Attributes.Append(attr2);
			doc.DocumentElement.AppendChild(elem);
		}
		doc.Save(docpath);
		
	}
	/// <summary>
	/// Closes the log file before ending the main loop; a failed close is ignored.
	/// </summary>
	protected virtual void OnExitActionActivated (object sender, System.EventArgs e)
	{
		if(m_LogStream != null)
		{
			try
			{
				m_LogStream.Close();
			}
			catch
			{
			}
		}
		Gtk.Application.Quit ();
	}
	/// <summary>
	/// Builds the settings dialog and adds a tab for every loaded module that implements
	/// ad2usbModule_V1a, holding that module's own widget.
	/// </summary>
	protected virtual void OnConfigureActionActivated (object sender, System.EventArgs e)
	{	
		Configure cw = new Configure(qf);
		for (int i=0; i < qf.modules.Count ;i++)
		{
			if(qf.modules[i] != null)
			{
				System.Type objectType = qf.modules[i].GetType();
				if (objectType.GetInterface("ad2usbModule_V1a") !=null)
				{
					
					ad2usbModule_V1a cinterface=qf.modules[i] as ad2usbModule_V1a;
					Gtk.Widget mycntrl=cinterface.getConfigWidget ();
					string labelstring=cinterface.getName() +"\nConfiguration";
					Gtk.Label label = new Gtk.Label (labelstring);
					cw.AddNoteTab(mycntrl,label);
				}
			}
		}
		cw.Modal=true;
		cw.Run();

	}
	/// <summary>
	/// Shows the about dialog; when it reports module changes, a restart notice is logged and
	/// shown.
	/// </summary>
	protected virtual void OnInfoActionActivated (object sender, System.EventArgs e)
	{
		About aw = new About(qf);
		aw.Modal=true;
		aw.Run();
		if(aw.bModulesChanged)
		{
			string szInfo="You must restart the app to apply any module loading changes.";
			qf.InsertTextView(szInfo,false,true);
			MessageDialog md = new MessageDialog (this, 
			                                      DialogFlags.Modal,
			                                      MessageType.Info, 
			                                      ButtonsType.Ok, szInfo);
			int result = md.Run ();
			md.Destroy();
			
		}
		aw.Destroy();
	}
	/// <summary>
	/// Installs a module either from a zip, extracted into the modules folder, or from a single
	/// dll, copied there with any .disabled marker removed. Success and failure both end in a
	/// dialog; new modules load only after a restart.
	/// </summary>
	protected void OnLoadmoduleActionActivated (object sender, System.EventArgs e)
	{
		string moduledir=System.IO.Path.Combine(System.IO.Path.GetDirectoryName(qf.m_exe.Location) , "modules" + System.IO.Path.DirectorySeparatorChar);
		FileChooserDialog openfiledlg = new FileChooserDialog ("Select the module zip file to install",this,FileChooserAction.Open,
		                                                       "Cancel",ResponseType.Cancel,
		                                                       "Open",ResponseType.Accept);
		FileFilter filter = new FileFilter();
		filter.Name = "zip and dll files";
		filter.AddPattern("*.dll");
		filter.AddPattern("*.zip");
		openfiledlg.AddFilter(filter);
		openfiledlg.SetCurrentFolder(moduledir);
		bool bConvert=false;
		openfiledlg.SelectMultiple=false;
		if (openfiledlg.Run () == (int)ResponseType.Accept)
		{
			Console.WriteLine("Asked to install file " + openfiledlg.Filename);
			// The zip check is case-sensitive, while the dll check ignores case.
			if(System.IO.Path.GetExtension(openfiledlg.Filename) == ".zip")
			{
				bConvert=ExtractModuleZipFile (openfiledlg.Filename,null,moduledir);
			}
			//also accept dll files
			if(System.IO.Path.GetExtension(openfiledlg.Filename).ToLower() == ".dll")
			{
				try
				{
					string disabled_filename = System.IO.Path.Combine(moduledir , System.IO.Path.GetFileName(openfiledlg.Filename)+ ".disabled");
					string full_save_filename = System.IO.Path.Combine(moduledir , System.IO.Path.GetFileName(openfiledlg.Filename));
					InsertTextView("Warning: installing only dll file to modules folder. Any config files need to be manually added",false,true,true);
					if(File.Exists(disabled_filename))
					{
						InsertTextView("Found and removing module lockout file " + full_save_filename + ".disabled under modules",false,true,true);
						File.Delete(disabled_filename);
					}
					// moduledir ends with a separator, so this compares the target path with the
					// chosen file and skips copying a file onto itself.
					if((moduledir + System.IO.Path.GetFileName(openfiledlg.Filename)) != openfiledlg.Filename)
					{
						System.IO.File.Copy(openfiledlg.Filename,full_save_filename,true);
					}
					bConvert=true;
				}
				catch(System.Exception file_exception)
				{
					string subject="Exception occured while copying module dll " + System.IO.Path.GetFileName(openfiledlg.Filename) + " error: " + file_exception.Message;
					InsertTextView(subject,false,true,true);
				}
			}
		}
		openfiledlg.Destroy();
		//dont ask to sync if the file fails
		if(bConvert)
		{
			string szInfo="module installed restart app to use new module";
			InsertTextView(szInfo,false,true,true);
			MessageDialog md = new MessageDialog (this, 
			                                      DialogFlags.Modal,
			                                      MessageType.Info, 
			                                      ButtonsType.Ok, "Module installed in modules folder. Restart the App to load and verify by looking in the about menu.");
			int result = md.Run ();
			md.Destroy();
		}
		else
		{
			string failtext="module failed to install the module. If you are updateing a driver make sure you unload it first in the about menu.";
			InsertTextView(failtext,false,true,true);
			MessageDialog md = new MessageDialog (this, 
			                                      DialogFlags.Modal,
			                                      MessageType.Info, 
			                                      ButtonsType.Ok, "Failed to install the module. Check the logs tab for any errors.");
			int result = md.Run ();
			md.Destroy();
		}
	}

	/// <summary>
	/// Extracts a module archive into outFolder. Entries that would resolve outside the folder are
	/// skipped. dll and config files lose their folder path so they land directly in outFolder; an
	/// existing config is kept, and a dll's .disabled marker is removed. Returns true when at least
	/// one file was written and no exception occurred.
	/// </summary>
	public bool ExtractModuleZipFile(string archiveFilenameIn, string password, string outFolder)
	{
		
		InsertTextView("Extracting files from module zip archive into modules folder",false,true,true);
		bool bUnzipped=false;
		ZipInputStream zipInStream = null;
		try
		{
			zipInStream = new ZipInputStream(File.OpenRead(archiveFilenameIn));
			
			ZipEntry entry;
			while ((entry = zipInStream.GetNextEntry()) != null)
			{
				if(!IsPathInsideFolder(outFolder, System.IO.Path.Combine(outFolder , entry.Name)))
				{
					InsertTextView("Skipping entry " + entry.Name + " that points outside the modules folder",false,true,true);
					continue;
				}
				if(!entry.IsFile)
				{
					// Directories keep their archive path under the modules folder.
					Directory.CreateDirectory (System.IO.Path.Combine(outFolder , entry.Name ));
					InsertTextView("Creating directory " + entry.Name + " under modules",false,true,true);
				}
				else
				{
					string fileName = entry.Name;
					if (fileName != String.Empty)
					{
						
						string exten = System.IO.Path.GetExtension (fileName);
						if(exten == ".dll")
						{
							//need to remove any path then move it
							InsertTextView("Found dll " + fileName + " removing path to make active in modules",false,true,true);
							fileName = System.IO.Path.GetFileName (fileName);
						}
						if(exten == ".config")
						{
							//need to remove any path then move it
							InsertTextView("Found config " + fileName + " removing path to make active in modules",false,true,true);
							fileName = System.IO.Path.GetFileName (fileName);
							if(File.Exists(System.IO.Path.Combine(outFolder,fileName)))
							{
								InsertTextView("Found existing config " + fileName + " not overwriting update manually if needed from module folder",false,true,true);
								continue;
							}
						}
						if(exten == ".dll")
						{
							string disabled_filename = System.IO.Path.Combine(outFolder , fileName+ ".disabled");
							if(File.Exists(disabled_filename))
							{
								InsertTextView("Found and removing module lockout file " + fileName + ".disabled under modules",false,true,true);
								File.Delete(disabled_filename);
							}
						}
						using(FileStream streamWriter = File.Create(System.IO.Path.Combine(outFolder , fileName)))
						{
							InsertTextView("Writing file " + fileName,false,true,true);
							// Copies in 2048-byte chunks until Read returns 0 at the end of the
							// entry.
							int size = 2048;
							byte[] data = new byte[2048];
							while(true)
							{
								size = zipInStream.Read(data, 0, data.Length);
								if (size > 0)
								{
									streamWriter.Write(data, 0, size);
								}
								else
								{

									break;
								}
							}
							bUnzipped=true;
						}
					}
				}
			}
		}
		catch(Exception file_exception)
		{	
			string subject="Exception occured while extract zip " + archiveFilenameIn + " msg " + file_exception.Message ;
			InsertTextView(subject,false,true,true);
			// Any error, including one in the middle of an entry, reports the whole install as
			// failed.
			return false;
		}
		finally
		{
			// The archive and its file are closed whether or not the install worked.
			if(zipInStream != null){zipInStream.Close();}
		}
		return bUnzipped;
	}

	/// <summary>
	/// Reports whether path resolves to folder itself or to something inside it. Both are made
	/// absolute and the folder gets a trailing separator, so with folder /app/modules,
	/// /app/modules/a.dll and /app/modules pass while /app/modules2/a.dll and modules/../x.dll
	/// fail. The comparison is ordinal and case-sensitive.
	/// </summary>
	private static bool IsPathInsideFolder(string folder, string path)
	{
		string basePath = System.IO.Path.GetFullPath(folder);
		if(!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
		{
			basePath += System.IO.Path.DirectorySeparatorChar;
		}
		string fullPath = System.IO.Path.GetFullPath(path);
		if(!fullPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && (fullPath + System.IO.Path.DirectorySeparatorChar) == basePath)
		{
			return true;
		}
		return fullPath.StartsWith(basePath, StringComparison.Ordinal);
	}
}
}
