// Stand-in for the game's timeline storage, which the add-on reaches only by name through reflection.
using System.Collections.Generic;
using Assets.Code.Story;

namespace Assets.Code.Timeline
{
    /// <summary>
    /// The story choice definitions of the current timeline, by the actor who makes the choice.
    /// </summary>
    public class TimelineStorage
    {
        public static TimelineStorage FIELDS;

        public readonly Dictionary<uint, StoryChoiceDefinition> m_storyChoiceDefinitions = new Dictionary<uint, StoryChoiceDefinition>();

        public static TimelineStorage Instance
        {
            get { return FIELDS; }
        }

        public StoryChoiceDefinition GetStoryChoiceDefinition(uint actorGuid)
        {
            return m_storyChoiceDefinitions.TryGetValue(actorGuid, out StoryChoiceDefinition definition) ? definition : null;
        }
    }
}
