/*
 * Keeps a bounded list of recently spoken text with a browse cursor. Record skips blank text and
 * immediate repeats, trims the oldest entries to the limit and moves the cursor to the newest
 * entry. The two Get methods step the cursor and return that entry, or a localized no-history
 * message when the list is empty.
 */
using System;
using System.Collections.Generic;
using Dd2Accessibility.Common;
using Dd2Accessibility.Localization;

namespace Dd2Accessibility.Services;

public sealed class SpeechHistoryState
{
    private const int DefaultMaxHistoryCount = 100;
    private readonly List<string> _history = new List<string>();
    private readonly Func<int> _maxHistoryCountProvider;
    private int _cursor = -1;

    public SpeechHistoryState()
        : this(() => DefaultMaxHistoryCount)
    {
    }

    public SpeechHistoryState(Func<int> maxHistoryCountProvider)
    {
        _maxHistoryCountProvider = maxHistoryCountProvider ?? (() => DefaultMaxHistoryCount);
    }

    public void Record(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        if (_history.Count == 0 || _history[_history.Count - 1] != text)
        {
            _history.Add(text);
        }

        PruneOldHistory();
        _cursor = _history.Count - 1;
    }

    /// <summary>
    /// After Record the cursor is on the newest entry, so this returns the second newest first.
    /// With [a, b, c] successive calls give b, a, a.
    /// </summary>
    public string GetPreviousHistorySpeech()
    {
        if (_history.Count == 0)
        {
            return Loc.Get(LocKeys.NoMessageHistory);
        }

        if (_cursor < 0)
        {
            _cursor = _history.Count - 1;
        }

        if (_cursor > 0)
        {
            _cursor--;
        }

        return _history[_cursor];
    }

    /// <summary>
    /// Stops at the newest entry rather than wrapping.
    /// </summary>
    public string GetNextHistorySpeech()
    {
        if (_history.Count == 0)
        {
            return Loc.Get(LocKeys.NoMessageHistory);
        }

        if (_cursor < 0)
        {
            _cursor = _history.Count - 1;
        }
        else if (_cursor < _history.Count - 1)
        {
            _cursor++;
        }

        return _history[_cursor];
    }

    private void PruneOldHistory()
    {
        var maxHistoryCount = GetMaxHistoryCount();
        while (_history.Count > maxHistoryCount)
        {
            _history.RemoveAt(0);
            if (_cursor > 0)
            {
                _cursor--;
            }
        }
    }

    /// <summary>
    /// Asked on every Record, so a changed limit applies on the next one; a null provider or a
    /// result below 1 falls back to 100.
    /// </summary>
    private int GetMaxHistoryCount()
    {
        var configuredMax = _maxHistoryCountProvider();
        return configuredMax >= 1 ? configuredMax : DefaultMaxHistoryCount;
    }
}
