/*
 * Reports whether the EventSystem's selected object, or one of its parents, is a TMP or legacy
 * input field that is active, enabled and focused; the search also covers components on inactive
 * objects.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Diagnostics
{
    internal static class TextInputFocus
    {
        internal static bool IsTextFieldFocused()
        {
            EventSystem eventSystem = EventSystem.current;
            GameObject selected = eventSystem != null ? eventSystem.currentSelectedGameObject : null;
            if (selected == null)
                return false;

            TMP_InputField tmpField = selected.GetComponentInParent<TMP_InputField>(true);
            if (tmpField != null && tmpField.isActiveAndEnabled && tmpField.isFocused)
                return true;

            InputField uiField = selected.GetComponentInParent<InputField>(true);
            return uiField != null && uiField.isActiveAndEnabled && uiField.isFocused;
        }

        /// <summary>
        /// Only ever sets handled to true; if handled is already true, it stays true and the focus
        /// check is skipped.
        /// </summary>
        internal static void MarkIfTextFocused(ref bool handled)
        {
            if (!handled && IsTextFieldFocused())
                handled = true;
        }
    }
}
