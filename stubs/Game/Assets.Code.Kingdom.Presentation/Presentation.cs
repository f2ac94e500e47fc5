// Stand-in for the game's Assets.Code.Kingdom.Presentation types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.UI.Events;
using Assets.Code.UI.Kingdom;

namespace Assets.Code.Kingdom.Presentation
{
    /// <summary>
    /// Stand-in for the game's KingdomPresentationBhv.
    /// </summary>
    public class KingdomPresentationBhv : MonoBehaviour
    {
        public bool IsMapOpen { get; set; }
        public KingdomMapCameraBhv MapCamera { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnableMapInput(bool enable)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged changed)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleUiWidgetToggled(EventOnUiScreenWidgetToggle evt)
        {
        }
    }
}
