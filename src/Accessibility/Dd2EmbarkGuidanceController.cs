/*
 * Drives screen-reader guidance and gamepad focus for the embark screen through two static classes
 * that each keep their own reference to the active EmbarkUiBhv. EmbarkUiHook speaks the first
 * visible requirement text when the UI is attached and can simulate a controller confirm by
 * calling a private method on the UI through reflection. EmbarkNavigator2 subscribes to
 * relationship-reveal, relationship-applied and input-device events while embark mode is active.
 * It speaks relationship descriptions and moves gamepad focus through EmbarkNavigator, and it
 * watches a relationship button's PlayableDirector so focus can be placed again once the
 * transition stops. Initialize must run before any handler does useful work, and ResetState undoes
 * every subscription and clears all shared static state.
 */
namespace Accessibility;

using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Events;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using AltarAccessibility;
using App.Text;
using Diagnostics;
using KingdomAccessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;

/// <summary>
/// Holds the embark UI captured at attach time and reads its private buttons and input method
/// through reflection, so every member works from static state.
/// </summary>
internal static class EmbarkUiHook
{
    /// <summary>
    /// The three reflection handles are resolved once when the type initializes and can be null if
    /// the member is not found, so each use checks for null before calling or reading.
    /// </summary>
    private static readonly MethodInfo TriggerControllerInputMethod = AccessTools.Method(
        typeof(EmbarkUiBhv),
        "TriggerControllerInput",
        new[] { typeof(string), typeof(InputActionDelegateValues) });
    private static readonly FieldInfo ActiveEntourageButtonField = AccessTools.Field(
        typeof(EmbarkUiBhv),
        "m_ActiveEntourageButton");
    private static readonly FieldInfo RelationshipTestSkillButtonField = AccessTools.Field(
        typeof(EmbarkUiBhv),
        "m_RelationshipTestSkillButton");

    /// <summary>
    /// Set by Attach and cleared only by ClearOnModeExit for the same instance; TryPressConfirm
    /// reads it without re-resolving the UI.
    /// </summary>
    private static EmbarkUiBhv _activeEmbarkUi;

    /// <summary>
    /// A null argument leaves any previously attached UI in place and only logs a warning.
    /// </summary>
    public static void Attach(EmbarkUiBhv embarkUi)
    {
        if (embarkUi == null)
        {
            ModLog.LogWarning2(UiLabels.EmbarkGuidance.ActivationReachedNullUiBehavior);
            return;
        }

        _activeEmbarkUi = embarkUi;
        AnnounceCurrentState(embarkUi);
    }

    /// <summary>
    /// Clears the reference only when the mode passed is EMBARK and the instance matches, so a call
    /// for a different or stale UI object leaves the current one attached.
    /// </summary>
    public static void ClearOnModeExit(EmbarkUiBhv embarkUi, GameModeType modeType)
    {
        if (modeType == GameModeType.EMBARK && ReferenceEquals(_activeEmbarkUi, embarkUi))
            _activeEmbarkUi = null;
    }

    /// <summary>
    /// Returns true only after both the press and the release calls complete; it returns false
    /// without invoking anything if the mode is not EMBARK, the stored UI is missing or inactive,
    /// or the method handle was not found.
    /// </summary>
    public static bool TryPressConfirm()
    {
        if (GameModeMgr.CurrentMode != GameModeType.EMBARK)
            return false;

        var embarkUi = _activeEmbarkUi;
        if (embarkUi == null || embarkUi.gameObject == null || !embarkUi.gameObject.activeInHierarchy)
        {
            ModLog.LogLabeled(StringTable.CachedText352(), UiLabels.EmbarkGuidance.AdvanceRequestedWithoutActiveUi);
            return false;
        }

        if (TriggerControllerInputMethod == null)
        {
            ModLog.LogError2(UiLabels.EmbarkGuidance.ControllerInputMethodUnavailable);
            return false;
        }

        try
        {
            // A pressed value (first flag true, 1f) followed by a released value (second flag
            // true, 0f) on the same action name forms a full press cycle; sending only the first
            // would leave the input held.
            var inputPressed = new InputActionDelegateValues(true, false, false, 1f, StringTable.CachedText350());
            var inputReleased = new InputActionDelegateValues(false, true, false, 0f, StringTable.CachedText350());
            // Exceptions thrown inside the invoked method arrive wrapped by reflection and land in
            // the catch below, which returns false even if the press call already ran.
            _ = TriggerControllerInputMethod.Invoke(embarkUi, new object[] { StringTable.CachedText351(), inputPressed });
            _ = TriggerControllerInputMethod.Invoke(embarkUi, new object[] { StringTable.CachedText351(), inputReleased });

            ModLog.LogLabeled(StringTable.CachedText352(), UiLabels.EmbarkGuidance.AdvanceRequested);
            return true;
        }
        catch (Exception exception)
        {
            ModLog.LogError2(string.Format(
                UiLabels.EmbarkGuidance.ControllerInputInvocationFailedPattern,
                exception));
            return false;
        }
    }

