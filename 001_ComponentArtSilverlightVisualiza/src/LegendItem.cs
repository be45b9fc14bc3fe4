/*
 * Draws one entry of a chart legend as a templated control: a symbol area made of a fill, an
 * optional marker and a border, plus a description, all built when the control template is
 * applied. OnApplyTemplate picks one of two paths. With no cells, CreateDefaultStructure builds
 * the layout itself; otherwise CreateInitialStructure appends a color cell and a text cell, and
 * Render places each cell's visual into the LayoutRoot panel. Both paths copy the item's
 * properties, series and data point into a DefaultLegendItemDataContext set as DataContext.
 * Templates fall back from the item to the owning legend, and mouse events are forwarded to that
 * legend.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Collections.Specialized;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// Child elements written inside a LegendItem in XAML go into LegendItemCells, which sets each
    /// cell's owner as it is added.
    /// </summary>
    [ContentProperty("LegendItemCells")]
    public class LegendItem : Control
    {
        /// <summary>
        /// Panel named LayoutRoot in the control template; it is null until OnApplyTemplate has
        /// run, so the structure builders and Render can only work after that.
        /// </summary>
        protected StackPanel LayoutRoot;

        /// <summary>
        /// Set to true once OnApplyTemplate has located LayoutRoot.
        /// </summary>
        protected bool templateProcessed = false;

        /// <summary>
        /// Legend that supplies fallback description and symbol templates and receives this item's
        /// mouse events; while it is null neither happens.
        /// </summary>
        internal Legend ownerLegend { get; set; }

        /// <summary>
        /// When set, this style is applied to the marker element and wins over MarkerName.
        /// </summary>
        public static readonly DependencyProperty MarkerStyleProperty =
            DependencyProperty.Register("MarkerStyle", typeof(Style), typeof(LegendItem), new PropertyMetadata(OnMarkerStyleChanged));

        public Style MarkerStyle
        {
            set { SetValue(MarkerStyleProperty, value); }
            get { return (Style)GetValue(MarkerStyleProperty); }
        }

        private static void OnMarkerStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LegendItem item = (LegendItem)o;
        }

        /// <summary>
        /// Copied into the data context's Color by both structure builders.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(System.Windows.Media.Color), typeof(LegendItem), new PropertyMetadata(OnColorChanged));

        public System.Windows.Media.Color Color
        {
            set { SetValue(ColorProperty, value); }
            get { return (System.Windows.Media.Color)GetValue(ColorProperty); }
        }

        private static void OnColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LegendItem item = (LegendItem)o;
        }

        /// <summary>
        /// Shown in the default TextBlock when no description template resolves, and copied into
        /// the data context as LegendItemText.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(LegendItem), new PropertyMetadata(OnTextChanged));

        public string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }

        private static void OnTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LegendItem item = (LegendItem)o;
        }

        /// <summary>
        /// Converted to a style by MarkerStyleConverter when MarkerStyle is null; only the default
        /// structure copies it into the data context as MarkerStyleName.
        /// </summary>
        public static readonly DependencyProperty MarkerNameProperty =
            DependencyProperty.Register("MarkerName", typeof(string), typeof(LegendItem), new PropertyMetadata(OnMarkerNameChanged));

        public string MarkerName
        {
            set { SetValue(MarkerNameProperty, value); }
            get { return (string)GetValue(MarkerNameProperty); }
        }

        private static void OnMarkerNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LegendItem item = (LegendItem)o;
        }

        /// <summary>
        /// Used as the CellType of the fill cell in the default structure; when it is empty and no
        /// marker is set, "FullColor" is used instead.
        /// </summary>
        public static readonly DependencyProperty ItemTypeProperty =
            DependencyProperty.Register("ItemType", typeof(string), typeof(LegendItem), new PropertyMetadata(OnItemTypeChanged));

        public string ItemType
        {
            set { SetValue(ItemTypeProperty, value); }
            get { return (string)GetValue(ItemTypeProperty); }
        }

        private static void OnItemTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LegendItem item = (LegendItem)o;
        }

        /// <summary>
        /// Copied into the data context as LegendMarkerFill by both builders.
        /// </summary>
        public static readonly DependencyProperty LegendMarkerFillProperty =
            DependencyProperty.Register("LegendMarkerFill", typeof(Brush), typeof(LegendItem), new PropertyMetadata(OnLegendMarkerFillChanged));

        public Brush LegendMarkerFill
        {
            set { SetValue(LegendMarkerFillProperty, value); }
            get { return (Brush)GetValue(LegendMarkerFillProperty); }
        }

        private static void OnLegendMarkerFillChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LegendItem item = (LegendItem)o;
        }

        /// <summary>
        /// Copied into the data context's Stroke property, not a property of the same name.
        /// </summary>
        public static readonly DependencyProperty LegendMarkerStrokeProperty =
            DependencyProperty.Register("LegendMarkerStroke", typeof(Brush), typeof(LegendItem), new PropertyMetadata(OnLegendMarkerStrokeChanged));

        public Brush LegendMarkerStroke
        {
            set { SetValue(LegendMarkerStrokeProperty, value); }
            get { return (Brush)GetValue(LegendMarkerStrokeProperty); }
        }

        private static void OnLegendMarkerStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LegendItem item = (LegendItem)o;
        }

        /// <summary>
        /// Registered with an explicit null default; ActualDescriptionTemplate reads it before the
        /// legend-wide template.
        /// </summary>
        public static readonly DependencyProperty DescriptionTemplateProperty =
            DependencyProperty.Register("DescriptionTemplate", typeof(DataTemplate), typeof(LegendItem), new PropertyMetadata(null, OnDescriptionTemplateChanged));

        public DataTemplate DescriptionTemplate
        {
            set { SetValue(DescriptionTemplateProperty, value); }
            get { return (DataTemplate)GetValue(DescriptionTemplateProperty); }
        }

        private static void OnDescriptionTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LegendItem item = (LegendItem)o;
        }

        /// <summary>
        /// Per-item template for the symbol border, checked before the legend-wide template.
        /// </summary>
        public static readonly DependencyProperty SymbolCellTemplateProperty =
            DependencyProperty.Register("SymbolCellTemplate", typeof(DataTemplate), typeof(LegendItem), new PropertyMetadata(OnSymbolCellTemplateChanged));

        public DataTemplate SymbolCellTemplate
        {
            set { SetValue(SymbolCellTemplateProperty, value); }
            get { return (DataTemplate)GetValue(SymbolCellTemplateProperty); }
        }

        private static void OnSymbolCellTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            LegendItem item = (LegendItem)o;
        }

        public LegendItemCellCollection LegendItemCells { get; set; }

        /// <summary>
        /// Filled by SetDataPoint; separate from the single DataPoint property copied into the data
        /// context.
        /// </summary>
        private Collection<DataPoint> dataPoints = new Collection<DataPoint>();

        public Collection<DataPoint> DataPoints { get { return dataPoints; } }

        public Series Series { get; internal set; }

        public DataPoint DataPoint { get; internal set; }

        /// <summary>
        /// Resolves in order: the item's own template, then the owning legend's
        /// ItemDescriptionTemplate, else null, which makes CreateDefaultStructure fall back to a
        /// plain TextBlock.
        /// </summary>
        internal DataTemplate ActualDescriptionTemplate
        {
            get
            {
                if (DescriptionTemplate != null)
                    return DescriptionTemplate;
                if (ownerLegend != null && ownerLegend.ItemDescriptionTemplate != null)
                    return ownerLegend.ItemDescriptionTemplate;
                return null;
            }
        }

        /// <summary>
        /// Same fallback order as ActualDescriptionTemplate; null makes CreateDefaultStructure use
        /// LegendItemCell.BorderElement().
        /// </summary>
        internal DataTemplate ActualSymbolCellTemplate
        {
            get 
            {
                if (SymbolCellTemplate != null)
                    return SymbolCellTemplate;
                if (ownerLegend != null && ownerLegend.ItemSymbolCellTemplate != null)
                    return ownerLegend.ItemSymbolCellTemplate;
                return null;
            }
        }

        public LegendItem()
        {
            // Lets the platform look up the default style keyed on the LegendItem type, which
            // supplies the template holding LayoutRoot.
            this.DefaultStyleKey = typeof(LegendItem);
            this.LegendItemCells = new LegendItemCellCollection();
            // Subscribed before any cell can be added, so cells added from XAML also get their
            // owner set.
            this.LegendItemCells.CollectionChanged += new NotifyCollectionChangedEventHandler(LegendItemCells_CollectionChanged);

            this.MouseEnter += new MouseEventHandler(LegendItem_MouseEnter);
            this.MouseLeave += new MouseEventHandler(LegendItem_MouseLeave);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(LegendItem_MouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(LegendItem_MouseLeftButtonUp);
        }

        /// <summary>
        /// Appends to DataPoints; calling it twice with the same point stores it twice.
        /// </summary>
        internal void SetDataPoint(DataPoint dataPoint)
        {
            dataPoints.Add(dataPoint);
        }

        /// <summary>
        /// Only Add notifications are handled: each new item that is a LegendItemCell gets this
        /// item as owner, and items of other types are skipped.
        /// </summary>
        void LegendItemCells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                System.Collections.IEnumerator nei = e.NewItems.GetEnumerator();
                while (nei.MoveNext())
                {
                    LegendItemCell cell = nei.Current as LegendItemCell;
                    if (cell != null)
                        cell.OwnerLegendItem = this;
                }
            }
        }

        /// <summary>
        /// Which path runs depends on whether cells were supplied before the template was applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.LayoutRoot = this.GetTemplateChild("LayoutRoot") as StackPanel;
            this.templateProcessed = true;

            // With no cells the item builds its whole layout directly and Render is not called.
            if (LegendItemCells.Count == 0)
            {
                this.CreateDefaultStructure();
                return;
            }
            // Supplied cells stay first; the color and text cells are appended after them, and
            // Render then adds every unparented visual in collection order.
            this.CreateInitialStructure();
            this.Render();
        }

        private void CreateInitialStructure()
        {
            LegendItemCell colorCell = new LegendItemCell();
            colorCell.CellType = "LegendDefaultColorCell";
            this.LegendItemCells.Add(colorCell);

            LegendItemCell textCell = new LegendItemCell();
            textCell.CellType = "LegendDefaultTextCell";
            this.LegendItemCells.Add(textCell);

            // Unlike the default path, MarkerStyleName is not copied here.
            DefaultLegendItemDataContext dicontext = new DefaultLegendItemDataContext();
            dicontext.Color = Color;
            dicontext.LegendItemText = Text;
            dicontext.LegendMarkerFill = LegendMarkerFill;
            dicontext.Stroke = LegendMarkerStroke;
            dicontext.DataPoint = DataPoint;
            dicontext.Series = Series;
            this.DataContext = dicontext;
        }

        /// <summary>
        /// Builds the default layout: a grid with fill, marker and border is added to LayoutRoot
        /// first, then the description element after it in the panel.
        /// </summary>
        private void CreateDefaultStructure()
        {
            DefaultLegendItemDataContext dicontext = new DefaultLegendItemDataContext();
            dicontext.Color = Color;
            dicontext.LegendItemText = Text;
            dicontext.MarkerStyleName = MarkerName;
            dicontext.LegendMarkerFill = LegendMarkerFill;
            dicontext.Stroke = LegendMarkerStroke;
            dicontext.DataPoint = DataPoint;
            dicontext.Series = Series;
            this.DataContext = dicontext;

            Grid legendItemGrid = new Grid();
            this.LayoutRoot.Children.Add(legendItemGrid);

            // A template's LoadContent creates a fresh element tree for this item.
            DataTemplate descriptionTemplate = ActualDescriptionTemplate;
            if (descriptionTemplate == null)
            {
                TextBlock descriptionTemplateBlock = new TextBlock();
                this.LayoutRoot.Children.Add(descriptionTemplateBlock);
                // With empty Text the TextBlock is still added, but left blank.
                if (!String.IsNullOrEmpty(Text))
                    descriptionTemplateBlock.Text = Text; 
            }
            else
            {
                this.LayoutRoot.Children.Add(descriptionTemplate.LoadContent() as FrameworkElement);
            }

            DataTemplate symbolCellTemplate = ActualSymbolCellTemplate;
            FrameworkElement border;
            if (symbolCellTemplate == null)
            {
                border = LegendItemCell.BorderElement();
            }
            else
            {
                border = symbolCellTemplate.LoadContent() as FrameworkElement;
            }

            // The scale factors size the fill and marker cells to the border; a 32 by 28 border
            // gives ScaleX = 32 / 16 = 2 and ScaleY = 28 / 14 = 2.
            double scaleX = border.Width / 16;
            double scaleY = border.Height / 14;

            // Example: ItemType empty, MarkerName empty and MarkerStyle null gives a "FullColor"
            // cell and no marker; setting MarkerName gives a marker and no fill cell, and setting
            // both ItemType and MarkerName adds both cells.
            string pSetType = this.ItemType;
            if (String.IsNullOrEmpty(pSetType) && String.IsNullOrEmpty(this.MarkerName) && this.MarkerStyle == null)
                pSetType = "FullColor";
            if (!String.IsNullOrEmpty(pSetType))
            {
                LegendItemCell containerCell = new LegendItemCell();
                containerCell.ScaleX = scaleX;
                containerCell.ScaleY = scaleY;
                containerCell.CellType = pSetType;
                legendItemGrid.Children.Add(containerCell.Visual);
            }

            // Add marker
            if (!String.IsNullOrEmpty(MarkerName) || MarkerStyle != null)
            {
                LegendItemCell containerCell = new LegendItemCell();
                containerCell.ScaleX = scaleX;
                containerCell.ScaleY = scaleY;
                containerCell.CellType = "Marker";
                // The style is only applied when the marker visual is a Grid with exactly one
                // child; any other shape adds no marker.
                Grid parent = containerCell.Visual as Grid;
                if (parent != null && parent.Children.Count == 1)
                {
                    legendItemGrid.Children.Add(parent);

                    FrameworkElement element = parent.Children[0] as FrameworkElement;
                    // MarkerStyle takes precedence; MarkerName is only converted when no style
                    // object is set.
                    if (MarkerStyle != null)
                        element.Style = this.MarkerStyle;
                    else if (!String.IsNullOrEmpty(MarkerName))
                    {
                        MarkerStyleConverter converter = new MarkerStyleConverter();
                        element.Style = (Style)converter.ConvertFromString(MarkerName);
                    }
                }
            }

            // Added last, so in the grid's shared cell the border draws over the fill and the
            // marker.
            legendItemGrid.Children.Add(border);
        }

        internal void Render()
        {
            // DataContext is set by the structure builders, so this returns early if they have not
            // run.
            if (this.DataContext == null)
                return;

            System.Collections.IEnumerator nei = this.LegendItemCells.GetEnumerator();
            while (nei.MoveNext())
            {
                LegendItemCell cell = nei.Current as LegendItemCell;
                if (cell != null)
                {
                    FrameworkElement element = cell.Visual;
                    // A visual that already has a parent is skipped, since a Silverlight element
                    // can only sit in one panel; this keeps repeated calls from adding a visual
                    // twice.
                    if (element.Parent == null)
                        this.LayoutRoot.Children.Add(cell.Visual);
                }
            }
        }

        #region LegendItem events
        /// <summary>
        /// Each mouse handler wraps this item in a new LegendItemEventArgs and passes it to the
        /// matching Raise method of the owning legend; with no owner the event is dropped.
        /// </summary>
        void LegendItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ownerLegend != null)
                ownerLegend.RaiseMouseLeftButtonDown(new LegendItemEventArgs(this));
 
        }

        void LegendItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.ownerLegend != null)
                ownerLegend.RaiseMouseLeftButtonUp(new LegendItemEventArgs(this));
       
        }

        void LegendItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.ownerLegend != null)
                this.ownerLegend.RaiseMouseEnter(new LegendItemEventArgs(this));
       
        }

        void LegendItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.ownerLegend != null)
                this.ownerLegend.RaiseMouseLeave(new LegendItemEventArgs(this));
        }
        #endregion
    }
}
