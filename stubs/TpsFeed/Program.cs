// Stands in for the TPS data feed: hosts the NanoTps client and answers GET /api/data/{env} with the
// entries of that env in the data file named by the setting DataFile (the shipped entries.json by
// default), grouped by block_type.
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
// The client's framework files and static assets are served in every environment, not only in Development.
builder.WebHost.UseStaticWebAssets();
var app = builder.Build();
var dataFile = app.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "entries.json");

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.MapGet("/api/data/{env}", (string env) =>
{
    var entries = JsonNode.Parse(File.ReadAllText(dataFile)).AsArray().Where(entry => (string)entry["env"] == env).ToList();
    var result = new JsonObject();
    foreach (var blockType in new[] { "change", "send", "receive" })
    {
        result[blockType] = new JsonArray(entries.Where(entry => (string)entry["block_type"] == blockType).Select(entry => entry.DeepClone()).ToArray());
    }
    return Results.Text(result.ToJsonString(), "application/json");
});
app.MapFallbackToFile("index.html");

app.Run();
