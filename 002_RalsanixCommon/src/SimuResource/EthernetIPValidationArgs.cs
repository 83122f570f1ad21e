/*
 * Carries two flags: whether the packet is transmitted and whether CRC calculation is enabled.
 */
namespace Ralsanix.Common.SimuResource
{
    public class EthernetIPValidationArgs
    {
        public bool IsTransmitPacket { get; set; }
        public bool IsCrcCalculationEnabled { get; set; }
    }
}
