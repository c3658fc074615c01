using System;
using System.Collections.Concurrent;


namespace IxriNo.Utilities.Caching
{
	/// <summary>
	/// Cache provider where cached values are only generated on demand.
	/// </summary>
	/// <typeparam name="TKey">
	/// Type of keys to cached entries.
	/// </typeparam>
	/// <typeparam name="TValue">
	/// Type of values to cache against keys.
	/// </typeparam>
	public class LazyCache<TKey, TValue> : ILazyCache<TKey, TValue>
	{
		/// <summary>
		/// The dictionary holds entries, not values. A racing GetOrAdd may build an extra entry,
		/// but its factory never runs because only the stored entry's Lazy is read.
		/// </summary>
		private readonly ConcurrentDictionary<TKey, LazyCacheEntry<TValue>> mCacheData = new ConcurrentDictionary<TKey, LazyCacheEntry<TValue>>();


		/// <summary>
		/// Adds a key/value pair to the cache if the key does not already exist.
		/// </summary>
		/// <param name="key">
		/// Key of the entry to add.
		/// </param>
		/// <param name="value">
		/// Value of the entry to add.
		/// </param>
		/// <returns>
		/// The previous value for the given key (if a key already existed), otherwise the new value.
		/// </returns>
		public TValue GetOrAdd(TKey key, TValue value)
		{
			// The value is captured in a closure, so the entry still goes through Lazy like the
			// factory overloads.
			return GetOrAddInternal(key, () => value).Value;
		}


		/// <summary>
		/// Adds a key/value pair to the cache if the key does not already exist.
		/// </summary>
		/// <param name="key">
		/// Key of the entry to add.
		/// </param>
		/// <param name="valueFactory">
		/// Deleagte to be called to generate the value for the entry if it doesn't already exist.
		/// </param>
		/// <returns>
		/// The previous value for the given key (if a key already existed), otherwise the new value.
		/// </returns>
		public TValue GetOrAdd(TKey key, Func<TValue> valueFactory)
		{
			return GetOrAddInternal(key, valueFactory).Value;
		}


		/// <summary>
		/// Adds a key/value pair to the cache if the key does not already exist.
		/// </summary>
		/// <param name="key">
		/// Key of the entry to add.
		/// </param>
		/// <param name="valueFactory">
		/// Deleagte to be called to generate the value for the entry if it doesn't already exist.
		/// </param>
		/// <returns>
		/// The previous value for the given key (if a key already existed), otherwise the new value.
		/// </returns>
		public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory)
		{
			return GetOrAddInternal(key, valueFactory).Value;
		}


		/// <summary>
		/// Adds a key/value pair to the cache if the key does not already exist.
		/// </summary>
		/// <param name="key">
		/// Key of the entry to add.
		/// </param>
		/// <param name="valueFactory">
		/// Deleagte to be called to generate the value for the entry if it doesn't already exist.
		/// </param>
		/// <returns>
		/// The deferred value for entry with the given key (if a key already existed), otherwise the new value.
		/// </returns>
		public Lazy<TValue> LazyGetOrAdd(TKey key, Func<TValue> valueFactory)
		{
			// Reading LazyValue updates the access time but does not run the factory. The factory
			// runs when the caller reads .Value.
			return GetOrAddInternal(key, valueFactory).LazyValue;
		}


		/// <summary>
		/// Adds a key/value pair to the cache if the key does not already exist.
		/// </summary>
		/// <param name="key">
		/// Key of the entry to add.
		/// </param>
		/// <param name="valueFactory">
		/// Deleagte to be called to generate the value for the entry if it doesn't already exist.
		/// </param>
		/// <returns>
		/// The deferred value for entry with the given key (if a key already existed), otherwise the new value.
		/// </returns>
		public Lazy<TValue> LazyGetOrAdd(TKey key, Func<TKey, TValue> valueFactory)
		{
			return GetOrAddInternal(key, valueFactory).LazyValue;
		}


		private LazyCacheEntry<TValue> GetOrAddInternal(TKey key, Func<TValue> valueFactory)
		{
			return mCacheData.GetOrAdd(key, k => new LazyCacheEntry<TValue>(valueFactory));
		}


		private LazyCacheEntry<TValue> GetOrAddInternal(TKey key, Func<TKey, TValue> valueFactory)
		{
			// The key passed to the factory is the one the dictionary stores, not only the
			// caller's variable.
			return mCacheData.GetOrAdd(key, k => new LazyCacheEntry<TValue>(() => valueFactory(k)));
		}

	}
}

namespace IxriNo.Utilities.Caching
{
	// Cache entry that uses a Lazy wrapper to defer value generation until first access.
	internal class LazyCacheEntry<T>
	{
		private readonly Lazy<T> mLazyValue;


		public DateTime CreatedAt { get; }

		public DateTime LastAccessedAt { get; private set; }

		public Lazy<T> LazyValue
		{
			get
			{
				// Times are in UTC, so they are not affected by changes to the local time zone.
				LastAccessedAt = DateTime.UtcNow;
				
				return mLazyValue;
			}
		}

		public T Value{ get { return LazyValue.Value; } }


		public LazyCacheEntry(Func<T> valueFactory)
		{
			CreatedAt = DateTime.UtcNow;
			LastAccessedAt = CreatedAt;

			mLazyValue = new Lazy<T>(valueFactory);
		}
	}
}
