// Stand-in for the game's per-actor instance containers, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Quirk;
using Assets.Code.UI;

namespace Assets.Code.Actor.ActorContainer
{
    /// <summary>
    /// The instances (buffs, damage over time, tokens, quirks) an actor carries.
    /// </summary>
    public class InstanceContainer<T>
    {
        public readonly List<T> m_instances = new List<T>();

        public IReadOnlyList<T> GetInstances()
        {
            return m_instances;
        }

        public IReadOnlyList<T> GetVisibleInstances()
        {
            return m_instances;
        }
    }

    /// <summary>
    /// Stand-in for the game's quirk container.
    /// </summary>
    public class QuirkContainer : InstanceContainer<QuirkInstance>
    {
        public Randomizer.Bag<QuirkDefinition> m_quirksBag = new Randomizer.Bag<QuirkDefinition>();

        public Randomizer.Bag<QuirkDefinition> GetQuirksBag(object random, string tag)
        {
            return m_quirksBag;
        }

        public bool GetHasInstanceWithId(string quirkId, bool includePending, uint sourceGuid)
        {
            return m_instances.Exists(instance => instance.Definition != null && instance.Definition.Id == quirkId);
        }

        public int GetNumberOfInstancesWithTag(string tag)
        {
            return m_instances.FindAll(instance => instance.Definition != null && instance.Definition.Tags.Contains(tag)).Count;
        }
    }

    /// <summary>
    /// Stand-in for the game's unlock container: the ids an actor has unlocked.
    /// </summary>
    public class UnlockContainer
    {
        public readonly HashSet<string> m_unlockedIds = new HashSet<string>();

        public bool GetIsUnlocked(string unlockId)
        {
            return unlockId != null && m_unlockedIds.Contains(unlockId);
        }
    }
}
