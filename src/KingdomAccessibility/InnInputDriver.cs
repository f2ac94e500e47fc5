/*
 * Turns one back or confirm request into a press of whichever inn or map confirmation currently
 * applies. Non-public game members are reached through reflection handles resolved once with
 * HarmonyLib's AccessTools. TryHandleBack tries the embark UI hook, then the enter-node screen,
 * then the end-run screen, then embarking, and stops at the first success. The end-run screen is
 * known only through the shared _endRun, so SetEndRunTarget must be called before that step can
 * work. Other methods select the embark button or test whether an object is that button.
 */
using System;
using System.Reflection;
using Accessibility;
using App.Text;
using Assets.Code.Game;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Diagnostics;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KingdomAccessibility;

internal static class InnInputDriver
{
    /// <summary>
    /// These handles are resolved when the type initializes and may be null if a lookup fails. Each
    /// method that uses one checks for null and logs an error instead of invoking it.
    /// </summary>
    private static readonly MethodInfo? _endRunContinueMethod = AccessTools.Method(
        typeof(SubScreenInnEndRunBhv),
        StringTable.uJ());

    private static readonly MethodInfo? _embarkCheckMethod = AccessTools.Method(
        typeof(InnPresentationBhv),
        StringTable.uj());

    private static readonly FieldInfo? _embarkButtonField = AccessTools.Field(
        typeof(InnPresentationBhv),
        StringTable.qA());

    /// <summary>
    /// The argument types pick the (string, InputActionDelegateValues) overload of the input
    /// handler.
    /// </summary>
    private static readonly MethodInfo? _enterNodeConfirmationMethod = AccessTools.Method(
        typeof(EnterNodeScreenWidgetBhv),
        StringTable.uK(),
        [typeof(string), typeof(InputActionDelegateValues)]);

    /// <summary>
    /// Holds the most recently registered end-run screen until another replaces it. It is tested
    /// with Unity's null check on each use, since the object may have been destroyed.
    /// </summary>
    private static SubScreenInnEndRunBhv? _endRun;

    public static void SetEndRunTarget(SubScreenInnEndRunBhv endRun)
    {
        // A null argument is ignored, so an earlier target stays registered.
        if (endRun == null)
        {
            return;
        }

        _endRun = endRun;
        ModLog.LogNotice(StringTable.uA());
    }

    /// <summary>
    /// The embark hook and the enter-node screen are tried before the mode check, so they also
    /// respond outside the inn. The end-run and embark steps run only in the INN mode. If nothing
    /// handled the request, it is logged and false is returned.
    /// </summary>
    public static bool TryHandleBack()
    {
        if (EmbarkUiHook.TryPressConfirm())
        {
            return true;
        }

        if (PressEnterNodeConfirmation())
        {
            return true;
        }

        if (GameModeMgr.CurrentMode != GameModeType.INN)
        {
            return false;
        }

        if (PressEndRunConfirmation())
        {
            return true;
        }

        if (PressEmbark())
        {
            return true;
        }

        ModLog.LogLabeled(StringTable.CachedText352(), StringTable.ua());
        return false;
    }

    /// <summary>
    /// Moves the EventSystem selection to the embark button. The button must be active in the
    /// hierarchy, enabled and interactable.
    /// </summary>
    public static bool TrySelectEmbarkButton()
    {
        if (GameModeMgr.CurrentMode != GameModeType.INN ||
            !SingletonMonoBehaviour<InnPresentationBhv>.HasInstance(false))
        {
            return false;
        }

        if (_embarkCheckMethod is null || _embarkButtonField is null)
        {
            ModLog.LogError2(StringTable.uB());
            return false;
        }

        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null)
        {
            ModLog.LogWarning2(StringTable.ub());
            return false;
        }

