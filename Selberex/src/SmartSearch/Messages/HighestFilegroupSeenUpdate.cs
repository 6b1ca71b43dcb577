/*
 * A plain message that pairs a smart search id with the timestamp of the latest filegroup seen;
 * the constructor sets both values, and both stay settable afterwards.
 */
using System;

namespace Selberex.SmartSearch.Messages
{
    public class HighestFilegroupSeenUpdate
    {
        public HighestFilegroupSeenUpdate(int smartSearchId, DateTime latestSeenFilegroupTimestamp)
        {
            SmartSearchId = smartSearchId;
            LatestSeenFilegroupTimestamp = latestSeenFilegroupTimestamp;
        }

        public int SmartSearchId { get; set; }

        public DateTime LatestSeenFilegroupTimestamp { get; set; }
    }
}
