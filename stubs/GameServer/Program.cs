// Stand-in for the game's server (the Quavinix backend): answers the routes AppConfig.DefaultEndpointMapping names, in memory.
// Every answer is the envelope the client's RESTTask parses: {apiVersion, success, environment, traceId, status, data, error}.
// Application errors (EXPIRED_TOKEN, DEPRECATED_API_KEY, ...) come back as HTTP 200 with success=false, so the client acts
// on them at once (an HTTP error status makes it retry first; user creation retries forever).
// Settings: --urls / ASPNETCORE_URLS (default http://127.0.0.1:5080), SERVER_API_KEY (the X-API-KEY it accepts),
// SERVER_DEPRECATED_API_KEY=1 or --deprecated (every route answers DEPRECATED_API_KEY).
using System.Text.Json;
using System.Text.Json.Nodes;

// Runs an in-memory HTTP server whose users, sessions, gifts and events live in lists and
// dictionaries that every route reads and changes under the one gate lock. A middleware first
// answers every request with DEPRECATED_API_KEY when that flag is set, or with INVALID_API_KEY
// when the X-API-KEY header does not match. It lets only the other requests reach the routes, then
// logs one console line from the "user" and "summary" items. POST /users hands out a user token,
// and POST /session trades that token for a session token that lasts 1800 seconds. The userdata,
// events, gifts, requests and friends routes accept only an unexpired session token. Each answer
// passes through Answer, which sets success only when no error code is given and sends data or an
// error, never both.
bool deprecated = args.Contains("--deprecated") || Environment.GetEnvironmentVariable("SERVER_DEPRECATED_API_KEY") == "1";
string apiKey = Environment.GetEnvironmentVariable("SERVER_API_KEY") ?? "quavinix-standin-api-key";
const string ApiVersion = "1.0";
const string Env = "standin";
TimeSpan sessionLife = TimeSpan.FromSeconds(1800); // the client refreshes its session every 1740 s

var builder = WebApplication.CreateBuilder(args.Where(a => a != "--deprecated").ToArray());
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.ClearProviders();
var app = builder.Build();

var json = new JsonSerializerOptions { PropertyNamingPolicy = null };
var gate = new object();
var users = new List<User>();
var sessions = new Dictionary<string, Session>();
var gifts = new List<Gift>();     // kind "gift" or "request"
var events = new List<JsonNode>();
int nextGiftId = 1;

