/*
 * Groups the per-protocol feature lists kept in the project file; SaveSimuTool writes the whole
 * object back when J1939 or PROFINET is the active tool.
 */
using Ralsanix.Common.SimuResource.CANOpen;
using Ralsanix.Common.SimuResource.EthernetIP;
using Ralsanix.Common.SimuResource.J1939;
using Ralsanix.Common.SimuResource.Profinet;
using System.Collections.Generic;

namespace Ralsanix.Common.SimuResource
{
    public class FieldBus
    {
        public List<J1939Feature> J1939Features;
        public List<CANOpenFeature> CANOpenFeatures;
        public List<ProfinetConfigFeature> ProfinetConfigFeatures;
        public List<EthernetIPConfigFeature> EthernetIPConfigFeatures;
    }
}
