/*
 * Builds the spoken "label, value" text for the control that is selected on an options menu's
 * controls page. GetControlLabel first asks OptionsMenuNavigator.IsInsideMenu whether the
 * selection is on the visible controls page. It handles the menu's shared number input on its own,
 * using the placeholder text as the label. Otherwise it climbs from the selection to the direct
 * child of the menu's controls container and matches that child's name against the preference
 * groups. The toggle state or input text is then formatted through LabelValueFormatter, and
 * private menu fields are read by reflection, with read failures logged and treated as absent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Accessibility
{
    // Reads "label, value" for focused options controls.
    internal static class ControlLabelReader
    {
        /// <summary>
        /// Returns an empty string when the selection is off the controls page, when no row can be
        /// found, or when the resolved Selectable is neither a Toggle nor a TMP_InputField; callers
        /// take empty to mean there is nothing to speak.
        /// </summary>
        public static string GetControlLabel(GameObject selected)
        {
            if (selected == null || !OptionsMenuNavigator.IsInsideMenu(selected)) return string.Empty;

            OptionsMenuUiBhv options = selected.GetComponentInParent<OptionsMenuUiBhv>(true);
            TMP_InputField numberInput = CurrentNumberInput(options);
            // Checked before the row lookup, so the number field is labelled by its placeholder
            // and valued by its own text rather than through a row name.
            if (numberInput != null && IsDescendantOrSelf(selected, numberInput.gameObject))
            {
                TMP_Text placeholderText = numberInput.placeholder as TMP_Text;
                return LabelValueFormatter.FormatOptionalValue(
                    placeholderText == null ? string.Empty : placeholderText.text,
                    numberInput.text);
            }

            Transform row = RowRoot(ControlsContainer(options), selected.transform);
            if (row == null) return string.Empty;

            // A row with no matching preference still gets spoken: its GameObject name becomes the
            // label and the field's own text becomes the value.
            TextBasedEditorPrefsBaseType preference = PreferenceFor(row.name);
            string label = preference == null ? row.name : preference.GetName();
            // Falls back to an ancestor Selectable, so focus on a child object of a toggle or
            // field still resolves to that control.
            Selectable selectable = selected.GetComponent<Selectable>() ??
                                    selected.GetComponentInParent<Selectable>(true);
            if (selectable is Toggle toggle) return LabelValueFormatter.FormatToggleValue(label, toggle.isOn);
            if (selectable is TMP_InputField input)
            {
                // When a preference matched, its stored value string is read instead of the field
                // text.
                string value = preference == null ? input.text : preference.GetValueAsString();
                return LabelValueFormatter.FormatOptionalValue(label, value);
            }
            return string.Empty;
        }

        /// <summary>
        /// Linear search over every member of every group, where the first exact ordinal name match
        /// wins. If several groups share a name, the dictionary's enumeration order decides. Blank
        /// names return null without logging, and any other miss is logged on every call.
        /// </summary>
        private static TextBasedEditorPrefsBaseType PreferenceFor(string rowName)
        {
            if (string.IsNullOrWhiteSpace(rowName)) return null;
            foreach (TextBasedEditorPrefsGroup group in
                     TextBasedEditorPrefsBaseType.GetTextBasedEditorPrefsGroupDictionary().Values)
            {
                List<TextBasedEditorPrefsBaseType> members = group.GetMembers();
                for (int i = 0; i < members.Count; i++)
                {
                    TextBasedEditorPrefsBaseType member = members[i];
                    if (member != null && string.Equals(
                            member.GetName(),
                            rowName,
                            StringComparison.Ordinal)) return member;
                }
            }
            ModLog.LogNotice(Loc.Get("audio.msg.optionsNoPreference") + rowName);
            return null;
        }

        /// <summary>
        /// Reads the private number input field. Returns null when the FieldInfo was not resolved
        /// or options is null, and logs any reflection exception as a warning before returning
        /// null.
        /// </summary>
        private static TMP_InputField CurrentNumberInput(OptionsMenuUiBhv options)
        {
            if (NumberInputField == null || options == null) return null;
            try { return NumberInputField.GetValue(options) as TMP_InputField; }
            catch (Exception ex)
            {
                ModLog.LogWarning2(string.Format(
                    "{0}{1}{2}{3}",
                    Loc.Get("audio.warn.optionsRowNumberFetch"),
                    ex.GetType().Name,
                    Loc.Get("audio.warn.optionsNumberInputFailMid"),
                    ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Same pattern for the controls container. Only the first log key differs from the number
        /// input read.
        /// </summary>
        private static Transform ControlsContainer(OptionsMenuUiBhv options)
        {
            if (ControlsContainerField == null || options == null) return null;
            try { return ControlsContainerField.GetValue(options) as Transform; }
            catch (Exception ex)
            {
                ModLog.LogWarning2(string.Format(
                    "{0}{1}{2}{3}",
                    Loc.Get("audio.warn.optionsRowControlsFetch"),
                    ex.GetType().Name,
                    Loc.Get("audio.warn.optionsNumberInputFailMid"),
                    ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Climbs parents until reaching the node whose parent is the container, which is the row.
        /// Example: container C and selection C/Row3/Toggle/Handle go Handle, then Toggle, then
        /// Row3, whose parent is C, so Row3 is returned. If the selection is the container itself,
        /// no ancestor has it as parent, so the loop runs past the root and returns null.
        /// </summary>
        private static Transform RowRoot(Transform container, Transform selected)
        {
            if (container == null || selected == null ||
                (selected != container && !selected.IsChildOf(container))) return null;
            Transform row = selected;
            while (row != null && row.parent != container) row = row.parent;
            return row;
        }

        /// <summary>
        /// Resolved once when the class is initialised. A null result makes the matching reader
        /// above return null on every call.
        /// </summary>
        private static readonly FieldInfo NumberInputField = AccessTools.Field(
            typeof(OptionsMenuUiBhv),
            "m_numberInputField");
        private static readonly FieldInfo ControlsContainerField = AccessTools.Field(
            typeof(OptionsMenuUiBhv),
            "m_controlsContainer");

        /// <summary>
        /// False whenever either argument is null.
        /// </summary>
        private static bool IsDescendantOrSelf(GameObject source, GameObject ancestor)
        {
            return source != null && ancestor != null && (source == ancestor ||
                                                          source.transform.IsChildOf(ancestor.transform));
        }
    }
}
