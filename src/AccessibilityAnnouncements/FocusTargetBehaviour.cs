/*
 * Turns focused UI elements into screen-reader text and drives speech for the torch completion
 * widget. ElementTextResolver starts at a focused GameObject and tries a fixed order of component
 * checks: inventory filter, native text marker, uninteractable reward item, character sheet skill
 * button, click-bound button, then generic selectable text. The first match wins. NativeTextMarker
 * stores a speech kind and text on an element and forwards move input for navigable elements to
 * FocusNavigator. TorchCompletionAccessibility shares static state: AnnounceTorchCompletion fills
 * a pending boss/flame list that ReadTorchCompletion later speaks. It also resets the queue that
 * stops reward items inside the widget from being spoken twice.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;
using AltarAccessibility;
using Assets.Code.Boss;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Map.Generation;
using Assets.Code.Profile;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Widgets;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using BepInEx.Logging;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using HarmonyLib;
using KingdomAccessibility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AccessibilityAnnouncements
{
    /// <summary>
    /// Resolves visible name and description text for a UI element that represents
    /// an item, inventory slot, or button.
    /// </summary>
    internal static class ElementTextResolver
    {
        /// <summary>
        /// Reflection handle to the reward item's private m_item field; stays null if the field is
        /// not found, which GetItemDefinition checks before every read.
        /// </summary>
        private static readonly FieldInfo itemField = AccessTools.Field(
            typeof(UninteractableRewardItemBhv),
            "m_item");

        /// <summary>
        /// Returns empty text for a null object or one outside a widget. Otherwise the order of the
        /// checks below decides the result: an object under both an InventoryFilterBhv and a
        /// NativeTextMarker reads as a filter. The true argument makes each parent search include
        /// inactive components.
        /// </summary>
        public static string GetElementSpeech(GameObject obj)
        {
            if (obj == null || !FocusNavigator.IsWithinWidget(obj))
            {
                return string.Empty;
            }

            InventoryFilterBhv filter = obj.GetComponentInParent<InventoryFilterBhv>(true);
            if (filter != null)
            {
                // Memory filters speak the mod's own label instead of the filter reader's text.
                if (IsMemoryInventoryFilter(filter))
                {
                    return Loc.Get(InventoryArchiveLabelIds.Memories);
                }

                return InventoryFilterReader.ReadInventoryFilter(filter);
            }

            NativeTextMarker selectable = obj.GetComponentInParent<NativeTextMarker>(true);
            if (selectable != null)
            {
                // Navigable markers speak their stored native text. The BossName id passed on
                // failure only appears in the log, because NoTextLabel always speaks the common
                // no-text string.
                if (selectable.Kind == ElementKind.Navigable)
                {
                    if (!string.IsNullOrWhiteSpace(selectable.NativeText))
                    {
                        return TextSanitizer.ForLog(selectable.NativeText);
                    }

                    return NoTextLabel(AccessibleUiLabelIds.BossName);
                }

                // Non-navigable markers read slot content from the marker's own GameObject, which
                // may be a parent of the focused object.
                string selectableText = ItemSlotContentTextResolver.GetText(selectable.gameObject);
                if (!string.IsNullOrWhiteSpace(selectableText))
                {
                    return selectableText;
                }

                return NoTextLabel(InventoryItemLabelIds.Item);
            }

            UninteractableRewardItemBhv uninteractableReward = obj.GetComponentInParent<UninteractableRewardItemBhv>(true);
            if (uninteractableReward != null)
            {
                return GetUninteractableRewardItemText(uninteractableReward);
            }

            CharacterSheetSkillButtonBhv characterSheetButton = obj.GetComponentInParent<CharacterSheetSkillButtonBhv>(true);
            if (characterSheetButton != null)
            {
                string characterSheetText = ItemSlotContentTextResolver.GetCharacterSheetSkillText(characterSheetButton);
                if (!string.IsNullOrWhiteSpace(characterSheetText))
                {
                    return characterSheetText;
                }

                return NoTextLabel(CharacterSheetLabelIds.Skill);
            }

            // A button with a screen click binding speaks the game's generic button string rather
            // than its own contents; without the localization singleton it falls back to the
            // no-text label.
            Button button = obj.GetComponentInParent<Button>(true);
            if (FocusNavigator.HasScreenClickBinding(button))
            {
                Assets.Code.Locale.Localization localization;
                if (!Singleton<Assets.Code.Locale.Localization>.TryGetInstance(out localization))
                {
                    return NoTextLabel(UiLabelIds.Button);
                }

                return TextSanitizer.ForLog(
                    localization.GetString(VanillaLocalizationKeys.UiButton, true));
            }

            string contentText;
            // Last resort; anything unmatched so far yields empty text, which the caller gets
            // instead of a no-text label.
            if (SelectableTextReader.TryReadSelectableText(obj, out contentText))
            {
                return contentText;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns true if any one of the filter's item types is MEMORY, so a filter mixing
        /// memories with other types still counts as a memory filter.
        /// </summary>
        private static bool IsMemoryInventoryFilter(InventoryFilterBhv filter)
        {
            if (filter == null)
            {
                return false;
            }

            foreach (ItemType itemType in filter.ItemTypes)
            {
                if (itemType == ItemType.MEMORY)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the title, then the description speech, joined by newlines. AppendNonEmpty drops
        /// blank and repeated parts, so if the speech equals the title only one line remains.
        /// </summary>
        private static string GetUninteractableRewardItemText(UninteractableRewardItemBhv rewardItem)
        {
            ItemDefinition item = GetItemDefinition(rewardItem);
            if (item == null)
            {
                return NoTextLabel(InventoryItemLabelIds.Item);
            }

            List<string> parts = new List<string>();
            AppendNonEmpty(parts, ItemDescription.GetTitle(item, 0));

            // Built with level 0 and the seventh flag true; the torch completion reader builds its
            // description with -1 and false in those positions.
            string description = ItemDescription.GetDescription(
                item,
                0,
                false,
                0,
                false,
                false,
                true,
                true,
                true,
                null);

            AppendNonEmpty(parts, ItemSkillSpeech.GetItemSpeech(item, description));

            return string.Join(Environment.NewLine, parts.ToArray());
        }

        private static ItemDefinition GetItemDefinition(UninteractableRewardItemBhv rewardItem)
        {
            // The same warning is logged when rewardItem is null, not only when the field is
            // missing.
            if (itemField == null || rewardItem == null)
            {
                ModLog.LogWarning2("UninteractableRewardItemBhv.m_item reflection field was not found.");
                return null;
            }

            // Any reflection failure is logged and treated like a missing item, so the caller
            // falls back to the no-text label.
            try
            {
                return itemField.GetValue(rewardItem) as ItemDefinition;
            }
            catch (Exception exception)
            {
                ModLog.LogWarning2(
                    "Could not read UninteractableRewardItemBhv item | errorType="
                    + exception.GetType().Name + " | error=" + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Sanitizes before the duplicate check, so duplicates are found by exact match of
        /// sanitized text.
        /// </summary>
        private static void AppendNonEmpty(List<string> parts, string text)
        {
            string value = TextSanitizer.ForLog(text);
            if (!string.IsNullOrWhiteSpace(value) && !parts.Contains(value))
            {
                parts.Add(value);
            }
        }

        /// <summary>
        /// The label goes only into the warning log; the spoken result is always the common no-text
        /// string.
        /// </summary>
        private static string NoTextLabel(string label)
        {
            ModLog.LogWarning2("UI content had no accessible text | fallback=" + label);
            return Loc.Get(CommonLabelIds.NoText);
        }
    }

    /// <summary>
    /// Carries the speech kind and native text of a selectable element.
    /// </summary>
    internal sealed class NativeTextMarker : MonoBehaviour, IMoveHandler
    {
        /// <summary>
        /// Holds the enum's default value until Configure is called.
        /// </summary>
        private ElementKind kind;
        /// <summary>
        /// Never null: both setters replace null with an empty string.
        /// </summary>
        private string nativeText = string.Empty;
        private bool ownsSelectable;

        internal ElementKind Kind
        {
            get { return this.kind; }
            private set { this.kind = value; }
        }

        internal string NativeText
        {
            get { return this.nativeText; }
            private set { this.nativeText = value; }
        }

        internal bool OwnsSelectable
        {
            get { return this.ownsSelectable; }
            private set { this.ownsSelectable = value; }
        }

        /// <summary>
        /// Sets all three values at once; a null text is stored as empty.
        /// </summary>
        internal void Configure(ElementKind elementKind, string text, bool ownsTarget)
        {
            Kind = elementKind;
            NativeText = text ?? string.Empty;
            OwnsSelectable = ownsTarget;
        }

        /// <summary>
        /// Replaces only the text, keeping the kind and the ownership flag set by Configure.
        /// </summary>
        internal void SetNativeText(string text)
        {
            NativeText = text ?? string.Empty;
        }

        /// <summary>
        /// The EventSystem calls this for navigation input on the selected object; only navigable
        /// markers pass the move to FocusNavigator, others ignore it.
        /// </summary>
        public void OnMove(AxisEventData eventData)
        {
            if (Kind == ElementKind.Navigable)
            {
                FocusNavigator.OnMove(this, eventData);
            }
        }
    }

    /// <summary>
    /// Summarizes the Infernal Trial victory-stage completion widget. Boss names and
    /// item descriptions are resolved from the game's own catalogs before speech.
    /// </summary>
    internal static class TorchCompletionAccessibility
    {
        /// <summary>
        /// Immutable pair of already-resolved boss and flame names waiting to be spoken.
        /// </summary>
        private sealed class BossFlameEntry
        {
            private readonly string bossName;
            private readonly string flameName;

            public BossFlameEntry(string bossName, string flameName)
            {
                this.bossName = bossName;
                this.flameName = flameName;
            }

            public string BossName
            {
                get { return this.bossName; }
            }

            public string FlameName
            {
                get { return this.flameName; }
            }
        }

        /// <summary>
        /// Localization key for the completion title; if it cannot be resolved, ReadTorchCompletion
        /// skips the whole summary.
        /// </summary>
        private const string CompletionStatusId = "infernal_torch_boss_completion_title";

        /// <summary>
        /// Private widget lists read by reflection; a null handle makes GetTargets return an empty
        /// list, so the counts become zero.
        /// </summary>
        private static readonly FieldInfo bossFlamesField = AccessTools.Field(
            typeof(TorchCompletionWidgetBhv),
            "m_BossFlames");

        private static readonly FieldInfo taskRowsField = AccessTools.Field(
            typeof(TorchCompletionWidgetBhv),
            "m_TaskRows");

        private static readonly FieldInfo itemField = AccessTools.Field(
            typeof(UninteractableRewardItemBhv),
            "m_item");

        /// <summary>
        /// Filled by AnnounceTorchCompletion and read by ReadTorchCompletion; being static, it
        /// keeps its entries until the next AnnounceTorchCompletion clears it.
        /// </summary>
        private static readonly List<BossFlameEntry> pendingCompletions = new List<BossFlameEntry>();
        /// <summary>
        /// Suppresses repeated reward-item speech, keyed by instance id and text; reset on each
        /// AnnounceTorchCompletion.
        /// </summary>
        private static readonly AnnouncementQueue totalAnnouncement = new AnnouncementQueue();

        /// <summary>
        /// Clears shared state first, so an early return leaves nothing pending. It then checks
        /// every valley boss against every infernal flame. A pair is kept when the profile says the
        /// boss has that flame and the flame has not been viewed. For example, 3 bosses and 2
        /// flames make 6 checks. A pair is dropped if either name resolves blank.
        /// </summary>
        public static void AnnounceTorchCompletion(TorchCompletionWidgetBhv widget)
        {
            pendingCompletions.Clear();
            totalAnnouncement.Reset();

            if (widget == null
                || !SingletonMonoBehaviour<ProfileBhv>.HasInstance(false)
                || !SingletonMonoBehaviour<Library<string, BossDefinition>>.HasInstance(false)
                || !SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.HasInstance(false)
                || !SingletonMonoBehaviour<Library<string, ItemDefinition>>.HasInstance(false))
            {
                return;
            }

            ProfileInstance profile = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile();
            if (profile == null)
            {
                return;
            }

            List<BossDefinition> valleyBosses = GetValleyBossDefinitions();
            List<ItemDefinition> infernalFlames = GetInfernalFlameDefinitions();

            for (int bossIndex = 0; bossIndex < valleyBosses.Count; bossIndex++)
            {
                BossDefinition boss = valleyBosses[bossIndex];
                if (boss == null)
                {
                    continue;
                }

                for (int flameIndex = 0; flameIndex < infernalFlames.Count; flameIndex++)
                {
                    ItemDefinition flame = infernalFlames[flameIndex];
                    if (flame == null
                        || !profile.GetDoesBossHaveVictoryStageCoachFlameItemId(boss.m_Id, flame.m_id)
                        || profile.IsBossVictoryStageCoachFlameViewed(boss.m_Id, flame.m_id))
                    {
                        continue;
                    }

                    string bossName = GetBossAccessibleName(boss);
                    string flameName = GetFlameAccessibleName(flame);
                    if (!string.IsNullOrWhiteSpace(bossName) && !string.IsNullOrWhiteSpace(flameName))
                    {
                        pendingCompletions.Add(new BossFlameEntry(bossName, flameName));
                    }
                }
            }
        }

        /// <summary>
        /// Speaks a summary of the title and the boss-flame and task-row counts, then one line per
        /// pending entry, then moves focus. If the title is missing, it reports a problem and still
        /// focuses, but pending entries are not spoken.
        /// </summary>
        public static void ReadTorchCompletion(TorchCompletionWidgetBhv widget)
        {
            if (widget == null)
            {
                return;
            }

            int bossFlameTargetCount = GetCount(bossFlamesField, widget);
            int taskRowTargetCount = GetCount(taskRowsField, widget);
            string status = GetLocalizedTextOrEmpty(CompletionStatusId);
            if (string.IsNullOrWhiteSpace(status))
            {
                ReportProblem("Valley completion widget had no localized title.");
                FocusFirstTarget(widget);
                return;
            }

            ScreenReaderService.Say(Loc.Get(
                InfernalTrialLabelIds.ValleyCompletionSummary,
                status,
                bossFlameTargetCount,
                taskRowTargetCount));

            for (int i = 0; i < pendingCompletions.Count; i++)
            {
                BossFlameEntry completion = pendingCompletions[i];
                ScreenReaderService.Say(Loc.Get(
                    InfernalTrialLabelIds.ValleyCompletionItem,
                    completion.BossName,
                    completion.FlameName));
            }

            FocusFirstTarget(widget);
        }
        /// <summary>
        /// Acts only on reward items inside a TorchCompletionWidgetBhv. Content is spoken only when
        /// the queue accepts this instance id and text pair.
        /// </summary>
        public static void AnnounceFocusedRewardItem(UninteractableRewardItemBhv rewardItem)
        {
            if (rewardItem == null || rewardItem.GetComponentInParent<TorchCompletionWidgetBhv>(true) == null)
            {
                return;
            }

            string content = GetRewardItemAccessibleText(GetRewardItemDefinition(rewardItem));
            if (string.IsNullOrWhiteSpace(content))
            {
                ReportProblem("Infernal pending-reward item had no accessible reading text.");
                return;
            }

            if (totalAnnouncement.TryMarkAnnounced(rewardItem.GetInstanceID(), content))
            {
                ScreenReaderService.Say(content);
            }
        }
        private static string GetFlameAccessibleName(ItemDefinition flame)
        {
            if (flame == null)
            {
                return string.Empty;
            }

            return TextSanitizer.ForLog(ItemDescription.GetTitle(flame, 0));
        }

        /// <summary>
        /// Returns the item's description speech followed by one status per valley boss, joined by
        /// spaces. For a description D and bosses A (has the flame) and B (does not), the result is
        /// D, then the complete status for A, then the missing status for B. Any boss with a blank
        /// name empties the whole result, and the caller then reports a problem.
        /// </summary>
        private static string GetRewardItemAccessibleText(ItemDefinition item)
        {
            if (item == null
                || !SingletonMonoBehaviour<ProfileBhv>.HasInstance(false)
                || !SingletonMonoBehaviour<Library<string, BossDefinition>>.HasInstance(false))
            {
                return string.Empty;
            }

            ProfileInstance profile = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile();
            if (profile == null)
            {
                return string.Empty;
            }

            string description = GetItemDescriptionSpeech(item);
            if (string.IsNullOrWhiteSpace(description))
            {
                return string.Empty;
            }

            List<string> statuses = new List<string>();
            statuses.Add(description);

            List<BossDefinition> bosses = GetValleyBossDefinitions();
            for (int i = 0; i < bosses.Count; i++)
            {
                BossDefinition boss = bosses[i];
                string bossName = GetBossAccessibleName(boss);
                if (boss == null || string.IsNullOrWhiteSpace(bossName))
                {
                    return string.Empty;
                }

                bool hasFlameForBoss = profile
                    .GetDoesBossHaveVictoryStageCoachFlameItemId(boss.m_Id, item.m_id);
                statuses.Add(GetBossCompletionStatus(bossName, hasFlameForBoss));
            }

            return string.Join(" ", statuses.ToArray());
        }

        private static string GetBossCompletionStatus(string bossName, bool completed)
        {
            if (!completed)
            {
                return Loc.Get(InfernalTrialLabelIds.RequiredBossMissing, bossName);
            }

            return Loc.Get(InfernalTrialLabelIds.RequiredBossComplete, bossName);
        }

        /// <summary>
        /// Acts only when the active input device equals the enum's default value. Automatic
        /// navigation is set off on the target's parent, or on the widget if the target has no
        /// parent, before the target is selected.
        /// </summary>
        private static void FocusFirstTarget(TorchCompletionWidgetBhv widget)
        {
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != default(InputSystemBhv.InputDevice))
            {
                return;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                ModLog.LogWarning2("Cannot focus valley completion target because EventSystem.current is null.");
                return;
            }

            UninteractableRewardItemBhv target = GetFirstTarget(widget);
            if (target == null)
            {
                ModLog.LogNotice("Valley completion widget had no direct statement item to focus.");
                return;
            }

            SelectableNavigation.SetAutomaticNavigationInChildren(
                target.transform.parent == null ? widget.gameObject : target.transform.parent.gameObject,
                "infernal_stage_completion",
                false);
            eventSystem.SetSelectedGameObject(target.gameObject);
            ModLog.LogNotice("InfernalCompletionFocusApplied | selected=" + GetHierarchyPath(target.transform));
        }

        /// <summary>
        /// Returns the first non-null boss-flame object that carries an UninteractableRewardItemBhv
        /// on itself; child objects are not searched.
        /// </summary>
        private static UninteractableRewardItemBhv GetFirstTarget(TorchCompletionWidgetBhv widget)
        {
            List<GameObject> orderedTargets = GetTargets(bossFlamesField, widget);
            for (int i = 0; i < orderedTargets.Count; i++)
            {
                GameObject target = orderedTargets[i];
                if (target == null)
                {
                    continue;
                }

                UninteractableRewardItemBhv rewardItem = target.GetComponent<UninteractableRewardItemBhv>();
                if (rewardItem != null)
                {
                    return rewardItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps library order, which sets the order of bosses in both the pending list and the
        /// per-boss statuses.
        /// </summary>
        private static List<BossDefinition> GetValleyBossDefinitions()
        {
            List<BossDefinition> result = new List<BossDefinition>();
            Library<string, BossDefinition> library = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance;
            for (int index = 0; index < library.GetNumberOfLibraryElements(); index++)
            {
                BossDefinition boss = library.GetLibraryElementAtIndex(index);
                if (boss != null && boss.m_SelectBiomeType == Assets.Code.Map.Generation.Biome.BiomeType.VALLEY)
                {
                    result.Add(boss);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list if the track or its unlocks are missing. For each unlock it adds
        /// the items tied to that unlock id that are not hidden from the collection, so an unlock
        /// id listed twice adds its items twice.
        /// </summary>
        private static List<ItemDefinition> GetInfernalFlameDefinitions()
        {
            List<ItemDefinition> result = new List<ItemDefinition>();
            UnlockTrackDefinition track = SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance
                .GetLibraryElement(InfernalTrialReferences.UnlockTrackId);
            if (track == null || track.Unlocks == null)
            {
                return result;
            }

            Library<string, ItemDefinition> itemLibrary = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance;
            foreach (UnlockDefinition unlock in track.Unlocks)
            {
                if (unlock == null)
                {
                    continue;
                }

                IReadOnlyList<ItemDefinition> items = itemLibrary.GetLibraryElements(item =>
                {
                    return item.m_UnlockId == unlock.m_Id && !item.m_hideInCollection;
                });
                if (items != null)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        result.Add(items[i]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up the key made from the boss id plus ".name"; for id x the key is x.name.
        /// </summary>
        private static string GetBossAccessibleName(BossDefinition boss)
        {
            if (boss == null)
            {
                return string.Empty;
            }

            return GetLocalizedTextOrEmpty(boss.m_Id + ".name");
        }

        /// <summary>
        /// Returns empty for a null item; otherwise the description is passed through
        /// ItemSkillSpeech to produce the spoken form.
        /// </summary>
        private static string GetItemDescriptionSpeech(ItemDefinition item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            string description = ItemDescription.GetDescription(
                item,
                -1,
                false,
                0,
                false,
                false,
                false,
                true,
                true,
                null);
            return ItemSkillSpeech.GetItemSpeech(item, description);
        }

        /// <summary>
        /// Unlike ElementTextResolver's reader, this returns null silently when the field or item
        /// is missing and logs only a reflection failure.
        /// </summary>
        private static ItemDefinition GetRewardItemDefinition(UninteractableRewardItemBhv rewardItem)
        {
            if (rewardItem == null || itemField == null)
            {
                return null;
            }

            try
            {
                return itemField.GetValue(rewardItem) as ItemDefinition;
            }
            catch (Exception exception)
            {
                ModLog.LogWarning2("Could not read Infernal reward item | errorType="
                    + exception.GetType().Name + " | error=" + exception.Message);
                return null;
            }
        }
        /// <summary>
        /// Counts list entries including nulls, so the spoken count can be higher than the number
        /// of focusable targets.
        /// </summary>
        private static int GetCount(FieldInfo field, TorchCompletionWidgetBhv widget)
        {
            return GetTargets(field, widget).Count;
        }

        /// <summary>
        /// Always returns a non-null list: a missing field, a null value, a value of another type
        /// or a reflection failure all give an empty list.
        /// </summary>
        private static List<GameObject> GetTargets(FieldInfo field, TorchCompletionWidgetBhv widget)
        {
            if (field == null || widget == null)
            {
                return new List<GameObject>();
            }

            try
            {
                return field.GetValue(widget) as List<GameObject> ?? new List<GameObject>();
            }
            catch (Exception exception)
            {
                ModLog.LogWarning2("Could not read valley completion targets | field=" + field.Name
                    + " | errorType=" + exception.GetType().Name + " | error=" + exception.Message);
                return new List<GameObject>();
            }
        }

        /// <summary>
        /// A lookup that returns the key itself is treated as missing: if x.name comes back as
        /// x.name, the result is empty.
        /// </summary>
        private static string GetLocalizedTextOrEmpty(string key)
        {
            Assets.Code.Locale.Localization localization;
            if (string.IsNullOrWhiteSpace(key) || !Singleton<Assets.Code.Locale.Localization>.TryGetInstance(out localization))
            {
                return string.Empty;
            }

            string localized = localization.TryGetString(key, false);
            return TextSanitizer.ForLog(string.IsNullOrWhiteSpace(localized) || localized == key ? string.Empty : localized);
        }

        /// <summary>
        /// Logs the detail and speaks a generic unavailable message, so the user still hears that
        /// reading failed.
        /// </summary>
        private static void ReportProblem(string message)
        {
            ModLog.LogWarning2("Torch completion reading problem | " + message);
            ScreenReaderService.Say(Loc.Get(InfernalTrialLabelIds.CompletionUnavailable));
        }

        /// <summary>
        /// Builds a slash-separated path from the root down, for example Canvas/Widget/Item; used
        /// only for log output.
        /// </summary>
        private static string GetHierarchyPath(Transform transform)
        {
            if (transform == null)
            {
                return "<null>";
            }

            string path = transform.name;
            Transform parent = transform.parent;
            while (parent != null)
            {
                path = parent.name + "/" + path;
                parent = parent.parent;
            }

            return path;
        }
    }
}
