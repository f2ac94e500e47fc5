/*
 * Speaks screen-reader announcements for one open mod-options screen or mod-profile import screen,
 * and moves focus on it. OnScreenOpened records the topmost screen as screenRoot and sets the
 * isModScreen and isImportScreen flags, which the other entry points check before speaking;
 * OnScreenClosed and ResetState clear that state. Several entry points come in pairs: one captures
 * a snapshot before a game action and the other compares against it afterwards
 * (RefreshImportSaveSelection with AnnounceImportSaveSelection, SetFocusedImportMod with
 * AnnounceFocusedImportMod, SetFocusedProfile with the profile selected and deselected
 * announcers). Controls are told apart by the names of the persistent handler methods wired to
 * their Button or Toggle. All state is static, so only one screen is tracked at a time.
 */
using System.Collections.Generic;
using Assets.Code.UI;
using Assets.Code.UI.Mods;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.Localization;
using HarmonyLib;
using KingdomAccessibility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Accessibility.ScreenNavigation;

internal static class ModScreenAccessibility
{
    /// <summary>
    /// Method names compared with GetPersistentMethodName on Buttons and Toggles to tell what a
    /// control does. If a control's wired method has another name, HasPersistentHandler returns
    /// false and that control gets a different text, or none.
    /// </summary>
    private const string ArcDraggableSubmitMethodName = "OnDraggableSubmit";
    private const string ArcExpandButtonPressedMethodName = "OnExpandButtonPressed";
    private const string ArcEnableAllToggleMethodName = "OnEnableAllToggle";
    private const string ArcDisableAllToggleMethodName = "OnDisableAllToggle";
    private const string ArcCopyButtonPressedMethodName = "OnCopyButtonPressed";
    private const string ArcDeleteProfilePressedMethodName = "OnDeleteProfilePressed";
    private const string ArcEditNameButtonPressedMethodName = "OnEditNameButtonPressed";
    /// <summary>
    /// Holds each delegate instance added to a save-profile toggle together with its toggle, so
    /// RemoveProfileToggleListeners can detach exactly those instances.
    /// </summary>
    private static readonly List<ToggleListenerPair> toggleListeners = new List<ToggleListenerPair>();
    /// <summary>
    /// Filled by RefreshImportSaveSelection before an import, then read and cleared by
    /// AnnounceImportSaveSelection.
    /// </summary>
    private static readonly List<string> selectedProfileNames = new List<string>();
    /// <summary>
    /// Root of the tracked screen. While it is null, IsInsideActiveScreen and IsImportWidgetActive
    /// both return false, so nothing is announced.
    /// </summary>
    private static Transform screenRoot;
    /// <summary>
    /// Set from the widget components on the screen. Both flags can be true at once, and
    /// GetAnnouncementText then takes the mod-item path.
    /// </summary>
    private static bool isModScreen;
    private static bool isImportScreen;
    /// <summary>
    /// The item last entered. hoveredItemExited records whether its exit was already announced, so
    /// ClearHoveredModItem does not announce it again.
    /// </summary>
    private static ModItemBhv hoveredModItem;
    private static bool hoveredItemExited;
    /// <summary>
    /// Number of active import mod profiles before an import. AnnounceImportSaveSelection subtracts
    /// it from the count afterwards.
    /// </summary>
    private static int profileCountBefore;
    private static string deletedProfileName = string.Empty;
    /// <summary>
    /// Delete snapshot written by SetFocusedImportMod. A profileCountBeforeDelete of 0 means no
    /// snapshot, and AnnounceFocusedImportMod then speaks nothing.
    /// </summary>
    private static int profileCountBeforeDelete;
    private static int deletedProfileIndex;
    private static GameObject deletedProfileObject;
    /// <summary>
    /// The profile and its name captured before a rename, so the name can be compared after editing
    /// ends.
    /// </summary>
    private static ImportModProfileBhv editedProfile;
    private static string editedProfileName = string.Empty;

    /// <summary>
    /// Ignores screens that are not on top of the screen stack or that carry neither widget
    /// component. ResetState runs before the new root is stored because it nulls screenRoot and
    /// detaches listeners left from an earlier screen. After that the screen title is spoken and
    /// focus may be moved.
    /// </summary>
    internal static void OnScreenOpened(UiScreenBhv screen)
    {
        if (screen == null || !IsTopMostScreen(screen.gameObject))
        {
            return;
        }
        var modScreen = screen.GetComponent<ModScreenWidgetBhv>();
        var importWidget = screen.GetComponent<ModImportSaveWidgetBhv>();
        if (modScreen == null && importWidget == null)
        {
            return;
        }
        ResetState();
        screenRoot = screen.transform;
        isModScreen = modScreen != null;
        isImportScreen = importWidget != null;
        if (isImportScreen)
        {
            RegisterProfileToggleListeners(importWidget);
        }

        // The title key is chosen by whether the mod-screen component exists, so a screen carrying
        // both components is titled by the first key.
        Announce(GetGameText(modScreen != null ? Loc.Mods.ModOptionsVanilla : Loc.Mods.ModProfilesVanilla),
            Loc.Mods.ModScreenHasFocusVanilla);
        AutoFocus(screen.gameObject);
    }

