// Stand-in for the game's Assets.Code.UI.Story types, written from the add-on's callers.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Affinity.Events;
using Assets.Code.Data;
using Assets.Code.Story.Events;

namespace Assets.Code.UI.Story
{
    /// <summary>
    /// Stand-in for the game's StoryChoiceButtonBhv.
    /// </summary>
    public class StoryChoiceButtonBhv : MonoBehaviour
    {
        private DataContextBhv m_DataContextBhv;

        public uint ActorGuid { get; set; }
        public bool Hoverable { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEventStoryStateChanged(EventStoryStateChanged storyStateChangedEvent)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnter()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelect()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEventAffinityConnectionLeaningChange(EventAffinityConnectionLeaningChange obj)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's StoryChoicePreviewBarBhv.
    /// </summary>
    public class StoryChoicePreviewBarBhv : MonoBehaviour
    {
        private IEnumerable m_DataContextbhv;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEventShowStoryChoicePreviewBar(EventShowStoryChoicePreviewBar obj)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's StoryScreenBhv.
    /// </summary>
    public class StoryScreenBhv : MonoBehaviour
    {
        private List<StoryChoiceButtonBhv> m_StoryChoiceButtons = new List<StoryChoiceButtonBhv>();

        public int SelectableStoryButtonsCount { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenStart()
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseStart()
        {
            gameObject.SetActive(false);
        }
    }
}
