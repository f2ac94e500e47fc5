/*
 * Tracks focus and speech for the debug scene traverser. The options-menu prefix saves the current
 * selection before the traverser opens, and pushing the screen begins traversal. Moving up and
 * toggling an object's active state are announced, errors are spoken with their message, and
 * finishing closing ends traversal through SceneTraverserFocus.
 */
using AccessibilityAnnouncements;
using Assets.Code.UI.Screens;
using UnityEngine.EventSystems;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    /// <summary>
    /// Needed so Harmony applies the per-method attributes in this class.
    /// </summary>
    [HarmonyPatch]
    internal static class SceneTraverserAccessibilityPatches
    {
        [HarmonyPatch(typeof(OptionsMenuUiBhv), "OnSceneTraverserButton")]
        [HarmonyPrefix]
        private static void CaptureEntryFocus()
        {
            SceneTraverserFocus.CaptureSelection();
        }

        [HarmonyPatch(typeof(DebugSceneTraverserUiBhv), nameof(DebugSceneTraverserUiBhv.OnScreenPushed))]
        [HarmonyPostfix]
        private static void HandleScreenPushed(DebugSceneTraverserUiBhv __instance)
        {
            SceneTraverserFocus.BeginTraversal(__instance);
        }

        [HarmonyPatch(typeof(DebugSceneTraverserUiBhv), "Up")]
        [HarmonyPostfix]
        private static void HandleUpCompleted(DebugSceneTraverserUiBhv __instance)
        {
            SceneTraverserFocus.AnnounceTraverserActive(__instance);
        }

        [HarmonyPatch(typeof(DebugSceneTraverserUiBhv), "ShowError")]
        [HarmonyPostfix]
        private static void HandleErrorShown(DebugSceneTraverserUiBhv __instance, string msg)
        {
            SceneTraverserFocus.AnnounceTraverserMessage(__instance, msg);
        }

        [HarmonyPatch(typeof(TraversableGameObjectUiElement), "ToggleActiveState")]
        [HarmonyPostfix]
        private static void HandleObjectStateToggled(TraversableGameObjectUiElement __instance)
        {
            SceneTraverserFocus.AnnounceTraversableElement(__instance);
        }

        [HarmonyPatch(typeof(DebugSceneTraverserUiBhv), "OnFinishedClosing")]
        [HarmonyPostfix]
        private static void HandleFinishedClosing(DebugSceneTraverserUiBhv __instance)
        {
            SceneTraverserFocus.EndTraversal(__instance);
        }
    }
}
