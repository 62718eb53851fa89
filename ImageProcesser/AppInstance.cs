/*
 * Loads plugins from a Plugins folder beside the executable and keeps one shared ImageProcessApp
 * that every plugin is loaded against. Initialize must run first, since until then GetApplication
 * and GetPlugins return null; UnInitialize then calls Unload on each plugin in load order.
 */
using System;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Common;

namespace ImageProcesser
{
    static class AppInstance
    {
        //IProcessor实例
        private static ImageProcessApp app;
        //插件列表
        private static List<IProcessorPlugin> plugins;
        //插件程序集列表
        public static List<Assembly> PluginAsms;

        public static void Initialize()
        {
            plugins = new List<IProcessorPlugin>();
            PluginAsms = new List<Assembly>();
            app = new ImageProcessApp();
            // The Plugins folder must exist, because this call is outside the try block below and
            // throws otherwise.
            foreach(string f in Directory.GetFiles(Path.Combine(Directory.GetParent(System.Windows.Forms.Application.ExecutablePath).FullName, "Plugins")))
            {
                if (f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    // Any exception while loading an assembly, listing its types, or building or
                    // loading a plugin is swallowed, so the rest of that file is skipped, while
                    // plugins already added from it stay.
                    try
                    {
                        Assembly asm = Assembly.LoadFile(f);
                        foreach (Type t in asm.GetTypes())
                        {
                            // Matches the interface by full name string, so a type qualifies even
                            // if its IProcessorPlugin comes from a different assembly load.
                            // Abstract types and interfaces cannot be made, so they are passed over.
                            if (!t.IsAbstract && t.FindInterfaces((t1, obj) =>
                            t1.FullName == obj.ToString(),
                            "Common.IProcessorPlugin").Count()!=0)
                            {
                                // Requires a public parameterless constructor; without one
                                // GetConstructor returns null and the call throws into the catch.
                                IProcessorPlugin plugin =
                                (IProcessorPlugin)t.GetConstructor(Type.EmptyTypes).Invoke(null);
                                plugin.Load(app);
                                plugins.Add(plugin);
                                // One entry is added per plugin, so an assembly with two plugin
                                // types appears twice and indexes line up with plugins.
                                PluginAsms.Add(asm);
                            }
                        }
                    }catch(Exception)
                    {

                    }
                }
            }
        }

        public static void UnInitialize()
        {
            foreach (IProcessorPlugin f in plugins)
                f.Unload();
        }

        public static ImageProcessApp GetApplication()
        {
            return app;
        }

        public static List<IProcessorPlugin> GetPlugins()
        {
            return plugins;
        }
    }
}
