using System;
using System.Collections.Generic;

namespace CaldaVel.EFTAdhoc.Common
{
    /// <summary>
    /// Process-wide cache. An item is returned until its duration has passed, then it is dropped.
    /// </summary>
    public class Cache
    {
        private static Cache _Current = new Cache();
        private Dictionary<string, CacheItem> _Items = new Dictionary<string, CacheItem>();

        public static Cache Current
        {
            get { return _Current; }
        }

        /// <summary>
        /// Null when the key is missing or its item has expired.
        /// </summary>
        public CacheItem this[string key]
        {
            get
            {
                lock (_Items)
                {
                    CacheItem item;
                    if (_Items.TryGetValue(key, out item) && DateTime.Now < item.Expires)
                    {
                        return item;
                    }
                    _Items.Remove(key);
                    return null;
                }
            }
        }

        public void Add(string key, CacheItem item)
        {
            lock (_Items)
            {
                _Items[key] = item;
            }
        }
    }

    public class CacheItem
    {
        private object _Data;
        internal DateTime Expires;

        public CacheItem(TimeSpan duration, object data)
        {
            _Data = data;
            Expires = DateTime.Now.Add(duration);
        }

        public object GetData()
        {
            return _Data;
        }
    }
}
