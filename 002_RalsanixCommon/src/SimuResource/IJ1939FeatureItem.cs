/*
 * Common contract for the child items that a J1939Feature lists in its FeatureItems.
 */
namespace Ralsanix.Common.SimuResource
{
    public interface IJ1939FeatureItem
    {
        bool IsSelected { get; set; }
        bool IsExpanded { get; set; }
        string Name { get; set; }
        J1939Feature Parent { get; set; }

        object Clone();
    }
}
