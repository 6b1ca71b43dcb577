namespace Selberex.Util
{
    /// <summary>
    /// How long a formatted duration or progress text is.
    /// </summary>
    public enum FormatMode
    {
        FormatModeShort,
        FormatModeLong
    }
}
