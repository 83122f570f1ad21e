using System;
using System.Reflection;
using System.Resources;
using System.Xml;
using Ralsanix.Common.Infrastructure;
using Xunit;

namespace Ralsanix.Tests
{
    /// <summary>
    /// Device Setup (005). GeneralMethods, which holds the version, part-number and hex checks of
    /// 005 and 007, does not load here (its FindChild/FindVisualChildren constraints need WindowsBase).
    /// </summary>
    public class SetupOtaTests
    {
        [Fact]
        public void ProductModelTypesAreDeviceTypeNames()
        {
            Assembly common = typeof(ConfigDeviceType).Assembly;
            ResourceManager resources = new ResourceManager("Ralsanix.Common.Resources.CommonResources", common);
            XmlDocument catalogue = new XmlDocument();
            catalogue.Load(common.GetManifestResourceStream("Ralsanix.Common.Resources.ProductModel.xml"));
            XmlNodeList models = catalogue.SelectNodes("/*/" + resources.GetString("SUBNODE_PRODUCT") + "/*");

            Assert.NotEmpty(models);
            // DeviceSetupView parses each model type this way when a product is chosen.
            foreach (XmlNode model in models)
            {
                Enum.Parse(typeof(ConfigDeviceType), model.Attributes[resources.GetString("SUBNODE_PM_TYPE")].InnerText.Trim());
            }
        }
    }
}
