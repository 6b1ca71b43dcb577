/*
 * Adds an attached BindableSource property so that a WebBrowser's Source can be driven by data
 * binding. Whenever the attached Uri changes, the change callback copies the new value onto the
 * browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace Selberex.Util
{
    public static class WebBrowserUtility
    {
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(Uri), typeof(WebBrowserUtility),
            new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        public static Uri GetBindableSource(DependencyObject obj)
        {
            return (Uri)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, Uri value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var browser = o as WebBrowser;
            // Attaching the property to anything other than a WebBrowser is silently ignored.
            if (browser == null)
                return;
            browser.Source = (Uri)e.NewValue;
        }
    }
}
