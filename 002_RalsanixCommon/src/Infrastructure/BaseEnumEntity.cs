using System;
using System.Windows;

namespace Ralsanix.Common.Infrastructure {
  /// <summary>
  ///   Class to represent a KeyValue Pair
  /// </summary>
  public class BaseEnumEntity : BaseEntity {
    /// <summary>
    /// Starts empty rather than null so ToString never returns null for a default instance.
    /// </summary>
    private string mDescription = string.Empty;

    /// <summary>
    ///   Initializes a new instance of the <see cref="BaseEnumEntity" /> class.
    /// </summary>
    public BaseEnumEntity() {
      Description = string.Empty;
    }

    /// <summary>
    ///   Initializes a new instance of the <see cref="BaseEnumEntity" /> class.
    /// </summary>
    /// <param name="description">The description.</param>
    public BaseEnumEntity(string description) {
      Description = description;
    }

    /// <summary>
    ///   Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    public string Description {
      get { return mDescription; }
      set {
        // A null is ignored and keeps the old description, and an equal value raises no change
        // notification.
        if (value == null || value.Equals(mDescription)) return;
        mDescription = value;
        NotifyPropertyChange("Description");
      }
    }

    private bool mIsSelected;
    public bool IsSelected {
      get { return mIsSelected; }
      set {
        // Only a real change raises PropertyChanged, so bindings are not refreshed for repeated
        // equal assignments.
        if (value == mIsSelected) return;
        mIsSelected = value;
        NotifyPropertyChange("IsSelected");
      }
    }

    private bool mIsEnabled;
    public bool IsEnabled {
      get { return mIsEnabled; }
      set {
        if (value == mIsEnabled) return;
        mIsEnabled = value;
        NotifyPropertyChange("IsEnabled");
      }
    }

    /// <summary>
    /// Defaults to Visibility.Visible, the first value of the enum.
    /// </summary>
    private Visibility mVisible;
    public Visibility Visible {
      get { return mVisible; }
      set {
        if (value == mVisible) return;
        mVisible = value;
        NotifyPropertyChange("Visible");
      }
    }

    /// <summary>
    ///   Converts to a string.
    /// </summary>
    /// <returns>The value from the description property.</returns>
    public override string ToString() {
      return Description;
    }
  }
}
