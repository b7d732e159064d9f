using System;

using System.ComponentModel;

using System.Xml.XPath;

using System.IO;
using System.Net;
using System.Net.Mail;

using Gtk;
using Glade;


using ad2usbgui.dynamic.api;

namespace ad2usbgui.dynamic.modules
{
    public class MyStuff : ad2usbModule_V1a
    {
        //Store configuration data here
        private Configuration myConfig;

        private cQuantumFoam QuantumFoam;

        //Load configuration widget from here
        [Widget("MyStuff")]
        private VBox MyStuff_Config = null;

        //config button widgets defined here
        [Widget("button_save")]
        private Button button_save = null;
        [Widget("button_reset")]
        private Button button_reset = null;
        [Widget("button_test")]
        private Button button_test = null;

        //config entry widgets defined here
        [Widget("entry_smtp_server_address")]
        private Entry entry_smtp_server_address = null;
        [Widget("entry_smtp_server_port")]
        private SpinButton entry_smtp_server_port = null;
        [Widget("entry_smtp_enable_ssl")]
        private CheckButton entry_smtp_enable_ssl = null;
        [Widget("entry_smtp_auth_user")]
        private Entry entry_smtp_auth_user = null;
        [Widget("entry_smtp_auth_pass")]
        private Entry entry_smtp_auth_pass = null;
        [Widget("entry_smtp_mail_from")]
        private Entry entry_smtp_mail_from = null;
        [Widget("entry_smtp_mail_to")]
        private Entry entry_smtp_mail_to = null;

        //gui widgets defined here
        [Widget("send_status")]
        private Label send_status = null;

        //our state variables


        //store the last known alarm state
        private int m_last_alarm_state = -1;
        /// <summary>
        /// The four state fields use -1 for "no panel message seen yet", 0 for off and 1 for on.
        /// Until the first message sets them, no transition alerts fire.
        /// </summary>
        private int m_last_alarm_sticky_bit = -1;
        private int m_last_armed_state = -1;
        private int m_last_fire_state = -1;

        public MyStuff()
        {
        }

        public string getDescription()
        {
            return "Perform the actions I want for my house";
        }

        public string getName()
        {
            return "MyStuff";
        }

        public string getVersion()
        {
            return "V1.0b";
        }

        public Gtk.Widget getConfigWidget()
        {
            // Loads the "MyStuff" root from the glade file. Autoconnect then fills the [Widget]
            // fields whose names match, so renaming a field or a widget leaves that field null.
            Glade.XML gxml = new Glade.XML(null, "glade-mystuff.glade", "MyStuff", null);
            gxml.Autoconnect(this);

            //manually initialize the settings screen now with default/existing values
            buttonresetPushed(null, null);

            //wire up the other click events
            button_save.Clicked += buttonsavePushed;
            button_reset.Clicked += buttonresetPushed;
            button_test.Clicked += buttontestPushed;

            return MyStuff_Config;
        }

        public int init(object qf)
        {
            QuantumFoam = qf as cQuantumFoam;
            string dir = Path.Combine
            (Path.GetDirectoryName(QuantumFoam.m_exe.Location), "modules" + Path.DirectorySeparatorChar);

            // A missing or unreadable config file throws here, so the module fails to initialize
            // rather than running without mail settings.
            myConfig = Configuration.Deserialize(dir + "mystuff.config");
            QuantumFoam.InsertTextView(getName() + " " + getVersion() + " initialized", false, true);
            QuantumFoam.AlphaMessageParsed += new MessageAlphaParsedHandler(myAlphaMessageParsed);
            QuantumFoam.ProcessLRRMessage += new ProcessLRRMessageDelegate(myProcessLRRMessage);
            // Sends the offline mail when the host shuts down, and waits for it, since the
            // process exits right after.
            QuantumFoam.OnDestroy += new OnDestroyHandler(destroy);
            return 1;
        }

        public void destroy()
        {
            SendAlert("System Offline", "AD2USBGUI is exiting.", true);
        }

        public void myProcessLRRMessage(string Buffer, string Type)
        {
            SendAlert(Buffer, Buffer + "\nLRR Message received");
        }

