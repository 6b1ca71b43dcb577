/*
 * Row contract for the data grid. It exposes subject, size, date, NFO id, password flag, rating,
 * inlines and newsgroups, plus readable size and age strings and a numeric rating for sorting.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using Selberex.Views;

namespace Selberex.Panes
{
    public interface IDataGridItem : IModelDataGridItem
    {
        string Subject { get; }
        long Size { get; }
        DateTime Date { get; }
        string NfoFileId { get; }
        int NeedsPassword { get; }
        float? Rating { get; }
        IEnumerable<Inline> Inlines { get; }
        string Newsgroups { get; }

        string ReadableSize { get; }
        string ReadableAge { get; }
        double SortableRating { get; }
    }
}
