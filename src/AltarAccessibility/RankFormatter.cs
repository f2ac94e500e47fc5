/*
 * Formats the ranks an actor occupies as a localized phrase. It returns false with a logged reason
 * when the actor, its rank, the localization singleton, the localized strings or the final phrase
 * is unavailable.
 */
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Utils;
using Dd2Accessibility.Text;
using Diagnostics;

namespace AltarAccessibility
{
    internal static class RankFormatter
    {
        internal static bool TryFormatRanks(ActorInstance actor, uint actorGuid, string context, out string ranks)
        {
            // Same as the detailed form, with the separator discarded.
            return TryFormatRanksDetailed(actor, actorGuid, context, out ranks, out var separator);
        }

        internal static bool TryFormatRanksDetailed(ActorInstance actor, uint actorGuid, string context, out string ranks, out string separator)
        {
            ranks = string.Empty;
            separator = string.Empty;
            if (actor == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text729(), context, actorGuid));
                return false;
            }

            if (!actor.GetIsRankSet())
            {
                ModLog.LogWarning2(string.Format(StringTable.Text730(), context, actorGuid));
                return false;
            }

            Assets.Code.Locale.Localization localization;
            if (!Singleton<Assets.Code.Locale.Localization>.TryGetInstance(out localization))
            {
                ModLog.LogWarning2(string.Format(StringTable.Text731(), context, actorGuid));
                return false;
            }

            var frontRank = actor.GetFrontRank();
            var backRank = actor.GetBackRank();
            // Ranks are zero-based and must form a valid inclusive range, with the front rank not
            // after the back rank.
            if (frontRank < 0 || backRank < frontRank)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text732(), context, actorGuid, frontRank, backRank));
                return false;
            }

            // A lookup that returns blank or the key itself is treated as a missing translation.
            // The separator only has to be non-empty, so a lone space is accepted.
            var format = localization.TryGetString(StringTable.Text733(), false);
            separator = localization.TryGetString(StringTable.Text734(), false);
            if (string.IsNullOrWhiteSpace(format) || format == StringTable.Text733() || string.IsNullOrEmpty(separator) || separator == StringTable.Text734())
            {
                ModLog.LogWarning2(string.Format(StringTable.Text735(), context, actorGuid));
                ranks = string.Empty;
                separator = string.Empty;
                return false;
            }

            var rankNumbers = new System.Collections.Generic.List<string>();
            // Each zero-based rank is shown one-based: front 1 and back 2 give the numbers 2 and
            // 3, which are joined by the separator and inserted into the format's first
            // placeholder.
            for (var rank = frontRank; rank <= backRank; rank++)
            {
                rankNumbers.Add((rank + 1).ToString());
            }

            // The finished phrase is sanitized, and a blank result still counts as failure.
            ranks = TextSanitizer.ForLog(string.Format(format, string.Join(separator, rankNumbers.ToArray())));
            if (string.IsNullOrWhiteSpace(ranks))
            {
                ModLog.LogWarning2(string.Format(StringTable.Text736(), context, actorGuid));
                separator = string.Empty;
                return false;
            }

            return true;
        }
    }
}
