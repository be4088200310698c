// Stand-in for the plug-ins monitoring service, on 127.0.0.1 only: the licence check (it always answers 403 Forbidden),
// the partners page, the repository URLs, update rules and archives, the WebSocket server of the Server updater mode,
// and an upload URL. It answers from files in its data folder, logs what it is sent and pushes what is typed on its input.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

if (args.Length != 2)
{
    Console.WriteLine("Usage: dotnet MonitoringService.dll <port> <data folder>");
    return 2;
}

var baseUrl = $"http://127.0.0.1:{args[0]}";
var data = Path.GetFullPath(args[1]);
WebSocket? plugin = null;
var sendLock = new SemaphoreSlim(1);

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
var app = builder.Build();
app.Urls.Add(baseUrl);
app.Use((context, next) =>
{
    context.Request.Path = Regex.Replace(context.Request.Path.Value!, "/+", "/");
    return next();
});
app.UseRouting();
app.UseWebSockets();

app.MapPost("/api/v1/plugins/license/check", async (HttpRequest request) =>
{
    Log($"Licence check refused: {await new StreamReader(request.Body).ReadToEndAsync()}");
    return Results.StatusCode(403);
});
app.MapGet("/partners", (string crmId) =>
{
    var dealers = JsonSerializer.Deserialize<Dictionary<string, string>>(ReadData("dealers.json") ?? "{}")!;
    Log($"Partners page for crmId {crmId}");
    return dealers.TryGetValue(crmId, out var dealer)
        ? Results.Content($"<html><body><h1>{dealer}</h1></body></html>", "text/html")
        : Results.NotFound();
});
app.MapGet("/api/v1/plugins/{id}/repo/get", () => DataResult("repo.json"));
app.MapGet("/api/v1/plugins/{id}/rules/get", () => DataResult("rules.json"));
app.MapGet("/api/v1/plugins/{id}/version/set/{version}", (string id, string version) =>
{
    Log($"Plug-in {id} started instance version {version}");
    return Results.Json(new { });
});
app.MapGet("/files/{name}", (string name) =>
{
    var path = Path.Combine(data, "files", Path.GetFileName(name));
    Log($"Archive {name} {(File.Exists(path) ? "sent" : "not found")}");
    return File.Exists(path) ? Results.File(path) : Results.NotFound();
});
app.MapPost("/upload", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    Directory.CreateDirectory(Path.Combine(data, "uploads"));
    foreach (var file in form.Files)
    {
        using var stream = File.Create(Path.Combine(data, "uploads", Path.GetFileName(file.FileName)));
        await file.CopyToAsync(stream);
        Log($"Uploaded {file.FileName} ({file.Length} bytes)");
    }
    return Results.Ok();
});
app.Map("/ws", async (HttpContext context) =>
{
    plugin = await context.WebSockets.AcceptWebSocketAsync();
    Log("Plug-in connected");
    while (await Receive(plugin) is { } text)
    {
        Log($"< {text}");
        var message = JsonNode.Parse(text)!;
        var method = (string)message["method"]!;
        JsonNode? answer = method switch
        {
            "GetPluginsRepoUrls" => JsonNode.Parse(ReadData("repo.json")!),
            "GetUpdateRules" => JsonNode.Parse(ReadData("rules.json")!),
            "GetUpdateSettings" => JsonNode.Parse(ReadData("update-settings.json")!),
            "GetConfig" => JsonNode.Parse(ReadData("config.json")!),
            "Register" or "SendUpdatedConfig" or "SendStartedInstanceVersion" => new JsonObject(),
            _ => null
        };
        if (answer is not null)
        {
            await Send(new JsonObject { ["id"] = message["id"]!.DeepClone(), ["method"] = method, ["data"] = answer });
        }
    }
    Log("Plug-in disconnected");
});

_ = Task.Run(ReadCommands);
Log($"Listening on {baseUrl}, data folder {data}");
await app.RunAsync();
return 0;

async Task ReadCommands()
{
    while (Console.ReadLine() is { } line)
    {
        var parts = line.Trim().Split(' ', 2);
        var argument = parts.Length > 1 ? parts[1] : "";
        (string method, JsonNode? body) = parts[0] switch
        {
            "rules" => ("UpdateRulesChanged", null),
            "config" => ("UpdateConfig", new JsonObject { ["config"] = JsonNode.Parse(argument) }),
            "sysinfo" => ("GetSystemInfo", null),
            "dir" => ("GetDirectoryInfo", new JsonObject { ["path"] = argument }),
            "send" => ("SendFiles", new JsonObject
            {
                ["url"] = $"{baseUrl}/upload",
                ["files"] = new JsonArray(argument.Split(' ').Select(file => (JsonNode)file).ToArray())
            }),
            _ => ("", null)
        };
        if (method == "" || plugin is null)
        {
            Log("Commands: rules | config <json> | sysinfo | dir <path> | send <file> [<file>...] (with a plug-in connected)");
            continue;
        }
        await Send(new JsonObject { ["id"] = Guid.NewGuid().ToString(), ["method"] = method, ["data"] = body });
    }
}

async Task Send(JsonNode message)
{
    Log($"> {message.ToJsonString()}");
    await sendLock.WaitAsync();
    try
    {
        await plugin!.SendAsync(Encoding.UTF8.GetBytes(message.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);
    }
    finally
    {
        sendLock.Release();
    }
}

static async Task<string?> Receive(WebSocket socket)
{
    var buffer = new byte[65536];
    using var text = new MemoryStream();
    try
    {
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer, CancellationToken.None);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                return null;
            }
            text.Write(buffer, 0, result.Count);
        }
        while (!result.EndOfMessage);
    }
    catch (WebSocketException)
    {
        return null;
    }
    return Encoding.UTF8.GetString(text.ToArray());
}

string? ReadData(string name) => File.Exists(Path.Combine(data, name)) ? File.ReadAllText(Path.Combine(data, name)) : null;

IResult DataResult(string name)
{
    Log($"Sent {name}");
    return ReadData(name) is { } json ? Results.Content(json, "application/json") : Results.NotFound();
}

static void Log(string message) => Console.WriteLine($"{DateTime.Now:HH:mm:ss} {message}");
