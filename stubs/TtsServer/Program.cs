// Stand-in for the cloud speech service, which can't be had here: its REST synthesis endpoint,
// POST /cognitiveservices/v1, on this machine. It speaks the SSML's text with espeak-ng and turns
// the sound into mp3 with ffmpeg. Start it with: dotnet run --project stubs/TtsServer -- --urls http://127.0.0.1:5080
using System.Diagnostics;
using System.Xml;
using System.Xml.Linq;

var app = WebApplication.Create(args);

app.MapPost("/cognitiveservices/v1", async (HttpRequest request) =>
{
    if (string.IsNullOrEmpty(request.Headers["Ocp-Apim-Subscription-Key"]))
    {
        return Results.StatusCode(401);
    }
    XDocument ssml;
    try
    {
        ssml = XDocument.Parse(await new StreamReader(request.Body).ReadToEndAsync());
    }
    catch (XmlException)
    {
        return Results.BadRequest();
    }
    string text = ssml.Root.Value.Trim();
    if (text.Length == 0)
    {
        return Results.BadRequest();
    }
    // zh-* voices are read by espeak-ng's Mandarin voice, others by their locale's language.
    string voicename = ssml.Descendants().FirstOrDefault(e => e.Name.LocalName == "voice")?.Attribute("name")?.Value ?? "";
    string lang = voicename.StartsWith("zh-") ? "cmn" : (ssml.Root.Attribute(XNamespace.Xml + "lang")?.Value ?? "en").Split('-')[0];

    string wav = Path.GetTempFileName();
    string mp3 = wav + ".mp3";
    try
    {
        Run("espeak-ng", text, "-v", lang, "-w", wav, "--stdin");
        Run("ffmpeg", null, "-y", "-loglevel", "error", "-i", wav, "-codec:a", "libmp3lame", "-b:a", "48k", mp3);
        return Results.File(await File.ReadAllBytesAsync(mp3), "audio/mpeg");
    }
    finally
    {
        File.Delete(wav);
        File.Delete(mp3);
    }
});

app.Run();

static void Run(string program, string input, params string[] arguments)
{
    var start = new ProcessStartInfo(program) { RedirectStandardInput = input != null, StandardInputEncoding = input != null ? new System.Text.UTF8Encoding(false) : null };
    foreach (string argument in arguments)
    {
        start.ArgumentList.Add(argument);
    }
    using var process = Process.Start(start);
    if (input != null)
    {
        process.StandardInput.Write(input);
        process.StandardInput.Close();
    }
    process.WaitForExit();
    if (process.ExitCode != 0)
    {
        throw new InvalidOperationException(program + " exited with " + process.ExitCode);
    }
}
