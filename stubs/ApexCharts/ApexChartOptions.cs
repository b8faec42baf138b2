// Stand-in for the Blazor-ApexCharts wrapper: the chart options that NanoTps sets. Names become the
// camelCase keys of an apexcharts config; a value left null is left out of it.
namespace ApexCharts;

public class ApexChartOptions<TItem> where TItem : class
{
    public Chart Chart { get; set; }
    public Grid Grid { get; set; }
    public List<string> Colors { get; set; }
    public Markers Markers { get; set; }
    public Stroke Stroke { get; set; }
    public Legend Legend { get; set; }
    public XAxis Xaxis { get; set; }
}

public class Chart
{
    public string ForeColor { get; set; }
    public Toolbar Toolbar { get; set; }
    public DropShadow DropShadow { get; set; }
}

public class Toolbar
{
    public bool? Show { get; set; }
}

public class DropShadow
{
    public bool? Enabled { get; set; }
    public string Color { get; set; }
    public double? Top { get; set; }
    public double? Left { get; set; }
    public double? Blur { get; set; }
    public double? Opacity { get; set; }
}

public class Grid
{
    public string BorderColor { get; set; }
    public GridRow Row { get; set; }
}

public class GridRow
{
    public List<string> Colors { get; set; }
    public double? Opacity { get; set; }
}

public class Markers
{
    public ShapeEnum? Shape { get; set; }
    public double? Size { get; set; }
    public double? FillOpacity { get; set; }
}

public class Stroke
{
    public Curve? Curve { get; set; }
}

public class Legend
{
    public LegendPosition? Position { get; set; }
    public Align? HorizontalAlign { get; set; }
    public bool? Floating { get; set; }
    public double? OffsetX { get; set; }
    public double? OffsetY { get; set; }
}

public class XAxis
{
    public XAxisType? Type { get; set; }
}

public enum SeriesType { Line }
public enum ShapeEnum { Circle }
public enum Curve { Smooth }
public enum LegendPosition { Top, Bottom }
public enum Align { Center, Right }
public enum XAxisType { Datetime }
