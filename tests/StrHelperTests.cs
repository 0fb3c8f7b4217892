/*
 * Checks how StrHelper.Split cuts a Chinese script into subtitle pieces.
 */
using System.Collections.Generic;
using VideoMaker.Lib;
using Xunit;

namespace VideoMaker.Tests
{
    public class StrHelperTests
    {
        [Fact]
        public void Split_cuts_at_sentence_marks_and_keeps_question_and_exclamation()
        {
            List<string> parts = StrHelper.Split("今天天气很好。我们去公园吗？太好了真开心！最后一句没有标点");
            // The full stop is dropped, while the question and exclamation marks stay.
            Assert.Equal(new List<string> { "今天天气很好", "我们去公园吗？", "太好了真开心！", "最后一句没有标点" }, parts);
        }

        [Fact]
        public void Split_does_not_cut_before_four_characters()
        {
            // The comma after two characters does not start a new piece.
            Assert.Equal(new List<string> { "你好，你好世界" }, StrHelper.Split("你好，你好世界。"));
        }

        [Fact]
        public void Split_drops_pieces_without_chinese_and_line_breaks()
        {
            // "hello world" and "12345！" have no Chinese and are dropped, and the line break is
            // removed.
            Assert.Equal(new List<string> { "第一句话呀第二行" }, StrHelper.Split("hello world。第一句话呀\r\n第二行。12345！"));
        }
    }
}
