// Stand-in for the Blazor-ApexCharts wrapper: a series of points that joins the ApexChart it is
// rendered in.
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Components;

namespace ApexCharts;

public class ApexPointSeries<TItem> : ComponentBase where TItem : class
{
    [CascadingParameter] private ApexChart<TItem> Chart { get; set; }
    [Parameter] public IEnumerable<TItem> Items { get; set; }
    [Parameter] public string Name { get; set; }
    [Parameter] public SeriesType SeriesType { get; set; }
    [Parameter] public Func<TItem, object> XValue { get; set; }
    [Parameter] public Func<TItem, decimal?> YValue { get; set; }

    protected override void OnInitialized() => Chart.AddSeries(this);

    internal JsonNode ToJson() => JsonSerializer.SerializeToNode(new
    {
        Name,
        Type = SeriesType,
        Data = Items.Select(item => new { X = XValue(item), Y = YValue(item) })
    }, ApexChart<TItem>.JsonOptions);
}
