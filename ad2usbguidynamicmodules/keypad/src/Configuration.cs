using System;
using System.Xml.Serialization;
using System.IO;


/****************************************************
 * Configuration File - Stores the configuration information for the keypad module.
 *
 ***************************************************/

namespace ad2usbgui.dynamic.modules
{
    /// <summary>
    /// Settings read from keypadplugin.config with XmlSerializer.
    /// </summary>
    [Serializable]
    public class Configuration
    {
        private bool _confirm_function_keys;

        public Configuration()
        {
        }

        /// <summary>
        /// When true, F1 to F4 (and Alt+A to D) ask "Are you sure?" before they are sent.
        /// </summary>
        public bool confirm_function_keys
        {
            get { return _confirm_function_keys; }
            set { _confirm_function_keys = value; }
        }

        public static Configuration Deserialize(string file)
        {
            XmlSerializer s = new XmlSerializer(typeof(Configuration));
            TextReader r = File.OpenText(file);
            Configuration c;
            try
            {
                c = (Configuration)s.Deserialize(r);
            }
            finally
            {
                r.Close();
            }
            return c;
        }
    }

}
