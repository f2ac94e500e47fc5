/*
 * Tracks whether the skill loadout widget is shown and speaks focus changes and loadout prompts
 * inside it through ScreenReaderService. ActivateSkillWidget must run first, because it records
 * the widget's transform as the root; IsEditorObject rejects every object while tracking is off or
 * when the object lies outside that root. Focus text comes from resolveEditorText. It prefers an
 * edit or delete label detected from a button's persistent onClick method names, then an
 * index-plus-name slot description, then the first visible text. A shared RepeatedTextFilter holds
 * back repeats and is reset on activation, deactivation, empty focus text and every prompt passed
 * to speak.
 */
using System;
using System.Reflection;
using Accessibility;
using App.Text;
using Assets.Code.UI;
using Assets.Code.UI.Widgets;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace AccessibilityAnnouncements
{
    internal static class LoadoutAnnouncer
    {
        private const string EditNameMethodName = "OnEditNameButtonPressed";
        private const string DeleteLoadoutMethodName = "OnDeleteLoadoutButton";

        private static bool isActive;
        private static Transform rootTransform;
        /// <summary>
        /// Shared by focus announcements and speak. Because speak resets the filter, focus text
        /// that follows a prompt is not dropped as a repeat.
        /// </summary>
        private static readonly RepeatedTextFilter AnnouncementFilter = new RepeatedTextFilter();
        /// <summary>
        /// Resolved once; when it is null, firstDataBoundText always returns empty and no slot
        /// index can be found.
        /// </summary>
        private static readonly FieldInfo DataContextValuesField = AccessTools.Field(typeof(Assets.Code.Data.DataContextBhv), StringTable.CachedText246());

        public static bool IsActive
        {
            get { return isActive; }
        }

        /// <summary>
        /// Passing null turns tracking off, as DeactivateSkillWidget does, but still logs and
        /// attempts an announcement; that announcement is empty for null, so nothing is spoken.
        /// </summary>
        public static void ActivateSkillWidget(SkillLoadoutWidgetBhv widget)
        {
            isActive = widget != null;
            rootTransform = widget == null ? null : widget.transform;
            AnnouncementFilter.Reset();

            ModLog.LogNotice("LineUp screen shown: " + GetTransformPath(rootTransform));

            string announcement = firstActiveText(widget == null ? null : widget.gameObject);
            if (!string.IsNullOrWhiteSpace(announcement))
            {
                ScreenReaderService.Say(announcement);
            }
        }

        public static void DeactivateSkillWidget()
        {
            isActive = false;
            rootTransform = null;
            AnnouncementFilter.Reset();
            ModLog.LogNotice("LineUp screen hidden; loadout editor tracking reset.");
        }

        /// <summary>
        /// Returns false without speaking for objects outside the tracked widget, so the caller can
        /// try another reader. A true result means the object was handled, even if Announce then
        /// skipped it.
        /// </summary>
        public static bool TryAnnounceWidgetElement(GameObject currentObject)
        {
            if (!IsEditorObject(currentObject))
            {
                return false;
            }

            Announce(currentObject);
            return true;
        }

        public static void AnnounceLoadoutSelectElement(LoadoutSelectBhv loadoutSelect)
        {
            if (loadoutSelect == null || !IsEditorObject(((Component)loadoutSelect).gameObject))
            {
                return;
            }

            Announce(((Component)loadoutSelect).gameObject);
        }

        public static void AnnounceNoLoadout()
        {
            speak(Loc.Get("loadout_name_prompt_opened"));
        }

        /// <summary>
        /// These prompt helpers put FallbackName's localized placeholder in place of a blank name
        /// before formatting the localized string.
        /// </summary>
        public static void AnnounceLoadoutName(string oldName)
        {
            speak(Loc.Get("loadout_name_prompt_cancelled", FallbackName(oldName)));
        }

        public static void AnnounceNamedEntry(string loadoutName)
        {
            speak(Loc.Get("loadout_delete_requested", FallbackName(loadoutName)));
        }

        public static void AnnounceSelectedLoadout(LoadoutSelectBhv loadoutSelect)
        {
            speak(Loc.Get("loadout_selected", FallbackName(GetLoadoutName(loadoutSelect))));
        }

        public static string GetLoadoutName(LoadoutSelectBhv loadoutSelect)
        {
            if (loadoutSelect == null)
            {
                return string.Empty;
            }

            // Includes inactive objects, so the name is read even while the input field is hidden.
            TMP_InputField field = ((Component)loadoutSelect).GetComponentInChildren<TMP_InputField>(true);
            return field == null ? string.Empty : field.text;
        }

        private static bool IsEditorObject(GameObject currentObject)
        {
            return isActive &&
                   currentObject != null &&
                   rootTransform != null &&
                   currentObject.transform.IsChildOf(rootTransform);
        }

        private static void Announce(GameObject currentObject)
        {
            string announcement = resolveEditorText(currentObject);
            string transformPath = GetTransformPath(currentObject == null ? null : currentObject.transform);
            // Resetting on empty text means the next non-empty text for this object is spoken even
            // if it matches what was last announced.
            if (string.IsNullOrWhiteSpace(announcement))
            {
                AnnouncementFilter.Reset();
                ModLog.LogNotice("Loadout editor focus has no stable text: " + transformPath);
                return;
            }

            // When the filter rejects the instance ID and text pair, nothing is spoken and only
            // the skip is logged.
            if (!AnnouncementFilter.TryAccept(currentObject.GetInstanceID(), announcement))
            {
                ModLog.LogNotice("Loadout editor focus duplicate skipped: " + transformPath + " -> " + announcement + StringTable.CachedText252());
                return;
            }

            ModLog.LogNotice("Loadout editor focus: " + transformPath + " -> " + announcement + StringTable.CachedText252());
            ScreenReaderService.Say(announcement);
        }

        private static string resolveEditorText(GameObject currentObject)
        {
            LoadoutSelectBhv loadoutSelect = currentObject.GetComponentInParent<LoadoutSelectBhv>(true);
            // A loadout select without a SkillLoadout falls through to the first visible text
            // under the focused object.
            if (loadoutSelect != null && loadoutSelect.SkillLoadout != null)
            {
                string actionLabel = resolveActionLabel(currentObject, loadoutSelect);
                if (!string.IsNullOrWhiteSpace(actionLabel))
                {
                    return actionLabel;
                }

                string indexLabel = firstDataBoundText(((Component)loadoutSelect).gameObject, "loadoutIndex");
                string currentLabel = GetLoadoutName(loadoutSelect);
                // Example: index "2" and name "Aggro" fill loadout_slot_saved with both values. If
                // the index is missing, only the name is returned, and that name may be empty.
                if (!string.IsNullOrWhiteSpace(indexLabel) && !string.IsNullOrWhiteSpace(currentLabel))
                {
                    return Loc.Get("loadout_slot_saved", indexLabel, currentLabel);
                }

                return currentLabel;
            }

            return firstActiveText(currentObject);
        }

        private static string resolveActionLabel(GameObject source, LoadoutSelectBhv loadoutSelect)
        {
            // Edit is checked before delete, so a button wired to both methods reads as edit.
            if (hasPersistentMethod(source, EditNameMethodName))
            {
                return Loc.Get("loadout_edit_name", FallbackName(GetLoadoutName(loadoutSelect)));
            }

            if (hasPersistentMethod(source, DeleteLoadoutMethodName))
            {
                return Loc.Get("loadout_remove", FallbackName(GetLoadoutName(loadoutSelect)));
            }

            return string.Empty;
        }

        private static bool hasPersistentMethod(GameObject source, string methodName)
        {
            if (source == null || string.IsNullOrWhiteSpace(methodName))
            {
                return false;
            }

            // Searches from the source upward, so a label inside a button matches that button's
            // listeners.
            UnityEngine.UI.Button button = source.GetComponentInParent<UnityEngine.UI.Button>();
            if (button == null || button.onClick == null)
            {
                return false;
            }

            // Only persistent listeners are inspected; listeners added at runtime are not visible
            // through these calls.
            int persistentCount = button.onClick.GetPersistentEventCount();
            for (int i = 0; i < persistentCount; i++)
            {
                if (button.onClick.GetPersistentMethodName(i) == methodName)
                {
                    return true;
                }
            }

            return false;
        }

        private static string firstDataBoundText(GameObject source, string key)
        {
            if (source == null || DataContextValuesField == null)
            {
                return string.Empty;
            }

            // Contexts are collected in hierarchy order, including inactive ones, but inactive
            // ones are skipped below. The first value whose Key equals key returns its
            // StringValue.
            Assets.Code.Data.DataContextBhv[] dataContexts = source.GetComponentsInChildren<Assets.Code.Data.DataContextBhv>(true);
            if (dataContexts != null)
            {
                for (int i = 0; i < dataContexts.Length; i++)
                {
                    Assets.Code.Data.DataContextBhv dataContext = dataContexts[i];
                    if (dataContext == null || !dataContext.gameObject.activeInHierarchy)
                    {
                        continue;
                    }

                    System.Collections.IEnumerable values;
                    try
                    {
                        // A failed reflective read skips only this context; later contexts are
                        // still searched.
                        values = DataContextValuesField.GetValue(dataContext) as System.Collections.IEnumerable;
                    }
                    catch (Exception ex)
                    {
                        ModLog.LogWarning2("Failed reading Assets.Code.Data.DataContextBhv.WriteValues: " + ex.GetType().Name + ": " + ex.Message);
                        continue;
                    }

                    if (values == null)
                    {
                        continue;
                    }

                    foreach (object value in values)
                    {
                        Assets.Code.Data.IReadDataContextValue readValue = value as Assets.Code.Data.IReadDataContextValue;
                        if (readValue != null && readValue.Key == key)
                        {
                            return readValue.StringValue;
                        }
                    }
                }
            }

            return string.Empty;
        }

        private static string firstActiveText(GameObject source)
        {
            if (source == null)
            {
                return string.Empty;
            }

            // Returns the first enabled, active and non-blank TMP_Text in GetComponentsInChildren
            // order.
            TMP_Text[] texts = source.GetComponentsInChildren<TMP_Text>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                TMP_Text text = texts[i];
                if (text != null && text.gameObject.activeInHierarchy && text.enabled && !string.IsNullOrWhiteSpace(text.text))
                {
                    return text.text;
                }
            }

            return string.Empty;
        }

        private static string FallbackName(string loadoutName)
        {
            return string.IsNullOrWhiteSpace(loadoutName) ? Loc.Get("loadout_this") : loadoutName;
        }

        private static void speak(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // Resetting here lets the next focus announcement on the same object be spoken after
            // this prompt.
            AnnouncementFilter.Reset();
            ModLog.LogNotice("Loadout editor announcement: " + text + StringTable.CachedText252());
            ScreenReaderService.Say(text);
        }

        /// <summary>
        /// Builds a slash-separated path by prepending each parent's name; for example, "Delete"
        /// under "Slot1" under "Canvas" gives "Canvas/Slot1/Delete". A null transform returns a
        /// fixed placeholder string instead.
        /// </summary>
        private static string GetTransformPath(Transform transform)
        {
            if (transform == null)
            {
                return StringTable.CachedText289();
            }

            string path = transform.name;
            Transform parent = transform.parent;
            while (parent != null)
            {
                path = parent.name + "/" + path;
                parent = parent.parent;
            }

            return path;
        }
    }
}
