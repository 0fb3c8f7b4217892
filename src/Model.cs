/*
 * Plain data classes are nested in Model: login and QR-code replies, app-wide Config defaults, a
 * per-video Video record, a saved Project, a voice descriptor ai and a Subtitle entry. Every class
 * except LoginResult and QrCode carries [Serializable], and their pass-through properties wrap
 * private backing fields that hold the defaults. Video is the only class with logic: its getters
 * derive recommended word counts and a length warning from duration and subtitle_source using one
 * fixed per-character constant. Project and Video each own a List<Subtitle>, so subtitle entries
 * are shared in shape between the two.
 */
using System;
using System.Collections.Generic;

namespace VideoMaker
{
    /// <summary>
    /// Used only as a namespace-like container, so callers write Model.Config, Model.Subtitle and
    /// so on; it has no members of its own.
    /// </summary>
    public class Model
    {

        /// <summary>
        /// 登录结果
        /// </summary>
        public class LoginResult
        {
            /// <summary>
            /// Public fields rather than properties; an unfilled reply reads as code 0 with an
            /// empty message, never null.
            /// </summary>
            public int code = 0;
            public string message = "";
        }

        /// <summary>
        /// 二维码
        /// </summary>
        public class QrCode
        {
            /// <summary>
            /// All strings start empty, so token and qrcode can be read for Length without a null
            /// check until something assigns null.
            /// </summary>
            public int code = 0;
            public string token = "";
            public string qrcode = "";
            public string message = "";
        }

        /// <summary>
        /// Its defaults differ from Project's for the same settings: video_volume 30 against 50,
        /// subtitle_fontsize 50 against 35, and an int opacity of 0 against a double 0.5, so code
        /// copying values between the two must convert.
        /// </summary>
        [Serializable]
        public class Config
        {
            // 人工智能发言音色名称，如：'zh-CN-XiaoxiaoNeural'
            private string _speech_voicename = "zh-CN-XiaochenNeural";
            /// <summary>
            /// Setters here and throughout do no validation: any string, negative volume or zero
            /// font size is stored as given.
            /// </summary>
            public string speech_voicename
            {
                get { return _speech_voicename; }
                set { _speech_voicename = value; }
            }
            // 人工智能发言音色风格，如：'microsoft.speech.v6.cognitiveService.neural.zh-CN.XiaoxiaoNeural.friendly', 'microsoft.speech.v6.cognitiveService.neural.zh-CN.XiaohuiNeural.general'
            private string _speech_voicestyle = "friendly";
            public string speech_voicestyle
            {
                get { return _speech_voicestyle; }
                set { _speech_voicestyle = value; }
            }
            // 视频背景音量
            private int _video_volume = 30;
            public int video_volume
            {
                get { return _video_volume; }
                set { _video_volume = value; }
            }
            // 字幕音量
            private int _subtitle_volume = 100;
            public int subtitle_volume
            {
                get { return _subtitle_volume; }
                set { _subtitle_volume = value; }
            }
            // 字幕字体
            private string _subtitle_fontname = "Microsoft YaHei UI";
            public string subtitle_fontname
            {
                get { return _subtitle_fontname; }
                set { _subtitle_fontname = value; }
            }
            // 字幕字号
            private int _subtitle_fontsize = 50;
            public int subtitle_fontsize
            {
                get { return _subtitle_fontsize; }
                set { _subtitle_fontsize = value; }
            }
            // 字幕背景填充量
            private int _subtitle_background_padding = 60;
            public int subtitle_background_padding
            {
                get { return _subtitle_background_padding; }
                set { _subtitle_background_padding = value; }
            }
            // 字幕背景透明度
            private int _subtitle_background_opacity = 0;
            /// <summary>
            /// Typed int here, while Project.subtitle_background_opacity is a double.
            /// </summary>
            public int subtitle_background_opacity
            {
                get { return _subtitle_background_opacity; }
                set { _subtitle_background_opacity = value; }
            }
            // 输出目录
            private string _path_output = "";
            /// <summary>
            /// Starts empty, so there is no built-in output directory; a caller that needs one must
            /// supply it.
            /// </summary>
            public string path_output
            {
                get { return _path_output; }
                set { _path_output = value; }
            }
            // 字幕颜色
            private string _subtitle_color = "White";
            public string subtitle_color
            {
                get { return _subtitle_color; }
                set { _subtitle_color = value; }
            }
        }

