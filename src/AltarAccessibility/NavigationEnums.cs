namespace AltarAccessibility
{
    /// <summary>Step of the altar sub-screen cycle; None selects no step.</summary>
    public enum AltarKeyboardCycleDirection
    {
        None,
        Previous,
        Next
    }

    /// <summary>Button of a confirmation dialog; None is no button.</summary>
    public enum ConfirmationDialogOption
    {
        None,
        Confirm,
        Decline
    }

    /// <summary>Step through the combat skill options.</summary>
    public enum CreditsSpeechSelectionMove
    {
        Previous,
        Next
    }

    /// <summary>Key command of the debug menu.</summary>
    public enum NavigationCommand
    {
        Previous,
        Next,
        Confirm,
        Cancel
    }

    /// <summary>Arrow direction on the character sheet and the inventory; None moves nothing.</summary>
    public enum NavigationDirection
    {
        None,
        Left,
        Up,
        Down,
        Right
    }

    /// <summary>Step of the character sheet page switch.</summary>
    public enum PageDirection
    {
        Previous,
        Next
    }

    /// <summary>Step of the character sheet tab cycle.</summary>
    public enum TabCycleDirection
    {
        Previous,
        Next
    }

    /// <summary>Kind of character sheet element a selection is read as.</summary>
    public enum SelectableRole
    {
        Title,
        Tab,
        Skill,
        Inventory,
        InventoryItemSlot,
        Relationship,
        Cosmetic,
        Quirk,
        Fallback
    }

    /// <summary>Entry of the debug menu.</summary>
    public enum DebugMenuItem
    {
        EnterKingdomInn,
        AddKingdomMaterials,
        AddGold,
        DamageHero,
        AddQuirk,
        RespawnInnTreasure,
        StartSiege,
        ForceEndSiegeCombat,
        ForceKingdomVictory,
        OpenInnStorage,
        TriggerGameOver,
        ReplaceOneHero,
        ReplaceTwoHeroes,
        ReplaceThreeHeroes,
        StoryAssist,
        RelationshipTest,
        HireTest,
        AltarAllMemories,
        AltarAllUnlocks,
        HeroObjectiveToast,
        LootToast,
        SellItem,
        BuyItem,
        BiomeTravel,
        DebugBattle,
        ChainedBattle,
        MaxDoom
    }
}
