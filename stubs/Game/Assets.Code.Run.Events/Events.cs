// Stand-in for the game's Assets.Code.Run.Events types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using Assets.Code.Events;
using Assets.Code.Run;

namespace Assets.Code.Run.Events
{
    /// <summary>
    /// Stand-in for the game's EventRunValueChanged.
    /// </summary>
    public class EventRunValueChanged
    {
        public RunValueType m_CampaignValueType;
        public float m_PreviousValue;
        public float m_CurrentValue;
        public bool m_IsReset;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Trigger(RunValueType campaignValueType, float previousValue, float currentValue, bool isReset)
        {
            EventRunValueChanged evt = new EventRunValueChanged();
            evt.m_CampaignValueType = campaignValueType;
            evt.m_PreviousValue = previousValue;
            evt.m_CurrentValue = currentValue;
            evt.m_IsReset = isReset;
            EventManager.Trigger(evt);
        }
    }
}
