/*
 * Turns focus on hero select controls other than hero portraits into speech. These controls are
 * loadout rows and their rename or delete buttons, hero path tabs, path skill unlocks, and the
 * screen's fixed buttons. AnnounceControlFocus hands the selection to BuildControlText, which
 * tries each describer in a fixed order and falls back to visible label text or a localized key.
 * It shares the duplicate check in HeroSelectFocusAnnouncementState with the hero portrait
 * announcer. Many game values are private fields read by reflection through ReadField and
 * GetFieldObject, and several checks match names in the hierarchy path from GetPath.
 */
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Skill;
using Assets.Code.UI;
using Assets.Code.UI.HeroSelect;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.UI;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Diagnostics;
using AccessibilityAnnouncements;

namespace Accessibility
{
    internal static class HeroSelectControlFocus
    {
        /// <summary>
        /// The first two are names of persistent click handler methods that identify a loadout's
        /// rename and delete buttons. The rest are game localization keys spoken for those actions
        /// and used as a separator.
        /// </summary>
        private const string EditNameMethodName = "OnEditNameButtonPressed";
        private const string DeleteLoadoutMethodName = "OnDeleteLoadoutButton";
        private const string RenameLabelKey = "gamepad_click_to_rename_label";
        private const string DeleteLoadoutLabelKey = "delete_loadout_label";
        private const string SeparatorKey = "comma_seperator";

        public static void ResetLoadoutFocus()
        {
            HeroSelectFocusAnnouncementState.Reset();
            ModLog.LogNotice("HeroSelectButtonFocusAnnouncer.Reset");
        }

        /// <summary>
        /// Objects under a hero portrait are skipped, since HeroSelectActorFocus announces those.
        /// Objects outside a hero select screen are ignored.
        /// </summary>
        public static void AnnounceControlFocus(GameObject selected)
        {
            if (selected == null)
            {
                ModLog.LogNotice("HeroSelectButtonFocusAnnouncer.NullSelected");
                return;
            }

            if (selected.GetComponentInParent<HeroSelectActorUIBhv>(true) != null)
            {
                return;
            }

            HeroSelectBhv heroSelect = selected.GetComponentInParent<HeroSelectBhv>(true);
            if (heroSelect == null)
            {
                return;
            }

            string path = GetPath(selected.transform);
            string text = BuildControlText(heroSelect, selected);
            // Blank text clears the shared duplicate state, so whatever gets focus next is judged
            // afresh.
            if (string.IsNullOrWhiteSpace(text))
            {
                HeroSelectFocusAnnouncementState.Reset();
                ModLog.LogNotice("HeroSelectButtonFocusAnnouncer.Skip path='" + path);
                return;
            }

            if (!HeroSelectFocusAnnouncementState.ShouldAnnounce(selected.GetInstanceID(), text))
            {
                ModLog.LogNotice("HeroSelectButtonFocusAnnouncer.Duplicate path='" + path + "' text='" + text + "'");
                return;
            }

            ModLog.LogNotice("HeroSelectButtonFocusAnnouncer.Announce path='" + path + "' text='" + text + "'");
            ScreenReaderService.Say(text);
        }

