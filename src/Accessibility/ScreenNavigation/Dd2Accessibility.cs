/*
 * Decides whether a newly focused UI element should be spoken, and what to say for it.
 * FocusSpeaker.SpeakElement takes the focused GameObject and logs its hierarchy path. It lets a
 * few announcers claim the element, then passes it through IsInActiveScope and asks
 * ElementLabelResolver for a label. GetLabel walks a fixed, ordered chain of screen-specific
 * readers and returns the first non-blank text, falling back to visible TMP text or a tooltip
 * through TextPicker. The only shared state is FocusSpeaker's static throttle, which the automatic
 * path consults and AnnounceFocus bypasses.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Kingdom.UI;
using Assets.Code.Profile;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;

using AltarAccessibility;
using KingdomAccessibility;
using AccessibilityAnnouncements;
using App.Text;
using Diagnostics;

using GameLocalization = Assets.Code.Locale.Localization;

namespace Accessibility.ScreenNavigation
{
    // Logs focus changes and speaks the label of the focused element.
    internal static class FocusSpeaker
    {
        /// <summary>
        /// Lives for the whole session and is shared by every SpeakElement call. It is queried with
        /// the element's instance id and its label, and reset whenever focus lands on an element
        /// that resolves to no label.
        /// </summary>
        private static readonly AnnouncementQueue Throttle = new AnnouncementQueue();

        /// <summary>
        /// The order of steps matters. Logging happens first, then three announcers that ignore
        /// scope, then the scope gate, then two screen handlers, and only then label lookup and the
        /// throttle. A null target is logged and ignored.
        /// </summary>
        public static void SpeakElement(GameObject target) {
            if (target == null) {
                ModLog.LogNotice(StringTable.CachedText2817());
                return;
            }
            // Computed once and reused by every log line below, so the hierarchy is walked a
            // single time per call.
            string path = GetHierarchyPath(target.transform);
            LogSelectableState(target, path);
            bool inScope = IsInActiveScope(target);
            ModLog.LogNotice(string.Format(StringTable.CachedText2818(), inScope, path));

            // These three run before the scope check, so they can speak elements outside the top
            // screen. A true result from any of them ends the method with nothing more said here.
            if (AltarAccessibility.HoverAnnouncer.AnnounceObjectHover(target)) {
                return;
            }
            if (CharacterSheetNarrator.TryAnnounceGameObject(target)) {
                return;
            }
            if (LoadoutAnnouncer.TryAnnounceWidgetElement(target)) {
                return;
            }
            // Anything past this point only runs for in-scope elements. An out-of-scope element
            // has already been logged by IsInActiveScope when a top screen exists.
            if (!inScope) {
                return;
            }
            // A summary target returns silently from this method, even though it is in scope.
            if (UserReportScreenNavigator.IsSummaryTarget(target)) {
                return;
            }
            if (DoomResetScreenReader.TryCompleteSelection(target)) {
                return;
            }

            // The label comes from the long ordered chain in ElementLabelResolver, so the first
            // reader that recognises the element decides what is spoken.
            string label = ElementLabelResolver.GetLabel(target);
            if (string.IsNullOrWhiteSpace(label)) {
                // Resetting here means an unlabelled element breaks any run in the throttle. Focus
                // that moves A, then an unlabelled element, then A again reaches ShouldAnnounce
                // with a fresh throttle.
                Throttle.Reset();
                ModLog.LogNotice(StringTable.CachedText2819() + path);
                return;
            }
            // The throttle key pairs the object's instance id with the label text. The same object
            // with changed text is therefore a different pair from the earlier one.
            int instanceId = target.GetInstanceID();
            if (!Throttle.ShouldAnnounce(instanceId, label)) {
                ModLog.LogNotice(StringTable.CachedText2820() + path + StringTable.CachedText251() + label + StringTable.CachedText252());
                return;
            }
            ModLog.LogNotice(StringTable.CachedText2821() + path + StringTable.CachedText251() + label + StringTable.CachedText252());
            Dd2Accessibility.Services.ScreenReaderService.Say(label);
        }

        /// <summary>
        /// Speaks the label of the element that has focus now, on request, so the repeat throttle
        /// is not consulted. False when nothing is selected or the element has no label.
        /// </summary>
        public static bool AnnounceFocus() {
            // When there is no EventSystem, selected stays null, GetLabel returns an empty string
            // and the method returns false.
            GameObject selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            string label = ElementLabelResolver.GetLabel(selected);
            if (string.IsNullOrWhiteSpace(label)) {
                return false;
            }
            Dd2Accessibility.Services.ScreenReaderService.Say(label);
            return true;
        }

        /// <summary>
        /// Writes nothing unless debug mode is on. It records the input device, input focus,
        /// whether navigation events are sent, the move direction and vector, and the current
        /// selection.
        /// </summary>
        public static void LogNavigationState(Selectable selectable, AxisEventData eventData) {
            if (!ModLog.DebugMode) {
                return;
            }
            bool hasInputSystem = SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false);
            // When no InputSystemBhv instance exists, both device and focus fall back to the same
            // fixed string-table text instead of touching Instance.
            string device = hasInputSystem ? SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice.ToString() : StringTable.CachedText282();
            string focus = hasInputSystem ? SingletonMonoBehaviour<InputSystemBhv>.Instance.Focus.ToString() : StringTable.CachedText282();
            EventSystem eventSystem = EventSystem.current;
            bool sendsNavigation = eventSystem != null && eventSystem.sendNavigationEvents;
            GameObject selected = eventSystem == null ? null : eventSystem.currentSelectedGameObject;
            string selectedPath = GetHierarchyPath(selected == null ? null : selected.transform);
            string selectablePath = GetSelectablePath(selectable);
            string direction = eventData == null ? StringTable.CachedText289() : eventData.moveDir.ToString();
            string vector = eventData == null ? StringTable.CachedText289() : eventData.moveVector.ToString();
            // With no selectable, a shorter six-value format is used. Otherwise a fourteen-value
            // format adds the selectable's path, enabled and interactable flags, navigation mode
            // and the four explicit neighbours.
            if (selectable == null) {
                ModLog.LogNotice(string.Format(StringTable.CachedText2822(), new object[] {
                    device, focus, sendsNavigation, direction, vector, selectedPath
                }));
                return;
            }
            Navigation navigation = selectable.navigation;
            ModLog.LogNotice(string.Format(StringTable.CachedText2823(), new object[] {
                device, focus, sendsNavigation, direction, vector, selectedPath, selectablePath,
                selectable.enabled, selectable.IsInteractable(), navigation.mode,
                GetSelectablePath(navigation.selectOnUp),
                GetSelectablePath(navigation.selectOnDown),
                GetSelectablePath(navigation.selectOnLeft),
                GetSelectablePath(navigation.selectOnRight)
            }));
        }

        /// <summary>
        /// With a top screen, the target is in scope if it sits under that screen or matches a
        /// special case. Without one, it is in scope if it is under a main-menu component or
        /// matches a special case. For example, with no ScreenStackBhv instance and a target under
        /// MainMenuUiScreenBhv, the result is true.
        /// </summary>
        private static bool IsInActiveScope(GameObject target) {
            GameObject topScreen;
            bool hasTopScreen = TryGetTopScreen(out topScreen);
            bool underTopScreen = hasTopScreen && IsSameOrChild(target.transform, topScreen.transform);
            bool inMainMenu = IsInMainMenu(target);
            // The three AllOf arguments are all evaluated before the call, even when topScreen is
            // null, which IsActiveInventoryScreen handles. The || chain after it stops at the
            // first check that returns true, so the checks run in the order listed.
            bool specialCase = ConditionCombiner.AllOf(IsKingdomInn(), IsActiveInventoryScreen(topScreen), SubScreenCycler.IsInsideActiveSubScreen(target))
                || EmbarkNavigator2.IsFocusable(target)
                || InnInputDriver.IsEmbarkButtonTarget(target)
                || InnRestAnnouncer.CanAnnounceHover(target)
                || StageCoachUpgradeSpeech.IsStageCoachUpgradeItem(target)
                || StoreItemSpeech.IsStoreItem(target)
                || SellingHelper.IsSellableItemObject(target)
                || ActorDescriber.IsPlayerInventoryItem(target)
                || AltarSpeechText.IsAltarUiElement(target)
                || AcademicViewElementText.IsWithinView(target)
                || HunterHireScreenReader.IsWithinHunterPoster(target)
                || UserReportScreenNavigator.IsDescribable(target)
                || MapActorSpeech.CanDescribeActorHeader(target)
                || MapCellSpeech.CanDescribeCell(target);
            // PickBranch chooses underTopScreen when a top screen exists and inMainMenu otherwise,
            // and specialCase is ORed into either branch.
            bool inScope = ConditionCombiner.PickBranch(hasTopScreen, underTopScreen, inMainMenu, specialCase);
            // Only rejections against a real top screen are logged, naming that screen and the
            // target path.
            if (!inScope && hasTopScreen) {
                ModLog.LogNotice(StringTable.CachedText2824() + topScreen.name + StringTable.CachedText1473() + GetHierarchyPath(target.transform));
            }
            return inScope;
        }

        private static bool IsKingdomInn() {
            // The && order checks HasInstance before GameTypeMgr.Instance is read, so a missing
            // manager gives false rather than touching Instance.
            return GameModeMgr.CurrentMode == GameModeType.INN
                && Singleton<GameTypeMgr>.HasInstance()
                && Singleton<GameTypeMgr>.Instance.CurrentGameType == GameType.KINGDOM;
        }

        private static bool IsActiveInventoryScreen(GameObject screen) {
            // A null screen or a missing CommonUiBhv gives false. Otherwise the result is true
            // only when the active inventory's GameObject is the very object passed in.
            if (screen == null || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false)) {
                return false;
            }
            UiScreenBhv inventory = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance(true);
            return inventory != null && inventory.gameObject == screen;
        }

        private static bool IsInMainMenu(GameObject target) {
            // Passing true makes the parent search also consider inactive objects, so a main-menu
            // element counts even while part of its hierarchy is hidden.
            if (target.GetComponentInParent<MainMenuUiScreenBhv>(true) != null) {
                return true;
            }
            if (target.GetComponentInParent<KingdomMainMenuUIBhv>(true) != null) {
                return true;
            }
            return target.GetComponentInParent<ProfileSelectBhv>(true) != null
                || target.GetComponentInParent<ProfileSelectItemBhv>(true) != null;
        }

        private static void LogSelectableState(GameObject target, string path) {
            if (!ModLog.DebugMode) {
                return;
            }
            // Uses the nearest Selectable on the target or its parents, so a focused child graphic
            // reports its owning control's navigation.
            Selectable selectable = target == null ? null : target.GetComponentInParent<Selectable>(true);
            if (selectable == null) {
                ModLog.LogNotice(StringTable.CachedText2825() + path);
                return;
            }
            bool hasInputSystem = SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false);
            string device = hasInputSystem ? SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice.ToString() : StringTable.CachedText282();
            string focus = hasInputSystem ? SingletonMonoBehaviour<InputSystemBhv>.Instance.Focus.ToString() : StringTable.CachedText282();
            bool sendsNavigation = EventSystem.current != null && EventSystem.current.sendNavigationEvents;
            Navigation navigation = selectable.navigation;
            ModLog.LogNotice(string.Format(StringTable.CachedText2826(), new object[] {
                device, focus, sendsNavigation, path,
                GetHierarchyPath(selectable.transform),
                selectable.enabled, selectable.IsInteractable(), navigation.mode,
                GetSelectablePath(navigation.selectOnUp),
                GetSelectablePath(navigation.selectOnDown),
                GetSelectablePath(navigation.selectOnLeft),
                GetSelectablePath(navigation.selectOnRight)
            }));
        }

        /// <summary>
        /// screen is set to null first, so callers always get null on a false result. Both a
        /// missing stack and a top entry without a screen object count as no top screen.
        /// </summary>
        private static bool TryGetTopScreen(out GameObject screen) {
            screen = null;
            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false)) {
                return false;
            }
            ScreenStackBhv.ScreenOrderItem topItem = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            if (topItem == null || topItem.m_screenObj == null) {
                return false;
            }
            screen = topItem.m_screenObj;
            return true;
        }

        /// <summary>
        /// A null on either side gives false, and an identical transform counts as inside.
        /// </summary>
        private static bool IsSameOrChild(Transform child, Transform parent) {
            if (child == null || parent == null) {
                return false;
            }
            return child == parent || child.IsChildOf(parent);
        }

        private static string GetSelectablePath(Selectable selectable) {
            return GetHierarchyPath(selectable == null ? null : selectable.transform);
        }

        /// <summary>
        /// Builds a root-first path, joining names with the string-table separator. For Canvas &gt;
        /// Button &gt; Label this gives "Canvas", separator, "Button", separator, "Label". A null
        /// transform yields a fixed string-table text.
        /// </summary>
        private static string GetHierarchyPath(Transform transform) {
            if (transform == null) {
                return StringTable.CachedText289();
            }
            string path = transform.name;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent) {
                path = parent.name + StringTable.CachedText75() + path;
            }
            return path;
        }
    }

    /// <summary>
    /// Small boolean helpers used by IsInActiveScope. They use non-short-circuit operators, but
    /// every argument is already evaluated by the caller before the call.
    /// </summary>
    internal static class ConditionCombiner
    {
        /// <summary>
        /// Truth table: condition true returns whenTrue or always, condition false returns
        /// whenFalse or always. So PickBranch(true, false, true, false) is false, because whenFalse
        /// is ignored once condition is true.
        /// </summary>
        public static bool PickBranch(bool condition, bool whenTrue, bool whenFalse, bool always = false) {
            if (condition) {
                return whenTrue | always;
            }
            return whenFalse | always;
        }

        /// <summary>
        /// True only when all three inputs are true.
        /// </summary>
        public static bool AllOf(bool first, bool second, bool third) {
            return first & second & third;
        }
    }

    // Asks each screen-specific reader in turn for a label of the element.
    internal static class ElementLabelResolver
    {
        /// <summary>
        /// Readers are tried strictly in this order and the first non-blank result wins. Moving a
        /// reader earlier lets it override every reader after it for elements both recognise. A
        /// null target returns an empty string before any reader runs.
        /// </summary>
        public static string GetLabel(GameObject target) {
            if (target == null) {
                return string.Empty;
            }
            string text = UserReportScreenNavigator.DescribeTarget(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = EmbarkNavigator2.GetFocusedDescription(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = InnReplacementAnnouncer.BuildActorLabel(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = HunterHireScreenReader.DescribeHunterCard(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = ModScreenAccessibility.GetAnnouncementText(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            string dialogLabel;
            // Unlike the other steps, this one trusts the Try result and returns dialogLabel
            // without a blank check.
            if (ConfirmationDialogTracker.TryGetLabel(target, out dialogLabel)) {
                return dialogLabel;
            }
            text = DialogAnnouncer.DescribeRewardItem(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = DoomResetScreenReader.GetShortAnnouncement(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = PauseMenuTextReader.ReadPauseMenuButton(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = OptionsSpeechHelper.GetOptionSpeech(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = GraphicsElementSpeech.GetGraphicsSpeech(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = ElementSpeech.GetElementSpeech(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = OptionsItemSpeech.GetOptionSpeech(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = ControlLabelReader.GetControlLabel(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = ElementTextResolver.GetElementText(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = DebugSceneTextReader.GetDebugElementText(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = AccessibilityAnnouncements.ElementTextResolver.GetElementSpeech(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = KeyBindingRowReader.ReadRowSpeechFromObject(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = ConfirmButtonFinder.FindConfirmButtonText(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = InnActorAnnouncer.DescribeActorAt(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = RewardItemSpeech.GetRewardItemSpeech(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            // Both hero-select readers run only under an InnUpgradeSkillsBhv parent. Elsewhere
            // text is forced empty so they are skipped.
            bool inUpgradeSkills = target.GetComponentInParent<InnUpgradeSkillsBhv>(true) != null;
            text = inUpgradeSkills ? HeroSelectControlFocus.DescribeActorPath(target) : string.Empty;
            if (!string.IsNullOrWhiteSpace(text)) {
                // Results from these two readers are wrapped by FormatControl with an empty second
                // argument instead of being returned raw.
                return Dd2Accessibility.UI.HeroSelectControlSpeech.FormatControl(text, string.Empty);
            }
            text = inUpgradeSkills ? HeroSelectControlFocus.DescribeLootSkill(target) : string.Empty;
            if (!string.IsNullOrWhiteSpace(text)) {
                return Dd2Accessibility.UI.HeroSelectControlSpeech.FormatControl(text, string.Empty);
            }
            text = SkillUnlockSpeech.DescribeSkillUnlock(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = LootItemSpeech.GetItemTextFromObject(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = SlotSpeech.DescribeTarget(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = ActorDescriber.DescribeObject(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = RelationshipMatrixSpeech.DescribeActor(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = StoreItemSpeech.DescribeStoreItem(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = InventoryFilterReader.ReadInventoryFilterFromObject(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = InventoryItemReader.ReadInventoryItem(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = StageCoachUpgradeSpeech.DescribeStageCoachUpgrade(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = StageCoachSpeech.BuildSpeech(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = SkillSpeech.DescribeSkillButton(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = InnUpgradeSpeech.GetUpgradeSpeech(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = TooltipTextResolver.GetTooltipText(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = AcademicViewElementText.GetElementText(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = BiomeChoiceSpeech.BuildBiomeSpeech(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = StoryChoiceLabelReader.GetChoiceLabel(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = ScoreRowReader.ReadScoreRow(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = AltarSpeechText.GetAltarElementText(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = SaveSelectionNavigator.DescribeGameObject(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = KingdomFocusHelper.DescribeElement(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = ButtonLabelResolver.GetElementLabel(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = MapCellSpeech.DescribeCellUnderObject(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = MapActorSpeech.DescribeActorHeader(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = GetMainMenuLabel(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = GetLocLabel(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = GetNestedLabel(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = GetProfileActionLabel(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            text = GetProfileName(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                // The profile name is returned through TextPicker, so it is sanitised like the
                // final fallback, unlike the labels above it.
                return TextPicker.FirstNonEmpty(text, string.Empty, string.Empty);
            }
            text = LogEntrySpeech.GetLogEntryText(target);
            if (!string.IsNullOrWhiteSpace(text)) {
                return text;
            }
            string selectableText;
            // Like the dialog step, a true result returns selectableText without checking it for
            // blanks.
            if (SelectableTextReader.TryReadSelectableText(target, out selectableText)) {
                return selectableText;
            }
            // Last resort: TextPicker returns the first visible TMP text, then the localised
            // tooltip, each sanitised. When both are blank the label is empty and SpeakElement
            // treats the element as unlabelled.
            string visibleText = GetFirstVisibleText(target);
            string tooltipText = GetLocalizedTooltip(target);
            return TextPicker.FirstNonEmpty(string.Empty, visibleText, tooltipText);
        }

        private static string GetLocLabel(GameObject target) {
            // Matches by exact GameObject name anywhere from the target up to the root.
            if (!HasAncestorNamed(target.transform, StringTable.CachedText2827())) {
                return string.Empty;
            }
            // Uses the mod's own Loc lookup, not the game's localisation singleton that Localize
            // uses.
            return Dd2Accessibility.Localization.Loc.Get(StringTable.CachedText2828());
        }

        private static string GetMainMenuLabel(GameObject target) {
            if (target.GetComponentInParent<MainMenuUiScreenBhv>(true) == null) {
                return string.Empty;
            }
            // The ancestor names are checked in this order, and the first match decides the label.
            if (HasAncestorNamed(target.transform, StringTable.CachedText2829())) {
                return Localize(StringTable.CachedText2830());
            }
            if (HasAncestorNamed(target.transform, StringTable.CachedText2831())) {
                return Localize(StringTable.CachedText2832());
            }
            if (HasAncestorNamed(target.transform, StringTable.CachedText2833())) {
                // Reads the current profile from ProfileBhv.Instance directly, without a
                // HasInstance check.
                return SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetName();
            }
            return string.Empty;
        }

        private static string GetNestedLabel(GameObject target) {
            // Both named ancestors must be present. Either one alone yields an empty string.
            if (!HasAncestorNamed(target.transform, StringTable.CachedText2834()) || !HasAncestorNamed(target.transform, StringTable.CachedText2835())) {
                return string.Empty;
            }
            return Localize(StringTable.CachedText2456());
        }

        private static string GetProfileActionLabel(GameObject target) {
            // This gate is a substring match over the whole path, while the two checks below
            // require an exact ancestor name.
            if (!PathContains(target.transform, StringTable.CachedText2836())) {
                return string.Empty;
            }
            if (HasAncestorNamed(target.transform, StringTable.CachedText2739())) {
                return AppendProfileName(target, Localize(StringTable.CachedText2740()));
            }
            if (HasAncestorNamed(target.transform, StringTable.CachedText2737())) {
                return AppendProfileName(target, Localize(StringTable.CachedText2738()));
            }
            return string.Empty;
        }

        private static string Localize(string key) {
            GameLocalization localization;
            // An empty string is returned when the game's localisation singleton is not available,
            // so callers fall through to later readers.
            if (!Singleton<GameLocalization>.TryGetInstance(out localization)) {
                return string.Empty;
            }
            return localization.GetString(key, true);
        }

        private static string AppendProfileName(GameObject target, string label) {
            // A blank localised label suppresses the whole result, so the profile name is never
            // returned on its own from here.
            if (string.IsNullOrWhiteSpace(label)) {
                return string.Empty;
            }
            string profileName = GetProfileName(target);
            if (!string.IsNullOrWhiteSpace(profileName)) {
                // Label and name are joined with a string-table separator. Without a profile name,
                // only the label is returned.
                return label + StringTable.CachedText184() + profileName;
            }
            return label;
        }

        private static bool PathContains(Transform transform, string value) {
            // Ordinal comparison, so case and culture are not ignored.
            return GetHierarchyPath(transform).IndexOf(value, StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Same root-first walk as FocusSpeaker's version, but a null transform gives an empty
        /// string here instead of the fixed log text.
        /// </summary>
        private static string GetHierarchyPath(Transform transform) {
            if (transform == null) {
                return string.Empty;
            }
            string path = transform.name;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent) {
                path = parent.name + StringTable.CachedText75() + path;
            }
            return path;
        }

        private static bool HasAncestorNamed(Transform transform, string name) {
            // Starts at the transform itself, so a target whose own name matches counts as its own
            // ancestor.
            for (Transform current = transform; current != null; current = current.parent) {
                if (current.name == name) {
                    return true;
                }
            }
            return false;
        }

        private static string GetProfileName(GameObject target) {
            ProfileSelectItemBhv profileItem = target.GetComponentInParent<ProfileSelectItemBhv>(true);
            if (profileItem == null) {
                return string.Empty;
            }
            // The profile name is the text of the first TMP_InputField found under the profile
            // item, inactive ones included. An empty string is returned when none exists.
            TMP_InputField inputField = profileItem.GetComponentInChildren<TMP_InputField>(true);
            if (inputField != null) {
                return inputField.text;
            }
            return string.Empty;
        }

        private static string GetFirstVisibleText(GameObject target) {
            // Inactive children are collected but then filtered out. Only an active, enabled
            // component with non-blank text is returned, in the order GetComponentsInChildren
            // reports them, starting with the target itself.
            foreach (TMP_Text textComponent in target.GetComponentsInChildren<TMP_Text>(true)) {
                if (textComponent != null
                    && textComponent.gameObject.activeInHierarchy
                    && textComponent.enabled
                    && !string.IsNullOrWhiteSpace(textComponent.text)) {
                    return textComponent.text;
                }
            }
            return string.Empty;
        }

        private static string GetLocalizedTooltip(GameObject target) {
            // Checks the target and its parents first, then its children, returning the first
            // tooltip whose Text is not blank.
            LocalizedTextTooltipBhv tooltip = target.GetComponentInParent<LocalizedTextTooltipBhv>(true);
            if (tooltip != null && !string.IsNullOrWhiteSpace(tooltip.Text)) {
                return tooltip.Text;
            }
            tooltip = target.GetComponentInChildren<LocalizedTextTooltipBhv>(true);
            if (tooltip != null && !string.IsNullOrWhiteSpace(tooltip.Text)) {
                return tooltip.Text;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Picks among up to three candidate texts by priority after passing each through the log
    /// sanitiser.
    /// </summary>
    internal static class TextPicker
    {
        public static string FirstNonEmpty(string first, string second, string third) {
            // Emptiness is tested after sanitising, so a candidate that sanitises to nothing falls
            // through. For example, ("", "Play", "Tip") returns the sanitised "Play".
            string text = Sanitize(first);
            if (!string.IsNullOrEmpty(text)) {
                return text;
            }
            text = Sanitize(second);
            if (!string.IsNullOrEmpty(text)) {
                return text;
            }
            text = Sanitize(third);
            if (!string.IsNullOrEmpty(text)) {
                return text;
            }
            return string.Empty;
        }

        private static string Sanitize(string value) {
            // Null or whitespace input becomes an empty string without calling ForLog.
            if (!string.IsNullOrWhiteSpace(value)) {
                return Dd2Accessibility.Text.TextSanitizer.ForLog(value);
            }
            return string.Empty;
        }
    }
}
