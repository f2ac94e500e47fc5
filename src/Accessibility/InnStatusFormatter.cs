/*
 * Builds the spoken inn hint for one screen kind. Each binding argument is first turned into a
 * localized label. A switch on the kind then picks a localized template and the labels it fills
 * in. The default kind appends either a rest hint or a valley-intro biome summary to a general
 * navigation message.
 */
using App.Text;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using KingdomAccessibility;

namespace Accessibility;

internal static class InnStatusFormatter
{
    /// <summary>
    /// The announcer passes the inventory filter bindings as previousFilter and nextFilter, the
    /// gamepad X binding as rest, and the current-actor status binding as characterSheetStatus.
    /// Each one is turned into a localized label below.
    /// </summary>
    public static string BuildAnnouncement(
        InnScreenContextKind kind,
        string? previousFilter,
        string? nextFilter,
        string? previousCharacterSheetTab,
        string? nextCharacterSheetTab,
        string? moreInfo,
        string? previousSubScreen,
        string? nextSubScreen,
        string? rest,
        string? characterSheetStatus,
        bool isKingdom,
        bool isValleyIntro,
        string nativeBiomeSummary)
    {
        // All nine labels are resolved up front, even though most templates use only some of them.
        string previous = AssetPathLabel.GetLocalizedLabel(previousFilter);
        string next = AssetPathLabel.GetLocalizedLabel(nextFilter);
        string characterSheetPrevious = AssetPathLabel.GetLocalizedLabel(previousCharacterSheetTab);
        string characterSheetNext = AssetPathLabel.GetLocalizedLabel(nextCharacterSheetTab);
        string characterSheetInfo = AssetPathLabel.GetLocalizedLabel(moreInfo);
        string subPrevious = AssetPathLabel.GetLocalizedLabel(previousSubScreen);
        string subNext = AssetPathLabel.GetLocalizedLabel(nextSubScreen);
        string restButton = AssetPathLabel.GetLocalizedLabel(rest);
        string characterSheetState = AssetPathLabel.GetLocalizedLabel(characterSheetStatus);

        switch (kind)
        {
            case InnScreenContextKind.TrinketSelection:
                return Loc.Get(StringTable.Un(), subPrevious, subNext);
            case InnScreenContextKind.CharacterSheet:
                return Loc.Get(
                    StringTable.UO(),
                    characterSheetPrevious,
                    characterSheetNext,
                    characterSheetInfo,
                    restButton,
                    characterSheetState);
            case InnScreenContextKind.BiomeChoice:
                return Loc.Get(StringTable.Uo(), restButton);
            case InnScreenContextKind.BiomeResults:
                return Loc.Get(StringTable.UP(), restButton);
            case InnScreenContextKind.UpgradeSkills:
                return Loc.Get(
                    StringTable.Up(),
                    previous,
                    next,
                    characterSheetInfo,
                    restButton,
                    characterSheetState);
            // In the kingdom game type, the stage coach template takes the rest button label as a
            // fourth argument. Otherwise a three-argument template is used.
            case InnScreenContextKind.StageCoach:
                if (!isKingdom)
                {
                    return Loc.Get(StringTable.UQ(), previous, next, characterSheetState);
                }

                return Loc.Get(StringTable.Uq(), previous, next, characterSheetState, restButton);
            case InnScreenContextKind.HunterPoster:
                return Loc.Get(StringTable.UR());
            case InnScreenContextKind.HunterHire:
                return Loc.Get(StringTable.Ur());
            case InnScreenContextKind.Kingdom:
                return Loc.Get(
                    StringTable.US(),
                    previous,
                    next,
                    subPrevious,
                    subNext,
                    restButton);
            case InnScreenContextKind.InnStorage:
                return Loc.Get(StringTable.Us());
            case InnScreenContextKind.SubScreen:
                return Loc.Get(StringTable.UT(), subPrevious, subNext, restButton);
            // Lists the filter and sub-screen bindings, then appends a separator and one trailing
            // part.
            default:
                string message = Loc.Get(
                    StringTable.Ut(),
                    previous,
                    next,
                    subPrevious,
                    subNext);

                // Outside the valley intro, the trailing part is the rest button hint.
                if (!isValleyIntro)
                {
                    return message + StringTable.CachedText133() + Loc.Get(StringTable.UU(), restButton);
                }

                // The summary is sanitized and stripped of trailing colons again, so text passed
                // in by any caller is normalized here as well.
                string biome = TextSanitizer.ForLog(nativeBiomeSummary)
                    .TrimEnd(':', '\uFF1A')
                    .Trim();

                // A blank summary switches to a template with no arguments. Otherwise the
                // next-sub-screen label, the biome text and the rest label fill the summary
                // template.
                string summary = string.IsNullOrWhiteSpace(biome)
                    ? Loc.Get(StringTable.UV())
                    : Loc.Get(StringTable.Uu(), subNext, biome, restButton);

                return message + StringTable.CachedText133() + summary;
        }
    }
}
