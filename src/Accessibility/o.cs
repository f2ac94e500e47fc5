namespace Accessibility
{
    /// <summary>
    /// Help context on the hero select screen, chosen by HeroSelectContextHelp.DetermineContext:
    /// A plain screen, a kingdom run, B loadout selection, b character sheet, C loadout announcer
    /// open, c allowed-heroes selection.
    /// </summary>
    internal enum o
    {
        A,
        a,
        B,
        b,
        C,
        c
    }
}
