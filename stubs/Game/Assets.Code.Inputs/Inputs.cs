// Stand-in for the game's Assets.Code.Inputs types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.UI.Events;

namespace Assets.Code.Inputs
{
    /// <summary>
    /// Stand-in for the game's DeactivateNavigationOnInputDeviceBhv.
    /// </summary>
    public class DeactivateNavigationOnInputDeviceBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged evt)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's InputEventUtils.
    /// </summary>
    public class InputEventUtils
    {
        public static void ExecuteButtonClick(Button button, PointerEventData.InputButton inputButton)
        {
            button.onClick.Invoke();
        }
    }

    /// <summary>
    /// Stand-in for the game's InputSourceBase.
    /// </summary>
    public class InputSourceBase
    {
    }

    /// <summary>
    /// Stand-in for the game's InputSource_Unity.
    /// </summary>
    public class InputSource_Unity : InputSourceBase
    {
        public bool m_inTextEntryMode;

        public bool InTextEntryMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_inTextEntryMode; }
        }
    }
}
