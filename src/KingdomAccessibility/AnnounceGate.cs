/*
 * Announces nothing until complete; without a use-attack it always announces, otherwise only when
 * it doesn't match the base.
 */
namespace KingdomAccessibility
{
    internal static class AnnounceGate
    {
        public static bool ShouldAnnounce(bool hasUseAttack, bool matchesBase, bool complete)
        {
            if (!complete)
                return false;

            if (!hasUseAttack)
                return true;

            return !matchesBase;
        }
    }
}
