using System.Collections.Generic;
using System.Linq;
using Selberex.Models;

namespace Selberex.Library.ButtonGenerator
{
    /* This button generator creates a button for every file in the filelist
     * that matches the specific types.
     */
    internal class MainTypeButtonGeneratorApplicable : IButtonGeneratorApplicable
    {
        private readonly bool _propertiesAllowed;
        private readonly MediaType _type;

        public MainTypeButtonGeneratorApplicable(MediaType type, bool propertiesAllowed = true)
        {
            _type = type;
            _propertiesAllowed = propertiesAllowed;
        }

        /// <summary>
        /// Returns null when the entry's own type differs. Otherwise it returns the matching files,
        /// possibly an empty list.
        /// </summary>
        public IList<LibraryFile> IsApplicable(LibraryEntry entry)
        {
            if (entry.Type != _type) return null;
            // With propertiesAllowed false, files that carry any properties are left out.
            return entry.Files.Where(n => n.Type == _type && (_propertiesAllowed || n.Properties.Count == 0)).ToList();
        }
    }
}
