/*
 * Contract that builds a parameterless action from a list of library files.
 */
using System;
using System.Collections.Generic;
using Selberex.Models;

namespace Selberex.Library.ButtonGenerator
{
    interface IButtonGeneratorCommandGenerator
    {
        Action GenerateCommand(IList<LibraryFile> files);
    }
}
