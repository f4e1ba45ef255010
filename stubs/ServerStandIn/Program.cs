// Stand-in for the licence and update server, which is not part of this repository. It listens on
// 127.0.0.1 only. The licence endpoints always refuse: activation answers success false with a
// message naming the refused key, the check answers valid false. No key is ever accepted. The
// update endpoint compares the version asked about with the latest version it was started with.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ServerStandIn;

public static class Program
{
    /// <summary>
    /// dotnet run --project stubs/ServerStandIn [address] [latest version]
    /// </summary>
    public static void Main(string[] args)
    {
        var address = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        using var listener = Start(address, args.Length > 1 ? args[1] : "1.0.0");
        Console.WriteLine($"Listening on {address}");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Serves on the given 127.0.0.1 address until the listener is closed.
    /// </summary>
    public static HttpListener Start(string address, string latestVersion)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(address.TrimEnd('/') + "/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch
                {
                    return;
                }

                _ = Task.Run(() => Answer(context, latestVersion));
            }
        });
        return listener;
    }

    private static void Answer(HttpListenerContext context, string latestVersion)
    {
        using var response = context.Response;
        var request = ReadRequest(context.Request);
        var nonce = request["nonce"]?.GetValue<string>();
        var issuedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        object reply = context.Request.Url!.AbsolutePath switch
        {
            "/api/activate" => new { success = false, message = $"The licence key '{request["key"]}' was refused.", nonce, issued_at = issuedAt },
            "/api/check" => new { success = true, valid = false, message = "This licence is not valid.", nonce, issued_at = issuedAt },
            "/api/update" => UpdateReply(context.Request, latestVersion),
            _ => null
        };
        if (reply == null)
        {
            response.StatusCode = 404;
            return;
        }

        var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
        response.ContentType = "application/json";
        response.OutputStream.Write(body);
    }

    private static object UpdateReply(HttpListenerRequest request, string latestVersion)
    {
        var asked = request.QueryString["version"];
        var hasUpdate = Version.TryParse(asked, out var current) && Version.Parse(latestVersion) > current;
        return new
        {
            success = true,
            hasUpdate,
            clientVersion = asked,
            latestVersion,
            title = hasUpdate ? $"Version {latestVersion} is available" : "You have the latest version",
            message = hasUpdate ? $"You are running {asked}." : string.Empty,
            downloadUrl = $"{request.Url!.GetLeftPart(UriPartial.Authority)}/download/{latestVersion}"
        };
    }

    private static JsonObject ReadRequest(HttpListenerRequest request)
    {
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        var text = reader.ReadToEnd();
        return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();
    }
}
