// Stand-in for the game's Assets.Code.UI.RunLog types, written from the add-on's callers.
using UnityEngine;

namespace Assets.Code.UI.RunLog
{
    /// <summary>
    /// Stand-in for the game's LogEntryBhv.
    /// </summary>
    public class LogEntryBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's QuirkLogEntryBhv.
    /// </summary>
    public class QuirkLogEntryBhv : LogEntryBhv
    {
    }
}
