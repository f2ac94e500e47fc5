// Stand-in for the game's Assets.Code.Campaign types, written from the add-on's callers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI.HeroSelect;
using Assets.Code.Utils;

namespace Assets.Code.Campaign
{
    /// <summary>
    /// Stand-in for the game's CampaignBhv.
    /// </summary>
    public class CampaignBhv : SingletonMonoBehaviour<CampaignBhv>
    {
    }

    /// <summary>
    /// Stand-in for the game's HeroSelectBhv.
    /// </summary>
    public class HeroSelectBhv : MonoBehaviour
    {
        private bool m_pathPanelOpen;
        private Button m_AddLoadoutButton;
        private Button m_SwapSlotsButton;
        private Button m_BackButton;
        private Button m_StartButton;
        private Button m_MatchReadyButton;
        public uint m_spawnedActorGuid;

        public bool SelectingRosterSlot { get; set; }

        public readonly HashSet<uint> m_selectedActorGuids = new HashSet<uint>();
        public readonly HashSet<uint> m_kingdomRosterPreferredActorGuids = new HashSet<uint>();

        public HeroSelectActorUIBhv GetHeroSelectObject(uint actorGuid)
        {
            foreach (HeroSelectActorUIBhv heroUi in GetComponentsInChildren<HeroSelectActorUIBhv>(true))
            {
                if (heroUi.ActorGuid == actorGuid)
                {
                    return heroUi;
                }
            }

            return null;
        }

        public uint GetSpawnedActorGuid()
        {
            return m_spawnedActorGuid;
        }

        public bool IsKingdomRosterPreferred(uint actorGuid)
        {
            return m_kingdomRosterPreferredActorGuids.Contains(actorGuid);
        }

        public bool IsSelected(uint actorGuid)
        {
            return m_selectedActorGuids.Contains(actorGuid);
        }

        private void AttemptToCycleCharacterAssignment(string actionName, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInputCharacterSheetUi(InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGameModeEnterStart(GameModeType enteringGameMode)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelectPath()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSelectedActorPath()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TogglePathSelectionPanel()
        {
            m_pathPanelOpen = !m_pathPanelOpen;
        }
    }
}
