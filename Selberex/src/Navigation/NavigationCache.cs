/*
 * Creates each navigation entry's page once, on first request, through the entry's creation
 * delegate, and returns that stored object on every later request for the same entry.
 */
using System.Collections.Generic;

namespace Selberex.Navigation
{
    class NavigationCache
    {
        public object GetNavigationTarget(NavigationEntry entry)
        {
            if (entry == null)
            {
                return null;
            }

            if (_cache.ContainsKey(entry))
            {
                return _cache[entry];
            }
            var page = entry.PageCreationDelegate.Invoke(entry);
            // A null page is stored too, so the delegate runs at most once per entry.
            _cache[entry] = page;
            return page;
        }

        private readonly Dictionary<NavigationEntry, object> _cache = new Dictionary<NavigationEntry, object>();
    }
}
