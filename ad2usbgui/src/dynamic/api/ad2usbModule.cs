/*
 * Contract for loadable modules: descriptive strings and an init call, with a derived interface
 * adding a GTK configuration widget.
 */
using System;
using Gtk;

namespace ad2usbgui.@dynamic.api
{
    public interface ad2usbModule
    {
        String getName();
        String getVersion();
        String getDescription();

        int init(System.Object mywindow);
    }
    
    public interface ad2usbModule_V1a : ad2usbModule
    {
        Widget getConfigWidget();
    }
}