        [Serializable]
        public class Video
        {
            /// <summary>
            /// Defaults to 1920x1080, the same as Project.video_width and video_height.
            /// </summary>
            private int _width = 1920;
            public int width
            {
                get { return _width; }
                set { _width = value; }
            }
            private int _height = 1080;
            public int height
            {
                get { return _height; }
                set { _height = value; }
            }
            private string _filename = "";
            public string filename
            {
                get { return _filename; }
                set { _filename = value; }
            }
            private string _bg_filename = "";
            public string bg_filename
            {
                get { return _bg_filename; }
                set { _bg_filename = value; }
            }
            /// <summary>
            /// A public field initialised to an empty list, so it is non-null until someone assigns
            /// null.
            /// </summary>
            public List<Subtitle> subtitles = new List<Subtitle>();
            private string _subtitle_source = "";
            public string subtitle_source
            {
                get { return _subtitle_source; }
                set { _subtitle_source = value; }
            }
            private string _subtitle_checked = "";
            /// <summary>
            /// Zero or negative means unknown: subtitle_checked then returns an empty string, and
            /// both recommended word counts come out as 0 or less.
            /// </summary>
            private long _duration = 0;
            public long duration
            {
                get { return _duration; }
                set { _duration = value; }
            }
            private long _bg_duration = 0;
            public long bg_duration
            {
                get { return _bg_duration; }
                set { _bg_duration = value; }
            }
            private string _subtitle_checked_and_subtitle_source = "";
            public string subtitle_checked_and_subtitle_source
            {
                get
                {
                    // Builds a one-line label: CR and LF are stripped from subtitle_source, and
                    // when a warning exists it is prefixed in brackets, e.g. source "ab\r\ncd"
                    // with warning "建议缩短文案" gives "[建议缩短文案] abcd". subtitle_checked is evaluated
                    // twice on that path, and subtitle_source must be non-null for both Replace
                    // calls and the check.
                    if (subtitle_checked.Length <= 0)
                        return subtitle_source.Replace("\r", "").Replace("\n", "");
                    else
                        return "[" + subtitle_checked + "] " + subtitle_source.Replace("\r", "").Replace("\n", "");
                }
            }
            /// <summary>
            /// 推荐字数
            /// </summary>
            private long _subtitle_word_count_recommend_min = 0;
            public long subtitle_word_count_recommend_min
            {
                // Lower bound uses the same duration / 1.5 figure as the too-short test in
                // subtitle_checked, then truncates through an int cast; e.g. duration 6900000
                // gives 6900000 / 1.5 = 4600000, / 2300000 = 2.
                get { return (int)(duration / 1.5 / 2300000.0); }
            }
            private long _subtitle_word_count_recommend_max = 0;
            public long subtitle_word_count_recommend_max
            {
                // Upper bound is plain long division with no slack factor; duration 6900000 gives
                // 3, so that video's suggested range is 2 to 3 characters.
                get { return duration / 2300000L; }
            }
            /// <summary>
            /// 判断是否内容太长，或者太短
            /// </summary>
            public string subtitle_checked
            {
                get
                {
                    // The empty-text and non-positive-duration exits come first so neither the
                    // division-free comparisons nor the Split call run on data that cannot be
                    // judged.
                    if (subtitle_source.Length == 0)
                        return "";
                    if (duration <= 0)
                        return "";
                    // Too long when each character costs 2300000 and that total, divided by 1.3,
                    // exceeds duration; the cast to double keeps the multiplication from
                    // overflowing long. E.g. duration 6900000: 4 characters give 9200000 / 1.3 ≈
                    // 7076923 > 6900000, so the text is flagged; 3 characters give ≈ 5307692 and
                    // pass.
                    if ((double)subtitle_source.Length * 2300000L / 1.3 > duration)
                        return "建议缩短文案";
                    // Too short when the character time plus 5000000 for each item from
                    // Lib.StrHelper.Split stays below duration / 1.5. E.g. duration 23000000 with
                    // 3 characters and one item: 6900000 + 5000000 = 11900000 < 15333333, so it
                    // asks for more text. Being checked second, a text that is also too long
                    // reports only the first warning.
                    if ((double)subtitle_source.Length * 2300000L + Lib.StrHelper.Split(subtitle_source).Count * 5000000L < duration / 1.5)
                        return "建议增长文案";
                    // Empty string means no warning; subtitle_checked_and_subtitle_source relies
                    // on this to omit the bracket prefix.
                    return "";
                }
            }
        }

