// Stand-in for the game's Assets.Code.Buff types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Duration;

namespace Assets.Code.Buff
{
    /// <summary>
    /// Stand-in for the game's BuffDefinition.
    /// </summary>
    public class BuffDefinition
    {
        public string m_Id;
        public bool m_IsVisible;
        public bool m_showPopText;

        public DurationType DurationType { get; set; }
        public bool IsEligibleToShowAsCombatUi { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
    }

    /// <summary>
    /// Stand-in for the game's BuffDescription.
    /// </summary>
    public class BuffDescription
    {
        public static string GetDescription(BuffDefinition buffDefinition, bool nameOnly)
        {
            return buffDefinition?.m_Id;
        }
    }

    /// <summary>
    /// Stand-in for the game's buff instance on an actor.
    /// </summary>
    public class BuffInstance
    {
        public BuffDefinition Definition { get; set; }
    }
}
