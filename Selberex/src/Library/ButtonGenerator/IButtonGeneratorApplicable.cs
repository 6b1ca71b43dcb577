/*
 * Contract mapping a library entry to a list of library files.
 */
using System.Collections.Generic;
using Selberex.Models;

namespace Selberex.Library.ButtonGenerator
{
    interface IButtonGeneratorApplicable
    {
        IList<LibraryFile> IsApplicable(LibraryEntry entry);
    }
}
