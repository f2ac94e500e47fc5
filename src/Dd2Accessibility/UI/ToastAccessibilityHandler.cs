/*
 * Speaks tutorial and message toasts through the screen reader; both entry points share SpeakToast
 * with their own key path and event name. SpeakToast first asks ToastSpeechPolicy, which holds
 * toasts back while a story or a spoken subtitle is active. It then reads the text from the
 * toast's DataContextBhv, sanitizes it, and passes it through a RepeatedTextFilter keyed by the
 * toast object's instance id before speaking.
 */
using UnityEngine;
using Accessibility;
using AccessibilityAnnouncements;
using App.Text;
using Assets.Code.Data;
using Diagnostics;
using Dd2Accessibility.Services;

namespace Dd2Accessibility.UI
{
    public static class ToastAccessibilityHandler
    {
        private static readonly RepeatedTextFilter ToastThrottle = new RepeatedTextFilter();

        public static void HandleTutorialToastText(GameObject toastObject)
        {
            SpeakToast(toastObject, StringTable.ajg(), StringTable.ajH());
        }

        public static void HandleMessageToastText(GameObject toastObject)
        {
            SpeakToast(toastObject, StringTable.ajh(), StringTable.ajI());
        }

        private static void SpeakToast(GameObject toastObject, string toastLocKeyPath, string eventName)
        {
            if (!ToastSpeechPolicy.ShouldSpeak(StoryChoiceAnnouncer.IsStoryActive, SubtitleAccessibilityHandler.IsSubtitleActive))
            {
                ModLog.LogNotice(StringTable.aji() + eventName);
                return;
            }

            string toastText = ToastSpeechContent.Build(GetToastText(toastObject, toastLocKeyPath));
            if (string.IsNullOrWhiteSpace(toastText))
            {
                ModLog.LogWarning2(StringTable.ajJ() + eventName + StringTable.ajj() + toastLocKeyPath);
                return;
            }

            // A null toast object maps to id 0, so all such toasts share one filter key.
            int toastId = toastObject == null ? 0 : toastObject.GetInstanceID();
            // The filter judges a repeat from the id and text together; a rejected toast is logged
            // but not spoken.
            if (!ToastThrottle.TryAccept(toastId, toastText))
            {
                ModLog.LogNotice(StringTable.ajK() + eventName + StringTable.ajk() + toastText);
                return;
            }

            ModLog.LogNotice(StringTable.ajL() + eventName + StringTable.ajk() + toastText);
            ScreenReaderService.Say(toastText);
        }

        /// <summary>
        /// Returns empty text, after a warning, when the object or its DataContextBhv is missing.
        /// </summary>
        private static string GetToastText(GameObject toastObject, string toastLocKeyPath)
        {
            if (toastObject == null)
            {
                ModLog.LogWarning2(StringTable.ajl() + toastLocKeyPath + StringTable.ajM());
                return string.Empty;
            }

            DataContextBhv dataContextBhv = toastObject.GetComponent<DataContextBhv>();
            if (dataContextBhv == null)
            {
                ModLog.LogWarning2(StringTable.ajm() + toastLocKeyPath + StringTable.ajN() + ((UnityEngine.Object)toastObject).name);
                return string.Empty;
            }

            return dataContextBhv.GetStringValue(toastLocKeyPath);
        }
    }
}
