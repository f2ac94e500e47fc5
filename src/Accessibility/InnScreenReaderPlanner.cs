/*
 * In the inn game mode, works out which inn screen or widget holds focus and speaks a matching
 * hint through the screen reader. DetectContext tests the current state in a fixed priority order
 * and yields one InnScreenContextKind. InnStatusFormatter turns that kind, the configured key
 * bindings and two flags into the spoken text. The flags record whether the game type is KINGDOM
 * and whether the active biome is the valley intro. The valley intro case also looks up a native
 * localized biome summary to include in the hint.
 */
using App.Text;
using Assets.Code.Game;
using Assets.Code.Locale;
using Assets.Code.Map.Generation;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Dd2Accessibility;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Accessibility;

/// <summary>
/// Each value picks one message template in InnStatusFormatter.BuildAnnouncement. Default is used
/// when no more specific screen is detected.
/// </summary>
internal enum InnScreenContextKind
{
    Default,
    CharacterSheet,
    TrinketSelection,
    BiomeChoice,
    BiomeResults,
    UpgradeSkills,
    StageCoach,
    HunterPoster,
    HunterHire,
    Kingdom,
    InnStorage,
    SubScreen,
}

internal static class InnAnnouncer
{
    private const string NativeBiomeSummaryKey = "results_scoring_start_biomes_cleared";

    /// <summary>
    /// Returns false without speaking outside the INN mode, and true once a message has been
    /// spoken, so the caller can tell whether the inn handled the request.
    /// </summary>
    public static bool TryAnnounceInnState()
    {
        if (GameModeMgr.CurrentMode != GameModeType.INN)
        {
            return false;
        }

        InnScreenContextKind kind = DetectContext();
        bool isKingdom = Singleton<GameTypeMgr>.HasInstance() &&
                         Singleton<GameTypeMgr>.Instance.CurrentGameType == GameType.KINGDOM;
        // The valley intro flag is set only outside the kingdom game type, and the localized
        // summary is fetched only when that flag is set. Otherwise it stays empty.
        bool isValleyIntro = !isKingdom && GameTypeMgr.ActiveBiome == Assets.Code.Map.Generation.Biome.BiomeType.VALLEY_INTRO;
        string nativeBiomeSummary = isValleyIntro ? GetNativeBiomeSummary() : string.Empty;

        string message = InnStatusFormatter.BuildAnnouncement(
            kind,
            ModConfig.InnInventoryPreviousFilterBinding,
            ModConfig.InnInventoryNextFilterBinding,
            ModConfig.CharacterSheetPreviousTabBinding,
            ModConfig.CharacterSheetNextTabBinding,
            ModConfig.CharacterSheetMoreInfoBinding,
            ModConfig.InnSubScreenPreviousBinding,
            ModConfig.InnSubScreenNextBinding,
            ModConfig.InnGamepadXBinding,
            ModConfig.CombatCurrentActorStatusBinding,
            isKingdom,
            isValleyIntro,
            nativeBiomeSummary);

        // Logs the detected kind and valley flag before speaking, so each announcement can be
        // matched to its context in the log.
        ModLog.LogLabeled(StringTable.CachedText154(), string.Format(StringTable.Ul(), kind, isValleyIntro));
        ScreenReaderService.Say(message);
        return true;
    }

    /// <summary>
    /// Returns empty when the Localization singleton is missing. The fetched text is sanitized,
    /// stripped of trailing ASCII or full-width colons, and trimmed. An empty result is logged as a
    /// warning but still returned, and the formatter then falls back to a generic message.
    /// </summary>
    private static string GetNativeBiomeSummary()
    {
        if (!Singleton<Localization>.TryGetInstance(out Localization localization))
        {
            ModLog.LogWarning2(StringTable.UM());
            return string.Empty;
        }

        string summary = TextSanitizer.ForLog(localization.TryGetString(StringTable.Um(), false))
            .TrimEnd(':', '\uFF1A')
            .Trim();

        if (string.IsNullOrWhiteSpace(summary))
        {
            ModLog.LogWarning2(StringTable.UN());
        }

        return summary;
    }

