/*
 * Generates one plain tile for each preset in the items source. The caller can give any preset its
 * own tile content through AllPresetDataContexts, and the preset's display name is used otherwise.
 * Tiles are registered by key in DtItems and wired to the base click handling, and
 * NavigationTileEventArgs carries the chosen key and tile to PresetChanged handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Passed to PresetChanged with the clicked preset key and the tile that was checked when the
    /// event was raised, which can be null.
    /// </summary>
    public class NavigationTileEventArgs
    {
        public String PresetValue { get; set; }
        public DashboardTile DashboardTile { get; set; }
    }

    public class NavigationTiles : NavigationTilesBase
    {
        static NavigationTiles()
        {
            //Override
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationTiles), new FrameworkPropertyMetadata(typeof(NavigationTiles)));
        }

        public NavigationTiles()
            : base()
        {

        }

        /// <summary>
        /// Example: with AllPresetDataContexts holding 1W mapped to some object, key 1W yields that
        /// object. Key 1M, if absent from the map or mapped to null, yields the preset's
        /// DisplayName, as does any key when the map itself is null.
        /// </summary>
        private object GetPresetContext(TimeRangePreset preset, string key)
        {
            object dataContext = preset.DisplayName;
            if (AllPresetDataContexts != null)
            {
                object presetContext;
                dataContext = !AllPresetDataContexts.TryGetValue(key, out presetContext) || presetContext == null
                            ? preset.DisplayName
                            : presetContext;
            }
            return dataContext;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DashboardTile()
            {
                Margin = Padding,
                ContentTemplate = ItemTemplate,
                Width = ItemWidth,
                Height = ItemHeight,
                Theme = Theme,
                ThemeVariant = ThemeVariant,
                Palette = EffectivePalette
            };
        }

        /// <summary>
        /// Items are read as key/value pairs of preset key and TimeRangePreset. A tile matching the
        /// stored initial preset starts checked, and registering it in DtItems stops TryUpdateItems
        /// from binding again.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            System.Collections.DictionaryEntry kvp = (System.Collections.DictionaryEntry)item;
            DashboardTile dt = (DashboardTile)element;
            dt.Tag = kvp.Key as string;

            if ((string)dt.Tag == _initialPresetValue)
            {
                dt.IsChecked = true;
            }

            dt.Click += new RoutedEventHandler(dt_Click);
            DtItems[(string)dt.Tag] = dt;

            base.PrepareContainerForItemOverride(dt, GetPresetContext(kvp.Value as TimeRangePreset, kvp.Key as string));
        }


        /// <summary>
        /// Read only while a tile is being prepared. Its change callback calls TryUpdateItems,
        /// which binds the items source only while no tile exists.
        /// </summary>
        public Dictionary<string, object> AllPresetDataContexts
        {
            get { return GetValue(AllPresetDataContextsProperty) as Dictionary<string, object>; }
            set { SetValue(AllPresetDataContextsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for AllPresetDataContexts.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AllPresetDataContextsProperty =
            DependencyProperty.Register("AllPresetDataContexts", typeof(Dictionary<string, object>), typeof(NavigationTiles), new PropertyMetadata(null, OnAllPresetDataContextsPropertyChanged));

        private static void OnAllPresetDataContextsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NavigationTiles st = d as NavigationTiles;
            Dictionary<string, object> newContexts = e.NewValue as Dictionary<string, object>;
            // Runs TryUpdateItems at once, without the dispatcher queue or the design-mode check
            // that the other callbacks use.
            st.TryUpdateItems();

        }

        /// <summary>
        /// Needs only the items source. It binds the source while no tile is registered and does
        /// nothing afterwards.
        /// </summary>
        internal override void TryUpdateItems()
        {
            if (DtItems.Count < 1 && ItemsSource != null)
            {
                SetItemsSource(ItemsSource);
            }

        }
    }
}
