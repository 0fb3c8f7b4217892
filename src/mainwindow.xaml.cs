/*
 * Code-behind for the main window of a video-assembly tool. It draws its own borderless frame,
 * loads saved settings into sliders and combo boxes, and keeps a shared list of Video items that
 * the user fills from file and folder dialogs. A background thread started on load polls that list
 * every 100 ms and fills in missing durations and sizes through Lib.Ffmpeg, disabling the output
 * button while it works. Folder imports of text and mp3 files assign them to videos by length
 * heuristics. Each settings change goes through UpdateSubtitlePreview, which restyles the preview
 * and writes the values back into config, saved on close. Overlay panels block their caller in a
 * nested dispatcher frame until CloseMessageControl clears a flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using static VideoMaker.Model;
using VideoMaker.MyControls;
using VideoMaker.Pages;
using Brushes = System.Windows.Media.Brushes;
using Button = VideoMaker.MyControls.Button;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using TextBox = VideoMaker.MyControls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace VideoMaker
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑  
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Native call that opens a console window for the process; Window_Loaded calls it only
        /// when showlog.txt exists in the current directory, so console output becomes visible.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Kernel32")]
        public static extern void AllocConsole();
        [System.Runtime.InteropServices.DllImport("Kernel32")]
        public static extern void FreeConsole();
        /// <summary>
        /// Replaces the standard frame with a WindowChrome so the XAML can draw its own title bar.
        /// The top 40 units of the window act as the draggable caption area.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            WindowChrome windowChrome = new WindowChrome();

            windowChrome.CaptionHeight = 40;

            // Zero glass, zero corner radius and no Aero caption buttons leave a flat rectangular
            // frame, so closing, maximizing and minimizing rely on the Btn_close, Btn_max and
            // Btn_min handlers.
            windowChrome.GlassFrameThickness = new Thickness(0);
            windowChrome.CornerRadius = new CornerRadius(0);
            windowChrome.UseAeroCaptionButtons = false;
            //通过设置边框大小实现无边框情况下的窗体大小调整
            windowChrome.ResizeBorderThickness = new Thickness(5);

            WindowChrome.SetWindowChrome(this, windowChrome);//把windowChrome赋值到WindowChrome进行生效

            //根据激活与非激活窗口实现颜色改变
            Activated += MainWindow_Activated;
            // The two activation handlers swap the border color. SizeChanged keeps the content
            // margin correct when the window is maximized.
            Deactivated += MainWindow_Deactivated;
            //重绘大小改变事件委托
            SizeChanged += MainWindow_OnSizeChanged;
        }
        public string AppPath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Empty until Window_Loaded sets it. btn_PreviewVoice_Click builds preview mp3 paths under
        /// it, so those paths depend on loading having finished.
        /// </summary>
        public string AppPath_Temp = "";
        /// <summary>
        /// Shared between the UI thread and the StartGetVideoInfo poller. Additions, removals and
        /// the poller's index reads take lock(videolist). The list box is bound to this list
        /// itself, so changes appear only after Items.Refresh.
        /// </summary>
        public List<Video> videolist = new List<Video>();

        /// <summary>
        /// Replaced by Common.LoadConfig during load. UI changes write into it, and Window_Closed
        /// persists it.
        /// </summary>
        public Config config = new Config();
        /// <summary>
        /// One player is reused for every voice preview; each Open replaces the previous clip.
        /// </summary>
        public MediaPlayer player = new MediaPlayer();
        /// <summary>
        /// Set near the end of Window_Loaded. The font-size and padding slider handlers read it to
        /// copy slider values into their text boxes while the saved settings are being applied.
        /// </summary>
        private bool windowLoaded = false;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (File.Exists("showlog.txt"))
            {
                AllocConsole();
            }

            // Each item is the PropertyInfo of one named color in Colors. UpdateSubtitlePreview
            // turns the selected value's string back into a Color with ColorConverter.
            comboBox_Subtitle_Color.ItemsSource = typeof(Colors).GetProperties();

            AppPath_Temp = AppPath + "\\temp";
            if (!Directory.Exists(AppPath_Temp))
            {
                Directory.CreateDirectory(AppPath_Temp);
            }
            listBox_Videos.ItemsSource = videolist;
            // Starts the endless background poller. It is started only here, and each call would
            // start another thread scanning the same list.
            StartGetVideoInfo();
            config = Common.LoadConfig();
            #region

            // The font combo box has no items yet, so every UpdateSubtitlePreview triggered by
            // these assignments returns at its first check. It therefore cannot overwrite config
            // values that have not been applied yet.
            slider_Video_Volume.Value = config.video_volume;
            slider_Subtitle_Volume.Value = config.subtitle_volume;
            slider_Subtitle_Fontsize.Value = config.subtitle_fontsize;
            slider_Subtitle_Background_Padding.Value = config.subtitle_background_padding;
            slider_Subtitle_Background_Opacity.Value = config.subtitle_background_opacity;
            comboBox_Subtitle_Color.SelectedValue = config.subtitle_color;

            // index is the saved font's position among only the fonts that have a zh-cn name,
            // because i counts only those. Example: fonts A (no zh-cn name), B and C (both have
            // one, C saved) give B i=0 and C i=1, so index=1. If the saved name is not found,
            // index stays 0 and the first font is selected.
            int index = 0;
            int i = 0;
            foreach (System.Windows.Media.FontFamily item in System.Windows.Media.Fonts.SystemFontFamilies)
            {
                var all_name = item.FamilyNames;
                if (all_name.ContainsKey(System.Windows.Markup.XmlLanguage.GetLanguage("zh-cn")))
                {
                    string name_cn = null;
                    if (all_name.TryGetValue(System.Windows.Markup.XmlLanguage.GetLanguage("zh-cn"), out name_cn))
                    {
                        comboBox_Subtitle_Fontname.Items.Add(name_cn);
                        if (name_cn == config.subtitle_fontname)
                        {
                            index = i;
                        }
                    }
                    i++;
                }
            }
            // From here the font combo box has a selection, so UpdateSubtitlePreview stops
            // returning early.
            comboBox_Subtitle_Fontname.SelectedIndex = index;

            // Only voices whose Locale is exactly zh-CN are offered. The saved voice is restored
            // by value, and comboBox_VoiceName_SelectionChanged fills the style list for it.
            comboBox_VoiceName.ItemsSource = VideoMaker.Lib.TTS.ais.Where(item => item.Locale == "zh-CN");
            comboBox_VoiceName.SelectedValue = config.speech_voicename;
            #endregion
            windowLoaded = true;
            // The preview is refreshed again after 100 ms, marshalled back to the UI thread.
            // ActualHeight is zero until layout has run, and UpdateSubtitlePreview sizes the
            // background box from border_Subtitle_Background_Height.ActualHeight.
            new Thread(() =>
            {
                Thread.Sleep(100);
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    UpdateSubtitlePreview();
                }));
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs an endless background loop that fills in missing metadata. A Video with duration 0
        /// gets its duration, width and height from Lib.Ffmpeg. A Video that has a background file
        /// but bg_duration 0 gets that file's length. At most one of the two probes runs per item
        /// per pass, so an item needing both finishes over two passes.
        /// </summary>
        public void StartGetVideoInfo()
        {
            new Thread(() =>
            {
                while (true)
                {
                    // The count is taken once per pass, but the UI thread can remove items
                    // meanwhile. The bounds check below, under the list's lock, skips indexes that
                    // no longer exist.
                    int count = videolist.Count;
                    for (int i = 0; i < count; i++)
                    {
                        Video item;
                        lock (videolist)
                        {
                            item = videolist.Count > i ? videolist[i] : null;
                        }
                        if (item != null)
                        {
                            // duration 0 marks an unprobed video. If the probe itself returns 0,
                            // the item is probed again on every pass.
                            if (item.duration == 0)
                            {
                                // Only the first item that needs work in a pass disables the
                                // button. Loading then stays true until the end of the pass, so
                                // later items skip the Invoke.
                                if (!Loading)
                                {
                                    Dispatcher.Invoke(() =>
                                    {
                                        btn_OutPut.IsEnabled = false;
                                        btn_OutPut.Text = "处理中...";
                                    });
                                }
                                Loading = true;
                                // Probing runs on this worker thread; Dispatcher.Invoke is used
                                // only for control updates. wh[0] is the width and wh[1] the
                                // height.
                                int[] wh = Lib.Ffmpeg.GetWidthAndHeight(item.filename);
                                item.duration = Lib.Ffmpeg.GetLength(item.filename);
                                item.width = wh[0];
                                item.height = wh[1];
                                // Invoke blocks until the UI thread has refreshed, so each item's
                                // new values show as soon as it is probed.
                                Dispatcher.Invoke(() =>
                                {
                                    listBox_Videos.Items.Refresh();
                                });
                            }
                            else if (item.bg_filename.Length > 0 && item.bg_duration == 0)
                            {
                                if (!Loading)
                                {
                                    Dispatcher.Invoke(() =>
                                    {
                                        btn_OutPut.IsEnabled = false;
                                        btn_OutPut.Text = "处理中...";
                                    });
                                }
                                Loading = true;
                                // The SelectBg menu action resets bg_duration to 0 together with
                                // the new file name, which sends the item back to this branch.
                                item.bg_duration = Lib.Ffmpeg.GetLength(item.bg_filename);
                            }
                        }
                    }
                    // The button is re-enabled only when some probe ran this pass. A pass with
                    // nothing to do leaves the button as it is.
                    if (Loading)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            btn_OutPut.IsEnabled = true;
                            btn_OutPut.Text = "开始生成";
                        });
                    }
                    Loading = false;
                    Thread.Sleep(100);
                }
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Static flag that ShowMessageControl waits on and CloseMessageControl clears. Because it
        /// is static, every instance of the window shares it.
        /// </summary>
        private static bool _isShowMessage;

        /// <summary>
        /// Shows a control in the overlay and blocks the caller until CloseMessageControl runs,
        /// while the UI keeps processing messages. PushFrame runs a nested dispatcher loop, and a
        /// helper thread polls the flag every 2 ms and ends the frame once it turns false. Code
        /// after a call therefore runs only after the overlay closes, as the Items.Refresh in
        /// btn_EditSubtitle_Click does.
        /// </summary>
        public void ShowMessageControl(UserControl myControl)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                MessageContent.Content = myControl;
                border_MessageContent.Visibility = Visibility.Visible;
            }));
            // The flag is set before the helper thread starts, so that thread cannot see a false
            // value left over from an earlier close.
            _isShowMessage = true;

            var frame = new DispatcherFrame();
            var newThread = new Thread(() =>
            {
                while (_isShowMessage)
                {
                    Thread.Sleep(2);
                }
                frame.Continue = false;
            });
            newThread.Start();
            Dispatcher.PushFrame(frame);
        }

        private static bool _IsShowToast = false;

        /// <summary>
        /// Can be called from any thread. A helper thread builds the toast on the UI thread, keeps
        /// it for 3 seconds, fades it out, and then removes it from panel_Toast.
        /// </summary>
        public void ShowToast(string toast, System.Windows.Media.Color color, System.Windows.Media.Color backgroundcolor)
        {
            Thread thread = new Thread(() =>
            {
                Border toastBorder = null;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    toastBorder = new Border()
                    {
                        Background = new System.Windows.Media.SolidColorBrush(backgroundcolor),
                        CornerRadius = new CornerRadius(5),
                        Margin = new Thickness(5),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        Height = 35,
                        Child = new TextBlock()
                        {
                            Text = toast,
                            Foreground = new System.Windows.Media.SolidColorBrush(color),
                            Margin = new Thickness(10)
                        }
                    };

                    // Each new toast dims every toast already shown by 0.1, so older messages look
                    // fainter.
                    foreach (var child in panel_Toast.Children)
                    {
                        if (child is Border border)
                        {
                            border.Opacity -= 0.1;
                        }
                    }

                    panel_Toast.Children.Add(toastBorder);
                }));
                Thread.Sleep(3000);
                // 50 steps of 0.02 every 20 ms take a fully opaque toast from 1.0 to 0 in about
                // one second.
                for (int i = 0; i < 50; i++)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        toastBorder.Opacity -= 0.02;
                    }));
                    Thread.Sleep(20);
                }
                Dispatcher.Invoke(new Action(() =>
                {
                    panel_Toast.Children.Remove(toastBorder);
                }));
            })
            { IsBackground = true };
            // The helper thread only marshals work to the UI thread, so it needs no STA apartment.
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }

        /// <summary>
        /// Hides the overlay and clears the flag. Within about 2 ms the helper thread started by
        /// ShowMessageControl ends the nested frame, and that method's caller resumes.
        /// </summary>
        public void CloseMessageControl()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                MessageContent.Content = null;
                border_MessageContent.Visibility = Visibility.Collapsed;
            }));
            _isShowMessage = false;
        }

        #region 窗口样式和点击事件
        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            // 255 * 80 / 100 is integer arithmetic giving alpha 204, a dark gray at 80 percent
            // opacity while the window is inactive.
            BorderBrush = new SolidColorBrush(Color.FromArgb(255 * 80 / 100, 54, 54, 54));//边框颜色 
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            // Alpha 255 is fully opaque black while the window is active.
            BorderBrush = new SolidColorBrush(Color.FromArgb(255 * 100 / 100, 0, 0, 0));//边框颜色 
        }

        /// <summary>
        /// With WindowChrome, a maximized window is larger than the screen area it is placed in, so
        /// the margin pulls grid_main back inside. Each side gets half the overshoot plus the space
        /// taskbars take on that side. Example: a 1920x1080 screen with a 1040-high work area at
        /// the top and a new size of 1936x1096 gives top 8, left 8, right 8 and bottom 48, so the
        /// margins are 7, 7, 7 and 47.
        /// </summary>
        private void MainWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                var v_y = e.NewSize.Height - SystemParameters.PrimaryScreenHeight;
                var top = v_y / 2 + SystemParameters.WorkArea.Top;

                var v_x = e.NewSize.Width - SystemParameters.WorkArea.Width;
                var left = v_x / 2 + SystemParameters.WorkArea.Left;

                var right = v_x / 2 + SystemParameters.PrimaryScreenWidth - SystemParameters.WorkArea.Right;


                var bottom = v_y / 2 + SystemParameters.PrimaryScreenHeight - SystemParameters.WorkArea.Bottom;


                grid_main.Margin = new Thickness(left - 1, top - 1, right - 1, bottom - 1);
                BtnRestore.Visibility = Visibility.Visible;
                BtnMax.Visibility = Visibility.Collapsed;
            }
            else
            {
                BtnRestore.Visibility = Visibility.Collapsed;
                BtnMax.Visibility = Visibility.Visible;
                // A restored window uses a fixed margin of 5, matching the ResizeBorderThickness
                // set in the constructor.
                grid_main.Margin = new Thickness(5);
            }
        }

        private void Btn_close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Btn_max(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void Btn_min(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }


        #endregion

        /// <summary>
        /// Persists config when the window closes; UpdateSubtitlePreview and the voice handlers
        /// keep it current.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Common.SaveConfig(config);
        }
        /// <summary>
        /// Written and read by the poller thread. It is true while the current pass has probed at
        /// least one item.
        /// </summary>
        public bool Loading = false;


        /// <summary>
        /// Setting UseShellExecute to true lets Process.Start hand an address to the default
        /// browser on runtimes where the setting defaults to false.
        /// </summary>
        private void btn_Document_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://docs.example/lab/videomaker.md") { UseShellExecute = true });
        }

        private void btn_GetSourceCode_Click(object sender, RoutedEventArgs e)
        {
            // Shown through ShowMessageControl, so this handler returns only after the overlay is
            // closed.
            SourceCode sourceCode = new SourceCode(this);
            ShowMessageControl(sourceCode);
        }

        private void btn_CheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("当前已是最新版本");
        }

        /// <summary>
        /// Each chosen file becomes a new Video with only filename and an empty subtitle_source.
        /// Duration and size stay 0 until the poller probes them, and the output button is disabled
        /// meanwhile. Nothing checks for duplicates, so the same file can be added twice.
        /// </summary>
        private void btn_AddVideo_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = "视频文件|*.mp4;*.mkv;*.avi";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                int success = 0;
                foreach (var item in openFileDialog.FileNames)
                {
                    Video video = new Video();
                    video.filename = item;
                    video.subtitle_source = "";
                    lock (videolist)
                    {
                        videolist.Add(video);
                    }
                    success++;
                }
                listBox_Videos.Items.Refresh();
                ShowToast("成功添加" + success.ToString() + "个视频", Colors.Green, Color.FromRgb(204, 255, 200));
            }
        }

        /// <summary>
        /// Imports only the top level of the chosen folder, without subfolders. Files count when
        /// their names end in .mp4, .mkv or .avi in any letter case.
        /// </summary>
        private void btn_AddVideos_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                int success = 0;
                string[] files = Directory.GetFiles(folderBrowserDialog.SelectedPath);
                foreach (var item in files)
                {
                    if (item.ToLower().EndsWith(".mp4") || item.ToLower().EndsWith(".mkv") || item.ToLower().EndsWith(".avi"))
                    {
                        Video video = new Video();
                        video.filename = item;
                        lock (videolist)
                        {
                            videolist.Add(video);
                        }
                        success++;
                    }
                }
                // The list refreshes only when something was added, but the toast appears even for
                // a count of 0.
                if (success > 0)
                {
                    listBox_Videos.Items.Refresh();
                }
                ShowToast("成功导入" + success.ToString() + "个视频", Colors.Green, Color.FromRgb(204, 255, 200));
            }
        }

        /// <summary>
        /// Reads every nonempty .txt file in the folder and assigns the texts to videos as
        /// subtitle_source in two passes. Each text is used at most once.
        /// </summary>
        private void btn_AddArticles_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                int success = 0;
                string[] all_files = Directory.GetFiles(folderBrowserDialog.SelectedPath);
                List<string> files = new List<string>();
                foreach (var item in all_files)
                {
                    if (item.ToLower().EndsWith(".txt"))
                    {
                        string read = File.ReadAllText(item);
                        if (read.Length > 0)
                        {
                            files.Add(read);
                        }
                    }
                }
                // First pass, in list order: each video takes the first remaining text whose
                // character count lies within its recommended min and max, inclusive. This also
                // replaces a text the video already had. Example: video A with range 100–200 and
                // video B with range 150–300 see texts of 120 and 180 characters. If the
                // 120-character text comes first, A takes it and B gets 180.
                for (int i = 0; i < videolist.Count; i++)
                {

                    List<string> scripts = files.Where(item => item.Length >= videolist[i].subtitle_word_count_recommend_min && item.Length <= videolist[i].subtitle_word_count_recommend_max).ToList();
                    if (scripts.Count > 0)
                    {
                        videolist[i].subtitle_source = scripts[0];
                        files.Remove(scripts[0]);
                        success++;
                    }
                }
                // Second pass for leftover texts. Among videos that still have no text and have a
                // probed duration, the one with the smallest recommended minimum gets the shortest
                // remaining text. This repeats until the texts or such videos run out, and videos
                // the poller has not probed yet are skipped.
                while (files.Count > 0)
                {
                    List<Video> files_video = videolist.Where(item => item.subtitle_source.Length == 0 && item.duration > 0).ToList();
                    if (files_video.Count <= 0)
                    {
                        break;
                    }
                    Video video = files_video.OrderBy(item => item.subtitle_word_count_recommend_min).First();
                    string script = files.OrderBy(item => item.Length).First();

                    video.subtitle_source = script;
                    files.Remove(script);
                    success++;
                }
                if (success > 0)
                {
                    listBox_Videos.Items.Refresh();
                }
                ShowToast("成功导入并自动分配" + success.ToString() + "个文案", Colors.Green, Color.FromRgb(204, 255, 200));
            }
        }

        /// <summary>
        /// Stores the chosen voice's ShortName and loads its StyleList into the style box. The
        /// saved style is selected again if the new voice has it; otherwise the first style is
        /// selected.
        /// </summary>
        private void comboBox_VoiceName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox_VoiceName.SelectedItem != null)
            {
                config.speech_voicename = (comboBox_VoiceName.SelectedItem as Model.ai).ShortName;
                comboBox_SpeechStyle.ItemsSource = (comboBox_VoiceName.SelectedItem as Model.ai).StyleList;

                if (comboBox_SpeechStyle.Items.Count == 0)
                {
                    // A voice without styles gets a disabled box showing placeholder text.
                    // IsEditable must be true because a non-editable ComboBox with no items shows
                    // nothing in its text area.
                    comboBox_SpeechStyle.Text = "不可选";
                    comboBox_SpeechStyle.IsEnabled = false;
                    comboBox_SpeechStyle.IsReadOnly = true;
                    comboBox_SpeechStyle.IsEditable = true;
                }
                else
                {
                    comboBox_SpeechStyle.Text = "";
                    comboBox_SpeechStyle.IsEnabled = true;
                    comboBox_SpeechStyle.IsReadOnly = false;
                    comboBox_SpeechStyle.IsEditable = false;
                    if ((comboBox_VoiceName.SelectedItem as Model.ai).StyleList.Contains(config.speech_voicestyle))
                    {
                        comboBox_SpeechStyle.SelectedItem = config.speech_voicestyle;
                    }
                    else
                    {
                        // The selected style reaches config through
                        // comboBox_SpeechStyle_SelectionChanged.
                        comboBox_SpeechStyle.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// An empty style is stored when nothing is selected, such as after the item source has
        /// been replaced by a voice without styles.
        /// </summary>
        private void comboBox_SpeechStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox_SpeechStyle.SelectedItem != null)
            {
                config.speech_voicestyle = comboBox_SpeechStyle.SelectedItem.ToString();
            }
            else
            {
                config.speech_voicestyle = "";
            }
        }

        /// <summary>
        /// Builds a unique mp3 path from the current tick count and synthesizes a fixed sample
        /// sentence on a background thread with the current voice and style. It then plays the
        /// result on the UI thread through the shared player.
        /// </summary>
        private void btn_PreviewVoice_Click(object sender, RoutedEventArgs e)
        {
            string filename = AppPath_Temp + "\\test_" + DateTime.Now.Ticks.ToString() + ".mp3";
            btn_PreviewVoice.IsEnabled = false;
            btn_PreviewVoice.Text = "获取中...";
            new Thread(() =>
            {
                // filename is passed by ref, so the path played below is whatever GetVoice leaves
                // in it. A nonempty return value signals failure.
                string err = Lib.TTS.GetVoice("欢迎使用星河工作室出品的人工智能配音工具", ref filename, config.speech_voicename, config.speech_voicestyle, true);
                // The button is restored whether synthesis succeeded or not.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    btn_PreviewVoice.IsEnabled = true;
                    btn_PreviewVoice.Text = "试听";
                }));
                if (err.Length == 0)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        player.ScrubbingEnabled = true;
                        // 100 / 100 is integer 1, the player's full volume.
                        player.Volume = 100 / 100;
                        // MediaPlayer belongs to the thread that created it, so it is used only
                        // inside this BeginInvoke on the UI thread.
                        player.Open(new Uri(filename, UriKind.Absolute));
                        player.Position = new TimeSpan(0); //拖放音乐时间进度 
                        player.Play();
                    }));
                }
                else
                {
                    // ShowToast marshals its own UI work, so this worker thread can call it
                    // directly.
                    ShowToast("试听请求失败：" + err, Colors.DarkRed, Color.FromRgb(255, 200, 200));
                }
            })
            { IsBackground = true }.Start();
   
        }

        /// <summary>
        /// Refuses to open the output panel while the list is empty. Otherwise it shows the panel
        /// and blocks in ShowMessageControl until the panel closes.
        /// </summary>
        private void btn_OutPut_Click(object sender, RoutedEventArgs e)
        {
            if (videolist.Count == 0)
            {
                ShowToast("请先导入视频和文案", Colors.DarkRed, Color.FromRgb(255, 200, 200));
                return;
            }
            OutPut outPut = new OutPut(this);
            ShowMessageControl(outPut);
        }

        /// <summary>
        /// The clicked button's Tag carries its Video, so each row's edit button opens the editor
        /// for its own item. Items.Refresh runs only after the editor closes, because
        /// ShowMessageControl blocks until then.
        /// </summary>
        private void btn_EditSubtitle_Click(object sender, RoutedEventArgs e)
        {
            SubtitleEdit subtitleEdit = new SubtitleEdit(this);
            subtitleEdit.video = ((e.Source as Button).Tag as Video);
            ShowMessageControl(subtitleEdit);
            listBox_Videos.Items.Refresh();
        }
        /// <summary>
        /// Restyles the preview label and its background box from the current controls, then copies
        /// every control value into config. It returns at once while the font combo box does not
        /// exist yet or has no selection, which happens during XAML setup and early loading.
        /// </summary>
        public void UpdateSubtitlePreview()
        {
            if (comboBox_Subtitle_Fontname == null || comboBox_Subtitle_Fontname.SelectedItem == null)
            {
                return;
            }
            label_Subtitle.FontFamily = new System.Windows.Media.FontFamily(comboBox_Subtitle_Fontname.SelectedItem.ToString());
            if (comboBox_Subtitle_Color.SelectedValue != null)
            {
                label_Subtitle.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(comboBox_Subtitle_Color.SelectedValue.ToString()));
            }
            label_Subtitle.FontSize = slider_Subtitle_Fontsize.Value;
            // Line height is the font size plus 2; for example, 24 gives 26.
            label_Subtitle.LineHeight = label_Subtitle.FontSize + 2;

            // The background box is the measured text height plus the padding on both top and
            // bottom. For text 30 high and padding 10, the box is 50 high.
            border_Subtitle_Background_Opacity.Height = border_Subtitle_Background_Height.ActualHeight + (slider_Subtitle_Background_Padding.Value * 2);

            // A slider value from 0 to 100 becomes an opacity from 0 to 1; for example, 60 gives
            // 0.6.
            border_Subtitle_Background_Opacity.Opacity = (slider_Subtitle_Background_Opacity.Value / 100);

            // Slider values are doubles, and the casts truncate, so 12.7 is stored as 12.
            config.video_volume = (int)slider_Video_Volume.Value;
            config.subtitle_volume = (int)slider_Subtitle_Volume.Value;
            config.subtitle_fontsize = (int)slider_Subtitle_Fontsize.Value;
            config.subtitle_background_padding = (int)slider_Subtitle_Background_Padding.Value;
            config.subtitle_background_opacity = (int)slider_Subtitle_Background_Opacity.Value;
            config.subtitle_fontname = comboBox_Subtitle_Fontname.SelectedItem.ToString();
            if (comboBox_Subtitle_Color.SelectedValue != null)
            {
                config.subtitle_color = comboBox_Subtitle_Color.SelectedValue.ToString();
            }
        }

        private void slider_Video_Volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent is still building the controls,
            // before the label exists.
            if (label_Video_Volume != null)
            {
                label_Video_Volume.Content = ((int)e.NewValue).ToString() + "%";
                UpdateSubtitlePreview();
            }
        }

        private void slider_Subtitle_Volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (label_Subtitle_Volume != null)
            {
                label_Subtitle_Volume.Content = ((int)e.NewValue).ToString() + "%";
                UpdateSubtitlePreview();
            }
        }

        private void slider_Subtitle_Fontsize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The text box is updated only when the change comes from the mouse on the slider or
            // from loading. A change made by typing arrives with the mouse elsewhere, so the text
            // box and the slider do not keep rewriting each other.
            if (slider_Subtitle_Fontsize.IsMouseOver || !windowLoaded)
            {
                if (textbox_Subtitle_Fontsize == null)
                {
                    return;
                }
                textbox_Subtitle_Fontsize.Text = ((int)e.NewValue).ToString();
            }
            UpdateSubtitlePreview();
        }

        private void textbox_Subtitle_Fontsize_TextChanged(object sender, TextChangedEventArgs e)
        {
            int fz = 0;
            // Text that cannot be parsed gives 0, so clearing the box sets the slider to 0 or,
            // after the slider clamps it, to its minimum.
            int.TryParse(textbox_Subtitle_Fontsize.Text, out fz);
            slider_Subtitle_Fontsize.Value = fz;
        }

        private void slider_Subtitle_Background_Opacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The value is truncated for the label; for example, 37.8 shows as 37%.
            label_Subtitle_Background_Opacity.Content = ((int)e.NewValue).ToString() + "%";
            UpdateSubtitlePreview();
        }

        private void slider_Subtitle_Background_Padding_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Uses the same mouse-or-loading rule as the font-size slider to keep the slider and
            // text box from echoing each other.
            if (slider_Subtitle_Background_Padding.IsMouseOver || !windowLoaded)
            {
                if (textbox_Subtitle_Background_Padding == null)
                {
                    return;
                }
                textbox_Subtitle_Background_Padding.Text = ((int)e.NewValue).ToString();
            }
            UpdateSubtitlePreview();
        }

        private void textbox_Subtitle_Background_Padding_TextChanged(object sender, TextChangedEventArgs e)
        {
            int padding = 0;
            // Text that cannot be parsed gives a padding of 0.
            int.TryParse(textbox_Subtitle_Background_Padding.Text, out padding);
            slider_Subtitle_Background_Padding.Value = padding;
        }

        private void comboBox_Subtitle_Fontname_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSubtitlePreview();
        }

        private void listBox_Videos_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }

        /// <summary>
        /// Context-menu actions are told apart by each MenuItem's Tag string.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            switch ((sender as MenuItem).Tag.ToString())
            {
                case "RemoveSelectedVideos":
                    if (listBox_Videos.SelectedItems.Count > 0)
                    {
                        if (MessageBox.Show("确定要移除选中的视频吗？", "确认移除", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            // videolist is a plain List, which raises no change notifications, so
                            // SelectedItems stays the same until the Items.Refresh below. This
                            // loop therefore reaches every selected video.
                            for (int i = 0; i < listBox_Videos.SelectedItems.Count; i++)
                            {
                                lock (videolist)
                                {
                                    // The lock keeps the poller from reading an index while the
                                    // list shrinks.
                                    videolist.Remove(listBox_Videos.SelectedItems[i] as Video);
                                }
                            }
                            listBox_Videos.Items.Refresh();
                        }
                    }
                    break;
                case "ClearAllVideos":
                    if (MessageBox.Show("确定要清空所有视频吗？", "确认清空", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        lock (videolist)
                        {
                            videolist.Clear();
                        }
                        listBox_Videos.Items.Refresh();
                    }
                    break;
                case "SelectBg":
                    if (listBox_Videos.SelectedItem != null)
                    {
                        // Only the single SelectedItem is changed, and only FileName, the first
                        // chosen file, is used.
                        Video video = listBox_Videos.SelectedItem as Video;
                        System.Windows.Forms.OpenFileDialog openFileDialog_Bg = new System.Windows.Forms.OpenFileDialog();
                        openFileDialog_Bg.Multiselect = true;
                        openFileDialog_Bg.Filter = "音频文件|*.mp3";
                        if (openFileDialog_Bg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            video.bg_filename = openFileDialog_Bg.FileName;
                            // Resetting bg_duration to 0 makes the poller probe the new file's
                            // length.
                            video.bg_duration = 0;
                            listBox_Videos.Items.Refresh();
                        }
                    }
                    break;
                case "RemoveBg":
                    if (listBox_Videos.SelectedItem != null)
                    {
                        Video selectedVideo = listBox_Videos.SelectedItem as Video;
                        // An empty bg_filename makes the poller skip the background check for this
                        // item.
                        selectedVideo.bg_duration = 0;
                        selectedVideo.bg_filename = "";
                        listBox_Videos.Items.Refresh();
                    }
                    break;
            }
        }

        private void comboBox_Subtitle_Color_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSubtitlePreview();
        }

        /// <summary>
        /// Probes the length of each mp3 file in the folder on a worker thread while the loading
        /// overlay is shown. It then gives the files to videos that have no background music yet.
        /// At each step the dictionary's first remaining file goes to the unassigned video whose
        /// duration is closest to that file's length. Example: a 60-long file with candidate videos
        /// of 50 and 75 goes to the 50 video, since 10 is less than 15.
        /// </summary>
        private void btn_AddBgs_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                new Thread(() =>
                {
                    ShowLoading("正在处理导入的音频数据，请稍后...");
                    int success = 0;
                    string[] all_files = Directory.GetFiles(dialog.SelectedPath);
                    Dictionary<string, long> files_bg = new Dictionary<string, long>();
                    foreach (var item in all_files)
                    {
                        if (item.ToLower().EndsWith(".mp3"))
                        {
                            files_bg.Add(item, Lib.Ffmpeg.GetLength(item));
                        }
                    }
                    while (files_bg.Count > 0)
                    {
                        List<Video> files_video = videolist.Where(item => item.bg_filename.Length == 0).ToList();
                        if (files_video.Count <= 0)
                        {
                            break;
                        }
                        Video video = files_video.OrderBy(item => Math.Abs(item.duration - files_bg.First().Value)).First();

                        video.bg_filename = files_bg.First().Key;
                        files_bg.Remove(files_bg.First().Key);
                        success++;
                    }
                    if (success > 0)
                    {
                        // The list box can be refreshed only on the UI thread, so the refresh is
                        // queued there.
                        Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                        {
                            listBox_Videos.Items.Refresh();
                        }));
                    }
                    // CloseLoading and ShowToast both marshal to the UI thread, so the worker
                    // calls them directly.
                    CloseLoading();
                    ShowToast("成功导入并自动分配" + success.ToString() + "个背景音乐", Colors.Green, Color.FromRgb(204, 255, 200));

                })
                .Start();
            }
        }


        /// <summary>
        /// Queues the work on the UI thread at Send priority, so worker threads can call it. It
        /// returns before the overlay is actually shown.
        /// </summary>
        public void ShowLoading(string content)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                panel_Loading_Bg.Visibility = panel_Loading.Visibility = Visibility.Visible;
                textBlock_Loading.Text = content;
            }));
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the panels keep their layout space while
        /// invisible.
        /// </summary>
        public void CloseLoading()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                panel_Loading_Bg.Visibility = panel_Loading.Visibility = Visibility.Hidden;
            }));
        }
    }
}
