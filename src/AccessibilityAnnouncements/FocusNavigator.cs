/*
 * Makes a tooltip atlas test widget usable by keyboard and screen reader. When the widget is
 * bound, the code reads the scene's private cell roots, sprite label and sprite asset by
 * reflection. It adds NativeTextMarker wrappers to the cell children and the label, then links
 * every eligible Selectable under the widget into one vertical ring of explicit navigation. The
 * original Navigation of each Selectable is stored the first time it changes, and is put back on
 * screen entry, on a switch away from keyboard and mouse, and on reset. The expected call order is
 * CaptureSelection before the widget opens, then BindWidget, then RefreshFocus and OnTabChanged
 * while bound, and ExitScreen on close, which restores focus to the captured control. All state is
 * static and shared, so one widget is bound at a time, and binding a different one resets the old
 * one first.
 */
using System.Reflection;

using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.Inputs;
using Assets.Code.Events;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Events;
using Dd2Accessibility.Localization;

using TMPro;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using HarmonyLib;

using Accessibility;
using Accessibility.ScreenNavigation;

using Diagnostics;

using App.Text;

using SR = Dd2Accessibility.Services.ScreenReaderService;

using Loc = Dd2Accessibility.Localization.Loc;

using System.Collections.Generic;

using System;

namespace AccessibilityAnnouncements
{
    internal static class FocusNavigator
    {
        /// <summary>
        /// Priority passed with the input-device listener registration in AttachListener.
        /// </summary>
        private const int ListenerPriority = -1000;

        /// <summary>
        /// Reflection handle for the widget field named by StringTable.aKr that holds its
        /// TooltipAtlasTestScene. The lookup can yield null, and ReadAtlasScene checks for that
        /// before reading.
        /// </summary>
        private static readonly FieldInfo AtlasSceneField =
            AccessTools.Field (typeof (DebugTooltipTestScreenWidgetBhv),
                               StringTable.aKr ());

        /// <summary>
        /// The four cell root handles are read in TryWrapAtlas, and each direct child of each root
        /// gets a SlotContent wrapper; a null handle makes ReadField report and return null.
        /// </summary>
        private static readonly FieldInfo ThirdCellRootField =
            AccessTools.Field (typeof (TooltipAtlasTestScene),
                               StringTable.aKc ());

        private static readonly FieldInfo FirstCellRootField =
            AccessTools.Field (typeof (TooltipAtlasTestScene),
                               StringTable.aKb ());

        private static readonly FieldInfo SecondCellRootField =
            AccessTools.Field (typeof (TooltipAtlasTestScene),
                               StringTable.aKC ());

        private static readonly FieldInfo FourthCellRootField =
            AccessTools.Field (typeof (TooltipAtlasTestScene),
                               StringTable.aKD ());

        /// <summary>
        /// Label whose GameObject receives the Navigable sprite wrapper that OnMove drives.
        /// </summary>
        private static readonly FieldInfo SpriteLabelField =
            AccessTools.Field (typeof (TooltipAtlasTestScene),
                               StringTable.aKd ());

        /// <summary>
        /// Sprite asset whose spriteCharacterTable supplies the names stored in SpriteNames.
        /// </summary>
        private static readonly FieldInfo SpriteAssetField =
            AccessTools.Field (typeof (TooltipAtlasTestScene),
                               StringTable.aKE ());

        // Исходная навигация изменённых Selectable, чтобы восстановить её при очистке.
        private static readonly Dictionary<Selectable, Navigation> OriginalNavigation =
            new Dictionary<Selectable, Navigation> ();

        // Добавленные обертки; удаляются вместе с созданными ими Selectable.
        private static readonly List<NativeTextMarker> Wrappers = new List<NativeTextMarker> ();

        // Имена спрайтов атласа в порядке таблицы спрайтов.
        private static readonly List<string> SpriteNames = new List<string> ();

        /// <summary>
        /// Non-null while a widget is bound; CollectCandidates searches only beneath it, and
        /// OnInputDeviceChanged ignores events while it is null.
        /// </summary>
        private static DebugTooltipTestScreenWidgetBhv boundWidget;

        /// <summary>
        /// Scene read from boundWidget; IsBoundScene and OnTabChanged compare against it by
        /// reference, so calls for any other scene instance do nothing.
        /// </summary>
        private static TooltipAtlasTestScene atlasScene;

        /// <summary>
        /// Nearest UiScreenBhv above the widget; EnterScreen and ExitScreen act only for this
        /// instance, and HasScreenClickBinding requires it as the click target.
        /// </summary>
        private static UiScreenBhv ownerScreen;

        /// <summary>
        /// Written by CaptureSelection and moved into returnSelection by BindWidget, which then
        /// clears it, so one capture serves at most one bind.
        /// </summary>
        private static Selectable pendingSelection;

        /// <summary>
        /// Screen object that held pendingSelection at capture time; it travels with
        /// pendingSelection into returnScreen.
        /// </summary>
        private static GameObject pendingScreen;

        /// <summary>
        /// Control to focus again after ExitScreen, used only if its screen object is still
        /// topmost.
        /// </summary>
        private static Selectable returnSelection;

        /// <summary>
        /// Screen object that held returnSelection; RestoreFocusAfterExit compares it with the
        /// current top screen to decide whether returnSelection may be reused.
        /// </summary>
        private static GameObject returnScreen;

        /// <summary>
        /// Last preferred button that received focus; SelectInitialTarget returns to it while it is
        /// still a usable candidate.
        /// </summary>
        private static Selectable lastFocused;

        /// <summary>
        /// Wrapper on the sprite label; OnMove reacts only when the wrapper passed in is this same
        /// instance.
        /// </summary>
        private static NativeTextMarker spriteWrapper;

        /// <summary>
        /// Position in SpriteNames currently shown on spriteWrapper; OnMove keeps it within
        /// 0..SpriteNames.Count-1, and wrapping or removal sets it back to 0.
        /// </summary>
        private static int spriteIndex;

