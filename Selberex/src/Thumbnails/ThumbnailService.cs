/*
 * Looks up video thumbnail information per file group. A cache hit calls the callback
 * synchronously, before the method returns. On a miss it queues a normal-priority request, caches
 * the parsed result and calls back later on the caller's dispatcher.
 */
using System.Collections.Generic;
using Selberex.Models;
using Selberex.Protocol;
using Ninject;
using Selberex.Util;

namespace Selberex.Thumbnails
{
    class ThumbnailService : IThumbnailService
    {
        private readonly IKernel _kernel;
        private readonly MemoryCache _cache = new MemoryCache();

        public ThumbnailService(IKernel kernel)
        {
            _kernel = kernel;
        }

        public void GetThumbnailInfo(string filegroupId, ThumbnailInfoCallback callback)
        {
            var cacheKey = CacheKey(filegroupId);
            // Entries are stored with no validity limit, so they stay until evicted for room.
            var thumbnailInfo = (ThumbnailInfo)_cache.Get(cacheKey);
            if (thumbnailInfo != null)
            {
                callback(thumbnailInfo);
                return;
            }

            var request = new ProtocolRequest("thumbnail", "request_video_thumbnail_information",
                new Dictionary<string, object> {{"filegroup_id", filegroupId}},
                ProtocolRequest.RequestPriority.PriorityNormal);
            // Each lookup gets a fresh connection, since a connection holds the state of one
            // request.
            var connection = _kernel.Get<ProtocolConnection>();
            connection.QueueRequest(request, response =>
            {
                var ret = ThumbnailInfo.FromResponse(filegroupId, response.Parameter["results"]);
                _cache.Put(cacheKey, ret);
                callback(ret);
            }, (error, message, response) =>
            {
                // Failures reach the callback as null and are not cached, so the next call asks
                // the server again.
                callback(null);
            }, 5 * 60 * 1000); // 5 minutes
        }

        private string CacheKey(string filegroupId)
        {
            return string.Format("thumbnail:fgid:{0}", filegroupId);
        }
    }
}
