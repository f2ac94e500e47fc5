/*
 * Runs a single debug-mode biome change during an expedition by queuing an embark to a target
 * biome and following the game mode changes until arrival. RequestBiome validates the request,
 * stores the target and callbacks in static fields, and switches to embark mode. The caller must
 * then pass every mode change to OnGameModeChanged. Embark mode ends the embark, driving mode
 * checks arrival and runs the arrival callback, and any other mode fails the request. Only one
 * request can be outstanding at a time, and Clear resets all four fields on both success and
 * failure.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Assets.Code.Game;
using Assets.Code.Map;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Minimap;
using Assets.Code.Utils;
using BepInEx.Logging;
using Diagnostics;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using UnityEngine;

namespace Accessibility.ScreenNavigation
{
    internal static class BiomeEmbarkRequest
    {
        /// <summary>
        /// Set once the embark starts and stays true until CompleteArrival or Fail clears it; new
        /// requests are refused while it is set.
        /// </summary>
        private static bool pending;
        private static BiomeType targetBiome;
        private static Action arrivalCallback;
        private static Action<string> failureCallback;

        public static bool IsPending => pending;

        public static bool RequestBiome(BiomeType biome, Action onArrived, Action<string> onFailed)
        {
            // Rejections made before pending is set go through Reject, which leaves the state of
            // any existing request untouched.
            if (pending)
            {
                Reject(onFailed, StringTable.aCJ());
                return false;
            }

            if (biome == null || !biome.IsValid())
            {
                Reject(onFailed, StringTable.aCj());
                return false;
            }

            if (onArrived == null)
            {
                Reject(onFailed, StringTable.aCK());
                return false;
            }

            string reason;
            if (!CanRequest(out reason))
            {
                Reject(onFailed, reason);
                return false;
            }

            MapMgrBhv mapMgrBhv = SingletonMonoBehaviour<MapMgrBhv>.Instance;
            // Already in the target biome: no embark is needed, and the arrival callback runs at
            // once if the map is playable. Pending is never set on this path.
            if (GameTypeMgr.ActiveBiome == biome)
            {
                if (!mapMgrBhv.IsPlayable())
                {
                    Reject(onFailed, StringTable.aCk());
                    return false;
                }

                onArrived();
                return true;
            }

            // Biome data must exist before a choice can be built from it.
            if (Singleton<ResourceDatabaseBiomeData>.Instance.GetBiomeData(biome) == null)
            {
                Reject(onFailed, StringTable.aCL());
                return false;
            }

            // Builds a choice from the biome's generation data, with empty goal and modifier
            // lists.
            BiomeChoice biomeChoice = new BiomeChoice(BiomeGenerationData.CreateRunBiomeGenerationData(biome, 0), true, new List<BiomeGoalDefinition>(), new List<BiomeModifierDefinition>());
            biomeChoice.PostCreate(false);

            // State is stored before SetMode, so a mode change event raised during the switch
            // already finds the request pending.
            pending = true;
            targetBiome = biome;
            arrivalCallback = onArrived;
            failureCallback = onFailed;

            GameModeMgr gameModeMgr = Singleton<GameModeMgr>.Instance;
            SingletonMonoBehaviour<Assets.Code.Embark.EmbarkBhv>.Instance.SetNextBiome(biomeChoice, false);
            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.aCl(), biome));
            gameModeMgr.SetMode(GameModeType.EMBARK, false, null, null, false, false);
            return true;
        }

        public static void OnGameModeChanged(GameModeType mode)
        {
            if (!pending)
            {
                return;
            }

            // Each mode change moves the request one step: embark first, then driving.
            if (mode == GameModeType.EMBARK)
            {
                CompleteEmbark();
                return;
            }

            if (mode == GameModeType.DRIVING)
            {
                CompleteArrival();
                return;
            }

            // Any other mode while a request is pending counts as a failed trip.
            Fail(string.Format(StringTable.aCM(), mode));
        }

        private static bool CanRequest(out string reason)
        {
            // The reason is set first, so every failed condition returns the same message; it is
            // set to null only on success.
            reason = StringTable.aCm();
            // Requires debug mode, a started expedition, driving mode with no state change or load
            // in progress, and the map, embark and biome data singletons.
            if (!ModConfig.DebugMode || !Singleton<GameModeMgr>.HasInstance() || Singleton<GameModeMgr>.Instance.IsChangingState() || GameModeMgr.IsLoadingGameMode || GameModeMgr.CurrentMode != GameModeType.DRIVING || !Singleton<GameTypeMgr>.HasInstance() || !Singleton<GameTypeMgr>.Instance.IsGameTypeStarted || Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.EXPEDITION || !SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false) || !SingletonMonoBehaviour<Assets.Code.Embark.EmbarkBhv>.HasInstance(false) || !Singleton<ResourceDatabaseBiomeData>.HasInstance())
            {
                return false;
            }

            reason = null;
            return true;
        }

        private static void CompleteEmbark()
        {
            if (!Singleton<GameModeMgr>.HasInstance() || Singleton<GameModeMgr>.Instance.IsChangingState() || GameModeMgr.IsLoadingGameMode || GameModeMgr.CurrentMode != GameModeType.EMBARK || !SingletonMonoBehaviour<Assets.Code.Embark.EmbarkBhv>.HasInstance(false))
            {
                Fail(StringTable.aCN());
                return;
            }

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.aCn(), targetBiome));
            SingletonMonoBehaviour<Assets.Code.Embark.EmbarkBhv>.Instance.EndEmbark();
        }

        private static void CompleteArrival()
        {
            if (!Singleton<GameModeMgr>.HasInstance() || Singleton<GameModeMgr>.Instance.IsChangingState() || GameModeMgr.IsLoadingGameMode || GameModeMgr.CurrentMode != GameModeType.DRIVING || GameTypeMgr.ActiveBiome != targetBiome || !SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false) || !SingletonMonoBehaviour<MapMgrBhv>.Instance.IsPlayable())
            {
                Fail(StringTable.aCO());
                return;
            }

            // The biome and callback are copied before Clear, so the callback runs with no request
            // pending and can start a new one.
            BiomeType arrivedBiome = targetBiome;
            Action onChanged = arrivalCallback;
            Clear();
            if (onChanged == null)
            {
                ModLog.LogError2(StringTable.aCo());
                ScreenReaderService.Say(Loc.Get(StringTable.aCP()));
                return;
            }

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.aCp(), arrivedBiome));
            onChanged();
        }

        private static void Fail(string reason)
        {
            // The callback is copied before Clear so it survives the reset, and the failure
            // callback also runs with no request pending.
            Action<string> onFailed = failureCallback;
            Clear();
            ModLog.LogLabeled(StringTable.Text392(), StringTable.aCQ() + reason);
            if (onFailed != null)
            {
                onFailed(reason);
                return;
            }

            ModLog.LogError2(StringTable.aCq() + reason);
            ScreenReaderService.Say(Loc.Get(StringTable.aCP()));
        }

        /// <summary>
        /// Unlike Fail, Reject leaves the stored state alone, since it handles requests refused
        /// before any state was stored.
        /// </summary>
        private static void Reject(Action<string> onFailed, string reason)
        {
            ModLog.LogLabeled(StringTable.Text392(), StringTable.aCR() + reason);
            if (onFailed != null)
            {
                onFailed(reason);
                return;
            }

            ModLog.LogError2(StringTable.aCr() + reason);
            ScreenReaderService.Say(Loc.Get(StringTable.aCP()));
        }

        private static void Clear()
        {
            pending = false;
            targetBiome = null;
            arrivalCallback = null;
            failureCallback = null;
        }
    }
}
