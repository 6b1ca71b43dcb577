/*
 * Wraps a single NavigationEntry in a message object, settable after construction.
 */
using Selberex.Navigation;

namespace Selberex.Messages
{
    public class NavigateMessage
    {
        public NavigateMessage(NavigationEntry entry)
        {
            Entry = entry;
        }

        public NavigationEntry Entry { get; set; }
    }
}
