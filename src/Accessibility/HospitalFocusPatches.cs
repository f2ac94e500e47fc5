/*
 * Supports hospital accessibility in three ways: a welcome line, switching the Care/Patient tab by
 * invoking a private input handler of HospitalScreenBhv, and building spoken text for the focused
 * UI object from private screen fields read through HarmonyLib's AccessTools. ActorDescriber tries
 * a quirk list row, then a known button or header, then an actor. HospitalActionController acts
 * only under mouse input, running navigation helpers over the inventory and store containers and
 * starting the screen's patient hover coroutine. Reflection handles are looked up once into static
 * fields, and missing handles or failed reads are logged and become false, null or empty text.
 */
using System;
using System.Reflection;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Quirk;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using HarmonyLib;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.UI;

namespace Accessibility
{
    internal static class StatusAnnouncer
    {
        /// <summary>
        /// Returns false and speaks nothing when the hospital screen is closed. True means the
        /// welcome line was logged and sent to the screen reader.
        /// </summary>
        public static bool AnnounceStatus()
        {
            if (!HospitalScreenLocator.IsHospitalScreenOpen())
            {
                return false;
            }

            ModLog.LogLabeled(StringTable.CachedText154(), "describing Hospital welcome.");
            ScreenReaderService.Say(Loc.Get("hospital.welcome"));
            return true;
        }
    }

    internal static class HospitalInputInvoker
    {
        /// <summary>
        /// Resolved once, matching the exact parameter list (string, InputActionDelegateValues). If
        /// HospitalScreenBhv has no such method this stays null, and NavigateModeTab refuses to
        /// act.
        /// </summary>
        private static readonly MethodInfo changeBodyScreenMethod = AccessTools.Method(
            typeof(HospitalScreenBhv),
            "InputAction_ChangeBodyScreen",
            new Type[] { typeof(string), typeof(InputActionDelegateValues) });

        /// <summary>
        /// The three triggers share one path. They differ only in the delegate values handed to the
        /// screen's handler and in the navigation key, which appears only in the log.
        /// </summary>
        public static bool TriggerPrimaryAction()
        {
            return NavigateModeTab(
                "ModeTabVertical",
                new InputActionDelegateValues(false, false, true, 1f, StringTable.CachedText350()));
        }

        public static bool TriggerSecondaryAction()
        {
            return NavigateModeTab(
                "ModePreviousGroupSelection",
                new InputActionDelegateValues(true, false, false, 1f, StringTable.CachedText350()));
        }

        public static bool TriggerTertiaryAction()
        {
            return NavigateModeTab(
                "ModeNextGroupSelection",
                new InputActionDelegateValues(false, true, false, 0f, StringTable.CachedText350()));
        }

        /// <summary>
        /// Returns false in the inn game mode, when no hospital screen is active in the hierarchy,
        /// when the reflected method was not found, or when the call throws. It returns true only
        /// after the handler ran without error.
        /// </summary>
        private static bool NavigateModeTab(string navigationKey, InputActionDelegateValues delegateValues)
        {
            if (GameModeMgr.CurrentMode == GameModeType.INN)
            {
                return false;
            }

            HospitalScreenBhv screen = FindActiveHospitalScreen();
            if (screen == null)
            {
                return false;
            }

            if (changeBodyScreenMethod == null)
            {
                ModLog.LogError2("HospitalScreenBhv.ChangeBodyScreen: method is unavailable; cannot activate the Care/Patient tab.");
                return false;
            }

            try
            {
                // The first argument is the action name the handler receives. An exception thrown
                // inside the handler arrives wrapped by reflection and is caught below, so a
                // failing tab switch does not reach the caller.
                changeBodyScreenMethod.Invoke(screen, new object[] { "ChangeBodyScreen", delegateValues });
                ModLog.LogLabeled(StringTable.CachedText352(), "activated Care/Patient tab by " + navigationKey);
                return true;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(
                    $"HospitalScreenBhv.ChangeBodyScreen: failed to activate Care/Patient tab by '{navigationKey}': {ex}");
                return false;
            }
        }

