// Stand-in for the game's Assets.Code.Story types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Assets.Code.Story
{
    /// <summary>
    /// Stand-in for the game's StoryState.
    /// </summary>
    public enum StoryState
    {
        kChoices
    }

    /// <summary>
    /// Stand-in for the game's HeroStoryIntroPresentationBhv.
    /// </summary>
    public class HeroStoryIntroPresentationBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnTimelineComplete()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's StoryAlignmentType.
    /// </summary>
    public class StoryAlignmentType
    {
        public static readonly StoryAlignmentType Negative = new StoryAlignmentType("Negative");
        public static readonly StoryAlignmentType Positive = new StoryAlignmentType("Positive");

        private readonly string m_name;

        private StoryAlignmentType(string name)
        {
            m_name = name;
        }
    }

    /// <summary>
    /// Stand-in for the game's StoryCalculation.
    /// </summary>
    public class StoryCalculation
    {
        /// <summary>
        /// Choices that share an alignment approve of each other.
        /// </summary>
        public static StoryAlignmentType GetAlignmentType(StoryChoiceDefinition source, StoryChoiceDefinition target)
        {
            return source.m_Alignment == target.m_Alignment ? StoryAlignmentType.Positive : StoryAlignmentType.Negative;
        }
    }

    /// <summary>
    /// Stand-in for the game's StoryChoiceDefinition.
    /// </summary>
    public class StoryChoiceDefinition
    {
        public string m_Alignment;
    }

    /// <summary>
    /// Stand-in for the game's StoryType.
    /// </summary>
    public class StoryType
    {
        public static readonly StoryType ASSISTANCE = new StoryType("ASSISTANCE");

        private readonly string m_name;

        private StoryType(string name)
        {
            m_name = name;
        }

        public string GetName()
        {
            return m_name;
        }
    }

    /// <summary>
    /// Stand-in for the game's TriggerStoryBhv.
    /// </summary>
    public class TriggerStoryBhv : MonoBehaviour
    {
        public string BattleConfigurationTableId { get; set; }
        public string CombatArenaBgOverride { get; set; }
        public StoryType StoryType { get; set; }
    }
}
