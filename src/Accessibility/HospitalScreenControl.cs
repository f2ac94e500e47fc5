/*
 * Drives the hospital screen's own candidate-switching and operation-button methods from the
 * keyboard, invoking them through reflection, then speaks what changed. TryStepFocus and
 * TryInvokeSelection follow the same pattern. First they check that the keyboard is the active
 * device and that an active hospital screen exists. Then they snapshot the screen's candidate
 * index or current actor, invoke the native method and read that state again. They speak only when
 * the value differs. All reflected members are resolved once in static initialisers and may be
 * null, so each path checks its member before use.
 */
using System;
using System.Reflection;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using HarmonyLib;

namespace Accessibility
{
    /// <summary>
    /// Bridges keyboard input to the game's native hospital operation controls.
    /// </summary>
    internal static class HospitalScreenControl
    {
        /// <summary>
        /// Each button-style method is looked up by its exact parameter list (string,
        /// InputActionDelegateValues). If no overload matches, AccessTools.Method returns null and
        /// the field stays null.
        /// </summary>
        private static readonly MethodInfo PreviousCandidateMethod = AccessTools.Method(
            typeof(HospitalScreenBhv),
            StringTable.PreviousCandidateMethodName(),
            new Type[] { typeof(string), typeof(InputActionDelegateValues) });

        private static readonly MethodInfo NextCandidateMethod = AccessTools.Method(
            typeof(HospitalScreenBhv),
            StringTable.NextCandidateMethodName(),
            new Type[] { typeof(string), typeof(InputActionDelegateValues) });

        /// <summary>
        /// Takes an absolute candidate index rather than a direction, and is used only on the
        /// kingdom inn path.
        /// </summary>
        private static readonly MethodInfo MovePageCandidateMethod = AccessTools.Method(
            typeof(HospitalScreenBhv),
            StringTable.CandidateIndexMethodName(),
            new Type[] { typeof(int) });

        private static readonly MethodInfo RemoveButtonMethod = AccessTools.Method(
            typeof(HospitalScreenBhv),
            StringTable.RemoveButtonMethodName(),
            new Type[] { typeof(string), typeof(InputActionDelegateValues) });

        private static readonly MethodInfo ChangeButtonMethod = AccessTools.Method(
            typeof(HospitalScreenBhv),
            StringTable.ChangeButtonMethodName(),
            new Type[] { typeof(string), typeof(InputActionDelegateValues) });

        /// <summary>
        /// This field and the actor field below are read before and after each native call, to
        /// detect whether the call actually changed anything.
        /// </summary>
        private static readonly FieldInfo CurrentCandidateIndexField = AccessTools.Field(
            typeof(HospitalScreenBhv),
            StringTable.Text572());

        private static readonly FieldInfo CurrentActorField = AccessTools.Field(
            typeof(HospitalScreenBhv),
            StringTable.CurrentActorFieldName());

