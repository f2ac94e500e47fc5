// Stand-in for the game's Assets.Code.Kingdom types, written from the add-on's callers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Game;
using Assets.Code.Gang;
using Assets.Code.Inn;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.UI.Kingdom;
using Assets.Code.Utils;

namespace Assets.Code.Kingdom
{
    /// <summary>
    /// Stand-in for the game's KingdomDayState.
    /// </summary>
    public enum KingdomDayState
    {
        WAIT_ON_PLAYER
    }

    /// <summary>
    /// Stand-in for the game's IKingdomGridCell.
    /// </summary>
    public interface IKingdomGridCell
    {
        T GetComponent<T>();
    }

    /// <summary>
    /// Stand-in for the game's KingdomBhv.
    /// </summary>
    public class KingdomBhv : SingletonMonoBehaviour<KingdomBhv>
    {
        public static bool m_isMapOpen;

        public bool IsKingdomStarted { get; set; }
        public KingdomDaySystem KingdomDaySystem { get; set; } = new KingdomDaySystem();
        public KingdomManager KingdomManager { get; set; } = new KingdomManager();
        public KingdomMapManager KingdomMapManager { get; set; } = new KingdomMapManager();
        public KingdomSiegeManager KingdomSiegeManager { get; set; } = new KingdomSiegeManager();

