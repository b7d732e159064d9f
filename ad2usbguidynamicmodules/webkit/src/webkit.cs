/*
 * Adds a tab that holds a WebKit browser to the host's notebook, as a plugin module. init must run
 * first: it takes the host object, loads webkitplugin.config from the modules folder beside the
 * host executable, logs a line, builds the tab through addnotebook and hooks myIdleLoop onto the
 * host's idle event. addnotebook depends on init having set myConfig and QuantumFoam, and on Glade
 * autoconnection to fill the layout and scrollwindow fields.
 */
using System;
using System.IO;
using Glade;
using Gtk;
using ad2usbgui.dynamic.api;


namespace ad2usbgui.dynamic.modules
{
  using WebKit;
  public class webkit : ad2usbModule
  {
    /// <summary>
    /// Glade Autoconnect in addnotebook fills this field from the widget name in its attribute; it
    /// stays null until then.
    /// </summary>
    [Widget ("MyWebkit")]  Gtk.VBox layout = null;
    [Widget("scrolledwindow1")]Gtk.ScrolledWindow scrollwindow = null;
    private Configuration myConfig = null;
    /// <summary>
    /// This starts at DateTime.MinValue, so the first idle call always passes the 10-second check.
    /// </summary>
    System.DateTime m_LastTime;
    cQuantumFoam QuantumFoam;
    
    public webkit()
    {
    }
    
    public void addnotebook()
    {
      string tabtext = myConfig.title;
      Gtk.HBox tabpage = new Gtk.HBox();
      Gtk.Label tablabel = new Gtk.Label(tabtext);
      tablabel.Angle = 45;
      tablabel.HeightRequest = 60;
      tablabel.WidthRequest = 80;
      tabpage.PackStart(tablabel);
      tabpage.ShowAll();
      Glade.XML gxml = new Glade.XML(null, "glade-webkit.glade", "MyWebkit", null);
      gxml.Autoconnect(this);
      WebKit.WebView webview = new WebView();
      
      webview.ZoomLevel = 0.95f;
      webview.FullContentZoom = true;
      webview.Open(myConfig.start_url);
      scrollwindow.Add(webview);
      QuantumFoam.m_notebook.AppendPage(layout, tabpage);
      gxml.Dispose();
      QuantumFoam.m_notebook.ShowAll();
      
    }

    public string getDescription()
    {
        return "Embedded web browser plugin";
    }

    public string getName()
    {
        return "webkit";
    }

    public string getVersion()
    {
        return "V1.0";
    }

    public int init(object qf)
    {
        QuantumFoam = qf as cQuantumFoam;
        string configFile = Path.Combine(Path.GetDirectoryName(QuantumFoam.m_exe.Location), "modules" + Path.DirectorySeparatorChar);
        myConfig = Configuration.Deserialize(configFile + "webkitplugin.config");
        // layout is still null here because addnotebook has not run yet, so the logged text shows
        // empty parentheses.
        QuantumFoam.m_MainWindow.InsertTextView(getName() + " " + getVersion() + " initialized (" + layout + ")", false, true, true);
        addnotebook();
        QuantumFoam.IdleLoop += myIdleLoop;
      return 1;
    }
    
    public int myIdleLoop()
    {
      DateTime m_CurrentTime = DateTime.Now;
      // TotalSeconds is the whole gap, so a gap of 70 seconds passes.
      if ((m_CurrentTime - m_LastTime).TotalSeconds > 10)
      {
        m_LastTime = m_CurrentTime;
      }
      return 1;
    }
  }
}
