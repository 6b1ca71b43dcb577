/*
 * Carries the deleted library entry so that receivers can drop the rows that match it.
 */
using Selberex.Models;

namespace Selberex.Messages
{
    public class LibraryEntryDeletedMessage
    {
        public LibraryEntryDeletedMessage(LibraryEntry libraryEntry)
        {
            LibraryEntry = libraryEntry;
        }

        public LibraryEntry LibraryEntry { get; set; }
    }
}
