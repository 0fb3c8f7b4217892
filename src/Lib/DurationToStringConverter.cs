/*
 * Formats a duration, given as a tick count, as hours:minutes:seconds text. It can be used inline
 * in XAML as a markup extension.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace VideoMaker.Lib
{
    /// <summary>
    /// 将持续时间转为字符串：以时:分:秒格式表示
    /// </summary>
    public class DurationToStringConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or zero duration returns UnsetValue, so the target shows its fallback instead
            // of "00:00:00".
            if (value == null || ((long)value) == 0)
            {
                return DependencyProperty.UnsetValue;
            }
            TimeSpan timeSpan = new((long)value);
            // The hh field holds only the hours within a day, so days are dropped and so are
            // fractions of a second. For example, 25 hours prints "01:00:00".
            return timeSpan.ToString(@"hh\:mm\:ss");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
