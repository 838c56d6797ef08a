// Stand-in for an internet radio station: an endless stream of silent MP3 frames at 128 kbit/s with ICY
// metadata (StreamTitle) when the client asks for it with "Icy-MetaData: 1"; the title changes every 3 s.
using System.Diagnostics;
using System.Text;

namespace TeldaLin.Server;

static class RadioStation
{
    const int MetaInt = 8000;
    const int BytesPerSecond = 16000;
    // "Title - Artist": the game reads the stream with artistTitleOrderInverted (WebRadioPlayer), the reverse of the
    // usual "Artist - Title".
    static readonly string[] titles =
    {
        "Gate Run - The Propwash Trio",
        "Sag - Low Battery",
        "Over the Start Line - Mira Kestel",
        "Freestyle - Nine Inch Props",
    };
    static readonly Stopwatch onAir = Stopwatch.StartNew();

    // One MPEG-1 layer III frame, 128 kbit/s, 44.1 kHz, joint stereo, no padding: 417 bytes of header
    // and zeroed side info and data, which decodes as silence.
    static readonly byte[] frame = MakeFrame();

    static byte[] MakeFrame()
    {
        var f = new byte[417];
        f[0] = 0xFF;
        f[1] = 0xFB;
        f[2] = 0x90;
        f[3] = 0x64;
        return f;
    }

    public static string CurrentTitle => titles[(int)(onAir.Elapsed.TotalSeconds / 3) % titles.Length];

    public static async Task Stream(HttpContext c, CancellationToken stopping)
    {
        bool meta = c.Request.Headers["Icy-MetaData"] == "1";
        c.Response.ContentType = "audio/mpeg";
        c.Response.Headers["icy-name"] = "Stand-in Radio";
        c.Response.Headers["icy-br"] = "128";
        if (meta)
            c.Response.Headers["icy-metaint"] = MetaInt.ToString();
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(c.RequestAborted, stopping);
        var token = cts.Token;
        var chunk = new byte[MetaInt];
        long sent = 0;
        string lastTitle = "";
        var clock = Stopwatch.StartNew();
        try
        {
            while (!token.IsCancellationRequested)
            {
                for (int i = 0; i < chunk.Length; i++)
                    chunk[i] = frame[(sent + i) % frame.Length];
                await c.Response.Body.WriteAsync(chunk, token);
                sent += chunk.Length;
                if (meta)
                {
                    // A metadata block: one length byte in units of 16, then the padded text; 0 when unchanged.
                    string title = CurrentTitle;
                    byte[] block = { 0 };
                    if (title != lastTitle)
                    {
                        var text = Encoding.UTF8.GetBytes("StreamTitle='" + title + "';");
                        block = new byte[1 + (text.Length + 15) / 16 * 16];
                        block[0] = (byte)((block.Length - 1) / 16);
                        text.CopyTo(block, 1);
                        lastTitle = title;
                    }
                    await c.Response.Body.WriteAsync(block, token);
                }
                await c.Response.Body.FlushAsync(token);
                var ahead = TimeSpan.FromSeconds((double)sent / BytesPerSecond) - clock.Elapsed;
                if (ahead > TimeSpan.Zero)
                    await Task.Delay(ahead, token);
            }
        }
        catch (Exception e) when (e is OperationCanceledException or IOException)
        {
        }
    }
}
