/*
 * Writes debug-only diagnostics about the doom reset screen and loathing-level narration to the
 * mod log; each public entry point returns at once unless ModLog.DebugMode is on.
 * LogWidgetHierarchy logs the widget's full transform path and resets the flag that limits the
 * spoken owner-screen failure to once. LogScreenSelectables finds the owning UiScreenBhv, reads
 * its private m_OwnerScreen GameObject by reflection, and logs every Selectable beneath the screen
 * with its state and first visible label.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Audio.Narration;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Accessibility
{
    internal static class DoomResetDebugLog
    {
        private const string OwnerScreenFieldName = "m_OwnerScreen";

        private static readonly System.Reflection.FieldInfo OwnerScreenField =
            AccessTools.Field(typeof(UiScreenBhv), OwnerScreenFieldName);

        /// <summary>
        /// Set after the first spoken owner-screen failure so later failures are only logged;
        /// LogWidgetHierarchy clears it.
        /// </summary>
        private static bool loggedMissingOwnerScreen;

        public static void LogWidgetHierarchy(DoomResetScreenWidgetBhv widget)
        {
            if (!ModLog.DebugMode)
            {
                return;
            }

            // Reset here so that a failure after a new widget hierarchy is logged gets spoken
            // again.
            loggedMissingOwnerScreen = false;
            ModLog.LogNotice(
                Dd2Keys.DebugRelevantLogPrefix + DescribeTransform(widget == null ? null : widget.transform));
            ScreenTextSnapshot.LogSceneContext(Dd2Keys.DebugRelevantSpeech);
        }

        public static void LogScreenSelectables(DoomResetScreenWidgetBhv widget)
        {
            if (!ModLog.DebugMode)
            {
                return;
            }

            if (widget == null)
            {
                LogMissingOwnerScreen(Dd2Keys.DoomResetWidgetMissing);
                return;
            }

            // GetComponentInParent also checks the widget's own GameObject before walking up its
            // parents.
            UiScreenBhv ownerScreen = widget.GetComponentInParent<UiScreenBhv>();
            if (ownerScreen == null)
            {
                LogMissingOwnerScreen(Dd2Keys.DoomResetScreenMissing);
                return;
            }

            // A null root is still logged through DescribeTransform, which renders it as the
            // missing-name text.
            GameObject resetScreen = GetResetScreenRoot(ownerScreen);

            ModLog.LogNotice(
                Dd2Keys.BossDialogOwnerScreenLogPrefix + DescribeTransform(ownerScreen.transform) +
                Dd2Keys.BossDialogResetScreenRootLogPrefix + DescribeTransform(resetScreen == null ? null : resetScreen.transform));

            // Passing true includes inactive children, so hidden buttons appear in the list with
            // their active flags.
            Selectable[] selectables = ownerScreen.GetComponentsInChildren<Selectable>(true);
            ModLog.LogNotice(string.Format(Dd2Keys.BossDialogSelectableListLogFormat, selectables.Length));

            for (int index = 0; index < selectables.Length; index++)
            {
                LogSelectable(selectables[index], index);
            }

            ScreenTextSnapshot.LogSceneContext(Dd2Keys.BossDialogRootsSpeech);
        }

        /// <summary>
        /// Only LOATHING_LEVEL narration is logged; a null key list logs an empty key string rather
        /// than failing.
        /// </summary>
        public static void LogNarration(NarrationType narrationType, IReadOnlyList<string> keysList)
        {
            if (!ModLog.DebugMode || narrationType != NarrationType.LOATHING_LEVEL)
            {
                return;
            }

            string keys = keysList == null ? string.Empty : string.Join(Dd2Keys.NarrativeSegmentSeparator, new List<string>(keysList).ToArray());
            ModLog.LogNotice(Dd2Keys.LoathingNarratorDebugKeysLog + keys);
            ScreenTextSnapshot.LogSceneContext(Dd2Keys.LoathingNarratorDebugSpeech);
        }

        /// <summary>
        /// Returns null when the field handle is missing or the read throws, both logged. A value
        /// that is not a GameObject also yields null, but without a log entry.
        /// </summary>
        private static GameObject GetResetScreenRoot(UiScreenBhv ownerScreen)
        {
            if (OwnerScreenField == null)
            {
                LogMissingOwnerScreen(Dd2Keys.DoomResetOwnerScreenFieldMissing);
                return null;
            }

            try
            {
                return OwnerScreenField.GetValue(ownerScreen) as GameObject;
            }
            catch (Exception exception)
            {
                LogMissingOwnerScreen(string.Format(Dd2Keys.DoomResetOwnerScreenReadFailed, exception));
                return null;
            }
        }

        private static void LogSelectable(Selectable selectable, int index)
        {
            if (selectable == null)
            {
                ModLog.LogNotice(string.Format(Dd2Keys.BossDialogSelectableNullLogFormat, index));
                return;
            }

            ModLog.LogNotice(
                string.Format(Dd2Keys.BossDialogSelectableLogFormat, index, DescribeTransform(selectable.transform)) +
                string.Format(Dd2Keys.BossDialogComponentLogFormat, selectable.GetType().Name, selectable.gameObject.activeInHierarchy) +
                string.Format(Dd2Keys.BossDialogStateLogFormat, selectable.isActiveAndEnabled, selectable.IsInteractable()) +
                string.Format(Dd2Keys.BossDialogNavigationLabelLogFormat, selectable.navigation.mode, GetBestVisibleText(selectable)));
        }

        /// <summary>
        /// Searches child TMP_Text components in hierarchy order, including inactive ones, and
        /// returns the first that is enabled, active in the hierarchy and not blank after
        /// sanitizing; returns empty when none qualify.
        /// </summary>
        private static string GetBestVisibleText(Selectable selectable)
        {
            TMP_Text[] texts = selectable.GetComponentsInChildren<TMP_Text>(true);
            for (int index = 0; index < texts.Length; index++)
            {
                TMP_Text text = texts[index];
                if (text == null || !text.enabled || !text.gameObject.activeInHierarchy)
                {
                    continue;
                }

                string label = TextSanitizer.ForLog(text.text);
                if (!string.IsNullOrWhiteSpace(label))
                {
                    return label;
                }
            }

            return string.Empty;
        }

        private static void LogMissingOwnerScreen(string reason)
        {
            ModLog.LogWarning2(Dd2Keys.BossDialogOwnerScreenMissingLogPrefix + reason);
            if (loggedMissingOwnerScreen)
            {
                return;
            }

            loggedMissingOwnerScreen = true;
            ScreenReaderService.Say(Loc.Get(Dd2Keys.BossDialogOwnerScreenMissingSpeech));
        }

        /// <summary>
        /// Walks up to the root and prepends each parent name. Example: root Canvas, child Panel,
        /// leaf Button gives Canvas, Panel and Button joined by the separator in that order.
        /// </summary>
        private static string DescribeTransform(Transform transform)
        {
            if (transform == null)
            {
                return Dd2Keys.BossDialogNameMissing;
            }

            string path = transform.name;
            Transform parent = transform.parent;

            while (parent != null)
            {
                path = parent.name + Dd2Keys.TransformPathSeparator + path;
                parent = parent.parent;
            }

            return path;
        }
    }
}
