using System;
using System.Linq;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Xunit;

namespace Ralsanix.Tests
{
    /// <summary>
    /// Enum names the code looks up at run time (ConfigParamList keys, saved config and variable
    /// files, the CommonResources texts GetDataType/GetControlType read, log lines). With aliases
    /// the runtime may name a value by any of its spellings, so every value with several names
    /// must come back as the canonical one listed here.
    /// </summary>
    public class EnumNameTests
    {
        [Theory]
        [InlineData(typeof(ConfigDeviceType), "NONE OCU MCU XBMCU_PROFINET CBMCU_CANOPEN CBMCU_J1939 XBMCU_ETHERNET_IP Industrial Rugged")]
        [InlineData(typeof(ConfigDataType), "BIT UNSIGNED_NUMERIC SIGNED_NUMERIC NUMERIC ALPHA_NUMERIC HEX")]
        [InlineData(typeof(ConfigControlType), "TEXTBOX COMBOBOX TOGGLE CHECKBOX RICHTEXTBOX TEXTBOX_BUTTON")]
        [InlineData(typeof(VarDataType), "BOOL SINT USINT BYTE INT UINT WORD DINT UDINT DWORD TIME REAL LREAL STRING FB UNKNOWN ANY")]
        [InlineData(typeof(VarClass), "SVAR_IN SVAR_OUT UVAR FUNCTION")]
        [InlineData(typeof(EnumLogLevel), "Debug Info Warn Error")]
        public void AliasedValueIsNamedByItsCanonicalSpelling(Type enumType, string canonical)
        {
            string[] names = canonical.Split(' ');
            foreach (object value in Enum.GetValues(enumType).Cast<object>().Distinct())
            {
                if (Enum.GetNames(enumType).Count(n => Enum.Parse(enumType, n).Equals(value)) > 1)
                    Assert.Contains(Enum.GetName(enumType, value), names);
            }
            Assert.All(names, n => Assert.Equal(n, Enum.Parse(enumType, n).ToString()));
        }

        [Theory]
        [InlineData(typeof(ConfigDataType))]
        [InlineData(typeof(ConfigControlType))]
        public void SavedTypeTextReadsBackAsTheSameValue(Type enumType)
        {
            // A saved file holds GetString(value.ToString()); ConfigGeneralMethods.GetDataType and
            // GetControlType map it back to the first name, in GetNames order, with that text. Keys
            // that differ from another only in case are dropped when resources are compiled, so
            // some names (and the values Checkbox, Numeric) have no text.
            var texts = new System.Resources.ResourceManager("Ralsanix.Common.Resources.CommonResources", enumType.Assembly);
            foreach (object value in Enum.GetValues(enumType).Cast<object>().Distinct())
            {
                string text = texts.GetString(value.ToString());
                if (text != null)
                    Assert.Equal(value, Enum.Parse(enumType, Enum.GetNames(enumType).First(n => text.Equals(texts.GetString(n)))));
            }
        }
    }
}