        /// <summary>
        /// Describers run in priority order, and the first non-blank text wins. The order is
        /// loadout rows, path tabs, path skill unlocks, then the control's own text with a fallback
        /// key. Once a path tab matches and its ActorPathSelectBhv is found, DescribeActorPath
        /// gives ReportUnavailable's fallback text instead of empty, so the later describers are
        /// not reached for it.
        /// </summary>
        private static string BuildControlText(HeroSelectBhv heroSelect, GameObject selected)
        {
            LoadoutSelectBhv loadoutSelect = selected.GetComponentInParent<LoadoutSelectBhv>(true);
            if (loadoutSelect != null && loadoutSelect.PartyLoadout != null)
            {
                // The loadout name comes from the row's input field first, and from its first
                // visible label when the field is blank.
                string loadoutName = GetInputText(loadoutSelect.gameObject);
                if (string.IsNullOrWhiteSpace(loadoutName))
                {
                    loadoutName = GetVisibleText(loadoutSelect.gameObject);
                }

                // A rename or delete button inside the row speaks the action and the name. Any
                // other part of the row speaks just the loadout name.
                string actionText = BuildLoadoutActionText(selected, loadoutName);
                return string.IsNullOrWhiteSpace(actionText)
                    ? HeroSelectControlSpeech.FormatPartyLoadout(loadoutName)
                    : actionText;
            }

            string pathTabText = DescribeActorPath(selected);
            if (!string.IsNullOrWhiteSpace(pathTabText))
            {
                return HeroSelectControlSpeech.FormatControl(pathTabText, string.Empty);
            }

            string comparisonText = DescribeLootSkill(selected);
            if (!string.IsNullOrWhiteSpace(comparisonText))
            {
                return HeroSelectControlSpeech.FormatControl(comparisonText, string.Empty);
            }

            string text = GetVisibleText(selected);
            string fallbackKey = GetFallbackKey(heroSelect, selected);
            // When the button mapped to loadout_edit shows no text, the game's rename label is
            // used. If that is blank too, FormatControl falls back to the key.
            if (string.IsNullOrWhiteSpace(text) && string.Equals(fallbackKey, "loadout_edit", System.StringComparison.Ordinal))
            {
                text = TryLocalize(RenameLabelKey);
            }

            return HeroSelectControlSpeech.FormatControl(text, fallbackKey);
        }

        /// <summary>
        /// Returns empty when the control is neither rename nor delete, which tells
        /// BuildControlText to speak the plain loadout name. If the action is known but formatting
        /// yields blank, it logs a warning and speaks the fallback control text. This happens, for
        /// example, when TryLocalize returned empty because no Localization instance exists.
        /// </summary>
        private static string BuildLoadoutActionText(GameObject selected, string nativeLoadoutName)
        {
            string actionLabelKey = GetLoadoutActionLabelKey(selected);
            if (string.IsNullOrWhiteSpace(actionLabelKey))
            {
                return string.Empty;
            }

            string text = HeroSelectControlSpeech.FormatPartyLoadoutAction(
                TryLocalize(actionLabelKey),
                nativeLoadoutName,
                TryLocalize(SeparatorKey));
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            ModLog.LogWarning2("HeroSelectButtonFocusAnnouncer.LoadoutActionFallback actionKeyLength=" + actionLabelKey + " path='" + GetPath(selected == null ? null : selected.transform));
            return Loc.Get("fallback_control");
        }

