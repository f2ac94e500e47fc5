// Stand-in for the game's Assets.Code.Rendering types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// Stand-in for the game's MaxFPSDropdownBhv.
    /// </summary>
    public class MaxFPSDropdownBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDropdownChanged()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's MonitorPickerBhv.
    /// </summary>
    public class MonitorPickerBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDropDown()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's QualityLevelSliderBhv.
    /// </summary>
    public class QualityLevelSliderBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleValueChanged()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's VSyncToggleBhv.
    /// </summary>
    public class VSyncToggleBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnValueChanged()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's ScreenResolutionWidgetBhv.
    /// </summary>
    public class ScreenResolutionWidgetBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnResolutionSelectionChanged()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateResolution()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's WindowModeWidgetBhv.
    /// </summary>
    public class WindowModeWidgetBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDropdownValueChanged()
        {
        }
    }
}
