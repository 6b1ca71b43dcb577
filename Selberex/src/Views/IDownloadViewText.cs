namespace Selberex.Views
{
    /// <summary>
    /// A panel DownloadView can show; DownloadView hands its DescriptionText to the shown panel.
    /// </summary>
    public interface IDownloadViewText
    {
        object DescriptionText { get; set; }
    }

    /// <summary>
    /// A panel that also shows DownloadView's DetailText.
    /// </summary>
    public interface IDownloadViewDetailText
    {
        object DetailText { get; set; }
    }
}
