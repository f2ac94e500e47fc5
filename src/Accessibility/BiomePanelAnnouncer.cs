/*
 * Speaks a summary of the biome panel when the game UI reports that the panel opened, and drops
 * the cached UI reference when it closes. OnBiomePanelToggled drives the flow.
 * TryGetBiomePanelSnapshot reads six private GameUIBhv fields by reflection through TryGetField,
 * then takes modifier, upgrade, goal and reward text from those widgets and from the BiomeManager.
 * It also builds one HeroGoal per active party goal row and looks up the keyboard binding for the
 * biome command. These parts fill a CharacterSheet that CharacterSheetSpeech turns into a single
 * announcement. A missing field, manager, party actor or binding, or an empty result, aborts the
 * snapshot and speaks a generic unavailable message instead of a partial summary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Run;
using Assets.Code.UI.Items;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using Diagnostics;
using HarmonyLib;
using KingdomAccessibility;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Accessibility
{
    internal static class BiomePanelAnnouncer
    {
        private const string BiomeGoalKey = "biome_goal";
        private const string MutatorNameKey = "mutator_name";
        private const string MutatorInfoKey = "mutator_info";
        private const string RewardTextKey = "text_reward";
        private const string BiomePanelName = "BiomePanel";

        /// <summary>
        /// AccessTools.Field yields null when the member name does not resolve, so these handles
        /// may be null; TryGetField reports that as missing metadata instead of throwing.
        /// </summary>
        private static readonly FieldInfo BiomeNameField =
            AccessTools.Field(typeof(GameUIBhv), Dd2Keys.GameUIBiomeNameField);
        private static readonly FieldInfo BiomeModifierNameField =
            AccessTools.Field(typeof(GameUIBhv), Dd2Keys.GameUIBiomeModifierNameField);
        private static readonly FieldInfo BiomeRewardsField =
            AccessTools.Field(typeof(GameUIBhv), Dd2Keys.GameUIBiomeRewardsField);
        private static readonly FieldInfo BiomeRewardItemField =
            AccessTools.Field(typeof(GameUIBhv), Dd2Keys.GameUIBiomeRewardItemField);
        private static readonly FieldInfo BiomePlayerGoalsField =
            AccessTools.Field(typeof(GameUIBhv), Dd2Keys.GameUIBiomePlayerGoalsField);
        private static readonly FieldInfo BiomeContainerField =
            AccessTools.Field(typeof(GameUIBhv), Dd2Keys.GameUIBiomeContainerField);

        /// <summary>
        /// Holds the GameUIBhv whose panel was last announced; ClearCachedReferences resets it to
        /// null when the panel closes.
        /// </summary>
        private static GameUIBhv currentGameUI;

        /// <summary>
        /// isNowInactive is the new panel state reported by the caller. The method acts only when
        /// that report agrees with gameUI.IsBiomePanelActive, so an "opened" report while the panel
        /// is still inactive, or the reverse, does nothing.
        /// </summary>
        public static void OnBiomePanelToggled(GameUIBhv gameUI, bool isNowInactive)
        {
            if (gameUI == null)
            {
                LogUnavailable(Dd2Keys.BiomeOverviewGameUiMissing);
                return;
            }

            if (!isNowInactive && gameUI.IsBiomePanelActive)
            {
                currentGameUI = gameUI;
                string announcement;
                Component activatedContainer;
                // On failure the specific cause has already been logged inside the snapshot code;
                // this adds the generic reason and speaks the unavailable message.
                if (!TryGetBiomePanelSnapshot(gameUI, out announcement, out activatedContainer))
                {
                    LogUnavailable(Dd2Keys.BiomeOverviewSnapshotUnavailable);
                    return;
                }

                // activatedContainer is non-null here because TryGetField fails on null, so the
                // hierarchy dump cannot dereference null.
                ScreenTextSnapshot.LogHierarchy(Dd2Keys.BiomeOverviewHierarchyLabel, activatedContainer.gameObject);
                ModLog.LogNotice(Dd2Keys.BiomeOverviewAnnouncedLogPrefix + TextSanitizer.ForLog(announcement) +
                    Dd2Keys.DoomResetActivatedLogSuffix);
                ScreenReaderService.Say(announcement);
                return;
            }

            if (isNowInactive && !gameUI.IsBiomePanelActive)
            {
                ClearCachedReferences(Dd2Keys.BiomeOverviewClosedReason);
            }
        }

        private static bool TryGetBiomePanelSnapshot(
            GameUIBhv gameUI,
            out string announcement,
            out Component activatedContainer)
        {
            announcement = string.Empty;
            activatedContainer = null;

            DataContextBhv biomeName;
            TextMeshProUGUI biomeModifierName;
            GameObject biomeRewards;
            UninteractableRewardItemBhv biomeRewardItem;
            List<GameObject> biomePlayerGoals;
            // The checks short-circuit: the first field that cannot be read stops the chain, so
            // only that field's warning is logged and later fields are never read.
            if (!TryGetField(BiomeNameField, gameUI, Dd2Keys.GameUIBiomeNameField, out biomeName) ||
                !TryGetField(BiomeModifierNameField, gameUI, Dd2Keys.GameUIBiomeModifierNameField,
                    out biomeModifierName) ||
                !TryGetField(BiomeRewardsField, gameUI, Dd2Keys.GameUIBiomeRewardsField, out biomeRewards) ||
                !TryGetField(BiomeRewardItemField, gameUI, Dd2Keys.GameUIBiomeRewardItemField,
                    out biomeRewardItem) ||
                !TryGetField(BiomePlayerGoalsField, gameUI, Dd2Keys.GameUIBiomePlayerGoalsField,
                    out biomePlayerGoals) ||
                !TryGetField(BiomeContainerField, gameUI, Dd2Keys.GameUIBiomeContainerField,
                    out activatedContainer))
            {
                return false;
            }

            GameTypeMgr gameTypeMgr = Singleton<GameTypeMgr>.Instance;
            // BiomeManager is used for modifier, upgrade and goal state, and RosterManager is used
            // later for party actors, so both must exist before any text is built.
            if (gameTypeMgr == null || gameTypeMgr.BiomeManager == null || gameTypeMgr.RosterManager == null)
            {
                ModLog.LogWarning2(Dd2Keys.BiomeOverviewStateMissing);
                return false;
            }

            BiomeManager biomeManager = gameTypeMgr.BiomeManager;
            string biomeModifierTitle = string.Empty;
            string biomeModifierDescription = string.Empty;
            // The modifier title and description are read from the biomeName data context, not
            // from BiomeManager, and only when a modifier is set; otherwise both stay empty.
            if (biomeManager.CurrentBiomeModifier != null)
            {
                biomeModifierTitle = GetLocalizedField(biomeName, Dd2Keys.GameUIBiomeModifierTitle);
                biomeModifierDescription = GetLocalizedField(biomeName,
                    Dd2Keys.GameUIBiomeModifierDescriptionField);
            }

            string biomeUpgradeNames = string.Empty;
            // The upgrade text is the visible text of the biomeModifierName label, used only when
            // at least one upgrade instance exists; a null or empty list leaves it empty.
            if (biomeManager.CurrentBiomeUpgradeInstances != null &&
                biomeManager.CurrentBiomeUpgradeInstances.Count > 0)
            {
                biomeUpgradeNames = TextSanitizer.ForLog(biomeModifierName.text);
            }

            string biomeGoalTitle = string.Empty;
            string biomeGoalAttainment = string.Empty;
            if (biomeManager.CurrentBiomeGoal != null)
            {
                biomeGoalTitle = GetLocalizedField(biomeName,
                    Dd2Keys.GameUIBiomeGoalDescriptionField);
                biomeGoalAttainment = GetBiomeGoalAttainment(biomeManager.CurrentBiomeGoalState);
            }

            // Reward text never aborts the snapshot; it may come back built from zero parts.
            string biomeRewardText = GetRewardText(biomeName, biomeRewards, biomeRewardItem);
            List<HeroGoal> playerGoals;
            if (!TryGetPlayerGoalAnnouncements(gameTypeMgr, biomePlayerGoals, out playerGoals))
            {
                return false;
            }

            // An empty return means no usable keyboard binding was found, and the lookup has
            // already logged why.
            string pressShortcut = GetPrimaryInputBindingForLog(Dd2Keys.GameUIBiomeCommandAction);

            if (string.IsNullOrWhiteSpace(pressShortcut))
            {
                ModLog.LogWarning2(
                    string.Format(Dd2Keys.BiomeOverviewCommandTextMissingFormat, pressShortcut.Length));
                return false;
            }

            // The argument order follows the CharacterSheet constructor, and string fields that
            // were skipped above are passed as empty strings rather than null.
            CharacterSheet model = new CharacterSheet(
                biomeModifierTitle,
                biomeModifierDescription,
                biomeUpgradeNames,
                biomeGoalTitle,
                biomeGoalAttainment,
                biomeRewardText,
                playerGoals,
                pressShortcut);
            announcement = CharacterSheetSpeech.BuildSheetSpeech(model);
            // A sheet whose speech comes out blank counts as a failure, so the caller speaks the
            // unavailable message instead of saying nothing.
            if (string.IsNullOrWhiteSpace(announcement))
            {
                ModLog.LogWarning2(Dd2Keys.BiomeOverviewNoAnnouncement);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds reward speech from up to two parts. The lore reward text is used when the rewards
        /// object is active in the hierarchy, and the item description when the reward item is
        /// active and holds a valid item. Example: rewards hidden and item shown gives only the
        /// item description.
        /// </summary>
        private static string GetRewardText(
            DataContextBhv biomeName,
            GameObject biomeRewards,
            UninteractableRewardItemBhv biomeRewardItem)
        {
            List<string> rewardParts = new List<string>();
            if (biomeRewards.activeInHierarchy)
            {
                string loreRewardText = biomeName.GetStringValue(Dd2Keys.GameUIBiomeLoreRewardText);
                AddIfNotBlank(rewardParts, loreRewardText);
            }

            if (biomeRewardItem.gameObject.activeInHierarchy && ItemUtils.IsValid(biomeRewardItem.Item))
            {
                string itemTooltip = LootItemSpeech.DescribeItem(biomeRewardItem.Item, true);
                AddIfNotBlank(rewardParts, itemTooltip);
            }

            return CharacterSheetTargetSpeech.Build(rewardParts.ToArray());
        }

        /// <summary>
        /// Goal rows and party actors are paired by index, so row i describes partyActors[i].
        /// Example: four rows and a party of three work if row 3 is inactive, but fail if row 3 is
        /// active. Because the list is created before any return, the caller never gets null, but
        /// on failure it may hold the goals added so far.
        /// </summary>
        private static bool TryGetPlayerGoalAnnouncements(
            GameTypeMgr gameTypeMgr,
            IReadOnlyList<GameObject> playerGoalObjects,
            out List<HeroGoal> announcements)
        {
            announcements = new List<HeroGoal>();
            IReadOnlyList<ActorInstance> partyActors = gameTypeMgr.RosterManager.GetPartyActors();
            if (partyActors == null)
            {
                ModLog.LogWarning2(Dd2Keys.BiomeOverviewPartyActorsMissing);
                return false;
            }

            for (int index = 0; index < playerGoalObjects.Count; index++)
            {
                GameObject playerGoalObject = playerGoalObjects[index];
                // A null row aborts even if it would have been skipped as inactive, because the
                // null check runs before the active check.
                if (playerGoalObject == null)
                {
                    ModLog.LogWarning2(
                        string.Format(Dd2Keys.BiomeOverviewPlayerGoalObjectMissingFormat, index));
                    return false;
                }

                // activeSelf checks only the row's own flag, so a row under an inactive parent is
                // still announced.
                if (!playerGoalObject.activeSelf)
                {
                    continue;
                }

                if (index >= partyActors.Count || partyActors[index] == null)
                {
                    ModLog.LogWarning2(
                        string.Format(Dd2Keys.BiomeOverviewPlayerGoalActorMissingFormat, index));
                    return false;
                }

                ActorInstance actor = partyActors[index];
                RunGoalDefinition runGoal = actor.RunGoal;
                if (runGoal == null)
                {
                    ModLog.LogWarning2(
                        string.Format(Dd2Keys.BiomeOverviewPlayerGoalDataMissingFormat, index, actor.ActorGuid));
                    return false;
                }

                string actorName = TextSanitizer.ForLog(actor.ActorName);
                string goalSummary = BuildGoalSummary(runGoal, actor);
                string goalAttainment = Loc.Get(actor.GetIsRunGoalComplete(runGoal) ?
                    Dd2Keys.BiomeOverviewGoalReached :
                    Dd2Keys.BiomeOverviewGoalInProgress);
                // The reward text is not part of the blank check below and may be empty.
                string goalReward = GetGoalRewardText(runGoal, actor);

                // Only name, summary and attainment are required; the warning logs their lengths
                // rather than the text.
                if (string.IsNullOrWhiteSpace(actorName) || string.IsNullOrWhiteSpace(goalSummary) ||
                    string.IsNullOrWhiteSpace(goalAttainment))
                {
                    ModLog.LogWarning2(
                        string.Format(Dd2Keys.BiomeOverviewSafeTextMissingFormat, index, actorName.Length,
                            goalSummary.Length, goalAttainment.Length));
                    return false;
                }

                announcements.Add(new HeroGoal(actorName, goalSummary, goalAttainment, goalReward));
            }

            return true;
        }

        /// <summary>
        /// Uses the progress flavour string when it is not blank, otherwise the plain goal
        /// description. It then joins that title with the actor's progress string through
        /// CharacterSheetTargetSpeech.Build.
        /// </summary>
        internal static string BuildGoalSummary(RunGoalDefinition runGoal, ActorInstance actor)
        {
            string progressFlavourTitle = RunGoalDescription.GetProgressFlavourString(runGoal);
            if (string.IsNullOrWhiteSpace(progressFlavourTitle))
            {
                progressFlavourTitle = RunGoalDescription.GetDescription(runGoal, false);
            }

            string progressString = RunGoalDescription.GetProgressString(runGoal, actor);
            return CharacterSheetTargetSpeech.Build(new string[] { progressFlavourTitle, progressString });
        }

        /// <summary>
        /// Starts from the loot-count format filled with m_Score. The objective and donut icons
        /// replace it with the actor's loot description, each with its own fallback key. The
        /// collectible icon uses a key built from prefix, loot table id and suffix. Any other icon
        /// with a non-blank loot table id uses the generic loot-table text. A non-blank tooltip key
        /// override wins over all of these. Example: an unmatched icon, an empty loot table id and
        /// no override keep the count text.
        /// </summary>
        internal static string GetGoalRewardText(RunGoalDefinition runGoal, ActorInstance actor)
        {
            Localization localization = Singleton<Localization>.Instance;
            if (localization == null)
            {
                ModLog.LogWarning2(Dd2Keys.BiomeOverviewLocalizationMissing);
                return string.Empty;
            }

            string localizedText = string.Format(localization.GetString(
                Dd2Keys.BiomeOverviewLootCountFormat, true), runGoal.m_Score);
            if (runGoal.m_GoalIconOverride == Dd2Keys.GameUIRunGoalIconObjective)
            {
                localizedText = actor.GetRunGoalLootDescription();
                if (string.IsNullOrWhiteSpace(localizedText))
                {
                    localizedText = localization.GetString(Dd2Keys.GameUIRunGoalLootMissing, true);
                }
            }
            else if (runGoal.m_GoalIconOverride == Dd2Keys.GameUIRunGoalIconDonut)
            {
                localizedText = actor.GetRunGoalLootDescription();
                if (string.IsNullOrWhiteSpace(localizedText))
                {
                    localizedText = localization.GetString(Dd2Keys.GameUIRunGoalSpawnableMissing, true);
                }
            }
            else if (runGoal.m_GoalIconOverride == Dd2Keys.GameUIRunGoalIconCollectible)
            {
                localizedText = localization.GetString(Dd2Keys.GameUIRunGoalCollectPrefix +
                    runGoal.m_LootTableId + Dd2Keys.GameUIRunGoalCollectSuffix, true);
            }
            else if (!string.IsNullOrWhiteSpace(runGoal.m_LootTableId))
            {
                localizedText = localization.GetString(Dd2Keys.GameUIRunGoalLootTableDescription, true);
            }

            if (!string.IsNullOrWhiteSpace(runGoal.m_GoalTooltipLocKeyOverride))
            {
                localizedText = localization.GetString(runGoal.m_GoalTooltipLocKeyOverride, true);
            }

            return TextSanitizer.ForLog(localizedText);
        }

        /// <summary>
        /// Enum values not listed here map to the unknown-state text instead of throwing.
        /// </summary>
        private static string GetBiomeGoalAttainment(BiomeGoalState state)
        {
            switch (state)
            {
                case BiomeGoalState.Success:
                    return Loc.Get(Dd2Keys.BiomeOverviewGoalReached);
                case BiomeGoalState.Fail:
                    return Loc.Get(Dd2Keys.BiomeOverviewGoalFailed);
                case BiomeGoalState.InProgress:
                    return Loc.Get(Dd2Keys.BiomeOverviewGoalInProgress);
                default:
                    return Loc.Get(Dd2Keys.BiomeOverviewGoalStateUnknown);
            }
        }

        /// <summary>
        /// Scans the action's bindings in order and returns the first sanitized display string that
        /// is not blank, from a binding whose effective path contains the keyboard scheme text,
        /// compared without case. Example: bindings [gamepad, keyboard] skips index 0 and returns
        /// the display string for index 1. Returns empty when there is no input system, no such
        /// action, or no match.
        /// </summary>
        private static string GetPrimaryInputBindingForLog(string actionName)
        {
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
            {
                ModLog.LogWarning2(Dd2Keys.BiomeOverviewInputUnavailable);
                return string.Empty;
            }

            InputAction action = SingletonMonoBehaviour<InputSystemBhv>.Instance.GetInputAction(actionName);
            if (action == null)
            {
                ModLog.LogWarning2(Dd2Keys.BiomeOverviewInputMissingPrefix + actionName);
                return string.Empty;
            }

            for (int index = 0; index < action.bindings.Count; index++)
            {
                string effectivePath = action.bindings[index].effectivePath;
                if (string.IsNullOrWhiteSpace(effectivePath) ||
                    effectivePath.IndexOf(Dd2Keys.GameUIBiomeKeyboardControlScheme,
                        StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                // The display string is requested by binding index, so it describes the same
                // binding whose path matched.
                string displayString = TextSanitizer.ForLog(
                    action.GetBindingDisplayString(index));
                if (!string.IsNullOrWhiteSpace(displayString))
                {
                    return displayString;
                }
            }

            ModLog.LogWarning2(
                Dd2Keys.BiomeOverviewPrimaryBindingMissingPrefix + actionName);
            return string.Empty;
        }

        private static string GetLocalizedField(DataContextBhv dataContext, string fieldName)
        {
            return TextSanitizer.ForLog(dataContext.GetStringValue(fieldName));
        }

        /// <summary>
        /// The value is sanitized before the blank check, so text that becomes blank only after
        /// sanitizing is dropped, and the sanitized form is what gets stored.
        /// </summary>
        private static void AddIfNotBlank(List<string> values, string value)
        {
            string safeValue = TextSanitizer.ForLog(value);
            if (!string.IsNullOrWhiteSpace(safeValue))
            {
                values.Add(safeValue);
            }
        }

        /// <summary>
        /// Fails in three ways, each logged: unresolved metadata, a read that throws, or a null
        /// value. Because of the "as T" cast, a value of the wrong type also counts as null.
        /// </summary>
        private static bool TryGetField<T>(FieldInfo field, object instance, string memberName, out T value)
            where T : class
        {
            value = null;

            if (field == null)
            {
                ModLog.LogWarning2(Dd2Keys.BiomeOverviewFieldMetadataMissingPrefix + memberName);
                return false;
            }

            try
            {
                value = field.GetValue(instance) as T;
            }
            catch (Exception exception)
            {
                ModLog.LogWarning2(
                    string.Format(Dd2Keys.BiomeOverviewFieldReadFailedFormat,
                        memberName, exception));
                return false;
            }

            if (value == null)
            {
                ModLog.LogWarning2(Dd2Keys.BiomeOverviewFieldNullPrefix + memberName);
                return false;
            }

            return true;
        }

        private static void ClearCachedReferences(string reason)
        {
            currentGameUI = null;
            ModLog.LogNotice(Dd2Keys.BiomeOverviewClosedLogPrefix + reason);
        }

        /// <summary>
        /// Unlike the doom reset reader, this speaks the unavailable message on every failure, not
        /// once.
        /// </summary>
        private static void LogUnavailable(string reason)
        {
            ModLog.LogWarning2(Dd2Keys.BiomeOverviewUnavailablePrefix + reason);
            ScreenReaderService.Say(Loc.Get(Dd2Keys.BiomeOverviewUnavailableSpeech));
        }
    }
}
