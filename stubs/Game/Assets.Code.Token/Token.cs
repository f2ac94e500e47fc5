// Stand-in for the game's Assets.Code.Token types, written from the add-on's callers.
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Token
{
    /// <summary>
    /// Stand-in for the game's TokenConsumeType.
    /// </summary>
    public enum TokenConsumeType
    {
        REACTIVE
    }

    /// <summary>
    /// Stand-in for the game's TokenDefinition.
    /// </summary>
    public class TokenDefinition
    {
        public string m_Id;
        public bool m_ShowConsumePopText;

        public bool IsHidden { get; set; }
        public bool ShowName { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
    }

    /// <summary>
    /// Stand-in for the game's token instance on an actor.
    /// </summary>
    public class TokenInstance
    {
        public TokenDefinition Definition { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's TokenDescription.
    /// </summary>
    public class TokenDescription
    {
        public static string GetNameString(string tokenId)
        {
            return tokenId;
        }

        public static string GetUnglyphedNameStringWithCount(TokenDefinition tokenDefinition, int count)
        {
            return count > 1 ? tokenDefinition.m_Id + " " + count : tokenDefinition.m_Id;
        }
    }

    /// <summary>
    /// Stand-in for the game's TokenIconBhv.
    /// </summary>
    public class TokenIconBhv : MonoBehaviour
    {
        /// <summary>
        /// Groups token instances by definition: the first instance of each and the count.
        /// </summary>
        public static List<KeyValuePair<TokenInstance, int>> ConvertInstancesToStacks(IReadOnlyList<TokenInstance> instances)
        {
            List<KeyValuePair<TokenInstance, int>> stacks = new List<KeyValuePair<TokenInstance, int>>();
            foreach (TokenInstance instance in instances)
            {
                int index = stacks.FindIndex(stack => stack.Key.Definition == instance.Definition);
                if (index < 0)
                {
                    stacks.Add(new KeyValuePair<TokenInstance, int>(instance, 1));
                }
                else
                {
                    stacks[index] = new KeyValuePair<TokenInstance, int>(stacks[index].Key, stacks[index].Value + 1);
                }
            }

            return stacks;
        }
    }
}
