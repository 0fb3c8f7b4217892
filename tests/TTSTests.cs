using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VideoMaker.Lib;
using Xunit;

namespace VideoMaker.Tests
{
    /// <summary>
    /// Starts the speech stand-in (stubs/TtsServer) on a free port of 127.0.0.1 and points TTS at it.
    /// </summary>
    public class SpeechServer : IDisposable
    {
        private readonly Process process;

        public SpeechServer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            process = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "TtsServer.dll"), "--urls", $"http://127.0.0.1:{port}" }
            });
            TTS.endpoint = $"http://127.0.0.1:{port}/cognitiveservices/v1";
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("the speech stand-in did not start");
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// IClassFixture shares one server among all tests in this class.
    /// </summary>
    public class TTSTests : IClassFixture<SpeechServer>
    {
        public TTSTests(SpeechServer server)
        {
            Ffmpeg.ffmpegpath = "ffmpeg";
            TTS.key = "test-key";
        }

        private static string NewFilename()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".mp3");
        }

        [Theory]
        [InlineData("friendly")]
        [InlineData("")]
        public void GetVoice_writes_speech_that_ffmpeg_measures(string style)
        {
            string filename = NewFilename();
            Assert.Equal("", TTS.GetVoice("欢迎使用人工智能配音工具", ref filename, "zh-CN-XiaoxiaoNeural", style, false));
            Assert.True(Ffmpeg.GetLength(filename) > 0);
            File.Delete(filename);
        }

        [Fact]
        public void GetVoice_with_an_empty_key_returns_the_error_and_writes_nothing()
        {
            TTS.key = "";
            string filename = NewFilename();
            Assert.NotEqual("", TTS.GetVoice("你好世界", ref filename, "zh-CN-XiaochenNeural", "", true));
            Assert.False(File.Exists(filename));
        }

        [Fact]
        public void GetVoice_returns_the_error_when_the_service_cannot_be_reached()
        {
            string endpoint = TTS.endpoint;
            // Nothing listens on port 1, so the send throws and GetVoice returns the message; the
            // finally puts back the shared endpoint for the other tests.
            TTS.endpoint = "http://127.0.0.1:1/cognitiveservices/v1";
            string filename = NewFilename();
            try
            {
                Assert.NotEqual("", TTS.GetVoice("你好世界", ref filename, "zh-CN-XiaochenNeural", "", true));
                Assert.False(File.Exists(filename));
            }
            finally
            {
                TTS.endpoint = endpoint;
            }
        }

        [Fact]
        public void Voices_hold_zh_CN_voices_with_the_default_voice()
        {
            // The default voice in Config must be listed in voices.json with a zh-CN locale, or
            // GetVoice would fail to find it.
            Assert.Contains(TTS.ais, item => item.Locale == "zh-CN" && item.ShortName == new Model.Config().speech_voicename);
        }
    }
}
