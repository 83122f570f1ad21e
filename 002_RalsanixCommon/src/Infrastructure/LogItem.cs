/*
 * Two plain data classes: ErrorLogItem pairs an Id with three description strings, and MsgLogItem
 * pairs an Id with five dictionaries of string descriptions keyed by string. Neither holds
 * behavior or validation.
 */
using System.Collections.Generic;

namespace Ralsanix.Common.Infrastructure {
  public class ErrorLogItem {
    public string Id { get; set; }
    public string EocuDescription { get; set; }
    public string OcuDescription { get; set; }
    public string McuDescription { get; set; }
  }

  public class MsgLogItem {
    public string Id { get; set; }
    public Dictionary<string, string> XbMcuDescription { get; set; }
    public Dictionary<string, string> XbMcuEipDescription { get; set; }
    public Dictionary<string, string> CbMcuJ1939Description { get; set; }
    public Dictionary<string, string> CbMcuCanopenDescription { get; set; }
    public Dictionary<string, string> MobileOcuDescription { get; set; }
  }
}
