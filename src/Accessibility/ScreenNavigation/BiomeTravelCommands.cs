/*
 * Offers a debug-mode shortcut that moves an expedition to the run boss's end biome and opens the
 * minimap there. PromptBiomeTravel asks for confirmation unless the party is already in that
 * biome. ConfirmTravel checks again, then hands the trip to BiomeEmbarkRequest, with OpenMinimap
 * as the arrival callback and ReportFailure as the failure callback. Every entry point reads the
 * end biome again through TryGetEndBiome, so changes made while a dialog was open are caught.
 */
using App.Text;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Map;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using BepInEx.Logging;
using Diagnostics;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using UnityEngine;

namespace Accessibility.ScreenNavigation
{
    internal static class BiomeTravelCommands
    {
        public static void PromptBiomeTravel()
        {
            BiomeType activeBiome;
            // Fails both when the conditions are not met and when the boss's end biome is not a
            // valid end-type biome.
            if (!TryGetEndBiome(out activeBiome))
            {
                ReportFailure(StringTable.Text386());
                return;
            }

            if (GameTypeMgr.ActiveBiome == activeBiome)
            {
                OpenMinimap();
                return;
            }

            // Confirm runs ConfirmTravel and cancel only logs. Nothing else happens until the
            // player answers the dialog.
            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(CommonUiBhv.ConfirmationDialogType.CONFIRMATION_NEUTRAL, Loc.Get(StringTable.aCS()), Loc.Get(StringTable.aCs()), ConfirmTravel, Loc.Get(StringTable.aCT()), CancelTravel, Loc.Get(StringTable.aCt()), ScreenStackBhv.Layer.MESSAGE_BOX, false);
        }

        private static void ConfirmTravel()
        {
            BiomeType activeBiome;
            // Checked again because the game state may have changed while the dialog was open.
            if (!TryGetEndBiome(out activeBiome))
            {
                ReportFailure(StringTable.Text391());
                return;
            }

            if (GameTypeMgr.ActiveBiome == activeBiome)
            {
                OpenMinimap();
                return;
            }

            // RequestBiome reports its own rejections through ReportFailure, so only success is
            // logged and spoken here.
            if (BiomeEmbarkRequest.RequestBiome(activeBiome, OpenMinimap, ReportFailure))
            {
                ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.aCU(), activeBiome));
                ScreenReaderService.Say(Loc.Get(StringTable.aCu()));
            }
        }

        private static void OpenMinimap()
        {
            BiomeType activeBiome;
            // Runs both on direct use and as the arrival callback, so it confirms that the party
            // really is in the end biome before opening anything.
            if (!TryGetEndBiome(out activeBiome) || GameTypeMgr.ActiveBiome != activeBiome)
            {
                ReportFailure(StringTable.aCV());
                return;
            }

            CommonUiBhv commonUiBhv = SingletonMonoBehaviour<CommonUiBhv>.Instance;
            // An already open minimap is announced, not opened again.
            if (commonUiBhv.IsMinimapActive)
            {
                ModLog.LogLabeled(StringTable.Text392(), StringTable.aCv());
                ScreenReaderService.Say(Loc.Get(StringTable.aCW()));
                return;
            }

            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowMinimap();
            // The active flag is read again after ShowMinimap to confirm that the call took
            // effect.
            if (!commonUiBhv.IsMinimapActive)
            {
                ReportFailure(StringTable.aCw());
                return;
            }

            ModLog.LogLabeled(StringTable.Text392(), string.Format(StringTable.aCX(), GameTypeMgr.ActiveBiome));
        }

        private static void CancelTravel()
        {
            ModLog.LogLabeled(StringTable.Text392(), StringTable.aCx());
        }

        private static bool TryGetEndBiome(out BiomeType endBiome)
        {
            endBiome = null;
            // Fails while a biome request is pending, or outside debug mode, or outside driving
            // mode in a started expedition. It also fails when the run boss, its end biome, a
            // playable map, the minimap manager or the common UI is missing.
            if (!ModConfig.DebugMode || BiomeEmbarkRequest.IsPending || !Singleton<GameModeMgr>.HasInstance() || Singleton<GameModeMgr>.Instance.IsChangingState() || GameModeMgr.IsLoadingGameMode || GameModeMgr.CurrentMode != GameModeType.DRIVING || !Singleton<GameTypeMgr>.HasInstance() || !Singleton<GameTypeMgr>.Instance.IsGameTypeStarted || Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.EXPEDITION || !SingletonMonoBehaviour<RunBhv>.HasInstance(false) || SingletonMonoBehaviour<RunBhv>.Instance.RunManager == null || SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss == null || SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.m_EndBiomeType == null || !SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false) || !SingletonMonoBehaviour<MapMgrBhv>.Instance.IsPlayable() || SingletonMonoBehaviour<MapMgrBhv>.Instance.GetMinimapMgr() == null || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                return false;
            }

            endBiome = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.m_EndBiomeType;
            // endBiome stays assigned even when this returns false, but every caller checks the
            // result first.
            return endBiome.IsValid() && endBiome.m_SubType == BiomeSubType.END;
        }

        private static void ReportFailure(string reason)
        {
            ModLog.LogLabeled(StringTable.Text392(), StringTable.aCY() + reason);
            ScreenReaderService.Say(Loc.Get(StringTable.aCy()));
        }
    }
}
