namespace KingdomAccessibility
{
    /// <summary>
    /// Step of the inn inventory move: the default value (0) moves nothing, Back steps back and
    /// Forward steps forward.
    /// </summary>
    public enum ItemMoveDirection
    {
        Back = 1,
        Forward
    }

    /// <summary>
    /// Alt map cursor action: reset, cycle up, cycle down, or the actor list.
    /// </summary>
    public enum CursorBinding
    {
        Reset,
        CycleUp,
        CycleDown,
        ActorList
    }

    /// <summary>
    /// Step of the hero upgrade screen: Forward is the previous-key action, Backward the next-key
    /// action; None moves nothing.
    /// </summary>
    public enum HeroStepDirection
    {
        None,
        Forward,
        Backward
    }

    /// <summary>Upgrade slot of the inn upgrade screen; UNKNOWN is no slot.</summary>
    public enum InnUpgradeSlot
    {
        UNKNOWN,
        FIRST,
        SECOND
    }

    /// <summary>Direction of an inn storage transfer.</summary>
    public enum TransferDirection
    {
        Deposit,
        Withdraw
    }
}