        /// <summary>
        /// Buttons are identified by the method wired to their click event. Rename is checked
        /// before delete, and a button with neither gives empty.
        /// </summary>
        private static string GetLoadoutActionLabelKey(GameObject selected)
        {
            if (HasPersistentClickHandler(selected, EditNameMethodName))
            {
                return RenameLabelKey;
            }

            if (HasPersistentClickHandler(selected, DeleteLoadoutMethodName))
            {
                return DeleteLoadoutLabelKey;
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses the nearest Button on the object or its parents. Only persistent listeners, those
        /// stored with the button, are counted, and the method name must match exactly.
        /// </summary>
        private static bool HasPersistentClickHandler(GameObject selected, string methodName)
        {
            if (selected == null || string.IsNullOrWhiteSpace(methodName))
            {
                return false;
            }

            Button button = selected.GetComponentInParent<Button>();
            if (button == null || button.onClick == null)
            {
                return false;
            }

            int count = button.onClick.GetPersistentEventCount();
            for (int i = 0; i < count; i++)
            {
                if (string.Equals(button.onClick.GetPersistentMethodName(i), methodName, System.StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Describes a hero path tab for the hero whose paths are shown. It needs the tab's path id
        /// and the path data from the path library. It also needs an actor instance id, read from a
        /// private field of the comparison component under the nearest allowed_heros_parent
        /// ancestor. Each missing piece logs a reason and yields the fallback control text instead
        /// of empty.
        /// </summary>
        internal static string DescribeActorPath(GameObject selected)
        {
            if (selected == null || !GetPath(selected.transform).Contains("ActorPath_Tabs_Prefab"))
            {
                return string.Empty;
            }

            ActorPathSelectBhv pathSelect = selected.GetComponentInParent<ActorPathSelectBhv>(true);
            if (pathSelect == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(pathSelect.PathId) || !SingletonMonoBehaviour<Library<string, ActorDataPath>>.HasInstance(false))
            {
                return ReportUnavailable(pathSelect.PathId, "path_library_unavailable");
            }

            ActorDataPath actorDataPath = SingletonMonoBehaviour<Library<string, ActorDataPath>>.Instance.GetLibraryElement(pathSelect.PathId);
            if (actorDataPath == null)
            {
                return ReportUnavailable(pathSelect.PathId, "path_data_unavailable");
            }

            Transform heroSelectCard = FindAllowedHeroesParent(selected.transform);
            object rawActorId = ReadField(heroSelectCard == null ? null : heroSelectCard.GetComponentInChildren<ActorPathComparisonBhv>(true), "m_ActorInstanceId");
            // The field arrives boxed. Anything other than a uint, including null, is treated as
            // id 0 and reported unavailable.
            uint actorId = rawActorId is uint ? (uint)rawActorId : 0;
            if (actorId == 0 || !SingletonMonoBehaviour<Library<uint, ActorInstance>>.HasInstance(false))
            {
                return ReportUnavailable(pathSelect.PathId, "actor_instance_id_unavailable");
            }

            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorId);
            if (actorInstance == null)
            {
                return ReportUnavailable(pathSelect.PathId, "actor_instance_unavailable");
            }

            string description = ActorPathDescription.GetDescriptionString(actorDataPath, actorInstance, false, true);
            if (!string.IsNullOrWhiteSpace(description))
            {
                return description;
            }

            return ReportUnavailable(pathSelect.PathId, "path_description_unavailable");
        }

        /// <summary>
        /// Describes a skill unlock on a path card. Without a matching path or a skill id it
        /// returns empty, so BuildControlText moves on. Otherwise the skill's name is used when no
        /// comparison component is found or the comparison gives no text.
        /// </summary>
        internal static string DescribeLootSkill(GameObject selected)
        {
            if (selected == null || !GetPath(selected.transform).Contains("PathLootSkillUnlock_Parent"))
            {
                return string.Empty;
            }

            LootSkillUnlockBhv unlock = selected.GetComponentInParent<LootSkillUnlockBhv>(true);
            if (unlock == null || string.IsNullOrWhiteSpace(unlock.SkillId))
            {
                return string.Empty;
            }

            string fallback = SkillDescription.GetNameText(unlock.SkillId);
            ActorPathComparisonBhv comparison = selected.GetComponentInParent<ActorPathComparisonBhv>(true);
            if (comparison == null)
            {
                ModLog.LogNotice("HeroSelectButtonFocusAnnouncer.NoPathComparisonForSkillUnlock skillId='" + unlock.SkillId + "'");
                return fallback;
            }

            string description = DescribeSkillComparison(comparison, unlock.SkillId);
            if (!string.IsNullOrWhiteSpace(description))
            {
                return description;
            }

            return fallback;
        }

        /// <summary>
        /// Uses the comparison component's private current path, compared path and actor id. The
        /// result is the current path's skill description, joined with a space to the compared
        /// path's skill in the same slot when GetComparedSkillId finds a different one. A missing
        /// current path, an actor id of 0 or no actor library gives empty text.
        /// </summary>
        private static string DescribeSkillComparison(ActorPathComparisonBhv comparison, string skillId)
        {
            ActorDataPath currentPath = ReadField(comparison, "m_CurrentActorPath") as ActorDataPath;
            ActorDataPath comparedPath = ReadField(comparison, "m_ComparedActorPath") as ActorDataPath;
            object rawActorId = ReadField(comparison, "m_ActorInstanceId");
            uint actorId = rawActorId is uint ? (uint)rawActorId : 0;
            if (currentPath == null || actorId == 0 || !SingletonMonoBehaviour<Library<uint, ActorInstance>>.HasInstance(false))
            {
                ModLog.LogNotice("HeroSelectButtonFocusAnnouncer.ComparisonRequestUnavailable skillId='" + skillId + "' actorId='" + actorId + "' hasPath='" + (currentPath == null) + "'");
                return string.Empty;
            }

            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorId);
            // ActorDataClass is required because DescribePathSkill reads its localization gender
            // to name the path.
            if (actorInstance == null || actorInstance.ActorDataClass == null)
            {
                ModLog.LogNotice("HeroSelectButtonFocusAnnouncer.ComparisonActorUnavailable skillId='" + skillId + "' actorId='" + actorId + "'");
                return string.Empty;
            }

            List<string> parts = new List<string>();
            AddIfPresent(parts, DescribePathSkill(actorId, actorInstance, currentPath, skillId));

            string comparedSkillId = GetComparedSkillId(actorInstance, currentPath, comparedPath, skillId);
            if (!string.IsNullOrWhiteSpace(comparedSkillId) && comparedPath != null)
            {
                AddIfPresent(parts, DescribePathSkill(actorId, actorInstance, comparedPath, comparedSkillId));
            }

            return string.Join(" ", parts);
        }

        /// <summary>
        /// Builds sentences joined by a period and a space. They are the path name in the hero's
        /// localization gender, the skill name, and the stat lines or the fallback text when those
        /// are unavailable. The top bar text and one result line per target type follow, and
        /// AddIfPresent drops blank pieces. A skill missing from the library gives just its name,
        /// and a missing skill library gives empty.
        /// </summary>
        private static string DescribePathSkill(uint actorId, ActorInstance actorInstance, ActorDataPath actorPath, string skillId)
        {
            if (actorPath == null || string.IsNullOrWhiteSpace(skillId) || !SingletonMonoBehaviour<Library<string, Assets.Code.Skill.ActorDataSkill>>.HasInstance(false))
            {
                return string.Empty;
            }

            Assets.Code.Skill.ActorDataSkill skill = SingletonMonoBehaviour<Library<string, Assets.Code.Skill.ActorDataSkill>>.Instance.GetLibraryElement(skillId);
            if (skill == null)
            {
                ModLog.LogNotice("HeroSelectButtonFocusAnnouncer.ComparisonSkillUnavailable skillId='" + skillId);
                return SkillDescription.GetNameText(skillId);
            }

            List<string> parts = new List<string>();
            AddIfPresent(parts, ActorPathDescription.GetNameString(actorPath, actorInstance.ActorDataClass.m_LocalizationGender, true));
            AddIfPresent(parts, SkillDescription.GetNameText(skill));

            string[] statNames;
            if (SkillTooltipBuilder.GetSkillDescriptionLines(skill, out statNames))
            {
                for (int i = 0; i < statNames.Length; i++)
                {
                    AddIfPresent(parts, statNames[i]);
                }
            }
            else
            {
                AddIfPresent(parts, Loc.Get("fallback_control"));
            }
            AddIfPresent(parts, SkillDescription.GetTopBarString(skill, null));

            List<string> resultTexts = SkillDescription.GetResultStringsByTargetType(skill, false, actorId);
            for (int i = 0; i < resultTexts.Count; i++)
            {
                AddIfPresent(parts, resultTexts[i]);
            }

            return string.Join(". ", parts);
        }

        /// <summary>
        /// Walks up from the transform itself and returns the first object named exactly
        /// allowed_heros_parent, or null when none is found.
        /// </summary>
        private static Transform FindAllowedHeroesParent(Transform transform)
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                if (string.Equals(current.name, "allowed_heros_parent", System.StringComparison.Ordinal))
                {
                    return current;
                }
            }

            return null;
        }

        /// <summary>
        /// Logs why a path could not be described and returns the localized fallback control text,
        /// so the tab is still announced.
        /// </summary>
        private static string ReportUnavailable(string pathId, string reason)
        {
            ModLog.LogWarning2("HeroSelectButtonFocusAnnouncer.ComparisonSkillUnavailable pathId='" + (pathId ?? "null") + "' reason=" + reason);
            return Loc.Get("fallback_control");
        }

        /// <summary>
        /// Finds the skill that the compared path has in the same slot index as skillId in the
        /// current path. Example: current ids a and b+a, compared ids a and c, skillId b. Slot 0 is
        /// skipped, slot 1's b+a strips to b and matches, and the ids differ, so c is returned.
        /// Identical ids, a compared id that strips to the same skill, or no matching slot all
        /// return empty.
        /// </summary>
        private static string GetComparedSkillId(ActorInstance actorInstance, ActorDataPath currentPath, ActorDataPath comparedPath, string skillId)
        {
            if (actorInstance == null || currentPath == null || comparedPath == null || string.IsNullOrWhiteSpace(skillId))
            {
                return string.Empty;
            }

            List<string> currentSkillIds = SkillSelectionUtils.GetPathComparisonSkillIdsFromPath(actorInstance, currentPath);
            List<string> comparedSkillIds = SkillSelectionUtils.GetPathComparisonSkillIdsFromPath(actorInstance, comparedPath);
            // Only slot indexes present in both lists are compared; extra slots in the longer list
            // are ignored.
            int slotCount = System.Math.Min(currentSkillIds.Count, comparedSkillIds.Count);
            for (int i = 0; i < slotCount; i++)
            {
                if (!string.Equals(StripUpgradeSuffix(currentSkillIds[i]), skillId, System.StringComparison.Ordinal))
                {
                    continue;
                }

                if (string.Equals(currentSkillIds[i], comparedSkillIds[i], System.StringComparison.Ordinal))
                {
                    return string.Empty;
                }

                string comparedText = StripUpgradeSuffix(comparedSkillIds[i]);
                return string.Equals(comparedText, skillId, System.StringComparison.Ordinal) ? string.Empty : comparedText;
            }

            return string.Empty;
        }

        /// <summary>
        /// Removes a trailing +a so upgraded and base ids compare equal, for example b+a becomes b.
        /// Null or empty input gives empty.
        /// </summary>
        private static string StripUpgradeSuffix(string comparisonSkillId)
        {
            if (string.IsNullOrEmpty(comparisonSkillId))
            {
                return string.Empty;
            }

            return comparisonSkillId.EndsWith("+a", System.StringComparison.Ordinal)
                ? comparisonSkillId.Remove(comparisonSkillId.Length - 2)
                : comparisonSkillId;
        }

        /// <summary>
        /// Reads a private instance field found on the object's runtime type. A null instance, a
        /// missing field or any thrown exception returns null, so callers treat the value as
        /// unavailable.
        /// </summary>
        private static object ReadField(object instance, string fieldName)
        {
            if (instance == null)
            {
                return null;
            }

            try
            {
                FieldInfo field = instance.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field == null)
                {
                    ModLog.LogNotice("HeroSelectButtonFocusAnnouncer.FieldUnavailable name='" + fieldName);
                    return null;
                }

                return field.GetValue(instance);
            }
            catch (System.Exception exception)
            {
                ModLog.LogNotice("HeroSelectButtonFocusAnnouncer.FieldReadFailed name='" + fieldName + "' exception='" + exception.GetType().Name + "' message='" + exception.Message);
                return null;
            }
        }

        private static void AddIfPresent(List<string> parts, string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                parts.Add(text);
            }
        }

