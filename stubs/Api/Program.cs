// The backend stand-in: TalviTix's REST API and OAuth token endpoint, data in memory seeded from
// seed.json, every answer computed from that data and the request. Errors are HTTP 500 with
// {"message": ...}; a request without a valid bearer token gets 401.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")))!.AsObject();
var data = new Store(seed);

IResult Error(string message) => Results.Json(new { message }, statusCode: 500);
string DriverOf(HttpRequest request) =>
    request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ") && data.AccessTokens.TryGetValue(header[7..], out var t) && t.Expires > DateTime.UtcNow ? t.DriverId : null;

app.Use(async (context, next) =>
{
    var path = context.Request.Path.Value ?? "";
    var open = path == "/connect/token" || path.StartsWith("/files/") || path.EndsWith("/settings") || path.StartsWith("/api/settings/") ||
               path.StartsWith("/api/drivers/recover-password") || (path == "/api/drivers" && context.Request.Method == "POST") ||
               (path.EndsWith("/avatar") && context.Request.Method == "GET");
    if (!open && DriverOf(context.Request) == null) { context.Response.StatusCode = 401; return; }
    lock (data) next(context).Wait();
});

app.MapPost("/connect/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var (clientId, secret) = (form["client_id"].ToString(), form["client_secret"].ToString());
    if (request.Headers.Authorization.ToString() is var basic && basic.StartsWith("Basic "))
    {
        var pair = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(basic[6..])).Split(':', 2);
        (clientId, secret) = (Uri.UnescapeDataString(pair[0]), Uri.UnescapeDataString(pair[1]));
    }
    var client = data.Clients.FirstOrDefault(c => (string)c["id"] == clientId && (string)c["secret"] == secret);
    if (client == null) return Results.Json(new { error = "invalid_client" }, statusCode: 400);
    JsonObject driver = null;
    if (form["grant_type"] == "password")
        driver = data.Drivers.FirstOrDefault(d => string.Equals((string)d["email"], form["username"], StringComparison.OrdinalIgnoreCase) && (string)d["password"] == form["password"]);
    else if (form["grant_type"] == "refresh_token" && data.RefreshTokens.TryRemove(form["refresh_token"].ToString(), out var driverId))
        driver = data.Driver(driverId);
    if (driver == null) return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
    var lifetime = int.TryParse(Environment.GetEnvironmentVariable("TALVITIX_TOKEN_SECONDS"), out var s) ? s : (int)seed["tokenLifetimeSeconds"];
    var access = Guid.NewGuid().ToString("N");
    var refresh = Guid.NewGuid().ToString("N");
    data.AccessTokens[access] = ((string)driver["id"], DateTime.UtcNow.AddSeconds(lifetime));
    data.RefreshTokens[refresh] = (string)driver["id"];
    return Results.Json(new
    {
        access_token = access, refresh_token = refresh, expires_in = lifetime, token_type = "Bearer",
        driverId = (string)driver["id"], firstName = (string)driver["firstName"], lastName = (string)driver["lastName"], email = (string)driver["email"]
    });
});

app.MapGet("/api/clients/{clientId}/settings", (string clientId) =>
    data.Client(clientId) is JsonObject c
        ? Results.Json(new { theme = c["theme"], client = new { id = (string)c["id"], name = (string)c["name"], logoUrl = (string)c["logoUrl"] } })
        : Error("Unknown client"));

app.MapGet("/api/drivers/{id}", (string id, HttpRequest request) =>
    DriverOf(request) == id && data.Driver(id) is JsonObject d ? Results.Json(Store.Public(d)) : Results.StatusCode(401));

app.MapPost("/api/drivers", (string clientId, JsonObject body) =>
{
    if (data.Client(clientId) == null) return Error("Unknown client");
    if (data.Drivers.Any(d => string.Equals((string)d["email"], (string)body["email"], StringComparison.OrdinalIgnoreCase)))
        return Error("The email is already registered");
    var driver = new JsonObject { ["id"] = "driver-" + Guid.NewGuid().ToString("N")[..8], ["avatar"] = null };
    foreach (var field in Store.DriverFields.Append("password")) driver[field] = body[field]?.DeepClone();
    data.Drivers.Add(driver);
    return Results.Json(Store.Public(driver));
});

app.MapPut("/api/drivers/{id}", (string id, JsonObject body, HttpRequest request) =>
{
    if (DriverOf(request) != id || data.Driver(id) is not JsonObject driver) return Results.StatusCode(401);
    if (!string.IsNullOrEmpty((string)body["password"]))
    {
        if ((string)body["oldPassword"] != (string)driver["password"]) return Error("The old password is incorrect");
        driver["password"] = (string)body["password"];
    }
    if (data.Drivers.Any(d => d != driver && string.Equals((string)d["email"], (string)body["email"], StringComparison.OrdinalIgnoreCase)))
        return Error("The email is already registered");
    foreach (var field in Store.DriverFields.Where(f => body[f] != null)) driver[field] = body[field].DeepClone();
    return Results.Json(Store.Public(driver));
});

