/*
 * Treats every library entry as applicable by returning its whole file list unfiltered, whatever
 * the entry holds.
 */
using Selberex.Models;

namespace Selberex.Library.ButtonGenerator
{
    class AlwaysOnButtonGeneratorApplicable : IButtonGeneratorApplicable
    {
        public System.Collections.Generic.IList<Models.LibraryFile> IsApplicable(Models.LibraryEntry entry)
        {
            return entry.Files;
        }
    }
}
