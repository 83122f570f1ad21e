/*
 * Holds the types used with the SAE J1939 parameter-group library: one flat row per signal as read
 * from JSON, a cache of library transmit and receive groups with a version and modification time,
 * and a helper that passes a PGN's SPN list to the shared variable mapper.
 */
using System.Collections.Generic;
using System.Linq;
using Ralsanix.Interfaces;
using Newtonsoft.Json;

namespace Ralsanix.Common.SimuResource.J1939
{
    public class SAELibraryElement
    {
        /// <summary>
        /// IsStandard has no JSON name mapping and defaults to true for every row read.
        /// </summary>
        public bool IsStandard { get; set; } = true;

        /// <summary>
        /// JSON keys containing spaces map onto these properties, and every value, numeric ones
        /// included, stays a string.
        /// </summary>
        [JsonProperty("PGN")]
        public string PGN { get; set; }

        [JsonProperty("PG Label")]
        public string PGLabel { get; set; }

        [JsonProperty("PG Acronym")]
        public string PGAcronym { get; set; }

        [JsonProperty("PG Data Length")]
        public string PGDataLength { get; set; }

        [JsonProperty("Transmission Rate")]
        public string TransmissionRate { get; set; }

        [JsonProperty("Default Priority")]
        public string DefaultPriority { get; set; }

        [JsonProperty("SP Start Bit")]
        public string SPStartBit { get; set; }

        [JsonProperty("SPN")]
        public string SPN { get; set; }

        [JsonProperty("SP Label")]
        public string SPLabel { get; set; }

        [JsonProperty("SP Description")]
        public string SPDescription { get; set; }

        [JsonProperty("SP Length")]
        public string SPLength { get; set; }

        [JsonProperty("Offset")]
        public string Offset { get; set; }

        [JsonProperty("Data Range")]
        public string DataRange { get; set; }

        [JsonProperty("Version")]
        public string Version { get; set; }
    }

    public class PGNLibraryCache
    {
        public string Version = string.Empty;
        public List<IPGN> LibraryTransmitPGNs { get; set; } = new List<IPGN>();
        public List<IPGN> LibraryReceivePGNs { get; set; } = new List<IPGN>();
        public System.DateTime LibraryLastModifiedTime;
    }

    internal static class J1939Structure
    {
        public static byte[] MapVariables(List<SPN> SPNs)
        {
            // Casts each SPN to MappingVariable in a new list, so the mapper works on the caller's
            // SPN objects themselves.
            return SimuTools.MapVariables(SPNs.Cast<MappingVariable>().ToList());
        }
    }
}
