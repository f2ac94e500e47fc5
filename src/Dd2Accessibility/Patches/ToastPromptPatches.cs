/*
 * Each time a tutorial toast or a message toast runs ResetText, its game object is passed to
 * ToastAccessibilityHandler, or null is passed when the patched instance is null. Each toast kind
 * has its own handler method.
 */
using Assets.Code.UI;
using Dd2Accessibility.UI;
using HarmonyLib;

namespace Dd2Accessibility.Patches;

internal static class ToastPromptPatches
{
  [HarmonyPatch(typeof(TutorialToastUIBhv), "ResetText")]
  internal static class TutorialToastResetTextPatch
  {
    private static void Postfix(TutorialToastUIBhv __instance)
    {
      ToastAccessibilityHandler.HandleTutorialToastText(__instance == null ? null : __instance.gameObject);
    }
  }

  [HarmonyPatch(typeof(MessageToastUiBhv), "ResetText")]
  internal static class MessageToastResetTextPatch
  {
    private static void Postfix(MessageToastUiBhv __instance)
    {
      ToastAccessibilityHandler.HandleMessageToastText(__instance == null ? null : __instance.gameObject);
    }
  }
}
