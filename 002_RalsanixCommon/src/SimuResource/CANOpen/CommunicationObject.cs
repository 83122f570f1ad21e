/*
 * Base class for CANopen communication objects. It exposes a read-only DisplayName that mirrors
 * Name for the UI and requires subclasses to produce their object-dictionary entries, keyed by
 * 16-bit index.
 */
using System.Collections.Generic;

namespace Ralsanix.Common.SimuResource.CANOpen
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    public abstract class CommunicationObject : CANOpenFeatureItem
    {
        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                return this.Name;
            }
        }

        public abstract Dictionary<ushort, ODEntry> GetODEntries();
    }
}