        /// <summary>
        /// Maps the selected control to a fallback localization key by checking the screen's
        /// private button fields in order. The first field containing the selection wins, and no
        /// match gives empty.
        /// </summary>
        private static string GetFallbackKey(HeroSelectBhv heroSelect, GameObject selected)
        {
            if (IsButtonField(heroSelect, "m_AddLoadoutButton", selected))
            {
                return "loadout_save";
            }

            if (IsButtonField(heroSelect, "m_SwapSlotsButton", selected))
            {
                return "loadout_swap";
            }

            if (IsButtonField(heroSelect, "m_BackButton", selected))
            {
                return "loadout_back";
            }

            if (IsButtonField(heroSelect, "m_StartButton", selected))
            {
                return "loadout_start";
            }

            if (IsButtonField(heroSelect, "m_MatchReadyButton", selected))
            {
                return "loadout_edit";
            }

            return string.Empty;
        }

        /// <summary>
        /// True when the selection is the field's object itself or sits anywhere below it in the
        /// hierarchy.
        /// </summary>
        private static bool IsButtonField(HeroSelectBhv heroSelect, string fieldName, GameObject selected)
        {
            GameObject field = GetFieldObject(heroSelect, fieldName);
            return field != null && selected != null && (selected == field || selected.transform.IsChildOf(field.transform));
        }

