/*
 * Converts a bound value to Visibility: only a boxed true collapses the element, while false, null
 * or any non-bool value leaves it visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ets2Overlay;

/// <summary>Maps true to Collapsed and everything else to Visible.</summary>
public sealed class InverseBoolToVisibility : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool b && b ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// A binding that pushes a value back to its source gets NotSupportedException.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
