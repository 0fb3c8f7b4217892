/*
 * Exports each queued video with a synthesized voice track and burned-in subtitle images, driving
 * ffmpeg from a background thread while this control shows progress. The OK button starts an
 * export, stops one, or opens the output folder after a finished one, depending on exporting and
 * success. For each video the worker clears the temp folder and splits the script into lines, then
 * turns each line into speech. It speeds the clips up if they overrun the video, spaces them out
 * and renders one PNG per line. ffmpeg then mixes the voices, rebuilds the audio and overlays the
 * images. The final ffmpeg run goes through proc so its stderr can feed the progress bar and time
 * estimate, smoothed by LinearSmooth5, and every control update from the worker is marshalled
 * through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VideoMaker.Lib;
using static VideoMaker.Common;

namespace VideoMaker.Pages
{
    public partial class OutPut : UserControl
    {
        /// <summary>
        /// Set only by the worker's completion step; together with exporting being false it turns
        /// the OK button into an open-folder button.
        /// </summary>
        public bool success = false;
        /// <summary>
        /// Worker running the export; kept so the stop path can interrupt it while it sleeps.
        /// </summary>
        Thread thread;
        MainWindow mainWindow;
        /// <summary>
        /// One Process object reused for the final ffmpeg export of each video; the close and stop
        /// handlers kill it to end a running export.
        /// </summary>
        Process proc = new Process();
        /// <summary>
        /// //总时长
        /// </summary>
        long duration_total = 0;
        /// <summary>
        /// //合成速度>
        /// </summary>
        double speed_p = 0;
        /// <summary>
        /// Raw speed= readings from ffmpeg that passed the outlier check, trimmed from the front
        /// once over 100 entries and cleared for each video.
        /// </summary>
        List<double> duration_speed_list = new();
        /// <summary>
        /// Smoothed copy of the list above, whose mean becomes speed_p and drives the
        /// remaining-time estimate.
        /// </summary>
        List<double> duration_speed_list_result = new();
        /// <summary>
        /// //是否正在导出
        /// </summary>
        public bool exporting = false;
        /// <summary>
        /// Keeps the main window, which supplies the config, the video list, the temp folder and
        /// the method that closes this dialog.
        /// </summary>
        public OutPut(MainWindow mWindow)
        {
            InitializeComponent();
            mainWindow = mWindow;
        }
        private void Btn_Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Kill throws when the process was never started or has already exited, so the
                // error is only logged and the dialog still closes. The worker stops at its next
                // check of exporting.
                exporting = false;
                proc.Kill();
            }
            catch (Exception ex)
            {
                Console.WriteLine("停止失败：" + ex.Message);
            }
            // The dialog closes right away; nothing here waits for the worker thread.
            mainWindow.CloseMessageControl();
        }
        /// <summary>
        /// Shows the saved output folder, and the hint if it is empty, as soon as the control
        /// appears.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            textBox_ProjectPath.Text = mainWindow.config.path_output;
            CheckExist();
        }

        /// <summary>
        /// Picking a folder writes it both to the text box, whose TextChanged handler enables OK,
        /// and to the config, which Btn_Ok_Click saves when an export starts; cancelling leaves
        /// both unchanged.
        /// </summary>
        private void Btn_SelectPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new();
            dialog.SelectedPath = mainWindow.config.path_output;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBox_ProjectPath.Text = dialog.SelectedPath;
                mainWindow.config.path_output = dialog.SelectedPath;
            }
        }
        /// <summary>
        /// Shows the hint only while the path box is empty; called on load and on every edit of the
        /// path.
        /// </summary>
        public void CheckExist()
        {
            if (textBox_ProjectPath.Text == "")
            {
                label_Tip.Visibility = Visibility.Visible;
                label_Tip.Content = "请选择导出视频保存的位置";
            }
            else
            {
                label_Tip.Visibility = Visibility.Hidden;
                label_Tip.Content = "";
            }
        }
        /// <summary>
        /// The click is handled in one of three ways, checked in order: after a finished export it
        /// opens the output folder, during an export it stops it, and otherwise it starts a new
        /// export on a worker thread.
        /// </summary>
        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            if (success && this.exporting == false)
            {
                try
                {
                    // Tag holds the output folder taken when the export started and again at
                    // completion, so the folder opened is the one written to.
                    System.Diagnostics.Process.Start("explorer.exe", btn_Ok.Tag.ToString());
                }
                catch (Exception se)
                {
                    Console.WriteLine("打开路径失败：" + se.ToString());
                }
                return;
            }
            if (exporting)
            {
                //暂停
                try
                {
                    exporting = false;
                    try
                    {
                        proc.Kill();
                    }
                    catch { }
                    mainWindow.CloseMessageControl();
                    // The ffmpeg process is killed first, so the worker stops blocking on its
                    // output. Interrupt only takes effect while the worker sleeps, waits or joins;
                    // otherwise the worker sees exporting is false before its next video or export.
                    thread.Interrupt();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("停止失败：" + ex.Message);
                }
                return;
            }
            // Records the folder for the later open-folder action, then switches the dialog from
            // path selection to the progress view and turns OK into a stop button.
            btn_Ok.Tag = mainWindow.config.path_output;
            panel_Path.Visibility = Visibility.Hidden;
            panel_Process.Visibility = Visibility.Visible;
            progressBar.Visibility = Visibility.Visible;
            label_Tip.Visibility = Visibility.Hidden;
            progressBar.Value = 0;
            btn_Ok.Text = "停止";
            label_Process.Text = "开始处理...";
            this.exporting = true;

            // Saved before the long-running work begins, so the chosen folder is stored even if
            // the export is stopped partway.
            Common.SaveConfig(mainWindow.config);

            // Everything below runs off the UI thread, so each control change goes through
            // Dispatcher.BeginInvoke; the early returns end the whole export and skip the
            // completion step at the end.
            thread = new Thread(() =>
            {
                //判断路径是否存在
                if (Directory.Exists(mainWindow.config.path_output) == false)
                {
                    //创建路径
                    Directory.CreateDirectory(mainWindow.config.path_output);
                }

                // Also stops before the next video once exporting is cleared by the stop or close
                // handlers.
                for (int video_i = 0; video_i < mainWindow.videolist.Count && exporting; video_i++)
                {
                    //清空缓存
                    foreach (string fileName in Directory.GetFiles(mainWindow.AppPath_Temp))
                    {
                        // Files left from the previous video are removed one by one, and a file
                        // that cannot be deleted is only logged so the export goes on; the later
                        // File.Copy to bg.mp3 relies on that file being gone, as it does not
                        // overwrite.
                        try
                        {
                            File.Delete(fileName);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("缓存文件" + fileName + "删除失败：" + ex.Message);
                        }
                    }

                    // Per-video state is reset here: duration_total, in ticks, is the progress
                    // denominator, and the speed lists restart so the previous video's speed does
                    // not sway the estimate.
                    var video = mainWindow.videolist[video_i];
                    duration_total = video.duration;//设置总时长
                    this.speed_p = 0;//设置速度
                    duration_speed_list.Clear();//清空速度集合
                    duration_speed_list_result.Clear();//清空速度集合

                    #region 更新当前处理视频进度
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                    {
                        progressBar.Value = 0;
                        // The overall bar counts the video being processed as done; for the 2nd of
                        // 4 videos it reads (1 + 1) / 4 * 100 = 50.
                        progressBar_Total.Value = ((double)video_i + 1) / mainWindow.videolist.Count * 100;
                        label_Process_Total.Text = "正在处理第" + (video_i + 1).ToString() + "/" + mainWindow.videolist.Count + "个视频";
                    }));
                    #endregion

                    // A script of only whitespace skips the video after a three-second notice, and
                    // the interrupt from the stop button cuts that pause short.
                    if (video.subtitle_source.Trim().Length == 0)
                    {
                        //视频文案为空，跳过该视频
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                        {
                            label_Process.Text = "未设置文案，跳过...";
                        }));
                        try
                        {
                            Thread.Sleep(3000);
                        }
                        catch (ThreadInterruptedException)
                        {
                            //停止导出时被中断
                        }
                        continue;
                    }

                    // The output keeps the source file's name inside the chosen folder, and the -y
                    // in the export command lets ffmpeg overwrite a file already there.
                    string output_filename = mainWindow.config.path_output + "\\" + new FileInfo(video.filename).Name;//导出视频地址


                    //按照分镜拆分成单个字幕
                    var subtitles = StrHelper.Split(video.subtitle_source);

                    //字幕总时长
                    long subtitle_duration_total = 0;

                    //清空对字幕对象集合
                    video.subtitles.Clear();

                    //配音集合
                    for (int subtitle_index = 0; subtitle_index < subtitles.Count; subtitle_index++)
                    {
                        #region 更新当前处理视频配音进度
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                        {
                            label_Process.Text = "合成配音 " + (subtitle_index + 1).ToString() + "/" + subtitles.Count;
                        }));
                        #endregion

                        // Each line gets a fresh GUID, used to name both its voice mp3 and later
                        // its PNG in the temp folder.
                        Model.Subtitle subtitle = new();
                        subtitle.id = Guid.NewGuid().ToString();
                        subtitle.content = subtitles[subtitle_index];
                        // Passed by ref, so TTS.GetVoice may replace the path; the value it leaves
                        // is what is stored as the clip's file.
                        string toAudioPath = mainWindow.AppPath_Temp + "\\" + subtitle.id + ".mp3";
                        //调用TTS
                        var ttserror = TTS.GetVoice(subtitle.content, ref toAudioPath,
                            mainWindow.config.speech_voicename,
                            mainWindow.config.speech_voicestyle, false
                        );

                        // A non-empty error string ends the whole export, not just this video: the
                        // worker returns, the OK button is hidden, and the completion step does
                        // not run.
                        if (ttserror.Length > 0)
                        {
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                            {
                                label_Process.Text = "语音合成失败：" + ttserror;
                                btn_Ok.Visibility = Visibility.Hidden;
                            }));
                            return;
                        }
                        subtitle.filename = toAudioPath;
                        // Durations from Ffmpeg.GetLength are in ticks, as the later divisions by
                        // TimeSpan.TicksPerMillisecond show.
                        subtitle.duration = Ffmpeg.GetLength(subtitle.filename);

                        //单条配音总时长
                        subtitle_duration_total += subtitle.duration;

                        video.subtitles.Add(subtitle);
                    }
                    //字幕之间的间隔时长
                    long subtitle_separate_duration = 0;
                    // Multiplying the count by zero leaves the test as voice longer than video.
                    // The tempo factor divides the voice length by the video length less 50 ms
                    // (500000 ticks) for each of count + 1 gaps, capped at 1.3. Example: 66 s of
                    // voice, a 60 s video and 10 lines give 660,000,000 / (600,000,000 − 11 ×
                    // 500,000) ≈ 1.11, so every clip plays about 11% faster.
                    if (subtitle_duration_total + (video.subtitles.Count) * 0 > video.duration)
                    {

                        //修正字幕之间的时长
                        subtitle_separate_duration = 0;

                        //配音总时间 + 视频中需要插入字幕的数量的间隙，大于视频时长，则缩放 
                        //平均速度
                        double duration_current_p = subtitle_duration_total / (video.duration - ((video.subtitles.Count) + 1) * 500000d);
                        //最高 1.3 倍 
                        if (duration_current_p > 1.3) duration_current_p = 1.3;
                        //要扣除当前字幕总时长，否则会变成二次累加
                        subtitle_duration_total = 0;
                        //逐条调整
                        for (int subtitle_index = 0; subtitle_index < video.subtitles.Count; subtitle_index++)
                        {
                            #region 更新当前处理视频调整语速进度
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                            {
                                label_Process.Text = "缩放音频 " + (subtitle_index + 1).ToString() + "/" + video.subtitles.Count;
                            }));
                            #endregion
                            // Each clip is re-encoded through ffmpeg's atempo filter into a new
                            // temp file, then measured again and re-added, so the total reflects
                            // the measured lengths rather than a computed one.
                            string from_filename = video.subtitles[subtitle_index].filename;
                            //重新生成一次随机ID 文件名 ，不然被win API 缓存，导致音频长度不变
                            video.subtitles[subtitle_index].id = Guid.NewGuid().ToString();
                            video.subtitles[subtitle_index].filename = mainWindow.AppPath_Temp + "\\" + video.subtitles[subtitle_index].id + ".mp3";
                            // The factor is written with a decimal point whatever the current
                            // culture, as ffmpeg reads a comma as a filter separator.
                            Ffmpeg.RunCmd(" -y -i \"" + from_filename + "\" -af  \"atempo=" + duration_current_p.ToString(CultureInfo.InvariantCulture) + "\" \"" + video.subtitles[subtitle_index].filename + "\"");
                            // With the factor capped at 1.3 the new total can still exceed the
                            // video; the gap calculation below then drops to zero and the
                            // placement loop leaves out the lines that no longer fit.
                            video.subtitles[subtitle_index].duration = Ffmpeg.GetLength(video.subtitles[subtitle_index].filename);
                            subtitle_duration_total += video.subtitles[subtitle_index].duration;
                        }
                    }

                    //计算字幕插入间隙
                    long subtitle_separate_duration_avg = video.duration - subtitle_duration_total;
                    // Spare time is the video length minus the voice length, in ticks. If it
                    // covers 500 ms (5,000,000 ticks) per line, every gap is 500 ms; otherwise it
                    // is shared by count + 1 gaps and converted to milliseconds. Example: 3 s
                    // spare over 10 lines gives 30,000,000 / 11 / 10,000 = 272 ms with integer
                    // division.
                    if (subtitle_separate_duration_avg >= (video.subtitles.Count) * 5000000L)
                    {
                        //配音总时长小于视频时长的情况下，每个字幕之间插入500毫秒
                        subtitle_separate_duration = 500;
                    }
                    else
                    {
                        //平均时长
                        subtitle_separate_duration = subtitle_separate_duration_avg / ((video.subtitles.Count) + 1) / TimeSpan.TicksPerMillisecond;
                    }
                    //验证计算结果
                    if (subtitle_separate_duration < 0)
                    {
                        // Spare time is negative when the voices still outrun the video, and the
                        // gaps then become zero.
                        subtitle_separate_duration = 0;
                    }

                    // Running start time of the next line in milliseconds; it begins one gap into
                    // the video, and each placed line moves it on by its own length plus one gap.
                    long subtitle_duration = subtitle_separate_duration;

                    // Four command fragments are built together: the voice inputs for the audio
                    // mix, the image inputs that follow the voiced video (input 0) in the final
                    // export, the overlay chain, and the delay-and-mix graph.
                    string filter_subtitle_inputs = "";
                    // video_voice_bg.mp4 is produced by the audio steps below, before the export
                    // command that uses these inputs runs.
                    string ffmpeg_params_inputs = " -i \"" + mainWindow.AppPath_Temp + "\\" + "video_voice_bg.mp4" + "\"";
                    string filter_subtitle_overlay = "";
                    string filter_subtitle_filters = "";
                    string filter_subtitle_map_v_output = "";
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                    {
                        label_Process.Text = "合成字幕";
                    }));


                    // Number of lines actually placed; it sets amix's input count and names the
                    // last overlay label, [v{effective_subtitle}], that the export maps.
                    int effective_subtitle = 0;//有效内容条数
                    for (int subtitle_index = 0; subtitle_index < video.subtitles.Count; subtitle_index++)
                    {
                        // Stops at the first line whose start offset, voice length and one more
                        // gap would run past the video's end, so effective_subtitle counts only
                        // the lines placed; every later line gets no image, no audio input and no
                        // overlay. Offsets here are in milliseconds while durations are in ticks,
                        // hence the factor of TimeSpan.TicksPerMillisecond.
                        if (subtitle_duration * TimeSpan.TicksPerMillisecond + video.subtitles[subtitle_index].duration + subtitle_separate_duration * TimeSpan.TicksPerMillisecond > video.duration)
                        {
                            //总时长超出视频时长，不再加入字幕
                            break;
                        }

                        // Text is laid out at 90% of the video width, centred and capped at half
                        // the video height; the image spans the full width and is as tall as the
                        // text plus padding above and below.
                        video.subtitles[subtitle_index].filename_image = mainWindow.AppPath_Temp + "\\" + video.subtitles[subtitle_index].id + ".png";
                        // At 96 DPI one WPF unit is one pixel, so font size and padding map
                        // directly to pixels in the video frame.
                        int dpi = 96;
                        double width = video.width - ((double)video.width / 10);
                        //根据字体参数以及输出视频宽高，生成字幕图片  
                        FormattedText text = new FormattedText(video.subtitles[subtitle_index].content, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                            new System.Windows.Media.Typeface(
                                mainWindow.config.subtitle_fontname
                            ),
                            mainWindow.config.subtitle_fontsize,
                             new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(mainWindow.config.subtitle_color))
                         )
                        {
                            TextAlignment = TextAlignment.Center,
                            MaxTextHeight = video.height / 2,
                            MaxTextWidth = width
                        };
                        // Example: a 1080-wide video gives a 972-unit text box, and 80 units of
                        // text with a padding of 10 make a 1080 × 100 image.
                        double image_height = text.Height + mainWindow.config.subtitle_background_padding * 2;

                        RenderTargetBitmap rtb = new RenderTargetBitmap(video.width, Convert.ToInt32(image_height), dpi, dpi, PixelFormats.Pbgra32);
                        DrawingVisual dv = new DrawingVisual();
                        using (DrawingContext dc = dv.RenderOpen())
                        {
                            //背景颜色
                            SolidColorBrush background = new SolidColorBrush(Colors.Black);
                            // The opacity setting is a percentage, so 60 becomes 0.6 for the black
                            // backing strip.
                            background.Opacity = mainWindow.config.subtitle_background_opacity / 100d;
                            dc.DrawRectangle(background, new Pen(Brushes.Transparent, 0), new Rect(0, 0, video.width, image_height));
                            //画背景 背景实际宽高

                            //画字体
                            Point textCenter = new Point(width / 2, image_height / 2);
                            // Placed 5% of the width in from the left, so the 90%-wide,
                            // centre-aligned text box sits in the middle of the frame; vertically
                            // the text is centred in the strip, which with this height puts it at
                            // the top padding.
                            Point textLocation = new Point(video.width / 10d / 2d, textCenter.Y - text.Height / 2);
                            // With no backing strip the text sits directly on the video, so a
                            // black outline is drawn under the glyphs first, its pen width growing
                            // with font size (size 45 gives 3); text whose colour is transparent
                            // gets no outline.
                            if (mainWindow.config.subtitle_background_opacity == 0 && mainWindow.config.subtitle_color.ToLower() != "transparent")
                            {
                                Geometry geometry = text.BuildGeometry(textLocation);
                                //描边
                                dc.DrawGeometry(
                                               Brushes.Black,
                                               new Pen(Brushes.Black, mainWindow.config.subtitle_fontsize / 15d),
                                               geometry);
                            }
                            dc.DrawText(text, textLocation);
                        }
                        // The visual is rendered into the Pbgra32 bitmap and saved as a PNG, which
                        // keeps the strip's partial transparency for the overlay.
                        rtb.Render(dv);

                        //保存 
                        PngBitmapEncoder png = new PngBitmapEncoder();
                        png.Frames.Add(BitmapFrame.Create(rtb));
                        using (Stream stm = File.Create(video.subtitles[subtitle_index].filename_image))
                        {
                            png.Save(stm);
                            stm.Close();
                        }

                        //图片通道
                        filter_subtitle_overlay += "[v" + subtitle_index + "]";
                        //音频通道输入
                        filter_subtitle_inputs += " -i \"" + video.subtitles[subtitle_index].filename + "\" ";
                        //图片输入
                        ffmpeg_params_inputs += " -i \"" + video.subtitles[subtitle_index].filename_image + "\" ";
                        //叠加字幕图片，按时间段显示
                        filter_subtitle_filters += "[" + (subtitle_index == 0 ? "0" : "v" + subtitle_index) + "][" + (subtitle_index + 1) + "]overlay=x=0:y=H-h:enable='between(t," + (subtitle_duration / 1000d).ToString(CultureInfo.InvariantCulture) + "," + ((subtitle_duration + video.subtitles[subtitle_index].duration / TimeSpan.TicksPerMillisecond) / 1000d).ToString(CultureInfo.InvariantCulture)
                            + ")'[v" + (subtitle_index + 1) + "];";

                        //音频位置
                        filter_subtitle_map_v_output += "[" + subtitle_index + "]adelay=" + subtitle_duration + "|" + subtitle_duration + ",volume=1[v" + subtitle_index + "];";

                        effective_subtitle++;
                        // Start offsets use whole milliseconds, so each clip's duration is
                        // truncated by the tick-to-millisecond division.
                        subtitle_duration += (video.subtitles[subtitle_index].duration / TimeSpan.TicksPerMillisecond) + subtitle_separate_duration;
                    }

                    //去掉最后一个分号
                    filter_subtitle_filters = filter_subtitle_filters.TrimEnd(';');
                    // Quoted as one argument so the semicolons and inner quotes reach ffmpeg as a
                    // single filter graph.
                    filter_subtitle_filters = "\"" + filter_subtitle_filters + "\" ";
                    //去掉最后一个分号
                    filter_subtitle_map_v_output = filter_subtitle_map_v_output.TrimEnd(';');
                    // The delayed clips [v0]…[vN−1] are summed by amix, and normalize=0 keeps each
                    // voice at its own level instead of scaling by the input count.
                    filter_subtitle_map_v_output += ";" + filter_subtitle_overlay + "amix=inputs=" + effective_subtitle + ":normalize=0";
                    filter_subtitle_map_v_output = "\"" + filter_subtitle_map_v_output + "\" ";
                    //合并音频
                    string ffmpeg_params_voice =
                    "-y " +
                    filter_subtitle_inputs +
                     " -filter_complex " + filter_subtitle_map_v_output +
                     "  -c:a libmp3lame -q:a 0 -ac 2 \"" + mainWindow.AppPath_Temp + "\\voice.mp3\"";
                    //合成配音
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                    {
                        label_Process.Text = "合并音频";
                    }));
                    // Writes voice.mp3 to the temp folder; success is judged only by whether that
                    // file exists afterwards, which holds because clearing the temp folder removed
                    // any earlier copy.
                    Ffmpeg.RunCmd(ffmpeg_params_voice);

                    //音频合并失败
                    if (!File.Exists(mainWindow.AppPath_Temp + "\\voice.mp3"))
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                        {
                            label_Process.Text = "音频合并失败";
                            btn_Ok.Visibility = Visibility.Hidden;
                        }));
                        return;
                    }


                    //如果视频有音频，则要去除音频
                    string ffmpeg_params_audio_none = "-y -i  \"" + video.filename + "\" -vcodec copy -an \"" + mainWindow.AppPath_Temp + "\\video.mp4\"";
                    // The default background step pulls the source video's own audio into bg.mp3
                    // at video_volume percent, so 80 becomes volume=0.8.
                    string ffmpeg_params_bg = "-y -i  \"" + video.filename + "\"  -vn  -filter:a \"volume=" + ((double)mainWindow.config.video_volume / 100).ToString(CultureInfo.InvariantCulture) + "\"   \"" + mainWindow.AppPath_Temp + "\\bg.mp3\"";
                    //获取到原始视频背景音乐
                    if (video.bg_filename.Length > 0 && video.bg_duration > 0)
                    {
                        //如果背景音来自其它音频文件，且该文件不为空，则直接复制该文件
                        ffmpeg_params_bg = "";
                        // A separate background file with a known length is copied as-is and its
                        // command is cleared, so no volume change applies unless one of the
                        // trimming branches below rebuilds the command.
                        File.Copy(video.bg_filename, (mainWindow.AppPath_Temp + "\\bg.mp3"));
                    }
                    // Measured from the merged file, so it includes the delays before and between
                    // lines.
                    long voice_duration = Ffmpeg.GetLength(mainWindow.AppPath_Temp + "\\voice.mp3");
                    //视频时长比音频时长多10秒，则截断视频，使合并后视频和音频一样长
                    if (video.duration - voice_duration > 10 * TimeSpan.TicksPerSecond)
                    {
                        //视频 
                        ffmpeg_params_audio_none = "-y -i  \"" + video.filename + "\"  -ss 0 -to " + ((voice_duration + 50000000) / (double)TimeSpan.TicksPerSecond).ToString(CultureInfo.InvariantCulture) + "  -vcodec libx264  -strict -2 -keyint_min 30 -g 30 -sc_threshold 0 -an \"" + mainWindow.AppPath_Temp + "\\video.mp4\"";
                        // When the video runs more than 10 s past the voice, the video and the
                        // background are cut to the voice length plus 5 s (50,000,000 ticks); an
                        // 80 s voice on a 120 s video is cut at 85 s. Cutting re-encodes with
                        // libx264 and a keyframe every 30 frames, instead of the stream copy used
                        // otherwise.
                        if (video.bg_filename.Length > 0 && video.bg_duration > 0)
                        {
                            //背景音乐
                            ffmpeg_params_bg = "-y  -i  \"" + video.bg_filename + "\"  -ss 0 -to " + ((voice_duration + 50000000) / (double)TimeSpan.TicksPerSecond).ToString(CultureInfo.InvariantCulture) + "   -vn   -filter:a \"volume=" + ((double)mainWindow.config.video_volume / 100).ToString(CultureInfo.InvariantCulture) + "\"   \"" + mainWindow.AppPath_Temp + "\\bg.mp3\"";
                        }
                        else
                        {
                            //背景音乐
                            ffmpeg_params_bg = "-y  -i  \"" + video.filename + "\"  -ss 0 -to " + ((voice_duration + 50000000) / (double)TimeSpan.TicksPerSecond).ToString(CultureInfo.InvariantCulture) + "   -vn   -filter:a \"volume=" + ((double)mainWindow.config.video_volume / 100).ToString(CultureInfo.InvariantCulture) + "\"   \"" + mainWindow.AppPath_Temp + "\\bg.mp3\"";
                        }

                        // Progress for this video is then measured against the trimmed length.
                        duration_total = voice_duration + 50000000;

                    }
                    else if (video.bg_filename.Length > 0 && video.bg_duration > 0 && video.bg_duration > duration_total)
                    {
                        //背景音
                        ffmpeg_params_bg = "-y  -i  \"" + video.bg_filename + "\"  -ss 0 -to " + ((duration_total) / (double)TimeSpan.TicksPerSecond).ToString(CultureInfo.InvariantCulture) + "   -vn   -filter:a \"volume=" + ((double)mainWindow.config.video_volume / 100).ToString(CultureInfo.InvariantCulture) + "\"   \"" + mainWindow.AppPath_Temp + "\\bg.mp3\"";
                    }

                    // Otherwise, if a separate background outlasts the video, its command is
                    // rebuilt to cut it at the video's length, and -y lets ffmpeg overwrite the
                    // copy made above.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                    {
                        label_Process.Text = "分离背景音频";
                    }));
                    // Strips the audio into video.mp4 (a stream copy unless trimmed) and writes
                    // bg.mp3; the background command is empty when a separate file was only
                    // copied.
                    Ffmpeg.RunCmd(ffmpeg_params_audio_none);
                    Ffmpeg.RunCmd(ffmpeg_params_bg);

                    if (!File.Exists(mainWindow.AppPath_Temp + "\\video.mp4"))
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                        {
                            label_Process.Text = "视频提取失败";
                            btn_Ok.Visibility = Visibility.Hidden;
                        }));
                        return;
                    }

                    //修正音量 
                    if (File.Exists(mainWindow.AppPath_Temp + "\\bg.mp3"))
                    {
                        // With background audio, the voice is scaled by subtitle_volume percent
                        // and padded with silence, so the amerge, which ends with its shortest
                        // input, lasts as long as the background; amerge then joins the channels
                        // of both streams into one. The video stream is copied unchanged.
                        Ffmpeg.RunCmd( //输入视频
                                      "-y -i  \"" + mainWindow.AppPath_Temp + "\\video.mp4\"" +
                                      //输入合并后的音频 - 字幕+配音
                                      " -i \"" + mainWindow.AppPath_Temp + "\\voice.mp3\"" +
                                        //输入视频背景音，如果不为空的话
                                        " -i \"" + mainWindow.AppPath_Temp + "\\bg.mp3\" " +
                                        " -filter_complex " +
                                         //设置字幕音量，不足时 apad加长到最大声道的时长
                                         " \"[1:a]volume=" + ((double)mainWindow.config.subtitle_volume / 100).ToString(CultureInfo.InvariantCulture) + ",apad[a1]" +
                                         ";[2:a]volume=1[a2];[a1][a2]amerge=inputs=2[a]\"" +
                                         //设置新音频
                                         " -map 0:v -map \"[a]\" -c:v copy -c:a libmp3lame -q:a 0 " +
                                         " \"" + mainWindow.AppPath_Temp + "\\video_voice_bg.mp4\"");
                    }
                    else
                    {
                        // Without background audio only the voice is volume-adjusted, and amix
                        // with a single input passes it on to the [a] label.
                        Ffmpeg.RunCmd( //输入视频
                                      "-y -i \"" + mainWindow.AppPath_Temp + "\\video.mp4\"" +
                                      //输入合并后的音频 - 字幕+配音
                                      " -i \"" + mainWindow.AppPath_Temp + "\\voice.mp3\" " +
                                      " -filter_complex " +
                                      //设置字幕音量，不足时 apad加长到最大声道的时长
                                      " \"[1:a]volume=" + ((double)mainWindow.config.subtitle_volume / 100).ToString(CultureInfo.InvariantCulture) + "[a1];[a1]amix=inputs=1:duration=longest[a]\"" +
                                      //设置新音频
                                      " -map 0:v -map \"[a]\" -c:v copy -c:a libmp3lame -q:a 0 " +
                                      " \"" + mainWindow.AppPath_Temp + "\\video_voice_bg.mp4\"");
                    }

                    // This file is input 0 of the final export, supplying both the base video and
                    // its finished audio, which is mapped as 0:a and copied.
                    if (!File.Exists(mainWindow.AppPath_Temp + "\\video_voice_bg.mp4"))
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                        {
                            label_Process.Text = "合并失败";
                            btn_Ok.Visibility = Visibility.Hidden;
                        }));
                        return;
                    }
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                    {
                        label_Process.Text = "合成导出文件";
                    }));

                    //合成成品
                    string ffmpeg_params_export =
                    "-y " + ffmpeg_params_inputs +
                     " -filter_complex " + filter_subtitle_filters +
                     "  -map \"[v" + (effective_subtitle) + "]\" -map 0:a " +
                     "  -c:a copy " +
                      "\"" + output_filename + "\"";

                    //已停止导出
                    if (!exporting)
                    {
                        // A stop during the earlier steps ends here, before the long export
                        // starts; returning skips the completion step.
                        return;
                    }
                    // Run directly rather than through Ffmpeg.RunCmd, so the stderr stream, where
                    // ffmpeg writes its progress lines, can be read line by line.
                    proc.StartInfo.FileName = Ffmpeg.ffmpegpath;//设置进程的执行文件，这儿是ffmpeg，是以ffmpeg为例
                    proc.StartInfo.Arguments = ffmpeg_params_export;//设置进程运行参数
                    proc.StartInfo.RedirectStandardError = true;//重定向标准错误输出
                    proc.StartInfo.UseShellExecute = false;//不使用系统外壳程序启动进程
                    proc.StartInfo.CreateNoWindow = true;//不显示窗口
                    if (!proc.Start())//启动进程
                    {
                        Console.WriteLine("Error starting");
                        return;
                    }
                    // Read on this thread until ReadLine returns null, which happens when ffmpeg
                    // exits or is killed.
                    var stderr = proc.StandardError;//截获进程标准错误输出（ffmpeg的所有输出信息都通过这个获取）
                    StringBuilder errorcontent = new StringBuilder();//创建StringBuilder来记录ffmpeg的输出信息（其实如果需要ffmpeg的日志，在这儿记录就行了）
                    string line;
                    while ((line = stderr.ReadLine()) != null)
                    {
                        // 记录全部控制台输出信息
                        errorcontent.AppendLine(line);

                        // 此处可记录 输出日志到指定日志文件
                        Console.WriteLine(line);

                        //此处解析控制台输出数据,解析出需要的视频帧,音频,速率，编码情况等信息，计算出总进度传到界面
                        if (line.Contains("frame") && line.Contains("time="))
                        {
                            long duration_current = 0;
                            // time= is taken up to the next space. speed is read after all spaces
                            // are removed, so a line with "speed= 2.1x" still yields 2.1, and the
                            // pattern matches only positive numbers.
                            string progress_current_time = RegexHelper.GetValue("(?<=time=).*?(?= )", line).Trim();
                            string progress_current_speed = RegexHelper.GetValue("(?<=speed=)([1-9]\\d*\\.?\\d*)|(0\\.\\d*[1-9])", line.Replace(" ", "")).Trim();
                            //解析当前进度
                            try
                            {
                                // Only HH:mm:ss.ff parses, and anything else makes the line be
                                // skipped; 00:01:30.50 gives 90.5 s, which is 905,000,000 ticks.
                                duration_current = DateTime.ParseExact(progress_current_time, "HH:mm:ss.ff", System.Globalization.CultureInfo.InvariantCulture).TimeOfDay.Ticks;
                            }
                            catch
                            {
                                //解析不到进度则跳过，不往下走
                                continue;
                            }

                            //如果当前任务完成，则不计算进度
                            if (duration_current >= duration_total)
                            {
                                // Past the expected end ffmpeg is finishing the file, so the bar
                                // is held at 100.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                                {
                                    label_Process.Text = "正在合成文件...";
                                    progressBar.Value = 100;
                                }));
                            }
                            else
                            {
                                float speed = 0;
                                long duration_need = 0;
                                float.TryParse(progress_current_speed, out speed);
                                // A reading is kept only when no mean exists yet or it lies
                                // between half and double the current mean; with a mean of 2.0 a
                                // reading of 5.0 is dropped. The oldest entry goes once the list
                                // holds over 100, so it never exceeds 101.
                                if (speed > 0)
                                {
                                    //速度在平均速度的一半到两倍之间时才计入
                                    if (speed_p <= 0 || (speed / speed_p <= 2 && speed / speed_p >= 0.5))
                                    {
                                        //速度集合大于100时，每插入一个移除1个
                                        if (duration_speed_list.Count > 100)
                                        {
                                            duration_speed_list.RemoveAt(0);
                                        }
                                        duration_speed_list.Add(speed);
                                    }
                                }

                                // With more than five readings, the smoothed list's mean becomes
                                // speed_p and the remaining media time is divided by it: 60 s
                                // total, 30 s done and a mean of 2.0 give 15 s left. Until then
                                // duration_need stays 0 and no estimate is shown.
                                if (duration_speed_list.Count > 5)
                                {
                                    duration_speed_list_result = LinearSmooth5(duration_speed_list);
                                    double speed_total = 0;
                                    for (int i = 0; i < duration_speed_list_result.Count; i++)
                                    {
                                        speed_total += duration_speed_list_result[i];
                                    }
                                    speed_p = speed_total / duration_speed_list_result.Count;
                                    //预估需要时长
                                    duration_need = (long)((duration_total - duration_current) / (speed_total / duration_speed_list_result.Count));
                                }

                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                                {
                                    // The estimate is turned into a DateTime to read hours and
                                    // minutes; under a minute shows as 1 minute, and hours appear
                                    // only when nonzero. The percent is truncated, so 29.9 s of 60
                                    // s shows 49%.
                                    label_Process.Text = "正在导出视频" + (int)(((double)duration_current / duration_total) * 100) + "%" +//当前进度
                                    //预估需要时长
                                    (duration_need > 0 ? "，预计还需要" + (new DateTime(duration_need).Hour > 0 ? new DateTime(duration_need).Hour + "小时" : "") +
                                    (new DateTime(duration_need).Minute > 0 ? new DateTime(duration_need).Minute + "分钟" : "1分钟") : "") + "...";
                                    progressBar.Value = (int)(((double)duration_current / duration_total) * 100);
                                }));
                            }

                        }

                    }
                    // Frees the resources tied to this run; the same proc object is set up and
                    // started again for the next video.
                    proc.Close();
                }
                // Reached when the loop ends, whether every video was processed or exporting was
                // cleared between videos; the early returns above skip it. It puts the dialog into
                // its finished state, which the next OK click uses to open the folder.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                {
                    this.exporting = false;
                    btn_Ok.Text = "打开位置";
                    label_Process.Text = "文件已全部成功导出到：" + mainWindow.config.path_output;
                    btn_Ok.Tag = mainWindow.config.path_output;
                    progressBar.Visibility = Visibility.Hidden;
                    label_Process_Total.Visibility = Visibility.Hidden;
                    progressBar_Total.Visibility = Visibility.Hidden;
                    success = true;
                }));
            });
            thread.IsBackground = true;
            thread.Start();

        }

        /// <summary>
        /// 5点线性平滑
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static List<double> LinearSmooth5(List<double> input)
        {
            // Five-point linear smoothing: each inner value is the mean of itself and two
            // neighbours on each side, and the first and last two use one-sided weights that keep
            // straight-line data unchanged, so 1,2,3,4,5,6 comes back as 1,2,3,4,5,6. Lists under
            // five entries are copied as-is, and the output always has the input's length.
            int n = input.Count;
            double[] output = new double[n];
            if (n < 5)
            {
                for (int i = 0; i <= n - 1; i++)
                {
                    output[i] = input[i];
                }
            }
            else
            {
                output[0] = (3 * input[0] + 2 * input[1] + input[2] - input[4]) / 5;
                output[1] = (4 * input[0] + 3 * input[1] + 2 * input[2] + input[3]) / 10;
                for (int i = 2; i <= n - 3; i++)
                {
                    output[i] = (input[i - 2] + input[i - 1] + input[i] + input[i + 1] + input[i + 2]) / 5;
                }
                output[n - 2] = (4 * input[n - 1] + 3 * input[n - 2] + 2 * input[n - 3] + input[n - 4]) / 10;
                output[n - 1] = (3 * input[n - 1] + 2 * input[n - 2] + input[n - 3] - input[n - 5]) / 5;
            }
            return output.ToList();

        }

        /// <summary>
        /// Enables OK only while the path box holds text, so an export cannot be started with an
        /// empty path shown, then refreshes the hint.
        /// </summary>
        private void TextBox_ProjectPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textBox_ProjectPath.Text.Length > 0)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                {
                    btn_Ok.IsEnabled = true;
                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() =>
                {
                    btn_Ok.IsEnabled = false;
                }));
            }
            CheckExist();
        }
    }
}