        /// <summary>
        /// Moves the native candidate focus one step and announces the candidate it lands on.
        /// </summary>
        public static bool TryStepFocus(CandidateMoveDirection direction)
        {
            HospitalScreenBhv hospitalScreen;
            if (!TryGetActiveHospitalScreen(out hospitalScreen))
            {
                return false;
            }

            // In the kingdom inn the direction methods are not used; the index is stepped by hand
            // and passed to the page method instead. Each path therefore needs its own method to
            // be present.
            bool isKingdomInn = IsKingdomInn();
            MethodInfo moveCandidateMethod = direction == CandidateMoveDirection.Previous
                ? PreviousCandidateMethod
                : NextCandidateMethod;
            if ((!isKingdomInn && moveCandidateMethod == null) || (isKingdomInn && MovePageCandidateMethod == null))
            {
                ModLog.LogError2(string.Format("Cannot move {0} candidate: hospital focus method is missing.", direction));
                return false;
            }

            try
            {
                int previousIndex;
                // The index before the move is the baseline for detecting change. The kingdom inn
                // path cannot continue without it, because it also needs this value to compute the
                // target index.
                bool hadPreviousIndex = TryGetCurrentCandidateIndex(hospitalScreen, out previousIndex);

                if (isKingdomInn)
                {
                    if (!hadPreviousIndex)
                    {
                        ModLog.LogError2(string.Format("Cannot move {0} candidate: current candidate index is unavailable.", direction));
                        return false;
                    }

                    // The page method is invoked only while the input focus is the job-change
                    // list. With any other focus nothing is invoked, the index stays the same, and
                    // the attempt is logged as unchanged. Example: from index 1, Next requests 2
                    // and Previous requests 0.
                    if (InputSystemBhv.Instance.Focus == InputSystemBhv.InputFocus.ListHospitalJobChange)
                    {
                        int nextAbsoluteIndex = previousIndex + (direction == CandidateMoveDirection.Previous ? -1 : 1);
                        MovePageCandidateMethod.Invoke(hospitalScreen, new object[] { nextAbsoluteIndex });
                    }
                }
                else
                {
                    string transitionName = direction == CandidateMoveDirection.Previous
                        ? StringTable.Text567()
                        : StringTable.Text566();
                    // The same values object is built fresh here and in TryInvokeSelection, with
                    // identical arguments.
                    InputActionDelegateValues values = new InputActionDelegateValues(
                        true,
                        false,
                        false,
                        1.0f,
                        StringTable.CachedText350());
                    moveCandidateMethod.Invoke(hospitalScreen, new object[] { transitionName, values });
                }

                int currentIndex;
                // A move counts when the new index can be read and either there was no baseline or
                // the index differs. Example: 0 before and 1 after announces candidate 1; 2 before
                // and 2 after stays silent.
                bool moved = TryGetCurrentCandidateIndex(hospitalScreen, out currentIndex)
                    && (!hadPreviousIndex || currentIndex != previousIndex);
                if (moved)
                {
                    AnnounceCandidate(currentIndex);
                }

                // The unchanged message records the current input focus, which is what decides
                // whether the kingdom inn path invoked anything.
                string diagnostic = moved
                    ? string.Format(StringTable.CandidateMovedFormat(), direction, isKingdomInn)
                    : string.Format(StringTable.CandidateUnchangedFormat(), direction, InputSystemBhv.Instance.Focus);
                ModLog.LogLabeled(
                    direction == CandidateMoveDirection.Previous
                        ? StringTable.PreviousCandidateLogLabel()
                        : StringTable.NextCandidateLogLabel(),
                    diagnostic);
                // Returns true whenever the native call completed, whether or not the index moved.
                // Only missing prerequisites or exceptions return false.
                return true;
            }
            catch (Exception exception)
            {
                // An exception thrown inside the invoked method arrives wrapped in a
                // TargetInvocationException and is caught here as well.
                ModLog.LogError2(string.Format("Failed to move {0} operation candidate: {1}", direction, exception));
                return false;
            }
        }

        /// <summary>
        /// Kingdom inn needs both the inn game mode and a GameTypeMgr reporting the kingdom game
        /// type. HasInstance is evaluated before Instance is read.
        /// </summary>
        private static bool IsKingdomInn()
        {
            return GameModeMgr.CurrentMode == GameModeType.INN
                && Singleton<GameTypeMgr>.HasInstance()
                && Singleton<GameTypeMgr>.Instance.CurrentGameType == GameType.KINGDOM;
        }

        /// <summary>
        /// Triggers the native operation button.
        /// </summary>
        public static bool TryInvokeSelection(OperationTargetKind target)
        {
            HospitalScreenBhv hospitalScreen;
            if (!TryGetActiveHospitalScreen(out hospitalScreen))
            {
                return false;
            }

            // Any target other than Remove uses the change button.
            MethodInfo method = target == OperationTargetKind.Remove ? RemoveButtonMethod : ChangeButtonMethod;
            if (method == null)
            {
                ModLog.LogError2(string.Format("Cannot request {0} operation: native button method is missing.", target));
                return false;
            }

            try
            {
                uint previousGuid;
                // The actor guid before the press is compared with the one after it. When no actor
                // was selected before, any actor found afterwards counts as new.
                bool hadPreviousGuid = TryGetCurrentActorGuid(hospitalScreen, out previousGuid);
                string transitionMethodName = target == OperationTargetKind.Remove
                    ? StringTable.Text576()
                    : StringTable.Text575();
                InputActionDelegateValues values = new InputActionDelegateValues(
                    true,
                    false,
                    false,
                    1.0f,
                    StringTable.CachedText350());

                // The transition name and values are passed as the button method's two parameters,
                // the same shape the candidate step uses.
                method.Invoke(hospitalScreen, new object[] { transitionMethodName, values });

                ActorInstance currentActor;
                if (TryGetCurrentActor(hospitalScreen, out currentActor))
                {
                    // Only a changed actor is announced, and only then is the coroutine named by
                    // StringTable.OperationCoroutineName started on the screen. A press with no
                    // change does neither.
                    if (!hadPreviousGuid || currentActor.ActorGuid != previousGuid)
                    {
                        AnnounceActor(currentActor);
                        HospitalActionController.StartScreenCoroutine(hospitalScreen, StringTable.OperationCoroutineName());
                    }
                }

                ModLog.LogLabeled(
                    target == OperationTargetKind.Remove
                        ? StringTable.RemoveOperationLogLabel()
                        : StringTable.ChangeOperationLogLabel(),
                    string.Format(
                        "Requested {0} operation through the native hospital button path.",
                        target));
                return true;
            }
            catch (Exception exception)
            {
                ModLog.LogError2(string.Format(
                    "Failed to request {0} operation through the native hospital button path: {1}",
                    target,
                    exception));
                return false;
            }
        }

