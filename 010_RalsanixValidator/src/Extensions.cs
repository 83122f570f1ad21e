/*
 * Adds a list Clone that returns a new list of each element's Clone.
 */
using System.Collections.Generic;
using System.Linq;

internal static class Extensions
{
    public static IList<T> Clone<T>(this IList<T> listToClone) where T : System.ICloneable =>
        listToClone.Select(item => (T)item.Clone()).ToList();
}
