// Stand-in for the game's Assets.Code.Skill.Events types, written from the add-on's callers.
using Assets.Code.Events;

namespace Assets.Code.Skill.Events
{
    /// <summary>
    /// Stand-in for the game's EventSkillUpgradeExecuted.
    /// </summary>
    public class EventSkillUpgradeExecuted
    {
        public uint m_actorGuid;
        public string m_skillId;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, string skillId)
        {
            EventSkillUpgradeExecuted evt = new EventSkillUpgradeExecuted();
            evt.m_actorGuid = actorGuid;
            evt.m_skillId = skillId;
            EventManager.Trigger(evt);
        }
    }
}
