/*
 * Offers a confirmation dialog that, once accepted, kills every party member except the first and
 * then fires a story-triggered event for an assistance story. That story is taken from the active
 * biome's story-assist tile prefabs. ShowAssistConfirmation runs the shared checks in
 * TryGetStartParams, snapshots the party's actor GUIDs and names, and leaves the work to Apply
 * through the dialog's accept callback. Apply repeats the checks and refuses if the GUID list has
 * changed since the dialog opened. Start parameters are read from TriggerStoryBhv fields through
 * reflection and stored in an immutable StoryTriggerData. Most refusals go through Decline, which
 * logs the reason and speaks a failure message.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Accessibility;
using AltarAccessibility;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Triggers;
using Assets.Code.Roster;
using Assets.Code.Source;
using Assets.Code.Story;
using Assets.Code.Story.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Diagnostics;
using HarmonyLib;
using UnityEngine;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;

namespace AccessibilityAnnouncements
{
    internal static class StoryAssistFlow
    {
        /// <summary>
        /// Reflection handles for the three TriggerStoryBhv fields that TryReadStartParams reads.
        /// Any of them can be null, which TryGetStoryAssistStartParams checks first.
        /// </summary>
        private static readonly FieldInfo TagsField = AccessTools.Field(typeof(TriggerStoryBhv), StringTable.ajc());
        private static readonly FieldInfo AnyTagField = AccessTools.Field(typeof(TriggerStoryBhv), StringTable.ajD());
        private static readonly FieldInfo TintField = AccessTools.Field(typeof(TriggerStoryBhv), StringTable.ajd());
        public static void ShowAssistConfirmation()
        {
            if (!TryGetStartParams(out IReadOnlyList<ActorInstance> party, out StoryTriggerData
                startParams))
            {
                return;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                Decline(StringTable.aJQ());
                return;
            }

            // The accept delegate captures this GUID snapshot, and Apply compares it against the
            // live party. The dialog therefore does not act on a party that changed while it was
            // open.
            IReadOnlyList<uint> actorGuids = ActorGuids(party);
            // party[0] is the member that is kept. TryGetStartParams has already ensured at least
            // one living member.
            string primaryName = DebugCheatMenu.DescribeActor(party[0]);
            List<string> companionNames = new List<string>();
            for (int index = 1; index < party.Count; index++)
            {
                companionNames.Add(DebugCheatMenu.DescribeActor(party[index]));
            }

            // With no companions, a localized fallback replaces the name list. Otherwise the names
            // are joined with a localized separator, so two companions get one separator between
            // them.
            string companions = companionNames.Count == 0
                ? Loc.Get(StringTable.aJq())
                : string.Join(Loc.Get(StringTable.Text463()), companionNames.ToArray());
            // Accepting runs Apply with the snapshot; cancelling only logs.
            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.WARNING,
                Loc.Get(StringTable.aJR()),
                Loc.Get(StringTable.aJr(), primaryName, companions),
                delegate { Apply(actorGuids); },
                Loc.Get(StringTable.aJS()),
                delegate { ModLog.LogLabeled(StringTable.Text392(), StringTable.aJw()); },
                Loc.Get(StringTable.aJs()),
                ScreenStackBhv.Layer.DIALOGUE,
                false);
        }

        /// <summary>
        /// Runs from the dialog callback, possibly after the game state has moved on, so every
        /// precondition is checked again.
        /// </summary>
        private static void Apply(IReadOnlyList<uint> expectedActorGuids)
        {
            if (!TryGetStartParams(out IReadOnlyList<ActorInstance> party, out StoryTriggerData
                startParams))
            {
                return;
            }

            IReadOnlyList<uint> actualActorGuids = ActorGuids(party);
            // Any difference reported by AreUintListsEqual refuses the action before anyone is
            // killed.
            if (!UintListComparer.AreUintListsEqual(expectedActorGuids, actualActorGuids))
            {
                Decline(StringTable.aJT());
                return;
            }

            ModLog.LogLabeled(
                StringTable.Text392(),
                string.Format(StringTable.aJt(), party[0].ActorGuid, party.Count - 1));
            ScreenReaderService.Say(Loc.Get(StringTable.aJU()));

            // Starts at index 1 so the first member survives. Each companion is killed with debug
            // death and source types, passing its own GUID as the last argument.
            for (int index = 1; index < party.Count; index++)
            {
                ActorInstance companion = party[index];
                ModLog.LogLabeled(
                    StringTable.Text392(),
                    string.Format(
                        StringTable.aJu(),
                        companion.ActorGuid,
                        TextSanitizer.ForLog(DebugCheatMenu.DescribeActor(companion))));
                companion.Kill(
                    DeathType.DEBUG,
                    SourceType.DEBUG,
                    null,
                    0f,
                    companion.ActorGuid);
            }

            // The companions are already dead when this runs. If triggering throws, the error is
            // logged, a failure message is spoken, and the method stops without the success log.
            try
            {
                StoryType storyType = startParams.StoryType;
                IReadOnlyList<string> drawableTags = startParams.DrawTags;
                // The single any-tag is wrapped in a one-item list, and that item can be null when
                // the trigger held no any-tag.
                List<string> anyTags = new List<string> { startParams.AnyTag };
                Color tintColour = startParams.TintColour;
                EventStoryTriggered.Trigger(
                    storyType,
                    drawableTags,
                    anyTags,
                    startParams.BackgroundScene,
                    startParams.BattleConfigurationTableId,
                    0,
                    startParams.NodeSubType,
                    null,
                    startParams.TitleLocKey,
                    null,
                    tintColour);
            }
            catch (Exception exception)
            {
                ModLog.LogError2(StringTable.aJV() + exception);
                ScreenReaderService.Say(Loc.Get(StringTable.aJv()));
                return;
            }
            ModLog.LogLabeled(
                StringTable.Text392(),
                string.Format(
                    StringTable.aJW(),
                    party[0].ActorGuid,
                    TextSanitizer.ForLog(startParams.NodeSubType)));
        }

        /// <summary>
        /// Both outputs start null. Party is assigned once the roster is reached, so it can be
        /// non-null even when false is returned. Callers should rely only on the return value.
        /// </summary>
        private static bool TryGetStartParams(
            out IReadOnlyList<ActorInstance> party,
            out StoryTriggerData startParams)
        {
            party = null;
            startParams = null;
            if (!DebugCheatMenu.TryGetGameModeForDebug(StringTable.aJX(), StringTable.aJv(), out GameModeMgr
                gameModeMgr))
            {
                return false;
            }

            // Allowed only during an expedition while in driving mode.
            if (Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.EXPEDITION ||
                GameModeMgr.CurrentMode != GameModeType.DRIVING)
            {
                return Decline(StringTable.aJx());
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                return Decline(StringTable.aJQ());
            }

            CommonUiBhv uiManager = SingletonMonoBehaviour<CommonUiBhv>.Instance;
            // Refused while a story screen is opening or shown, or while StoryChoiceAnnouncer
            // reports an active story.
            if (uiManager.IsStoryScreenOpening || uiManager.IsStoryScreenActive || StoryChoiceAnnouncer.IsStoryActive)
            {
                return Decline(StringTable.aJY());
            }

            RosterManager roster = Singleton<GameTypeMgr>.Instance.RosterManager;
            if (roster == null)
            {
                return Decline(StringTable.aJy());
            }

            party = roster.GetPartyActors();
            if (party == null || party.Count == 0)
            {
                return Decline(StringTable.aJZ());
            }

            // Any null or dead member refuses, and the reason carries that member's index. For
            // example, a dead third member appends 2.
            for (int index = 0; index < party.Count; index++)
            {
                ActorInstance actor = party[index];
                if (actor == null || !actor.IsLiving)
                {
                    return Decline(StringTable.aJz() + index);
                }
            }

            // A missing start parameter set is declined here, because TryGetStoryAssistStartParams
            // returns false without speaking anything.
            return TryGetStoryAssistStartParams(out startParams) || Decline(StringTable.ajA());
        }

        /// <summary>
        /// Searches the active biome's story-assist tile prefabs in order and returns the first
        /// ASSISTANCE trigger whose fields read cleanly. A trigger that fails to read is skipped
        /// and the search goes on.
        /// </summary>
        private static bool TryGetStoryAssistStartParams(out StoryTriggerData startParams)
        {
            startParams = null;
            if (TagsField == null || AnyTagField == null || TintField == null)
            {
                ModLog.LogError2(StringTable.aja());
                return false;
            }

            if (!Singleton<ResourceDatabaseBiomeData>.HasInstance())
            {
                return false;
            }

            BiomeData biomeData = Singleton<ResourceDatabaseBiomeData>.Instance.GetBiomeData(GameTypeMgr.ActiveBiome);
            if (biomeData == null || !biomeData.IsLoaded())
            {
                return false;
            }

            IReadOnlyList<TileNodeBhv> assistTiles = biomeData.GetNodeTilePrefabs(NodeType.STORY_ASSIST);
            if (assistTiles == null)
            {
                return false;
            }

            for (int tileIndex = 0; tileIndex < assistTiles.Count; tileIndex++)
            {
                TileNodeBhv tile = assistTiles[tileIndex];
                if (tile == null)
                {
                    continue;
                }

                // Passing true includes triggers on inactive children.
                TriggerStoryBhv[] triggers = tile.GetComponentsInChildren<TriggerStoryBhv>(true);
                for (int triggerIndex = 0; triggerIndex < triggers.Length; triggerIndex++)
                {
                    TriggerStoryBhv trigger = triggers[triggerIndex];
                    if (trigger == null || trigger.StoryType != StoryType.ASSISTANCE)
                    {
                        continue;
                    }

                    // This is always ASSISTANCE here because of the filter above.
                    StoryType storyType = trigger.StoryType;
                    if (TryReadStartParams(tile, trigger, storyType, out startParams))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the three reflected fields and checks their types before building the result. The
        /// tags are copied into a new list, so the result does not share the trigger's own list.
        /// </summary>
        private static bool TryReadStartParams(
            TileNodeBhv tile,
            TriggerStoryBhv trigger,
            StoryType storyType,
            out StoryTriggerData startParams)
        {
            startParams = null;
            object rawTags;
            object rawAnyTag;
            object rawTint;
            try
            {
                rawTags = TagsField.GetValue(trigger);
                rawAnyTag = AnyTagField.GetValue(trigger);
                rawTint = TintField.GetValue(trigger);
            }
            catch (Exception exception)
            {
                ModLog.LogError2(StringTable.ajB() + exception);
                return false;
            }

            List<string> tags = rawTags as List<string>;
            string anyTag = rawAnyTag as string;
            // Because && binds tighter than ||, this fails on a missing tag list, on a non-null
            // any-tag that is not a string, or on a tint that is not a Color. A null any-tag is
            // accepted.
            if (tags == null || rawAnyTag != null && anyTag == null || !(rawTint is Color))
            {
                ModLog.LogError2(StringTable.ajb());
                return false;
            }

            Color tint = (Color)rawTint;
            // Background scene and battle table come from the trigger, the subtype comes from the
            // tile, and the title key is the story type's name.
            startParams = new StoryTriggerData(
                storyType,
                new List<string>(tags),
                anyTag,
                trigger.CombatArenaBgOverride,
                trigger.BattleConfigurationTableId,
                tile.GetNodeSubType(),
                storyType.GetName(),
                tint);
            return true;
        }

        /// <summary>
        /// Keeps party order, and that order is what Apply's comparison receives.
        /// </summary>
        private static IReadOnlyList<uint> ActorGuids(IReadOnlyList<ActorInstance> party)
        {
            List<uint> guids = new List<uint>(party.Count);
            for (int index = 0; index < party.Count; index++)
            {
                guids.Add(party[index].ActorGuid);
            }
            return guids;
        }

        /// <summary>
        /// Always returns false, so callers can write return Decline(...) or place it after || as
        /// the failure branch.
        /// </summary>
        private static bool Decline(string reason)
        {
            ModLog.LogLabeled(StringTable.Text392(), StringTable.ajC() + reason);
            ScreenReaderService.Say(Loc.Get(StringTable.aJv()));
            return false;
        }

        /// <summary>
        /// Immutable holder for one trigger's start parameters: readonly fields exposed only
        /// through getters.
        /// </summary>
        private sealed class StoryTriggerData
        {
            private readonly StoryType storyType;
            private readonly IReadOnlyList<string> drawTags;
            private readonly string anyTag;
            private readonly string backgroundScene;
            private readonly string battleConfigurationTableId;
            private readonly string nodeSubType;
            private readonly string titleLocKey;
            private readonly Color tintColour;

            internal StoryTriggerData(
                StoryType storyType,
                IReadOnlyList<string> drawTags,
                string anyTag,
                string backgroundScene,
                string battleConfigurationTableId,
                string nodeSubType,
                string titleLocKey,
                Color tintColour)
            {
                this.storyType = storyType;
                this.drawTags = drawTags;
                this.anyTag = anyTag;
                this.backgroundScene = backgroundScene;
                this.battleConfigurationTableId = battleConfigurationTableId;
                this.nodeSubType = nodeSubType;
                this.titleLocKey = titleLocKey;
                this.tintColour = tintColour;
            }
            internal StoryType StoryType { get { return storyType; } }
            internal IReadOnlyList<string> DrawTags { get { return drawTags; } }
            internal string AnyTag { get { return anyTag; } }
            internal string BackgroundScene { get { return backgroundScene; } }
            internal string BattleConfigurationTableId { get { return battleConfigurationTableId; } }
            internal string NodeSubType { get { return nodeSubType; } }
            internal string TitleLocKey { get { return titleLocKey; } }
            internal Color TintColour { get { return tintColour; } }
        }
    }
}