string Now(DateTime t) => t.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
IResult Answer(HttpContext ctx, int status, object data, string code = null, string message = null)
{
    ctx.Items["summary"] ??= code ?? "ok";
    return Results.Json(new
    {
        apiVersion = ApiVersion, success = code == null, environment = Env, traceId = ctx.TraceIdentifier, status,
        data = code == null ? data : null,
        error = code == null ? null : new { kind = "error", code, message }
    }, json);
}
IResult Error(HttpContext ctx, int status, string code, string message) => Answer(ctx, status, null, code, message);
async Task<JsonNode> Body(HttpContext ctx)
{
    try { return await JsonNode.ParseAsync(ctx.Request.Body); } catch (JsonException) { return null; }
}
string Bearer(HttpContext ctx)
{
    string h = ctx.Request.Headers.Authorization.ToString();
    return h.StartsWith("Bearer ") ? h.Substring(7).Trim() : string.Empty;
}
User UserByToken(HttpContext ctx)
{
    string t = Bearer(ctx);
    return users.FirstOrDefault(u => t.Length > 0 && u.Token == t);
}
User UserBySession(HttpContext ctx)
{
    sessions.TryGetValue(Bearer(ctx), out Session s);
    if (s == null || s.Expires <= DateTime.UtcNow) return null;
    return users.First(u => u.Id == s.UserId);
}
string Name(User u) => string.IsNullOrEmpty(u.Name) ? "Player " + u.Id : u.Name;
object Sender(int id) { var u = users.First(x => x.Id == id); return new { id = u.Id, name = Name(u), icon = u.Icon }; }
object GiftModel(Gift g) => new
{
    kind = "match." + g.Kind, id = g.Id.ToString(), etag = "", updated = Now(g.Created),
    recipient = Sender(g.Recipient), sender = Sender(g.Sender), quantity = g.Quantity, created = Now(g.Created), item = g.Item, message = g.Message
};
object[] Inbox(User u, string kind) => gifts.Where(g => g.Kind == kind && g.Recipient == u.Id).Select(GiftModel).ToArray();
object GiftList(User u, string kind, bool deleted)
{
    var items = Inbox(u, kind);
    return new { kind = "match." + kind + "List", id = u.Id.ToString(), etag = "", updated = Now(DateTime.UtcNow), created = Now(DateTime.UtcNow), deleted, totalCount = items.Length, items };
}
object UserModel(User u) => new
{
    kind = "auth.user", id = u.Id.ToString(), etag = "", updated = Now(u.Updated), token = u.Token, enabled = true,
    devices = u.Devices, skus = Array.Empty<string>(), created = Now(u.Created)
};
object PlayerData(User u) => new { kind = "match.player_data", id = u.Id.ToString(), etag = u.DataVersion.ToString(), updated = u.DataUpdated == null ? "" : Now(u.DataUpdated.Value), data = u.PlayerData?.DeepClone() };
void ApplyUserData(User u, JsonNode body)
{
    u.Name = (string)body?["name"] ?? u.Name;
    u.Email = (string)body?["email"] ?? u.Email;
    u.FacebookId = (string)body?["facebookId"] ?? u.FacebookId;
    foreach (var d in body?["devices"]?.AsArray() ?? new JsonArray())
        if (d?["id"] != null && !u.Devices.Contains((string)d["id"])) u.Devices.Add((string)d["id"]);
    u.Updated = DateTime.UtcNow;
}

// One line per request; every route answers DEPRECATED_API_KEY when so set; a wrong API key is refused.
app.Use(async (ctx, next) =>
{
    if (deprecated)
        await Error(ctx, 426, "DEPRECATED_API_KEY", "This version of the game is no longer supported. Please update.").ExecuteAsync(ctx);
    else if (ctx.Request.Headers["X-API-KEY"] != apiKey)
        await Error(ctx, 403, "INVALID_API_KEY", "Unknown API key.").ExecuteAsync(ctx);
    else
        await next();
    Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Path} user={ctx.Items["user"] ?? "-"} {ctx.Items["summary"] ?? ctx.Response.StatusCode.ToString()}");
});

var v1 = app.MapGroup("/v1");

v1.MapGet("/status", (HttpContext ctx) => Answer(ctx, 200, new { kind = "status", id = "", etag = "", updated = Now(DateTime.UtcNow) }));

v1.MapPost("/users", async (HttpContext ctx) =>
{
    var body = await Body(ctx);
    lock (gate)
    {
        var now = DateTime.UtcNow;
        var u = new User { Id = users.Count + 1, Token = Guid.NewGuid().ToString(), Created = now, Icon = "" };
        ApplyUserData(u, body);
        users.Add(u);
        ctx.Items["user"] = u.Id; ctx.Items["summary"] = $"created user {u.Id} ({u.Devices.Count} device(s))";
        return Answer(ctx, 201, UserModel(u));
    }
});

v1.MapPut("/users/me", async (HttpContext ctx) =>
{
    var body = await Body(ctx);
    lock (gate)
    {
        var u = UserByToken(ctx);
        if (u == null) return Error(ctx, 401, "EXPIRED_TOKEN", "Unknown or expired user token.");
        ApplyUserData(u, body);
        ctx.Items["user"] = u.Id; ctx.Items["summary"] = "updated user";
        return Answer(ctx, 200, UserModel(u));
    }
});