    /// <summary>
    /// Only the screen stored as screenRoot clears the state; closing any other screen leaves
    /// tracking untouched.
    /// </summary>
    internal static void OnScreenClosed(UiScreenBhv screen)
    {
        if (screen == null || screenRoot == null || screen.transform != screenRoot)
        {
            return;
        }

        ModLog.LogNotice(Loc.Mods.ModScreenClosesVanilla);
        ResetState();
    }

    /// <summary>
    /// Returns empty for targets outside the tracked topmost screen, then builds the text from mod
    /// items or from profiles depending on isModScreen.
    /// </summary>
    internal static string GetAnnouncementText(GameObject target)
    {
        if (!IsInsideActiveScreen(target))
        {
            return string.Empty;
        }

        return isModScreen ? GetModItemText(target) : GetProfileText(target);
    }

    /// <summary>
    /// Speaks only when the current selection sits inside a Toggle that belongs to this item, so
    /// value changes made while focus is elsewhere stay silent.
    /// </summary>
    internal static void AnnounceModToggle(ModItemBhv item)
    {
        if (!isModScreen || item == null || !IsSelectionInside(item.transform))
        {
            return;
        }

        // IsSelectionInside has already confirmed that EventSystem.current and its selection are
        // non-null.
        var selectedToggle = EventSystem.current.currentSelectedGameObject.GetComponentInParent<Toggle>(true);
        if (selectedToggle == null || !selectedToggle.transform.IsChildOf(item.transform))
        {
            return;
        }

        Announce(SpeechFormatter.FormatTitleSpeech(item.ModName, item.IsOn), Loc.Mods.ModScreenHasFocusVanilla);
    }

    /// <summary>
    /// shouldAnnounce lets the caller silence the announcement without any other check.
    /// </summary>
    internal static void AnnounceAllToggle(bool isOn, bool shouldAnnounce)
    {
        if (!isModScreen || !shouldAnnounce)
        {
            return;
        }

        Announce(Loc.Get(isOn ? Loc.Mods.ModToggleOnVanilla : Loc.Mods.ModToggleOffVanilla),
            Loc.Mods.ModToggleChangedVanilla);
    }

    /// <summary>
    /// Uses the expanded description when it is not blank. The duplicate check tells
    /// FormatPairSpeech whether that text is already shown in a label, and it also picks which
    /// context goes to the log.
    /// </summary>
    internal static void AnnounceModItemStatus(ModItemBhv item)
    {
        if (!isModScreen || item == null || !IsSelectionInside(item.transform))
        {
            return;
        }

        var description = GetModDescription(item);
        var hasVisibleDuplicate = HasDuplicateVisibleText(item, description);
        Announce(SpeechFormatter.FormatPairSpeech(item.ModName, description, hasVisibleDuplicate), hasVisibleDuplicate
            ? Loc.Mods.ModScreenHasFocusVanilla
            : Loc.Mods.ModExpandedDescriptionVanilla);
    }

    /// <summary>
    /// Remembers the item so a later exit or ClearHoveredModItem can be matched to it.
    /// </summary>
    internal static void AnnounceItemEntered(ModItemBhv item)
    {
        if (!isModScreen || item == null)
        {
            return;
        }

        hoveredModItem = item;
        hoveredItemExited = false;
        Announce(Loc.Get(Loc.Mods.ModEnableAllVanilla, TextSanitizer.ForLog(item.ModName)),
            Loc.Mods.ModPlaceholderVanilla);
    }

    /// <summary>
    /// An exit from an item other than the one remembered is ignored, so an exit arriving late from
    /// an earlier item is not spoken.
    /// </summary>
    internal static void AnnounceItemExited(ModItemBhv item)
    {
        if (!isModScreen || item == null || item != hoveredModItem)
        {
            return;
        }

        hoveredItemExited = true;
        Announce(Loc.Get(Loc.Mods.ModEnabledAllVanilla, TextSanitizer.ForLog(item.ModName)),
            Loc.Mods.ModPlaceholderVanilla);
    }

    /// <summary>
    /// If the remembered item never received an exit, its exit message is spoken here before the
    /// item is forgotten.
    /// </summary>
    internal static void ClearHoveredModItem()
    {
        if (hoveredModItem == null)
        {
            return;
        }

        if (!hoveredItemExited)
        {
            Announce(Loc.Get(Loc.Mods.ModDisableAllVanilla, TextSanitizer.ForLog(hoveredModItem.ModName)),
                Loc.Mods.ModPlaceholderVanilla);
        }

        hoveredModItem = null;
        hoveredItemExited = false;
    }

