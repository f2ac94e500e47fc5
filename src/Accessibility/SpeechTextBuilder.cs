/*
 * Joins title, description and prompt, in that order, through CharacterSheetTargetSpeech.Build.
 */
using Dd2Accessibility.UI;

namespace Accessibility
{
    internal static class SpeechTextBuilder
    {
        internal static string BuildCharacterSpeech(string title, string description, string prompt)
        {
            return CharacterSheetTargetSpeech.Build(new string[] { title, description, prompt });
        }
    }
}
