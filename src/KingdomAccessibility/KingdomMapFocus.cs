/*
 * Drives keyboard focus across kingdom map cells while the map is open and interactive and the
 * keyboard is the active device. Handlers for presentation attach and detach, open state, input
 * device changes, widget toggles, UI show and hide, and suspension all funnel into
 * TryEnableNavigation or DisableNavigation, which share static state about one presentation at a
 * time. Enabling forces explicit navigation on usable cell selectables, turns off user camera
 * control after saving its value, and selects a cell. Disabling resets those selectables'
 * navigation mode, optionally restores the camera, and remembers the selected cell for the next
 * enable.
 */
using System.Collections.Generic;
using App.Text;
using Assets.Code.Inputs;
using Assets.Code.Kingdom;
using Assets.Code.Kingdom.Presentation;
using Assets.Code.UI.Events;
using Assets.Code.UI.Kingdom;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KingdomAccessibility;

/// <summary>
///     Lets the keyboard move focus between the cells of the kingdom map.
/// </summary>
internal static class KingdomMapFocus
{
    /// <summary>
    /// Selectables whose navigation mode was forced to explicit; DisableNavigation resets every
    /// entry and empties the set, and the set keeps repeated tracking of one cell from adding it
    /// twice.
    /// </summary>
    private static readonly HashSet<Selectable> TrackedSelectables = new HashSet<Selectable>();
    private static KingdomPresentationBhv _presentation;
    /// <summary>
    /// Cell to return focus to on the next enable, taken from the selection when navigation is
    /// disabled.
    /// </summary>
    private static KingdomMapCellBhv _lastCell;
    private static bool _mapOpen;
    private static bool _mapInteractive;
    private static bool _navigationActive;
    /// <summary>
    /// Whether _savedCameraControl holds the camera's own setting; while true, later enables do not
    /// overwrite it with the forced false value.
    /// </summary>
    private static bool _cameraControlSaved;
    private static bool _savedCameraControl;
    /// <summary>
    /// Limits spoken failure messages to one until a reset, a new attach or a successful enable
    /// clears it; logging still happens every time.
    /// </summary>
    private static bool _failureAnnounced;

    public static void SetPresentation(bool attached, KingdomPresentationBhv presentation)
    {
        // A detach resets state only when it concerns the tracked presentation or either side is
        // null, so a detach from some other presentation leaves the current one alone.
        if (!attached)
        {
            if (_presentation == null || presentation == null || _presentation == presentation)
            {
                Reset(StringTable.yX());
            }

            return;
        }

        if (presentation == null)
        {
            ReportFailure(StringTable.yx());
            return;
        }

        // Attaching a different presentation first resets the old one, which restores its camera
        // setting.
        if (_presentation != presentation)
        {
            Reset(StringTable.yY());
            _presentation = presentation;
        }

        _mapOpen = true;
        // Attaching does not enable navigation; that waits for UpdateMapOpenState to report the
        // map as interactive.
        _mapInteractive = false;
        _lastCell = null;
        _failureAnnounced = false;
        ModLog.LogNotice(StringTable.yy() + GetPath(presentation.transform));
    }

    public static void UpdateMapOpenState(KingdomPresentationBhv presentation, bool interactive)
    {
        if (presentation == null)
        {
            ReportFailure(StringTable.yZ());
            return;
        }

        // A presentation other than the tracked one is adopted only if its map is open, replacing
        // the old one through Reset.
        if (_presentation != presentation)
        {
            if (!presentation.IsMapOpen)
            {
                return;
            }

            Reset(StringTable.yz());
            _presentation = presentation;
            _mapOpen = true;
        }

        _mapOpen = presentation.IsMapOpen;
        _mapInteractive = interactive;
        // A non-interactive map disables navigation without restoring the camera, so the saved
        // setting is kept for a later restore.
        if (!interactive)
        {
            DisableNavigation(false, StringTable.ZA());
            return;
        }

        // A cell is chosen only when navigation was not already active, so an update while active
        // keeps the current focus.
        TryEnableNavigation(!_navigationActive, StringTable.Za());
    }

