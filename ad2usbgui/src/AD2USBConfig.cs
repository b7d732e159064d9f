/*
 * Reads a custom section of the application config through System.Configuration: a keyed
 * collection of sensors and a keyed collection of named templates, each template holding its own
 * keyed collection of icons. Each collection creates its elements in CreateNewElement and keys
 * them through GetElementKey, so sensors are keyed by Id, templates by Name and icons by Position.
 * Every property is a read-only getter over the base indexer, and an attribute left out of the
 * file reads as its declared default.
 */
using System;
using System.Configuration;

namespace ad2usbgui
{
	/// <summary>
	/// The AD2USBConfig section of the exe's config: the configured sensors and the templates that
	/// draw their status icons.
	/// </summary>
	public class AD2USBConfig : ConfigurationSection
	{
		[ConfigurationProperty("Sensors")]
		[ConfigurationCollection(typeof(SensorElement))]
		public SensorCollection Sensors
		{
			// The string passed to the base indexer must match the ConfigurationProperty name
			// above it, or the lookup fails.
			get { return (SensorCollection)this["Sensors"]; }
		}

		[ConfigurationProperty("Templates")]
		[ConfigurationCollection(typeof(TemplateElement))]
		public TemplateCollection Templates
		{
			get { return (TemplateCollection)this["Templates"]; }
		}
	}

	public class SensorElement : ConfigurationElement
	{
		/// <summary>
		/// Required and the key, so a sensor element without an Id fails when the section is
		/// loaded.
		/// </summary>
		[ConfigurationProperty("Id", IsRequired = true, IsKey = true)]
		public string Id { get { return (string)this["Id"]; } }

		/// <summary>
		/// The optional string attributes default to an empty string, never null, so callers can
		/// test for length without a null check.
		/// </summary>
		[ConfigurationProperty("Name", DefaultValue = "")]
		public string Name { get { return (string)this["Name"]; } }

		[ConfigurationProperty("Type", DefaultValue = "")]
		public string Type { get { return (string)this["Type"]; } }

		[ConfigurationProperty("Layout", DefaultValue = "")]
		public string Layout { get { return (string)this["Layout"]; } }

		[ConfigurationProperty("Coords", DefaultValue = "")]
		public string Coords { get { return (string)this["Coords"]; } }

		[ConfigurationProperty("Template", DefaultValue = "")]
		public string Template { get { return (string)this["Template"]; } }
	}

	public class SensorCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new SensorElement();
		}

		/// <summary>
		/// The collection indexes sensors by this Id.
		/// </summary>
		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((SensorElement)element).Id;
		}
	}

	public class TemplateElement : ConfigurationElement
	{
		[ConfigurationProperty("Name", IsRequired = true, IsKey = true)]
		public string Name { get { return (string)this["Name"]; } }

		[ConfigurationProperty("Image", DefaultValue = "")]
		public string Image { get { return (string)this["Image"]; } }

		[ConfigurationProperty("Icons")]
		[ConfigurationCollection(typeof(IconElement))]
		public IconCollection Icons
		{
			get { return (IconCollection)this["Icons"]; }
		}
	}

	public class TemplateCollection : ConfigurationElementCollection
	{
		/// <summary>
		/// Null when no template has this name.
		/// </summary>
		public new TemplateElement this[string name]
		{
			// BaseGet looks the name up by the key GetElementKey returns, which is the template's
			// Name. The new indexer hides the base element's indexer by property name inside this
			// class.
			get { return (TemplateElement)BaseGet(name); }
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new TemplateElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((TemplateElement)element).Name;
		}
	}

	/// <summary>
	/// One status icon: On is drawn at slot Position while any bit of Mask or of the 1-based Bits
	/// list is set in the item's data, Off otherwise.
	/// </summary>
	public class IconElement : ConfigurationElement
	{
		/// <summary>
		/// A short holds 16 bits, so a mask value above 32767 or below -32768 can't be read from
		/// the config.
		/// </summary>
		[ConfigurationProperty("Mask", DefaultValue = (short)0)]
		public short Mask { get { return (short)this["Mask"]; } }

		/// <summary>
		/// Kept as the raw string; the element itself doesn't parse or check it.
		/// </summary>
		[ConfigurationProperty("Bits", DefaultValue = "")]
		public string Bits { get { return (string)this["Bits"]; } }

		[ConfigurationProperty("On", DefaultValue = "")]
		public string On { get { return (string)this["On"]; } }

		[ConfigurationProperty("Off", DefaultValue = "")]
		public string Off { get { return (string)this["Off"]; } }

		/// <summary>
		/// Defaults to 1 and is also the icon's key, so two icons that both leave Position out
		/// share the key 1.
		/// </summary>
		[ConfigurationProperty("Position", DefaultValue = 1)]
		public int Position { get { return (int)this["Position"]; } }
	}

	public class IconCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new IconElement();
		}

		/// <summary>
		/// The key is the int Position, so icons within one template must each use a different
		/// slot.
		/// </summary>
		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((IconElement)element).Position;
		}
	}
}
