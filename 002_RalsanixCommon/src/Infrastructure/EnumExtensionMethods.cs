using System;
using System.ComponentModel;
using System.Reflection;

namespace Ralsanix.Common.Infrastructure {
  /// <summary>
  ///   This class extends the <see cref="System.Enum" />.
  /// </summary>
  public static class EnumExtensionMethods {
    /// <summary>
    ///   Gets the description of the Enumuration value.
    /// </summary>
    /// <param name="enumValue">The enum value.</param>
    /// <returns>The description attribute, if any, the name of the enum otherwise.</returns>
    public static string GetDescription(this Enum enumValue) {
      // GetField returns null for a value with no named member, such as a combination of flags,
      // and this line then throws.
      var attributes = enumValue.GetType().GetField(enumValue.ToString())
        .GetCustomAttributes(typeof (DescriptionAttribute), false);
      // Only the first DescriptionAttribute is used; without one the member name is returned.
      return attributes.Length > 0 ? ((DescriptionAttribute) attributes[0]).Description : enumValue.ToString();
    }

    /// <summary>
    ///   Parses a string to enum.
    /// </summary>
    /// <typeparam name="T">The Enumuration type.</typeparam>
    /// <param name="stringVal">The string value.</param>
    /// <returns>The matching Enumuration Value.</returns>
    public static T ParseEnum<T>(this string stringVal) {
      // Case-sensitive and throws on an unknown name; T is not constrained, so a non-enum type
      // fails only at run time.
      return (T) Enum.Parse(typeof (T), stringVal);
    }

    /// <summary>
    ///   Gets the value in an enumeration based on the supplied <see cref="DescriptionAttribute" />
    ///   value. If the value is not found in a <see cref="DescriptionAttribute" />, then it is presumed
    ///   to be an enum value name, and a lookup based on value names is performed. If
    ///   no match is found, the result will be default(T).
    /// </summary>
    /// <typeparam name="T">The enum type which is being queried.</typeparam>
    /// <param name="description">The description or value name of the enum.</param>
    /// <returns>An enumerated constant.</returns>
    public static T GetValueFromDescription<T>(this string description) where T : Enum {
      var type = typeof (T);
      var fields = type.GetFields();
      // Fields come in declaration order, so the first matching description wins when two members
      // share one.
      foreach (var field in fields) {
        // A member with a DescriptionAttribute matches only by its description, never by its own
        // name.
        if (Attribute.GetCustomAttribute(field, typeof (DescriptionAttribute)) is DescriptionAttribute attribute) {
          if (attribute.Description.Equals(description)) {
            return (T) field.GetValue(null);
          }
        } else if (field.Name.Equals(description)) {
          return (T) field.GetValue(null);
        }
      }

      // failed
      return default(T);
    }
  }
}