    /// <summary>
    /// Speaks nothing when no requirement text is found, so attaching to a screen with no visible
    /// hint produces only a log warning.
    /// </summary>
    private static void AnnounceCurrentState(EmbarkUiBhv embarkUi)
    {
        string message = GetAnnouncementText(embarkUi);
        if (string.IsNullOrWhiteSpace(message))
        {
            ModLog.LogWarning2(UiLabels.EmbarkGuidance.ActivationHadNoSpokenState);
            return;
        }

        ScreenReaderService.Say(message);
        ModLog.LogNotice(UiLabels.EmbarkGuidance.ActivationAnnouncedStatePrefix + message + UiLabels.EmbarkGuidance.DiagnosticSuffix);
    }

    /// <summary>
    /// Tries four sources in a fixed order: the entourage button while active, the
    /// relationship-test button while active, then the entourage button and the relationship-test
    /// button again with the activity check dropped. For example, a hidden entourage button and a
    /// visible relationship-test button with text yield the latter's text before any hidden label
    /// is considered.
    /// </summary>
    internal static string GetAnnouncementText(EmbarkUiBhv embarkUi)
    {
        GameObject candidateButton = GetGameObjectField(ActiveEntourageButtonField, embarkUi, UiLabels.EmbarkGuidance.EntourageButtonFieldName);
        GameObject advanceButton = GetGameObjectField(RelationshipTestSkillButtonField, embarkUi, UiLabels.EmbarkGuidance.RelationshipTestButtonFieldName);

        string candidateRequirement = GetVisibleRequirementText(candidateButton, true);
        if (!string.IsNullOrWhiteSpace(candidateRequirement))
            return candidateRequirement;

        string advanceRequirement = GetVisibleRequirementText(advanceButton, true);
        if (!string.IsNullOrWhiteSpace(advanceRequirement))
            return advanceRequirement;

        candidateRequirement = GetVisibleRequirementText(candidateButton, false);
        return !string.IsNullOrWhiteSpace(candidateRequirement)
            ? candidateRequirement
            : GetVisibleRequirementText(advanceButton, false);
    }

