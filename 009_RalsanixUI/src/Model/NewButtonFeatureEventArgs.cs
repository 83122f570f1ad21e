using System;

namespace Ralsanix.UI.Model
{
    /// <summary>
    ///     Event Args for adding button to tabItem controls currently being shown on app manager
    /// </summary>
    public class NewButtonFeatureEventArgs : EventArgs
    {
        /// <summary>
        ///     Name of button of feature
        /// </summary>
        public string FeatureName { get; }

        /// <summary>
        ///     Name of button group belonging to feature
        /// </summary>
        public string TabName { get; }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="featureName">Name of button of feature</param>
        /// <param name="tabName">Name of button group belonging to feature</param>
        public NewButtonFeatureEventArgs(string featureName, string tabName)
        {
            // Both values are kept as given, with no null or empty check. They cannot change after
            // construction because the properties have no setters.
            FeatureName = featureName;
            TabName = tabName;
        }
    }
}
