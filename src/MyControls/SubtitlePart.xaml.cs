/*
 * Shows one subtitle's text in a label with a matching tooltip. It swaps the border background
 * between two resource brushes as the mouse enters and leaves.
 */
using static VideoMaker.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VideoMaker.MyControls
{
    /// <summary>
    /// SubtitlePart.xaml 的交互逻辑
    /// </summary>
    public partial class SubtitlePart : UserControl
    {
        /// <summary>
        /// Assign this before the control loads. The label reads the content once in
        /// UserControl_Loaded, so later changes to the object are not shown.
        /// </summary>
        public Subtitle subtitle = new Subtitle();

        public SubtitlePart()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            label_Subtitle.Content = subtitle.content;
            label_Subtitle.ToolTip = subtitle.content;
        }

        private void border_Subtitle_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // FindResource throws if the key cannot be found. If the resource is not a
            // SolidColorBrush, the `as` cast yields null and the background is cleared.
            border_Subtitle.Background = this.FindResource("LightWhite") as SolidColorBrush;
        }

        private void border_Subtitle_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            border_Subtitle.Background = this.FindResource("BackgroundColor_Active") as SolidColorBrush;
        }
    }
}
