// Stand-in for the game's Assets.Code.UI.Managers types, written from the add-on's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.UI.Managers
{
    /// <summary>
    /// Stand-in for the game's CommonUiBhv.
    /// </summary>
    public class CommonUiBhv : SingletonMonoBehaviour<CommonUiBhv>
    {
        /// <summary>
        /// Values the add-on reads.
        /// </summary>
        public enum ConfirmationDialogType
        {
            COMMON_CONFIRMATION,
            CONFIRMATION_NEUTRAL,
            Okay,
            SIMPLE_ANSWER,
            WARNING
        }

        public UiScreenBhv m_activeHospitalInstance;
        public UiScreenBhv m_activeInventoryInstance;
        public InnInstance m_innStorage;
        public IReadOnlyItemInstance[] m_drivingStoreItems;
        public Action m_onConfirm;
        public Action m_onDecline;
        public UiScreenBhv m_activeStoreInstance;
        public UiScreenBhv m_characterSheetInstance;
        public bool m_isStageCoachActiveAndEditable;
        public bool m_isDrivingInputBlockerActive;

        public bool InControllerTooltipMode { get; set; }
        public bool IsAnyStoreActive { get; set; }
        public bool IsCharacterSheetActive { get; set; }
        public bool IsCharacterSheetActiveAndInventoryEditable { get; set; }
        public bool IsCharacterSheetActiveAndNotClosing { get; set; }
        public bool IsCharacterSheetOpen { get; set; }
        public bool IsConfirmationDialogActive { get; set; }
        public bool IsDrivingStoreActive { get; set; }
        public bool IsEnterNodeScreenActive { get; set; }
        public bool IsHospitalActive { get; set; }
        public bool IsHospitalStoreActive { get; set; }
        public bool IsInnStorageActive { get; set; }
        public bool IsInputtingText { get; set; }
        public bool IsInventoryActive { get; set; }
        public bool IsLootActive { get; set; }
        public bool IsLootClosed { get; set; }
        public bool IsMinimapActive { get; set; }
        public bool IsPauseOverlayActive { get; set; }
        public bool IsSelectingItemSlot { get; set; }
        public bool IsStageCoachSheetActive { get; set; }
        public bool IsStoryScreenActive { get; set; }
        public bool IsStoryScreenOpening { get; set; }
        public bool IsTokenReferenceViewActive { get; set; }
        public bool IsTutorialArchiveDisplaying { get; set; }

        public UiScreenBhv GetActiveHospitalInstance()
        {
            return m_activeHospitalInstance;
        }

        public UiScreenBhv GetActiveInventoryInstance(bool includeCharacterSheet = false, bool quietMissing = false)
        {
            return m_activeInventoryInstance;
        }

        public UiScreenBhv GetActiveStoreInstance()
        {
            return m_activeStoreInstance;
        }

        public UiScreenBhv GetCharacterSheetInstance()
        {
            return m_characterSheetInstance;
        }

        public void HideCharacterSheet()
        {
            IsCharacterSheetActive = false;
            IsCharacterSheetOpen = false;
        }

        /// <summary>
        /// Hides the minimap and tells whether it was showing.
        /// </summary>
        public bool HideMinimap()
        {
            bool wasShowing = IsMinimapActive;
            IsMinimapActive = false;
            return wasShowing;
        }

        public bool IsStageCoachActiveAndEditable()
        {
            return m_isStageCoachActiveAndEditable;
        }

        public void OpenInnStorage(InnInstance innInstance)
        {
            m_innStorage = innInstance;
            IsInnStorageActive = true;
        }

        public void ShowConfirmationDialog(ConfirmationDialogType dialogType, string title, string description, Action onConfirm, string confirmLabel, Action onDecline, string declineLabel, ScreenStackBhv.Layer layer = ScreenStackBhv.Layer.DIALOGUE, bool showCloseButton = false)
        {
            m_onConfirm = onConfirm;
            m_onDecline = onDecline;
            IsConfirmationDialogActive = true;
        }

        public void ShowDrivingStore(IReadOnlyItemInstance[] items, bool isDebugStore)
        {
            m_drivingStoreItems = items;
            IsDrivingStoreActive = true;
            IsAnyStoreActive = true;
        }

        public void ShowMinimap()
        {
            IsMinimapActive = true;
        }

        /// <summary>
        /// Waits one frame, then selects the target.
        /// </summary>
        public static IEnumerator WaitThenSelect(GameObject target)
        {
            yield return null;
            EventSystem.current?.SetSelectedGameObject(target);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetActiveCharacterSheetPrefabForControlScheme()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ToggleCharacterSheet()
        {
            IsCharacterSheetOpen = !IsCharacterSheetOpen;
            IsCharacterSheetActive = IsCharacterSheetOpen;
        }

        /// <summary>
        /// Closes the topmost screen, if there is one, and tells whether it did.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GoBack(bool usedEscStartButton)
        {
            if (!ScreenStackBhv.HasInstance())
            {
                return false;
            }

            ScreenStackBhv.ScreenOrderItem top = ScreenStackBhv.Instance.GetTopMostScreenInstance();
            if (top == null)
            {
                // With no screen to close, the press goes to the combat skill bar, which cancels a
                // target selection.
                SkillSelectionBhv skillSelection = UnityEngine.Object.FindObjectOfType<SkillSelectionBhv>();
                if (skillSelection != null && skillSelection.CurrentInputState == SkillSelectionBhv.InputState.TARGET_SELECTION)
                {
                    skillSelection.CancelTargetSelection();
                }

                return false;
            }

            ScreenStackBhv.Instance.m_screens.Remove(top);
            top.m_screenObj?.SetActive(false);
            return true;
        }

        public bool IsDrivingInputBlockerActive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_isDrivingInputBlockerActive; }
        }
    }

    /// <summary>
    /// Stand-in for the game's DrivingUiBhv.
    /// </summary>
    public class DrivingUiBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInputCharacterSheetUi(InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInputToggleBiomePanel(InputActionDelegateValues values)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's MainMenuControllerBhv.
    /// </summary>
    public class MainMenuControllerBhv : SingletonMonoBehaviour<MainMenuControllerBhv>
    {
        public bool IsDirectorPlaying { get; set; }

        public readonly HashSet<GameType> m_continuableGameTypes = new HashSet<GameType>();

        public bool OnContinueGameType(GameType gameType, ref SaveUtils.SaveValidationAction validationAction, ref SaveUtils.SaveFailureReason failureReason)
        {
            return m_continuableGameTypes.Contains(gameType);
        }

        public void SetMainMenuSelectablesInteractable(bool interactable)
        {
            foreach (Selectable selectable in GetComponentsInChildren<Selectable>(true))
            {
                selectable.interactable = interactable;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ToggleModsEnabled()
        {
        }
    }
}
