/*
 * Moves keyboard focus onto suitable controls in the kingdom main menu, the main menu screen and
 * kingdom name entry. Each public method first requires the target object to be active and
 * InputSystemBhv to report KEY_BINDS as the active device. It then reads fields of the game's UI
 * behaviours by name through Harmony's AccessTools, checks that the found control is active and
 * interactable, logs its hierarchy path and selects it through the current EventSystem. The
 * name-entry methods also rewire explicit up/down navigation among the input field, start button
 * and cancel button before selecting.
 */
using System.Reflection;
using App.Text;
using Assets.Code.Inputs;
using Assets.Code.Kingdom.UI;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Diagnostics;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KingdomAccessibility
{
    internal static class MenuFocusHelper
    {
        public static void FocusMainMenu(KingdomMainMenuUIBhv menuBehaviour)
        {
            if (!IsActiveSnapshot(menuBehaviour == null ? null : menuBehaviour.gameObject))
            {
                return;
            }

            EventSystem currentEventSystem = EventSystem.current;
            if (currentEventSystem == null)
            {
                ModLog.LogNotice(StringTable.Text2522());
                return;
            }

            // An existing active selection inside the menu is kept, so this only steps in when
            // focus is missing, inactive or elsewhere.
            GameObject currentSelectedGameObject = currentEventSystem.currentSelectedGameObject;
            if (currentSelectedGameObject != null &&
                currentSelectedGameObject.activeInHierarchy &&
                IsChildOf(currentSelectedGameObject, menuBehaviour.gameObject))
            {
                return;
            }

            Button startButton = ResolveStartButton(menuBehaviour);
            if (startButton == null)
            {
                ModLog.LogNotice(StringTable.Text2523());
                return;
            }

            ModLog.LogNotice(StringTable.Text2524() + GetHierarchyPath(startButton.transform));
            currentEventSystem.SetSelectedGameObject(startButton.gameObject);
        }

        public static void FocusMainMenu(KingdomMainMenuUIBhv menuBehaviour, bool isAlreadyActive)
        {
            if (!isAlreadyActive)
            {
                FocusMainMenu(menuBehaviour);
            }
        }

        public static void FocusMainMenuScreen(MainMenuUiScreenBhv screenBehaviour)
        {
            if (!IsActiveSnapshot(screenBehaviour == null ? null : screenBehaviour.gameObject))
            {
                return;
            }

            EventSystem currentEventSystem = EventSystem.current;
            if (currentEventSystem == null)
            {
                ModLog.LogNotice(StringTable.Text2525());
                return;
            }

            // The portrait must carry its Selectable on the object itself, unlike the name-entry
            // lookups that also search children.
            GameObject portrait = ReadField<GameObject>(screenBehaviour, StringTable.Text2526());
            if (!IsUsableSelectable(portrait == null ? null : portrait.GetComponent<Selectable>()))
            {
                ModLog.LogNotice(StringTable.Text2527());
                return;
            }

            // Reselecting is skipped only when the portrait is already the selection and is
            // active.
            if (currentEventSystem.currentSelectedGameObject == portrait && portrait.activeInHierarchy)
            {
                return;
            }

            ModLog.LogNotice(StringTable.Text2528() + GetHierarchyPath(portrait.transform));
            currentEventSystem.SetSelectedGameObject(portrait);
        }

        public static void FocusNameInput(KingdomSelectNameInputBhv inputBehaviour)
        {
            if (!IsActiveSnapshot(inputBehaviour == null ? null : inputBehaviour.gameObject))
            {
                return;
            }

            // Navigation is rewired on every call, before the event-system check, so the links are
            // set even when nothing can be selected yet.
            ConfigureSelectNameNavigation(inputBehaviour);
            EventSystem currentEventSystem = EventSystem.current;
            if (currentEventSystem == null)
            {
                ModLog.LogNotice(StringTable.Text2529());
                return;
            }

            // Any current selection under the name input behaviour's object counts as already
            // focused and is left alone.
            if (IsChildOf(currentEventSystem.currentSelectedGameObject, inputBehaviour.gameObject))
            {
                return;
            }

            Selectable target = ResolveSelectNameSelectable(inputBehaviour);
            if (target == null)
            {
                ModLog.LogNotice(StringTable.Text2530());
                return;
            }

            ModLog.LogNotice(StringTable.Text2531() + GetHierarchyPath(target.transform));
            currentEventSystem.SetSelectedGameObject(target.gameObject);
        }

        /// <summary>
        /// Same as FocusNameInput; its already-focused check keeps repeated calls from moving the
        /// selection.
        /// </summary>
        public static void RefocusNameInput(KingdomSelectNameInputBhv inputBehaviour)
        {
            FocusNameInput(inputBehaviour);
        }

        public static void FocusNameInputConfirm(KingdomSelectNameInputBhv inputBehaviour)
        {
            if (!IsActiveSnapshot(inputBehaviour == null ? null : inputBehaviour.gameObject))
            {
                return;
            }

            ConfigureSelectNameNavigation(inputBehaviour);
            // Unlike FocusNameInput, this selects the start button even when something inside the
            // form is already selected.
            Selectable startButton = ResolveSelectSelectable(
                ReadField<GameObject>(inputBehaviour, StringTable.Text2442()));
            EventSystem currentEventSystem = EventSystem.current;
            if (currentEventSystem == null || !IsUsableSelectable(startButton))
            {
                ModLog.LogNotice(StringTable.Text2532());
                return;
            }

            ModLog.LogNotice(StringTable.Text2533() + GetHierarchyPath(startButton.transform));
            currentEventSystem.SetSelectedGameObject(startButton.gameObject);
        }

        /// <summary>
        /// Builds a vertical three-way cycle: input goes up to cancel and down to start, start goes
        /// up to input and down to cancel, and cancel goes up to start and down to input. The
        /// cancel control is read from the parent KingdomCreationFlowBhv. Without that parent,
        /// ReadField returns null and the links to cancel are cleared.
        /// </summary>
        private static void ConfigureSelectNameNavigation(KingdomSelectNameInputBhv inputBehaviour)
        {
            if (inputBehaviour == null)
            {
                return;
            }

            Selectable inputSelectable = ResolveSelectSelectable(
                ReadField<GameObject>(inputBehaviour, StringTable.Text2521()));
            Selectable startSelectable = ResolveSelectSelectable(
                ReadField<GameObject>(inputBehaviour, StringTable.Text2442()));
            KingdomCreationFlowBhv flowBehaviour = inputBehaviour.GetComponentInParent<KingdomCreationFlowBhv>();
            Selectable cancelSelectable = ResolveSelectSelectable(
                ReadField<GameObject>(flowBehaviour, StringTable.Text2446()));

            ConfigureSelectNameSelectableNavigation(inputSelectable, cancelSelectable, startSelectable);
            ConfigureSelectNameSelectableNavigation(startSelectable, inputSelectable, cancelSelectable);
            ConfigureSelectNameSelectableNavigation(cancelSelectable, startSelectable, inputSelectable);
        }

        private static void ConfigureSelectNameSelectableNavigation(
            Selectable selectable,
            Selectable up,
            Selectable down)
        {
            // Inactive or missing controls are left untouched and are never used as link targets;
            // interactability is not required here.
            if (!IsScoped(selectable))
            {
                return;
            }

            Navigation navigation = selectable.navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = IsScoped(up) ? up : null;
            navigation.selectOnDown = IsScoped(down) ? down : null;
            navigation.selectOnLeft = null;
            navigation.selectOnRight = null;
            // Selectable.navigation returns a struct copy, so the edited value must be assigned
            // back for the change to take effect.
            selectable.navigation = navigation;
        }

        /// <summary>
        /// Focus changes happen only for keyboard-bound input. With any other active device, or no
        /// InputSystemBhv, every public focus method returns without acting.
        /// </summary>
        private static bool IsActiveSnapshot(GameObject gameObject)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return false;
            }

            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
            {
                return false;
            }

            return SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice ==
                InputSystemBhv.InputDevice.KEY_BINDS;
        }

        /// <summary>
        /// Tries three named button fields in order, then falls back to the first active,
        /// interactable Button among the menu's children, whose search also covers inactive ones.
        /// Returns null if none qualifies.
        /// </summary>
        private static Button ResolveStartButton(KingdomMainMenuUIBhv menuBehaviour)
        {
            Button startButton = ReadField<Button>(menuBehaviour, StringTable.Text2515());
            if (IsUsableSelectable(startButton))
            {
                return startButton;
            }

            Button startSelectButton = ReadField<Button>(menuBehaviour, StringTable.Text2517());
            if (IsUsableSelectable(startSelectButton))
            {
                return startSelectButton;
            }

            Button startBarButton = ReadField<Button>(menuBehaviour, StringTable.Text2519());
            if (IsUsableSelectable(startBarButton))
            {
                return startBarButton;
            }

            Button[] allButtons = menuBehaviour.GetComponentsInChildren<Button>(true);
            for (int index = 0; index < allButtons.Length; index++)
            {
                if (IsUsableSelectable(allButtons[index]))
                {
                    return allButtons[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Prefers a Selectable anywhere under the named GameObject field, then a TMP_InputField
        /// field, and returns null when neither is usable.
        /// </summary>
        private static Selectable ResolveSelectNameSelectable(KingdomSelectNameInputBhv inputBehaviour)
        {
            GameObject inputFieldObject = ReadField<GameObject>(
                inputBehaviour,
                StringTable.Text2521());
            if (inputFieldObject != null)
            {
                Selectable fieldSelectable = inputFieldObject.GetComponentInChildren<Selectable>(true);
                if (IsUsableSelectable(fieldSelectable))
                {
                    return fieldSelectable;
                }
            }

            TMPro.TMP_InputField tmpInputField = ReadField<TMPro.TMP_InputField>(
                inputBehaviour,
                StringTable.Text2520());
            return IsUsableSelectable(tmpInputField) ? tmpInputField : null;
        }

        /// <summary>
        /// Checks the object itself first, then its children including inactive ones; the result
        /// may still be inactive or not interactable.
        /// </summary>
        private static Selectable ResolveSelectSelectable(GameObject candidate)
        {
            if (candidate == null)
            {
                return null;
            }

            return candidate.GetComponent<Selectable>() ?? candidate.GetComponentInChildren<Selectable>(true);
        }

        /// <summary>
        /// Usable means active in the hierarchy and interactable. IsScoped below only requires
        /// active, so navigation links may point at controls that are currently disabled.
        /// </summary>
        private static bool IsUsableSelectable(Selectable selectable)
        {
            return selectable != null &&
                selectable.gameObject.activeInHierarchy &&
                selectable.IsInteractable();
        }

        private static bool IsScoped(Selectable selectable)
        {
            return selectable != null && selectable.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Reads a field by name from the owner's runtime type via AccessTools, which reaches
        /// non-public fields. Returns null when the owner is null, the field is not found, or its
        /// value is not a T.
        /// </summary>
        private static T ReadField<T>(object owner, string fieldName) where T : class
        {
            if (owner == null)
            {
                return null;
            }

            FieldInfo field = AccessTools.Field(owner.GetType(), fieldName);
            return field?.GetValue(owner) as T;
        }

        /// <summary>
        /// An object counts as a child of itself.
        /// </summary>
        private static bool IsChildOf(GameObject child, GameObject parent)
        {
            return child != null && parent != null &&
                (child == parent || child.transform.IsChildOf(parent.transform));
        }

        /// <summary>
        /// Builds a path from the root down by prepending each parent's name with a fixed
        /// separator: for start under menu under root, it yields root, menu and start joined in
        /// that order. A null transform gives a fixed string.
        /// </summary>
        private static string GetHierarchyPath(Transform transform)
        {
            if (transform == null)
            {
                return StringTable.CachedText289();
            }

            string path = transform.name;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + StringTable.CachedText75() + path;
            }

            return path;
        }
    }
}
