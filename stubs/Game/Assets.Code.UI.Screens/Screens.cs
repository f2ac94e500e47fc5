// Stand-in for the game's Assets.Code.UI.Screens types, written from the add-on's callers.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Quirk;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Options;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;

namespace Assets.Code.UI.Screens
{
    /// <summary>
    /// Stand-in for the game's UiScreenState.
    /// </summary>
    public enum UiScreenState
    {
        CLOSED,
        OPENED,
        Open = OPENED,
        Shown = OPENED,
        Active = OPENED,
        ANIMATED_IN = OPENED,
        HIDING
    }

    /// <summary>
    /// Stand-in for the game's AltarClassSubScreenBhv.
    /// </summary>
    public class AltarClassSubScreenBhv : SubScreenElementBhv
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator InitializeProgressTracks()
        {
            yield break;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnScreenPopped()
        {
            base.OnScreenPopped();
        }
    }

    /// <summary>
    /// Stand-in for the game's AltarCosmeticSubScreenBhv.
    /// </summary>
    public class AltarCosmeticSubScreenBhv : SubScreenElementBhv
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenPushed(UiScreenPushParams pushParams)
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnScreenPopped()
        {
            base.OnScreenPopped();
        }
    }

    /// <summary>
    /// Stand-in for the game's AltarGeneralSubScreenBhv.
    /// </summary>
    public class AltarGeneralSubScreenBhv : SubScreenElementBhv
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenPushed(UiScreenPushParams pushParams)
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnScreenPopped()
        {
            base.OnScreenPopped();
        }
    }

    /// <summary>
    /// Stand-in for the game's AltarItemRewardButtonBhv.
    /// </summary>
    public class AltarItemRewardButtonBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's AltarItemSubScreenBhv.
    /// </summary>
    public class AltarItemSubScreenBhv : SubScreenElementBhv
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenPushed(UiScreenPushParams pushParams)
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayRewardPresentation(string itemId)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnScreenPopped()
        {
            base.OnScreenPopped();
        }
    }

    /// <summary>
    /// Stand-in for the game's AltarMemorySubScreenBhv.
    /// </summary>
    public class AltarMemorySubScreenBhv : SubScreenElementBhv
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenPushed(UiScreenPushParams pushParams)
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnScreenPopped()
        {
            base.OnScreenPopped();
        }
    }

    /// <summary>
    /// Stand-in for the game's CreditsScreenWidgetBhv.
    /// </summary>
    public class CreditsScreenWidgetBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's DebugSceneTraverserUiBhv.
    /// </summary>
    public class DebugSceneTraverserUiBhv : MonoBehaviour
    {
        private Button selected;
        private TMP_Text title;
        private TMP_Text goButton;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenPushed()
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Up()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowError(string msg)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnFinishedClosing()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's DebugTooltipTestScreenWidgetBhv.
    /// </summary>
    public class DebugTooltipTestScreenWidgetBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's HospitalScreenBhv.
    /// </summary>
    public class HospitalScreenBhv : SubScreenElementBhv
    {
        private ActorInstance m_selectedActor;
        private DataContextBhv m_dataInstance;
        private Transform m_quirkButtons;
        private Transform m_layeredQuirkList;
        private List<QuirkInstance> m_quirkListDataInstances = new List<QuirkInstance>();
        private List<QuirkInstance> m_dataHeaderBhv = new List<QuirkInstance>();
        private Button m_removeDiseaseButton;
        private Button m_selectedQuirkButton;
        private Button m_diseaseValueHeader;
        private Button m_quirkValueHeader;
        private StoreUiBhv m_storeScreen;

        private void InputAction_ChangeBodyScreen(string actionName, InputActionDelegateValues values)
        {
        }

        private IEnumerator InputAction_MouseOverPatientList()
        {
            yield break;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenPushed()
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnHealingOpen()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnQuirksOpen()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnStoreOpen()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's InnStoreUiBhv.
    /// </summary>
    public class InnStoreUiBhv : SubScreenElementBhv
    {
        public StoreInventoryItemContainerBhv ItemContainerBhv { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnScreenPopped()
        {
            base.OnScreenPopped();
        }
    }

    /// <summary>
    /// Stand-in for the game's InnUpgradeSkillsBhv.
    /// </summary>
    public class InnUpgradeSkillsBhv : MonoBehaviour
    {
        private GameObject _focusedUpgradeSkillButton;
        public bool m_isClassSelectExpanded;

        public uint ActiveActorGuid { get; set; }
        public int NumSelectedSkills { get; set; }
        public UiScreenState ScreenState { get; set; }

        public readonly HashSet<string> m_skillsSelectedForUnlock = new HashSet<string>();
        public readonly HashSet<string> m_skillsSelectedForUpgrade = new HashSet<string>();

        public bool IsSkillSelectedForUnlock(ActorInstance actorInstance, string skillId)
        {
            return m_skillsSelectedForUnlock.Contains(skillId);
        }

        public bool IsSkillSelectedForUpgrade(ActorInstance actorInstance, string skillId)
        {
            return m_skillsSelectedForUpgrade.Contains(skillId);
        }

        /// <summary>
        /// A performed press opens or closes the class list.
        /// </summary>
        private void ReceiveInput(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                m_isClassSelectExpanded = !m_isClassSelectExpanded;
            }
        }

        private bool GetClassSelectExpanded()
        {
            return m_isClassSelectExpanded;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnFinishedOpening()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseStart()
        {
            gameObject.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelectPath()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's InventoryUiBhv.
    /// </summary>
    public class InventoryUiBhv : MonoBehaviour
    {
        public InventoryFilterBhv CurrentFilter { get; set; }
        public PlayerInventoryItemContainerBhv ItemContainerBhv { get; set; }

        public void SelectFirstItem(bool immediate)
        {
            PlayerInventoryItemBhv first = ItemContainerBhv == null ? null : ItemContainerBhv.GetElement(0);
            if (first != null)
            {
                EventSystem.current?.SetSelectedGameObject(first.gameObject);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenCompleted()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleFilterChagned()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's MainMenuUiScreenBhv.
    /// </summary>
    public class MainMenuUiScreenBhv : MonoBehaviour
    {
        private List<Selectable> m_menuObjects = new List<Selectable>();
        private GameObject m_campaignMenuButton;
        private GameObject m_friendsListButton;

        public bool IsPlayingOpenTimeline { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnReturnFromKingdomMainMenu()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show()
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowNextMainMenuSection()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnOpenTimeline()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSkipMainMenuIntro()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshNewGameAndContinue()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnConfessionButtonPressed()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnConfessionBackPressed()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnModConfessionButtonPressed()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnModConfessionBackPressed()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's OptionsMenuUiBhv.
    /// </summary>
    public class OptionsMenuUiBhv : MonoBehaviour
    {
        public class OptionsTab
        {
            public Button m_button;
            public GameObject m_firstSelected;
            public OptionsValue.OptionGroup m_group;
            public GameObject m_page;
        }

        private TMP_InputField m_numberInputField;
        private Transform m_controlsContainer;
        private List<OptionsTab> m_tabs = new List<OptionsTab>();
        private List<Transform> m_resetButtons = new List<Transform>();

        private void TryUnbindControl(Selectable control)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSceneTraverserButton()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEditorPrefPartyBuilderButton()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnFinishedOpening()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenPopped()
        {
            gameObject.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleTabButtonClick(int buttonIndex)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GoBack()
        {
            gameObject.SetActive(false);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnFilterTextChanged()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's PartyBrowserBhv.
    /// </summary>
    public class PartyBrowserBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInputSelectLeftPressed(string action, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInputSelectRightPressed(string action, InputActionDelegateValues values)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's ScreenStackBhv.
    /// </summary>
    public class ScreenStackBhv : SingletonMonoBehaviour<ScreenStackBhv>
    {
        /// <summary>
        /// One screen on the stack and the layer it sits in.
        /// </summary>
        public class ScreenOrderItem
        {
            public GameObject m_screenObj;
            public Layer m_layer;
        }

        /// <summary>
        /// Screen layers the add-on reads.
        /// </summary>
        public enum Layer
        {
            DIALOGUE,
            MESSAGE_BOX,
            Modal,
            TOP,
            TOP_PRIORITY
        }

        /// <summary>
        /// The open screens, bottom first.
        /// </summary>
        public readonly List<ScreenOrderItem> m_screens = new List<ScreenOrderItem>();

        public bool IsPlayerControlRestricted { get; set; }

        public void Clear()
        {
            m_screens.Clear();
        }

        public bool GetLayerActive(Layer layer)
        {
            return m_screens.Exists(item => item.m_layer == layer);
        }

        public ScreenOrderItem GetTopMostScreenInstance()
        {
            return m_screens.Count == 0 ? null : m_screens[m_screens.Count - 1];
        }

        public T PeekScreen<T>()
        {
            ScreenOrderItem top = GetTopMostScreenInstance();
            return top == null || top.m_screenObj == null ? default : top.m_screenObj.GetComponent<T>();
        }
    }

    /// <summary>
    /// Stand-in for the game's StageCoachConfigUiBhv.
    /// </summary>
    public class StageCoachConfigUiBhv : MonoBehaviour
    {
        public bool IsEditable { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnFinishedOpening()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenPopped()
        {
            gameObject.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandlePrevFilter(InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleNextFilter(InputActionDelegateValues values)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's StoreUiBhv.
    /// </summary>
    public class StoreUiBhv : MonoBehaviour
    {
        public StoreInventoryItemContainerBhv ItemContainerBhv { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseStart()
        {
            gameObject.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseCompleted()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleShowTorchTooltip(string actionName, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInputShowMinimap(string actionName, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenStart()
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Stand-in for the game's SubScreenBiomeResultsBhv.
    /// </summary>
    public class SubScreenBiomeResultsBhv : UiScreenBhv
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenPushed(UiScreenPushParams pushParams)
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Stand-in for the game's TextBasedEditorPrefsGroup.
    /// </summary>
    public class TextBasedEditorPrefsGroup
    {
        public readonly List<TextBasedEditorPrefsBaseType> m_members = new List<TextBasedEditorPrefsBaseType>();

        public List<TextBasedEditorPrefsBaseType> GetMembers()
        {
            return m_members;
        }
    }

    /// <summary>
    /// Stand-in for the game's TraversableGameObjectUiElement.
    /// </summary>
    public class TraversableGameObjectUiElement : MonoBehaviour
    {
        private TMP_Text title;
        private GameObject stateMarker;
        private Button selectButton;
        private Button context;
        private GameObject indicator;

        /// <summary>
        /// Flips the traversed object's active state, which the state marker shows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ToggleActiveState()
        {
            stateMarker.SetActive(!stateMarker.activeSelf);
        }
    }

    /// <summary>
    /// Stand-in for the game's UiScreenBhv.
    /// </summary>
    public class UiScreenBhv : MonoBehaviour
    {
        private GameObject m_OwnerScreen;
        private GameObject m_firstSelectedGameObject;
        public GameObject SelectObject;

        public LightweightEvent<UiScreenBhv> OnOpened { get; } = new LightweightEvent<UiScreenBhv>();
        public UiScreenState ScreenState { get; set; }

        public T GetWidget<T>()
        {
            return GetComponentInChildren<T>(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnFinishedOpening()
        {
            ScreenState = UiScreenState.OPENED;
            OnOpened.Invoke(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnFinishedClosing()
        {
            ScreenState = UiScreenState.CLOSED;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnScreenPopped()
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stand-in for the game's UiScreenPushParams.
    /// </summary>
    public class UiScreenPushParams
    {
    }

    /// <summary>
    /// Stand-in for the game's UserReportScreenWidgetBhv.
    /// </summary>
    public class UserReportScreenWidgetBhv : MonoBehaviour
    {
    }
}
