// Stand-in for the game's Assets.Code.UI.Inn types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Code.Inn;
using Assets.Code.UI.Screens;

namespace Assets.Code.UI.Inn
{
    /// <summary>
    /// Stand-in for the game's InnUpgradeButtonBhv.
    /// </summary>
    public class InnUpgradeButtonBhv : MonoBehaviour
    {
        public InnUpgradeDefinition InnUpgradeDefinition { get; set; }

        public void OnSelect(BaseEventData eventData)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnInputDeviceChanged()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's InnUpgradeCategoryWidgetBhv.
    /// </summary>
    public class InnUpgradeCategoryWidgetBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnable()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's SubScreenInnUpgradeBhv.
    /// </summary>
    public class SubScreenInnUpgradeBhv : MonoBehaviour
    {
        public UiScreenState ScreenState { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnFinishedOpening()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseStart()
        {
            gameObject.SetActive(false);
        }
    }
}
