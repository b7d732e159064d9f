using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Gtk;
using NUnit.Framework;
using ad2usbgui;

namespace ad2usbgui.tests
{
	/// <summary>
	/// A started process whose output is collected, for the device stand-in, socat, the SMTP
	/// server and the program itself.
	/// </summary>
	public class Proc : IDisposable
	{
		public Process p;
		private StringBuilder m_out = new StringBuilder();

		public Proc(string file, string args, string dir = null)
		{
			ProcessStartInfo si = new ProcessStartInfo(file, args);
			si.UseShellExecute = false;
			si.RedirectStandardInput = si.RedirectStandardOutput = si.RedirectStandardError = true;
			si.WorkingDirectory = dir ?? Rig.BinDir;
			p = Process.Start(si);
			p.OutputDataReceived += (s, e) => { lock (m_out) { m_out.AppendLine(e.Data); } };
			p.ErrorDataReceived += (s, e) => { lock (m_out) { m_out.AppendLine(e.Data); } };
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
		}

		public string Output { get { lock (m_out) { return m_out.ToString(); } } }

		public void Send(string line)
		{
			p.StandardInput.WriteLine(line);
			p.StandardInput.Flush();
		}

		/// <summary>
		/// Waits for the text in the output, pumping GTK meanwhile when a window lives in this process.
		/// </summary>
		public void WaitFor(string text, int seconds = 30)
		{
			Rig.Pump(() => Output.Contains(text), seconds);
			StringAssert.Contains(text, Output);
		}

		public void Dispose()
		{
			try { p.Kill(); } catch { }
			p.WaitForExit(2000);
		}
	}

	/// <summary>
	/// The device stand-in from stubs/ on a free port.
	/// </summary>
	public class Device : Proc
	{
		public int Port;

		public Device(int port) : base("python3", Path.Combine(Rig.SourceDir, "stubs/ad2usb-device.py") + " " + port)
		{
			Port = port;
			WaitFor("listening");
		}

		public Device() : this(Rig.FreePort()) { }
	}

	/// <summary>
	/// The built program, copied to a folder of its own so a test may change its settings, and
	/// started there as a user starts it.
	/// </summary>
	public static class App
	{
		public static string Copy(params string[] settings)
		{
			string dir = Path.Combine(Path.GetTempPath(), "ad2gui-" + Guid.NewGuid().ToString("N"));
			foreach (string sub in new string[] { "", "modules", "resources" })
			{
				Directory.CreateDirectory(Path.Combine(dir, sub));
				foreach (string f in Directory.GetFiles(Path.Combine(Rig.BinDir, sub)))
				{
					if (!Path.GetFileName(f).StartsWith("tests") && !f.EndsWith("mysettings.config"))
					{
						File.Copy(f, Path.Combine(dir, sub, Path.GetFileName(f)));
					}
				}
			}
			string config = Path.Combine(dir, "alarmdecodergui.exe.config");
			string text = File.ReadAllText(config);
			for (int i = 0; i < settings.Length; i += 2)
			{
				text = System.Text.RegularExpressions.Regex.Replace(text, "key=\"" + settings[i] + "\" value=\"[^\"]*\"",
				                                                    "key=\"" + settings[i] + "\" value=\"" + settings[i + 1] + "\"");
			}
			File.WriteAllText(config, text);
			return dir;
		}

		public static Proc Start(string dir)
		{
			return new Proc("mono", "alarmdecodergui.exe", dir);
		}

		[System.Runtime.InteropServices.DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(string name);
		[System.Runtime.InteropServices.DllImport("libX11.so.6")]
		private static extern IntPtr XDefaultRootWindow(IntPtr display);
		[System.Runtime.InteropServices.DllImport("libX11.so.6")]
		private static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
		[System.Runtime.InteropServices.DllImport("libX11.so.6")]
		private static extern int XFetchName(IntPtr display, IntPtr w, out string name);
		[System.Runtime.InteropServices.DllImport("libX11.so.6")]
		private static extern IntPtr XInternAtom(IntPtr display, string name, bool only_if_exists);
		[System.Runtime.InteropServices.DllImport("libX11.so.6")]
		private static extern int XSendEvent(IntPtr display, IntPtr w, bool propagate, IntPtr mask, long[] xevent);
		[System.Runtime.InteropServices.DllImport("libX11.so.6")]
		private static extern int XCloseDisplay(IntPtr display);

		/// <summary>
		/// Asks the program's main window to close (WM_DELETE_WINDOW), as a window manager does
		/// when the user closes it; the Xvfb display has no window manager of its own.
		/// </summary>
		public static void CloseWindow()
		{
			IntPtr display = XOpenDisplay(null), root, parent, children;
			int count;
			XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count);
			for (int i = 0; i < count; i++)
			{
				IntPtr w = System.Runtime.InteropServices.Marshal.ReadIntPtr(children, i * IntPtr.Size);
				string name;
				if (XFetchName(display, w, out name) != 0 && name.StartsWith("AlarmDecoder Keypad App"))
				{
					// An XClientMessageEvent: type, serial, send_event, display, window, message_type,
					// format, then the protocol atom and the time.
					long[] xevent = new long[24];
					xevent[0] = 33;
					xevent[3] = (long)display;
					xevent[4] = (long)w;
					xevent[5] = (long)XInternAtom(display, "WM_PROTOCOLS", false);
					xevent[6] = 32;
					xevent[7] = (long)XInternAtom(display, "WM_DELETE_WINDOW", false);
					XSendEvent(display, w, false, IntPtr.Zero, xevent);
				}
			}
			XCloseDisplay(display);
		}
	}

