/*
 * Decides whether a library entry has any file carrying one given property, and returns the
 * matching files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selberex.Models;
using Selberex.Panes;
using Selberex.Views;

namespace Selberex.Library.ButtonGenerator
{
	internal class PropertiesButtonGeneratorApplicable : IButtonGeneratorApplicable
	{
		private readonly Property _property;

		public PropertiesButtonGeneratorApplicable(Property property)
		{
			_property = property;
		}

		public IList<LibraryFile> IsApplicable(LibraryEntry entry)
		{
			// Matching relies on Contains, so it follows Property's equality.
			var list = (entry.Files.Where((n) => { return n.Properties.Contains(_property); })).ToList();
			if (list.Count == 0)
			{
				// An entry with no matching file gives null rather than an empty list, so callers
				// check for null.
				return null;
			}
			return list;
		}
	}
}
