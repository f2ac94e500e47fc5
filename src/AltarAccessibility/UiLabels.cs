/*
 * Holds the embark guidance texts in one nested class, split into spoken localization keys, the
 * game's own names, log texts and focus-source labels. Each localization key has a value equal to
 * its name. The game names are plain string literals, not symbols, so they must equal the game's
 * field names and ids exactly, and a rename on either side is not caught at compile time.
 */
namespace AltarAccessibility
{
    /// <summary>
    /// The fixed texts of the embark guidance.
    /// </summary>
    internal static class UiLabels
    {
        /// <summary>
        /// Fixed texts of the embark guidance: localization keys (value equal to the name), the
        /// game's localization, field and data-context names, and log texts.
        /// </summary>
        internal static class EmbarkGuidance
        {
            // -- Spoken (localization keys) ---------------------------------------------
            public const string ConnectionCannotBeInspected = "ConnectionCannotBeInspected";
            /// <summary>
            /// Its value equals its name, like the keys around it, so a lookup that finds no entry
            /// returns text equal to the key, the same test NameLookup makes.
            /// </summary>
            public const string TransitionSegmentSeparatorKey = "TransitionSegmentSeparatorKey";
            /// <summary>Argument: the gamepad button label. Also written to the log as is.</summary>
            public const string XboxAdvanceUnavailablePattern = "XboxAdvanceUnavailablePattern";

            // -- Game names -------------------------------------------------------------
            public const string EntourageButtonFieldName = "m_ActiveEntourageButton";
            /// <summary>
            /// These are field names of the game's embark screen, matched only as strings.
            /// </summary>
            public const string RelationshipTestButtonFieldName = "m_RelationshipTestSkillButton";
            /// <summary>
            /// These are the game's own localization and data-context ids, in lower snake case, so
            /// they resolve in the game's tables, not the add-on's.
            /// </summary>
            public const string LeadRequirementFailedDataKey = "lead_requirement_failed";
            public const string HiddenRelationshipOutcomeKey = "relationship_outcome_hidden";
            /// <summary>Arguments of the game text: first actor, second actor, relationship name.</summary>
            public const string RelationshipTransitionKey = "relationship_transition";

            // -- Log ----------------------------------------------------------------------
            public const string ActivationAnnouncedStatePrefix = "Embark state announced: ";
            public const string ActivationHadNoSpokenState = "Embark screen had no state to speak.";
            public const string ActivationReachedNullUiBehavior = "Embark activation without an embark screen.";
            /// <summary>Argument: actor guid.</summary>
            public const string ActorLibraryLookupFailedPattern = "Actor {0} is not in the actor library.";
            /// <summary>Argument: actor guid.</summary>
            public const string ActorMissingDisplayNamePattern = "Actor {0} has no display name.";
            public const string AdvanceRequested = "Embark advance requested.";
            public const string AdvanceRequestedWithoutActiveUi = "Embark advance requested with no embark screen.";
            /// <summary>
            /// This prefix ends in ": " and DiagnosticSuffix starts with a space, so a message can
            /// go after the one or before the other without added spacing.
            /// </summary>
            public const string ControllerDiagnosticPrefix = "Embark guidance: ";
            /// <summary>Argument: exception.</summary>
            public const string ControllerInputInvocationFailedPattern = "Embark controller input failed: {0}";
            public const string ControllerInputMethodUnavailable = "Embark controller input method not found.";
            public const string DiagnosticSuffix = " (embark guidance)";
            /// <summary>
            /// It is bracketed like the "&lt;empty&gt;" and "&lt;null&gt;" markers elsewhere in the
            /// log, so it stands apart from a real id.
            /// </summary>
            public const string EmptyLocalizationIdText = "<empty id>";
            public const string MissingFieldPrefix = "Embark field not found: ";
            /// <summary>
            /// This prefix and the others in this group end in a space, so the id or name is
            /// appended directly.
            /// </summary>
            public const string MissingLocalizationPrefix = "No game localization for ";
            public const string ProceedButtonUnavailable = "Proceed button unavailable.";
            /// <summary>Arguments: field name, exception.</summary>
            public const string ReadFieldFailedPattern = "Reading embark field {0} failed: {1}";
            public const string RelationshipNameUnavailablePrefix = "No game text for ";
            public const string ReplacementFocusUnavailable = "Replacement focus unavailable.";
            public const string TransitionFocusUnavailable = "Transition focus unavailable.";
            public const string TransitionObservedPrefix = "Relationship transition observed: ";
            public const string XboxAdvanceUnavailable = "Embark advance";
            /// <summary>
            /// These label a focus snapshot in the log, one when the screen opens and one after a
            /// relationship is applied.
            /// </summary>
            public const string InitialFocusSnapshotLabel = "Embark screen opened";
            public const string RelationshipAppliedSnapshotLabel = "Relationship applied";

            // -- Focus sources (log) ------------------------------------------------------
            public const string InitialFocusCollectionSource = "initial focus";
            /// <summary>
            /// Each focus source names, in the log, the step that collected or moved focus; these
            /// texts are written, not spoken.
            /// </summary>
            public const string InitialPreferredFocusSource = "initial preferred focus";
            public const string InitialProceedFocusSource = "initial proceed focus";
            public const string InputDeviceCollectionSource = "input device change";
            public const string InputRecoveryFocusSource = "input recovery focus";
            public const string RelationshipAppliedCollectionSource = "relationship applied";
            public const string RelationshipsCompleteFocusSource = "relationships complete";
            public const string RelationshipsPendingFocusSource = "relationships pending";
            public const string TransitionCollectionSource = "relationship transition";
            public const string TransitionCompletedFocusSource = "transition completed";
            public const string TransitionFallbackFocusSource = "transition fallback";
        }
    }
}
