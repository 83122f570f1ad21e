/*
 * Abstract container for PDOs; all of its behaviour comes from DataObjects.
 */
namespace Ralsanix.Common.SimuResource.CANOpen
{
    public abstract class PDOs : DataObjects
    {
    }
}
