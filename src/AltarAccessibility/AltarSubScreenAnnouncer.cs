using Assets.Code.Game;
using Assets.Code.Profile;
using Assets.Code.Utils;
using App.Text;
using Dd2Accessibility;
using Dd2Accessibility.Services;
using Diagnostics;
using UnityEngine.EventSystems;

namespace AltarAccessibility
{
    /// <summary>
    /// Announces the focused altar sub-screen button while the altar is the
    /// active game mode. The candle count of the current profile gives the
    /// position.
    /// </summary>
    internal static class AltarSubScreenAnnouncer
    {
        /// <summary>
        /// Speaks the focused sub-screen button. Returns false when the altar
        /// is not the active game mode.
        /// </summary>
        public static bool TryAnnounce()
        {
            // False lets the caller try other announcers when the altar is not the active mode.
            if (GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE)
            {
                return false;
            }

            string focusedText = GetFocusedText();
            // With no profile the candle count is zero, which is spoken as the position.
            int candles = GetCandleCount();
            string text = InnInnkeeperSubScreenAnnouncer.Announce(
                AltarScreenReader.CurrentSubScreenName,
                candles,
                focusedText,
                ModConfig.InnSubScreenPreviousBinding,
                ModConfig.InnSubScreenNextBinding,
                ModConfig.InnGamepadXBinding);
            ModLog.LogLabeled(StringTable.CachedText154(), string.Format(StringTable.CachedText155(), candles));
            ScreenReaderService.Say(text);
            return true;
        }

        private static int GetCandleCount()
        {
            if (!SingletonMonoBehaviour<ProfileBhv>.HasInstance(false))
            {
                ModLog.LogWarning2(StringTable.CachedText156());
                return 0;
            }

            // The stored value is cast to int before it is used as the spoken position.
            return (int)SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().ProfileValues.GetValue(ProfileValueType.CANDLES);
        }

        private static string GetFocusedText()
        {
            EventSystem current = EventSystem.current;
            // With no event system the focused element is null, and the spoken text then uses the
            // fallback name.
            return AltarSpeechText.GetAltarElementText(current == null ? null : current.currentSelectedGameObject);
        }
    }
}
