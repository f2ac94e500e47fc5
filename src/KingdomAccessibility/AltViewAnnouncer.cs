/*
 * Gives keyboard users spoken feedback on the kingdom map's alternate cursor view, and runs some
 * of the map's UI actions for them. SetPresentation binds one presentation and its KingdomUiBhv,
 * and SetMapOpen marks that map open. Every public entry point then passes through
 * TryGetAltContext before it acts. Game members that are not public are reached through reflection
 * handles resolved once at type initialization, and each use checks them for null. Static fields
 * hold the bound UI, the last spoken timeline and sidebar texts used to skip repeats, and a flag
 * for a held time-move action that must later be released. DebugUnavailable speaks a generic
 * notice once, and any later successful speech or invocation clears that flag.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.Inputs;
using Assets.Code.Kingdom;
using Assets.Code.Kingdom.Presentation;
using Assets.Code.Locale;
using Assets.Code.UI.Kingdom;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using BepInEx.Logging;
using Diagnostics;
using HarmonyLib;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KingdomAccessibility {
    internal static partial class AltViewAnnouncer {
        /// <summary>
        /// Reflection handles on KingdomUiBhv and the actor header. Each can be null if the member
        /// is not found, so every caller tests for null before invoking.
        /// </summary>
        private static readonly MethodInfo ShowAltViewMethod =
            AccessTools.Method(typeof(KingdomUiBhv), "ShowAltView");
        private static readonly MethodInfo HideAltViewMethod =
            AccessTools.Method(typeof(KingdomUiBhv), "HideAltView");
        private static readonly MethodInfo UpdateTextsMethod =
            AccessTools.Method(typeof(KingdomUiBhv), "UpdateTexts");
        private static readonly MethodInfo SelectCellMethod =
            AccessTools.Method(typeof(KingdomUiBhv), "OnSelectCell");
        private static readonly MethodInfo SelectAdjacentCellMethod =
            AccessTools.Method(typeof(KingdomUiBhv), "OnSelectAdjacentCell");
        private static readonly MethodInfo TopMoveMethod =
            AccessTools.Method(typeof(KingdomUiBhv), "OnCurrentTopMove");
        private static readonly MethodInfo TopMoveDecreaseMethod =
            AccessTools.Method(typeof(KingdomUiBhv), "OnCurrentTopMoveDecrease");
        private static readonly MethodInfo TopMoveIncreaseMethod =
            AccessTools.Method(typeof(KingdomUiBhv), "OnCurrentTopMoveIncrease");
        private static readonly MethodInfo TopMoveRespiteMethod =
            AccessTools.Method(typeof(KingdomUiBhv), "OnCurrentTopMoveRespite");
        private static readonly MethodInfo HoverActorMethod =
            AccessTools.Method(typeof(KingdomMapActorHeaderBhv), "OnHover");
        /// <summary>
        /// Field handles for state on the game's UI types that is not public. These fields are
        /// read, and in two cases written, directly by reflection.
        /// </summary>
        private static readonly FieldInfo AltViewField =
            AccessTools.Field(typeof(KingdomUiBhv), "InAltView");
        private static readonly FieldInfo GangEscalationActiveField =
            AccessTools.Field(typeof(KingdomUiBhv), "m_IsGangEscalationSelected");
        private static readonly FieldInfo ActorHeaderField =
            AccessTools.Field(typeof(KingdomUiBhv), "m_CurrentActorHeader");
        private static readonly FieldInfo TimelineField =
            AccessTools.Field(typeof(KingdomUiBhv), "m_KingdomMapTimeline");
        private static readonly FieldInfo SidebarField =
            AccessTools.Field(typeof(KingdomUiBhv), "m_KingdomMapEventsSidebar");
        private static readonly FieldInfo LandEscalationField =
            AccessTools.Field(typeof(KingdomUiBhv), "m_MapLandGangEscalationGroupObj");
        private static readonly FieldInfo WaterEscalationField =
            AccessTools.Field(typeof(KingdomUiBhv), "m_MapWaterGangEscalationGroupObj");
        private static readonly FieldInfo TimelineObjectListField =
            AccessTools.Field(typeof(KingdomMapTimelineBhv), "m_DayMarkerGameObjects");
        private static readonly FieldInfo TimelineSelectedIndexField =
            AccessTools.Field(typeof(KingdomMapTimelineBhv), "m_CurrentlySelectedTimelineObjIndex");
        private static readonly FieldInfo SidebarObjectListField =
            AccessTools.Field(typeof(KingdomMapEventsSidebarBhv), "m_SidebarEventGameObjects");
        private static readonly FieldInfo SidebarSelectedIndexField =
            AccessTools.Field(typeof(KingdomMapEventsSidebarBhv), "m_CurrentlySelectedEventObjIndex");
        private static readonly FieldInfo SiegeTooltipField =
            AccessTools.Field(typeof(KingdomMapEventsSidebarBhv), "m_SiegeEventTextTooltip");
        private static readonly FieldInfo EscalationTitleField =
            AccessTools.Field(typeof(KingdomMapGangEscalationBhv), "m_GangEscalationTitleText");
        private static readonly FieldInfo EscalationDescriptionField =
            AccessTools.Field(typeof(KingdomMapGangEscalationBhv), "m_GangEscalationDescriptionText");
        private static readonly FieldInfo TooltipTextField =
            AccessTools.Field(typeof(TextTooltipBhv), "m_TextToDisplay");
        /// <summary>
        /// CurrentUi is the only KingdomUiBhv instance that TryGetAltContext accepts. Calls for any
        /// other instance are ignored.
        /// </summary>
        private static KingdomPresentationBhv CurrentPresentation;
        private static KingdomUiBhv CurrentUi;
        /// <summary>
        /// PresentationEnabled is set by SetPresentation and Enabled by SetMapOpen. Both must be
        /// true before any entry point acts.
        /// </summary>
        private static bool PresentationEnabled;
        private static bool Enabled;
        /// <summary>
        /// Holds the last alt view state that was handled, so OnAltViewChanged announces only real
        /// transitions.
        /// </summary>
        private static bool HasSeenCanvas;
        /// <summary>
        /// Limits the generic unavailable announcement to one. Any successful speech or action
        /// invocation clears it.
        /// </summary>
        private static bool ContextUnavailableWasAnnounced;
        /// <summary>
        /// True between a successful TryBeginConfirmation and the matching ReleaseConfirmation. It
        /// marks a started time-move action that still needs its release call.
        /// </summary>
        private static bool MenuActionSet;
        /// <summary>
        /// The last timeline and sidebar texts spoken, compared ordinally in SetText. Clearing them
        /// lets the same text be spoken again.
        /// </summary>
        private static string LastTimelineText = string.Empty;
        private static string LastSidebarText = string.Empty;

        public static void SetPresentation(
                bool enabled,
                KingdomPresentationBhv presentation) {
            if (!enabled) {
                // A disable is accepted when nothing is bound, when no instance is given, or when
                // it names the bound instance. A disable for a different presentation leaves the
                // current binding alone.
                bool isCurrent = CurrentPresentation == null
                    || presentation == null
                    || ReferenceEquals(CurrentPresentation, presentation);

                if (isCurrent) {
                    // The release runs before ResetState because ReleaseConfirmation needs
                    // CurrentUi and MenuActionSet, and ResetState clears both.
                    ReleaseConfirmation("Disabling kingdom map accessibility");
                    ResetState();
                }
                return;
            }

            if (presentation == null) {
                DebugUnavailable("Enable request failed: missing kingdom map presentation");
                return;
            }

            // Any held action is released against the previous UI, which CurrentUi still refers to
            // at this point, before the new presentation replaces it.
            ReleaseConfirmation("Kingdom map accessibility presentation enabled");
            CurrentPresentation = presentation;
            CurrentUi = presentation.GetComponentInChildren<KingdomUiBhv>(true);
            PresentationEnabled = true;
            // Stays false until SetMapOpen reports this presentation's map as open.
            Enabled = false;
            // Seeds the handled state with the view already showing, so the first OnAltViewChanged
            // does not announce it again.
            HasSeenCanvas = CurrentUi != null && CurrentUi.InAltView;
            LastTimelineText = string.Empty;
            LastSidebarText = string.Empty;
            ContextUnavailableWasAnnounced = false;

            // The binding is kept even without a UI. TryGetAltContext then rejects every call,
            // because no instance can match a null CurrentUi.
            if (CurrentUi == null) {
                DebugUnavailable("Kingdom UI component missing");
            }
        }

        public static void SetMapOpen(
                KingdomPresentationBhv presentation,
                bool enabled) {
            // Only the bound presentation can toggle the open state. Calls for any other instance
            // are dropped.
            if (presentation == null || CurrentPresentation != presentation) {
                return;
            }

            Enabled = enabled;
            if (!enabled) {
                // Closing the map releases a held time-move action so it does not stay active
                // while the map is closed.
                ReleaseConfirmation("Canvas inactive, waiting to reopen");
            }
        }

        /// <summary>
        /// Returns true when the input is consumed and false to let the game's own handler run.
        /// False is returned for non-performed phases and whenever the context check fails.
        /// </summary>
        public static bool TryToggleAltView(
                KingdomUiBhv kingdomUi,
                InputActionDelegateValues values) {
            if (!values.m_performed || !TryGetAltContext(kingdomUi) || !CanRunKingdomInput()) {
                return false;
            }

            if (AltViewField == null || ShowAltViewMethod == null) {
                DebugUnavailable("Kingdom alt view toggle unavailable");
                // Returns true even on failure, so the key is still consumed and the player hears
                // the unavailable notice.
                return true;
            }

            try {
                // Hiding calls the public HideAltView. Showing first writes true into InAltView
                // and then invokes ShowAltView, and the log reads the flag back afterwards.
                if (kingdomUi.InAltView) {
                    kingdomUi.HideAltView();
                    ModLog.LogLabeled(
                        "AltView",
                        "Switched to world travel view through base handler");
                } else {
                    AltViewField.SetValue(kingdomUi, true);
                    ShowAltViewMethod.Invoke(kingdomUi, null);
                    ModLog.LogLabeled(
                        "AltView",
                        "Switched to alt cursor view through base handler, view="
                        + kingdomUi.InAltView);
                }
                return true;
            } catch (Exception exception) {
                DebugUnavailable("Could not toggle kingdom alt view: " + exception);
                return true;
            }
        }

        public static void OnAltViewChanged(KingdomUiBhv kingdomUi) {
            if (!TryGetAltContext(kingdomUi)) {
                return;
            }

            bool nowInAltView = kingdomUi.InAltView;
            // Map focus is suspended or resumed on every call, even when the view did not change.
            KingdomMapFocus.SetSuspended(nowInAltView);

            // Repeated notifications for the same state stop here, so each transition is spoken
            // once.
            if (HasSeenCanvas == nowInAltView) {
                return;
            }

            HasSeenCanvas = nowInAltView;
            // Clearing both texts makes the first timeline and sidebar readout in the new view
            // speak even if it matches the last one.
            LastTimelineText = string.Empty;
            LastSidebarText = string.Empty;
            if (nowInAltView) {
                // The UI hierarchy is logged only when entering the alt view.
                ScreenTextSnapshot.LogHierarchy(
                    "Cursor reader enabled",
                    kingdomUi.gameObject);
            }
            NotifyAltViewContext(kingdomUi, nowInAltView);
        }

        /// <summary>
        /// Runs a cursor binding only while in the alt view and with no overlay locking the map.
        /// Returns false otherwise so the caller can handle the key.
        /// </summary>
        public static bool TryRunActionForKind(
                CursorBinding binding,
                InputActionDelegateValues values) {
            KingdomUiBhv kingdomUi = CurrentUi;
            if (!TryGetAltContext(kingdomUi) || !kingdomUi.InAltView
                    || IsLockedByOverlay(kingdomUi)) {
                return false;
            }

            MethodInfo method = null;
            string actionName = null;

            // Reset and CycleUp act only on the performed phase and swallow the other phases by
            // returning true. CycleDown and every other binding forward all phases. Reset clears
            // the timeline text and CycleUp clears the sidebar text, so the next readout repeats
            // even if it is unchanged.
            switch (binding) {
            case CursorBinding.Reset:
                if (!values.m_performed) {
                    return true;
                }
                LastTimelineText = string.Empty;
                method = HideAltViewMethod;
                actionName = CursorResetAction;
                break;
            case CursorBinding.CycleUp:
                if (!values.m_performed) {
                    return true;
                }
                LastSidebarText = string.Empty;
                method = UpdateTextsMethod;
                actionName = CursorCycleUpAction;
                break;
            case CursorBinding.CycleDown:
                method = SelectCellMethod;
                actionName = CursorCycleDownAction;
                break;
            default:
                method = SelectAdjacentCellMethod;
                actionName = CursorActorListAction;
                break;
            }

            return InvokeCursorAction(method, kingdomUi, actionName, values,
                "Alt map " + binding);
        }

        /// <summary>
        /// Works only outside the alt view, the opposite of TryRunActionForKind.
        /// </summary>
        public static bool TryToggleActorHeader(bool useFollow) {
            KingdomUiBhv kingdomUi = CurrentUi;
            if (!TryGetAltContext(kingdomUi) || kingdomUi.InAltView) {
                return false;
            }

            // The header is taken from the UI's field when that handle resolved. Otherwise it is
            // searched for among the children, inactive ones included.
            KingdomMapActorHeaderBhv header = ActorHeaderField == null
                ? kingdomUi.GetComponentInChildren<KingdomMapActorHeaderBhv>(true)
                : ActorHeaderField.GetValue(kingdomUi)
                    as KingdomMapActorHeaderBhv;
            if (header == null || HoverActorMethod == null) {
                DebugUnavailable("Kingdom actor header unavailable");
                return true;
            }

            string label = useFollow
                ? CursorActorFollowAction
                : CursorUiPanelAction;
            // No input event exists here, so a value set is built and passed to OnHover in its
            // place.
            InputActionDelegateValues values = new InputActionDelegateValues(
                true, false, false, 1f, StringTable.CachedText350());
            return InvokeCursorAction(HoverActorMethod, header, label, values,
                "UiPanel map cursor help " + label);
        }

        /// <summary>
        /// Available only inside the alt view. It invokes OnCurrentTopMove with a synthesized value
        /// set.
        /// </summary>
        public static bool TryRunAltViewAction() {
            KingdomUiBhv kingdomUi = CurrentUi;
            if (!TryGetAltContext(kingdomUi) || !kingdomUi.InAltView) {
                return false;
            }

            InputActionDelegateValues values = new InputActionDelegateValues(
                true, false, false, 1f, StringTable.CachedText350());
            return InvokeCursorAction(TopMoveMethod, kingdomUi,
                StringTable.CachedText351(), values, "Cursor speed cycle");
        }

        /// <summary>
        /// Returns false only when the context is invalid or the alt view is showing. Every other
        /// path consumes the input, including when a confirmation is already held or cannot start.
        /// </summary>
        public static bool TryBeginConfirmation() {
            KingdomUiBhv kingdomUi = CurrentUi;
            if (!TryGetAltContext(kingdomUi) || kingdomUi.InAltView) {
                return false;
            }

            if (MenuActionSet) {
                return true;
            }

            // Nothing is started unless the readiness probe returns a boxed true.
            if (!CanStartConfirmation(kingdomUi)) {
                return true;
            }

            InputActionDelegateValues values = new InputActionDelegateValues(
                false, false, true, 1f, StringTable.CachedText350());
            if (!InvokeCursorAction(TopMoveDecreaseMethod, kingdomUi,
                    CursorTimeMoveAction, values, "Start Time Move travel")) {
                return true;
            }

            // Set only after a successful invoke, so a failed start leaves nothing to release.
            MenuActionSet = true;
            return true;
        }

        public static bool TryCancelConfirmation() {
            // Returns false when nothing is held, so the caller's normal cancel handling runs.
            if (!MenuActionSet) {
                return false;
            }

            ReleaseConfirmation("Confirmation canceled");
            return true;
        }

        public static void AnnounceTimeline(KingdomMapTimelineBhv timeline) {
            // Only the timeline owned by the bound UI is read. Updates from any other timeline
            // instance are ignored.
            if (!TryGetAltContext(CurrentUi) || !CurrentUi.InAltView
                    || timeline == null
                    || !ReferenceEquals(timeline, GetTimeline(CurrentUi))) {
                return;
            }

            string text = ReadTimeline(timeline);
            // An empty timeline tooltip is treated as degraded and may trigger the spoken
            // unavailable notice.
            if (string.IsNullOrWhiteSpace(text)) {
                DebugUnavailable("Kingdom timeline tooltip empty");
                return;
            }

            SetText(ref LastTimelineText, text, "Timeline");
        }

        public static void AnnounceSidebar(KingdomMapEventsSidebarBhv sidebar) {
            if (!TryGetAltContext(CurrentUi) || !CurrentUi.InAltView
                    || sidebar == null
                    || !ReferenceEquals(sidebar, GetSidebar(CurrentUi))) {
                return;
            }

            string text = ReadSidebarEvent(sidebar);
            // Unlike the timeline case, an empty sidebar event is only logged and never spoken.
            if (string.IsNullOrWhiteSpace(text)) {
                ModLog.LogNotice("Kingdom sidebar event empty");
                return;
            }

            SetText(ref LastSidebarText, text, "Sidebar");
        }

        public static void SetGangEscalation(
                KingdomMapGangEscalationBhv escalation,
                bool selected) {
            if (!TryGetAltContext(CurrentUi) || !CurrentUi.InAltView
                    || escalation == null) {
                return;
            }

            try {
                if (GangEscalationActiveField == null) {
                    DebugUnavailable("Gang escalation state unavailable");
                    return;
                }

                // Writes the selection into the UI's private flag. Timeline and sidebar tooltips
                // are then hidden while an escalation is selected and shown again when it is
                // deselected.
                GangEscalationActiveField.SetValue(CurrentUi, selected);
                KingdomMapTimelineBhv timeline = GetTimeline(CurrentUi);
                KingdomMapEventsSidebarBhv sidebar = GetSidebar(CurrentUi);
                // Casting to object turns this into a plain reference check rather than Unity's
                // overloaded equality.
                if ((object)timeline != null) {
                    timeline.ToggleTooltipVisibility(!selected);
                }
                if ((object)sidebar != null) {
                    sidebar.ToggleSiegeTooltipVisibility(!selected);
                    sidebar.ToggleCursedCounterTooltip(!selected);
                }

                // Deselecting only restores the tooltips and announces nothing.
                if (!selected) {
                    return;
                }

                if (EscalationTitleField == null
                        || EscalationDescriptionField == null) {
                    DebugUnavailable("Gang escalation text metadata unavailable");
                    return;
                }

                TMP_Text title =
                    EscalationTitleField.GetValue(escalation) as TMP_Text;
                TMP_Text description = EscalationDescriptionField.GetValue(
                    escalation) as TMP_Text;

                // The title comes first and the description second. Each is sanitized, and a
                // missing text component adds an empty string.
                List<string> pieces = new List<string>();
                pieces.Add(TextSanitizer.ForLog(title == null
                    ? string.Empty
                    : title.text));
                pieces.Add(TextSanitizer.ForLog(description == null
                    ? string.Empty
                    : description.text));

                string spoken = KingdomMapCellSpeechContent.Build(pieces,
                    Localize("kingdom.cell.status.separator"));
                if (string.IsNullOrWhiteSpace(spoken)) {
                    DebugUnavailable("Gang escalation text empty");
                    return;
                }

                ModLog.LogNotice("Gang escalation: " + spoken
                    + StringTable.CachedText252());
                ScreenReaderService.Say(spoken);
                // A successful announcement re-arms the unavailable notice.
                ContextUnavailableWasAnnounced = false;
            } catch (Exception exception) {
                DebugUnavailable("Could not read gang escalation: " + exception);
            }
        }

        public static bool IsInsideActorHeader(GameObject candidate) {
            if (candidate == null || !TryGetAltContext(CurrentUi)) {
                return false;
            }

            KingdomMapActorHeaderButtonBhv header =
                candidate.GetComponentInParent<KingdomMapActorHeaderButtonBhv>(true);
            // True when the candidate or one of its ancestors has a header button inside the bound
            // UI. IsChildOf also counts the UI's own transform.
            return header != null
                && header.transform.IsChildOf(CurrentUi.transform);
        }

        public static bool IsCommonUiClear() {
            KingdomUiBhv kingdomUi = CurrentUi;
            if (!TryGetAltContext(kingdomUi) || IsLockedByOverlay(kingdomUi)) {
                return false;
            }

            // With no CommonUiBhv instance there is nothing to block, so the UI counts as clear.
            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false)) {
                return true;
            }

            CommonUiBhv commonUi = SingletonMonoBehaviour<CommonUiBhv>.Instance;
            // Clear means no character sheet and no confirmation dialog. An open inventory blocks
            // only while the selection sits in the top screen; for example, an open inventory with
            // the selection elsewhere still counts as clear.
            return !commonUi.IsCharacterSheetActive
                && !commonUi.IsConfirmationDialogActive
                && (!commonUi.IsInventoryActive || !HasActiveScreenInput());
        }

        private static bool HasActiveScreenInput() {
            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false)
                    || EventSystem.current == null) {
                return false;
            }

            ScreenStackBhv.ScreenOrderItem top =
                SingletonMonoBehaviour<ScreenStackBhv>.Instance
                    .GetTopMostScreenInstance();
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            // True only when the EventSystem's selected object is the top-most screen's root or a
            // descendant of it.
            return top != null && top.m_screenObj != null
                && selected != null && (selected == top.m_screenObj
                    || selected.transform.IsChildOf(top.m_screenObj.transform));
        }

        private static bool CanRunKingdomInput() {
            // Kingdom input runs only while the day state is WAIT_ON_PLAYER and the screen stack
            // has no top-most screen. A missing KingdomBhv or ScreenStackBhv also blocks it.
            return SingletonMonoBehaviour<KingdomBhv>.HasInstance(false)
                && SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomDaySystem
                    .GetDayState() == KingdomDayState.WAIT_ON_PLAYER
                && SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false)
                && SingletonMonoBehaviour<ScreenStackBhv>.Instance
                    .GetTopMostScreenInstance() == null;
        }

        /// <summary>
        /// Invokes the reflected method with no arguments and treats the result as a readiness
        /// flag. A missing method or an exception also counts as not ready.
        /// </summary>
        private static bool CanStartConfirmation(KingdomUiBhv kingdomUi) {
            if (TopMoveIncreaseMethod == null) {
                DebugUnavailable("Cursor blocked check unavailable");
                return false;
            }

            bool ready = false;

            try {
                object result = TopMoveIncreaseMethod.Invoke(kingdomUi, null);
                int readResult = 0;

                if (result is bool) {
                    ready = (bool)result;
                    readResult = 1;
                }

                // readResult is 1 only for a boxed bool, so the result is true only for a boxed
                // true. For example, a null result gives 0 & 0, which is false.
                return (readResult & (ready ? 1 : 0)) != 0;
            } catch (Exception exception) {
                DebugUnavailable("Could not check cursor blockers: " + exception);
                return false;
            }
        }

        private static bool IsLockedByOverlay(KingdomUiBhv kingdomUi) {
            // The inn and biome panels lock the map outright.
            if (kingdomUi.IsInnPanelActive || kingdomUi.IsBiomePanelActive) {
                return true;
            }

            if (TopMoveRespiteMethod == null) {
                DebugUnavailable("Profiler overlay check unavailable");
                // Unlike the readiness probe, a missing method here counts as locked, so map
                // actions are blocked.
                return true;
            }

            bool active = false;

            try {
                object result = TopMoveRespiteMethod.Invoke(
                    kingdomUi,
                    null);
                int readResult = 0;

                if (result is bool) {
                    active = (bool)result;
                    readResult = 1;
                }

                // Locked only for a boxed true. A null or non-bool result gives false.
                return (readResult & (active ? 1 : 0)) != 0;
            } catch (Exception exception) {
                DebugUnavailable("Could not check profiler overlay: " + exception);
                // An exception also counts as locked.
                return true;
            }
        }

        /// <summary>
        /// Passes actionName and values as the two arguments of the target method. A parameter
        /// mismatch or an exception thrown inside the method is caught and returns false.
        /// </summary>
        private static bool InvokeCursorAction(
                MethodInfo method,
                object target,
                string actionName,
                InputActionDelegateValues values,
                string logContext) {
            if (method == null || target == null) {
                DebugUnavailable(
                    "Kingdom action unavailable: " + logContext);
                return false;
            }

            try {
                method.Invoke(target, new object[] { actionName, values });
                ModLog.LogLabeled(actionName, string.Format(
                    "Invoked action '{0}': started={1}, performed={2}, canceled={3}",
                    logContext,
                    values.m_started,
                    values.m_performed,
                    values.m_canceled));
                // A successful invocation counts as success and re-arms the unavailable notice.
                ContextUnavailableWasAnnounced = false;
                return true;
            } catch (Exception exception) {
                DebugUnavailable(
                    "Could not invoke action '" + logContext + "': " + exception);
                return false;
            }
        }

        /// <summary>
        /// MenuActionSet is cleared here without a release call. SetPresentation releases first,
        /// before it calls this.
        /// </summary>
        private static void ResetState() {
            CurrentPresentation = null;
            CurrentUi = null;
            PresentationEnabled = false;
            Enabled = false;
            HasSeenCanvas = false;
            MenuActionSet = false;
            ContextUnavailableWasAnnounced = false;
            LastTimelineText = string.Empty;
            LastSidebarText = string.Empty;
        }

        private static void NotifyAltViewContext(
                KingdomUiBhv kingdomUi,
                bool inAltView) {
            // Entering the alt view reads the water escalation group and leaving it reads the land
            // group.
            FieldInfo groupField = inAltView
                ? WaterEscalationField
                : LandEscalationField;
            string message = ReadVisibleObject(groupField == null
                ? null
                : groupField.GetValue(kingdomUi) as GameObject);

            if (inAltView) {
                // In the alt view the siege tooltip text is joined after the group text.
                string siege = ReadSiegeTooltip(GetSidebar(kingdomUi));
                message = KingdomMapCellSpeechContent.Build(
                    new[] { message, siege },
                    Localize("kingdom.cell.status.separator"));
            }

            // The localized entered or exited label is used only when no UI text was found.
            if (string.IsNullOrWhiteSpace(message)) {
                message = Localize(inAltView
                    ? "kingdom.map.altViewEntered"
                    : "kingdom.map.altViewExited");
            }

            // If localization is also missing, nothing is spoken except the unavailable notice.
            if (string.IsNullOrWhiteSpace(message)) {
                DebugUnavailable("Kingdom map context missing translated label");
                return;
            }

            ModLog.LogNotice(string.Format(
                "Alt view={0}: {1}", inAltView, message));
            ScreenReaderService.Say(message);
            ContextUnavailableWasAnnounced = false;
        }

        private static bool TryGetAltContext(KingdomUiBhv kingdomUi) {
            // Every condition must hold: the same instance as the bound UI, an enabled
            // presentation whose map is open, an active UI object, and the keyboard as the active
            // input device. For example, with a gamepad active every entry point returns early.
            return kingdomUi != null
                && ReferenceEquals(kingdomUi, CurrentUi)
                && CurrentPresentation != null
                && PresentationEnabled
                && Enabled
                && CurrentPresentation.IsMapOpen
                && kingdomUi.gameObject.activeInHierarchy
                && SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                && SingletonMonoBehaviour<InputSystemBhv>.Instance
                    .ActiveInputDevice == InputSystemBhv.InputDevice.KEYBOARD;
        }

        /// <summary>
        /// Calls TopMoveDecrease again with a different phase set and a zero value to end the held
        /// action.
        /// </summary>
        private static void ReleaseConfirmation(string reason) {
            if (!MenuActionSet) {
                return;
            }

            KingdomUiBhv kingdomUi = CurrentUi;
            InputActionDelegateValues values = new InputActionDelegateValues(
                false, true, false, 0f, StringTable.CachedText350());

            InvokeCursorAction(TopMoveDecreaseMethod, kingdomUi,
                CursorTimeMoveAction, values, "Restore menu actions: " + reason);
            // Cleared even if the invoke failed, for example when CurrentUi is null, so the flag
            // is not left set.
            MenuActionSet = false;
        }

        private static string ReadSiegeTooltip(
                KingdomMapEventsSidebarBhv sidebar) {
            // Returns empty when the sidebar or either reflection handle is missing.
            if (sidebar == null || SiegeTooltipField == null
                    || TooltipTextField == null) {
                return string.Empty;
            }

            try {
                TextTooltipBhv tooltip =
                    SiegeTooltipField.GetValue(sidebar) as TextTooltipBhv;
                // Reads the tooltip's private display string rather than any visible text
                // component.
                string text = tooltip == null
                    ? string.Empty
                    : TooltipTextField.GetValue(tooltip) as string;

                return TextSanitizer.ForLog(text);
            } catch (Exception exception) {
                DebugUnavailable("Could not read kingdom event tooltip: " + exception);
                return string.Empty;
            }
        }

        private static string ReadTimeline(KingdomMapTimelineBhv timeline) {
            if (TimelineObjectListField == null
                    || TimelineSelectedIndexField == null
                    || TooltipTextField == null) {
                DebugUnavailable("Kingdom timeline metadata unavailable");
                return string.Empty;
            }

            try {
                List<GameObject> dayMarkers =
                    TimelineObjectListField.GetValue(timeline)
                        as List<GameObject>;
                // The unboxing cast sits inside the try, so a missing or non-int value is caught
                // and returns empty.
                int index = (int)TimelineSelectedIndexField.GetValue(timeline);

                // Out-of-range indexes return empty. For example, with 5 markers, -1 and 5 both
                // give an empty string, and 0 to 4 read that marker's tooltip.
                if (dayMarkers == null || index < 0) {
                    return string.Empty;
                }

                if (index >= dayMarkers.Count || dayMarkers[index] == null) {
                    return string.Empty;
                }

                TextTooltipBhv tooltip =
                    dayMarkers[index].GetComponent<TextTooltipBhv>();
                string text = tooltip == null
                    ? string.Empty
                    : TooltipTextField.GetValue(tooltip) as string;

                return TextSanitizer.ForLog(text);
            } catch (Exception exception) {
                DebugUnavailable("Could not read kingdom timeline tooltip: " + exception);
                return string.Empty;
            }
        }

        private static string ReadSidebarEvent(
                KingdomMapEventsSidebarBhv sidebar) {
            if (SidebarObjectListField == null
                    || SidebarSelectedIndexField == null) {
                DebugUnavailable("Sidebar event metadata unavailable");
                return string.Empty;
            }

            try {
                List<GameObject> events =
                    SidebarObjectListField.GetValue(sidebar)
                        as List<GameObject>;
                // Unboxed inside the try, like the timeline index.
                int index =
                    (int)SidebarSelectedIndexField.GetValue(sidebar);

                if (events == null || index < 0) {
                    return string.Empty;
                }

                if (index >= events.Count || events[index] == null) {
                    return string.Empty;
                }

                KingdomSiegeEventObjectBhv eventObject =
                    events[index].GetComponent<KingdomSiegeEventObjectBhv>();
                KingdomSiegeInstance siege = eventObject == null
                    ? null
                    : eventObject.KingdomSiegeInstance;

                if (siege == null
                        || !SingletonMonoBehaviour<KingdomBhv>.HasInstance(
                            false)) {
                    return string.Empty;
                }

                List<string> pieces = new List<string>();
                // The inn name is added only when the siege's cell is an inn container with an inn
                // instance. Other cell types skip the name.
                object cell = SingletonMonoBehaviour<KingdomBhv>
                    .Instance.KingdomMapManager.KingdomMap.TryGetCell(
                        siege.m_Coordinates);
                KingdomMapCellInnContainer innCell =
                    cell as KingdomMapCellInnContainer;

                if (innCell != null && innCell.InnInstance != null) {
                    pieces.Add(innCell.InnInstance.Name);
                }

                // Pieces go in this order: inn name, localized start text, then the delay
                // formatted into its template. For example, a Delay of 3 is passed as argument
                // {0}.
                pieces.Add(Localize("kingdom.siege.starts"));
                pieces.Add(LocalizedFormat("kingdom.siege.delay",
                    siege.Delay));

                return KingdomMapCellSpeechContent.Build(pieces,
                    Localize("kingdom.cell.status.separator"));
            } catch (Exception exception) {
                DebugUnavailable("Could not read sidebar event info: " + exception);
                return string.Empty;
            }
        }

        private static void SetText(
                ref string lastText,
                string text,
                string label) {
            // Blank text and text identical to the last spoken text, compared ordinally, are
            // skipped. Otherwise the ref field is updated before speaking.
            if (string.IsNullOrWhiteSpace(text)
                    || string.Equals(lastText, text, StringComparison.Ordinal)) {
                return;
            }

            lastText = text;
            ModLog.LogNotice("KingdomMap " + label + ": " + text
                + StringTable.CachedText252());
            ScreenReaderService.Say(text);
            ContextUnavailableWasAnnounced = false;
        }

        private static string ReadVisibleObject(GameObject source) {
            if (source == null) {
                return string.Empty;
            }

            // The true argument includes inactive children, so hidden text can be read too.
            TMP_Text[] texts = source.GetComponentsInChildren<TMP_Text>(true);
            List<string> pieces = new List<string>();

            for (int index = 0; index < texts.Length; index += 1) {
                string raw = texts[index] == null ? string.Empty : texts[index].text;
                string text = TextSanitizer.ForLog(raw);
                // Blank entries and exact duplicates are dropped, keeping first-seen order. For
                // example, "A", "", "A", "B" gives "A" then "B".
                if (!string.IsNullOrWhiteSpace(text) && !pieces.Contains(text)) {
                    pieces.Add(text);
                }
            }

            return string.Join(StringTable.CachedText133(), pieces.ToArray());
        }

        private static KingdomMapTimelineBhv GetTimeline(
                KingdomUiBhv kingdomUi) {
            // When the field handle resolved, its value is returned even if null, with no fallback
            // to the child search.
            if (TimelineField != null) {
                return TimelineField.GetValue(kingdomUi)
                    as KingdomMapTimelineBhv;
            }

            return kingdomUi.GetComponentInChildren<KingdomMapTimelineBhv>(true);
        }

        private static KingdomMapEventsSidebarBhv GetSidebar(
                KingdomUiBhv kingdomUi) {
            if (SidebarField != null) {
                return SidebarField.GetValue(kingdomUi)
                    as KingdomMapEventsSidebarBhv;
            }

            return kingdomUi.GetComponentInChildren<KingdomMapEventsSidebarBhv>(true);
        }

        private static string Localize(string id) {
            Assets.Code.Locale.Localization localization;
            // Returns empty when the Localization singleton does not exist yet.
            if (!Singleton<Assets.Code.Locale.Localization>.TryGetInstance(out localization)) {
                return string.Empty;
            }

            return TextSanitizer.ForLog(localization.TryGetString(id, false));
        }

        private static string LocalizedFormat(string id, params object[] args) {
            string format = Localize(id);
            // A blank template returns empty without calling string.Format.
            return string.IsNullOrWhiteSpace(format)
                ? string.Empty
                : string.Format(format, args);
        }

        private static void DebugUnavailable(string message) {
            // Every degraded condition is logged. Speech follows only when the notice has not
            // already been given since the last success.
            ModLog.LogError2("Kingdom map menu degraded: " + message);
            if (ContextUnavailableWasAnnounced) {
                return;
            }

            ContextUnavailableWasAnnounced = true;
            ScreenReaderService.Say(Loc.Get(Loc.KingdomMapUnavailable));
        }
    }
}
