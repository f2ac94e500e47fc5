/*
 * Bootstraps the accessibility plugin inside the game. Awake sets up logging, configuration,
 * localization and speech, then checks the license, and it starts the announcers, hotkeys, Harmony
 * patches and input bindings only when the license is authorized. InitializeProtectedFeatures and
 * ShutdownProtectedFeatures form a pair tracked by _protectedFeaturesInitialized, and the same
 * flag gates keyboard handling in OnGUI. OnApplicationQuit sets _applicationQuitting so that
 * OnDestroy tears features down only during a real quit; any other destruction is only logged.
 * Each scene load re-resolves the UI language and latches SessionGuard again.
 */
using System;
using AccessibilityAnnouncements;
using Accessibility;
using Accessibility.ScreenNavigation;
using AltarAccessibility;
using App.Text;
using BepInEx;
using Diagnostics;
using Dd2Accessibility.Input;
using Dd2Accessibility.Licensing;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Patches;
using Dd2Accessibility.Services;
using HarmonyLib;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dd2Accessibility
{
    /// <summary>
    /// Registers the class with BepInEx under the GUID, name and version constants below.
    /// BaseUnityPlugin supplies the Logger and Config used in Awake.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class CorePlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.accessibility.darkestdungeon2";
        public const string PluginName = "Darkest Dungeon II Accessibility";
        public const string PluginVersion = "0.1.0";

        /// <summary>
        /// Assigned only once protected features start. It is null before that and is set back to
        /// null after UnpatchSelf, so a repeated shutdown skips unpatching.
        /// </summary>
        private Harmony _harmony;
        /// <summary>
        /// Set in OnApplicationQuit. OnDestroy uses it to tell a real quit from any other
        /// destruction of the plugin object, and Awake checks it so features are not started while
        /// quitting.
        /// </summary>
        private bool _applicationQuitting;
        /// <summary>
        /// True only between a completed InitializeProtectedFeatures and ShutdownProtectedFeatures.
        /// While it is false, OnGUI ignores events and OnDestroy skips feature shutdown.
        /// </summary>
        private bool _protectedFeaturesInitialized;

        private void Awake()
        {
            // The log source is wired first so that later steps can log. ModConfig.Initialize
            // resets debug mode to its default before ModLog copies it, so these lines must stay
            // in this order.
            ModLog.SetLogSource(Logger);
            ModConfig.Initialize(Config);
            ModLog.DebugMode = ModConfig.DebugMode;
            // Keeps the plugin object alive across scene loads, so OnGUI and the scene handler
            // keep running.
            DontDestroyOnLoad(gameObject);
            ModLog.LogNotice(StringTable.CachedText0());
            // Localization and speech start before the license check because each failure below is
            // spoken to the user through Loc and ScreenReaderService.
            Loc.Initialize(UiLanguageResolver.Resolve());
            ScreenReaderService.Initialize();

            // Each failing step from here speaks a localized message and returns, so no protected
            // feature, hotkey or patch is ever set up.
            if (!LicenseVerifier.Verify(StringTable.CachedText1()))
            {
                ScreenReaderService.Say(Loc.Get("license.error"));
                return;
            }

            LicenseValidationResult license;
            // A load exception is logged and announced instead of escaping Awake.
            try
            {
                license = LicenseLoader.LoadLicense();
            }
            catch (Exception exception)
            {
                ModLog.LogError2(string.Format(StringTable.CachedText3(), exception));
                ScreenReaderService.Say(Loc.Get("license.parse_failed"));
                return;
            }

            ModLog.LogNotice(StringTable.CachedText5() + license.MessageKey);
            if (!license.IsAuthorized)
            {
                AnnounceLicenseFailure(license);
                return;
            }

            // Skips startup when a quit began while Awake was running.
            if (_applicationQuitting)
            {
                return;
            }

            InitializeProtectedFeatures();
        }

        /// <summary>
        /// Subscribes announcers and registers hotkeys, latches SessionGuard, then applies the
        /// Harmony patches. _protectedFeaturesInitialized is set only after every step has run, so
        /// an exception partway through leaves OnGUI disabled and makes OnDestroy skip teardown.
        /// </summary>
        private void InitializeProtectedFeatures()
        {
            FocusAnnouncer.Initialize();
            BattleEventAnnouncer.Subscribe();
            AltarAccessibility.HoverAnnouncer.Subscribe();
            ActorSelectionReader.Start();
            CombatEventAnnouncer.RegisterListeners();
            InnRestAnnouncer.SubscribeListeners();
            UpgradeScreenReader.Activate();
            HospitalEventAnnouncer.Register();
            TransferActorAnnouncer.Register();
            KingdomEventAnnouncer.Register();
            UserReportScreenNavigator.SubscribeInputDevice();
            InventoryMoveController.Subscribe();
            InputHandler.InitializeSpeechHistoryHotkeys();
            InputHandler.InitializeCurrentContextHelpHotkey();
            InputHandler.InitializeCombatCurrentActorStatusHotkey();
            InputHandler.InitializeCombatNextActorHotkey();
            InputHandler.InitializeCombatActorMarkerSummaryHotkey();
            InputHandler.InitializeCombatSkillDetailBrowseHotkeys();
            InputHandler.InitializeMinimapKeyboardBrowseHotkeys();
            InputHandler.InitializePauseMenuKeyboardNavigationHotkeys();
            InputHandler.InitializeConfirmationDialogKeyboardNavigationHotkeys();
            InputHandler.InitializeCharacterSheetKeyboardControllerParityHotkeys();
            InputHandler.InitializeCharacterSheetKeyboardTabHotkeys();
            InputHandler.InitializeCharacterSheetMoreInfoKeyboardHotkey();
            InputHandler.InitializeKingdomMapKeyboardParityHotkeys();
            InputHandler.InitializeInnInventoryFilterCycleHotkeys();
            InputHandler.InitializeStageCoachKeyboardTabHotkeys();
            InputHandler.InitializeHospitalKeyboardTabHotkeys();
            InputHandler.InitializeHeroSelectKeyboardFirstFocusHotkeys();
            InputHandler.InitializeInnKeyboardFirstFocusHotkeys();
            InputHandler.InitializeInnSubScreenKeyboardCycleHotkeys();
            InputHandler.InitializeInnGamepadXKeyboardHotkey();
            InputHandler.InitializeProfileCreationKeyboardConfirmHotkeys();
            InputHandler.InitializeDebugScenarioHotkeys();
            SessionGuard.Latch();

            _harmony = new Harmony(StringTable.CachedText6());
            // PatchAll applies every Harmony patch class found in the assembly that contains
            // UiScreenBhvPatches.
            _harmony.PatchAll(typeof(UiScreenBhvPatches).Assembly);
            Logger.LogInfo(StringTable.CachedText7());

            SubmitKeyBinding.BindToInputSystem();
            BackspaceEscapeBinding.BindToInputSystem();
            // Subscribed here rather than in Awake so scene handling runs only while features are
            // active. ShutdownProtectedFeatures removes the same handler.
            SceneManager.sceneLoaded += OnSceneLoaded;
            _protectedFeaturesInitialized = true;

            Logger.LogInfo(StringTable.CachedText8());
            ScreenReaderService.Say(Loc.Get("aebase.ready"));
        }

        /// <summary>
        /// Unity calls OnGUI once per GUI event, which can happen several times a frame. Each event
        /// is passed to InputHandler.
        /// </summary>
        private void OnGUI()
        {
            if (!_protectedFeaturesInitialized)
            {
                return;
            }

            InputHandler.ProcessKeyboardSubmitDiagnostic(Event.current);

            // When the debug scenario selector reports that it handled the event, the focus
            // workarounds are skipped for that event.
            if (InputHandler.ProcessDebugScenarioSelector(Event.current))
            {
                return;
            }

            InputHandler.ProcessKeyboardFocusWorkarounds(Event.current);
        }

        /// <summary>
        /// Logs the quit flag, object state and a stack trace on every destroy. Full teardown runs
        /// only when a quit is in progress; otherwise the static services are left running.
        /// </summary>
        private void OnDestroy()
        {
            Logger.LogWarning(string.Format(StringTable.CachedText10(), _applicationQuitting, gameObject.name, gameObject.scene.name, gameObject.activeInHierarchy));
            Logger.LogWarning(StringTable.CachedText11() + Environment.StackTrace);

            if (!_applicationQuitting)
            {
                Logger.LogWarning(StringTable.CachedText12());
                return;
            }

            if (_protectedFeaturesInitialized)
            {
                ShutdownProtectedFeatures();
            }

            // Speech is shut down last. It also runs when features never started, because Awake
            // initializes speech before the license check.
            ScreenReaderService.Shutdown();
        }

        /// <summary>
        /// Undoes the startup subscriptions, starting with the scene handler. It also ends the
        /// embark test, releases the vehicle and resets inn upgrade navigation, which have no
        /// matching call in startup.
        /// </summary>
        private void ShutdownProtectedFeatures()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;

            DebugCheatMenu.EndEmbarkTest();
            InputHandler.ShutdownDebugScenarioHotkeys();
            InputHandler.ShutdownProfileCreationKeyboardConfirmHotkeys();
            InputHandler.ShutdownInnGamepadXKeyboardHotkey();
            InputHandler.ShutdownInnSubScreenKeyboardCycleHotkeys();
            InputHandler.ShutdownInnKeyboardFirstFocusHotkeys();
            InputHandler.ShutdownHeroSelectKeyboardFirstFocusHotkeys();
            InputHandler.ShutdownHospitalKeyboardTabHotkeys();
            InputHandler.ShutdownStageCoachKeyboardTabHotkeys();
            InputHandler.ShutdownInnInventoryFilterCycleHotkeys();
            InputHandler.ShutdownKingdomMapKeyboardParityHotkeys();
            InputHandler.ShutdownCharacterSheetMoreInfoKeyboardHotkey();
            InputHandler.ShutdownCharacterSheetKeyboardTabHotkeys();
            InputHandler.ShutdownCharacterSheetKeyboardControllerParityHotkeys();
            InputHandler.ShutdownConfirmationDialogKeyboardNavigationHotkeys();
            InputHandler.ShutdownPauseMenuKeyboardNavigationHotkeys();
            SessionGuard.Unlatch();
            InputHandler.ShutdownCombatSkillDetailBrowseHotkeys();
            InputHandler.ShutdownCombatActorMarkerSummaryHotkey();
            InputHandler.ShutdownCombatNextActorHotkey();
            InputHandler.ShutdownCombatCurrentActorStatusHotkey();
            VehicleDriveGuard.ReleaseVehicle();
            InputHandler.ShutdownMinimapKeyboardBrowseHotkeys();
            InputHandler.ShutdownCurrentContextHelpHotkey();
            InputHandler.ShutdownSpeechHistoryHotkeys();
            InventoryMoveController.Unsubscribe();
            UserReportScreenNavigator.Unsubscribe();
            HospitalEventAnnouncer.Unregister();
            KingdomEventAnnouncer.Unregister();
            TransferActorAnnouncer.Unregister();
            InnUpgradeNavigation.ResetNavigation();
            UpgradeScreenReader.Deactivate();
            InnRestAnnouncer.UnsubscribeListeners();
            CombatEventAnnouncer.UnregisterListeners();
            ActorSelectionReader.Stop();
            AltarAccessibility.HoverAnnouncer.Unsubscribe();
            BattleEventAnnouncer.Unsubscribe();
            BackspaceEscapeBinding.ReleaseTrackedAction();
            SubmitKeyBinding.ReleaseTrackedAction();
            FocusAnnouncer.Shutdown();

            if (_harmony != null)
            {
                _harmony.UnpatchSelf();
                _harmony = null;
            }

            _protectedFeaturesInitialized = false;
        }

        private void OnApplicationQuit()
        {
            _applicationQuitting = true;
            Logger.LogInfo(StringTable.CachedText13());
        }

        /// <summary>
        /// Logs the scene and records a text snapshot note. It then re-resolves the UI language, so
        /// a language change takes effect at the next scene load, and latches SessionGuard again.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            ModLog.LogNotice("Scene loaded: " + scene.name + " (" + mode + ")");
            ScreenTextSnapshot.LogSnapshotNote(scene.name, mode.ToString());
            Loc.SetLanguage(UiLanguageResolver.Resolve());
            SessionGuard.Latch();
        }

        /// <summary>
        /// For a MachineChanged result that carries a machine code, the code is copied to the
        /// clipboard. The result's own message is spoken when the copy succeeds, and a fixed
        /// copy-failed key is spoken when it fails. Every other result speaks its message key.
        /// </summary>
        private static void AnnounceLicenseFailure(LicenseValidationResult license)
        {
            if (license.Decision == LicenseMode.MachineChanged &&
                !string.IsNullOrWhiteSpace(license.MachineCode))
            {
                ScreenReaderService.Say(Loc.Get(
                    TryCopyMachineCodeToClipboard(license.MachineCode)
                        ? license.MessageKey
                        : "license.machine_changed_copy_failed"));
                return;
            }

            ScreenReaderService.Say(Loc.Get(license.MessageKey));
        }

        /// <summary>
        /// Returns false instead of throwing when the clipboard write fails, and logs the
        /// exception.
        /// </summary>
        private static bool TryCopyMachineCodeToClipboard(string machineCode)
        {
            try
            {
                GUIUtility.systemCopyBuffer = machineCode;
                ModLog.LogNotice("License machine code copied to clipboard.");
                return true;
            }
            catch (Exception exception)
            {
                ModLog.LogError2("clipboard write failed: " + exception);
                return false;
            }
        }
    }
}