    /// <summary>
    /// Clears the old snapshot first, so an inactive widget leaves an empty name list and a zero
    /// count. Only active, selected save profiles are recorded.
    /// </summary>
    internal static void RefreshImportSaveSelection(ModImportSaveWidgetBhv widget)
    {
        selectedProfileNames.Clear();
        profileCountBefore = 0;
        if (!IsImportWidgetActive(widget))
        {
            return;
        }

        profileCountBefore = GetActiveImportModProfiles(widget).Count;
        var saveProfiles = widget.GetComponentsInChildren<ImportSaveProfileBhv>(true);
        for (var i = 0; i < saveProfiles.Length; i++)
        {
            if (IsSaveProfileActive(saveProfiles[i]) && saveProfiles[i].IsSelected)
            {
                selectedProfileNames.Add(saveProfiles[i].ProfileInstance.GetName());
            }
        }
    }

    /// <summary>
    /// addedCount is the growth in active mod profiles; for example, 3 before and 5 now gives 2.
    /// Listeners are registered again so toggles present now are covered. The name list is cleared
    /// after speaking so it is used once.
    /// </summary>
    internal static void AnnounceImportSaveSelection(ModImportSaveWidgetBhv widget)
    {
        if (!IsImportWidgetActive(widget))
        {
            selectedProfileNames.Clear();
            return;
        }

        var addedCount = GetActiveImportModProfiles(widget).Count - profileCountBefore;
        RegisterProfileToggleListeners(widget);
        Announce(SpeechFormatter.FormatListSpeech(selectedProfileNames, addedCount), Loc.Mods.ModSelectionCountVanilla);
        selectedProfileNames.Clear();
    }

    /// <summary>
    /// Clears the previous snapshot, then records the profile count, the profile's position in the
    /// active list, its name and its object, for AnnounceFocusedImportMod to compare afterwards.
    /// </summary>
    internal static void SetFocusedImportMod(ModImportSaveWidgetBhv widget, ImportModProfileBhv profile)
    {
        deletedProfileName = string.Empty;
        profileCountBeforeDelete = 0;
        deletedProfileIndex = 0;
        deletedProfileObject = null;
        if (!IsImportWidgetActive(widget) || !IsImportModProfileActive(profile))
        {
            return;
        }

        var profiles = GetActiveImportModProfiles(widget);
        profileCountBeforeDelete = profiles.Count;
        deletedProfileIndex = profiles.IndexOf(profile);
        deletedProfileName = profile.ProfileInstance.GetName();
        deletedProfileObject = profile.gameObject;
    }

    /// <summary>
    /// There are three outcomes. A snapshot with one profile or fewer gives the last-profile
    /// message. A lower count now means the profile was deleted, so it is announced and focus
    /// moves; for example, 3 before and 2 now. An unchanged or higher count gives the canceled
    /// message. The snapshot is cleared in every case.
    /// </summary>
    internal static void AnnounceFocusedImportMod(ModImportSaveWidgetBhv widget)
    {
        if (!IsImportWidgetActive(widget) || profileCountBeforeDelete == 0)
        {
            ResetDeleteState();
            return;
        }

        var profileCount = GetActiveImportModProfiles(widget).Count;
        if (profileCountBeforeDelete <= 1)
        {
            Announce(Loc.Get(Loc.Mods.ModDeleteListLastProfileVanilla),
                Loc.Mods.ModDeletedProfileReselectVanilla);
        }
        else if (profileCount < profileCountBeforeDelete)
        {
            Announce(Loc.Get(Loc.Mods.ModDeletedProfileAnnouncementVanilla, TextSanitizer.ForLog(deletedProfileName)),
                Loc.Mods.ModProfileDeletedVanilla);
            FocusAfterDelete(widget, deletedProfileIndex, deletedProfileObject);
        }
        else
        {
            Announce(Loc.Get(Loc.Mods.ModDeleteCanceledVanilla), Loc.Mods.ModOptionsVanilla);
        }

        ResetDeleteState();
    }

    /// <summary>
    /// An inactive profile is stored as null, so the later selected and deselected calls match
    /// nothing.
    /// </summary>
    internal static void SetFocusedProfile(ImportModProfileBhv profile)
    {
        editedProfile = IsImportModProfileActive(profile) ? profile : null;
        editedProfileName = editedProfile == null ? string.Empty : editedProfile.ProfileInstance.GetName();
    }

