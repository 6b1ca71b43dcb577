/*
 * An empty message class, so receivers can act only on its type.
 */
namespace Selberex.Messages
{
    class ClearSavedSearchesMessage
    {
        public ClearSavedSearchesMessage()
        {
        }
    }
}
