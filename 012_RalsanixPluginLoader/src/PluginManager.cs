using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ralsanix.PluginLoader
{
    /// <summary>
    /// Loads the assemblies of the features folder, creates each IPlugin through its parameterless
    /// constructor and registers it with the host, then creates the IGroupHeader classes of the
    /// assemblies whose plug-ins registered. Each failure is logged to the host and counted.
    /// </summary>
    public class PluginManager
    {
        public List<IPlugin> Plugins { get; } = new List<IPlugin>();

        public List<IGroupHeader> GroupHeaders { get; } = new List<IGroupHeader>();

        public int LoadErrors { get; private set; }

        public void LoadPlugins(string folder, IPluginHost pluginHost)
        {
            // Cleared first, so a second call replaces the earlier results instead of adding to
            // them.
            Plugins.Clear();
            GroupHeaders.Clear();
            LoadErrors = 0;
            // A missing folder leaves no plug-ins and zero errors.
            if (!Directory.Exists(folder))
            {
                return;
            }
            // Sorting fixes the load and registration order regardless of the order the file
            // system lists files in.
            foreach (string file in Directory.GetFiles(folder, "*.dll").OrderBy(f => f))
            {
                Type[] types;
                // Only concrete classes are kept, since those are the only ones Activator can
                // create. A file that is not an assembly throws here (BadImageFormatException) and
                // counts as one error.
                try
                {
                    // Shared parts (PluginLoader, Common, Device, Interfaces) resolve to the host's copies.
                    types = Assembly.LoadFrom(file).GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract).ToArray();
                }
                catch (Exception ex)
                {
                    Fail(pluginHost, Path.GetFileName(file), ex);
                    continue;
                }
                // The count before this assembly tells whether any of its plug-ins registered.
                int registered = Plugins.Count;
                foreach (Type type in types.Where(t => typeof(IPlugin).IsAssignableFrom(t)))
                {
                    try
                    {
                        IPlugin plugin = (IPlugin)Activator.CreateInstance(type);
                        // Register runs before Add, so a plug-in whose Register throws is not
                        // listed, although Register may already have reached the host.
                        plugin.Register(pluginHost);
                        Plugins.Add(plugin);
                    }
                    catch (Exception ex)
                    {
                        Fail(pluginHost, type.FullName, ex);
                    }
                }
                // An assembly whose plug-ins all failed, or that has none, contributes no group
                // headers.
                if (Plugins.Count == registered)
                {
                    continue;
                }
                foreach (Type type in types.Where(t => typeof(IGroupHeader).IsAssignableFrom(t)))
                {
                    try
                    {
                        GroupHeaders.Add((IGroupHeader)Activator.CreateInstance(type));
                    }
                    catch (Exception ex)
                    {
                        Fail(pluginHost, type.FullName, ex);
                    }
                }
            }
        }

        private void Fail(IPluginHost pluginHost, string name, Exception ex)
        {
            LoadErrors++;
            // Activator.CreateInstance wraps a constructor's exception in
            // TargetInvocationException; the inner one is logged instead, e.g. FailingPlugin's
            // FormatException.
            Exception error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
            pluginHost.Log(EnumLogLevel.Error, name + ": " + error.Message, error, true);
        }
    }
}
