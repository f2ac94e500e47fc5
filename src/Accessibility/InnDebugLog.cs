/*
 * Writes diagnostic notices about inn sub-screen input, sub-screen activation, button input and
 * the end-run screen being shown, updated or hidden. Each notice ends with the current UI
 * selection, and the sub-screen notices also include the collection's active sub-screen. Both are
 * rendered as full hierarchy paths by Describe(Transform). Sub-screen input is logged only in the
 * INN game mode, and sub-screen changes also pass for the end-run screen. The button and end-run
 * notices are logged in any mode.
 */
using App.Text;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI.Widgets;
using Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Accessibility;

internal static class InnDebugLog
{
    /// <summary>
    /// Records the input name, its performed flag, the selection and the active sub-screen, but
    /// only while the game mode is INN.
    /// </summary>
    public static void LogSubScreenInput(
        SubScreenCollectionBhv collection,
        string inputName,
        InputActionDelegateValues value)
    {
        if (!IsInnSession())
        {
            return;
        }

        ModLog.LogNotice(
            string.Format(StringTable.Uv(), inputName, value.m_performed, ActiveSelection(), ActiveSubScreen(collection)));
    }

    public static void LogSubScreenChange(
        SubScreenCollectionBhv collection,
        ISubscreenContent? subscreen,
        bool subscreenBecameActive)
    {
        // Outside the inn a change is still logged when the sub-screen is the end-run screen, so
        // its transitions show up in the log in every mode.
        if (!IsInnSession() &&
            subscreen is not SubScreenInnEndRunBhv)
        {
            return;
        }

        ModLog.LogNotice(
            string.Format(StringTable.UW(), subscreenBecameActive, Describe(subscreen), ActiveSelection(), ActiveSubScreen(collection)));
    }

    public static void LogEndRunShown(SubScreenInnEndRunBhv endRun)
    {
        // The null test uses Unity's overloaded equality, so a destroyed end-run object is
        // described as the missing-object placeholder rather than throwing on transform.
        ModLog.LogNotice(StringTable.Uw() + Describe(endRun == null ? null : endRun.transform) + StringTable.CachedText268() + ActiveSelection());
    }

    public static void LogEndRunHidden(SubScreenInnEndRunBhv endRun)
    {
        ModLog.LogNotice(StringTable.UX() + Describe(endRun == null ? null : endRun.transform) + StringTable.CachedText268() + ActiveSelection());
    }

    public static void LogButtonInput(
        string actionName,
        InputActionDelegateValues value)
    {
        // Logs the started, performed and canceled flags together, with no game-mode filter.
        ModLog.LogNotice(
            string.Format(StringTable.Ux(), actionName, value.m_started, value.m_performed, value.m_canceled, ActiveSelection()));
    }

    public static void LogEndRunUpdated(SubScreenInnEndRunBhv endRun)
    {
        ModLog.LogNotice(StringTable.UY() + Describe(endRun == null ? null : endRun.transform) + StringTable.CachedText268() + ActiveSelection());
    }

    private static bool IsInnSession()
    {
        return GameModeMgr.CurrentMode == GameModeType.INN;
    }

    /// <summary>
    /// A null sub-screen gives the placeholder text. Content that is not a SubScreenElementBhv
    /// gives only its type name. An element gives its type name, its screen name and its hierarchy
    /// path.
    /// </summary>
    private static string Describe(ISubscreenContent? subscreen)
    {
        if (subscreen is null)
        {
            return StringTable.CachedText289();
        }

        SubScreenElementBhv? element = subscreen as SubScreenElementBhv;
        if (element == null)
        {
            return subscreen.GetType().Name;
        }

        string screenName = string.Empty;
        // If GetScreenName throws, fallback text is used instead, so a failing element never stops
        // the log line from being written.
        try
        {
            screenName = element.GetScreenName();
        }
        catch
        {
            screenName = StringTable.Uy();
        }

        return subscreen.GetType().Name + StringTable.UZ() + screenName + StringTable.Uz() + Describe(element.transform);
    }

    /// <summary>
    /// Tells apart a missing collection and a collection with no active sub-screen by returning
    /// different placeholder texts.
    /// </summary>
    private static string ActiveSubScreen(SubScreenCollectionBhv? collection)
    {
        if (collection == null)
        {
            return StringTable.OI();
        }

        GameObject? activeObject = collection.GetActiveSubScreen();
        return activeObject != null
            ? Describe(activeObject.transform)
            : StringTable.CachedText282();
    }

    private static string ActiveSelection()
    {
        EventSystem? eventSystem = EventSystem.current;
        if (eventSystem == null)
        {
            return StringTable.Jy();
        }

        GameObject? selected = eventSystem.currentSelectedGameObject;
        return selected != null
            ? Describe(selected.transform)
            : StringTable.CachedText289();
    }

    /// <summary>
    /// Prepends each ancestor's name, so the path reads from the root down. For example, "Button"
    /// under "Panel" under "Canvas" yields Canvas, separator, Panel, separator, Button.
    /// </summary>
    private static string Describe(Transform? transform)
    {
        if (transform == null)
        {
            return StringTable.CachedText289();
        }

        string path = transform.name;
        for (Transform? parent = transform.parent; parent != null; parent = parent.parent)
        {
            path = parent.name + StringTable.CachedText362() + path;
        }

        return path;
    }
}
