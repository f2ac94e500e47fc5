/*
 * Moves gamepad focus onto the first usable route card of the inn's route-choice sub-screen.
 * FocusFirstBiomeChoice asks CanFocus for the preconditions and gathers the active, enabled,
 * interactable card Selectables through CollectChoices. It then links those cards for horizontal
 * navigation and selects the first one through the current EventSystem. The selected card's
 * hierarchy path, built by GetPath, goes to the log. With keyboard or any non-gamepad device, the
 * current selection is left untouched.
 */
using System.Collections.Generic;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.UI.Widgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KingdomAccessibility
{
    internal static class BiomeChoiceFocus
    {
        /// <summary>
        /// Returns early unless CanFocus passes. If the list is empty, or the first Selectable has
        /// no BiomeChoiceBhv, it logs a warning and changes nothing. The navigation links are set
        /// before the BiomeChoiceBhv check, so they stay in place even when the selection step is
        /// skipped.
        /// </summary>
        public static void FocusFirstBiomeChoice(SubScreenBiomeChoiceBhv screen)
        {
            if (!CanFocus(screen))
            {
                return;
            }

            List<Selectable> choices = CollectChoices(screen);
            if (choices.Count == 0)
            {
                global::Diagnostics.ModLog.LogWarning2("inn_route_choice_focus_skipped_no_options");
                return;
            }

            // The choices are linked left to right in collection order before selection, so the
            // gamepad moves only among the interactable cards. The link is forced, because only a
            // gamepad reaches this point and the unforced call links for the keyboard alone.
            SelectableNavigation.SetHorizontalExplicitNavigation(choices, "inn_route_choice_navigation", true);
            // CollectChoices took each Selectable from a BiomeChoiceBhv's own GameObject, so this
            // reads that card's component back from the same object.
            BiomeChoiceBhv first = choices[0].GetComponent<BiomeChoiceBhv>();
            if (first == null)
            {
                global::Diagnostics.ModLog.LogWarning2("inn_route_choice_focus_skipped_missing_refs");
                return;
            }

            EventSystem.current.SetSelectedGameObject(first.gameObject);
            global::Diagnostics.ModLog.LogNotice("inn_route_choice_focus_selected: " + GetPath(first.transform));
        }

        /// <summary>
        /// Checks in order: a screen that is present and active in the hierarchy, INN game mode, an
        /// existing input-system singleton whose active device is a gamepad, and a current
        /// EventSystem. Only the missing EventSystem case logs a warning; the other cases return
        /// false without logging.
        /// </summary>
        private static bool CanFocus(SubScreenBiomeChoiceBhv screen)
        {
            if (screen == null || !screen.gameObject.activeInHierarchy)
            {
                return false;
            }

            if (Assets.Code.Game.GameModeMgr.CurrentMode != Assets.Code.Game.GameModeType.INN)
            {
                return false;
            }

            // The || short-circuits, so Instance is read only once HasInstance has confirmed the
            // singleton exists.
            if (!Assets.Code.Utils.SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                || Assets.Code.Utils.SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.GAMEPAD)
            {
                return false;
            }

            if (EventSystem.current == null)
            {
                global::Diagnostics.ModLog.LogWarning2("inn_route_choice_focus_skipped_no_event_system");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The search includes inactive children, and activeInHierarchy filters them out below.
        /// List order follows GetComponentsInChildren hierarchy order, and that order decides both
        /// the left-to-right link order and which card is first. For example, if the middle card of
        /// three is not interactable, the list holds only the first and third cards, linked to each
        /// other.
        /// </summary>
        private static List<Selectable> CollectChoices(SubScreenBiomeChoiceBhv screen)
        {
            List<Selectable> choices = new List<Selectable>();
            foreach (BiomeChoiceBhv choice in screen.GetComponentsInChildren<BiomeChoiceBhv>(true))
            {
                if (choice == null || !choice.gameObject.activeInHierarchy)
                {
                    continue;
                }

                Selectable selectable = choice.GetComponent<Selectable>();
                if (selectable != null && selectable.enabled && selectable.IsInteractable())
                {
                    choices.Add(selectable);
                }
            }

            return choices;
        }

        /// <summary>
        /// Prepends each parent's name, walking up to the root. For example, a card "Choice2" under
        /// "Choices" under "Canvas" gives "Canvas/Choices/Choice2". A null transform gives "Null".
        /// </summary>
        private static string GetPath(Transform transform)
        {
            if (transform == null)
            {
                return "Null";
            }

            string path = transform.name;
            Transform parent = transform.parent;
            while (parent != null)
            {
                path = parent.name + "/" + path;
                parent = parent.parent;
            }

            return path;
        }
    }
}
