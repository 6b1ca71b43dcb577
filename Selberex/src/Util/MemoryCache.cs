/*
 * Keeps objects by string key in a dictionary, with optional expiry and a size cap. Get drops an
 * expired entry when it is read and refreshes the access time of a live one. Put replaces any
 * entry under the key. Once the count exceeds MaxItems, Put then removes the least recently
 * accessed share given by DeletePercentage, followed by every entry already expired.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selberex.Util
{
    class MemoryCache
    {
        public MemoryCache()
        {
            MaxItems = 2048;
            DeletePercentage = 0.33;
        }

        public int MaxItems { get; set; }
        double _deletePercentage;
        public double DeletePercentage
        {
            get
            {
                return _deletePercentage;
            }
            set
            {
                // A value of 0 takes nothing by access time, so a full cache then sheds only
                // expired entries.
                if (value < 0.0 || value > 1.0)
                {
                    throw new ArgumentException("DeletePercentage can only be 0.00 to 1.00");
                }
                _deletePercentage = value;
            }
        }

        private readonly IDictionary<string, CacheEntry> _cache = new Dictionary<string, CacheEntry>(1024);

        public object Get(string key)
        {
            if (!_cache.ContainsKey(key)) return null;

            var entry = _cache[key];

            if (DateTime.Now > entry.ExpireTime)
            {
                _cache.Remove(key);
                return null;
            }

            entry.UpdateLastAccessed();

            return entry.Item;
        }

        public void Put(string key, object item, TimeSpan maxValidity = default(TimeSpan))
        {
            // A zero validity means no expiry and is stored as DateTime.MaxValue, so such an entry
            // leaves only by eviction.
            _cache[key] = new CacheEntry(item, (maxValidity == default(TimeSpan)) ? DateTime.MaxValue : DateTime.Now + maxValidity);
            PotentiallyMakeRoom();
        }


        void PotentiallyMakeRoom()
        {
            if (_cache.Count <= MaxItems)
                return;

            // With the defaults, reaching 2049 entries removes (int)(2048 * 0.33) = 675 of the
            // least recently accessed ones, leaving 1374. The new entry has the latest access
            // time, so it is normally kept.
            var remove = _cache.OrderBy(item => item.Value.LastAccessed).Take((int)(MaxItems * DeletePercentage));
            foreach (var item in remove)
            {
                _cache.Remove(item.Key);
            }

            // ToList collects the expired pairs first, because a dictionary cannot be changed
            // while it is being enumerated.
            var expired = _cache.Where(x => (DateTime.Now > x.Value.ExpireTime)).ToList();
            foreach (var item in expired)
            {
                _cache.Remove(item.Key);
            }
        }

        private class CacheEntry
        {
            public CacheEntry(object item, DateTime expireTime)
            {
                Item = item;
                ExpireTime = expireTime;
                LastAccessed = DateTime.Now;
            }

            public object Item { get; private set; }
            public DateTime ExpireTime { get; set; }

            public DateTime LastAccessed { get; private set; }
            public void UpdateLastAccessed()
            {
                LastAccessed = DateTime.Now;
            }
        }

    }
}
