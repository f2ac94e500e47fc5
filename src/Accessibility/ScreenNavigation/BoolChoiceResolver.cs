namespace Accessibility.ScreenNavigation
{
    using T = OptionRouteAction;

    internal static class BoolChoiceResolver
    {
        /// <summary>
        /// The first flag wins over the second; the second is checked only when the first is false.
        /// </summary>
        internal static T ResolveChoice(bool first, bool second)
        {
            if (first)
            {
                return T.A;
            }

            if (!second)
            {
                return T.a;
            }

            return T.B;
        }
    }
}
