// Stand-in for the game's Assets.Code.UI.Widgets types, written from the add-on's callers.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Item.Events;
using Assets.Code.UI;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Mods;
using Assets.Code.UI.Screens;

namespace Assets.Code.UI.Widgets
{
    /// <summary>
    /// Stand-in for the game's BossSelectWidgetBhv.
    /// </summary>
    public class BossSelectWidgetBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenCompleted()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnConfirm()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's CharacterSheetUiBhv.
    /// </summary>
    public class CharacterSheetUiBhv : MonoBehaviour
    {
        /// <summary>
        /// Values the add-on reads.
        /// </summary>
        public enum Tab
        {
            Main,
            Stats,
            COMBAT,
            BonusMoves,
            RELATIONSHIPS,
            Relationships = RELATIONSHIPS,
            COSMETICS
        }

        public readonly Dictionary<Tab, GameObject> m_tabPanels = new Dictionary<Tab, GameObject>();
        private uint m_actorGuid;

        public Tab ActiveTab { get; set; }
        public bool InTooltipView { get; set; }

        public uint ActorGuid
        {
            get { return m_actorGuid; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_actorGuid = value; }
        }

        public GameObject GetTabPanel(Tab tab)
        {
            return m_tabPanels.TryGetValue(tab, out GameObject panel) ? panel : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInputRightPressed(string action, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInputLeftPressed(string action, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenStart()
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseStart()
        {
            gameObject.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ToggleTooltipView()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenCompleted()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelectTab()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Populate()
        {
        }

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
    /// Stand-in for the game's ConfirmationDialogBhv.
    /// </summary>
    public class ConfirmationDialogBhv : MonoBehaviour
    {
        private GameObject m_confirmButton;
        private GameObject m_declineButton;

        private void HandleButtonInput(string buttonName, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Init(string title, string desc, string confirmBtnLabel, string declineBtnLabel)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenStart()
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleOnConfirmPressed(string actionname, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseCompleted()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's DoomResetScreenWidgetBhv.
    /// </summary>
    public class DoomResetScreenWidgetBhv : MonoBehaviour
    {
        private TextMeshProUGUI boss_desc;
        private DataContextBhv m_BossCommitFlavourText;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenStart()
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenCompleted()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseCompleted()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's EnterNodeScreenWidgetBhv.
    /// </summary>
    public class EnterNodeScreenWidgetBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenStart()
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Stand-in for the game's GameOverScreenWidgetBhv.
    /// </summary>
    public class GameOverScreenWidgetBhv : MonoBehaviour
    {
        private DataContextBhv dataContext;
        private GameObject title;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenStart()
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Stand-in for the game's HunterHireScreenWidgetBhv.
    /// </summary>
    public class HunterHireScreenWidgetBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenStart()
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseStart()
        {
            gameObject.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelectHero(int index)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's HunterPosterBhv.
    /// </summary>
    public class HunterPosterBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGameModeEnterStart()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetInteractable()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stand-in for the game's ISubscreenContent.
    /// </summary>
    public interface ISubscreenContent
    {
        GameObject gameObject { get; }
        bool IsAnimating { get; }
        UiScreenState ScreenState { get; }
        string GetScreenName();
        bool IsOpen();
    }

    /// <summary>
    /// Stand-in for the game's InnReplacementScreenWidgetBhv.
    /// </summary>
    public class InnReplacementScreenWidgetBhv : MonoBehaviour
    {
        public bool IsAddingHero { get; set; }
        public uint LastSelectedActorGuid { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenCompleted()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseStart()
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stand-in for the game's InputBindingsWidgetBhv.
    /// </summary>
    public class InputBindingsWidgetBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnKeybindingContainerOpen()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnKeybindingContainerClose()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's InputDeviceHandlingWidgetBhv.
    /// </summary>
    public class InputDeviceHandlingWidgetBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelectionChanged()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's LanguageWidgetBhv.
    /// </summary>
    public class LanguageWidgetBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnLanguageSelectionChanged()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's LootScreenWidgetBhv.
    /// </summary>
    public class LootScreenWidgetBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenCompleted()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's ModImportSaveWidgetBhv.
    /// </summary>
    public class ModImportSaveWidgetBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnCopyButtonPressed()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDeleteProfilePressed(ImportModProfileBhv modProfile)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's ModScreenWidgetBhv.
    /// </summary>
    public class ModScreenWidgetBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenStart()
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnableAllToggle(bool isOn)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDisableAllToggle(bool isOn)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIsReordering(ModItemBhv reorderingItem)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnModItemDrop(ModItemBhv droppedElement)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelReordering()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's NameInputDialogBhv.
    /// </summary>
    public class NameInputDialogBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Init(string title)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenCompleted()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEditNameComplete()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseCompleted()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's PatchNotesWidgetBhv.
    /// </summary>
    public class PatchNotesWidgetBhv : MonoBehaviour
    {
        private TMP_Text m_generalText;
        private string[] m_pageChunks = new string[0];
        private int m_currentPageIndex;

        public bool GetCanGoToPreviousPage()
        {
            return m_currentPageIndex > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TryPreviousPage()
        {
            if (m_currentPageIndex > 0)
            {
                m_currentPageIndex--;
            }
        }
    }

    /// <summary>
    /// Stand-in for the game's ProfileCreationWidgetBhv.
    /// </summary>
    public class ProfileCreationWidgetBhv : MonoBehaviour
    {
        private TMP_InputField m_profileNameInput;
        private Button m_editNameButton;

        public bool IsInputtingText { get; set; }
        public void OnEditNameButtonPressed(string profileName)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Init()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEditNameComplete()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's ProfileSummaryWidgetBhv.
    /// </summary>
    public class ProfileSummaryWidgetBhv : MonoBehaviour
    {
        private DataContextBhv m_dataContextBhv;
        private GameObjectPoolBhv m_achievementsPool;
    }

    /// <summary>
    /// Stand-in for the game's RestWidgetBhv.
    /// </summary>
    public class RestWidgetBhv : MonoBehaviour
    {
        public readonly List<RestItemSlotBhv> m_targets = new List<RestItemSlotBhv>();
        public int m_maxTargets = 1;
        public InventoryItemBhv m_stagingItem;

        public bool CanAddTarget(RestItemSlotBhv slot)
        {
            return slot != null && !IsTargetted(slot) && m_targets.Count < m_maxTargets;
        }

        public bool IsTargetted(RestItemSlotBhv slot)
        {
            return m_targets.Contains(slot);
        }

        public InventoryItemBhv TryGetStagingItem()
        {
            return m_stagingItem;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTarget(RestItemSlotBhv target)
        {
            if (IsTargetted(target))
            {
                m_targets.Remove(target);
            }
            else if (CanAddTarget(target))
            {
                m_targets.Add(target);
            }
        }

        /// <summary>
        /// Uses the staged item once every target is picked; tells whether it was applied.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AttemptApplyItem()
        {
            bool applied = m_stagingItem != null && m_targets.Count >= m_maxTargets;
            if (applied)
            {
                m_stagingItem = null;
                m_targets.Clear();
            }

            return applied;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LockStagedItem()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEventInventoryItemSelected(EventInventoryItemSelected evt)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearSlots()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's ResultsScoreUIWidgetBhv.
    /// </summary>
    public class ResultsScoreUIWidgetBhv : MonoBehaviour
    {
        private DataContextBhv dataContext;
        private List<GameObject> scoreLabels = new List<GameObject>();

        public void SelectFirstScoreLabel()
        {
            if (scoreLabels.Count > 0)
            {
                UnityEngine.EventSystems.EventSystem.current?.SetSelectedGameObject(scoreLabels[0]);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator PlayScoreCoroutine()
        {
            yield break;
        }
    }

    /// <summary>
    /// Stand-in for the game's SiegeResultsWidgetBhv.
    /// </summary>
    public class SiegeResultsWidgetBhv : MonoBehaviour
    {
        private UiScreenBhv m_uiScreen;
        private DataContextBhv m_dataContext;
        private LootInventoryItemContainerBhv m_lootItemContainer;
        private Button m_continue;
        private Button m_takeAll;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenCompleted()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseCompleted()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's SkillLoadoutWidgetBhv.
    /// </summary>
    public class SkillLoadoutWidgetBhv : MonoBehaviour
    {
        public bool IsInputtingText { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenStart()
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RepopulateLoadouts()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseStart()
        {
            gameObject.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSaveLoadout()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnAddLoadoutButton()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDeleteLoadoutButton(LoadoutSelectBhv loadoutSelect)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's SubScreenBiomeChoiceBhv.
    /// </summary>
    public class SubScreenBiomeChoiceBhv : SubScreenElementBhv
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSelectedBiome()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnFinishedOpening()
        {
            base.OnFinishedOpening();
        }
    }

    /// <summary>
    /// Stand-in for the game's SubScreenButtonBhv.
    /// </summary>
    public class SubScreenButtonBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's SubScreenCollectionBhv.
    /// </summary>
    public class SubScreenCollectionBhv : MonoBehaviour
    {
        public GameObject m_activeSubScreen;

        public bool IsToggleable { get; set; }

        public GameObject GetActiveSubScreen()
        {
            return m_activeSubScreen;
        }

        public bool HasAnySubScreensOpen(bool includeAnimating)
        {
            return m_activeSubScreen != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnableButtons()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HideButtons(List<GameObject> exceptions)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ToggleSubScreenElement(ISubscreenContent element)
        {
            bool opening = element != null && element.gameObject != m_activeSubScreen;
            m_activeSubScreen = opening ? element.gameObject : null;
            return opening;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandlePanelChange(int direction)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDisable()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInputPanelRight(string actionName, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInputPanelLeft(string actionName, InputActionDelegateValues values)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's SubScreenElementBhv.
    /// </summary>
    public class SubScreenElementBhv : UiScreenBhv, ISubscreenContent
    {
        public string m_lockedString;
        public string m_screenName;
        public bool m_isUnlocked;

        public bool IsAnimating { get; set; }
        public bool IsBlockingScreenClose { get; set; }

        public bool IsOpen()
        {
            return ScreenState == UiScreenState.OPENED;
        }

        public string GetLockedString()
        {
            return m_lockedString;
        }

        public string GetScreenName()
        {
            return m_screenName;
        }

        public bool IsUnlocked()
        {
            return m_isUnlocked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnFinishedOpening()
        {
            base.OnFinishedOpening();
        }
    }

    /// <summary>
    /// Stand-in for the game's SubScreenInnEndRunBhv.
    /// </summary>
    public class SubScreenInnEndRunBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenPushed(UiScreenPushParams pushParams)
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnFinishedOpening()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEndRunInput(string actionName, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEndRun()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's SubScreenRelationshipMatrixBhv.
    /// </summary>
    public class SubScreenRelationshipMatrixBhv : SubScreenElementBhv
    {
        public uint ActiveActorGuid { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenPushed()
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SwitchToHero()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's TokenGlossaryWidgetBhv.
    /// </summary>
    public class TokenGlossaryWidgetBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's TorchCompletionWidgetBhv.
    /// </summary>
    public class TorchCompletionWidgetBhv : MonoBehaviour
    {
        private List<GameObject> m_BossFlames = new List<GameObject>();
        private List<GameObject> m_TaskRows = new List<GameObject>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenStart()
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenCompleted()
        {
        }
    }

}
