using System.Globalization;
using System.Net;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using NanoTps.Services.Concrete;
using NanoTps.Services.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NanoTps.Tests;

/// <summary>Answers every request with one status and body, as the TPS data feed would, and keeps the paths asked for.</summary>
public class FeedHandler(HttpStatusCode status, string body) : HttpMessageHandler
{
    public List<string> Paths { get; } = new();

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Paths.Add(request.RequestUri.AbsolutePath);
        return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body) });
    }
}

public static class Feed
{
    public static JObject Entry(string blockType, int daysAgo, decimal cpsP90) => new()
    {
        ["date"] = DateTime.UtcNow.AddDays(-daysAgo).ToString("yy-MM-dd HH:mm", CultureInfo.InvariantCulture),
        ["block_type"] = blockType,
        ["block_count"] = 1000 + daysAgo,
        ["cps_p90"] = cpsP90
    };

    /// <summary>
    /// Twenty send entries ten days apart from 1 to 191 days ago (tps 50 for the newest up to 69), eight
    /// change entries from 2 days ago (tps 20 up to 27) and eight receive entries from 3 days ago (tps 30 up to 37).
    /// </summary>
    public static string Dashboard() => new JObject
    {
        ["send"] = new JArray(Enumerable.Range(0, 20).Select(i => Entry("send", 1 + 10 * i, 100 + 2 * i))),
        ["change"] = new JArray(Enumerable.Range(0, 8).Select(i => Entry("change", 2 + 10 * i, 40 + 2 * i))),
        ["receive"] = new JArray(Enumerable.Range(0, 8).Select(i => Entry("receive", 3 + 10 * i, 60 + 2 * i)))
    }.ToString();

    public static HttpClient Client(HttpMessageHandler handler) => new(handler) { BaseAddress = new Uri("http://localhost/") };
}

/// <summary>Joins the services as Program.cs does, the feed answered by a FeedHandler.</summary>
public abstract class DashboardContext : BunitContext, IAsyncLifetime
{
    protected readonly FeedHandler Handler = new(HttpStatusCode.OK, Feed.Dashboard());

    protected DashboardContext()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddScoped(_ => Feed.Client(Handler));
        Services.AddTransient<ITpsService, TpsService>();
        Services.AddMudServices();
    }

    // MudBlazor's services are disposed only asynchronously.
    public Task InitializeAsync() => Task.CompletedTask;

    Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();
}
