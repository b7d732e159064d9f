/*
 * Declares two callback signatures, each receiving the Sensor being added or removed.
 */
using Gtk;
using System.Web;

namespace ad2usbgui {
    public delegate void ProcessAddSensorDelegate(Sensor s);
    public delegate void ProcessRemoveSensorDelegate(Sensor s);
}
