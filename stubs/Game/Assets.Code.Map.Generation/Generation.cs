// Stand-in for the game's Assets.Code.Map.Generation types, written from the add-on's callers.
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    /// <summary>
    /// Stand-in for the game's MapObjectNode.
    /// </summary>
    public class MapObjectNode
    {
    }

    /// <summary>
    /// Stand-in for the game's NodeType.
    /// </summary>
    public class NodeType
    {
        public static readonly NodeType CATHEDRAL = new NodeType("CATHEDRAL");
        public static readonly NodeType DUNGEON = new NodeType("DUNGEON");
        public static readonly NodeType STORE = new NodeType("STORE");
        public static readonly NodeType STORY_ASSIST = new NodeType("STORY_ASSIST");

        private readonly string m_name;

        private NodeType(string name)
        {
            m_name = name;
        }

        public string m_minimapIconTooltipLocKey;
        public string m_roadIndicatorDescKey;
        public string m_roadIndicatorNameKey;
    }

    /// <summary>
    /// Stand-in for the game's TileNodeBhv.
    /// </summary>
    public class TileNodeBhv : MonoBehaviour
    {
        public string m_nodeSubType;

        public string GetNodeSubType()
        {
            return m_nodeSubType;
        }
    }
}
