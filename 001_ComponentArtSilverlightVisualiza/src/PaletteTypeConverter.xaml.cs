/*
 * Palette holds the colors and brushes a chart draws with: two cycling color tables, plus brushes
 * for axes, grid lines, plane backgrounds, strips and financial points, with defaults set in the
 * constructor. Predefined palettes are loaded once into a static collection by
 * Chart.GetPredefinedPalettes and fetched by name. ColorTableConverter turns a comma-separated
 * string from XAML into a ColorTable. ColorTable wraps indexes on read, so any series number maps
 * to a color.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Globalization;


namespace ComponentArt.Silverlight.Visualization.Charting
{
    [TypeConverter(typeof(PaletteTypeConverter))]
    public class Palette : Control, INamedObject
    {
        /// <summary>
        /// Filled once, when the Palette type is first used.
        /// </summary>
        static PaletteCollection palettes = Chart.GetPredefinedPalettes();

        public static Palette Predefined(string paletteName)
        {
            return palettes[paletteName];
        }

        public Palette()
            : base()
        {
            // Both tables start empty, so colors must be added before PrimaryColor or
            // SecondaryColor is called.
            PrimaryColors = new ColorTable();
            SecondaryColors = new ColorTable();
            SetDefaults();
        }

        public string Id { get; set; }

        public ColorTable PrimaryColors { get; set; }

        public ColorTable SecondaryColors { get; set; }

        internal Color PrimaryColor(int i)
        {
            // Wraps the index so colors repeat: with 3 colors, i 7 reads entry 1. An empty table
            // throws DivideByZeroException, and a negative i leaves a negative remainder that is
            // out of range.
            return PrimaryColors[i % PrimaryColors.Count];
        }

        internal Color SecondaryColor(int i)
        {
            return SecondaryColors[i % SecondaryColors.Count];
        }

        #region Brushes

        // Horizontal axis line
        public Brush HorizontalCoordinateLineBrush { get; set; }

        // Horizontal axis minor grid lines
        public Brush HorizontalMinorCoordinateLineBrush { get; set; }

        // Vertical axis line
        public Brush VerticalCoordinateLineBrush { get; set; }

        // Vertical axis minor grid lines
        public Brush VerticalMinorCoordinateLineBrush { get; set; }

        // XY plane background 
        public Brush XYPlaneBackgroundBrush { get; set; }

        // XZ plane background
        public Brush XZPlaneBackgroundBrush { get; set; }

        // Border of the rectangular field bounded by X and Y axes
        public Brush CoordinatePlaneFrameBrush { get; set; }

        // Brush of the annotation text on axes.
        public Brush AxisAnnotationFontBrush { get; set; }

        // Horizontal strips brush
        public Brush PrimaryHorizontalStripBrush { get; set; }
        /// <summary>
        /// SetDefaults does not assign this, so it is null until it is set.
        /// </summary>
        public Brush SecondaryHorizontalStripBrush { get; set; }

        // Vertical strips brush
        public Brush PrimaryVerticalStripBrush { get; set; }
        /// <summary>
        /// Also left null by SetDefaults.
        /// </summary>
        public Brush SecondaryVerticalStripBrush { get; set; }

        // Financial point frame
        public Brush FinancialPointStrokeBrush { get; set; }

        #endregion

        public Color CandlestickDownColor { get; set; }
        public Color CandlestickUpColor { get; set; }

        private void SetDefaults()
        {
            // Different brushes:

            HorizontalCoordinateLineBrush = new SolidColorBrush(GetColor(0x80808080));
            HorizontalMinorCoordinateLineBrush = new SolidColorBrush(GetColor(0x40808080));
            VerticalCoordinateLineBrush = new SolidColorBrush(GetColor(0x80808080));
            VerticalMinorCoordinateLineBrush = new SolidColorBrush(GetColor(0x40808080));
            CoordinatePlaneFrameBrush = new SolidColorBrush(GetColor(0xC0000000));
            AxisAnnotationFontBrush = new SolidColorBrush(GetColor(0xc0000000));
            PrimaryHorizontalStripBrush = new SolidColorBrush(GetColor(0x40c0c0c0));
            PrimaryVerticalStripBrush = new SolidColorBrush(GetColor(0x00000000));
            FinancialPointStrokeBrush = new SolidColorBrush(GetColor(0xC0808080));
            CandlestickDownColor = GetColor(0xffc00000);
            CandlestickUpColor = GetColor(0xff00c000);


            // StartPoint and EndPoint are relative to the filled area's bounds. This gradient
            // therefore runs down the top 15% of the height, and the last stop's color continues
            // below that.
            GradientStopCollection gsc = new GradientStopCollection();
            gsc.Add(new GradientStop() { Color = GetColor(0x20808080), Offset = 0 });
            gsc.Add(new GradientStop() { Color = GetColor(0x00808080), Offset = 1 });
            XYPlaneBackgroundBrush = new LinearGradientBrush(gsc, 0) { StartPoint = new Point(0.5, 0), EndPoint = new Point(0.5, 0.15) };

            gsc = new GradientStopCollection();
            gsc.Add(new GradientStop() { Color = GetColor(0x10000000), Offset = 0 });
            gsc.Add(new GradientStop() { Color = GetColor(0x10ffffff), Offset = 1 });
            // Same layout, spread over the top half of the height.
            XZPlaneBackgroundBrush = new LinearGradientBrush(gsc, 0) { StartPoint = new Point(0.5, 0), EndPoint = new Point(0.5, 0.5) };
        }

        /// <summary>
        /// Splits a 32-bit ARGB value into bytes, top byte first: 0x11223344 gives alpha 0x11, red
        /// 0x22, green 0x33 and blue 0x44.
        /// </summary>
        private Color GetColor(uint argb)
        {
            try
            {
                byte a = (byte)((argb >> 24) & 0xff);
                byte r = (byte)((argb >> 16) & 0xff);
                byte g = (byte)((argb >> 8) & 0xff);
                byte b = (byte)(argb & 0xff);
                return Color.FromArgb(a, r, g, b);
            }
            catch { }
            return Colors.Transparent;
        }
    }

    public class ColorTableConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Only defers to the base converter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value.GetType() == typeof(string))
            {
                string s = (string)value;
                // Each comma-separated piece, untrimmed, becomes one color through
                // Utils.ColorFromString, in order; a string with no commas gives a one-color
                // table.
                string[] strings = s.Split(new char[] { ',' });
                ColorTable ct = new ColorTable();
                for (int i = 0; i < strings.Length; i++)
                    ct.Add(Utils.ColorFromString(strings[i]));
                return ct;
            }
            // Inputs that are not strings go to the base converter.
            return base.ConvertFrom(context, culture, value);
        }
    }

    [TypeConverter(typeof(ColorTableConverter))]
    public class ColorTable
    {
        List<Color> colors = new List<Color>();
        public ColorTable() : base() { }
        public void Add(Color color)
        {
            colors.Add(color);
        }

        public Color this[int index]
        {
            // Reads wrap, so index 5 on a 3-color table returns entry 2; an empty table throws
            // DivideByZeroException.
            get { return colors[index % Count]; }
            // Writes do not wrap, so the index must already be below Count.
            set { colors[index] = value; }
        }

        public int Count
        {
            get { return colors.Count; }
        }
    }

    public class PaletteCollection : NamedObjectList<Palette>
    {
        public PaletteCollection() : base() { }
    }
}
