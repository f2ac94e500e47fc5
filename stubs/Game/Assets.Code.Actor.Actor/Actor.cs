// Stand-in for the game's Assets.Code.Actor.Actor types, written from the add-on's callers.
using Assets.Code.Dot;

namespace Assets.Code.Actor.Actor
{
    /// <summary>
    /// Stand-in for the game's ActorResult.
    /// </summary>
    public class ActorResult
    {
        public uint m_TargetActorGuid;
        public ResultType m_Type;

        public float HealthDamage { get; set; }
        public float HealthHeal { get; set; }
        public bool IsBlocked { get; set; }
        public bool IsCombo { get; set; }
        public bool IsCrit { get; set; }
        public bool IsDamaging { get; set; }
        public bool IsDodge { get; set; }
        public bool IsEnteringDeathsDoor { get; set; }
        public bool IsHealthHeal { get; set; }
        public bool IsHealthHealCrit { get; set; }
        public bool IsKill { get; set; }
        public bool IsMiss { get; set; }
        public float PopTextBaseHealthDamage { get; set; }
    }
}
