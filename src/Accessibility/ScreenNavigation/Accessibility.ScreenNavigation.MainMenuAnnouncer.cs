/*
 * Provides three static helpers that turn game UI events into speech. MainMenuAnnouncer disables
 * the main-menu selectables and screen interaction when a mod screen widget is shown in main-menu
 * mode, and keeps them disabled while mod widgets activate. It restores them when a screen change
 * shows the mod screen or, if it is being awaited, the import-save widget; its four static flags
 * carry that state between the hooks. SpeechFormatter builds localized phrases from cleaned,
 * non-blank parts. ItemAnnouncer groups items between BeginBatch and EndBatch and speaks the whole
 * batch when its first item is announced, and it speaks each queued objective toast once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using Diagnostics;
using KingdomAccessibility;

namespace Accessibility.ScreenNavigation
{

    /// <summary>
    /// Locks the main menu while a mod screen widget is up and unlocks it on the matching screen
    /// change. The lock and restore steps are spread across three hooks, so the flags below must
    /// survive between calls.
    /// </summary>
    internal static class MainMenuAnnouncer
    {
        /// <summary>
        /// True only when SetMenuInteractable found the menu controller and disabled its
        /// selectables; a false value means there is nothing to re-enable.
        /// </summary>
        private static bool menuLocked;
        /// <summary>
        /// Holds the result that MainMenuFocus.SetScreenInteractable returned when the screen was
        /// locked; RestoreFocus does nothing while it is false.
        /// </summary>
        private static bool focusLocked;
        /// <summary>
        /// The screen's interactable state captured by the first lock, written back by RestoreFocus
        /// so the screen returns to how it was rather than being forced on.
        /// </summary>
        private static bool focusWasInteractable;
        /// <summary>
        /// Set when the mod screen changed while the import-save widget was topmost and focus was
        /// still locked; only then does OnScreenChanged accept an import-save widget as the signal
        /// to restore focus.
        /// </summary>
        private static bool awaitingImportSave;

        internal static void OnMainMenuWidgetShown(ModScreenWidgetBhv instance)
        {
            // Outside main-menu mode the widget is ignored, so nothing gets locked elsewhere.
            if (instance == null || GameModeMgr.CurrentMode != GameModeType.MAIN_MENU)
            {
                return;
            }

            // If the menu controller is missing, SetMenuInteractable returns false, so menuLocked
            // stays false and a failure is spoken instead.
            menuLocked = SetMenuInteractable(false, StringTable.aDh());
            focusLocked = MainMenuFocus.SetScreenInteractable(false, StringTable.aDh(), out focusWasInteractable);
        }

        internal static void OnModWidgetActivated(ModScreenWidgetBhv instance)
        {
            // This re-applies the disabled state only while something is locked and the widget is
            // really active in the scene.
            if ((!menuLocked && !focusLocked) || instance == null || !instance.gameObject.activeInHierarchy)
            {
                return;
            }

            if (menuLocked)
            {
                SetMenuInteractable(false, StringTable.aDI());
            }

            if (focusLocked)
            {
                // The out value is discarded on purpose, so the original state captured in
                // OnMainMenuWidgetShown is not replaced by the already-locked state.
                _ = MainMenuFocus.SetScreenInteractable(false, StringTable.aDI(), out _);
            }
        }

        /// <summary>
        /// Releases the locks when the mod screen or an awaited import-save widget becomes the
        /// changed screen; every other screen is ignored and the locks stay.
        /// </summary>
        internal static void OnScreenChanged(UiScreenBhv instance)
        {
            if (!menuLocked && !focusLocked)
            {
                return;
            }

            if (instance == null)
            {
                // A null screen while locked is reported, but the flags are kept so a later valid
                // change can still unlock.
                ReportFailure(StringTable.aDi());
                return;
            }

            bool screenObject = instance.GetComponent<ModScreenWidgetBhv>() != null;
            bool importSaveObject = awaitingImportSave && instance.GetComponent<ModImportSaveWidgetBhv>() != null;
            if (!screenObject && !importSaveObject)
            {
                return;
            }

            // While import-save is on top, the menu flag is cleared without re-enabling the
            // selectables, and focus stays locked until the import-save widget itself arrives.
            if (screenObject && IsImportSaveOnTop())
            {
                ModLog.LogNotice(StringTable.aDJ());
                menuLocked = false;
                // If focus was never locked there is nothing to wait for, so awaitingImportSave
                // becomes false as well.
                awaitingImportSave = focusLocked;
                return;
            }

            if (menuLocked)
            {
                SetMenuInteractable(true, StringTable.aBs());
            }

            // The reason string only records which screen released the lock; the restored value is
            // always focusWasInteractable.
            RestoreFocus(importSaveObject ? StringTable.aDj() : StringTable.aBs());
            // Default focus is requested only for the mod screen, not after an import-save
            // release.
            bool allowPolling = screenObject;
            // All four flags are cleared before the focus call, so a hook fired during it sees the
            // unlocked state.
            ResetState();
            if (allowPolling)
            {
                MainMenuFocus.FocusDefaultSelectable();
            }
        }

        private static void RestoreFocus(string reason)
        {
            if (!focusLocked)
            {
                return;
            }

            _ = MainMenuFocus.SetScreenInteractable(focusWasInteractable, reason, out _);
        }

        private static void ResetState()
        {
            menuLocked = false;
            focusLocked = false;
            focusWasInteractable = false;
            awaitingImportSave = false;
        }

        /// <summary>
        /// Returns false when the screen stack singleton is absent and reports that, so the caller
        /// falls through to the normal unlock path.
        /// </summary>
        private static bool IsImportSaveOnTop()
        {
            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                ReportFailure(StringTable.aDK());
                return false;
            }

            ScreenStackBhv.ScreenOrderItem screenOrderItem =
                SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            return screenOrderItem != null &&
                screenOrderItem.m_screenObj != null &&
                screenOrderItem.m_screenObj.GetComponent<ModImportSaveWidgetBhv>() != null;
        }

        /// <summary>
        /// Returns whether the change was applied, and callers store that as menuLocked; when the
        /// controller is missing nothing changes and the reason goes to ReportFailure.
        /// </summary>
        private static bool SetMenuInteractable(bool interactable, string reason)
        {
            if (!SingletonMonoBehaviour<MainMenuControllerBhv>.HasInstance(false))
            {
                ReportFailure(reason);
                return false;
            }

            SingletonMonoBehaviour<MainMenuControllerBhv>.Instance
                .SetMainMenuSelectablesInteractable(interactable);
            ModLog.LogNotice(string.Format(StringTable.aDk(), interactable, reason));
            return true;
        }

        /// <summary>
        /// The reason only goes into the log; the user hears one fixed localized failure message.
        /// </summary>
        private static void ReportFailure(string reason)
        {
            ModLog.LogWarning2(StringTable.aDL() + reason);
            ScreenReaderService.Say(Loc.Get(StringTable.aDa()));
        }
    }

    /// <summary>
    /// Builds localized phrases in which blank parts are dropped and the rest are sanitized,
    /// trimmed and joined with one localized separator.
    /// </summary>
    internal static class SpeechFormatter
    {
        /// <summary>
        /// The wording profile picks the phrase. ImportedModExpandedSection speaks the title and
        /// state, and ImportedModExpandable speaks the title and context without state. Any other
        /// profile speaks the title, state, target text and context. For example, with an empty
        /// targetText only the title, state and context are joined.
        /// </summary>
        internal static string FormatItemSpeech(string title, bool active, string targetText, string targetContext,
            ModOptionsAnnouncementProfile wording)
        {
            // A localized state word chosen by active; it is left out of the expandable phrasing.
            string quest = Loc.Get(active ? StringTable.aDM() : StringTable.aDl());
            string sanitizedTitle = JoinParts(new string[] { title, quest });
            if (wording == ModOptionsAnnouncementProfile.ImportedModExpandedSection)
            {
                return Loc.Get(StringTable.aDm(), new object[] { sanitizedTitle });
            }

            if (wording == ModOptionsAnnouncementProfile.ImportedModExpandable)
            {
                return Loc.Get(StringTable.aDN(), new object[] { JoinParts(new string[] { title, targetContext }) });
            }

            return Loc.Get(StringTable.aDn(), new object[] 
            {
                JoinParts(new string[] { title, quest, targetText, targetContext })
            });
        }

        /// <summary>
        /// Unlike JoinParts, a blank title is passed to the template as an empty string rather than
        /// dropped.
        /// </summary>
        internal static string FormatTitleSpeech(string title, bool active)
        {
            return Loc.Get(StringTable.aDO(), new object[]
            {
                Clean(title), Loc.Get(active ? StringTable.aDM() : StringTable.aDl())
            });
        }

        internal static string FormatPairSpeech(string title, string targetContext, bool active)
        {
            // An inactive pair drops targetContext entirely, even when it is not blank.
            if (!active)
            {
                return Loc.Get(StringTable.aDo(), new object[] { Clean(title) });
            }

            return Loc.Get(StringTable.aDP(), new object[] { Clean(title), Clean(targetContext) });
        }

        internal static string FormatCompareSpeech(string title, string targetContext, bool valid)
        {
            return Loc.Get(StringTable.aDp(), new object[]
            {
                Clean(title), Clean(targetContext), Loc.Get(valid ? StringTable.aDq() : StringTable.aDQ())
            });
        }

        internal static string FormatLabeledSpeech(string title, string targetContext, bool complete)
        {
            return Loc.Get(StringTable.aDR(),
                new object[] { JoinParts(new string[] { title, targetContext }), 
                Loc.Get(complete ? StringTable.aDr() : StringTable.acr()) });
        }

        /// <summary>
        /// Returns an empty string when both parts are blank, and the single non-blank part alone
        /// when only one of them is.
        /// </summary>
        internal static string JoinNames(string title, string values)
        {
            return JoinParts(new string[] { title, values });
        }

        /// <summary>
        /// A null or empty list gives one message. A non-positive itemCount gives another, which is
        /// also used when every title read turns out blank.
        /// </summary>
        internal static string FormatListSpeech(IList<string> titles, int itemCount)
        {
            if (titles == null || titles.Count == 0)
            {
                return Loc.Get(StringTable.aDS());
            }

            if (itemCount <= 0)
            {
                return Loc.Get(StringTable.aDs());
            }

            List<string> values = new List<string>();
            // itemCount caps how many titles are read and never goes past the list. For example,
            // five titles with itemCount 3 read three, and two titles with itemCount 10 read two.
            int count = Math.Min(itemCount, titles.Count);
            for (int i = 0; i < count; i++)
            {
                string sanitizedTitle = Clean(titles[i]);
                if (!string.IsNullOrWhiteSpace(sanitizedTitle))
                {
                    values.Add(sanitizedTitle);
                }
            }

            return values.Count == 0
                ? Loc.Get(StringTable.aDs())
                : Loc.Get(StringTable.aDT(), new object[] { string.Join(Loc.Get(StringTable.aDt()), values) });
        }

        /// <summary>
        /// Returns an empty string when every part is blank, because string.Join on an empty list
        /// gives an empty result.
        /// </summary>
        private static string JoinParts(params string[] values)
        {
            List<string> sanitized = new List<string>();
            for (int i = 0; i < values.Length; i++)
            {
                string clean = Clean(values[i]);
                if (!string.IsNullOrWhiteSpace(clean))
                {
                    sanitized.Add(clean);
                }
            }

            return string.Join(Loc.Get(StringTable.aDt()), sanitized);
        }

        /// <summary>
        /// Null or whitespace input short-circuits to an empty string without calling the
        /// sanitizer; otherwise the sanitized text is trimmed.
        /// </summary>
        private static string Clean(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? string.Empty : TextSanitizer.ForLog(value).Trim();
        }
    }

    /// <summary>
    /// Speaks item batches and objective-complete toasts. Batches are filled between BeginBatch and
    /// EndBatch and looked up per item when that item is presented, and toasts are stored when
    /// queued and spoken once when presented.
    /// </summary>
    internal static class ItemAnnouncer
    {
        /// <summary>
        /// A stack, so nested BeginBatch calls work: items go to the innermost open batch, and
        /// EndBatch closes that one first.
        /// </summary>
        private static readonly Stack<ItemBatch> pendingBatches = new Stack<ItemBatch>();
        /// <summary>
        /// Keyed by reference identity, so two distinct item objects that compare equal still map
        /// to their own batches.
        /// </summary>
        private static readonly Dictionary<IReadOnlyItemInstance, ItemBatch> batchesByItem =
            new Dictionary<IReadOnlyItemInstance, ItemBatch>(ReferenceItemComparer.Instance);
        /// <summary>
        /// Keyed by the toast component's Unity instance ID; queuing the same toast again replaces
        /// its entry and resets its announced flag.
        /// </summary>
        private static readonly Dictionary<int, ObjectiveToast> toastsById = new Dictionary<int, ObjectiveToast>();

        /// <summary>
        /// One group of items shown together; the trashed flag picks the phrase template, and
        /// Announced makes sure the group is spoken only once.
        /// </summary>
        private sealed class ItemBatch
        {
            private readonly bool trashed;
            private readonly List<IReadOnlyItemInstance> items = new List<IReadOnlyItemInstance>();
            private bool announced;

            public ItemBatch(bool trashed)
            {
                this.trashed = trashed;
            }

            public bool IsTrashed => trashed;

            public List<IReadOnlyItemInstance> Items => items;

            public bool Announced
            {
                get => announced;
                set => announced = value;
            }
        }

        /// <summary>
        /// A running total per item definition; the title comes from the first item seen with that
        /// key.
        /// </summary>
        private sealed class ItemGroup
        {
            private readonly string title;
            private int quantity;

            public ItemGroup(string title)
            {
                this.title = title;
            }

            public string Title => title;

            public int Quantity
            {
                get => quantity;
                set => quantity = value;
            }
        }

        /// <summary>
        /// A snapshot of one completed goal taken at queue time and read later, when the toast is
        /// presented.
        /// </summary>
        private sealed class ObjectiveToast
        {
            private readonly uint actorGuid;
            private readonly RunGoalDefinition runGoal;
            private readonly List<ItemInstance> itemRewards;
            private bool announced;

            public ObjectiveToast(uint actorGuid, RunGoalDefinition runGoal, List<ItemInstance> itemRewards)
            {
                this.actorGuid = actorGuid;
                this.runGoal = runGoal;
                this.itemRewards = itemRewards;
            }

            public uint ActorGuid => actorGuid;

            public RunGoalDefinition RunGoal => runGoal;

            public List<ItemInstance> ItemRewards => itemRewards;

            public bool Announced
            {
                get => announced;
                set => announced = value;
            }
        }

        /// <summary>
        /// Compares by identity only; RuntimeHelpers.GetHashCode ignores any GetHashCode override
        /// on the item type.
        /// </summary>
        private sealed class ReferenceItemComparer : IEqualityComparer<IReadOnlyItemInstance>
        {
            private static readonly ReferenceItemComparer SharedInstance = new ReferenceItemComparer();

            public static ReferenceItemComparer Instance => SharedInstance;

            public bool Equals(IReadOnlyItemInstance x, IReadOnlyItemInstance y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(IReadOnlyItemInstance obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        /// <summary>
        /// Must be paired with EndBatch; items added in between can only be announced after
        /// EndBatch maps them.
        /// </summary>
        public static void BeginBatch(bool isTrashed)
        {
            pendingBatches.Push(new ItemBatch(isTrashed));
        }

        /// <summary>
        /// Items are ignored when no batch is open or the item is invalid, and an item whose trash
        /// flag does not match the open batch is logged and dropped.
        /// </summary>
        public static void AddItemToBatch(ItemInstance item, bool trashPanel)
        {
            if (pendingBatches.Count == 0 || !ItemUtils.IsValid(item))
            {
                return;
            }

            ItemBatch scope = pendingBatches.Peek();
            if (scope.IsTrashed != trashPanel)
            {
                ModLog.LogWarning2(StringTable.aDU());
                return;
            }

            scope.Items.Add(item);
        }

        /// <summary>
        /// An unmatched call is only logged. An item already mapped to an earlier batch is remapped
        /// to this one by the indexer, and an empty batch maps nothing.
        /// </summary>
        public static void EndBatch()
        {
            if (pendingBatches.Count == 0)
            {
                ModLog.LogWarning2(StringTable.aDu());
                return;
            }

            ItemBatch scope = pendingBatches.Pop();
            for (int i = 0; i < scope.Items.Count; i++)
            {
                batchesByItem[scope.Items[i]] = scope;
            }
        }

        /// <summary>
        /// An item that was never mapped, or was already presented, is reported as a failure and
        /// spoken.
        /// </summary>
        public static void AnnounceItem(IReadOnlyItemInstance item)
        {
            ItemBatch scope;
            if (!ItemUtils.IsValid(item) || !batchesByItem.TryGetValue(item, out scope))
            {
                ReportFailure(StringTable.aDV());
                return;
            }

            // The first item of a batch to be announced speaks the whole batch. The other items in
            // it return here without speaking. Each item's mapping is removed when that item is
            // presented, before any speech is built, so no stale entry is left for it.
            batchesByItem.Remove(item);
            if (scope.Announced)
            {
                return;
            }

            // Marked before the speech is built, so an empty result is reported only once and the
            // batch's other items stay silent.
            scope.Announced = true;

            string speech = BuildBatchSpeech(scope);
            if (string.IsNullOrWhiteSpace(speech))
            {
                ReportFailure(StringTable.aDv());
                return;
            }

            ScreenReaderService.Say(speech);
        }

        /// <summary>
        /// A null toast is ignored. The reward list is copied, or replaced by an empty list when
        /// null, so later changes by the caller do not affect the speech.
        /// </summary>
        public static void QueueObjectiveToast(ObjectiveCompleteToastBhv toast, uint actorGuid, RunGoalDefinition runGoal,
            List<ItemInstance> itemRewards)
        {
            if (toast == null)
            {
                return;
            }

            List<ItemInstance> rewards = itemRewards == null
                ? new List<ItemInstance>()
                : new List<ItemInstance>(itemRewards);
            toastsById[toast.GetInstanceID()] = new ObjectiveToast(actorGuid, runGoal, rewards);
        }

        /// <summary>
        /// Speaks a queued toast at most once; toasts that were never queued stay silent without a
        /// failure message.
        /// </summary>
        public static void AnnounceObjectiveToast(ObjectiveCompleteToastBhv toast)
        {
            ObjectiveToast completion;
            if (toast == null || !toastsById.TryGetValue(toast.GetInstanceID(), out completion) || completion.Announced)
            {
                return;
            }

            completion.Announced = true;
            string speech = BuildToastSpeech(completion);
            if (string.IsNullOrWhiteSpace(speech))
            {
                ReportFailure(StringTable.aDW());
                return;
            }

            ScreenReaderService.Say(speech);
        }

        /// <summary>
        /// Groups items by definition id, or by title when there is no definition, in order of
        /// first appearance. For example, Potion x1, Torch x1 and Potion x2 give Potion 3 then
        /// Torch 1. Any blank title or key empties the whole result, which AnnounceItem reports as
        /// a failure.
        /// </summary>
        private static string BuildBatchSpeech(ItemBatch scope)
        {
            List<ItemGroup> summaries = new List<ItemGroup>();
            Dictionary<string, ItemGroup> bySource = new Dictionary<string, ItemGroup>();
            for (int i = 0; i < scope.Items.Count; i++)
            {
                IReadOnlyItemInstance item = scope.Items[i];
                string title = GetItemTitle(item);
                ItemDefinition definition = item.GetItemDefinition();
                string key = definition == null ? title : definition.m_id;
                if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(key))
                {
                    return string.Empty;
                }

                ItemGroup summary;
                if (!bySource.TryGetValue(key, out summary))
                {
                    summary = new ItemGroup(title);
                    bySource.Add(key, summary);
                    summaries.Add(summary);
                }

                summary.Quantity += item.GetQty();
            }

            List<string> values = new List<string>();
            for (int i = 0; i < summaries.Count; i++)
            {
                ItemGroup summary = summaries[i];
                values.Add(Loc.Get(scope.IsTrashed ? StringTable.aDX() : StringTable.aDw(),
                    new object[] { summary.Title, summary.Quantity }));
            }

            return string.Join(StringTable.CachedText84(), values.ToArray());
        }

        /// <summary>
        /// Returns empty when the goal is null, the actor library is absent, the actor is not
        /// found, or the name or goal summary is blank; the rewards clause is added only when its
        /// text is not blank.
        /// </summary>
        private static string BuildToastSpeech(ObjectiveToast completion)
        {
            if (completion.RunGoal == null || !SingletonMonoBehaviour<Library<uint, ActorInstance>>.HasInstance(false))
            {
                return string.Empty;
            }

            ActorInstance contact = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance
                .GetLibraryElement(completion.ActorGuid);
            if (contact == null)
            {
                return string.Empty;
            }

            string contactName = TextSanitizer.ForLog(contact.ActorName);
            string objective = BiomePanelAnnouncer.BuildGoalSummary(completion.RunGoal, contact);
            if (string.IsNullOrWhiteSpace(contactName) || string.IsNullOrWhiteSpace(objective))
            {
                return string.Empty;
            }

            List<string> values = new List<string> { Loc.Get(StringTable.aDx(), new object[] { contactName, objective }) };
            string rewards = BuildRewardText(completion, contact);
            if (!string.IsNullOrWhiteSpace(rewards))
            {
                values.Add(Loc.Get(StringTable.aDY(), new object[] { rewards }));
            }

            return string.Join(StringTable.CachedText84(), values.ToArray());
        }

        /// <summary>
        /// Without item rewards, the goal's own reward text is used; otherwise each item is
        /// described and blank descriptions are skipped.
        /// </summary>
        private static string BuildRewardText(ObjectiveToast completion, ActorInstance contact)
        {
            if (completion.ItemRewards.Count == 0)
            {
                return BiomePanelAnnouncer.GetGoalRewardText(completion.RunGoal, contact);
            }

            List<string> parts = new List<string>();
            for (int i = 0; i < completion.ItemRewards.Count; i++)
            {
                string itemPart = LootItemSpeech.DescribeItem(completion.ItemRewards[i], false);
                if (!string.IsNullOrWhiteSpace(itemPart))
                {
                    parts.Add(itemPart);
                }
            }

            return CharacterSheetTargetSpeech.Build(parts.ToArray());
        }

        /// <summary>
        /// Falls back to the definition title when the instance has no name.
        /// </summary>
        private static string GetItemTitle(IReadOnlyItemInstance item)
        {
            string title = item.GetName();
            if (string.IsNullOrWhiteSpace(title))
            {
                title = ItemDescription.GetTitle(item.GetItemDefinition(), 0);
            }

            return TextSanitizer.ForLog(title);
        }

        private static void ReportFailure(string reason)
        {
            ModLog.LogWarning2(StringTable.aDy() + reason);
            ScreenReaderService.Say(Loc.Get(StringTable.Ya()));
        }
    }
}
