/*
 * Moves keyboard focus into an options menu. The method reads the current selection, checks
 * whether that selection already lies inside the menu, and finds the menu's first active
 * interactable control. AnnounceGate.ShouldAnnounce decides from those three flags whether to act.
 * When it allows, the event system's selection is set to that control; when it refuses, the flags
 * are logged.
 */
using App.Text;
using Assets.Code.UI.Screens;
using Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Accessibility.ScreenNavigation
{
    internal static class OptionsMenuFocuser
    {
        public static void FocusFirstOptionControl(OptionsMenuUiBhv menu)
        {
            if (menu == null)
            {
                ModLog.LogNotice(StringTable.aee());
                return;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                ModLog.LogNotice(StringTable.aeF());
                return;
            }

            GameObject selected = eventSystem.currentSelectedGameObject;
            bool hasSelection = selected != null;
            // The short-circuit keeps IsSameOrChild from being called on a null selection.
            bool selectionInMenu = hasSelection && IsSameOrChild(selected.transform, menu.transform);
            Selectable target = FindFirstInteractable(menu);
            bool hasTarget = target != null;
            // When the gate refuses, all three flags are written into the log message.
            if (!KingdomAccessibility.AnnounceGate.ShouldAnnounce(hasSelection, selectionInMenu, hasTarget))
            {
                ModLog.LogNotice(string.Format(StringTable.aef(), hasSelection, selectionInMenu, hasTarget));
                return;
            }

            ModLog.LogNotice(StringTable.aeG() + GetPath(target.transform));
            eventSystem.SetSelectedGameObject(target.gameObject);
        }

        private static Selectable FindFirstInteractable(OptionsMenuUiBhv menu)
        {
            // Inactive objects are included and then filtered out, and hierarchy order makes the
            // first match the topmost control; unlike GraphicsOptionsAnnouncer, no readable speech
            // is required.
            Selectable[] selectables = menu.GetComponentsInChildren<Selectable>(true);
            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable candidate = selectables[i];
                if (candidate != null && candidate.gameObject.activeInHierarchy && candidate.IsInteractable())
                {
                    return candidate;
                }
            }

            return null;
        }

        private static bool IsSameOrChild(Transform child, Transform parent)
        {
            // Equality covers the menu root itself, and IsChildOf covers any depth below it.
            return child == parent || child.IsChildOf(parent);
        }

        private static string GetPath(Transform transform)
        {
            if (transform == null)
            {
                return StringTable.CachedText289();
            }

            // Uses the same path format as GraphicsOptionsAnnouncer.GetPath: root first, with
            // names joined by a table separator.
            string path = transform.name;
            Transform parent = transform.parent;
            while (parent != null)
            {
                path = parent.name + StringTable.CachedText75() + path;
                parent = parent.parent;
            }

            return path;
        }
    }
}