        /// <summary>
        /// A screen that exists but whose GameObject is inactive in the hierarchy counts as absent,
        /// so tabs are not switched on a hidden screen.
        /// </summary>
        private static HospitalScreenBhv FindActiveHospitalScreen()
        {
            HospitalScreenBhv screen = HospitalScreenLocator.FindHospitalScreen();
            if (screen == null || !screen.gameObject.activeInHierarchy)
            {
                return null;
            }

            return screen;
        }
    }

    /// <summary>
    /// Builds the spoken description of the focused object. Private screen state is read through
    /// the static FieldInfo handles below via GetField, which returns null on a missing handle, a
    /// null instance or a failed read.
    /// </summary>
    internal static class ActorDescriber
    {
        /// <summary>
        /// Handles to private fields of HospitalScreenBhv and DataContextBhv. Each is null if the
        /// field does not exist, and the readers check for that rather than throwing.
        /// </summary>
        private static readonly FieldInfo patientScreenActorField = AccessTools.Field(typeof(HospitalScreenBhv), "m_selectedActor");
        private static readonly FieldInfo patientDataField = AccessTools.Field(typeof(HospitalScreenBhv), "m_dataInstance");
        private static readonly FieldInfo dataHeaderValuesField = AccessTools.Field(typeof(DataContextBhv), "m_orderedValues");
        private static readonly FieldInfo listRowsField = AccessTools.Field(typeof(HospitalScreenBhv), "m_quirkButtons");
        private static readonly FieldInfo quirkListRowField = AccessTools.Field(typeof(HospitalScreenBhv), "m_layeredQuirkList");
        private static readonly FieldInfo quirkListInstancesField = AccessTools.Field(typeof(HospitalScreenBhv), "m_quirkListDataInstances");
        private static readonly FieldInfo patientHeadersField = AccessTools.Field(typeof(HospitalScreenBhv), "m_dataHeaderBhv");
        private static readonly FieldInfo diseaseButtonField = AccessTools.Field(typeof(HospitalScreenBhv), "m_removeDiseaseButton");
        private static readonly FieldInfo quirkButtonField = AccessTools.Field(typeof(HospitalScreenBhv), "m_selectedQuirkButton");
        private static readonly FieldInfo diseaseValueHeaderField = AccessTools.Field(typeof(HospitalScreenBhv), "m_diseaseValueHeader");
        private static readonly FieldInfo quirkValueHeaderField = AccessTools.Field(typeof(HospitalScreenBhv), "m_quirkValueHeader");

        /// <summary>
        /// Set after the first missing-field warning, so that warning is logged only once instead
        /// of on every focus change.
        /// </summary>
        private static bool missedSelectedActorFieldWarning;

        /// <summary>
        /// True only when the object or one of its ancestors, including inactive ones, has a
        /// PlayerInventoryItemBhv and the hospital screen is open.
        /// </summary>
        public static bool IsPlayerInventoryItem(GameObject focusedObject)
        {
            return focusedObject != null &&
                   focusedObject.GetComponentInParent<PlayerInventoryItemBhv>(true) != null &&
                   HospitalScreenLocator.IsHospitalScreenOpen();
        }

        /// <summary>
        /// The first describer that succeeds wins: quirk row, then organizer button or header, then
        /// actor. An object matching several is described by the earliest, and an empty result
        /// means nothing here could describe it.
        /// </summary>
        public static string DescribeObject(GameObject focusedObject)
        {
            if (focusedObject == null)
            {
                return string.Empty;
            }

            string quirkListDescription;
            if (TryDescribeQuirkListRow(focusedObject, out quirkListDescription))
            {
                return quirkListDescription;
            }

            string controlLabel;
            if (TryDescribeOrganizerControl(focusedObject, out controlLabel))
            {
                return controlLabel;
            }

            ActorInstance actor;
            if (!TryResolveActor(focusedObject, out actor))
            {
                return string.Empty;
            }

            string actorClass = GetActorLabel(actor);
            if (string.IsNullOrWhiteSpace(actorClass))
            {
                return string.Empty;
            }

            return Loc.Get("hospital.selected_actor", actorClass);
        }

