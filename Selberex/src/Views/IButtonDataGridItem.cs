using System.Windows.Controls;

namespace Selberex.Views
{
    /// <summary>
    /// A row that TitleView shows as a pair of buttons instead of a title.
    /// </summary>
    public interface IButtonDataGridItem
    {
        bool IsButton { get; }
        void ConfigureButton(Button moreButton, Button allButton);
    }
}
