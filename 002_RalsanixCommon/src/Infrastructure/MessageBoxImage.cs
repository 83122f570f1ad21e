/*
 * Message-box icon kinds; 0 is Warning, and Stop and Exclamation alias Error and Warning.
 */
namespace Ralsanix.Common.Infrastructure
{
	public enum MessageBoxImage
	{
		Warning = 0,
		Question = 1,
		Information = 2,
		Error = 3,
		None = 4,
		Success = 5,
		Stop = Error,
		Exclamation = Warning
	}
}
