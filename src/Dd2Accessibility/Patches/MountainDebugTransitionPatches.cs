/*
 * Tells the biome embark request which game mode was entered, once the manager's post-unload
 * coroutine has finished. The postfix re-yields every step of the original enumerator first, so
 * the notice waits for that work.
 */
using System.Collections;
using Accessibility.ScreenNavigation;
using Assets.Code.Game;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    [HarmonyPatch(typeof(GameModeMgr), "PostScenesUnloaded")]
    internal static class MountainDebugTransitionPatches
    {
        private static IEnumerator Postfix(IEnumerator __result, GameModeType to)
        {
            while (__result.MoveNext())
            {
                yield return __result.Current;
            }

            BiomeEmbarkRequest.OnGameModeChanged(to);
        }
    }
}
