/*
 * Builds spoken tooltip text for a UI object, but only when the object or one of its ancestors has
 * a name taken from the string table. It reads a string value from the nearest data context and
 * the text held by the nearest tooltip component, which it reads through a reflected field, and
 * passes both through the log sanitizer. It then merges the two into one result, keeping only one
 * copy when they match.
 */
using System;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using IronCrown.Extensions;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Assets.Code.UI.Services;
using Assets.Code.Data;
using Assets.Code;
using Assets.Code.Core.Collections;
using Assets.Code.Component;
using Assets.Code.UI.Synchronizing;
using Assets.Code.UI.Extensions;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI;
using Assets.Code.Core;
using Assets.Code.Data.Services;
using Assets.Code.Data.Driving;
using Assets.Code.Data.Implementation;
using Assets.Code.Data.Implementation.Controllers;
using Assets.Code.Data.Decorators;
using Assets.Code.Data.Implementation.Controllers.Units;
using Dd2Accessibility;

namespace AccessibilityAnnouncements {
    internal static class TooltipTextResolver {
        internal static string GetTooltipText(UnityEngine.GameObject gameObject) {
            // A null object and an object outside the named subtree both give an empty string.
            if (gameObject == null || !HasAncestorNamed(gameObject.transform, global::App.Text.StringTable.ajv())) {
                return string.Empty;
            }

            // The true argument makes the search include inactive components.
            var dataContext = gameObject.GetComponentInParent<Assets.Code.Data.DataContextBhv>(true);
            string contextText = Dd2Accessibility.Text.TextSanitizer.ForLog(dataContext == null
                ? string.Empty
                : dataContext.GetStringValue(global::App.Text.StringTable.ajW()));

            string tooltipText = GetTooltipComponentText(gameObject.GetComponentInParent<Assets.Code.UI.Tooltips.TextTooltipBhv>(true));
            if (string.IsNullOrWhiteSpace(contextText)) {
                return tooltipText;
            }

            // Equal texts are returned once, so context "Attack" and tooltip "Attack" give
            // "Attack", not the text doubled.
            if (string.IsNullOrWhiteSpace(tooltipText) || string.Compare(contextText, tooltipText, StringComparison.Ordinal) == 0) {
                return contextText;
            }

            return contextText + global::App.Text.StringTable.CachedText133() + tooltipText;
        }

        private static string GetTooltipComponentText(Assets.Code.UI.Tooltips.TextTooltipBhv tooltip) {
            if (tooltip == null) {
                return string.Empty;
            }

            // AccessTools.Field returns null when no such field exists, so this logs a warning and
            // returns empty.
            if (TooltipTextField == null) {
                global::Diagnostics.ModLog.LogWarning2(global::App.Text.StringTable.ajw());
                return string.Empty;
            }

            return Dd2Accessibility.Text.TextSanitizer.ForLog(TooltipTextField.GetValue(tooltip) as string);
        }

        private static bool HasAncestorNamed(UnityEngine.Transform start, string name) {
            // The walk checks the starting transform itself before moving to its parents.
            for (var current = start; current != null; current = current.parent) {
                if (current.name == name) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The field is looked up once, when the class is first initialized, and reused on each
        /// call.
        /// </summary>
        private static readonly FieldInfo TooltipTextField =
            AccessTools.Field(typeof(Assets.Code.UI.Tooltips.TextTooltipBhv), global::App.Text.StringTable.CachedText247());
    }
}
