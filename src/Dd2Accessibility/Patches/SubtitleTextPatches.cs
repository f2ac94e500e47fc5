/*
 * Forwards every SubtitlesUtils.TryUpdateDisplay call, once it has run, to
 * SubtitleAccessibilityHandler with the same isBecomingActive, locKey and data context.
 */
using Assets.Code.Data;
using Assets.Code.Subtitles;
using Dd2Accessibility.UI;
using HarmonyLib;

namespace Dd2Accessibility.Patches;

internal static class SubtitleTextPatches
{
  [HarmonyPatch(typeof(SubtitlesUtils), "TryUpdateDisplay")]
  internal static class TryUpdateDisplayPatch
  {
    private static void Postfix(bool isBecomingActive, string locKey, DataContextBhv dataContextBhv)
    {
      SubtitleAccessibilityHandler.HandleSubtitleDisplay(isBecomingActive, locKey, dataContextBhv);
    }
  }
}