    /// <summary>
    /// Speaks only for the profile captured by SetFocusedProfile, and only while the mouse is the
    /// active input device.
    /// </summary>
    internal static void AnnounceProfileSelected(ImportModProfileBhv profile)
    {
        if (!isImportScreen || profile == null || profile != editedProfile || !IsMouseInput())
        {
            return;
        }

        var labeledName = SpeechFormatter.JoinNames(GetGameText(AccessibilityTextConstants.Mods.LabelProfileName), editedProfileName);
        Announce(Loc.Get(Loc.Mods.ModEditNameInputOpenedVanilla, labeledName),
            Loc.Mods.ModEditNameVanilla);
    }

    /// <summary>
    /// Picks the kept or renamed key by an ordinal comparison with the name captured earlier, then
    /// clears the capture so a second deselect stays silent.
    /// </summary>
    internal static void AnnounceProfileDeselected(ImportModProfileBhv profile)
    {
        if (!isImportScreen || profile == null || profile != editedProfile || profile.ProfileInstance == null)
        {
            return;
        }

        var newName = profile.ProfileInstance.GetName();
        Announce(Loc.Get(string.Equals(editedProfileName, newName, System.StringComparison.Ordinal)
                ? Loc.Mods.ModProfileNameKeptVanilla
                : Loc.Mods.ModProfileRenamedVanilla,
            TextSanitizer.ForLog(newName)), Loc.Mods.ModProfileNameChangedVanilla);
        editedProfile = null;
        editedProfileName = string.Empty;
    }

    /// <summary>
    /// The checks run in order because one target can match several. First a Toggle inside the
    /// item, then a button wired to the expand handler, then any SelectableFunctionBhv in the item,
    /// which is the only case that includes metaData. Outside a mod item, the enable-all and
    /// disable-all toggles are matched by handler name. Anything else returns empty.
    /// </summary>
    private static string GetModItemText(GameObject target)
    {
        var item = target.GetComponentInParent<ModItemBhv>(true);
        if (item != null && item.gameObject.activeInHierarchy && item.data != null)
        {
            var itemToggle = target.GetComponentInParent<Toggle>(true);
            if (itemToggle != null && itemToggle.transform.IsChildOf(item.transform))
            {
                return SpeechFormatter.FormatItemSpeech(item.ModName, item.IsOn, string.Empty, string.Empty,
                    ModOptionsAnnouncementProfile.ImportedModExpandedSection);
            }

            if (HasPersistentHandler(target.GetComponentInParent<Button>(true), ArcExpandButtonPressedMethodName))
            {
                return SpeechFormatter.FormatItemSpeech(item.ModName, item.IsOn, string.Empty, item.data.description,
                    ModOptionsAnnouncementProfile.ImportedModExpandable);
            }

            if (target.GetComponentInParent<SelectableFunctionBhv>(true) != null)
            {
                return SpeechFormatter.FormatItemSpeech(item.ModName, item.IsOn, item.data.metaData, item.data.description,
                    ModOptionsAnnouncementProfile.ImportedModHeader);
            }
        }

        var toggle = target.GetComponentInParent<Toggle>(true);
        if (HasPersistentHandler(toggle, ArcEnableAllToggleMethodName))
        {
            return GetGameText(Loc.Mods.ModEnableAllButtonVanilla);
        }

        if (HasPersistentHandler(toggle, ArcDisableAllToggleMethodName))
        {
            return GetGameText(Loc.Mods.ModDisableAllButtonVanilla);
        }

        return string.Empty;
    }

    /// <summary>
    /// A save-profile row is read as a label, its name and its selected state. Inside a mod
    /// profile, targets within an input field return empty. Only the copy and edit-name buttons
    /// produce text, and the copy text is also told whether more than one active profile exists.
    /// </summary>
    private static string GetProfileText(GameObject target)
    {
        var saveProfile = target.GetComponentInParent<ImportSaveProfileBhv>(true);
        if (IsSaveProfileActive(saveProfile))
        {
            return SpeechFormatter.FormatCompareSpeech(GetGameText(AccessibilityTextConstants.Mods.LabelModProfile), saveProfile.ProfileInstance.GetName(),
                saveProfile.IsSelected);
        }

        var modProfile = target.GetComponentInParent<ImportModProfileBhv>(true);
        if (!IsImportModProfileActive(modProfile) || target.GetComponentInParent<TMP_InputField>(true) != null)
        {
            return string.Empty;
        }

        var button = target.GetComponentInParent<Button>(true);
        var profileName = modProfile.ProfileInstance.GetName();
        if (HasPersistentHandler(button, ArcCopyButtonPressedMethodName))
        {
            var widget = modProfile.GetComponentInParent<ModImportSaveWidgetBhv>(true);
            // GetComponentInParent may return null here, and GetActiveImportModProfiles then
            // returns an empty list, so the count check gives false.
            return SpeechFormatter.FormatLabeledSpeech(GetGameText(AccessibilityTextConstants.Mods.LabelModProfileCopy), profileName,
                GetActiveImportModProfiles(widget).Count > 1);
        }

        if (HasPersistentHandler(button, ArcEditNameButtonPressedMethodName))
        {
            return SpeechFormatter.JoinNames(GetGameText(AccessibilityTextConstants.Mods.LabelModProfileEditButton), profileName);
        }

        return string.Empty;
    }

