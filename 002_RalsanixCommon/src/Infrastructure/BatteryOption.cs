/*
 * Plain data holder: a battery type name with two integer settings.
 */
namespace Ralsanix.Common.Infrastructure {
  public class BatteryOption {
    public string BatteryType { get; set; }
    public int EndPoint { get; set; }
    public int Step { get; set; }
  }
}