    /// <summary>
    /// The first matching test wins, so the order sets the priority. Inn storage overrides every
    /// selection-based check, and hire/poster, trinket, character sheet and stage coach take
    /// precedence over the biome and upgrade panels. SubScreen and Kingdom apply only when no
    /// specific widget matched.
    /// </summary>
    private static InnScreenContextKind DetectContext()
    {
        GameObject? selected = GetSelectedObject();

        if (SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false) &&
            SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInnStorageActive)
        {
            return InnScreenContextKind.InnStorage;
        }

        if (HunterHireScreenReader.IsScreenActive || HasParent<HunterHireScreenWidgetBhv>(selected))
        {
            return InnScreenContextKind.HunterHire;
        }

        if (HunterHireScreenReader.IsWithinHunterPoster(selected))
        {
            return InnScreenContextKind.HunterPoster;
        }

        if (IsTrinketSelection())
        {
            return InnScreenContextKind.TrinketSelection;
        }

        if (IsCharacterSheetActive())
        {
            return InnScreenContextKind.CharacterSheet;
        }

        if (IsStageCoachActive(selected))
        {
            return InnScreenContextKind.StageCoach;
        }

        if (HasParent<SubScreenBiomeChoiceBhv>(selected))
        {
            return InnScreenContextKind.BiomeChoice;
        }

        if (HasParent<SubScreenBiomeResultsBhv>(selected))
        {
            return InnScreenContextKind.BiomeResults;
        }

        if (HasParent<InnUpgradeSkillsBhv>(selected))
        {
            return InnScreenContextKind.UpgradeSkills;
        }

        if (HasSubScreensActive())
        {
            return InnScreenContextKind.SubScreen;
        }

        if (Singleton<GameTypeMgr>.HasInstance() &&
            Singleton<GameTypeMgr>.Instance.CurrentGameType == GameType.KINGDOM)
        {
            return InnScreenContextKind.Kingdom;
        }

        return InnScreenContextKind.Default;
    }

    /// <summary>
    /// Needs both the common UI's item-slot selection mode and a selection inside a
    /// TrinketInventoryItemBhv. Either one alone is not enough.
    /// </summary>
    private static bool IsTrinketSelection()
    {
        if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false) ||
            !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsSelectingItemSlot)
        {
            return false;
        }

        GameObject? selected = GetSelectedObject();
        return selected != null && selected.GetComponentInParent<TrinketInventoryItemBhv>(true) != null;
    }

    private static bool IsCharacterSheetActive()
    {
        return SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false) &&
               SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetActiveAndNotClosing;
    }

    private static bool HasSubScreensActive()
    {
        return SingletonMonoBehaviour<Assets.Code.Inn.Presentation.InnPresentationBhv>.HasInstance(false) &&
               SingletonMonoBehaviour<Assets.Code.Inn.Presentation.InnPresentationBhv>.Instance.HasSubScreensActive();
    }

    /// <summary>
    /// Matches when the selection sits under the stage coach config UI, or otherwise when the
    /// common UI reports the stage coach active and editable.
    /// </summary>
    private static bool IsStageCoachActive(GameObject? selected)
    {
        if (selected != null && selected.GetComponentInParent<StageCoachConfigUiBhv>(true) != null)
        {
            return true;
        }

        return SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false) &&
               SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStageCoachActiveAndEditable();
    }

    /// <summary>
    /// GetComponentInParent checks the object itself and then its ancestors, and the true argument
    /// includes inactive ones. A null selection is always false.
    /// </summary>
    private static bool HasParent<T>(GameObject? selected) where T : Component
    {
        return selected != null && selected.GetComponentInParent<T>(true) != null;
    }

    /// <summary>
    /// Returns null when there is no EventSystem or nothing is selected, so every selection-based
    /// test in DetectContext fails.
    /// </summary>
    private static GameObject? GetSelectedObject()
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem != null)
        {
            return eventSystem.currentSelectedGameObject;
        }

        return null;
    }
}
