/*
 * Renders one page that loads a list of TpsEntry records once through the injected ITpsService,
 * then charts and tabulates them. Two pieces of state drive every view: the selected block type
 * and a negative day offset. The header average, the two chart series and the five-row table all
 * filter _tpsEntries by that state each time the page renders. The toolbar buttons change the
 * state through ToggleTimeRange and ToggleBlockType, which ask the captured chart to refresh its
 * series. The click's EventCallback then re-renders everything else. The tree is built by hand in
 * BuildRenderTree, so each frame carries a fixed sequence number.
 */
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NanoTps.Models;
using NanoTps.Services.Interfaces;
using Mud = MudBlazor;

namespace NanoTps.Pages {
    /// <summary>
    /// Serves the root path, and all of its UI comes from the BuildRenderTree override below.
    /// </summary>
    [Route("/")]
    public class Index : ComponentBase {
        /// <summary>
        /// These are the three block types the page can select. They are compared with
        /// TpsEntry.block_type using ordinal string equality, so an entry whose block_type differs
        /// only in letter case never matches any of them.
        /// </summary>
        private const string ChangeType = "change";
        private const string ReceiveType = "receive";
        private const string SendType = "send";
        /// <summary>
        /// Stays true until OnInitializedAsync has stored the entries and the chart options. While
        /// it is true, a loading placeholder takes the place of the chart, the note and the table.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Starts as an empty list rather than null, so the Any() checks in BuildRenderTree work on
        /// the first render, which happens before the load finishes. While the list is empty, every
        /// toolbar button stays disabled.
        /// </summary>
        private List<TpsEntry> _tpsEntries = new();

        /// <summary>
        /// A negative offset in days, passed to DateTime.Now.AddDays; -30 keeps entries newer than
        /// 30 days before now. The starting value must equal one of the button values (-30, -90,
        /// -180, -356000), or no range button shows as filled.
        /// </summary>
        private int _daysToShow = -30;
        /// <summary>
        /// Defaults to send, so the first render shows send entries and draws the Send button as
        /// filled.
        /// </summary>
        private string _blockType = SendType;

        /// <summary>
        /// Stays null until OnInitializedAsync calls GetOptions. The chart only renders once
        /// _loading is cleared, and that happens after this field is set.
        /// </summary>
        private ApexChartOptions<TpsEntry> _options;
        /// <summary>
        /// Set by the component reference capture when the chart renders, and null before then. The
        /// toggle handlers call it, and their buttons stay disabled while _tpsEntries is empty,
        /// which covers the whole time before the load.
        /// </summary>
        private ApexChart<TpsEntry> _chart;
        [Inject]
        private ITpsService TpsService { get; set; }