        private static bool TryGetActiveHospitalScreen(out HospitalScreenBhv hospitalScreen)
        {
            hospitalScreen = null;
            // When the keyboard is not the active device, both public actions return false without
            // touching the screen.
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                || InputSystemBhv.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.Keyboard)
            {
                return false;
            }

            hospitalScreen = HospitalScreenLocator.FindHospitalScreen();
            return hospitalScreen != null && hospitalScreen.gameObject.activeInHierarchy;
        }

        private static bool TryGetCurrentCandidateIndex(HospitalScreenBhv hospitalScreen, out int candidateIndex)
        {
            // -1 is the out value on every failure path. Callers act on the returned bool, not on
            // this value.
            candidateIndex = -1;
            if (CurrentCandidateIndexField == null)
            {
                ModLog.LogWarning2("Cannot read candidate index: _currentCandidateIndex field is missing.");
                return false;
            }

            try
            {
                object value = CurrentCandidateIndexField.GetValue(hospitalScreen);
                // Only a boxed int is accepted. Null or any other type falls through to false.
                if (value is int)
                {
                    int index = (int)value;
                    candidateIndex = index;
                    return true;
                }
            }
            catch (Exception exception)
            {
                ModLog.LogError2(string.Format("Failed to read candidate index: {0}", exception));
            }

            return false;
        }

        private static bool TryGetCurrentActorGuid(HospitalScreenBhv hospitalScreen, out uint actorGuid)
        {
            // 0 is the out value only on failure; callers check the bool before comparing guids.
            actorGuid = 0;
            ActorInstance currentActor;
            if (!TryGetCurrentActor(hospitalScreen, out currentActor))
            {
                return false;
            }

            actorGuid = currentActor.ActorGuid;
            return true;
        }

        private static bool TryGetCurrentActor(HospitalScreenBhv hospitalScreen, out ActorInstance currentActor)
        {
            currentActor = null;
            if (CurrentActorField == null)
            {
                ModLog.LogWarning2("Cannot read character guid: _currentActor field is missing.");
                return false;
            }

            try
            {
                currentActor = CurrentActorField.GetValue(hospitalScreen) as ActorInstance;
                // A null or non-ActorInstance value counts as failure without any log entry.
                return currentActor != null;
            }
            catch (Exception exception)
            {
                ModLog.LogError2(string.Format("Failed to read character guid: {0}", exception));
                return false;
            }
        }

        private static void AnnounceCandidate(int candidateIndex)
        {
            string label = GetCandidateLabel(candidateIndex);
            // Indices outside 0 to 2 produce an empty label, so nothing is spoken for them.
            if (string.IsNullOrWhiteSpace(label))
            {
                return;
            }

            string text = Loc.Get(StringTable.CandidateAnnouncementKey(), label);
            ModLog.LogNotice(string.Format(StringTable.CandidateAnnouncementLogFormat(), candidateIndex, text));
            ScreenReaderService.Say(text);
        }

        private static string GetCandidateLabel(int candidateIndex)
        {
            string key = GetCandidateKey(candidateIndex);
            if (string.IsNullOrWhiteSpace(key))
            {
                ModLog.LogWarning2(string.Format(StringTable.MissingCandidateKeyFormat(), candidateIndex));
                return string.Empty;
            }

            Assets.Code.Locale.Localization localization = Singleton<Assets.Code.Locale.Localization>.Instance;
            if (localization == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.MissingLocalizationFormat(), candidateIndex));
                return string.Empty;
            }

            // Prefix and name come from the game's own Localization singleton. They are joined by
            // StringTable.CachedText133(), and outer whitespace is trimmed before sanitising.
            string prefix = localization.GetString(StringTable.CandidatePrefixKey(), true);
            string name = localization.GetString(key, true);
            return TextSanitizer.ForLog((prefix + StringTable.CachedText133() + name).Trim());
        }

        /// <summary>
        /// Only three candidate slots are mapped. Any other index returns empty, which
        /// GetCandidateLabel logs as a missing key.
        /// </summary>
        private static string GetCandidateKey(int candidateIndex)
        {
            switch (candidateIndex)
            {
                case 0:
                    return StringTable.FirstCandidateKey();
                case 1:
                    return StringTable.SecondCandidateKey();
                case 2:
                    return StringTable.ThirdCandidateKey();
                default:
                    return string.Empty;
            }
        }

        private static void AnnounceActor(ActorInstance actor)
        {
            string label = ActorDescriber.GetActorLabel(actor);
            // An actor without a label is skipped silently, with no log entry.
            if (string.IsNullOrWhiteSpace(label))
            {
                return;
            }

            string text = Loc.Get(StringTable.ActorAnnouncementKey(), label);
            ModLog.LogNotice(string.Format(StringTable.ActorAnnouncementLogFormat(), actor.ActorGuid, text));
            ScreenReaderService.Say(text);
        }
    }
}
