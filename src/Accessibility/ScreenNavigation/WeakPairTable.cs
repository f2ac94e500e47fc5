/*
 * Wraps ConditionalWeakTable so that a key keeps its value only while the key object is alive. It
 * adds a store that overwrites and a lookup that removes the entry it finds.
 */
using System.Runtime.CompilerServices;

namespace Accessibility.ScreenNavigation
{
    internal sealed class WeakPairTable<TKey, TValue>
        where TKey : class
        where TValue : class
    {
        private readonly ConditionalWeakTable<TKey, TValue> table = new ConditionalWeakTable<TKey, TValue>();

        internal void Store(TKey key, TValue value)
        {
            // Add throws for a key already present, so the old entry is removed first; Store
            // therefore replaces any earlier value.
            table.Remove(key);
            table.Add(key, value);
        }

        internal bool TryRemove(TKey key, out TValue value)
        {
            if (!table.TryGetValue(key, out value))
            {
                return false;
            }

            // Removing on read makes each stored value retrievable once.
            table.Remove(key);
            return true;
        }
    }
}
