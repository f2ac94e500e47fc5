/*
 * Tells SubScreenCycler when an inn sub-screen collection is entered or left. Entry is signalled
 * after EnableButtons and HideButtons and before ToggleSubScreenElement, so one collection can
 * report entry several times. OnDisable reports the exit, and the bool result of
 * ToggleSubScreenElement also goes to InventoryNavigator.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.UI.Inn;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using UnityEngine;
using Assets.Code.UI.Options;
using Assets.Code.Game;
using UnityEngine.EventSystems;
using KingdomAccessibility;

namespace Dd2Accessibility.Patches
{
	internal static class InnSubScreenKeyboardCyclePatches
	{
		[HarmonyPatch(typeof(SubScreenCollectionBhv), "EnableButtons")]
		internal static class SubScreenCollectionEnableButtonsPatch
		{
			private static void Postfix(SubScreenCollectionBhv __instance)
			{
				SubScreenCycler.OnCollectionEntered(__instance);
			}
		}

		[HarmonyPatch(typeof(SubScreenCollectionBhv), "HideButtons")]
		internal static class SubScreenCollectionHideButtonsPatch
		{
			/// <summary>
			/// exceptions is unused but named as in the original; hiding the buttons still counts
			/// as entering the collection.
			/// </summary>
			private static void Postfix(SubScreenCollectionBhv __instance, List<GameObject> exceptions)
			{
				SubScreenCycler.OnCollectionEntered(__instance);
			}
		}

		[HarmonyPatch(typeof(SubScreenCollectionBhv), "ToggleSubScreenElement")]
		internal static class SubScreenCollectionToggleSubScreenElementPatch
		{
			/// <summary>
			/// A Prefix, so the cycler knows about the collection before the toggle runs. The
			/// Postfix then receives the return value of ToggleSubScreenElement as __result.
			/// </summary>
			private static void Prefix(SubScreenCollectionBhv __instance)
			{
				SubScreenCycler.OnCollectionEntered(__instance);
			}

			private static void Postfix(SubScreenCollectionBhv __instance, bool __result)
			{
				InventoryNavigator.HandleSubScreenCollection(__instance, __result);
			}
		}

		[HarmonyPatch(typeof(SubScreenCollectionBhv), "OnDisable")]
		internal static class SubScreenCollectionOnDisablePatch
		{
			private static void Postfix(SubScreenCollectionBhv __instance)
			{
				SubScreenCycler.OnCollectionExited(__instance);
			}
		}
	}
}
