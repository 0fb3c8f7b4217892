/*
 * Turns one line of text into an mp3 by posting SSML to a speech synthesis REST endpoint. The
 * endpoint and key come from environment variables when the class is first used, and they stay
 * public fields that callers such as the tests can reassign. The voice list comes from voices.json
 * beside the program at that same moment. GetVoice finds the voice's locale in that list, builds
 * the SSML, sends it through the shared HttpClient and writes the response body to the file;
 * failures inside the call come back as a message string, not an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Text.Json;
using static VideoMaker.Model;

namespace VideoMaker.Lib
{
    /// <summary>
    /// 语音合成：云端语音服务的 REST 接口
    /// </summary>
    public static class TTS
    {
        // 合成接口地址，如：'https://eastasia.tts.speech.microsoft.com/cognitiveservices/v1'
        public static string endpoint = Environment.GetEnvironmentVariable("SPEECH_ENDPOINT") ?? "https://eastasia.tts.speech.microsoft.com/cognitiveservices/v1";
        // 语音服务密钥
        public static string key = Environment.GetEnvironmentVariable("SPEECH_KEY") ?? "";

        /// <summary>
        /// 音色列表，读自程序目录下的 voices.json
        /// </summary>
        public static List<ai> ais = JsonSerializer.Deserialize<List<ai>>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "voices.json")));

        /// <summary>
        /// One client serves every call, so each synthesis does not open a new connection pool.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// 合成一句配音并保存为 mp3。返回空字符串表示成功，否则为错误信息。
        /// </summary>
        public static string GetVoice(string text, ref string filename, string voicename, string voicestyle, bool preview)
        {
            try
            {
                // First throws when the voice name is not in voices.json; the catch below turns
                // that into the returned message.
                string locale = ais.First(item => item.ShortName == voicename).Locale;
                // Escaping keeps characters such as < and & in the script from breaking the SSML
                // markup.
                string content = SecurityElement.Escape(text);
                // The style is only sent when one is chosen; a voice without styles speaks plainly.
                if (voicestyle.Length > 0)
                {
                    content = $"<mstts:express-as style=\"{SecurityElement.Escape(voicestyle)}\">{content}</mstts:express-as>";
                }
                string ssml = $"<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xmlns:mstts=\"https://www.w3.org/2001/mstts\" xml:lang=\"{locale}\"><voice name=\"{voicename}\">{content}</voice></speak>";

                // A request message can be sent only once, so a new one is built for each call.
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, endpoint);
                request.Headers.Add("Ocp-Apim-Subscription-Key", key);
                request.Headers.Add("X-Microsoft-OutputFormat", "audio-24khz-48kbitrate-mono-mp3");
                request.Headers.Add("User-Agent", "VideoMaker");
                request.Content = new StringContent(ssml, Encoding.UTF8, "application/ssml+xml");
                using (HttpResponseMessage response = client.Send(request))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // For example, a refused key gives "401 Unauthorized", and no file is
                        // created.
                        return (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                    // The file is created only after a success status, so a failed request leaves
                    // nothing at filename.
                    using (FileStream fs = File.Create(filename))
                    {
                        response.Content.ReadAsStream().CopyTo(fs);
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
