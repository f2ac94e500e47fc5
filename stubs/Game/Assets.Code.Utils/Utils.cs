// Stand-in for the game's Assets.Code.Utils types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Item;
using Assets.Code.UI.Screens;

namespace Assets.Code.Utils
{
    /// <summary>
    /// Stand-in for the game's ItemUtils.
    /// </summary>
    public class ItemUtils
    {
        public static bool IsValid(IReadOnlyItemInstance item)
        {
            return item != null && item.GetItemDefinition() != null && item.GetQty() > 0;
        }
    }

    /// <summary>
    /// Stand-in for the game's ListUtils.
    /// </summary>
    public static class ListUtils
    {
        public static bool Contains<T>(IReadOnlyList<T> list, T value)
        {
            if (list == null)
            {
                return false;
            }

            for (int index = 0; index < list.Count; index++)
            {
                if (EqualityComparer<T>.Default.Equals(list[index], value))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Stand-in for the game's TextBasedEditorPrefsBaseType.
    /// </summary>
    public class TextBasedEditorPrefsBaseType
    {
        public static readonly TextBasedEditorPrefsBaseType AFFINITY_TEST_RELATIONSHIP_EMBARK_AMOUNT = new TextBasedEditorPrefsBaseType("AFFINITY_TEST_RELATIONSHIP_EMBARK_AMOUNT");
        public static readonly TextBasedEditorPrefsBaseType ALTAR_OF_HOPE_ALL_MEMORIES = new TextBasedEditorPrefsBaseType("ALTAR_OF_HOPE_ALL_MEMORIES");
        public static readonly TextBasedEditorPrefsBaseType INN_TEST_HIRE = new TextBasedEditorPrefsBaseType("INN_TEST_HIRE");
        public static readonly TextBasedEditorPrefsBaseType PROFILE_TEST_ALL_UNLOCKS = new TextBasedEditorPrefsBaseType("PROFILE_TEST_ALL_UNLOCKS");

        private readonly string m_name;

        private TextBasedEditorPrefsBaseType(string name)
        {
            m_name = name;
        }

        public static readonly Dictionary<string, TextBasedEditorPrefsGroup> s_groups = new Dictionary<string, TextBasedEditorPrefsGroup>();
        public string m_valueAsString;

        public string GetName()
        {
            return m_name;
        }

        public static IReadOnlyDictionary<string, TextBasedEditorPrefsGroup> GetTextBasedEditorPrefsGroupDictionary()
        {
            return s_groups;
        }

        public string GetValueAsString()
        {
            return m_valueAsString;
        }
    }
}
