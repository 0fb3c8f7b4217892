/*
 * Checks Video's script advice against its duration. The Video helper builds a Video from just a
 * script and a duration.
 */
using VideoMaker;
using Xunit;

namespace VideoMaker.Tests
{
    public class ModelTests
    {
        private static Model.Video Video(string source, long duration)
        {
            return new Model.Video { subtitle_source = source, duration = duration };
        }

        [Fact]
        public void Recommended_word_count_follows_duration()
        {
            // A duration of 69000000 should recommend 20 to 30 words.
            Model.Video video = Video("", 69000000);
            Assert.Equal(20, video.subtitle_word_count_recommend_min);
            Assert.Equal(30, video.subtitle_word_count_recommend_max);
        }

        [Fact]
        public void Subtitle_checked_advises_on_length()
        {
            // At a duration of 100000000, 100 characters asks for a shorter script and a
            // 7-character sentence asks for a longer one. 20 characters at 50000000 gets no
            // advice.
            Assert.Equal("建议缩短文案", Video(new string('字', 100), 100000000).subtitle_checked);
            Assert.Equal("建议增长文案", Video("今天天气很好。", 100000000).subtitle_checked);
            Assert.Equal("", Video(new string('字', 20), 50000000).subtitle_checked);
        }

        [Fact]
        public void Subtitle_checked_gives_no_advice_without_script_or_duration()
        {
            // An empty script or a zero duration gives no advice at all.
            Assert.Equal("", Video("", 100000000).subtitle_checked);
            Assert.Equal("", Video("今天天气很好。", 0).subtitle_checked);
        }

        [Fact]
        public void Subtitle_checked_and_subtitle_source_puts_advice_first_on_one_line()
        {
            // The advice goes in brackets before the script, and the line break is removed; with
            // no advice, only the joined script is left.
            Assert.Equal("[建议增长文案] 今天天气很好。明天下雨", Video("今天天气很好。\r\n明天下雨", 100000000).subtitle_checked_and_subtitle_source);
            Assert.Equal("今天天气很好。明天下雨", Video("今天天气很好。\r\n明天下雨", 0).subtitle_checked_and_subtitle_source);
        }
    }
}
