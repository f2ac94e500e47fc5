// Stand-in for the game's Assets.Code.UI.Events types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Quirk;
using Assets.Code.UI.Screens;

namespace Assets.Code.UI.Events
{
    /// <summary>
    /// Stand-in for the game's EventActiveInputDeviceChanged.
    /// </summary>
    public class EventActiveInputDeviceChanged
    {
        public InputSystemBhv.InputDevice m_inputDevice;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(InputSystemBhv.InputDevice inputDevice)
        {
            EventActiveInputDeviceChanged evt = new EventActiveInputDeviceChanged();
            evt.m_inputDevice = inputDevice;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventDebugActorAddQuirk.
    /// </summary>
    public class EventDebugActorAddQuirk
    {
        public uint m_ActorGuid;
        public QuirkDefinition m_QuirkDefinition;

        public static void Trigger(uint actorGuid, QuirkDefinition quirkDefinition)
        {
            EventDebugActorAddQuirk evt = new EventDebugActorAddQuirk();
            evt.m_ActorGuid = actorGuid;
            evt.m_QuirkDefinition = quirkDefinition;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventLootToastPresented.
    /// </summary>
    public class EventLootToastPresented
    {
        public IReadOnlyItemInstance m_Item;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Trigger(IReadOnlyItemInstance item)
        {
            EventLootToastPresented evt = new EventLootToastPresented();
            evt.m_Item = item;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventOnUiScreenWidgetToggle.
    /// </summary>
    public class EventOnUiScreenWidgetToggle
    {
        public bool m_opening;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(bool opening)
        {
            EventOnUiScreenWidgetToggle evt = new EventOnUiScreenWidgetToggle();
            evt.m_opening = opening;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventShowKingdomSaveCreate.
    /// </summary>
    public class EventShowKingdomSaveCreate
    {
        public bool m_IsShowing;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(bool isShowing)
        {
            EventShowKingdomSaveCreate evt = new EventShowKingdomSaveCreate();
            evt.m_IsShowing = isShowing;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventShowKingdomSaveSelect.
    /// </summary>
    public class EventShowKingdomSaveSelect
    {
        public bool m_IsShowing;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(bool isShowing)
        {
            EventShowKingdomSaveSelect evt = new EventShowKingdomSaveSelect();
            evt.m_IsShowing = isShowing;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventTestStatusBarChange.
    /// </summary>
    public class EventTestStatusBarChange
    {
        public uint m_ActorGuid;
        public float m_HealthChange;
        public float m_StressChange;

        public static void Trigger(uint actorGuid, float healthChange, float stressChange)
        {
            EventTestStatusBarChange evt = new EventTestStatusBarChange();
            evt.m_ActorGuid = actorGuid;
            evt.m_HealthChange = healthChange;
            evt.m_StressChange = stressChange;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's UserReportingUiBhv.
    /// </summary>
    public class UserReportingUiBhv : MonoBehaviour
    {
        public bool m_isSubmitting;

        public Toggle AttachLogFilesToggle { get; set; }
        public Toggle AttachSaveFilesToggle { get; set; }
        public Dropdown CategoryDropdown { get; set; }
        public object CurrentUserReport { get; set; }
        public InputField DescriptionInput { get; set; }
        public Text ProgressText { get; set; }
        public UserReportingState State { get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public Selectable SubmitButton { get; set; }
        public InputField SummaryInput { get; set; }
        public UserReportScreenWidgetBhv UserReportForm { get; set; }

        public bool IsSubmitting()
        {
            return m_isSubmitting;
        }

        public void BackButtonPressed()
        {
            gameObject.SetActive(false);
        }

        public void CaptureScreenshotButtonPressed()
        {
        }
    }
}
