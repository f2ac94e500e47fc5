/*
 * Moves keyboard focus onto the hero select screen when nothing outside it holds focus. The key
 * entry point reacts only to KeyDown on the arrow keys or WASD, and the other two entry points run
 * the same check with no event. TrySelectFirstHero requires hero select mode, the mouse as active
 * device, no screen on top of the screen stack and no open inventory. It then selects the first
 * non-roster hero element that is active, enabled and interactable, and consumes the key event
 * once it does.
 */
using System;
using App.Text;
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.UI.HeroSelect;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Diagnostics;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Accessibility
{
    internal static class HeroSelectNavigation
    {
        public static bool TryHandleNavigationKey(UnityEngine.Event keyEvent)
        {
            if (!IsNavigationKey(keyEvent))
            {
                return false;
            }

            return TrySelectFirstHero(keyEvent);
        }

        public static bool TryHandleNavigation()
        {
            // The same check as the key path, with no event to consume.
            return TrySelectFirstHero(null);
        }

        public static bool TryNavigateHeroSelect()
        {
            return TrySelectFirstHero(null);
        }

        private static bool TrySelectFirstHero(UnityEngine.Event keyEvent)
        {
            HeroSelectBhv heroSelect;
            if (!TryGetHeroSelect(out heroSelect))
            {
                return false;
            }

            EventSystem current = EventSystem.current;
            if (current == null)
            {
                ModLog.LogWarning2(StringTable.Sf());
                return false;
            }

            GameObject currentSelectedGameObject = current.currentSelectedGameObject;
            bool hasSelection = currentSelectedGameObject != null;
            // A selection inside the hero select hierarchy, including the screen root itself, may
            // be replaced. A selection elsewhere is left alone and the method returns false.
            bool selectionBelongsToHeroSelect = hasSelection
                && currentSelectedGameObject.transform != null
                && (currentSelectedGameObject.transform == heroSelect.transform
                    || currentSelectedGameObject.transform.IsChildOf(heroSelect.transform));
            if (hasSelection && !selectionBelongsToHeroSelect)
            {
                return false;
            }

            HeroSelectActorUIBhv heroElement = FindFirstHeroElement(heroSelect);
            if (heroElement == null)
            {
                ModLog.LogNotice(StringTable.SG());
                return false;
            }

            // AnnounceGate receives whether anything is selected and whether that selection sits
            // in a hero element. It can veto the move, and a veto returns false without selecting.
            if (!AnnounceGate.ShouldAnnounce(hasSelection, IsHeroElement(currentSelectedGameObject), true))
            {
                return false;
            }

            current.SetSelectedGameObject(heroElement.gameObject);
            ModLog.LogNotice(StringTable.Sg() + DescribePath(heroElement.transform));
            // Event.Use marks the IMGUI event as consumed so later handlers see it as used. Calls
            // without an event skip this step.
            keyEvent?.Use();
            return true;
        }

        private static bool TryGetHeroSelect(out HeroSelectBhv heroSelect)
        {
            heroSelect = null;
            if (GameModeMgr.CurrentMode != GameModeType.HERO_SELECT)
            {
                return false;
            }

            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.MOUSE)
            {
                return false;
            }

            // Any screen object on top of the stack blocks the move, so focus is not pulled out
            // from under an overlay.
            if (IsScreenOnTop())
            {
                return false;
            }

            // An open inventory also blocks the move.
            if (SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false)
                && SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance(true) != null)
            {
                return false;
            }

            heroSelect = UnityEngine.Object.FindObjectOfType<HeroSelectBhv>();
            return heroSelect != null && heroSelect.gameObject.activeInHierarchy;
        }

        private static bool IsScreenOnTop()
        {
            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                return false;
            }

            ScreenStackBhv.ScreenOrderItem topMostScreenInstance = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            return topMostScreenInstance != null && topMostScreenInstance.m_screenObj != null;
        }

        private static bool IsHeroElement(GameObject selected)
        {
            // includeInactive true lets the parent search find the hero component on an inactive
            // ancestor, so any control nested in a hero element counts.
            return selected != null && selected.GetComponentInParent<HeroSelectActorUIBhv>(true) != null;
        }

        private static HeroSelectActorUIBhv FindFirstHeroElement(HeroSelectBhv heroSelect)
        {
            // GetComponentsInChildren returns components in hierarchy order, so the first
            // qualifying element in that order wins. Roster slots are skipped, so focus lands on a
            // hero option rather than a roster entry.
            HeroSelectActorUIBhv[] componentsInChildren = heroSelect.GetComponentsInChildren<HeroSelectActorUIBhv>(true);
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                HeroSelectActorUIBhv candidate = componentsInChildren[i];
                if (candidate == null || candidate.IsRosterSlot || !candidate.gameObject.activeInHierarchy)
                {
                    continue;
                }

                Selectable selectable = candidate.GetComponent<Selectable>();
                if (selectable != null && selectable.enabled && selectable.IsInteractable())
                {
                    return candidate;
                }
            }

            return null;
        }

        /// <summary>
        /// Only KeyDown counts; KeyUp, non-key events and any other key return false.
        /// </summary>
        private static bool IsNavigationKey(UnityEngine.Event keyEvent)
        {
            if (keyEvent == null || keyEvent.type != UnityEngine.EventType.KeyDown)
            {
                return false;
            }

            return keyEvent.keyCode == UnityEngine.KeyCode.UpArrow
                || keyEvent.keyCode == UnityEngine.KeyCode.DownArrow
                || keyEvent.keyCode == UnityEngine.KeyCode.LeftArrow
                || keyEvent.keyCode == UnityEngine.KeyCode.RightArrow
                || keyEvent.keyCode == UnityEngine.KeyCode.W
                || keyEvent.keyCode == UnityEngine.KeyCode.A
                || keyEvent.keyCode == UnityEngine.KeyCode.S
                || keyEvent.keyCode == UnityEngine.KeyCode.D;
        }

        /// <summary>
        /// Same root-first path format as the focus controller's Describe, used here only for the
        /// log line.
        /// </summary>
        private static string DescribePath(Transform target)
        {
            if (target == null)
            {
                return StringTable.CachedText289();
            }

            string text = target.name;
            Transform parent = target.parent;
            while (parent != null)
            {
                text = parent.name + StringTable.CachedText75() + text;
                parent = parent.parent;
            }

            return text;
        }
    }
}
