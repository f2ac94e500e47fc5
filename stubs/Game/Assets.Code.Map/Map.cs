// Stand-in for the game's Assets.Code.Map types, written from the add-on's callers.
using Assets.Code.Game;
using Assets.Code.Map.Minimap;
using Assets.Code.Utils;

namespace Assets.Code.Map
{
    /// <summary>
    /// Stand-in for the game's MapMgrBhv.
    /// </summary>
    public class MapMgrBhv : SingletonMonoBehaviour<MapMgrBhv>
    {
        public MinimapMgrBhv m_minimapMgr;
        public AVehicleControl m_vehicleControl;
        public bool m_isPlayable;

        public MinimapMgrBhv GetMinimapMgr()
        {
            return m_minimapMgr;
        }

        public AVehicleControl GetVehicleControl()
        {
            return m_vehicleControl;
        }

        public bool IsPlayable()
        {
            return m_isPlayable;
        }
    }
}
