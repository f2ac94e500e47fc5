/*
 * Turns an action label and up to two binding names into one localized spoken phrase, choosing the
 * format by how many bindings remain after cleaning.
 */
using System.Collections.Generic;
using App.Text;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;

namespace Dd2Accessibility.UI
{
    public static class OptionsKeyBindingRowSpeech
    {
        public static string Build(string actionLabel, string firstBinding, string secondBinding)
        {
            string label = TextSanitizer.ForLog(actionLabel);
            // A blank label gives empty output even when bindings exist.
            if (string.IsNullOrWhiteSpace(label))
            {
                return string.Empty;
            }

            // Blank bindings are dropped, so a blank first binding with a present second binding
            // uses the one-binding format with the second binding.
            List<string> bindings = new List<string>();
            AddIfPresent(bindings, firstBinding);
            AddIfPresent(bindings, secondBinding);

            if (bindings.Count == 2)
            {
                return Loc.Get(StringTable.aeB(), label, bindings[0], bindings[1]);
            }

            if (bindings.Count == 1)
            {
                return Loc.Get(StringTable.aeb(), label, bindings[0]);
            }

            // With no bindings, the cleaned label is returned on its own.
            return label;
        }

        private static void AddIfPresent(List<string> bindings, string binding)
        {
            string cleaned = TextSanitizer.ForLog(binding);
            if (!string.IsNullOrWhiteSpace(cleaned))
            {
                bindings.Add(cleaned);
            }
        }
    }
}