    /// <summary>
    /// Only runs for mouse input. AnnounceGate decides from the current selection and from whether
    /// a target was found whether focus moves; when it allows, the target is selected and its
    /// hierarchy path is logged.
    /// </summary>
    private static void AutoFocus(GameObject screenObject)
    {
        if (!IsMouseInput())
        {
            return;
        }

        if (EventSystem.current == null)
        {
            ModLog.LogWarning2(ResourceLoggingStrings.ModAutoFocusMissingEventSystem);
            Announce(Loc.Get(Loc.Mods.ModAutoFocusMissingVanilla), Loc.Mods.ModAutoFocusMissingVanillaFollowUp);
            return;
        }

        var selected = EventSystem.current.currentSelectedGameObject;
        var hasSelection = selected != null;
        var selectionInside = hasSelection && selected.activeInHierarchy &&
                  (selected.transform == screenObject.transform || selected.transform.IsChildOf(screenObject.transform));
        var focusTarget = FindInitialFocusTarget(screenObject);
        if (!AnnounceGate.ShouldAnnounce(hasSelection, selectionInside, focusTarget != null))
        {
            return;
        }

        EventSystem.current.SetSelectedGameObject(focusTarget.gameObject);
        ModLog.LogNotice(ModScreenAutoFocusLogging.ModSelectionAnnouncementPrefix +
                 ModScreenAutoFocusLogging.ModAnnouncementSeparator +
                 GetTransformPath(focusTarget.transform));
    }

    /// <summary>
    /// On the import screen the order is: the first focusable control in the first active
    /// save-profile row, then the copy button of the first active mod profile, then the first
    /// focusable control anywhere on the screen. The mod screen goes straight to the last step.
    /// </summary>
    private static Selectable FindInitialFocusTarget(GameObject screenObject)
    {
        if (isImportScreen)
        {
            var saveProfiles = screenObject.GetComponentsInChildren<ImportSaveProfileBhv>(true);
            for (var i = 0; i < saveProfiles.Length; i++)
            {
                if (IsSaveProfileActive(saveProfiles[i]))
                {
                    var selectable = FindFirstSelectable(saveProfiles[i].gameObject);
                    if (selectable != null)
                    {
                        return selectable;
                    }
                }
            }

            var modProfiles = GetActiveImportModProfiles(screenObject.GetComponent<ModImportSaveWidgetBhv>());
            for (var i = 0; i < modProfiles.Count; i++)
            {
                var button = FindButtonWithHandler(modProfiles[i].gameObject, ArcCopyButtonPressedMethodName);
                if (IsFocusable(button))
                {
                    return button;
                }
            }
        }

        return FindFirstSelectable(screenObject);
    }

