/*
 * Produces a brush that is lighter or darker than the bound SolidColorBrush, shifting R, G and B
 * by the integer passed as the converter parameter and clamping each channel to 0–255; alpha is
 * kept. Being a MarkupExtension that returns itself, it can be used inline in XAML without a
 * resource.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace VideoMaker.Lib
{
    public class HoverColorConverter : System.Windows.Markup.MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int step = int.Parse(parameter.ToString());
            Color color = (value as SolidColorBrush).Color;
            // In the default unchecked context, adding (byte)step wraps around, so a negative step
            // subtracts. For example, with step −20 and R = 100, 100 + 236 = 336, which wraps to
            // 80.
            if (color.R + step >= 0 && color.R + step <= 255)
            {
                color.R += (byte)step;
            }
            else if (color.R + step < 0)
            {
                // R + step below zero is clamped to 0; for example, R = 10 with step −20.
                color.R = 0;
            }
            else
            {
                color.R = 255;
            }

            if (color.G + step >= 0 && color.G + step <= 255)
            {
                color.G += (byte)step;
            }
            else if (color.G + step < 0)
            {
                color.G = 0;
            }
            else
            {
                color.G = 255;
            }

            if (color.B + step >= 0 && color.B + step <= 255)
            {
                color.B += (byte)step;
            }
            else if (color.B + step < 0)
            {
                color.B = 0;
            }
            else
            {
                color.B = 255;
            }

            return new SolidColorBrush(color);
        }

        /// <summary>
        /// Conversion is one-way; binding back yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
