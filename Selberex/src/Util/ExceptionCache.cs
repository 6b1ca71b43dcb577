using System;
using System.Collections.Generic;

namespace Selberex.Util
{
    /// <summary>
    /// Keeps every exception caught so far, one ExceptionInfo for each group of similar ones.
    /// </summary>
    sealed class ExceptionCache
    {
        private static readonly ExceptionCache _instance = new ExceptionCache();

        private readonly List<ExceptionInfo> _exceptionInfos = new List<ExceptionInfo>();

        public static ExceptionCache Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Returns the stored info of a similar exception, counted once more, or else stores and
        /// returns a new one. Exceptions may come from any thread.
        /// </summary>
        public ExceptionInfo Add(Exception exception)
        {
            var info = new ExceptionInfo(exception);
            lock (_exceptionInfos)
            {
                foreach (var known in _exceptionInfos)
                {
                    if (known.SimilarTo(info))
                    {
                        known.Again();
                        return known;
                    }
                }
                _exceptionInfos.Add(info);
            }
            return info;
        }
    }
}
