// Stand-in for the game's Assets.Code.Dot types, written from the add-on's callers.

namespace Assets.Code.Dot
{
    /// <summary>
    /// Stand-in for the game's ResultType.
    /// </summary>
    public enum ResultType
    {
        /// <summary>A result of any kind but a spawn (the add-on tells only spawns apart).</summary>
        Other,
        SpawnActorResult
    }

    /// <summary>
    /// Stand-in for the game's DotDescription.
    /// </summary>
    public class DotDescription
    {
        public static string GetUnglyphedName(string dotType)
        {
            return dotType;
        }
    }

    /// <summary>
    /// Stand-in for the game's damage-over-time definition.
    /// </summary>
    public class DotDefinition
    {
        public string m_Type;
    }

    /// <summary>
    /// Stand-in for the game's damage-over-time instance on an actor.
    /// </summary>
    public class DotInstance
    {
        public DotDefinition Definition { get; set; }
    }
}
