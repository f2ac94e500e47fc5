/*
 * Announces the doom reset screen's boss description, haunting text and consequence when the
 * widget is shown, and supplies a shorter confirm text when focus lands on its button.
 * AnnounceResetScreen clears all static state, resolves the owner screen and button, builds both
 * texts, and then either speaks at once or waits for HandleSubtitleState to see a showing subtitle
 * close. Each later update passes through CanUpdateDuringEvent, which requires the tracked widget
 * to be active and its screen to be topmost on the screen stack. ReportWidgetLost drops the state
 * for the tracked widget.
 */
using System;
using System.Reflection;
using Assets.Code.Boss;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using Diagnostics;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Accessibility
{
    internal static class DoomResetScreenReader
    {
        private const string BossDescriptionFieldName = "boss_desc";

        private static readonly FieldInfo BossDescriptionField =
            AccessTools.Field(typeof(DoomResetScreenWidgetBhv), BossDescriptionFieldName);

        private static readonly FieldInfo BossCommitFlavourTextField =
            AccessTools.Field(typeof(DoomResetScreenWidgetBhv), "m_BossCommitFlavourText");

        /// <summary>
        /// The static fields below describe one reset screen at a time; Clear resets all of them
        /// together.
        /// </summary>
        private static DoomResetScreenWidgetBhv currentWidget;
        private static UiScreenBhv ownerScreen;
        private static Button primaryButton;
        private static string announcedText = string.Empty;
        private static string decisionAnnouncementText = string.Empty;
        /// <summary>
        /// True while the full announcement is waiting for a subtitle to close; Announce clears it
        /// so the text is spoken only once per activation.
        /// </summary>
        private static bool shouldRepeatAfterSubtitleCloses;
        /// <summary>
        /// True only during the SetSelectedGameObject call in SelectButton.
        /// </summary>
        private static bool suppressNextSelectionSpeech;
        /// <summary>
        /// Limits the spoken failure message to one per activation; the log warning is written on
        /// every failure.
        /// </summary>
        private static bool loggedActionLookupFailure;

        public static void AnnounceResetScreen(DoomResetScreenWidgetBhv widget)
        {
            // Clearing first means an early return leaves no stale text or button from a previous
            // widget, and the failure speech is allowed again.
            Clear();

            currentWidget = widget;

            if (widget == null)
            {
                LogActionLookupFailure(Dd2Keys.DoomResetWidgetMissing);
                return;
            }

            ownerScreen = widget.GetComponentInParent<UiScreenBhv>();
            primaryButton = widget.GetComponent<Button>();

            if (ownerScreen == null)
            {
                LogActionLookupFailure(Dd2Keys.DoomResetScreenMissing);
                return;
            }

            // The button must be active, enabled and interactable, or no announcement is built.
            if (!IsButtonForLog(primaryButton))
            {
                LogActionLookupFailure(Dd2Keys.DoomResetButtonMissing);
                return;
            }

            string announcement;
            string decisionAnnouncement;
            if (!TryBuildAnnouncement(widget, out announcement, out decisionAnnouncement))
            {
                return;
            }

            announcedText = announcement;
            decisionAnnouncementText = decisionAnnouncement;
            ModLog.LogNotice(
                Dd2Keys.DoomResetActivatedLogPrefix + TextSanitizer.ForLog(announcement) +
                Dd2Keys.DoomResetActivatedLogSuffix);
            // If a subtitle is showing, speaking now would compete with it, so the text is kept
            // and repeated once HandleSubtitleState sees the subtitle close.
            shouldRepeatAfterSubtitleCloses = SubtitleAccessibilityHandler.IsSubtitleActive;
            if (!shouldRepeatAfterSubtitleCloses)
            {
                Announce(Dd2Keys.DoomResetAnnouncementReasonScreenActivated);
            }
            else
            {
                ModLog.LogNotice(Dd2Keys.DoomResetRepeatWaitForSubtitle);
            }
        }

        /// <summary>
        /// Events are ignored unless the screen is topmost. Example: activation during a subtitle
        /// sets the pending flag; when the subtitle closes, Announce speaks and clears the flag, so
        /// later closes do nothing.
        /// </summary>
        public static void HandleSubtitleState(bool subtitleActive, string subtitleText)
        {
            if (!CanUpdateDuringEvent())
            {
                return;
            }

            if (subtitleActive)
            {
                ModLog.LogNotice(Dd2Keys.DoomResetCompletedLogPrefix + subtitleText);
                return;
            }

            if (!shouldRepeatAfterSubtitleCloses)
            {
                return;
            }

            ModLog.LogNotice(Dd2Keys.DoomResetRepeatSubtitleClosed);
            Announce(Dd2Keys.DoomResetAnnouncementReasonAfterSubtitle);
        }

        /// <summary>
        /// Clears the state unless both the tracked and the reported widget are non-null and
        /// different; a null report clears whatever is tracked.
        /// </summary>
        public static void ReportWidgetLost(DoomResetScreenWidgetBhv widget)
        {
            if (currentWidget != null && widget != null && currentWidget != widget)
            {
                return;
            }

            Clear();
            ModLog.LogNotice(Dd2Keys.DoomResetUninitializedLog);
        }

        /// <summary>
        /// Gives the short confirm text only for the primary button while the screen is topmost;
        /// any other object gets empty.
        /// </summary>
        public static string GetShortAnnouncement(GameObject activeObject)
        {
            if (!CanUpdateDuringEvent() || activeObject == null || primaryButton == null ||
                activeObject != primaryButton.gameObject)
            {
                return string.Empty;
            }

            return decisionAnnouncementText ?? string.Empty;
        }

        /// <summary>
        /// Returns true for every selection speech raised inside SelectButton's selection call (the
        /// button's OnSelect and both selection patches), so the button is not read along with the
        /// full announcement. SelectButton drops the flag once the call returns.
        /// </summary>
        public static bool TryCompleteSelection(GameObject activeObject)
        {
            if (!suppressNextSelectionSpeech || activeObject == null || primaryButton == null ||
                activeObject != primaryButton.gameObject)
            {
                return false;
            }

            ModLog.LogNotice(Dd2Keys.DoomResetSelectionSpeechSuppressedLog);
            return true;
        }

        /// <summary>
        /// All four texts must be non-blank after sanitizing, or nothing is announced. The full
        /// announcement joins two localized templates, and the decision text reuses the boss
        /// description with the confirm description.
        /// </summary>
        private static bool TryBuildAnnouncement(
            DoomResetScreenWidgetBhv widget,
            out string announcement,
            out string decisionAnnouncement)
        {
            announcement = string.Empty;
            decisionAnnouncement = string.Empty;

            TextMeshProUGUI bossDesc =
                GetField<TextMeshProUGUI>(BossDescriptionField, widget, BossDescriptionFieldName);
            DataContextBhv bossCommit =
                GetField<DataContextBhv>(BossCommitFlavourTextField, widget, "m_BossCommitFlavourText");

            if (bossDesc == null || bossCommit == null)
                return false;

            if (!SingletonMonoBehaviour<RunBhv>.HasInstance(false) ||
                (object)SingletonMonoBehaviour<RunBhv>.Instance.RunManager == null ||
                (object)SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss == null ||
                !Singleton<Localization>.HasInstance())
            {
                LogActionLookupFailure(Dd2Keys.DoomResetRuntimeStateMissingLog);
                return false;
            }

            string rawBossDesc = bossDesc.text;
            string rawConsequence = bossCommit.GetStringValue(Dd2Keys.DoomResetContextConsequenceExpandedKey);

            // The cast exposes m_Id, which becomes part of the haunting localization key between
            // the fixed prefix and suffix.
            string bossId =
                ((SerializedLibraryElement<BossDefinition>)SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss).m_Id;
            string rawHaunting = Singleton<Localization>.Instance
                .GetString(Dd2Keys.DoomResetHauntingLocPrefix + bossId + Dd2Keys.DoomResetHauntingLocSuffix, true);
            string rawConfirmDescription = Singleton<Localization>.Instance
                .GetString(Dd2Keys.DoomResetConfirmLocKey, true);

            string safeBossDesc = TextSanitizer.ForLog(rawBossDesc);
            string safeConsequence = TextSanitizer.ForLog(rawConsequence);
            string safeHaunting = TextSanitizer.ForLog(rawHaunting);
            string safeConfirmDescription = TextSanitizer.ForLog(rawConfirmDescription);

            if (string.IsNullOrWhiteSpace(safeBossDesc) || string.IsNullOrWhiteSpace(safeConsequence) ||
                string.IsNullOrWhiteSpace(safeHaunting) || string.IsNullOrWhiteSpace(safeConfirmDescription))
            {
                // Only the text lengths are logged, not the text itself.
                LogActionLookupFailure(
                    string.Format(Dd2Keys.DoomResetSafeTextMissingLogFormat, safeBossDesc.Length,
                        safeConsequence.Length) +
                    string.Format(Dd2Keys.DoomResetBossLocaleMissingLogFormat, safeHaunting.Length,
                        safeConfirmDescription.Length));
                return false;
            }

            announcement =
                Loc.Get(Dd2Keys.DoomResetBossDescriptionPrefix, safeBossDesc, safeHaunting, safeConsequence) +
                Loc.Get(Dd2Keys.DoomResetHauntingPrefix, safeConfirmDescription);
            decisionAnnouncement = Loc.Get(Dd2Keys.DoomResetConfirmStatus, safeBossDesc, safeConfirmDescription);
            return true;
        }

        /// <summary>
        /// Logs and returns null when the field handle is missing, the value is null or not a T, or
        /// the read throws.
        /// </summary>
        private static T GetField<T>(FieldInfo field, object instance, string memberName) where T : class
        {
            if (field == null)
            {
                LogActionLookupFailure(Dd2Keys.DoomResetFieldMissingPrefix + memberName);
                return null;
            }

            try
            {
                T value = field.GetValue(instance) as T;
                if (value == null)
                {
                    LogActionLookupFailure(Dd2Keys.DoomResetFieldNullPrefix + memberName);
                }

                return value;
            }
            catch (Exception exception)
            {
                LogActionLookupFailure(string.Format(Dd2Keys.DoomResetFieldReadFailedLogFormat, memberName, exception));
                return null;
            }
        }

        /// <summary>
        /// The pending flag is cleared before speaking so a subtitle that closes later does not
        /// repeat the announcement.
        /// </summary>
        private static void Announce(string reason)
        {
            if (!CanUpdateDuringEvent() || string.IsNullOrWhiteSpace(announcedText))
            {
                return;
            }

            shouldRepeatAfterSubtitleCloses = false;
            // Focus moves to the button only for keyboard input.
            if (ShouldSelectButton())
            {
                SelectButton();
            }

            ModLog.LogNotice(
                Dd2Keys.DoomResetAnnouncementReasonLogPrefix + reason + Dd2Keys.DoomResetAnnouncementTextLogFormat +
                TextSanitizer.ForLog(announcedText) + Dd2Keys.DoomResetAnnouncementTextLogSuffix);
            ScreenReaderService.Say(announcedText);
        }

        private static void SelectButton()
        {
            if (EventSystem.current == null)
            {
                LogActionLookupFailure(Dd2Keys.DoomResetEventSystemMissingLog);
                return;
            }

            if (!IsButtonForLog(primaryButton))
            {
                LogActionLookupFailure(Dd2Keys.DoomResetButtonLifecycleChangedSelectionLog);
                return;
            }

            // If the button is already selected, no selection event is raised, so there is no
            // selection speech to suppress.
            if (EventSystem.current.currentSelectedGameObject == primaryButton.gameObject)
            {
                return;
            }

            // The flag brackets the synchronous selection call so TryCompleteSelection suppresses
            // only the speech raised inside it.
            suppressNextSelectionSpeech = true;
            ModLog.LogNotice(Dd2Keys.DoomResetSelectedButtonLogPrefix + primaryButton.gameObject.name);
            EventSystem.current.SetSelectedGameObject(primaryButton.gameObject);
            suppressNextSelectionSpeech = false;
        }

        private static bool IsButtonForLog(Button button)
        {
            return button != null &&
                   button.isActiveAndEnabled &&
                   button.IsInteractable() &&
                   button.gameObject.activeInHierarchy;
        }

        private static bool ShouldSelectButton()
        {
            return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) &&
                   SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice ==
                   InputSystemBhv.InputDevice.Keyboard;
        }

        /// <summary>
        /// Prevents speech after the widget is hidden or another screen is stacked on top of the
        /// reset screen.
        /// </summary>
        private static bool CanUpdateDuringEvent()
        {
            if (currentWidget == null || ownerScreen == null || !currentWidget.gameObject.activeInHierarchy)
            {
                return false;
            }

            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                return false;
            }

            ScreenStackBhv.ScreenOrderItem topScreen =
                SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            return topScreen != null && topScreen.m_screenObj == ownerScreen.gameObject;
        }

        private static void LogActionLookupFailure(string reason)
        {
            ModLog.LogWarning2(Dd2Keys.DoomResetCommittedButtonMissingLogPrefix + reason);
            if (loggedActionLookupFailure)
            {
                return;
            }

            loggedActionLookupFailure = true;
            ScreenReaderService.Say(Loc.Get(Dd2Keys.DoomResetActionSpeechFailed));
        }

        private static void Clear()
        {
            currentWidget = null;
            ownerScreen = null;
            primaryButton = null;
            announcedText = string.Empty;
            decisionAnnouncementText = string.Empty;
            shouldRepeatAfterSubtitleCloses = false;
            suppressNextSelectionSpeech = false;
            loggedActionLookupFailure = false;
        }
    }
}
