/*
 * Contains three static helpers tied to the game's DRIVING mode. ContextAnnouncer speaks a context
 * summary for the current screen, resolving input binding labels through the input system.
 * InputActionLogger writes notice-level log lines for UI input callbacks, adding the device,
 * focus, top screen, selected object and component path to each. It logs only while DRIVING mode
 * or the driving store is active. HeroRibbonNavigator remembers one hero ribbon container set by
 * Attach, reads its actor list and pointer index through reflection, and speaks the targeted hero
 * when the target changes. It can also invoke the ribbon's scroll methods, which requires Attach
 * to have run first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AltarAccessibility;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI.Banter;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using HarmonyLib;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Accessibility
{
    /// <summary>
    /// Picks one announcement per call, in priority order: the selling store, then the inventory
    /// with an optional character-sheet hint, then the hint alone, then a generic message.
    /// </summary>
    internal static class ContextAnnouncer
    {
        /// <summary>
        /// Returns false only outside DRIVING mode, leaving the request unhandled. Inside DRIVING
        /// mode every path speaks something and returns true.
        /// </summary>
        public static bool AnnounceContext()
        {
            if (GameModeMgr.CurrentMode != GameModeType.DRIVING)
            {
                return false;
            }

            if (SellingHelper.IsStoreSellingOpen())
            {
                // The first label comes from an input action resolved by GetBindingLabel. The
                // gamepad label comes straight from the binding path in ModConfig. Both labels are
                // spoken together.
                string innBinding = GetBindingLabel(StringTable.Text1434());
                string gamepadBinding = AssetPathLabel.GetLocalizedLabel(
                    ModConfig.InnGamepadXBinding);

                ModLog.LogLabeled(
                    StringTable.CachedText154(),
                    StringTable.Text1435() + innBinding + StringTable.Text1436() + gamepadBinding);
                ScreenReaderService.Say(Loc.Get(
                    StringTable.Text1437(),
                    innBinding,
                    gamepadBinding));
                return true;
            }

            if (SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                CommonUiBhv commonUi = SingletonMonoBehaviour<CommonUiBhv>.Instance;
                UiScreenBhv inventory = commonUi.GetActiveInventoryInstance(false);
                // The hint is computed before the inventory check. It can then either be appended
                // to the inventory announcement or spoken alone if no inventory widget exists.
                string characterSheetText = BuildCharacterSheetFallback(
                    commonUi,
                    inventory);

                // The inventory announcement needs both an active inventory screen and an
                // InventoryUiBhv widget on it. Otherwise control falls through to the hint-only
                // case.
                if (inventory != null &&
                    inventory.GetWidget<InventoryUiBhv>() != null)
                {
                    string innBindingText = GetBindingLabel(StringTable.Text1434());
                    string inventoryBindingText = GetBindingLabel(StringTable.Text1438());

                    string inventoryText = Loc.Get(
                        StringTable.Text1439(),
                        innBindingText,
                        inventoryBindingText);

                    if (!string.IsNullOrEmpty(characterSheetText))
                    {
                        // The hint is joined to the inventory text with CachedText133, so both are
                        // spoken in one Say call.
                        inventoryText += StringTable.CachedText133() + characterSheetText;
                    }

                    ModLog.LogLabeled(
                        StringTable.CachedText154(),
                        StringTable.Text1440() + innBindingText +
                        StringTable.Text1441() + inventoryBindingText);
                    ScreenReaderService.Say(inventoryText);
                    return true;
                }

                if (!string.IsNullOrEmpty(characterSheetText))
                {
                    ModLog.LogLabeled(
                        StringTable.CachedText154(),
                        StringTable.Text1442());
                    ScreenReaderService.Say(characterSheetText);
                    return true;
                }
            }

            // Reached when CommonUiBhv has no instance, or when neither the inventory nor the hint
            // applied.
            ModLog.LogLabeled(
                StringTable.CachedText154(),
                StringTable.Text1443());
            ScreenReaderService.Say(Loc.Get(StringTable.Text1444()));
            return true;
        }

        /// <summary>
        /// Returns a hint naming the configured gamepad binding, or an empty string. The character
        /// sheet must not already be active, a ScreenStackBhv must exist, a store screen must be
        /// active in the hierarchy, and the store or the inventory must sit on top of the screen
        /// stack.
        /// </summary>
        private static string BuildCharacterSheetFallback(
            CommonUiBhv commonUi,
            UiScreenBhv inventory)
        {
            if (commonUi.IsCharacterSheetActive ||
                !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                return string.Empty;
            }

            UiScreenBhv store = commonUi.GetActiveStoreInstance();
            if (store == null || !store.gameObject.activeInHierarchy)
            {
                return string.Empty;
            }

            ScreenStackBhv.ScreenOrderItem topScreen =
                SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            // Rejects a missing top screen, and any top screen that is neither the store nor the
            // inventory. With a null inventory, only the store itself on top passes.
            if (topScreen == null ||
                (topScreen.m_screenObj != store.gameObject &&
                 (inventory == null ||
                  topScreen.m_screenObj != inventory.gameObject)))
            {
                return string.Empty;
            }

            string bindingText = AssetPathLabel.GetLocalizedLabel(ModConfig.InnGamepadXBinding);
            return Loc.Get(StringTable.Text1445(), bindingText);
        }

        /// <summary>
        /// Finds the named action on the input system, picks its binding for the Text1449 group,
        /// and returns the localized label of that binding's effective path, which includes any
        /// override. Each failure step logs an error and returns bindingPath unchanged, so a
        /// readable fallback is always spoken.
        /// </summary>
        internal static string GetBindingLabel(string bindingPath)
        {
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
            {
                ModLog.LogError2(StringTable.Text1446() + bindingPath + StringTable.Text1447());
                return bindingPath;
            }

            InputAction action = SingletonMonoBehaviour<InputSystemBhv>.Instance.GetInputAction(bindingPath);
            if (action == null)
            {
                ModLog.LogError2(StringTable.Text1448() + bindingPath + StringTable.CachedText128());
                return bindingPath;
            }

            // GetBindingIndex takes the group first and the path second. A null path matches any
            // binding in the group, and -1 means no match.
            int bindingIndex = action.GetBindingIndex(StringTable.Text1449(), null);
            if (bindingIndex < 0)
            {
                ModLog.LogError2(StringTable.Text1450() + bindingPath + StringTable.CachedText128());
                return bindingPath;
            }

            string displayText = AssetPathLabel.GetLocalizedLabel(
                action.bindings[bindingIndex].effectivePath);
            if (!string.IsNullOrWhiteSpace(displayText))
            {
                return displayText;
            }

            ModLog.LogError2(StringTable.Text1451() + bindingPath + StringTable.CachedText128());
            return bindingPath;
        }
    }

    /// <summary>
    /// Every public method first checks IsPlayerInputWindow, so outside DRIVING mode or the driving
    /// store these calls log nothing.
    /// </summary>
    internal static class InputActionLogger
    {
        public static void LogSubScreenAction(
            SubScreenCollectionBhv instance,
            string actionName,
            InputActionDelegateValues actionValues,
            string callbackName)
        {
            // Callbacks with none of started, performed or canceled set are skipped as noise.
            if (!IsPlayerInputWindow(actionValues))
            {
                return;
            }

            SmartDebugLog(
                StringTable.Text1452(),
                actionName,
                actionValues,
                instance,
                StringTable.Text1453() + callbackName + StringTable.Text1454() + GetSubScreenCollectionPath(instance));
        }

        public static void LogSubScreenState(
            SubScreenCollectionBhv instance,
            ISubscreenContent activeContent,
            bool restoreFocus)
        {
            if (!IsPlayerInputWindow())
            {
                return;
            }

            // State changes carry no action values. Passing null makes SmartDebugLog print
            // Text1461 instead of the three flags.
            SmartDebugLog(
                StringTable.Text1455(),
                StringTable.Text1456(),
                default(InputActionDelegateValues?),
                instance,
                string.Format(StringTable.Text1457(), restoreFocus, GetContentName(activeContent), GetSubScreenCollectionPath(instance)));
        }

        public static void LogCharacterSheetAction(
            CharacterSheetUiBhv instance,
            string actionName,
            InputActionDelegateValues actionValues,
            string callbackName)
        {
            if (!IsPlayerInputWindow(actionValues))
            {
                return;
            }

            // Each field falls back to CachedText289 for a null instance, so the log line is still
            // written.
            string actorGuid = instance == null
                ? StringTable.CachedText289()
                : instance.ActorGuid.ToString();
            string activeTab = instance == null
                ? StringTable.CachedText289()
                : instance.ActiveTab.ToString();
            string tooltipView = instance == null
                ? StringTable.CachedText289()
                : instance.InTooltipView.ToString();

            SmartDebugLog(
                StringTable.Text555(),
                actionName,
                actionValues,
                instance,
                StringTable.Text1453() + callbackName + StringTable.Text853() + actorGuid +
                StringTable.Text1458() + activeTab +
                StringTable.Text1459() + tooltipView);
        }

        public static void LogComponentAction(
            Component instance,
            string actionName,
            InputActionDelegateValues actionValues,
            string callbackName)
        {
            if (!IsPlayerInputWindow(actionValues))
            {
                return;
            }

            SmartDebugLog(
                StringTable.Text1460(),
                actionName,
                actionValues,
                instance,
                StringTable.Text1453() + callbackName);
        }

        public static void LogStoreAction(
            StoreUiBhv instance,
            string actionName,
            InputActionDelegateValues actionValues,
            string callbackName)
        {
            if (!IsPlayerInputWindow(actionValues))
            {
                return;
            }

            // For store actions the callback name serves as the source and no suffix is added. An
            // empty suffix is left out entirely by SmartDebugLog.
            SmartDebugLog(
                callbackName,
                actionName,
                actionValues,
                instance,
                string.Empty);
        }

        /// <summary>
        /// Requires both the mode check and at least one active phase flag.
        /// </summary>
        private static bool IsPlayerInputWindow(InputActionDelegateValues actionValues)
        {
            return IsPlayerInputWindow() &&
                   (actionValues.m_performed ||
                    actionValues.m_started ||
                    actionValues.m_canceled);
        }

        /// <summary>
        /// True in DRIVING mode, or when a CommonUiBhv instance exists and reports the driving
        /// store active. HasInstance is checked before Instance is read.
        /// </summary>
        private static bool IsPlayerInputWindow()
        {
            return GameModeMgr.CurrentMode == GameModeType.DRIVING ||
                   (SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false) &&
                    SingletonMonoBehaviour<CommonUiBhv>.Instance.IsDrivingStoreActive);
        }

        /// <summary>
        /// Builds one notice line with a fixed field order: source, action, phase flags, device,
        /// focus, top screen, selected object path, component path, then the optional suffix.
        /// </summary>
        private static void SmartDebugLog(
            string source,
            string actionName,
            InputActionDelegateValues? actionValues,
            Component instance,
            string callbackSuffix)
        {
            string actionValueText = actionValues.HasValue
                ? string.Format(
                    StringTable.Text1462(),
                    actionValues.Value.m_started,
                    actionValues.Value.m_performed,
                    actionValues.Value.m_canceled)
                : StringTable.Text1461();
            // The suffix and its separator appear only when callbackSuffix has non-whitespace
            // text.
            string suffix = string.IsNullOrWhiteSpace(callbackSuffix)
                ? string.Empty
                : StringTable.CachedText184() + callbackSuffix;

            string message = StringTable.Text1463() + source +
                             StringTable.Text1464() + actionName +
                             StringTable.CachedText184() + actionValueText +
                             StringTable.Text1465() + GetActiveInputDeviceName() +
                             StringTable.Text1466() + GetFocusedUiName() +
                             StringTable.Text1467() + GetCurrentScreenName() +
                             StringTable.CachedText268() + GetEventSystemObjectPath() +
                             StringTable.Text1468() + GetComponentPath(instance == null ? null : instance.transform) +
                             suffix;
            ModLog.LogNotice(message);
        }

        /// <summary>
        /// Falls back to Text1469 when no input system instance exists; GetFocusedUiName uses the
        /// same fallback.
        /// </summary>
        private static string GetActiveInputDeviceName()
        {
            return !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                ? StringTable.Text1469()
                : SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice.ToString();
        }

        private static string GetFocusedUiName()
        {
            return !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                ? StringTable.Text1469()
                : SingletonMonoBehaviour<InputSystemBhv>.Instance.Focus.ToString();
        }

        /// <summary>
        /// Returns one of three results: Text1470 with no screen stack, CachedText282 when the
        /// stack has no usable top screen, or the top screen object's name otherwise.
        /// </summary>
        private static string GetCurrentScreenName()
        {
            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                return StringTable.Text1470();
            }

            ScreenStackBhv.ScreenOrderItem screen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            return screen == null || screen.m_screenObj == null
                ? StringTable.CachedText282()
                : screen.m_screenObj.name;
        }

        /// <summary>
        /// Returns Text1471 with no current EventSystem, CachedText282 when nothing is selected, or
        /// the selected object's transform path otherwise.
        /// </summary>
        private static string GetEventSystemObjectPath()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return StringTable.Text1471();
            }

            GameObject selectedObject = eventSystem.currentSelectedGameObject;
            return selectedObject == null
                ? StringTable.CachedText282()
                : GetComponentPath(selectedObject.transform);
        }

        private static string GetSubScreenCollectionPath(SubScreenCollectionBhv instance)
        {
            if (instance == null)
            {
                return StringTable.Text1472();
            }

            GameObject activeSubScreen = instance.GetActiveSubScreen();
            return activeSubScreen == null
                ? StringTable.CachedText282()
                : GetComponentPath(activeSubScreen.transform);
        }

        /// <summary>
        /// Returns CachedText289 for null content. Otherwise it returns the runtime type name, and
        /// when the content is a Component it appends Text1473 and the component's transform path.
        /// </summary>
        private static string GetContentName(ISubscreenContent content)
        {
            if (content == null)
            {
                return StringTable.CachedText289();
            }

            Component contentComponent = content as Component;
            return contentComponent == null
                ? content.GetType().Name
                : content.GetType().Name + StringTable.Text1473() + GetComponentPath(contentComponent.transform);
        }

        private static string GetComponentPath(Transform transform)
        {
            return TransformPaths.GetPath(transform);
        }
    }

    /// <summary>
    /// Speaks the hero targeted on the hero ribbon and lets gamepad input drive the ribbon's scroll
    /// methods. All of its state is static and shared by the calls below.
    /// </summary>
    internal static class HeroRibbonNavigator
    {
        /// <summary>
        /// Member handles are looked up by name once, when the type is initialized. A handle is
        /// null if the member is not found, and TryReadTarget and TryInvokeRibbonAction check for
        /// that before using it.
        /// </summary>
        private static readonly FieldInfo ActorsField = AccessTools.Field(
            typeof(HeroRibbonContainerBhv),
            StringTable.Text1490());
        private static readonly FieldInfo PreviousPointerActorIndexField = AccessTools.Field(
            typeof(HeroRibbonContainerBhv),
            StringTable.Text1491());

        /// <summary>
        /// The scroll methods are matched by their (string, InputActionDelegateValues) parameter
        /// list. TryInvokeRibbonAction passes arguments in that order.
        /// </summary>
        private static readonly MethodInfo ScrollToPreviousHeroMethod =
            AccessTools.Method(
                typeof(HeroRibbonContainerBhv),
                StringTable.Text1492(),
                new[] { typeof(string), typeof(InputActionDelegateValues) });
        private static readonly MethodInfo ScrollToNextHeroMethod =
            AccessTools.Method(
                typeof(HeroRibbonContainerBhv),
                StringTable.Text1493(),
                new[] { typeof(string), typeof(InputActionDelegateValues) });
        /// <summary>
        /// Together with lastActorGuidAnnounced, this remembers the last spoken target. The values
        /// -1 and 0 mean nothing has been spoken yet, and Attach and Detach restore them.
        /// </summary>
        private static int lastTargetAnnounced = -1;
        /// <summary>
        /// Set by Attach and cleared only when Detach receives this same container.
        /// TryInvokeRibbonAction acts only on this container.
        /// </summary>
        private static HeroRibbonContainerBhv activeContainer;
        private static uint lastActorGuidAnnounced;

        public static void Attach(HeroRibbonContainerBhv container)
        {
            if (container == null)
            {
                return;
            }

            // A new container replaces any previous one without detaching it, and the
            // duplicate-announcement memory restarts.
            activeContainer = container;
            lastActorGuidAnnounced = 0u;
            lastTargetAnnounced = -1;
            ModLog.LogNotice(
                StringTable.Text1474() +
                GetComponentPath(container.transform));
        }

        public static void Detach(HeroRibbonContainerBhv container)
        {
            // A Detach for a container other than the active one is ignored, so a stale detach
            // cannot clear a newer attachment.
            if (container == null || activeContainer != container)
            {
                return;
            }

            activeContainer = null;
            lastActorGuidAnnounced = 0u;
            lastTargetAnnounced = -1;
            ModLog.LogNotice(StringTable.Text1475());
        }

        public static void HandleRibbonInput(
            HeroRibbonContainerBhv container,
            InputActionDelegateValues actionValues,
            ActorNavigationDirection direction)
        {
            // Only the performed phase announces, so one press speaks once. The gamepad
            // requirement is not applied here.
            if (!actionValues.m_performed ||
                !ShouldAnnounce(container, false))
            {
                return;
            }

            // The source string is used only in log lines, to tell where an announcement came
            // from.
            AnnounceAfterLayout(container, StringTable.Text1476() + direction.ToString());
        }

        /// <summary>
        /// Returns true only when a scroll method was found and ran without throwing. It returns
        /// false when there is no usable container, when the checks in ShouldAnnounce fail, when
        /// the handle is missing, or when the call throws.
        /// </summary>
        public static bool TryInvokeRibbonAction(ActorNavigationDirection direction)
        {
            HeroRibbonContainerBhv container = activeContainer;
            if (!ShouldAnnounce(container, true))
            {
                return false;
            }

            // Any direction other than Previous selects the next-hero method.
            MethodInfo method = direction == ActorNavigationDirection.Previous
                ? ScrollToPreviousHeroMethod
                : ScrollToNextHeroMethod;
            if (method == null)
            {
                ModLog.LogError2(string.Format(StringTable.Text1477(), direction));
                return false;
            }

            string directionName = direction == ActorNavigationDirection.Previous
                ? StringTable.Text576()
                : StringTable.Text575();
            // Arguments in order: performed true, canceled and started false, value 1.
            InputActionDelegateValues values = new InputActionDelegateValues(
                true,
                false,
                false,
                1f,
                StringTable.CachedText350());

            ModLog.LogLabeled(
                direction == ActorNavigationDirection.Previous
                    ? StringTable.Text1479()
                    : StringTable.Text1478(),
                string.Format(StringTable.Text1480(), direction));
            try
            {
                // Exceptions thrown inside the invoked method arrive wrapped in
                // TargetInvocationException and are caught below.
                method.Invoke(container, new object[] { directionName, values });
                return true;
            }
            catch (Exception exception)
            {
                ModLog.LogError2(
                    string.Format(StringTable.Text1481(), direction, exception));
                return false;
            }
        }

        /// <summary>
        /// Allows ribbon handling only when the container is active with ribbons shown, the mode is
        /// DRIVING, and no character sheet, stage-coach sheet, token reference view, tutorial
        /// archive, driving store, hospital or modal layer is in front. When
        /// allowGamepadControllerHint is true, the active device must also be a gamepad.
        /// </summary>
        private static bool ShouldAnnounce(
            HeroRibbonContainerBhv container,
            bool allowGamepadControllerHint)
        {
            if (container == null ||
                container.gameObject == null ||
                !container.gameObject.activeInHierarchy ||
                !container.AreRibbonsActive ||
                GameModeMgr.CurrentMode != GameModeType.DRIVING)
            {
                return false;
            }

            if (allowGamepadControllerHint)
            {
                if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) ||
                    SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice !=
                    InputSystemBhv.InputDevice.Gamepad)
                {
                    return false;
                }
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false) ||
                !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                return false;
            }

            CommonUiBhv commonUi = SingletonMonoBehaviour<CommonUiBhv>.Instance;
            if (commonUi.IsCharacterSheetOpen ||
                commonUi.IsStageCoachSheetActive ||
                commonUi.IsTokenReferenceViewActive ||
                commonUi.IsTutorialArchiveDisplaying ||
                commonUi.IsDrivingStoreActive ||
                commonUi.IsHospitalActive)
            {
                return false;
            }

            ScreenStackBhv screenStack = SingletonMonoBehaviour<ScreenStackBhv>.Instance;
            if (screenStack.GetLayerActive(ScreenStackBhv.Layer.Modal))
            {
                return false;
            }

            ScreenStackBhv.ScreenOrderItem screen =
                screenStack.GetTopMostScreenInstance();
            // True only when the screen stack has no top screen, or the top entry has no object.
            // Any screen on the stack blocks ribbon announcements.
            return screen == null || screen.m_screenObj == null;
        }

        private static void AnnounceAfterLayout(
            HeroRibbonContainerBhv container,
            string source)
        {
            ActorInstance actor;
            int actorIndex;
            if (!TryReadTarget(container, out actor, out actorIndex))
            {
                return;
            }

            // Speech is skipped only when both the actor GUID and the index match the last
            // announcement. The same actor at a new index, or a new actor at the same index, is
            // still spoken.
            if (actor.ActorGuid == lastActorGuidAnnounced &&
                actorIndex == lastTargetAnnounced)
            {
                ModLog.LogNotice(
                    string.Format(
                        StringTable.Text1482(),
                        source,
                        actor.ActorGuid,
                        actorIndex));
                return;
            }

            // A blank announcement leaves the remembered target unchanged, so the next input tries
            // the same target again.
            string announcement = FormatActorSpeech(actor);
            if (string.IsNullOrWhiteSpace(announcement))
            {
                ModLog.LogWarning2(
                    string.Format(StringTable.Text1483(), source, actor.ActorGuid, actor.ActorDataId));
                return;
            }

            // The memory is updated just before speaking, so only targets that were actually
            // spoken count as duplicates.
            lastActorGuidAnnounced = actor.ActorGuid;
            lastTargetAnnounced = actorIndex;
            ModLog.LogNotice(
                string.Format(
                    StringTable.Text1484(),
                    source,
                    actor.ActorGuid,
                    actorIndex,
                    TextSanitizer.ForLog(announcement)));
            ScreenReaderService.Say(announcement);
        }

        /// <summary>
        /// Reads the pointer index first and then the actor list. It fails with a log entry when a
        /// handle is missing, the index is not a boxed int or is negative, the list is missing, or
        /// the index is out of range; for example, index 3 in a 3-item list fails. Reflection
        /// errors are caught and logged as well.
        /// </summary>
        private static bool TryReadTarget(
            HeroRibbonContainerBhv container,
            out ActorInstance actor,
            out int actorIndex)
        {
            actor = null;
            actorIndex = -1;
            if (ActorsField == null || PreviousPointerActorIndexField == null)
            {
                ModLog.LogWarning2(StringTable.Text1485());
                return false;
            }

            try
            {
                object rawValue = PreviousPointerActorIndexField.GetValue(container);
                if (!(rawValue is int))
                {
                    ModLog.LogWarning2(StringTable.Text1486());
                    return false;
                }

                actorIndex = (int)rawValue;
                if (actorIndex < 0)
                {
                    ModLog.LogNotice(
                        string.Format(StringTable.Text1487(), actorIndex));
                    return false;
                }

                List<ActorInstance> actors =
                    ActorsField.GetValue(container) as List<ActorInstance>;
                if (actors == null || actorIndex >= actors.Count)
                {
                    ModLog.LogNotice(
                        string.Format(
                            StringTable.Text1488(),
                            actorIndex,
                            (object)(actors == null ? -1 : actors.Count)));
                    return false;
                }

                actor = actors[actorIndex];
                // A null entry in the list returns false, although actorIndex has already been
                // set.
                return actor != null;
            }
            catch (Exception exception)
            {
                ModLog.LogError2(string.Format(StringTable.Text1489(), exception));
                return false;
            }
        }

        /// <summary>
        /// Returns the class name when the actor name is blank, and the actor name alone when the
        /// class name is blank or equals it ignoring case. Otherwise it joins name and class with
        /// CachedText133. Both parts are sanitized first.
        /// </summary>
        private static string FormatActorSpeech(ActorInstance actor)
        {
            if (actor == null)
            {
                return string.Empty;
            }

            string actorName = TextSanitizer.ForLog(actor.ActorName);
            string className = TextSanitizer.ForLog(ActorDescription.GetClassName(actor));
            if (string.IsNullOrWhiteSpace(actorName))
            {
                return className;
            }

            return string.IsNullOrWhiteSpace(className) ||
                   string.Equals(actorName, className, StringComparison.OrdinalIgnoreCase)
                ? actorName
                : actorName + StringTable.CachedText133() + className;
        }

        private static string GetComponentPath(Transform transform)
        {
            return TransformPaths.GetPath(transform);
        }
    }
}
