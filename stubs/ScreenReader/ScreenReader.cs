// Stand-in for the player's screen reader: receives each text the add-on speaks.
using System;
using System.Collections.Generic;

/// <summary>
/// Writes every received text to standard output as "[screen reader] text" and keeps it in
/// <see cref="Spoken"/>, oldest first, until <see cref="Clear"/> empties the list.
/// </summary>
public static class ScreenReader
{
    private static readonly List<string> SpokenTexts = new List<string>();

    /// <summary>Texts received so far, oldest first.</summary>
    public static IReadOnlyList<string> Spoken => SpokenTexts;

    public static void Speak(string text)
    {
        SpokenTexts.Add(text);
        Console.WriteLine("[screen reader] " + text);
    }

    public static void Clear()
    {
        SpokenTexts.Clear();
    }
}
