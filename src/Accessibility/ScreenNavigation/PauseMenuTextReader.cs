/*
 * Produces a spoken label for a pause-menu element. ReadPauseMenuButton first requires the target
 * to sit under a PauseMenuUiControllerBhv, then takes the first active, enabled TMP text beneath
 * it and localizes that text when it is a key. Only when no such text gives a label does it fall
 * back to the profile button. That button is recognized by a persistent onClick entry aimed at the
 * controller, and its label is read from the controller's data context, which is reached by
 * reflection. Missing pieces along any of these steps give an empty string.
 */
namespace Accessibility.ScreenNavigation
{
    internal static class PauseMenuTextReader
    {
        private const string DataContextFieldName = "m_dataContextBhv";
        private const string ProfileNameKey = "profile_name";
        private const string ProfileButtonMethodName = "OnProfileButtonPress";

        /// <summary>
        /// Resolved once, when the class is first used. The value is null if Harmony cannot find
        /// the field, and GetDataContext checks for that before each use.
        /// </summary>
        private static readonly System.Reflection.FieldInfo DataContextField =
            HarmonyLib.AccessTools.Field(typeof(Assets.Code.UI.Controllers.PauseMenuUiControllerBhv), global::App.Text.StringTable.CachedText231());

        public static string ReadPauseMenuButton(UnityEngine.GameObject target)
        {
            if (target == null)
            {
                return string.Empty;
            }

            // Passing true also finds a controller on an inactive parent. Without a controller the
            // element is not treated as part of the pause menu, and nothing is read.
            var controller = target.GetComponentInParent<Assets.Code.UI.Controllers.PauseMenuUiControllerBhv>(true);
            if (controller == null)
            {
                return string.Empty;
            }

            // The search includes the target itself and its inactive children, and the first
            // non-blank label wins, so a button with several texts is named by the first usable
            // one Unity returns.
            foreach (var textComponent in target.GetComponentsInChildren<TMPro.TMP_Text>(true))
            {
                // Inactive or disabled texts are skipped even though the search included them, so
                // hidden labels are never spoken.
                if (textComponent == null || !textComponent.gameObject.activeInHierarchy || !textComponent.enabled)
                {
                    continue;
                }

                var label = LocalizeText(textComponent.text);
                if (!string.IsNullOrWhiteSpace(label))
                {
                    return label;
                }
            }

            // Reached only when no visible text produced a label, for example on a button that
            // shows only an icon.
            return ReadProfileButtonText(controller, target);
        }

        private static string ReadProfileButtonText(
            Assets.Code.UI.Controllers.PauseMenuUiControllerBhv controller,
            UnityEngine.GameObject target)
        {
            if (!IsProfileButton(controller, target))
            {
                return string.Empty;
            }

            var dataContext = GetDataContext(controller);
            if (dataContext == null)
            {
                return string.Empty;
            }

            return Dd2Accessibility.Text.TextSanitizer.ForLog(dataContext.GetStringValue(global::App.Text.StringTable.afS()));
        }

        private static bool IsProfileButton(
            Assets.Code.UI.Controllers.PauseMenuUiControllerBhv controller,
            UnityEngine.GameObject target)
        {
            // The Button may sit on the target or on an ancestor. It must also lie inside the
            // controller's hierarchy, so that a button belonging to another menu is not matched.
            var button = target.GetComponent<UnityEngine.UI.Button>() ?? target.GetComponentInParent<UnityEngine.UI.Button>(true);
            if (button == null || !button.transform.IsChildOf(controller.transform))
            {
                return false;
            }

            // Only persistent, inspector-assigned listeners are examined; listeners added at
            // runtime with AddListener are not counted by GetPersistentEventCount.
            var count = button.onClick.GetPersistentEventCount();
            for (var index = 0; index < count; index++)
            {
                // A match needs both the controller as the listener's target and the exact method
                // name, compared ordinally.
                if (button.onClick.GetPersistentTarget(index) == controller &&
                    string.Equals(
                        button.onClick.GetPersistentMethodName(index),
                        global::App.Text.StringTable.afs(),
                        System.StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        private static Assets.Code.Data.DataContextBhv GetDataContext(
            Assets.Code.UI.Controllers.PauseMenuUiControllerBhv controller)
        {
            if (DataContextField == null)
            {
                global::Diagnostics.ModLog.LogWarning2(global::App.Text.StringTable.afT());
                return null;
            }

            // A reflection error is logged with the exception type and message and turned into
            // null, so a failed read ends in an empty label instead of an exception.
            try
            {
                return DataContextField.GetValue(controller) as Assets.Code.Data.DataContextBhv;
            }
            catch (System.Exception ex)
            {
                global::Diagnostics.ModLog.LogWarning2(global::App.Text.StringTable.aft() + ex.GetType().Name + global::App.Text.StringTable.CachedText229() + ex.Message);
                return null;
            }
        }

        private static string LocalizeText(string text)
        {
            // The sanitized text serves both as the localization key and as the fallback label.
            var sanitized = Dd2Accessibility.Text.TextSanitizer.ForLog(text);
            if (string.IsNullOrWhiteSpace(sanitized))
            {
                return string.Empty;
            }

            var localized = TryLocalize(sanitized);
            if (!string.IsNullOrWhiteSpace(localized))
            {
                return Dd2Accessibility.Text.TextSanitizer.ForLog(localized);
            }

            return sanitized;
        }

        /// <summary>
        /// Returns empty when no Localization instance exists, when the lookup is blank, or when
        /// the lookup equals the key, which is treated as untranslated. Example: text "menu_resume"
        /// with no entry gives empty here, so LocalizeText keeps "menu_resume" itself.
        /// </summary>
        private static string TryLocalize(string key)
        {
            if (string.IsNullOrWhiteSpace(key) ||
                !Assets.Code.Utils.Singleton<Assets.Code.Locale.Localization>.TryGetInstance(out var localization))
            {
                return string.Empty;
            }

            var localized = localization.TryGetString(key, false);
            if (string.IsNullOrWhiteSpace(localized) || localized == key)
            {
                return string.Empty;
            }

            return localized;
        }
    }
}
