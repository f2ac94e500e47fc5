namespace Accessibility
{
    /// <summary>
    /// Help context on the hero select screen, chosen by HeroSelectContextHelp.DetermineContext:
    /// a plain screen, a kingdom run, loadout selection, the character sheet, the loadout announcer
    /// open, or allowed-heroes selection.
    /// </summary>
    internal enum HeroSelectHelpContext
    {
        Screen,
        Kingdom,
        LoadoutSelection,
        CharacterSheet,
        LoadoutAnnouncer,
        AllowedHeroes
    }
}
