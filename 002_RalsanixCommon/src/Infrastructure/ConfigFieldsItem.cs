using System;
using System.Collections.Generic;
using Ralsanix.Common.Infrastructure;

namespace Ralsanix.Common.Infrastructure {
  /// <summary>
  /// Clone is shallow: nested configurations, options and iterative values stay shared with the
  /// source item.
  /// </summary>
  public class ConfigFieldsItem : BaseEnumEntity, ICloneable {
    private string mValue = string.Empty;
    public uint Id { get; set; }
    public bool Iteration { get; set; }
    /// <summary>
    ///   Gets or sets the Key to match the config field on the other device.
    /// </summary>
    /// <value></value>
    public string PairKey { get; set; }
    public ConfigDeviceType DeviceType { get; set; }
    public string DisplayName { get; set; }
    public string DisplayGroup { get; set; }
    public string MasterType { get; set; }
    public string SubType { get; set; }
    public ConfigDataType DataType { get; set; }
    public ConfigControlType ControlType { get; set; }
    public uint CheckState { get; set; }
    public uint MaxSelection { get; set; }
    public string Measurement { get; set; }
    public string Name { get; set; }
    public uint Length { get; set; }
    public uint DisplayLength { get; set; }
    public Dictionary<String, String> Options { get; set; }
    /// <summary>
    ///   Part of the Validation Framework. MinValue is the lowest value allowed. For
    ///   STRING datatypes, this value represents MINLENGTH.
    /// </summary>
    public long MinValue { get; set; }
    /// <summary>
    ///   Part of the Validation Framework. MaxValue is the highest value allowed.
    ///   The max value of an integer datatype is <see cref="Int32.MaxValue" />.
    /// </summary>
    public long MaxValue { get; set; }
    /// <summary>
    ///   Part of the Validation Framework. MinLength is the smallest number of
    ///   STRING characters. This value is only used for STRING datatypes.
    /// </summary>
    public long MinLength { get; set; }

    /// <summary>
    ///   Part of the Validation Framework. MaxLength is the highest number of
    ///   STRING characters. The value is only used for STRING datatype.
    /// </summary>
    public long MaxLength { get; set; }
    public string Value {
      get { return mValue; }
      set {
        // Null is ignored, so Value can never become null and keeps its previous text.
        if (value == null || value.Equals(mValue)) {
          return;
        } else {
          mValue = value;
          NotifyPropertyChange("Value");
        }
      }
    }

    private Dictionary<uint, string> mIterativeValue;
    public Dictionary<uint, string> IterativeValue {
      get { return mIterativeValue; }
      set {
        // A reference check only: changing the contents of the same dictionary raises no
        // notification.
        if (value == mIterativeValue) {
          return;
        } else {
          mIterativeValue = value;
          NotifyPropertyChange("IterativeValue");
        }
      }
    }

    private List<ConfigFieldsItem> mSubConfig;
    public List<ConfigFieldsItem> SubConfig {
      get { return mSubConfig; }
      set {
        if (value == mSubConfig) {
          return;
        } else {
          mSubConfig = value;
          NotifyPropertyChange("SubConfig");
        }
      }
    }
    /// <summary>
    /// A nested map of lists of child items, keyed by two unsigned integers.
    /// </summary>
    private Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> mChildConfig;
    public Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> ChildConfig {
      get { return mChildConfig; }
      set {
        if (value == mChildConfig) {
          return;
        } else {
          mChildConfig = value;
          NotifyPropertyChange("ChildConfig");
        }
      }
    }
    private Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> mExtConfig;
    public Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> ExtConfig {
      get { return mExtConfig; }
      set {
        if (value == mExtConfig) {
          return;
        } else {
          mExtConfig = value;
          NotifyPropertyChange("ExtConfig");
        }
      }
    }
    private Dictionary<uint, List<ConfigFieldsItem>> mGroupConfig;
    public Dictionary<uint, List<ConfigFieldsItem>> GroupConfig {
      get { return mGroupConfig; }
      set {
        if (value == mGroupConfig) {
          return;
        } else {
          mGroupConfig = value;
          NotifyPropertyChange("GroupConfig");
        }
      }
    }

    public object Clone() {
      // Description is copied through its setter, which ignores null, so the copy always starts
      // from an empty string.
      var item = new ConfigFieldsItem {
        CheckState = this.CheckState,
        ChildConfig = this.ChildConfig,
        ExtConfig = this.ExtConfig,
        ControlType = this.ControlType,
        DataType = this.DataType,
        Description = this.Description,
        DeviceType = this.DeviceType,
        DisplayGroup = this.DisplayGroup,
        DisplayLength = this.DisplayLength,
        DisplayName = this.DisplayName,
        GroupConfig = this.GroupConfig,
        Id = this.Id,
        IsEnabled = this.IsEnabled,
        IsSelected = this.IsSelected,
        Iteration = this.Iteration,
        IterativeValue = this.IterativeValue,
        Length = this.Length,
        MasterType = this.MasterType,
        MaxLength = this.MaxLength,
        MaxSelection = this.MaxSelection,
        MaxValue = this.MaxValue,
        Measurement = this.Measurement,
        MinLength = this.MinLength,
        MinValue = this.MinValue,
        Name = this.Name,
        Options = this.Options,
        PairKey = this.PairKey,
        SubType = this.SubType,
        SubConfig = this.SubConfig,
        Value = this.Value,
        Visible = this.Visible,
      };
      return item;
    }
  }
}
