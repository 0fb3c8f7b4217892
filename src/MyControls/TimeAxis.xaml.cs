/*
 * A slider that rebuilds its tick list on every render and draws an hh:mm:ss label for each tick.
 * A slider value v stands for TotalTicks × v / 100 TimeSpan ticks, so the tick labels show times
 * along a total duration held in TotalTicks.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VideoMaker.MyControls
{
    /// <summary>
    /// 带时间刻度的时间轴
    /// </summary>
    public class TimeAxis : Slider
    {
        public bool Updating = false;
        /// <summary>
        /// This is the total duration in TimeSpan ticks that slider values are scaled against. Set
        /// it before rendering, or the labels reflect this large default.
        /// </summary>
        public long TotalTicks = 99999999999;

        protected override void OnRender(DrawingContext dc)
        {
            this.Ticks.Clear();

            Size size = new Size(this.ActualWidth, this.ActualHeight);
            // Example: Minimum 0, Maximum 100 and TickFrequency 10 give 11, and the zero remainder
            // drops it to 10, so the end value gets no label. A frequency of 30 gives 4 ticks: 0,
            // 30, 60 and 90.
            int ticks = (int)((Maximum - Minimum) / TickFrequency) + 1;
            if ((Maximum - Minimum) % TickFrequency == 0d)
            {
                ticks--;
            }

            // Example: a width of 500 with range 100 and frequency 10 puts labels 50 pixels apart.
            // Each label is drawn 32 pixels below the top edge.
            double tickDistance = size.Width * TickFrequency / (Maximum - Minimum);//这个值决定了每个刻度的距离
            FormattedText formattedText = null;

            for (int i = 0; i < ticks; i++)
            {
                // Example: TotalTicks 6,000,000,000 (ten minutes), Minimum 0, frequency 10 and i =
                // 3 give value 30, which is 1,800,000,000 ticks and the label "00:03:00".
                TimeSpan time = new TimeSpan((long)(TotalTicks / 100d * (Minimum + TickFrequency * i)));
                string s = time.ToString(@"hh\:mm\:ss");
                this.Ticks.Add(Minimum + TickFrequency * i);//添加主刻度

                formattedText = new FormattedText(s
                    , CultureInfo.GetCultureInfo("en-us")
                    , FlowDirection.LeftToRight
                    , new Typeface("Verdana"), 12.0, Brushes.Wheat);
                dc.DrawText(formattedText, new Point(tickDistance * i, 32));
            }
        }
    }
}
