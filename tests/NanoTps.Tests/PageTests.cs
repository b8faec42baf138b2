using System.Globalization;
using System.Net;
using AngleSharp.Dom;
using ApexCharts;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using NanoTps.Models;
using NanoTps.Pages;
using NanoTps.Shared;
using Newtonsoft.Json.Linq;
using Xunit;
using IndexPage = NanoTps.Pages.Index;

namespace NanoTps.Tests;

public class PageTests : DashboardContext
{
    private static string Day(int daysAgo) => DateTime.UtcNow.AddDays(-daysAgo).ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture);

    private static IElement Button(IRenderedComponent<IComponent> cut, string text) =>
        cut.FindAll("button").Single(button => button.TextContent.Trim() == text);

    private static bool Selected(IElement button) => button.ClassList.Contains("mud-button-filled");

    /// <summary>The block_count of each entry in the Items of each chart series; the feed sets it to 1000 plus the entry's age in days.</summary>
    private static IEnumerable<int[]> Charted(IRenderedComponent<IComponent> cut) =>
        cut.FindComponents<ApexPointSeries<TpsEntry>>().Select(series => series.Instance.Items.Select(x => x.block_count).OrderBy(x => x).ToArray());

    [Fact]
    public void App_RoutesRootToIndexAndBetaToBetaInsideMainLayout()
    {
        var cut = Render<NanoTps.App>();
        Assert.True(cut.FindComponent<MainLayout>().HasComponent<IndexPage>());

        Services.GetRequiredService<NavigationManager>().NavigateTo("/beta");

        cut.WaitForAssertion(() => Assert.True(cut.FindComponent<MainLayout>().HasComponent<Beta>()));
        Assert.False(cut.HasComponent<IndexPage>());
    }

    [Fact]
    public void Index_ShowsTheTenNewestSendEntriesAverageAndTheFiveNewestInTheTable()
    {
        var cut = Render<IndexPage>();

        Assert.Equal(new[] { "/api/data/prod" }, Handler.Paths);
        Assert.Equal("Send average TPS (Last 10): 54.5", cut.Find(".mud-typography-h6").TextContent);
        Assert.Equal(new[] { Day(1), Day(11), Day(21), Day(31), Day(41) }, cut.FindAll("tbody tr td:first-child").Select(x => x.TextContent));
    }

    [Fact]
    public void Index_ChangeClickTurnsHeaderAndTableToChangeEntries()
    {
        var cut = Render<IndexPage>();

        Button(cut, "Change").Click();

        Assert.Equal("Change average TPS (Last 10): 23.5", cut.Find(".mud-typography-h6").TextContent);
        Assert.Equal(new[] { Day(2), Day(12), Day(22), Day(32), Day(42) }, cut.FindAll("tbody tr td:first-child").Select(x => x.TextContent));
        Assert.True(Selected(Button(cut, "Change")));
        Assert.False(Selected(Button(cut, "Send")));
    }

    [Fact]
    public void Index_3MClickChartsTheLast90DaysOfTheType()
    {
        var cut = Render<IndexPage>();
        Assert.All(Charted(cut), items => Assert.Equal(new[] { 1001, 1011, 1021 }, items));

        Button(cut, "3M").Click();

        Assert.True(Selected(Button(cut, "3M")));
        Assert.False(Selected(Button(cut, "1M")));
        var expected = Enumerable.Range(0, 9).Select(i => 1001 + 10 * i).ToArray();
        Assert.Equal(new[] { expected, expected }, Charted(cut));
    }

    [Theory]
    [InlineData(typeof(IndexPage))]
    [InlineData(typeof(Beta))]
    public void TypeWithNoEntries_HidesTheHeaderAndKeepsTheRestOfThePage(Type page)
    {
        var body = new JObject { ["change"] = new JArray(Feed.Entry("change", 1, 40)), ["send"] = new JArray(), ["receive"] = new JArray() };
        Services.AddScoped(_ => Feed.Client(new FeedHandler(HttpStatusCode.OK, body.ToString())));

        var cut = Render(builder => { builder.OpenComponent(0, page); builder.CloseComponent(); });

        Assert.Empty(cut.FindAll(".mud-typography-h6"));
        Assert.Single(cut.FindComponents<ApexChart<TpsEntry>>());
        Button(cut, "Change").Click();
        Assert.Equal(new[] { Day(1) }, cut.FindAll("tbody tr td:first-child").Select(x => x.TextContent));
    }

    [Fact]
    public void Beta_ShowsTheBetaFeedAverage()
    {
        var cut = Render<Beta>();

        Assert.Equal(new[] { "/api/data/beta" }, Handler.Paths);
        Assert.Equal("Send average beta TPS (Last 10): 54.5", cut.Find(".mud-typography-h6").TextContent);
    }

    [Fact]
    public void Beta_ToggleButtonsSwitchTypeAndRange()
    {
        var cut = Render<Beta>();

        Button(cut, "Receive").Click();
        Button(cut, "All").Click();

        Assert.Equal("Receive average beta TPS (Last 10): 33.5", cut.Find(".mud-typography-h6").TextContent);
        Assert.True(Selected(Button(cut, "Receive")) && Selected(Button(cut, "All")));
        Assert.False(Selected(Button(cut, "Send")) || Selected(Button(cut, "1M")));
        // Only the two newest of the eight receive entries have a seven-day average.
        Assert.Equal(new[] { new[] { 1003, 1013 }, new[] { 1003, 1013 } }, Charted(cut));
    }
}
