using System;
using System.Collections.Concurrent;

namespace Puzzle.Predefine
{
    /// <summary>
    /// Makes one TValue per key with the given maker, the first time the key is fetched, and
    /// hands the same one out after that, from any thread. The values are kept per TKey/TValue
    /// pair, not per factory: a factory registered as transient (MenuCenter's) is built anew for
    /// each module, and every module must still reach the same menu.
    /// </summary>
    public class ThreadSafeFactory<TKey, TValue>
    {
        static readonly ConcurrentDictionary<TKey, Lazy<TValue>> _items = new ConcurrentDictionary<TKey, Lazy<TValue>>();
        readonly Func<TKey, TValue> _maker;

        public ThreadSafeFactory(Func<TKey, TValue> maker)
        {
            _maker = maker;
        }

        public TValue Fetch(TKey key)
        {
            return _items.GetOrAdd(key, k => new Lazy<TValue>(() => _maker(k))).Value;
        }
    }
}