        /// <summary>
        /// Every builder call takes a fixed literal sequence number, so Blazor's diff can match
        /// frames between renders. Gaps such as 40 or 50 do no harm. Any new frame needs a number
        /// that is not used anywhere else in this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<Mud.MudContainer>(0);
            builder.AddAttribute(1, "Class", "d-flex justify-center min-vh-100");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(container => {
                container.OpenComponent<Mud.MudGrid>(3);
                container.AddAttribute(4, "Class", "mx-md-4 py-5 my-5 px-md-3 app-center-portlet");
                container.AddAttribute(5, "ChildContent", (RenderFragment)(grid => {
                    // The header averages the entries of the selected type, so it is skipped
                    // while none of that type have loaded.
                    if (_tpsEntries.Any(x => x.block_type == _blockType)) {
                        grid.OpenComponent<Mud.MudItem>(6);
                        grid.AddAttribute(7, "xs", 12);
                        grid.AddAttribute(8, "Class", "d-flex justify-center");
                        grid.AddAttribute(9, "ChildContent", (RenderFragment)(item => {
                            item.OpenComponent<Mud.MudText>(10);
                            item.AddAttribute(11, "Align", Mud.Align.Center);
                            item.AddAttribute(12, "Color", Mud.Color.Primary);
                            item.AddAttribute(13, "Typo", Mud.Typo.h6);
                            item.AddAttribute(14, "ChildContent", (RenderFragment)(text => {
                                // Capitalises only the first character, so send becomes Send.
                                // _blockType is always one of the three non-empty constants, so
                                // Substring cannot run past the end of the string.
                                text.AddContent(15, _blockType.Substring(0, 1).ToUpper() + _blockType.Substring(1));
                                text.AddContent(16, " average TPS (Last 10): ");
                                // Takes up to ten of the selected type's most recent entries by
                                // parsed_date and rounds the mean of their tps_rounded to two
                                // places. If only the values 3, 4 and 4 exist, the mean is 3.666…
                                // and shows as 3.67. decimal.Round uses banker's rounding, so
                                // 2.125 becomes 2.12.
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

                    grid.OpenComponent<Mud.MudItem>(18);
                    grid.AddAttribute(19, "xs", 12);
                    grid.AddAttribute(20, "ChildContent", (RenderFragment)(content => {
                        content.OpenComponent<Mud.MudToolBar>(21);
                        content.AddAttribute(22, "Class", "mb-5");
                        content.AddAttribute(23, "ChildContent", (RenderFragment)(toolbar => {
                            toolbar.OpenComponent<Mud.MudGrid>(24);
                            toolbar.AddAttribute(25, "ChildContent", (RenderFragment)(toolbarGrid => {
                                toolbarGrid.OpenComponent<Mud.MudItem>(26);
                                toolbarGrid.AddAttribute(27, "xs", 12);
                                toolbarGrid.AddAttribute(28, "md", 3);
                                toolbarGrid.AddAttribute(29, "Class", "d-inline-flex my-1");
                                toolbarGrid.AddAttribute(30, "ChildContent", (RenderFragment)(ranges => {
                                    ranges.OpenComponent<Mud.MudButton>(31);
                                    // Disabled only when no entries at all are loaded; this check
                                    // does not look at the selected type. It keeps clicks from
                                    // reaching _chart before the chart exists.
                                    ranges.AddAttribute(32, "Disabled", !_tpsEntries.Any());
                                    ranges.AddAttribute(33, "Size", Mud.Size.Small);
                                    ranges.AddAttribute(34, "Class", "mr-1");
                                    ranges.AddAttribute(35, "Color", Mud.Color.Primary);
                                    // Filled marks the active range. Each button compares
                                    // _daysToShow with the same literal it passes to
                                    // ToggleTimeRange, so the two values must change together.
                                    ranges.AddAttribute(36, "Variant", _daysToShow == -30 ? Mud.Variant.Filled : Mud.Variant.Outlined);
                                    ranges.AddAttribute(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTimeRange(-30)));
                                    ranges.AddAttribute(38, "ChildContent", (RenderFragment)(label => label.AddContent(39, "1M")));
                                    ranges.CloseComponent();

                                    ranges.OpenComponent<Mud.MudButton>(41);
                                    ranges.AddAttribute(42, "Disabled", !_tpsEntries.Any());
                                    ranges.AddAttribute(43, "Size", Mud.Size.Small);
                                    ranges.AddAttribute(44, "Class", "mr-1");
                                    ranges.AddAttribute(45, "Color", Mud.Color.Primary);
                                    ranges.AddAttribute(46, "Variant", _daysToShow == -90 ? Mud.Variant.Filled : Mud.Variant.Outlined);
                                    ranges.AddAttribute(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTimeRange(-90)));
                                    ranges.AddAttribute(48, "ChildContent", (RenderFragment)(label => label.AddContent(49, "3M")));
                                    ranges.CloseComponent();

                                    ranges.OpenComponent<Mud.MudButton>(51);
                                    ranges.AddAttribute(52, "Disabled", !_tpsEntries.Any());
                                    ranges.AddAttribute(53, "Size", Mud.Size.Small);
                                    ranges.AddAttribute(54, "Class", "mr-1");
                                    ranges.AddAttribute(55, "Color", Mud.Color.Primary);
                                    ranges.AddAttribute(56, "Variant", _daysToShow == -180 ? Mud.Variant.Filled : Mud.Variant.Outlined);
                                    ranges.AddAttribute(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTimeRange(-180)));
                                    ranges.AddAttribute(58, "ChildContent", (RenderFragment)(label => label.AddContent(59, "6M")));
                                    ranges.CloseComponent();

                                    ranges.OpenComponent<Mud.MudButton>(61);
                                    ranges.AddAttribute(62, "Disabled", !_tpsEntries.Any());
                                    ranges.AddAttribute(63, "Size", Mud.Size.Small);
                                    ranges.AddAttribute(64, "Color", Mud.Color.Primary);
                                    // The All button follows the same rule, using one literal for
                                    // both its Variant check and its click. Its offset passes
                                    // through the same AddDays filter as the other ranges.
                                    ranges.AddAttribute(65, "Variant", _daysToShow == -356000 ? Mud.Variant.Filled : Mud.Variant.Outlined);
                                    ranges.AddAttribute(66, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTimeRange(-356000)));
                                    ranges.AddAttribute(67, "ChildContent", (RenderFragment)(label => label.AddContent(68, "All")));
                                    ranges.CloseComponent();
                                }));
                                toolbarGrid.CloseComponent();

                                toolbarGrid.OpenComponent<Mud.MudSpacer>(70);
                                toolbarGrid.CloseComponent();

                                toolbarGrid.OpenComponent<Mud.MudItem>(72);
                                toolbarGrid.AddAttribute(73, "xs", 12);
                                toolbarGrid.AddAttribute(74, "md", 3);
                                toolbarGrid.AddAttribute(75, "class", "d-inline-flex my-1");
                                toolbarGrid.AddAttribute(76, "ChildContent", (RenderFragment)(types => {
                                    types.OpenComponent<Mud.MudButton>(77);
                                    types.AddAttribute(78, "Disabled", !_tpsEntries.Any());
                                    types.AddAttribute(79, "Size", Mud.Size.Small);
                                    types.AddAttribute(80, "Class", "mr-1");
                                    types.AddAttribute(81, "Color", Mud.Color.Primary);
                                    // The type buttons follow the same pattern, each comparing
                                    // _blockType with the constant it passes to ToggleBlockType.
                                    types.AddAttribute(82, "Variant", _blockType == ChangeType ? Mud.Variant.Filled : Mud.Variant.Outlined);
                                    types.AddAttribute(83, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleBlockType(ChangeType)));
                                    types.AddAttribute(84, "ChildContent", (RenderFragment)(label => label.AddContent(85, "Change")));
                                    types.CloseComponent();

                                    types.OpenComponent<Mud.MudButton>(87);
                                    types.AddAttribute(88, "Disabled", !_tpsEntries.Any());
                                    types.AddAttribute(89, "Size", Mud.Size.Small);
                                    types.AddAttribute(90, "Class", "mr-1");
                                    types.AddAttribute(91, "Color", Mud.Color.Primary);
                                    types.AddAttribute(92, "Variant", _blockType == SendType ? Mud.Variant.Filled : Mud.Variant.Outlined);
                                    types.AddAttribute(93, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleBlockType(SendType)));
                                    types.AddAttribute(94, "ChildContent", (RenderFragment)(label => label.AddContent(95, "Send")));
                                    types.CloseComponent();

                                    types.OpenComponent<Mud.MudButton>(97);
                                    types.AddAttribute(98, "Disabled", !_tpsEntries.Any());
                                    types.AddAttribute(99, "Size", Mud.Size.Small);
                                    types.AddAttribute(100, "Color", Mud.Color.Primary);
                                    types.AddAttribute(101, "Variant", _blockType == ReceiveType ? Mud.Variant.Filled : Mud.Variant.Outlined);
                                    types.AddAttribute(102, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleBlockType(ReceiveType)));
                                    types.AddAttribute(103, "ChildContent", (RenderFragment)(label => label.AddContent(104, "Receive")));
                                    types.CloseComponent();
                                }));
                                toolbarGrid.CloseComponent();
                            }));
                            toolbar.CloseComponent();
                        }));
                        content.CloseComponent();

                        // Until the load finishes, only the toolbar and the placeholder are built.
                        // The chart does not exist yet, so no reference has been captured.
                        if (_loading) {
                            content.OpenComponent<Mud.MudContainer>(105);
                            content.AddAttribute(106, "Class", "d-flex justify-center align-center");
                            content.AddAttribute(107, "ChildContent", (RenderFragment)(loading =>
                                loading.AddMarkupContent(108, "<div class=\"loading\">Loading&#8230;</div>")));
                            content.CloseComponent();
                        }
                        else {
                            content.OpenComponent<ApexChart<TpsEntry>>(109);
                            content.AddAttribute(110, "Title", "Nano Tps");
                            content.AddAttribute(111, "Options", _options);
                            content.AddAttribute(112, "ChildContent", (RenderFragment)(chart => {
                                chart.OpenComponent<ApexPointSeries<TpsEntry>>(113);
                                // Both series use the same filter: the selected type, a
                                // parsed_date strictly later than now plus the day offset, and a
                                // seven_day_average above zero. Because of that last test, entries
                                // with a zero or negative average also drop out of the tps line,
                                // and both lines share the same points. The Where is deferred, so
                                // it reads _blockType and _daysToShow at the moment it is
                                // enumerated.
                                chart.AddAttribute(114, "Items", _tpsEntries.Where(x => x.block_type == _blockType && x.parsed_date > DateTime.Now.AddDays(_daysToShow) && x.seven_day_average > 0));
                                chart.AddAttribute(115, "Name", "tps");
                                chart.AddAttribute(116, "SeriesType", SeriesType.Line);
                                // Uses only the date part, so two entries from the same day land
                                // on the same x position.
                                chart.AddAttribute(117, "XValue", (Func<TpsEntry, object>)(e => e.parsed_date.Date));
                                chart.AddAttribute(118, "YValue", (Func<TpsEntry, decimal?>)(e => e.tps_rounded));
                                chart.CloseComponent();

                                chart.OpenComponent<ApexPointSeries<TpsEntry>>(120);
                                chart.AddAttribute(121, "Items", _tpsEntries.Where(x => x.block_type == _blockType && x.parsed_date > DateTime.Now.AddDays(_daysToShow) && x.seven_day_average > 0));
                                chart.AddAttribute(122, "Name", "7 day MA");
                                chart.AddAttribute(123, "SeriesType", SeriesType.Line);
                                chart.AddAttribute(124, "XValue", (Func<TpsEntry, object>)(e => e.parsed_date.Date));
                                chart.AddAttribute(125, "YValue", (Func<TpsEntry, decimal?>)(e => e.seven_day_average));
                                chart.CloseComponent();
                            }));
                            // The capture comes after every AddAttribute for this component,
                            // because Blazor only accepts attributes directly after the component
                            // frame. It sets _chart again each time this chart instance renders.
                            content.AddComponentReferenceCapture(126, value => _chart = (ApexChart<TpsEntry>)value);
                            content.CloseComponent();

                            content.OpenComponent<Mud.MudItem>(128);
                            content.AddAttribute(129, "xs", 12);
                            content.AddAttribute(130, "ChildContent", (RenderFragment)(note => {
                                note.OpenComponent<Mud.MudText>(131);
                                note.AddAttribute(132, "Color", Mud.Color.Primary);
                                note.AddAttribute(133, "Align", Mud.Align.Center);
                                note.AddAttribute(134, "Typo", Mud.Typo.subtitle2);
                                note.AddAttribute(135, "ChildContent", (RenderFragment)(text =>
                                    text.AddContent(136, "The tps measure represented is calculated by halving the cps_p90 (the speed at which 90% of the blocks are confirmed)")));
                                note.CloseComponent();
                            }));
                            content.CloseComponent();

                            content.OpenComponent<Mud.MudItem>(138);
                            content.AddAttribute(139, "xs", 12);
                            content.AddAttribute(140, "Class", "my-1");
                            content.AddAttribute(141, "ChildContent", (RenderFragment)(table => {
                                // Shows the five newest entries of the selected type. It ignores
                                // the day range and the seven_day_average filter that the chart
                                // uses. With fewer than five entries, it shows as many as exist.
                                var latest = _tpsEntries
                                    .Where(x => x.block_type == _blockType)
                                    .OrderByDescending(x => x.parsed_date)
                                    .Take(5);

                                table.OpenComponent<Mud.MudDataGrid<TpsEntry>>(142);
                                table.AddAttribute(143, "Items", latest);
                                table.AddAttribute(144, "Columns", (RenderFragment)(columns => {
                                    columns.OpenComponent<Mud.PropertyColumn<TpsEntry, string>>(145);
                                    // The column shows the string from FormatDate rather than the
                                    // raw DateTime.
                                    columns.AddAttribute(146, "Property", (System.Linq.Expressions.Expression<Func<TpsEntry, string>>)(x => FormatDate(x.parsed_date)));
                                    columns.AddAttribute(147, "Title", "Date");
                                    columns.CloseComponent();

                                    columns.OpenComponent<Mud.PropertyColumn<TpsEntry, int>>(149);
                                    columns.AddAttribute(150, "Property", (System.Linq.Expressions.Expression<Func<TpsEntry, int>>)(x => x.block_count));
                                    columns.AddAttribute(151, "Title", "Number of blocks");
                                    columns.CloseComponent();

                                    columns.OpenComponent<Mud.PropertyColumn<TpsEntry, decimal>>(153);
                                    columns.AddAttribute(154, "Property", (System.Linq.Expressions.Expression<Func<TpsEntry, decimal>>)(x => x.tps_rounded));
                                    columns.AddAttribute(155, "Title", "TPS");
                                    columns.CloseComponent();
                                }));
                                table.CloseComponent();
                            }));
                            content.CloseComponent();
                        }
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<Mud.MudItem>(157);
                    grid.AddAttribute(158, "xs", 12);
                    grid.AddAttribute(159, "Class", "d-flex justify-center");
                    // The footer is built outside the loading branch, so it shows both before and
                    // after the load.
                    grid.AddAttribute(160, "ChildContent", (RenderFragment)(footer => {
                        footer.OpenComponent<Mud.MudLink>(161);
                        footer.AddAttribute(162, "Color", Mud.Color.Primary);
                        footer.AddAttribute(163, "Typo", Mud.Typo.button);
                        footer.AddAttribute(164, "Href", "https://tps.example/api/data/prod");
                        footer.AddAttribute(165, "ChildContent", (RenderFragment)(link => link.AddContent(166, "Data provided by tpsfeed")));
                        footer.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Blazor renders once before this await completes, which shows the loading state. If
        /// GetTpsEntries throws, _loading stays true and the placeholder remains.
        /// </summary>
        protected override async Task OnInitializedAsync() {
            _tpsEntries = await TpsService.GetTpsEntries(false);
            // Options are built before _loading is cleared, so the chart never renders with null
            // options.
            _options = GetOptions();
            _loading = false;
        }

        /// <summary>
        /// Two-digit day, abbreviated month name and four-digit year, joined by hyphens. The month
        /// name comes from the current culture.
        /// </summary>
        private static string FormatDate(DateTime date) => date.ToString("dd-MMM-yyyy");

        private async Task ToggleTimeRange(int daysToShow) {
            // A click on the range that is already active returns early, so the chart is not
            // updated for no change. The argument is a negative day offset, stored as-is in
            // _daysToShow.
            if (daysToShow == _daysToShow) return;

            _daysToShow = daysToShow;
            // Refreshes the chart's series. The header and table are rebuilt by the re-render that
            // the EventCallback triggers once this task completes.
            await _chart.UpdateSeriesAsync(true);
        }
        private async Task ToggleBlockType(string blockType) {
            // Changing the type changes the header average, both series and the table. If the type
            // is unchanged, the method returns before touching the chart.
            if (_blockType == blockType) return;

            _blockType = blockType;
            await _chart.UpdateSeriesAsync(true);
        }

        /// <summary>
        /// Static with no shared state, so each call returns a new options object. The colours are
        /// applied in series order: the first goes to the tps series and the second to the 7 day MA
        /// series. Xaxis is Datetime, so the DateTime values from XValue plot on a time scale.
        /// Align here is the ApexCharts enum, not Mud.Align.
        /// </summary>
        private static ApexChartOptions<TpsEntry> GetOptions() => new ApexChartOptions<TpsEntry>() {
            Chart = new() {
                ForeColor = "#FFF",
                Toolbar = new() { Show = false },
                DropShadow = new() { Enabled = true, Color = "", Top = 18, Left = 7, Blur = 10, Opacity = 0.2 },
            },
            Grid = new() {
                BorderColor = "#676686",
                Row = new() {
                    Colors = new List<string> { "#FFF", "#3a3a42" },
                    Opacity = 0.2
                }
            },
            Colors = new() {
                "#209CE9",
                "#CC6677"
            },
            Markers = new() { Shape = ShapeEnum.Circle, Size = 2, FillOpacity = 0.8 },
            Stroke = new() { Curve = Curve.Smooth },
            Legend = new() { Position = LegendPosition.Bottom, HorizontalAlign = Align.Center, Floating = true, OffsetX = -5, OffsetY = -25 },
            Xaxis = new() {
                Type = XAxisType.Datetime
            }
        };
    }
}
