/*
 * Name and saved expanded state of a program tree group.
 */
namespace Ralsanix.Common.SimuResource
{
    public class ProgramGroup
    {
        public string  Name { get; set; }
        public bool Expanded { get; set; }
    }
}
