/*
 * Passes a list of Profinet variables to the shared SimuTools mapping encoder by viewing each one
 * as a MappingVariable.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ralsanix.Common.SimuResource.Profinet
{
    static class ProfinetConfigStructure
    {
        public static byte[] MapVariables(List<ProfinetVar> profinetVars)
        {
            return SimuTools.MapVariables(profinetVars.Cast<MappingVariable>().ToList());
        }
    }
}