        /// <summary>
        /// Guards AttachListener and DetachListener so the handler is registered at most once and
        /// removed only when registered.
        /// </summary>
        private static bool listenerAttached;

        /// <summary>
        /// Records the focused control on the topmost screen so that a later BindWidget can return
        /// to it. With non-keyboard input it returns silently; any other failure is logged and
        /// spoken through ReportFailure.
        /// </summary>
        public static void CaptureSelection ()
        {
            // Cleared first so that a skipped or failed capture leaves nothing older for
            // BindWidget to adopt.
            pendingSelection = null;
            pendingScreen = null;

            if (! IsKeyboardMouseActive ()) {
                return;
            }

            EventSystem eventSystem = EventSystem.current;

            if (eventSystem == null ||
                eventSystem.currentSelectedGameObject == null ||
                ! ScreenStackBhv.HasInstance (false)) {
                ReportFailure (StringTable.aeo ());

                return;
            }

            ScreenStackBhv.ScreenOrderItem topScreen =
                ScreenStackBhv.Instance.GetTopMostScreenInstance ();

            // The selected object may be a child of its Selectable, such as a text object, so the
            // nearest Selectable above it, inactive ones included, is used.
            Selectable selected =
                eventSystem.currentSelectedGameObject.GetComponentInParent<Selectable>
                    (true);

            // A selection that is not usable or lies outside the topmost screen's object belongs
            // to another layer and is not recorded.
            if (topScreen == null ||
                topScreen.m_screenObj == null ||
                ! IsUsable (selected) ||
                ! IsSameOrChild (selected.gameObject,
                                 topScreen.m_screenObj)) {
                ReportFailure (StringTable.aeP ());

                return;
            }

            pendingSelection = selected;
            pendingScreen = topScreen.m_screenObj;

            ModLog.LogNotice (StringTable.ajX () +
                              GetPath (selected.transform) +
                              StringTable.OG () +
                              topScreen.m_screenObj.name);
        }

        /// <summary>
        /// Binding a different widget resets the previous one first; binding the same instance
        /// again skips that reset. A missing scene or owner screen, or a failed TryWrapAtlas, ends
        /// in Reset, so no partial state outlives a failed bind.
        /// </summary>
        public static void BindWidget (DebugTooltipTestScreenWidgetBhv widget)
        {
            if (widget == null) {
                ReportFailure (StringTable.aaB ());

                return;
            }

            if (boundWidget != null && ! ReferenceEquals (boundWidget, widget)) {
                Reset ();
            }

            boundWidget = widget;

            atlasScene = ReadAtlasScene (widget);
            ownerScreen = widget.GetComponentInParent<UiScreenBhv> (true);
            // The pending capture becomes the return target and is cleared, even if the bind fails
            // below.
            returnSelection = pendingSelection;
            returnScreen = pendingScreen;
            pendingSelection = null;
            pendingScreen = null;

            if (atlasScene == null || ownerScreen == null) {
                ReportFailure (StringTable.ajx ());
                Reset ();

                return;
            }

            // TryWrapAtlas fails when any reflected value is missing or the sprite table has no
            // usable names; Reset then removes any wrappers it already added.
            if (! TryWrapAtlas (atlasScene))
            {
                Reset ();

                return;
            }

            ScreenTextSnapshot.LogHierarchy (StringTable.ajY (),
                                             widget.gameObject);

            AttachListener ();

            // Selectables that the wrappers added stay enabled only while keyboard and mouse are
            // active; otherwise IsUsable rejects them and they drop out of every candidate list.
            SetWrapperSelectablesEnabled (IsKeyboardMouseActive ());

            // With keyboard and mouse active, the ring is built at once and focus moves onto it
            // unless the selection is already inside a target.
            if (IsKeyboardMouseActive ()) {
                ChainNavigation (StringTable.aeR (), null, null);
            }

            ModLog.LogNotice (StringTable.ajy () +
                              GetPath (ownerScreen.transform));
        }

        /// <summary>
        /// Returns the Selectables of the reward items in the bound scene and restores any
        /// navigation they had before chaining. RefreshFocus takes such a list and passes it to
        /// ChainNavigation as the excluded set. An unbound scene yields an empty list.
        /// </summary>
        public static List<Selectable> CollectSelectables (TooltipAtlasTestScene scene)
        {
            List<Selectable> rewardSelectables = new List<Selectable>();

            if (! IsBoundScene (scene)) {
                return rewardSelectables;
            }

            UninteractableRewardItemBhv[] rewards =
                scene.GetComponentsInChildren<UninteractableRewardItemBhv> (true);

            // Null reward entries and reward items without a Selectable are skipped and do not
            // count.
            for (int index = 0; index < rewards.Length; index++) {
                Selectable selectable =
                    rewards [index] == null ?
                        null :
                        rewards [index].GetComponentInChildren<Selectable> (true);

                if (selectable == null) {
                    continue;
                }

                rewardSelectables.Add (selectable);
                // RestoreNavigation also drops the stored entry, so later RestoreAllNavigation
                // calls leave this Selectable alone.
                RestoreNavigation (selectable);
            }

            ModLog.LogNotice (String.Format (StringTable.ajZ (),
                                             rewardSelectables.Count));

            return rewardSelectables;
        }

