/*
 * Holds the English texts the combat event announcer writes to the log. They are used as literal
 * text and are never looked up as localization keys. They come in three shapes. Prefixes end in a
 * space or ": " and take a value by concatenation. Composite format strings hold {0} and {1}
 * placeholders for string.Format. Event-line fragments each open with ", ", so they read as
 * separate fields when appended after ActorTextEventSequence and its number.
 */
namespace AltarAccessibility
{
    /// <summary>
    /// Log texts of the combat event announcer; nothing here is spoken.
    /// </summary>
    internal static class DebugLogKeys
    {
        // -- Lifecycle ----------------------------------------------------------------------
        public const string ActorTextHookSubscribed = "Combat event hooks subscribed.";
        public const string ActorTextHookUnsubscribed = "Combat event hooks unsubscribed.";
        public const string ActorTextBattleCleanupUnbalanced = "Battle cleanup ended without a matching start.";

        // -- Names not found (followed by the id) ---------------------------------------------
        public const string ActorTextTokenNameFallback = "No token name for ";
        /// <summary>
        /// Like the other texts in this group, it ends in a space so the id can follow directly;
        /// for example, the id "burn" gives "No buff name for burn".
        /// </summary>
        public const string ActorTextBuffNameFallback = "No buff name for ";
        public const string ActorTextDotNameFallback = "No damage-over-time name for ";
        public const string ActorTextPopTextNameFallback = "No name for pop text token ";
        public const string ActorTextSkillNameFallback = "No skill name for ";
        public const string ActorTextDeathActorNull = "Death event without an actor: ";
        /// <summary>
        /// It has a space on each side, so it joins two names with no extra spacing, as in "A
        /// negated by B".
        /// </summary>
        public const string ActorTextTokenNegatedSeparator = " negated by ";

        // -- Suppressed or missing (formats) --------------------------------------------------
        /// <summary>Argument: actor guid.</summary>
        public const string ActorTextDeathSuppressedSameActor = "Death of actor {0} suppressed: same actor as the last death.";
        /// <summary>Argument: actor guid.</summary>
        public const string ActorTextDeathSkillAlreadyAnnounced = "Death of actor {0} already announced by the skill result.";
        /// <summary>Argument: actor guid.</summary>
        public const string ActorTextDeathDuplicateSuppressed = "Death of actor {0} suppressed as a repeat.";
        /// <summary>Arguments: actor guid, token id.</summary>
        public const string ActorTextTokenRemoveSuppressedDuplicateActorToken = "Removal of token {1} from actor {0} suppressed: already announced.";
        /// <summary>Argument: actor guid.</summary>
        public const string ActorTextOverstressDefinitionMissing = "Overstress of actor {0} has no definition.";
        /// <summary>Arguments: actor guid, overstress id.</summary>
        public const string ActorTextOverstressNameMissing = "Overstress {1} of actor {0} has no name.";

        // -- Speech log -----------------------------------------------------------------------
        public const string ActorTextSaySuppressed = "Combat message suppressed as a repeat: ";
        /// <summary>Followed by the message key, a colon, the message and a closing parenthesis.</summary>
        public const string ActorTextSaying = "Saying (";

        // -- Event log lines ------------------------------------------------------------------
        public const string ActorTextEventSequence = "Combat event #";
        /// <summary>
        /// It follows the sequence number, giving a line start such as "Combat event #7: token
        /// removed".
        /// </summary>
        public const string ActorTextEventNameSeparator = ": ";
        public const string ActorTextEventActorPrefix = ", actor=";
        public const string ActorTextEventActorName = ", actor name=";
        public const string ActorTextEventTokenId = ", token id=";
        public const string ActorTextEventTokenName = ", token name=";
        /// <summary>
        /// The event names from here on carry no leading separator, because each follows
        /// ActorTextEventNameSeparator.
        /// </summary>
        public const string ActorTextTokenEvent = "token consumed";
        public const string ActorTextTokenRemoveEvent = "token removed";
        public const string ActorTextTokenNegateEvent = "token negated";
        public const string ActorTextTokenReplaceEvent = "token replaced";
        public const string ActorTextBuffRemoveEvent = "buff removed";
        /// <summary>
        /// This text and ActorTextTokenEventSource have no leading ", " and end in "=", so each
        /// opens its own field and the value follows with no space.
        /// </summary>
        public const string ActorTextTokenEventType = "consume type=";
        public const string ActorTextTokenEventSource = "source=";
        public const string ActorTextEventSource = ", source type=";
        public const string ActorTextEventSourceId = ", source id=";
        public const string ActorTextEventSourceActor = ", source actor=";
        public const string ActorTextEventLockedTeamPosition = ", locked team position=";
        public const string ActorTextEventShowPopText = ", show pop text=";
        public const string ActorTextEventUiValid = ", ui valid=";
        public const string ActorTextPopTextValid = ", pop text valid=";
        /// <summary>
        /// This text has no leading comma, while ActorTextCauseTokenName opens with one, so the
        /// cause name reads as a further field after the cause id.
        /// </summary>
        public const string ActorTextCauseToken = "cause token=";
        public const string ActorTextCauseTokenName = ", cause token name=";
        /// <summary>
        /// It is the same text as LocoKeys.AccessibilityArrow; with a space on each side it joins
        /// the removed and the added token.
        /// </summary>
        public const string ActorTextReplaceToken = " -> ";
        public const string ActorTextSkillId = ", skill id=";
    }
}