v1.MapPost("/session", async (HttpContext ctx) =>
{
    var device = await Body(ctx) ?? new JsonObject();
    lock (gate)
    {
        var u = UserByToken(ctx);
        if (u == null) return Error(ctx, 401, "EXPIRED_TOKEN", "Unknown or expired user token.");
        var now = DateTime.UtcNow;
        var s = new Session { Token = Guid.NewGuid().ToString(), UserId = u.Id, Created = now, Expires = now + sessionLife };
        sessions[s.Token] = s;
        if (device["id"] != null && !u.Devices.Contains((string)device["id"])) u.Devices.Add((string)device["id"]);
        u.LastActive = now;
        ctx.Items["user"] = u.Id;
        ctx.Items["summary"] = $"session until {s.Expires:HH:mm:ss}, playerData={(u.PlayerData != null ? "stored" : "none")}, gifts={Inbox(u, "gift").Length}, requests={Inbox(u, "request").Length}";
        return Answer(ctx, 201, new
        {
            kind = "auth.session", id = s.Token, etag = "", updated = Now(now),
            token = s.Token, created = Now(now), expires = Now(s.Expires), device,
            user = new { id = u.Id, enabled = true, created = Now(u.Created), updated = Now(u.Updated), devices = u.Devices, skus = Array.Empty<string>(), lastActive = Now(u.LastActive) },
            playerData = PlayerData(u),
            store = new { kind = "match.store", id = u.Id.ToString(), etag = "", updated = Now(now), user_packages = Array.Empty<string>() },
            gifts = Inbox(u, "gift"), requests = Inbox(u, "request"), manifests = Array.Empty<object>()
        });
    }
});

v1.MapGet("/userdata", (HttpContext ctx) =>
{
    lock (gate)
    {
        var u = UserBySession(ctx);
        if (u == null) return Error(ctx, 401, "EXPIRED_TOKEN", "Unknown or expired session token.");
        ctx.Items["user"] = u.Id; ctx.Items["summary"] = u.PlayerData != null ? $"player data v{u.DataVersion}" : "no player data";
        return Answer(ctx, 200, PlayerData(u));
    }
});

v1.MapPut("/userdata", async (HttpContext ctx) =>
{
    var body = await Body(ctx);
    lock (gate)
    {
        var u = UserBySession(ctx);
        if (u == null) return Error(ctx, 401, "EXPIRED_TOKEN", "Unknown or expired session token.");
        if (body?["data"] is not JsonObject data) return Error(ctx, 400, "BAD_REQUEST", "Expected {\"data\": {player data}}.");
        u.PlayerData = data.DeepClone(); u.DataUpdated = DateTime.UtcNow; u.DataVersion++;
        ctx.Items["user"] = u.Id; ctx.Items["summary"] = $"stored player data v{u.DataVersion} ({data.Count} fields)";
        return Answer(ctx, 200, PlayerData(u));
    }
});

v1.MapPost("/events", async (HttpContext ctx) =>
{
    var body = await Body(ctx);
    lock (gate)
    {
        var u = UserBySession(ctx);
        if (u == null) return Error(ctx, 401, "EXPIRED_TOKEN", "Unknown or expired session token.");
        if (body is not JsonArray batch || batch.Count > 50 || batch.Any(e => e?["name"] == null))
            return Error(ctx, 400, "BAD_REQUEST", "Expected an array of up to 50 {name, timestamp, data}.");
        foreach (var e in batch) { var kept = e.DeepClone(); kept["user"] = u.Id; events.Add(kept); }
        ctx.Items["user"] = u.Id;
        ctx.Items["summary"] = $"{batch.Count} event(s): {string.Join(", ", batch.Select(e => (string)e["name"]).Distinct())} (total kept {events.Count})";
        return Answer(ctx, 200, new { kind = "match.events", id = events.Count.ToString(), etag = "", updated = Now(DateTime.UtcNow) });
    }
});

