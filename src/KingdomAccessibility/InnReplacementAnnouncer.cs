/*
 * Speaks the inn replacement screen for a screen reader, then announces how a hero replacement
 * turned out. AnnounceReplacementScreen resets the shared static state to the newly opened screen
 * and subscribes to two roster events. It speaks the localized title and, when keyboard and mouse
 * are active, moves EventSystem selection onto the element for the screen's last selected actor.
 * BeginReplacement must follow on that same screen to arm the state, and it records which party
 * member should leave when the actor's two GUID fields match. Whichever roster event arrives first
 * then speaks one result through AnnounceResult, and CancelReplacement reports a replacement that
 * never got a result before clearing everything. Private fields of the game's behaviours are read
 * by reflection, and ReportFailure speaks at most one failure message per screen session.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Roster;
using Assets.Code.Roster.Events;
using Assets.Code.UI;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KingdomAccessibility
{
    internal static class InnReplacementAnnouncer
    {
        private const string ReplacementScreenTitleKey = "inn_replacement_screen_title";
        private const string ReplacementLabelKey = "inn_travelogue_hero_replacement_label";
        private const string ReplacementAddTooltipKey = "inn_replacement_add_tooltip";
        private const string StationHeroTooltipKey = "kingdom_inn_replacement_station_hero_tooltip_label";

        /// <summary>
        /// These are resolved once, when the class is first used. A lookup that fails leaves a null
        /// FieldInfo, and the accessor helpers below report that null as a failure instead of
        /// throwing.
        /// </summary>
        private static readonly FieldInfo ActorElementsField = AccessTools.Field(typeof(InnReplacementScreenWidgetBhv), StringTable.vA());
        private static readonly FieldInfo ActorDataContextField = AccessTools.Field(typeof(InnReplacementActorBhv), StringTable.CachedText231());
        private static readonly FieldInfo ActorToolTipField = AccessTools.Field(typeof(InnReplacementActorBhv), StringTable.vf());
        private static readonly FieldInfo TooltipTextField = AccessTools.Field(typeof(TextTooltipBhv), StringTable.CachedText247());
        private static readonly FieldInfo ActorGuidField = AccessTools.Field(typeof(InnReplacementActorBhv), StringTable.vE());
        private static readonly FieldInfo PotentialActorGuidField = AccessTools.Field(typeof(InnReplacementActorBhv), StringTable.ve());

        /// <summary>
        /// Holds the instance ID of the screen given to AnnounceReplacementScreen, or 0 when there
        /// is none. BeginReplacement ignores actors that sit under any other screen.
        /// </summary>
        private static int activeScreenId;
        private static bool listenersRegistered;
        /// <summary>
        /// Set only by BeginReplacement. Both roster handlers do nothing unless this is true and
        /// replacementAnnounced is false.
        /// </summary>
        private static bool awaitingReplacement;
        private static bool replacementAnnounced;
        /// <summary>
        /// Makes ReportFailure speak only the first failure until ResetState or CancelReplacement
        /// clears it. BeginReplacement leaves this flag untouched.
        /// </summary>
        private static bool failureAnnounced;
        /// <summary>
        /// A value of 0 turns off the status-change handler, so only the added-to-party event can
        /// produce a result.
        /// </summary>
        private static uint expectedLeavingActorGuid;

        public static void AnnounceReplacementScreen(InnReplacementScreenWidgetBhv screen)
        {
            // This runs before the null check, so a null screen still drops the previous session's
            // listeners and sets activeScreenId to 0. Any later BeginReplacement call is then
            // ignored.
            ResetState(screen);

            if (screen == null)
            {
                ReportFailure(StringTable.mQ());
                return;
            }

            SubscribeListeners();

            // The title is spoken whatever the input device is. Only focus placement depends on
            // the device.
            string title = Localize(StringTable.Vy());
            if (!string.IsNullOrWhiteSpace(title))
            {
                ModLog.LogNotice(StringTable.VZ() + TextSanitizer.ForLog(title));
                ScreenReaderService.Say(title);
            }

            if (!IsKeyboardMouseActive())
            {
                ModLog.LogNotice(StringTable.Vz());
                return;
            }

            // The screen's element map is keyed by actor GUID. A missing map, a missing key or a
            // destroyed object (which compares equal to null in Unity) all end here as a failure.
            Dictionary<uint, GameObject> actorElements = GetFieldValue<Dictionary<uint, GameObject>>(ActorElementsField, screen, StringTable.vA());
            GameObject actorObject;
            if (actorElements == null || !actorElements.TryGetValue(screen.LastSelectedActorGuid, out actorObject) || actorObject == null)
            {
                ReportFailure(string.Format(StringTable.va(), screen.LastSelectedActorGuid));
                return;
            }

            Selectable selectable = actorObject.GetComponent<Selectable>();
            // The element must be enabled, active in the hierarchy and interactable. Otherwise its
            // full hierarchy path is logged with the failure.
            if (!IsSelectable(selectable))
            {
                ReportFailure(StringTable.vB() + GetPath(actorObject.transform));
                return;
            }

            if (EventSystem.current == null)
            {
                ReportFailure(StringTable.Text590());
                return;
            }

            ModLog.LogNotice(string.Format(StringTable.vb(), GetPath(actorObject.transform), selectable.navigation.mode));
            EventSystem.current.SetSelectedGameObject(actorObject);
        }

        /// <summary>
        /// If an armed replacement never produced a result, the failure is spoken before the reset.
        /// The reset comes after it, so the next session can speak its own failure again.
        /// </summary>
        public static void CancelReplacement()
        {
            if (awaitingReplacement && !replacementAnnounced)
            {
                ReportFailure(StringTable.vC());
            }

            UnsubscribeListeners();
            // Unlike ResetState, this returns activeScreenId to 0, so BeginReplacement is ignored
            // until a screen is announced again.
            activeScreenId = 0;
            awaitingReplacement = false;
            replacementAnnounced = false;
            failureAnnounced = false;
            expectedLeavingActorGuid = 0u;
        }

        public static void BeginReplacement(InnReplacementActorBhv actor)
        {
            // The pending state is cleared first, so a second call replaces the first one. Any
            // early return below leaves nothing armed.
            awaitingReplacement = false;
            replacementAnnounced = false;
            expectedLeavingActorGuid = 0u;

            if (actor == null)
            {
                ReportFailure(StringTable.vc());
                return;
            }

            InnReplacementScreenWidgetBhv screen = actor.GetComponentInParent<InnReplacementScreenWidgetBhv>(true);
            // GetComponentInParent also searches inactive parents. The instance-ID check only
            // accepts the screen that was last announced.
            if (screen == null || screen.GetInstanceID() != activeScreenId)
            {
                ModLog.LogNotice(StringTable.vD());
                return;
            }

            // While the screen is adding a hero, nothing is armed, so neither roster handler will
            // speak for this action.
            if (screen.IsAddingHero)
            {
                ModLog.LogNotice(StringTable.vd());
                return;
            }

            uint actorGuid;
            uint potentialActorGuid;
            // Both fields must hold a boxed uint. If either read fails, the method returns with
            // awaitingReplacement still false.
            if (!TryGetUintField(ActorGuidField, actor, StringTable.vE(), out actorGuid) || !TryGetUintField(PotentialActorGuidField, actor, StringTable.ve(), out potentialActorGuid))
            {
                return;
            }

            // Arming happens even when the two GUIDs differ. The leaving actor is recorded only
            // when the GUIDs are nonzero and equal: 42 and 42 records 42, while 42 and 57 leaves
            // 0.
            awaitingReplacement = true;
            if (actorGuid != 0u && actorGuid == potentialActorGuid)
            {
                expectedLeavingActorGuid = actorGuid;
            }

            ModLog.LogNotice(string.Format(StringTable.vF(), actorGuid, potentialActorGuid, expectedLeavingActorGuid));
        }

        /// <summary>
        /// Builds a spoken label for any object inside a replacement actor element. It collects two
        /// data-context strings and the tooltip text, drops blanks and exact duplicates, and joins
        /// what remains with a separator. For example, values "A", "B" and a tooltip "A" give "A",
        /// separator, "B". It returns an empty string when no actor is found above the target.
        /// </summary>
        public static string BuildActorLabel(GameObject target)
        {
            if (target == null)
            {
                return string.Empty;
            }

            InnReplacementActorBhv actor = target.GetComponentInParent<InnReplacementActorBhv>(true);
            if (actor == null)
            {
                return string.Empty;
            }

            List<string> parts = new List<string>();
            DataContextBhv dataContext = GetFieldValue<DataContextBhv>(ActorDataContextField, actor, StringTable.CachedText231());
            if (dataContext != null)
            {
                AddUnique(parts, dataContext.GetStringValue(StringTable.CachedText86()));
                AddUnique(parts, dataContext.GetStringValue(StringTable.Text615()));
            }

            TextTooltipBhv tooltip = GetFieldValue<TextTooltipBhv>(ActorToolTipField, actor, StringTable.vf());
            // A null tooltip goes through GetStringField, which reports a failure and adds nothing
            // to the label.
            AddUnique(parts, GetStringField(TooltipTextField, tooltip, StringTable.CachedText204()));

            return string.Join(StringTable.Text603(), parts.ToArray());
        }

        /// <summary>
        /// Only the first result while armed is spoken. A name that cannot be resolved reports a
        /// failure and leaves the state armed.
        /// </summary>
        private static void OnReplacementAddedToParty(EventRosterReplacementActorAddedToParty evt)
        {
            if (!awaitingReplacement || replacementAnnounced || evt == null)
            {
                return;
            }

            string replacementName = GetActorName(evt.m_ReplacementActorGuid);
            if (string.IsNullOrWhiteSpace(replacementName))
            {
                ReportFailure(string.Format(StringTable.vG(), evt.m_ReplacementActorGuid));
                return;
            }

            string message;
            // A zero replacing GUID puts the name into a localized format string as {0}. Any other
            // value appends a localized label to the name.
            if (evt.m_ReplacingActorGuid == 0u)
            {
                string format = Localize(StringTable.vg());
                // A missing format string gives an empty message, which AnnounceResult turns into
                // a reported failure.
                message = string.IsNullOrWhiteSpace(format) ? string.Empty : string.Format(format, replacementName);
            }
            else
            {
                message = CombineParts(replacementName, Localize(StringTable.vH()));
            }

            AnnounceResult(message, string.Format(StringTable.vh(), evt.m_ReplacementActorGuid, evt.m_ReplacingActorGuid));
        }

        /// <summary>
        /// This is the fallback path. It acts only for the recorded leaving actor, and only when
        /// that actor moves from PARTY to any other status.
        /// </summary>
        private static void OnRosterStatusChanged(EventRosterEntryStatusChanged evt)
        {
            if (!awaitingReplacement || replacementAnnounced || expectedLeavingActorGuid == 0u || evt == null || evt.m_ActorGuid != expectedLeavingActorGuid || evt.m_FromRosterStatus != RosterStatusType.PARTY || evt.m_ToRosterStatus == RosterStatusType.PARTY)
            {
                return;
            }

            string actorName = GetActorName(evt.m_ActorGuid);
            string label = Localize(StringTable.vI());
            AnnounceResult(CombineParts(actorName, label), string.Format(StringTable.vi(), evt.m_ActorGuid, evt.m_FromRosterStatus, evt.m_ToRosterStatus));
        }

        /// <summary>
        /// An empty message is reported and the state stays armed, so the other event can still
        /// announce. A successful announcement disarms the state, so neither handler speaks again.
        /// </summary>
        private static void AnnounceResult(string message, string context)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                ReportFailure(StringTable.vJ() + context);
                return;
            }

            replacementAnnounced = true;
            awaitingReplacement = false;
            expectedLeavingActorGuid = 0u;

            ModLog.LogNotice(StringTable.vj() + context + StringTable.tv() + TextSanitizer.ForLog(message));
            ScreenReaderService.Say(message);
        }

        private static void SubscribeListeners()
        {
            // Removing first means that announcing the screen again never registers the handlers
            // twice.
            UnsubscribeListeners();
            EventManager.AddListener<EventRosterReplacementActorAddedToParty>(OnReplacementAddedToParty, false);
            EventManager.AddListener<EventRosterEntryStatusChanged>(OnRosterStatusChanged, false);
            listenersRegistered = true;
        }

        private static void UnsubscribeListeners()
        {
            // The flag ensures RemoveListener is only called after a matching AddListener.
            if (!listenersRegistered)
            {
                return;
            }

            EventManager.RemoveListener<EventRosterReplacementActorAddedToParty>(OnReplacementAddedToParty);
            EventManager.RemoveListener<EventRosterEntryStatusChanged>(OnRosterStatusChanged);
            listenersRegistered = false;
        }

        /// <summary>
        /// Looks the actor up in the game's actor library and falls back to the class description
        /// when the name is blank. It reports a failure and returns empty when the library or the
        /// actor is missing.
        /// </summary>
        private static string GetActorName(uint actorGuid)
        {
            Assets.Code.Library.Library<uint, ActorInstance> actorLibrary;
            if (!SingletonMonoBehaviour<Assets.Code.Library.Library<uint, ActorInstance>>.TryGetInstance(out actorLibrary))
            {
                ReportFailure(StringTable.rp());
                return string.Empty;
            }

            ActorInstance actor = actorLibrary.GetLibraryElement(actorGuid);
            if (actor == null)
            {
                ReportFailure(string.Format(StringTable.UG(), actorGuid));
                return string.Empty;
            }

            string name = actor.ActorName;
            if (string.IsNullOrWhiteSpace(name))
            {
                name = ActorDescription.GetClassName(actor);
            }

            return TextSanitizer.ForLog(name);
        }

        /// <summary>
        /// Returns empty when no localization instance exists. Callers treat an empty result as
        /// missing text.
        /// </summary>
        private static string Localize(string key)
        {
            Localization localization;
            if (!Singleton<Localization>.TryGetInstance(out localization))
            {
                ReportFailure(StringTable.UI() + key);
                return string.Empty;
            }

            return localization.GetString(key, true);
        }

        private static void ResetState(InnReplacementScreenWidgetBhv screen)
        {
            UnsubscribeListeners();
            activeScreenId = screen == null ? 0 : screen.GetInstanceID();
            awaitingReplacement = false;
            replacementAnnounced = false;
            failureAnnounced = false;
            expectedLeavingActorGuid = 0u;
        }

        private static bool IsKeyboardMouseActive()
        {
            return InputSystemBhv.HasInstance(false) && InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.KEYBOARD_MOUSE;
        }

        private static bool IsSelectable(Selectable selectable)
        {
            return selectable != null && selectable.enabled && selectable.gameObject.activeInHierarchy && selectable.IsInteractable();
        }

        /// <summary>
        /// A null field or owner, a value that is null or of another type (the as cast turns it
        /// into null), and a thrown exception are all reported. The method returns the value, or
        /// null, in every case.
        /// </summary>
        private static T GetFieldValue<T>(FieldInfo field, object owner, string fieldName) where T : class
        {
            if (field == null || owner == null)
            {
                ReportFailure(StringTable.Ui() + fieldName);
                return default(T);
            }

            try
            {
                T value = field.GetValue(owner) as T;
                if (value == null)
                {
                    ReportFailure(StringTable.UJ() + fieldName);
                }

                return value;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.vK(), fieldName, ex));
                ReportFailure(StringTable.UK() + fieldName);
                return default(T);
            }
        }

        /// <summary>
        /// Only a boxed uint is accepted, so a field of any other integer type fails. On failure
        /// the out value stays 0.
        /// </summary>
        private static bool TryGetUintField(FieldInfo field, object owner, string fieldName, out uint value)
        {
            value = 0u;
            if (field == null || owner == null)
            {
                ReportFailure(StringTable.Ui() + fieldName);
                return false;
            }

            try
            {
                object raw = field.GetValue(owner);
                if (!(raw is uint))
                {
                    ReportFailure(StringTable.vk() + fieldName);
                    return false;
                }

                value = (uint)raw;
                return true;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.vK(), fieldName, ex));
                ReportFailure(StringTable.UK() + fieldName);
                return false;
            }
        }

        /// <summary>
        /// Unlike GetFieldValue, a null or non-string value quietly becomes empty without reporting
        /// a failure.
        /// </summary>
        private static string GetStringField(FieldInfo field, object owner, string fieldName)
        {
            if (field == null || owner == null)
            {
                ReportFailure(StringTable.Ui() + fieldName);
                return string.Empty;
            }

            try
            {
                return field.GetValue(owner) as string ?? string.Empty;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.vK(), fieldName, ex));
                ReportFailure(StringTable.UK() + fieldName);
                return string.Empty;
            }
        }

        /// <summary>
        /// The text is sanitized before the comparison, so duplicates are detected on sanitized
        /// text, using a case-sensitive ordinal match.
        /// </summary>
        private static void AddUnique(List<string> parts, string text)
        {
            string sanitized = TextSanitizer.ForLog(text);
            if (string.IsNullOrWhiteSpace(sanitized))
            {
                return;
            }

            for (int i = 0; i < parts.Count; i++)
            {
                if (string.Equals(parts[i], sanitized, StringComparison.Ordinal))
                {
                    return;
                }
            }

            parts.Add(sanitized);
        }

        /// <summary>
        /// Either part may be blank. For example, ("Ann", "") gives "Ann", ("", "left") gives
        /// "left", ("Ann", "Ann") gives "Ann", and ("Ann", "left") gives "Ann", separator, "left".
        /// </summary>
        private static string CombineParts(string first, string second)
        {
            string firstText = TextSanitizer.ForLog(first);
            string secondText = TextSanitizer.ForLog(second);

            if (string.IsNullOrWhiteSpace(firstText))
            {
                return secondText;
            }

            if (string.IsNullOrWhiteSpace(secondText) || string.Equals(firstText, secondText, StringComparison.Ordinal))
            {
                return firstText;
            }

            return firstText + StringTable.Text603() + secondText;
        }

        /// <summary>
        /// Every failure is logged with the active screen ID, but only the first one is spoken.
        /// </summary>
        private static void ReportFailure(string reason)
        {
            ModLog.LogWarning2(string.Format(StringTable.vL(), activeScreenId, reason));

            if (failureAnnounced)
            {
                return;
            }

            failureAnnounced = true;
            ScreenReaderService.Say(Loc.Get(StringTable.vl()));
        }

        /// <summary>
        /// Prepends each parent's name, so the result reads from the root down to the object
        /// itself.
        /// </summary>
        private static string GetPath(Transform transform)
        {
            if (transform == null)
            {
                return StringTable.CachedText289();
            }

            string path = transform.name;
            Transform parent = transform.parent;
            while (parent != null)
            {
                path = parent.name + StringTable.CachedText75() + path;
                parent = parent.parent;
            }

            return path;
        }
    }
}
