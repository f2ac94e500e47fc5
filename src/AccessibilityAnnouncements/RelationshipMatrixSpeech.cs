/*
 * Supports controller navigation of the relationship matrix screen in inn mode during a kingdom
 * game. SpeakActorSelection moves EventSystem focus onto the active actor's control whenever focus
 * has left the matrix, and DescribeActor builds the text read for a focused actor entry. For
 * actors other than the active one, DescribeActor reads data context fields of the actor entry and
 * its relationship graph through reflection handles cached once in static fields. ReadField
 * absorbs missing fields and failed reads, so a description is still produced with fewer parts.
 */
using Assets.Code.UI.Widgets;
using App.Text;
using Dd2Accessibility.Text;
using HarmonyLib;
using System.Collections.Generic;
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AccessibilityAnnouncements
{
    internal static class RelationshipMatrixSpeech
    {
        /// <summary>
        /// AccessTools.Field yields null when the field cannot be found, which ReadField checks on
        /// every read.
        /// </summary>
        private static readonly FieldInfo actorDataContextField = AccessTools.Field(typeof(Assets.Code.UI.RelationshipMatrixActorBhv), StringTable.CachedText231());
        private static readonly FieldInfo relationshipGraphField = AccessTools.Field(typeof(Assets.Code.UI.RelationshipMatrixActorBhv), StringTable.Text3397());
        private static readonly FieldInfo graphDataContextField = AccessTools.Field(typeof(Assets.Code.UI.SimpleRelationshipGraphBhv), StringTable.CachedText231());

        /// <summary>
        /// Despite the name, this only moves focus. It acts only in inn mode, in a kingdom game,
        /// with controller input and an EventSystem present; trigger is used only in log messages.
        /// </summary>
        public static void SpeakActorSelection(SubScreenRelationshipMatrixBhv matrix, string trigger)
        {
            if (matrix == null
                || !matrix.gameObject.activeInHierarchy
                || Assets.Code.Game.GameModeMgr.CurrentMode != Assets.Code.Game.GameModeType.INN
                || !Assets.Code.Utils.Singleton<Assets.Code.Game.GameTypeMgr>.HasInstance()
                || Assets.Code.Utils.Singleton<Assets.Code.Game.GameTypeMgr>.Instance.CurrentGameType != Assets.Code.Game.GameType.KINGDOM
                || !Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.HasInstance(false)
                || Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.Instance.ActiveInputDevice != Assets.Code.Inputs.InputSystemBhv.InputDevice.CONTROLLER
                || EventSystem.current == null)
            {
                return;
            }

            var selected = EventSystem.current.currentSelectedGameObject;

            // Focus already on the matrix or anything beneath it is left alone.
            if (selected != null && (selected.transform == matrix.transform || selected.transform.IsChildOf(matrix.transform)))
            {
                return;
            }

            // Only the first active entry matching the active actor guid is used; if its
            // Selectable is unusable the method logs and stops without trying other entries.
            foreach (var actor in matrix.GetComponentsInChildren<Assets.Code.UI.RelationshipMatrixActorBhv>(true))
            {
                if (actor == null || actor.ActorGuid != matrix.ActiveActorGuid || !actor.gameObject.activeInHierarchy)
                {
                    continue;
                }

                var selectable = actor.GetComponentInChildren<Selectable>(true);

                if (selectable == null || !selectable.enabled || !selectable.IsInteractable())
                {
                    global::Diagnostics.ModLog.LogWarning2(string.Format(StringTable.Text3385(), trigger, matrix.ActiveActorGuid));

                    return;
                }

                EventSystem.current.SetSelectedGameObject(selectable.gameObject);
                global::Diagnostics.ModLog.LogNotice(string.Format(StringTable.Text3386(), trigger, matrix.ActiveActorGuid));

                return;
            }

            // Reached when no active entry matches the active actor guid.
            global::Diagnostics.ModLog.LogWarning2(string.Format(StringTable.Text3387(), trigger, matrix.ActiveActorGuid));
        }

        /// <summary>
        /// Returns empty unless the object sits under a relationship actor entry inside an active
        /// matrix and the actor library holds that actor.
        /// </summary>
        public static string DescribeActor(GameObject selectedObject)
        {
            var relationshipActor = selectedObject == null
                ? null
                : selectedObject.GetComponentInParent<Assets.Code.UI.RelationshipMatrixActorBhv>(true);

            if (relationshipActor == null)
            {
                return string.Empty;
            }

            var matrix = relationshipActor.GetComponentInParent<SubScreenRelationshipMatrixBhv>(true);

            if (matrix == null || !matrix.gameObject.activeInHierarchy)
            {
                return string.Empty;
            }

            // There is no HasInstance check here; a null instance is handled on the next line.
            var actorLibrary = Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Library.Library<uint, Assets.Code.Actor.ActorInstance>>.Instance;
            var actor = actorLibrary == null ? null : actorLibrary.GetLibraryElement(relationshipActor.ActorGuid);

            if (actor == null)
            {
                global::Diagnostics.ModLog.LogWarning2(string.Format(StringTable.Text3388(), relationshipActor.ActorGuid));

                return string.Empty;
            }

            // Order is name and class name, then for non-active actors the localized graph value,
            // the raw graph value and the actor context value; blanks and repeats are dropped, so
            // a name equal to the class name is spoken once.
            var parts = new List<string>();
            AddUnique(parts, actor.ActorName);
            AddUnique(parts, Assets.Code.Actor.ActorDescription.GetClassName(actor));

            // The active actor's own entry is described by name and class only.
            if (relationshipActor.ActorGuid != matrix.ActiveActorGuid)
            {
                var actorData = ReadField<Assets.Code.Data.DataContextBhv>(actorDataContextField, relationshipActor, StringTable.Text3389());
                var relationshipGraph = ReadField<Assets.Code.UI.SimpleRelationshipGraphBhv>(relationshipGraphField, relationshipActor, StringTable.Text3390());
                // If the graph field read failed, relationshipGraph is null and this read logs an
                // error and returns null; ReadContextValue then yields empty and AddUnique skips
                // it.
                var graphData = ReadField<Assets.Code.Data.DataContextBhv>(graphDataContextField, relationshipGraph, StringTable.Text3391());

                AddUnique(parts, Localize(ReadContextValue(graphData, StringTable.Text3392())));
                AddUnique(parts, ReadContextValue(graphData, StringTable.Text3393()));
                AddUnique(parts, ReadContextValue(actorData, StringTable.Text3394()));
            }

            return string.Join(StringTable.CachedText184(), parts.ToArray());
        }

        private static string ReadContextValue(Assets.Code.Data.DataContextBhv context, string key)
        {
            return TextSanitizer.ForLog(context == null ? string.Empty : context.GetStringValue(key));
        }

        private static string Localize(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }

            var localization = Assets.Code.Utils.Singleton<Assets.Code.Locale.Localization>.Instance;

            // A missing Localization instance gives empty instead of the key.
            return localization == null ? string.Empty : TextSanitizer.ForLog(localization.TryGetString(key, false));
        }

        /// <summary>
        /// Returns null and logs an error when the field handle or instance is null or when reading
        /// throws; a value that is not a T also gives null, without a log.
        /// </summary>
        private static T ReadField<T>(FieldInfo field, object instance, string description) where T : class
        {
            if (field == null || instance == null)
            {
                global::Diagnostics.ModLog.LogError2(StringTable.Text3395() + description);

                return null;
            }

            try
            {
                return field.GetValue(instance) as T;
            }
            catch (Exception ex)
            {
                global::Diagnostics.ModLog.LogError2(string.Format(StringTable.Text3396(), description, ex));

                return null;
            }
        }

        /// <summary>
        /// Linear ordinal search keeps first-seen order; the lists built here never exceed five
        /// entries.
        /// </summary>
        private static void AddUnique(List<string> parts, string value)
        {
            var clean = TextSanitizer.ForLog(value);

            if (string.IsNullOrWhiteSpace(clean))
            {
                return;
            }

            for (var index = 0; index < parts.Count; index++)
            {
                if (string.Equals(parts[index], clean, StringComparison.Ordinal))
                {
                    return;
                }
            }

            parts.Add(clean);
        }
    }
}
