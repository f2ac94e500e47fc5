// Stand-in for the game's Assets.Code.Map.Minimap types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Data;
using Assets.Code.Map.Generation;
using Assets.Code.UI.Tooltips;

namespace Assets.Code.Map.Minimap
{
    /// <summary>
    /// Stand-in for the game's MinimapIcon.
    /// </summary>
    public class MinimapIcon
    {
        public string m_nodeSubType;
        public NodeType m_nodeType;
        public LocalizedTextTooltipBhv m_tooltip;

        public string GetNodeSubType()
        {
            return m_nodeSubType;
        }

        public NodeType GetNodeType()
        {
            return m_nodeType;
        }

        public LocalizedTextTooltipBhv GetTooltip()
        {
            return m_tooltip;
        }
    }

    /// <summary>
    /// Stand-in for the game's MinimapMgrBhv.
    /// </summary>
    public class MinimapMgrBhv : MonoBehaviour
    {
        private DataContextBhv m_biomeLabel;
        private MinimapIcon m_currentTooltip;

        public bool IsShowing { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowMinimap()
        {
            gameObject.SetActive(true);
            IsShowing = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HideMinimap()
        {
            gameObject.SetActive(false);
            IsShowing = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveToDirection()
        {
        }
    }
}