        /// <summary>
        /// Needs the focused object inside the located hospital screen, with its row mapped to a
        /// QuirkInstance that has a definition. The selected actor is optional; when it cannot be
        /// read, null is passed to the quirk text helpers.
        /// </summary>
        private static bool TryDescribeQuirkListRow(GameObject focusedObject, out string description)
        {
            description = string.Empty;
            HospitalScreenBhv screen;
            QuirkInstance quirk;
            if (!TryResolveScreen(focusedObject, out screen) || !TryResolveQuirkRow(screen, focusedObject.transform, out quirk) ||
                quirk.Definition == null)
            {
                return false;
            }

            ActorInstance actor;
            TryGetSelectedActor(screen, out actor);
            string name = TextSanitizer.ForLog(QuirkDescription.GetNameString(quirk.Definition, actor, false));
            string text = TextSanitizer.ForLog(QuirkDescription.GetDescriptionString(quirk.Definition, actor));
            // With no name, the description alone is used, and the method fails only when that is
            // blank too. With a name, the description is joined through the hospital.quirk_entry
            // text, or the name stands alone.
            if (string.IsNullOrWhiteSpace(name))
            {
                description = text;
                return !string.IsNullOrWhiteSpace(description);
            }

            description = string.IsNullOrWhiteSpace(text) ? name : Loc.Get("hospital.quirk_entry", name, text);
            return true;
        }

        /// <summary>
        /// The five candidates are tried in order, and the || chain stops at the first match. The
        /// two value headers pass an empty target key, so their label comes only from nearby plain
        /// text.
        /// </summary>
        private static bool TryDescribeOrganizerControl(GameObject focusedObject, out string description)
        {
            description = string.Empty;
            HospitalScreenBhv screen;
            if (!TryResolveScreen(focusedObject, out screen))
            {
                return false;
            }

            return TryDescribeButton(
                       focusedObject,
                       screen,
                       diseaseButtonField,
                       "m_removeDiseaseButton",
                       "hospital.remove_disease",
                       "hospital.disease_info",
                       out description) ||
                   TryDescribeButton(
                       focusedObject,
                       screen,
                       quirkButtonField,
                       "m_selectedQuirkButton",
                       "hospital.remove_quirk",
                       "hospital.quirk_info",
                       out description) ||
                   TryDescribeButton(
                       focusedObject,
                       screen,
                       listRowsField,
                       "m_quirkButtons",
                       "hospital.treat_quirk",
                       "hospital.quirk_info",
                       out description) ||
                   TryDescribeButton(
                       focusedObject,
                       screen,
                       diseaseValueHeaderField,
                       "m_diseaseValueHeader",
                       string.Empty,
                       "hospital.disease_value_info",
                       out description) ||
                   TryDescribeButton(
                       focusedObject,
                       screen,
                       quirkValueHeaderField,
                       "m_quirkValueHeader",
                       string.Empty,
                       "hospital.quirk_value_info",
                       out description);
        }