app.MapPost("/api/drivers/{id}/avatar", async (string id, HttpRequest request) =>
{
    if (DriverOf(request) != id || data.Driver(id) is not JsonObject driver) return Results.StatusCode(401);
    var form = await request.ReadFormAsync();
    var file = form.Files.FirstOrDefault();
    if (file == null || file.Length == 0) return Error("No picture was sent");
    using var bytes = new MemoryStream();
    await file.CopyToAsync(bytes);
    data.Avatars[id] = bytes.ToArray();
    driver["avatar"] = $"{seed["baseUrl"]}/api/drivers/{id}/avatar";
    return Results.Json((string)driver["avatar"]);
});

app.MapGet("/api/drivers/{id}/avatar", (string id) =>
    data.Avatars.TryGetValue(id, out var bytes) ? Results.File(bytes, "image/jpeg") : Results.NotFound());

app.MapPost("/api/drivers/recover-password", (JsonObject body) =>
    data.Drivers.Any(d => string.Equals((string)d["email"], (string)body["email"], StringComparison.OrdinalIgnoreCase))
        ? Results.Ok() : Error("There is no account with that email"));

app.MapGet("/api/settings/country-codes", () => Results.Json(seed["countryCodes"]));
app.MapGet("/api/settings/states", () => Results.Json(seed["states"]));

app.MapGet("/api/clients/{clientId}/form", (string clientId, string ticketId) =>
{
    if (data.Client(clientId) == null) return Error("Unknown client");
    return Results.Json(new { ticketId = string.IsNullOrEmpty(ticketId) ? Guid.NewGuid().ToString("N") : ticketId, steps = seed["form"]["steps"] });
});

app.MapGet("/api/clients/{clientId}/steps/{stepId}", (string clientId, string stepId, string ticketId) =>
{
    if (seed["form"]["stepDetails"][stepId] is not JsonObject detail) return Error("Unknown step");
    var ticket = data.Ticket(ticketId);
    var step = detail.DeepClone().AsObject();
    step["id"] = stepId;
    step["ticketStatus"] = (string)ticket?["status"] ?? "Incomplete";
    foreach (var control in step["sections"].AsArray().SelectMany(s => s["controls"].AsArray()))
        control["currentValue"] = ticket?["answers"]?[(string)control["key"]]?.DeepClone();
    return Results.Json(step);
});

app.MapGet("/api/tickets", (string driverId, string clientId, int page, string types, string status, HttpRequest request) =>
{
    if (DriverOf(request) != driverId) return Results.StatusCode(401);
    var typeFilter = (types ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries);
    var statusFilter = (status ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries);
    var tickets = data.Tickets.Where(t => (string)t["driverId"] == driverId && (string)t["clientId"] == clientId)
        .Where(t => typeFilter.Length == 0 || typeFilter.Contains((string)t["type"]))
        .Where(t => statusFilter.Length == 0 || statusFilter.Contains((string)t["status"], StringComparer.OrdinalIgnoreCase))
        .Reverse().ToList();
    var size = (int)seed["pageSize"];
    var pageCount = Math.Max(1, (tickets.Count + size - 1) / size);
    page = Math.Max(page, 1);
    var head = new[] { ("Number", "Ticket"), ("Type", "Type"), ("ShipmentLocation", "Shipment location"), ("AppointmentTime", "Appointment time"),
                       ("Status", "Status"), ("ticketId", ""), ("QRCodeUrl", ""), ("Attachments", "") };
    var body = tickets.Skip((page - 1) * size).Take(size).Select(t => new
    {
        cells = new Dictionary<string, string>
        {
            ["Number"] = (string)t["number"], ["Type"] = (string)t["type"], ["ShipmentLocation"] = data.FacilityName((string)t["answers"]?["facility"]),
            ["AppointmentTime"] = (string)t["appointmentTime"], ["Status"] = (string)t["status"], ["ticketId"] = (string)t["id"],
            ["QRCodeUrl"] = (string)t["status"] == "Ready" ? $"{seed["baseUrl"]}/api/tickets/{t["id"]}/qr" : null,
            ["Attachments"] = t["attachments"].AsArray().Count > 0 ? t["attachments"].ToJsonString() : null
        }.Select(c => new { key = c.Key, label = c.Value })
    });
    return Results.Json(new { head = head.Select(h => new { key = h.Item1, label = h.Item2 }), body, pager = new { pageIndex = page, pageCount } });
});

