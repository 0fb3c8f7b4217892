/*
 * Turns a tick count into a relative Chinese timestamp such as minutes or hours ago, or into an
 * absolute date once it is older than two days. Like the other converters, it returns itself from
 * ProvideValue so XAML can use it inline.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace VideoMaker.Lib
{
    /// <summary>
    /// 将 DateTime 转为 string 类型
    /// </summary>
    public class DateTimeToStringConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed long of DateTime ticks. Null or zero returns UnsetValue,
            // so the binding target falls back to its fallback or default value instead of showing
            // a year-one date.
            if (value == null || ((long)value) == 0)
            {
                return DependencyProperty.UnsetValue;
            }
            DateTime date = new(((long)value));
            // Each branch floors the largest unit that exceeds one. For example, 90 minutes gives
            // TotalHours 1.5 and "1小时前", while exactly 60 minutes fails the hours test and gives
            // "60分钟前". Spans under one second, and future times (negative spans), fall through to
            // "刚刚".
            TimeSpan span= DateTime.Now-date;
            if (span.TotalDays > 2)
            {
                return date.ToString("yyyy/MM/dd HH:mm");
            }
            else if (span.TotalDays > 1)
            {
                return $"{(int)Math.Floor(span.TotalDays)}天前";
            }
            else if (span.TotalHours > 1)
            {
                return $"{(int)Math.Floor(span.TotalHours)}小时前";
            }
            else if (span.TotalMinutes > 1)
            {
                return $"{(int)Math.Floor(span.TotalMinutes)}分钟前";
            }
            else if (span.TotalSeconds >= 1)
            {
                return $"{(int)Math.Floor(span.TotalSeconds)}秒前";
            }
            else
            {
                return "刚刚";
            }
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