        public static bool IsMapOpen()
        {
            return m_isMapOpen;
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomDifficultyDefinition.
    /// </summary>
    public class KingdomDifficultyDefinition : SerializedLibraryElement<KingdomDifficultyDefinition>
    {
    }

    /// <summary>
    /// Stand-in for the game's kingdom day system.
    /// </summary>
    public class KingdomDaySystem
    {
        public KingdomDayState m_dayState;

        public KingdomDayState GetDayState()
        {
            return m_dayState;
        }
    }

    /// <summary>
    /// Stand-in for the game's kingdom map: cells by coordinates.
    /// </summary>
    public class KingdomMap
    {
        public readonly Dictionary<Vector2Int, KingdomMapCellBase> m_cells = new Dictionary<Vector2Int, KingdomMapCellBase>();

        public KingdomMapCellBase TryGetCell(Vector2Int coordinates)
        {
            return m_cells.TryGetValue(coordinates, out KingdomMapCellBase cell) ? cell : null;
        }
    }

    /// <summary>
    /// Stand-in for the game's kingdom siege manager.
    /// </summary>
    public class KingdomSiegeManager
    {
        public readonly List<KingdomSiegeInstance> m_sieges = new List<KingdomSiegeInstance>();

        public IReadOnlyList<KingdomSiegeInstance> KingdomSiegeInstances
        {
            get { return m_sieges; }
        }

        public KingdomSiegeInstance TryGetSiege(uint kingdomSiegeGuid)
        {
            return m_sieges.Find(siege => siege.m_KingdomSiegeGuid == kingdomSiegeGuid);
        }

        public KingdomSiegeInstance TryGetSiege(Vector2Int coordinates)
        {
            return m_sieges.Find(siege => siege.m_Coordinates == coordinates);
        }
    }

    /// <summary>
    /// Stand-in for the game's treasure waiting on a kingdom map cell.
    /// </summary>
    public class KingdomTreasureInstance
    {
        public List<LootCollectResult> LootCollectResults { get; set; } = new List<LootCollectResult>();
        public int DurationRemaining { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's KingdomManager.
    /// </summary>
    public class KingdomManager
    {
        public bool m_isGameOver;

        public GameOverReason CurrentGameOverReason { get; set; }
        public int Day { get; set; }
        public ResourceGang Gang { get; set; }

        public bool IsGameOver()
        {
            return m_isGameOver;
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapCellBase.
    /// </summary>
    public class KingdomMapCellBase
    {
        public string CellType { get; set; }
        public Vector2Int Coordinates { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapCellBhv.
    /// </summary>
    public class KingdomMapCellBhv : MonoBehaviour, IKingdomGridCell
    {
        public Vector2Int Coordinates { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetInteraction()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEventActiveInputDeviceChanged()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapCellBoss.
    /// </summary>
    public class KingdomMapCellBoss : KingdomMapCellBase
    {
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapCellCamp.
    /// </summary>
    public class KingdomMapCellCamp : KingdomMapCellBase
    {
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapCellInnContainer.
    /// </summary>
    public class KingdomMapCellInnContainer : KingdomMapCellBase
    {
        public InnInstance InnInstance { get; set; }
        public KingdomTreasureInstance TreasureInstance { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapManager.
    /// </summary>
    public class KingdomMapManager
    {
        public KingdomMapCellInnContainer m_currentMapCell;
        public bool m_hasSelectedTransferActor;
        public uint m_selectedTransferActorGuid;
        public readonly HashSet<Vector2Int> m_stagecoachTravelCoordinates = new HashSet<Vector2Int>();
        public readonly HashSet<Vector2Int> m_stagecoachFastTravelCoordinates = new HashSet<Vector2Int>();
        public readonly Dictionary<uint, Vector2Int> m_transferCoordinates = new Dictionary<uint, Vector2Int>();
        public readonly Dictionary<uint, InnInstance> m_transferInns = new Dictionary<uint, InnInstance>();

        public Vector2Int CurrentStageCoachCoordinates { get; set; }
        public bool HasNextStageCoachCoordinates { get; set; }
        public KingdomMap KingdomMap { get; set; } = new KingdomMap();
        public KingdomMapRootBhv KingdomMapRoot { get; set; }
        public Vector2Int NextStageCoachCoordinates { get; set; }

        public bool AreCoordinatesValidForStagecoachFastTravel(Vector2Int coordinates)
        {
            return m_stagecoachFastTravelCoordinates.Contains(coordinates);
        }

        public bool AreCoordinatesValidForStagecoachTravel(Vector2Int coordinates, bool includeFastTravel)
        {
            return m_stagecoachTravelCoordinates.Contains(coordinates) || (includeFastTravel && AreCoordinatesValidForStagecoachFastTravel(coordinates));
        }

        public KingdomMapCellInnContainer GetCurrentMapCell()
        {
            return m_currentMapCell;
        }

        public bool GetHasSelectedTransferActor()
        {
            return m_hasSelectedTransferActor;
        }

        public uint GetSelectedTransferActorGuid()
        {
            return m_selectedTransferActorGuid;
        }

        public bool TryGetTransferCoordsForActor(uint actorGuid, ref Vector2Int coordinates)
        {
            if (!m_transferCoordinates.TryGetValue(actorGuid, out Vector2Int found))
            {
                return false;
            }

            coordinates = found;
            return true;
        }

        public bool TryGetTransferInnInstanceForActor(uint actorGuid, ref InnInstance innInstance)
        {
            if (!m_transferInns.TryGetValue(actorGuid, out InnInstance found))
            {
                return false;
            }

            innInstance = found;
            return true;
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomSaveStats.
    /// </summary>
    public class KingdomSaveStats
    {
        public string m_Gang;
    }

    /// <summary>
    /// Stand-in for the game's KingdomSiegeDefenseDefinition.
    /// </summary>
    public class KingdomSiegeDefenseDefinition
    {
        public List<string> ActorClassIds { get; set; } = new List<string>();
    }

    /// <summary>
    /// Stand-in for the game's KingdomSiegeInstance.
    /// </summary>
    public class KingdomSiegeInstance
    {
        public Vector2Int m_Coordinates;
        public uint m_KingdomSiegeGuid;

        public int Delay { get; set; }
        public bool IsKingdomMapCombat { get; set; }

        public void ChangeDelay(int delta)
        {
            Delay += delta;
        }
    }

    /// <summary>
    /// Stand-in for the game's ResourceKingdomMap.
    /// </summary>
    public class ResourceKingdomMap
    {
        public KingdomMapDefinition MapDefinition { get; set; }
        public string TitleLocId { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's kingdom map definition.
    /// </summary>
    public class KingdomMapDefinition
    {
        public string Id { get; set; }
    }
}
