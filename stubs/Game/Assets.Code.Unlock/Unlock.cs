// Stand-in for the game's Assets.Code.Unlock types, written from the add-on's callers.
using System.Collections.Generic;

namespace Assets.Code.Unlock
{
    /// <summary>
    /// Stand-in for the game's UnlockDefinition.
    /// </summary>
    public class UnlockDefinition
    {
        public string m_Id;

        public IReadOnlyList<string> RequirementIds { get; set; } = new List<string>();
    }

    /// <summary>
    /// Stand-in for the game's UnlockDescription.
    /// </summary>
    public class UnlockDescription
    {
        public static string GetDescriptionString(UnlockDefinition unlockDefinition)
        {
            return unlockDefinition?.m_Id;
        }
    }

    /// <summary>
    /// Stand-in for the game's UnlockTrackDefinition.
    /// </summary>
    public class UnlockTrackDefinition
    {
        public List<UnlockDefinition> Unlocks { get; set; } = new List<UnlockDefinition>();
    }
}