// Gifts and requests: the same shape, told apart by kind. DELETE takes an accepted gift or an answered request out of
// the inbox (the client answers a request by POSTing a gift of its own).
foreach (var kind in new[] { "gift", "request" })
{
    string route = "/" + kind + "s";
    v1.MapGet(route, (HttpContext ctx) =>
    {
        lock (gate)
        {
            var u = UserBySession(ctx);
            if (u == null) return Error(ctx, 401, "EXPIRED_TOKEN", "Unknown or expired session token.");
            ctx.Items["user"] = u.Id; ctx.Items["summary"] = $"{Inbox(u, kind).Length} {kind}(s)";
            return Answer(ctx, 200, GiftList(u, kind, false));
        }
    });
    v1.MapPost(route, async (HttpContext ctx) =>
    {
        var body = await Body(ctx);
        lock (gate)
        {
            var u = UserBySession(ctx);
            if (u == null) return Error(ctx, 401, "EXPIRED_TOKEN", "Unknown or expired session token.");
            ctx.Items["user"] = u.Id;
            int recipient = body?["recipient"]?.GetValue<int>() ?? 0;
            string item = (string)body?["item"];
            if (string.IsNullOrEmpty(item) || !users.Any(x => x.Id == recipient) || recipient == u.Id)
                return Error(ctx, 404, "NOT_FOUND", "Unknown recipient or item.");
            var g = new Gift { Id = nextGiftId++, Kind = kind, Sender = u.Id, Recipient = recipient, Item = item,
                Quantity = body["quantity"]?.GetValue<int>() ?? 1, Message = (string)body["message"] ?? "", Created = DateTime.UtcNow };
            gifts.Add(g);
            ctx.Items["summary"] = $"{kind} {g.Id}: {g.Quantity} x {g.Item} to user {recipient}";
            return Answer(ctx, 201, GiftModel(g));
        }
    });
    v1.MapDelete(route + "/{id}", (HttpContext ctx, string id) =>
    {
        lock (gate)
        {
            var u = UserBySession(ctx);
            if (u == null) return Error(ctx, 401, "EXPIRED_TOKEN", "Unknown or expired session token.");
            ctx.Items["user"] = u.Id;
            var g = gifts.FirstOrDefault(x => x.Kind == kind && x.Id.ToString() == id && x.Recipient == u.Id);
            if (g == null) return Error(ctx, 404, "NOT_FOUND", $"No {kind} {id} for this user.");
            gifts.Remove(g);
            ctx.Items["summary"] = $"accepted {kind} {id} ({g.Quantity} x {g.Item} from user {g.Sender})";
            return Answer(ctx, 200, GiftList(u, kind, true));
        }
    });
}

v1.MapGet("/friends", (HttpContext ctx) =>
{
    lock (gate)
    {
        var u = UserBySession(ctx);
        if (u == null) return Error(ctx, 401, "EXPIRED_TOKEN", "Unknown or expired session token.");
        var items = users.Where(x => x.Id != u.Id).Select(x => new
        {
            id = x.Id, name = Name(x), icon = x.Icon,
            canSendGift = !gifts.Any(g => g.Kind == "gift" && g.Sender == u.Id && g.Recipient == x.Id),
            canSendRequest = !gifts.Any(g => g.Kind == "request" && g.Sender == u.Id && g.Recipient == x.Id)
        }).ToArray();
        ctx.Items["user"] = u.Id; ctx.Items["summary"] = $"{items.Length} friend(s)";
        return Answer(ctx, 200, new { kind = "match.friendList", id = u.Id.ToString(), etag = "", updated = Now(DateTime.UtcNow), totalCount = items.Length, items });
    }
});

app.MapFallback((HttpContext ctx) => Error(ctx, 404, "NOT_FOUND", "No such route: " + ctx.Request.Method + " " + ctx.Request.Path));

app.Lifetime.ApplicationStarted.Register(() =>
    Console.WriteLine($"Game server stand-in on {string.Join(", ", app.Urls)}/v1 (API key {apiKey}{(deprecated ? ", deprecated" : "")})"));
app.Run();

class User
{
    public int Id; public string Token, Name = "", Email = "", FacebookId = "", Icon = "";
    public List<string> Devices = new();
    public DateTime Created, Updated, LastActive;
    public JsonNode PlayerData; public DateTime? DataUpdated; public int DataVersion;
}
class Session { public string Token; public int UserId; public DateTime Created, Expires; }
class Gift { public int Id, Sender, Recipient, Quantity; public string Kind, Item, Message; public DateTime Created; }
