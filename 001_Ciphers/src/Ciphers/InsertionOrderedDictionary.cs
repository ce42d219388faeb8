/*
 * Keeps key/value pairs in one dictionary and, beside it, a second dictionary that maps each key
 * to an order number. The order number comes from a counter that moves forward each time a new key
 * is added. GetOrderedEntries sorts the pairs by that number to get insertion order back.
 * RenameKey moves a key's value and order number together, so the entry keeps its place. Updating
 * an existing key through AddOrUpdate keeps the key's original position.
 */
using System.Linq;

namespace Ciphers
{
    /// <summary>
    /// Naive implementation of a dictionary that keeps insertion order.
    /// </summary>
    internal class InsertionOrderedDictionary<TKey, TValue>
    {
        /// <summary>
        /// Built once in the constructor, this read-only view wraps realUnordered itself, so it
        /// shows later changes instead of a snapshot.
        /// </summary>
        private readonly System.Collections.Generic.IReadOnlyDictionary<TKey, TValue> realReadOnlyWrapperUnordered;
        private int currentOrderKey;

        private readonly System.Collections.Generic.Dictionary<TKey, TValue> realUnordered =
            new System.Collections.Generic.Dictionary<TKey, TValue>();

        private readonly System.Collections.Generic.Dictionary<TKey, int> insertionOrder =
            new System.Collections.Generic.Dictionary<TKey, int>();

        internal InsertionOrderedDictionary()
        {
            realReadOnlyWrapperUnordered =
                new System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>(realUnordered);
        }

        internal System.Collections.Generic.IReadOnlyDictionary<TKey, TValue> ReadOnlyUnordered =>
            realReadOnlyWrapperUnordered;

        internal void Add(TKey key, TValue value)
        {
            // On a duplicate key this Add throws before insertionOrder is touched, so the two maps
            // stay in step.
            realUnordered.Add(key, value);
            var orderKey = currentOrderKey;
            // The order number is taken before the counter moves forward by a step read from the
            // blob, so the first key gets 0.
            currentOrderKey += ResourceBlob.ReadInt32(288);
            insertionOrder.Add(key, orderKey);
        }

        internal void AddOrUpdate(TKey key, TValue value)
        {
            if (realUnordered.ContainsKey(key))
            {
                realUnordered[key] = value;
            }
            else
            {
                Add(key, value);
            }
        }

        internal bool Remove(TKey key)
        {
            var removed = realUnordered.Remove(key);
            // The counter never goes back, so a removed key's order number is not reused, and a
            // key added again later moves to the end.
            insertionOrder.Remove(key);
            return removed;
        }

        internal void RenameKey(TKey keyReplacee, TKey keyReplacement)
        {
            if (false == realUnordered.ContainsKey(keyReplacee))
                throw new System.InvalidOperationException(StringTable.GetString(2660) + keyReplacee);

            if (realUnordered.ContainsKey(keyReplacement))
                throw new System.InvalidOperationException(StringTable.GetString(2737) + keyReplacee);

            // The value is added under the new key before the old key is removed; the two checks
            // above mean this Add cannot fail on a duplicate.
            var value = realUnordered[keyReplacee];
            realUnordered.Add(keyReplacement, value);
            realUnordered.Remove(keyReplacee);

            var orderKey = insertionOrder[keyReplacee];
            insertionOrder.Add(keyReplacement, orderKey);
            insertionOrder.Remove(keyReplacee);
        }

        internal bool ContainsKey(TKey key)
        {
            if (realUnordered.ContainsKey(key))
            {
                return true;
            }

            return false;
        }

        internal System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<TKey, TValue>> GetOrderedEntries()
        {
            // Each call sorts by order number again and returns a new list, so changing the list
            // does not change the dictionary.
            return realUnordered.OrderBy(c => insertionOrder[c.Key]).ToList();
        }
    }
}
