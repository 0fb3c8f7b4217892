/*
 * Lets the user edit a video's subtitle source text in a popup hosted by the main window. On load,
 * the page shows the recommended word range and the current text from the assigned Video. Saving
 * splits the text with StrHelper.Split on a background thread. Any part longer than 35 characters
 * is rejected with a toast; otherwise the text is written back to the video and the popup closes.
 * Every UI change made from that thread goes through the dispatcher.
 */
using static VideoMaker.Model;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using VideoMaker.Lib;

namespace VideoMaker.Pages
{
    /// <summary>
    /// SubtitleEdit.xaml 的交互逻辑
    /// </summary>
    public partial class SubtitleEdit : UserControl
    {
        public bool success = false;
        private MainWindow mainWindow;
        /// <summary>
        /// Assign this before the control loads. Both the Loaded handler and the save path
        /// dereference it.
        /// </summary>
        public Video video;
        public List<string> subtitles = new List<string>();

        public SubtitleEdit(MainWindow mWindow)
        {
            InitializeComponent();
            mainWindow = mWindow;
        }
        private void Btn_Close_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mainWindow.CloseMessageControl();
        }
        private void Btn_Ok_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The text is read on the UI thread before the worker starts, because the worker
            // cannot touch controls directly.
            string text = textBox_Subtitle.Text;
            new Thread(() =>
            {
                //检测是否有特别长的段落
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                    btn_Ok.IsEnabled= false;
                    btn_Ok.Text = "检测中...";
                }));
                List<string> parts = StrHelper.Split(text);
                foreach (string part in parts)
                {
                    // The first part over 35 characters stops the check. The button is re-enabled
                    // and its label restored, and nothing is saved.
                    if (part.Length > 35)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                        {
                            mainWindow.ShowToast("有超长的句子，请使用标点符号分割：" + part, System.Windows.Media.Colors.DarkRed, System.Windows.Media.Color.FromRgb(255, 200, 200));
                            btn_Ok.IsEnabled = true;
                            btn_Ok.Text = "保存";
                        }));
                        return;
                    }
                }
                // Reached only when every part is within the limit. The video is updated and the
                // popup closed on the UI thread.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                    //保存
                    video.subtitle_source = text;
                    mainWindow.CloseMessageControl();
                }));
            })
            { IsBackground = true }.Start();
        }

        private void comboBox_Ai_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            label_Tip.Text = "提示：根据当前视频长度建议保持文案在" + video.subtitle_word_count_recommend_min + "到" + video.subtitle_word_count_recommend_max + "字";
            textBox_Subtitle.Text = video.subtitle_source;
        }

        private void textBox_Subtitle_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The count drops CR and LF but includes spaces and punctuation. For example,
            // "ab\r\ncd" counts as 4.
            label_WordCount.Content = "当前已输入" + textBox_Subtitle.Text.Replace("\r", "").Replace("\n", "").Length.ToString() + "字";
        }
    }
}
