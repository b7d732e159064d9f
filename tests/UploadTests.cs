/*
 * Runs a firmware upload against the device process. Cancelling the file chooser leaves the state
 * machine in RunMode. Accepting a small hex file must send the load command, every record, then
 * the saved configuration and a V line.
 */
using System;
using System.IO;
using Gtk;
using NUnit.Framework;

namespace ad2usbgui.tests
{
	[TestFixture]
	public class UploadTests
	{
		[Test]
		public void FirmwareUploadFromBootToConfigRestore()
		{
			string hex = Path.GetTempFileName();
			File.WriteAllText(hex, ":100000000C9434000C9451000C9451000C94510049\n:10001000E1F70E9434000C9451000C94510000001B\n:00000001FF\n");
			using (Device device = new Device())
			using (Rig rig = new Rig())
			{
				rig.Link(device);
				rig.Run(SystemState.RunMode);
				// The !CONFIG> prefix is replaced by C when the configuration is sent back, giving
				// CADDRESS=20&MASK=ffffffff.
				rig.qf.m_ad2usbConfigString = "!CONFIG>ADDRESS=20&MASK=ffffffff";
				Rig.Answer<FileChooserDialog>(ResponseType.Cancel);
				rig.Call("OnFirmwareUploadActionActivated", null, EventArgs.Empty);
				Assert.AreEqual(SystemState.RunMode, rig.qf.m_System_State);
				Rig.Answer<FileChooserDialog>(ResponseType.Accept, d => d.SetFilename(hex));
				rig.Call("OnFirmwareUploadActionActivated", null, EventArgs.Empty);
				device.WaitFor(">> !load", 20);
				device.WaitFor("<< :00000001FF", 20);
				device.WaitFor("<< CADDRESS=20&MASK=ffffffff", 20);
				device.WaitFor("<< V", 20);
				StringAssert.Contains("<< :10001000E1F70E9434000C9451000C94510000001B", device.Output);
				// Length - 2 == 1 means three parts, so "<< =" must occur exactly twice.
				Assert.AreEqual(1, device.Output.Split(new string[] { "<< =" }, StringSplitOptions.None).Length - 2);
			}
		}
	}
}
