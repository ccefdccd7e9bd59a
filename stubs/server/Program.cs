// Stand-in for the screencast service (screencasts.example) and the crash report service
// (crashreports.example), which cannot be had: a small working replacement on loopback.
//   GET  :4440/api/balancer      the upload server to use
//   TCP  :57487                  frame packets: SOH, JSON header, STX, image bytes, ETX, FS; each
//                                image is kept as <data>/<sessionID>/<index>.png
//   POST :80/api/{id}/finish     the session's end; the form is kept as <data>/<id>/finish.txt
//   GET  :80/api/{id}            the session; "ready" once frames 1..total_frames have arrived
//   GET  :80/api/version         the version given with --version (none given: 0.0.0.0)
//   POST :80/api/v1/errors       crash reports, each kept in <data>/errors/
// Usage: RecordIt.Server [--version 1.2.3.4] [--data <folder>]
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

string version = "0.0.0.0";
string dataFolder = Path.Combine(Path.GetTempPath(), "recordit-server");
for (int i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--version") version = args[i + 1];
    if (args[i] == "--data") dataFolder = args[i + 1];
}
Directory.CreateDirectory(dataFolder);

var sessions = new ConcurrentDictionary<string, Session>();
Session SessionOf(string id) => sessions.GetOrAdd(id, key => new Session(key));
string FolderOf(string id) => Directory.CreateDirectory(Path.Combine(dataFolder, Path.GetFileName(id))).FullName;

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
app.Urls.Add("http://127.0.0.1:80");
app.Urls.Add("http://127.0.0.1:4440");

app.MapGet("/api/balancer", () => Results.Json(new { ip = "127.0.0.1" }));

app.MapGet("/api/version", () => Results.Json(new { version }));

app.MapPost("/api/{id}/finish", async (string id, HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var session = SessionOf(id);
    session.Finish = form.ToDictionary(field => field.Key, field => field.Value.ToString());
    File.WriteAllText(Path.Combine(FolderOf(id), "finish.txt"),
        string.Join("\n", session.Finish.Select(field => field.Key + "=" + field.Value)) + "\n");
    Console.WriteLine($"finish {id}: {string.Join("&", session.Finish.Select(field => field.Key + "=" + field.Value))}");
    return Results.Json(session.ToJson());
});

app.MapGet("/api/{id}", (string id) =>
    sessions.TryGetValue(id, out var session) ? Results.Json(session.ToJson()) : Results.NotFound());

app.MapPost("/api/v1/errors", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    string report = form["event"].ToString();
    string folder = Directory.CreateDirectory(Path.Combine(dataFolder, "errors")).FullName;
    File.WriteAllText(Path.Combine(folder, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fffffff") + ".json"), report);
    Console.WriteLine($"crash report: {report}");
    return Results.Text("ok");
});

var frames = new TcpListener(IPAddress.Loopback, 57487);
frames.Start();
_ = Task.Run(async () =>
{
    while (true)
    {
        var client = await frames.AcceptTcpClientAsync();
        _ = Task.Run(() => ReceiveFrames(client));
    }
});

Console.WriteLine($"RecordIt service stand-in, version {version}, data in {dataFolder}");
app.Run();

// Reads packets until the client closes the connection, and answers each with a short text
// ending in FS.
void ReceiveFrames(TcpClient client)
{
    using (client)
    {
        var stream = new BufferedStream(client.GetStream());
        try
        {
            while (true)
            {
                int start = stream.ReadByte();
                if (start == -1) return;
                if (start != 0x01) continue;

                var header = new List<byte>();
                for (int b = stream.ReadByte(); b != 0x02; b = stream.ReadByte())
                {
                    if (b == -1) return;
                    header.Add((byte)b);
                }
                string headerText = Encoding.ASCII.GetString(header.ToArray());
                using var json = JsonDocument.Parse(headerText);
                int contentLength = json.RootElement.GetProperty("contentLength").GetInt32();
                string sessionId = json.RootElement.GetProperty("sessionID").GetString() ?? "";
                int index = json.RootElement.GetProperty("index").GetInt32();

                byte[] image = new byte[contentLength];
                stream.ReadExactly(image);
                if (stream.ReadByte() != 0x03 || stream.ReadByte() != 0x1C)
                {
                    Console.WriteLine($"frame {sessionId}/{index}: packet does not end in ETX FS");
                    return;
                }

                File.WriteAllBytes(Path.Combine(FolderOf(sessionId), index + ".png"), image);
                SessionOf(sessionId).Frames[index] = true;
                Console.WriteLine($"frame {sessionId}/{index}: {contentLength} bytes, header {headerText}");

                stream.Write(Encoding.ASCII.GetBytes("OK\x1C"));
                stream.Flush();
            }
        }
        catch (Exception e) when (e is IOException || e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
        {
            Console.WriteLine($"frames: connection dropped: {e.Message}");
        }
    }
}

class Session(string id)
{
    public string Id { get; } = id;
    public string CreatedAt { get; } = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
    public ConcurrentDictionary<int, bool> Frames { get; } = new();
    public Dictionary<string, string>? Finish { get; set; }

    string Field(string name) => Finish != null && Finish.TryGetValue(name, out var value) ? value : "";

    // Every value a string, in the order the program reads them by position.
    public object ToJson()
    {
        int.TryParse(Field("total_frames"), out int total);
        bool ready = Finish != null && Enumerable.Range(1, total).All(Frames.ContainsKey);
        return new
        {
            id = Id,
            public_id = Id,
            status = ready ? "ready" : "processing",
            total_frames = total.ToString(),
            fps = Field("fps"),
            width = Field("width"),
            height = Field("height"),
            app_version = Field("app_version"),
            created_at = CreatedAt,
        };
    }
}
