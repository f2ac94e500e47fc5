// Stand-in for the game's global-namespace types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Inputs;

/// <summary>
/// Stand-in for the game's AltarSelectMemoryBhv.
/// </summary>
public class AltarSelectMemoryBhv : MonoBehaviour
{
}

/// <summary>
/// Stand-in for the game's DebugEditorPrefPartyBuilder.
/// </summary>
public class DebugEditorPrefPartyBuilder : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnScreenOpenStart()
    {
        gameObject.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PushPartyConfigPanel()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PopPartyConfigPanel()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ExportParty()
    {
    }
}

/// <summary>
/// Stand-in for the game's UIHoverStateBhv.
/// </summary>
public class UIHoverStateBhv : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleInputHotKey(string actionName, InputActionDelegateValues values)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelect()
    {
    }
}
