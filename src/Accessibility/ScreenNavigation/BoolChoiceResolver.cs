/*
 * Maps two flags to a route action: a true first flag announces the current route; otherwise a
 * true second flag picks the fallback route, and neither gives no route.
 */
namespace Accessibility.ScreenNavigation
{
    internal static class BoolChoiceResolver
    {
        internal static OptionRouteAction ResolveChoice(bool first, bool second)
        {
            if (first)
            {
                return OptionRouteAction.AnnounceCurrentRoute;
            }

            if (!second)
            {
                return OptionRouteAction.NoRoute;
            }

            return OptionRouteAction.FocusFallbackRoute;
        }
    }
}
