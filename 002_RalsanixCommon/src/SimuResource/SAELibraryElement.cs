/*
 * Maps one flat JSON record that holds both parameter-group and SPN fields. JsonProperty supplies
 * the spaced key names, so a "PG Label" key fills PGLabel.
 */
using Newtonsoft.Json;

namespace Ralsanix.Common.SimuResource
{
    public class SAELibraryElement
    {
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

        /// <summary>
        /// Kept as text like every other field, since this class parses and checks none of them.
        /// </summary>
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
    }
}
