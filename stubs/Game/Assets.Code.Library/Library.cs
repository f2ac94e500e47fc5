// Stand-in for the game's keyed data libraries, written from the add-on's callers.
using System;
using System.Collections.Generic;

namespace Assets.Code.Library
{
    /// <summary>
    /// Elements by key, kept in the order they were added.
    /// </summary>
    public class Library<TKey, TValue>
    {
        private readonly List<TKey> m_keys = new List<TKey>();
        private readonly Dictionary<TKey, TValue> m_elements = new Dictionary<TKey, TValue>();

        public void Add(TKey key, TValue element)
        {
            if (!m_elements.ContainsKey(key))
            {
                m_keys.Add(key);
            }

            m_elements[key] = element;
        }

        public TValue GetLibraryElement(TKey key)
        {
            TryGetLibraryElement(key, out TValue element);
            return element;
        }

        public bool TryGetLibraryElement(TKey key, out TValue element)
        {
            if (key == null)
            {
                element = default;
                return false;
            }

            return m_elements.TryGetValue(key, out element);
        }

        public TValue GetLibraryElementAtIndex(int index)
        {
            return m_elements[m_keys[index]];
        }

        public int GetNumberOfLibraryElements()
        {
            return m_keys.Count;
        }

        public IReadOnlyList<TValue> GetLibraryElements(Func<TValue, bool> predicate)
        {
            List<TValue> result = new List<TValue>();
            foreach (TKey key in m_keys)
            {
                if (predicate(m_elements[key]))
                {
                    result.Add(m_elements[key]);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Stand-in for the game's serialized library element.
    /// </summary>
    public class SerializedLibraryElement<T>
    {
        public string m_Id;
    }
}
