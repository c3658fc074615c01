/*
 * Declares a keyed get-or-add cache that takes a value, a factory, or a key-aware factory; the
 * Lazy overloads return the wrapper instead of the value.
 */
using System;

namespace IxriNo.Utilities.Caching
{
    public interface ILazyCache<TKey, TValue>
    {
        TValue GetOrAdd(TKey key, TValue value);
        TValue GetOrAdd(TKey key, Func<TValue> valueFactory);
        TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory);
        Lazy<TValue> LazyGetOrAdd(TKey key, Func<TValue> valueFactory);
        Lazy<TValue> LazyGetOrAdd(TKey key, Func<TKey, TValue> valueFactory);
    }
}
