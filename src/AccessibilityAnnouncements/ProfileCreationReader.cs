/*
 * Makes the profile-creation name entry speak. AttachToWidget takes the widget's name input by
 * reflection, detaches the input's native submit from the widget's edit-name handler, and hooks a
 * value-changed listener that speaks each new name. Confirmation then comes from outside:
 * ActivateConfirmButton clicks the widget's Edit Name button, and FocusConfirmButton selects it.
 * These entry points share static fields holding the last attached widget, the last attached input
 * and the last spoken name. FindActiveWidget prefers the widget that owns the current selection
 * and falls back to the remembered one.
 */
namespace AccessibilityAnnouncements
{
    internal static class ProfileCreationReader
    {
        /// <summary>
        /// Both fields are looked up once by name. A null FieldInfo is logged by the matching
        /// getter below each time it is used.
        /// </summary>
        private static readonly System.Reflection.FieldInfo NameInputField =
            HarmonyLib.AccessTools.Field(typeof(Assets.Code.UI.Widgets.ProfileCreationWidgetBhv), "m_profileNameInput");

        private static readonly System.Reflection.FieldInfo EditNameButtonField =
            HarmonyLib.AccessTools.Field(typeof(Assets.Code.UI.Widgets.ProfileCreationWidgetBhv), "m_editNameButton");

        /// <summary>
        /// currentWidget and currentInput record the last attachment. currentInput lets a new
        /// attachment detach the old input and lets the listener ignore other inputs.
        /// </summary>
        private static Assets.Code.UI.Widgets.ProfileCreationWidgetBhv currentWidget;
        private static TMPro.TMP_InputField currentInput;
        /// <summary>
        /// Sanitized text last spoken, used to suppress repeats. It is seeded from the input's text
        /// on attach, so the existing name is not announced again.
        /// </summary>
        private static string lastSpokenName;

        internal static void AttachToWidget(Assets.Code.UI.Widgets.ProfileCreationWidgetBhv widget)
        {
            // When attachment is impossible, a warning is logged and a localized fallback line is
            // spoken, so the user still hears something.
            if (widget == null)
            {
                global::Diagnostics.ModLog.LogWarning2("ProfileCreationWidgetBhv was missing for edit name input.");
                Dd2Accessibility.Services.ScreenReaderService.Say(
                    Dd2Accessibility.Localization.Loc.Get("Profile Name Input Entry"));
                return;
            }

            var input = GetNameInput(widget);
            if (input == null)
            {
                global::Diagnostics.ModLog.LogWarning2("Profile name input field was missing.");
                Dd2Accessibility.Services.ScreenReaderService.Say(
                    Dd2Accessibility.Localization.Loc.Get("Profile Name Input Entry"));
                return;
            }

            // Switching to a new input removes the listener from the previous one, so the old
            // field no longer speaks.
            if (currentInput != null && currentInput != input)
            {
                currentInput.onValueChanged.RemoveListener(OnNameValueChanged);
            }

            currentWidget = widget;
            currentInput = input;
            lastSpokenName = Dd2Accessibility.Text.TextSanitizer.ForLog(input.text);

            // Taking the widget's handler off onSubmit stops the native submit; confirming is left
            // to ActivateConfirmButton.
            input.onSubmit.RemoveListener(widget.OnEditNameButtonPressed);
            // Removing the listener before adding it means attaching the same input twice still
            // registers it only once.
            input.onValueChanged.RemoveListener(OnNameValueChanged);
            input.onValueChanged.AddListener(OnNameValueChanged);

            global::Diagnostics.ModLog.LogNotice("Edit profile name input native submit moved to Dd2Accessibility confirm action.");
        }

        internal static bool ActivateConfirmButton()
        {
            var widget = FindActiveWidget();
            if (widget == null)
            {
                return false;
            }

            // While text is still being entered, the confirm is consumed without a click and true
            // is returned, as after a click.
            if (widget.IsInputtingText)
            {
                global::Diagnostics.ModLog.LogLabeled(
                    "EditName",
                    "Ignored Edit Name confirm while profile name entry is still open.");
                return true;
            }

            var button = GetEditNameButton(widget);
            // Even when the button is missing or unusable, the method speaks the fallback and
            // returns true. False comes only when no active widget exists.
            if (button == null || !button.IsActive() || !button.IsInteractable())
            {
                global::Diagnostics.ModLog.LogWarning2("Edit profile name button was missing or inactive.");
                Dd2Accessibility.Services.ScreenReaderService.Say(
                    Dd2Accessibility.Localization.Loc.Get("Profile Name Input Entry"));
                return true;
            }

            Assets.Code.Inputs.InputEventUtils.ExecuteButtonClick(
                button,
                UnityEngine.EventSystems.PointerEventData.InputButton.Left);
            global::Diagnostics.ModLog.LogLabeled("EditName", "Invoked Edit Name profile name entry.");
            return true;
        }

