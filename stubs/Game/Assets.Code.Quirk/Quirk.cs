// Stand-in for the game's Assets.Code.Quirk types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Actor;

namespace Assets.Code.Quirk
{
    /// <summary>
    /// Stand-in for the game's QuirkDefinition.
    /// </summary>
    public class QuirkDefinition
    {
        public string Id { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
    }

    /// <summary>
    /// Stand-in for the game's QuirkDescription.
    /// </summary>
    public class QuirkDescription
    {
        public static string GetDescriptionString(QuirkDefinition quirkDefinition, ActorInstance actorInstance)
        {
            return quirkDefinition?.Id;
        }

        public static string GetNameString(QuirkDefinition quirkDefinition, ActorInstance actorInstance, bool capitalize)
        {
            return quirkDefinition?.Id;
        }
    }

    /// <summary>
    /// Stand-in for the game's QuirkInstance.
    /// </summary>
    public class QuirkInstance
    {
        public QuirkDefinition Definition { get; set; }
    }
}
