// Stand-in for the game's menu input action names, written from the add-on's callers.
namespace Assets.Code.UI.Inputs
{
    /// <summary>
    /// Action names of the general menu input map.
    /// </summary>
    public static class MenuGeneral
    {
        public const string NAVIGATE = "NAVIGATE";
        public const string FIXED_NAVIGATE = "FIXED_NAVIGATE";
    }
}
