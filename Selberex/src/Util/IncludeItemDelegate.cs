namespace Selberex.Util
{
    /// <summary>
    /// Tells whether a list item passes a filter. It takes an object because one filter serves
    /// lists of different element types.
    /// </summary>
    public delegate bool IncludeItemDelegate(object item);
}
