/*
 * Declares the enumerations shared across the charting code: axis and dock sides, chart, bar, pie,
 * radar and series kinds, build stages, composition, data dimensions, animations, date-time
 * levels, grid and line styles, missing-point handling, label and legend layout, scaling,
 * selection, swipes, textures and strip values. No member has an explicit value, so each one's
 * underlying number is its position in the list, starting at 0. Reordering or inserting members
 * therefore changes any stored or cast number and any field's default, which is always the first
 * member.
 */
namespace ComponentArt.Win.DataVisualization.Charting
{
    public enum AxisPosition
    {
        Left,
        Right,
        Top,
        Bottom
    }

    internal enum AxisValueKind
    {
        String,
        Numeric,
        DateTime,
        Unknown
    }

    /// <summary>
    /// BarKind.Block is 0 here but ChartKind.Block is 1, so converting between the two must go by
    /// name, not by casting.
    /// </summary>
    public enum BarKind
    {
        Block,
        Cylinder,
        RoundedBlock,
        Rectangle
    }

    /// <summary>
    /// The numbers rise in listing order, from NotSet 0 to LayoutCompleted 8, so any ordered
    /// comparison of states depends on keeping this order.
    /// </summary>
    internal enum BuildState
    {
        NotSet,
        Loading,
        AfterLoading,
        CreatingDataTree,
        DataTreeCreated,
        CreatingVisualTree,
        VisualTreeCreated,
        CustomDrawing,
        LayoutCompleted
    }

    internal enum ChartCategory
    {
        XYChart,
        Pie,
        Donut,
        Radar,
        Conflicting,
        Unknown
    }

    /// <summary>
    /// Pie, Pie2D, Donut and Donut2D sit between Bubble and Candlestick, so Candlestick is 14 here
    /// but 10 in XYChartKind, and Pie is 10 here but 0 in PieChartKind.
    /// </summary>
    public enum ChartKind
    {
        Auto,
        Block,
        Cylinder,
        RoundedBlock,
        Rectangle,
        Area,
        Area2D,
        Line,
        Marker,
        Bubble,
        Pie,
        Pie2D,
        Donut,
        Donut2D,
        Candlestick,
        OpenHighLowClose,
        None
    }

    public enum ChartLabelOrientation
    {
        Horizontal,
        Vertical,
        Downwards
    }

    public enum CompositionKind
    {
        SideBySide,
        Stacked,
        Stacked100,
        Merged
    }

    public enum DataDimensionKind
    {
        DateTime,
        String,
        Numeric,
        HierarchyNode
    }

    public enum DataPointAnimationKind
    {
        None,
        Default,
        Growing,
        Bouncing,
        Dropping,
        FadeIn,
        FadeOut
    }

    public enum DataPointState
    {
        Regular,
        Missing,
        Interpolated
    }

    /// <summary>
    /// An unset DateTimeLevel field defaults to Second, not None, because None is listed last.
    /// </summary>
    public enum DateTimeLevel
    {
        Second,
        Minute,
        Hour,
        Day,
        Month,
        Year,
        None
    }

    /// <summary>
    /// Dock lists Left, Right, Top, Bottom in the same order as AxisPosition, so the two share
    /// numbers 0 to 3.
    /// </summary>
    public enum Dock
    {
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>
    /// GridLineKind defaults to None, since None comes first.
    /// </summary>
    public enum GridLineKind
    {
        None,
        TickMarkNear,
        TickMark,
        FullLine
    }

    public enum LegendItemOrientation
    {
        Horizontal,
        Vertical
    }

    public enum LineDashStyle
    {
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot
    }

    /// <summary>
    /// Auto is listed last, so an unset LineKind is Polygon, not Auto.
    /// </summary>
    public enum LineKind
    {
        Polygon,
        Smooth,
        Step,
        Auto
    }

    public enum MissingPointHandlerKind
    {
        Auto,
        Ignore,
        Linear,
        Zero,
        Cubic,
        Custom
    }

    public enum PieChartKind
    {
        Pie,
        Pie2D,
        Donut,
        Donut2D
    }

    public enum PieDataPointAnnotationKind
    {
        InsideRadial,
        InsideCircular,
        InsideHorizontal,
        Outside,
        OutsideAligned
    }

    public enum ProportionMeasure
    {
        Height,
        Area,
        Volume
    }

    public enum RadarChartKind
    {
        Auto,
        Line,
        Area,
        Marker,
        None
    }

    public enum RadarXLabelOrientation
    {
        Circular,
        Horizontal,
        Radial
    }

    public enum ScalingType
    {
        ScaleByWidth,
        ScaleByHeight,
        ScaleByArea
    }

    public enum SelectionVisualHint
    {
        DashedLine,
        InvertedColor,
        None
    }

    public enum SwipeDirection
    {
        Horizontal,
        HorizontalBackwards,
        Vertical,
        VerticalDownwards
    }

    public enum TextureKind
    {
        None,
        Boomerang,
        BrushedMetal,
        Leather
    }

    public enum VerticalTextDirection
    {
        Downwards,
        Upwards
    }

    /// <summary>
    /// These names match ChartKind without the pie and donut members, so values from Candlestick on
    /// differ numerically between the two enums.
    /// </summary>
    public enum XYChartKind
    {
        Auto,
        Block,
        Cylinder,
        RoundedBlock,
        Rectangle,
        Area,
        Area2D,
        Line,
        Marker,
        Bubble,
        Candlestick,
        OpenHighLowClose,
        None
    }

    /// <summary>
    /// What a values strip shows for each cell: the value, its change from the previous one, or
    /// that change as a percent.
    /// </summary>
    public enum StripValueKind
    {
        Value,
        Delta,
        DeltaPercent
    }

    /// <summary>
    /// Markers of a micro line series: Auto shows them when the points are far enough apart.
    /// </summary>
    public enum MarkerVisibility
    {
        Auto,
        Visible,
        NotVisible
    }

    /// <summary>
    /// How a value between two mapped values gets its colour: Step takes the colour of the
    /// mapped value at or below it, Linear blends the two colours.
    /// </summary>
    public enum ValueToColorInterpolationMode
    {
        Step,
        Linear
    }
}