        /// <summary>
        /// The field may hold either a GameObject or a component, and both resolve to a GameObject.
        /// Any other value, a missing field or a read failure gives null.
        /// </summary>
        private static GameObject GetFieldObject(HeroSelectBhv heroSelect, string fieldName)
        {
            try
            {
                FieldInfo field = typeof(HeroSelectBhv).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field == null)
                {
                    ModLog.LogNotice("HeroSelectButtonFocusAnnouncer.UnknownField name='" + fieldName);
                    return null;
                }

                object value = field.GetValue(heroSelect);
                GameObject gameObject = value as GameObject;
                if (gameObject != null)
                {
                    return gameObject;
                }

                Component component = value as Component;
                if (component != null)
                {
                    return component.gameObject;
                }
            }
            catch (System.Exception exception)
            {
                ModLog.LogNotice("HeroSelectButtonFocusAnnouncer.FieldReadFailed name='" + fieldName + "' exception='" + exception.GetType().Name + "' message='" + exception.Message);
            }

            return null;
        }

        /// <summary>
        /// Returns the first label on the object or its children that is active, enabled and
        /// non-blank. The search includes inactive children, but the checks filter them out. With
        /// no such label, the input field's text is used, or empty.
        /// </summary>
        private static string GetVisibleText(GameObject selected)
        {
            TMP_Text[] texts = selected.GetComponentsInChildren<TMP_Text>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                TMP_Text text = texts[i];
                if (text != null
                    && text.gameObject.activeInHierarchy
                    && text.enabled
                    && !string.IsNullOrWhiteSpace(text.text))
                {
                    return text.text;
                }
            }

            TMP_InputField input = selected.GetComponentInChildren<TMP_InputField>(true);
            return input == null ? string.Empty : input.text;
        }

        /// <summary>
        /// Reads only the input field text, so an edited loadout name takes priority over static
        /// labels.
        /// </summary>
        private static string GetInputText(GameObject selected)
        {
            TMP_InputField input = selected.GetComponentInChildren<TMP_InputField>(true);
            return input == null ? string.Empty : input.text;
        }

        /// <summary>
        /// Returns empty for a blank key or when no Localization instance exists, and callers then
        /// treat the text as missing.
        /// </summary>
        private static string TryLocalize(string key)
        {
            Localization localization;
            if (string.IsNullOrWhiteSpace(key) || !Singleton<Localization>.TryGetInstance(out localization))
            {
                return string.Empty;
            }

            return localization.TryGetString(key, false);
        }

        /// <summary>
        /// Root-first hierarchy path used for substring checks and log lines. A null transform
        /// gives the word null, which contains none of the names checked.
        /// </summary>
        private static string GetPath(Transform transform)
        {
            if (transform == null)
            {
                return "null";
            }

            string path = transform.name;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }

            return path;
        }
    }
}
