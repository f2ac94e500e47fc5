// Stand-in for the game's Assets.Code.Story.Events types, written from the add-on's callers.
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Events;
using Assets.Code.Story;

namespace Assets.Code.Story.Events
{
    /// <summary>
    /// Stand-in for the game's EventShowStoryChoicePreviewBar.
    /// </summary>
    public class EventShowStoryChoicePreviewBar
    {
        public uint m_actorGuid;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid)
        {
            EventShowStoryChoicePreviewBar evt = new EventShowStoryChoicePreviewBar();
            evt.m_actorGuid = actorGuid;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventStoryStateChanged.
    /// </summary>
    public class EventStoryStateChanged
    {
        public StoryState m_ToStoryState;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(StoryState toStoryState)
        {
            EventStoryStateChanged evt = new EventStoryStateChanged();
            evt.m_ToStoryState = toStoryState;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventStoryTriggered.
    /// </summary>
    public class EventStoryTriggered
    {
        public StoryType m_StoryType;
        public IReadOnlyList<string> m_DrawableTags;
        public List<string> m_AnyTags;
        public string m_BackgroundScene;
        public string m_BattleConfigurationTableId;
        public int m_StoryIndex;
        public string m_NodeSubType;
        public object m_Source;
        public string m_TitleLocKey;
        public object m_Context;
        public Color m_TintColour;

        public static void Trigger(StoryType storyType, IReadOnlyList<string> drawableTags, List<string> anyTags, string backgroundScene, string battleConfigurationTableId, int storyIndex, string nodeSubType, object source, string titleLocKey, object context, Color tintColour)
        {
            EventStoryTriggered evt = new EventStoryTriggered();
            evt.m_StoryType = storyType;
            evt.m_DrawableTags = drawableTags;
            evt.m_AnyTags = anyTags;
            evt.m_BackgroundScene = backgroundScene;
            evt.m_BattleConfigurationTableId = battleConfigurationTableId;
            evt.m_StoryIndex = storyIndex;
            evt.m_NodeSubType = nodeSubType;
            evt.m_Source = source;
            evt.m_TitleLocKey = titleLocKey;
            evt.m_Context = context;
            evt.m_TintColour = tintColour;
            EventManager.Trigger(evt);
        }
    }
}
