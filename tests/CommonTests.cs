/*
 * Checks that settings survive a save and load through config.json in the program directory, and
 * that a missing file gives Config's defaults. Both tests share that one file, so the defaults
 * test deletes it first.
 */
using System;
using System.IO;
using VideoMaker;
using Xunit;

namespace VideoMaker.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SaveConfig_and_LoadConfig_keep_the_settings()
        {
            Model.Config config = new Model.Config
            {
                speech_voicename = "zh-CN-XiaoxiaoNeural",
                speech_voicestyle = "cheerful",
                video_volume = 12,
                subtitle_volume = 80,
                subtitle_fontname = "宋体",
                subtitle_fontsize = 40,
                subtitle_color = "Yellow",
                path_output = "D:\\输出"
            };
            Common.SaveConfig(config);
            Model.Config loaded = Common.LoadConfig();
            // Comparing the JSON of both objects checks every serialized property in one assert.
            Assert.Equal(System.Text.Json.JsonSerializer.Serialize(config), System.Text.Json.JsonSerializer.Serialize(loaded));
        }

        [Fact]
        public void LoadConfig_without_a_file_gives_the_defaults()
        {
            // Without this, a file left by the other test would be loaded in place of the
            // defaults.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json"));
            Model.Config loaded = Common.LoadConfig();
            Assert.Equal("zh-CN-XiaochenNeural", loaded.speech_voicename);
            Assert.Equal("friendly", loaded.speech_voicestyle);
            Assert.Equal(30, loaded.video_volume);
            Assert.Equal("", loaded.path_output);
        }
    }
}