        /// <summary>
        /// Rebuilds the ring without the given reward Selectables and prefers the filter control as
        /// the focus target. The hierarchy is logged even when input is not keyboard and mouse, but
        /// navigation changes only under keyboard and mouse.
        /// </summary>
        public static void RefreshFocus (TooltipAtlasTestScene scene,
                                         InventoryFilterBhv filter,
                                         List<Selectable> rewardSelectables)
        {
            if (! IsBoundScene (scene)) {
                return;
            }

            ScreenTextSnapshot.LogHierarchy (StringTable.ajz (),
                                             scene.gameObject);

            if (! IsKeyboardMouseActive ()) {
                return;
            }

            Selectable filterSelectable =
                filter == null ?
                    null :
                    filter.GetComponentInChildren<Selectable> (true);

            // Taken before ChainNavigation so that AnnounceIfStillSelected can tell whether focus
            // was on the filter both before and after the rechain.
            GameObject previousSelection =
                EventSystem.current == null ?
                    null :
                    EventSystem.current.currentSelectedGameObject;

            ChainNavigation (StringTable.uZ (),
                             rewardSelectables,
                             filterSelectable);

            // Speaks the filter only when focus stayed on it; in that case ChainNavigation left
            // the selection unchanged.
            AnnounceIfStillSelected (filterSelectable,
                                     previousSelection,
                                     StringTable.uZ ());
        }

        /// <summary>
        /// Handles a tab switch only for tab groups inside the bound scene. It re-enables the
        /// wrappers, keeps the current control as lastFocused if it is a preferred button, rechains
        /// with that control preferred, and speaks it again if focus stayed on it.
        /// </summary>
        public static void OnTabChanged (TabGroupBhv tabGroup)
        {
            if (tabGroup == null ||
                atlasScene == null ||
                ! ReferenceEquals (tabGroup.GetComponentInParent<TooltipAtlasTestScene> (true),
                                   atlasScene)) {
                return;
            }

            ScreenTextSnapshot.LogHierarchy (StringTable.aKA (),
                                             atlasScene.gameObject);

            if (! IsKeyboardMouseActive ()) {
                return;
            }

            // Enabled before candidates are gathered, because IsUsable rejects disabled
            // Selectables and would leave the wrappers out of the ring.
            SetWrapperSelectablesEnabled (true);

            Selectable current =
                EventSystem.current == null ||
                    EventSystem.current.currentSelectedGameObject == null ?
                        null :
                        EventSystem.current.currentSelectedGameObject.GetComponentInParent<Selectable> (true);

            // Only preferred buttons become lastFocused, so filter, reward, skill and wrapper
            // controls never become the return point of SelectInitialTarget.
            if (IsPreferred (current)
               ) {
                lastFocused = current;
            }

            GameObject previousSelection =
                EventSystem.current == null ?
                    null :
                    EventSystem.current.currentSelectedGameObject;

            ChainNavigation (StringTable.aKa (),
                             null,
                             current);

            AnnounceIfStillSelected (current,
                                     previousSelection,
                                     StringTable.aKa ());
        }

        /// <summary>
        /// Returns true only for the owner screen. It undoes the chained navigation, removes the
        /// listener and destroys the wrappers, but keeps boundWidget, atlasScene, ownerScreen and
        /// the return selection; any other screen returns false and changes nothing.
        /// </summary>
        public static bool EnterScreen (UiScreenBhv screen)
        {
            if (screen == null ||
                ownerScreen == null ||
                ! ReferenceEquals (screen,
                                   ownerScreen)) {
                return false;
            }

            // Navigation is written back before the wrappers go; RemoveWrappers then also
            // deselects a wrapper that has focus before destroying it.
            RestoreAllNavigation ();
            DetachListener ();

            RemoveWrappers ();

            ModLog.LogNotice (StringTable.aKB () +
                              GetPath (screen.transform));

            return true;
        }

        /// <summary>
        /// Acts only when the owner screen is reported as closed. It then resets all bound state
        /// and restores focus to the control captured before binding.
        /// </summary>
        public static void ExitScreen (UiScreenBhv screen, bool closed)
        {
            if (! closed ||
                screen == null ||
                ownerScreen == null ||
                ! ReferenceEquals (screen,
                                   ownerScreen)) {
                return;
            }

            // Local copies are needed because Reset sets returnSelection and returnScreen to null.
            Selectable selection =
                returnSelection;

            GameObject screenObject =
                returnScreen;

            Reset ();

            RestoreFocusAfterExit (selection,
                                   screenObject);
        }

        /// <summary>
        /// True when the target is the bound widget's object or lies anywhere beneath it, and the
        /// owner screen is still active in the hierarchy.
        /// </summary>
        public static bool IsWithinWidget (GameObject target)
        {
            return target != null &&
                   boundWidget != null &&
                   ownerScreen != null &&
                   ownerScreen.gameObject.activeInHierarchy &&
                   IsSameOrChild (target,
                                  boundWidget.gameObject);
        }