	/// <summary>
	/// A main window in this process, given what Initialize would give it (the test runner has no
	/// entry assembly, so Initialize itself can't run here); its idle handler then runs the state
	/// machine as in the program.
	/// </summary>
	public class Rig : IDisposable
	{
		public static string BinDir = Path.GetDirectoryName(typeof(MainWindow).Assembly.Location);
		public static string SourceDir = Path.GetFullPath(Path.Combine(BinDir, ".."));
		public MainWindow w;
		public cQuantumFoam qf;

		static Rig()
		{
			Application.Init();
		}

		public Rig()
		{
			w = new MainWindow();
			qf = w.qf;
			qf.m_System_State = SystemState.Idle;
			qf.m_notebook = Get<Notebook>("notebook1");
			qf.m_MainWindow = w;
			qf.m_RFTreeView = Get<TreeView>("RFTreeView");
			qf.m_RFTreeView.Model = new TreeStore(typeof(string), typeof(string), typeof(string), typeof(Gdk.Pixbuf), typeof(string),
			                                      typeof(string), typeof(string), typeof(string), typeof(uint), typeof(int));
			qf.InjectMessage = w.InjectBuffer;
			qf.InsertTextView = w.InsertTextViewPrivate;
			qf.SendKeys = w.SendKeys;
			qf.UpdateConfigKey = w.UpdateConfigKey;
			qf.ProcessRFXMessage = w.ProcessRFXMessage;
			qf.ProcessRELMessage = w.ProcessRELMessage;
			qf.ProcessEXPMessage = w.ProcessEXPMessage;
			qf.ProcessLRRMessage = w.ProcessLRRMessage;
			qf.ProcessKPEMessage = w.ProcessKPEMessage;
			qf.GetImageFromCache = (GetImageFromCacheDeligate)Delegate.CreateDelegate(typeof(GetImageFromCacheDeligate), w, "GetImageFromCache");
			qf.m_exe = typeof(MainWindow).Assembly;
			qf.m_resourcePath = Path.Combine(BinDir, "resources") + "/";
			qf.m_extra_resourcePath = Path.Combine(BinDir, "myresources") + "/";
			qf.LCDdisplay = Get<MyLCDDisplay.MyLCD>("mylcd");
			TextTag wrap = new TextTag("wrap");
			Get<TextView>("txtLog").Buffer.TagTable.Add(wrap);
			typeof(MainWindow).GetField("tagWrap", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(w, wrap);
			qf.m_Config.m_keypad_address_mask = 0xFFFFFFFF;
		}

		public T Get<T>(string field)
		{
			return (T)typeof(MainWindow).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w);
		}

		public object Call(string method, params object[] args)
		{
			return typeof(MainWindow).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w, args);
		}

		/// <summary>
		/// Starts the state machine at state, as SetState does.
		/// </summary>
		public void Run(SystemState state)
		{
			Call("SetState", state, 0);
		}

		/// <summary>
		/// Links to the device stand-in through the program's socket client.
		/// </summary>
		public void Link(Device device)
		{
			qf.m_socketclient = new SocketClient(w, "127.0.0.1", device.Port, null, false);
			qf.m_socketclient.connect();
		}

		public static void Pump(Func<bool> until, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!until() && DateTime.Now < end)
			{
				// The idle handler is always pending, so one pass at a time.
				if (Application.EventsPending())
				{
					Application.RunIteration(false);
				}
				else
				{
					Thread.Sleep(5);
				}
			}
		}

		/// <summary>
		/// Answers the next dialog that opens with the given response, a tick after act has filled
		/// it in (a file chooser takes its file name in the background).
		/// </summary>
		public static void Answer<T>(ResponseType response, Action<T> act = null) where T : Dialog
		{
			bool filled = false;
			GLib.Timeout.Add(300, delegate
			{
				foreach (Window top in Window.ListToplevels())
				{
					if (top is T && top.Visible)
					{
						if (!filled && act != null)
						{
							act((T)top);
							filled = true;
							return true;
						}
						((T)top).Respond(response);
						return false;
					}
				}
				return true;
			});
		}

		/// <summary>
		/// Hands the widget a key press, as the window system would.
		/// </summary>
		public static void Key(Widget widget, uint keyval, Gdk.ModifierType state)
		{
			Gdk.Event ev = Event(widget, Gdk.EventType.KeyPress);
			// GdkEventKey: state at byte 24, keyval at byte 28.
			System.Runtime.InteropServices.Marshal.WriteInt32(ev.Handle, 24, (int)state);
			System.Runtime.InteropServices.Marshal.WriteInt32(ev.Handle, 28, (int)keyval);
			widget.ProcessEvent(ev);
		}

		/// <summary>
		/// Hands the widget a mouse button press or release.
		/// </summary>
		public static void Mouse(Widget widget, Gdk.EventType type)
		{
			widget.ProcessEvent(Event(widget, type));
		}

		/// <summary>
		/// An event on the widget's own window (byte 8), which GTK wants shown.
		/// </summary>
		private static Gdk.Event Event(Widget widget, Gdk.EventType type)
		{
			Gdk.Event ev = Gdk.EventHelper.New(type);
			System.Runtime.InteropServices.Marshal.WriteIntPtr(ev.Handle, 8, widget.GdkWindow.Handle);
			return ev;
		}

		public static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>
		/// Closes this window's sockets and lets the finalizers run now, before the next test
		/// opens sockets of its own.
		/// </summary>
		public void Dispose()
		{
			w.b_halt = true;
			w.Destroy();
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			if (qf.m_socketclient != null)
			{
				((TcpClient)typeof(SocketClient).GetField("m_client", flags).GetValue(qf.m_socketclient)).Close();
			}
			if (qf.m_socketserver != null)
			{
				((TcpListener)typeof(TcpServer).GetField("m_listener", flags).GetValue(qf.m_socketserver)).Stop();
			}
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
	}
}
