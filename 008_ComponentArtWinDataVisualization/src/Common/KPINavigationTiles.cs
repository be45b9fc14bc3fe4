/*
 * Turns each time-range preset into a tile that carries KPI figures for that range. Each tile's
 * content is a KPINavigationItemContext holding the preset, its key, the value KPI's items in that
 * range, and the value and target totals over it. Tiles are generated only once ValueKPI,
 * TargetKPI and ItemsSource are all set and no tile exists yet. Every change to any of these three
 * queues TryUpdateItems to test that condition. Created tiles are keyed in DtItems and wired to
 * the base click handling, so selection and PresetChanged work as in the base class.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using ComponentArt.Win.DataVisualization.Data;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Common
{
    public class KPINavigationTiles : NavigationTilesBase
    {
        #region Dependency Properties
        public static readonly DependencyProperty ValueKPIProperty =
            DependencyProperty.Register("ValueKPI", typeof(KPIData), typeof(KPINavigationTiles), new PropertyMetadata(null, OnValueKPIPropertyChanged));

        public static readonly DependencyProperty TargetKPIProperty =
            DependencyProperty.Register("TargetKPI", typeof(KPIData), typeof(KPINavigationTiles), new PropertyMetadata(null, OnTargetKPIPropertyChanged));

        #endregion Dependency Properties

        static KPINavigationTiles()
        {
            //Override
            DefaultStyleKeyProperty.OverrideMetadata(typeof(KPINavigationTiles), new FrameworkPropertyMetadata(typeof(KPINavigationTiles)));
        }

        public KPINavigationTiles()
            : base()
        {
        }

        /// <summary>
        /// With either KPI missing, the context holds only the preset and key, and both totals stay
        /// at 0. Otherwise both totals are summed over the same StartTime to EndTime range, and
        /// DataContext holds ValueKPI's items in that range at the preset's TimeUnit. StartTime,
        /// EndTime and TimeUnit must all have values.
        /// </summary>
        private KPINavigationItemContext GetPresetContext(TimeRangePreset preset, string key)
        {
            if (TargetKPI == null || ValueKPI == null)
                return new KPINavigationItemContext() { Preset = preset, PresetKey = key };
                
            object dataContext = ValueKPI.GetItemsInRange(preset.StartTime.Value, preset.EndTime.Value, preset.TimeUnit.Value);
            double totalValue = ValueKPI.GetSumOfVariables().GetValueForRange(new TimeRange(preset.StartTime.Value, preset.EndTime.Value));
            double totalTarget = TargetKPI.GetSumOfVariables().GetValueForRange(new TimeRange(preset.StartTime.Value, preset.EndTime.Value));

            KPINavigationItemContext ctx = new KPINavigationItemContext()
            {
                Preset = preset,
                PresetKey = key,
                DataContext = dataContext,
                TotalAmount = totalValue,
                TotalTarget = totalTarget
            };

            return ctx;
        }

        /// <summary>
        /// Each tile takes Padding as its margin, along with the template, size, theme, variant and
        /// effective palette current at the moment it is created.
        /// </summary>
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

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (ValueKPI == null || TargetKPI == null)
            {
                base.PrepareContainerForItemOverride(element, item);
            }

            // Items arrive as DictionaryEntry values because the inherited items source is a
            // ResourceDictionary. The entry key is the preset key, and the value is read as a
            // TimeRangePreset.
            DictionaryEntry kvps = (DictionaryEntry)item;
            KeyValuePair<object, object> kvp = new KeyValuePair<object, object>(kvps.Key, kvps.Value);
            DashboardTile dt = (DashboardTile)element;
            dt.Tag = kvp.Key as string;

            // A tile created after PresetValue was set other than by a click starts checked when
            // its key matches that value.
            if ((string)dt.Tag == _initialPresetValue)
            {
                dt.IsChecked = true;
            }

            // Clicks go to the base dt_Click. Registering the tile in DtItems makes it reachable
            // by SelectPreset and SelectedItem and stops TryUpdateItems from binding again.
            dt.Click += new RoutedEventHandler(dt_Click);
            DtItems[(string)dt.Tag] = dt;

            // The tile's content becomes the KPI context rather than the raw dictionary entry.
            base.PrepareContainerForItemOverride(dt, GetPresetContext(kvp.Value as TimeRangePreset, kvp.Key as string));
        }

        #region ValueKPI
        public KPIData ValueKPI
        {
            get { return GetValue(ValueKPIProperty) as KPIData; }
            set { SetValue(ValueKPIProperty, value); }
        }
        private static void OnValueKPIPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            KPINavigationTiles st = d as KPINavigationTiles;
            if (!DesignMode.Active)
            {
                DispatcherQueue.Current.QueueMethod(new DispatcherQueue.QueuedMethod(st.TryUpdateItems));
            }
        }
        #endregion
        #region TargetKPI
        public KPIData TargetKPI
        {
            get { return GetValue(TargetKPIProperty) as KPIData; }
            set { SetValue(TargetKPIProperty, value); }
        }
        private static void OnTargetKPIPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            KPINavigationTiles st = d as KPINavigationTiles;
            if (!DesignMode.Active)
            {
                DispatcherQueue.Current.QueueMethod(new DispatcherQueue.QueuedMethod(st.TryUpdateItems));
            }
        }
        #endregion


        /// <summary>
        /// Example: ItemsSource is set first and ValueKPI second, which leaves nothing bound.
        /// Setting TargetKPI next binds the dictionary and generates the tiles. Once any tile is
        /// registered, later calls do nothing.
        /// </summary>
        internal override void TryUpdateItems()
        {
            if (DtItems.Count < 1 && ValueKPI != null && TargetKPI != null && ItemsSource != null)
            {
                SetItemsSource(ItemsSource);
            }
        }
    }
}
