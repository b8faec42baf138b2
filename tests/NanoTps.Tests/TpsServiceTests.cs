using System.Net;
using NanoTps.Services.Concrete;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NanoTps.Tests;

public class TpsServiceTests
{
    private static string Body(JArray change, JArray send = null, JArray receive = null) =>
        new JObject { ["change"] = change, ["send"] = send ?? new JArray(), ["receive"] = receive ?? new JArray() }.ToString();

    [Fact]
    public async Task GetTpsEntries_AsksTheFeedThatItsArgumentNames()
    {
        var handler = new FeedHandler(HttpStatusCode.OK, Feed.Dashboard());
        var service = new TpsService(Feed.Client(handler));

        var prod = await service.GetTpsEntries(false);
        await service.GetTpsEntries(true);

        Assert.Equal(new[] { "/api/data/prod", "/api/data/beta" }, handler.Paths);
        Assert.Equal(36, prod.Count);
    }

    [Fact]
    public async Task GetTpsEntries_HalvesCpsP90RoundingHalfToEven()
    {
        var service = new TpsService(Feed.Client(new FeedHandler(HttpStatusCode.OK, Body(new JArray(Feed.Entry("change", 1, 125.37m))))));

        var entry = Assert.Single(await service.GetTpsEntries());

        Assert.Equal(62.68m, entry.tps_rounded);
    }

    [Fact]
    public async Task GetTpsEntries_SortsAndAveragesEachTypeOnItsOwn()
    {
        // Eight change entries given oldest last with tps 1 to 8 from the oldest, and eight send entries with tps 100.
        var change = new JArray(Enumerable.Range(0, 8).Select(i => Feed.Entry("change", i, 2 * (8 - i))));
        var send = new JArray(Enumerable.Range(0, 8).Select(i => Feed.Entry("send", i, 200)));
        var service = new TpsService(Feed.Client(new FeedHandler(HttpStatusCode.OK, Body(change, send))));

        var entries = await service.GetTpsEntries();

        var changes = entries.Where(x => x.block_type == "change").ToList();
        Assert.Equal(new decimal[] { 1, 2, 3, 4, 5, 6, 7, 8 }, changes.Select(x => x.tps_rounded));
        Assert.Equal(new decimal[] { 0, 0, 0, 0, 0, 0, 4, 5 }, changes.Select(x => x.seven_day_average));
        Assert.Equal(new decimal[] { 0, 0, 0, 0, 0, 0, 100, 100 }, entries.Where(x => x.block_type == "send").Select(x => x.seven_day_average));
    }

    [Fact]
    public async Task GetTpsEntries_UnparseableDateBecomesMinValueAndSortsFirst()
    {
        var change = new JArray(Feed.Entry("change", 1, 10), new JObject { ["date"] = "2024-01-02", ["block_type"] = "change", ["cps_p90"] = 20 });
        var service = new TpsService(Feed.Client(new FeedHandler(HttpStatusCode.OK, Body(change))));

        var entries = await service.GetTpsEntries();

        Assert.Equal(DateTime.MinValue, entries[0].parsed_date);
        Assert.Equal(10m, entries[0].tps_rounded);
    }

    [Theory]
    [InlineData(HttpStatusCode.InternalServerError, "{\"change\": [{\"cps_p90\": 10}], \"send\": [], \"receive\": []}")]
    [InlineData(HttpStatusCode.OK, "{\"change\": [{\"cps_p90\": 10}], \"send\": []}")]
    [InlineData(HttpStatusCode.OK, "{\"change\": [{\"cps_p90\": 10}]")]
    public async Task GetTpsEntries_FailedFetchGivesAnEmptyList(HttpStatusCode status, string body)
    {
        var service = new TpsService(Feed.Client(new FeedHandler(status, body)));

        Assert.Empty(await service.GetTpsEntries());
    }
}
