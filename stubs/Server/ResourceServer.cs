// Stand-in for the resource and sign-in server: the app's API and files, from data/catalog.json and data/files/.
using System.Collections.Concurrent;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class ResourceServer
{
    /// <summary>Download reports received: arId -> count.</summary>
    public static readonly ConcurrentDictionary<int, int> Downloads = new ConcurrentDictionary<int, int>();

    static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>Starts the server on urls (e.g. "http://127.0.0.1:0") serving dataDir; returns the running app.</summary>
    public static WebApplication Start(string urls, string dataDir)
    {
        dataDir = Path.GetFullPath(dataDir);
        var catalog = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "catalog.json")));
        var items = catalog["items"].AsArray();
        var types = catalog["types"].AsArray();
        string files = Path.Combine(dataDir, "files") + Path.DirectorySeparatorChar;

        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = dataDir });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(urls);
        var app = builder.Build();

        app.MapGet("/api/auth/uuid", () => Json(new JsonObject { ["code"] = 200, ["uuid"] = Guid.NewGuid().ToString() }));
        app.MapGet("/api/auth/login", () => Json(new JsonObject { ["code"] = 401, ["message"] = "no such account" }));

        app.MapGet("/api/res/AR_list", (string typeId) =>
            List(items.Where(i => !int.TryParse(typeId, out int t) || (int)i["typeId"] == t), null));
        app.MapGet("/api/res/ar/search", (string name) =>
        {
            var hits = items.Where(i => ((string)i["name"]).Contains(name ?? "")).ToList();
            return List(hits, hits.Count == 0 ? items.Where(IsRecommended) : null);
        });
        app.MapGet("/api/res/AR_recommend_list", () => List(items.Where(IsRecommended), null));
        app.MapGet("/api/res/ar/check", (string ids) =>
        {
            var wanted = (ids ?? "").Split(',').Select(s => int.TryParse(s, out int n) ? n : -1).ToHashSet();
            return List(items.Where(i => wanted.Contains((int)i["arId"])), null);
        });
        app.MapGet("/api/res/ARCatalog_list", () =>
            Json(new JsonObject { ["code"] = 200, ["message"] = "", ["ARTypeList"] = Copy(types) }));
        app.MapGet("/api/res/ar/download", (string arid) =>
        {
            if (int.TryParse(arid, out int id)) Downloads.AddOrUpdate(id, 1, (_, n) => n + 1);
            return Json(new JsonObject { ["code"] = 200, ["message"] = "" });
        });

        app.MapGet("/{**path}", (string path) =>
        {
            string full = Path.GetFullPath(Path.Combine(files, path ?? ""));
            if (!full.StartsWith(files, StringComparison.Ordinal) || !File.Exists(full)) return Results.NotFound();
            return Results.File(full, full.EndsWith(".png") ? "image/png" : "application/octet-stream");
        });

        app.Start();
        return app;
    }

    static bool IsRecommended(JsonNode item) => item["recommend"]?.GetValue<bool>() == true;

    static JsonArray Copy(IEnumerable<JsonNode> nodes) => new JsonArray(nodes.Select(n => n.DeepClone()).ToArray());

    static IResult List(IEnumerable<JsonNode> found, IEnumerable<JsonNode> recommended) =>
        Json(new JsonObject
        {
            ["code"] = 200,
            ["message"] = "",
            ["ARItemList"] = Copy(found),
            ["reARItemList"] = Copy(recommended ?? Enumerable.Empty<JsonNode>()),
        });

    static IResult Json(JsonObject o) => Results.Text(o.ToJsonString(Options), "application/json; charset=utf-8");
}
