// Stand-in for the game's Assets.Code.Condition types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using Assets.Code.Actor;
using Assets.Code.Locale;
using Assets.Code.Utils;

namespace Assets.Code.Condition
{
    /// <summary>
    /// Stand-in for the game's ConditionNumberType.
    /// </summary>
    public enum ConditionNumberType
    {
        STATIC
    }

    /// <summary>
    /// Stand-in for the game's ConditionType.
    /// </summary>
    public enum ConditionType
    {
        BUFF_TAG_AMOUNT,
        TAG
    }

    /// <summary>
    /// Stand-in for the game's ConditionDefinition.
    /// </summary>
    public class ConditionDefinition : IConditionDefinition
    {
        public ConditionActorType ConditionActorType { get; set; }
        public float ConditionNumber { get; set; }
        public ConditionNumberType ConditionNumberType { get; set; }
        public string ConditionString { get; set; }
        public ConditionType ConditionType { get; set; }
        public bool IsVisible { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's ConditionDescription.
    /// </summary>
    public class ConditionDescription
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetConditionString(bool isTooltip, IConditionDefinition condition, string subject)
        {
            // A tag condition names its tag through the localization key "tag_<tag>".
            string key = condition.ConditionType == ConditionType.TAG ? "tag_" + condition.ConditionString : condition.ConditionString;
            return Singleton<Localization>.HasInstance() ? Singleton<Localization>.Instance.GetString(key) : key;
        }
    }

    /// <summary>
    /// Stand-in for the game's IConditionDefinition.
    /// </summary>
    public interface IConditionDefinition
    {
        string ConditionString { get; }
        ConditionType ConditionType { get; }
    }
}
