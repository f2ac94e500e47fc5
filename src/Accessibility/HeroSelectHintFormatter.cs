/*
 * Builds the spoken context help for hero select from a help context and the configured key
 * bindings. Each binding is first turned into a localized label. The context then picks a
 * localized format, which is filled with the labels that context mentions.
 */
using App.Text;
using Dd2Accessibility.Localization;
using KingdomAccessibility;

namespace Accessibility
{
    internal static class HeroSelectHintFormatter
    {
        public static string BuildHintText(
            HeroSelectHelpContext context,
            string previousBinding,
            string nextBinding,
            string previousTabBinding,
            string nextTabBinding,
            string moreInfoBinding,
            string gamepadXBinding,
            string currentActorStatusBinding)
        {
            string previous = AssetPathLabel.GetLocalizedLabel(previousBinding);
            string next = AssetPathLabel.GetLocalizedLabel(nextBinding);
            string previousTab = AssetPathLabel.GetLocalizedLabel(previousTabBinding);
            string nextTab = AssetPathLabel.GetLocalizedLabel(nextTabBinding);
            string moreInfo = AssetPathLabel.GetLocalizedLabel(moreInfoBinding);
            string gamepadX = AssetPathLabel.GetLocalizedLabel(gamepadXBinding);

            // Each context passes a different subset of labels in the order its format expects.
            // The current actor status label is localized only in the character sheet case.
            // Screen, and any other context, uses the default format with only the gamepad X
            // label.
            switch (context)
            {
                case HeroSelectHelpContext.Kingdom:
                    return Loc.Get(StringTable.re(), nextTab, gamepadX);
                case HeroSelectHelpContext.LoadoutSelection:
                    return Loc.Get(StringTable.rF(), gamepadX);
                case HeroSelectHelpContext.CharacterSheet:
                    return Loc.Get(StringTable.rf(), previousTab, nextTab, moreInfo, gamepadX, AssetPathLabel.GetLocalizedLabel(currentActorStatusBinding));
                case HeroSelectHelpContext.LoadoutAnnouncer:
                    return Loc.Get(StringTable.rG(), previousTab, nextTab, gamepadX);
                case HeroSelectHelpContext.AllowedHeroes:
                    return Loc.Get(StringTable.rg(), previous, next, previousTab, nextTab, gamepadX);
                default:
                    return Loc.Get(StringTable.rH(), gamepadX);
            }
        }
    }
}
