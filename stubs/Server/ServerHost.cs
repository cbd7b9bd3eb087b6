// Stand-in for the app's backend API server and its card billing service (Stripe): an ASP.NET
// Core minimal API on Kestrel that serves every route of IApiService and IAuctionsApiService,
// plus POST /v1/tokens (the billing stand-in) and GET /files/{name} (uploaded images). Data
// lives in memory, loaded from seed.json at each start.
//
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// In-process (tests): ServerHost.Create(new[] { "--urls", "http://127.0.0.1:0" }), StartAsync,
// then read the bound address from app.Urls.
//
// Test-only endpoint: POST /standin/billing?pay=true (or false). The billing stand-in declines
// every charge until a test switches it to pay with this call; nothing else switches it.
using System.Globalization;
using CyvaLix.DataObjects;
using Newtonsoft.Json;

namespace Server;

/// <summary>Builds the stand-in server; Program and the tests start it.</summary>
public static class ServerHost
{
    /// <summary>
    /// The web application with all routes, on a fresh copy of the seed (seed.json beside the
    /// server's assembly). Bind it with "--urls" in args.
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
        new Api(store, app).MapAll();
        return app;
    }
}

/// <summary>
/// The endpoints. Each handler runs under a lock on the store, after the request body (JSON text
/// or a form) has been read.
/// </summary>
public partial class Api
{
    /// <summary>The app's JSON contract: subclasses of Item travel with their "$type".</summary>
    public static readonly JsonSerializerSettings Json = new() { TypeNameHandling = TypeNameHandling.Auto };

    /// <summary>Plain JSON (no "$type"): the auction calls and the billing stand-in.</summary>
    static readonly JsonSerializerSettings Plain = new();

    readonly Store S;
    readonly WebApplication _app;

    public Api(Store store, WebApplication app)
    {
        S = store;
        _app = app;
    }

    public void MapAll()
    {
        MapContent();
        MapUsers();
        MapCards();
        MapChat();
        MapGdpr();
        MapCommerce();
    }

    void Map(string method, string route, Func<HttpRequest, string, IResult> handler)
    {
        _app.MapMethods(route, new[] { method }, async (HttpRequest r) =>
        {
            string body = null;
            if (r.HasFormContentType)
                await r.ReadFormAsync();
            else
            {
                using var reader = new StreamReader(r.Body);
                body = await reader.ReadToEndAsync();
            }
            lock (S)
                return handler(r, body);
        });
    }

    void Get(string route, Func<HttpRequest, IResult> handler) => Map("GET", route, (r, _) => handler(r));

    static IResult JsonText(object value, JsonSerializerSettings settings = null, int status = 200) =>
        Results.Text(JsonConvert.SerializeObject(value, settings ?? Json), "application/json", statusCode: status);

    static IResult Ok<T>(T payload) => JsonText(new ServiceResponse<T> { Payload = payload });

    /// <summary>A ServiceResponse of any payload type with only its error message (the payload stays default).</summary>
    static IResult Fail(string message) => JsonText(new { ErrorMessage = message });

    static T Body<T>(string body) => string.IsNullOrWhiteSpace(body) ? default : JsonConvert.DeserializeObject<T>(body, Json);

    /// <summary>A deep copy as type T (server-only fields of a record are dropped).</summary>
    static T Copy<T>(object value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, Json), Json);

    static string Str(HttpRequest r, string key) => r.Query[key].FirstOrDefault();

    static int Int(HttpRequest r, string key) => int.TryParse(Str(r, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;

    static int? NInt(HttpRequest r, string key) => int.TryParse(Str(r, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;

    static long Long(HttpRequest r, string key) => long.TryParse(Str(r, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;

    static double? Dbl(HttpRequest r, string key) => double.TryParse(Str(r, key), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;

    static bool? Bool(HttpRequest r, string key) => bool.TryParse(Str(r, key), out var v) ? v : null;

    static Guid? GuidOf(HttpRequest r, string key) => Guid.TryParse(Str(r, key), out var v) ? v : null;

    static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

    static bool Has(string text, string part) => text != null && text.Contains(part, StringComparison.OrdinalIgnoreCase);

    static bool IsEmail(string text) => !string.IsNullOrWhiteSpace(text) && text.Contains('@');

    /// <summary>Puts the id in the list (once) or takes it out.</summary>
    static void SetMember(List<int> ids, int id, bool member)
    {
        ids.Remove(id);
        if (member)
            ids.Add(id);
    }

    /// <summary>Stores an uploaded file and gives back the URL this server serves it at.</summary>
    string SaveUpload(HttpRequest r)
    {
        var file = r.Form.Files.FirstOrDefault();
        if (file == null || file.Length == 0)
            return null;
        using var ms = new MemoryStream();
        file.CopyTo(ms);
        var ext = Path.GetExtension(file.FileName);
        var name = Guid.NewGuid().ToString("N") + (string.IsNullOrEmpty(ext) ? ".jpg" : ext);
        S.Files[name] = new FileRecord { Data = ms.ToArray(), ContentType = string.IsNullOrEmpty(file.ContentType) || file.ContentType == "application/octet-stream" ? "image/jpeg" : file.ContentType };
        return $"{r.Scheme}://{r.Host}/files/{name}";
    }
}
