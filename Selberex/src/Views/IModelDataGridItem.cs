using System.Windows;
using Selberex.Models;

namespace Selberex.Views
{
    /// <summary>
    /// What TitleView needs of a result row.
    /// </summary>
    public interface IModelDataGridItem
    {
        string Id { get; }
        Visibility Visibility { get; }
        Filegroup.MediaTypeEnum MediaType { get; }
    }
}
