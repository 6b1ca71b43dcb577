/*
 * Carries a smart search's id with its new file-group count; both are set in the constructor and
 * remain publicly settable.
 */
namespace Selberex.SmartSearch.Messages
{
    class SmartSearchNewFilegroupCountUpdatedMessage
    {
        public int SmartSearchId { get; set; }

        public int NewFilegroupsCount { get; set; }

        public SmartSearchNewFilegroupCountUpdatedMessage(int smartSearchId, int newFilegroupsCount) {
            SmartSearchId = smartSearchId;
            NewFilegroupsCount = newFilegroupsCount;
        }
    }
}
