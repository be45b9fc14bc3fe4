/*
 * Loads named colour palettes from XAML resource dictionaries packaged with the library and hands
 * out colour arrays per control category. GetPalette turns a name into a pack URI.
 * GetPaletteFromResource reads that dictionary and takes its "Palette" entry, and any failure
 * falls back to an empty Palette. Colour slots live in one private dictionary: strings supplied
 * from XAML are turned into ColorTable objects there and read back through the typed slot
 * properties. UpdateEffectivePalette decides which palette a control uses (its own, its nearest
 * palettized visual ancestor's, or the default) and pushes it down the visual subtree through
 * UpdatePaletteChildren.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Utils;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Media.Effects;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization
{
    /// <summary>
    /// Defines the color settings for Data Visualization controls.
    /// </summary>
    [TypeConverter(typeof(ComponentArt.Win.DataVisualization.PaletteConverter))]
    public class Palette
    {
        /// <summary>
        /// Used when GetPalette receives a null or empty name, and when UpdateEffectivePalette
        /// finds no palette on the control and no palettized ancestor.
        /// </summary>
        private const string DefaultPaletteName = "VibrantA";
        /// <summary>
        /// Keyed by the slot property name. SetDictionaryValue stores strings as ColorTable objects
        /// and keeps any other value as given; the typed getters return null for an entry that is
        /// not a ColorTable.
        /// </summary>
        Dictionary<string, object> _paletteDictionary = new Dictionary<string, object>();

        /// <summary>
        /// Creates an instance of the <see cref="Palette"/> class.
        /// </summary>
        public Palette() { }

        /// <summary>
        /// Gets a palette with the specified name.
        /// </summary>
        /// <param name="paletteName">Name of the palette (without the extension).</param>
        /// <returns>The loaded palette.</returns>
        public static Palette GetPalette(string paletteName)
        {
            // Null and "" are treated alike and both load the default palette.
            if (string.IsNullOrEmpty(paletteName))
                paletteName = DefaultPaletteName;

            // Example: "Breeze" becomes "Breeze.xaml", which is appended to the Palettes folder of
            // the library's component resources.
            string palettePath = paletteName + ".xaml";
            Palette palette = null;

            // attempt to access the palette from our resource stream
            Uri resourceUri = new Uri("pack://application:,,,/ComponentArt.Win.DataVisualization.Common;component/Palettes/" + palettePath);
            // A null result means the resource was missing or unusable. The empty fallback keeps a
            // null PaletteName, and the effective-palette update code treats an empty name as
            // always different, so such a palette is reapplied on every update.
            palette = Palette.GetPaletteFromResource(resourceUri);

            // if it failed, fall back to an empty palette
            if (palette == null)
                palette = new Palette();
            else
                palette.PaletteName = paletteName;


            // return the requested palette
            return palette;
        }

        /// <summary>
        /// Gets a palette by using the specified URI address to reference an externally defined palette.
        /// </summary>
        /// <param name="resourceUri">The URI of the external resource.</param>
        /// <returns>The loaded palette.</returns>
        public static Palette GetPaletteFromResource(Uri resourceUri)
        {
            // Every exception from locating or parsing the dictionary is swallowed and reported as
            // null, so callers only need a null check.
            try
            {
                ResourceDictionary rd = new ResourceDictionary();
                // Setting Source loads and parses the XAML at that URI at once. Errors surface
                // here and are caught below.
                rd.Source = resourceUri;
                // The dictionary must hold an entry keyed "Palette" of type Palette. A dictionary
                // with only other content yields null.
                if (rd.Count > 0 && rd["Palette"] is Palette)
                    return rd["Palette"] as Palette;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// A key that was never set returns null instead of throwing, which is what lets the slot
        /// getters report an unset slot as null.
        /// </summary>
        private object GetDictionaryValue(string key)
        {
            if (!_paletteDictionary.ContainsKey(key))
                return null;

            return _paletteDictionary[key];
        }

        /// <summary>
        /// XAML supplies each slot attribute as text through the property setters. A string is
        /// parsed into a ColorTable here, so the dictionary never holds a raw string.
        /// </summary>
        internal void SetDictionaryValue(string key, object value)
        {
            if (value is string)
                value = new ColorTable((string)value);

            // Setting the same slot twice keeps only the last value.
            if (_paletteDictionary.ContainsKey(key))
                _paletteDictionary[key] = value;
            else
                _paletteDictionary.Add(key, value);
        }

        /// <summary>
        /// Gets or sets the name of the palette.
        /// </summary>
        public string PaletteName { get; set; }

        #region Palette colors

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable ChartingDataPoints1
        {
            // Every slot property below follows this pattern. XAML text reaches the setter as a
            // ColorTable through ColorTableConverter, and the getter returns the stored ColorTable,
            // or null when the slot is unset.
            get { return GetDictionaryValue("ChartingDataPoints1") as ColorTable; }
            set { SetDictionaryValue("ChartingDataPoints1", value); }
        }

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable ChartingDataPoints2
        {
            get { return GetDictionaryValue("ChartingDataPoints2") as ColorTable; }
            set { SetDictionaryValue("ChartingDataPoints2", value); }
        }

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable ChartingDataPoints3
        {
            get { return GetDictionaryValue("ChartingDataPoints3") as ColorTable; }
            set { SetDictionaryValue("ChartingDataPoints3", value); }
        }

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable ChartingDataPoints4
        {
            get { return GetDictionaryValue("ChartingDataPoints4") as ColorTable; }
            set { SetDictionaryValue("ChartingDataPoints4", value); }
        }

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable ChartingDataPoints5
        {
            get { return GetDictionaryValue("ChartingDataPoints5") as ColorTable; }
            set { SetDictionaryValue("ChartingDataPoints5", value); }
        }

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable ChartingDataPoints6
        {
            get { return GetDictionaryValue("ChartingDataPoints6") as ColorTable; }
            set { SetDictionaryValue("ChartingDataPoints6", value); }
        }

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable ChartingDataPoints7
        {
            get { return GetDictionaryValue("ChartingDataPoints7") as ColorTable; }
            set { SetDictionaryValue("ChartingDataPoints7", value); }
        }

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable ChartingDataPoints8
        {
            get { return GetDictionaryValue("ChartingDataPoints8") as ColorTable; }
            set { SetDictionaryValue("ChartingDataPoints8", value); }
        }

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable ChartingDataPoints9
        {
            get { return GetDictionaryValue("ChartingDataPoints9") as ColorTable; }
            set { SetDictionaryValue("ChartingDataPoints9", value); }
        }

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable ChartingDataPoints10
        {
            get { return GetDictionaryValue("ChartingDataPoints10") as ColorTable; }
            set { SetDictionaryValue("ChartingDataPoints10", value); }
        }

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable ChartingDataPoints11
        {
            get { return GetDictionaryValue("ChartingDataPoints11") as ColorTable; }
            set { SetDictionaryValue("ChartingDataPoints11", value); }
        }

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable ChartingDataPoints12
        {
            get { return GetDictionaryValue("ChartingDataPoints12") as ColorTable; }
            set { SetDictionaryValue("ChartingDataPoints12", value); }
        }

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable GaugesStops
        {
            get { return GetDictionaryValue("GaugesStops") as ColorTable; }
            set { SetDictionaryValue("GaugesStops", value); }
        }

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable MappingStops
        {
            get { return GetDictionaryValue("MappingStops") as ColorTable; }
            set { SetDictionaryValue("MappingStops", value); }
        }

        /// <summary>
        /// Internal storage for the outputs for data points.
        /// </summary>
        public ColorTable GridViewAccent //data grid
        {
            get { return GetDictionaryValue("GridViewAccent") as ColorTable; }
            set { SetDictionaryValue("GridViewAccent", value); }
        }

        /// <summary>
        /// Read by GetColors when the control category is "Chrome".
        /// </summary>
        public ColorTable ChromeAccent
        {
            get { return GetDictionaryValue("ChromeAccent") as ColorTable; }
            set { SetDictionaryValue("ChromeAccent", value); }
        }
        #endregion

        /// <summary>
        /// Gets the colors for a given data visualization control.
        /// </summary>
        /// <param name="controlCategory">The name of the category of control to get the colors for.</param>
        /// <param name="paletteCategory">The name of the control that uses the colors.</param>
        /// <param name="numColors">The number of colors required by the control.</param>
        public Color[] GetColors(string controlCategory, string paletteCategory, int numColors)
        {
            // The result always has exactly numColors entries. Slots that cannot be filled keep
            // the default Color value. A negative count makes this allocation throw.
            Color[] colorsArr = new Color[numColors];

            // A count of zero returns an empty array without consulting any table.
            if(numColors > 0)
            {
                    // Category names are compared exactly and are case-sensitive. An unknown
                    // category returns the array with all default colours.
                    if (controlCategory == "Charting")
                    {
                        // For 1 to 12 colours, the slot numbered with the count is used; for
                        // example, 5 colours reads ChartingDataPoints5. The table is copied only
                        // when it holds exactly that many colours; otherwise the array stays
                        // default.
                        if (numColors <= 12 && numColors > 0)
                        {
                            //hard coded to check charting data points 1 through 12
                            ColorTable tempCDP = GetDictionaryValue("ChartingDataPoints" + numColors.ToString()) as ColorTable;

                            if (tempCDP != null && tempCDP.Count == numColors)
                            {
                                tempCDP.CopyTo(colorsArr, 0);
                            }
                        }
                        else
                        {
                            // Above 12 colours, the twelve-colour table is repeated cyclically
                            // rather than blended.
                            ColorTable tempCDP12 = ChartingDataPoints12;
                            if (tempCDP12 != null && tempCDP12.Count > 0)
                                CreateSimpleInterpolation(tempCDP12, colorsArr);
                        }
                    }
                    else if (controlCategory == "Mapping")
                    {
                        // Mapping, GridView, Chrome and Gauges each use one table and copy it only
                        // when its length equals numColors exactly. Any other length returns
                        // default colours.
                        if (MappingStops != null && MappingStops.Count == numColors)
                        {
                            MappingStops.CopyTo(colorsArr, 0);
                        }
                    }
                    else if (controlCategory == "GridView")
                    {
                        if (GridViewAccent != null && GridViewAccent.Count == numColors)
                        {
                            GridViewAccent.CopyTo(colorsArr, 0);
                        }
                    }
                    else if (controlCategory == "Chrome")
                    {
                        if (ChromeAccent != null && ChromeAccent.Count == numColors)
                        {
                            ChromeAccent.CopyTo(colorsArr, 0);
                        }
                    }
                    else if (controlCategory == "Gauges")
                    {
                        if (GaugesStops != null && GaugesStops.Count == numColors)
                        {
                            GaugesStops.CopyTo(colorsArr, 0);
                        }
                    }
            }

            return colorsArr;
        }

        /// <summary>
        /// Wraps around the source with a modulo. Example: with a 12-entry source and 14 targets,
        /// target[12] gets source[0] and target[13] gets source[1].
        /// </summary>
        void CreateSimpleInterpolation(ColorTable source, Color[] target)
        {
            for (int i = 0; i < target.Length; i++)
                target[i] = source[i % source.Count];
        }

        /// <summary>
        /// Updates the EffectivePalette property of the target control based on its current state.
        /// Used for internal purposes.
        /// </summary>
        /// <param name="control">The control to be updated.</param>
        public static void UpdateEffectivePalette(IPalettizable control)
        {
            // Precedence is the control's own Palette, then the nearest palettized ancestor's
            // EffectivePalette, then the default palette.
            Palette p = control.Palette;
            IPalettizable parentPalettizable = null;
            if (p == null)
            {
                // Find our parent, if we have one that is derived from IPalettizable
                // and use its palette.
                parentPalettizable = GetPalettizableParent(control);
                if (parentPalettizable != null)
                {
                    p = parentPalettizable.EffectivePalette;
                }
            }
            if (p == null)
            {
                // A palettized ancestor exists but has no effective palette yet. The control is
                // left unchanged rather than given the default, because the default is used only
                // when no palettized ancestor exists at all.
                if (parentPalettizable != null)
                {
                    // If our parent has an EffectivePalette, we originally set p to that.
                    // If p is still null here, we know the parent's EffectivePalette is null.
                    // Here we are saying we intentionally designed palettizable controls to walk
                    // up their UI tree to find their parent palettizable effective palettes.
                    // Apparently, we want to have UI trees disable this behavior by means of
                    // inserting REGULAR elements in their UI trees to cut it off.
                    return;
                }
                p = Palette.GetPalette(DefaultPaletteName);
            }
            // Palettes are compared by name, not by instance. A different object with the same
            // non-empty name counts as unchanged and is not reapplied.
            string pName = p.PaletteName;
            // An empty or null name always counts as a change, since names cannot tell such
            // palettes apart. The subtree is refreshed only when the effective palette is actually
            // replaced.
            if (control.EffectivePalette == null ||
               (control.EffectivePalette.PaletteName != pName) ||
               string.IsNullOrEmpty(pName))
            {
                control.EffectivePalette = p;
                UpdatePaletteChildren(control as DependencyObject, p);
            }
        }

        /// <summary>
        /// Returns the nearest visual ancestor implementing IPalettizable, or null when the root is
        /// reached. The control itself is never returned.
        /// </summary>
        private static IPalettizable GetPalettizableParent(IPalettizable control)
        {
            // The control must also be a DependencyObject in the visual tree for VisualTreeHelper
            // to walk its parents.
            DependencyObject parent = VisualTreeHelper.GetParent(control as DependencyObject);
            while (parent != null)
            {
                if (parent is IPalettizable)
                {
                    return (IPalettizable)parent;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// Depth-first walk over all visual descendants. Palettized children take their own palette
        /// or the inherited one. Descent stops below a child whose effective palette already has
        /// the same non-empty name.
        /// </summary>
        private static void UpdatePaletteChildren(DependencyObject control, Palette palette)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(control);
            // An element reporting no visual children may not have built its template yet.
            // UpdateLayout forces that, so the children exist to be walked.
            if (childCount == 0 && control is UIElement)
            {
                ((UIElement)control).UpdateLayout();
                childCount = VisualTreeHelper.GetChildrenCount(control);
            }
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(control, i);
                if (child is IPalettizable)
                {
                    IPalettizable palettizable = (IPalettizable)child;
                    Palette p = palettizable.Palette;
                    if (p == null)
                        p = palette;
                    string pName = p.PaletteName;
                    if (palettizable.EffectivePalette == null ||
                       (palettizable.EffectivePalette.PaletteName != pName) ||
                       string.IsNullOrEmpty(pName))
                    {
                        palettizable.EffectivePalette = p;
                        UpdatePaletteChildren(child, p);
                    }
                }
                else
                {
                    // Non-palettized elements are passed through with the inherited palette, so
                    // palettized controls nested under plain elements still receive it.
                    UpdatePaletteChildren(child, palette);
                }
            }
        }

        /// <summary>
        /// Gets the names of the available palettes.
        /// </summary>
        /// <returns>Array of palette names.</returns>
        public static string[] GetPaletteNames()
        {
            // The array is built anew on every call, so a caller may modify the returned array
            // freely. GetPalette does not check names against this list.
            string[] paletteNames =
            {
                "Atlantic",
                "Breeze",
                "ComponentArt",
                "Deep",
                "Earth",
                "Evergreen",
                "Heatwave",
                "Montreal",
                "Pastel",
                "Renaissance",
                "SharePoint",
                "Study",
                "VibrantA",
                "VibrantB",
                "VibrantC"
            };
            return paletteNames;
        }
    }
}