    public static void OnInputDeviceChanged(KingdomPresentationBhv presentation, EventActiveInputDeviceChanged inputEvent)
    {
        if (presentation == null || inputEvent == null || _presentation != presentation)
        {
            return;
        }

        // Any device other than keyboard and mouse turns navigation off and gives camera control
        // back.
        if (inputEvent.m_inputDevice != InputSystemBhv.InputDevice.KeyboardMouse)
        {
            DisableNavigation(true, StringTable.ZB());
            return;
        }

        TryEnableNavigation(true, StringTable.Zb());
    }

    public static void OnScreenWidgetToggled(KingdomPresentationBhv presentation, EventOnUiScreenWidgetToggle toggleEvent)
    {
        if (presentation == null || toggleEvent == null || _presentation != presentation || !_mapOpen)
        {
            return;
        }

        // An opening screen widget takes navigation away from the map; closing one lets it resume
        // if every condition still holds.
        if (toggleEvent.m_opening)
        {
            DisableNavigation(true, StringTable.ZC());
            return;
        }

        TryEnableNavigation(true, StringTable.Zc());
    }

    public static void OnUiShown(KingdomUiBhv ui)
    {
        KingdomPresentationBhv presentation = ui == null ? null : ui.GetComponentInParent<KingdomPresentationBhv>(true);
        if (presentation == null || presentation != _presentation)
        {
            return;
        }

        DisableNavigation(true, StringTable.ZD());
    }

    public static void OnUiHidden(KingdomUiBhv ui)
    {
        KingdomPresentationBhv presentation = ui == null ? null : ui.GetComponentInParent<KingdomPresentationBhv>(true);
        if (presentation == null || presentation != _presentation)
        {
            return;
        }

        TryEnableNavigation(true, StringTable.Zd());
    }

    public static void SetSuspended(bool suspended)
    {
        if (suspended)
        {
            DisableNavigation(false, StringTable.ZE());
            return;
        }

        TryEnableNavigation(true, StringTable.Ze());
    }

    public static void DisableCellNavigation(KingdomMapCellBhv cell)
    {
        if (!_navigationActive || !IsCellInMap(cell) || !IsCellUsable(cell))
        {
            return;
        }

        // Reapplies explicit navigation to this one cell and adds it to the tracked set, so the
        // next disable resets it too.
        TrackSelectable(cell.GetComponent<Selectable>());
    }

    public static void DisableCellNavigationOnPointer(KingdomMapCellBhv cell)
    {
        // Same as DisableCellNavigation, but keyboard input must also be active.
        if (!_navigationActive || !IsKeyboardActive() || !IsCellInMap(cell) || !IsCellUsable(cell))
        {
            return;
        }

        TrackSelectable(cell.GetComponent<Selectable>());
    }

    public static bool IsNavigableCellObject(GameObject target)
    {
        if (target == null || !_mapOpen || !_mapInteractive || _presentation == null || !_presentation.IsMapOpen)
        {
            return false;
        }

        // The target counts if it is, or lies under, a cell that sits under the current map root.
        return IsCellInMap(target.GetComponentInParent<KingdomMapCellBhv>(true));
    }