        /// <summary>
        /// Matches only when the nearest Button at or above the focused object is the same Button
        /// stored in the given screen field. The label comes from the data context value named by
        /// targetLabelKey, falling back to text outside nested buttons. The usage comes from
        /// infoLabelKey with sprite tags removed, falling back to text inside a nested button.
        /// </summary>
        private static bool TryDescribeButton(
            GameObject focusedObject,
            HospitalScreenBhv screen,
            FieldInfo buttonField,
            string buttonFieldName,
            string targetLabelKey,
            string infoLabelKey,
            out string description)
        {
            description = string.Empty;
            Button button = GetField(buttonField, screen, buttonFieldName) as Button;
            Button focusedButton = focusedObject.GetComponentInParent<Button>(true);
            if (button == null || focusedButton != button)
            {
                return false;
            }

            DataContextBhv dataContext = GetField(patientDataField, screen, "m_dataInstance") as DataContextBhv;
            string targetLabel = string.IsNullOrWhiteSpace(targetLabelKey)
                ? string.Empty
                : ReadDataValue(dataContext, targetLabelKey, false);
            if (string.IsNullOrWhiteSpace(targetLabel))
            {
                targetLabel = ReadNearbyText(button.gameObject, false);
            }

            string usage = ReadDataValue(dataContext, infoLabelKey, true);
            if (string.IsNullOrWhiteSpace(usage))
            {
                usage = ReadNearbyText(button.gameObject, true);
            }

            // Example: label X with usage Y goes through hospital.patient_header. A blank label
            // with usage Y returns Y alone. Label X with a blank usage returns X. Both blank
            // returns false.
            if (string.IsNullOrWhiteSpace(targetLabel))
            {
                description = usage;
                return !string.IsNullOrWhiteSpace(description);
            }

            description = string.IsNullOrWhiteSpace(usage)
                ? targetLabel
                : Loc.Get("hospital.patient_header", targetLabel, usage);
            return true;
        }

        /// <summary>
        /// A HospitalActorBhv on the object or an ancestor supplies the actor directly. Otherwise
        /// the screen's selected actor is used, but only inside a PartyBrowserBhv; any other object
        /// has no actor.
        /// </summary>
        private static bool TryResolveActor(GameObject focusedObject, out ActorInstance actor)
        {
            actor = null;
            HospitalActorBhv hospitalActor = focusedObject.GetComponentInParent<HospitalActorBhv>(true);
            if (hospitalActor != null)
            {
                actor = hospitalActor.GetActor();
                return actor != null;
            }

            if (focusedObject.GetComponentInParent<PartyBrowserBhv>(true) != null)
            {
                return TryResolveSelectedActor(focusedObject, out actor);
            }

            return false;
        }

        private static bool TryResolveSelectedActor(GameObject focusedObject, out ActorInstance actor)
        {
            actor = null;
            HospitalScreenBhv screen;
            return TryResolveScreen(focusedObject, out screen) && TryGetSelectedActor(screen, out actor);
        }

        /// <summary>
        /// Locates the hospital screen and accepts it only if the focused object is the screen
        /// itself or lies beneath it, so objects elsewhere in the scene are not described as
        /// hospital controls.
        /// </summary>
        private static bool TryResolveScreen(GameObject focusedObject, out HospitalScreenBhv screen)
        {
            screen = null;
            if (focusedObject == null)
            {
                return false;
            }

            screen = HospitalScreenLocator.FindHospitalScreen();
            return screen != null && IsSelfOrChildOf(focusedObject.transform, screen.transform);
        }