    /// <summary>
    /// Includes inactive children, so IsFocusable does the filtering. The first match in hierarchy
    /// order wins.
    /// </summary>
    private static Selectable FindFirstSelectable(GameObject root)
    {
        if (root == null)
        {
            return null;
        }

        var selectables = root.GetComponentsInChildren<Selectable>(true);
        for (var i = 0; i < selectables.Length; i++)
        {
            if (IsFocusable(selectables[i]))
            {
                return selectables[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Selectables whose navigation mode is None are excluded because Unity navigation cannot move
    /// onto them.
    /// </summary>
    private static bool IsFocusable(Selectable selectable)
    {
        return selectable != null && selectable.gameObject.activeInHierarchy && selectable.enabled && selectable.IsInteractable() &&
               selectable.navigation.mode != Navigation.Mode.None;
    }

    /// <summary>
    /// Existing listeners are removed first so repeated calls never stack duplicate handlers. Each
    /// active save profile gets its own binding object holding the profile and the first Toggle
    /// under it. That binding's method is the delegate that is added and stored for removal.
    /// </summary>
    private static void RegisterProfileToggleListeners(ModImportSaveWidgetBhv widget)
    {
        RemoveProfileToggleListeners();
        if (widget == null)
        {
            return;
        }

        var saveProfiles = widget.GetComponentsInChildren<ImportSaveProfileBhv>(true);
        for (var i = 0; i < saveProfiles.Length; i++)
        {
            var binding = new ProfileToggleBinding();
            binding.profile = saveProfiles[i];
            if (!IsSaveProfileActive(binding.profile))
            {
                continue;
            }

            binding.boundToggle = binding.profile.GetComponentInChildren<Toggle>(true);
            if (binding.boundToggle == null)
            {
                continue;
            }

            var listener = new UnityEngine.Events.UnityAction<bool>(binding.OnToggleChanged);
            binding.boundToggle.onValueChanged.AddListener(listener);
            toggleListeners.Add(new ToggleListenerPair(binding.boundToggle, listener));
        }
    }

    /// <summary>
    /// Speaks only when the changed toggle is the current selection, so value changes made while
    /// focus is on another control stay silent.
    /// </summary>
    private static void AnnounceProfileToggle(ImportSaveProfileBhv profile, Toggle toggle, bool isOn)
    {
        if (!isImportScreen || !IsSaveProfileActive(profile) || EventSystem.current == null ||
            EventSystem.current.currentSelectedGameObject != toggle.gameObject)
        {
            return;
        }

        Announce(SpeechFormatter.FormatCompareSpeech(GetGameText(AccessibilityTextConstants.Mods.LabelModProfileSelectCheckbox),
            profile.ProfileInstance.GetName(), isOn), Loc.Mods.ModProfileToggleAriaVanilla);
    }

    /// <summary>
    /// Destroyed toggles compare equal to null in Unity and are skipped. The list is emptied either
    /// way.
    /// </summary>
    private static void RemoveProfileToggleListeners()
    {
        for (var i = 0; i < toggleListeners.Count; i++)
        {
            var pair = toggleListeners[i];
            if (pair.Toggle != null)
            {
                pair.Toggle.onValueChanged.RemoveListener(pair.Listener);
            }
        }

        toggleListeners.Clear();
    }

    /// <summary>
    /// Leaves focus alone while the current selection is active and outside the deleted row; when
    /// there is no deleted object, any active selection counts. Otherwise it picks the row at the
    /// deleted index, clamped to the last row: with 3 rows and index 2 deleted, 2 remain and index
    /// 1 is used. Within that row the copy button is preferred, then any focusable control, then
    /// the widget's button wired to the draggable-submit handler.
    /// </summary>
    private static void FocusAfterDelete(ModImportSaveWidgetBhv widget, int deletedIndex, GameObject deletedObject)
    {
        if (EventSystem.current == null)
        {
            ModLog.LogWarning2(ResourceLoggingStrings.ModDeleteFallbackMissingEventSystem);
            Announce(Loc.Get(Loc.Mods.ModAutoFocusMissingVanilla), Loc.Mods.ModDeleteFallbackMissingVanilla);
            return;
        }

        var selected = EventSystem.current.currentSelectedGameObject;
        if (selected != null && selected.activeInHierarchy &&
            (deletedObject == null || selected.transform != deletedObject.transform && !selected.transform.IsChildOf(deletedObject.transform)))
        {
            return;
        }

        var profiles = GetActiveImportModProfiles(widget);
        Selectable focusTarget = null;
        if (profiles.Count > 0)
        {
            var index = deletedIndex < profiles.Count ? deletedIndex : profiles.Count - 1;
            focusTarget = FindButtonWithHandler(profiles[index].gameObject, ArcCopyButtonPressedMethodName);
            if (!IsFocusable(focusTarget))
            {
                focusTarget = FindFirstSelectable(profiles[index].gameObject);
            }
        }

        if (focusTarget == null)
        {
            focusTarget = FindButtonWithHandler(widget.gameObject, ArcDraggableSubmitMethodName);
        }

        if (!IsFocusable(focusTarget))
        {
            ModLog.LogWarning2(ResourceLoggingStrings.ModDeleteFallbackUnavailable);
            Announce(Loc.Get(Loc.Mods.ModAutoFocusMissingVanilla), Loc.Mods.ModDeleteFallbackUnavailableVanilla);
            return;
        }

        EventSystem.current.SetSelectedGameObject(focusTarget.gameObject);
        ModLog.LogNotice(ModScreenAutoFocusLogging.ModSelectionAnnouncementPrefix +
                 ModScreenAutoFocusLogging.ModAnnouncementSeparator +
                 GetTransformPath(focusTarget.transform));
    }

    /// <summary>
    /// Counts active, enabled TMP labels in the item whose sanitized, trimmed text equals the given
    /// text. When that text also equals the item's description, one match is not enough and two are
    /// needed. For example, a blank expanded description makes the description the text, so two
    /// matching labels are required.
    /// </summary>
    private static bool HasDuplicateVisibleText(ModItemBhv item, string text)
    {
        if (item == null || string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var sanitizedText = TextSanitizer.ForLog(text).Trim();
        var sanitizedDescription = item.data == null ? string.Empty : TextSanitizer.ForLog(item.data.description ?? string.Empty).Trim();
        var matchCount = 0;
        var labels = item.GetComponentsInChildren<TMP_Text>(true);
        for (var i = 0; i < labels.Length; i++)
        {
            if (labels[i] != null && labels[i].gameObject.activeInHierarchy && labels[i].enabled &&
                string.Equals(TextSanitizer.ForLog(labels[i].text).Trim(), sanitizedText, System.StringComparison.Ordinal))
            {
                matchCount++;
            }
        }

        return string.Equals(sanitizedText, sanitizedDescription, System.StringComparison.Ordinal) ? matchCount > 1 : matchCount > 0;
    }

    /// <summary>
    /// A blank expandedDescription falls back to the short description.
    /// </summary>
    private static string GetModDescription(ModItemBhv item)
    {
        if (item == null || item.data == null)
        {
            return string.Empty;
        }

        return string.IsNullOrWhiteSpace(item.data.expandedDescription)
            ? item.data.description
            : item.data.expandedDescription;
    }

    /// <summary>
    /// Only persistent listeners (those serialized on the component) are counted by
    /// GetPersistentEventCount. Listeners added at runtime with AddListener are not seen here.
    /// </summary>
    private static bool HasPersistentHandler(Toggle toggle, string methodName)
    {
        if (toggle == null || toggle.onValueChanged == null)
        {
            return false;
        }

        var count = toggle.onValueChanged.GetPersistentEventCount();
        for (var i = 0; i < count; i++)
        {
            if (toggle.onValueChanged.GetPersistentMethodName(i) == methodName)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same lookup as the Toggle overload, applied to a Button's onClick event.
    /// </summary>
    private static bool HasPersistentHandler(Button button, string methodName)
    {
        if (button == null || button.onClick == null)
        {
            return false;
        }

        var count = button.onClick.GetPersistentEventCount();
        for (var i = 0; i < count; i++)
        {
            if (button.onClick.GetPersistentMethodName(i) == methodName)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first active button in hierarchy order that has the handler. It does not check
    /// interactable state, so callers test the result with IsFocusable.
    /// </summary>
    private static Button FindButtonWithHandler(GameObject root, string methodName)
    {
        if (root == null)
        {
            return null;
        }

        var buttons = root.GetComponentsInChildren<Button>(true);
        for (var i = 0; i < buttons.Length; i++)
        {
            if (buttons[i].gameObject.activeInHierarchy && HasPersistentHandler(buttons[i], methodName))
            {
                return buttons[i];
            }
        }

        return null;
    }

    /// <summary>
    /// True when the selection is the root itself or any descendant of it.
    /// </summary>
    private static bool IsSelectionInside(Transform root)
    {
        if (root == null || EventSystem.current == null ||
            EventSystem.current.currentSelectedGameObject == null)
        {
            return false;
        }

        var selectedTransform = EventSystem.current.currentSelectedGameObject.transform;
        return selectedTransform == root || selectedTransform.IsChildOf(root);
    }

    /// <summary>
    /// Also requires the tracked screen to still be on top, so a screen opened above it silences
    /// announcements without clearing the state.
    /// </summary>
    private static bool IsInsideActiveScreen(GameObject target)
    {
        return target != null && target.activeInHierarchy && screenRoot != null && IsTopMostScreen(screenRoot.gameObject) &&
               (target.transform == screenRoot || target.transform.IsChildOf(screenRoot));
    }

    private static bool IsImportWidgetActive(ModImportSaveWidgetBhv widget)
    {
        return isImportScreen && widget != null && widget.gameObject.activeInHierarchy && screenRoot != null &&
               (widget.transform == screenRoot || widget.transform.IsChildOf(screenRoot));
    }

    /// <summary>
    /// An active row that has no ProfileInstance counts as inactive, which protects the later
    /// GetName calls.
    /// </summary>
    private static bool IsSaveProfileActive(ImportSaveProfileBhv profile)
    {
        return profile != null && profile.gameObject.activeInHierarchy && profile.ProfileInstance != null;
    }

    private static bool IsImportModProfileActive(ImportModProfileBhv profile)
    {
        return profile != null && profile.gameObject.activeInHierarchy && profile.ProfileInstance != null;
    }

    /// <summary>
    /// Builds a new list on each call. Its order follows the hierarchy, and that order is what the
    /// stored delete index refers to.
    /// </summary>
    private static List<ImportModProfileBhv> GetActiveImportModProfiles(ModImportSaveWidgetBhv widget)
    {
        var result = new List<ImportModProfileBhv>();
        if (widget == null)
        {
            return result;
        }

        var profiles = widget.GetComponentsInChildren<ImportModProfileBhv>(true);
        for (var i = 0; i < profiles.Length; i++)
        {
            if (IsImportModProfileActive(profiles[i]))
            {
                result.Add(profiles[i]);
            }
        }

        return result;
    }

    /// <summary>
    /// False when the input singleton does not exist yet.
    /// </summary>
    private static bool IsMouseInput()
    {
        return SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.HasInstance(false) &&
               SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.Instance.ActiveInputDevice ==
               Assets.Code.Inputs.InputSystemBhv.InputDevice.Mouse;
    }

    private static bool IsTopMostScreen(GameObject screenObject)
    {
        if (screenObject == null || !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
        {
            return false;
        }

        var topScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
        return topScreen != null && topScreen.m_screenObj == screenObject;
    }

    /// <summary>
    /// When the game localization singleton is unavailable, logs the missing key and returns a
    /// fixed mod string instead of the requested text.
    /// </summary>
    private static string GetGameText(string key)
    {
        Assets.Code.Locale.Localization localization;
        if (Singleton<Assets.Code.Locale.Localization>.TryGetInstance(out localization))
        {
            return localization.GetString(key, true);
        }

        ModLog.LogWarning2(ResourceLoggingStrings.ModDeleteMessageLocalizationUnavailablePrefix + key);
        return Loc.Get(Loc.Mods.ModNameVanilla);
    }

    /// <summary>
    /// The message is sanitized and trimmed. A blank message logs its context and speaks a fixed
    /// fallback string instead of nothing; otherwise the context appears only in the log line.
    /// </summary>
    private static void Announce(string message, string context)
    {
        var text = string.IsNullOrWhiteSpace(message) ? string.Empty : TextSanitizer.ForLog(message).Trim();
        if (string.IsNullOrWhiteSpace(text))
        {
            ModLog.LogWarning2(ModScreenAutoFocusLogging.EmptyAnnouncementLabelPrefix +
                      ModScreenAutoFocusLogging.AnnouncementLabelSeparator + context);
            Dd2Accessibility.Services.ScreenReaderService.Say(Loc.Get(Loc.Mods.ModScreenComposedVanilla));
            return;
        }

        ModLog.LogNotice(ModScreenAutoFocusLogging.ComposedAnnouncementPrefix +
                 ModScreenAutoFocusLogging.AnnouncementLabelSeparator + context +
                 ModScreenAutoFocusLogging.ComposedAnnouncementValueSeparator + text +
                 ModScreenAutoFocusLogging.ComposedAnnouncementSuffix);
        Dd2Accessibility.Services.ScreenReaderService.Say(text);
    }

    private static void ResetDeleteState()
    {
        deletedProfileName = string.Empty;
        profileCountBeforeDelete = 0;
        deletedProfileIndex = 0;
        deletedProfileObject = null;
    }

    /// <summary>
    /// Also detaches the toggle listeners, so none remain attached to a closed screen.
    /// </summary>
    private static void ResetState()
    {
        RemoveProfileToggleListeners();
        screenRoot = null;
        isModScreen = false;
        isImportScreen = false;
        hoveredModItem = null;
        hoveredItemExited = false;
        selectedProfileNames.Clear();
        profileCountBefore = 0;
        ResetDeleteState();
        editedProfile = null;
        editedProfileName = string.Empty;
    }

    /// <summary>
    /// Builds the path from the root down; for example, "Copy" under "Row" under "Canvas" gives
    /// "Canvas", "Row" and "Copy" joined by the separator.
    /// </summary>
    private static string GetTransformPath(Transform transform)
    {
        if (transform == null)
        {
            return ModScreenAutoFocusLogging.NullTransformPath;
        }

        var path = transform.name;
        var parent = transform.parent;
        while (parent != null)
        {
            path = parent.name + ModScreenAutoFocusLogging.TransformPathSeparator + path;
            parent = parent.parent;
        }

        return path;
    }

    /// <summary>
    /// Pairs a toggle with the exact delegate instance added to it, because RemoveListener only
    /// removes a matching delegate.
    /// </summary>
    private sealed class ToggleListenerPair
    {
        private readonly UnityEngine.Events.UnityAction<bool> listener;

        internal ToggleListenerPair(Toggle toggle, UnityEngine.Events.UnityAction<bool> listener)
        {
            Toggle = toggle;
            this.listener = listener;
        }

        internal Toggle Toggle { get; }

        internal UnityEngine.Events.UnityAction<bool> Listener => listener;
    }

    /// <summary>
    /// One instance per save-profile row. Its OnToggleChanged is the delegate added to the toggle,
    /// so each change is reported along with its own profile and toggle.
    /// </summary>
    private sealed class ProfileToggleBinding
    {
        public ImportSaveProfileBhv profile;
        public Toggle boundToggle;

        internal void OnToggleChanged(bool isOn)
        {
            ModScreenAccessibility.AnnounceProfileToggle(profile, boundToggle, isOn);
        }
    }
}