        try
        {
            InnPresentationBhv presentation = SingletonMonoBehaviour<InnPresentationBhv>.Instance;
            // A null result from the reflected check is treated as embarking being unavailable,
            // and returns false without a warning.
            if (_embarkCheckMethod.Invoke(presentation, null) == null)
            {
                return false;
            }

            Button? embarkButton = _embarkButtonField.GetValue(presentation) as Button;
            if (embarkButton == null ||
                !embarkButton.gameObject.activeInHierarchy ||
                !embarkButton.enabled ||
                !embarkButton.IsInteractable())
            {
                ModLog.LogWarning2(StringTable.uC());
                return false;
            }

            GameObject embarkButtonObject = embarkButton.gameObject;
            eventSystem.SetSelectedGameObject(embarkButtonObject);
            ModLog.LogNotice(StringTable.uc());
            return true;
        }
        catch (Exception ex)
        {
            ModLog.LogError2(string.Format(StringTable.uD(), ex));
            return false;
        }
    }

    /// <summary>
    /// True when the target is the embark button's object or is under its transform. Any reflection
    /// failure is logged and gives false.
    /// </summary>
    public static bool IsEmbarkButtonTarget(GameObject? target)
    {
        if (target == null || GameModeMgr.CurrentMode != GameModeType.INN ||
            _embarkButtonField == null ||
            !SingletonMonoBehaviour<InnPresentationBhv>.HasInstance(false))
        {
            return false;
        }

        try
        {
            Button? embarkButton = _embarkButtonField.GetValue(
                SingletonMonoBehaviour<InnPresentationBhv>.Instance) as Button;
            return embarkButton != null &&
                   (target == embarkButton.gameObject ||
                    target.transform.IsChildOf(embarkButton.transform));
        }
        catch (Exception ex)
        {
            ModLog.LogError2(string.Format(StringTable.ud(), ex));
            return false;
        }
    }

    /// <summary>
    /// Acts only when the top-most screen on the stack carries an EnterNodeScreenWidgetBhv and that
    /// object is active.
    /// </summary>
    private static bool PressEnterNodeConfirmation()
    {
        if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
        {
            return false;
        }

        ScreenStackBhv.ScreenOrderItem? screen =
            SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
        if (screen == null ||
            screen.m_screenObj == null ||
            !screen.m_screenObj.TryGetComponent(out EnterNodeScreenWidgetBhv enterNode) ||
            !enterNode.gameObject.activeInHierarchy)
        {
            return false;
        }

        if (_enterNodeConfirmationMethod is null)
        {
            ModLog.LogError2(StringTable.uE());
            return false;
        }

        try
        {
            // Two handler calls are made, with values 1 and 0, so the widget sees a press followed
            // by a release. Here the press value sets the first flag.
            InputActionDelegateValues performAction = new(true, false, false, 1f, StringTable.CachedText350());
            InputActionDelegateValues releaseAction = new(false, true, false, 0f, StringTable.CachedText350());

            _enterNodeConfirmationMethod.Invoke(enterNode, [StringTable.CachedText313(), performAction]);
            _enterNodeConfirmationMethod.Invoke(enterNode, [StringTable.CachedText313(), releaseAction]);
            ModLog.LogLabeled(StringTable.CachedText352(), StringTable.ue());
            return true;
        }
        catch (Exception ex)
        {
            ModLog.LogError2(string.Format(StringTable.uF(), ex));
            return false;
        }
    }

    /// <summary>
    /// Depends on SetEndRunTarget having registered a screen that still exists and is active in the
    /// hierarchy.
    /// </summary>
    private static bool PressEndRunConfirmation()
    {
        SubScreenInnEndRunBhv? endRun = _endRun;
        if (endRun == null || endRun.gameObject == null || !endRun.gameObject.activeInHierarchy)
        {
            return false;
        }

        if (_endRunContinueMethod == null)
        {
            ModLog.LogError2(StringTable.uf());
            return false;
        }

        try
        {
            // As with the enter-node press, a press and then a release are sent. Here the press
            // value sets the third flag instead of the first.
            InputActionDelegateValues performAction = new(false, false, true, 1f, StringTable.CachedText350());
            InputActionDelegateValues releaseAction = new(false, true, false, 0f, StringTable.CachedText350());

            _endRunContinueMethod.Invoke(endRun, [StringTable.CachedText351(), performAction]);
            _endRunContinueMethod.Invoke(endRun, [StringTable.CachedText351(), releaseAction]);
            ModLog.LogLabeled(StringTable.CachedText352(), StringTable.uG());
            return true;
        }
        catch (Exception ex)
        {
            ModLog.LogError2(string.Format(StringTable.ug(), ex));
            return false;
        }
    }

    /// <summary>
    /// Once CanEmbark passes, the request counts as handled either way. A non-null check result
    /// embarks, and a null result triggers the disabled-embark click response.
    /// </summary>
    private static bool PressEmbark()
    {
        if (!SingletonMonoBehaviour<InnPresentationBhv>.HasInstance(false))
        {
            return false;
        }

        if (_embarkCheckMethod == null)
        {
            ModLog.LogError2(StringTable.uH());
            return false;
        }

        InnPresentationBhv presentation = SingletonMonoBehaviour<InnPresentationBhv>.Instance;
        if (!CanEmbark(presentation))
        {
            return false;
        }

        try
        {
            if (_embarkCheckMethod.Invoke(presentation, null) != null)
            {
                presentation.OnEmbark();
                ModLog.LogLabeled(StringTable.CachedText352(), StringTable.uh());
            }
            else
            {
                presentation.OnDisabledEmbarkClick();
                ModLog.LogLabeled(StringTable.CachedText352(), StringTable.uI());
            }

            return true;
        }
        catch (Exception ex)
        {
            ModLog.LogError2(string.Format(StringTable.ui(), ex));
            return false;
        }
    }

    /// <summary>
    /// Embarking is blocked while loot is shown, while the character sheet is open, while inn
    /// sub-screens are active, or when the common UI singleton is missing.
    /// </summary>
    private static bool CanEmbark(InnPresentationBhv presentation)
    {
        if (presentation == null || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
        {
            return false;
        }

        CommonUiBhv commonUi = SingletonMonoBehaviour<CommonUiBhv>.Instance;
        if (commonUi.IsLootActive || commonUi.IsCharacterSheetActiveAndNotClosing || presentation.HasSubScreensActive())
        {
            return false;
        }

        return true;
    }
}
