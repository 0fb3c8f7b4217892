/*
 * Builds ffmpeg command lines, runs the ffmpeg executable and reads what it writes to standard
 * error, which is where the media details are parsed from. GetLength, GetWidthAndHeight and
 * GetCover each run one command and pick values or markers out of the returned log text through
 * RegexHelper. OutPut renders one PNG caption banner per subtitle and then calls RunCmd several
 * times in a fixed order. Each step writes a file into project.path_resources that a later step
 * reads as input: voice.mp3, video.mp4, bg.mp3, video_voice_bg.mp4 and finally result.mp4.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using static VideoMaker.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VideoMaker.Lib
{
    public class Ffmpeg
    {
        /// <summary>
        /// This path is relative, so it is looked up from the process working directory; it is a
        /// public static field, so it can be changed before any call.
        /// </summary>
        public static string ffmpegpath = @"ffmpeg/ffmpeg.exe";

        /// <summary>
        /// Starts ffmpeg with the given arguments and blocks while it reads the whole error stream.
        /// Each line is echoed to the console and collected. The returned text is "" only when
        /// Start reports failure.
        /// </summary>
        public static string RunCmd(string cmd)
        {
            Process ff = new Process();
            ff.StartInfo.FileName = ffmpegpath;
            ff.StartInfo.Arguments = cmd;
            ff.StartInfo.CreateNoWindow = true;
            // Redirecting stderr requires UseShellExecute to be false; the log is needed because
            // every caller parses it.
            ff.StartInfo.RedirectStandardError = true;
            ff.StartInfo.UseShellExecute = false;
            if (!ff.Start())
            {
                Console.WriteLine("Error starting");
                return "";
            }
            StreamReader reader = ff.StandardError;//截取输出流 
            string line;
            StringBuilder sb = new StringBuilder();
            // ReadLine returns null only once ffmpeg closes the stream, which normally happens
            // when it exits, so the method returns after the job ends.
            while ((line = reader.ReadLine()) != null)
            {
                sb.AppendLine(line);
                Console.WriteLine(line);
            }
            ff.Close();
            return sb.ToString();
        }

        /// <summary>
        /// 获取时长（Ticks）
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static long GetLength(string filename)
        {
            // Running with only -i makes ffmpeg print the stream info. For example, "Duration:
            // 00:01:02.50," yields the text "00:01:02.50", which parses to 62.5 s, or 625,000,000
            // ticks.
            var txt = RunCmd($"-i \"{filename}\"");
            TimeSpan ts;

            if (TimeSpan.TryParse(RegexHelper.GetValue(@"(?<=Duration:).*?(?=,)", txt).Trim(), out ts))
            {
                return ts.Ticks;
            }
            // When there is no match, GetValue returns "", TryParse fails and the method returns
            // -1.
            return -1;
        }

        public static int[] GetWidthAndHeight(string filename)
        {
            int[] wh = new int[2];
            var txt = RunCmd($"-i \"{filename}\"");
            // This takes the first token of 3 to 5 digits, an "x", and 3 to 5 digits. For example,
            // "1920x1080" gives wh = [1920, 1080].
            txt = RegexHelper.GetValue(@"\d{3,5}x\d{3,5}", txt);
            if (txt.Contains("x"))
            {
                int.TryParse(txt.Remove(txt.IndexOf("x")), out wh[0]);
                int.TryParse(txt.Substring(txt.IndexOf("x") + 1), out wh[1]);
            }
            // When nothing matches, the text is "" and the array stays [0, 0].
            return wh;
        }



        public static string OutPut(Project project)
        {
            string voice_cmd = "";
            // The voice-and-background video is input 0 of the final overlay, so subtitle image i
            // becomes input i+1.
            string video_cmd = $" -i \"{project.path_resources}\\video_voice_bg.mp4\"";
            var subtitle_cmd = "";
            var voiceIndex_cmd = "";
            var voicens_cmd = "";

            for (int i = 0; i < project.subtitles.Count; i++)
            {
                //生成字幕图片
                var imgfile = project.path_resources + "\\" + project.subtitles[i].id + ".png";

                StackPanel stackPanel = new StackPanel();
                stackPanel.Background = new SolidColorBrush(Colors.White);
                stackPanel.Width = project.sourcevideo_width;
                stackPanel.Height = project.subtitle_background_height;

                int dpi = 96;
                // The panel is never rendered; it only supplies the bitmap size, which is the
                // source video width by the banner height.
                RenderTargetBitmap rtb = new RenderTargetBitmap(Convert.ToInt32(stackPanel.Width), Convert.ToInt32(stackPanel.Height), dpi, dpi, PixelFormats.Pbgra32);
                var dv = new DrawingVisual();
                using (var dc = dv.RenderOpen())
                {
                    SolidColorBrush blackBrushWithOpacity = new SolidColorBrush(Colors.Black);
                    blackBrushWithOpacity.Opacity = project.subtitle_background_opacity;

                    dc.DrawRectangle(blackBrushWithOpacity, new System.Windows.Media.Pen(Brushes.Transparent, 0), new Rect(0, 0, stackPanel.Width, stackPanel.Height));
                    FormattedText text = new FormattedText(project.subtitles[i].content, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(project.subtitle_fontname), project.subtitle_fontsize, Brushes.White);
                    text.MaxTextHeight = stackPanel.Height;
                    text.MaxTextWidth = stackPanel.Width;
                    Point point = new Point(stackPanel.Width / 2, stackPanel.Height / 2);
                    // This centres the text. For a 1920×100 banner and 400×40 text, it is drawn at
                    // (760, 30).
                    Point p = new Point(point.X - text.WidthIncludingTrailingWhitespace / 2, point.Y - text.Height / 2);
                    dc.DrawText(text, p);
                }
                rtb.Render(dv);

                var png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(rtb));
                using (var fs = File.Create(imgfile))
                {
                    png.Save(fs);
                    project.subtitles[i].filename_image = imgfile;
                }

                // Audio input i is labelled [v{i}] after its delay, and these labels are collected
                // here for the amix step.
                voiceIndex_cmd += $"[v{i}]";
                voice_cmd += $" -i \"{ project.subtitles[i].filename}\" ";
                video_cmd += $" -i \"{ project.subtitles[i].filename_image}\" ";

                // This chains overlays: [0][1]→[v1], [v1][2]→[v2], and so on, ending at
                // [v{Count}]. Times are in milliseconds. For example, from 1500 and duration 2000
                // give between(t,1.5,3.5). InvariantCulture keeps the decimal point a dot.
                subtitle_cmd += string.Create(System.Globalization.CultureInfo.InvariantCulture, $"[{(i == 0 ? "0" : "v" + i)}][{i + 1}]overlay=x=0:y=H-h:enable='between(t,{project.subtitles[i].duration_from / 1000.0},{ ((project.subtitles[i].duration_from + project.subtitles[i].duration) / 1000.0)})'[v{i + 1}];");
                // adelay takes milliseconds, and it gets one value per channel, so both channels
                // of a stereo clip shift by the same amount.
                voicens_cmd += $"[{i}]adelay={project.subtitles[i].duration_from}|{project.subtitles[i].duration_from},volume=1[v{i}];";
            }
            // The trailing ";" would leave an empty filter, so it is cut; with no subtitles there
            // is no ";" to cut.
            subtitle_cmd = subtitle_cmd.TrimEnd(';');
            subtitle_cmd = $"\"{subtitle_cmd}\" ";
            voicens_cmd = voicens_cmd.TrimEnd(';');
            // normalize=0 stops amix from scaling each input down by the number of inputs.
            voicens_cmd += $";{voiceIndex_cmd}amix=inputs={project.subtitles.Count}:normalize=0";
            voicens_cmd = $"\"{voicens_cmd}\" ";
            // voice.mp3 must exist before the mixing steps below read it.
            RunCmd($"-y {voice_cmd} -filter_complex {voicens_cmd}  -c:a libmp3lame -q:a 0  \"{project.path_resources}\\voice.mp3\"");

            // Copies the video stream without re-encoding and drops the audio, so the audio can be
            // replaced.
            var novoice_cmd = $"-y -i  \"{project.filename_sourcevideo}\" -vcodec copy -an \"{project.path_resources}\\video.mp4\"";
            var onlyaudio_cmd = $"-y -i  \"{project.filename_sourcevideo}\"  -vn  \"{project.path_resources}\\bg.mp3\"";

            RunCmd(novoice_cmd);
            RunCmd(onlyaudio_cmd);
            // The branch is chosen by whether bg.mp3 is present after extraction.
            if (File.Exists($@"{project.path_resources}\bg.mp3"))
            {
                // amerge stops at its shortest input; apad extends the voice track so the mix
                // lasts as long as the background, which is lowered to 0.1 volume.
                RunCmd($"-y -i  \"{ project.path_resources}\\video.mp4\" -i \"{ project.path_resources}\\voice.mp3\" -i \"{ project.path_resources}\\bg.mp3\"  -filter_complex  \"[1:a]volume=1,apad[a1];[2:a]volume=0.1[a2];[a1][a2]amerge=inputs=2[a]\" -map 0:v -map \"[a]\" -c:v copy -c:a libmp3lame -q:a 0   \"{project.path_resources}\\video_voice_bg.mp4\"");
            }
            else
            {
                RunCmd($"-y -i \"{ project.path_resources}\\video.mp4\" -i \"{ project.path_resources}\\voice.mp3\"  -filter_complex \"[1:a]volume=1[a1];[a1]amix=inputs=1:duration=longest[a]\" -map 0:v -map \"[a]\" -c:v copy -c:a libmp3lame -q:a 0   \"{project.path_resources}\\video_voice_bg.mp4\"");
            }
            // Maps the last overlay label and copies the already-mixed audio of input 0 unchanged
            // into result.mp4.
            RunCmd($@"-y {video_cmd} -filter_complex {subtitle_cmd}  -map ""[v{project.subtitles.Count}]"" -map 0:a  -c:a copy ""{project.path_resources}\result.mp4""");
            // The return value is always ""; the actual output is the file result.mp4.
            return "";
        }



        //视频截图
        public static bool GetCover(string videofilename, string coverfilename)
        {
            // Selects I-frames only and writes the first one as a single image, overwriting any
            // existing file.
            var r = Ffmpeg.RunCmd($" -i \"{videofilename}\" -vf \"select=eq(pict_type\\,I)\" -frames:v 1 -pix_fmt yuvj422p  -vsync vfr -qscale:v 2 -f image2 \"{coverfilename}\" -y");
            // Success is judged only by whether the log contains "global headers".
            if (r.Contains("global headers"))
            {
                return true;
            }
            return false;
        }
    }
}
