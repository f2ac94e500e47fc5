// Stand-in for the game's Assets.Code.Resource types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Kingdom;
using Assets.Code.Utils;

namespace Assets.Code.Resource
{
    /// <summary>
    /// Stand-in for the game's ResourceDatabaseKingdomMap.
    /// </summary>
    public class ResourceDatabaseKingdomMap : Singleton<ResourceDatabaseKingdomMap>
    {
        public readonly Dictionary<string, ResourceKingdomMap> m_resources = new Dictionary<string, ResourceKingdomMap>();

        public ResourceKingdomMap GetResource(string kingdomId)
        {
            return kingdomId != null && m_resources.TryGetValue(kingdomId, out ResourceKingdomMap resource) ? resource : null;
        }
    }
}
