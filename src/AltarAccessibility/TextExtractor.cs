using System.Collections.Generic;
using Dd2Accessibility.UI;
using TMPro;
using UnityEngine;

namespace AltarAccessibility
{
    /// <summary>
    /// Reads the visible text under a transform: every active, enabled label in hierarchy order,
    /// sanitized and joined, with a repeat next to itself dropped. Empty when nothing is shown.
    /// </summary>
    internal static class TextExtractor
    {
        public static string GetText(Transform transform)
        {
            if (transform == null)
            {
                return string.Empty;
            }

            List<string> parts = new List<string>();
            foreach (TMP_Text label in transform.GetComponentsInChildren<TMP_Text>(false))
            {
                if (label.enabled)
                {
                    parts.Add(label.text);
                }
            }

            return CharacterSheetTargetSpeech.Build(parts.ToArray());
        }
    }
}
