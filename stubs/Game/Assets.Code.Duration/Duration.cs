// Stand-in for the game's Assets.Code.Duration types, written from the add-on's callers.

namespace Assets.Code.Duration
{
    /// <summary>
    /// Stand-in for the game's DurationType.
    /// </summary>
    public enum DurationType
    {
        SKILL_CALCULATE,
        TOKEN_CALCULATE_DAMAGE
    }
}