    /// <summary>
    /// Returns the data-context requirement value first, otherwise the first enabled TMP label with
    /// non-blank sanitized text in child order, otherwise an empty string; a null or, when
    /// required, inactive source gives an empty string.
    /// </summary>
    private static string GetVisibleRequirementText(GameObject source, bool requireActiveGameObject)
    {
        if (source == null || (requireActiveGameObject && !source.activeInHierarchy))
            return string.Empty;

        // A context on the object itself wins over one on a child, and the child search includes
        // inactive objects.
        DataContextBhv requirementContext = source.GetComponent<DataContextBhv>()
            ?? source.GetComponentInChildren<DataContextBhv>(true);
        if (requirementContext != null)
        {
            string requirement = TextSanitizer.ForLog(
                requirementContext.GetStringValue(UiLabels.EmbarkGuidance.LeadRequirementFailedDataKey));
            if (!string.IsNullOrWhiteSpace(requirement))
                return requirement;
        }

        foreach (TMP_Text label in source.GetComponentsInChildren<TMP_Text>(true))
        {
            if (label == null || !label.enabled)
                continue;

            // Label activity is checked only in the strict pass; the relaxed pass accepts text
            // from inactive labels so a hidden requirement can still be spoken as a last resort.
            if (requireActiveGameObject && !label.gameObject.activeInHierarchy)
                continue;

            string text = TextSanitizer.ForLog(label.text);
            if (!string.IsNullOrWhiteSpace(text))
                return text;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns null for a missing field, a failed read, or a value that is not a GameObject; only
    /// the first two cases are logged.
    /// </summary>
    private static GameObject GetGameObjectField(FieldInfo field, EmbarkUiBhv embarkUi, string fieldName)
    {
        if (field == null)
        {
            ModLog.LogWarning2(UiLabels.EmbarkGuidance.MissingFieldPrefix + fieldName);
            return null;
        }

        try
        {
            return field.GetValue(embarkUi) as GameObject;
        }
        catch (Exception exception)
        {
            ModLog.LogError2(string.Format(
                UiLabels.EmbarkGuidance.ReadFieldFailedPattern,
                fieldName,
                exception));
            return null;
        }
    }
}

/// <summary>
/// Owns the embark session's event subscriptions and focus recovery; every handler first checks
/// CanHandlePresentation, so events arriving after the UI deactivates or the mode changes do
/// nothing.
/// </summary>
internal static class EmbarkNavigator2
{
    /// <summary>
    /// Passed as the priority for all three listener registrations in Initialize.
    /// </summary>
    private const int PatchPriority = -1000;

    /// <summary>
    /// Keys, built by EmbarkNavigator.FormatRange, for actor pairs whose reveal was already spoken,
    /// so the matching applied event can skip a second announcement; ordinal comparison makes keys
    /// match only on exact text.
    /// </summary>
    private static readonly HashSet<string> PendingApplicationPairs = new(StringComparer.Ordinal);
    /// <summary>
    /// Read in ObserveRelationshipTransition to reach the director whose stopped event triggers
    /// refocusing.
    /// </summary>
    private static readonly FieldInfo RelationshipButtonDirectorField = AccessTools.Field(
        typeof(EmbarkRelationshipBtnBhv),
        "m_AffinityDirector");

    private static EmbarkUiBhv _activeEmbarkUi;
    /// <summary>
    /// At most one director is observed at a time; ClearTransitionObserver detaches it before
    /// another is stored.
    /// </summary>
    private static PlayableDirector _transitionDirector;
    private static string _pendingTransitionFocusKey = string.Empty;
    /// <summary>
    /// True only between a successful Initialize and the next ResetState, so listeners are removed
    /// only when they were actually added.
    /// </summary>
    private static bool _patchingActive;
    /// <summary>
    /// Set by FocusInitialSelection; until then device-change events are ignored, so focus is not
    /// moved before the screen's first focus pass.
    /// </summary>
    private static bool _controllerInputObserved;
    /// <summary>
    /// Limits the spoken failure message to once per session while every failure is still logged;
    /// ResetState rearms it.
    /// </summary>
    private static bool _blockedAnnouncementIssued;

    /// <summary>
    /// ResetState runs first, so calling Initialize again removes the earlier listeners instead of
    /// stacking duplicates. A null UI leaves the class fully reset, and because the flag was just
    /// cleared, the failure is spoken.
    /// </summary>
    public static void Initialize(EmbarkUiBhv embarkUi)
    {
        ResetState();

        if (embarkUi == null)
        {
            ReportFailure(UiLabels.EmbarkGuidance.ActivationReachedNullUiBehavior);
            return;
        }

        _activeEmbarkUi = embarkUi;
        EmbarkNavigator.Bind(embarkUi, ReportFailure);
        EventManager.AddListener<EventRelationshipTestShowing>(HandleRelationshipTestShowing, false, PatchPriority);
        EventManager.AddListener<EventAffinityRelationshipApplied>(HandleRelationshipApplied, false, PatchPriority);
        EventManager.AddListener<EventActiveInputDeviceChanged>(HandleInputDeviceChanged, false, PatchPriority);

        _patchingActive = true;
        ModLog.LogNotice("broker activated");
    }

    /// <summary>
    /// Without a gamepad it only restores default navigation. Otherwise it prefers the target from
    /// EmbarkNavigator.Diagnostics, speaking the hidden-outcome text before selecting it. It falls
    /// back to the proceed button only if that button is among the collected focus targets.
    /// </summary>
    public static void FocusInitialSelection(EmbarkUiBhv embarkUi)
    {
        if (!IsActiveUi(embarkUi))
            return;

        _controllerInputObserved = true;
        ScreenTextSnapshot.LogHierarchy(UiLabels.EmbarkGuidance.InitialFocusSnapshotLabel, embarkUi.gameObject);
        if (!IsGamepadActive())
        {
            EmbarkNavigator.RestoreNavigation();
            return;
        }

        List<Selectable> navigableCandidates = EmbarkNavigator.CollectFocusTargets(UiLabels.EmbarkGuidance.InitialFocusCollectionSource);
        Selectable preferredFocus = EmbarkNavigator.Diagnostics();
        if (preferredFocus != null)
        {
            string outcome = TryGetLocalizedOrDisplayName(UiLabels.EmbarkGuidance.HiddenRelationshipOutcomeKey);
            if (!string.IsNullOrWhiteSpace(outcome))
                ScreenReaderService.Say(outcome);

            EmbarkNavigator.TrySelect(preferredFocus, UiLabels.EmbarkGuidance.InitialPreferredFocusSource);
            return;
        }

        Selectable proceedButton = EmbarkNavigator.FindSecondaryFocus();
        if (proceedButton != null && navigableCandidates.Contains(proceedButton))
            EmbarkNavigator.TrySelect(proceedButton, UiLabels.EmbarkGuidance.InitialProceedFocusSource);
    }

    /// <summary>
    /// Resets only for an EMBARK mode change on the UI that was initialized; other UIs or modes are
    /// ignored.
    /// </summary>
    public static void OnGameModeChanged(EmbarkUiBhv embarkUi, GameModeType modeType)
    {
        if (modeType != GameModeType.EMBARK || !IsActiveUi(embarkUi))
            return;

        ResetState();
        ModLog.LogNotice("embark mode deactivated");
    }

    /// <summary>
    /// Checks in order: a skill button inside a relationship button gives its tooltip, any other
    /// part of a relationship button gives the relationship description, the primary panel gives
    /// the hidden-outcome text, and the secondary panel gives EmbarkUiHook's requirement text.
    /// Anything else, or a source outside the active UI, gives an empty string.
    /// </summary>
    public static string GetFocusedDescription(GameObject source)
    {
        if (!CanHandlePresentation() || source == null || !BelongsToActiveUi(source.transform))
            return string.Empty;

        CharacterSheetSkillButtonBhv skillButton = source.GetComponentInParent<CharacterSheetSkillButtonBhv>(true);
        if (skillButton != null
            && skillButton.GetComponentInParent<EmbarkRelationshipBtnBhv>(true) != null)
        {
            return WhatTextResolver.GetSkillTooltipText(skillButton);
        }

        EmbarkRelationshipBtnBhv relationshipButton = source.GetComponentInParent<EmbarkRelationshipBtnBhv>(true);
        if (relationshipButton != null)
            return DescribeRelationshipButton(relationshipButton);

        GameObject primaryPanel = EmbarkNavigator.GetPrimaryPanel();
        if (EmbarkNavigator.IsSameOrChild(source.transform, primaryPanel == null ? null : primaryPanel.transform))
            return TryGetLocalizedOrDisplayName(UiLabels.EmbarkGuidance.HiddenRelationshipOutcomeKey);

        GameObject guidanceSurface = EmbarkNavigator.GetSecondaryPanel();
        return EmbarkNavigator.IsSameOrChild(source.transform, guidanceSurface == null ? null : guidanceSurface.transform)
            ? EmbarkUiHook.GetAnnouncementText(_activeEmbarkUi)
            : string.Empty;
    }

    public static bool IsFocusable(GameObject source)
    {
        return CanHandlePresentation() && EmbarkNavigator.IsInsideEmbarkUi(source);
    }

    /// <summary>
    /// When embark presentation is active it always speaks and returns true. The log records the
    /// pattern key rather than the formatted message built with the localized binding label.
    /// </summary>
    public static bool AnnounceGamepadControls()
    {
        if (!CanHandlePresentation() || GameModeMgr.CurrentMode != GameModeType.EMBARK)
            return false;

        string inputLabel = AssetPathLabel.GetLocalizedLabel(Dd2Accessibility.ModConfig.InnGamepadXBinding);
        string message = Loc.Get(
            UiLabels.EmbarkGuidance.XboxAdvanceUnavailablePattern,
            inputLabel);
        ModLog.LogLabeled(UiLabels.EmbarkGuidance.XboxAdvanceUnavailable, UiLabels.EmbarkGuidance.XboxAdvanceUnavailablePattern);
        ScreenReaderService.Say(message);
        return true;
    }

    /// <summary>
    /// Only the Revealing state is announced. A non-blank description needs two resolved actor
    /// names, which is impossible when the connection is null, so recording the pair key below
    /// happens only for a real connection.
    /// </summary>
    private static void HandleRelationshipTestShowing(EventRelationshipTestShowing eventArgs)
    {
        if (!CanHandlePresentation()
            || eventArgs == null
            || eventArgs.currentState != EventRelationshipTestShowing.State.Revealing)
            return;

        AffinityConnection connection = eventArgs.affinityConnection;
        AffinityRelationshipDefinition relationship = connection == null
            ? null
            : connection.GetPendingOrCurrentRelationship();
        string relationshipId = relationship == null ? null : relationship.m_Id;
        string description = BuildRelationshipTransitionDescription(connection?.ActorGuids, relationshipId);
        if (string.IsNullOrWhiteSpace(description))
            return;

        PendingApplicationPairs.Add(EmbarkNavigator.FormatRange(connection.ActorGuids));

        ModLog.LogNotice("relationship reveal announced: " + TextSanitizer.ForLog(description) + UiLabels.EmbarkGuidance.DiagnosticSuffix);
        ScreenReaderService.Say(description);
    }

    /// <summary>
    /// Removing the pair key both tells whether the reveal handler already spoke this pair and
    /// keeps the set from growing. An application is spoken here only when no reveal preceded it
    /// and the event is not from loading a save.
    /// </summary>
    private static void HandleRelationshipApplied(EventAffinityRelationshipApplied eventArgs)
    {
        if (!CanHandlePresentation() || eventArgs == null)
            return;

        string guidPairKey = EmbarkNavigator.FormatRange(eventArgs.m_ActorGuids);
        bool completesReveal = PendingApplicationPairs.Remove(guidPairKey);
        if (!completesReveal && !eventArgs.m_IsLoad)
        {
            string description = BuildRelationshipTransitionDescription(
                eventArgs.m_ActorGuids,
                eventArgs.m_AffinityRelationshipId);
            if (!string.IsNullOrWhiteSpace(description))
            {
                ModLog.LogNotice("relationship application announced: " + TextSanitizer.ForLog(description) + UiLabels.EmbarkGuidance.DiagnosticSuffix);
                ScreenReaderService.Say(description);
            }
        }

        // The UI reference is non-null here because CanHandlePresentation has just passed.
        ScreenTextSnapshot.LogHierarchy(UiLabels.EmbarkGuidance.RelationshipAppliedSnapshotLabel, _activeEmbarkUi.gameObject);

        if (!IsGamepadActive())
            return;

        List<Selectable> navigableCandidates = EmbarkNavigator.CollectFocusTargets(UiLabels.EmbarkGuidance.RelationshipAppliedCollectionSource);
        EmbarkRelationshipBtnBhv appliedButton = EmbarkNavigator.FindRelationshipButton(guidPairKey);
        Selectable appliedSelectable = EmbarkNavigator.FindSkillSelectable(appliedButton);

        // Loaded relationships play no transition, so the director is watched only for live
        // applications.
        if (!eventArgs.m_IsLoad)
            ObserveRelationshipTransition(appliedButton, guidPairKey);

        // Once every relationship is applied, focus goes to the proceed button after any pending
        // reveal's skill is spoken; if selecting fails, the requirement text is spoken instead so
        // the user still hears the next step.
        if (_activeEmbarkUi.HasRelationshipsApplied)
        {
            if (completesReveal && appliedSelectable != null)
                AnnounceSelectable(appliedSelectable);

            Selectable proceedButton = EmbarkNavigator.FindSecondaryFocus();
            if (proceedButton == null || !navigableCandidates.Contains(proceedButton))
            {
                ReportFailure(UiLabels.EmbarkGuidance.ProceedButtonUnavailable);
                return;
            }

            if (!EmbarkNavigator.TrySelect(proceedButton, UiLabels.EmbarkGuidance.RelationshipsCompleteFocusSource))
            {
                string guidance = EmbarkUiHook.GetAnnouncementText(_activeEmbarkUi);
                if (!string.IsNullOrWhiteSpace(guidance))
                    ScreenReaderService.Say(guidance);
            }

            return;
        }

        // A focus already on a collected target is left alone; the applied skill is spoken only
        // when that focus is the applied skill itself and a reveal was pending.
        Selectable currentSelectable = EmbarkNavigator.GetCurrentSelectable();
        if (currentSelectable != null && navigableCandidates.Contains(currentSelectable))
        {
            if (completesReveal && appliedSelectable != null && currentSelectable == appliedSelectable)
                AnnounceSelectable(appliedSelectable);
            return;
        }

        // Replacement order is the applied skill, then the Diagnostics target, then the first
        // collected target. For example, with no applied selectable and a null Diagnostics result,
        // candidates [a, b] give a.
        Selectable replacement = appliedSelectable ?? EmbarkNavigator.Diagnostics();
        if (replacement == null && navigableCandidates.Count > 0)
            replacement = navigableCandidates[0];
        if (replacement == null)
        {
            ReportFailure(UiLabels.EmbarkGuidance.ReplacementFocusUnavailable);
            return;
        }

        bool selected = EmbarkNavigator.TrySelect(replacement, UiLabels.EmbarkGuidance.RelationshipsPendingFocusSource);
        // If selection fails and the replacement is the applied skill from a pending reveal, its
        // tooltip is spoken directly so the result is not lost.
        if (!selected && completesReveal && replacement == appliedSelectable)
            AnnounceSelectable(replacement);
    }

    /// <summary>
    /// Switching away from the gamepad restores default navigation. Switching to it keeps a valid
    /// current focus and otherwise selects the first collected target; with no targets nothing is
    /// selected.
    /// </summary>
    private static void HandleInputDeviceChanged(EventActiveInputDeviceChanged eventArgs)
    {
        if (!CanHandlePresentation() || !_controllerInputObserved || eventArgs == null)
            return;

        if (eventArgs.m_inputDevice != InputSystemBhv.InputDevice.Gamepad)
        {
            EmbarkNavigator.RestoreNavigation();
            return;
        }

        List<Selectable> selectables = EmbarkNavigator.CollectFocusTargets(UiLabels.EmbarkGuidance.InputDeviceCollectionSource);
        Selectable currentSelectable = EmbarkNavigator.GetCurrentSelectable();
        if (currentSelectable == null || !selectables.Contains(currentSelectable))
        {
            if (selectables.Count > 0)
                EmbarkNavigator.TrySelect(selectables[0], UiLabels.EmbarkGuidance.InputRecoveryFocusSource);
        }
    }

    /// <summary>
    /// A relationship that is already current is described by the transition template, which may be
    /// empty. Otherwise the two actor names and the hidden-outcome text are joined with the
    /// localized separator, e.g. names N1 and N2 with outcome O give "N1{sep}N2{sep}O".
    /// </summary>
    private static string DescribeRelationshipButton(EmbarkRelationshipBtnBhv relationshipButton)
    {
        AffinityConnection connection = EmbarkNavigator.GetAffinityConnection(relationshipButton);
        if (connection == null)
            return Loc.Get(UiLabels.EmbarkGuidance.ConnectionCannotBeInspected);

        AffinityRelationshipDefinition currentRelationship = connection.GetCurrentRelationship();
        if (currentRelationship != null)
        {
            string transitionDescription = BuildRelationshipTransitionDescription(
                connection.ActorGuids,
                currentRelationship.m_Id);
            return transitionDescription;
        }

        List<string> actorNames = GetActorNames(connection.ActorGuids);
        string hiddenOutcome = TryGetLocalizedOrDisplayName(UiLabels.EmbarkGuidance.HiddenRelationshipOutcomeKey);
        if (actorNames.Count != 2 || string.IsNullOrWhiteSpace(hiddenOutcome))
            return Loc.Get(UiLabels.EmbarkGuidance.ConnectionCannotBeInspected);

        actorNames.Add(hiddenOutcome);
        return string.Join(
            Loc.Get(UiLabels.EmbarkGuidance.TransitionSegmentSeparatorKey),
            actorNames.ToArray());
    }

    /// <summary>
    /// The localized template is formatted with the first actor as {0}, the second as {1} and the
    /// relationship name as {2}. Any missing part returns an empty string, and callers treat that
    /// as "say nothing".
    /// </summary>
    private static string BuildRelationshipTransitionDescription(
        IReadOnlyList<uint> actorGuids,
        string relationshipTypeId)
    {
        List<string> actorNames = GetActorNames(actorGuids);
        string relationshipTypeName = TryGetLocalizedOrDisplayName(relationshipTypeId);
        string template = TryGetLocalizedOrDisplayName(UiLabels.EmbarkGuidance.RelationshipTransitionKey);
        if (actorNames.Count != 2
            || string.IsNullOrWhiteSpace(relationshipTypeName)
            || string.IsNullOrWhiteSpace(template))
        {
            return string.Empty;
        }

        return TextSanitizer.ForLog(string.Format(
            template,
            actorNames[0],
            actorNames[1],
            relationshipTypeName));
    }

    /// <summary>
    /// Returns exactly two names or an empty list; guids beyond the first two are ignored. The
    /// class name replaces a blank actor name, and any lookup or naming failure discards the names
    /// already collected.
    /// </summary>
    private static List<string> GetActorNames(IReadOnlyList<uint> actorGuids)
    {
        List<string> displayNames = new();
        if (actorGuids == null || actorGuids.Count < 2 || !SingletonMonoBehaviour<Library<uint, ActorInstance>>.HasInstance(false))
        {
            ReportFailure("cannot resolve actors for relationship transition");
            return displayNames;
        }

        Library<uint, ActorInstance> actorLibrary = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance;
        for (int index = 0; index < 2; index++)
        {
            ActorInstance actor = actorLibrary.GetLibraryElement(actorGuids[index]);
            if (actor == null)
            {
                ReportFailure(string.Format(UiLabels.EmbarkGuidance.ActorLibraryLookupFailedPattern, actorGuids[index]));
                return new List<string>();
            }

            string displayName = TextSanitizer.ForLog(actor.ActorName);
            if (string.IsNullOrWhiteSpace(displayName))
                displayName = TextSanitizer.ForLog(ActorDescription.GetClassName(actor));

            if (string.IsNullOrWhiteSpace(displayName))
            {
                ReportFailure(string.Format(UiLabels.EmbarkGuidance.ActorMissingDisplayNamePattern, actorGuids[index]));
                return new List<string>();
            }

            displayNames.Add(displayName);
        }

        return displayNames;
    }

    /// <summary>
    /// A lookup that comes back blank or equal to the id itself counts as missing, so untranslated
    /// keys are never spoken; both failure paths go through ReportFailure.
    /// </summary>
    private static string TryGetLocalizedOrDisplayName(string id)
    {
        if (string.IsNullOrWhiteSpace(id) || !Singleton<Localization>.TryGetInstance(out Localization localization))
        {
            ReportFailure(UiLabels.EmbarkGuidance.MissingLocalizationPrefix + (id ?? UiLabels.EmbarkGuidance.EmptyLocalizationIdText));
            return string.Empty;
        }

        string localizedName = TextSanitizer.ForLog(localization.TryGetString(id, false));
        if (string.IsNullOrWhiteSpace(localizedName) || string.Equals(localizedName, id, StringComparison.Ordinal))
        {
            ReportFailure(UiLabels.EmbarkGuidance.RelationshipNameUnavailablePrefix + id);
            return string.Empty;
        }

        return localizedName;
    }

    /// <summary>
    /// The previous observer is always cleared first, so even an early return leaves no stale
    /// director subscribed.
    /// </summary>
    private static void ObserveRelationshipTransition(EmbarkRelationshipBtnBhv relationshipButton, string guidPairKey)
    {
        ClearTransitionObserver();
        if (relationshipButton == null)
        {
            ReportFailure("cannot observe relationship button after transition");
            return;
        }

        FieldInfo directorField = RelationshipButtonDirectorField;
        if (directorField == null)
        {
            ReportFailure("relationship button director field unavailable");
            return;
        }

        PlayableDirector director;
        try
        {
            director = directorField.GetValue(relationshipButton) as PlayableDirector;
        }
        catch (Exception exception)
        {
            ReportFailure("failed to read relationship button director: " + exception.Message);
            return;
        }

        if (director == null)
        {
            ReportFailure("relationship button director is absent");
            return;
        }

        _transitionDirector = director;
        _pendingTransitionFocusKey = guidPairKey ?? string.Empty;
        _transitionDirector.stopped += OnTransitionDirectorStopped;
        ModLog.LogNotice(UiLabels.EmbarkGuidance.TransitionObservedPrefix + _pendingTransitionFocusKey);
    }

    /// <summary>
    /// Events from a director other than the stored one are ignored. The observer is cleared before
    /// any focus work, so the handler acts once per observed transition.
    /// </summary>
    private static void OnTransitionDirectorStopped(PlayableDirector director)
    {
        if (director == null || director != _transitionDirector)
            return;

        string guidPairKey = _pendingTransitionFocusKey;
        ClearTransitionObserver();
        if (!CanHandlePresentation() || !IsGamepadActive())
            return;

        List<Selectable> individualButtons = EmbarkNavigator.CollectFocusTargets(UiLabels.EmbarkGuidance.TransitionCollectionSource);
        Selectable pendingSelectable = EmbarkNavigator.FindSkillSelectable(EmbarkNavigator.FindRelationshipButton(guidPairKey));
        Selectable currentFocus = EmbarkNavigator.GetCurrentSelectable();
        // True when focus currently sits on any collected target, not only one other than the
        // pending skill.
        bool focusMovedElsewhere = currentFocus != null && individualButtons.Contains(currentFocus);
        Selectable proceedButton = EmbarkNavigator.FindSecondaryFocus();

        // Focus returns to the applied skill when focus is off all collected targets, or when all
        // relationships are applied and focus sits on the proceed button; a failed selection falls
        // back to speaking the skill's tooltip.
        if (pendingSelectable != null
            && individualButtons.Contains(pendingSelectable)
            && (!focusMovedElsewhere || (_activeEmbarkUi.HasRelationshipsApplied && currentFocus == proceedButton)))
        {
            if (!EmbarkNavigator.TrySelect(pendingSelectable, UiLabels.EmbarkGuidance.TransitionCompletedFocusSource))
                AnnounceSelectable(pendingSelectable);
            return;
        }

        // Any other collected target holding focus is left as the user's choice.
        if (focusMovedElsewhere)
            return;

        // Prefers the proceed button when it is a collected target, otherwise the first target.
        Selectable fallback = proceedButton != null && individualButtons.Contains(proceedButton)
            ? proceedButton
            : individualButtons.Count > 0 ? individualButtons[0] : null;
        if (fallback == null)
        {
            ReportFailure(UiLabels.EmbarkGuidance.TransitionFocusUnavailable);
            return;
        }

        EmbarkNavigator.TrySelect(fallback, UiLabels.EmbarkGuidance.TransitionFallbackFocusSource);
    }

    /// <summary>
    /// Detaching before nulling the field keeps the handler from staying attached to a director the
    /// class no longer tracks.
    /// </summary>
    private static void ClearTransitionObserver()
    {
        if (_transitionDirector != null)
            _transitionDirector.stopped -= OnTransitionDirectorStopped;

        _transitionDirector = null;
        _pendingTransitionFocusKey = string.Empty;
    }

    private static void AnnounceSelectable(Selectable selectable)
    {
        string description = WhatTextResolver.GetSkillTooltipText(
            selectable == null ? null : selectable.GetComponent<CharacterSheetSkillButtonBhv>());
        if (!string.IsNullOrWhiteSpace(description))
            ScreenReaderService.Say(description);
    }

    /// <summary>
    /// Requires a live, active UI in the hierarchy and EMBARK as the current mode; every handler
    /// and public query gates on this.
    /// </summary>
    private static bool CanHandlePresentation()
    {
        return _activeEmbarkUi != null
            && _activeEmbarkUi.gameObject != null
            && _activeEmbarkUi.gameObject.activeInHierarchy
            && GameModeMgr.CurrentMode == GameModeType.EMBARK;
    }

    /// <summary>
    /// Compares by reference, so a different EmbarkUiBhv instance never matches even while both
    /// exist.
    /// </summary>
    private static bool IsActiveUi(EmbarkUiBhv embarkUi)
    {
        return embarkUi != null && ReferenceEquals(_activeEmbarkUi, embarkUi);
    }

    private static bool IsGamepadActive()
    {
        return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
            && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.Gamepad;
    }

    private static bool BelongsToActiveUi(Transform candidate)
    {
        Transform uiTransform = _activeEmbarkUi == null ? null : _activeEmbarkUi.transform;
        return candidate != null && uiTransform != null && (candidate == uiTransform || candidate.IsChildOf(uiTransform));
    }

    /// <summary>
    /// Each failure is logged with the diagnostic prefix; only the first one after a reset is also
    /// spoken, as the generic cannot-inspect message.
    /// </summary>
    private static void ReportFailure(string message)
    {
        ModLog.LogWarning2(UiLabels.EmbarkGuidance.ControllerDiagnosticPrefix + message);
        if (_blockedAnnouncementIssued)
            return;

        _blockedAnnouncementIssued = true;
        ScreenReaderService.Say(Loc.Get(UiLabels.EmbarkGuidance.ConnectionCannotBeInspected));
    }

    /// <summary>
    /// Order matters: the transition observer is detached and listeners removed before the UI
    /// reference is dropped. The speak-once flag, the device-observed flag and the pending pairs
    /// are cleared so the next session starts fresh.
    /// </summary>
    private static void ResetState()
    {
        ClearTransitionObserver();
        if (_patchingActive)
        {
            EventManager.RemoveListener<EventRelationshipTestShowing>(HandleRelationshipTestShowing);
            EventManager.RemoveListener<EventAffinityRelationshipApplied>(HandleRelationshipApplied);
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleInputDeviceChanged);
        }

        EmbarkNavigator.Unbind();

        _patchingActive = false;
        _controllerInputObserved = false;
        _blockedAnnouncementIssued = false;
        PendingApplicationPairs.Clear();
        _activeEmbarkUi = null;
    }
}
