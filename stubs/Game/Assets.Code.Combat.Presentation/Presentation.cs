// Stand-in for the game's Assets.Code.Combat.Presentation types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Actor.Actor;

namespace Assets.Code.Combat.Presentation
{
    /// <summary>
    /// Stand-in for the game's CombatPresentationState.
    /// </summary>
    public enum CombatPresentationState
    {
        WaitingForPlayerInput
    }

    /// <summary>
    /// Stand-in for the game's SkillPresentationData.
    /// </summary>
    public class SkillPresentationData
    {
        public uint PerformerGuid { get; set; }
        public string SkillId { get; set; }
        public IReadOnlyList<ActorResult> SkillResults { get; set; } = new List<ActorResult>();
    }
}