        public void myAlphaMessageParsed(Message m_Message)
        {

            //arm/disarm detection - doesn't matter what we came from, what matters is we black/white transition between the two states
            if (m_last_armed_state == 0)
            {
                if ((m_Message.Armed_Away == true) || (m_Message.Armed_Home == true))
                {
                    m_last_armed_state = 1; //armed
                    SendAlert("System Armed", "The alarm system was just armed");
                }
            }

            //arm/disarm detection - doesn't matter what we came from, what matters is we black/white transition between the two states
            if (m_last_armed_state == 1)
            {
                if ((m_Message.Armed_Away == false) && (m_Message.Armed_Home == false))
                {
                    m_last_armed_state = 0; //disarmed
                    SendAlert("System Disarmed", "The alarm was just disarmed");
                }
            }

            //alarm state change detection - doesn't matter what we came from, what matters is we black/white transition between the two states
            if (m_last_alarm_state == 0)
            {
                if (m_Message.AlarmBell == true)
                {
                    m_last_alarm_state = 1;
                    SendAlert("System ALARM", "An alarm is active");
                }
            }

            //alarm state change detection - doesn't matter what we came from, what matters is we black/white transition between the two states
            if (m_last_alarm_state == 1)
            {
                if (m_Message.AlarmBell == false)
                {
                    m_last_alarm_state = 0;
                    SendAlert("System Restored", "The alarm is now restored");
                }
            }

            //alarm sticky bit change detection - doesn't matter what we came from, what matters is we black/white transition between the two states
            if (m_last_alarm_sticky_bit == 0)
            {
                if (m_Message.AlarmEventOccured == true)
                {
                    m_last_alarm_sticky_bit = 1;
                    SendAlert("System Stickbit Set", "The alarm sticky bit was set");
                }
            }

            //alarm sticky bit change detection - doesn't matter what we came from, what matters is we black/white transition between the two states
            if (m_last_alarm_sticky_bit == 1)
            {
                if (m_Message.AlarmEventOccured == false)
                {
                    m_last_alarm_sticky_bit = 0;
                    SendAlert("System Stickbit Cleared", "The alarm sticky bit was cleared");
                }
            }

            //fire alarm state change detection - doesn't matter what we came from, what matters is we black/white transition between the two states
            if (m_last_fire_state == 0)
            {
                if (m_Message.FireAlarm == true)
                {
                    m_last_fire_state = 1;
                    SendAlert("System Fire Active", "A fire alarm is now active");
                }
            }

            //fire state change detection - doesn't matter what we came from, what matters is we black/white transition between the two states
            if (m_last_fire_state == 1)
            {
                if (m_Message.FireAlarm == false)
                {
                    m_last_fire_state = 0;
                    SendAlert("System Fire Restored", "The fire alarm is now restored");
                }
            }

            //startup condition - initialize our states here.
            if (m_last_armed_state == -1)
            {        // we just started up...
                //manually initialized states
                String strAlarmText = (m_Message.Armed_Away == false && m_Message.Armed_Home == false) ? "DISARMED" : "ARMED";
                if (strAlarmText == "DISARMED")
                {        // detected as last state
                    m_last_armed_state = 0;
                    strAlarmText += " " + ((m_Message.Ready == false) ? "NOTREADY" : "READY");
                }
                else
                {
                    m_last_armed_state = 1;
                }

                String strAlarmBell = (m_Message.AlarmBell == false) ? "CLEAR" : "ACTIVE";
                String strAlarmSticky = (m_Message.AlarmEventOccured == false) ? "CLEAR" : "ACTIVE";
                String strFireAlarm = (m_Message.FireAlarm == false) ? "CLEAR" : "ACTIVE";

                String strAlarmText2 = "";

                // Only conditions that are on get listed, so an all-clear startup mail shows just
                // the armed text.
                if (m_Message.AlarmBell == true)
                {
                    m_last_alarm_state = 1;
                    strAlarmText2 += " ALARM: " + strAlarmBell;
                }
                else
                {
                    m_last_alarm_state = 0;
                }

                if (m_Message.AlarmEventOccured == true)
                {
                    m_last_alarm_sticky_bit = 1;
                    strAlarmText2 += " ALARM STICKY BIT: " + strAlarmSticky;
                }
                else
                {
                    m_last_alarm_sticky_bit = 0;
                }

                if (m_Message.FireAlarm == true)
                {
                    m_last_fire_state = 1;
                    strAlarmText2 += " FIRE ALARM: " + strFireAlarm;
                }
                else
                {
                    m_last_fire_state = 0;
                }

                SendAlert("mystuff initialized: " + strAlarmText, "we were reset is everything ok? The system is currently " + strAlarmText + strAlarmText2);
            }
        }

        private void buttonsavePushed(object sender, EventArgs ea)
        {
            string dir = Path.Combine
            (Path.GetDirectoryName(QuantumFoam.m_exe.Location), "modules" + Path.DirectorySeparatorChar);

            // Stored as text to match the format that SendAlert and buttonresetPushed compare
            // against.
            if (entry_smtp_enable_ssl.Active == true)
            {
                myConfig.mail_enable_ssl = "true";
            }
            else
            {
                myConfig.mail_enable_ssl = "false";
            }

            myConfig.mail_host = entry_smtp_server_address.Text;
            myConfig.mail_user = entry_smtp_auth_user.Text;
            myConfig.mail_pass = entry_smtp_auth_pass.Text;
            myConfig.mail_from = entry_smtp_mail_from.Text;
            myConfig.mail_to = entry_smtp_mail_to.Text;
            // SpinButton.Value is a double. ToString gives a whole number such as "587" when the
            // spin has no decimals, and Convert.ToInt32 in SendAlert expects that.
            myConfig.mail_port = entry_smtp_server_port.Value.ToString();

            Configuration.Serialize(dir + "mystuff.config", myConfig);
        }

