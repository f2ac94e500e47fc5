/*
 * Turns keyboard and gamepad presses into accessibility actions for the game. Each feature has an
 * Initialize method that builds Unity Input System actions from bindings in Mod and ModConfig, and
 * a matching Shutdown method that disables and disposes them; a static flag per feature makes
 * repeated Initialize calls return early. Most actions come from CreateButtonAction, which routes
 * every performed callback through a filter that drops keyboard presses carrying a Shift, Ctrl or
 * Alt the action's binding does not name. Handlers mostly try a chain of screen-specific readers
 * in a fixed order and stop at the first one that returns true. A few hand-built actions also
 * listen to started and canceled, tracking held buttons in shared static flags, and three public
 * entry points take IMGUI Event objects for focus workarounds, the debug menu and a submit-key
 * diagnostic.
 */
using System;
using Accessibility;
using Accessibility.ScreenNavigation;
using AccessibilityAnnouncements;
using AltarAccessibility;
using Assets.Code.Inputs;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility.Services;
using Dd2Accessibility.UI;
using Dd2Accessibility.Localization;
using Diagnostics;
using KingdomAccessibility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Dd2Accessibility.Input
{
    /// <summary>
    /// All state is static, so every action and flag is shared by every caller and lives until a
    /// Shutdown method clears it; input callbacks and the public Initialize, Shutdown and Process
    /// methods all read and write the same fields.
    /// </summary>
    public static class InputHandler
    {
        /// <summary>
        /// Each action field is null until its feature's Initialize method creates it, and the
        /// matching Shutdown sets it back to null once the action is disabled and disposed, so a
        /// non-null field always holds an enabled action.
        /// </summary>
        private static InputAction combatCurrentActorStatusAction;
        private static InputAction combatNextActorAction;
        private static InputAction combatActorMarkerSummaryAction;
        private static InputAction combatSkillDetailPreviousAction;
        private static InputAction combatSkillDetailNextAction;
        private static InputAction pauseMenuKeyboardLeftAction;
        private static InputAction pauseMenuKeyboardUpAction;
        private static InputAction pauseMenuKeyboardRightAction;
        private static InputAction pauseMenuKeyboardDownAction;
        /// <summary>
        /// The Workaround actions bind the Mod fallback bindings to the same handler as their
        /// primary twin, so either key of a pair performs the same step and each twin has its own
        /// action to dispose.
        /// </summary>
        private static InputAction pauseMenuKeyboardLeftWorkaroundAction;
        private static InputAction pauseMenuKeyboardUpWorkaroundAction;
        private static InputAction pauseMenuKeyboardRightWorkaroundAction;
        private static InputAction pauseMenuKeyboardDownWorkaroundAction;
        private static InputAction confirmationDialogLeftAction;
        private static InputAction confirmationDialogUpAction;
        private static InputAction confirmationDialogLeftWorkaroundAction;
        private static InputAction confirmationDialogUpWorkaroundAction;
        private static InputAction confirmationDialogRightAction;
        private static InputAction confirmationDialogDownAction;
        private static InputAction confirmationDialogRightWorkaroundAction;
        private static InputAction confirmationDialogDownWorkaroundAction;
        private static InputAction characterSheetLeftAction;
        private static InputAction characterSheetUpAction;
        private static InputAction characterSheetLeftWorkaroundAction;
        private static InputAction characterSheetUpWorkaroundAction;
        private static InputAction characterSheetRightAction;
        private static InputAction characterSheetDownAction;
        private static InputAction characterSheetRightWorkaroundAction;
        private static InputAction characterSheetDownWorkaroundAction;
        private static InputAction characterSheetPreviousTabAction;
        private static InputAction characterSheetNextTabAction;
        private static InputAction characterSheetMoreInfoAction;
        private static InputAction kingdomMapKeyboardCursorUpAction;
        private static InputAction kingdomMapKeyboardCursorDownAction;
        private static InputAction kingdomMapKeyboardCursorLeftWorkaroundAction;
        private static InputAction kingdomMapKeyboardCursorRightWorkaroundAction;
        private static InputAction kingdomMapMoreInfoAction;
        private static InputAction innInventoryPreviousKeyboardFilterAction;
        private static InputAction innInventoryNextKeyboardFilterAction;
        private static InputAction stageCoachPreviousTabAction;
        private static InputAction stageCoachNextTabAction;
        private static InputAction hospitalPreviousTabAction;
        private static InputAction hospitalNextTabAction;
        private static InputAction heroSelectFirstFocusLeftAction;
        private static InputAction heroSelectFirstFocusUpAction;
        private static InputAction heroSelectFirstFocusRightAction;
        private static InputAction heroSelectFirstFocusDownAction;
        private static InputAction innFirstFocusLeftAction;
        private static InputAction innFirstFocusUpAction;
        private static InputAction innFirstFocusRightAction;
        private static InputAction innFirstFocusDownAction;
        private static InputAction innSubScreenPreviousAction;
        private static InputAction innSubScreenNextAction;
        /// <summary>
        /// Both inn gamepad actions are built from ModConfig.InnGamepadXBinding; the Y action adds
        /// an interaction, so one physical key feeds two actions whose phases arrive with different
        /// timing.
        /// </summary>
        private static InputAction innGamepadXAction;
        private static InputAction innGamepadYAction;
        private static InputAction profileCreationConfirmAction;
        private static InputAction profileCreationConfirmWorkaroundAction;
        private static InputAction speechHistoryPreviousAction;
        private static InputAction speechHistoryNextAction;
        private static InputAction currentContextHelpAction;
        private static InputAction debugModeAction;
        private static InputAction debugScenarioSelectorAction;
        private static InputAction debugScenarioConfirmAction;
        private static InputAction debugScenarioConfirmWorkaroundAction;
        private static InputAction debugScenarioBackAction;
        private static InputAction debugScenarioLeftAction;
        private static InputAction debugScenarioUpAction;
        private static InputAction debugScenarioRightAction;
        private static InputAction debugScenarioDownAction;
        private static InputAction minimapLeftAction;
        private static InputAction minimapRightAction;
        private static InputAction minimapUpAction;
        private static InputAction minimapDownAction;
        /// <summary>
        /// Each Active flag only guards its Initialize method against building a second set of
        /// actions; the matching Shutdown clears it so the feature can be started again later.
        /// </summary>
        private static bool combatCurrentActorStatusActive;
        private static bool combatNextActorActive;
        private static bool combatActorMarkerSummaryActive;
        private static bool combatSkillDetailBrowseActive;
        private static bool pauseMenuKeyboardNavigationActive;
        private static bool confirmationDialogKeyboardNavigationActive;
        private static bool characterSheetKeyboardControllerParityActive;
        private static bool characterSheetKeyboardTabActive;
        private static bool characterSheetMoreInfoKeyboardActive;
        private static bool kingdomMapKeyboardParityActive;
        private static bool innInventoryFilterCycleActive;
        private static bool stageCoachKeyboardTabActive;
        private static bool hospitalKeyboardTabActive;
        private static bool heroSelectKeyboardFirstFocusActive;
        private static bool innKeyboardFirstFocusActive;
        private static bool innSubScreenKeyboardCycleActive;
        /// <summary>
        /// This single flag covers both the X and the Y inn actions, which are always created and
        /// shut down together.
        /// </summary>
        private static bool innGamepadXActive;
        /// <summary>
        /// Set on the X action's started phase to record which consumer took the press, so
        /// performed can skip the press and canceled can release that same consumer.
        /// </summary>
        private static bool innGamepadXDialogHeld;
        private static bool innGamepadXEmbarkHeld;
        private static bool innGamepadXBattleInfoHeld;
        /// <summary>
        /// Record which consumer took the Y action's started phase; hospital is tried before store,
        /// and both flags are cleared once performed or canceled has delivered its follow-up.
        /// </summary>
        private static bool innGamepadYStoreHeld;
        private static bool innGamepadYHospitalHeld;
        private static bool profileCreationKeyboardConfirmActive;
        private static bool speechHistoryActive;
        private static bool currentContextHelpActive;
        private static bool debugScenarioActive;
        private static bool minimapKeyboardBrowseActive;

        /// <summary>
        /// Built directly instead of through CreateButtonAction, so no modifier filter wraps it:
        /// its handler checks for a held Alt itself and only afterwards applies the filter. Only
        /// performed is subscribed, which is why Shutdown can remove this handler by reference.
        /// </summary>
        public static void InitializeCombatCurrentActorStatusHotkey()
        {
            // A second call while the feature is active returns here, so the action is never
            // created or subscribed twice.
            if (combatCurrentActorStatusActive)
            {
                return;
            }

            combatCurrentActorStatusAction = new InputAction(Mod.CombatCurrentActorStatusActionName, InputActionType.Button, ModConfig.CombatCurrentActorStatusBinding);
            combatCurrentActorStatusAction.performed += OnCombatCurrentActorStatusPerformed;
            combatCurrentActorStatusAction.Enable();

            combatCurrentActorStatusActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CombatCurrentActorStatusReadyMessage);
        }

        /// <summary>
        /// Goes through CreateButtonAction, so the handler only runs for performed presses that
        /// passed the modifier filter; the same holds for every action created by that helper
        /// below.
        /// </summary>
        public static void InitializeCombatNextActorHotkey()
        {
            if (combatNextActorActive)
            {
                return;
            }

            combatNextActorAction = CreateButtonAction(
                Mod.CombatNextActorActionName,
                ModConfig.CombatNextActorBinding,
                OnCombatNextActorPerformed);

            combatNextActorActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CombatNextActorReadyMessage);
        }

        public static void InitializeCombatActorMarkerSummaryHotkey()
        {
            if (combatActorMarkerSummaryActive)
            {
                return;
            }

            combatActorMarkerSummaryAction = CreateButtonAction(
                Mod.CombatActorMarkerSummaryActionName,
                ModConfig.CombatActorMarkerSummaryBinding,
                OnCombatActorMarkerSummaryPerformed);

            combatActorMarkerSummaryActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CombatActorMarkerSummaryReadyMessage);
        }

        /// <summary>
        /// Previous and next skill detail each get their own action and handler, both with bindings
        /// from ModConfig.
        /// </summary>
        public static void InitializeCombatSkillDetailBrowseHotkeys()
        {
            if (combatSkillDetailBrowseActive)
            {
                return;
            }

            combatSkillDetailPreviousAction = CreateButtonAction(
                Mod.CombatSkillDetailPreviousActionName,
                ModConfig.CombatSkillDetailPreviousBinding,
                OnCombatSkillDetailPreviousPerformed);

            combatSkillDetailNextAction = CreateButtonAction(
                Mod.CombatSkillDetailNextActionName,
                ModConfig.CombatSkillDetailNextBinding,
                OnCombatSkillDetailNextPerformed);

            combatSkillDetailBrowseActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CombatSkillDetailBrowseReadyMessage);
        }

        /// <summary>
        /// Previous and next history actions are created as a pair and shut down as a pair.
        /// </summary>
        public static void InitializeSpeechHistoryHotkeys()
        {
            if (speechHistoryActive)
            {
                return;
            }

            speechHistoryPreviousAction = CreateButtonAction(
                Mod.SpeechHistoryPreviousActionName,
                ModConfig.SpeechHistoryPreviousBinding,
                OnSpeechHistoryPreviousPerformed);

            speechHistoryNextAction = CreateButtonAction(
                Mod.SpeechHistoryNextActionName,
                ModConfig.SpeechHistoryNextBinding,
                OnSpeechHistoryNextPerformed);

            speechHistoryActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.SpeechHistoryReadyMessage);
        }

        public static void InitializeCurrentContextHelpHotkey()
        {
            if (currentContextHelpActive)
            {
                return;
            }

            currentContextHelpAction = CreateButtonAction(
                Mod.CurrentContextHelpActionName,
                ModConfig.CurrentContextHelpBinding,
                OnCurrentContextHelpPerformed);

            currentContextHelpActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CurrentContextHelpReadyMessage);
        }

        /// <summary>
        /// The debug mode toggle takes its binding from Mod rather than ModConfig, while the
        /// scenario selector's binding comes from ModConfig; the remaining actions reuse the shared
        /// keyboard submit, back and arrow bindings.
        /// </summary>
        public static void InitializeDebugScenarioHotkeys()
        {
            if (debugScenarioActive)
            {
                return;
            }

            debugModeAction = CreateButtonAction(
                Mod.DebugModeActionName,
                Mod.DebugModeBinding,
                OnDebugModePerformed);

            debugScenarioSelectorAction = CreateButtonAction(
                Mod.DebugScenarioSelectorActionName,
                ModConfig.DebugScenarioSelectorBinding,
                OnDebugScenarioSelectorPerformed);

            // Confirm has two actions, on the submit key and on its fallback, both feeding the
            // same handler.
            debugScenarioConfirmAction = CreateButtonAction(
                Mod.DebugScenarioConfirmActionName,
                Mod.KeyboardSubmitBinding,
                OnDebugScenarioConfirmPerformed);

            debugScenarioConfirmWorkaroundAction = CreateButtonAction(
                Mod.DebugScenarioConfirmWorkaroundActionName,
                Mod.KeyboardSubmitFallbackBinding,
                OnDebugScenarioConfirmPerformed);

            debugScenarioBackAction = CreateButtonAction(
                Mod.DebugScenarioBackActionName,
                Mod.KeyboardBackBinding,
                OnDebugScenarioBackPerformed);

            // Left and up both send Previous and right and down both send Next, so each axis
            // collapses to one previous/next step for the debug menu.
            debugScenarioLeftAction = CreateButtonAction(
                Mod.DebugScenarioLeftActionName,
                Mod.KeyboardLeftBinding,
                OnDebugScenarioPreviousPerformed);

            debugScenarioUpAction = CreateButtonAction(
                Mod.DebugScenarioUpActionName,
                Mod.KeyboardUpBinding,
                OnDebugScenarioPreviousPerformed);

            debugScenarioRightAction = CreateButtonAction(
                Mod.DebugScenarioRightActionName,
                Mod.KeyboardRightBinding,
                OnDebugScenarioNextPerformed);

            debugScenarioDownAction = CreateButtonAction(
                Mod.DebugScenarioDownActionName,
                Mod.KeyboardDownBinding,
                OnDebugScenarioNextPerformed);

            debugScenarioActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.DebugScenarioReadyMessage);
        }

        public static void InitializeMinimapKeyboardBrowseHotkeys()
        {
            if (minimapKeyboardBrowseActive)
            {
                return;
            }

            // Each minimap direction takes the fallback binding as an extra binding on the same
            // action instead of a separate workaround action, so one action fires for either key
            // and Shutdown has one action per direction to dispose.
            minimapLeftAction = CreateButtonAction(
                Mod.MinimapLeftActionName,
                Mod.KeyboardLeftBinding,
                OnMinimapLeftPerformed,
                Mod.KeyboardLeftFallbackBinding);

            minimapRightAction = CreateButtonAction(
                Mod.MinimapRightActionName,
                Mod.KeyboardRightBinding,
                OnMinimapRightPerformed,
                Mod.KeyboardRightFallbackBinding);

            minimapUpAction = CreateButtonAction(
                Mod.MinimapUpActionName,
                Mod.KeyboardUpBinding,
                OnMinimapUpPerformed,
                Mod.KeyboardUpFallbackBinding);

            minimapDownAction = CreateButtonAction(
                Mod.MinimapDownActionName,
                Mod.KeyboardDownBinding,
                OnMinimapDownPerformed,
                Mod.KeyboardDownFallbackBinding);

            minimapKeyboardBrowseActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.MinimapKeyboardBrowseReadyMessage);
        }

        public static void InitializePauseMenuKeyboardNavigationHotkeys()
        {
            if (pauseMenuKeyboardNavigationActive)
            {
                return;
            }

            // Eight actions: four directions on the primary keyboard bindings, then the same four
            // on the fallback bindings, each direction sharing one handler.
            pauseMenuKeyboardLeftAction = CreateButtonAction(
                Mod.PauseMenuKeyboardLeftActionName,
                Mod.KeyboardLeftBinding,
                OnPauseMenuKeyboardLeftPerformed);

            pauseMenuKeyboardUpAction = CreateButtonAction(
                Mod.PauseMenuKeyboardUpActionName,
                Mod.KeyboardUpBinding,
                OnPauseMenuKeyboardUpPerformed);

            pauseMenuKeyboardRightAction = CreateButtonAction(
                Mod.PauseMenuKeyboardRightActionName,
                Mod.KeyboardRightBinding,
                OnPauseMenuKeyboardRightPerformed);

            pauseMenuKeyboardDownAction = CreateButtonAction(
                Mod.PauseMenuKeyboardDownActionName,
                Mod.KeyboardDownBinding,
                OnPauseMenuKeyboardDownPerformed);

            pauseMenuKeyboardLeftWorkaroundAction = CreateButtonAction(
                Mod.PauseMenuKeyboardLeftWorkaroundActionName,
                Mod.KeyboardLeftFallbackBinding,
                OnPauseMenuKeyboardLeftPerformed);

            pauseMenuKeyboardUpWorkaroundAction = CreateButtonAction(
                Mod.PauseMenuKeyboardUpWorkaroundActionName,
                Mod.KeyboardUpFallbackBinding,
                OnPauseMenuKeyboardUpPerformed);

            pauseMenuKeyboardRightWorkaroundAction = CreateButtonAction(
                Mod.PauseMenuKeyboardRightWorkaroundActionName,
                Mod.KeyboardRightFallbackBinding,
                OnPauseMenuKeyboardRightPerformed);

            pauseMenuKeyboardDownWorkaroundAction = CreateButtonAction(
                Mod.PauseMenuKeyboardDownWorkaroundActionName,
                Mod.KeyboardDownFallbackBinding,
                OnPauseMenuKeyboardDownPerformed);

            pauseMenuKeyboardNavigationActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.PauseMenuKeyboardNavigationReadyMessage);
        }

        public static void InitializeConfirmationDialogKeyboardNavigationHotkeys()
        {
            if (confirmationDialogKeyboardNavigationActive)
            {
                return;
            }

            // All eight actions share one handler, which passes context.action.name on to
            // ConfirmationDialogTracker as the only hint of direction, so these action names carry
            // meaning beyond logging.
            confirmationDialogLeftAction = CreateButtonAction(
                Mod.ConfirmationDialogLeftActionName,
                Mod.KeyboardLeftBinding,
                OnConfirmationDialogDirectionPerformed);

            confirmationDialogUpAction = CreateButtonAction(
                Mod.ConfirmationDialogUpActionName,
                Mod.KeyboardUpBinding,
                OnConfirmationDialogDirectionPerformed);

            confirmationDialogLeftWorkaroundAction = CreateButtonAction(
                Mod.ConfirmationDialogLeftWorkaroundActionName,
                Mod.KeyboardLeftFallbackBinding,
                OnConfirmationDialogDirectionPerformed);

            confirmationDialogUpWorkaroundAction = CreateButtonAction(
                Mod.ConfirmationDialogUpWorkaroundActionName,
                Mod.KeyboardUpFallbackBinding,
                OnConfirmationDialogDirectionPerformed);

            confirmationDialogRightAction = CreateButtonAction(
                Mod.ConfirmationDialogRightActionName,
                Mod.KeyboardRightBinding,
                OnConfirmationDialogDirectionPerformed);

            confirmationDialogDownAction = CreateButtonAction(
                Mod.ConfirmationDialogDownActionName,
                Mod.KeyboardDownBinding,
                OnConfirmationDialogDirectionPerformed);

            confirmationDialogRightWorkaroundAction = CreateButtonAction(
                Mod.ConfirmationDialogRightWorkaroundActionName,
                Mod.KeyboardRightFallbackBinding,
                OnConfirmationDialogDirectionPerformed);

            confirmationDialogDownWorkaroundAction = CreateButtonAction(
                Mod.ConfirmationDialogDownWorkaroundActionName,
                Mod.KeyboardDownFallbackBinding,
                OnConfirmationDialogDirectionPerformed);

            confirmationDialogKeyboardNavigationActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.ConfirmationDialogKeyboardNavigationReadyMessage);
        }

        public static void InitializeCharacterSheetKeyboardControllerParityHotkeys()
        {
            if (characterSheetKeyboardControllerParityActive)
            {
                return;
            }

            // Left and up, then right and down, each on the primary and the fallback binding; each
            // direction has its own handler shared by both of its actions.
            characterSheetLeftAction = CreateButtonAction(
                Mod.CharacterSheetLeftActionName,
                Mod.KeyboardLeftBinding,
                OnCharacterSheetLeftPerformed);

            characterSheetUpAction = CreateButtonAction(
                Mod.CharacterSheetUpActionName,
                Mod.KeyboardUpBinding,
                OnCharacterSheetUpPerformed);

            characterSheetLeftWorkaroundAction = CreateButtonAction(
                Mod.CharacterSheetLeftWorkaroundActionName,
                Mod.KeyboardLeftFallbackBinding,
                OnCharacterSheetLeftPerformed);

            characterSheetUpWorkaroundAction = CreateButtonAction(
                Mod.CharacterSheetUpWorkaroundActionName,
                Mod.KeyboardUpFallbackBinding,
                OnCharacterSheetUpPerformed);

            characterSheetRightAction = CreateButtonAction(
                Mod.CharacterSheetRightActionName,
                Mod.KeyboardRightBinding,
                OnCharacterSheetRightPerformed);

            characterSheetDownAction = CreateButtonAction(
                Mod.CharacterSheetDownActionName,
                Mod.KeyboardDownBinding,
                OnCharacterSheetDownPerformed);

            characterSheetRightWorkaroundAction = CreateButtonAction(
                Mod.CharacterSheetRightWorkaroundActionName,
                Mod.KeyboardRightFallbackBinding,
                OnCharacterSheetRightPerformed);

            characterSheetDownWorkaroundAction = CreateButtonAction(
                Mod.CharacterSheetDownWorkaroundActionName,
                Mod.KeyboardDownFallbackBinding,
                OnCharacterSheetDownPerformed);

            characterSheetKeyboardControllerParityActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CharacterSheetKeyboardParityReadyMessage);
        }

        public static void InitializeCharacterSheetKeyboardTabHotkeys()
        {
            if (characterSheetKeyboardTabActive)
            {
                return;
            }

            // Tab cycling bindings come from ModConfig, unlike the direction keys above, which use
            // the fixed Mod keyboard bindings.
            characterSheetPreviousTabAction = CreateButtonAction(
                Mod.CharacterSheetPreviousTabActionName,
                ModConfig.CharacterSheetPreviousTabBinding,
                OnCharacterSheetPreviousTabPerformed);

            characterSheetNextTabAction = CreateButtonAction(
                Mod.CharacterSheetNextTabActionName,
                ModConfig.CharacterSheetNextTabBinding,
                OnCharacterSheetNextTabPerformed);

            characterSheetKeyboardTabActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CharacterSheetTabCyclingReadyMessage);
        }

        public static void InitializeCharacterSheetMoreInfoKeyboardHotkey()
        {
            if (characterSheetMoreInfoKeyboardActive)
            {
                return;
            }

            // Shares ModConfig.CharacterSheetMoreInfoBinding with the kingdom map more-info
            // action, so when both features are active one press reaches both.
            characterSheetMoreInfoAction = CreateButtonAction(
                Mod.CharacterSheetMoreInfoActionName,
                ModConfig.CharacterSheetMoreInfoBinding,
                OnCharacterSheetMoreInfoPerformed);

            characterSheetMoreInfoKeyboardActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CharacterSheetMoreInfoReadyMessage);
        }

        public static void InitializeKingdomMapKeyboardParityHotkeys()
        {
            if (kingdomMapKeyboardParityActive)
            {
                return;
            }

            // Up and down go through CreateButtonAction and so only see the performed phase, with
            // value 1 after ToDelegateValues.
            kingdomMapKeyboardCursorUpAction = CreateButtonAction(
                Mod.KingdomMapKeyboardCursorUpActionName,
                Mod.KeyboardUpBinding,
                OnKingdomMapKeyboardCursorUpPerformed);

            kingdomMapKeyboardCursorDownAction = CreateButtonAction(
                Mod.KingdomMapKeyboardCursorDownActionName,
                Mod.KeyboardDownBinding,
                OnKingdomMapKeyboardCursorDownPerformed);

            // Left and right are built by hand on the primary bindings, with started, performed
            // and canceled all wired to one handler, so AltViewAnnouncer receives both the press
            // and the release; that handler applies the modifier filter itself.
            kingdomMapKeyboardCursorLeftWorkaroundAction = new InputAction(Mod.KingdomMapKeyboardCursorLeftWorkaroundActionName, InputActionType.Button, Mod.KeyboardLeftBinding);
            kingdomMapKeyboardCursorLeftWorkaroundAction.started += OnKingdomMapKeyboardCursorLeftWorkaroundPerformed;
            kingdomMapKeyboardCursorLeftWorkaroundAction.performed += OnKingdomMapKeyboardCursorLeftWorkaroundPerformed;
            kingdomMapKeyboardCursorLeftWorkaroundAction.canceled += OnKingdomMapKeyboardCursorLeftWorkaroundPerformed;
            kingdomMapKeyboardCursorLeftWorkaroundAction.Enable();

            kingdomMapKeyboardCursorRightWorkaroundAction = new InputAction(Mod.KingdomMapKeyboardCursorRightWorkaroundActionName, InputActionType.Button, Mod.KeyboardRightBinding);
            kingdomMapKeyboardCursorRightWorkaroundAction.started += OnKingdomMapKeyboardCursorRightWorkaroundPerformed;
            kingdomMapKeyboardCursorRightWorkaroundAction.performed += OnKingdomMapKeyboardCursorRightWorkaroundPerformed;
            kingdomMapKeyboardCursorRightWorkaroundAction.canceled += OnKingdomMapKeyboardCursorRightWorkaroundPerformed;
            kingdomMapKeyboardCursorRightWorkaroundAction.Enable();

            // Subscribes only started and canceled: the press begins a confirmation and the
            // release cancels it, and Shutdown removes exactly these two subscriptions.
            kingdomMapMoreInfoAction = new InputAction(Mod.KingdomMapMoreInfoActionName, InputActionType.Button, ModConfig.CharacterSheetMoreInfoBinding);
            kingdomMapMoreInfoAction.started += OnKingdomMapMoreInfoAction;
            kingdomMapMoreInfoAction.canceled += OnKingdomMapMoreInfoAction;
            kingdomMapMoreInfoAction.Enable();

            kingdomMapKeyboardParityActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.KingdomMapKeyboardParityReadyMessage);
        }

        public static void InitializeInnInventoryFilterCycleHotkeys()
        {
            if (innInventoryFilterCycleActive)
            {
                return;
            }

            // The inn inventory filter bindings from ModConfig are reused by the stage coach and
            // hospital tab actions below.
            innInventoryPreviousKeyboardFilterAction = CreateButtonAction(
                Mod.InnInventoryPreviousFilterActionName,
                ModConfig.InnInventoryPreviousFilterBinding,
                OnInnInventoryPreviousFilterPerformed);

            innInventoryNextKeyboardFilterAction = CreateButtonAction(
                Mod.InnInventoryNextFilterActionName,
                ModConfig.InnInventoryNextFilterBinding,
                OnInnInventoryNextFilterPerformed);

            innInventoryFilterCycleActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.InnInventoryFilterCyclingReadyMessage);
        }

        public static void InitializeStageCoachKeyboardTabHotkeys()
        {
            if (stageCoachKeyboardTabActive)
            {
                return;
            }

            // Reuses the inn inventory filter bindings, so when both features are active one key
            // press performs both actions and each handler receives it.
            stageCoachPreviousTabAction = CreateButtonAction(
                Mod.StageCoachPreviousTabActionName,
                ModConfig.InnInventoryPreviousFilterBinding,
                OnStageCoachPreviousTabPerformed);

            stageCoachNextTabAction = CreateButtonAction(
                Mod.StageCoachNextTabActionName,
                ModConfig.InnInventoryNextFilterBinding,
                OnStageCoachNextTabPerformed);

            stageCoachKeyboardTabActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.StageCoachKeyboardTabReadyMessage);
        }

        public static void InitializeHospitalKeyboardTabHotkeys()
        {
            if (hospitalKeyboardTabActive)
            {
                return;
            }

            // Same shared bindings again; a press on one of these keys performs the filter, stage
            // coach and hospital actions whenever all three features are active.
            hospitalPreviousTabAction = CreateButtonAction(
                Mod.HospitalPreviousTabActionName,
                ModConfig.InnInventoryPreviousFilterBinding,
                OnHospitalPreviousTabPerformed);

            hospitalNextTabAction = CreateButtonAction(
                Mod.HospitalNextTabActionName,
                ModConfig.InnInventoryNextFilterBinding,
                OnHospitalNextTabPerformed);

            hospitalKeyboardTabActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.HospitalKeyboardTabReadyMessage);
        }

        public static void InitializeHeroSelectKeyboardFirstFocusHotkeys()
        {
            if (heroSelectKeyboardFirstFocusActive)
            {
                return;
            }

            // Only the fallback direction bindings are used, and all four directions call one
            // handler that ignores which direction fired.
            heroSelectFirstFocusLeftAction = CreateButtonAction(
                Mod.HeroSelectFirstFocusLeftActionName,
                Mod.KeyboardLeftFallbackBinding,
                OnHeroSelectFirstFocusPerformed);

            heroSelectFirstFocusUpAction = CreateButtonAction(
                Mod.HeroSelectFirstFocusUpActionName,
                Mod.KeyboardUpFallbackBinding,
                OnHeroSelectFirstFocusPerformed);

            heroSelectFirstFocusRightAction = CreateButtonAction(
                Mod.HeroSelectFirstFocusRightActionName,
                Mod.KeyboardRightFallbackBinding,
                OnHeroSelectFirstFocusPerformed);

            heroSelectFirstFocusDownAction = CreateButtonAction(
                Mod.HeroSelectFirstFocusDownActionName,
                Mod.KeyboardDownFallbackBinding,
                OnHeroSelectFirstFocusPerformed);

            heroSelectKeyboardFirstFocusActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.HeroSelectKeyboardFirstFocusReadyMessage);
        }

        public static void InitializeInnKeyboardFirstFocusHotkeys()
        {
            if (innKeyboardFirstFocusActive)
            {
                return;
            }

            // As with hero select, the four fallback directions share one handler that ignores
            // direction.
            innFirstFocusLeftAction = CreateButtonAction(
                Mod.InnFirstFocusLeftActionName,
                Mod.KeyboardLeftFallbackBinding,
                OnInnFirstFocusPerformed);

            innFirstFocusUpAction = CreateButtonAction(
                Mod.InnFirstFocusUpActionName,
                Mod.KeyboardUpFallbackBinding,
                OnInnFirstFocusPerformed);

            innFirstFocusRightAction = CreateButtonAction(
                Mod.InnFirstFocusRightActionName,
                Mod.KeyboardRightFallbackBinding,
                OnInnFirstFocusPerformed);

            innFirstFocusDownAction = CreateButtonAction(
                Mod.InnFirstFocusDownActionName,
                Mod.KeyboardDownFallbackBinding,
                OnInnFirstFocusPerformed);

            innKeyboardFirstFocusActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.InnKeyboardFirstFocusReadyMessage);
        }

        public static void InitializeInnSubScreenKeyboardCycleHotkeys()
        {
            if (innSubScreenKeyboardCycleActive)
            {
                return;
            }

            innSubScreenPreviousAction = CreateButtonAction(
                Mod.InnSubScreenPreviousActionName,
                ModConfig.InnSubScreenPreviousBinding,
                OnInnSubScreenPreviousPerformed);

            innSubScreenNextAction = CreateButtonAction(
                Mod.InnSubScreenNextActionName,
                ModConfig.InnSubScreenNextBinding,
                OnInnSubScreenNextPerformed);

            innSubScreenKeyboardCycleActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.InnSubScreenCyclingReadyMessage);
        }

        public static void InitializeInnGamepadXKeyboardHotkey()
        {
            if (innGamepadXActive)
            {
                return;
            }

            // Each of the three phases has its own handler: started claims the press for a held
            // consumer, performed runs the tap chain, and canceled releases whatever started
            // claimed.
            innGamepadXAction = new InputAction(Mod.InnGamepadXActionName, InputActionType.Button, ModConfig.InnGamepadXBinding);
            innGamepadXAction.started += OnInnGamepadXStarted;
            innGamepadXAction.performed += OnInnGamepadXPerformed;
            innGamepadXAction.canceled += OnInnGamepadXCanceled;
            innGamepadXAction.Enable();

            // Uses the X binding plus Mod.InnGamepadYHoldInteraction, so the same press also
            // drives this action; its performed and canceled handlers are two alternative outcomes
            // of one start, and whichever comes first consumes the held flags.
            innGamepadYAction = new InputAction(Mod.InnGamepadYActionName, InputActionType.Button, ModConfig.InnGamepadXBinding, Mod.InnGamepadYHoldInteraction);
            innGamepadYAction.started += OnInnGamepadYStarted;
            innGamepadYAction.performed += OnInnGamepadYPerformed;
            innGamepadYAction.canceled += OnInnGamepadYCanceled;
            innGamepadYAction.Enable();

            innGamepadXActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.InnGamepadXReadyMessage);
        }

        public static void InitializeProfileCreationKeyboardConfirmHotkeys()
        {
            if (profileCreationKeyboardConfirmActive)
            {
                return;
            }

            // The submit key and its fallback both activate the profile creation confirm button
            // through one handler.
            profileCreationConfirmAction = CreateButtonAction(
                Mod.ProfileCreationConfirmActionName,
                Mod.KeyboardSubmitBinding,
                OnProfileCreationConfirmPerformed);

            profileCreationConfirmWorkaroundAction = CreateButtonAction(
                Mod.ProfileCreationConfirmWorkaroundActionName,
                Mod.KeyboardSubmitFallbackBinding,
                OnProfileCreationConfirmPerformed);

            profileCreationKeyboardConfirmActive = true;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.ProfileCreationConfirmReadyMessage);
        }

        /// <summary>
        /// Shutdown methods may run when the feature was never started: DetachButtonAction returns
        /// early on a null field, and the flag is still cleared and the stopped message still
        /// logged.
        /// </summary>
        public static void ShutdownCombatCurrentActorStatusHotkey()
        {
            // This action's handler was attached directly in Initialize, so removing it by
            // reference matches that subscription.
            DetachButtonAction(ref combatCurrentActorStatusAction, OnCombatCurrentActorStatusPerformed);
            combatCurrentActorStatusActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CombatCurrentActorStatusStoppedMessage);
        }

        public static void ShutdownCombatNextActorHotkey()
        {
            DetachButtonAction(ref combatNextActorAction, OnCombatNextActorPerformed);
            combatNextActorActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CombatNextActorStoppedMessage);
        }

        public static void ShutdownCombatActorMarkerSummaryHotkey()
        {
            DetachButtonAction(ref combatActorMarkerSummaryAction, OnCombatActorMarkerSummaryPerformed);
            combatActorMarkerSummaryActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CombatActorMarkerSummaryStoppedMessage);
        }

        /// <summary>
        /// Each Shutdown passes the same handler used in its Initialize, action by action, keeping
        /// the pairs in step if one side changes.
        /// </summary>
        public static void ShutdownCombatSkillDetailBrowseHotkeys()
        {
            DetachButtonAction(ref combatSkillDetailPreviousAction, OnCombatSkillDetailPreviousPerformed);
            DetachButtonAction(ref combatSkillDetailNextAction, OnCombatSkillDetailNextPerformed);
            combatSkillDetailBrowseActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CombatSkillDetailBrowseStoppedMessage);
        }

        public static void ShutdownSpeechHistoryHotkeys()
        {
            DetachButtonAction(ref speechHistoryPreviousAction, OnSpeechHistoryPreviousPerformed);
            DetachButtonAction(ref speechHistoryNextAction, OnSpeechHistoryNextPerformed);
            speechHistoryActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.SpeechHistoryStoppedMessage);
        }

        public static void ShutdownCurrentContextHelpHotkey()
        {
            DetachButtonAction(ref currentContextHelpAction, OnCurrentContextHelpPerformed);
            currentContextHelpActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CurrentContextHelpStoppedMessage);
        }

        /// <summary>
        /// Disposes every debug action, including the mode toggle, so after this call the debug
        /// mode key no longer reaches OnDebugModePerformed.
        /// </summary>
        public static void ShutdownDebugScenarioHotkeys()
        {
            DetachButtonAction(ref debugModeAction, OnDebugModePerformed);
            DetachButtonAction(ref debugScenarioSelectorAction, OnDebugScenarioSelectorPerformed);
            DetachButtonAction(ref debugScenarioConfirmAction, OnDebugScenarioConfirmPerformed);
            DetachButtonAction(ref debugScenarioConfirmWorkaroundAction, OnDebugScenarioConfirmPerformed);
            DetachButtonAction(ref debugScenarioBackAction, OnDebugScenarioBackPerformed);
            DetachButtonAction(ref debugScenarioLeftAction, OnDebugScenarioPreviousPerformed);
            DetachButtonAction(ref debugScenarioUpAction, OnDebugScenarioPreviousPerformed);
            DetachButtonAction(ref debugScenarioRightAction, OnDebugScenarioNextPerformed);
            DetachButtonAction(ref debugScenarioDownAction, OnDebugScenarioNextPerformed);
            debugScenarioActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.DebugScenarioStoppedMessage);
        }

        public static void ShutdownMinimapKeyboardBrowseHotkeys()
        {
            DetachButtonAction(ref minimapLeftAction, OnMinimapLeftPerformed);
            DetachButtonAction(ref minimapRightAction, OnMinimapRightPerformed);
            DetachButtonAction(ref minimapUpAction, OnMinimapUpPerformed);
            DetachButtonAction(ref minimapDownAction, OnMinimapDownPerformed);
            minimapKeyboardBrowseActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.MinimapKeyboardBrowseStoppedMessage);
        }

        public static void ShutdownPauseMenuKeyboardNavigationHotkeys()
        {
            DetachButtonAction(ref pauseMenuKeyboardLeftAction, OnPauseMenuKeyboardLeftPerformed);
            DetachButtonAction(ref pauseMenuKeyboardUpAction, OnPauseMenuKeyboardUpPerformed);
            DetachButtonAction(ref pauseMenuKeyboardRightAction, OnPauseMenuKeyboardRightPerformed);
            DetachButtonAction(ref pauseMenuKeyboardDownAction, OnPauseMenuKeyboardDownPerformed);
            DetachButtonAction(ref pauseMenuKeyboardLeftWorkaroundAction, OnPauseMenuKeyboardLeftPerformed);
            DetachButtonAction(ref pauseMenuKeyboardUpWorkaroundAction, OnPauseMenuKeyboardUpPerformed);
            DetachButtonAction(ref pauseMenuKeyboardRightWorkaroundAction, OnPauseMenuKeyboardRightPerformed);
            DetachButtonAction(ref pauseMenuKeyboardDownWorkaroundAction, OnPauseMenuKeyboardDownPerformed);
            pauseMenuKeyboardNavigationActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.PauseMenuKeyboardNavigationStoppedMessage);
        }

        public static void ShutdownConfirmationDialogKeyboardNavigationHotkeys()
        {
            DetachButtonAction(ref confirmationDialogLeftAction, OnConfirmationDialogDirectionPerformed);
            DetachButtonAction(ref confirmationDialogUpAction, OnConfirmationDialogDirectionPerformed);
            DetachButtonAction(ref confirmationDialogLeftWorkaroundAction, OnConfirmationDialogDirectionPerformed);
            DetachButtonAction(ref confirmationDialogUpWorkaroundAction, OnConfirmationDialogDirectionPerformed);
            DetachButtonAction(ref confirmationDialogRightAction, OnConfirmationDialogDirectionPerformed);
            DetachButtonAction(ref confirmationDialogDownAction, OnConfirmationDialogDirectionPerformed);
            DetachButtonAction(ref confirmationDialogRightWorkaroundAction, OnConfirmationDialogDirectionPerformed);
            DetachButtonAction(ref confirmationDialogDownWorkaroundAction, OnConfirmationDialogDirectionPerformed);
            confirmationDialogKeyboardNavigationActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.ConfirmationDialogKeyboardNavigationStoppedMessage);
        }

        public static void ShutdownCharacterSheetKeyboardControllerParityHotkeys()
        {
            DetachButtonAction(ref characterSheetLeftAction, OnCharacterSheetLeftPerformed);
            DetachButtonAction(ref characterSheetUpAction, OnCharacterSheetUpPerformed);
            DetachButtonAction(ref characterSheetLeftWorkaroundAction, OnCharacterSheetLeftPerformed);
            DetachButtonAction(ref characterSheetUpWorkaroundAction, OnCharacterSheetUpPerformed);
            DetachButtonAction(ref characterSheetRightAction, OnCharacterSheetRightPerformed);
            DetachButtonAction(ref characterSheetDownAction, OnCharacterSheetDownPerformed);
            DetachButtonAction(ref characterSheetRightWorkaroundAction, OnCharacterSheetRightPerformed);
            DetachButtonAction(ref characterSheetDownWorkaroundAction, OnCharacterSheetDownPerformed);
            characterSheetKeyboardControllerParityActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CharacterSheetKeyboardParityStoppedMessage);
        }

        public static void ShutdownCharacterSheetKeyboardTabHotkeys()
        {
            DetachButtonAction(ref characterSheetPreviousTabAction, OnCharacterSheetPreviousTabPerformed);
            DetachButtonAction(ref characterSheetNextTabAction, OnCharacterSheetNextTabPerformed);
            characterSheetKeyboardTabActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CharacterSheetTabCyclingStoppedMessage);
        }

        public static void ShutdownCharacterSheetMoreInfoKeyboardHotkey()
        {
            DetachButtonAction(ref characterSheetMoreInfoAction, OnCharacterSheetMoreInfoPerformed);
            characterSheetMoreInfoKeyboardActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.CharacterSheetMoreInfoStoppedMessage);
        }

        /// <summary>
        /// Up and down were created by CreateButtonAction; left and right were hand-built with
        /// three phases and need DetachButtonActionIncludingStart.
        /// </summary>
        public static void ShutdownKingdomMapKeyboardParityHotkeys()
        {
            DetachButtonAction(ref kingdomMapKeyboardCursorUpAction, OnKingdomMapKeyboardCursorUpPerformed);
            DetachButtonAction(ref kingdomMapKeyboardCursorDownAction, OnKingdomMapKeyboardCursorDownPerformed);
            DetachButtonActionIncludingStart(ref kingdomMapKeyboardCursorLeftWorkaroundAction, OnKingdomMapKeyboardCursorLeftWorkaroundPerformed);
            DetachButtonActionIncludingStart(ref kingdomMapKeyboardCursorRightWorkaroundAction, OnKingdomMapKeyboardCursorRightWorkaroundPerformed);

            // Any confirmation started by a held more-info key is cancelled first, because the
            // handler is removed before Disable and no canceled callback for that press will reach
            // it afterwards.
            if (kingdomMapMoreInfoAction != null)
            {
                AltViewAnnouncer.TryCancelConfirmation();
                kingdomMapMoreInfoAction.started -= OnKingdomMapMoreInfoAction;
                kingdomMapMoreInfoAction.canceled -= OnKingdomMapMoreInfoAction;
                kingdomMapMoreInfoAction.Disable();
                kingdomMapMoreInfoAction.Dispose();
                kingdomMapMoreInfoAction = null;
            }

            kingdomMapKeyboardParityActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.KingdomMapKeyboardParityStoppedMessage);
        }

        public static void ShutdownInnInventoryFilterCycleHotkeys()
        {
            DetachButtonAction(ref innInventoryPreviousKeyboardFilterAction, OnInnInventoryPreviousFilterPerformed);
            DetachButtonAction(ref innInventoryNextKeyboardFilterAction, OnInnInventoryNextFilterPerformed);
            innInventoryFilterCycleActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.InnInventoryFilterCyclingStoppedMessage);
        }

        public static void ShutdownStageCoachKeyboardTabHotkeys()
        {
            DetachButtonAction(ref stageCoachPreviousTabAction, OnStageCoachPreviousTabPerformed);
            DetachButtonAction(ref stageCoachNextTabAction, OnStageCoachNextTabPerformed);
            stageCoachKeyboardTabActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.StageCoachKeyboardTabStoppedMessage);
        }

        public static void ShutdownHospitalKeyboardTabHotkeys()
        {
            DetachButtonAction(ref hospitalPreviousTabAction, OnHospitalPreviousTabPerformed);
            DetachButtonAction(ref hospitalNextTabAction, OnHospitalNextTabPerformed);
            hospitalKeyboardTabActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.HospitalKeyboardTabStoppedMessage);
        }

        public static void ShutdownHeroSelectKeyboardFirstFocusHotkeys()
        {
            DetachButtonAction(ref heroSelectFirstFocusLeftAction, OnHeroSelectFirstFocusPerformed);
            DetachButtonAction(ref heroSelectFirstFocusUpAction, OnHeroSelectFirstFocusPerformed);
            DetachButtonAction(ref heroSelectFirstFocusRightAction, OnHeroSelectFirstFocusPerformed);
            DetachButtonAction(ref heroSelectFirstFocusDownAction, OnHeroSelectFirstFocusPerformed);
            heroSelectKeyboardFirstFocusActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.HeroSelectKeyboardFirstFocusStoppedMessage);
        }

        public static void ShutdownInnKeyboardFirstFocusHotkeys()
        {
            DetachButtonAction(ref innFirstFocusLeftAction, OnInnFirstFocusPerformed);
            DetachButtonAction(ref innFirstFocusUpAction, OnInnFirstFocusPerformed);
            DetachButtonAction(ref innFirstFocusRightAction, OnInnFirstFocusPerformed);
            DetachButtonAction(ref innFirstFocusDownAction, OnInnFirstFocusPerformed);
            innKeyboardFirstFocusActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.InnKeyboardFirstFocusStoppedMessage);
        }

        public static void ShutdownInnSubScreenKeyboardCycleHotkeys()
        {
            DetachButtonAction(ref innSubScreenPreviousAction, OnInnSubScreenPreviousPerformed);
            DetachButtonAction(ref innSubScreenNextAction, OnInnSubScreenNextPerformed);
            innSubScreenKeyboardCycleActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.InnSubScreenCyclingStoppedMessage);
        }

        public static void ShutdownInnGamepadXKeyboardHotkey()
        {
            // A battle-info hold is ended before the actions are torn down, since removing the
            // canceled handler takes away the call that would otherwise run TryDeactivate.
            if (innGamepadXBattleInfoHeld)
            {
                BattleInfoInput.TryDeactivate();
                innGamepadXBattleInfoHeld = false;
            }

            if (innGamepadXAction != null)
            {
                innGamepadXAction.started -= OnInnGamepadXStarted;
                innGamepadXAction.performed -= OnInnGamepadXPerformed;
                innGamepadXAction.canceled -= OnInnGamepadXCanceled;
                innGamepadXAction.Disable();
                innGamepadXAction.Dispose();
                innGamepadXAction = null;
            }

            if (innGamepadYAction != null)
            {
                innGamepadYAction.started -= OnInnGamepadYStarted;
                innGamepadYAction.performed -= OnInnGamepadYPerformed;
                innGamepadYAction.canceled -= OnInnGamepadYCanceled;
                innGamepadYAction.Disable();
                innGamepadYAction.Dispose();
                innGamepadYAction = null;
            }

            // Resetting every held flag keeps a press that began before shutdown from making
            // OnInnGamepadXPerformed skip, or a canceled handler release something, after the next
            // Initialize.
            innGamepadXEmbarkHeld = false;
            innGamepadXDialogHeld = false;
            innGamepadXBattleInfoHeld = false;
            innGamepadYStoreHeld = false;
            innGamepadYHospitalHeld = false;
            innGamepadXActive = false;
            ModLog.LogLabeled(Mod.InputLogLabel, Mod.InnGamepadXStoppedMessage);
        }

        public static void ShutdownProfileCreationKeyboardConfirmHotkeys()
        {
            DetachButtonAction(ref profileCreationConfirmAction, OnProfileCreationConfirmPerformed);
            DetachButtonAction(ref profileCreationConfirmWorkaroundAction, OnProfileCreationConfirmPerformed);
            profileCreationKeyboardConfirmActive = false;

            ModLog.LogLabeled(Mod.InputLogLabel, Mod.ProfileCreationConfirmStoppedMessage);
        }

        /// <summary>
        /// Receives an IMGUI Event and offers it to each handler in turn; the first to return true
        /// claims it, so this order decides priority when two handlers recognise the same key.
        /// Returns false when none claimed it, leaving the event to the caller.
        /// </summary>
        public static bool ProcessKeyboardFocusWorkarounds(Event currentEvent)
        {
            if (UserReportScreenNavigator.TryHandleSubmitShortcut(currentEvent))
            {
                return true;
            }

            if (ConfirmationDialogTracker.HandleKeyEvent(currentEvent))
            {
                return true;
            }

            if (HeroSelectNavigation.TryHandleNavigationKey(currentEvent))
            {
                return true;
            }

            if (PatchNotesAccessibility.TryHandleKeyEvent(currentEvent))
            {
                return true;
            }

            if (PageReaderHotkeys.HandleKeyDown(currentEvent))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hands the event straight to the debug cheat menu and returns its answer about whether
        /// the event was taken.
        /// </summary>
        public static bool ProcessDebugScenarioSelector(Event currentEvent)
        {
            return DebugCheatMenu.HandleKeyEvent(currentEvent);
        }

        public static void ProcessKeyboardSubmitDiagnostic(Event currentEvent)
        {
            // Because && binds tighter than ||, this returns unless debug mode is on, the event is
            // non-null and a KeyDown, and the key is Space, Return or KeypadEnter. Example: a
            // KeyDown of Tab in debug mode fails all three key tests, so the last clause is true
            // and it returns.
            if (!ModLog.DebugMode || currentEvent == null || currentEvent.type != EventType.KeyDown || currentEvent.keyCode != KeyCode.Space && currentEvent.keyCode != KeyCode.Return && currentEvent.keyCode != KeyCode.KeypadEnter)
            {
                return;
            }

            // Mod.NoneValue stands in when there is no event system or nothing is selected;
            // otherwise the selected object's full hierarchy path is logged.
            string focusPath = EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null ? BuildTransformPath(EventSystem.current.currentSelectedGameObject.transform) : Mod.NoneValue;
            string currentScreen = GetCurrentScreenName();
            // The InputSystemBhv focus is read only when that singleton exists, and Mod.NoneValue
            // is logged otherwise.
            string inputFocus = SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) ? SingletonMonoBehaviour<InputSystemBhv>.Instance.Focus.ToString() : Mod.NoneValue;
            // The format receives key code, screen name, input focus and focus path in that order,
            // so the placeholders in Mod.KeyboardSubmitDiagnosticFormat index into these four
            // values.
            ModLog.LogNotice(string.Format(Mod.KeyboardSubmitDiagnosticFormat, currentEvent.keyCode, currentScreen, inputFocus, focusPath));
        }

        private static void OnDebugModePerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // Reads the current mode and flips it; the new value goes to ModConfig.SetDebugMode
            // and then to ModLog.DebugMode.
            bool nextDebugMode = !ModLog.DebugMode;

            // When turning off, the debug menu is closed and the message logged before the flag is
            // cleared; when turning on, the message is logged after the flag is set, so both log
            // calls run while ModLog.DebugMode is true.
            if (!nextDebugMode)
            {
                DebugCheatMenu.CloseDebugMenu();
                ModLog.LogLabeled(LocKeys.Debug.OutputLabel, LocKeys.Mod.DebugModeDisabled);
            }
            ModConfig.SetDebugMode(nextDebugMode);
            ModLog.DebugMode = nextDebugMode;
            string messageKey = nextDebugMode ? LocKeys.Mod.DebugModeEnabled : LocKeys.Mod.DebugModeDisabled;

            if (nextDebugMode)
            {
                ModLog.LogLabeled(LocKeys.Debug.OutputLabel, messageKey);
            }

            // Speech is given in both directions, using the localized enabled or disabled message
            // chosen above.
            ScreenReaderService.Say(Loc.Get(messageKey));
        }

        /// <summary>
        /// Every button action built here goes through SuppressWhenEscapeModifierHeld, so a
        /// keyboard press with a Shift, Ctrl or Alt that its binding does not name never reaches
        /// the handler. Only performed is
        /// subscribed, so handlers never see started or canceled phases from these actions.
        /// </summary>
        private static InputAction CreateButtonAction(string actionName, string primaryBinding, Action<InputAction.CallbackContext> handler, params string[] additionalBindings)
        {
            // The primary binding goes into the constructor and each extra path becomes another
            // binding on the same action, so any of them performs it and IsModifierInBinding
            // inspects them all.
            InputAction action = new InputAction(actionName, InputActionType.Button, primaryBinding);

            foreach (string binding in additionalBindings)
            {
                action.AddBinding(binding);
            }

            action.performed += context => SuppressWhenEscapeModifierHeld(context, handler);
            // Enabled before it is returned, so callers only need to store the result; the action
            // is live as soon as this method finishes.
            action.Enable();
            return action;
        }

        private static void SuppressWhenEscapeModifierHeld(InputAction.CallbackContext context, Action<InputAction.CallbackContext> handler)
        {
            if (ShouldSuppressWhenEscapeModifierHeld(context))
            {
                // The skip is logged under the action's name when the context has an action, and
                // under the input label otherwise.
                ModLog.LogLabeled(context.action?.name ?? Mod.InputLogLabel, Mod.EscapeModifierActionSkippedMessage);
                return;
            }

            handler(context);
        }

        /// <summary>
        /// Only keyboard presses are filtered. A gamepad or other device with a modifier physically
        /// held on the keyboard still passes through. Any Shift, Ctrl or Alt key, left or right,
        /// counts as a modifier, unless the action's own binding names it (as in Shift+F2).
        /// </summary>
        private static bool ShouldSuppressWhenEscapeModifierHeld(InputAction.CallbackContext context)
        {
            // Only presses coming from a keyboard are checked; every other device returns false at
            // the end.
            if (context.control?.device is Keyboard)
            {
                // Modifier state is read from Keyboard.current, and with no current keyboard
                // nothing can be detected, so the press is let through.
                Keyboard keyboard = Keyboard.current;
                if (keyboard == null)
                {
                    return false;
                }

                // Checks run in the order Shift, Ctrl, Alt, and the first modifier that is held
                // but not named by the binding returns true. Example: for a binding on Ctrl+S
                // pressed with Ctrl and Shift held, Shift is not named, so it returns true at this
                // first test.
                if ((keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed) && !IsModifierInBinding(context, "Shift+"))
                {
                    return true;
                }

                if ((keyboard.leftCtrlKey.isPressed || keyboard.rightCtrlKey.isPressed) && !IsModifierInBinding(context, "Ctrl+"))
                {
                    return true;
                }

                if ((keyboard.leftAltKey.isPressed || keyboard.rightAltKey.isPressed) && !IsModifierInBinding(context, "Alt+"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false when the context carries no action, so a held modifier then always counts
        /// as unbound.
        /// </summary>
        private static bool IsModifierInBinding(InputAction.CallbackContext context, string modifier)
        {
            if (context.action == null)
            {
                return false;
            }

            // Case-insensitive substring match across every binding of the action, not only the
            // one that fired. Example: an action with one binding whose path contains Shift+F2 and
            // another plain binding treats Shift as named for a press on the plain key too.
            foreach (InputBinding binding in context.action.bindings)
            {
                // Bindings with a null path are skipped instead of matched.
                if (binding.path != null && binding.path.IndexOf(modifier, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This is true only for a keyboard press with Alt held and no Shift or Ctrl beyond those
        /// the action's own binding names (as in Ctrl+Shift+S). An extra Shift or Ctrl falls
        /// through to the normal path, where the suppression check then drops it.
        /// </summary>
        private static bool IsEscapeModifierHeldWithoutWindowsKey(InputAction.CallbackContext context)
        {
            // Non-keyboard devices never count, so a gamepad press with Alt held on the keyboard
            // takes the normal path.
            if (!(context.control?.device is Keyboard))
            {
                return false;
            }

            // With no current keyboard no modifier can be read, so this returns false and the
            // press goes to the normal path.
            Keyboard current = Keyboard.current;
            if (current == null)
            {
                return false;
            }

            // Alt is not checked against the binding here, so a binding that names Alt still takes
            // this path when Alt is held. Example: Alt alone gives true; Alt with Ctrl held and a
            // binding naming Ctrl gives ctrl false, so still true.
            bool modifier = current.leftAltKey.isPressed || current.rightAltKey.isPressed;
            bool shift = (current.leftShiftKey.isPressed || current.rightShiftKey.isPressed) && !IsModifierInBinding(context, "Shift+");
            bool ctrl = (current.leftCtrlKey.isPressed || current.rightCtrlKey.isPressed) && !IsModifierInBinding(context, "Ctrl+");
            return modifier && !shift && !ctrl;
        }

        private static void DetachButtonAction(ref InputAction action, Action<InputAction.CallbackContext> handler)
        {
            // A null field returns early, which lets a Shutdown run before its Initialize or twice
            // in a row.
            if (action == null)
            {
                return;
            }

            action.performed -= handler;
            // Disabled and disposed, then the caller's field is nulled through ref so no disposed
            // action stays reachable from the static field.
            action.Disable();
            action.Dispose();
            action = null;
        }

        private static void DetachButtonActionIncludingStart(ref InputAction action, Action<InputAction.CallbackContext> handler)
        {
            if (action == null)
            {
                return;
            }

            // Removes the handler from all three phases, matching the hand-built kingdom map
            // actions that subscribe to started, performed and canceled.
            action.started -= handler;
            action.performed -= handler;
            action.canceled -= handler;
            action.Disable();
            action.Dispose();
            action = null;
        }

        private static void OnCombatCurrentActorStatusPerformed(InputAction.CallbackContext context)
        {
            // Alt held with no unbound Shift or Ctrl goes to the academic view instead, bypassing
            // the filter that would drop any unbound Alt. The text-field check guards this Alt
            // path.
            if (context.performed && IsEscapeModifierHeldWithoutWindowsKey(context))
            {
                if (IsTextInputFocused())
                {
                    ModLog.LogLabeled(Mod.CombatCurrentActorStatusLogLabel, Mod.CombatCurrentActorHelpSkippedMessage);
                    return;
                }

                ActorSelectionReader.AnnounceAcademicView();
                return;
            }

            // Every other case passes through the filter, so unbound Shift or Ctrl presses,
            // including Alt combined with them, are dropped and a plain press reaches the reader
            // chain.
            SuppressWhenEscapeModifierHeld(context, OnCombatCurrentActorStatusWithoutEscapeModifierPerformed);
        }

        private static void OnCombatCurrentActorStatusWithoutEscapeModifierPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // A true return from any reader ends the chain, so the order sets priority: map cell,
            // upgrade points, character sheet, inventory currency, hospital actor, inventory slot
            // count, then stage coach.
            if (MapCellSpeech.DescribeSelectedCell())
            {
                return;
            }

            if (UpgradeScreenReader.AnnounceUpgradePoints())
            {
                return;
            }

            if (CharacterSheetNarrator.AnnounceActorDetails())
            {
                return;
            }

            if (InventoryCurrencyAnnouncer.TryAnnounceInventoryCurrency())
            {
                return;
            }

            if (HospitalActorAnnouncer.AnnounceSelectedActor())
            {
                return;
            }

            if (global::Accessibility.InventoryNavigator.AnnounceSlotCount())
            {
                return;
            }

            if (StageCoachAnnouncer.TryAnnounceStageCoach())
            {
                return;
            }

            // Reached only when every reader above returned false.
            CurrentActorReporter.AnnounceCurrentActor();
        }

        private static void OnCombatActorMarkerSummaryPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // Skipped while a text or rebinding field has focus, so pressing the key there
            // triggers no announcement; the skip is logged under the feature's label.
            if (IsTextInputFocused())
            {
                ModLog.LogLabeled(Mod.CombatActorMarkerSummaryLogLabel, Mod.CombatActorMarkerSummarySkippedMessage);
                return;
            }

            ActorSelectionReader.AnnounceSelectedActor();
        }

        private static void OnCombatNextActorPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (IsTextInputFocused())
            {
                ModLog.LogLabeled(Mod.CombatNextActorLogLabel, Mod.CombatNextActorSkippedMessage);
                return;
            }

            // After the filter and the text-field check, the next actor is announced through
            // BattleEventAnnouncer.
            BattleEventAnnouncer.AnnounceNextActor();
        }

        private static void OnSpeechHistoryPreviousPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (IsTextInputFocused())
            {
                ModLog.LogLabeled(Mod.SpeechHistoryPreviousLogLabel, Mod.SpeechHistoryPreviousSkippedMessage);
                return;
            }

            // The event is logged before the read, so the log shows the request even if
            // ScreenReaderService has nothing to read.
            ModLog.LogLabeled(Mod.SpeechHistoryPreviousLogLabel, LocKeys.Hotkey.SpeechHistoryPreviousEvent);
            ScreenReaderService.ReadPreviousHistory();
        }

        private static void OnCombatSkillDetailPreviousPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (IsTextInputFocused())
            {
                ModLog.LogLabeled(Mod.CombatSkillDetailPreviousLogLabel, Mod.CombatSkillDetailPreviousSkippedMessage);
                return;
            }

            // Previous and next differ only in the CreditsSpeechSelectionMove value handed to
            // SkillSelection.NavigateOptions.
            SkillSelection.NavigateOptions(CreditsSpeechSelectionMove.Previous);
        }

        private static void OnCombatSkillDetailNextPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (IsTextInputFocused())
            {
                ModLog.LogLabeled(Mod.CombatSkillDetailNextLogLabel, Mod.CombatSkillDetailNextSkippedMessage);
                return;
            }

            SkillSelection.NavigateOptions(CreditsSpeechSelectionMove.Next);
        }

        private static void OnSpeechHistoryNextPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (IsTextInputFocused())
            {
                ModLog.LogLabeled(Mod.SpeechHistoryNextLogLabel, Mod.SpeechHistoryNextSkippedMessage);
                return;
            }

            ModLog.LogLabeled(Mod.SpeechHistoryNextLogLabel, LocKeys.Hotkey.SpeechHistoryNextEvent);
            // Mirrors the previous-history handler, logging its own event key and then reading
            // forward.
            ScreenReaderService.ReadNextHistory();
        }

        private static void OnCurrentContextHelpPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (IsTextInputFocused())
            {
                ModLog.LogLabeled(Mod.CurrentContextHelpLogLabel, Mod.CurrentContextHelpSkippedMessage);
                return;
            }

            // The return value is not used here.
            ReaderConflictChecker.HasConflictingMods();
        }

        private static void OnMinimapLeftPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // Left sends First, right Second, up Third and down Fourth; since each action carries
            // both primary and fallback bindings, either key lands here.
            MinimapReflectionPatch.TryReportMinimap(MinimapCommand.First);
        }

        private static void OnMinimapRightPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            MinimapReflectionPatch.TryReportMinimap(MinimapCommand.Second);
        }

        private static void OnMinimapUpPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            MinimapReflectionPatch.TryReportMinimap(MinimapCommand.Third);
        }

        private static void OnMinimapDownPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            MinimapReflectionPatch.TryReportMinimap(MinimapCommand.Fourth);
        }

        private static void OnDebugScenarioSelectorPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (IsTextInputFocused())
            {
                ModLog.LogLabeled(Mod.DebugScenarioLogLabel, Mod.DebugScenarioSkippedMessage);
                return;
            }

            ModLog.LogLabeled(Mod.DebugScenarioLogLabel, Mod.DebugScenarioOpenedMessage);
            // The open is logged before the menu is asked to open.
            DebugCheatMenu.OpenDebugMenu();
        }

        private static void OnDebugScenarioConfirmPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // Nothing is logged when HandleNavigationCommand returns false; the same pattern holds
            // for back, previous and next.
            if (DebugCheatMenu.HandleNavigationCommand(NavigationCommand.Confirm))
            {
                ModLog.LogLabeled(Mod.DebugMenuLogLabel, Mod.DebugMenuConfirmMessage);
            }
        }

        private static void OnDebugScenarioBackPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (DebugCheatMenu.HandleNavigationCommand(NavigationCommand.Cancel))
            {
                ModLog.LogLabeled(Mod.DebugMenuLogLabel, Mod.DebugMenuBackMessage);
            }
        }

        /// <summary>
        /// Shared by the left and up actions, as the next handler is by right and down.
        /// </summary>
        private static void OnDebugScenarioPreviousPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (DebugCheatMenu.HandleNavigationCommand(NavigationCommand.Previous))
            {
                ModLog.LogLabeled(Mod.DebugMenuLogLabel, Mod.DebugMenuPreviousMessage);
            }
        }

        private static void OnDebugScenarioNextPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (DebugCheatMenu.HandleNavigationCommand(NavigationCommand.Next))
            {
                ModLog.LogLabeled(Mod.DebugMenuLogLabel, Mod.DebugMenuNextMessage);
            }
        }

        /// <summary>
        /// Looks from the selected object up through its parents, including inactive ones, for a
        /// TextMeshPro input field, a legacy UI InputField or a RebindInputActionBhv; any one of
        /// them counts. No event system or no selection gives false.
        /// </summary>
        private static bool IsTextInputFocused()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null)
            {
                return false;
            }

            GameObject selected = eventSystem.currentSelectedGameObject;
            return selected.GetComponentInParent<TMP_InputField>(true) != null || selected.GetComponentInParent<InputField>(true) != null || selected.GetComponentInParent<RebindInputActionBhv>(true) != null;
        }

        private static void OnPauseMenuKeyboardLeftPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // Left and right only move the profile summary selection and have no fallback, unlike
            // up and down below.
            ProfileSummaryReader.MoveSelection(ProfileSummaryStep.Previous);
        }

        private static void OnPauseMenuKeyboardUpPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // Up first tries the profile summary and falls back to pause menu navigation only when
            // that selection did not move.
            if (ProfileSummaryReader.MoveSelection(ProfileSummaryStep.Previous))
            {
                return;
            }

            PauseMenuAccessibilityHandler.ProcessKeyboardNavigation(PauseMenuKeyboardNavigationDirection.Previous);
        }

        private static void OnPauseMenuKeyboardRightPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            ProfileSummaryReader.MoveSelection(ProfileSummaryStep.Next);
        }

        private static void OnPauseMenuKeyboardDownPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (ProfileSummaryReader.MoveSelection(ProfileSummaryStep.Next))
            {
                return;
            }

            PauseMenuAccessibilityHandler.ProcessKeyboardNavigation(PauseMenuKeyboardNavigationDirection.Next);
        }

        private static void OnConfirmationDialogDirectionPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // The direction is not passed as a value; ConfirmationDialogTracker receives only the
            // action's name and must tell left, up, right and down apart from it.
            ConfirmationDialogTracker.HandleNavigation(context.action.name);
        }

        private static void OnCharacterSheetUpPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // The loadout report takes the key first, with true as its second argument; only when
            // it returns false does focus move within the sheet, in the same direction.
            if (LoadoutNavigator.ReportSelectedLoadout(LoadoutReportKey.Up, true))
            {
                return;
            }

            CharacterSheetFocus.FocusItemInSheet(NavigationDirection.Up, true);
        }

        private static void OnCharacterSheetLeftPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (LoadoutNavigator.ReportSelectedLoadout(LoadoutReportKey.Left, true))
            {
                return;
            }

            CharacterSheetFocus.FocusItemInSheet(NavigationDirection.Left, true);
        }

        private static void OnCharacterSheetDownPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (LoadoutNavigator.ReportSelectedLoadout(LoadoutReportKey.Down, true))
            {
                return;
            }

            CharacterSheetFocus.FocusItemInSheet(NavigationDirection.Down, true);
        }

        private static void OnCharacterSheetRightPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            if (LoadoutNavigator.ReportSelectedLoadout(LoadoutReportKey.Right, true))
            {
                return;
            }

            CharacterSheetFocus.FocusItemInSheet(NavigationDirection.Right, true);
        }

        private static void OnCharacterSheetPreviousTabPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // Previous tab goes straight to the tab cycler, while next tab below first offers the
            // press to the hero select announcer.
            CharacterSheetTabCycler.TryCycleTab(TabCycleDirection.Previous);
        }

        private static void OnCharacterSheetNextTabPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // When the hero select announcer handles the press, the character sheet tab does not
            // change.
            if (HeroSelectAnnouncer.AnnounceHeroSelectionInput())
            {
                return;
            }

            CharacterSheetTabCycler.TryCycleTab(TabCycleDirection.Next);
        }

        private static void OnCharacterSheetMoreInfoPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // The press asks CharacterSheetFocusPatch to open a tooltip; nothing else runs for it.
            CharacterSheetFocusPatch.TryActivateTooltip();
        }

        private static void OnKingdomMapKeyboardCursorUpPerformed(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                // Up maps to CycleUp and down to Reset, and since only performed reaches here, the
                // delegate values always carry value 1.
                AltViewAnnouncer.TryRunActionForKind(CursorBinding.CycleUp, ToDelegateValues(context));
            }
        }

        private static void OnKingdomMapKeyboardCursorDownPerformed(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                AltViewAnnouncer.TryRunActionForKind(CursorBinding.Reset, ToDelegateValues(context));
            }
        }

        private static void OnKingdomMapKeyboardCursorLeftWorkaroundPerformed(InputAction.CallbackContext context)
        {
            // A release skips the modifier check, so AltViewAnnouncer always receives the canceled
            // phase even if a modifier was pressed during the hold; only started and performed are
            // filtered.
            if (!context.canceled && ShouldSuppressWhenEscapeModifierHeld(context))
            {
                return;
            }

            // Left maps to CycleDown, and the right handler below maps to ActorList.
            AltViewAnnouncer.TryRunActionForKind(CursorBinding.CycleDown, ToDelegateValues(context));
        }

        private static void OnKingdomMapKeyboardCursorRightWorkaroundPerformed(InputAction.CallbackContext context)
        {
            if (!context.canceled && ShouldSuppressWhenEscapeModifierHeld(context))
            {
                return;
            }

            AltViewAnnouncer.TryRunActionForKind(CursorBinding.ActorList, ToDelegateValues(context));
        }

        private static void OnKingdomMapMoreInfoAction(InputAction.CallbackContext context)
        {
            // Started begins the confirmation only when no unbound modifier is held, but a
            // suppressed start still returns, so performed and other non-canceled phases never
            // fall through to the cancel below.
            if (context.started)
            {
                if (!ShouldSuppressWhenEscapeModifierHeld(context))
                {
                    AltViewAnnouncer.TryBeginConfirmation();
                }

                return;
            }

            // Canceled always cancels, whether or not the start was filtered, so a release cannot
            // leave a confirmation running.
            if (context.canceled)
            {
                AltViewAnnouncer.TryCancelConfirmation();
            }
        }

        private static InputActionDelegateValues ToDelegateValues(InputAction.CallbackContext context)
        {
            // Value is 0 for canceled and 1 for every other phase. Example: a press and release
            // sends started (started true, value 1), performed (performed true, value 1), then
            // canceled (canceled true, value 0). The last argument is always Mod.UnknownValue.
            float value = context.canceled ? 0.0f : 1.0f;
            return new InputActionDelegateValues(context.performed, context.canceled, context.started, value, Mod.UnknownValue);
        }

        private static void OnInnInventoryPreviousFilterPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // Priority: the alt-view actor header, then the upgrade screen, then inn upgrade
            // slots, then inventory selection, and finally moving an item through the
            // KingdomAccessibility inventory navigator.
            if (AltViewAnnouncer.TryToggleActorHeader(false))
            {
                return;
            }

            if (UpgradeScreenReader.InvokeUpgradeAction(HeroStepDirection.Forward))
            {
                return;
            }

            if (InnUpgradeNavigation.TryNavigate(InnUpgradeSlot.FIRST))
            {
                return;
            }

            if (global::Accessibility.InventoryNavigator.MoveSelection(NavigationDirection.Left))
            {
                return;
            }

            // The two InventoryNavigator classes are told apart by their global:: namespace
            // qualifiers; this call is the final fallback and has no return value to check.
            global::KingdomAccessibility.InventoryNavigator.TryMoveItem(ItemMoveDirection.Back);
        }

        private static void OnInnInventoryNextFilterPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // Mirrors the previous-filter chain, with true, Backward, SECOND, Right and Forward in
            // place of false, Forward, FIRST, Left and Back.
            if (AltViewAnnouncer.TryToggleActorHeader(true))
            {
                return;
            }

            if (UpgradeScreenReader.InvokeUpgradeAction(HeroStepDirection.Backward))
            {
                return;
            }

            if (InnUpgradeNavigation.TryNavigate(InnUpgradeSlot.SECOND))
            {
                return;
            }

            if (global::Accessibility.InventoryNavigator.MoveSelection(NavigationDirection.Right))
            {
                return;
            }

            global::KingdomAccessibility.InventoryNavigator.TryMoveItem(ItemMoveDirection.Forward);
        }

        private static void OnStageCoachPreviousTabPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // Stage coach and hospital handlers each make a single call with no chain, on the same
            // keys as the inn inventory filter.
            StageCoachFocusHelper.ChangeTab(TabDirection.Previous);
        }

        private static void OnStageCoachNextTabPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            StageCoachFocusHelper.ChangeTab(TabDirection.Next);
        }

        private static void OnHospitalPreviousTabPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            HospitalScreenControl.TryStepFocus(CandidateMoveDirection.Previous);
        }

        private static void OnHospitalNextTabPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            HospitalScreenControl.TryStepFocus(CandidateMoveDirection.Next);
        }

        private static void OnHeroSelectFirstFocusPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // The direction that fired is discarded; every key in the set asks hero select to
            // navigate.
            HeroSelectNavigation.TryNavigateHeroSelect();
        }

        private static void OnInnFirstFocusPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // Any of the four fallback keys asks the KingdomAccessibility inventory navigator to
            // take focus.
            global::KingdomAccessibility.InventoryNavigator.TryFocusInventory();
        }

        private static void OnInnSubScreenPreviousPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // Priority: hospital selection with Remove, altar sub-screen, hero ribbon, character
            // sheet page, and finally the inn sub-screen cycle, which runs when all the others
            // return false.
            if (HospitalScreenControl.TryInvokeSelection(OperationTargetKind.Remove))
            {
                return;
            }

            if (AltarScreenReader.TryCycleSubScreen(AltarKeyboardCycleDirection.Previous))
            {
                return;
            }

            if (HeroRibbonNavigator.TryInvokeRibbonAction(ActorNavigationDirection.Previous))
            {
                return;
            }

            if (CharacterSheetPageNavigation.TrySwitchPage(PageDirection.Previous))
            {
                return;
            }

            SubScreenCycler.CycleSubScreen(InnSubScreenCycleDirection.Previous);
        }

        private static void OnInnSubScreenNextPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // Mirrors the previous chain, with Change, Next and the matching next directions.
            if (HospitalScreenControl.TryInvokeSelection(OperationTargetKind.Change))
            {
                return;
            }

            if (AltarScreenReader.TryCycleSubScreen(AltarKeyboardCycleDirection.Next))
            {
                return;
            }

            if (HeroRibbonNavigator.TryInvokeRibbonAction(ActorNavigationDirection.Next))
            {
                return;
            }

            if (CharacterSheetPageNavigation.TrySwitchPage(PageDirection.Next))
            {
                return;
            }

            SubScreenCycler.CycleSubScreen(InnSubScreenCycleDirection.Next);
        }

        private static void OnInnGamepadXPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            // A press taken at start by battle info, a dialog or the embark hold is not handled
            // again here. Example: with a dialog open, started sets innGamepadXDialogHeld,
            // performed then returns here, and the release sends decline.
            if (innGamepadXBattleInfoHeld || innGamepadXDialogHeld || innGamepadXEmbarkHeld)
            {
                return;
            }

            // While the CommonUiBhv singleton reports text entry, the press runs no action.
            if (SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false) && SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInputtingText)
            {
                return;
            }

            // Priority: alt view, hero select, inn upgrade skills, the altar embark press, the
            // stage coach relay, and finally the inn back handler.
            if (AltViewAnnouncer.TryRunAltViewAction())
            {
                return;
            }

            if (HeroSelectFocusController.InvokeHeroSelectInput())
            {
                return;
            }

            if (InnUpgradeSkillNavigator.TryHandleSkillNavigation())
            {
                return;
            }

            if (AltarScreenReader.TrySimulateEmbarkPress())
            {
                return;
            }

            if (StageCoachInputRelay.TryInvokeInputHandler())
            {
                return;
            }

            InnInputDriver.TryHandleBack();
        }

        private static void OnProfileCreationConfirmPerformed(InputAction.CallbackContext context)
        {
            if (!context.performed)
            {
                return;
            }

            ProfileCreationReader.ActivateConfirmButton();
        }

        private static void OnInnGamepadXStarted(InputAction.CallbackContext context)
        {
            if (!context.started)
            {
                return;
            }

            // Consumers are tried in order, battle info, dialog confirm, embark hold, and each
            // flag stores whether its consumer accepted, so the first to accept stops the rest
            // from being tried.
            innGamepadXBattleInfoHeld = BattleInfoInput.TryActivate();

            if (innGamepadXBattleInfoHeld)
            {
                return;
            }

            innGamepadXDialogHeld = DialogAnnouncer.SendConfirmInput();

            if (innGamepadXDialogHeld)
            {
                return;
            }

            // The embark flag takes whatever SetEmbarkHeld(true) returns, so it is only true when
            // the altar screen accepted the hold.
            innGamepadXEmbarkHeld = AltarScreenReader.SetEmbarkHeld(true);
        }

        private static void OnInnGamepadXCanceled(InputAction.CallbackContext context)
        {
            if (!context.canceled)
            {
                return;
            }

            // Releases only the consumer that claimed the start, checking in the same order as the
            // started handler, and clears its flag.
            if (innGamepadXBattleInfoHeld)
            {
                BattleInfoInput.TryDeactivate();
                innGamepadXBattleInfoHeld = false;
                return;
            }

            if (innGamepadXDialogHeld)
            {
                DialogAnnouncer.SendDeclineInput();
                innGamepadXDialogHeld = false;
                return;
            }

            if (innGamepadXEmbarkHeld)
            {
                AltarScreenReader.SetEmbarkHeld(false);
                innGamepadXEmbarkHeld = false;
            }
        }

        private static void OnInnGamepadYStarted(InputAction.CallbackContext context)
        {
            if (!context.started)
            {
                return;
            }

            // Hospital is tried first, and the store only when hospital did not accept, so at most
            // one Y flag is set by this start.
            innGamepadYHospitalHeld = HospitalInputInvoker.TriggerPrimaryAction();
            innGamepadYStoreHeld = !innGamepadYHospitalHeld && StoreInputHandler.TryInvokeStoreAction();
        }

        private static void OnInnGamepadYPerformed(InputAction.CallbackContext context)
        {
            // Returns unless the phase is performed and one Y flag is set; a start no consumer
            // accepted leads to no follow-up.
            if (!context.performed || !innGamepadYStoreHeld && !innGamepadYHospitalHeld)
            {
                return;
            }

            if (innGamepadYHospitalHeld)
            {
                HospitalInputInvoker.TriggerSecondaryAction();
            }
            else
            {
                StoreInputHandler.TryInvokeStoreAltAction();
            }

            // Both flags are cleared, so a later canceled phase for this same press finds no flag
            // and returns.
            innGamepadYHospitalHeld = false;
            innGamepadYStoreHeld = false;
        }

        private static void OnInnGamepadYCanceled(InputAction.CallbackContext context)
        {
            // Reached when canceled comes before any performed: hospital gets its tertiary action
            // or the store its secondary action, then the flags are cleared the same way.
            if (!context.canceled || !innGamepadYStoreHeld && !innGamepadYHospitalHeld)
            {
                return;
            }

            if (innGamepadYHospitalHeld)
            {
                HospitalInputInvoker.TriggerTertiaryAction();
            }
            else
            {
                StoreInputHandler.TryInvokeStoreSecondaryAction();
            }

            innGamepadYHospitalHeld = false;
            innGamepadYStoreHeld = false;
        }

        private static string GetCurrentScreenName()
        {
            // Mod.NoneValue is returned when there is no ScreenStackBhv instance, and also when
            // the top screen entry or its object is null.
            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                return Mod.NoneValue;
            }

            ScreenStackBhv.ScreenOrderItem topScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            if (topScreen != null && topScreen.m_screenObj != null)
            {
                return topScreen.m_screenObj.name;
            }

            return Mod.NoneValue;
        }

        private static string BuildTransformPath(Transform transform)
        {
            if (transform == null)
            {
                return Mod.MissingTransformValue;
            }

            // Builds the path by prepending each parent's name up to the root. Example: an object
            // named Button under Panel under Canvas gives Canvas, separator, Panel, separator,
            // Button.
            string path = transform.name;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + Mod.TransformPathSeparator + path;
            }

            return path;
        }
    }
}
