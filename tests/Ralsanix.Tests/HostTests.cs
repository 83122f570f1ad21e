using System;
using System.Collections.Generic;
using System.IO;
using Ralsanix.Device;
using Ralsanix.PluginLoader;
using Xunit;

namespace Ralsanix.Tests
{
    public class HostTests
    {
        [Fact]
        public void PluginManager_RegistersPluginsOfFolder_AndRefusesBadOnes()
        {
            // A fresh folder per run, so files left from earlier runs cannot change the counts.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // This assembly holds one working and one failing plug-in class.
            File.Copy(typeof(HostTests).Assembly.Location, Path.Combine(folder, "Ralsanix.Plugins.Test.dll"));
            // A text file with a .dll name makes LoadFrom throw, giving the first of the two
            // expected errors.
            File.WriteAllText(Path.Combine(folder, "Broken.dll"), "not an assembly");
            TestHost host = new TestHost();
            PluginManager manager = new PluginManager();

            manager.LoadPlugins(folder, host);

            TestPlugin plugin = Assert.IsType<TestPlugin>(Assert.Single(manager.Plugins));
            Assert.Same(host, plugin.PluginHost);
            Assert.Equal(2, manager.LoadErrors);
            // Order follows the sorted file names: "Broken.dll" sorts before
            // "Ralsanix.Plugins.Test.dll".
            Assert.Collection(host.Errors, e => Assert.StartsWith("Broken.dll: ", e), e => Assert.StartsWith(typeof(FailingPlugin).FullName + ": ", e));
        }
    }

    public class TestPlugin : IPlugin
    {
        public IPluginHost PluginHost { get; set; }
        public string Name { get; set; }
        public List<IButtonFeature> ButtonFeatureList { get; }
        public List<ITabItemFeature> TabItemFeatureList { get; } = new List<ITabItemFeature>();

        public void Register(IPluginHost pluginHost)
        {
            PluginHost = pluginHost;
        }
    }

    /// <summary>
    /// Throws like a plug-in whose setting is missing.
    /// </summary>
    public class FailingPlugin : TestPlugin
    {
        /// <summary>
        /// Reaches PluginManager wrapped in TargetInvocationException. The test expects the type's
        /// full name in the message, not the wrapper.
        /// </summary>
        public FailingPlugin()
        {
            throw new FormatException();
        }
    }

    internal class TestHost : IPluginHost
    {
        public List<string> Errors { get; } = new List<string>();

        public void AddFeature(ITabItemFeature feature)
        {
        }

        public void AttachSelectedDeviceChangedObserver(SelectedDeviceChangedNotificationHandler handler)
        {
        }

        public RalsanixDevice GiveSelectedDevice()
        {
            return null;
        }

        public void Log(EnumLogLevel level, string data, Exception ex, bool displayRequired)
        {
            // Only errors that carry an exception are collected; PluginManager's Fail always
            // passes one.
            if (level == EnumLogLevel.Error && ex != null)
            {
                Errors.Add(data);
            }
        }
    }
}
