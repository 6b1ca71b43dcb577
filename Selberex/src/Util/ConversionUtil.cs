/*
 * Provides two WPF binding converters and a placeholder image built once: a zero-based page index
 * shown as one-based text, an enum value matched against the member named by the converter
 * parameter, and a translucent accent-colour square that is reused after the first call.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Selberex.Util {
  internal class CurrentPageConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      return string.Format("{0}", (int) value + 1);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      int valueAsInt;
      // Text "3" goes back as index 2, and text that does not parse as an int goes back as 0.
      return int.TryParse((string) value, out valueAsInt) ? valueAsInt - 1 : 0;
    }
  }

  internal class EnumMatchToBooleanConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      string enumString = parameter as string;
      if (enumString == null)
        return Binding.DoNothing;

      // Values that match no defined member, such as an int cast to the enum, yield DoNothing
      // instead of true or false.
      if (!Enum.IsDefined(value.GetType(), value))
        return Binding.DoNothing;

      object enumValue = Enum.Parse(value.GetType(), enumString);

      return enumValue.Equals(value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      string enumString = parameter as string;
      // An unchecked control sends false, which leaves the source untouched; only true writes the
      // parameter's member back.
      if (enumString == null || value.Equals(false))
        return Binding.DoNothing;

      return Enum.Parse(targetType, enumString);
    }
  }

 

  internal class ImageUtil {
    private static DrawingImage _libraryPlaceholderImage;

    public static DrawingImage LibraryPlaceholder() {
      if (_libraryPlaceholderImage != null)
        return _libraryPlaceholderImage;

      var accentColor = (Color) Application.Current.FindResource("AccentColor");
      // Color is a struct, so this sets alpha to 50 of 255 on a local copy and leaves the
      // AccentColor resource unchanged.
      accentColor.A = 50; //Less opacity than the original
      var accentColorTranslucent = new SolidColorBrush(accentColor);
      
      _libraryPlaceholderImage = new DrawingImage(
        new GeometryDrawing(accentColorTranslucent, new Pen(accentColorTranslucent, 0.0),
          new RectangleGeometry(new System.Windows.Rect(0, 0, 100, 100))));

      return _libraryPlaceholderImage;
    }
  }
}
