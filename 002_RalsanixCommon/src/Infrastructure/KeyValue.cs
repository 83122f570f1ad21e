/*
 * Plain data pair: an integer value under a string key.
 */
using Newtonsoft.Json;
namespace Ralsanix.Common.Infrastructure {
  public class KeyValue {

    public int value { get; set; }
    public string key { get; set; }
  }
}