app.MapPost("/api/tickets", (JsonObject body, HttpRequest request) =>
{
    var driverId = DriverOf(request);
    if ((string)body["driverId"] != driverId) return Results.StatusCode(401);
    if (data.Ticket((string)body["ticketId"]) != null) return Error("The ticket already exists");
    data.Tickets.Add(new JsonObject
    {
        ["id"] = (string)body["ticketId"], ["number"] = $"T-{1001 + data.Tickets.Count + data.Deleted}", ["driverId"] = driverId, ["clientId"] = (string)body["clientId"],
        ["type"] = null, ["status"] = "Incomplete", ["appointmentTime"] = null, ["answers"] = new JsonObject(), ["attachments"] = new JsonArray()
    });
    return Results.Ok();
});

app.MapPost("/api/tickets/{id}/steps", (string id, JsonObject body, HttpRequest request) =>
{
    if (data.Ticket(id) is not JsonObject ticket || (string)ticket["driverId"] != DriverOf(request)) return Error("Unknown ticket");
    foreach (var control in body["controls"].AsArray())
        ticket["answers"][(string)control["key"]] = (string)control["value"];
    ticket["type"] = (string)ticket["answers"]["ticketType"];
    if ((string)ticket["status"] == "Incomplete") ticket["status"] = "InProgress";
    return Results.Ok();
});

app.MapPost("/api/tickets/{id}/finish", (string id, HttpRequest request) =>
{
    if (data.Ticket(id) is not JsonObject ticket || (string)ticket["driverId"] != DriverOf(request)) return Error("Unknown ticket");
    ticket["status"] = "Ready";
    return Results.Ok();
});

app.MapDelete("/api/tickets/number/{number}", (string number, HttpRequest request) =>
{
    var ticket = data.Tickets.FirstOrDefault(t => (string)t["number"] == number && (string)t["driverId"] == DriverOf(request));
    if (ticket == null) return Error("Unknown ticket");
    data.Tickets.Remove(ticket);
    data.Deleted++;
    return Results.Ok();
});

app.MapGet("/api/tickets/{id}/qr", (string id, HttpRequest request) =>
{
    if (data.Ticket(id) is not JsonObject ticket || (string)ticket["driverId"] != DriverOf(request) || (string)ticket["status"] != "Ready")
        return Error("This ticket has no QR code");
    return Results.Json(new
    {
        qrCode = $"{seed["baseUrl"]}/files/qr/{ticket["number"]}.svg",
        primaryDescription = $"Show this code at {data.FacilityName((string)ticket["answers"]?["facility"]) ?? "the gate"}",
        secondaryDescription = (string)ticket["type"], ticketNumber = (string)ticket["number"]
    });
});

app.MapGet("/api/textservice/shipments", (string value) =>
{
    if (seed["shipments"][value ?? ""] is not JsonObject shipment) return Error("Shipment not found.");
    if (!(bool)shipment["ready"]) return Error("Shipment is not ready to be picked up.");
    return Results.Json(shipment["rows"]);
});

app.MapGet("/files/{**name}", (string name) =>
    Results.Text($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"120\" height=\"40\"><text x=\"4\" y=\"24\">{System.Net.WebUtility.HtmlEncode(name)}</text></svg>", "image/svg+xml"));

app.Run(args.Length > 0 ? args[0] : (string)seed["baseUrl"]);

/// <summary>
/// The backend's data, copied from the seed at start.
/// </summary>
class Store
{
    public static readonly string[] DriverFields = { "firstName", "lastName", "email", "countryCode", "phoneNumber", "licenseNumber", "licenseStateCode", "licensePlate", "gender", "dob" };

    readonly JsonObject seed;
    public List<JsonObject> Clients, Drivers, Tickets;
    public int Deleted;
    public ConcurrentDictionary<string, (string DriverId, DateTime Expires)> AccessTokens = new();
    public ConcurrentDictionary<string, string> RefreshTokens = new();
    public Dictionary<string, byte[]> Avatars = new();

    public Store(JsonObject seed)
    {
        this.seed = seed;
        List<JsonObject> Copy(string key) => seed[key].AsArray().Select(n => n.DeepClone().AsObject()).ToList();
        Clients = Copy("clients");
        Drivers = Copy("drivers");
        Tickets = Copy("tickets");
    }

    public JsonObject Client(string id) => Clients.FirstOrDefault(c => (string)c["id"] == id);
    public JsonObject Driver(string id) => Drivers.FirstOrDefault(d => (string)d["id"] == id);
    public JsonObject Ticket(string id) => Tickets.FirstOrDefault(t => (string)t["id"] == id);

    public string FacilityName(string value) =>
        (string)seed["form"]["stepDetails"]["1"]["sections"][0]["controls"][0]["data"].AsArray().FirstOrDefault(d => (string)d["value"] == value)?["label"];

    public static JsonObject Public(JsonObject driver)
    {
        var copy = driver.DeepClone().AsObject();
        copy.Remove("password");
        return copy;
    }
}
