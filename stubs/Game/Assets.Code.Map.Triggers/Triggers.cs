// Stand-in for the game's Assets.Code.Map.Triggers types, written from the add-on's callers.
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
    /// <summary>
    /// Stand-in for the game's TriggerStoreBhv.
    /// </summary>
    public class TriggerStoreBhv : MonoBehaviour
    {
        public bool m_canExecute;

        public bool GetCanExecute()
        {
            return m_canExecute;
        }
    }
}