        /// <summary>
        /// Saved-project record; its values are separate from Config, so changing one does not
        /// affect the other.
        /// </summary>
        [Serializable]
        public class Project
        {
            // 项目名称
            private string _name = "人工智能配音项目";
            public string name
            {
                get { return _name; }
                set { _name = value; }
            }
            // 视频宽度
            private int _video_width = 1920;
            public int video_width
            {
                get { return _video_width; }
                set { _video_width = value; }
            }
            // 视频高度
            private int _video_height = 1080;
            public int video_height
            {
                get { return _video_height; }
                set { _video_height = value; }
            }
            // 保存路径
            private string _path = "";
            public string path
            {
                get { return _path; }
                set { _path = value; }
            }
            // 资源路径
            private string _path_resources = "";
            public string path_resources
            {
                get { return _path_resources; }
                set { _path_resources = value; }
            }
            // 输出路径
            private string _path_output = "";
            public string path_output
            {
                get { return _path_output; }
                set { _path_output = value; }
            }
            // 保存文件名
            private string _filename = "";
            public string filename
            {
                get { return _filename; }
                set { _filename = value; }
            }
            // 最后操作时间
            private long _lastdate = 0;
            /// <summary>
            /// Stored as a bare long with 0 as the unset value; nothing here fixes its unit.
            /// </summary>
            public long lastdate
            {
                get { return _lastdate; }
                set { _lastdate = value; }
            }
            // 字幕列表
            private List<Subtitle> _subtitles = new List<Subtitle>();
            /// <summary>
            /// Unlike Video.subtitles this has a setter, so a loaded or assigned project can
            /// replace the list, including with null.
            /// </summary>
            public List<Subtitle> subtitles
            {
                get { return _subtitles; }
                set { _subtitles = value; }
            }
            // 源视频文件名
            private string _filename_sourcevideo = "";
            public string filename_sourcevideo
            {
                get { return _filename_sourcevideo; }
                set { _filename_sourcevideo = value; }
            }
            // 源视频封面文件名
            private string _filename_sourcevideo_cover = "";
            public string filename_sourcevideo_cover
            {
                get { return _filename_sourcevideo_cover; }
                set { _filename_sourcevideo_cover = value; }
            }
            // 源视频长度
            private long _length_sourcevideo = 0;
            /// <summary>
            /// Starts at 0 until a source video is measured; nothing here ties it to
            /// Video.duration.
            /// </summary>
            public long length_sourcevideo
            {
                get { return _length_sourcevideo; }
                set { _length_sourcevideo = value; }
            }
            // 视频播放窗口中的视频条，当前的缩放级别，数值越大越缩小，如果视频过长，则每格不是1秒
            private double _videoslider_zoomlevel = 1;
            /// <summary>
            /// Stored without bounds; a value of 0 or below is accepted as is.
            /// </summary>
            public double videoslider_zoomlevel
            {
                get { return _videoslider_zoomlevel; }
                set { _videoslider_zoomlevel = value; }
            }
            // 视频背景音量
            private int _video_volume = 50;
            public int video_volume
            {
                get { return _video_volume; }
                set { _video_volume = value; }
            }
            // 字幕音量
            private int _subtitle_volume = 100;
            public int subtitle_volume
            {
                get { return _subtitle_volume; }
                set { _subtitle_volume = value; }
            }
            // 字幕字体
            private string _subtitle_fontname = "Microsoft YaHei UI";
            public string subtitle_fontname
            {
                get { return _subtitle_fontname; }
                set { _subtitle_fontname = value; }
            }
            // 字幕字号
            private int _subtitle_fontsize = 35;
            public int subtitle_fontsize
            {
                get { return _subtitle_fontsize; }
                set { _subtitle_fontsize = value; }
            }
            // 字幕背景高度
            private int _subtitle_background_height = 10;
            public int subtitle_background_height
            {
                get { return _subtitle_background_height; }
                set { _subtitle_background_height = value; }
            }
            // 字幕背景透明度
            private double _subtitle_background_opacity = 0.5;
            public double subtitle_background_opacity
            {
                get { return _subtitle_background_opacity; }
                set { _subtitle_background_opacity = value; }
            }
            // 源视频宽度
            private int _sourcevideo_width = 0;
            /// <summary>
            /// Zero until a source video is read, unlike video_width and video_height, which start
            /// at 1920 and 1080.
            /// </summary>
            public int sourcevideo_width
            {
                get { return _sourcevideo_width; }
                set { _sourcevideo_width = value; }
            }
            // 源视频高度
            private int _sourcevideo_height = 0;
            public int sourcevideo_height
            {
                get { return _sourcevideo_height; }
                set { _sourcevideo_height = value; }
            }
            // 人工智能发言音色名称，如：'zh-CN-XiaoxiaoNeural'
            private string _ai = "zh-CN-XiaochenNeural";
            /// <summary>
            /// A string property that shares its name with the nested Model.ai class; inside
            /// Project, the bare name ai refers to this property, so the class must be written
            /// Model.ai there.
            /// </summary>
            public string ai
            {
                get { return _ai; }
                set { _ai = value; }
            }
        }

