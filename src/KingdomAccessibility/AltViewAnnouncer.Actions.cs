namespace KingdomAccessibility {
    internal static partial class AltViewAnnouncer {
        // Action names handed as the first argument to the game's map input handlers, as a key
        // press would; the log labels each invoked action with its name.
        private const string CursorResetAction = "CursorReset";
        private const string CursorCycleUpAction = "CursorCycleUp";
        private const string CursorCycleDownAction = "CursorCycleDown";
        private const string CursorActorListAction = "CursorActorList";
        private const string CursorActorFollowAction = "CursorActorFollow";
        private const string CursorUiPanelAction = "CursorUiPanel";
        private const string CursorTimeMoveAction = "CursorTimeMove";
    }
}
