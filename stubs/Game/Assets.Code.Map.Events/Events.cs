// Stand-in for the game's Assets.Code.Map.Events types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using Assets.Code.Events;
using Assets.Code.Map.Generation;

namespace Assets.Code.Map.Events
{
    /// <summary>
    /// Stand-in for the game's EventRoadIntersectionOptionSelected.
    /// </summary>
    public class EventRoadIntersectionOptionSelected
    {
        public int m_IntersectionOptionIndex;
        public MapObjectNode m_Destination;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Trigger(int intersectionOptionIndex, MapObjectNode destination)
        {
            EventRoadIntersectionOptionSelected evt = new EventRoadIntersectionOptionSelected();
            evt.m_IntersectionOptionIndex = intersectionOptionIndex;
            evt.m_Destination = destination;
            EventManager.Trigger(evt);
        }
    }
}
