// Stand-in for the game's Assets.Code.UI.Dragging types, written from the add-on's callers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Assets.Code.UI.Dragging
{
    /// <summary>
    /// A list of element behaviours that can be dragged between slots.
    /// </summary>
    public class DragElementContainerBhv<T> : MonoBehaviour
    {
        public readonly List<T> m_elements = new List<T>();

        public T GetElement(int index)
        {
            return index >= 0 && index < m_elements.Count ? m_elements[index] : default;
        }

        public TDerived GetElementAsDerived<TDerived>(int index)
        {
            return GetElement(index) is TDerived element ? element : default;
        }

        public int GetElementCount()
        {
            return m_elements.Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveElement(int index)
        {
            m_elements.RemoveAt(index);
        }
    }
}