        internal static void FocusConfirmButton(Assets.Code.UI.Widgets.ProfileCreationWidgetBhv widget)
        {
            if (widget == null || !IsActive(widget))
            {
                return;
            }

            var button = GetEditNameButton(widget);
            if (button == null || !button.IsActive() || !button.IsInteractable())
            {
                return;
            }

            // Selection is skipped while the EventSystem is already changing its selection,
            // because Unity rejects a nested SetSelectedGameObject call.
            if (UnityEngine.EventSystems.EventSystem.current != null &&
                !UnityEngine.EventSystems.EventSystem.current.alreadySelecting)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(button.gameObject);
                global::Diagnostics.ModLog.LogNotice("Selected profile name Edit Name button for Dd2Accessibility Confirm.");
            }
        }

        private static void OnNameValueChanged(string value)
        {
            var widget = FindActiveWidget();
            // Changes are spoken only while the active widget reports text entry and only when
            // they come from the attached input.
            if (widget == null || !widget.IsInputtingText)
            {
                return;
            }

            var input = GetNameInput(widget);
            if (input == null || input != currentInput)
            {
                return;
            }

            var name = Dd2Accessibility.Text.TextSanitizer.ForLog(value);
            // Blank names and repeats of lastSpokenName stay silent. Example: typing "A" then "Al"
            // speaks "A" and then "Al", while a repeated event carrying "Al" says nothing.
            if (string.IsNullOrWhiteSpace(name) || name == lastSpokenName)
            {
                return;
            }

            lastSpokenName = name;
            Dd2Accessibility.Services.ScreenReaderService.Say(name);
        }

        private static Assets.Code.UI.Widgets.ProfileCreationWidgetBhv FindActiveWidget()
        {
            var eventSystem = UnityEngine.EventSystems.EventSystem.current;
            var selected = eventSystem == null ? null : eventSystem.currentSelectedGameObject;
            // Passing true also finds a widget on an inactive parent, which is why IsActive is
            // checked afterwards.
            var selectedWidget = selected == null
                ? null
                : selected.GetComponentInParent<Assets.Code.UI.Widgets.ProfileCreationWidgetBhv>(true);
            if (IsActive(selectedWidget))
            {
                return selectedWidget;
            }

            if (!IsActive(currentWidget))
            {
                return null;
            }

            return currentWidget;
        }

        private static bool IsActive(Assets.Code.UI.Widgets.ProfileCreationWidgetBhv widget)
        {
            // activeInHierarchy requires the widget's object and all of its parents to be active.
            return widget != null && widget.gameObject.activeInHierarchy;
        }

        private static TMPro.TMP_InputField GetNameInput(Assets.Code.UI.Widgets.ProfileCreationWidgetBhv widget)
        {
            if (widget == null || NameInputField == null)
            {
                global::Diagnostics.ModLog.LogWarning2("m_profileNameInput reflection failed.");
                return null;
            }

            // The as-cast gives null if the field holds another type, and that case is logged the
            // same way as a null field.
            var input = NameInputField.GetValue(widget) as TMPro.TMP_InputField;
            if (input == null)
            {
                global::Diagnostics.ModLog.LogWarning2("m_profileNameInput was null.");
            }

            return input;
        }

        private static UnityEngine.UI.Button GetEditNameButton(Assets.Code.UI.Widgets.ProfileCreationWidgetBhv widget)
        {
            if (widget == null || EditNameButtonField == null)
            {
                global::Diagnostics.ModLog.LogWarning2("m_editNameButton reflection failed.");
                return null;
            }

            var button = EditNameButtonField.GetValue(widget) as UnityEngine.UI.Button;
            if (button == null)
            {
                global::Diagnostics.ModLog.LogWarning2("m_editNameButton was null.");
            }

            return button;
        }
    }
}
