/*
 * Carries a smart search that the user has edited.
 */
namespace Selberex.SmartSearch.Messages {
    public class UserEditedSmartSearchMessage {
        public SmartSearch SmartSearch { get; set; }

        public UserEditedSmartSearchMessage(SmartSearch smartSearch) {
            SmartSearch = smartSearch;
        }
    }
}
