/*
 * Builds the spoken text for one key-binding row. The target object is mapped to its nearest
 * RebindInputActionBhv ancestor, and the row's label and two bindings are read by key from a
 * DataContextBhv. When the label is blank, the row's visible text components supply the missing
 * values. The strings then go to OptionsKeyBindingRowSpeech.Build, which returns empty when no
 * label is found.
 */
using App.Text;
using Assets.Code.Data;
using Assets.Code.UI.Options;
using Dd2Accessibility.UI;
using TMPro;
using UnityEngine;

namespace Accessibility.ScreenNavigation
{
    internal static class KeyBindingRowReader
    {
        public static string ReadRowSpeechFromObject(GameObject target)
        {
            RebindInputActionBhv row = target == null ? null : target.GetComponentInParent<RebindInputActionBhv>(true);
            return ReadKeyBindingRow(row);
        }

        public static string ReadKeyBindingRow(RebindInputActionBhv row)
        {
            if (row == null)
            {
                return string.Empty;
            }

            // The context is looked for on the row first and then among its children, inactive
            // ones included.
            DataContextBhv context = row.GetComponent<DataContextBhv>() ?? row.GetComponentInChildren<DataContextBhv>(true);
            string label = GetContextValue(context, StringTable.aeC());
            string firstBinding = GetContextValue(context, StringTable.aec());
            string secondBinding = GetContextValue(context, StringTable.aeD());
            // The fallback runs only when the label is blank; a label taken from the context
            // leaves any blank bindings blank.
            if (string.IsNullOrWhiteSpace(label))
            {
                TMP_Text[] texts = row.GetComponentsInChildren<TMP_Text>(true);
                if (texts.Length > 0)
                {
                    // Visible texts are taken in hierarchy order: the first becomes the label, and
                    // the second and third fill only the bindings the context left blank.
                    label = GetVisibleText(texts, 0);
                    firstBinding = string.IsNullOrWhiteSpace(firstBinding) ? GetVisibleText(texts, 1) : firstBinding;
                    secondBinding = string.IsNullOrWhiteSpace(secondBinding) ? GetVisibleText(texts, 2) : secondBinding;
                }
            }

            return OptionsKeyBindingRowSpeech.Build(label, firstBinding, secondBinding);
        }

        private static string GetContextValue(DataContextBhv context, string key)
        {
            return context == null ? string.Empty : context.GetStringValue(key);
        }

        private static string GetVisibleText(TMP_Text[] texts, int index)
        {
            // The index counts visible texts only. Example: texts that are hidden, Jump, empty and
            // Space give Jump for index 0 and Space for index 1; an index past the end gives
            // empty.
            int visibleIndex = 0;
            for (int i = 0; i < texts.Length; i++)
            {
                TMP_Text text = texts[i];
                if (text == null || !text.gameObject.activeInHierarchy || !text.enabled || string.IsNullOrWhiteSpace(text.text))
                {
                    continue;
                }

                if (visibleIndex == index)
                {
                    return text.text;
                }

                visibleIndex++;
            }

            return string.Empty;
        }
    }
}
