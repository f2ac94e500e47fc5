/*
 * Rewrites the keyboard navigation of Unity UI Selectable components so that focus moves in
 * controlled ways between the controls of a screen. The public methods are separate strategies:
 * switch a hierarchy to Automatic, build Explicit links from spatial neighbours within a group,
 * chain a list in order, or clear navigation entirely. Every public method except
 * RestoreNavigation returns 0 when no InputSystemBhv instance exists, or when the active device is
 * not KeyboardMouse unless force is set. ApplyExplicitNavigation records pre-change settings in a
 * caller-owned dictionary, and RestoreNavigation later writes them back and empties it, so the two
 * are meant to be paired in that order.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Assets.Code.Inputs;
using Assets.Code.Utils;
using Diagnostics;
using UnityEngine;
using UnityEngine.UI;

#nullable disable

namespace KingdomAccessibility
{
  internal static class SelectableNavigation
  {
    /// <summary>
    /// Returns how many selectables actually changed mode; ones already Automatic are left alone
    /// and are not counted.
    /// </summary>
    public static int SetAutomaticNavigationInChildren(GameObject root, string label, bool force = false)
    {
      if ((UnityEngine.Object) root == (UnityEngine.Object) null || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
        return 0;
      if (!force && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KeyboardMouse)
        return 0;
      int changed = 0;
      // Inactive children are included in the search but rejected by the filter below, so only
      // active, enabled, interactable selectables are touched.
      foreach (Selectable selectable in root.GetComponentsInChildren<Selectable>(true))
      {
        if (!((UnityEngine.Object) selectable == (UnityEngine.Object) null) && ((Component) selectable).gameObject.activeInHierarchy && ((Behaviour) selectable).enabled && selectable.IsInteractable())
        {
          Navigation navigation = selectable.navigation;
          if (navigation.mode != Navigation.Mode.Automatic)
          {
            navigation.mode = Navigation.Mode.Automatic;
            selectable.navigation = navigation;
            ++changed;
          }
        }
      }
      if (changed > 0)
        ModLog.LogNotice(string.Format(StringTable.XU(), (object) label, (object) changed, (object) SelectableNavigation.GetHierarchyPath(root.transform)));
      return changed;
    }

    /// <summary>
    /// Works in two passes: first it collects the usable selectables and finds each one's spatial
    /// neighbours in Automatic mode, then it freezes those neighbours as Explicit links. Neighbours
    /// outside the usable set become null, so focus cannot leave the group in that direction.
    /// Returns the number of usable selectables.
    /// </summary>
    public static int ApplyExplicitNavigation(
      IList<Selectable> selectables,
      IDictionary<Selectable, Navigation> originals,
      string label,
      bool force = false)
    {
      if (selectables == null || originals == null || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
        return 0;
      if (!force && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KeyboardMouse)
        return 0;
      List<Selectable> usable = new List<Selectable>();
      HashSet<Selectable> usableSet = new HashSet<Selectable>();
      for (int i = 0; i < selectables.Count; ++i)
      {
        Selectable selectable = selectables[i];
        // usableSet.Add returning false drops duplicate list entries, which also keeps
        // neighbors.Add below from throwing on a repeated key.
        if (!((UnityEngine.Object) selectable == (UnityEngine.Object) null) && ((Component) selectable).gameObject.activeInHierarchy && ((Behaviour) selectable).enabled && selectable.IsInteractable() && usableSet.Add(selectable))
        {
          // Only the first recorded value is kept, so repeated calls without a restore still
          // preserve the state from before the first call.
          if (!originals.ContainsKey(selectable))
            originals.Add(selectable, selectable.navigation);
          Navigation navigation = selectable.navigation;
          // Unity's FindSelectableOn* returns the stored target when a selectable is Explicit and
          // searches spatially otherwise, so Automatic is needed for the lookups to compute
          // geometric neighbours.
          navigation.mode = Navigation.Mode.Automatic;
          selectable.navigation = navigation;
          usable.Add(selectable);
        }
      }
      // Neighbours are gathered for every usable selectable before any of them is switched to
      // Explicit, so all lookups run while the whole group is in Automatic mode.
      Dictionary<Selectable, SelectableNavigation.NeighborSet> neighbors = new Dictionary<Selectable, SelectableNavigation.NeighborSet>();
      for (int i = 0; i < usable.Count; ++i)
      {
        Selectable selectable = usable[i];
        Selectable left = selectable.FindSelectableOnLeft();
        Selectable up = selectable.FindSelectableOnUp();
        Selectable right = selectable.FindSelectableOnRight();
        Selectable down = selectable.FindSelectableOnDown();
        neighbors.Add(selectable, new SelectableNavigation.NeighborSet()
        {
          Left = ((UnityEngine.Object) left != (UnityEngine.Object) null && usableSet.Contains(left) ? left : (Selectable) null),
          Up = ((UnityEngine.Object) up != (UnityEngine.Object) null && usableSet.Contains(up) ? up : (Selectable) null),
          Right = ((UnityEngine.Object) right != (UnityEngine.Object) null && usableSet.Contains(right) ? right : (Selectable) null),
          Down = ((UnityEngine.Object) down != (UnityEngine.Object) null && usableSet.Contains(down) ? down : (Selectable) null)
        });
      }
      for (int i = 0; i < usable.Count; ++i)
      {
        Selectable selectable = usable[i];
        SelectableNavigation.NeighborSet set = neighbors[selectable];
        Navigation navigation = selectable.navigation;
        navigation.mode = Navigation.Mode.Explicit;
        navigation.selectOnLeft = set.Left;
        navigation.selectOnUp = set.Up;
        navigation.selectOnRight = set.Right;
        navigation.selectOnDown = set.Down;
        selectable.navigation = navigation;
      }
      if (usable.Count > 0)
        ModLog.LogNotice(string.Format(StringTable.Xu(), (object) label, (object) usable.Count));
      return usable.Count;
    }

    /// <summary>
    /// Skips entries whose selectable has been destroyed, clears the dictionary whether or not
    /// anything was restored, and returns only the number actually written back.
    /// </summary>
    public static int RestoreNavigation(IDictionary<Selectable, Navigation> originals, string label)
    {
      if (originals == null)
        return 0;
      int num = 0;
      foreach (KeyValuePair<Selectable, Navigation> keyValuePair in (IEnumerable<KeyValuePair<Selectable, Navigation>>) originals)
      {
        if (!((UnityEngine.Object) keyValuePair.Key == (UnityEngine.Object) null))
        {
          keyValuePair.Key.navigation = keyValuePair.Value;
          ++num;
        }
      }
      originals.Clear();
      if (num > 0)
        ModLog.LogNotice(string.Format(StringTable.XV(), (object) label, (object) num));
      return num;
    }

    /// <summary>
    /// Links each usable entry to the nearest usable entry before it (Left and Up) and after it
    /// (Right and Down), in list order rather than screen position. Example with [A, null, B,
    /// disabled C, D]: A gets null/B, B gets A/D, and D gets B/null, because FindNextSelectable
    /// returns null past either end.
    /// </summary>
    public static int SetCircularNavigation(IList<Selectable> selectables, string label, bool force = false)
    {
      if (selectables == null || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
        return 0;
      if (!force && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KeyboardMouse)
        return 0;
      int num = 0;
      for (int i = 0; i < selectables.Count; ++i)
      {
        Selectable selectable = selectables[i];
        if (!((UnityEngine.Object) selectable == (UnityEngine.Object) null) && ((Component) selectable).gameObject.activeInHierarchy && ((Behaviour) selectable).enabled && selectable.IsInteractable())
        {
          Selectable previous = SelectableNavigation.FindNextSelectable(selectables, i, -1);
          Selectable next = SelectableNavigation.FindNextSelectable(selectables, i, 1);
          Navigation navigation = selectable.navigation;
          navigation.mode = Navigation.Mode.Explicit;
          navigation.selectOnLeft = previous;
          navigation.selectOnUp = previous;
          navigation.selectOnRight = next;
          navigation.selectOnDown = next;
          selectable.navigation = navigation;
          ++num;
        }
      }
      if (num > 0)
        ModLog.LogNotice(string.Format(StringTable.Xv(), (object) label, (object) num));
      return num;
    }

    /// <summary>
    /// Same list-order chaining as SetCircularNavigation, but Up and Down are cleared, so only
    /// horizontal input moves focus.
    /// </summary>
    public static int SetHorizontalExplicitNavigation(IList<Selectable> selectables, string label, bool force = false)
    {
      if (selectables == null || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
        return 0;
      if (!force && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KeyboardMouse)
        return 0;
      int num = 0;
      for (int i = 0; i < selectables.Count; ++i)
      {
        Selectable selectable = selectables[i];
        if (!((UnityEngine.Object) selectable == (UnityEngine.Object) null) && ((Component) selectable).gameObject.activeInHierarchy && ((Behaviour) selectable).enabled && selectable.IsInteractable())
        {
          Selectable previous = SelectableNavigation.FindNextSelectable(selectables, i, -1);
          Selectable next = SelectableNavigation.FindNextSelectable(selectables, i, 1);
          Navigation navigation = selectable.navigation;
          navigation.mode = Navigation.Mode.Explicit;
          navigation.selectOnLeft = previous;
          navigation.selectOnUp = (Selectable) null;
          navigation.selectOnRight = next;
          navigation.selectOnDown = (Selectable) null;
          selectable.navigation = navigation;
          ++num;
        }
      }
      if (num > 0)
        ModLog.LogNotice(string.Format(StringTable.XW(), (object) label, (object) num));
      return num;
    }

    /// <summary>
    /// Unlike the other setters, this does not check whether an entry is active or interactable;
    /// every non-null entry is cleared.
    /// </summary>
    public static int ResetNavigation(IList<Selectable> selectables, string label, bool force = false)
    {
      if (selectables == null || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
        return 0;
      if (!force && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KeyboardMouse)
        return 0;
      int num = 0;
      for (int i = 0; i < selectables.Count; ++i)
      {
        Selectable selectable = selectables[i];
        if (!((UnityEngine.Object) selectable == (UnityEngine.Object) null))
        {
          Navigation navigation = selectable.navigation;
          // An entry counts as changed only if its mode is not None or any target is set, so
          // repeated calls on already-cleared entries return 0.
          if (navigation.mode != Navigation.Mode.None || !((UnityEngine.Object) navigation.selectOnLeft == (UnityEngine.Object) null) || !((UnityEngine.Object) navigation.selectOnUp == (UnityEngine.Object) null) || !((UnityEngine.Object) navigation.selectOnRight == (UnityEngine.Object) null) || !((UnityEngine.Object) navigation.selectOnDown == (UnityEngine.Object) null))
          {
            navigation.mode = Navigation.Mode.None;
            navigation.selectOnLeft = (Selectable) null;
            navigation.selectOnUp = (Selectable) null;
            navigation.selectOnRight = (Selectable) null;
            navigation.selectOnDown = (Selectable) null;
            selectable.navigation = navigation;
            ++num;
          }
        }
      }
      if (num > 0)
        ModLog.LogNotice(string.Format(StringTable.Xw(), (object) label, (object) num));
      return num;
    }

    /// <summary>
    /// Scans from start + step in direction step (1 or -1) and returns the first usable selectable;
    /// the start index itself is never returned, and null comes back when the scan leaves the list.
    /// </summary>
    private static Selectable FindNextSelectable(IList<Selectable> selectables, int start, int step)
    {
      for (int index = start + step; index >= 0 && index < selectables.Count; index += step)
      {
        Selectable selectable = selectables[index];
        if ((UnityEngine.Object) selectable != (UnityEngine.Object) null && ((Component) selectable).gameObject.activeInHierarchy && ((Behaviour) selectable).enabled && selectable.IsInteractable())
          return selectable;
      }
      return (Selectable) null;
    }

    /// <summary>
    /// Builds a root-first path by prepending each ancestor's name with a string-table separator; a
    /// null target yields fallback text from the table.
    /// </summary>
    private static string GetHierarchyPath(Transform target)
    {
      if ((UnityEngine.Object) target == (UnityEngine.Object) null)
        return StringTable.CachedText289();
      string str = ((UnityEngine.Object) target).name;
      for (Transform transform = target.parent; (UnityEngine.Object) transform != (UnityEngine.Object) null; transform = transform.parent)
        str = ((UnityEngine.Object) transform).name + StringTable.CachedText75() + str;
      return str;
    }

    /// <summary>
    /// Holds the four neighbours between the lookup pass and the write pass of
    /// ApplyExplicitNavigation; a null field means no target in that direction.
    /// </summary>
    private struct NeighborSet
    {
      internal Selectable Left;
      internal Selectable Up;
      internal Selectable Right;
      internal Selectable Down;
    }
  }
}
