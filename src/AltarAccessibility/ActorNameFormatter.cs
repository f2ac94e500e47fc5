/*
 * Turns an actor's library id or actor instance into a speakable name or a fuller description.
 * Whenever a lookup or every candidate text fails, it logs a warning with the caller's context and
 * returns an empty string. The ById methods resolve the id through the singleton actor library,
 * then pass the result and the id (for logging) to the instance methods.
 */
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Library;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using Diagnostics;

namespace AltarAccessibility
{
    internal static class ActorNameFormatter
    {
        internal static string GetActorNameById(uint actorGuid, string context)
        {
            // A missing library singleton is logged and yields an empty string instead of a lookup
            // on null.
            var library = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance;
            if (library == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text723(), context, actorGuid));
                return string.Empty;
            }

            return GetActorName(library.GetLibraryElement(actorGuid), context, actorGuid);
        }

        /// <summary>
        /// The class name is preferred over the actor's own name, and the first one that is not
        /// blank wins, so an actor with both is named only by its class.
        /// </summary>
        internal static string GetActorName(ActorInstance actor, string context, uint actorGuid)
        {
            if (actor == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text724(), context, actorGuid));
                return string.Empty;
            }

            var className = ActorDescription.GetClassName(actor);
            if (!string.IsNullOrWhiteSpace(className))
            {
                return className;
            }

            var actorName = actor.ActorName;
            if (!string.IsNullOrWhiteSpace(actorName))
            {
                return actorName;
            }

            ModLog.LogWarning2(string.Format(StringTable.Text725(), context, actorGuid, actor.ActorDataId));
            return string.Empty;
        }

        internal static string GetActorDescriptionById(uint actorGuid, string context)
        {
            var library = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance;
            if (library == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text726(), context, actorGuid));
                return string.Empty;
            }

            return GetActorDescription(library.GetLibraryElement(actorGuid), context, actorGuid);
        }

        /// <summary>
        /// Unlike GetActorName, this lists the actor's own name first and the class name second,
        /// joined by a localized separator, so both appear when they differ.
        /// </summary>
        internal static string GetActorDescription(ActorInstance actor, string context, uint actorGuid)
        {
            if (actor == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text727(), context, actorGuid));
                return string.Empty;
            }

            var parts = new System.Collections.Generic.List<string>();
            AddPart(parts, actor.ActorName);
            AddPart(parts, ActorDescription.GetClassName(actor));
            if (parts.Count == 0)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text728(), context, actorGuid, actor.ActorDataId));
                return string.Empty;
            }

            return string.Join(Loc.Get(StringTable.Text463()), parts.ToArray());
        }

        /// <summary>
        /// Sanitizes the text, then drops it if it is blank or matches an existing part ignoring
        /// case, so an actor whose name equals its class name yields a single part.
        /// </summary>
        private static void AddPart(System.Collections.Generic.List<string> parts, string text)
        {
            var sanitized = TextSanitizer.ForLog(text);
            if (string.IsNullOrWhiteSpace(sanitized))
            {
                return;
            }

            for (var index = 0; index < parts.Count; index++)
            {
                if (string.Equals(parts[index], sanitized, System.StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            parts.Add(sanitized);
        }
    }
}
