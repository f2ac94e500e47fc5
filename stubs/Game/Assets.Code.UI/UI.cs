// Stand-in for the game's Assets.Code.UI types, written from the add-on's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Boss;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Loot;
using Assets.Code.Map.Generation;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;

namespace Assets.Code.UI
{
    /// <summary>
    /// Stand-in for the game's BattleState.
    /// </summary>
    public enum BattleState
    {
        IN_TURN_SELECT
    }

    /// <summary>
    /// Stand-in for the game's RandomIdentifier.
    /// </summary>
    public enum RandomIdentifier
    {
        COMBAT,
        COMBAT_DEBUG,
        QUIRK_RANDOM
    }

    /// <summary>
    /// Stand-in for the game's ActorPathSelectBhv.
    /// </summary>
    public class ActorPathSelectBhv : MonoBehaviour
    {
        public string PathId { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's AltarClassHeroBhv.
    /// </summary>
    public class AltarClassHeroBhv : AltarProgressTrackBaseBhv
    {
    }

    /// <summary>
    /// Stand-in for the game's AltarCollectionSubscreenBhv.
    /// </summary>
    public class AltarCollectionSubscreenBhv : SubScreenElementBhv
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator PopulateItems()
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
    /// Stand-in for the game's AltarGeneralObjectBhv.
    /// </summary>
    public class AltarGeneralObjectBhv : AltarProgressTrackBaseBhv
    {
    }

    /// <summary>
    /// Stand-in for the game's AltarMemoryActorBhv.
    /// </summary>
    public class AltarMemoryActorBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's AltarMemoryBhv.
    /// </summary>
    public class AltarMemoryBhv : MonoBehaviour
    {
        public bool CanReroll { get; set; }

        public void SetRerollHeld(bool isHeld)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelectMemory()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's AltarMemorySelectionPanelBhv.
    /// </summary>
    public class AltarMemorySelectionPanelBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Open()
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OpenReroll()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's AltarOfHopeUiBhv.
    /// </summary>
    public class AltarOfHopeUiBhv : MonoBehaviour
    {
        public void SetInputEmbarkHeld(bool isHeld)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's AltarOptionsSubscreenBhv.
    /// </summary>
    public class AltarOptionsSubscreenBhv : SubScreenElementBhv
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenPushed(UiScreenPushParams pushParams)
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Stand-in for the game's AltarProgressTrackBaseBhv.
    /// </summary>
    public class AltarProgressTrackBaseBhv : MonoBehaviour
    {
        public Selectable m_button;

        public Selectable GetButton()
        {
            return m_button;
        }
    }

    /// <summary>
    /// Stand-in for the game's BattleInfoUiBhv.
    /// </summary>
    public class BattleInfoUiBhv : MonoBehaviour
    {
        /// <summary>
        /// The last button input the screen received.
        /// </summary>
        public InputActionDelegateValues LastButtonInput { get; private set; }

        private void HandleButtonInput(string actionName, InputActionDelegateValues values)
        {
            LastButtonInput = values;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddInitListeners()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveListeners()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's CharacterSheetActorTitleUiBhv.
    /// </summary>
    public class CharacterSheetActorTitleUiBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Populate()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's CharacterSheetCosmeticButtonBhv.
    /// </summary>
    public class CharacterSheetCosmeticButtonBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelect(BaseEventData eventData)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's CharacterSheetQuirkBhv.
    /// </summary>
    public class CharacterSheetQuirkBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's CharacterSheetRelationshipActorUiBhv.
    /// </summary>
    public class CharacterSheetRelationshipActorUiBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelect(BaseEventData eventData)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's CharacterSheetSkillButtonBhv.
    /// </summary>
    public class CharacterSheetSkillButtonBhv : MonoBehaviour
    {
        public bool m_isValid;

        public uint ActorGuid { get; set; }
        public ActorInstance ActorInstance { get; set; }
        public bool Selected { get; set; }
        public string SkillId { get; set; }

        public bool GetIsValid()
        {
            return m_isValid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelect(BaseEventData eventData)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInputMoreInfo(string actionName, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnClick()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's CharacterSheetStatsUiBhv.
    /// </summary>
    public class CharacterSheetStatsUiBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PopulateCombatSkills()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnRerollQuirkButtonPressed()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's CharacterSheetTabBhv.
    /// </summary>
    public class CharacterSheetTabBhv : MonoBehaviour
    {
        public Button Button { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Select()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's CharacterSheetTopBarUiBhv.
    /// </summary>
    public class CharacterSheetTopBarUiBhv : MonoBehaviour
    {
        public readonly List<CharacterSheetTabBhv> m_tabs = new List<CharacterSheetTabBhv>();

        public int TabCount
        {
            get { return m_tabs.Count; }
        }

        public CharacterSheetTabBhv GetTab(int index)
        {
            return index >= 0 && index < m_tabs.Count ? m_tabs[index] : null;
        }
    }

    /// <summary>
    /// Stand-in for the game's CharacterStateViewTokenBhv.
    /// </summary>
    public class CharacterStateViewTokenBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's Cheats.
    /// </summary>
    public static class Cheats
    {
        public const float DAMAGE_AMOUNT_SMALL = 5f;
        public const float DAMAGE_AMOUNT_MEDIUM = 10f;

        public static void OnAddGold(string actionName, InputActionDelegateValues values)
        {
        }

        public static void OnAddKingdomCurrencyMaterials(string actionName, InputActionDelegateValues values)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's CombatUiBhv.
    /// </summary>
    public class CombatUiBhv : SingletonMonoBehaviour<CombatUiBhv>
    {
        public bool IsAcademicViewActive { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's CurrencyContainerBhv.
    /// </summary>
    public class CurrencyContainerBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's DungeonConfirmationDialogBhv.
    /// </summary>
    public class DungeonConfirmationDialogBhv : MonoBehaviour
    {
        private TextMeshProUGUI m_messageLbl;
        private TextMeshProUGUI m_titleLbl;
        private Transform m_claimedLootParent;
        private Transform m_upcomingLootParent;
        private GameObject m_confirmButtonObj;
        private GameObject m_cancelButtonObj;
        private UiScreenBhv m_parentScreen;

        private void FireImmediateAction(string actionName, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show(int nextBattleIndex, IReadOnlyList<LootPreRoll> nextLootPreRolls)
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseStart()
        {
            gameObject.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnConfirm()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDecline()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's EmbarkRelationshipBtnBhv.
    /// </summary>
    public class EmbarkRelationshipBtnBhv : MonoBehaviour
    {
        private UnityEngine.Playables.PlayableDirector m_AffinityDirector;
        private AffinityConnection _connection;
        public bool m_isApplied;

        public bool IsApplied()
        {
            return m_isApplied;
        }
    }

    /// <summary>
    /// Stand-in for the game's EmbarkUiBhv.
    /// </summary>
    public class EmbarkUiBhv : MonoBehaviour
    {
        private GameObject m_ActiveEntourageButton;
        private GameObject m_RelationshipTestSkillButton;
        private List<EmbarkRelationshipBtnBhv> _connections = new List<EmbarkRelationshipBtnBhv>();
        private GameObject _context;
        private GameObject selectedDetails;

        public bool HasRelationshipsApplied { get; set; }

        private void TriggerControllerInput(string actionName, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnIntroFinished()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Init()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's ImportSaveProfileBhv.
    /// </summary>
    public class ImportSaveProfileBhv : MonoBehaviour
    {
        public bool IsSelected { get; set; }
        public ProfileInstance ProfileInstance { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's InnReplacementActorBhv.
    /// </summary>
    public class InnReplacementActorBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddHeroToParty()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's InventoryFilterBhv.
    /// </summary>
    public class InventoryFilterBhv : MonoBehaviour
    {
        public string m_titleLocKey;

        public List<ItemType> ItemTypes { get; set; } = new List<ItemType>();

        public string GetTitleLocKey()
        {
            return m_titleLocKey;
        }
    }

    /// <summary>
    /// Stand-in for the game's LightweightListener.
    /// </summary>
    public delegate void LightweightListener<T>(T sender);

    /// <summary>
    /// Listeners of one screen notification, called in the order added.
    /// </summary>
    public class LightweightEvent<T>
    {
        private readonly List<LightweightListener<T>> m_listeners = new List<LightweightListener<T>>();

        public void AddListener(LightweightListener<T> listener)
        {
            m_listeners.Add(listener);
        }

        public void RemoveListener(LightweightListener<T> listener)
        {
            m_listeners.Remove(listener);
        }

        public void Invoke(T sender)
        {
            foreach (LightweightListener<T> listener in m_listeners.ToArray())
            {
                listener(sender);
            }
        }
    }

    /// <summary>
    /// Stand-in for the game's LoadoutSelectBhv.
    /// </summary>
    public class LoadoutSelectBhv : MonoBehaviour
    {
        public object PartyLoadout { get; set; }
        public object SkillLoadout { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelect(BaseEventData eventData)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnClickSubmit()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEditNameComplete()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's LootSkillUnlockBhv.
    /// </summary>
    public class LootSkillUnlockBhv : MonoBehaviour
    {
        public string SkillId { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's MessageToastUiBhv.
    /// </summary>
    public class MessageToastUiBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetText()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's ObjectiveCompleteToastBhv.
    /// </summary>
    public class ObjectiveCompleteToastBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Init(uint actorGuid, RunGoalDefinition runGoalDef, List<ItemInstance> itemRewards)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayToast()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnable()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's PopTextManager.
    /// </summary>
    public class PopTextManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnSkillActivated(SkillPresentationData skillPresentationData)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's ProgressTrackMilestoneBhv.
    /// </summary>
    public class ProgressTrackMilestoneBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's RandomContainer.
    /// </summary>
    public class RandomContainer
    {
        private static readonly System.Random s_random = new System.Random(0);

        public static int Range(RandomIdentifier randomIdentifier, int minInclusive, int maxExclusive)
        {
            return s_random.Next(minInclusive, maxExclusive);
        }
    }

    /// <summary>
    /// Stand-in for the game's Randomizer.
    /// </summary>
    public class Randomizer
    {
        /// <summary>
        /// Values drawn without putting them back; the stand-in draws them in the order added.
        /// </summary>
        public class Bag<T>
        {
            public readonly List<T> m_values = new List<T>();

            public bool CanGetRandomValue()
            {
                return m_values.Count > 0;
            }

            public T GetRandomValue(RandomIdentifier randomIdentifier)
            {
                T value = m_values[0];
                m_values.RemoveAt(0);
                return value;
            }
        }
    }

    /// <summary>
    /// Stand-in for the game's RelationshipMatrixActorBhv.
    /// </summary>
    public class RelationshipMatrixActorBhv : MonoBehaviour
    {
        public uint ActorGuid { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's RoadIndicatorUIBhv.
    /// </summary>
    public class RoadIndicatorUIBhv : MonoBehaviour
    {
        public string m_nodeSubType;
        public NodeType m_nodeType;
        public bool m_isRevealed;

        public bool IsHeld { get; set; }

        public string GetNodeSubType()
        {
            return m_nodeSubType;
        }

        public NodeType GetNodeType()
        {
            return m_nodeType;
        }

        public bool IsRevealed()
        {
            return m_isRevealed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InputSelectionHeld()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnClick()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InputSelectionCancel()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's RunValueTransactionButtonBhv.
    /// </summary>
    public class RunValueTransactionButtonBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's SelectBossOptionBhv.
    /// </summary>
    public class SelectBossOptionBhv : MonoBehaviour
    {
        public BossDefinition m_bossDefinition;

        public BossDefinition GetBossDefinition()
        {
            return m_bossDefinition;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelected()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's SelectableFunctionBhv.
    /// </summary>
    public class SelectableFunctionBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's SimpleRelationshipGraphBhv.
    /// </summary>
    public class SimpleRelationshipGraphBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's SkillButtonBhv.
    /// </summary>
    public class SkillButtonBhv : MonoBehaviour
    {
        public uint ActorGuid { get; set; }
        public ActorInstance ActorInstance { get; set; }
        public bool Selected { get; set; }
        public string SkillId { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's SkillSelectionBhv.
    /// </summary>
    public class SkillSelectionBhv : MonoBehaviour
    {
        /// <summary>
        /// Values the add-on reads.
        /// </summary>
        public enum InputState
        {
            None,
            COMMAND,
            SKILL_SELECTION,
            TARGET_SELECTION,
            ACADEMIC
        }

        public InputState CurrentInputState { get; set; }

        /// <summary>
        /// Selects the bar's first active skill button.
        /// </summary>
        public void OnControllerSkillReselect()
        {
            SkillButtonBhv button = GetComponentInChildren<SkillButtonBhv>();
            if (button != null)
            {
                EventSystem.current?.SetSelectedGameObject(button.gameObject);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEventCombatPresentationStateChanged(EventCombatPresentationStateChanged evt)
        {
        }

        /// <summary>
        /// Leaves target selection for skill selection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CancelTargetSelection()
        {
            if (CurrentInputState == InputState.TARGET_SELECTION)
            {
                CurrentInputState = InputState.SKILL_SELECTION;
            }
        }
    }

    /// <summary>
    /// Stand-in for the game's StageCoachTorchUiBhv.
    /// </summary>
    public class StageCoachTorchUiBhv : MonoBehaviour
    {
        private DataContextBhv m_dataContext;
        private UIHoverStateBhv m_uiHoverState;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddEventListeners()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveEventListeners()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's TabGroupBhv.
    /// </summary>
    public class TabGroupBhv : MonoBehaviour
    {
        public void SetNextTabActive()
        {
        }

        public void SetPrevTabActive()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's TextBasedEditorPrefs.
    /// </summary>
    public static class TextBasedEditorPrefs
    {
        public static bool GetBool(TextBasedEditorPrefsBaseType preference)
        {
            return preference.GetValueAsString() == bool.TrueString;
        }

        public static int GetInt(TextBasedEditorPrefsBaseType preference)
        {
            return int.TryParse(preference.GetValueAsString(), out int value) ? value : 0;
        }

        public static void SetBool(TextBasedEditorPrefsBaseType preference, bool value)
        {
            preference.m_valueAsString = value.ToString();
        }

        public static void SetInt(TextBasedEditorPrefsBaseType preference, int value)
        {
            preference.m_valueAsString = value.ToString();
        }
    }

    /// <summary>
    /// Stand-in for the game's ToastManager.
    /// </summary>
    public class ToastManager : SingletonMonoBehaviour<ToastManager>
    {
        public void ShowHeroObjectiveCompleteToast(uint actorGuid, RunGoalDefinition runGoalDefinition, List<ItemInstance> itemRewards)
        {
        }

        /// <summary>
        /// Fills the toast's item slots (its LootToastItemBhv children) with the items, in order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowLootToast(List<ItemInstance> lootItems, bool isTrashed)
        {
            LootToastItemBhv[] slots = GetComponentsInChildren<LootToastItemBhv>(true);
            for (int i = 0; i < lootItems.Count && i < slots.Length; i++)
            {
                slots[i].SetItem(lootItems[i], isTrashed);
            }
        }
    }

    /// <summary>
    /// Stand-in for the game's TokenViewEnemySkillBhv.
    /// </summary>
    public class TokenViewEnemySkillBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's TooltipAtlasTestScene.
    /// </summary>
    public class TooltipAtlasTestScene : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's TriggerIntersectionBhv.
    /// </summary>
    public class TriggerIntersectionBhv : MonoBehaviour
    {
        private List<RoadIndicatorUIBhv> m_PreviewIcons = new List<RoadIndicatorUIBhv>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CalculatedChoices()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's TutorialToastUIBhv.
    /// </summary>
    public class TutorialToastUIBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetText()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's UpgradeSkillButton.
    /// </summary>
    public class UpgradeSkillButton : SkillButtonBhv
    {
        public int SkillButtonIndex { get; set; }
    }

}
