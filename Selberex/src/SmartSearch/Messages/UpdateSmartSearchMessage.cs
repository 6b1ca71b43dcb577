/*
 * Message object carrying one SmartSearch instance, which can also be replaced after construction.
 */
namespace Selberex.SmartSearch.Messages
{
    class UpdateSmartSearchMessage
    {
        public SmartSearch SmartSearch { get; set; }

        public UpdateSmartSearchMessage(SmartSearch smartSearch)
        {
            this.SmartSearch = smartSearch;
        }
    }
}
