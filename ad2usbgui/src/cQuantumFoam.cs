/*
 * Declares the delegates, enums and plain data classes that the GUI shares, and cQuantumFoam, one
 * object holding the configuration, widgets, serial and socket links, the latest parsed keypad
 * message, the startup state machine fields and the loaded modules. Work is reached through two
 * routes: delegate fields that other code assigns and callers invoke directly, and events that
 * only the Process methods raise. A delegate field stays null until it is assigned, so invoking it
 * earlier throws NullReferenceException. The Process methods test for null first and do nothing
 * when no handler is attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using Gtk;
using MyLCDDisplay;
using ad2usbgui.@dynamic.api;

namespace ad2usbgui
{
	public delegate void InjectMessageDelegate(string Buffer);
	public delegate void InsertTextViewDelegate(string strText, bool bClear, bool bConsole);
	public delegate void SendKeysDelegate(string strKeys);
	public delegate void UpdateConfigKeyDelegate(string strKey, string newValue);
	/// <summary>
	/// The five Process*MessageDelegate types share the signature (Buffer, Type) but are distinct
	/// types, so an instance of one cannot be stored in a field of another without wrapping it.
	/// </summary>
	public delegate void ProcessRFXMessageDelegate(string Buffer, string Type);
	public delegate void ProcessRELMessageDelegate(string Buffer, string Type);
	public delegate void ProcessEXPMessageDelegate(string Buffer, string Type);
	public delegate void ProcessLRRMessageDelegate(string Buffer, string Type);
	public delegate void ProcessKPEMessageDelegate(string Buffer, string Type);
	public delegate void ReadConfigDelegate();
	public delegate Gdk.Pixbuf GetImageFromCacheDeligate(string ImageFile, string DefaultImage);
	public delegate void MessageAlphaParsedHandler(Message m_Message);
	public delegate void MessageReceivedHandler(string message);
	/// <summary>
	/// Returns int, but ProcessIdleLoop discards the value; with several subscribers a multicast
	/// call would return only the last handler's result anyway.
	/// </summary>
	public delegate int IdleLoopHandler();
	public delegate void ItemsListChangedHandler(TreeIter iter);
	public delegate void OnDestroyHandler();

	/// <summary>
	/// The idle handler's startup and device states, in the order MyIdleHandler moves through them.
	/// </summary>
	public enum SystemState
	{
		/// <summary>
		/// Values are numbered from 0 in the listed order, so default(SystemState) is Idle, while
		/// cQuantumFoam starts at Start.
		/// </summary>
		Idle, Start, Initialize, LoadModules, Splash1, Splash2, Ready, WaitComOpen, EscapeConifg,
		WaitVersion, WaitConfig, RunMode, UploadMode, UploadMode2, UploadMode3, WaitReady
	}

	/// <summary>
	/// Only two values; ProcessOnAlphaMessageParsed maps both armed flags onto Armed.
	/// </summary>
	public enum PanelState
	{
		Disarmed, Armed
	}

	/// <summary>
	/// Column numbers of the items tree store that are shown in the view.
	/// </summary>
	public static class TreeStoreColumns
	{
		public const int TYPE = 0;
		public const int NAME = 1;
		public const int DATESTRING = 2;
		public const int IMAGE_STRIP = 3;
		public const int SPACER = 4;
	}

	/// <summary>
	/// One parsed keypad status message.
	/// </summary>
	public class Message
	{
		public bool Ready, Armed_Away, Armed_Home, Back_Light, Programming_Mode, Bypass, AC;
		public bool Chime_Mode, AlarmEventOccured, AlarmBell, LowBattery, EntryDelayOff, FireAlarm;
		public bool CheckZone, PerimeterOnly;
		public int Beeps;
		public string Numeric;
		/// <summary>
		/// Stays null until the first keypad line is parsed into it; LinkTests checks for null
		/// before reading it and expects null while lines for other addresses arrive.
		/// </summary>
		public string Text;
		/// <summary>
		/// Set to -1 so that "no cursor" differs from position 0; after the line "cursor 5" the
		/// tests expect 5.
		/// </summary>
		public int Cursor = -1;
	}

	/// <summary>
	/// A device drawn on the floor plan. Layout is radar, outline or binary.
	/// </summary>
	public class Sensor
	{
		public string Layout;
		public int[] Coords;
		public int RADIUS;
		public int AlertDuration;
		public string Template;
		public uint SerialNumber;
		public string Name;
		public string Type;
		public bool Active;
		public string Data;
	}

	/// <summary>
	/// The settings ReadConfig reads from the appSettings of the exe's config.
	/// </summary>
	public class cConfig
	{
		public string[] NormalFields, BasicZones, AdditionalZones, KeyfobZones;
		public int m_fontsize;
		public int m_log_history_length;
		public string m_log_file_name;
		/// <summary>
		/// A bit mask over keypad addresses that decides which lines are parsed. In the tests,
		/// 0x00000001 lets through the lines sent for address 24, and Configure stores it as eight
		/// hex digits.
		/// </summary>
		public uint m_keypad_address_mask;
		public bool m_log_view_show_timestamp, m_ignore_unknown_rf, m_show_bang;
		public int m_DefaultWidth, m_DefaultHeight;
		public bool m_MaxamizeWindow;
		public string m_szBGColor, m_szCFGColor, m_szCBGColor;
		public string m_floorplan_image;
		public bool m_SerialPortEnabled;
		public string CommPort_Name;
		public int CommPort_Baud, CommPort_DataBits;
		public Parity CommPort_Parity;
		public StopBits CommPort_StopBits;
		public bool m_SocketClientEnabled, m_SocketClient_secure;
		public string m_SocketClient_host;
		public int m_SocketClient_port;
		public bool m_SocketServerEnabled, m_SocketServer_secure;
		public string m_SocketServer_host;
		public int m_SocketServer_port;
	}

	/// <summary>
	/// The state shared by the main window, its dialogs and the modules.
	/// </summary>
	public class cQuantumFoam
	{
		public cConfig m_Config = new cConfig();
		public Notebook m_notebook;
		public MainWindow m_MainWindow;
		public TreeView m_RFTreeView;
		public Assembly m_exe;
		public string m_resourcePath, m_extra_resourcePath;
		public AD2USBConfig m_configmanager;
		public MyLCD LCDdisplay;
		/// <summary>
		/// Created once up front so readers never meet null; the same instance is then read field
		/// by field by the tests and handlers.
		/// </summary>
		public Message m_Message = new Message();
		public TcpServer m_socketserver;
		public SocketClient m_socketclient;
		public Gdk.Pixbuf m_floorplanpixbuf, m_prescaledfloorplanpixbuf;
		public ArrayList m_floorplansensors = new ArrayList();
		public Dictionary<string, Gdk.Pixbuf> m_pixbufDict = new Dictionary<string, Gdk.Pixbuf>();
		/// <summary>
		/// Starts at Start rather than the enum default Idle, so the idle handler begins the
		/// startup sequence without being told.
		/// </summary>
		public SystemState m_System_State = SystemState.Start;
		public int m_System_State_Sleep_Time;
		public DateTime m_System_State_Sleep_Start = DateTime.Now;
		public bool m_System_State_First_Time = true;
		public SerialPort m_SerialPort;
		/// <summary>
		/// Buffers start empty rather than null, so string operations on them need no null check.
		/// </summary>
		public string m_Buffer = string.Empty;
		public bool m_Buffer_Ready;
		public string m_LastBuffer = string.Empty;
		public bool m_CommunicationActive;
		public string m_ad2usbVersionString = string.Empty;
		public string m_ad2usbConfigString = string.Empty;
		public bool m_redraw;
		public object m_thread_lock = new object();
		public long m_LastSendTime;
		public List<ad2usbModule> modules = new List<ad2usbModule>();
		public PanelState m_Panel_State = PanelState.Disarmed;

		/// <summary>
		/// Null until assigned. LinkTests calls SendKeys directly on a rig, so it must be set by
		/// the time a link is opened.
		/// </summary>
		public InjectMessageDelegate InjectMessage;
		public InsertTextViewDelegate InsertTextView;
		public SendKeysDelegate SendKeys;
		public UpdateConfigKeyDelegate UpdateConfigKey;
		public ProcessRFXMessageDelegate ProcessRFXMessage;
		public ProcessRELMessageDelegate ProcessRELMessage;
		public ProcessEXPMessageDelegate ProcessEXPMessage;
		public ProcessLRRMessageDelegate ProcessLRRMessage;
		public ProcessKPEMessageDelegate ProcessKPEMessage;
		public ReadConfigDelegate ReadConfig;
		public GetImageFromCacheDeligate GetImageFromCache;

		public event MessageAlphaParsedHandler AlphaMessageParsed;
		public event MessageReceivedHandler MessageReceived;
		public event IdleLoopHandler IdleLoop;
		public event ItemsListChangedHandler ItemsListChanged;
		public event OnDestroyHandler OnDestroy;

		/// <summary>
		/// The panel state follows each parsed keypad message before the modules see it.
		/// </summary>
		public void ProcessOnAlphaMessageParsed(Message m)
		{
			// Either flag gives Armed. For example, Armed_Away false and Armed_Home true gives
			// Armed, and a message with both false, such as one in programming mode, gives
			// Disarmed. The state is set before the event is raised, so handlers already see the
			// new value.
			m_Panel_State = (m.Armed_Away || m.Armed_Home) ? PanelState.Armed : PanelState.Disarmed;
			if (AlphaMessageParsed != null) { AlphaMessageParsed(m); }
		}

		public void ProcessOnMessage(string message)
		{
			if (MessageReceived != null) { MessageReceived(message); }
		}

		public void ProcessIdleLoop()
		{
			// The handler's int result is dropped here.
			if (IdleLoop != null) { IdleLoop(); }
		}

		public void ProcessItemsListChanged(TreeIter iter)
		{
			if (ItemsListChanged != null) { ItemsListChanged(iter); }
		}

		public void ProcessOnDestroy()
		{
			if (OnDestroy != null) { OnDestroy(); }
		}
	}
}
