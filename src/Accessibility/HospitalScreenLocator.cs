/*
 * Finds the active hospital screen by checking two places in order. First comes the common UI's
 * hospital instance when its hospital flag is set. Then, only in inn mode, comes the active
 * sub-screen reported by SubScreenCycler. A candidate counts only if it carries a
 * HospitalScreenBhv and is active in the hierarchy; otherwise the result is null. The other two
 * members are checks built on FindHospitalScreen.
 */
using Assets.Code.Game;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using KingdomAccessibility;
using UnityEngine;

namespace Accessibility
{
    /// <summary>
    /// Finds the hospital screen that is currently open, either through the common UI or the active inn sub-screen.
    /// </summary>
    internal static class HospitalScreenLocator
    {
        internal static HospitalScreenBhv FindHospitalScreen()
        {
            if (SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                CommonUiBhv commonUi = SingletonMonoBehaviour<CommonUiBhv>.Instance;
                if (commonUi.IsHospitalActive)
                {
                    UiScreenBhv activeScreen = commonUi.GetActiveHospitalInstance();
                    HospitalScreenBhv hospitalScreen = activeScreen == null ? null : activeScreen.GetComponent<HospitalScreenBhv>();
                    if (hospitalScreen != null && hospitalScreen.gameObject.activeInHierarchy)
                    {
                        return hospitalScreen;
                    }
                }
            }

            if (GameModeMgr.CurrentMode != GameModeType.INN)
            {
                return null;
            }

            GameObject subScreen = SubScreenCycler.GetActiveSubScreenObject();
            HospitalScreenBhv innHospitalScreen = subScreen == null ? null : subScreen.GetComponent<HospitalScreenBhv>();
            if (innHospitalScreen == null || !innHospitalScreen.gameObject.activeInHierarchy)
            {
                return null;
            }

            return innHospitalScreen;
        }

        internal static bool IsHospitalScreenOpen()
        {
            return FindHospitalScreen() != null;
        }

        internal static bool IsInsideHospitalScreen(GameObject target)
        {
            HospitalScreenBhv hospitalScreen = FindHospitalScreen();
            // The target is inside when it is the screen's own transform or any descendant of it.
            // A null target, or no open screen, gives false.
            return target != null
                && hospitalScreen != null
                && (target.transform == hospitalScreen.transform || target.transform.IsChildOf(hospitalScreen.transform));
        }
    }
}