        private void buttonresetPushed(object sender, EventArgs ea)
        {
            // A config with no SSL entry leaves the checkbox as Glade set it.
            if (myConfig.mail_enable_ssl != null)
            {
                if (myConfig.mail_enable_ssl.Equals("true"))
                {
                    entry_smtp_enable_ssl.Active = true;
                }
                else
                {
                    entry_smtp_enable_ssl.Active = false;
                }
            }

            entry_smtp_server_address.Text = myConfig.mail_host;
            // A blank or non-numeric saved port is ignored, and the spin keeps its current value.
            try
            {
                entry_smtp_server_port.Value = Convert.ToInt32(myConfig.mail_port);
            }
            catch { }

            entry_smtp_auth_user.Text = myConfig.mail_user;
            entry_smtp_auth_pass.Text = myConfig.mail_pass;
            entry_smtp_mail_from.Text = myConfig.mail_from;
            entry_smtp_mail_to.Text = myConfig.mail_to;
        }

        private void buttontestPushed(object sender, EventArgs ea)
        {
            send_status.Text = "Sending...";
            // Saves first, so the test mail uses exactly what is on screen and those values are
            // written to disk even if the send fails.
            buttonsavePushed(null, null);
            SendAlert("AD2USBGUI mystuff test message", "This is a test message from the AD2USBGUI mystuff module.");
        }

        /// <summary>
        /// Returns false only for errors raised while building or starting the send, such as a bad
        /// address, a non-numeric port, or null settings, and, when bWait is set, failures of the
        /// send itself. Other delivery failures arrive later in SendCompletedCallback.
        /// </summary>
        public bool SendAlert(String Subject, String AlertMessage, bool bWait = false)
        {

            try
            {
                MailMessage mail = new MailMessage();

                // Throws on a null or empty recipient. The catch below turns that into a logged
                // error.
                mail.To.Add(myConfig.mail_to);
                MailAddress from = new MailAddress(myConfig.mail_from);
                mail.From = from;
                mail.Subject = "AD2USBGUI Alert: " + Subject;
                mail.Body = AlertMessage;

                SmtpClient SmtpServer = new SmtpClient(myConfig.mail_host, Convert.ToInt32(myConfig.mail_port));

                NetworkCredential cred = new NetworkCredential(myConfig.mail_user, myConfig.mail_pass);
                SmtpServer.Credentials = cred;
                // Throws if the SSL setting was never saved (null), and the send is then reported
                // as an error.
                if (myConfig.mail_enable_ssl.Equals("true"))
                {
                    SmtpServer.EnableSsl = true;
                }
                else
                {
                    SmtpServer.EnableSsl = false;
                }

                QuantumFoam.InsertTextView("!MS> sending alert: " + mail.Subject, false, true);
                //send the message
                SmtpServer.SendCompleted += new SendCompletedEventHandler(SendCompletedCallback);
                // SendAsync returns right away. The SmtpClient and message are not disposed here,
                // and a client throws if asked to send again while busy, which is another reason a
                // fresh one is made each call.
                if (bWait)
                {
                    SmtpServer.Send(mail);
                }
                else
                {
                    SmtpServer.SendAsync(mail, "testmessage");
                }
            }
            catch (Exception ex)
            {
                QuantumFoam.InsertTextView("!MS> Error sending alert: " + ex.Message, false, true);
                return false;
            }

            return true;
        }

        private void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            string token = (string)e.UserState;

            // send_status is null until the settings screen has been built. Alerts sent before
            // that only update nothing here.
            if (e.Cancelled == true && send_status != null)
            {
                send_status.Text = "Last message send status: CANCELED.";
            }
            if (e.Error != null)
            {
                if (send_status != null)
                {
                    // The inner exception's message is added because the outer SMTP error is often
                    // generic, and the inner one usually holds the socket or auth detail.
                    String status = "Last message send status: ERROR(" + e.Error.Message;
                    if (e.Error.InnerException != null)
                    {
                        status += " " + e.Error.InnerException.Message;
                    }
                    status += ")";
                    send_status.Text = status;
                }
            }
            else if (send_status != null)
            {
                send_status.Text = "Last message send status: GOOD.";
            }
        }

    }
}
