// Stand-in for the game's Assets.Code.Kingdom.UI types, written from the add-on's callers.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Game;
using Assets.Code.Gang;
using Assets.Code.Kingdom;
using Assets.Code.UI.Events;

namespace Assets.Code.Kingdom.UI
{
    /// <summary>
    /// Stand-in for the game's KingdomCreationFlowBhv.
    /// </summary>
    public class KingdomCreationFlowBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's KingdomDifficultyToggleBhv.
    /// </summary>
    public class KingdomDifficultyToggleBhv : MonoBehaviour
    {
        public Toggle m_toggle;

        public KingdomDifficultyDefinition Value { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's KingdomGangDisclaimerPanelBhv.
    /// </summary>
    public class KingdomGangDisclaimerPanelBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Populate()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomInnPanelActorBhv.
    /// </summary>
    public class KingdomInnPanelActorBhv : MonoBehaviour
    {
        public int m_slot;

        public uint ActorGuid { get; set; }

        public int GetSlot()
        {
            return m_slot;
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomMainMenuUIBhv.
    /// </summary>
    public class KingdomMainMenuUIBhv : MonoBehaviour
    {
        private Button m_loadSaveBtn;
        private Button m_btNewSave;
        private Button m_btDeleteSave;

        /// <summary>
        /// Switches the menu's own buttons; screens shown inside the menu keep theirs.
        /// </summary>
        public void SetMainMenuSelectablesEnabled(bool enabled)
        {
            foreach (Button button in new[] { m_loadSaveBtn, m_btNewSave, m_btDeleteSave })
            {
                if (button != null)
                {
                    button.interactable = enabled;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEventShowKingdomSaveSelect(EventShowKingdomSaveSelect evt)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show()
        {
            gameObject.SetActive(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEventShowKingdomSaveCreate(EventShowKingdomSaveCreate evt)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapToggleBhv.
    /// </summary>
    public class KingdomMapToggleBhv : MonoBehaviour
    {
        public ResourceKingdomMap Value { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's KingdomResultsScreenBhv.
    /// </summary>
    public class KingdomResultsScreenBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGameModeEnterStart(GameModeType enteringGameMode)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator PlayScorePresentation()
        {
            yield break;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomSaveItemBhv.
    /// </summary>
    public class KingdomSaveItemBhv : MonoBehaviour
    {
        public Selectable m_selectable;

        public string DirectoryName { get; set; }
        public bool IsEmpty { get; set; }
        public string SaveName { get; set; }

        public Selectable GetSelectable()
        {
            return m_selectable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Init(KingdomSaveStats saveStats)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnRecycle()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEditNameComplete()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDeleteSavePressed()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomSaveSelectUIBhv.
    /// </summary>
    public class KingdomSaveSelectUIBhv : MonoBehaviour
    {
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
        public void RefreshSaves()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleEventActiveInputDeviceChanged()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadSave()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomSelectGangStepBhv.
    /// </summary>
    public class KingdomSelectGangStepBhv : MonoBehaviour
    {
        public ResourceGang SelectedGang { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnterComplete()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnReturnComplete()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGangSelected()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomSelectMapStepBhv.
    /// </summary>
    public class KingdomSelectMapStepBhv : MonoBehaviour
    {
        public ResourceKingdomMap SelectedKingdomMap { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnterComplete()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnReturnComplete()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomSelectNameInputBhv.
    /// </summary>
    public class KingdomSelectNameInputBhv : MonoBehaviour
    {
        private TMP_InputField m_txtInput;
        private GameObject m_btConfirm;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnterComplete()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnReturnComplete()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEditNameComplete()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomSetupDifficultyStepBhv.
    /// </summary>
    public class KingdomSetupDifficultyStepBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnterComplete()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnReturnComplete()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's ScreenKingdomMapBiomePanel.
    /// </summary>
    public class ScreenKingdomMapBiomePanel
    {
    }

    /// <summary>
    /// Stand-in for the game's ScreenKingdomMapEventPanel.
    /// </summary>
    public class ScreenKingdomMapEventPanel : MonoBehaviour
    {
        private Button m_btn_close;
        private TMP_Text m_txt_hovered_event_description;
        private TMP_Text m_txt_hovered_event_lore;
    }

    /// <summary>
    /// Stand-in for the game's ScreenKingdomMapInnPanel.
    /// </summary>
    public class ScreenKingdomMapInnPanel : MonoBehaviour
    {
        private Button m_btn_close;
        private UnityEngine.Component m_guestback_openpanel;

        public bool IsBlockingCloseAction { get; set; }
        public KingdomMapCellInnContainer SelectedCell { get; set; }

        public void SelectFirstObject()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's ScreenKingdomPopup.
    /// </summary>
    public class ScreenKingdomPopup
    {
    }
}
