/*
 * Maps a bound boolean to a WPF Visibility. ProvideValue returns the converter itself, so it can
 * be written inline in XAML as a markup extension instead of being declared as a resource.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace VideoMaker.Lib
{
    /// <summary>
    /// 将 Boolean 转为 Visibility 类型
    /// </summary>
    public class BooleanToVisibility : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? isVisible = value as bool?;
            // Only a boxed true gives Visible. False, null or a non-boolean value falls through
            // and gives Collapsed when any converter parameter is supplied, and Hidden otherwise.
            if (isVisible.HasValue && isVisible.Value)
                return Visibility.Visible;
            else if (parameter != null)
                return Visibility.Collapsed;
            return Visibility.Hidden;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
