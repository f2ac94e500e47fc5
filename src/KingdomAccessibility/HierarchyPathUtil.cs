using AltarAccessibility;
using UnityEngine;

namespace KingdomAccessibility
{
    /// <summary>Path of a transform for the log; see AltarAccessibility.TransformPaths.</summary>
    internal static class HierarchyPathUtil
    {
        public static string a(Transform transform)
        {
            return TransformPaths.GetPath(transform);
        }
    }

    /// <summary>Name of a selected menu entry for the log: its hierarchy path.</summary>
    internal static class KeyboardMenuSelectionNameBuilder
    {
        public static string ResolveName(Transform transform)
        {
            return TransformPaths.GetPath(transform);
        }
    }
}
