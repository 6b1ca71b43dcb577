namespace Selberex.Messages
{
    /// <summary>
    /// Hide the progress bar and clear the text of the current download
    /// </summary>
    class CurrentDownloadHideProgress
    {
    }
}
