using AccessibilityAnnouncements;
using UnityEngine;

namespace AltarAccessibility
{
    /// <summary>
    /// Hierarchy path of a transform for the log, from the root down, for example
    /// "Canvas/Widget/Item"; a missing transform is written as "&lt;null&gt;".
    /// </summary>
    internal static class TransformPaths
    {
        public static string GetPath(Transform transform)
        {
            if (transform == null)
            {
                return "<null>";
            }

            string path = transform.name;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }

            return path;
        }

        public static string GetPath(GameObject gameObject, PathDepth depth)
        {
            return GetPath(gameObject == null ? null : gameObject.transform);
        }
    }
}