        /// <summary>
        /// A missing field handle warns once and fails, while a read that throws is logged on every
        /// call. Success requires a non-null ActorInstance in the field.
        /// </summary>
        private static bool TryGetSelectedActor(HospitalScreenBhv screen, out ActorInstance actor)
        {
            actor = null;
            if (patientScreenActorField == null)
            {
                if (!missedSelectedActorFieldWarning)
                {
                    ModLog.LogWarning2("HospitalScreenBhv.m_selectedActor: field is unavailable; missing actor name context.");
                    missedSelectedActorFieldWarning = true;
                }
                return false;
            }

            try
            {
                actor = patientScreenActorField.GetValue(screen) as ActorInstance;
                return actor != null;
            }
            catch (Exception ex)
            {
                ModLog.LogError2($"HospitalScreenBhv.m_selectedActor: failed to read actor context: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Tries the quirk button list paired with its data instances first. It then tries the
        /// layered quirk list paired with the data header field, and the first pair that maps the
        /// row wins.
        /// </summary>
        private static bool TryResolveQuirkRow(HospitalScreenBhv screen, Transform focusedTransform, out QuirkInstance quirk)
        {
            if (TryResolveQuirkRow(
                    screen,
                    focusedTransform,
                    listRowsField,
                    "m_quirkButtons",
                    quirkListInstancesField,
                    "m_quirkListDataInstances",
                    out quirk))
            {
                return true;
            }

            return TryResolveQuirkRow(
                screen,
                focusedTransform,
                quirkListRowField,
                "m_layeredQuirkList",
                patientHeadersField,
                "m_dataHeaderBhv",
                out quirk);
        }

        /// <summary>
        /// Maps the focused object to a row by finding its ancestor that is a direct child of the
        /// row parent, then uses that child's sibling index into the instance list. Example: focus
        /// on a label inside the third child gives index 2 and instances[2]. An index past the list
        /// end, a non-QuirkInstance entry or a focus outside the parent fails.
        /// </summary>
        private static bool TryResolveQuirkRow(
            HospitalScreenBhv screen,
            Transform focusedTransform,
            FieldInfo rowParentField,
            string rowParentFieldName,
            FieldInfo instanceField,
            string instanceFieldName,
            out QuirkInstance quirk)
        {
            quirk = null;
            Transform rowParent = GetField(rowParentField, screen, rowParentFieldName) as Transform;
            Transform rowTransform = GetDirectChildContaining(focusedTransform, rowParent);
            if (rowTransform == null)
            {
                return false;
            }

            System.Collections.IList instances = GetField(instanceField, screen, instanceFieldName) as System.Collections.IList;
            int rowIndex = rowTransform.GetSiblingIndex();
            if (instances == null || rowIndex < 0 || rowIndex >= instances.Count)
            {
                return false;
            }

            quirk = instances[rowIndex] as QuirkInstance;
            return quirk != null;
        }

        /// <summary>
        /// Walks upward from descendant until it finds a transform whose parent is parent, and
        /// returns that transform. Passing the parent itself, or a transform not below it, returns
        /// null.
        /// </summary>
        private static Transform GetDirectChildContaining(Transform descendant, Transform parent)
        {
            if (descendant == null || parent == null)
            {
                return null;
            }

            Transform current = descendant;
            while (current != null && current.parent != null)
            {
                if (current.parent == parent)
                {
                    return current;
                }

                current = current.parent;
            }

            return null;
        }

        /// <summary>
        /// Reads the value only if its current type is STRING; other types and missing keys give an
        /// empty string. The structured flag strips sprite tags before sanitizing.
        /// </summary>
        private static string ReadDataValue(DataContextBhv dataContext, string key, bool structured)
        {
            IReadDataContextValue dataValue = FindDataValue(dataContext, key);
            if (dataValue == null || dataValue.CurrentDataType != DataContextValue.DataType.STRING)
            {
                return string.Empty;
            }

            return TextSanitizer.ForLog(structured ? RemoveRichTextControls(dataValue.StringValue) : dataValue.StringValue);
        }

        /// <summary>
        /// Linear, ordinal, case-sensitive search of the ordered values. The first entry with the
        /// exact key wins, and entries that do not implement IReadDataContextValue are skipped.
        /// </summary>
        private static IReadDataContextValue FindDataValue(DataContextBhv dataContext, string key)
        {
            if (dataContext == null || string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            System.Collections.IEnumerable values = GetField(dataHeaderValuesField, dataContext, "m_orderedValues") as System.Collections.IEnumerable;
            if (values == null)
            {
                return null;
            }

            foreach (object candidate in values)
            {
                IReadDataContextValue value = candidate as IReadDataContextValue;
                if (value != null && string.Equals(value.Key, key, StringComparison.Ordinal))
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first non-blank, enabled, active TMP text under owner, in hierarchy order.
        /// With structured false it takes only text outside any transform whose name contains
        /// Button; with structured true, only text inside one. The two calls in TryDescribeButton
        /// therefore read different text.
        /// </summary>
        private static string ReadNearbyText(GameObject owner, bool structured)
        {
            if (owner == null)
            {
                return string.Empty;
            }

            TMPro.TMP_Text[] texts = owner.GetComponentsInChildren<TMPro.TMP_Text>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                TMPro.TMP_Text text = texts[i];
                if (text == null || !text.enabled || !text.gameObject.activeInHierarchy ||
                    ContainerBelongsToNestedButton(text.transform, owner.transform) != structured)
                {
                    continue;
                }

                string value = TextSanitizer.ForLog(structured ? RemoveRichTextControls(text.text) : text.text);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Walks from candidate up to and including owner, and returns true if any transform on the
        /// way has "Button" in its name, ignoring case. The walk also ends on reaching
        /// owner.parent.
        /// </summary>
        private static bool ContainerBelongsToNestedButton(Transform candidate, Transform owner)
        {
            Transform current = candidate;
            while (current != null && current != owner.parent)
            {
                if (current.name.IndexOf("Button", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }

                if (current == owner)
                {
                    break;
                }

                current = current.parent;
            }

            return false;
        }

        /// <summary>
        /// Removes every substring from "&lt;sprite" (any case) through the next "/&gt;". Example:
        /// "A&lt;sprite=1/&gt;B" finds the tag at 1 and the end at 10, removes 10 - 1 + 2 = 11
        /// characters and leaves "AB". A tag with no closing "/&gt;" stops the loop and stays in
        /// the text.
        /// </summary>
        private static string RemoveRichTextControls(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            string result = value;
            int start = result.IndexOf("<sprite", StringComparison.OrdinalIgnoreCase);
            while (start >= 0)
            {
                int end = result.IndexOf("/>", start, StringComparison.OrdinalIgnoreCase);
                if (end < 0)
                {
                    break;
                }

                // The + 2 takes in the two characters of "/>". The search then restarts from the
                // beginning because indices shift after each removal.
                result = result.Remove(start, end - start + 2);
                start = result.IndexOf("<sprite", StringComparison.OrdinalIgnoreCase);
            }

            return result;
        }

        /// <summary>
        /// Central reflective read. A null handle or instance returns null without logging. A
        /// throwing read is logged with fieldName and returns null, so callers only need a null or
        /// type check.
        /// </summary>
        private static object GetField(FieldInfo field, object instance, string fieldName)
        {
            if (field == null || instance == null)
            {
                return null;
            }

            try
            {
                return field.GetValue(instance);
            }
            catch (Exception ex)
            {
                ModLog.LogError2($"HospitalScreenBhv.{fieldName}: failed to read Hospital focus metadata: {ex}");
                return null;
            }
        }

        private static bool IsSelfOrChildOf(Transform candidate, Transform root)
        {
            return candidate != null && root != null &&
                   (candidate == root || candidate.IsChildOf(root));
        }

        /// <summary>
        /// Prefers the class name from ActorDescription, falling back to the actor's own name; both
        /// go through TextSanitizer.ForLog. A null actor gives an empty string, which callers treat
        /// as nothing to say.
        /// </summary>
        internal static string GetActorLabel(ActorInstance actor)
        {
            if (actor == null)
            {
                return string.Empty;
            }

            string className = ActorDescription.GetClassName(actor);
            if (!string.IsNullOrWhiteSpace(className))
            {
                return TextSanitizer.ForLog(className);
            }

            return TextSanitizer.ForLog(actor.ActorName);
        }
    }

    /// <summary>
    /// Helpers that act only under mouse input. Each public method first checks that the mouse is
    /// the active input device and the hospital screen is open, and otherwise does nothing.
    /// </summary>
    internal static class HospitalActionController
    {
        /// <summary>
        /// Resolved once with an empty parameter list. The result of the call must be an
        /// IEnumerator, which StartScreenCoroutine checks before using it.
        /// </summary>
        private static readonly MethodInfo patientMouseOverMethod = AccessTools.Method(typeof(HospitalScreenBhv), "InputAction_MouseOverPatientList", System.Type.EmptyTypes);
        private static readonly FieldInfo storeScreenField = AccessTools.Field(typeof(HospitalScreenBhv), "m_storeScreen");

        private static bool missedStoreScreenFieldWarning;

        /// <summary>
        /// Runs CountScreenItems first. It then invokes the screen's private patient hover handler
        /// and starts the returned enumerator as a coroutine on the screen itself, so it runs under
        /// that screen's MonoBehaviour.
        /// </summary>
        public static void StartScreenCoroutine(HospitalScreenBhv screen, string actionName)
        {
            if (!IsActiveScreen(screen))
            {
                return;
            }

            CountScreenItems(screen, actionName);

            if (patientMouseOverMethod == null)
            {
                ModLog.LogError2("HospitalDebug.InputAction_MouseOverPatientList: IEnumerator method is unavailable.");
                return;
            }

            try
            {
                System.Collections.IEnumerator enumerator = patientMouseOverMethod.Invoke(screen, System.Array.Empty<object>()) as System.Collections.IEnumerator;
                if (enumerator == null)
                {
                    ModLog.LogWarning2("HospitalDebug.InputAction_MouseOverPatientList: invoke returned no enumerator by " + actionName);
                    return;
                }

                screen.StartCoroutine(enumerator);
                ModLog.LogNotice("HospitalDebug.InputAction_MouseOverPatientList: started initial patient hover diagnostics by " + actionName);
            }
            catch (Exception ex)
            {
                ModLog.LogError2($"HospitalDebug.InputAction_MouseOverPatientList: failed initial run by '{actionName}': {ex}");
            }
        }

        /// <summary>
        /// Returns 0 unless the given screen is the located, active one in mouse mode. Otherwise it
        /// sums the counts that SetAutomaticNavigationInChildren returns for the open inventory and
        /// the store screen, logging only when the sum is positive.
        /// </summary>
        public static int CountScreenItems(HospitalScreenBhv screen, string actionName)
        {
            if (!IsActiveScreen(screen))
            {
                return 0;
            }

            int count = 0;
            count += CountInventoryItems(actionName);
            count += CountStoreScreenItems(screen, actionName);

            if (count > 0)
            {
                ModLog.LogNotice($"HospitalDebug.{actionName}: runtime diagnostics emitted {count} line(s).");
            }

            return count;
        }

        /// <summary>
        /// Only logs and returns true, and only when a performed input comes from a browser beneath
        /// the located hospital screen in mouse mode. The input itself is not changed.
        /// </summary>
        public static bool TryHandleBrowserInput(PartyBrowserBhv browser, string actionName, InputActionDelegateValues delegateValues)
        {
            if (browser == null || !delegateValues.m_performed || !ShouldProbeMouseOver())
            {
                return false;
            }

            HospitalScreenBhv screen = GetActiveScreen();
            if (screen == null || !IsSelfOrChildOf(browser.transform, screen.transform))
            {
                return false;
            }

            ModLog.LogLabeled(actionName, "original store browser mouse-over handler executed.");
            return true;
        }

        /// <summary>
        /// Runs SetAutomaticNavigationInChildren on the item's container and logs the returned
        /// count when it is positive.
        /// </summary>
        public static void CountPlayerItems(PlayerInventoryItemBhv item)
        {
            if (item == null || item.ItemContainer == null || !ShouldProbeMouseOver())
            {
                return;
            }

            int count = SelectableNavigation.SetAutomaticNavigationInChildren(item.ItemContainer.gameObject, "PlayerInventoryItemBhv.OnFocus:player-inventory", false);
            if (count > 0)
            {
                ModLog.LogNotice($"HospitalDebug.PlayerInventoryItemBhv.OnFocus: runtime diagnostics emitted {count} player inventory line(s).");
            }
        }

        /// <summary>
        /// When a hospital screen is found, the store screen's count is added to the item
        /// container's count, so one total is logged.
        /// </summary>
        public static void CountStoreItems(StoreInventoryItemBhv item)
        {
            if (item == null || item.ItemContainer == null || !ShouldProbeMouseOver())
            {
                return;
            }

            int count = SelectableNavigation.SetAutomaticNavigationInChildren(item.ItemContainer.gameObject, "StoreInventoryItemBhv.OnFocus:store-item", false);
            HospitalScreenBhv screen = GetActiveScreen();
            if (screen != null)
            {
                count += CountStoreScreenItems(screen, "StoreInventoryItemBhv.OnFocus:visible-hospital");
            }

            if (count > 0)
            {
                ModLog.LogNotice($"HospitalDebug.StoreInventoryItemBhv.OnFocus: runtime diagnostics emitted {count} line(s).");
            }
        }

        /// <summary>
        /// Returns 0 when there is no CommonUiBhv instance, no active inventory screen, no
        /// InventoryUiBhv widget or no item container. The tag passed to the helper is "inventory:"
        /// followed by the action name.
        /// </summary>
        private static int CountInventoryItems(string actionName)
        {
            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                return 0;
            }

            UiScreenBhv inventoryScreen = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance(true);
            InventoryUiBhv inventory = inventoryScreen == null ? null : inventoryScreen.GetWidget<InventoryUiBhv>();
            if (inventory == null || inventory.ItemContainerBhv == null)
            {
                return 0;
            }

            return SelectableNavigation.SetAutomaticNavigationInChildren(inventory.ItemContainerBhv.gameObject, "inventory:" + actionName, false);
        }

        /// <summary>
        /// A store screen that is missing or inactive in the hierarchy counts as 0.
        /// </summary>
        private static int CountStoreScreenItems(HospitalScreenBhv screen, string actionName)
        {
            StoreUiBhv store = GetStoreScreen(screen);
            if (store == null || !store.gameObject.activeInHierarchy)
            {
                return 0;
            }

            return SelectableNavigation.SetAutomaticNavigationInChildren(store.gameObject, "store:" + actionName, false);
        }

        /// <summary>
        /// Same pattern as TryGetSelectedActor: a missing handle warns once, a throwing read logs
        /// each time, and both return null.
        /// </summary>
        private static StoreUiBhv GetStoreScreen(HospitalScreenBhv screen)
        {
            if (screen == null)
            {
                return null;
            }

            if (storeScreenField == null)
            {
                if (!missedStoreScreenFieldWarning)
                {
                    ModLog.LogWarning2("HospitalScreenBhv.m_storeScreen: field is unavailable.");
                    missedStoreScreenFieldWarning = true;
                }
                return null;
            }

            try
            {
                return storeScreenField.GetValue(screen) as StoreUiBhv;
            }
            catch (Exception ex)
            {
                ModLog.LogError2($"HospitalScreenBhv.m_storeScreen: failed to read store screen: {ex}");
                return null;
            }
        }

        /// <summary>
        /// The given screen must be the one HospitalScreenLocator finds now, active in the
        /// hierarchy, with mouse input. A reference to any other screen fails the identity check.
        /// </summary>
        private static bool IsActiveScreen(HospitalScreenBhv screen)
        {
            HospitalScreenBhv activeScreen = HospitalScreenLocator.FindHospitalScreen();
            return screen != null &&
                   screen.gameObject.activeInHierarchy &&
                   activeScreen == screen &&
                   ShouldProbeMouseOver();
        }

        /// <summary>
        /// False when no InputSystemBhv instance exists, when another input device is active, or
        /// when the hospital screen is closed.
        /// </summary>
        private static bool ShouldProbeMouseOver()
        {
            return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) &&
                   SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE &&
                   HospitalScreenLocator.IsHospitalScreenOpen();
        }

        private static HospitalScreenBhv GetActiveScreen()
        {
            return HospitalScreenLocator.FindHospitalScreen();
        }

        private static bool IsSelfOrChildOf(Transform candidate, Transform root)
        {
            return candidate != null && root != null &&
                   (candidate == root || candidate.IsChildOf(root));
        }
    }
}
