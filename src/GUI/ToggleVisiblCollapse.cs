/*
 * Converts a bool binding value to a WPF Visibility: true shows the element and false collapses
 * it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Lief.GUI {
  public class ToggleVisiblCollapse : IValueConverter {
    public object Convert (object value,
                           Type targetType,
                           object parameter,
                           System.Globalization.CultureInfo culture) {
      // The value must be a boxed bool. Collapsed, unlike Hidden, also frees the element's layout
      // space.
      return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack (object value,
                               Type targetType,
                               object parameter,
                               System.Globalization.CultureInfo culture) {
      throw new NotImplementedException();
    }
  }
}
