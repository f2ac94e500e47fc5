/*
 * Turns controller selections, skill inputs, equip toggles and on-demand requests on one character
 * sheet into screen-reader speech, and logs each decision along the way. AnnounceSheetOpened
 * stores the sheet and sets the active flag, and ResetSheet clears them; almost every other entry
 * point checks that state and that the sheet is the topmost screen before it speaks. Selections go
 * through LogSelectableSelection, which checks that the object is inside the sheet and fits the
 * active tab, gets its text from WhatTextResolver and asks a shared SelectionTracker whether to
 * drop a repeat. Equip changes need TrackSkillEquipState to run before the toggle and
 * AnnounceSkillEquipChange after it, because the second compares against the first one's snapshot.
 * Actor details are read through reflected fields down to a data context's list of value
 * providers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;
using AccessibilityAnnouncements;
using App.Text;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Options;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace AltarAccessibility
{
    internal static class CharacterSheetNarrator
    {
        /// <summary>
        /// Shared repeat filter for spoken selections. It is cleared on sheet open, reset, sheet
        /// selection, tab change, a selected-element request and every Speak call, so the next
        /// selection after those is spoken even if its text matches the last one.
        /// </summary>
        private static readonly SelectionTracker s_selectionTracker = new SelectionTracker();
        /// <summary>
        /// The three reflected fields are looked up by name once, when the type initializes. Any of
        /// them can be null if the field is not found. SafeGetFieldValue logs that case and returns
        /// null, so a missing field leads to empty details rather than an exception. The lookup
        /// runs sheet, then sub-object, then DataContextBhv, then provider list.
        /// </summary>
        private static readonly FieldInfo s_uiDataContextField =
            AccessTools.Field(typeof(CharacterSheetUiBhv), StringTable.Text453());
        private static readonly FieldInfo s_subDataContextField =
            AccessTools.Field(typeof(CharacterSheetStatsUiBhv), StringTable.CachedText231());
        private static readonly FieldInfo s_dataProvidersField =
            AccessTools.Field(typeof(DataContextBhv), StringTable.CachedText246());
        /// <summary>
        /// True only after AnnounceSheetOpened receives a non-null sheet, and until ResetSheet
        /// runs. While it is false, selection handling logs and returns without speaking.
        /// </summary>
        private static bool s_controllerContextActive;
        /// <summary>
        /// The sheet currently narrated. Its transform is cached next to it because every
        /// membership check compares against that transform.
        /// </summary>
        private static CharacterSheetUiBhv s_characterSheetUi;
        private static Transform s_characterSheetTransform;

        public static void AnnounceSheetOpened(CharacterSheetUiBhv __instance)
        {
            // A null instance leaves the flag false, so opening with null behaves like a reset
            // without the reset log.
            s_controllerContextActive = __instance != null;
            s_characterSheetUi = __instance;
            s_characterSheetTransform = __instance == null ? null : __instance.transform;
            // Cleared so the first selection on a freshly opened sheet is spoken even if it
            // repeats text from an earlier sheet.
            s_selectionTracker.Clear();
            ModLog.LogNotice(StringTable.Text416() + DescribeTransform(s_characterSheetTransform));
        }

        public static void AnnounceSheetFocused(CharacterSheetUiBhv __instance)
        {
            ModLog.LogNotice(StringTable.Text417() + DescribeTransform(__instance == null ? null : __instance.transform));
        }

        /// <summary>
        /// Drops all sheet state. Afterwards IsCharacterSheetScreenActive returns false and
        /// selection handling only logs.
        /// </summary>
        public static void ResetSheet()
        {
            s_controllerContextActive = false;
            s_characterSheetUi = null;
            s_characterSheetTransform = null;
            s_selectionTracker.Clear();
            ModLog.LogNotice(StringTable.Text418());
        }

        public static void AnnounceSheetSelection(CharacterSheetUiBhv __instance)
        {
            // The tracker is cleared whether or not the context is active, so the next element is
            // always spoken again. This method itself only logs.
            s_selectionTracker.Clear();
            if (!s_controllerContextActive)
            {
                ModLog.LogNotice(StringTable.Text419() + DescribeCharacterSheet(__instance));
                return;
            }

            ModLog.LogNotice(StringTable.Text420() + DescribeCharacterSheet(__instance));
        }

        public static void AnnounceActorTitle(CharacterSheetActorTitleUiBhv __instance)
        {
            // While the sheet is not the topmost screen, for example under a popup, the title is
            // only logged and not spoken.
            if (!IsCharacterSheetScreenActive())
            {
                ModLog.LogNotice(StringTable.Text421() + DescribeTransform(__instance == null ? null : __instance.transform));
                return;
            }

            LogSelectableSelection(__instance == null ? null : __instance.gameObject, SelectableRole.Title);
        }

        public static void AnnounceTab(CharacterSheetTabBhv __instance)
        {
            // Cleared first so that moving back to a tab whose text matches the last spoken text
            // is still announced.
            s_selectionTracker.Clear();
            LogSelectableSelection(__instance == null ? null : __instance.gameObject, SelectableRole.Tab);
        }

        public static void AnnounceSkillButton(CharacterSheetSkillButtonBhv __instance)
        {
            LogSkillInputDebug(StringTable.Text422(), __instance);
            LogSelectableSelection(__instance == null ? null : __instance.gameObject, SelectableRole.Skill);
        }

        /// <summary>
        /// Diagnostic only. It does nothing unless debug mode is on, and has no effect on speech.
        /// </summary>
        public static void LogSkillInput(CharacterSheetSkillButtonBhv __instance, string inputActionName, InputActionDelegateValues delegateValues)
        {
            if (!ModLog.DebugMode)
            {
                return;
            }

            bool controllerModeCvarEnabled = OptionsGame.Instance.ProfileOptions.GetBoolValue(OptionsValue.CONTROLLER_TOGGLE_TOOLTIP);
            // HasInstance is checked before Instance, so Instance is not read when no such
            // singleton exists. The same guard is used for the input device and focus below, which
            // fall back to a placeholder text.
            bool inControllerTooltipMode = SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false) &&
                                           SingletonMonoBehaviour<CommonUiBhv>.Instance.InControllerTooltipMode;
            string activeInputDevice = SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                ? SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice.ToString()
                : StringTable.CachedText282();
            string inputFocus = SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                ? SingletonMonoBehaviour<InputSystemBhv>.Instance.Focus.ToString()
                : StringTable.CachedText282();

            ModLog.LogNotice(string.Format(StringTable.Text423(),
                inputActionName,
                delegateValues.m_started,
                delegateValues.m_performed,
                delegateValues.m_canceled,
                GetSkillButtonName(__instance),
                GetSkillActorGuid(__instance),
                GetSkillSelected(__instance),
                GetSkillValid(__instance),
                controllerModeCvarEnabled,
                inControllerTooltipMode,
                activeInputDevice,
                inputFocus,
                DescribeTransform(__instance == null ? null : __instance.transform)));
        }

        public static void HandleSkillPerformed(CharacterSheetSkillButtonBhv __instance, InputActionDelegateValues delegateValues)
        {
            // Acts only on the performed phase of the input, and only for a valid, selected skill
            // button on the stats tab of the topmost sheet. Started and canceled phases fall
            // through silently.
            if (!delegateValues.m_performed || !CanAnnounceSkillState(__instance) || !__instance.Selected)
            {
                return;
            }

            bool paperDoll = SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false) &&
                             SingletonMonoBehaviour<CommonUiBhv>.Instance.InControllerTooltipMode;
            // In controller tooltip mode the generic resolver text for the skill object is read;
            // otherwise the skill's tooltip text is read. The second argument to Speak only labels
            // the log line.
            string tooltipText = paperDoll
                ? WhatTextResolver.GetText(__instance.gameObject, SelectableRole.Skill)
                : WhatTextResolver.GetSkillTooltipText(__instance);
            string message = paperDoll ? StringTable.Text425() : StringTable.Text424();
            Speak(tooltipText, message);
        }

        /// <summary>
        /// Call this before the game toggles the skill. The snapshot it returns holds the actor,
        /// skill, name and prior equipped state, and AnnounceSkillEquipChange compares the new
        /// state against it. When the state can't be read, SkillUsage.Empty is returned instead.
        /// </summary>
        public static SkillUsage TrackSkillEquipState(CharacterSheetSkillButtonBhv __instance)
        {
            if (!CanReadSkillState(__instance))
            {
                return SkillUsage.Empty;
            }

            // Read before any change so that it records the state before the toggle.
            bool wasEquipped = __instance.ActorInstance.GetCombatSkillEquipped(__instance.SkillId);
            string skillName = WhatTextResolver.GetText(__instance);
            ModLog.LogNotice(string.Format(StringTable.Text426(),
                __instance.SkillId,
                __instance.ActorGuid,
                wasEquipped,
                skillName));
            return new SkillUsage(true, __instance.ActorGuid, __instance.SkillId, skillName, wasEquipped);
        }

        public static void AnnounceSkillEquipChange(CharacterSheetSkillButtonBhv __instance, SkillUsage tooltip)
        {
            // A null snapshot, or one built when the state was unreadable, ends the method without
            // speech.
            if (tooltip == null || !tooltip.IsValid)
            {
                return;
            }

            if (!CanReadSkillState(__instance))
            {
                return;
            }

            // The button now points at a different actor or skill than the snapshot, so comparing
            // equip states would be meaningless. The mismatch is logged and nothing is spoken.
            if (__instance.ActorGuid != tooltip.ActorGuid ||
                __instance.SkillId != tooltip.SkillId)
            {
                ModLog.LogNotice(string.Format(StringTable.Text427(),
                    tooltip.ActorGuid, __instance.ActorGuid, tooltip.SkillId, __instance.SkillId));
                return;
            }

            bool isEquipped = __instance.ActorInstance.GetCombatSkillEquipped(__instance.SkillId);
            // The name captured before the toggle is used unless it was blank, in which case the
            // resolver is asked again now.
            string skillName = string.IsNullOrWhiteSpace(tooltip.SkillName)
                ? WhatTextResolver.GetText(__instance)
                : tooltip.SkillName;
            // Example: WasEquipped false, isEquipped true gives Text429. WasEquipped true,
            // isEquipped false gives Text428. Any unchanged state gives Text430, so a toggle that
            // did nothing still produces speech.
            string key = isEquipped == tooltip.WasEquipped
                ? StringTable.Text430()
                : (isEquipped ? StringTable.Text429() : StringTable.Text428());
            string message = Loc.Get(key, skillName);
            ModLog.LogNotice(string.Format(StringTable.Text431(),
                __instance.SkillId,
                __instance.ActorGuid,
                tooltip.WasEquipped,
                isEquipped,
                message));
            ScreenReaderService.Say(message);
        }

        /// <summary>
        /// Diagnostic only. It counts the skill buttons under the stats panel and logs their input
        /// state, and never speaks.
        /// </summary>
        public static void AnnounceStatsPanel(CharacterSheetStatsUiBhv __instance)
        {
            if (__instance == null)
            {
                ModLog.LogWarning2(StringTable.Text432());
                return;
            }

            CharacterSheetSkillButtonBhv[] skillButtons =
                __instance.GetComponentsInChildren<CharacterSheetSkillButtonBhv>(true);
            int activeSkillButtons = 0;
            int selectableSkillButtons = 0;
            int navigableSkillButtons = 0;
            // The three counters are independent, so one button can add to all, some or none.
            // Example: 4 buttons, 3 active, 2 valid and 1 interactable logs the counts 4, 3, 2 and
            // 1.
            for (int i = 0; i < skillButtons.Length; i++)
            {
                CharacterSheetSkillButtonBhv skillButton = skillButtons[i];
                if (skillButton == null)
                {
                    continue;
                }

                if (skillButton.gameObject.activeInHierarchy)
                {
                    activeSkillButtons++;
                }

                if (skillButton.GetIsValid())
                {
                    selectableSkillButtons++;
                }

                Button buttonComponent = skillButton.GetComponent<Button>();
                if (buttonComponent != null && buttonComponent.interactable)
                {
                    navigableSkillButtons++;
                }
            }

            ModLog.LogNotice(string.Format(StringTable.Text433(),
                DescribeTransform(__instance.transform),
                skillButtons.Length,
                activeSkillButtons,
                selectableSkillButtons,
                navigableSkillButtons));

            // Only buttons active in the hierarchy get a per-button debug line.
            for (int i = 0; i < skillButtons.Length; i++)
            {
                CharacterSheetSkillButtonBhv skillButton = skillButtons[i];
                if (skillButton != null && skillButton.gameObject.activeInHierarchy)
                {
                    LogSkillInputDebug(StringTable.Text434(), skillButton);
                }
            }
        }

        public static void AnnounceCombatItem(CombatInventoryItemBhv __instance)
        {
            LogSelectableSelection(__instance == null ? null : __instance.gameObject, SelectableRole.Inventory);
        }

        public static void AnnounceCombatItemSelected(CombatInventoryItemBhv __instance)
        {
            // The last argument, true, marks this as an explicit selection. It bypasses the repeat
            // filter, and speaks the Text476 message when the object is null or has no readable
            // text.
            LogSelectableSelection(__instance == null ? null : __instance.gameObject, SelectableRole.Inventory, false, true);
        }

        public static void AnnounceTrinketItem(TrinketInventoryItemBhv __instance)
        {
            LogSelectableSelection(__instance == null ? null : __instance.gameObject, SelectableRole.InventoryItemSlot);
        }

        public static void AnnounceRelationshipActor(CharacterSheetRelationshipActorUiBhv __instance)
        {
            LogSelectableSelection(__instance == null ? null : __instance.gameObject, SelectableRole.Relationship);
        }

        public static void AnnounceCosmeticButton(CharacterSheetCosmeticButtonBhv __instance)
        {
            LogSelectableSelection(__instance == null ? null : __instance.gameObject, SelectableRole.Cosmetic);
        }

        /// <summary>
        /// Returns false when the object is not something this sheet handles, so the caller can use
        /// other handling. True means the object was taken here, even if nothing was spoken.
        /// </summary>
        public static bool TryAnnounceGameObject(GameObject selectedObject)
        {
            if (!s_controllerContextActive ||
                selectedObject == null ||
                !IsWithinCharacterSheet(selectedObject.transform) ||
                !IsCharacterSheetScreenActive())
            {
                return false;
            }

            // Relationship actors are claimed but only logged here; their speech comes from
            // AnnounceRelationshipActor.
            if (selectedObject.GetComponent<CharacterSheetRelationshipActorUiBhv>() != null)
            {
                ModLog.LogNotice(StringTable.Text435() + DescribeTransform(selectedObject.transform));
                return true;
            }

            // Searches upward, so a child object of a skill button also gets the skill debug line.
            CharacterSheetSkillButtonBhv skillButton = selectedObject.GetComponentInParent<CharacterSheetSkillButtonBhv>();
            if (skillButton != null)
            {
                LogSkillInputDebug(StringTable.Text436(), skillButton);
            }

            // The true argument allows the resolver text of the parent to be used when the object
            // itself has none.
            LogSelectableSelection(selectedObject, SelectableRole.Fallback, true);
            return true;
        }

        public static void AnnounceSelectedSheetElement(CharacterSheetUiBhv __instance)
        {
            if (__instance == null)
            {
                ModLog.LogWarning2(StringTable.Text437());
                return;
            }

            // The instance must be the same sheet that was opened. A second or stale sheet
            // instance is logged and ignored.
            if (!s_controllerContextActive ||
                s_characterSheetUi != __instance ||
                !IsWithinCharacterSheet(__instance.transform))
            {
                ModLog.LogNotice(StringTable.Text438() + DescribeTransform(__instance.transform));
                return;
            }

            // The tracker is cleared before the view checks, so even a request that is then
            // rejected lets the next selection be spoken again.
            s_selectionTracker.Clear();
            if (!__instance.InTooltipView)
            {
                ModLog.LogNotice(StringTable.Text439() + DescribeTransform(__instance.transform));
                return;
            }

            if (!IsCharacterSheetScreenActive())
            {
                ModLog.LogNotice(StringTable.Text440() + DescribeTransform(__instance.transform));
                return;
            }

            // Reads the event system's current selection rather than anything passed in. A null
            // selection takes the null path in LogSelectableSelection.
            GameObject selectedObject = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            ModLog.LogNotice(StringTable.Text441() + DescribeTransform(__instance.transform) + StringTable.CachedText268() +
                             DescribeTransform(selectedObject == null ? null : selectedObject.transform));
            LogSelectableSelection(selectedObject, SelectableRole.Fallback, true);
        }

        /// <summary>
        /// Returns false only when no sheet context applies, so the caller may try something else.
        /// Once the context applies it returns true, even when the data is missing and only a
        /// fallback message is spoken.
        /// </summary>
        public static bool AnnounceActorDetails()
        {
            if (!s_controllerContextActive || s_characterSheetUi == null || !IsCharacterSheetScreenActive())
            {
                return false;
            }

            DataContextBhv dataContext = GetActiveDataContext();
            if (dataContext == null)
            {
                ModLog.LogWarning2(StringTable.Text442());
                ScreenReaderService.Say(Loc.Get(StringTable.Text443()));
                return true;
            }

            // Each lookup returns an empty string when its key is missing, so the spoken message
            // can contain empty slots instead of failing.
            string characterName = GetContextValueText(dataContext, StringTable.Text444());
            string activeQuirkName = GetContextValueText(dataContext, StringTable.Text445());
            string cosmeticName = GetContextValueText(dataContext, StringTable.Text446());
            string stats = BuildStatsText(dataContext);
            string message = Loc.Get(StringTable.Text447(), characterName, activeQuirkName, cosmeticName, stats);
            ModLog.LogNotice(StringTable.Text448() + DescribeCharacterSheet(s_characterSheetUi) + StringTable.CachedText251() + TextSanitizer.ForLog(message) + StringTable.CachedText252());
            ScreenReaderService.Say(message);
            return true;
        }

        /// <summary>
        /// Returns -1 when there is no run or run manager.
        /// </summary>
        public static int GetQuirkRerollCount()
        {
            return GetNumberOfQuirksRerolls();
        }

        public static void AnnounceQuirkRerolls(int quirkIndex)
        {
            int numberOfRerolls = GetNumberOfQuirksRerolls();
            // A reroll is read only when the index is below the reroll count. Example: count 3
            // with index 2 reads the quirks, and index 3 gives the Text451 message. A count of -1
            // always takes the second path.
            if (quirkIndex >= 0 && numberOfRerolls > quirkIndex)
            {
                string quirks = ReadAllQuirkNames();
                // When no active quirk has readable text, the Text443 message is inserted in place
                // of the list.
                string message = Loc.Get(StringTable.Text449(), string.IsNullOrWhiteSpace(quirks) ? Loc.Get(StringTable.Text443()) : quirks);
                Speak(message, StringTable.Text450());
                return;
            }

            Speak(Loc.Get(StringTable.Text451()), StringTable.Text452());
        }

        private static DataContextBhv GetActiveDataContext()
        {
            // Two reflection hops from the stored sheet. A null at either step returns null, and
            // the last step also returns null if the value is not a DataContextBhv.
            object uiDataContext = SafeGetFieldValue(s_uiDataContextField, s_characterSheetUi, StringTable.Text453());
            if (uiDataContext == null)
            {
                return null;
            }

            return SafeGetFieldValue(s_subDataContextField, uiDataContext, StringTable.CachedText231()) as DataContextBhv;
        }

        /// <summary>
        /// The nine entries are spoken in the order of these calls, and each is skipped when its
        /// value is blank. Example: if only two values exist, the result is the first, the
        /// separator, then the second; with none, the result is an empty string.
        /// </summary>
        private static string BuildStatsText(DataContextBhv dataContext)
        {
            List<string> values = new List<string>();
            AppendContextValue(values, dataContext, StringTable.Text454(), StringTable.CachedText97());
            AppendContextValue(values, dataContext, StringTable.Text455(), StringTable.CachedText100());
            AppendContextValue(values, dataContext, StringTable.Text456(), StringTable.CachedText94());
            AppendContextValue(values, dataContext, StringTable.Text457(), StringTable.CachedText112());
            AppendContextValue(values, dataContext, StringTable.Text458(), StringTable.CachedText103());
            AppendContextValue(values, dataContext, StringTable.Text459(), StringTable.CachedText106());
            AppendContextValue(values, dataContext, StringTable.Text460(), StringTable.CachedText109());
            AppendContextValue(values, dataContext, StringTable.Text461(), StringTable.CachedText118());
            AppendContextValue(values, dataContext, StringTable.Text462(), StringTable.CachedText115());
            string separator = Loc.Get(StringTable.Text463());
            // When the localized separator equals CachedText183, CachedText133 is appended to it.
            // ReadAllQuirkNames applies the same rule.
            if (separator == StringTable.CachedText183())
            {
                separator += StringTable.CachedText133();
            }

            return string.Join(separator, values.ToArray());
        }

        private static void AppendContextValue(List<string> values, DataContextBhv dataContext, string key, string translationKey)
        {
            string value = GetContextValueText(dataContext, key);
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            // The label can be an empty string when the localization singleton is missing. The
            // value is still added, with an empty label.
            string prefix = GetTranslatedText(translationKey);
            values.Add(Loc.Get(StringTable.Text464(), prefix, value));
        }

        private static string GetTranslatedText(string translationKey)
        {
            Localization localization;
            if (!Singleton<Localization>.TryGetInstance(out localization))
            {
                ModLog.LogWarning2(StringTable.Text465() + translationKey);
                return string.Empty;
            }

            // The result is run through the same sanitizer used for log text before it is spoken.
            return TextSanitizer.ForLog(localization.GetString(translationKey, true));
        }

        private static string GetContextValueText(DataContextBhv dataContext, string key)
        {
            IReadDataContextValue value = FindContextValue(dataContext, key);
            if (value == null)
            {
                return string.Empty;
            }

            // The type is checked before the value is read: ints use default ToString, floats use
            // the format string from the table, and everything else is sanitized string text.
            if (value.CurrentDataType == DataContextValue.DataType.INT)
            {
                return value.IntValue.ToString();
            }

            if (value.CurrentDataType == DataContextValue.DataType.FLOAT)
            {
                return value.FloatValue.ToString(StringTable.Text466());
            }

            return TextSanitizer.ForLog(value.StringValue);
        }

        private static IReadDataContextValue FindContextValue(DataContextBhv dataContext, string key)
        {
            if (dataContext == null)
            {
                ModLog.LogWarning2(StringTable.Text467() + key + StringTable.Text468());
                return null;
            }

            // The provider collection is read by reflection each time and nothing is cached, so a
            // later call sees providers that were added after an earlier one.
            IEnumerable providers = SafeGetFieldValue(s_dataProvidersField, dataContext, StringTable.CachedText246()) as IEnumerable;
            if (providers == null)
            {
                ModLog.LogWarning2(StringTable.Text469() + key + StringTable.CachedText128());
                return null;
            }

            // Linear scan in which the first provider whose key equals the requested key wins.
            // Providers that are not IReadDataContextValue are skipped.
            foreach (object providerObject in providers)
            {
                IReadDataContextValue value = providerObject as IReadDataContextValue;
                if (value != null && value.Key == key)
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Turns a missing field, a null instance or an exception from GetValue into a logged
        /// warning and a null result, so the readers above only need null checks.
        /// </summary>
        private static object SafeGetFieldValue(FieldInfo field, object instance, string description)
        {
            if (field == null)
            {
                ModLog.LogWarning2(StringTable.Text470() + description);
                return null;
            }

            if (instance == null)
            {
                ModLog.LogWarning2(StringTable.Text471() + description + StringTable.Text472());
                return null;
            }

            try
            {
                return field.GetValue(instance);
            }
            catch (Exception ex)
            {
                ModLog.LogWarning2(StringTable.Text473() + description + StringTable.CachedText229() + ex.Message);
                return null;
            }
        }

        private static void LogSelectableSelection(GameObject selectedObject, SelectableRole role)
        {
            LogSelectableSelection(selectedObject, role, false, false);
        }

        private static void LogSelectableSelection(GameObject selectedObject, SelectableRole role, bool overrideCharacterSheetContext)
        {
            LogSelectableSelection(selectedObject, role, overrideCharacterSheetContext, false);
        }

        /// <summary>
        /// The gates run in order. With no active context it logs only. A null object logs, and
        /// speaks a fallback only when asserted. An object outside the sheet, or one that does not
        /// match the active tab, logs only. Otherwise the text is resolved, filtered for repeats
        /// and spoken.
        /// </summary>
        private static void LogSelectableSelection(GameObject selectedObject, SelectableRole role, bool overrideCharacterSheetContext, bool assertsSelection)
        {
            if (!s_controllerContextActive)
            {
                ModLog.LogNotice(string.Format(StringTable.Text474(),
                    role,
                    DescribeTransform(selectedObject == null ? null : selectedObject.transform)));
                return;
            }

            if (selectedObject == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text475(), role));
                if (assertsSelection)
                {
                    ScreenReaderService.Say(Loc.Get(StringTable.Text476()));
                }
                return;
            }

            string context = DescribeTransform(selectedObject.transform);
            if (!IsWithinCharacterSheet(selectedObject.transform))
            {
                ModLog.LogNotice(string.Format(StringTable.Text477(),
                    role,
                    context,
                    DescribeTransform(s_characterSheetTransform)));
                return;
            }

            if (!ShouldReadCharacterSheetSelection(selectedObject, role))
            {
                ModLog.LogNotice(string.Format(StringTable.Text478(),
                    role,
                    context,
                    s_characterSheetUi.ActiveTab));
                // ActiveTab is read without a null check. This is reached only after
                // ShouldReadCharacterSheetSelection returns true, and that method returns false
                // for a null sheet except for the Title and Tab roles.
                return;
            }

            string whatText = GetSelectableWhatText(selectedObject, role, overrideCharacterSheetContext);
            ModLog.LogNotice(string.Format(StringTable.Text479(), role, context, whatText));
            if (string.IsNullOrWhiteSpace(whatText))
            {
                // Passive selections with no text clear the tracker, so the next readable element
                // is not filtered against older text. Asserted selections leave it unchanged.
                if (!assertsSelection)
                {
                    s_selectionTracker.Clear();
                }

                ModLog.LogNotice(string.Format(StringTable.Text480(), role, context));
                if (assertsSelection)
                {
                    ScreenReaderService.Say(Loc.Get(StringTable.Text476()));
                }
                return;
            }

            // Asserted selections skip the tracker, so repeating the same request speaks again.
            // Other selections are spoken only when the tracker accepts this instance ID and text
            // pair.
            bool shouldAnnounce = assertsSelection ||
                                  s_selectionTracker.ShouldAnnounce(selectedObject.GetInstanceID(), whatText);
            if (!shouldAnnounce)
            {
                ModLog.LogNotice(string.Format(StringTable.Text481(), role, context, whatText));
                return;
            }

            ModLog.LogNotice(string.Format(StringTable.Text482(), role, context, whatText));
            ScreenReaderService.Say(whatText);
        }

        private static string GetSelectableWhatText(GameObject selectedObject, SelectableRole role, bool overrideCharacterSheetContext)
        {
            // Titles are resolved through the title component rather than the generic object path,
            // and the override flag is ignored for them.
            if (role == SelectableRole.Title)
            {
                return WhatTextResolver.GetText(selectedObject.GetComponent<CharacterSheetActorTitleUiBhv>());
            }

            if (!overrideCharacterSheetContext)
            {
                return WhatTextResolver.GetText(selectedObject, role);
            }

            return GetWhatTextWithSheetFallback(selectedObject, role);
        }

        /// <summary>
        /// Looks only one level up. When the object has no text and its parent is inside the sheet
        /// but is not the sheet root, the parent's text is used, and an empty result stays empty.
        /// </summary>
        private static string GetWhatTextWithSheetFallback(GameObject selectedObject, SelectableRole role)
        {
            string whatText = WhatTextResolver.GetText(selectedObject, role);
            if (!string.IsNullOrWhiteSpace(whatText))
            {
                return whatText;
            }

            Transform parent = selectedObject.transform.parent;
            // Stopping at the sheet root keeps a selection from reading out the whole sheet's
            // text.
            if (parent == null || parent == s_characterSheetTransform || !IsWithinCharacterSheet(parent))
            {
                return string.Empty;
            }

            string ancestorText = WhatTextResolver.GetText(parent.gameObject, role);
            if (!string.IsNullOrWhiteSpace(ancestorText))
            {
                ModLog.LogNotice(StringTable.Text483() + DescribeTransform(selectedObject.transform) +
                                 StringTable.Text484() + DescribeTransform(parent));
            }

            return ancestorText;
        }

        private static GameObject GetActiveCharacterSheetTabPanel()
        {
            if (s_characterSheetUi == null)
            {
                return s_characterSheetTransform == null ? null : s_characterSheetTransform.gameObject;
            }

            // When the active tab has no panel, the whole sheet is used, which widens the fallback
            // check to any object in the sheet.
            GameObject tabPanel = s_characterSheetUi.GetTabPanel(s_characterSheetUi.ActiveTab);
            return tabPanel == null ? s_characterSheetTransform.gameObject : tabPanel;
        }

        /// <summary>
        /// The checks are ordered, and the first match decides. Titles and tabs always pass.
        /// Tooltip view accepts anything inside the sheet. Quirk, skill and combat item objects
        /// need the stats tab. Trinkets also pass while an item slot is being chosen. Relationships
        /// need their tab, cosmetics need the bonus moves tab, and anything else must sit under the
        /// active tab's panel.
        /// </summary>
        private static bool ShouldReadCharacterSheetSelection(GameObject selectedObject, SelectableRole role)
        {
            if (role == SelectableRole.Title || role == SelectableRole.Tab)
            {
                return true;
            }

            if (s_characterSheetUi == null || selectedObject == null)
            {
                return false;
            }

            if (s_characterSheetUi.InTooltipView)
            {
                return IsWithinCharacterSheet(selectedObject.transform);
            }

            // The quirk check comes before the component checks, so a quirk nested under another
            // tracked component is judged as a quirk.
            if (IsWithinQuirkPanel(selectedObject))
            {
                return s_characterSheetUi.ActiveTab == CharacterSheetUiBhv.Tab.Stats;
            }

            if (selectedObject.GetComponentInParent<CharacterSheetSkillButtonBhv>(true) != null ||
                selectedObject.GetComponentInParent<CombatInventoryItemBhv>(true) != null)
            {
                return s_characterSheetUi.ActiveTab == CharacterSheetUiBhv.Tab.Stats;
            }

            if (selectedObject.GetComponentInParent<TrinketInventoryItemBhv>(true) != null)
            {
                return s_characterSheetUi.ActiveTab == CharacterSheetUiBhv.Tab.Stats ||
                       (SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false) &&
                        SingletonMonoBehaviour<CommonUiBhv>.Instance.IsSelectingItemSlot);
            }

            if (selectedObject.GetComponentInParent<CharacterSheetRelationshipActorUiBhv>(true) != null)
            {
                return s_characterSheetUi.ActiveTab == CharacterSheetUiBhv.Tab.Relationships;
            }

            if (selectedObject.GetComponentInParent<CharacterSheetCosmeticButtonBhv>(true) != null)
            {
                return s_characterSheetUi.ActiveTab == CharacterSheetUiBhv.Tab.BonusMoves;
            }

            GameObject activePanel = GetActiveCharacterSheetTabPanel();
            return IsSameOrChildOf(selectedObject.transform, activePanel == null ? null : activePanel.transform);
        }

        private static bool IsWithinQuirkPanel(GameObject selectedObject)
        {
            if (selectedObject == null)
            {
                return false;
            }

            // Walks up the ancestors and stops before the sheet root, so neither the root nor
            // anything above it is matched by name.
            for (Transform transform = selectedObject.transform; transform != null && transform != s_characterSheetTransform; transform = transform.parent)
            {
                if (transform.name == StringTable.Text485())
                {
                    return true;
                }
            }

            return false;
        }

        private static int GetNumberOfQuirksRerolls()
        {
            if (!SingletonMonoBehaviour<RunBhv>.HasInstance(false) ||
                SingletonMonoBehaviour<RunBhv>.Instance.RunManager == null)
            {
                ModLog.LogWarning2(StringTable.Text486());
                // -1 acts as a no-data marker, and AnnounceQuirkRerolls treats it as zero rerolls
                // available.
                return -1;
            }

            return SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetNumberOfQuirksRerolls();
        }

        private static string ReadAllQuirkNames()
        {
            if (s_characterSheetTransform == null)
            {
                return string.Empty;
            }

            List<string> quirks = new List<string>();
            // Includes inactive quirks in the search, then skips those inactive in the hierarchy.
            // Text is collected in hierarchy order, and duplicates are dropped.
            CharacterSheetQuirkBhv[] quirkBhvs = s_characterSheetTransform.GetComponentsInChildren<CharacterSheetQuirkBhv>(true);
            for (int i = 0; i < quirkBhvs.Length; i++)
            {
                CharacterSheetQuirkBhv quirk = quirkBhvs[i];
                if (quirk == null || !quirk.gameObject.activeInHierarchy)
                {
                    continue;
                }

                string what = WhatTextResolver.GetText(quirk.gameObject, SelectableRole.Quirk);
                AppendSpeechLine(quirks, what);
            }

            string separator = Loc.Get(StringTable.Text463());
            if (separator == StringTable.CachedText183())
            {
                separator += StringTable.CachedText133();
            }

            return string.Join(separator, quirks.ToArray());
        }

        /// <summary>
        /// Skips blank text and exact duplicates, so two quirks with the same text are read once.
        /// </summary>
        private static void AppendSpeechLine(List<string> lines, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i] == text)
                {
                    return;
                }
            }

            lines.Add(text);
        }

        /// <summary>
        /// Blank text returns before the tracker is cleared, so nothing changes. The second
        /// parameter only labels the log line and is never spoken.
        /// </summary>
        private static void Speak(string message, string emptyMessage)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            s_selectionTracker.Clear();
            ModLog.LogNotice(StringTable.Text487() + emptyMessage + StringTable.CachedText251() + TextSanitizer.ForLog(message) + StringTable.CachedText252());
            ScreenReaderService.Say(message);
        }

        /// <summary>
        /// Allows reads in more cases than CanAnnounceSkillState. It does not require a valid
        /// button, and when the sheet is not the topmost screen it defers to
        /// LoadoutAnnouncer.IsActive instead of refusing. It does require an actor instance,
        /// because the callers query equip state on it.
        /// </summary>
        private static bool CanReadSkillState(CharacterSheetSkillButtonBhv skillButton)
        {
            if (!s_controllerContextActive || s_characterSheetUi == null || s_characterSheetTransform == null)
            {
                return false;
            }

            if (skillButton == null)
            {
                ModLog.LogWarning2(StringTable.Text488());
                return false;
            }

            if (string.IsNullOrWhiteSpace(skillButton.SkillId))
            {
                ModLog.LogWarning2(StringTable.Text489() + DescribeTransform(skillButton.transform));
                return false;
            }

            if (skillButton.ActorInstance == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text490(), skillButton.SkillId, skillButton.ActorGuid));
                return false;
            }

            if (!IsWithinCharacterSheet(skillButton.transform))
            {
                ModLog.LogNotice(StringTable.Text491() + DescribeTransform(skillButton.transform));
                return false;
            }

            // Lets equip tracking work while another screen that is announcing loadouts is on top
            // of the sheet.
            if (!IsCharacterSheetScreenActive())
            {
                return LoadoutAnnouncer.IsActive;
            }

            return s_characterSheetUi.ActiveTab == CharacterSheetUiBhv.Tab.Stats;
        }

        /// <summary>
        /// Stricter check for tooltip speech. The button must be valid and the sheet must be the
        /// topmost screen on the stats tab.
        /// </summary>
        private static bool CanAnnounceSkillState(CharacterSheetSkillButtonBhv skillButton)
        {
            if (!s_controllerContextActive || s_characterSheetUi == null || s_characterSheetTransform == null)
            {
                return false;
            }

            if (skillButton == null)
            {
                ModLog.LogWarning2(StringTable.Text492());
                return false;
            }

            if (string.IsNullOrWhiteSpace(skillButton.SkillId))
            {
                ModLog.LogWarning2(StringTable.Text493() + DescribeTransform(skillButton.transform));
                return false;
            }

            if (!skillButton.GetIsValid())
            {
                ModLog.LogNotice(string.Format(StringTable.Text494(), skillButton.SkillId, skillButton.ActorGuid));
                return false;
            }

            if (!IsWithinCharacterSheet(skillButton.transform))
            {
                ModLog.LogNotice(StringTable.Text495() + DescribeTransform(skillButton.transform));
                return false;
            }

            return IsCharacterSheetScreenActive() && s_characterSheetUi.ActiveTab == CharacterSheetUiBhv.Tab.Stats;
        }

        private static void LogSkillInputDebug(string source, CharacterSheetSkillButtonBhv skillButton)
        {
            if (skillButton == null)
            {
                ModLog.LogWarning2(StringTable.Text496() + source + StringTable.Text497());
                return;
            }

            // Button derives from Selectable, so selectable is the same object or null. Missing
            // components log placeholder texts instead of throwing.
            Button button = skillButton.GetComponent<Button>();
            Selectable selectable = button == null ? null : button;
            string buttonInteractable = button == null ? StringTable.Text498() : button.interactable.ToString();
            string navigationMode = selectable == null ? StringTable.Text499() : selectable.navigation.mode.ToString();

            ModLog.LogNotice(string.Format(StringTable.Text500(),
                source,
                DescribeTransform(skillButton.transform),
                skillButton.SkillId ?? StringTable.CachedText289(),
                skillButton.ActorGuid,
                skillButton.Selected,
                skillButton.GetIsValid(),
                skillButton.gameObject.activeSelf,
                skillButton.gameObject.activeInHierarchy,
                buttonInteractable,
                navigationMode));
        }

        /// <summary>
        /// Each getter below returns the CachedText289 placeholder for a null button, so the debug
        /// format call never dereferences null.
        /// </summary>
        private static string GetSkillButtonName(CharacterSheetSkillButtonBhv skillButton)
        {
            return skillButton == null ? StringTable.CachedText289() : skillButton.SkillId ?? StringTable.CachedText289();
        }

        private static string GetSkillActorGuid(CharacterSheetSkillButtonBhv skillButton)
        {
            return skillButton == null ? StringTable.CachedText289() : skillButton.ActorGuid.ToString();
        }

        private static string GetSkillSelected(CharacterSheetSkillButtonBhv skillButton)
        {
            return skillButton == null ? StringTable.CachedText289() : skillButton.Selected.ToString();
        }

        private static string GetSkillValid(CharacterSheetSkillButtonBhv skillButton)
        {
            return skillButton == null ? StringTable.CachedText289() : skillButton.GetIsValid().ToString();
        }

        /// <summary>
        /// Always false when no sheet is stored, so every check that relies on it fails closed
        /// after ResetSheet.
        /// </summary>
        private static bool IsWithinCharacterSheet(Transform transform)
        {
            if (transform == null || s_characterSheetTransform == null)
            {
                return false;
            }

            return transform == s_characterSheetTransform || transform.IsChildOf(s_characterSheetTransform);
        }

        private static bool IsSameOrChildOf(Transform transform, Transform parent)
        {
            if (transform == null || parent == null)
            {
                return false;
            }

            return transform == parent || transform.IsChildOf(parent);
        }

        /// <summary>
        /// Compares the topmost screen's own transform with the stored sheet transform. A sheet
        /// that is only a child of the top screen does not count as active.
        /// </summary>
        private static bool IsCharacterSheetScreenActive()
        {
            if (!s_controllerContextActive || s_characterSheetTransform == null)
            {
                return false;
            }

            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                ModLog.LogNotice(StringTable.Text501());
                return false;
            }

            ScreenStackBhv.ScreenOrderItem topScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            if (topScreen == null || topScreen.m_screenObj == null)
            {
                ModLog.LogNotice(StringTable.Text502());
                return false;
            }

            Transform topScreenTransform = topScreen.m_screenObj.transform;
            bool isCharacterSheet = topScreenTransform == s_characterSheetTransform;
            if (!isCharacterSheet)
            {
                // Only a mismatch is logged, with both paths, to show which screen is covering the
                // sheet.
                ModLog.LogNotice(StringTable.Text503() + DescribeTransform(topScreenTransform) + StringTable.Text504() + DescribeTransform(s_characterSheetTransform));
            }

            return isCharacterSheet;
        }

        /// <summary>
        /// A sheet is identified in logs by its actor GUID, or by the placeholder when it is null.
        /// </summary>
        private static string DescribeCharacterSheet(CharacterSheetUiBhv sheet)
        {
            return sheet == null ? StringTable.CachedText289() : sheet.ActorGuid.ToString();
        }

        private static string DescribeTransform(Transform transform)
        {
            return TransformPaths.GetPath(transform);
        }
    }
}
