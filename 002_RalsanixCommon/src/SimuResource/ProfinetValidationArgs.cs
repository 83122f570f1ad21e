/*
 * Carries two flags, transmit packet and CRC calculation enabled, in the same shape as
 * EthernetIPValidationArgs.
 */
namespace Ralsanix.Common.SimuResource
{
    public class ProfinetValidationArgs
    {
        public bool IsTransmitPacket { get; set; }
        public bool IsCrcCalculationEnabled { get; set; }
    }
}
