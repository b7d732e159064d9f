/*
 * Loads an assembly from the given file path and scans its types in order, instantiating the first
 * one that implements either module interface, or returning null when none does.
 */
using System;
using System.Reflection;
using ad2usbgui.@dynamic.api;

namespace ad2usbgui.api
{
    public static class ModuleManager
    {
        public static ad2usbModule getInstance(String fileName)
        {
            Assembly o = System.Reflection.Assembly.LoadFile(fileName);

            Type[] types = o.GetTypes();
            foreach (Type type in types)
            {
                // Interfaces are looked up by name string rather than by type, and the first
                // matching type wins.
                if (type.GetInterface("ad2usbModule_V1a") != null)
                {
                    return System.Activator.CreateInstance(type) as ad2usbModule_V1a;
                }
                else if (type.GetInterface("ad2usbModule") != null)
                {
                    return System.Activator.CreateInstance(type) as ad2usbModule;
                }
            }
            // Reached when no type matched.
            return null;
        }
    }
}
