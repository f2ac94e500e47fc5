/*
 * Speaks one message about the inn screen's configured bindings: five bindings are turned into
 * localized labels and passed, in that order, as arguments to a single format.
 */
using App.Text;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;

namespace KingdomAccessibility;

/// <summary>
///     Reads out the key bindings available on the inn screen.
/// </summary>
internal static class InnBindingAnnouncer
{
    public static bool AnnounceInnBindings()
    {
        // Returns false without speaking while common UI is not clear, so the caller can tell that
        // nothing was announced.
        if (!AltViewAnnouncer.IsCommonUiClear())
        {
            return false;
        }

        string previousFilter = AssetPathLabel.GetLocalizedLabel(ModConfig.InnInventoryPreviousFilterBinding);
        string nextFilter = AssetPathLabel.GetLocalizedLabel(ModConfig.InnInventoryNextFilterBinding);
        string gamepadX = AssetPathLabel.GetLocalizedLabel(ModConfig.InnGamepadXBinding);
        string moreInfo = AssetPathLabel.GetLocalizedLabel(ModConfig.CharacterSheetMoreInfoBinding);
        string actorStatus = AssetPathLabel.GetLocalizedLabel(ModConfig.CombatCurrentActorStatusBinding);
        ModLog.LogLabeled(StringTable.CachedText154(), StringTable.yT());
        ScreenReaderService.Say(Loc.Get(StringTable.yt(), new object[] { previousFilter, nextFilter, gamepadX, moreInfo, actorStatus }));
        return true;
    }
}
