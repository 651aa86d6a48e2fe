/*
 * Stand-in for the mixing web service that the scale station calls under /api/scaleservices/*.
 * It serves the batches, users, order numbers and customer info of its own JSON data file
 * (--DataFile, default scale-services.json beside it) and keeps registrations, codes and posted
 * actuals in memory. Every call carries the Api-Token header (MAC address and serial number):
 * checkin answers an empty body for a registered token and that token's registration code for any
 * other; POST /admin/register/{code} registers the token that holds the code; reads for a token
 * that isn't registered answer 401. Start it with --urls http://127.0.0.1:5080.
 */
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

// Reads the data file once at start-up and never writes it back; registrations, codes and actuals
// live only in this process's concurrent dictionaries. A group filter lets /checkin and
// /unregister through and answers 401 to every other /api/scaleservices route whose token is not
// registered, while the /admin routes sit outside the group and need no token. Posting actuals for
// a batch Id drops that batch from the lists, counts and getbatch, yet its label stays reachable
// and prints the posted ingredients.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var dataFile = app.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "scale-services.json");
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"Scale services listening on {string.Join(", ", app.Urls)}, data file {dataFile}"));
var data = JsonNode.Parse(File.ReadAllText(dataFile))!.AsObject();
var registered = new ConcurrentDictionary<string, bool>(
    (data["RegisteredTokens"]?.AsArray() ?? new JsonArray()).Select(t => new KeyValuePair<string, bool>((string)t!, true)));
var codes = new ConcurrentDictionary<string, string>();
var actuals = new ConcurrentDictionary<int, JsonNode>();
var batches = data["Batches"]!.AsArray().Select(b => b!.AsObject()).ToList();

string Token(HttpRequest request) => request.Headers["Api-Token"].ToString();
bool Registered(HttpRequest request) => registered.ContainsKey(Token(request));
IEnumerable<JsonObject> OpenBatches() => batches.Where(b => !actuals.ContainsKey((int)b["Id"]!));
IResult Json(JsonNode node) => Results.Text(node?.ToJsonString() ?? "null", "application/json");
IResult BatchList(IEnumerable<JsonObject> selected) =>
    Json(new JsonObject { ["Batches"] = new JsonArray(selected.Select(b => (JsonNode)b.DeepClone()).ToArray()) });
IResult Counted(string field, string name) => Json(new JsonArray(OpenBatches()
    .GroupBy(b => (string)b[field]).Where(g => !string.IsNullOrEmpty(g.Key))
    .Select(g => (JsonNode)new JsonObject { [name] = g.Key, ["OpenBatchCount"] = g.Count() }).ToArray()));
IResult Count(string field) => Results.Text(OpenBatches().Select(b => (string)b[field]).Where(v => !string.IsNullOrEmpty(v)).Distinct().Count().ToString());

var api = app.MapGroup("/api/scaleservices");
api.AddEndpointFilter(async (context, next) =>
{
    var path = context.HttpContext.Request.Path.Value!;
    return path.EndsWith("/checkin") || path.EndsWith("/unregister") || Registered(context.HttpContext.Request)
        ? await next(context)
        : Results.StatusCode(StatusCodes.Status401Unauthorized);
});

api.MapGet("/checkin", (HttpRequest request) =>
{
    var token = Token(request);
    if (registered.ContainsKey(token))
    {
        Console.WriteLine($"checkin {token}: registered");
        return Results.Text("");
    }
    var code = codes.GetOrAdd(token, _ => Random.Shared.Next(100000, 1000000).ToString());
    Console.WriteLine($"checkin {token}: registration code {code}");
    return Results.Text(code);
});
api.MapDelete("/unregister", (HttpRequest request) =>
{
    registered.TryRemove(Token(request), out _);
    codes.TryRemove(Token(request), out _);
    Console.WriteLine($"unregister {Token(request)}");
    return Results.Ok();
});
api.MapGet("/getbatches", () => BatchList(OpenBatches()));
api.MapGet("/getbatch", (int batchId) => Json(OpenBatches().FirstOrDefault(b => (int)b["Id"]! == batchId)?.DeepClone()));
api.MapGet("/getbatchesforuser", (string username) => BatchList(OpenBatches().Where(b => (string)b["UserName"] == username)));
api.MapGet("/getbatchesforordernumber", (string ordernumber) => BatchList(OpenBatches().Where(b => (string)b["RepairOrderNumber"] == ordernumber)));
api.MapGet("/getbatchesforcustomerinfo", (string customerinfo) => BatchList(OpenBatches().Where(b => (string)b["CustomerInfo"] == customerinfo)));
api.MapGet("/getusers", () => Counted("UserName", "Name"));
api.MapGet("/getusercount", () => Count("UserName"));
api.MapGet("/getordernumbers", () => Counted("RepairOrderNumber", "OrderNumber"));
api.MapGet("/getordernumbercount", () => Count("RepairOrderNumber"));
api.MapGet("/getcustomerinfo", () => Counted("CustomerInfo", "CustomerInfo"));
api.MapGet("/getcustomerinfocount", () => Count("CustomerInfo"));
api.MapGet("/getlabelforbatch/{id:int}", (int id) =>
{
    var batch = batches.FirstOrDefault(b => (int)b["Id"]! == id);
    if (batch == null) return Results.NotFound();
    var poured = actuals.TryGetValue(id, out var posted) ? posted["Ingredients"]!.AsArray() : new JsonArray();
    var label = new StringBuilder($"Batch {id} {batch["DisplayName"]} {batch["RepairOrderNumber"]}\n");
    foreach (var ingredient in poured)
        label.Append($"{ingredient!["DisplayName"]}: {ingredient["ActualAmountInGrams"]} g of {ingredient["TargetAmountInGrams"]} g\n");
    return Results.Bytes(Encoding.UTF8.GetBytes(label.ToString()), "application/octet-stream");
});
api.MapPost("/savebatchactuals", async (HttpRequest request) =>
{
    var posted = await JsonNode.ParseAsync(request.Body);
    var id = (int)posted!["Id"]!;
    if (batches.All(b => (int)b["Id"]! != id)) return Results.NotFound();
    actuals[id] = posted;
    Console.WriteLine($"savebatchactuals {id}: {posted.ToJsonString()}");
    return Results.Ok();
});

app.MapPost("/admin/register/{code}", (string code) =>
{
    var token = codes.FirstOrDefault(entry => entry.Value == code).Key;
    if (token == null) return Results.NotFound();
    registered[token] = true;
    Console.WriteLine($"registered {token} with code {code}");
    return Results.Ok(token);
});
app.MapGet("/admin/actuals", () => Json(new JsonArray(actuals.Values.Select(a => a.DeepClone()).ToArray())));

app.Run();
