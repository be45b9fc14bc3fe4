/*
 * Supplies chart colors and appearance settings. Series colors come from a named Palette: whenever
 * the palette or the color count changes, a fresh table of that many colors is fetched and shared
 * as both the primary and the secondary table. Index lookups wrap around that table. Axis, grid,
 * plane, stripe and candlestick settings are pass-through properties over a ChartAppearance. Its
 * PropertyChanged events are re-raised from the palette under the same property name, so listeners
 * need watch only the palette; the subscription follows the Appearance property and is dropped by
 * Dispose.
 */
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Charting;
using ComponentArt.Win.DataVisualization.Utils;

using System;
using System.Linq;
using System.Windows.Media;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Holds a predefined set of colors and appearance settings for use in charts.
    /// </summary>
    public class ChartPalette : Control, INamedObject, IAxisAnnotationPalette, ICoordinateSystemPalette, IDisposable, INotifyPropertyChanged
    {
        Palette palette;
        ChartAppearance appearance;
        /// <summary>
        /// Number of series colors fetched from the palette; changing it refetches the tables.
        /// </summary>
        int numberOfColors = 12;

        public ChartPalette()
        {
            appearance = new ChartAppearance();
            Appearance.PropertyChanged += new PropertyChangedEventHandler(Appearance_PropertyChanged);
            // These empty tables are replaced at once, because assigning DataPointsPalette runs
            // RefreshColorArray, which fetches 12 colors from the "Earth" palette.
            PrimaryColors = new ColorTable();
            SecondaryColors = new ColorTable();
            DataPointsPalette = Palette.GetPalette("Earth");
        }

        /// <summary>
        /// Re-raises each appearance change with the palette as sender and the property name
        /// unchanged.
        /// </summary>
        void Appearance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Only detaches the appearance handler; nothing else is released.
        /// </summary>
        public void Dispose()
        {
            if (appearance != null)
            {
                appearance.PropertyChanged -= new PropertyChangedEventHandler(Appearance_PropertyChanged);
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public Palette DataPointsPalette
        {
            get
            {
                return palette;
            }
            set
            {
                // Assigning the palette refetches the color tables; a null palette leaves the
                // current tables as they were.
                this.palette = value;
                RefreshColorArray();
            }
        }

        public int NumberOfColors
        {
            get
            {
                return numberOfColors;
            }
            set
            {
                // The value is passed unchanged to GetColors by the refresh.
                numberOfColors = value;
                RefreshColorArray();
            }
        }
        
        
        public string Id { get; set; }
        
        /// <summary>
        /// RefreshColorArray replaces this whole table, so a table assigned or filled here lasts
        /// only until the palette or color count next changes.
        /// </summary>
        public ColorTable PrimaryColors { get; set; }

        public ColorTable SecondaryColors { get; set; }

        internal Color PrimaryColor(int i)
        {
            // Wraps the index around the table after raising negatives to 0: with 12 colors, index
            // 13 gives entry 1 and index -3 gives entry 0. Assumes the table is not empty.
            return PrimaryColors[Math.Max(i, 0) % PrimaryColors.Count];
        }

        internal Color SecondaryColor(int i)
        {
            // Wraps by modulo over SecondaryColors; after a refresh this is the same instance as
            // PrimaryColors, so both give the same color for the same index.
            return SecondaryColors[i % SecondaryColors.Count];
        }

        public ChartAppearance Appearance
        {
            get
            {
                return appearance;
            }
            set
            {
                // Moves the change subscription from the old appearance to the new one, so only
                // the current appearance's events reach PropertyChanged. Null is allowed, but the
                // forwarding properties below then have nothing to read.
                if (appearance != null)
                {
                    appearance.PropertyChanged -= new PropertyChangedEventHandler(Appearance_PropertyChanged);
                }
                appearance = value;
                if (appearance != null)
                {
                    appearance.PropertyChanged += new PropertyChangedEventHandler(Appearance_PropertyChanged);
                }
            }
        }

        #region IAxisAnnotationPalette Members

        /// <summary>
        /// Like every property in this region, this one keeps no state of its own: reads and writes
        /// go to Appearance, and any change notice comes back through Appearance_PropertyChanged.
        /// </summary>
        public Brush HorizontalCoordinateLineBrush
        {
            get
            {
                return Appearance.HorizontalCoordinateLineBrush;
            }
            set
            {
                Appearance.HorizontalCoordinateLineBrush = value;
            }
        }

        public Brush HorizontalMinorCoordinateLineBrush
        {
            get
            {
                return Appearance.HorizontalMinorCoordinateLineBrush;
            }
            set
            {
                Appearance.HorizontalMinorCoordinateLineBrush = value;
            }
        }

        public Brush VerticalCoordinateLineBrush
        {
            get
            {
                return Appearance.VerticalCoordinateLineBrush;
            }
            set
            {
                Appearance.VerticalCoordinateLineBrush = value;
            }
        }

        public Brush VerticalMinorCoordinateLineBrush
        {
            get
            {
                return Appearance.VerticalMinorCoordinateLineBrush;
            }
            set
            {
                Appearance.VerticalMinorCoordinateLineBrush = value;
            }
        }

        public Brush XYPlaneBackgroundBrush
        {
            get
            {
                return Appearance.XYPlaneBackgroundBrush;
            }
            set
            {
                Appearance.XYPlaneBackgroundBrush = value;
            }
        }

        public Brush XZPlaneBackgroundBrush
        {
            get
            {
                return Appearance.XZPlaneBackgroundBrush;
            }
            set
            {
                Appearance.XZPlaneBackgroundBrush = value;
            }
        }

        public Brush CoordinatePlaneFrameBrush
        {
            get
            {
                return Appearance.CoordinatePlaneFrameBrush;
            }
            set
            {
                Appearance.CoordinatePlaneFrameBrush = value;
            }
        }

        public Brush AxisAnnotationFontBrush
        {
            get
            {
                return Appearance.AxisAnnotationFontBrush;
            }
            set
            {
                Appearance.AxisAnnotationFontBrush = value;
            }
        }

        public Brush PrimaryHorizontalStripeBrush
        {
            get
            {
                return Appearance.PrimaryHorizontalStripeBrush;
            }
            set
            {
                Appearance.PrimaryHorizontalStripeBrush = value;
            }
        }

        public Brush SecondaryHorizontalStripeBrush
        {
            get
            {
                return Appearance.SecondaryHorizontalStripeBrush;
            }
            set
            {
                Appearance.SecondaryHorizontalStripeBrush = value;
            }
        }

        public Brush PrimaryVerticalStripeBrush
        {
            get
            {
                return Appearance.PrimaryVerticalStripeBrush;
            }
            set
            {
                Appearance.PrimaryVerticalStripeBrush = value;
            }
        }

        public Brush SecondaryVerticalStripeBrush
        {
            get
            {
                return Appearance.SecondaryVerticalStripeBrush;
            }
            set
            {
                Appearance.SecondaryVerticalStripeBrush = value;
            }
        }

        public Brush FinancialPointStrokeBrush
        {
            get
            {
                return Appearance.FinancialPointStrokeBrush;
            }
            set
            {
                Appearance.FinancialPointStrokeBrush = value;
            }
        }

        public Color CandlestickDownColor
        {
            get
            {
                return (Color)Appearance.CandlestickDownColor;
            }
            set
            {
                Appearance.CandlestickDownColor = value;
            }
        }

        public Color CandlestickUpColor
        {
            get
            {
                return (Color)Appearance.CandlestickUpColor;
            }
            set
            {
                Appearance.CandlestickUpColor = value;
            }
        }

        #endregion

        void RefreshColorArray()
        {
            if (DataPointsPalette != null)
            {
                // Fetches NumberOfColors colors for the "Charting"/"DataPoints" pair and copies
                // them into a new table rather than editing the old one, so a table handed out
                // earlier is left unchanged.
                Color[] c = DataPointsPalette.GetColors("Charting", "DataPoints", NumberOfColors);
                PrimaryColors = new ColorTable();
                for (int i = 0; i < c.Length; i++)
                {
                    PrimaryColors.Add(c[i]);
                }
                // Secondary shares the primary instance, so anything set on SecondaryColors before
                // is dropped.
                SecondaryColors = PrimaryColors;
            }
        }

        internal Color GetColor(int index, int paletteSize)
        {
            // Uses the cached table when paletteSize is not positive or matches NumberOfColors;
            // otherwise it fetches paletteSize colors from DataPointsPalette on every call, which
            // must then be set. For example, with 12 cached colors, GetColor(7, 5) asks for 5
            // colors and returns the one at 7 % 5 = 2, while GetColor(7, 12) returns cached entry
            // 7.
            if (paletteSize <= 0 || paletteSize == NumberOfColors)
            {
                return PrimaryColors[index % PrimaryColors.Count];
            }
            Color[] c = DataPointsPalette.GetColors("Charting", "DataPoints", paletteSize);
            return c[index % c.Length];
        }
    }
}
