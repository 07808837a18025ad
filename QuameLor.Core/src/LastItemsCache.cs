using System;
using System.Collections.Generic;
using QuameLor.Core.Logging;

namespace QuameLor.Core
{
	public class StatusMessageData
	{
		public StatusMessageData(System.Windows.Forms.IWin32Window parent, string title, string message, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon, bool forceShow)
		{
			// Date records local time when the message data is built.
			Date = DateTime.Now;
			Parent = parent;
			Title = title;
			Message = message;
			Buttons = buttons;
			Icon = icon;
			ForceShow = forceShow;
		}

		public DateTime Date { get; private set; }
		public System.Windows.Forms.IWin32Window Parent { get; private set; }
		public string Title { get; private set; }
		public string Message { get; private set; }
		public System.Windows.Forms.MessageBoxButtons Buttons { get; private set; }
		public System.Windows.Forms.MessageBoxIcon Icon { get; private set; }
		public bool ForceShow { get; private set; }
	}

	/// <summary>
	/// This is a most-recently-used list. Every change raises CacheChanged while mLock is held, so
	/// handlers run under the lock.
	/// </summary>
	public class LastItemsCache<T> where T : class
	{
		protected List<T> mCache;
		public delegate void OnCacheChanged();
		public event OnCacheChanged CacheChanged;
		protected readonly object mLock = new object();
		protected int mMaxSize;

		public static int MAXSIZE_DEFAULT = 5;

		private bool _active = true;
		public bool Active { get { return _active; } protected set { _active = value; } }

		public LastItemsCache(int size)
		{
			// A size of zero turns the cache off for good. mCache stays null, and every public
			// method returns early or returns null.
			Active = size != 0;
			if (!Active)
			{
				Logger.Log("LastItemsCache.LastItemsCache: The cache is turn off", Logger.Verbosity.DEFAULT);
				return;
			}

			// A negative size falls back to MAXSIZE_DEFAULT. For example, -1 gives room for 5
			// items.
			mMaxSize = size > 0 ? size : MAXSIZE_DEFAULT;
			Logger.Log(String.Format("LastItemsCache.LastItemsCache: Creating cache for {0} items, maximal size is {1}", typeof(T).Name, size), Logger.Verbosity.DEFAULT);
			mCache = new List<T>(mMaxSize);
		}

		/// <summary>
		/// This guards against the null list of an inactive cache, which gives 0.
		/// </summary>
		public int Count { get { return mCache != null ? mCache.Count : 0; } }

		protected void _Add(T obj)
		{
			mCache.Add(obj);
			CacheChanged?.Invoke();
		}

		protected bool _Remove(T obj)
		{
			bool res = mCache.Remove(obj);
			CacheChanged?.Invoke();
			return res;
		}

		protected void _RemoveAt(int index)
		{
			mCache.RemoveAt(index);
			CacheChanged?.Invoke();
		}

		/// <summary>
		/// Adds object to cache 
		/// </summary>
		/// <param name="obj">Object to add</param>
		public void Add(T obj)
		{
			if (!Active)
				return;

			if (obj == null)
				return;

			lock (mLock)
			{
				foreach (T item in mCache)
				{
					if (item.Equals(obj))
					{
						if (_Remove(item))
						{
							_Add(obj);
							LogCache();
						}
						// Returning right after the move keeps the enumerator from stepping on
						// again over the changed list. An equal item is replaced by the new object
						// at the newest place, so the count never grows.
						return;
					}
				}

				// Index 0 always holds the oldest item, because every add and every hit appends at
				// the end.
				if (Count == mMaxSize)
				{
					_RemoveAt(0);
				}
				_Add(obj);
				LogCache();
			}
		}

		/// <summary>
		/// Gets chached object by predicate
		/// </summary>
		/// <param name="predicate">Predicate defines which item to return </param>
		/// <returns>Found object</returns>
		public T Get(Predicate<T> predicate)
		{
			if (!Active)
				return null;

			if (predicate == null)
				return null;

			lock (mLock)
			{
				foreach (T item in mCache)
				{
					if (predicate(item))
					{
						if (_Remove(item))
						{
							_Add(item);
							LogCache();
						}
						return item;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets list of chached items by predicate
		/// </summary>
		/// <param name="predicate">Predicate defines which objects to search</param>
		/// <returns>List of objects</returns>
		public List<T> GetAll(Predicate<T> predicate)
		{
			if (!Active)
				return null;

			if (predicate == null)
				return null;

			lock (mLock)
			{
				List<T> res = new List<T>();

				foreach (T item in mCache)
				{
					if (predicate(item))
					{
						res.Add(item);
					}
				}

				// Items are moved only after the scan above has finished, because changing the
				// list inside its own foreach would throw. Each match goes to the end, so the
				// matches keep their order and become the newest.
				foreach (T item in res)
				{
					bool _ = _Remove(item);
					_Add(item);
				}

				return res;
			}
		}

		/// <summary>
		/// Gets all items in the cache 
		/// </summary>
		/// <returns>List of all items in the cache</returns>
		public List<T> GetAllItems()
		{
			if (!Active)
				return null;

			lock (mLock)
			{
				List<T> res = new List<T>();
				// The copy lets callers walk the result while other threads change the cache.
				res.AddRange(mCache);
				return res;
			}
		}

		/// <summary>
		/// Removes chached object by predicate
		/// </summary>
		/// <param name="predicate">Predicate defines which item to return</param>
		public void Remove(Predicate<T> predicate)
		{
			if (!Active)
				return;

			if (predicate == null)
				return;

			lock (mLock)
			{
				foreach (T item in mCache)
				{
					if (predicate(item))
					{
						bool _ = _Remove(item);
						LogCache();
						return;
					}
				}
			}
		}

		/// <summary>
		/// Removes all found chached objects by predicate
		/// </summary>
		/// <param name="predicate">Predicate defines which item to return</param>
		public void RemoveAll(Predicate<T> predicate)
		{
			if (!Active)
				return;

			if (predicate == null)
				return;

			lock (mLock)
			{
				int removeCount = 0;
				// Walking from the end means each RemoveAt shifts only the items already visited,
				// so no index is skipped.
				for (int i = Count - 1; i >= 0; --i)
				{
					if (predicate(mCache[i]))
					{
						_RemoveAt(i);
						++removeCount;
					}
				}

				if (removeCount > 0)
				{
					LogCache();
				}
			}
		}

		/// <summary>
		/// Clears the cache 
		/// </summary>
		public void Clear()
		{
			if (!Active)
				return;

			lock (mLock)
			{
				mCache.Clear();
				CacheChanged?.Invoke();
			}
		}

		protected void LogCache() 
		{ }
	}
}
