/*
 * Contract for a CANopen editor page to report, validate and save edits.
 */
namespace Ralsanix.Common.SimuResource.CANOpen
{
	public interface ICANOpenPage
	{
		bool HasUnsavedChanges();
		bool SaveData();
		bool ValidateData(out string message);
	}
}