        /// <summary>
        /// Every attribute, including SampleRateHertz and WordsPerMinute, is kept as a string, so
        /// any numeric use needs parsing by the caller and may fail on an empty value.
        /// </summary>
        [Serializable]
        public class ai
        {
            private string _Name = "";
            public string Name
            {
                get { return _Name; }
                set { _Name = value;}
            }
            private string _DisplayName = "";
            public string DisplayName
            {
                get { return _DisplayName; }
                set { _DisplayName = value; }
            }
            private string _LocalName = "";
            public string LocalName
            {
                get { return _LocalName; }
                set { _LocalName = value; }
            }
            private string _ShortName = "";
            public string ShortName
            {
                get { return _ShortName; }
                set { _ShortName = value; }
            }
            private string _Gender = "";
            public string Gender
            {
                get { return _Gender; }
                set { _Gender = value; }
            }
            private string _Locale = "";
            public string Locale
            {
                get { return _Locale; }
                set { _Locale = value; }
            }
            private string _LocaleName = "";
            public string LocaleName
            {
                get { return _LocaleName; }
                set { _LocaleName = value; }
            }
            private string _SampleRateHertz = "";
            public string SampleRateHertz
            {
                get { return _SampleRateHertz; }
                set { _SampleRateHertz = value; }
            }
            private string _VoiceType = "";
            public string VoiceType
            {
                get { return _VoiceType; }
                set { _VoiceType = value; }
            }
            private string _Status = "";
            public string Status
            {
                get { return _Status; }
                set { _Status = value; }
            }
            private string _WordsPerMinute = "";
            public string WordsPerMinute
            {
                get { return _WordsPerMinute; }
                set { _WordsPerMinute = value; }
            }
            /// <summary>
            /// Starts as an empty list, so a voice with no styles yields zero items rather than
            /// null unless replaced.
            /// </summary>
            private List<string> _StyleList = new List<string>();
            public List<string> StyleList
            {
                get { return _StyleList; }
                set { _StyleList = value; }
            }
        }

        /// <summary>
        /// One timed line of text with its audio and image file names; both Project and Video hold
        /// lists of these.
        /// </summary>
        [Serializable]
        public class Subtitle
        {
            /// <summary>
            /// Starts empty; nothing here generates or checks uniqueness of ids across a list.
            /// </summary>
            private string _id = "";
            public string id
            {
                get { return _id; }
                set { _id = value; }
            }



            // 字幕内容
            private string _content = "字幕内容";
            /// <summary>
            /// Defaults to placeholder text rather than empty, so a freshly created entry has
            /// visible content and a nonzero length.
            /// </summary>
            public string content
            {
                get { return _content; }
                set { _content = value; }
            }
            // 音频保存路径
            private string _filename = "";
            public string filename
            {
                get { return _filename; }
                set { _filename = value; }
            }
            // 图片保存路径
            private string _filename_image = "";
            public string filename_image
            {
                get { return _filename_image; }
                set { _filename_image = value; }
            }



            // 字幕时长
            private long _duration = 0;
            /// <summary>
            /// duration, duration_from and duration_total all start at 0 and are set independently;
            /// no code here keeps duration_from + duration consistent with duration_total.
            /// </summary>
            public long duration
            {
                get { return _duration; }
                set { _duration = value; }
            }
            // 字幕起始时间
            private long _duration_from = 0;
            public long duration_from
            {
                get { return _duration_from; }
                set { _duration_from = value; }
            }
            // 字幕总时间
            private long _duration_total = 0;
            public long duration_total
            {
                get { return _duration_total; }
                set { _duration_total = value; }
            }
            // 是否被使用 0不 1是
            private int _used = 0;
            /// <summary>
            /// Any int is accepted, not only 0 and 1, so readers comparing against 1 treat every
            /// other value as unused.
            /// </summary>
            public int used
            {
                get { return _used; }
                set { _used = value; }
            }
        }
    }
}
