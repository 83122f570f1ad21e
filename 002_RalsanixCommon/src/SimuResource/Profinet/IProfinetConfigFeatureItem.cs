/*
 * Declares the contract for an item inside a Profinet configuration feature.
 */
namespace Ralsanix.Common.SimuResource.Profinet
{
    public interface IProfinetConfigFeatureItem
    {
        bool IsSelected { get; set; }
        bool IsExpanded { get; set; }
        string Name { get; set; }

        /// <summary>
        /// Reference from the item back to its owning feature.
        /// </summary>
        ProfinetConfigFeature Parent { get; set; }

        object Clone();
        byte[] GetRecordStructure();
    }
}
