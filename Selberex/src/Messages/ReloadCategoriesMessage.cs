/*
 * Carries no data, so only its type distinguishes this message.
 */
namespace Selberex.Messages
{
    class ReloadCategoriesMessage
    {
    }
}
