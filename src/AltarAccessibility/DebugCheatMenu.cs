/*
 * Runs a screen-reader menu of test actions that works only while ModConfig.DebugMode is on.
 * OpenDebugMenu marks the menu open and speaks the current entry. HandleNavigationCommand then
 * moves the wrapped selection, or activates the chosen entry; activating closes the menu and
 * dispatches to that entry's handler. Most handlers check the game's current type, mode and
 * singletons, then either act at once or show a confirmation dialog whose confirm callback runs
 * the same checks again before changing anything. Actions that span a mode change keep a target or
 * saved preference in static fields, register a one-shot GameModeMgr callback, and clear or
 * restore that state when it fires.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Presentation.Queries;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Kingdom;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Map;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Triggers;
using Assets.Code.Math;
using Assets.Code.Quirk;
using Assets.Code.Roster;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Transitions;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using UnityEngine;
namespace AltarAccessibility
{
    /// <summary>
    /// All state is static, so only one operation of each kind can be pending at a time. The
    /// pending and test flags below are set when an operation starts and cleared by its matching
    /// callback or Restore method. The context checks read those flags to refuse starting the same
    /// operation twice.
    /// </summary>
    internal static class DebugCheatMenu
    {
        /// <summary>
        /// The order here is the order in which entries are spoken and navigated, and the 27
        /// entries wrap around at both ends. ActivateSelection and GetItemLabel match on the enum
        /// value, not the position, so a new entry added here also needs a branch in both methods.
        /// </summary>
        private static readonly DebugMenuItem[] menuItems = new DebugMenuItem[]
        {
            DebugMenuItem.EnterKingdomInn,
            DebugMenuItem.AddKingdomMaterials,
            DebugMenuItem.AddGold,
            DebugMenuItem.DamageHero,
            DebugMenuItem.AddQuirk,
            DebugMenuItem.RespawnInnTreasure,
            DebugMenuItem.StartSiege,
            DebugMenuItem.ForceEndSiegeCombat,
            DebugMenuItem.ForceKingdomVictory,
            DebugMenuItem.OpenInnStorage,
            DebugMenuItem.TriggerGameOver,
            DebugMenuItem.ReplaceOneHero,
            DebugMenuItem.ReplaceTwoHeroes,
            DebugMenuItem.ReplaceThreeHeroes,
            DebugMenuItem.StoryAssist,
            DebugMenuItem.RelationshipTest,
            DebugMenuItem.HireTest,
            DebugMenuItem.AltarAllMemories,
            DebugMenuItem.AltarAllUnlocks,
            DebugMenuItem.HeroObjectiveToast,
            DebugMenuItem.LootToast,
            DebugMenuItem.SellItem,
            DebugMenuItem.BuyItem,
            DebugMenuItem.BiomeTravel,
            DebugMenuItem.DebugBattle,
            DebugMenuItem.ChainedBattle,
            DebugMenuItem.MaxDoom
        };

        /// <summary>
        /// Gates HandleKeyEvent and HandleNavigationCommand. It is cleared when an entry is
        /// activated, on cancel, on close, by EndEmbarkTest, and whenever an entry point finds
        /// debug mode off.
        /// </summary>
        private static bool isMenuOpen;

        /// <summary>
        /// Kept when the menu closes, so reopening the menu returns to the last entry spoken.
        /// </summary>
        private static int selectedIndex;

        /// <summary>
        /// Armed by StartHireTest and disarmed by RestoreHireTest. While it is set,
        /// TryGetHireContext refuses a second hire test.
        /// </summary>
        private static bool hireTestActive;

        /// <summary>
        /// Value of INN_TEST_HIRE before the hire test overrode it. RestoreHireTest writes it back.
        /// </summary>
        private static bool savedInnTestHire;

        /// <summary>
        /// Armed by StartAltarMemories and disarmed by RestoreAltarMemories. Both altar-related
        /// tests refuse to start while it is set.
        /// </summary>
        private static bool altarMemoriesTestActive;

        /// <summary>
        /// Value of ALTAR_OF_HOPE_ALL_MEMORIES before the memories test set it to true.
        /// </summary>
        private static bool savedAltarAllMemories;

        /// <summary>
        /// Armed by SaveAllUnlocksPrefs. RestoreAllUnlocks only writes the saved values while this
        /// flag is set.
        /// </summary>
        private static bool allUnlocksTestActive;

        /// <summary>
        /// Original ALTAR_OF_HOPE_ALL_MEMORIES as seen by the all-unlocks test. It is kept
        /// separately from savedAltarAllMemories so each test restores its own snapshot.
        /// </summary>
        private static bool savedUnlocksAltarAllMemories;

        /// <summary>
        /// Original PROFILE_TEST_ALL_UNLOCKS, written back by RestoreAllUnlocks.
        /// </summary>
        private static bool savedProfileAllUnlocks;

        /// <summary>
        /// Set from StartRelationshipTest until RestoreRelationshipTest runs. It blocks a second
        /// relationship test and makes repeated restores return early.
        /// </summary>
        private static bool relationshipTestActive;

        /// <summary>
        /// Embark amount preference read before the test replaced it with 1. It is reset to 0 once
        /// restored.
        /// </summary>
        private static int savedRelationshipEmbarkAmount;

        /// <summary>
        /// Set from the moment a hero replacement is confirmed until the next mode entry starts.
        /// TryGetReplacementTargets refuses a new replacement while it is set.
        /// </summary>
        private static bool replacementPending;

        /// <summary>
        /// Count spoken back by OnReplacementInnEntered. It is 0 whenever nothing is pending.
        /// </summary>
        private static int pendingReplacementCount;

        /// <summary>
        /// Scenario built by StartChainedBattle. It is held until OnCombatExited installs it after
        /// driving mode exits, and is null afterwards.
        /// </summary>
        private static CombatScenarioData pendingCombatScenario;

        /// <summary>
        /// Scenario object seen at the latest combat entry of the chain. It is compared by
        /// reference to tell a repeated entry from the first one.
        /// </summary>
        private static CombatScenarioData lastCombatScenario;

        /// <summary>
        /// True from StartChainedBattle until ResetChainedBattle. While it is set, OnCombatEntered
        /// keeps re-registering itself.
        /// </summary>
        private static bool chainedBattleActive;

        /// <summary>
        /// Set while an inn transition started by EnterKingdomInn or EnterInn waits for
        /// OnInnEntered. EnterKingdomInn refuses to start another one meanwhile, and OnInnEntered
        /// ignores calls while it is false.
        /// </summary>
        private static bool innTransitionPending;

        /// <summary>
        /// Resolved once, when the class is initialized, using a method name from StringTable. It
        /// is null if KingdomManager has no non-public instance method of that name, and
        /// ForceVictory checks for that before invoking it.
        /// </summary>
        private static readonly MethodInfo forceVictoryMethod = typeof(KingdomManager).GetMethod(StringTable.mP(), BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Guid of the actor chosen by PromptDamageHero. 0 means no target; ApplyDamage and
        /// CancelDamage reset it to 0.
        /// </summary>
        private static uint damageTargetGuid;

        /// <summary>
        /// Guid of the actor chosen by PromptAddQuirk. 0 means no target; ApplyAddQuirk and
        /// CancelAddQuirk reset it to 0.
        /// </summary>
        private static uint quirkTargetGuid;

        /// <summary>
        /// Guid of the siege chosen by PromptSiege. 0 means none; ApplySiege and CancelSiege reset
        /// it to 0.
        /// </summary>
        private static uint siegeGuid;

        /// <summary>
        /// Public exit hook. It always closes the menu, and if a relationship test is still armed
        /// it writes back the saved embark amount. This covers calls that arrive before
        /// OnEmbarkEntered has restored the preference.
        /// </summary>
        public static void EndEmbarkTest()
        {
            isMenuOpen = false;

            if (!relationshipTestActive)
            {
                return;
            }

            ModLog.LogLabeled(StringTable.ji(), StringTable.jJ());
            // RestoreRelationshipTest checks the flag again, so a later call from OnEmbarkEntered
            // returns early instead of writing a second time.
            RestoreRelationshipTest();
        }

        /// <summary>
        /// Opens the menu only in debug mode. Otherwise it logs and speaks a refusal and leaves
        /// isMenuOpen false.
        /// </summary>
        public static void OpenDebugMenu()
        {
            if (!ModConfig.DebugMode)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.jj());
                ScreenReaderService.Say(Loc.Get(StringTable.jK()));
                return;
            }

            isMenuOpen = true;
            // The previous selection is kept between openings. It is passed through WrapIndex so a
            // stored index still lands inside menuItems.
            selectedIndex = WrapIndex(selectedIndex);
            ModLog.LogLabeled(StringTable.Text392(), StringTable.jk());
            AnnounceSelection();
        }

        /// <summary>
        /// Returns true for a key-down of one of the menu's navigation keys while the menu is open,
        /// and marks that event used so the game does not also act on it. Any other key, a
        /// non-key-down event, a null event or a closed menu gives false and leaves the event
        /// untouched.
        /// </summary>
        public static bool HandleKeyEvent(Event keyEvent)
        {
            // Debug mode can be switched off while the menu is open. Each input entry point then
            // forces the menu closed and reports the input as not handled.
            if (!ModConfig.DebugMode)
            {
                isMenuOpen = false;
                return false;
            }

            bool handled;

            // Key-up and non-key events pass through unused, as do all events while the menu is
            // closed.
            if (!isMenuOpen || keyEvent == null || keyEvent.type != EventType.KeyDown)
            {
                handled = false;
                return handled;
            }

            // The same key press has already reached the menu through its hotkey actions
            // (InitializeDebugScenarioHotkeys), so here the key is only consumed; acting on it
            // again would move or confirm twice per press.
            switch (keyEvent.keyCode)
            {
                case KeyCode.UpArrow:
                case KeyCode.LeftArrow:
                case KeyCode.DownArrow:
                case KeyCode.RightArrow:
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                case KeyCode.Escape:
                    keyEvent.Use();
                    handled = true;
                    break;
                default:
                    handled = false;
                    break;
            }

            return handled;
        }

        /// <summary>
        /// Interprets abstract navigation commands while the menu is open. Previous and Next move
        /// one step with wrap-around, Confirm runs the selected entry, and Cancel closes the menu
        /// with an announcement. It returns true for these four commands, so the caller can stop
        /// passing them on, and false for anything else or when the menu is closed.
        /// </summary>
        public static bool HandleNavigationCommand(NavigationCommand command)
        {
            if (!ModConfig.DebugMode)
            {
                isMenuOpen = false;
                return false;
            }

            bool handled;

            if (!isMenuOpen)
            {
                handled = false;
                return handled;
            }

            switch (command)
            {
                case NavigationCommand.Previous:
                {
                    MoveSelection(-1);
                    handled = true;
                    break;
                }
                case NavigationCommand.Next:
                {
                    MoveSelection(1);
                    handled = true;
                    break;
                }
                case NavigationCommand.Confirm:
                {
                    ActivateSelection();
                    handled = true;
                    break;
                }
                case NavigationCommand.Cancel:
                {
                    CancelMenu();
                    handled = true;
                    break;
                }
                default:
                {
                    handled = false;
                    break;
                }
            }

            return handled;
        }

        /// <summary>
        /// Adds delta, wraps the result, then speaks the new entry. The only callers pass -1 or 1,
        /// which is exactly the range WrapIndex wraps correctly.
        /// </summary>
        private static void MoveSelection(int delta)
        {
            selectedIndex = WrapIndex(selectedIndex + delta);
            AnnounceSelection();
        }

        /// <summary>
        /// Wraps by at most one step instead of using a modulo. With 27 entries, -1 becomes 26, 27
        /// becomes 0, and any in-range index is returned unchanged. A value further out, such as
        /// -5, also maps to the last entry. An empty array yields 0, which AnnounceSelection and
        /// ActivateSelection check for before indexing.
        /// </summary>
        private static int WrapIndex(int index)
        {
            if (menuItems.Length == 0)
            {
                return 0;
            }

            int wrapped;

            if (index < 0)
            {
                wrapped = menuItems.Length - 1;
                return wrapped;
            }

            if (index >= menuItems.Length)
            {
                wrapped = 0;
                return wrapped;
            }

            wrapped = index;
            return wrapped;
        }

        /// <summary>
        /// Speaks the label of the entry at selectedIndex. The empty check keeps menuItems[0] from
        /// throwing when the array has no entries.
        /// </summary>
        private static void AnnounceSelection()
        {
            if (menuItems.Length == 0)
            {
                ScreenReaderService.Say(Loc.Get(StringTable.jL()));
                return;
            }

            ScreenReaderService.Say(GetItemLabel(menuItems[selectedIndex]));
        }

        /// <summary>
        /// Closes the menu from outside its own input path, logging only when it was actually open.
        /// Unlike CancelMenu, it speaks nothing.
        /// </summary>
        public static void CloseDebugMenu()
        {
            if (!isMenuOpen)
            {
                return;
            }

            isMenuOpen = false;
            ModLog.LogLabeled(StringTable.CachedText70(), StringTable.jl());
        }

        /// <summary>
        /// Handles the Cancel command: closes the menu and speaks the same string key it logs,
        /// passed through Loc.Get.
        /// </summary>
        private static void CancelMenu()
        {
            isMenuOpen = false;
            ModLog.LogLabeled(StringTable.Text392(), StringTable.jM());
            ScreenReaderService.Say(Loc.Get(StringTable.jM()));
        }

        /// <summary>
        /// Runs the selected entry. The menu is closed before the handler runs, so any dialog or
        /// prompt the handler opens receives the following commands instead of the menu. Dispatch
        /// compares item values, so reordering menuItems does not change what an entry does. An
        /// item with no branch is only logged.
        /// </summary>
        private static void ActivateSelection()
        {
            if (menuItems.Length == 0)
            {
                ScreenReaderService.Say(Loc.Get(StringTable.jL()));
                return;
            }

            DebugMenuItem item = menuItems[selectedIndex];

            isMenuOpen = false;
            ModLog.LogLabeled(StringTable.Text392(), StringTable.jm() + item);

            if (item == DebugMenuItem.EnterKingdomInn)
            {
                EnterKingdomInn();
                return;
            }

            if (item == DebugMenuItem.AddKingdomMaterials)
            {
                AddCurrency(true);
                return;
            }

            if (item == DebugMenuItem.AddGold)
            {
                AddCurrency(false);
                return;
            }

            if (item == DebugMenuItem.DamageHero)
            {
                PromptDamageHero();
                return;
            }

            if (item == DebugMenuItem.AddQuirk)
            {
                PromptAddQuirk();
                return;
            }

            if (item == DebugMenuItem.RespawnInnTreasure)
            {
                RespawnInnTreasure();
                return;
            }

            if (item == DebugMenuItem.StartSiege)
            {
                PromptSiege();
                return;
            }

            if (item == DebugMenuItem.ForceEndSiegeCombat)
            {
                PromptForceEndSiegeCombat();
                return;
            }

            if (item == DebugMenuItem.ForceKingdomVictory)
            {
                PromptForceVictory();
                return;
            }

            if (item == DebugMenuItem.OpenInnStorage)
            {
                OpenInnStorage();
                return;
            }

            if (item == DebugMenuItem.TriggerGameOver)
            {
                PromptGameOver();
                return;
            }

            // The three replacement entries share one handler. TryGetReplacementCount turns each
            // of them into a count of 1, 2 or 3 and returns false for every other item.
            int replacementCount;

            if (TryGetReplacementCount(item, out replacementCount))
            {
                PromptReplaceHeroes(replacementCount);
                return;
            }

            if (item == DebugMenuItem.StoryAssist)
            {
                AccessibilityAnnouncements.StoryAssistFlow.ShowAssistConfirmation();
                return;
            }

            if (item == DebugMenuItem.RelationshipTest)
            {
                PromptRelationshipTest();
                return;
            }

            if (item == DebugMenuItem.HireTest)
            {
                PromptHireTest();
                return;
            }

            if (item == DebugMenuItem.AltarAllMemories)
            {
                PromptAltarMemories();
                return;
            }

            if (item == DebugMenuItem.AltarAllUnlocks)
            {
                PromptAllUnlocks();
                return;
            }

            if (item == DebugMenuItem.HeroObjectiveToast)
            {
                ShowHeroObjectiveToast();
                return;
            }

            if (item == DebugMenuItem.LootToast)
            {
                ShowLootToasts();
                return;
            }

            if (item == DebugMenuItem.SellItem)
            {
                Accessibility.SellingHelper.ShowSellConfirmation();
                return;
            }

            if (item == DebugMenuItem.BuyItem)
            {
                Accessibility.SellingHelper.ShowBuyConfirmation();
                return;
            }

            if (item == DebugMenuItem.BiomeTravel)
            {
                Accessibility.ScreenNavigation.BiomeTravelCommands.PromptBiomeTravel();
                return;
            }

            if (item == DebugMenuItem.DebugBattle)
            {
                DebugBattleTrigger.StartDebugBattle();
                return;
            }

            if (item == DebugMenuItem.ChainedBattle)
            {
                PromptChainedBattle();
                return;
            }

            if (item == DebugMenuItem.MaxDoom)
            {
                PromptMaxDoom();
                return;
            }
        }

        /// <summary>
        /// Maps each entry to its spoken label. Most labels come from the mod's Loc table, while
        /// the inn treasure and inn storage entries use the game's own localization through
        /// LocalizeGameKey. An unmatched value falls back to its enum name, so a new entry is still
        /// announced before it has a label.
        /// </summary>
        private static string GetItemLabel(DebugMenuItem item)
        {
            if (item == DebugMenuItem.EnterKingdomInn)
            {
                return Loc.Get(StringTable.jN());
            }

            if (item == DebugMenuItem.AddKingdomMaterials)
            {
                return Loc.Get(StringTable.jn());
            }

            if (item == DebugMenuItem.AddGold)
            {
                return Loc.Get(StringTable.jO());
            }

            if (item == DebugMenuItem.DamageHero)
            {
                return Loc.Get(StringTable.jo());
            }

            if (item == DebugMenuItem.AddQuirk)
            {
                return Loc.Get(StringTable.jP());
            }

            if (item == DebugMenuItem.RespawnInnTreasure)
            {
                return LocalizeGameKey(StringTable.jp());
            }

            if (item == DebugMenuItem.StartSiege)
            {
                return Loc.Get(StringTable.jQ());
            }

            if (item == DebugMenuItem.ForceEndSiegeCombat)
            {
                return Loc.Get(StringTable.jq());
            }

            if (item == DebugMenuItem.ForceKingdomVictory)
            {
                return Loc.Get(StringTable.jR());
            }

            if (item == DebugMenuItem.OpenInnStorage)
            {
                return LocalizeGameKey(StringTable.jr());
            }

            if (item == DebugMenuItem.TriggerGameOver)
            {
                return Loc.Get(StringTable.jS());
            }

            if (item == DebugMenuItem.HireTest)
            {
                return Loc.Get(StringTable.js());
            }

            if (item == DebugMenuItem.ReplaceOneHero)
            {
                return Loc.Get(StringTable.jT());
            }

            if (item == DebugMenuItem.ReplaceTwoHeroes)
            {
                return Loc.Get(StringTable.jt());
            }

            if (item == DebugMenuItem.ReplaceThreeHeroes)
            {
                return Loc.Get(StringTable.jU());
            }

            if (item == DebugMenuItem.StoryAssist)
            {
                return Loc.Get(StringTable.ju());
            }

            if (item == DebugMenuItem.RelationshipTest)
            {
                return Loc.Get(StringTable.jV());
            }

            if (item == DebugMenuItem.AltarAllMemories)
            {
                return Loc.Get(StringTable.jv());
            }

            if (item == DebugMenuItem.AltarAllUnlocks)
            {
                return Loc.Get(StringTable.jW());
            }

            if (item == DebugMenuItem.HeroObjectiveToast)
            {
                return Loc.Get(StringTable.jw());
            }

            if (item == DebugMenuItem.LootToast)
            {
                return Loc.Get(StringTable.jX());
            }

            if (item == DebugMenuItem.SellItem)
            {
                return Loc.Get(StringTable.jx());
            }

            if (item == DebugMenuItem.BuyItem)
            {
                return Loc.Get(StringTable.jY());
            }

            if (item == DebugMenuItem.BiomeTravel)
            {
                return Loc.Get(StringTable.jy());
            }

            if (item == DebugMenuItem.DebugBattle)
            {
                return Loc.Get(StringTable.jZ());
            }

            if (item == DebugMenuItem.ChainedBattle)
            {
                return Loc.Get(StringTable.jz());
            }

            if (item == DebugMenuItem.MaxDoom)
            {
                return Loc.Get(StringTable.KA());
            }

            return item.ToString();
        }

        /// <summary>
        /// Looks the key up in the game's Localization singleton, then sanitizes the text. The
        /// result is accepted only when it is non-blank and differs from the key itself, so a
        /// lookup that just echoes the key counts as missing. When the singleton is absent or the
        /// lookup fails, the key is logged as an error and a generic mod string is returned
        /// instead.
        /// </summary>
        private static string LocalizeGameKey(string key)
        {
            string result;

            if (Singleton<Assets.Code.Locale.Localization>.TryGetInstance(out Assets.Code.Locale.Localization localization))
            {
                string text = TextSanitizer.ForLog(localization.GetString(key, true));

                if (!string.IsNullOrWhiteSpace(text) && text != key)
                {
                    result = text;
                    return result;
                }
            }

            ModLog.LogError2(StringTable.Ka() + key);

            result = Loc.Get(StringTable.jI());
            return result;
        }

        /// <summary>
        /// First half of the damage action. It picks a random living, health-enabled party member
        /// in the kingdom inn, stores its guid and asks for confirmation. ApplyDamage or
        /// CancelDamage receives the outcome through damageTargetGuid.
        /// </summary>
        private static void PromptDamageHero()
        {
            if (!TryGetKingdomParty(StringTable.KB(), out IReadOnlyList<ActorInstance> party))
            {
                return;
            }

            List<ActorInstance> candidates = new List<ActorInstance>();

            for (int index = 0; index < party.Count; index++)
            {
                ActorInstance actor = party[index];

                // A hero is eligible only if its HP is above DAMAGE_AMOUNT_MEDIUM plus
                // DAMAGE_AMOUNT_SMALL. For example, if the two summed to 15, a hero at 15 HP is
                // skipped and one at 16 qualifies. The requested medium hit would then leave more
                // than the small amount.
                if (actor != null && actor.IsLiving && actor.GetIsHealthEnabled() && actor.HpRaw > Cheats.DAMAGE_AMOUNT_MEDIUM + Cheats.DAMAGE_AMOUNT_SMALL)
                {
                    candidates.Add(actor);
                }
            }

            // A missing CommonUiBhv is treated the same as having no candidates, since the
            // confirmation dialog cannot be shown without it.
            if (candidates.Count == 0 || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Kb());

                ScreenReaderService.Say(Loc.Get(StringTable.KC()));

                return;
            }

            // The pick draws from the COMBAT_DEBUG random identifier.
            int pick = RandomContainer.Range(RandomIdentifier.COMBAT_DEBUG, 0, candidates.Count);
            ActorInstance target = candidates[pick];

            // The target is kept as a guid rather than an actor reference. ApplyDamage looks it up
            // again in whatever the party is at confirmation time.
            damageTargetGuid = target.ActorGuid;

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.Kc(), target.ActorGuid, Cheats.DAMAGE_AMOUNT_MEDIUM));

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.Okay,
                Loc.Get(StringTable.KD()),
                Loc.Get(StringTable.Kd(), DescribeActor(target), Cheats.DAMAGE_AMOUNT_MEDIUM),
                new Action(ApplyDamage),
                Loc.Get(StringTable.KE()),
                new Action(CancelDamage),
                Loc.Get(StringTable.Ke()));
        }

        /// <summary>
        /// Confirm callback. It takes and clears the stored guid first, so the field is back to 0
        /// on every return path. It then repeats the whole eligibility test, because the party or
        /// mode may have changed while the dialog was open. The damage is sent through
        /// EventTestStatusBarChange as a negative amount.
        /// </summary>
        private static void ApplyDamage()
        {
            uint targetGuid = damageTargetGuid;

            damageTargetGuid = 0u;

            if (!TryGetKingdomParty(StringTable.KB(), out IReadOnlyList<ActorInstance> party) || !TryFindActor(party, targetGuid, out ActorInstance actor) || !actor.IsLiving || !actor.GetIsHealthEnabled() || actor.HpRaw <= Cheats.DAMAGE_AMOUNT_MEDIUM + Cheats.DAMAGE_AMOUNT_SMALL)
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.KF(), targetGuid));

                ScreenReaderService.Say(Loc.Get(StringTable.KC()));

                return;
            }

            // Damage is measured as the HP difference around the event rather than assumed. With
            // 40 HP before and 30 after, damageDealt is 10. A difference of zero or less means the
            // event changed nothing, and that is reported as a failure.
            float previousHp = actor.HpRaw;

            EventTestStatusBarChange.Trigger(actor.ActorGuid, -Cheats.DAMAGE_AMOUNT_MEDIUM, 0f);

            float damageDealt = previousHp - actor.HpRaw;

            if (damageDealt <= 0f)
            {
                ModLog.LogWarning2(string.Format(StringTable.Kf(), actor.ActorGuid));

                ScreenReaderService.Say(Loc.Get(StringTable.KC()));

                return;
            }

            // Rounding applies only to the logged and spoken numbers. The actor's HP is not
            // changed here.
            int damage = Mathf.RoundToInt(damageDealt);
            int currentHp = Mathf.RoundToInt(actor.HpRounded);
            int maxHp = Mathf.RoundToInt(actor.CurrentHpMax);
            string actorName = DescribeActor(actor);

            ModLog.LogNotice(string.Format(StringTable.KG(), actor.ActorGuid, damage, currentHp, maxHp));

            ScreenReaderService.Say(Loc.Get(StringTable.Kg(), actorName, damage, currentHp, maxHp));
        }

        /// <summary>
        /// Cancel callback. It clears the stored target so a later ApplyDamage cannot reuse it, and
        /// logs which guid was dropped.
        /// </summary>
        private static void CancelDamage()
        {
            uint targetGuid = damageTargetGuid;

            damageTargetGuid = 0u;

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.KH(), targetGuid));
        }

        /// <summary>
        /// Same two-step pattern as PromptDamageHero, except candidates must pass CanAddQuirk. The
        /// chosen guid waits in quirkTargetGuid until ApplyAddQuirk or CancelAddQuirk consumes it.
        /// </summary>
        private static void PromptAddQuirk()
        {
            if (!TryGetKingdomParty(StringTable.Kh(), out IReadOnlyList<ActorInstance> party))
            {
                return;
            }

            List<ActorInstance> candidates = new List<ActorInstance>();

            for (int index = 0; index < party.Count; index++)
            {
                ActorInstance actor = party[index];

                if (CanAddQuirk(actor))
                {
                    candidates.Add(actor);
                }
            }

            if (candidates.Count == 0 || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.KI());

                ScreenReaderService.Say(Loc.Get(StringTable.KC()));

                return;
            }

            int pick = RandomContainer.Range(RandomIdentifier.COMBAT_DEBUG, 0, candidates.Count);
            ActorInstance target = candidates[pick];

            quirkTargetGuid = target.ActorGuid;

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.Ki(), target.ActorGuid));

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.Okay,
                Loc.Get(StringTable.KJ()),
                Loc.Get(StringTable.Kj(), DescribeActor(target)),
                new Action(ApplyAddQuirk),
                Loc.Get(StringTable.KK()),
                new Action(CancelAddQuirk),
                Loc.Get(StringTable.Kk()));
        }

        /// <summary>
        /// Confirm callback. It clears quirkTargetGuid, checks the actor again, draws a random
        /// quirk from the actor's bag and adds it with EventDebugActorAddQuirk. Success is
        /// confirmed by looking for an instance with that quirk's id, and the quirk's name is
        /// spoken only when one was added and the name is non-blank. Every failure speaks the same
        /// generic message.
        /// </summary>
        private static void ApplyAddQuirk()
        {
            uint targetGuid = quirkTargetGuid;

            quirkTargetGuid = 0u;

            if (!TryGetKingdomParty(StringTable.Kh(), out IReadOnlyList<ActorInstance> party) || !TryFindActor(party, targetGuid, out ActorInstance actor) || !CanAddQuirk(actor))
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.KL(), targetGuid));

                ScreenReaderService.Say(Loc.Get(StringTable.KC()));

                return;
            }

            // A fresh bag is built with the same arguments CanAddQuirk used, and CanGetRandomValue
            // is checked again before drawing from it.
            Randomizer.Bag<QuirkDefinition> quirkBag = actor.QuirkContainer.GetQuirksBag(null, StringTable.CachedText111());

            if (!quirkBag.CanGetRandomValue())
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.Kl(), actor.ActorGuid));

                ScreenReaderService.Say(Loc.Get(StringTable.KC()));

                return;
            }

            QuirkDefinition quirk = quirkBag.GetRandomValue(RandomIdentifier.QUIRK_RANDOM);

            if (quirk == null)
            {
                ModLog.LogError2(string.Format(StringTable.KM(), actor.ActorGuid));

                ScreenReaderService.Say(Loc.Get(StringTable.KC()));

                return;
            }

            EventDebugActorAddQuirk.Trigger(actor.ActorGuid, quirk);

            // The event returns no result, so success is read back from the quirk container. If no
            // instance with quirk.Id is found, the add did not take place.
            if (!actor.QuirkContainer.GetHasInstanceWithId(quirk.Id, false, 0u))
            {
                ModLog.LogWarning2(string.Format(StringTable.Km(), actor.ActorGuid, quirk.Id));

                ScreenReaderService.Say(Loc.Get(StringTable.KC()));

                return;
            }

            string actorName = DescribeActor(actor);
            // The display name is resolved for this particular actor and sanitized. A blank name
            // is logged as an error instead of speaking an empty quirk name.
            string quirkName = TextSanitizer.ForLog(QuirkDescription.GetNameString(quirk, actor, false));

            if (string.IsNullOrWhiteSpace(quirkName))
            {
                ModLog.LogError2(string.Format(StringTable.KN(), actor.ActorGuid, quirk.Id));

                ScreenReaderService.Say(Loc.Get(StringTable.KC()));

                return;
            }

            ModLog.LogNotice(string.Format(StringTable.Kn(), actor.ActorGuid, quirk.Id, quirkName));

            ScreenReaderService.Say(Loc.Get(StringTable.KO(), actorName, quirkName));
        }

        private static void CancelAddQuirk()
        {
            uint targetGuid = quirkTargetGuid;

            quirkTargetGuid = 0u;

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.Ko(), targetGuid));
        }

        /// <summary>
        /// Shared precondition for the party-targeted actions. It needs the TryGetGameModeForDebug
        /// guard, the kingdom game type, inn mode, a roster manager and at least one party actor.
        /// The context string only labels log lines. On any failure the message is spoken here and
        /// party is null, so callers simply return.
        /// </summary>
        private static bool TryGetKingdomParty(string context, out IReadOnlyList<ActorInstance> party)
        {
            party = null;

            if (!TryGetGameModeForDebug(context, StringTable.KC(), out GameModeMgr gameModeMgr))
            {
                return false;
            }

            GameTypeMgr gameTypeMgr = Singleton<GameTypeMgr>.Instance;

            if (gameTypeMgr.CurrentGameType != GameType.KINGDOM || GameModeMgr.CurrentMode != GameModeType.INN || gameTypeMgr.RosterManager == null)
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.KP(), context, gameTypeMgr.CurrentGameType, GameModeMgr.CurrentMode));

                ScreenReaderService.Say(Loc.Get(StringTable.KC()));

                return false;
            }

            party = gameTypeMgr.RosterManager.GetPartyActors();

            if (party == null || party.Count == 0)
            {
                ModLog.LogLabeled(StringTable.Text392(), context + StringTable.Kp());

                ScreenReaderService.Say(Loc.Get(StringTable.KC()));

                party = null;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Linear search of the party by guid. A guid of 0 always fails, matching the value the
        /// Apply and Cancel callbacks reset their fields to.
        /// </summary>
        private static bool TryFindActor(IReadOnlyList<ActorInstance> party, uint actorGuid, out ActorInstance actor)
        {
            actor = null;

            if (party == null || actorGuid == 0u)
            {
                return false;
            }

            for (int index = 0; index < party.Count; index++)
            {
                ActorInstance candidate = party[index];

                if (candidate != null && candidate.ActorGuid == actorGuid)
                {
                    actor = candidate;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An actor qualifies only if it is living, has a quirk container, has no instance tagged
        /// with either StringTable tag, and its quirk bag for the first tag can yield a random
        /// value. The null checks come first, so the container's members are only used once they
        /// are known to exist.
        /// </summary>
        private static bool CanAddQuirk(ActorInstance actor)
        {
            if (actor == null || !actor.IsLiving || actor.QuirkContainer == null || actor.QuirkContainer.GetNumberOfInstancesWithTag(StringTable.CachedText111()) > 0 || actor.QuirkContainer.GetNumberOfInstancesWithTag(StringTable.KQ()) > 0)
            {
                return false;
            }

            return actor.QuirkContainer.GetQuirksBag(null, StringTable.CachedText111()).CanGetRandomValue();
        }

        /// <summary>
        /// Adds kingdom materials or gold through the game's cheat handlers, then reports how much
        /// was gained. The handlers return nothing, so the inventory is snapshotted before the call
        /// and compared afterwards with TryGetSingleIncrease. The amount is announced only when
        /// exactly one item definition increased.
        /// </summary>
        private static void AddCurrency(bool addMaterials)
        {
            string context = addMaterials ? StringTable.KR() : StringTable.Kq();

            if (!TryGetGameModeForDebug(context, StringTable.Kr(), out GameModeMgr gameModeMgr))
            {
                return;
            }

            if (Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.KINGDOM || Singleton<GameTypeMgr>.Instance.PlayerInventory == null)
            {
                ModLog.LogLabeled(StringTable.Text392(), context + StringTable.KS());

                ScreenReaderService.Say(Loc.Get(StringTable.Kr()));

                return;
            }

            ItemInventory inventory = Singleton<GameTypeMgr>.Instance.PlayerInventory;
            Dictionary<ItemDefinition, int> quantitiesBefore = SnapshotQuantities(inventory);
            // Both cheat handlers take a name string and an InputActionDelegateValues, so a single
            // instance built here serves either branch.
            InputActionDelegateValues inputValues = new InputActionDelegateValues(true, false, false, 1f, StringTable.CachedText350());

            if (addMaterials)
            {
                Cheats.OnAddKingdomCurrencyMaterials(StringTable.Ks(), inputValues);
            }
            else
            {
                Cheats.OnAddGold(StringTable.KT(), inputValues);
            }

            if (!TryGetSingleIncrease(quantitiesBefore, inventory, out int addedAmount, out int totalAmount))
            {
                ModLog.LogWarning2(StringTable.Kt() + context);

                ScreenReaderService.Say(Loc.Get(StringTable.Kr()));

                return;
            }

            string message = Loc.Get(addMaterials ? StringTable.Ku() : StringTable.KU(), addedAmount, totalAmount);

            ModLog.LogNotice(string.Format(StringTable.KV(), context, addedAmount, totalAmount));

            ScreenReaderService.Say(message);
        }

        /// <summary>
        /// Records the quantity of each item definition present among the valid items, keyed by
        /// definition. A definition that appears in several stacks is queried only once. Null items
        /// and items without a definition are skipped.
        /// </summary>
        private static Dictionary<ItemDefinition, int> SnapshotQuantities(ItemInventory inventory)
        {
            Dictionary<ItemDefinition, int> quantities = new Dictionary<ItemDefinition, int>();

            IReadOnlyList<IReadOnlyItemInstance> items = inventory.GetValidItems();

            for (int index = 0; index < items.Count; index++)
            {
                ItemDefinition definition = items[index]?.GetItemDefinition();

                if (definition == null || quantities.ContainsKey(definition))
                {
                    continue;
                }

                quantities.Add(definition, inventory.GetItemQty(definition));
            }

            return quantities;
        }

        /// <summary>
        /// Compares the current quantities with the snapshot, visiting each definition once. A
        /// definition missing from the snapshot counts as 0 before, so a newly created stack counts
        /// as an increase. The method succeeds only when exactly one definition grew: for gold
        /// going from 120 to 170 it outputs 50 added and 170 total. If two definitions grew, the
        /// outputs hold the last one's values but it returns false.
        /// </summary>
        private static bool TryGetSingleIncrease(Dictionary<ItemDefinition, int> quantitiesBefore, ItemInventory inventory, out int addedAmount, out int totalAmount)
        {
            addedAmount = 0;
            totalAmount = 0;

            int increasedCount = 0;
            HashSet<ItemDefinition> seen = new HashSet<ItemDefinition>();

            IReadOnlyList<IReadOnlyItemInstance> items = inventory.GetValidItems();

            for (int index = 0; index < items.Count; index++)
            {
                ItemDefinition definition = items[index]?.GetItemDefinition();

                if (definition == null || !seen.Add(definition))
                {
                    continue;
                }

                // For example, a new item with quantity 25 that was not in the snapshot gives
                // before 0 and after 25, so 25 is added.
                int before = quantitiesBefore.TryGetValue(definition, out int stored) ? stored : 0;
                int after = inventory.GetItemQty(definition);

                // Unchanged or reduced quantities are ignored. Definitions that left the inventory
                // entirely are not visited at all.
                if (after <= before)
                {
                    continue;
                }

                increasedCount++;
                addedAmount = after - before;
                totalAmount = after;
            }

            return increasedCount == 1;
        }

        /// <summary>
        /// Moves the player into the kingdom inn by one of two paths. If a game type is already
        /// running, it needs a started kingdom in driving mode on an inn-container cell, and
        /// switches mode through EnterInn. If no game type is running, it must be on the main menu,
        /// where it continues the saved kingdom game type and relies on OnInnEntered to report the
        /// result.
        /// </summary>
        private static void EnterKingdomInn()
        {
            // These checks replace TryGetGameModeForDebug, because that helper rejects a game type
            // that has not started, which is the state the main-menu path needs.
            if (!ModConfig.DebugMode || innTransitionPending || !Singleton<GameModeMgr>.HasInstance() || !Singleton<GameTypeMgr>.HasInstance())
            {
                ReportUnavailable(StringTable.Kv());

                return;
            }

            GameModeMgr gameModeMgr = Singleton<GameModeMgr>.Instance;
            GameTypeMgr gameTypeMgr = Singleton<GameTypeMgr>.Instance;

            if (gameModeMgr.IsChangingState())
            {
                ReportUnavailable(StringTable.KW());

                return;
            }

            if (gameTypeMgr.IsGameTypeStarted)
            {
                // A running game of another type, or a kingdom not yet started, cannot enter the
                // kingdom inn from here.
                if (gameTypeMgr.CurrentGameType != GameType.KINGDOM || !SingletonMonoBehaviour<KingdomBhv>.HasInstance(false) || !SingletonMonoBehaviour<KingdomBhv>.Instance.IsKingdomStarted)
                {
                    ReportUnavailable(StringTable.Kw());

                    return;
                }

                // If the player is already in the inn, this is only announced and no transition
                // starts.
                if (GameModeMgr.CurrentMode == GameModeType.INN)
                {
                    ModLog.LogLabeled(StringTable.Text392(), StringTable.KX());

                    ScreenReaderService.Say(Loc.Get(StringTable.Kx()));

                    return;
                }

                if (GameModeMgr.CurrentMode != GameModeType.DRIVING)
                {
                    ReportUnavailable(string.Format(StringTable.KY(), GameModeMgr.CurrentMode));

                    return;
                }

                KingdomMapManager mapManager = SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomMapManager;

                // Only a KingdomMapCellInnContainer qualifies. The is test also rejects a null
                // current cell.
                if (mapManager == null || !(mapManager.GetCurrentMapCell() is KingdomMapCellInnContainer))
                {
                    ReportUnavailable(StringTable.Ky());

                    return;
                }

                EnterInn(gameModeMgr, StringTable.KZ());

                return;
            }

            if (GameModeMgr.CurrentMode != GameModeType.MAIN_MENU || !SingletonMonoBehaviour<MainMenuControllerBhv>.HasInstance(false))
            {
                ReportUnavailable(StringTable.Kz());

                return;
            }

            // The flag and the completion callback are set before OnContinueGameType starts the
            // transition, so the callback is in place before the mode can change.
            innTransitionPending = true;

            gameModeMgr.OnNextGameModeEnterComplete(OnInnEntered);

            ModLog.LogLabeled(StringTable.Text392(), StringTable.kA());

            ScreenReaderService.Say(Loc.Get(StringTable.ka()));

            // Both values are passed by ref to OnContinueGameType, and their results are not read
            // here.
            SaveUtils.SaveValidationAction validationAction = default(SaveUtils.SaveValidationAction);
            SaveUtils.SaveFailureReason failureReason = default(SaveUtils.SaveFailureReason);

            // On failure the flag is cleared. The callback stays registered, but OnInnEntered
            // returns at once while the flag is false, so a later unrelated mode entry is not
            // reported as this transition.
            if (!SingletonMonoBehaviour<MainMenuControllerBhv>.Instance.OnContinueGameType(GameType.KINGDOM, ref validationAction, ref failureReason))
            {
                innTransitionPending = false;

                ReportUnavailable(StringTable.kB());
            }
        }

        /// <summary>
        /// Respawns the treasure on the inn cell the player is standing on in driving mode with the
        /// map closed. It checks that the new treasure has loot results, logs the cell, the earlier
        /// treasure state and the loot count, then enters the inn through EnterInn.
        /// </summary>
        private static void RespawnInnTreasure()
        {
            if (!TryGetGameModeForDebug(StringTable.kb(), StringTable.kC(), out GameModeMgr gameModeMgr))
            {
                return;
            }

            if (Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.KINGDOM || GameModeMgr.CurrentMode != GameModeType.DRIVING || !SingletonMonoBehaviour<KingdomBhv>.HasInstance(false) || !SingletonMonoBehaviour<KingdomBhv>.Instance.IsKingdomStarted || KingdomBhv.IsMapOpen())
            {
                ReportUnavailable(StringTable.kc());

                return;
            }

            KingdomMapManager mapManager = SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomMapManager;
            // The as cast gives null for a missing map manager or for any cell that is not a
            // KingdomMapCellInn, and both cases are reported as unavailable.
            KingdomMapCellInn innCell = mapManager != null ? mapManager.GetCurrentMapCell() as KingdomMapCellInn : null;

            if (innCell == null)
            {
                ReportUnavailable(StringTable.kD());

                return;
            }

            // Captured before the reset, so the log can report whether treasure existed earlier.
            bool hadTreasure = innCell.TreasureInstance != null;

            innCell.ResetAndSpawnTreasure();

            // A treasure without loot results counts as a failed respawn, and the inn is not
            // entered.
            if (innCell.TreasureInstance == null || innCell.TreasureInstance.LootCollectResults == null || innCell.TreasureInstance.LootCollectResults.Count == 0)
            {
                ReportUnavailable(StringTable.kd());

                return;
            }

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.kE(), innCell.Coordinates) + string.Format(StringTable.ke(), hadTreasure) + string.Format(StringTable.kF(), innCell.TreasureInstance.LootCollectResults.Count));

            EnterInn(gameModeMgr, StringTable.kf());
        }

        /// <summary>
        /// Offers to make the nearest pending siege due at once. It needs the kingdom inn, a
        /// started kingdom with the map closed, the day waiting on the player, a siege manager and
        /// the dialog host. A siege whose delay is already 0 is only announced. Otherwise its guid
        /// goes into siegeGuid and confirmation is requested.
        /// </summary>
        private static void PromptSiege()
        {
            if (!TryGetGameModeForDebug(StringTable.kG(), StringTable.kg(), out GameModeMgr gameModeMgr) || Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.KINGDOM || GameModeMgr.CurrentMode != GameModeType.INN || !SingletonMonoBehaviour<KingdomBhv>.HasInstance(false) || !SingletonMonoBehaviour<KingdomBhv>.Instance.IsKingdomStarted || KingdomBhv.IsMapOpen() || SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomDaySystem == null || SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomDaySystem.GetDayState() != KingdomDayState.WAIT_ON_PLAYER || SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomSiegeManager == null || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.kH());

                ScreenReaderService.Say(Loc.Get(StringTable.kg()));

                return;
            }

            IReadOnlyList<KingdomSiegeInstance> sieges = SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomSiegeManager.KingdomSiegeInstances;
            KingdomSiegeInstance nearestSiege = null;

            // Keeps the siege with the smallest Delay. The strict comparison lets the earlier
            // entry win a tie, so delays 3, 1, 1 select the second siege. Null entries are
            // skipped.
            for (int index = 0; index < sieges.Count; index++)
            {
                KingdomSiegeInstance siege = sieges[index];

                if (siege == null || nearestSiege != null && siege.Delay >= nearestSiege.Delay)
                {
                    continue;
                }

                nearestSiege = siege;
            }

            // The cell description is used in both the spoken and the dialog text, so a siege
            // whose cell cannot be described is rejected.
            if (nearestSiege == null || !KingdomAccessibility.MapCellSpeech.TryDescribeCell(nearestSiege.m_Coordinates, out string cellDescription))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.kh());

                ScreenReaderService.Say(Loc.Get(StringTable.kg()));

                return;
            }

            // The localized label of ModConfig.CharacterSheetMoreInfoBinding is inserted into both
            // messages that mention the siege cell.
            string bindingLabel = KingdomAccessibility.AssetPathLabel.GetLocalizedLabel(ModConfig.CharacterSheetMoreInfoBinding);

            if (nearestSiege.Delay == 0)
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.kI(), nearestSiege.m_KingdomSiegeGuid, nearestSiege.m_Coordinates));

                ScreenReaderService.Say(Loc.Get(StringTable.ki(), cellDescription, bindingLabel));

                return;
            }

            siegeGuid = nearestSiege.m_KingdomSiegeGuid;

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.kJ(), nearestSiege.m_KingdomSiegeGuid, nearestSiege.m_Coordinates, nearestSiege.Delay));

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.Okay,
                Loc.Get(StringTable.kj()),
                Loc.Get(StringTable.kK(), cellDescription, nearestSiege.Delay, bindingLabel),
                new Action(ApplySiege),
                Loc.Get(StringTable.kk()),
                new Action(CancelSiege),
                Loc.Get(StringTable.kL()));
        }

        /// <summary>
        /// Confirm callback. It takes and clears siegeGuid, checks the mode and day state again,
        /// fetches the siege by guid and brings its delay to 0. The delay is read back afterwards,
        /// and a non-zero value is logged as an error with the before and after values.
        /// </summary>
        private static void ApplySiege()
        {
            uint targetSiegeGuid = siegeGuid;

            siegeGuid = 0u;

            if (!TryGetGameModeForDebug(StringTable.kG(), StringTable.kg(), out GameModeMgr gameModeMgr) || Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.KINGDOM || GameModeMgr.CurrentMode != GameModeType.INN || !SingletonMonoBehaviour<KingdomBhv>.HasInstance(false) || KingdomBhv.IsMapOpen() || SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomDaySystem == null || SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomDaySystem.GetDayState() != KingdomDayState.WAIT_ON_PLAYER || SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomSiegeManager == null)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.kl());

                ScreenReaderService.Say(Loc.Get(StringTable.kg()));

                return;
            }

            KingdomSiegeInstance siege = SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomSiegeManager.TryGetSiege(targetSiegeGuid);

            if (siege == null || !KingdomAccessibility.MapCellSpeech.TryDescribeCell(siege.m_Coordinates, out string cellDescription))
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.kM(), targetSiegeGuid));

                ScreenReaderService.Say(Loc.Get(StringTable.kg()));

                return;
            }

            int previousDelay = siege.Delay;

            // ChangeDelay takes a relative amount, so the current delay is negated: a delay of 3
            // becomes ChangeDelay(-3), which is expected to reach 0. A delay of 0 or less is not
            // changed, and the check below accepts only exactly 0.
            if (previousDelay > 0)
            {
                siege.ChangeDelay(-siege.Delay);
            }

            if (siege.Delay != 0)
            {
                ModLog.LogError2(string.Format(StringTable.km(), targetSiegeGuid, previousDelay, siege.Delay));

                ScreenReaderService.Say(Loc.Get(StringTable.kg()));

                return;
            }

            string bindingLabel = KingdomAccessibility.AssetPathLabel.GetLocalizedLabel(ModConfig.CharacterSheetMoreInfoBinding);

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.kN(), targetSiegeGuid, siege.m_Coordinates, previousDelay));

            ScreenReaderService.Say(Loc.Get(StringTable.ki(), cellDescription, bindingLabel));
        }

        private static void CancelSiege()
        {
            uint targetSiegeGuid = siegeGuid;

            siegeGuid = 0u;

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.kn(), targetSiegeGuid));
        }

        /// <summary>
        /// Asks before ending a running siege battle. Only the validation from TryGetSiegeCombat is
        /// used here; its outputs are discarded and fetched again in ForceEndSiegeCombat after
        /// confirmation. The cancel callback only logs.
        /// </summary>
        private static void PromptForceEndSiegeCombat()
        {
            if (!TryGetSiegeCombat(out CombatBhv _, out _, out _))
            {
                return;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.kO());

                ScreenReaderService.Say(Loc.Get(StringTable.ko()));

                return;
            }

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.Okay,
                Loc.Get(StringTable.kP()),
                Loc.Get(StringTable.kp()),
                new Action(ForceEndSiegeCombat),
                Loc.Get(StringTable.kQ()),
                () => ModLog.LogLabeled(StringTable.Text392(), StringTable.apL()),
                Loc.Get(StringTable.kL()));
        }

        /// <summary>
        /// Validates again, logs the siege guid and coordinates, announces, and then asks the
        /// current CombatBhv to end the battle with the argument true.
        /// </summary>
        private static void ForceEndSiegeCombat()
        {
            if (!TryGetSiegeCombat(out CombatBhv combat, out CombatScenarioData scenario, out KingdomSiegeInstance siege))
            {
                return;
            }

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.kq(), scenario.m_KingdomSiegeGuid, siege.m_Coordinates));

            ScreenReaderService.Say(Loc.Get(StringTable.kR()));

            combat.ForceEndCombat(true);
        }

        /// <summary>
        /// Succeeds only in kingdom combat mode with a started kingdom, a siege manager and a
        /// CombatBhv present. The active scenario must come from a sieged inn with a non-zero siege
        /// guid, the battle must be running and not presenting, and the siege must exist and be a
        /// kingdom map combat. Every false result comes with all three outputs null and one shared
        /// spoken message.
        /// </summary>
        private static bool TryGetSiegeCombat(out CombatBhv combat, out CombatScenarioData scenario, out KingdomSiegeInstance siege)
        {
            combat = null;
            scenario = null;
            siege = null;

            if (!TryGetGameModeForDebug(StringTable.kr(), StringTable.ko(), out GameModeMgr gameModeMgr))
            {
                return false;
            }

            if (Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.KINGDOM || GameModeMgr.CurrentMode != GameModeType.COMBAT || !SingletonMonoBehaviour<KingdomBhv>.HasInstance(false) || !SingletonMonoBehaviour<KingdomBhv>.Instance.IsKingdomStarted || SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomSiegeManager == null || !SingletonMonoBehaviour<CombatBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.kS());

                ScreenReaderService.Say(Loc.Get(StringTable.ko()));

                return false;
            }

            combat = SingletonMonoBehaviour<CombatBhv>.Instance;
            scenario = Singleton<GameTypeMgr>.Instance.CombatScenarioData;

            // QueryIsCombatPresenting is queried on each call, and the action is refused while
            // combat is presenting.
            if (scenario == null || scenario.m_LoadedFrom != CombatSource.KINGDOM_INN_SIEGED || scenario.m_KingdomSiegeGuid == 0u || !combat.IsBattleRunning || Assets.Code.Combat.Presentation.Queries.QueryIsCombatPresenting.Trigger().m_IsCombatPresenting)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.ks());

                ScreenReaderService.Say(Loc.Get(StringTable.ko()));

                combat = null;
                scenario = null;

                return false;
            }

            siege = SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomSiegeManager.TryGetSiege(scenario.m_KingdomSiegeGuid);

            if (siege == null || !siege.IsKingdomMapCombat)
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.kT(), scenario.m_KingdomSiegeGuid));

                ScreenReaderService.Say(Loc.Get(StringTable.ko()));

                combat = null;
                scenario = null;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks before forcing a kingdom victory. TryGetKingdomManager runs here and again in
        /// ForceVictory, because the state can change while the dialog is open.
        /// </summary>
        private static void PromptForceVictory()
        {
            if (!TryGetKingdomManager(out KingdomManager kingdomManager))
            {
                return;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.kt());

                ScreenReaderService.Say(Loc.Get(StringTable.kU()));

                return;
            }

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.Okay,
                Loc.Get(StringTable.ku()),
                Loc.Get(StringTable.kV()),
                new Action(ForceVictory),
                Loc.Get(StringTable.kv()),
                () => ModLog.LogLabeled(StringTable.Text392(), StringTable.apl()),
                Loc.Get(StringTable.kL()));
        }

        /// <summary>
        /// Invokes the reflected KingdomManager method with GameOverReason.VICTORY. Exceptions
        /// raised inside that method arrive wrapped in TargetInvocationException, so the inner
        /// exception is logged when there is one. Any other exception, such as an argument mismatch
        /// from Invoke, is logged separately. Success is judged afterwards by reading IsGameOver
        /// and CurrentGameOverReason, not by the call returning.
        /// </summary>
        private static void ForceVictory()
        {
            if (!TryGetKingdomManager(out KingdomManager kingdomManager))
            {
                return;
            }

            // Null here means the static lookup found no matching method, so there is nothing to
            // invoke.
            if (forceVictoryMethod == null)
            {
                ModLog.LogError2(StringTable.kW());

                ScreenReaderService.Say(Loc.Get(StringTable.kU()));

                return;
            }

            try
            {
                // The argument array supplies one GameOverReason argument for the invoked method.
                forceVictoryMethod.Invoke(kingdomManager, new object[] { GameOverReason.VICTORY });
            }
            catch (TargetInvocationException ex)
            {
                ModLog.LogError2(string.Format(StringTable.kw(), ex.InnerException ?? ex));

                ScreenReaderService.Say(Loc.Get(StringTable.kU()));

                return;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.kX(), ex));

                ScreenReaderService.Say(Loc.Get(StringTable.kU()));

                return;
            }

            if (!kingdomManager.IsGameOver() || kingdomManager.CurrentGameOverReason != GameOverReason.VICTORY)
            {
                ModLog.LogError2(StringTable.kx());

                ScreenReaderService.Say(Loc.Get(StringTable.kU()));

                return;
            }

            ModLog.LogLabeled(StringTable.Text392(), StringTable.kY());

            ScreenReaderService.Say(Loc.Get(StringTable.ky()));
        }

        /// <summary>
        /// Needs the kingdom inn with a started kingdom, a KingdomManager and a day system present,
        /// the day waiting on the player, and no game over yet. Every false result comes with a
        /// null manager.
        /// </summary>
        private static bool TryGetKingdomManager(out KingdomManager kingdomManager)
        {
            kingdomManager = null;

            if (!TryGetGameModeForDebug(StringTable.kZ(), StringTable.kU(), out GameModeMgr gameModeMgr))
            {
                return false;
            }

            if (Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.KINGDOM || GameModeMgr.CurrentMode != GameModeType.INN || !SingletonMonoBehaviour<KingdomBhv>.HasInstance(false) || !SingletonMonoBehaviour<KingdomBhv>.Instance.IsKingdomStarted || SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomManager == null || SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomDaySystem == null || SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomDaySystem.GetDayState() != KingdomDayState.WAIT_ON_PLAYER)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.kz());

                ScreenReaderService.Say(Loc.Get(StringTable.kU()));

                return false;
            }

            kingdomManager = SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomManager;

            if (kingdomManager.IsGameOver())
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.LA());

                ScreenReaderService.Say(Loc.Get(StringTable.kU()));

                kingdomManager = null;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the inn storage screen in the kingdom inn when the map is closed and storage is
        /// not already open. An empty storage is first seeded with one item from the inn store by
        /// TrySeedInnStorage. If seeding fails, nothing is opened.
        /// </summary>
        private static void OpenInnStorage()
        {
            if (!TryGetGameModeForDebug(StringTable.La(), StringTable.kC(), out GameModeMgr gameModeMgr))
            {
                return;
            }

            if (Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.KINGDOM || GameModeMgr.CurrentMode != GameModeType.INN || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false) || !Singleton<InnBhv>.HasInstance() || KingdomBhv.IsMapOpen() || SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInnStorageActive)
            {
                ReportUnavailable(StringTable.LB());

                return;
            }

            InnInstance inn = Singleton<InnBhv>.Instance.GetInnInstance();

            if (inn == null || inn.StorageInventory == null)
            {
                ReportUnavailable(StringTable.Lb());

                return;
            }

            // The && short-circuits, so seeding is attempted only when no storage slot is filled.
            if (inn.StorageInventory.GetNumberOfFilledSlots() == 0 && !TrySeedInnStorage(inn))
            {
                ReportUnavailable(StringTable.LC());

                return;
            }

            ModLog.LogLabeled(StringTable.Text392(), StringTable.Lc() + inn.Name + StringTable.CachedText184() + string.Format(StringTable.LD(), inn.StorageInventory.GetNumberOfFilledSlots()));

            SingletonMonoBehaviour<CommonUiBhv>.Instance.OpenInnStorage(inn);
        }

        /// <summary>
        /// Adds one unit of the first store item that is valid, discardable and accepted by the
        /// storage's CanAdd. Only that first eligible item is tried: a non-zero remaining count
        /// from AddItems is logged as an error and returns false without moving on. This method
        /// makes no call that removes the item from the store inventory.
        /// </summary>
        private static bool TrySeedInnStorage(InnInstance inn)
        {
            if (inn == null || inn.StoreInventory == null || inn.StorageInventory == null)
            {
                return false;
            }

            IReadOnlyList<IReadOnlyItemInstance> storeItems = inn.StoreInventory.GetValidItems();

            for (int index = 0; index < storeItems.Count; index++)
            {
                IReadOnlyItemInstance item = storeItems[index];

                if (!ItemUtils.IsValid(item))
                {
                    continue;
                }

                ItemDefinition definition = item.GetItemDefinition();

                if (definition == null || !definition.m_canDiscard || !inn.StorageInventory.CanAdd(definition, 1))
                {
                    continue;
                }

                // AddItems returns what it could not add. For a request of 1, a result of 0 means
                // the unit went in.
                int remaining = inn.StorageInventory.AddItems(definition, 1);

                if (remaining == 0)
                {
                    ModLog.LogLabeled(StringTable.Text392(), StringTable.Ld() + definition.m_id + StringTable.LE());

                    return true;
                }

                ModLog.LogError2(string.Format(StringTable.Le(), definition.m_id, remaining));

                return false;
            }

            return false;
        }

        /// <summary>
        /// Common mode switch into the inn. It marks the transition pending, registers OnInnEntered
        /// for the next completed mode entry, announces, and only then calls SetMode, so the
        /// callback is in place when the change begins. The reason string only appears in the log.
        /// </summary>
        private static void EnterInn(GameModeMgr gameModeMgr, string reason)
        {
            innTransitionPending = true;

            gameModeMgr.OnNextGameModeEnterComplete(OnInnEntered);

            ModLog.LogLabeled(StringTable.Text392(), StringTable.LF() + reason);

            ScreenReaderService.Say(Loc.Get(StringTable.ka()));

            gameModeMgr.SetMode(GameModeType.INN, false);
        }

        /// <summary>
        /// One-shot completion callback shared by both inn paths. It ignores calls when no
        /// transition is pending and clears the flag otherwise. Success is reported only when the
        /// entered mode is INN and a started kingdom game type is present; any other mode is logged
        /// with its value, and a generic failure is spoken.
        /// </summary>
        private static void OnInnEntered(GameModeType mode)
        {
            if (!innTransitionPending)
            {
                return;
            }

            innTransitionPending = false;

            bool enteredInn = mode == GameModeType.INN && Singleton<GameTypeMgr>.HasInstance() && Singleton<GameTypeMgr>.Instance.IsGameTypeStarted && Singleton<GameTypeMgr>.Instance.CurrentGameType == GameType.KINGDOM;

            ModLog.LogLabeled(StringTable.Text392(), enteredInn ? StringTable.Kx() : string.Format(StringTable.Lf(), mode));

            ScreenReaderService.Say(Loc.Get(enteredInn ? StringTable.Kx() : StringTable.kC()));
        }

        /// <summary>
        /// Logs the reason and speaks a message chosen by debug mode. EnterKingdomInn can reach
        /// this with debug mode off, and in that case the debug-disabled message is spoken instead
        /// of the general one.
        /// </summary>
        private static void ReportUnavailable(string reason)
        {
            ModLog.LogLabeled(StringTable.Text392(), StringTable.LG() + reason);

            ScreenReaderService.Say(Loc.Get(ModConfig.DebugMode ? StringTable.kC() : StringTable.jK()));
        }

        /// <summary>
        /// Maps the three replacement entries to 1, 2 and 3. Any other item leaves count at 0, and
        /// the method returns false.
        /// </summary>
        private static bool TryGetReplacementCount(DebugMenuItem item, out int count)
        {
            count = 0;

            if (item == DebugMenuItem.ReplaceOneHero)
            {
                count = 1;
            }
            else if (item == DebugMenuItem.ReplaceTwoHeroes)
            {
                count = 2;
            }
            else if (item == DebugMenuItem.ReplaceThreeHeroes)
            {
                count = 3;
            }

            return count != 0;
        }

        /// <summary>
        /// Shows the hero-objective-complete toast for the first party member that has a run goal,
        /// passing null as the last argument.
        /// </summary>
        private static void ShowHeroObjectiveToast()
        {
            if (!TryGetRunGoal(out ActorInstance actor, out RunGoalDefinition runGoal))
            {
                return;
            }

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.Lg(), actor.ActorGuid, runGoal.m_Id));

            SingletonMonoBehaviour<ToastManager>.Instance.ShowHeroObjectiveCompleteToast(
                actor.ActorGuid,
                runGoal,
                null);
        }

        /// <summary>
        /// Needs an expedition in driving mode with a roster manager and a ToastManager. It scans
        /// the party in order and returns the first non-null member whose RunGoal is set. If none
        /// has one, both outputs stay null and a failure is spoken.
        /// </summary>
        private static bool TryGetRunGoal(out ActorInstance actor, out RunGoalDefinition runGoal)
        {
            actor = null;
            runGoal = null;

            if (!TryGetGameModeForDebug(StringTable.LH(), StringTable.Lh(), out GameModeMgr gameModeMgr))
            {
                return false;
            }

            if (Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.EXPEDITION)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.LI());

                ScreenReaderService.Say(Loc.Get(StringTable.Li()));

                return false;
            }

            if (GameModeMgr.CurrentMode != GameModeType.DRIVING)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.LJ());

                ScreenReaderService.Say(Loc.Get(StringTable.Lj()));

                return false;
            }

            RosterManager rosterManager = Singleton<GameTypeMgr>.Instance.RosterManager;

            if (rosterManager == null || !SingletonMonoBehaviour<ToastManager>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.LK());

                ScreenReaderService.Say(Loc.Get(StringTable.Lh()));

                return false;
            }

            IReadOnlyList<ActorInstance> party = rosterManager.GetPartyActors();

            for (int index = 0; index < party.Count; index++)
            {
                ActorInstance member = party[index];

                if (member == null)
                {
                    continue;
                }

                RunGoalDefinition goal = member.RunGoal;

                if (goal != null)
                {
                    actor = member;
                    runGoal = goal;

                    return true;
                }
            }

            ModLog.LogLabeled(StringTable.Text392(), StringTable.Lk());

            ScreenReaderService.Say(Loc.Get(StringTable.Lh()));

            return false;
        }

        /// <summary>
        /// Shows two loot toasts for the first valid inventory item, the first with the flag false
        /// and the second with it true. Each toast receives its own list holding its own Clone of
        /// the item rather than the inventory's instance.
        /// </summary>
        private static void ShowLootToasts()
        {
            if (!TryGetLootItem(out ItemInstance item))
            {
                return;
            }

            ItemInstance firstCopy = (ItemInstance)item.Clone();
            ItemInstance secondCopy = (ItemInstance)item.Clone();

            List<ItemInstance> firstLoot = new List<ItemInstance>();
            firstLoot.Add(firstCopy);

            List<ItemInstance> secondLoot = new List<ItemInstance>();
            secondLoot.Add(secondCopy);

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.LL(), item.GetItemDefinition().m_id, item.GetQty()));

            SingletonMonoBehaviour<ToastManager>.Instance.ShowLootToast(firstLoot, false);
            SingletonMonoBehaviour<ToastManager>.Instance.ShowLootToast(secondLoot, true);
        }

        /// <summary>
        /// Needs an expedition in driving mode with a player inventory, a RunBhv and a
        /// ToastManager. It returns the first valid entry that is an ItemInstance. Entries of any
        /// other IReadOnlyItemInstance type become null through the as cast before the validity
        /// check.
        /// </summary>
        private static bool TryGetLootItem(out ItemInstance item)
        {
            item = null;

            if (!TryGetGameModeForDebug(StringTable.Ll(), StringTable.LM(), out GameModeMgr gameModeMgr))
            {
                return false;
            }

            if (Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.EXPEDITION)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Lm());

                ScreenReaderService.Say(Loc.Get(StringTable.LN()));

                return false;
            }

            if (GameModeMgr.CurrentMode != GameModeType.DRIVING)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Ln());

                ScreenReaderService.Say(Loc.Get(StringTable.LO()));

                return false;
            }

            ItemInventory inventory = Singleton<GameTypeMgr>.Instance.PlayerInventory;

            if (inventory == null || !SingletonMonoBehaviour<RunBhv>.HasInstance(false) || !SingletonMonoBehaviour<ToastManager>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Lo());

                ScreenReaderService.Say(Loc.Get(StringTable.LM()));

                return false;
            }

            IReadOnlyList<IReadOnlyItemInstance> items = inventory.GetValidItems();

            for (int index = 0; index < items.Count; index++)
            {
                ItemInstance candidate = items[index] as ItemInstance;

                if (!ItemUtils.IsValid(candidate))
                {
                    continue;
                }

                item = candidate;

                return true;
            }

            ModLog.LogLabeled(StringTable.Text392(), StringTable.LP());

            ScreenReaderService.Say(Loc.Get(StringTable.LM()));

            return false;
        }

        /// <summary>
        /// Asks before killing the last count heroes of the party and switching to the inn. The
        /// dialog lists their names, joined with a localized separator. The confirm and cancel
        /// lambdas capture count, so the follow-up uses the same number.
        /// </summary>
        private static void PromptReplaceHeroes(int count)
        {
            if (!TryGetReplacementTargets(count, out GameModeMgr gameModeMgr, out RosterManager rosterManager, out List<ActorInstance> targets))
            {
                return;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Lp());

                ScreenReaderService.Say(Loc.Get(StringTable.LQ()));

                return;
            }

            List<string> names = new List<string>();

            for (int index = 0; index < targets.Count; index++)
            {
                names.Add(DescribeActor(targets[index]));
            }

            string nameList = string.Join(Loc.Get(StringTable.Text463()), names.ToArray());

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.Okay,
                Loc.Get(StringTable.Lq(), count),
                Loc.Get(StringTable.LR(), count, nameList),
                () => ReplaceHeroes(count),
                Loc.Get(StringTable.Lr()),
                () => CancelReplaceHeroes(count),
                Loc.Get(StringTable.LS()));
        }

        /// <summary>
        /// Confirm callback. It recomputes the targets, arms replacementPending with the count,
        /// registers OnReplacementInnEntered for the start of the next mode entry, kills each
        /// target with a debug death, and switches to the inn. If the recomputation fails, nothing
        /// is armed and nothing is killed.
        /// </summary>
        private static void ReplaceHeroes(int count)
        {
            if (TryGetReplacementTargets(count, out GameModeMgr gameModeMgr, out RosterManager rosterManager, out List<ActorInstance> targets))
            {
                replacementPending = true;
                pendingReplacementCount = count;

                // Registered before the kills and SetMode, so the inn entry that SetMode starts is
                // the one reported.
                gameModeMgr.OnNextGameModeEnterStart(OnReplacementInnEntered);

                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.Ls(), count));

                ScreenReaderService.Say(Loc.Get(StringTable.LT(), count));

                for (int index = 0; index < targets.Count; index++)
                {
                    ActorInstance actor = targets[index];

                    ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.Lt(), actor.ActorGuid, TextSanitizer.ForLog(DescribeActor(actor))));

                    actor.Kill(DeathType.DEBUG, Assets.Code.Source.SourceType.DEBUG, null, 0f, actor.ActorGuid);
                }

                gameModeMgr.SetMode(GameModeType.INN, false);
            }
        }

        /// <summary>
        /// Reports the outcome once. It clears the pending state before any check. If the entered
        /// mode is the inn and a roster manager exists, it speaks the requested count together with
        /// the current party size and the number of replacement guids still listed.
        /// </summary>
        private static void OnReplacementInnEntered(GameModeType mode)
        {
            if (!replacementPending)
            {
                return;
            }

            int count = pendingReplacementCount;

            replacementPending = false;
            pendingReplacementCount = 0;

            if (mode != GameModeType.INN || !Singleton<GameTypeMgr>.HasInstance())
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.LU(), mode));

                ScreenReaderService.Say(Loc.Get(StringTable.LQ()));

                return;
            }

            RosterManager rosterManager = Singleton<GameTypeMgr>.Instance.RosterManager;

            if (rosterManager == null)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Lu());

                ScreenReaderService.Say(Loc.Get(StringTable.LQ()));

                return;
            }

            int partyCount = rosterManager.GetPartyActors().Count;
            int replacementCount = rosterManager.GetReplacementActorGuids().Count;

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.LV(), count, partyCount, replacementCount));

            ScreenReaderService.Say(Loc.Get(StringTable.Lv(), count, partyCount, replacementCount));
        }

        private static void CancelReplaceHeroes(int count)
        {
            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.LW(), count));
        }

        /// <summary>
        /// Selects the heroes to kill. count must be 1 to 3. The game must be an expedition in
        /// driving mode with a roster manager, no replacement already pending, and CanLeaveBiome
        /// true. The party must hold exactly four actors, the roster must list at least count
        /// replacement guids, and each target must be living.
        /// </summary>
        private static bool TryGetReplacementTargets(int count, out GameModeMgr gameModeMgr, out RosterManager rosterManager, out List<ActorInstance> targets)
        {
            rosterManager = null;
            // targets is created first, so callers get an empty list rather than null on every
            // failure.
            targets = new List<ActorInstance>();

            if (count < 1 || count > 3)
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.Lw(), count));

                ScreenReaderService.Say(Loc.Get(StringTable.LQ()));

                // The out parameter has to be assigned before this early return, since
                // TryGetGameModeForDebug has not run yet.
                gameModeMgr = null;

                return false;
            }

            if (!TryGetGameModeForDebug(StringTable.LX(), StringTable.LQ(), out gameModeMgr))
            {
                return false;
            }

            if (Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.EXPEDITION)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Lx());

                ScreenReaderService.Say(Loc.Get(StringTable.LY()));

                return false;
            }

            if (GameModeMgr.CurrentMode != GameModeType.DRIVING)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Ly());

                ScreenReaderService.Say(Loc.Get(StringTable.LZ()));

                return false;
            }

            rosterManager = Singleton<GameTypeMgr>.Instance.RosterManager;

            if (rosterManager == null || replacementPending || !CanLeaveBiome(rosterManager))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Lz());

                ScreenReaderService.Say(Loc.Get(StringTable.LQ()));

                return false;
            }

            IReadOnlyList<ActorInstance> party = rosterManager.GetPartyActors();

            // Exactly four members are required, so a party of three is refused even for a single
            // replacement. The spoken message includes the actual count, or 0 for a null list.
            if (party == null || party.Count != 4)
            {
                int partyCount = party == null ? 0 : party.Count;

                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.lA(), partyCount));

                ScreenReaderService.Say(Loc.Get(StringTable.la(), partyCount));

                return false;
            }

            int availableReplacements = rosterManager.GetReplacementActorGuids().Count;

            // With one replacement listed, a request for two is refused, and both numbers are
            // spoken.
            if (availableReplacements < count)
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.lB(), count, availableReplacements));

                ScreenReaderService.Say(Loc.Get(StringTable.lb(), count, availableReplacements));

                return false;
            }

            // Targets are the last count slots: for count 2 the loop visits indices 2 and 3, and
            // for count 3 it visits 1, 2 and 3. Any null or dead slot aborts the whole selection
            // and clears the partial list.
            for (int index = party.Count - count; index < party.Count; index++)
            {
                ActorInstance actor = party[index];

                if (actor == null || !actor.IsLiving)
                {
                    ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.lC(), index));

                    ScreenReaderService.Say(Loc.Get(StringTable.LQ()));

                    targets.Clear();

                    return false;
                }

                targets.Add(actor);
            }

            return targets.Count == count;
        }

        /// <summary>
        /// Builds a spoken name: the sanitized actor name, then the class name after a StringTable
        /// separator. A blank actor name gives just the class name, and a blank class name or one
        /// equal to the actor name ignoring case gives just the actor name. A null actor gives an
        /// empty string.
        /// </summary>
        internal static string DescribeActor(ActorInstance actor)
        {
            if (actor == null)
            {
                return string.Empty;
            }

            string actorName = TextSanitizer.ForLog(actor.ActorName);
            string className = TextSanitizer.ForLog(ActorDescription.GetClassName(actor));

            if (string.IsNullOrWhiteSpace(actorName))
            {
                return className;
            }

            if (string.IsNullOrWhiteSpace(className) || string.Equals(actorName, className, StringComparison.OrdinalIgnoreCase))
            {
                return actorName;
            }

            return actorName + StringTable.CachedText133() + className;
        }

        /// <summary>
        /// Asks before arming the relationship test. Only the validation from
        /// TryGetRelationshipContext is used here; the mode manager is fetched again on confirm.
        /// </summary>
        private static void PromptRelationshipTest()
        {
            if (!TryGetRelationshipContext(out GameModeMgr _))
            {
                return;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.lc());

                ScreenReaderService.Say(Loc.Get(StringTable.lD()));

                return;
            }

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.Okay,
                Loc.Get(StringTable.ld()),
                Loc.Get(StringTable.lE()),
                new Action(StartRelationshipTest),
                Loc.Get(StringTable.le()),
                new Action(CancelRelationshipTest),
                Loc.Get(StringTable.lF()));
        }

        /// <summary>
        /// Saves the current AFFINITY_TEST_RELATIONSHIP_EMBARK_AMOUNT, sets it to 1, and registers
        /// OnEmbarkEntered for the start of the next mode entry. Unlike the hire and altar tests,
        /// it does not change mode itself. The preference stays at 1 until the next mode entry or
        /// EndEmbarkTest restores it.
        /// </summary>
        private static void StartRelationshipTest()
        {
            if (!TryGetRelationshipContext(out GameModeMgr gameModeMgr))
            {
                return;
            }

            // The original must be read before SetInt overwrites it; otherwise
            // RestoreRelationshipTest would write 1 back.
            savedRelationshipEmbarkAmount = TextBasedEditorPrefs.GetInt(TextBasedEditorPrefsBaseType.AFFINITY_TEST_RELATIONSHIP_EMBARK_AMOUNT);
            relationshipTestActive = true;

            TextBasedEditorPrefs.SetInt(TextBasedEditorPrefsBaseType.AFFINITY_TEST_RELATIONSHIP_EMBARK_AMOUNT, 1);

            gameModeMgr.OnNextGameModeEnterStart(OnEmbarkEntered);

            ModLog.LogLabeled(StringTable.Text392(), StringTable.lf());

            ScreenReaderService.Say(Loc.Get(StringTable.lf()));
        }

        /// <summary>
        /// Restores the preference on the first mode entry after arming, whatever the mode.
        /// Entering EMBARK is only logged. Any other mode is logged with its value and also speaks
        /// a failure message.
        /// </summary>
        private static void OnEmbarkEntered(GameModeType mode)
        {
            if (!relationshipTestActive)
            {
                return;
            }

            RestoreRelationshipTest();

            if (mode == GameModeType.EMBARK)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.lG());
                return;
            }

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.lg(), mode));

            ScreenReaderService.Say(Loc.Get(StringTable.lH()));
        }

        /// <summary>
        /// Writes the saved amount back and disarms the test. The flag guard lets both
        /// EndEmbarkTest and OnEmbarkEntered call this, while only the first call writes.
        /// </summary>
        private static void RestoreRelationshipTest()
        {
            if (!relationshipTestActive)
            {
                return;
            }

            TextBasedEditorPrefs.SetInt(TextBasedEditorPrefsBaseType.AFFINITY_TEST_RELATIONSHIP_EMBARK_AMOUNT, savedRelationshipEmbarkAmount);

            relationshipTestActive = false;
            savedRelationshipEmbarkAmount = 0;
        }

        private static void CancelRelationshipTest()
        {
            ModLog.LogLabeled(StringTable.Text392(), StringTable.lh());
        }

        /// <summary>
        /// Needs an expedition in the inn, no relationship test already armed, and an affinity
        /// manager. It then takes the first active affinity connection and refuses if there is none
        /// or if it already has a relationship; later connections are not checked. Each refusal
        /// after the shared guard sets gameModeMgr to null.
        /// </summary>
        private static bool TryGetRelationshipContext(out GameModeMgr gameModeMgr)
        {
            if (!TryGetGameModeForDebug(StringTable.lI(), StringTable.lD(), out gameModeMgr))
            {
                return false;
            }

            GameTypeMgr gameTypeMgr = Singleton<GameTypeMgr>.Instance;

            if (gameTypeMgr.CurrentGameType != GameType.EXPEDITION || GameModeMgr.CurrentMode != GameModeType.INN)
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.li(), gameTypeMgr.CurrentGameType, GameModeMgr.CurrentMode));

                ScreenReaderService.Say(Loc.Get(StringTable.lJ()));

                gameModeMgr = null;

                return false;
            }

            if (relationshipTestActive || gameTypeMgr.AffinityManager == null)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.lj());

                ScreenReaderService.Say(Loc.Get(StringTable.lD()));

                gameModeMgr = null;

                return false;
            }

            AffinityManager affinityManager = gameTypeMgr.AffinityManager;
            AffinityConnection activeConnection = null;

            for (int index = 0; index < affinityManager.GetNumberOfConnections(); index++)
            {
                AffinityConnection connection = affinityManager.GetConnectionAtIndex(index);

                if (connection == null || !connection.IsActive)
                {
                    continue;
                }

                activeConnection = connection;

                break;
            }

            if (activeConnection == null || activeConnection.GetHasRelationship())
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.lK());

                ScreenReaderService.Say(Loc.Get(StringTable.lD()));

                gameModeMgr = null;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks before starting the hire test. A missing dialog host is reported with the hire
        /// test's failure message.
        /// </summary>
        private static void PromptHireTest()
        {
            if (!TryGetHireContext(out GameModeMgr gameModeMgr))
            {
                return;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.lk());

                ScreenReaderService.Say(Loc.Get(StringTable.lL()));

                return;
            }

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.Okay,
                Loc.Get(StringTable.ll()),
                Loc.Get(StringTable.lM()),
                new Action(StartHireTest),
                Loc.Get(StringTable.lm()),
                new Action(CancelHireTest),
                Loc.Get(StringTable.lN()));
        }

        /// <summary>
        /// Saves INN_TEST_HIRE, sets it to true, registers OnHireInnEntered for the start of the
        /// next mode entry, and switches to the inn. The original is read before SetBool, so the
        /// restored value is the player's own setting rather than true.
        /// </summary>
        private static void StartHireTest()
        {
            if (!TryGetHireContext(out GameModeMgr gameModeMgr))
            {
                return;
            }

            savedInnTestHire = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.INN_TEST_HIRE);
            hireTestActive = true;

            TextBasedEditorPrefs.SetBool(TextBasedEditorPrefsBaseType.INN_TEST_HIRE, true);

            gameModeMgr.OnNextGameModeEnterStart(OnHireInnEntered);

            ModLog.LogLabeled(StringTable.Text392(), StringTable.ln());

            ScreenReaderService.Say(Loc.Get(StringTable.lO()));

            gameModeMgr.SetMode(GameModeType.INN, false);
        }

        /// <summary>
        /// Restores the preference first, whatever mode was entered. It then checks whether the inn
        /// lists any hire actor guids. A missing inn or an empty list is spoken; a non-empty list
        /// is only logged.
        /// </summary>
        private static void OnHireInnEntered(GameModeType mode)
        {
            if (!hireTestActive)
            {
                return;
            }

            RestoreHireTest();

            bool hasHires = false;

            if (mode == GameModeType.INN && Singleton<InnBhv>.HasInstance())
            {
                IReadOnlyList<uint> hireGuids = Singleton<InnBhv>.Instance.GetHireActorGuids();

                // A null list counts as having no hires.
                hasHires = hireGuids != null && hireGuids.Count > 0;
            }

            ModLog.LogLabeled(StringTable.Text392(), hasHires ? StringTable.lP() : StringTable.lo());

            if (!hasHires)
            {
                ScreenReaderService.Say(Loc.Get(StringTable.lp()));
            }
        }

        /// <summary>
        /// Writes the saved INN_TEST_HIRE back and disarms the test. Its only caller,
        /// OnHireInnEntered, checks hireTestActive first.
        /// </summary>
        private static void RestoreHireTest()
        {
            TextBasedEditorPrefs.SetBool(TextBasedEditorPrefsBaseType.INN_TEST_HIRE, savedInnTestHire);

            hireTestActive = false;
        }

        private static void CancelHireTest()
        {
            ModLog.LogLabeled(StringTable.Text392(), StringTable.lQ());
        }

        /// <summary>
        /// Needs driving mode, a roster manager, at least one actor with HIRE status, no hire test
        /// already armed, and CanLeaveBiome true. The game type itself is not checked here.
        /// </summary>
        private static bool TryGetHireContext(out GameModeMgr gameModeMgr)
        {
            if (!TryGetGameModeForDebug(StringTable.lq(), StringTable.lL(), out gameModeMgr))
            {
                return false;
            }

            if (GameModeMgr.CurrentMode != GameModeType.DRIVING)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.lR());

                ScreenReaderService.Say(Loc.Get(StringTable.lr()));

                return false;
            }

            RosterManager rosterManager = Singleton<GameTypeMgr>.Instance.RosterManager;

            if (rosterManager == null)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.lS());

                ScreenReaderService.Say(Loc.Get(StringTable.lL()));

                return false;
            }

            if (rosterManager.GetActorGuids(RosterStatusType.HIRE).Count == 0)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.ls());

                ScreenReaderService.Say(Loc.Get(StringTable.lT()));

                return false;
            }

            if (hireTestActive || !CanLeaveBiome(rosterManager))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.lt());

                ScreenReaderService.Say(Loc.Get(StringTable.lL()));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides whether the party may move out of the current biome. Without a MapMgrBhv it
        /// allows the move, and an END biome refuses it. A START biome allows it only outside a
        /// campaign or when the party has at least one member. Every other subtype allows it.
        /// </summary>
        private static bool CanLeaveBiome(RosterManager rosterManager)
        {
            if (!SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false))
            {
                return true;
            }

            BiomeType biome = GameTypeMgr.ActiveBiome;

            if (biome.m_SubType == BiomeSubType.END)
            {
                return false;
            }

            return biome.m_SubType != BiomeSubType.START || !SingletonMonoBehaviour<CampaignBhv>.HasInstance(false) || rosterManager.GetPartyActors().Count > 0;
        }

        /// <summary>
        /// Asks before starting the altar memories test, after the same context check that
        /// StartAltarMemories repeats on confirm.
        /// </summary>
        private static void PromptAltarMemories()
        {
            if (!TryGetAltarMemoriesContext(out GameModeMgr gameModeMgr))
            {
                return;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.lU());

                ScreenReaderService.Say(Loc.Get(StringTable.lu()));

                return;
            }

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.Okay,
                Loc.Get(StringTable.lV()),
                Loc.Get(StringTable.lv()),
                new Action(StartAltarMemories),
                Loc.Get(StringTable.lW()),
                new Action(CancelAltarMemories),
                Loc.Get(StringTable.lw()));
        }

        /// <summary>
        /// Saves ALTAR_OF_HOPE_ALL_MEMORIES, sets it to true, registers OnAltarMemoriesEntered, and
        /// switches to ALTAR_OF_HOPE. The override then lasts for the whole altar visit. It is
        /// written back when that mode exits, or at once if a different mode is entered.
        /// </summary>
        private static void StartAltarMemories()
        {
            if (!TryGetAltarMemoriesContext(out GameModeMgr gameModeMgr))
            {
                return;
            }

            savedAltarAllMemories = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.ALTAR_OF_HOPE_ALL_MEMORIES);
            altarMemoriesTestActive = true;

            TextBasedEditorPrefs.SetBool(TextBasedEditorPrefsBaseType.ALTAR_OF_HOPE_ALL_MEMORIES, true);

            gameModeMgr.OnNextGameModeEnterStart(OnAltarMemoriesEntered);

            ModLog.LogLabeled(StringTable.Text392(), StringTable.lX());

            ScreenReaderService.Say(Loc.Get(StringTable.lx()));

            gameModeMgr.SetMode(GameModeType.ALTAR_OF_HOPE, false);
        }

        /// <summary>
        /// Runs at the start of the next mode entry. Entering a different mode restores the
        /// preference immediately. Entering the altar registers OnAltarMemoriesExited instead, so
        /// the override lasts until the player leaves.
        /// </summary>
        private static void OnAltarMemoriesEntered(GameModeType mode)
        {
            if (!altarMemoriesTestActive)
            {
                return;
            }

            if (mode != GameModeType.ALTAR_OF_HOPE)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.lY());

                RestoreAltarMemories();

                ScreenReaderService.Say(Loc.Get(StringTable.lu()));

                return;
            }

            // Registered only after the altar has actually been entered, so the exit it catches is
            // the one leaving the altar.
            Singleton<GameModeMgr>.Instance.OnNextGameModeExitStart(OnAltarMemoriesExited);

            ModLog.LogLabeled(StringTable.Text392(), StringTable.ly());

            ScreenReaderService.Say(Loc.Get(StringTable.ly()));
        }

        /// <summary>
        /// Fires at the start of the next mode exit. It logs whether the mode left was the altar,
        /// then restores the preference.
        /// </summary>
        private static void OnAltarMemoriesExited(GameModeType mode)
        {
            ModLog.LogLabeled(StringTable.Text392(), mode == GameModeType.ALTAR_OF_HOPE ? StringTable.lz() : StringTable.lZ());

            RestoreAltarMemories();
        }

        /// <summary>
        /// Writes the saved ALTAR_OF_HOPE_ALL_MEMORIES back and disarms the memories test.
        /// </summary>
        private static void RestoreAltarMemories()
        {
            TextBasedEditorPrefs.SetBool(TextBasedEditorPrefsBaseType.ALTAR_OF_HOPE_ALL_MEMORIES, savedAltarAllMemories);

            altarMemoriesTestActive = false;
        }

        private static void CancelAltarMemories()
        {
            ModLog.LogLabeled(StringTable.Text392(), StringTable.MA());
        }

        /// <summary>
        /// Asks before starting the all-unlocks test. Only the validation from
        /// TryGetAllUnlocksContext is used here.
        /// </summary>
        private static void PromptAllUnlocks()
        {
            if (!TryGetAllUnlocksContext(out GameModeMgr _))
            {
                return;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Ma());

                ScreenReaderService.Say(Loc.Get(StringTable.MB()));

                return;
            }

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.Okay,
                Loc.Get(StringTable.Mb()),
                Loc.Get(StringTable.MC()),
                new Action(StartAllUnlocks),
                Loc.Get(StringTable.Mc()),
                new Action(CancelAllUnlocks),
                Loc.Get(StringTable.MD()));
        }

        /// <summary>
        /// Works like StartAltarMemories, but overrides two preferences, ALTAR_OF_HOPE_ALL_MEMORIES
        /// and PROFILE_TEST_ALL_UNLOCKS. SaveAllUnlocksPrefs captures both before they are set to
        /// true.
        /// </summary>
        private static void StartAllUnlocks()
        {
            if (!TryGetAllUnlocksContext(out GameModeMgr gameModeMgr))
            {
                return;
            }

            SaveAllUnlocksPrefs();

            TextBasedEditorPrefs.SetBool(TextBasedEditorPrefsBaseType.ALTAR_OF_HOPE_ALL_MEMORIES, true);
            TextBasedEditorPrefs.SetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_ALL_UNLOCKS, true);

            gameModeMgr.OnNextGameModeEnterStart(OnAllUnlocksEntered);

            ModLog.LogLabeled(StringTable.Text392(), StringTable.Md());

            ScreenReaderService.Say(Loc.Get(StringTable.ME()));

            gameModeMgr.SetMode(GameModeType.ALTAR_OF_HOPE, false);
        }

        /// <summary>
        /// Reads both originals and arms the flag. It has to run before the SetBool calls in
        /// StartAllUnlocks, or true would be saved as the original.
        /// </summary>
        private static void SaveAllUnlocksPrefs()
        {
            savedUnlocksAltarAllMemories = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.ALTAR_OF_HOPE_ALL_MEMORIES);
            savedProfileAllUnlocks = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_ALL_UNLOCKS);

            allUnlocksTestActive = true;
        }

        /// <summary>
        /// Same flow as OnAltarMemoriesEntered. A wrong mode restores both preferences at once,
        /// while entering the altar defers the restore to OnAllUnlocksExited.
        /// </summary>
        private static void OnAllUnlocksEntered(GameModeType mode)
        {
            if (!allUnlocksTestActive)
            {
                return;
            }

            if (mode != GameModeType.ALTAR_OF_HOPE)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Me());

                RestoreAllUnlocks();

                ScreenReaderService.Say(Loc.Get(StringTable.MB()));

                return;
            }

            Singleton<GameModeMgr>.Instance.OnNextGameModeExitStart(OnAllUnlocksExited);

            ModLog.LogLabeled(StringTable.Text392(), StringTable.MF());

            ScreenReaderService.Say(Loc.Get(StringTable.MF()));
        }

        private static void OnAllUnlocksExited(GameModeType mode)
        {
            ModLog.LogLabeled(StringTable.Text392(), mode == GameModeType.ALTAR_OF_HOPE ? StringTable.MG() : StringTable.Mf());

            RestoreAllUnlocks();
        }

        /// <summary>
        /// The flag guard means only the first of the wrong-mode path and the exit callback writes
        /// the saved values.
        /// </summary>
        private static void RestoreAllUnlocks()
        {
            if (!allUnlocksTestActive)
            {
                return;
            }

            TextBasedEditorPrefs.SetBool(TextBasedEditorPrefsBaseType.ALTAR_OF_HOPE_ALL_MEMORIES, savedUnlocksAltarAllMemories);
            TextBasedEditorPrefs.SetBool(TextBasedEditorPrefsBaseType.PROFILE_TEST_ALL_UNLOCKS, savedProfileAllUnlocks);

            allUnlocksTestActive = false;
        }

        private static void CancelAllUnlocks()
        {
            ModLog.LogLabeled(StringTable.Text392(), StringTable.Mg());
        }

        /// <summary>
        /// Allowed only from driving or inn mode. Both altar tests are refused while either one is
        /// armed, because they save and override the same ALTAR_OF_HOPE_ALL_MEMORIES preference. A
        /// second test would otherwise save the first test's override as its original.
        /// </summary>
        private static bool TryGetAllUnlocksContext(out GameModeMgr gameModeMgr)
        {
            if (!TryGetGameModeForDebug(StringTable.MH(), StringTable.MB(), out gameModeMgr))
            {
                return false;
            }

            GameModeType currentMode = GameModeMgr.CurrentMode;

            if (currentMode != GameModeType.DRIVING && currentMode != GameModeType.INN)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Mh());

                ScreenReaderService.Say(Loc.Get(StringTable.MI()));

                return false;
            }

            if (altarMemoriesTestActive || allUnlocksTestActive)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Mi());

                ScreenReaderService.Say(Loc.Get(StringTable.MB()));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Same rules as TryGetAllUnlocksContext, using the memories test's log and spoken strings.
        /// </summary>
        private static bool TryGetAltarMemoriesContext(out GameModeMgr gameModeMgr)
        {
            if (!TryGetGameModeForDebug(StringTable.MJ(), StringTable.lu(), out gameModeMgr))
            {
                return false;
            }

            GameModeType currentMode = GameModeMgr.CurrentMode;

            if (currentMode != GameModeType.DRIVING && currentMode != GameModeType.INN)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Mj());

                ScreenReaderService.Say(Loc.Get(StringTable.MK()));

                return false;
            }

            if (altarMemoriesTestActive || allUnlocksTestActive)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Mk());

                ScreenReaderService.Say(Loc.Get(StringTable.lu()));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks before starting a chained battle. Only the validation from
        /// TryGetChainedBattleContext is used here.
        /// </summary>
        private static void PromptChainedBattle()
        {
            if (!TryGetChainedBattleContext(out GameModeMgr _))
            {
                return;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.ML());

                ScreenReaderService.Say(Loc.Get(StringTable.Ml()));

                return;
            }

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.Okay,
                Loc.Get(StringTable.MM()),
                Loc.Get(StringTable.Mm()),
                new Action(StartChainedBattle),
                Loc.Get(StringTable.MN()),
                new Action(CancelChainedBattle),
                Loc.Get(StringTable.Mn()));
        }

        /// <summary>
        /// Builds a dungeon combat scenario that contains a follow-up battle and enters combat with
        /// it. It rolls a battle configuration id from the first dungeon combat table in the
        /// current biome. The scenario must have at least two configurations, and its current one
        /// must have an optional next battle. Instead of being set directly, the scenario waits in
        /// pendingCombatScenario until OnCombatExited installs it.
        /// </summary>
        private static void StartChainedBattle()
        {
            if (!TryGetChainedBattleContext(out GameModeMgr gameModeMgr) || !TryGetDungeonCombat(out string tableId, out string arenaOverride))
            {
                return;
            }

            List<string> battleIds = new List<string>();

            if (!LibraryBattleConfigurationTables.RollBattleConfiguration(tableId, RandomIdentifier.COMBAT, battleIds) || battleIds.Count == 0)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.MO() + tableId);

                ScreenReaderService.Say(Loc.Get(StringTable.Ml()));

                return;
            }

            // Only the first rolled id is used; any further ids in battleIds are ignored.
            CombatScenarioData scenario = new CombatScenarioData(battleIds[0], arenaOverride, CombatSource.DUNGEON);

            if (scenario.BattleConfigurations == null || scenario.BattleConfigurations.Count < 2 || scenario.CurrentBattleConfiguration == null || !scenario.CurrentBattleConfiguration.HasNextBattle || !scenario.CurrentBattleConfiguration.m_IsNextBattleOptional)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.MO() + tableId + StringTable.Text399() + battleIds[0]);

                ScreenReaderService.Say(Loc.Get(StringTable.Ml()));

                return;
            }

            // lastCombatScenario is cleared so the first combat entry cannot be mistaken for a
            // repeat.
            pendingCombatScenario = scenario;
            lastCombatScenario = null;
            chainedBattleActive = true;

            // Both callbacks are registered before SetMode: the exit one for when driving mode
            // finishes exiting, and the enter one for when combat finishes entering.
            gameModeMgr.OnNextGameModeExitComplete(OnCombatExited);
            gameModeMgr.OnNextGameModeEnterComplete(OnCombatEntered);

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.MP(), GameTypeMgr.ActiveBiome) + StringTable.Mp() + tableId + StringTable.Text399() + scenario.CurrentBattleConfiguration.m_Id + StringTable.CachedText184() + string.Format(StringTable.MQ(), scenario.BattleConfigurations.Count, scenario.LootPreRolls.Count));

            ScreenReaderService.Say(Loc.Get(StringTable.Mq()));

            gameModeMgr.SetMode(GameModeType.COMBAT, false);
        }

        /// <summary>
        /// Installs the pending scenario with SetCombatScenario when the mode that exited was
        /// DRIVING. Any other mode, a missing scenario or a missing GameTypeMgr abandons the chain
        /// and resets all chained state.
        /// </summary>
        private static void OnCombatExited(GameModeType mode)
        {
            if (!chainedBattleActive)
            {
                return;
            }

            if (mode != GameModeType.DRIVING || pendingCombatScenario == null || !Singleton<GameTypeMgr>.HasInstance())
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.MR(), mode));

                ResetChainedBattle();

                ScreenReaderService.Say(Loc.Get(StringTable.Ml()));

                return;
            }

            // The field is cleared right after SetCombatScenario, so the scenario is installed
            // only once.
            Singleton<GameTypeMgr>.Instance.SetCombatScenario(pendingCombatScenario, true);

            pendingCombatScenario = null;

            ModLog.LogLabeled(StringTable.Text392(), StringTable.Mr());
        }

        /// <summary>
        /// Follows each combat entry while the chain is active. The first entry records the
        /// scenario object, ends that battle with ForceEndCombat(true), and re-registers the
        /// callback. A later entry carrying the same scenario object is only logged and
        /// re-registered. Entering any other mode, or a missing CombatBhv or scenario, resets the
        /// chain, and that is the only way the callback stops re-registering itself.
        /// </summary>
        private static void OnCombatEntered(GameModeType mode)
        {
            if (!chainedBattleActive)
            {
                return;
            }

            if (mode != GameModeType.COMBAT)
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.MS(), mode));

                ResetChainedBattle();

                return;
            }

            if (!SingletonMonoBehaviour<CombatBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Ms());

                ResetChainedBattle();

                ScreenReaderService.Say(Loc.Get(StringTable.Ml()));

                return;
            }

            CombatScenarioData scenario = Singleton<GameTypeMgr>.HasInstance() ? Singleton<GameTypeMgr>.Instance.CombatScenarioData : null;

            if (scenario == null)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.MT());

                ResetChainedBattle();

                ScreenReaderService.Say(Loc.Get(StringTable.Ml()));

                return;
            }

            // Reference comparison: the same CombatScenarioData instance means the scenario
            // recorded at the first entry is still active.
            if (lastCombatScenario == scenario)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Mt());

                Singleton<GameModeMgr>.Instance.OnNextGameModeEnterComplete(OnCombatEntered);

                return;
            }

            lastCombatScenario = scenario;

            ModLog.LogLabeled(StringTable.Text392(), StringTable.MU());

            SingletonMonoBehaviour<CombatBhv>.Instance.ForceEndCombat(true);

            Singleton<GameModeMgr>.Instance.OnNextGameModeEnterComplete(OnCombatEntered);
        }

        /// <summary>
        /// Clears both scenarios and the active flag. Callbacks still registered then return early
        /// because the flag is false.
        /// </summary>
        private static void ResetChainedBattle()
        {
            pendingCombatScenario = null;
            lastCombatScenario = null;

            chainedBattleActive = false;
        }

        private static void CancelChainedBattle()
        {
            ModLog.LogLabeled(StringTable.Text392(), StringTable.Mu());
        }

        /// <summary>
        /// Needs an expedition in driving mode, no chain running or scenario pending, a non-empty
        /// party, and a dungeon combat table available in the current biome.
        /// </summary>
        private static bool TryGetChainedBattleContext(out GameModeMgr gameModeMgr)
        {
            if (!TryGetGameModeForDebug(StringTable.MV(), StringTable.Ml(), out gameModeMgr))
            {
                return false;
            }

            if (Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.EXPEDITION)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Mv());

                ScreenReaderService.Say(Loc.Get(StringTable.MW()));

                return false;
            }

            if (GameModeMgr.CurrentMode != GameModeType.DRIVING)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Mw());

                ScreenReaderService.Say(Loc.Get(StringTable.MX()));

                return false;
            }

            RosterManager rosterManager = Singleton<GameTypeMgr>.Instance.RosterManager;

            if (chainedBattleActive || pendingCombatScenario != null || rosterManager == null || rosterManager.GetPartyActors().Count == 0 || !TryGetDungeonCombat(out string _, out string _))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.Mx());

                ScreenReaderService.Say(Loc.Get(StringTable.Ml()));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Searches the current biome's dungeon tile prefabs for a TriggerCombatBhv with a
        /// non-blank battle configuration table id. It returns that id together with the trigger's
        /// arena background override. The biome data must be present and loaded, and the first
        /// match wins.
        /// </summary>
        private static bool TryGetDungeonCombat(out string tableId, out string arenaOverride)
        {
            tableId = null;
            arenaOverride = null;

            if (!Singleton<ResourceDatabaseBiomeData>.HasInstance())
            {
                return false;
            }

            BiomeData biomeData = Singleton<ResourceDatabaseBiomeData>.Instance.GetBiomeData(GameTypeMgr.ActiveBiome);

            if (biomeData == null || !biomeData.IsLoaded())
            {
                return false;
            }

            IReadOnlyList<TileNodeBhv> dungeonTiles = biomeData.GetNodeTilePrefabs(NodeType.DUNGEON);

            for (int index = 0; index < dungeonTiles.Count; index++)
            {
                TileNodeBhv tile = dungeonTiles[index];

                if (tile == null)
                {
                    continue;
                }

                // Passing true makes GetComponentsInChildren include inactive children, so
                // triggers on disabled objects in the prefab are found as well.
                TriggerCombatBhv[] triggers = tile.GetComponentsInChildren<TriggerCombatBhv>(true);

                foreach (TriggerCombatBhv trigger in triggers)
                {
                    if (trigger == null || string.IsNullOrWhiteSpace(trigger.BattleConfigurationTableId))
                    {
                        continue;
                    }

                    tableId = trigger.BattleConfigurationTableId;
                    arenaOverride = trigger.CombatArenaBgOverride;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Asks before raising doom to its maximum. The validation from TryGetDoomValues runs here
        /// and again on confirm.
        /// </summary>
        private static void PromptMaxDoom()
        {
            if (!TryGetDoomValues(out RunValues runValues))
            {
                return;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.MY());

                ScreenReaderService.Say(Loc.Get(StringTable.My()));

                return;
            }

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.Okay,
                Loc.Get(StringTable.MZ()),
                Loc.Get(StringTable.Mz()),
                new Action(ApplyMaxDoom),
                Loc.Get(StringTable.mA()),
                new Action(CancelMaxDoom),
                Loc.Get(StringTable.ma()));
        }

        /// <summary>
        /// Validates again, logs the current and maximum doom, the doom reset count and the boss
        /// id, speaks the boss id, and then sets doom to its maximum. The value is set last, so the
        /// log records the state before the change.
        /// </summary>
        private static void ApplyMaxDoom()
        {
            if (!TryGetDoomValues(out RunValues runValues))
            {
                return;
            }

            float currentDoom = runValues.GetValue(RunValueType.DOOM);
            float maxDoom = runValues.GetMaxValue(RunValueType.DOOM);

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.mB(), currentDoom, maxDoom)
                + string.Format(StringTable.mb(), SingletonMonoBehaviour<RunBhv>.Instance.RunManager.DoomResetCount)
                + StringTable.mC()
                + SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.m_Id);

            ScreenReaderService.Say(Loc.Get(StringTable.mc(), SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.m_Id));

            runValues.SetValue(RunValueType.DOOM, maxDoom);
        }

        private static void CancelMaxDoom()
        {
            ModLog.LogLabeled(StringTable.Text392(), StringTable.mD());
        }

        /// <summary>
        /// Needs an expedition in driving mode with RunBhv, a run manager with a boss, a doom
        /// manager that has not yet triggered max doom, and run values. Doom must be active with a
        /// positive maximum, and current doom must be below it: 30 of 100 passes, while 100 of 100
        /// is refused. On that last refusal runValues is reset to null.
        /// </summary>
        private static bool TryGetDoomValues(out RunValues runValues)
        {
            runValues = null;

            if (!TryGetGameModeForDebug(StringTable.md(), StringTable.My(), out GameModeMgr gameModeMgr))
            {
                return false;
            }

            if (Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.EXPEDITION)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.mE());

                ScreenReaderService.Say(Loc.Get(StringTable.me()));

                return false;
            }

            if (GameModeMgr.CurrentMode != GameModeType.DRIVING)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.mF());

                ScreenReaderService.Say(Loc.Get(StringTable.mf()));

                return false;
            }

            if (!SingletonMonoBehaviour<RunBhv>.HasInstance(false) || SingletonMonoBehaviour<RunBhv>.Instance.RunManager == null || SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss == null || SingletonMonoBehaviour<RunBhv>.Instance.DoomManager == null || SingletonMonoBehaviour<RunBhv>.Instance.DoomManager.HasTriggeredMaxDoom || Singleton<GameTypeMgr>.Instance.RunValues == null)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.mG());

                ScreenReaderService.Say(Loc.Get(StringTable.My()));

                return false;
            }

            runValues = Singleton<GameTypeMgr>.Instance.RunValues;

            float currentDoom = runValues.GetValue(RunValueType.DOOM);
            float maxDoom = runValues.GetMaxValue(RunValueType.DOOM);

            if (!runValues.GetIsValueTypeActive(RunValueType.DOOM) || maxDoom <= 0f || currentDoom >= maxDoom)
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.mg(), currentDoom, maxDoom));

                ScreenReaderService.Say(Loc.Get(StringTable.My()));

                runValues = null;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Common guard used by most actions. It refuses when debug mode is off, when GameModeMgr
        /// or GameTypeMgr is missing or no game type has started, and while a mode change is in
        /// progress. context is prepended to the log line, and failureKey selects the spoken
        /// message for failures other than debug mode. gameModeMgr is non-null only on success or
        /// when only the state-change check failed.
        /// </summary>
        internal static bool TryGetGameModeForDebug(string context, string failureKey, out GameModeMgr gameModeMgr)
        {
            gameModeMgr = null;

            if (!ModConfig.DebugMode)
            {
                ModLog.LogLabeled(StringTable.Text392(), context + StringTable.mH());

                ScreenReaderService.Say(Loc.Get(StringTable.jK()));

                return false;
            }

            if (!Singleton<GameModeMgr>.HasInstance() || !Singleton<GameTypeMgr>.HasInstance() || !Singleton<GameTypeMgr>.Instance.IsGameTypeStarted)
            {
                ModLog.LogLabeled(StringTable.Text392(), context + StringTable.mh());

                ScreenReaderService.Say(Loc.Get(failureKey));

                return false;
            }

            gameModeMgr = Singleton<GameModeMgr>.Instance;

            if (gameModeMgr.IsChangingState())
            {
                ModLog.LogLabeled(StringTable.Text392(), context + StringTable.mI());

                ScreenReaderService.Say(Loc.Get(failureKey));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks before forcing a game over on the current run. Debug mode is checked here directly
        /// because TryGetRunScoreManager does not check it. A run that is already over is refused.
        /// </summary>
        private static void PromptGameOver()
        {
            if (!ModConfig.DebugMode)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.mi());

                ScreenReaderService.Say(Loc.Get(StringTable.jK()));

                return;
            }

            if (!TryGetRunScoreManager(out RunScoreManager scoreManager))
            {
                return;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.mJ());

                ScreenReaderService.Say(Loc.Get(StringTable.mj()));

                return;
            }

            if (scoreManager.IsGameOver())
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.mK());

                ScreenReaderService.Say(Loc.Get(StringTable.mk()));

                return;
            }

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.Okay,
                Loc.Get(StringTable.mL()),
                Loc.Get(StringTable.ml()),
                new Action(ApplyGameOver),
                Loc.Get(StringTable.mM()),
                new Action(CancelGameOver),
                Loc.Get(StringTable.mm()));
        }

        /// <summary>
        /// The reason is set to PARTY_DEAD before the game over is triggered, so it is already in
        /// place when TriggerGameOver runs. Only the presence of the score manager is checked again
        /// here.
        /// </summary>
        private static void ApplyGameOver()
        {
            if (!TryGetRunScoreManager(out RunScoreManager scoreManager))
            {
                return;
            }

            ModLog.LogLabeled(StringTable.Text392(), StringTable.mN());

            scoreManager.SetGameOver(GameOverReason.PARTY_DEAD);
            scoreManager.TriggerGameOver(false, false);
        }

        private static void CancelGameOver()
        {
            ModLog.LogLabeled(StringTable.Text392(), StringTable.mn());
        }

        /// <summary>
        /// Returns the RunBhv's score manager, speaking a failure when RunBhv or its
        /// RunScoreManager is missing. It does not use TryGetGameModeForDebug, so it checks neither
        /// the mode nor the game type.
        /// </summary>
        private static bool TryGetRunScoreManager(out RunScoreManager scoreManager)
        {
            scoreManager = null;

            if (!SingletonMonoBehaviour<RunBhv>.HasInstance(false))
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.mO());

                ScreenReaderService.Say(Loc.Get(StringTable.mj()));

                return false;
            }

            RunBhv run = SingletonMonoBehaviour<RunBhv>.Instance;

            if (run.RunScoreManager == null)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.mo());

                ScreenReaderService.Say(Loc.Get(StringTable.mj()));

                return false;
            }

            scoreManager = run.RunScoreManager;

            return true;
        }
    }
}
