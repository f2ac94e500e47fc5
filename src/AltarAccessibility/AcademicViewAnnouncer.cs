/*
 * Turns the academic view of one actor into a single spoken string and hands it to the screen
 * reader. Announce resolves the actor, builds the text through BuildAltarDescription and compares
 * it with the last spoken text, held in a static field that ResetDuplicateSuppression clears.
 * BuildAltarDescription gathers sections in a fixed order (heading, data-context text, stat row,
 * resistances, status tokens, rewards, enemy skills) and drops any part already added. Most values
 * come from view fields looked up by name and read through GetComponent, which logs and yields
 * null on any failure, so a missing piece shortens the text instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Item;
using Assets.Code.UI;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Items;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using HarmonyLib;
using KingdomAccessibility;
using TMPro;
using UnityEngine;

namespace AltarAccessibility
{
    /// <summary>
    /// Reads the academic view aloud: heading, stats, resistances, status
    /// tokens, rewards and enemy skill details of the shown actor. The same
    /// text is not repeated until the duplicate check is reset.
    /// </summary>
    internal static class AcademicViewAnnouncer
    {
        /// <summary>
        /// Each FieldInfo is resolved once, when the class is first used. A lookup that finds no
        /// field stores null; GetComponent then logs a warning and returns null for every read
        /// through it.
        /// </summary>
        private static readonly FieldInfo AcademicDataField =
            AccessTools.Field(typeof(AcademicViewUiBhv), StringTable.CachedText134());

        private static readonly FieldInfo TokenViewNameField =
            AccessTools.Field(typeof(CharacterStateViewTokenBhv), StringTable.CachedText135());

        private static readonly FieldInfo TokenViewSubtitleField =
            AccessTools.Field(typeof(CharacterStateViewTokenBhv), StringTable.CachedText136());

        private static readonly FieldInfo EnemySkillViewNameField =
            AccessTools.Field(typeof(TokenViewEnemySkillBhv), StringTable.CachedText137());

        private static readonly FieldInfo EnemySkillViewEffectField =
            AccessTools.Field(typeof(TokenViewEnemySkillBhv), StringTable.CachedText138());

        private static readonly FieldInfo EnemySkillViewAdvantageField =
            AccessTools.Field(typeof(TokenViewEnemySkillBhv), StringTable.CachedText139());

        /// <summary>
        /// The nine resistance fields hold the view's tooltip triggers. AddAltarResistanceStats
        /// reads them as TextTooltipBhv and uses them only to tell whether a resistance is shown.
        /// </summary>
        private static readonly FieldInfo AltarMagicalArmorField =
            AccessTools.Field(typeof(AcademicViewUiBhv), StringTable.CachedText140());

        private static readonly FieldInfo AltarFortitudeField =
            AccessTools.Field(typeof(AcademicViewUiBhv), StringTable.CachedText141());

        private static readonly FieldInfo AltarPhysicalArmorField =
            AccessTools.Field(typeof(AcademicViewUiBhv), StringTable.CachedText142());

        private static readonly FieldInfo AltarDodgeField =
            AccessTools.Field(typeof(AcademicViewUiBhv), StringTable.CachedText143());

        private static readonly FieldInfo AltarAccuracyField =
            AccessTools.Field(typeof(AcademicViewUiBhv), StringTable.CachedText144());

        private static readonly FieldInfo AltarCriticalHitField =
            AccessTools.Field(typeof(AcademicViewUiBhv), StringTable.CachedText145());

        private static readonly FieldInfo AltarInitiativeField =
            AccessTools.Field(typeof(AcademicViewUiBhv), StringTable.CachedText146());

        private static readonly FieldInfo AltarTenacityField =
            AccessTools.Field(typeof(AcademicViewUiBhv), StringTable.CachedText147());

        private static readonly FieldInfo AltarSpeedField =
            AccessTools.Field(typeof(AcademicViewUiBhv), StringTable.CachedText148());

        /// <summary>
        /// This field is read as a List of UninteractableRewardItemBhv; any other runtime type
        /// makes GetComponent log the type and return null, so no rewards are spoken.
        /// </summary>
        private static readonly FieldInfo AltarRewardItemsField =
            AccessTools.Field(typeof(AcademicViewUiBhv), StringTable.CachedText149());

        /// <summary>
        /// This field is read from each reward object, not from the view, and is expected to hold
        /// an ItemDefinition.
        /// </summary>
        private static readonly FieldInfo RewardItemDefinitionField =
            AccessTools.Field(typeof(UninteractableRewardItemBhv), StringTable.CachedText150());

        /// <summary>
        /// Announce the academic view for the given actor. Without a view or
        /// without usable text the generic "hidden" line is spoken instead.
        /// </summary>
        internal static void Announce(AcademicViewUiBhv instance, uint actorId, bool activeCharAwakered)
        {
            // Without a view there is nothing to read, so the generic hidden line is spoken and
            // the duplicate state is left unchanged.
            if (instance == null)
            {
                ModLog.LogWarning2(StringTable.CachedText77());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText78()));
                return;
            }

            // The selection is set before the text is built, so the selected actor is updated even
            // when nothing is spoken afterwards.
            ActorSelectionReader.SetSelectedActor(actorId);

            // The text is empty when the actor cannot be resolved or its heading cannot be
            // formatted; see BuildHeading.
            string text = BuildAltarDescription(instance, actorId);
            if (string.IsNullOrWhiteSpace(text))
            {
                ModLog.LogWarning2(string.Format(
                    StringTable.CachedText79(),
                    actorId,
                    activeCharAwakered));
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText78()));
                return;
            }

            // The comparison is ordinal, so text differing only in case or one character is spoken
            // again. The last text is stored only after a successful build, so an empty or hidden
            // result never blocks a later valid announcement.
            if (string.Compare(_lastAltarAnnouncedText, text, StringComparison.Ordinal) == 0)
            {
                ModLog.LogNotice(
                    string.Format(StringTable.CachedText80(), actorId));
                return;
            }

            _lastAltarAnnouncedText = text;
            ModLog.LogNotice(string.Format(StringTable.CachedText81(), actorId, text));
            ScreenReaderService.Say(text);
        }

        /// <summary>
        /// Forget the last announced text and the selected actor, so a new
        /// view is never swallowed by the duplicate check.
        /// </summary>
        internal static void ResetDuplicateSuppression()
        {
            // Clearing to null makes the next non-empty text always differ from the stored one.
            _lastAltarAnnouncedText = null;
            ActorSelectionReader.ClearSelection();
        }

        /// <summary>
        /// Holds the last text actually spoken; null at start and after ResetDuplicateSuppression.
        /// </summary>
        private static string _lastAltarAnnouncedText;

        /// <summary>
        /// Builds the full readable text for what the view shows, gathered from
        /// the view's own serialized references. An empty result means no
        /// heading could be built.
        /// </summary>
        private static string BuildAltarDescription(AcademicViewUiBhv instance, uint actorId)
        {
            // parts keeps the speaking order and seen holds the sanitized texts already in it.
            // Because the sections are added in order, a line repeated in a later section is
            // dropped there and only its first occurrence is spoken.
            List<string> parts = new List<string>();
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);

            // The data context may be null; ReadText and BuildAltarStats then read empty strings
            // rather than throwing.
            DataContextBhv academicData = GetComponent<DataContextBhv>(
                AcademicDataField,
                instance,
                StringTable.CachedText82());

            ActorInstance actor = ResolveActor(actorId);
            string heading = BuildHeading(academicData, actor, actorId);

            // Without a heading the whole description is dropped, even when tokens or rewards
            // could still be read.
            if (string.IsNullOrWhiteSpace(heading))
            {
                return string.Empty;
            }

            AddUnique(parts, seen, heading);
            AddUnique(parts, seen, ReadText(academicData, StringTable.CachedText83()));
            AddUnique(parts, seen, BuildAltarStats(academicData));
            AddAltarResistanceStats(parts, seen, instance, actor);
            // GetComponentsInChildren with true also returns inactive children; the Add methods
            // skip any whose game object is not active in the hierarchy.
            AddCharacterStateTokens(parts, seen, instance.GetComponentsInChildren<CharacterStateViewTokenBhv>(true));
            AddAltarRewards(parts, seen, instance);
            AddEnemySkillDetails(parts, seen, instance.GetComponentsInChildren<TokenViewEnemySkillBhv>(true));

            // The parts are joined only once, after every section has been deduplicated.
            return string.Join(StringTable.CachedText84(), parts.ToArray());
        }

        /// <summary>
        /// Combine the status text, the class name and the formatted ranks of
        /// the actor. Returns empty when the actor is unknown or its ranks
        /// cannot be formatted.
        /// </summary>
        private static string BuildHeading(DataContextBhv academicData, ActorInstance actor, uint actorId)
        {
            // An unresolved actor (id 0, no actor library, or no entry for the id) gives an empty
            // heading, which makes BuildAltarDescription return empty.
            if (actor == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.CachedText85(), actorId));
                return string.Empty;
            }

            string status = ReadText(academicData, StringTable.CachedText86());
            string className = TextSanitizer.ForLog(ActorDescription.GetClassName(actor));

            string ranks;
            string separator;
            // Failing rank formatting also empties the heading. On success the formatter supplies
            // both the ranks text and the separator that joins the heading parts.
            if (!RankFormatter.TryFormatRanksDetailed(actor, actorId, StringTable.CachedText87(), out ranks, out separator))
            {
                return string.Empty;
            }

            // Order is status, class name, ranks. AddDistinct ignores case, so a class name equal
            // to the status apart from case is left out.
            List<string> heading = new List<string>();
            AddDistinct(heading, status);
            AddDistinct(heading, className);
            AddDistinct(heading, ranks);

            // This can still happen after formatting succeeds if status, class name and ranks all
            // sanitize to blank.
            if (heading.Count == 0)
            {
                ModLog.LogWarning2(string.Format(StringTable.CachedText88(), actorId));
                return string.Empty;
            }

            return string.Join(
                separator,
                heading.ToArray());
        }

        /// <summary>
        /// Sanitizes the value, skips it when blank, and skips it when the list already holds it
        /// ignoring case. The scan is linear, which is enough for the three heading parts.
        /// </summary>
        private static void AddDistinct(List<string> values, string value)
        {
            string text = TextSanitizer.ForLog(value);
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            for (int i = 0; i < values.Count; i++)
            {
                if (string.Equals(values[i], text, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            values.Add(text);
        }

        private static ActorInstance ResolveActor(uint actorId)
        {
            // Id 0 is treated as no actor. HasInstance is checked before Instance is used to look
            // the id up.
            if (actorId == 0u || !SingletonMonoBehaviour<Assets.Code.Library.Library<uint, ActorInstance>>.HasInstance(false))
            {
                ModLog.LogWarning2(string.Format(StringTable.CachedText89(), actorId));
                return null;
            }

            ActorInstance actor = SingletonMonoBehaviour<Assets.Code.Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorId);
            // A missing entry is logged but still returned as null; BuildHeading and
            // AddAltarResistanceStats both handle null.
            if (actor == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.CachedText90(), actorId));
            }

            return actor;
        }

        private static string ReadText(DataContextBhv academicData, string key)
        {
            // A null data context yields an empty string instead of calling GetStringValue.
            return TextSanitizer.ForLog(academicData == null ? string.Empty : academicData.GetStringValue(key));
        }

        /// <summary>
        /// The labelled stat row from the view's data context.
        /// </summary>
        private static string BuildAltarStats(DataContextBhv academicData)
        {
            string value = ReadText(academicData, StringTable.CachedText91());
            // The label is fetched only when there is a value, so a blank stat row adds nothing,
            // not a bare label.
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            string label = TextSanitizer.ForLog(
                Singleton<Assets.Code.Locale.Localization>.Instance.GetString(StringTable.CachedText92(), true));

            // BuildCombinedText drops the label if it matches the value exactly.
            return BuildCombinedText(label, value);
        }

        /// <summary>
        /// Resistance values. They live on the view's labelled tooltip triggers
        /// rather than on the shared data context. A trigger only counts as a
        /// displayed resistance when the actor has the stat and the trigger is
        /// active in the hierarchy.
        /// </summary>
        private static void AddAltarResistanceStats(
            List<string> parts,
            HashSet<string> seen,
            AcademicViewUiBhv instance,
            ActorInstance actor)
        {
            // Without an actor the resistance keys cannot be read, so no resistances are spoken.
            if (actor == null)
            {
                return;
            }

            // The keys are read once and shared by the nine checks below. A null key array becomes
            // an empty set, which makes every check fail.
            HashSet<string> resistanceKeys = new HashSet<string>(
                actor.GetSubstatKeys(ActorStatType.RESISTANCE) ?? new string[0],
                StringComparer.Ordinal);

            // The order of these calls is the order the resistances are spoken. Each call passes
            // the tooltip field, the stat key, the localization key for its label and the name
            // used in log messages.
            AddResistanceStat(parts, seen, instance, actor, resistanceKeys,
                AltarPhysicalArmorField, StringTable.CachedText93(),
                StringTable.CachedText94(), StringTable.CachedText95());

            AddResistanceStat(parts, seen, instance, actor, resistanceKeys,
                AltarMagicalArmorField, StringTable.CachedText96(),
                StringTable.CachedText97(), StringTable.CachedText98());

            AddResistanceStat(parts, seen, instance, actor, resistanceKeys,
                AltarFortitudeField, StringTable.CachedText99(),
                StringTable.CachedText100(), StringTable.CachedText101());

            AddResistanceStat(parts, seen, instance, actor, resistanceKeys,
                AltarDodgeField, StringTable.CachedText102(),
                StringTable.CachedText103(), StringTable.CachedText104());

            AddResistanceStat(parts, seen, instance, actor, resistanceKeys,
                AltarAccuracyField, StringTable.CachedText105(),
                StringTable.CachedText106(), StringTable.CachedText107());

            AddResistanceStat(parts, seen, instance, actor, resistanceKeys,
                AltarCriticalHitField, StringTable.CachedText108(),
                StringTable.CachedText109(), StringTable.CachedText110());

            AddResistanceStat(parts, seen, instance, actor, resistanceKeys,
                AltarInitiativeField, StringTable.CachedText111(),
                StringTable.CachedText112(), StringTable.CachedText113());

            AddResistanceStat(parts, seen, instance, actor, resistanceKeys,
                AltarTenacityField, StringTable.CachedText114(),
                StringTable.CachedText115(), StringTable.CachedText116());

            AddResistanceStat(parts, seen, instance, actor, resistanceKeys,
                AltarSpeedField, StringTable.CachedText117(),
                StringTable.CachedText118(), StringTable.CachedText119());
        }

        /// <summary>
        /// A resistance is added only when all three gates pass: the actor has the key, the tooltip
        /// field yields a TextTooltipBhv, and that tooltip is active in the hierarchy. The value is
        /// then formatted for the actor and prefixed with its localized label.
        /// </summary>
        private static void AddResistanceStat(
            List<string> parts,
            HashSet<string> seen,
            AcademicViewUiBhv instance,
            ActorInstance actor,
            HashSet<string> resistanceKeys,
            FieldInfo tooltipField,
            string displayKey,
            string labelKey,
            string fieldName)
        {
            // displayKey is used twice: as the membership test here and as the stat key passed to
            // GetActorStatTypeString.
            if (!resistanceKeys.Contains(displayKey))
            {
                return;
            }

            TextTooltipBhv tooltip = GetComponent<TextTooltipBhv>(
                tooltipField,
                instance,
                fieldName);
            if (tooltip == null
                || !tooltip.gameObject.activeInHierarchy)
            {
                return;
            }

            // A blank formatted value drops the stat, so a resistance never appears as a label
            // without a number.
            string value = TextSanitizer.ForLog(
                ActorDescription.GetActorStatTypeString(actor, ActorStatType.RESISTANCE, true, displayKey));
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            string label = TextSanitizer.ForLog(
                Singleton<Assets.Code.Locale.Localization>.Instance.GetString(labelKey, true));
            // Going through AddUnique means two resistances producing the same label and value are
            // spoken once.
            AddUnique(parts, seen, BuildCombinedText(label, value));
        }

        /// <summary>
        /// Item rewards shown by the view's reward list. Only rewards active in
        /// the hierarchy are read, each with its full description.
        /// </summary>
        private static void AddAltarRewards(List<string> parts, HashSet<string> seen, AcademicViewUiBhv instance)
        {
            // The reward list comes from the view's field, not from child components. A null list,
            // whether the field is unset or failed to read, ends the section.
            List<UninteractableRewardItemBhv> items = GetComponent<List<UninteractableRewardItemBhv>>(
                AltarRewardItemsField, instance, StringTable.CachedText120());
            if (items == null)
            {
                return;
            }

            for (int i = 0; i < items.Count; i++)
            {
                UninteractableRewardItemBhv reward = items[i];
                // Reward slots can stay in the list while hidden; only active ones are spoken.
                if (reward == null
                    || !reward.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // A reward without a readable definition is skipped rather than spoken as an empty
                // entry.
                ItemDefinition definition = GetComponent<ItemDefinition>(
                    RewardItemDefinitionField, reward, StringTable.CachedText121());
                if (definition == null)
                {
                    continue;
                }

                string name = TextSanitizer.ForLog(ItemDescription.GetTitle(definition, 0));
                // The description text is handed to ItemSkillSpeech, which turns it and the
                // definition into the spoken item text that follows the title.
                string effect = ItemDescription.GetDescription(
                    definition, 0, false, 0, false, false, true, true, true, null);
                string text = ItemSkillSpeech.GetItemSpeech(definition, effect);

                AddUnique(parts, seen, BuildCombinedText(name, text));
            }
        }

        /// <summary>
        /// Character status tokens shown in the view, each read as its title
        /// and subtitle. Only tokens active in the hierarchy are read.
        /// </summary>
        private static void AddCharacterStateTokens(
            List<string> parts,
            HashSet<string> seen,
            CharacterStateViewTokenBhv[] tokens)
        {
            // Each token's title and subtitle form one part. Two tokens with the same combined
            // text are spoken once, because seen is shared across all sections.
            if (tokens == null)
            {
                return;
            }

            for (int i = 0; i < tokens.Length; i++)
            {
                CharacterStateViewTokenBhv token = tokens[i];
                if (token == null || !token.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // ReadText does not check visibility, so a hidden title or subtitle label inside a
                // visible token is still read.
                string name = ReadText(TokenViewNameField, token, StringTable.CachedText122());
                string subtitle = ReadText(TokenViewSubtitleField, token, StringTable.CachedText123());

                AddUnique(parts, seen, BuildCombinedText(name, subtitle));
            }
        }

        /// <summary>
        /// Enemy skill details: name, enemy advantage and effect description.
        /// The advantage text is only read while it is displayed.
        /// </summary>
        private static void AddEnemySkillDetails(
            List<string> parts,
            HashSet<string> seen,
            TokenViewEnemySkillBhv[] tokens)
        {
            if (tokens == null)
            {
                return;
            }

            for (int i = 0; i < tokens.Length; i++)
            {
                TokenViewEnemySkillBhv token = tokens[i];
                if (token == null || !token.gameObject.activeInHierarchy)
                {
                    continue;
                }

                string name = ReadText(EnemySkillViewNameField, token, StringTable.CachedText124());
                // The advantage goes through ReadActiveText, so a hidden or disabled label gives
                // empty text and BuildCombinedText drops it; the part is then name and effect
                // only.
                string advantage = ReadActiveText(
                    EnemySkillViewAdvantageField, token, StringTable.CachedText125());
                string effect = ReadText(
                    EnemySkillViewEffectField, token, StringTable.CachedText126());

                // Order is name, advantage, effect; for example name "Bash", hidden advantage and
                // effect "Stun" give "Bash" and "Stun" joined by the separator.
                AddUnique(parts, seen, BuildCombinedText(name, advantage, effect));
            }
        }

        /// <summary>
        /// Reads the text of a TMP_Text held in a field, with no visibility check; a missing
        /// component gives an empty string.
        /// </summary>
        private static string ReadText(FieldInfo field, object instance, string fieldName)
        {
            TMP_Text component = GetComponent<TMP_Text>(field, instance, fieldName);
            return TextSanitizer.ForLog(component == null ? string.Empty : component.text);
        }

        /// <summary>
        /// Unlike ReadText, a label is read only when its game object is active in the hierarchy
        /// and the component itself is enabled.
        /// </summary>
        private static string ReadActiveText(FieldInfo field, object instance, string fieldName)
        {
            TMP_Text component = GetComponent<TMP_Text>(field, instance, fieldName);
            if (component == null
                || !component.gameObject.activeInHierarchy
                || !component.enabled)
            {
                return string.Empty;
            }

            return TextSanitizer.ForLog(component.text);
        }

        /// <summary>
        /// Despite its name, this returns whatever the field holds cast to T, such as a list or an
        /// ItemDefinition, not just components. The class constraint allows the as-cast, so a value
        /// of the wrong type becomes null after a warning. fieldName is used only in log messages.
        /// </summary>
        private static T GetComponent<T>(FieldInfo field, object instance, string fieldName) where T : class
        {
            // A null field means the static lookup found nothing for this name.
            if (field == null)
            {
                ModLog.LogWarning2(StringTable.CachedText127() + fieldName + StringTable.CachedText128());
                return default(T);
            }

            if (instance == null)
            {
                ModLog.LogWarning2(StringTable.CachedText129() + fieldName + StringTable.CachedText128());
                return default(T);
            }

            // Any exception from GetValue is logged and swallowed, so one broken field never stops
            // the rest of the description from being built.
            try
            {
                object value = field.GetValue(instance);
                T typed = value as T;
                if (typed == null && value != null)
                {
                    ModLog.LogWarning2(StringTable.CachedText130() + fieldName + StringTable.CachedText131() + value.GetType().FullName);
                }

                return typed;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.CachedText132(), fieldName, ex));
                return default(T);
            }
        }

        /// <summary>
        /// Sanitizes each part, drops blanks and exact ordinal repeats, and joins the rest in their
        /// original order; ("Bleed", "Bleed", "") gives "Bleed". A null array gives empty text.
        /// </summary>
        private static string BuildCombinedText(params string[] parts)
        {
            List<string> unique = new List<string>();
            if (parts == null)
            {
                return string.Empty;
            }

            for (int i = 0; i < parts.Length; i++)
            {
                string text = TextSanitizer.ForLog(parts[i]);
                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }

                if (ContainsText(unique, text))
                {
                    continue;
                }

                unique.Add(text);
            }

            return string.Join(StringTable.CachedText133(), unique.ToArray());
        }

        /// <summary>
        /// Case-sensitive ordinal match, unlike AddDistinct, so "Stun" and "stun" are both kept.
        /// </summary>
        private static bool ContainsText(List<string> values, string text)
        {
            for (int i = 0; i < values.Count; i++)
            {
                if (string.Compare(values[i], text, StringComparison.Ordinal) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The sanitized text is both the dedup key and the stored part, so raw strings that
        /// sanitize alike count as duplicates.
        /// </summary>
        private static void AddUnique(List<string> parts, HashSet<string> seen, string value)
        {
            string text = TextSanitizer.ForLog(value);
            if (string.IsNullOrWhiteSpace(text) || seen.Contains(text))
            {
                return;
            }

            seen.Add(text);
            parts.Add(text);
        }
    }
}
