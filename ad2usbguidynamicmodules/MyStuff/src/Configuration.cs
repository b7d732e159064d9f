/*
 * Holds the module's mail settings as strings and saves them to or loads them from an XML file
 * using XmlSerializer. Deserialize builds a new instance from a file, and Serialize writes an
 * instance back. The class does no conversion or checking, so callers must parse the port and the
 * SSL flag themselves.
 */
using System;
using System.Xml.Serialization;
using System.IO;


/****************************************************
 * Configuration File - Stores the configuration information for this module.
 *
 ***************************************************/

namespace ad2usbgui.dynamic.modules
{
    [Serializable]
    public class Configuration
    {
        /// <summary>
        /// A field left null is left out of the XML, and it comes back as null after Deserialize.
        /// </summary>
        private string _mail_from;
        private string _mail_host;
        private string _mail_pass;
        private string _mail_port;
        private string _mail_to;
        private string _mail_user;
        private string _mail_enable_ssl;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances.
        /// </summary>
        public Configuration()
        {
        }

        public string mail_from
        {
            get { return _mail_from; }
            set { _mail_from = value; }
        }

        public string mail_host
        {
            get { return _mail_host; }
            set { _mail_host = value; }
        }

        public string mail_pass
        {
            get { return _mail_pass; }
            set { _mail_pass = value; }
        }

        public string mail_port
        {
            get { return _mail_port; }
            set { _mail_port = value; }
        }

        public string mail_to
        {
            get { return _mail_to; }
            set { _mail_to = value; }
        }

        public string mail_user
        {
            get { return _mail_user; }
            set { _mail_user = value; }
        }
        
        /// <summary>
        /// Kept as text, not as a bool, so any value other than the caller's expected string reads
        /// however the caller decides.
        /// </summary>
        public string mail_enable_ssl
        {
            get { return _mail_enable_ssl; }
            set { _mail_enable_ssl = value; }
        }
        
        /// <summary>
        /// Throws if the file is missing or holds bad XML. The reader is closed either way.
        /// </summary>
        public static Configuration Deserialize(string file)
        {
            XmlSerializer s = new XmlSerializer(typeof(Configuration));
            // The file is opened before the try block, so if opening fails there is no reader to
            // close.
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


        public static void Serialize(string file, Configuration c)
        {
            // Uses the runtime type of c, so a null c throws here before any file is touched.
            XmlSerializer s = new XmlSerializer(c.GetType());
            // CreateText replaces any existing file with the same name.
            TextWriter w = File.CreateText(file);
            s.Serialize(w, c);
            w.Flush();
            w.Close();
        }

    }

}
