using System;
using System.IO;

namespace ad2usbgui
{
	public enum PlatformType
	{
		Windows, Linux, Mac
	}

	public static class PlatformSupport
	{
		/// <summary>
		/// Mono reports the Mac as Unix, so the Mac is told apart by its system folders.
		/// </summary>
		public static PlatformType Platform
		{
			get
			{
				PlatformID id = Environment.OSVersion.Platform;
				if (id == PlatformID.MacOSX || (id == PlatformID.Unix && Directory.Exists("/System/Library/CoreServices")))
				{
					return PlatformType.Mac;
				}
				return (id == PlatformID.Unix) ? PlatformType.Linux : PlatformType.Windows;
			}
		}
	}
}
