/*
 * Passes a list of EtherNet/IP variables to the shared SimuTools mapping encoder by viewing each
 * one as a MappingVariable.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ralsanix.Common.SimuResource.EthernetIP
{
    static class EthernetIPConfigStructure
    {
        public static byte[] MapVariables(List<EthernetIPVar> ethernetIPVars)
        {
            return SimuTools.MapVariables(ethernetIPVars.Cast<MappingVariable>().ToList());
        }
    }
}
