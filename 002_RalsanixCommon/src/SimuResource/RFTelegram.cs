/*
 * Root of the RF telegram section in the project file: one list of mapping features.
 */
using System.Collections.Generic;

namespace Ralsanix.Common.SimuResource
{
    public class RFTelegram
    {
        public List<RFTeleMappingFeature> RFTeleMappingFeatures;
    }
}
