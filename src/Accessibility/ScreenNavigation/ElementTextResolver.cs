/*
 * Builds the text a screen reader speaks for a focused control inside a
 * DebugEditorPrefPartyBuilder. GetElementText finds the builder and the control's Selectable, then
 * branches on its type. Input fields get a nearby label, an optional first/second field label and
 * the value. Dropdowns get a label and the shown value. Buttons are told apart by the method name
 * that PartyBuilderFocusController reports. Private builder fields are read by reflection through
 * TryReadField; when one can't be read, or an expected summary text is absent, the error is logged
 * and a localized menu-changed message is returned instead.
 */
using System;
using System.Reflection;
using App.Text;
using Diagnostics;
using Dd2Accessibility.Localization;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Accessibility.ScreenNavigation
{
    internal static class ElementTextResolver
    {
        /// <summary>
        /// Field handles are resolved once, when the class is first used. A name that doesn't match
        /// leaves the handle null, and TryReadField then logs it and reports a failed read instead
        /// of throwing.
        /// </summary>
        private static readonly FieldInfo StatusInputField =
            AccessTools.Field(typeof(DebugEditorPrefPartyBuilder), StringTable.StatusInputFieldName());
        private static readonly FieldInfo StatusTextField =
            AccessTools.Field(typeof(DebugEditorPrefPartyBuilder), StringTable.StatusTextFieldName());
        private static readonly FieldInfo GroupOneFirstField =
            AccessTools.Field(typeof(DebugEditorPrefPartyBuilder), StringTable.GroupOneFirstFieldName());
        private static readonly FieldInfo GroupOneSecondField =
            AccessTools.Field(typeof(DebugEditorPrefPartyBuilder), StringTable.GroupOneSecondFieldName());
        private static readonly FieldInfo GroupTwoFirstField =
            AccessTools.Field(typeof(DebugEditorPrefPartyBuilder), StringTable.GroupTwoFirstFieldName());
        private static readonly FieldInfo GroupTwoSecondField =
            AccessTools.Field(typeof(DebugEditorPrefPartyBuilder), StringTable.GroupTwoSecondFieldName());

        /// <summary>
        /// Returns an empty string for null, for elements PartyBuilderFocusController doesn't place
        /// inside the party, and for Selectables that are not an input field, dropdown or button.
        /// </summary>
        public static string GetElementText(GameObject element)
        {
            if (element == null || !PartyBuilderFocusController.IsInsideParty(element))
            {
                return string.Empty;
            }

            var builder = element.GetComponentInParent<DebugEditorPrefPartyBuilder>(true);
            // The Selectable may sit on the element or on an ancestor, and the inactive-inclusive
            // search finds it even under a disabled parent.
            var selectable = element.GetComponent<Selectable>() ?? element.GetComponentInParent<Selectable>(true);
            if (builder == null || selectable == null)
            {
                return string.Empty;
            }

            var inputField = selectable as TMP_InputField;
            if (inputField != null)
            {
                var label = FindLabelText(inputField.transform, builder.transform);
                string groupLabel;
                // Only a failed reflection read returns false here. An input that is none of the
                // four group fields yields true with an empty group label, so the label stays as
                // found.
                if (!TryGetGroupLabel(inputField, builder, out groupLabel))
                {
                    return ReportMissing(StringTable.GroupFieldsMissing());
                }

                if (!string.IsNullOrWhiteSpace(groupLabel))
                {
                    // Example: label A and group label B give A, the separator, then B. An empty
                    // label leaves just B.
                    label = JoinParts(label, groupLabel);
                }

                var text = LabelValueFormatter.FormatLabelValue(label, inputField.text);
                TMP_InputField statusInput;
                TMP_Text statusText;
                // Both status fields must be readable for every input field, not only the status
                // one. If either is missing, the whole announcement becomes the menu-changed
                // message.
                if (!TryReadField(StatusInputField, builder, StringTable.StatusInputFieldLabel(), out statusInput) ||
                    !TryReadField(StatusTextField, builder, StringTable.StatusTextFieldLabel(), out statusText))
                {
                    return ReportMissing(StringTable.StatusFieldsMissing());
                }

                // The status text is appended only for the status input itself, and only while it
                // is enabled, active in the hierarchy and non-blank.
                if (inputField == statusInput &&
                    statusText != null &&
                    statusText.enabled &&
                    statusText.gameObject.activeInHierarchy &&
                    !string.IsNullOrWhiteSpace(statusText.text))
                {
                    return JoinParts(text, statusText.text);
                }

                return text;
            }

            var dropdown = selectable as TMP_Dropdown;
            if (dropdown != null)
            {
                return LabelValueFormatter.FormatLabelValue(
                    FindLabelText(dropdown.transform, builder.transform),
                    GetDropdownValue(dropdown));
            }

            var button = selectable as Button;
            if (button != null)
            {
                var methodName = PartyBuilderFocusController.GetButtonMethodName(button);
                // The first action's button is announced with a fixed localized label, whatever
                // its own text says.
                if (string.Equals(methodName, StringTable.FirstActionMethodName(), StringComparison.Ordinal))
                {
                    return Loc.Get(StringTable.FirstActionLabelKey());
                }

                string buttonText;
                // The reader's return value is not checked. When buttonText comes back blank,
                // JoinParts below yields the summary alone.
                SelectableTextReader.TryReadSelectableText(button.gameObject, out buttonText);
                if (string.Equals(methodName, StringTable.SecondActionMethodName(), StringComparison.Ordinal))
                {
                    // The summary is a TMP text under the builder, found by exact object name; a
                    // blank or absent one is treated as missing UI.
                    var summary = FindChildTextByName(builder.gameObject, StringTable.SummaryTextObjectName());
                    if (string.IsNullOrWhiteSpace(summary))
                    {
                        return ReportMissing(StringTable.SummaryTextMissing());
                    }

                    return JoinParts(buttonText, summary);
                }

                return buttonText;
            }

            return string.Empty;
        }

        /// <summary>
        /// Sets groupLabel to the localized first-field or second-field label when the input is one
        /// of the builder's four group fields. Returns false only when one of those fields can't be
        /// read.
        /// </summary>
        private static bool TryGetGroupLabel(
            TMP_InputField inputField,
            DebugEditorPrefPartyBuilder builder,
            out string groupLabel)
        {
            groupLabel = string.Empty;
            if (inputField == null || builder == null)
            {
                return false;
            }

            TMP_InputField groupOneFirst;
            TMP_InputField groupOneSecond;
            TMP_InputField groupTwoFirst;
            TMP_InputField groupTwoSecond;
            if (!TryReadField(GroupOneFirstField, builder, StringTable.GroupOneFirstFieldLabel(), out groupOneFirst) ||
                !TryReadField(GroupOneSecondField, builder, StringTable.GroupOneSecondFieldLabel(), out groupOneSecond) ||
                !TryReadField(GroupTwoFirstField, builder, StringTable.GroupTwoFirstFieldLabel(), out groupTwoFirst) ||
                !TryReadField(GroupTwoSecondField, builder, StringTable.GroupTwoSecondFieldLabel(), out groupTwoSecond))
            {
                return false;
            }

            // Matching is by reference against both groups, so the same label key serves group one
            // and group two.
            if (inputField == groupOneFirst || inputField == groupTwoFirst)
            {
                groupLabel = Loc.Get(StringTable.FirstFieldLabelKey());
            }
            else if (inputField == groupOneSecond || inputField == groupTwoSecond)
            {
                groupLabel = Loc.Get(StringTable.SecondFieldLabelKey());
            }

            return true;
        }

        /// <summary>
        /// Logs the reason and returns the localized menu-changed message, so a missing piece of UI
        /// still produces something to speak.
        /// </summary>
        private static string ReportMissing(string reason)
        {
            ModLog.LogError2(StringTable.MissingElementPrefix() + reason);
            return Loc.Get(Loc.MenuChanged);
        }

        /// <summary>
        /// Walks up from the element's parent and stops before root. At each ancestor it tries the
        /// ancestor's own text first, then that ancestor's other children. Example: for element E
        /// under row R under builder B, R's text wins, then any visible text beside E under R, then
        /// R's parent, and so on; reaching B returns empty.
        /// </summary>
        private static string FindLabelText(Transform element, Transform root)
        {
            var parent = element == null ? null : element.parent;
            while (parent != null && parent != root)
            {
                var text = parent.GetComponent<TMP_Text>();
                if (text != null &&
                    text.enabled &&
                    text.gameObject.activeInHierarchy &&
                    !string.IsNullOrWhiteSpace(text.text))
                {
                    return text.text;
                }

                text = FindSiblingLabel(parent, element);
                if (text != null)
                {
                    return text.text;
                }

                parent = parent.parent;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the first visible, non-blank TMP_Text found directly on a child, in child order.
        /// The child that is or contains the element is skipped, so the control's own text isn't
        /// taken as its label.
        /// </summary>
        private static TMP_Text FindSiblingLabel(Transform parent, Transform element)
        {
            if (parent == null)
            {
                return null;
            }

            for (var i = 0; i < parent.childCount; i++)
            {
                var child = parent.GetChild(i);
                if (child == element || element.IsChildOf(child))
                {
                    continue;
                }

                var text = child.GetComponent<TMP_Text>();
                if (text != null &&
                    text.enabled &&
                    text.gameObject.activeInHierarchy &&
                    !string.IsNullOrWhiteSpace(text.text))
                {
                    return text;
                }
            }

            return null;
        }

        /// <summary>
        /// Prefers the caption shown on screen, otherwise the option at value. Returns empty when
        /// the options list is null or value is out of range, e.g. value 3 with three options.
        /// </summary>
        private static string GetDropdownValue(TMP_Dropdown dropdown)
        {
            if (dropdown == null)
            {
                return string.Empty;
            }

            if (dropdown.captionText != null &&
                dropdown.captionText.enabled &&
                dropdown.captionText.gameObject.activeInHierarchy &&
                !string.IsNullOrWhiteSpace(dropdown.captionText.text))
            {
                return dropdown.captionText.text;
            }

            if (dropdown.options == null || dropdown.value < 0 || dropdown.value >= dropdown.options.Count)
            {
                return string.Empty;
            }

            return dropdown.options[dropdown.value].text;
        }

        /// <summary>
        /// Searches only active objects, the root included, and returns the first enabled,
        /// non-blank text whose object name matches exactly under an ordinal, case-sensitive
        /// comparison.
        /// </summary>
        private static string FindChildTextByName(GameObject root, string objectName)
        {
            if (root == null || string.IsNullOrWhiteSpace(objectName))
            {
                return string.Empty;
            }

            foreach (var text in root.GetComponentsInChildren<TMP_Text>(false))
            {
                if (text != null &&
                    string.Equals(text.gameObject.name, objectName, StringComparison.Ordinal) &&
                    text.enabled &&
                    !string.IsNullOrWhiteSpace(text.text))
                {
                    return text.text;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads one private builder field and logs each failure with its description before
        /// returning false. The failures are a missing FieldInfo or builder, a value that is null
        /// or not of type T (the as cast yields null), and any exception thrown by GetValue.
        /// </summary>
        private static bool TryReadField<T>(
            FieldInfo field,
            DebugEditorPrefPartyBuilder builder,
            string description,
            out T value) where T : class
        {
            value = null;
            if (field == null || builder == null)
            {
                ModLog.LogError2(StringTable.FieldUnavailablePrefix() + description);
                return false;
            }

            try
            {
                value = field.GetValue(builder) as T;
                if (value == null)
                {
                    ModLog.LogError2(StringTable.FieldEmptyPrefix() + description);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(StringTable.FieldReadFailedPrefix() + description + StringTable.ValueSeparator() +
                    ex.GetType().Name + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Joins two strings with the shared separator, dropping a blank side. A blank first
        /// returns second, with null turned into empty; a blank second returns first unchanged.
        /// </summary>
        private static string JoinParts(string first, string second)
        {
            if (string.IsNullOrWhiteSpace(first))
            {
                return second ?? string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(second))
            {
                return first + StringTable.ValueSeparator() + second;
            }

            return first;
        }
    }
}
