/*
 * Holds the start URL and tab title for an embedded browser, and reads or writes them as XML with
 * XmlSerializer. The two public properties become the serialized elements. The empty public
 * constructor is what XmlSerializer needs to rebuild an instance.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace ad2usbgui.dynamic.modules
{
  [Serializable]
  public class Configuration
  {
    private string _start_url;
    private string _title;

    public Configuration()
    {
    }

    public string start_url
    {
      get { return _start_url; }
      set { _start_url = value; }
    }

    public string title
    {
      get { return _title; }
      set { _title = value; }
    }

    /// <summary>
    /// Throws if the file is missing or is not valid Configuration XML; the reader is closed either
    /// way.
    /// </summary>
    public static Configuration Deserialize(string file)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
      StreamReader reader = File.OpenText(file);
      Configuration config;
      try
      {
        config = (Configuration)serializer.Deserialize(reader);
      }
      finally
      {
        reader.Close();
      }
      return config;
    }

    public static void Serialize(string file, Configuration c)
    {
      // Using c.GetType() serializes a subclass as its runtime type; a null c throws here.
      XmlSerializer serializer = new XmlSerializer(c.GetType());
      // File.CreateText creates the file or overwrites an existing one from the start.
      StreamWriter writer = File.CreateText(file);
      serializer.Serialize(writer, c);
      writer.Flush();
      writer.Close();
    }
  }
}
