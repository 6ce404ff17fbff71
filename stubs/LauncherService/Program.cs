// Stand-in for the launcher's web service and the game server's loader port, which can't be had
// here. Binds 127.0.0.1 only: HTTP on 5080 and the loader's TCP port 8000. It answers from
// data.json, looked up by what each request asks, and keeps what the social API posts in memory.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
var kept = new Dictionary<string, JsonArray>(StringComparer.OrdinalIgnoreCase);

// Loader port: every line received is answered with the same text.
var loader = new TcpListener(IPAddress.Loopback, 8000);
loader.Start();
_ = Task.Run(async () =>
{
    while (true)
    {
        var socket = await loader.AcceptTcpClientAsync();
        _ = Task.Run(async () =>
        {
            using (socket)
            {
                var reader = new StreamReader(socket.GetStream());
                var writer = new StreamWriter(socket.GetStream()) { AutoFlush = true, NewLine = "\n" };
                string? line;
                while ((line = await reader.ReadLineAsync()) != null)
                    await writer.WriteLineAsync(line);
            }
        });
    }
});

var http = new HttpListener();
http.Prefixes.Add("http://127.0.0.1:5080/");
http.Start();
Console.WriteLine("Stand-in service on http://127.0.0.1:5080/ and 127.0.0.1:8000");
while (true)
{
    var context = await http.GetContextAsync();
    var request = context.Request;
    var body = new StreamReader(request.InputStream).ReadToEnd();
    var (status, answer) = Answer(request.HttpMethod, request.Url!.AbsolutePath.Trim('/'),
        request.QueryString["channel"], request.Headers["Authorization"], body);
    var bytes = Encoding.UTF8.GetBytes(answer?.ToJsonString() ?? "{\"error\":\"" + status + "\"}");
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

(int, JsonNode?) Answer(string method, string path, string? channel, string? authorization, string body)
{
    var parts = path.Split('/');
    bool isServer = method == "GET" && path.StartsWith("api/v1/servers/");
    if (method == "GET" && path == "api/v1/launcher/version")
        return Found(data["channels"]![channel ?? "stable"]);
    if (method == "GET" && path == "api/v1/launcher/news")
        return (200, new JsonObject { ["news"] = data["news"]!.DeepClone(), ["sponsor"] = data["sponsor"]!.DeepClone() });
    if (isServer && parts.Length == 4)
        return Found(data["servers"]![parts[3]]);
    if (isServer && parts.Length == 5 && parts[4] == "client")
        return Found(data["clients"]![parts[3]]);
    if (!path.StartsWith("api/v1/"))
        return (404, null);

    // The rest is the social API: only streams and clips are open without a sign-in.
    if (!path.StartsWith("api/v1/streams") && !path.StartsWith("api/v1/clips") &&
        !(authorization ?? "").StartsWith("Bearer "))
        return (401, null);
    if (method == "POST" || method == "PUT")
    {
        var item = JsonNode.Parse(body);
        if (!kept.ContainsKey(path))
            kept[path] = new JsonArray();
        kept[path].Add(item);
        return (200, item?.DeepClone());
    }
    if (method == "GET")
        return (200, kept.TryGetValue(path, out var items) ? items.DeepClone() : new JsonArray());
    return (405, null);
}

(int, JsonNode?) Found(JsonNode? node) => node == null ? (404, null) : (200, node.DeepClone());
