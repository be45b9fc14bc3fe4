/*
 * Defines the control's public settings as dependency properties (selector and check box
 * visibility, data source, theme, palette), the Nodes collection and the checked-object and filter
 * queries. Any change to Nodes, and a new data source, ends in Render, which merges repeated
 * requests into one dispatcher callback that runs RenderNow. The template is applied on the first
 * Loaded event, and OnApplyTemplate captures the tree grid and scroll bars that rendering and
 * scrolling need; until then RenderNow returns without drawing. Theme and palette changes are
 * passed to the Theming and Palette helpers, which work out the effective values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization;
using System.Collections.ObjectModel;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Data.MD;
using ComponentArt.Win.DataVisualization.Utils;
using System.Collections.Generic;
using System.ComponentModel;
using ComponentArt.Win.DataVisualization.Common;
using System.Collections.Specialized;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    public partial class PivotTree : System.Windows.Controls.Control, IControl, IDisposable, IThemable, IPalettizable
    {
        /// <summary>
        /// Read only when the catalog list arrives, where it is copied onto the catalog combo box;
        /// no change callback is registered, so later changes do not reach a combo box that is
        /// already filled.
        /// </summary>
        public Visibility CatalogSelectorVisibility
        {
            set { SetValue(CatalogSelectorVisibilityProperty, value); }
            get { return (Visibility)GetValue(CatalogSelectorVisibilityProperty); }
        }

        public Visibility CheckBoxVisibility
        {
            set { SetValue(CheckBoxVisibilityProperty, value); }
            get { return (Visibility)GetValue(CheckBoxVisibilityProperty); }
        }

        public Visibility CubeSelectorVisibility
        {
            set { SetValue(CubeSelectorVisibilityProperty, value); }
            get { return (Visibility)GetValue(CubeSelectorVisibilityProperty); }
        }

        /// <summary>
        /// Typed as object, but only an MdDataSource starts loading; any other value, including
        /// null, just re-renders the current nodes.
        /// </summary>
        public object DataSource
        {
            set { SetValue(DataSourceProperty, value); }
            get { return GetValue(DataSourceProperty); }
        }

        /// <summary>
        /// A plain property with no change handling: null stands for "(All)". Only the measure
        /// group combo box handler also refreshes FilteredDimensions and the display, and
        /// CreateNode reads this value when it decides whether loose measures are added.
        /// </summary>
        public MeasureGroup MeasureGroup { get; set; }

        public Visibility MeasureGroupSelectorVisibility
        {
            set { SetValue(MeasureGroupSelectorVisibilityProperty, value); }
            get { return (Visibility)GetValue(MeasureGroupSelectorVisibilityProperty); }
        }

        /// <summary>
        /// Created on first access, with the change handler attached exactly once. From then on
        /// every Add, Insert or Clear asks for a render, and the queue in Render turns a whole
        /// LoadNodes pass into a single RenderNow.
        /// </summary>
        public ObservableCollection<PivotTreeNode> Nodes
        {
            get
            {
                if (_nodes == null)
                {
                    _nodes = new ObservableCollection<PivotTreeNode>();
                    _nodes.CollectionChanged += Nodes_CollectionChanged;
                }

                return _nodes;
            }
        }

        private void Nodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Render();
        }

        /// <summary>
        /// Maps the text shown in the measure group combo box to its group; the "(All)" entry maps
        /// to null, which clears the filter.
        /// </summary>
        private Dictionary<string, MeasureGroup> MeasureGroupIndex = new Dictionary<string, MeasureGroup>();

        /// <summary>
        /// Unique names of the dimensions that belong to the selected measure group.
        /// NodeMatchesMeasureGroup shows a top-level dimension node only if its name is in here,
        /// and the list is emptied when "(All)" is chosen.
        /// </summary>
        private Collection<string> FilteredDimensions = new Collection<string>();

        /// <summary>
        /// When this holds a Level or Hierarchy, assigning DataSource loads that level's members as
        /// checked nodes instead of the cube's dimensions. It is read only in the DataSource change
        /// callback, so it must be set before DataSource.
        /// </summary>
        public object Root { get; set; }

        /// <summary>
        /// Both handlers remove themselves on first use, so the template is applied once on Loaded
        /// and the license check runs once on the first size change.
        /// </summary>
        public PivotTree()
        {
            DefaultStyleKey = typeof(PivotTree);
            Loaded += PivotTree_Loaded;
            SizeChanged += PivotTree_FirstSizeChanged;
        }

        void PivotTree_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= PivotTree_Loaded;
            ApplyTemplate();
        }

        void PivotTree_FirstSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SizeChanged -= PivotTree_FirstSizeChanged;
            Licensing.VerifyLicense(this);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Returns the data objects of nodes whose state is exactly true. Nodes with a null (mixed)
        /// state are searched through their children; matching nodes are returned whole, without
        /// looking below them.
        /// </summary>
        public Collection<object> GetCheckedObjects()
        {
            return GetCheckObjects(true, Nodes);
        }

        /// <summary>
        /// Builds member filter items from the whole tree; see the private overload for how mixed
        /// and definite states map to filter types.
        /// </summary>
        public Collection<MemberFilterItem> GetFilterItems()
        {
            return GetFilterItems(Nodes);
        }

        public Collection<object> GetUnCheckedObjects()
        {
            return GetCheckObjects(false, Nodes);
        }

        /// <summary>
        /// In the designer the rows are rebuilt at once. Otherwise one dispatcher callback is
        /// queued, and the flag drops further calls until it runs. Example: a Clear followed by
        /// five Adds makes six calls but only one RenderNow. The flag is reset after RenderNow, so
        /// requests made during RenderNow are dropped too.
        /// </summary>
        private void Render()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                RenderNow();
                return;
            }

            if (_renderQueued == false)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    RenderNow();
                    _renderQueued = false;
                }));

                _renderQueued = true;
            }
        }

        /// <summary>
        /// Theme and palette are resolved only on the first call, even if the template is applied
        /// again.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_onApplyTemplateRunOnce == false)
            {
                _onApplyTemplateRunOnce = true;

                Theming.UpdateTheme(this);
                Palette.UpdateEffectivePalette(this);
            }
            // When the template has no TreeGrid part, the method returns before
            // base.OnApplyTemplate and no render is queued.
            if (GetTemplateChild("TreeGrid") == null) return;

            base.OnApplyTemplate();
            
            _treeGrid = GetTemplateChild("TreeGrid") as Grid;
            DragElement = GetTemplateChild("DragElement") as PivotNodeDrag;
            // A TreeGrid part that exists but is not a Grid gets this far and throws.
            if (_treeGrid == null)
            {
                throw new MissingTemplateException("Missing core template element!");
            }

            // The scroll bar range depends on the grid's desired and rendered heights, so any size
            // change of the grid queues a scroll bar update.
            _treeGrid.SizeChanged += _treeGrid_SizeChanged;

            _horizontalScrollBar = GetTemplateChild("HorizontalScrollBar") as ScrollBar;
            _verticalScrollBar = GetTemplateChild("VerticalScrollBar") as ScrollBar;

            Render();
        }

        void _treeGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateVerticalScrollBar();
        }


        public Brush AccentBrush
        {
            set { SetValue(AccentBrushProperty, value); }
            get { return (Brush)GetValue(AccentBrushProperty); }
        }

        static void OnAccentBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PivotTree control = (PivotTree)o;
            control.OnAccentBrushChanged((Brush)e.OldValue, (Brush)e.NewValue); ;
        }

        void OnAccentBrushChanged(Brush oldValue, Brush newValue)
        {}


        public Palette EffectivePalette
        {
            set { SetValue(EffectivePaletteProperty, value); }
            get { return GetValue(EffectivePaletteProperty) as Palette; }
        }

        public Palette Palette
        {
            set { SetValue(PaletteProperty, value); }
            get { return GetValue(PaletteProperty) as Palette; }
        }

        /// <summary>
        /// A new Palette only recomputes the effective palette; the helper decides the value from
        /// the control.
        /// </summary>
        static void OnPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as IPalettizable;
            if (control != null) Palette.UpdateEffectivePalette(control);
        }

        // The first ChromeAccent colour of the effective palette becomes the accent brush; a null
        // palette or one without chrome accents leaves AccentBrush as it is.
        static void OnEffectivePalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as PivotTree;
            if (control != null && control.EffectivePalette != null && control.EffectivePalette.ChromeAccent.Count > 0)
                control.AccentBrush = new SolidColorBrush(control.EffectivePalette.ChromeAccent[0]);
        }


        public string Theme
        {
            set { SetValue(ThemeProperty, value); }
            get { return GetValue(ThemeProperty) as string; }
        }


        public string EffectiveTheme
        {
            set { SetValue(EffectiveThemeProperty, value); }
            get { return (string)GetValue(EffectiveThemeProperty); }
        }

        static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PivotTree control = (PivotTree)o;
            control.OnEffectiveThemeChanged((string)e.OldValue, (string)e.NewValue); ;
        }

        void OnEffectiveThemeChanged(string oldValue, string newValue)
        {}

        public ThemeVariant ThemeVariant
        {
            set { SetValue(ThemeVariantProperty, value); }
            get { return (ThemeVariant)GetValue(ThemeVariantProperty); }
        }


        public ThemeVariant EffectiveThemeVariant
        {
            set { SetValue(EffectiveThemeVariantProperty, value); }
            get { return (ThemeVariant)GetValue(EffectiveThemeVariantProperty); }
        }

        static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PivotTree control = (PivotTree)o;
            control.OnEffectiveThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue); ;
        }

        void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {}



        public static readonly DependencyProperty CatalogSelectorVisibilityProperty = DependencyProperty.Register("CatalogSelectorVisibility", typeof(Visibility), typeof(PivotTree), new PropertyMetadata(Visibility.Visible, null));


        public static readonly DependencyProperty CheckBoxVisibilityProperty = DependencyProperty.Register("CheckBoxVisibility", typeof(Visibility), typeof(PivotTree), new PropertyMetadata(Visibility.Collapsed, null));


        public static readonly DependencyProperty CubeSelectorVisibilityProperty = DependencyProperty.Register("CubeSelectorVisibility", typeof(Visibility), typeof(PivotTree), new PropertyMetadata(Visibility.Visible, null));


        /// <summary>
        /// Only this visibility-style property has a change callback; it subscribes to the data
        /// source and starts the loading sequence.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(object), typeof(PivotTree), new PropertyMetadata(null, OnDataSourcePropertyChanged));


        public static readonly DependencyProperty MeasureGroupSelectorVisibilityProperty = DependencyProperty.Register("MeasureGroupSelectorVisibility", typeof(Visibility), typeof(PivotTree), new PropertyMetadata(Visibility.Visible, null));


        public static readonly DependencyProperty AccentBrushProperty = DependencyProperty.Register("AccentBrush", typeof(Brush), typeof(PivotTree), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 221, 52, 9)), OnAccentBrushChanged));


        public static readonly DependencyProperty EffectivePaletteProperty = DependencyProperty.Register("EffectivePalette", typeof(Palette), typeof(PivotTree), new PropertyMetadata(null, OnEffectivePalettePropertyChanged));


        public static readonly DependencyProperty PaletteProperty = DependencyProperty.Register("Palette", typeof(Palette), typeof(PivotTree), new PropertyMetadata(null, OnPalettePropertyChanged));


        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register("Theme", typeof(string), typeof(PivotTree), new PropertyMetadata(null, OnThemePropertyChanged));

        public static readonly DependencyProperty EffectiveThemeProperty = DependencyProperty.Register("EffectiveTheme", typeof(string), typeof(PivotTree), new PropertyMetadata(null, OnEffectiveThemeChanged));

        /// <summary>
        /// ThemeProperty and ThemeVariantProperty both go through Theming.UpdateTheme, which sets
        /// the effective theme values.
        /// </summary>
        static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as IThemable;
            if (control != null) Theming.UpdateTheme(control);
        }

        static void OnThemeVariantPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as IThemable;
            if (control != null) Theming.UpdateTheme(control);
        }


        public static readonly DependencyProperty ThemeVariantProperty = DependencyProperty.Register("ThemeVariant", typeof(ThemeVariant), typeof(PivotTree), new PropertyMetadata(default(ThemeVariant), OnThemeVariantPropertyChanged));

        public static readonly DependencyProperty EffectiveThemeVariantProperty = DependencyProperty.Register("EffectiveThemeVariant", typeof(ThemeVariant), typeof(PivotTree), new PropertyMetadata(default(ThemeVariant), OnEffectiveThemeVariantChanged));

    }
}
