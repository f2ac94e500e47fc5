// Stand-in for the game's Assets.Code.Map.Generation.Route types, written from the add-on's callers.

namespace Assets.Code.Map.Generation.Route
{
    /// <summary>
    /// Stand-in for the game's RouteDefinition.
    /// </summary>
    public class RouteDefinition
    {
    }
}