        /// <summary>
        /// Scans only the serialized (persistent) onClick entries, so listeners added at runtime
        /// through AddListener are not seen. A button matches when an entry calls the method named
        /// by StringTable.Ud on ownerScreen itself.
        /// </summary>
        internal static bool HasScreenClickBinding (Button button)
        {
            if (button == null || ownerScreen == null) {
                return false;
            }

            for (int index = 0;
                 index < button.onClick.GetPersistentEventCount ();
                 index++) {
                if (String.Equals (button.onClick.GetPersistentMethodName (index),
                                   StringTable.Ud (),
                                   StringComparison.Ordinal) &&
                    ReferenceEquals (button.onClick.GetPersistentTarget (index),
                                     ownerScreen)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each of the six reflected values must be present, and the first missing one returns
        /// false after ReadField has already reported it. Cell children are then wrapped, the
        /// non-blank sprite names are collected in table order, and the label gets a Navigable
        /// wrapper that starts on the first name.
        /// </summary>
        private static bool TryWrapAtlas (TooltipAtlasTestScene scene)
        {
            Transform firstRoot =
                ReadField<Transform> (FirstCellRootField,
                                      scene,
                                      StringTable.aKb ());

            if (firstRoot == null) {
                return false;
            }

            Transform secondRoot =
                ReadField<Transform> (SecondCellRootField,
                                      scene,
                                      StringTable.aKC ());

            if (secondRoot == null) {
                return false;
            }

            Transform thirdRoot =
                ReadField<Transform> (ThirdCellRootField,
                                      scene,
                                      StringTable.aKc ());

            if (thirdRoot == null) {
                return false;
            }

            Transform fourthRoot =
                ReadField<Transform> (FourthCellRootField,
                                      scene,
                                      StringTable.aKD ());

            if (fourthRoot == null) {
                return false;
            }

            TextMeshProUGUI spriteLabel =
                ReadField<TextMeshProUGUI> (SpriteLabelField,
                                            scene,
                                            StringTable.aKd ());

            if (spriteLabel == null) {
                return false;
            }

            TMP_SpriteAsset spriteAsset =
                ReadField<TMP_SpriteAsset> (SpriteAssetField,
                                            scene,
                                            StringTable.aKE ());

            if (spriteAsset == null) {
                return false;
            }

            // Failed child wraps are skipped and only lower the logged count; they never fail the
            // whole step.
            int wrappedCount = 0;
            wrappedCount += WrapChildren (firstRoot);
            wrappedCount += WrapChildren (secondRoot);
            wrappedCount += WrapChildren (thirdRoot);
            wrappedCount += WrapChildren (fourthRoot);

            SpriteNames.Clear ();

            IReadOnlyList<TMP_SpriteCharacter> spriteCharacters =
                spriteAsset.spriteCharacterTable;

            for (int index = 0;
                 index < spriteCharacters.Count;
                 index++) {
                // Null entries become empty and blank names are dropped, so SpriteNames indices
                // can differ from table indices: a table of null, "a", " ", "b" gives SpriteNames
                // "a", "b".
                string spriteName =
                    spriteCharacters [index] == null ? String.Empty : spriteCharacters [index].name;

                if (! String.IsNullOrWhiteSpace (spriteName)) {
                    SpriteNames.Add (spriteName);
                }
            }

            // Returning false here leaves the cell wrappers in place; BindWidget's Reset removes
            // them.
            if (SpriteNames.Count == 0) {
                ReportFailure (StringTable.aKe ());

                return false;
            }

            // The label starts on SpriteNames[0], which matches spriteIndex being set to 0 below.
            if (! TryAddWrapper (spriteLabel.gameObject,
                                 ElementKind.Navigable,
                                 SpriteNames [0],
                                 out spriteWrapper)) {
                return false;
            }

            spriteIndex = 0;

            ModLog.LogNotice (String.Format (StringTable.aKF (),
                                             wrappedCount,
                                             SpriteNames.Count));

            return true;
        }

        /// <summary>
        /// Wraps only the direct children of root, not deeper descendants, with empty SlotContent
        /// text. It returns how many wraps succeeded. A child that already carries a
        /// NativeTextMarker fails, is reported and is skipped.
        /// </summary>
        private static int WrapChildren (Transform root)
        {
            int wrappedCount = 0;

            for (int index = 0;
                 index < root.childCount;
                 index++) {
                Transform child = root.GetChild (index);

                if (child == null ||
                    ! TryAddWrapper (child.gameObject,
                                     ElementKind.SlotContent,
                                     String.Empty,
                                     out _)) {
                    continue;
                }

                wrappedCount++;
            }

            return wrappedCount;
        }

        /// <summary>
        /// Refuses a null or already wrapped target. A Selectable already on the target is reused;
        /// otherwise one is added and marked as owned. If the marker cannot be added, an owned
        /// Selectable is destroyed again, so nothing is half-added. Each success is appended to
        /// Wrappers for later removal.
        /// </summary>
        private static bool TryAddWrapper (GameObject target,
                                           ElementKind kind,
                                           string text,
                                           out NativeTextMarker wrapper)
        {
            wrapper = null;

            if (target == null ||
                target.GetComponent<NativeTextMarker> () != null) {
                ReportFailure (StringTable.aKf ());

                return false;
            }

            Selectable selectable =
                target.GetComponent<Selectable> ();

            // True exactly when this call adds the Selectable; only such Selectables are toggled
            // by SetWrapperSelectablesEnabled and destroyed by RemoveWrappers.
            bool ownsSelectable =
                selectable == null;

            if (ownsSelectable) {
                selectable =
                    target.AddComponent<Selectable> ();

                if (selectable == null) {
                    ReportFailure (StringTable.aKG ());

                    return false;
                }

                Navigation navigation =
                    selectable.navigation;

                // Mode None keeps the new Selectable out of automatic navigation; only the
                // explicit links set by ChainNavigation lead to it.
                navigation.mode = Navigation.Mode.None;
                selectable.navigation = navigation;
            }

            wrapper =
                target.AddComponent<NativeTextMarker> ();

            if (wrapper == null) {
                if (ownsSelectable) {
                    UnityEngine.Object.Destroy (selectable);
                }

                ReportFailure (StringTable.aKg ());

                return false;
            }

            // Ownership is stored on the wrapper and read back later through OwnsSelectable.
            wrapper.Configure (kind,
                       text,
                       ownsSelectable);

            Wrappers.Add (wrapper);

            return true;
        }

        /// <summary>
        /// Changes only Selectables that the wrappers added; Selectables that were already on the
        /// target objects keep their enabled state.
        /// </summary>
        private static void SetWrapperSelectablesEnabled (bool enabled)
        {
            for (int index = 0;
                 index < Wrappers.Count;
                 index++) {
                NativeTextMarker wrapper =
                    Wrappers [index];

                if (wrapper == null ||
                    ! wrapper.OwnsSelectable) {
                    continue;
                }

                Selectable selectable =
                    wrapper.GetComponent<Selectable> ();

                if (selectable == null) {
                    continue;
                }

                selectable.enabled = enabled;
            }
        }

        /// <summary>
        /// GetComponentInParent includes the object itself, so this is true when focus is on a
        /// wrapper's object or on any child of one.
        /// </summary>
        private static bool IsWrapperSelected ()
        {
            return EventSystem.current != null &&
                   EventSystem.current.currentSelectedGameObject != null &&
                   EventSystem.current.currentSelectedGameObject.GetComponentInParent<NativeTextMarker> (true) !=
                       null;
        }

        /// <summary>
        /// Picks a focus target from all candidates with no exclusions, returning to lastFocused if
        /// it is still a usable candidate and otherwise using PickPreferred. OnInputDeviceChanged
        /// calls it after disabling the added Selectables, so those fail IsUsable and focus moves
        /// off the wrappers.
        /// </summary>
        private static void SelectInitialTarget (string reason)
        {
            EventSystem eventSystem =
                EventSystem.current;

            if (eventSystem == null) {
                ReportFailure (StringTable.aKH () +
                               reason);

                return;
            }

            List<Selectable> candidates =
                CollectCandidates (null);

            Selectable target =
                IsUsable (lastFocused) &&
                candidates.Contains (lastFocused) ?
                    lastFocused :
                    PickPreferred (candidates);

            if (! IsUsable (target)) {
                ReportFailure (StringTable.aKh () +
                               reason);

                return;
            }

            ModLog.LogNotice (StringTable.aKI () +
                              reason +
                              StringTable.CachedText261 () +
                              GetPath (target.transform));

            // Kept so that a later call returns to this same control.
            lastFocused =
                target;

            eventSystem.SetSelectedGameObject (target.gameObject);
        }

        /// <summary>
        /// Clears the selection first when it is on a wrapper, so the EventSystem is not left
        /// pointing at a component being destroyed. Each wrapper's Selectable gets its stored
        /// navigation back, owned Selectables and the markers are destroyed, and the sprite state
        /// is emptied.
        /// </summary>
        private static void RemoveWrappers ()
        {
            if (IsWrapperSelected () &&
                EventSystem.current != null) {
                EventSystem.current
                           .SetSelectedGameObject (null);
            }

            for (int index = 0;
                 index < Wrappers.Count;
                 index++) {
                NativeTextMarker wrapper =
                    Wrappers [index];

                if (wrapper == null) {
                    continue;
                }

                Selectable selectable =
                    wrapper.GetComponent<Selectable> ();

                // Runs for reused Selectables as well, putting back the navigation that
                // ChainNavigation replaced.
                RestoreNavigation (selectable);

                if (wrapper.OwnsSelectable &&
                    selectable != null) {
                    UnityEngine.Object.Destroy (selectable);
                }

                UnityEngine.Object.Destroy (wrapper);
            }

            // The lists are cleared only after the loop; Unity's Destroy takes effect at the end
            // of the frame, so the components can still be read during the loop.
            Wrappers.Clear ();
            SpriteNames.Clear ();

            spriteWrapper =
                null;

            spriteIndex = 0;
        }

        /// <summary>
        /// Links all candidates into a vertical ring in candidate order. With targets A, B, C,
        /// index 0 gets up = targets[(0-1+3)%3] = C and down = B, and C gets down =
        /// targets[(2+1)%3] = A. Focus is then moved only if the current selection lies outside
        /// every target.
        /// </summary>
        private static void ChainNavigation (string reason,
                                             List<Selectable> excluded,
                                             Selectable preferred)
        {
            List<Selectable> targets =
                CollectCandidates (excluded);

            // With no candidates, nothing is chained or moved; the failure is only reported.
            if (targets.Count == 0) {
                ReportFailure (StringTable.aeW () +
                               reason);

                return;
            }

            for (int index = 0;
                 index < targets.Count;
                 index++) {
                Selectable target =
                    targets [index];

                // The first stored value is kept, so rechaining never replaces the original with
                // an already chained one.
                RememberNavigation (target);

                Navigation navigation =
                    target.navigation;

                navigation.mode = Navigation.Mode.Explicit;
                // The ring comes from the explicit links, so built-in wrap-around is not needed.
                navigation.wrapAround = false;

                navigation.selectOnUp =
                    targets [(index - 1 + targets.Count) %
                             targets.Count];

                navigation.selectOnDown =
                    targets [(index + 1) %
                             targets.Count];

                // Left and right get no target, so the chain moves only up and down.
                navigation.selectOnLeft =
                    null;

                navigation.selectOnRight =
                    null;

                target.navigation = navigation;
            }

            EventSystem eventSystem =
                EventSystem.current;

            GameObject selected =
                eventSystem == null ?
                    null :
                    eventSystem.currentSelectedGameObject;

            // A selection already on a target, or inside one, stays where it is and is only
            // logged.
            if (selected != null &&
                ContainsTarget (targets,
                                selected)) {
                ModLog.LogNotice (StringTable.aKi () +
                                  reason +
                                  StringTable.CachedText261 () +
                                  GetPath (selected.transform));

                return;
            }

            // The preferred control is used only if it is usable and in the ring; otherwise
            // PickPreferred picks the first preferred button, or else the first target.
            Selectable focusTarget =
                IsUsable (preferred) &&
                targets.Contains (preferred) ?
                    preferred :
                    PickPreferred (targets);

            if (eventSystem == null ||
                ! IsUsable (focusTarget)) {
                ReportFailure (StringTable.aeX () +
                               reason);

                return;
            }

            ModLog.LogNotice (StringTable.aKJ () +
                              reason +
                              StringTable.CachedText261 () +
                              GetPath (focusTarget.transform));

            // Only preferred buttons become lastFocused, in the same way as OnTabChanged.
            if (IsPreferred (focusTarget)) {
                lastFocused =
                    focusTarget;
            }

            eventSystem.SetSelectedGameObject (focusTarget.gameObject);
        }

        /// <summary>
        /// Speaks the target only if both the selection taken earlier and the current selection are
        /// the target or lie inside it, and its text from ElementTextResolver is not blank. Blank
        /// text is reported instead of spoken.
        /// </summary>
        private static void AnnounceIfStillSelected (Selectable target,
                                                     GameObject previousSelection,
                                                     string reason)
        {
            EventSystem eventSystem =
                EventSystem.current;

            if (! IsUsable (target) ||
                previousSelection == null ||
                ! IsSameOrChild (previousSelection,
                                 target.gameObject) ||
                eventSystem == null ||
                eventSystem.currentSelectedGameObject == null ||
                ! IsSameOrChild (eventSystem.currentSelectedGameObject,
                                 target.gameObject)) {
                return;
            }

            string text =
                ElementTextResolver.GetElementSpeech (target.gameObject);

            if (String.IsNullOrWhiteSpace (text)) {
                ReportFailure (StringTable.aKj () +
                               reason);

                return;
            }

            ModLog.LogNotice (StringTable.aKK () +
                              reason +
                              StringTable.CachedText261 () +
                              GetPath (target.transform) +
                              StringTable.CachedText251 () +
                              text +
                              StringTable.CachedText252 ());

            SR.Say (text);
        }

        /// <summary>
        /// Returns active descendants of the bound widget in the order GetComponentsInChildren
        /// gives them, and that order becomes the ring order. Excluded, unusable and non-candidate
        /// Selectables are left out. With no bound widget, the list is empty.
        /// </summary>
        private static List<Selectable> CollectCandidates (List<Selectable> excluded)
        {
            List<Selectable> candidates =
                new List<Selectable> ();

            if (boundWidget == null) {
                return candidates;
            }

            // A set gives fast lookup; duplicates in excluded collapse, so the logged excluded
            // count counts distinct entries.
            HashSet<Selectable> excludedSet =
                excluded == null ?
                    new HashSet<Selectable> () :
                    new HashSet<Selectable> (excluded);

            Selectable [] selectables =
                boundWidget.GetComponentsInChildren<Selectable> (false);

            for (int index = 0;
                 index < selectables.Length;
                 index++) {
                Selectable selectable =
                    selectables [index];

                if (excludedSet.Contains (selectable) ||
                    ! IsUsable (selectable) ||
                    ! IsCandidate (selectable)) {
                    continue;
                }

                candidates.Add (selectable);
            }

            ModLog.LogNotice (String.Format (StringTable.aKk (),
                                             candidates.Count,
                                             excludedSet.Count));

            return candidates;
        }

        /// <summary>
        /// Any Selectable under a filter, reward item, skill button or wrapper qualifies. Otherwise
        /// only a Button qualifies: either one bound to the owner screen's click method, or one
        /// inside an atlas scene with no persistent listeners and readable, non-blank text. Nothing
        /// qualifies while atlasScene is null.
        /// </summary>
        private static bool IsCandidate (Selectable selectable)
        {
            if (selectable == null ||
                atlasScene == null) {
                return false;
            }

            if (selectable.GetComponentInParent<InventoryFilterBhv> (true) !=
                    null ||
                selectable.GetComponentInParent<UninteractableRewardItemBhv> (true) !=
                    null ||
                selectable.GetComponentInParent<CharacterSheetSkillButtonBhv> (true) !=
                    null ||
                selectable.GetComponentInParent<NativeTextMarker> (true) !=
                    null) {
                return true;
            }

            if (! (selectable is Button button)) {
                return false;
            }

            if (HasScreenClickBinding (button)) {
                return true;
            }

            return button.GetComponentInParent<TooltipAtlasTestScene> (true) !=
                       null &&
                   button.onClick.GetPersistentEventCount () <= 0 &&
                   SelectableTextReader.TryReadSelectableText (button.gameObject,
                                                               out string text) &&
                   ! String.IsNullOrWhiteSpace (text);
        }

        /// <summary>
        /// Returns the first preferred button in list order, otherwise the first candidate, and
        /// null for an empty list.
        /// </summary>
        private static Selectable PickPreferred (List<Selectable> candidates)
        {
            for (int index = 0;
                 index < candidates.Count;
                 index++) {
                Selectable candidate =
                    candidates [index];

                if (IsPreferred (candidate)) {
                    return candidate;
                }
            }

            return candidates.Count > 0 ? candidates [0] : null;
        }

        /// <summary>
        /// A preferred control is a plain Button with readable, non-blank text that is not under a
        /// filter, reward item or skill button and is not bound to the screen's click method.
        /// </summary>
        private static bool IsPreferred (Selectable selectable)
        {
            return selectable is Button button &&
                   button.GetComponentInParent<InventoryFilterBhv> (true) ==
                       null &&
                   button.GetComponentInParent<UninteractableRewardItemBhv> (true) ==
                       null &&
                   button.GetComponentInParent<CharacterSheetSkillButtonBhv> (true) ==
                       null &&
                   ! HasScreenClickBinding (button) &&
                   SelectableTextReader.TryReadSelectableText (button.gameObject,
                                                               out string text) &&
                   ! String.IsNullOrWhiteSpace (text);
        }

        /// <summary>
        /// Matches when the candidate is a target's object or lies beneath one, which covers a
        /// selection that sits on a child of a Selectable.
        /// </summary>
        private static bool ContainsTarget (List<Selectable> targets,
                                            GameObject candidate)
        {
            for (int index = 0;
                 index < targets.Count;
                 index++) {
                if (IsSameOrChild (candidate,
                                   targets [index].gameObject)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stores only the first Navigation seen for each Selectable; later calls do nothing.
        /// </summary>
        private static void RememberNavigation (Selectable selectable)
        {
            if (selectable == null ||
                OriginalNavigation.ContainsKey (selectable)) {
                return;
            }

            OriginalNavigation.Add (selectable,
                                    selectable.navigation);
        }

        /// <summary>
        /// Puts the stored value back and forgets it; a Selectable with no stored value is left
        /// unchanged.
        /// </summary>
        private static void RestoreNavigation (Selectable selectable)
        {
            if (selectable == null ||
                ! OriginalNavigation.TryGetValue (selectable,
                                                  out Navigation navigation)) {
                return;
            }

            selectable.navigation =
                navigation;

            OriginalNavigation.Remove (selectable);
        }

        /// <summary>
        /// Writes every stored value back without removing the entries. A later RememberNavigation
        /// therefore keeps these originals across device switches until Reset clears the map.
        /// Destroyed Selectables compare equal to null under Unity's equality and are skipped, but
        /// the logged count still includes them.
        /// </summary>
        private static void RestoreAllNavigation ()
        {
            foreach (KeyValuePair<Selectable, Navigation> entry in OriginalNavigation)
            {
                if (entry.Key == null) {
                    continue;
                }

                entry.Key.navigation =
                    entry.Value;
            }

            ModLog.LogNotice (String.Format (StringTable.aKL (),
                                             OriginalNavigation.Count));
        }

        /// <summary>
        /// Leaving keyboard and mouse puts the original navigation back, disables the added
        /// Selectables and, if a wrapper had focus, moves focus to another candidate. Returning to
        /// keyboard and mouse enables the wrappers again and rebuilds the ring.
        /// </summary>
        private static void OnInputDeviceChanged (EventActiveInputDeviceChanged deviceEvent)
        {
            if (boundWidget == null ||
                deviceEvent == null) {
                return;
            }

            if (deviceEvent.m_inputDevice !=
                    InputSystemBhv.InputDevice.KeyboardMouse) {
                // Read before the wrappers are disabled, because afterwards focus would still rest
                // on a Selectable that IsUsable rejects.
                bool wrapperWasSelected =
                    IsWrapperSelected ();

                RestoreAllNavigation ();
                SetWrapperSelectablesEnabled (false);

                if (wrapperWasSelected) {
                    SelectInitialTarget (StringTable.aKl ());
                }

                return;
            }

            SetWrapperSelectablesEnabled (true);

            ChainNavigation (StringTable.aev (),
                             null,
                             null);
        }

        /// <summary>
        /// Registers OnInputDeviceChanged once; later calls return at once while the flag is set.
        /// </summary>
        private static void AttachListener ()
        {
            if (listenerAttached) {
                return;
            }

            EventManager.AddListener<EventActiveInputDeviceChanged> (OnInputDeviceChanged,
                                                                     false,
                                                                     ListenerPriority);

            listenerAttached = true;
        }

        /// <summary>
        /// Removes the handler only if AttachListener registered it, then clears the flag so it can
        /// be attached again.
        /// </summary>
        private static void DetachListener ()
        {
            if (! listenerAttached) {
                return;
            }

            EventManager.RemoveListener<EventActiveInputDeviceChanged> (OnInputDeviceChanged);

            listenerAttached = false;
        }

        /// <summary>
        /// Steps through the sprite names with left and right, only for the sprite wrapper while it
        /// has focus under keyboard and mouse. The index is clamped rather than wrapped: with three
        /// names at index 2, Right gives Clamp(3, 0, 2) = 2, so the last name is shown and spoken
        /// again.
        /// </summary>
        internal static void OnMove (NativeTextMarker wrapper,
                                     AxisEventData axisEvent)
        {
            // && binds tighter than ||, so this returns on a null event or on any direction other
            // than left or right.
            if (axisEvent == null ||
                axisEvent.moveDir != MoveDirection.Left &&
                axisEvent.moveDir != MoveDirection.Right) {
                return;
            }

            if (! IsKeyboardMouseActive () ||
                atlasScene == null ||
                spriteWrapper == null ||
                ! ReferenceEquals (wrapper, spriteWrapper) ||
                SpriteNames.Count == 0 ||
                EventSystem.current == null ||
                EventSystem.current.currentSelectedGameObject == null ||
                ! IsSameOrChild (EventSystem.current.currentSelectedGameObject,
                                 spriteWrapper.gameObject)) {
                return;
            }

            spriteIndex =
                Mathf.Clamp (spriteIndex +
                             (axisEvent.moveDir ==
                                  MoveDirection.Right ?
                                  1 :
                                  -1),
                             0,
                             SpriteNames.Count - 1);

            string spriteName =
                SpriteNames [spriteIndex];

            // The label text changes before the log and the speech, so both match what is shown.
            spriteWrapper.SetNativeText (spriteName);

            ModLog.LogLabeled (StringTable.Text528 (),
                               String.Format (StringTable.aKM (),
                                              axisEvent.moveDir,
                                              spriteIndex,
                                              spriteName));

            SR.Say (spriteName);
        }

        /// <summary>
        /// Returns null when the field handle or the widget is missing, when the value is not a
        /// TooltipAtlasTestScene, or when GetValue throws. These cases are only logged and not
        /// spoken; BindWidget reports the missing scene itself.
        /// </summary>
        private static TooltipAtlasTestScene ReadAtlasScene (DebugTooltipTestScreenWidgetBhv widget)
        {
            if (AtlasSceneField == null ||
                widget == null) {
                ModLog.LogError2 (StringTable.aKm ());

                return null;
            }

            try {
                return
                    AtlasSceneField.GetValue (widget) as
                    TooltipAtlasTestScene;
            } catch (Exception exception) {
                ModLog.LogWarning2 (StringTable.aKN () +
                                    exception.GetType ().Name +
                                    StringTable.CachedText229 () +
                                    exception.Message);

                return null;
            }
        }

        /// <summary>
        /// Reads one reflected field of the scene as type T; label appears only in log messages. A
        /// missing handle or scene, or a null value, is reported through ReportFailure; an
        /// exception is logged as an error and the same failure phrase is spoken.
        /// </summary>
        private static
        T ReadField<T> (FieldInfo field,
                        TooltipAtlasTestScene scene,
                        string label)
            where T : class
        {
            if (field == null ||
                scene == null) {
                ReportFailure (StringTable.aKn () +
                               label);

                return null;
            }

            try {
                // The as cast turns a value of another type into null, which is then reported the
                // same as an unset field.
                T value = field.GetValue (scene) as T;

                if (value == null) {
                    ReportFailure (StringTable.aKO () +
                                   label);
                }

                return value;
            } catch (Exception exception) {
                ModLog.LogError2 (StringTable.aKo () +
                                  label +
                                  StringTable.CachedText228 () +
                                  exception.GetType ().Name +
                                  StringTable.CachedText229 () +
                                  exception.Message);

                SR.Say (Loc.Get (StringTable.Text476 ()));

                return null;
            }
        }

        /// <summary>
        /// True only for the exact scene instance that was bound, and only while its owner screen
        /// is known.
        /// </summary>
        private static bool IsBoundScene (TooltipAtlasTestScene scene)
        {
            return scene != null &&
                   atlasScene != null &&
                   ReferenceEquals (scene, atlasScene) &&
                   ownerScreen != null;
        }

        /// <summary>
        /// Navigation is restored while the originals are still stored; the listener and wrappers
        /// are removed next, and only then is the map cleared, dropping entries for Selectables no
        /// longer tracked. The pending capture is left alone; BindWidget clears it itself.
        /// </summary>
        private static void Reset ()
        {
            RestoreAllNavigation ();
            DetachListener ();
            RemoveWrappers ();

            OriginalNavigation.Clear ();
            boundWidget = null;
            atlasScene = null;
            ownerScreen = null;
            returnSelection = null;
            returnScreen = null;
            lastFocused = null;
        }

        /// <summary>
        /// Runs only under keyboard and mouse. A usable selection already on the top screen is
        /// kept. Otherwise the saved control is selected if its screen object is still topmost and
        /// it lies under it; failing that, an options menu on top gets its first control focused,
        /// and any other case is reported with a message that depends on whether the screen
        /// matched.
        /// </summary>
        private static void RestoreFocusAfterExit (Selectable selection,
                                                   GameObject screenObject)
        {
            if (! IsKeyboardMouseActive ()) {
                return;
            }

            EventSystem eventSystem =
                EventSystem.current;

            if (eventSystem == null ||
                ! ScreenStackBhv.HasInstance (false)) {
                ReportFailure (StringTable.aFc ());

                return;
            }

            ScreenStackBhv.ScreenOrderItem topScreen =
                ScreenStackBhv.Instance.GetTopMostScreenInstance ();

            if (topScreen == null ||
                topScreen.m_screenObj == null) {
                // An empty screen stack is only logged, with no speech.
                ModLog.LogNotice (StringTable.aKP ());

                return;
            }

            GameObject selectedObject =
                eventSystem.currentSelectedGameObject;

            Selectable current =
                selectedObject == null ?
                    null :
                    selectedObject.GetComponentInParent<Selectable> (true);

            if (IsUsable (current) &&
                IsSameOrChild (current.gameObject,
                               topScreen.m_screenObj)) {
                ModLog.LogNotice (StringTable.aKp () +
                                  GetPath (current.transform));

                return;
            }

            // Unity's == on GameObjects compares instances, so a different screen object with the
            // same content does not count as the same screen.
            bool sameScreen =
                screenObject != null &&
                topScreen.m_screenObj == screenObject;

            if (sameScreen &&
                IsUsable (selection) &&
                IsSameOrChild (selection.gameObject,
                               topScreen.m_screenObj)) {
                ModLog.LogNotice (StringTable.aKQ () +
                                  GetPath (selection.transform));

                eventSystem.SetSelectedGameObject (selection.gameObject);

                return;
            }

            OptionsMenuUiBhv optionsMenu =
                topScreen.m_screenObj.GetComponent<OptionsMenuUiBhv> ();

            if (optionsMenu != null) {
                ModLog.LogWarning2 (StringTable.aKq ());

                OptionsMenuFocuser.FocusFirstOptionControl (optionsMenu);

                return;
            }

            ReportFailure (sameScreen ?
                               StringTable.aFf () :
                               StringTable.aFF ());
        }

        /// <summary>
        /// False when no InputSystemBhv instance exists, so every keyboard-only branch is skipped.
        /// </summary>
        private static bool IsKeyboardMouseActive ()
        {
            return InputSystemBhv.HasInstance (false) &&
                   InputSystemBhv.Instance.ActiveInputDevice ==
                       InputSystemBhv.InputDevice.KeyboardMouse;
        }

        /// <summary>
        /// Rejects a null or destroyed Selectable, a disabled component, an inactive hierarchy and
        /// a non-interactable control; the wrapper toggling relies on the enabled check.
        /// </summary>
        private static bool IsUsable (Selectable selectable)
        {
            return selectable != null &&
                   selectable.enabled &&
                   selectable.gameObject.activeInHierarchy &&
                   selectable.IsInteractable ();
        }

        /// <summary>
        /// Transform.IsChildOf checks descendants at any depth, so a deeply nested candidate also
        /// counts.
        /// </summary>
        private static bool IsSameOrChild (GameObject candidate,
                                           GameObject root)
        {
            return candidate != null &&
                   root != null &&
                   (candidate == root ||
                    candidate.transform.IsChildOf (root.transform));
        }

        /// <summary>
        /// The detail goes only to the log; the user always hears the same localized phrase,
        /// whatever the cause.
        /// </summary>
        private static void ReportFailure (string detail)
        {
            ModLog.LogWarning2 (StringTable.aKR () +
                                detail);

            SR.Say (Loc.Get (StringTable.Text476 ()));
        }

        /// <summary>
        /// Builds the path from the root down by putting each parent's name and the separator from
        /// StringTable.CachedText75 in front. For C under B under A, the result is A, separator, B,
        /// separator, C. A null target returns the fixed string from StringTable.CachedText289.
        /// </summary>
        private static string GetPath (Transform target)
        {
            if (target == null) {
                return StringTable.CachedText289 ();
            }

            string path = target.name;

            for (Transform parent = target.parent;
                 parent != null;
                 parent = parent.parent) {
                path = parent.name +
                       StringTable.CachedText75 () +
                       path;
            }

            return path;
        }
    }
}
