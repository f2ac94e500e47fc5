/*
 * Works out a spoken label for the selected UI object in two stages. If the object sits under a
 * name-entry widget and is its text field, its confirm button or a child of either, the typed name
 * is returned. Otherwise an enclosing main menu is looked up, and its new, load and delete save
 * buttons map to localized titles. The game components' private fields are read by reflection
 * through Harmony's AccessTools, so a field that cannot be found just yields null and an empty
 * label.
 */
using Assets.Code.Kingdom.UI;
using Assets.Code.Locale;
using HarmonyLib;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace KingdomAccessibility
{
    internal static class ButtonLabelResolver
    {
        /// <summary>
        /// An empty result means no label, never null from the checks here. The name-entry check
        /// runs first, so an object that qualifies for both gets the typed name. The button checks
        /// run in the order new, load, delete, and the first match wins.
        /// </summary>
        public static string GetElementLabel(GameObject selectedObject)
        {
            if (selectedObject == null)
            {
                return string.Empty;
            }

            string saveNameText = GetFocusedSaveNameText(selectedObject);
            // A blank or whitespace-only typed name falls through to the menu button checks
            // instead of being spoken.
            if (!string.IsNullOrWhiteSpace(saveNameText))
            {
                return saveNameText;
            }

            // The true argument includes inactive ancestors in the search.
            KingdomMainMenuUIBhv mainMenu = selectedObject.GetComponentInParent<KingdomMainMenuUIBhv>(true);
            if (mainMenu == null)
            {
                return string.Empty;
            }

            if (TargetMatches(selectedObject, mainMenu, Names.NewSaveButtonField))
            {
                return Localize(Names.NewSaveTitle);
            }

            if (TargetMatches(selectedObject, mainMenu, Names.LoadSaveButtonField))
            {
                return Localize(Names.LoadSaveTitle);
            }

            if (TargetMatches(selectedObject, mainMenu, Names.DeleteSaveButtonField))
            {
                return Localize(Names.DeleteSaveTitle);
            }

            return string.Empty;
        }

        /// <summary>
        /// Finds the name-input component among the object's ancestors. It returns the field text
        /// only when the selection is the field, the confirm button or a descendant of either, so
        /// focusing the confirm button speaks the name being confirmed.
        /// </summary>
        private static string GetFocusedSaveNameText(GameObject selectedObject)
        {
            KingdomSelectNameInputBhv nameInput =
                selectedObject.GetComponentInParent<KingdomSelectNameInputBhv>(true);
            if (nameInput == null)
            {
                return string.Empty;
            }

            TMP_InputField nameField = GetRequiredMember<TMP_InputField>(
                nameInput,
                Names.TextInputField);
            GameObject nameConfirmButton = GetRequiredMember<GameObject>(
                nameInput,
                Names.TextInputConfirmButton);

            bool selectedConfirmButton = IsSelectedTargetOrChild(selectedObject, nameConfirmButton);
            // The field is null-checked before gameObject is read, because the reflected value can
            // be missing.
            bool selectedNameField = nameField != null &&
                IsSelectedTargetOrChild(selectedObject, nameField.gameObject);
            if (!selectedConfirmButton && !selectedNameField)
            {
                return string.Empty;
            }

            return nameField == null ? string.Empty : nameField.text;
        }

        /// <summary>
        /// True for the target itself or any descendant at any depth; any null argument gives
        /// false.
        /// </summary>
        private static bool IsSelectedTargetOrChild(GameObject selectedObject, GameObject target)
        {
            return selectedObject != null && target != null && selectedObject.transform != null &&
                (selectedObject == target || selectedObject.transform.IsChildOf(target.transform));
        }

        /// <summary>
        /// Same test as IsSelectedTargetOrChild, but against a Button read from the menu's private
        /// field; a missing field or a non-Button value gives false.
        /// </summary>
        private static bool TargetMatches(
            GameObject selectedObject,
            KingdomMainMenuUIBhv mainMenu,
            string fieldName)
        {
            Button target = GetRequiredMember<Button>(mainMenu, fieldName);
            return target != null && selectedObject.transform != null &&
                (selectedObject == target.gameObject ||
                    selectedObject.transform.IsChildOf(target.transform));
        }

        /// <summary>
        /// Reads an instance field by name from the object's runtime type and casts it with as, so
        /// a missing field, a null value or a value of another type all give null.
        /// </summary>
        private static T GetRequiredMember<T>(object target, string name)
            where T : class
        {
            if (target == null)
            {
                return null;
            }

            Type ownerType = target.GetType();
            var field = AccessTools.Field(ownerType, name);
            if (field != null)
            {
                return field.GetValue(target) as T;
            }

            return null;
        }

        /// <summary>
        /// Returns empty while no Localization instance is available.
        /// </summary>
        private static string Localize(string stringId)
        {
            Localization localization;
            return Localization.TryGetInstance(out localization) ?
                localization.GetString(stringId) : string.Empty;
        }

        /// <summary>
        /// Private field names read by reflection, plus localization string ids.
        /// </summary>
        private static class Names
        {
            public const string LoadSaveButtonField = "m_loadSaveBtn";
            public const string NewSaveButtonField = "m_btNewSave";
            public const string DeleteSaveButtonField = "m_btDeleteSave";
            public const string LoadSaveTitle = "kingdom_mainmenu_load_save_button_title";
            public const string NewSaveTitle = "kingdom_mainmenu_main_page_item_title_new_save";
            public const string DeleteSaveTitle = "kingdom_mainmenu_delete_save_button_title";
            public const string TextInputField = "m_txtInput";
            public const string TextInputConfirmButton = "m_btConfirm";
        }
    }
}
