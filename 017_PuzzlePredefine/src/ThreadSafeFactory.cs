using System;
using System.Collections.Concurrent;

namespace Puzzle.Predefine
{
    /// <summary>
    /// Makes one TValue per key with the given maker, the first time the key is fetched, and
    /// hands the same one out after that, from any thread.
    /// </summary>
    public class ThreadSafeFactory<TKey, TValue>
    {
        readonly ConcurrentDictionary<TKey, Lazy<TValue>> _items = new ConcurrentDictionary<TKey, Lazy<TValue>>();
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
