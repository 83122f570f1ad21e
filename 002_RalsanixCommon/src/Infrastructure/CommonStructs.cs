using System;

namespace Ralsanix.Common.Infrastructure
{
    /// <summary>
    /// Code and text of a country, edition or range in the frequency channel table.
    /// </summary>
    public class ChannelCommonStruct
    {
        public ushort Code { get; set; }
        public string Value { get; set; }
    }

    public class FrequencyChannel
    {
        public string StartBand { get; set; }
        public string StopBand { get; set; }
        public string ChannelSp { get; set; }
        public string Power { get; set; }
        public string DutyCycle { get; set; }
        public string Other { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// Country, edition and range chosen for a config set.
    /// </summary>
    public class ChannelF1
    {
        public string Country { get; set; }
        public string Edition { get; set; }
        public string Range { get; set; }
    }

    public class SystemVariableMap
    {
        public string Description { get; set; }
        public ushort Id { get; set; }

        /// <summary>
        /// A combo box whose SelectedItem is bound to a field's string value stores this text.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }
    }

    public class LcdDataTypeMap
    {
        public string Description { get; set; }
        public ushort Id { get; set; }

        /// <summary>
        /// A combo box whose SelectedItem is bound to a field's string value stores this text.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }
    }

    public class ProductStruct
    {
        public ushort Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Type is a ConfigDeviceType name, or ALL for every device type.
    /// </summary>
    public class ModelStruct
    {
        public ushort Code { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Preface { get; set; }
    }

    /// <summary>
    /// A BLE service of the device and the characteristic used on it.
    /// </summary>
    public class ServiceCharGuid
    {
        public string Name { get; set; }
        public Guid ServiceGuid { get; set; }
        public Guid CharGuid { get; set; }
    }

    public class ServiceChars
    {
    }
}
