/*
 * Turns the selected navigation entry into the page to display for a one-way WPF binding. The
 * binding's converter parameter must be a NavigationCache, and that cache resolves the entry to
 * its page.
 */
namespace Selberex.Navigation
{
    internal class NavigationEntryToPageConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var entryCache = (NavigationCache)parameter;
            // With no entry chosen the shown page stays.
            if (value == null)
            {
                return System.Windows.Data.Binding.DoNothing;
            }
            // Both casts throw if the parameter is not a NavigationCache or the value is not a
            // NavigationEntry.
            return entryCache.GetNavigationTarget((NavigationEntry)value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
