/*
 * Speaks the inn's biome results screen once it opens and, for keyboard and mouse, focuses its
 * continue or bonus button. Subscribe attaches an OnOpened listener, which detaches itself when it
 * fires, sets focus, then gathers visible label text. Labels inside a LogEntryBhv are replaced by
 * that entry's data-context text, spoken once per entry as LogEntryClassifier decides, while other
 * labels are read as shown. InnTravelogueSpeechContent.Build drops blanks, row-control labels and
 * exact duplicates from the collected strings and joins them, and the result is logged and spoken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.UI.RunLog;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Services;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using InnTravelogueSpeechContent = Dd2Accessibility.UI.InnTravelogueSpeechContent;
using Loc = Dd2Accessibility.Localization.Loc;
using TextSanitizer = Dd2Accessibility.Text.TextSanitizer;

namespace KingdomAccessibility
{
    // Speaks the visible biome results text when the inn screen opens and, with keyboard
    // and mouse, places focus on its first usable button.
    internal static class BiomeResultsAccessibility
    {
        /// <summary>
        /// Resolved once by name through Harmony; null when the screen type lacks the field, which
        /// ReadButtonField reports instead of throwing.
        /// </summary>
        private static readonly System.Reflection.FieldInfo
            ContinueButtonField = AccessTools.Field(typeof(SubScreenBiomeResultsBhv), StringTable.Xf());

        private static readonly System.Reflection.FieldInfo
            BonusButtonField = AccessTools.Field(typeof(SubScreenBiomeResultsBhv), StringTable.XG());

        /// <summary>
        /// Only subscribes in the INN game mode. Removing before adding keeps a single registration
        /// when this runs again for the same screen, so the announcement is not spoken twice.
        /// </summary>
        public static void Subscribe(SubScreenBiomeResultsBhv screen)
        {
            if (screen == null)
                return;

            if (GameModeMgr.CurrentMode != GameModeType.INN)
                return;

            if (screen.OnOpened == null)
            {
                ModLog.LogWarning2(StringTable.XC());
                return;
            }

            screen.OnOpened.RemoveListener(OnScreenOpened);
            screen.OnOpened.AddListener(OnScreenOpened);
            ModLog.LogNotice(StringTable.Xc() + screen.name);
        }

        /// <summary>
        /// Detaches itself first, so each Subscribe yields at most one announcement; the mode is
        /// checked again because it may change between subscribing and opening.
        /// </summary>
        private static void OnScreenOpened(UiScreenBhv screen)
        {
            if (screen == null)
                return;

            if (screen.OnOpened != null)
                screen.OnOpened.RemoveListener(OnScreenOpened);

            if (!(screen is SubScreenBiomeResultsBhv results))
                return;

            if (GameModeMgr.CurrentMode != GameModeType.INN)
                return;

            SelectDefaultButton(results);

            string speech = InnTravelogueSpeechContent.Build(CollectVisibleTexts(results));

            // An empty result, for example when every label was blank or a row-control label, is
            // logged and nothing is spoken.
            if (string.IsNullOrWhiteSpace(speech))
            {
                ModLog.LogNotice(StringTable.XD());
                return;
            }

            ModLog.LogNotice(StringTable.Xd() + TextSanitizer.ForLog(speech));
            ScreenReaderService.Say(speech);
        }

        /// <summary>
        /// Moves focus only for keyboard and mouse users, and only when the current selection lies
        /// outside this screen; a selection already inside it is left alone. A missing, inactive,
        /// disabled or non-interactable target is logged and skipped.
        /// </summary>
        private static void SelectDefaultButton(SubScreenBiomeResultsBhv screen)
        {
            if (screen == null)
                return;
            if (!SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.HasInstance(false)
                || SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.Instance.ActiveInputDevice
                != Assets.Code.Inputs.InputSystemBhv.InputDevice.Keyboard_Mouse)
                return;

            if (EventSystem.current == null)
                return;

            if (EventSystem.current.currentSelectedGameObject != null
                && EventSystem.current.currentSelectedGameObject.transform.IsChildOf(screen.transform))
                return;

            GameObject target = FindDefaultButton(screen);

            if (target == null || !target.activeInHierarchy)
            {
                ModLog.LogWarning2(StringTable.XE());
                return;
            }

            Selectable selectable = target.GetComponent<Selectable>();

            if (selectable == null || selectable.enabled == false || selectable.IsInteractable() == false)
            {
                ModLog.LogWarning2(StringTable.Xe() + target.name);
                return;
            }

            EventSystem.current.SetSelectedGameObject(selectable.gameObject);
            ModLog.LogNotice(StringTable.XF() + global::AltarAccessibility.TransformPaths.GetPath(selectable.transform));
        }

        /// <summary>
        /// Prefers the continue button, then the bonus button; when neither is active it still
        /// returns the continue reference, possibly null or inactive, and the caller's
        /// activeInHierarchy check turns that into a warning. Example: continue hidden and bonus
        /// shown gives bonus.
        /// </summary>
        private static GameObject FindDefaultButton(SubScreenBiomeResultsBhv screen)
        {
            GameObject continueButton = ReadButtonField(ContinueButtonField, screen, StringTable.Xf());

            if (continueButton != null && continueButton.activeInHierarchy)
                return continueButton;

            GameObject bonusogueButton = ReadButtonField(BonusButtonField, screen, StringTable.XG());

            return bonusogueButton != null && bonusogueButton.activeInHierarchy
                ? bonusogueButton
                : continueButton;
        }

        /// <summary>
        /// Returns null both when the field was not found and when reading it throws, logging an
        /// error either way; a value that is not a GameObject also yields null through the as cast.
        /// </summary>
        private static GameObject ReadButtonField(System.Reflection.FieldInfo field, SubScreenBiomeResultsBhv screen, string fieldName)
        {
            if (field == null)
            {
                ModLog.LogError2(StringTable.Xg() + fieldName + StringTable.XH());
                return null;
            }

            try
            {
                return field.GetValue(screen) as GameObject;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.Xh(), fieldName, ex));
                return null;
            }
        }

        /// <summary>
        /// Walks every TMP_Text under the screen, inactive ones included, then keeps only active,
        /// enabled labels in hierarchy order. The first label of a log entry contributes the
        /// entry's text and marks the entry seen, so its other labels are skipped. Example: an
        /// entry with three labels adds one entry text, not three.
        /// </summary>
        private static string[] CollectVisibleTexts(SubScreenBiomeResultsBhv screen)
        {
            TMP_Text[] components = screen.GetComponentsInChildren<TMP_Text>(true);
            List<string> result = new List<string>(components.Length);
            HashSet<int> seenParagraphs = new HashSet<int>();

            for (int i = 0; i < components.Length; i++)
            {
                TMP_Text label = components[i];

                if (label == null || label.gameObject.activeInHierarchy == false || label.enabled == false)
                    continue;

                LogEntryBhv entry = label.GetComponentInParent<LogEntryBhv>(true);
                int entryId = entry == null ? 0 : entry.GetInstanceID();
                bool repeatedParagraph = entry != null && seenParagraphs.Contains(entryId);

                // Entry text is looked up only for an entry's first visible label; repeated
                // entries and labels outside entries skip the lookup.
                string semanticText = entry == null || repeatedParagraph
                    ? string.Empty
                    : LogEntrySpeech.GetLogEntryText(entry.gameObject);

                LogEntrySelection selection = LogEntryClassifier.Classify(
                    entry != null,
                    repeatedParagraph,
                    string.IsNullOrWhiteSpace(semanticText) == false);

                if (selection == LogEntrySelection.Skip)
                    continue;

                // A log entry is spoken once through its own text; other labels are read as shown.
                if (selection == LogEntrySelection.EntryText)
                {
                    // The entry is marked seen only after it produced text, so an entry whose text
                    // is blank keeps falling back to each of its labels' own text.
                    seenParagraphs.Add(entryId);
                    result.Add(semanticText);
                }
                else
                {
                    result.Add(label.text);
                }
            }

            return result.ToArray();
        }
    }

    // Reads a travelogue row's text from its data context.
    internal static class LogEntrySpeech
    {
        private const string BodyTextKey = "body_text";
        private const string BonusTextKey = "bonus_text";
        private const string GainedLabelKey = "gained_label";
        private const string QuirkLabelKey = "quirk_label";
        private const string SourceLabelKey = "source_label";

        /// <summary>
        /// Climbs to the owning LogEntryBhv and answers only for entries inside the biome results
        /// screen; anywhere else it returns empty, which makes the classifier read the label
        /// itself.
        /// </summary>
        public static string GetLogEntryText(GameObject target)
        {
            if (target == null)
                return string.Empty;

            LogEntryBhv entry = target.GetComponentInParent<LogEntryBhv>(true);

            if (entry == null || entry.GetComponentInParent<SubScreenBiomeResultsBhv>(true) == null)
                return string.Empty;

            DataContextBhv context = entry.GetComponent<DataContextBhv>();

            if (context == null)
            {
                ModLog.LogWarning2(StringTable.XI() + entry.name);
                // With no data context a localized string is returned instead of empty, so the
                // caller still treats it as the entry's text and skips the entry's other labels.
                return Loc.Get(StringTable.Text476());
            }

            if (entry is QuirkLogEntryBhv quirkEntry)
                return BuildQuirkText(quirkEntry, context);

            // Non-quirk rows join two context values; Build drops a value that is blank or equals
            // one of the row-control labels.
            return BuildText(
                context.GetStringValue(StringTable.Xi()),
                context.GetStringValue(StringTable.XJ()));
        }

        /// <summary>
        /// An active tooltip marks the quirk as not yet revealed: its body value is followed by the
        /// tooltip text. Otherwise the three revealed values are read from the context and joined
        /// in order.
        /// </summary>
        private static string BuildQuirkText(QuirkLogEntryBhv quirkEntry, DataContextBhv context)
        {
            LocalizedTextTooltipBhv tooltip = FindActiveTooltip(quirkEntry);

            if (tooltip != null)
                return InnTravelogueSpeechContent.BuildUnrevealedQuirk(
                    context.GetStringValue(StringTable.Xi()),
                    tooltip.Text);

            return InnTravelogueSpeechContent.BuildRevealedQuirk(
                context.GetStringValue(StringTable.Xj()),
                context.GetStringValue(StringTable.XK()),
                context.GetStringValue(StringTable.Xk()));
        }

        /// <summary>
        /// Returns the first tooltip, in GetComponentsInChildren order, that is enabled and active
        /// in the hierarchy; inactive children are searched but never chosen.
        /// </summary>
        private static LocalizedTextTooltipBhv FindActiveTooltip(QuirkLogEntryBhv quirkEntry)
        {
            LocalizedTextTooltipBhv[] tooltips = quirkEntry.GetComponentsInChildren<LocalizedTextTooltipBhv>(true);

            for (int i = 0; i < tooltips.Length; i++)
            {
                LocalizedTextTooltipBhv tooltip = tooltips[i];

                if (tooltip == null || tooltip.enabled == false
                    || tooltip.gameObject.activeInHierarchy == false)
                    continue;

                return tooltip;
            }

            return null;
        }

        private static string BuildText(params string[] parts)
            => InnTravelogueSpeechContent.Build(parts);
    }

    /// <summary>
    /// Outcome of classifying one visible label: read its own text, skip it, or read its entry's
    /// text.
    /// </summary>
    internal enum LogEntrySelection
    {
        LabelText,
        Skip,
        EntryText
    }

    internal static class LogEntryClassifier
    {
        /// <summary>
        /// A label outside any entry is read as shown; a repeat of an already spoken entry is
        /// skipped; otherwise the entry's text wins when non-blank. Example: (true, false, false)
        /// gives LabelText.
        /// </summary>
        internal static LogEntrySelection Classify(bool hasEntry, bool repeatedEntry, bool hasEntryText)
        {
            if (hasEntry == false)
                return LogEntrySelection.LabelText;

            if (repeatedEntry)
                return LogEntrySelection.Skip;

            return hasEntryText ? LogEntrySelection.EntryText : LogEntrySelection.LabelText;
        }
    }
}
