using System.Collections.Generic;

namespace Ralsanix.PluginLoader
{
    /// <summary>
    /// A plug-in found in the features folder; PluginManager creates it and calls Register.
    /// </summary>
    public interface IPlugin
    {
        IPluginHost PluginHost { get; set; }

        string Name { get; set; }

        List<IButtonFeature> ButtonFeatureList { get; }

        List<ITabItemFeature> TabItemFeatureList { get; }

        void Register(IPluginHost pluginHost);
    }
}