    private static void TryEnableNavigation(bool selectCell, string reason)
    {
        KingdomPresentationBhv presentation = _presentation;
        KingdomMapCameraBhv mapCamera = presentation == null ? null : presentation.MapCamera;
        KingdomMapRootBhv mapRoot = mapCamera == null ? null : mapCamera.MapRoot;
        List<KingdomMapCellBhv> cells = CollectNavigableCells(mapRoot);
        bool controlRestricted = SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false) && SingletonMonoBehaviour<ScreenStackBhv>.Instance.IsPlayerControlRestricted;
        // All five conditions must hold: the tracked map is open, it is interactive, the keyboard
        // is active, player control is not restricted, and at least one usable cell exists.
        if (!NavigationGate.AllConditionsMet(_mapOpen && presentation != null && presentation.IsMapOpen, _mapInteractive, IsKeyboardActive(), controlRestricted, cells.Count > 0))
        {
            if (_navigationActive)
            {
                // Turns off navigation that was on; the camera is restored only when player
                // control is restricted.
                DisableNavigation(controlRestricted, StringTable.ZF() + reason);
            }

            // A failure is spoken only when missing cells are the sole reason the gate refused.
            if (_mapOpen && _mapInteractive && !controlRestricted && IsKeyboardActive() && cells.Count == 0)
            {
                ReportFailure(StringTable.Zf());
            }

            return;
        }

        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null || mapCamera == null || mapRoot == null)
        {
            ReportFailure(StringTable.ZG());
            return;
        }

        // Saved once per enable cycle, so a repeated enable does not record the false value set
        // below.
        if (!_cameraControlSaved)
        {
            _savedCameraControl = mapCamera.AllowUserControl;
            _cameraControlSaved = true;
        }

        for (int i = 0; i < cells.Count; i++)
        {
            TrackSelectable(cells[i].GetComponent<Selectable>());
        }

        mapCamera.AllowUserControl = false;
        _navigationActive = true;
        _failureAnnounced = false;
        // An already selected usable cell is kept. Otherwise a cell is chosen when asked for or
        // when nothing is selected; a selected object that is not a cell is left in place.
        KingdomMapCellBhv selectedCell = GetSelectedCell(eventSystem);
        if (selectedCell != null && IsCellUsable(selectedCell))
        {
            _lastCell = selectedCell;
        }
        else if (selectCell || eventSystem.currentSelectedGameObject == null)
        {
            KingdomMapCellBhv initialCell = ChooseInitialCell(mapRoot, cells);
            if (initialCell == null)
            {
                ReportFailure(StringTable.Zg());
                return;
            }

            _lastCell = initialCell;
            eventSystem.SetSelectedGameObject(initialCell.gameObject);
        }

        ModLog.LogNotice(string.Format(StringTable.ZH(), reason, cells.Count) + StringTable.Zh() + GetPath(eventSystem.currentSelectedGameObject == null ? null : eventSystem.currentSelectedGameObject.transform) + StringTable.CachedText184() + string.Format(StringTable.ZI(), mapCamera.AllowUserControl));
    }

    private static void DisableNavigation(bool restoreCamera, string reason)
    {
        // Runs before the tracked set is cleared, so the last focused cell survives for the next
        // enable.
        RememberSelectedCell();
        // A gamepad leaves the cells on explicit navigation; keyboard, mouse or any other device
        // gets None, which turns off navigation between them.
        Navigation.Mode mode = IsGamepadActive() ? Navigation.Mode.Explicit : Navigation.Mode.None;
        foreach (Selectable selectable in TrackedSelectables)
        {
            if (selectable != null)
            {
                Navigation navigation = selectable.navigation;
                navigation.mode = mode;
                selectable.navigation = navigation;
            }
        }

        if (_cameraControlSaved)
        {
            // The camera is restored only on request, and the saved value is kept until then, so a
            // later enable does not read the forced setting.
            if (restoreCamera && _presentation != null && _presentation.MapCamera != null)
            {
                _presentation.MapCamera.AllowUserControl = _savedCameraControl;
            }

            // After a restore the saved value is dropped, so the next enable reads the camera
            // again; without a restore it is kept.
            _cameraControlSaved = !restoreCamera;
        }

        TrackedSelectables.Clear();
        if (_navigationActive)
        {
            ModLog.LogNotice(string.Format(StringTable.Zi(), reason, mode));
        }

        _navigationActive = false;
    }

    private static void TrackSelectable(Selectable selectable)
    {
        // Disabled, inactive or non-interactable selectables are left untouched and untracked.
        if (selectable == null || !selectable.enabled || !selectable.gameObject.activeInHierarchy || !selectable.IsInteractable())
        {
            return;
        }

        Navigation navigation = selectable.navigation;
        navigation.mode = Navigation.Mode.Explicit;
        selectable.navigation = navigation;
        TrackedSelectables.Add(selectable);
    }

    private static List<KingdomMapCellBhv> CollectNavigableCells(KingdomMapRootBhv mapRoot)
    {
        List<KingdomMapCellBhv> cells = new List<KingdomMapCellBhv>();
        if (mapRoot == null)
        {
            return cells;
        }

        // The search includes inactive children, but IsCellUsable then drops those not active in
        // the hierarchy.
        KingdomMapCellBhv[] allCells = mapRoot.GetComponentsInChildren<KingdomMapCellBhv>(true);
        for (int i = 0; i < allCells.Length; i++)
        {
            if (IsCellUsable(allCells[i]))
            {
                cells.Add(allCells[i]);
            }
        }

        return cells;
    }

    private static KingdomMapCellBhv ChooseInitialCell(KingdomMapRootBhv mapRoot, List<KingdomMapCellBhv> cells)
    {
        // Preference order is the remembered cell, then the cell at the stage coach's current grid
        // coordinates, then the first usable cell in hierarchy order.
        if (IsCellUsable(_lastCell) && cells.Contains(_lastCell))
        {
            return _lastCell;
        }

        if (SingletonMonoBehaviour<KingdomBhv>.HasInstance(false))
        {
            Vector2Int coachCoordinates = SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomMapManager.CurrentStageCoachCoordinates;
            IKingdomGridCell gridCell = mapRoot[coachCoordinates];
            KingdomMapCellBhv coachCell = gridCell == null ? null : gridCell.GetComponent<KingdomMapCellBhv>();
            if (IsCellUsable(coachCell) && cells.Contains(coachCell))
            {
                return coachCell;
            }
        }

        if (cells.Count != 0)
        {
            return cells[0];
        }

        return null;
    }

    private static KingdomMapCellBhv GetSelectedCell(EventSystem eventSystem)
    {
        GameObject selected = eventSystem == null ? null : eventSystem.currentSelectedGameObject;
        if (selected != null)
        {
            // Only the selected object itself is checked, not its parents.
            return selected.GetComponent<KingdomMapCellBhv>();
        }

        return null;
    }

    private static void RememberSelectedCell()
    {
        KingdomMapCellBhv cell = GetSelectedCell(EventSystem.current);
        if (IsCellUsable(cell) && IsCellInMap(cell))
        {
            _lastCell = cell;
        }
    }

    private static bool IsCellInMap(KingdomMapCellBhv cell)
    {
        if (cell == null || _presentation == null || _presentation.MapCamera == null)
        {
            return false;
        }

        KingdomMapRootBhv mapRoot = _presentation.MapCamera.MapRoot;
        // The cell must be the map root itself or one of its descendants.
        return mapRoot != null && (cell.transform == mapRoot.transform || cell.transform.IsChildOf(mapRoot.transform));
    }

    private static bool IsCellUsable(KingdomMapCellBhv cell)
    {
        if (cell == null || !cell.gameObject.activeInHierarchy)
        {
            return false;
        }

        Selectable selectable = cell.GetComponent<Selectable>();
        // A cell needs an enabled, interactable Selectable on the same object.
        return selectable != null && selectable.enabled && selectable.IsInteractable();
    }

    private static bool IsKeyboardActive()
    {
        // The keyboard and gamepad checks are not opposites: with no input system, or with another
        // device, both are false.
        return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.KeyboardMouse;
    }

    private static bool IsGamepadActive()
    {
        return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.Gamepad;
    }

    private static void Reset(string reason)
    {
        // Disables first while _presentation still points at the old map, so that map's camera
        // setting can be restored.
        DisableNavigation(true, reason);
        _presentation = null;
        _lastCell = null;
        _mapOpen = false;
        _mapInteractive = false;
        _failureAnnounced = false;
    }

    private static void ReportFailure(string detail)
    {
        ModLog.LogError2(StringTable.ZJ() + detail);
        if (_failureAnnounced)
        {
            return;
        }

        _failureAnnounced = true;
        ScreenReaderService.Say(Loc.Get(StringTable.Yt()));
    }

    private static string GetPath(Transform transform)
    {
        if (transform == null)
        {
            return StringTable.CachedText289();
        }

        string path = transform.name;
        // Prepends each ancestor's name and a separator, so a transform named Cell under Root
        // gives Root, the separator, then Cell; a null transform gives a fixed text instead.
        for (Transform parent = transform.parent; parent != null; parent = parent.parent)
        {
            path = parent.name + StringTable.CachedText75() + path;
        }

        return path;
    }
}
