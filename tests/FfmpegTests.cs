/*
 * Checks that Ffmpeg reads the length and size of a clip, handles a missing file, and grabs a
 * cover frame. Each test gets its own temporary folder, created in the constructor. ffmpeg's lavfi
 * testsrc source fills that folder with a 2-second 320x240 clip at 10 frames per second, and
 * Dispose deletes the folder.
 */
using System;
using System.IO;
using VideoMaker.Lib;
using Xunit;

namespace VideoMaker.Tests
{
    public class FfmpegTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string clip;

        public FfmpegTests()
        {
            // Points the wrapper at ffmpeg on the PATH before the clip is made.
            Ffmpeg.ffmpegpath = "ffmpeg";
            Directory.CreateDirectory(folder);
            clip = Path.Combine(folder, "clip.mp4");
            Ffmpeg.RunCmd($"-y -f lavfi -i testsrc=duration=2:size=320x240:rate=10 -pix_fmt yuv420p \"{clip}\"");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void GetLength_and_GetWidthAndHeight_read_the_clip()
        {
            // GetLength gives ticks: 2 seconds is 20,000,000.
            Assert.Equal(TimeSpan.FromSeconds(2).Ticks, Ffmpeg.GetLength(clip));
            Assert.Equal(new[] { 320, 240 }, Ffmpeg.GetWidthAndHeight(clip));
        }

        [Fact]
        public void GetLength_and_GetWidthAndHeight_of_a_missing_file()
        {
            string missing = Path.Combine(folder, "missing.mp4");
            // A missing file gives -1 for the length and 0 by 0 for the size.
            Assert.Equal(-1, Ffmpeg.GetLength(missing));
            Assert.Equal(new[] { 0, 0 }, Ffmpeg.GetWidthAndHeight(missing));
        }

        [Fact]
        public void GetCover_writes_a_cover()
        {
            string cover = Path.Combine(folder, "cover.jpg");
            Assert.True(Ffmpeg.GetCover(clip, cover));
            Assert.True(new FileInfo(cover).Length > 0);
        }
    }
}
