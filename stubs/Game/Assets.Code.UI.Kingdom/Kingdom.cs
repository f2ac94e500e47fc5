// Stand-in for the game's Assets.Code.UI.Kingdom types, written from the add-on's callers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using Assets.Code.Inputs;
using Assets.Code.Kingdom;
using Assets.Code.UI.Tooltips;

namespace Assets.Code.UI.Kingdom
{
    /// <summary>
    /// Stand-in for the game's KingdomMapActorHeaderBhv.
    /// </summary>
    public class KingdomMapActorHeaderBhv : MonoBehaviour
    {
        private void OnHover(string actionName, InputActionDelegateValues values)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapActorHeaderButtonBhv.
    /// </summary>
    public class KingdomMapActorHeaderButtonBhv : MonoBehaviour
    {
        public uint ActorGuid { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapCameraBhv.
    /// </summary>
    public class KingdomMapCameraBhv : MonoBehaviour
    {
        public bool AllowUserControl { get; set; }
        public KingdomMapRootBhv MapRoot { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapEventsSidebarBhv.
    /// </summary>
    public class KingdomMapEventsSidebarBhv : MonoBehaviour
    {
        private List<GameObject> m_SidebarEventGameObjects = new List<GameObject>();
        private int m_CurrentlySelectedEventObjIndex;
        private TextTooltipBhv m_SiegeEventTextTooltip;

        public void ToggleCursedCounterTooltip(bool visible)
        {
        }

        public void ToggleSiegeTooltipVisibility(bool visible)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowActiveSiegeTooltip()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowNextSiegeTooltip()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapGangEscalationBhv.
    /// </summary>
    public class KingdomMapGangEscalationBhv : MonoBehaviour
    {
        private TMP_Text m_GangEscalationTitleText;
        private TMP_Text m_GangEscalationDescriptionText;
        private bool m_isTooltipShown;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ToggleTooltip()
        {
            m_isTooltipShown = !m_isTooltipShown;
            return m_isTooltipShown;
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapRootBhv.
    /// </summary>
    public class KingdomMapRootBhv : MonoBehaviour
    {
        public readonly Dictionary<Vector2Int, IKingdomGridCell> m_cells = new Dictionary<Vector2Int, IKingdomGridCell>();

        public string KingdomID { get; set; }

        public IKingdomGridCell this[Vector2Int coordinates]
        {
            get { return m_cells.TryGetValue(coordinates, out IKingdomGridCell cell) ? cell : null; }
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapTimelineBhv.
    /// </summary>
    public class KingdomMapTimelineBhv : MonoBehaviour
    {
        private List<GameObject> m_DayMarkerGameObjects = new List<GameObject>();
        private int m_CurrentlySelectedTimelineObjIndex;

        public bool IsTooltipVisible { get; private set; }

        public void ToggleTooltipVisibility(bool visible)
        {
            IsTooltipVisible = visible;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowActiveDayTooltip()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowNextDayTooltip()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomSiegeEventObjectBhv.
    /// </summary>
    public class KingdomSiegeEventObjectBhv : MonoBehaviour
    {
        public KingdomSiegeInstance KingdomSiegeInstance { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's KingdomUiBhv.
    /// </summary>
    public class KingdomUiBhv : MonoBehaviour
    {
        private bool m_IsGangEscalationSelected;
        private KingdomMapActorHeaderBhv m_CurrentActorHeader;
        private KingdomMapTimelineBhv m_KingdomMapTimeline;
        private KingdomMapEventsSidebarBhv m_KingdomMapEventsSidebar;
        private GameObject m_MapLandGangEscalationGroupObj;
        private GameObject m_MapWaterGangEscalationGroupObj;

        public bool InAltView;
        public bool m_canIncreaseTopMove;
        public bool m_isRespiteActive;
        public bool IsBiomePanelActive { get; set; }
        public bool IsInnPanelActive { get; set; }

        public void HideAltView(string actionName = null, InputActionDelegateValues values = default)
        {
            InAltView = false;
        }

        private void ShowAltView()
        {
            InAltView = true;
        }

        private void UpdateTexts(string actionName, InputActionDelegateValues values)
        {
        }

        private void OnSelectCell(string actionName, InputActionDelegateValues values)
        {
        }

        private void OnSelectAdjacentCell(string actionName, InputActionDelegateValues values)
        {
        }

        private void OnCurrentTopMove(string actionName, InputActionDelegateValues values)
        {
        }

        private void OnCurrentTopMoveDecrease(string actionName, InputActionDelegateValues values)
        {
        }

        private bool OnCurrentTopMoveIncrease()
        {
            return m_canIncreaseTopMove;
        }

        private bool OnCurrentTopMoveRespite()
        {
            return m_isRespiteActive;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEventKingdomActivateMapCell()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleOnScreenClosed()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInputMoreInfo(InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetAltViewUI()
        {
        }
    }
}
