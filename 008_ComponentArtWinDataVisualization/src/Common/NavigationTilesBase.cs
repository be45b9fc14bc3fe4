/*
 * Holds the shared selection and styling logic for preset tile controls. Subclasses turn each
 * entry of the items source into a DashboardTile, tag it with the entry's key and register it in
 * DtItems; this class unchecks every registered tile and then checks at most one, the tile
 * matching PresetValue. A tile click goes through dt_Click, which assigns PresetValue under the
 * _presetValueChanging flag, rechecks the tiles and then raises PresetChanged. Theme, variant,
 * palette and items-source changes call the virtual TryUpdateItems, whose overrides bind the real
 * items source only while no tile exists. Theme and effective palette are first applied when the
 * control loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using ComponentArt.Win.DataVisualization.Data;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Common
{
    public abstract class NavigationTilesBase : ItemsControl, IThemable, IPalettizable
    {
        /// <summary>
        /// Set on the first Loaded event and never cleared. The theme callbacks call
        /// Theming.UpdateTheme only once it is true.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Maps each tile's Tag, which is its preset key, to the tile. Subclasses fill it while
        /// preparing containers, and it is used for selection lookups and as the emptiness test in
        /// TryUpdateItems. A later tile with the same key replaces the earlier entry, and nothing
        /// here removes entries.
        /// </summary>
        internal Dictionary<string, DashboardTile> DtItems = new Dictionary<string, DashboardTile>();
        /// <summary>
        /// Set just before dt_Click assigns PresetValue, so the property callback knows the change
        /// came from a click. The callback then clears the flag and skips its own bookkeeping.
        /// </summary>
        internal bool _presetValueChanging;
        /// <summary>
        /// Holds the last non-empty PresetValue set other than by a click. A tile whose key equals
        /// it starts checked when it is prepared, which covers a PresetValue given before the tiles
        /// exist.
        /// </summary>
        internal string _initialPresetValue;

        public NavigationTilesBase()
            : base()
        {
            this.Loaded += new RoutedEventHandler(NavigationTilesBase_Loaded);
        }

        /// <summary>
        /// Theme changes made before load are not applied by the theme callbacks, so they take
        /// effect here together with the effective palette.
        /// </summary>
        private void NavigationTilesBase_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded = true;
            this.UpdateEffectivePalette();
            this.UpdateTheme();
        }

        #region PresetValue event

        /// <summary>
        /// Click handler that subclasses attach to every tile; the tile's Tag holds its preset key.
        /// </summary>
        internal void dt_Click(object sender, RoutedEventArgs e)
        {
            String presetValue = ((DashboardTile)sender).Tag.ToString();
            // The update is queued with BeginInvoke, so it runs after the current click handling
            // has returned rather than inside it.
            Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // This must be set before PresetValue is assigned. The property callback
                        // then treats the change as click-driven, resets the flag, and leaves both
                        // _initialPresetValue and the tile states alone.
                        _presetValueChanging = true;
                        PresetValue = presetValue;
                        _presetValueChanging = false;
                        SelectPreset(presetValue);
                        // SelectedItem is read here, after SelectPreset above, so handlers
                        // receive the clicked tile.
                        OnPresetChanged(new NavigationTileEventArgs() { PresetValue = presetValue, DashboardTile = SelectedItem });
                    }));
        }

        /// <summary>
        /// Returns the DashboardTile that is selected
        /// </summary>
        public DashboardTile SelectedItem
        {
            // Returns the first registered tile whose IsChecked equals true, or null when no tile
            // does.
            get
            {
                foreach (DashboardTile dt in DtItems.Values)
                {
                    if (dt.IsChecked == true)
                    {
                        return dt;
                    }
                }
                return null;
            }
        }

        public delegate void PresetChangedEventHandler(object sender, NavigationTileEventArgs ntea);
        public event PresetChangedEventHandler PresetChanged;

        /// <summary>
        /// Raises PresetChanged with this control as sender and does nothing when no handler is
        /// attached. Subclasses can override it.
        /// </summary>
        internal virtual void OnPresetChanged(NavigationTileEventArgs ntea)
        {
            if (this.PresetChanged != null)
            {
                this.PresetChanged(this, ntea);
            }
        }

        /// <summary>
        /// Every tile is unchecked first, and then the tile keyed by the current PresetValue is
        /// checked if it exists. A value with no matching tile therefore leaves nothing selected.
        /// </summary>
        internal void SelectPreset()
        {
            if (DtItems != null)
            {
                DeselectAll();

                if (PresetValue != null && DtItems.ContainsKey(PresetValue))
                {
                    DtItems[PresetValue].IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Same as the parameterless overload, but it uses the given key instead of PresetValue.
        /// dt_Click calls it after a click.
        /// </summary>
        internal void SelectPreset(String value)
        {
            if (DtItems != null)
            {
                DeselectAll();

                if (DtItems.ContainsKey(value))
                {
                    DtItems[value].IsChecked = true;
                }
            }
        }

        private void DeselectAll()
        {
            foreach (DashboardTile dt in DtItems.Values)
            {
                dt.IsChecked = false;
            }
        }

        /// <summary>
        /// Goes through the PresetValue property, so it follows the non-click path: the value is
        /// recorded for tiles created later and the existing tiles are rechecked.
        /// </summary>
        public void SetPreset(string presetValue)
        {
            this.PresetValue = presetValue;
        }

        #endregion Preset Value event

        /// <summary>
        /// Called after items-source, theme and palette changes, and after data changes in
        /// subclasses. The base version does nothing; overrides decide when to bind the real items
        /// source.
        /// </summary>
        internal virtual void TryUpdateItems() { }

        #region ItemsSource
        /// <summary>
        /// Hides ItemsControl.ItemsSource behind a ResourceDictionary-typed property. Setting it
        /// does not by itself generate tiles, because the inherited items source is assigned only
        /// through SetItemsSource.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(ResourceDictionary), typeof(NavigationTilesBase), new PropertyMetadata(null, OnItemsSourcePropertyChanged));
        /// <summary>
        /// This is the only route to the inherited ItemsControl.ItemsSource; once it is set, each
        /// dictionary entry becomes one tile.
        /// </summary>
        internal void SetItemsSource(ResourceDictionary rd)
        {
            base.ItemsSource = rd;
        }
        public new ResourceDictionary ItemsSource
        {
            get { return GetValue(ItemsSourceProperty) as ResourceDictionary; }
            set { SetValue(ItemsSourceProperty, value); }
        }
        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavigationTilesBase st = d as NavigationTilesBase;
            ResourceDictionary newSeries = e.NewValue as ResourceDictionary;
            if (!DesignMode.Active)
            {
                // TryUpdateItems is queued through DispatcherQueue.Current instead of being run at
                // once. In design mode, tiles are never bound from this callback.
                DispatcherQueue.Current.QueueMethod(new DispatcherQueue.QueuedMethod(st.TryUpdateItems));
            }
        }
        #endregion

        #region PresetValue
        /// <summary>
        /// Gets or sets the PresetValue.  The PresetValue will determine which <c>DashboardTile</c> is selected.
        /// For example if <c>PresetValue</c> is set to 1W, the <c>DashboardTile</c> with the Tag property set to 1W
        /// will be selected.
        /// </summary>
        /// <value>
        /// The PresetValue.
        /// </value>
        public static readonly DependencyProperty PresetValueProperty =
            DependencyProperty.Register("PresetValue", typeof(String), typeof(NavigationTilesBase), new PropertyMetadata("", OnPresetValuePropertyChanged));
        public String PresetValue
        {
            get { return GetValue(PresetValueProperty) as String; }
            set { SetValue(PresetValueProperty, value); }
        }
        /// <summary>
        /// Example: PresetValue is set to 1W from code before the tiles exist. 1W is stored in
        /// _initialPresetValue, SelectPreset finds no tile, and the 1W tile is checked later as it
        /// is prepared. Setting an empty string keeps the stored initial value but unchecks every
        /// tile. A change made by dt_Click only clears _presetValueChanging.
        /// </summary>
        private static void OnPresetValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavigationTilesBase st = d as NavigationTilesBase;
            string newValue = e.NewValue as string;
            if (!st._presetValueChanging)
            {
                if (!string.IsNullOrEmpty(newValue))
                {
                    st._initialPresetValue = newValue;
                }              
                st.SelectPreset();
            }
            else
            {
                st._presetValueChanging = false;
            }
        }
        #endregion

        #region ItemHeight

        /// <summary>
        /// Copied into each tile's Height when its container is created; the default is 100.
        /// </summary>
        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register("ItemHeight", typeof(double), typeof(NavigationTilesBase), new PropertyMetadata(100.0, OnItemHeightPropertyChanged));

        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        private static void OnItemHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion ItemHeight

        #region ItemWidth

        /// <summary>
        /// Copied into each tile's Width when its container is created; the default is 100.
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register("ItemWidth", typeof(double), typeof(NavigationTilesBase), new PropertyMetadata(100.0, OnItemWidthPropertyChanged));

        public double ItemWidth
        {
            get { return (double)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        private static void OnItemWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion ItemWidth

        #region AccentBrush

        /// <summary>
        /// Starts as a fixed opaque brush. It is replaced by the first ChromeAccent colour whenever
        /// the effective palette changes to one that has such a colour.
        /// </summary>
        public static readonly DependencyProperty AccentBrushProperty =
            DependencyProperty.Register("AccentBrush", typeof(Brush), typeof(NavigationTilesBase), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 221, 52, 9)), OnAccentBrushChanged));

        public Brush AccentBrush
        {
            get { return (Brush)GetValue(AccentBrushProperty); }
            set { SetValue(AccentBrushProperty, value); }
        }

        private static void OnAccentBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            NavigationTilesBase tiles = (NavigationTilesBase)o;
            tiles.OnAccentBrushChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }

        private void OnAccentBrushChanged(Brush oldValue, Brush newValue)
        {

        }

        #endregion AccentBrush

        #region Theme

        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(string), typeof(NavigationTilesBase), new PropertyMetadata(null, OnThemePropertyChanged));

        public string Theme
        {
            get { return GetValue(ThemeProperty) as string; }
            set { SetValue(ThemeProperty, value); }
        }

        public static readonly DependencyProperty EffectiveThemeProperty =
            DependencyProperty.Register("EffectiveTheme", typeof(string), typeof(NavigationTilesBase), new PropertyMetadata(null, OnEffectiveThemeChanged));

        public string EffectiveTheme
        {
            get { return (string)GetValue(EffectiveThemeProperty); }
            set { SetValue(EffectiveThemeProperty, value); }
        }

        private static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            NavigationTilesBase tiles = (NavigationTilesBase)o;
            tiles.OnEffectiveThemeChanged((string)e.OldValue, (string)e.NewValue);
        }
        private void OnEffectiveThemeChanged(string oldValue, string newValue)
        {

        }

        public static readonly DependencyProperty ThemeVariantProperty =
            DependencyProperty.Register("ThemeVariant", typeof(ThemeVariant), typeof(NavigationTilesBase), new PropertyMetadata(ThemeVariant.Inherit, OnThemeVariantPropertyChanged));

        public ThemeVariant ThemeVariant
        {
            get { return (ThemeVariant)GetValue(ThemeVariantProperty); }
            set { SetValue(ThemeVariantProperty, value); }
        }

        public static readonly DependencyProperty EffectiveThemeVariantProperty =
            DependencyProperty.Register("EffectiveThemeVariant", typeof(ThemeVariant), typeof(NavigationTilesBase), new PropertyMetadata(ThemeVariant.Inherit, OnEffectiveThemeVariantChanged));

        public ThemeVariant EffectiveThemeVariant
        {
            get { return (ThemeVariant)GetValue(EffectiveThemeVariantProperty); }
            set { SetValue(EffectiveThemeVariantProperty, value); }
        }

        private static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            NavigationTilesBase tiles = (NavigationTilesBase)o;
            tiles.OnEffectiveThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }

        private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {
        }

        /// <summary>
        /// Applies the theme through Theming.UpdateTheme only after load, because the Loaded
        /// handler covers earlier changes. It then calls TryUpdateItems directly rather than
        /// queuing it as the ItemsSource callback does.
        /// </summary>
        private static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavigationTilesBase st = d as NavigationTilesBase;
            if (st != null)
            {
                if (st.isLoaded)
                {
                    Theming.UpdateTheme(st);
                }
                if (!DesignMode.Active)
                {
                    st.TryUpdateItems();
                }
            }
        }
        /// <summary>
        /// Same steps as the Theme callback, applied to the variant.
        /// </summary>
        private static void OnThemeVariantPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavigationTilesBase st = d as NavigationTilesBase;
            if (st != null)
            {
                if (st.isLoaded)
                {
                    Theming.UpdateTheme(st);
                }
                if (!DesignMode.Active)
                {
                    st.TryUpdateItems();
                }
            }
        }
        #endregion Theme

        #region Palette

        public static readonly DependencyProperty EffectivePaletteProperty =
            DependencyProperty.Register("EffectivePalette", typeof(Palette), typeof(NavigationTilesBase), new PropertyMetadata(null, OnEffectivePalettePropertyChanged));

        public Palette EffectivePalette
        {
            get { return GetValue(EffectivePaletteProperty) as Palette; }
            set { SetValue(EffectivePaletteProperty, value); }
        }

        public static readonly DependencyProperty PaletteProperty =
            DependencyProperty.Register("Palette", typeof(Palette), typeof(NavigationTilesBase), new PropertyMetadata(null, OnPalettePropertyChanged));

        public Palette Palette
        {
            get { return GetValue(PaletteProperty) as Palette; }
            set { SetValue(PaletteProperty, value); }
        }

        private static void OnEffectivePalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavigationTilesBase st = d as NavigationTilesBase;
            if (st != null)
            {
                // An effective palette that is null, or that has no ChromeAccent colours, leaves
                // AccentBrush unchanged.
                if (st.EffectivePalette != null && st.EffectivePalette.ChromeAccent.Count > 0)
                {
                    st.AccentBrush = new SolidColorBrush(st.EffectivePalette.ChromeAccent[0]);
                }
            }
        }
        /// <summary>
        /// Recomputes EffectivePalette from Palette. Any resulting EffectivePalette change passes
        /// through the callback above and may reset AccentBrush.
        /// </summary>
        private static void OnPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavigationTilesBase st = d as NavigationTilesBase;
            if (st != null)
            {
                Palette.UpdateEffectivePalette(st);

                if (!DesignMode.Active)
                {
                    st.TryUpdateItems();
                }
            }
        }

        #endregion
    }
}
