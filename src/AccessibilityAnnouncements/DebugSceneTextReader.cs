/*
 * Builds the spoken text for the focused object in the debug scene traverser. It first requires
 * that the object belongs to the traverser and has a DebugSceneTraverserUiBhv above it. It then
 * takes one of three paths: a per-entry reader for objects inside a
 * TraversableGameObjectUiElement, a combined label for the traverser's selected button, or the
 * generic selectable text for anything else. Private fields of the UI components are read through
 * FieldInfo handles resolved once when the class loads. A missing handle or a failed read gives
 * null, so each path falls back to empty text instead of throwing.
 */
using System;
using System.Reflection;
using Accessibility;
using Assets.Code.UI.Screens;
using Diagnostics;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AccessibilityAnnouncements
{
    /// <summary>
    /// Reads the text of a focused element inside the debug scene traverser.
    /// </summary>
    internal static class DebugSceneTextReader
    {
        /// <summary>
        /// Each handle is resolved by name only once; if no field matches, the handle is null and
        /// every later read through it returns null.
        /// </summary>
        private static readonly FieldInfo DebugSceneSelectedField = AccessTools.Field(typeof(DebugSceneTraverserUiBhv), "selected");
        private static readonly FieldInfo DebugSceneTitleField = AccessTools.Field(typeof(DebugSceneTraverserUiBhv), "title");
        private static readonly FieldInfo DebugSceneGoButtonField = AccessTools.Field(typeof(DebugSceneTraverserUiBhv), "goButton");
        private static readonly FieldInfo TraversableTitleField = AccessTools.Field(typeof(TraversableGameObjectUiElement), "title");
        private static readonly FieldInfo TraversableStateMarkerField = AccessTools.Field(typeof(TraversableGameObjectUiElement), "stateMarker");
        private static readonly FieldInfo TraversableSelectButtonField = AccessTools.Field(typeof(TraversableGameObjectUiElement), "selectButton");
        private static readonly FieldInfo TraversableContextField = AccessTools.Field(typeof(TraversableGameObjectUiElement), "context");
        private static readonly FieldInfo TraversableIndicatorField = AccessTools.Field(typeof(TraversableGameObjectUiElement), "indicator");

        public static string GetDebugElementText(GameObject hoveredObject)
        {
            if (hoveredObject == null || !SceneTraverserFocus.IsTraverserObject(hoveredObject))
            {
                return string.Empty;
            }

            DebugSceneTraverserUiBhv debugScene = hoveredObject.GetComponentInParent<DebugSceneTraverserUiBhv>(true);
            if (debugScene == null)
            {
                return string.Empty;
            }

            // The entry check runs before the selected-button check, so any object inside an entry
            // is handled by extractTraversableEntry, even when that method returns empty text.
            TraversableGameObjectUiElement sceneEntry = hoveredObject.GetComponentInParent<TraversableGameObjectUiElement>(true);
            if (sceneEntry != null)
            {
                return extractTraversableEntry(sceneEntry, hoveredObject);
            }

            Button selectButton = getComponent<Button>(DebugSceneSelectedField, debugScene, "DebugSceneTraverserUiBhv.selected");
            if (selectButton != null &&
                isSameOrChildOf(hoveredObject, selectButton.gameObject))
            {
                // The success flag is ignored, so selectedLabel is whatever the out value holds;
                // combine treats a null or blank value as absent.
                SelectableTextReader.TryReadSelectableText(selectButton.gameObject, out string selectedLabel);
                TMP_Text title = getComponent<TMP_Text>(DebugSceneTitleField, debugScene, "DebugSceneTraverserUiBhv.title");
                TMP_Text goLabel = getComponent<TMP_Text>(DebugSceneGoButtonField, debugScene, "DebugSceneTraverserUiBhv.goButton");
                // Example: selected "Camera", title "camera", go label "Go" gives
                // combine("Camera", "camera") = "Camera", because the case-insensitive duplicate
                // is dropped, and then "Camera: Go".
                return combine(combine(selectedLabel, toText(title)), toText(goLabel));
            }

            return SelectableTextReader.TryReadSelectableText(hoveredObject, out string fallbackLabel) ? fallbackLabel : string.Empty;
        }

        /// <summary>
        /// Returns text only when the hovered object is the entry's select button or context
        /// button, or a child of one of them; focus anywhere else in the entry yields empty text.
        /// </summary>
        private static string extractTraversableEntry(TraversableGameObjectUiElement entry, GameObject hoveredObject)
        {
            string title = toText(getComponent<TMP_Text>(TraversableTitleField, entry, "TraversableGameObjectUiElement.title"));
            Button selectButton = getComponent<Button>(TraversableSelectButtonField, entry, "TraversableGameObjectUiElement.selectButton");
            Button contextButton = getComponent<Button>(TraversableContextField, entry, "TraversableGameObjectUiElement.context");
            // The value is cast with as, so a field that holds something other than a GameObject
            // comes back as null here.
            GameObject stateMarker = getComponent<GameObject>(TraversableStateMarkerField, entry, "TraversableGameObjectUiElement.stateMarker");
            object indicator = getFieldValue(TraversableIndicatorField, entry, "TraversableGameObjectUiElement.indicator");

            if (selectButton != null && isSameOrChildOf(hoveredObject, selectButton.gameObject))
            {
                // The state marker takes precedence: with a marker the entry reads as a toggle
                // whose value is the marker's activeInHierarchy; with only an indicator it reads
                // as the bare title; with neither it reads as nothing.
                if (stateMarker != null)
                {
                    return LabelValueFormatter.FormatToggleValue(title, stateMarker.activeInHierarchy);
                }

                if (indicator != null)
                {
                    return title;
                }

                return string.Empty;
            }

            if (contextButton != null && isSameOrChildOf(hoveredObject, contextButton.gameObject))
            {
                SelectableTextReader.TryReadSelectableText(contextButton.gameObject, out string context);
                return LabelValueFormatter.FormatLabelValue(title, context);
            }

            return string.Empty;
        }

        private static T getComponent<T>(FieldInfo field, object target, string fieldName) where T : class
        {
            return getFieldValue(field, target, fieldName) as T;
        }

        /// <summary>
        /// Returns null for a missing handle, a null target, or any exception from GetValue; an
        /// exception is logged with the given field name, the exception type and its message.
        /// </summary>
        private static object getFieldValue(FieldInfo field, object target, string fieldName)
        {
            if (field == null || target == null)
            {
                return null;
            }

            try
            {
                return field.GetValue(target);
            }
            catch (Exception ex)
            {
                ModLog.LogWarning2("Failed reading " + fieldName + ": " + ex.GetType().Name + ": " + ex.Message);
                return null;
            }
        }

        private static string toText(TMP_Text text)
        {
            // Disabled, inactive or blank labels count as empty, so hidden UI text is never
            // spoken.
            if (text == null || !text.enabled || !text.gameObject.activeInHierarchy || string.IsNullOrWhiteSpace(text.text))
            {
                return string.Empty;
            }

            return text.text;
        }

        private static bool isSameOrChildOf(GameObject child, GameObject parent)
        {
            return child != null && parent != null && (child == parent || child.transform.IsChildOf(parent.transform));
        }

        /// <summary>
        /// Joins two labels as "first: second". A blank first returns second, or empty when second
        /// is null. A blank second, or a case-insensitive match, returns first. Examples: ("",
        /// "Go") gives "Go"; ("Go", "go") gives "Go".
        /// </summary>
        private static string combine(string first, string second)
        {
            if (string.IsNullOrWhiteSpace(first))
            {
                return second ?? string.Empty;
            }

            if (string.IsNullOrWhiteSpace(second) || string.Equals(first, second, StringComparison.OrdinalIgnoreCase))
            {
                return first;
            }

            return first + ": " + second;
        }
    }
}
