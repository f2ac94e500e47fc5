// Stand-in for the game's Assets.Code.UI.Controllers types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Controllers
{
    /// <summary>
    /// Stand-in for the game's LootUiControllerBhv.
    /// </summary>
    public class LootUiControllerBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's PauseMenuUiControllerBhv.
    /// </summary>
    public class PauseMenuUiControllerBhv : MonoBehaviour
    {
        private Selectable[] m_orderedSelectableNavigationList = new Selectable[0];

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
