/*
 * Shows a page of beta transactions-per-second figures for one block type: a header with the
 * rounded average of the ten newest entries, a line chart, and a grid of the five newest entries.
 * OnInitializedAsync loads every entry once through the injected service and builds the chart
 * options. Every later view is filtered in memory from that list by the _blockType and _daysToShow
 * fields. Toolbar buttons change those fields and ask the captured chart to refresh. While
 * loading, RenderChartSection shows a placeholder instead of the chart and grid, so no chart
 * reference exists yet.
 */
using System.Linq;
using System.Linq.Expressions;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NanoTps.Models;
using NanoTps.Services.Interfaces;
using MudBlazor;

namespace NanoTps.Pages
{
    [Route("/beta")]
    public class Beta : ComponentBase
    {
        /// <summary>
        /// Compared against each entry's block_type to pick which entries the header, chart and
        /// grid show.
        /// </summary>
        private const string ChangeType = "change";
        private const string ReceiveType  = "receive";
        private const string SendType  = "send";

        /// <summary>
        /// Filled by the framework's dependency injection before OnInitializedAsync runs, which is
        /// the only place it is used.
        /// </summary>
        [Inject] private ITpsService TpsService { get; set; }
        /// <summary>
        /// Stays true until OnInitializedAsync has set the entries and options, so the first render
        /// shows the loading placeholder.
        /// </summary>
        private bool _loading = true;
        private ApexChartOptions<TpsEntry> _options;
        /// <summary>
        /// Assigned only by the reference capture in RenderChartSection, which is skipped while
        /// loading. The toggle handlers depend on it once a button can be clicked.
        /// </summary>
        private ApexChart<TpsEntry> _chart;
        /// <summary>
        /// Starts empty, which keeps every toggle button disabled until the service result replaces
        /// the whole list.
        /// </summary>
        private List<TpsEntry> _tpsEntries = new List<TpsEntry> { };
        /// <summary>
        /// Negative day offset added to the current time. The starting value of -30 matches the
        /// "1M" button, so that button shows as selected on first render.
        /// </summary>
        private int _daysToShow = -30;
        private string _blockType = SendType;

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor can match frames across renders. The
        /// conditional header keeps its numbers whether or not it is emitted.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddAttribute(1, "Class", "d-flex justify-center min-vh-100");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudGrid>(3);
                container.AddAttribute(4, "Class", "mx-md-4 py-5 my-5 px-md-3 app-center-portlet");
                container.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
                {
                    // Runs on each render, so switching to a block type with no entries drops the
                    // header instead of averaging nothing.
                    if (_tpsEntries.Any(x => x.block_type == _blockType))
                    {
                        grid.OpenComponent<MudItem>(6);
                        grid.AddAttribute(7, "xs", 12);
                        grid.AddAttribute(8, "Class", "d-flex justify-center");
                        grid.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudText>(10);
                            item.AddAttribute(11, "Align", MudBlazor.Align.Center);
                            item.AddAttribute(12, "Color", MudBlazor.Color.Primary);
                            item.AddAttribute(13, "Typo", Typo.h6);
                            item.AddAttribute(14, "ChildContent", (RenderFragment)(text =>
                            {
                                // Capitalises only the first letter, so "send" is shown as "Send".
                                text.AddContent(15, _blockType.Substring(0, 1).ToUpper() + _blockType.Substring(1));
                                // The value that follows uses decimal.Round with its default
                                // to-even rule. An average of 3.445 shows as 3.44, and 3.455 shows
                                // as 3.46.
                                text.AddContent(16, " average beta TPS (Last 10): ");
                                // Average throws on an empty sequence, so the Any check above
                                // skips the header while no entry of the selected block type exists.
                                text.AddContent(17, decimal.Round(_tpsEntries
                                    .Where(x => x.block_type == _blockType)
                                    .OrderByDescending(x => x.parsed_date)
                                    .Take(10)
                                    .Average(x => x.tps_rounded), 2));
                            }));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }

                    grid.OpenComponent<MudItem>(18);
                    grid.AddAttribute(19, "xs", 12);
                    // Passes the method group as the fragment, so the chart section renders with
                    // the builder the MudItem hands it.
                    grid.AddAttribute(20, "ChildContent", (RenderFragment)RenderChartSection);
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(21);
                    grid.AddAttribute(22, "xs", 12);
                    grid.AddAttribute(23, "Class", "d-flex justify-center");
                    grid.AddAttribute(24, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudLink>(25);
                        item.AddAttribute(26, "Color", MudBlazor.Color.Primary);
                        item.AddAttribute(27, "Typo", Typo.caption);
                        item.AddAttribute(28, "Href", "https://stats.example/api/data/beta");
                        item.AddAttribute(29, "ChildContent", (RenderFragment)(link =>
                        {
                            link.AddContent(30, "Data provided by datakeeper");
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The toolbar is always emitted. After it, the method either shows the loading placeholder
        /// and returns, or emits the chart, the explanation text and the latest-entries grid.
        /// </summary>
        private void RenderChartSection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudToolBar>(0);
            builder.AddAttribute(1, "Class", "mb-5");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(toolBar =>
            {
                toolBar.OpenComponent<MudGrid>(3);
                toolBar.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(5);
                    grid.AddAttribute(6, "xs", 12);
                    grid.AddAttribute(7, "md", 3);
                    grid.AddAttribute(8, "Class", "d-inline-flex my-1");
                    grid.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
                    {
                        // Each call gets its own region sequence (10 to 13), which lets
                        // AddToggleButton reuse the same inner numbers for every button.
                        AddToggleButton(item, 10, _daysToShow == -30, "mr-1", () => ToggleTimeRange(-30), "1M");
                        AddToggleButton(item, 11, _daysToShow == -90, "mr-1", () => ToggleTimeRange(-90), "3M");
                        AddToggleButton(item, 12, _daysToShow == -180, "mr-1", () => ToggleTimeRange(-180), "6M");
                        // The "All" button uses an offset large enough to reach past any entry's
                        // date. Passing null leaves the last button without the right margin
                        // class.
                        AddToggleButton(item, 13, _daysToShow == -356000, null, () => ToggleTimeRange(-356000), "All");
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudSpacer>(14);
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(15);
                    grid.AddAttribute(16, "xs", 12);
                    grid.AddAttribute(17, "md", 3);
                    grid.AddAttribute(18, "class", "d-inline-flex my-1");
                    grid.AddAttribute(19, "ChildContent", (RenderFragment)(item =>
                    {
                        AddToggleButton(item, 20, _blockType == ChangeType, "mr-1", () => ToggleBlockType(ChangeType), "Change");
                        AddToggleButton(item, 21, _blockType == SendType, "mr-1", () => ToggleBlockType(SendType), "Send");
                        AddToggleButton(item, 22, _blockType == ReceiveType, null, () => ToggleBlockType(ReceiveType), "Receive");
                    }));
                    grid.CloseComponent();
                }));
                toolBar.CloseComponent();
            }));
            builder.CloseComponent();

            // Returning early skips the chart, so the reference capture does not run and _chart is
            // not set during loading.
            if (_loading)
            {
                builder.OpenComponent<MudContainer>(23);
                builder.AddAttribute(24, "Class", "d-flex justify-center align-center");
                builder.AddAttribute(25, "ChildContent", (RenderFragment)(container =>
                {
                    container.AddMarkupContent(26, "<div class=\"loading\">Loading&#8230;</div>");
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<ApexChart<TpsEntry>>(27);
            builder.AddAttribute(28, "Title", "Nano Tps");
            builder.AddAttribute(29, "Options", _options);
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(chart =>
            {
                // Both series get the same filtered items from AddSeries and differ only in the Y
                // value they read.
                AddSeries(chart, 31, "tps", e => e.tps_rounded);
                AddSeries(chart, 32, "7 day MA", e => e.seven_day_average);
            }));
            // Runs whenever the chart component instance is created, so _chart refers to the
            // instance currently on screen.
            builder.AddComponentReferenceCapture(33, value => _chart = (ApexChart<TpsEntry>)value);
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(34);
            builder.AddAttribute(35, "xs", 12);
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudText>(37);
                item.AddAttribute(38, "Color", MudBlazor.Color.Primary);
                item.AddAttribute(39, "Align", MudBlazor.Align.Center);
                item.AddAttribute(40, "Typo", Typo.subtitle2);
                item.AddAttribute(41, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(42, "The tps measure represented is calculated by halving the cps_p90 (the speed at which 90% of the blocks are confirmed)");
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(43);
            builder.AddAttribute(44, "xs", 12);
            builder.AddAttribute(45, "Class", "my-1");
            builder.AddAttribute(46, "ChildContent", (RenderFragment)(item =>
            {
                // A deferred query that is evaluated when the grid enumerates it. It yields fewer
                // than five rows if fewer entries of the type exist.
                var latestEntries = _tpsEntries
                    .Where(x => x.block_type == _blockType)
                    .OrderByDescending(x => x.parsed_date)
                    .Take(5);

                item.OpenComponent<MudDataGrid<TpsEntry>>(47);
                item.AddAttribute(48, "Items", latestEntries);
                item.AddAttribute(49, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<PropertyColumn<TpsEntry, string>>(50);
                    // Shows the date as a string, with a two-digit day, abbreviated month and
                    // four-digit year. The month name follows the current culture.
                    columns.AddAttribute(51, "Property", (Expression<Func<TpsEntry, string>>)(x => FormatDate(x.parsed_date)));
                    columns.AddAttribute(52, "Title", "Date");
                    columns.CloseComponent();

                    columns.OpenComponent<PropertyColumn<TpsEntry, int>>(53);
                    columns.AddAttribute(54, "Property", (Expression<Func<TpsEntry, int>>)(x => x.block_count));
                    columns.AddAttribute(55, "Title", "Number of blocks");
                    columns.CloseComponent();

                    columns.OpenComponent<PropertyColumn<TpsEntry, decimal>>(56);
                    columns.AddAttribute(57, "Property", (Expression<Func<TpsEntry, decimal>>)(x => x.tps_rounded));
                    columns.AddAttribute(58, "Title", "TPS");
                    columns.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// OpenRegion starts a fresh sequence space, so the inner numbers 0 to 8 cannot clash
        /// between buttons. Emitting the Class attribute only sometimes is allowed inside it.
        /// </summary>
        private void AddToggleButton(RenderTreeBuilder builder, int sequence, bool selected, string cssClass, Func<Task> onClick, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudButton>(0);
            // Disabled whenever the whole list is empty, including the whole loading period, so
            // handlers never run before the chart reference exists.
            builder.AddAttribute(1, "Disabled", !_tpsEntries.Any());
            builder.AddAttribute(2, "Size", MudBlazor.Size.Small);
            if (cssClass != null)
            {
                builder.AddAttribute(3, "Class", cssClass);
            }
            builder.AddAttribute(4, "Color", MudBlazor.Color.Primary);
            builder.AddAttribute(5, "Variant", selected ? MudBlazor.Variant.Filled : MudBlazor.Variant.Outlined);
            // The callback targets this component, so Blazor re-renders the page after the handler
            // finishes.
            builder.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(8, text);
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Adds one line series over entries of the selected type that fall inside the time window
        /// and have a positive seven_day_average. An entry without an average is left out of both
        /// series, not just the moving-average line.
        /// </summary>
        private void AddSeries(RenderTreeBuilder builder, int sequence, string name, Func<TpsEntry, decimal?> yValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<ApexPointSeries<TpsEntry>>(0);
            // The source list is fixed when the attribute is added, but the filter lambda reads
            // _blockType and _daysToShow through this each time it is enumerated. For example,
            // with -30 it keeps entries dated after the current time minus 30 days.
            builder.AddAttribute(1, "Items", _tpsEntries.Where(x => x.block_type == _blockType
                                                                && x.parsed_date > DateTime.Now.AddDays(_daysToShow)
                                                                && x.seven_day_average > 0));
            builder.AddAttribute(2, "Name", name);
            builder.AddAttribute(3, "SeriesType", SeriesType.Line);
            // Uses only the date part, so points from the same day share an X position.
            builder.AddAttribute(4, "XValue", (Func<TpsEntry, object>)(e => e.parsed_date.Date));
            builder.AddAttribute(5, "YValue", yValue);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The chart options are built only after the data arrives. Then _loading is cleared, so
        /// the next render replaces the placeholder with the chart.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _tpsEntries = await TpsService.GetTpsEntries(true);
            _options = GetOptions();
            _loading = false;
        }

        private static string FormatDate(DateTime date)
        {
            // For example, the ninth day of a month renders with a leading zero as "09".
            return date.ToString("dd-MMM-yyyy");
        }

        /// <summary>
        /// The argument is a negative day offset, stored as-is in _daysToShow.
        /// </summary>
        private async Task ToggleTimeRange(int daysToShow)
        {
            // Clicking the already-selected range does nothing, which avoids a redundant chart
            // refresh.
            if (daysToShow == _daysToShow)
            {
                return;
            }

            // The field is set before the refresh, so the series queries see the new window when
            // they are enumerated again.
            _daysToShow = daysToShow;
            await _chart.UpdateSeriesAsync(true);
        }

        private async Task ToggleBlockType(string blockType)
        {
            // Same no-op guard as ToggleTimeRange. Changing the type also changes the header
            // average and the grid on the re-render after the click.
            if (_blockType == blockType)
            {
                return;
            }

            _blockType = blockType;
            await _chart.UpdateSeriesAsync(true);
        }

        /// <summary>
        /// Builds a new options object on each call. OnInitializedAsync calls it once, and the
        /// result is passed to the chart on every render.
        /// </summary>
        private static ApexChartOptions<TpsEntry> GetOptions()
        {
            // The two Colors entries line up with the two series added in RenderChartSection. The
            // datetime X axis matches the DateTime values produced by AddSeries.
            return new ApexChartOptions<TpsEntry>
            {
                Chart = new Chart
                {
                    ForeColor = "#FFF",
                    Toolbar = new Toolbar
                    {
                        Show = false,
                    },
                    DropShadow = new DropShadow
                    {
                        Enabled = true,
                        Color = "",
                        Top = 18,
                        Left = 7,
                        Blur = 10,
                        Opacity = 0.2
                    },
                },
                Grid = new Grid
                {
                    BorderColor = "#676686",
                    Row = new GridRow
                    {
                        Colors = new List<string> { "#FFF", "#3a3a42" },
                        Opacity = 0.2
                    }
                },
                Colors = new List<string> { "#209CE9", "#CC6677" },
                Markers = new Markers
                {
                    Shape = ShapeEnum.Circle,
                    Size = 2,
                    FillOpacity = 0.8
                },
                Stroke = new Stroke
                {
                    Curve = Curve.Smooth
                },
                Legend = new Legend
                {
                    Position = LegendPosition.Top,
                    HorizontalAlign = ApexCharts.Align.Right,
                    Floating = true,
                    OffsetX = -5,
                    OffsetY = -25,
                },
                Xaxis = new XAxis { Type = XAxisType.Datetime }
            };
        }
    }
}
