// Stand-in for the game's Assets.Code.Affinity types, written from the add-on's callers.
using System.Collections.Generic;
using System.Linq;

namespace Assets.Code.Affinity
{
    /// <summary>
    /// Stand-in for the game's AffinityConnection.
    /// </summary>
    public class AffinityConnection
    {
        public AffinityRelationshipDefinition m_currentRelationship;
        public bool m_hasRelationship;
        public AffinityRelationshipDefinition m_pendingOrCurrentRelationship;

        public IReadOnlyList<uint> ActorGuids { get; set; } = new List<uint>();
        public bool IsActive { get; set; }
        public int Leaning { get; set; }
        public int LeaningMax { get; set; }

        public int GetLeaning()
        {
            return Leaning;
        }

        public int GetLeaningMax()
        {
            return LeaningMax;
        }

        public AffinityRelationshipDefinition GetCurrentRelationship()
        {
            return m_currentRelationship;
        }

        public bool GetHasRelationship()
        {
            return m_hasRelationship;
        }

        public AffinityRelationshipDefinition GetPendingOrCurrentRelationship()
        {
            return m_pendingOrCurrentRelationship;
        }
    }

    /// <summary>
    /// Stand-in for the game's AffinityManager.
    /// </summary>
    public class AffinityManager
    {
        public readonly List<AffinityConnection> m_connections = new List<AffinityConnection>();

        public AffinityConnection GetConnection(uint firstActorGuid, uint secondActorGuid)
        {
            return m_connections.Find(connection => connection.ActorGuids.Contains(firstActorGuid) && connection.ActorGuids.Contains(secondActorGuid));
        }

        public AffinityConnection GetConnectionAtIndex(int index)
        {
            return m_connections[index];
        }

        public int GetNumberOfConnections()
        {
            return m_connections.Count;
        }
    }

    /// <summary>
    /// Stand-in for the game's AffinityRelationshipDefinition.
    /// </summary>
    public class AffinityRelationshipDefinition
    {
        public string m_Id;
    }
}
