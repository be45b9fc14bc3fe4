/*
 * Draws one map feature (an area, a line or a point) as a set of WPF elements that its owning
 * layer creates, and keeps those elements coloured and sized from bound data. Render rebuilds the
 * elements from Points or Point. It then binds the layer's fill, bubble size and bubble fill rules
 * to dependency properties whose change callbacks queue UpdateFill, UpdateBubbleSize and
 * UpdateBubbleFill. The Fill, Stroke and BubbleFill fields hold the resting brushes. Hover and
 * selection paint temporary highlight brushes onto the same elements and later restore the stored
 * ones. The layer and item type are fixed at construction, and the element-based queries only
 * return something useful after Render has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Input;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Mapping
{
    /// <summary>
    /// Derives from FrameworkElement to get dependency properties, bindings, Resources and a
    /// Dispatcher, but what appears on the map is the list in Elements, not this element's own
    /// rendering.
    /// </summary>
    public class MapItem : FrameworkElement
    {
        /// <summary>
        /// Read only by the mouse enter and leave handlers, so turning it off stops hover
        /// highlighting and popups but leaves the drawn elements as they are.
        /// </summary>
        bool _isEnabled = true;
        /// <summary>
        /// Polygon rings in source coordinates for area and line items. When it is non-null,
        /// GetLargestPolygonBoundingRectangle measures polygons instead of the single Point.
        /// </summary>
        internal List<PointCollection> Points;
        /// <summary>
        /// Source-coordinate location for point items; every use converts it through
        /// ConvertPointForMap.
        /// </summary>
        internal Point Point;
        /// <summary>
        /// Resting bubble brush; highlight brushes are never stored here, which is what lets mouse
        /// leave and deselection restore it.
        /// </summary>
        Brush _bubbleFill;
        /// <summary>
        /// Created lazily; holds every visual of the item (paths, bubble ellipse, label and
        /// templates) and is emptied and refilled by each Render.
        /// </summary>
        List<FrameworkElement> _elements;
        Brush _fill;
        MapItemType _itemType;
        Dictionary<string, object> _metaData;
        MapLayer _layer;
        Style _pathStyle;
        Brush _stroke;
        /// <summary>
        /// Starts as Visibility.Visible, the enum's zero value, and is independent of the inherited
        /// UIElement visibility.
        /// </summary>
        Visibility _visibility;
        /// <summary>
        /// Bubble area computed by SignalUpdateBubbleSize and consumed by UpdateBubbleSize; zero or
        /// less hides the bubble.
        /// </summary>
        double _bubbleSize;

        public MapItem(MapLayer owningLayer, MapItemType itemType)
        {
            _layer = owningLayer;
            _itemType = itemType;
        }

        /// <summary>
        /// The setter paints the brush onto the current bubble ellipse at once; if no bubble exists
        /// yet, the value is only stored.
        /// </summary>
        public Brush BubbleFill
        {
            get
            {
                return _bubbleFill;
            }
            set
            {
                _bubbleFill = value;
                SetFillOnBubble(value);
            }
        }
        /// <summary>
        /// Has no public setter; Render fills it only through SetBinding, and any change queues a
        /// bubble fill update.
        /// </summary>
        public static DependencyProperty BubbleFillRuleTargetProperty = DependencyProperty.Register("BubbleFillRuleTarget", typeof(object), typeof(MapItem), new PropertyMetadata(null, new PropertyChangedCallback(OnBubbleFillRuleTargetPropertyChanged)));
        
        static void OnBubbleFillRuleTargetPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MapItem mapItem = o as MapItem;
            if (mapItem != null)
            {
                mapItem.SignalUpdateBubbleFill();
            }
        }
        public object BubbleFillRuleTarget
        {
            get
            {
                return GetValue(BubbleFillRuleTargetProperty);
            }
        }
        public static DependencyProperty BubbleFillRuleValueProperty = DependencyProperty.Register("BubbleFillRuleValue", typeof(object), typeof(MapItem), new PropertyMetadata(null, new PropertyChangedCallback(OnBubbleFillRuleValuePropertyChanged)));
        static void OnBubbleFillRuleValuePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MapItem mapItem = o as MapItem;
            if (mapItem != null)
            {
                mapItem.SignalUpdateBubbleFill();
            }
        }
        public object BubbleFillRuleValue
        {
            get
            {
                return GetValue(BubbleFillRuleValueProperty);
            }
        }
        /// <summary>
        /// A change here recomputes the bubble area immediately in SignalUpdateBubbleSize, while
        /// the ellipse itself is resized later on the queue.
        /// </summary>
        public static DependencyProperty BubbleSizeRuleValueProperty = DependencyProperty.Register("BubbleSizeRuleValue", typeof(object), typeof(MapItem), new PropertyMetadata(null, new PropertyChangedCallback(OnBubbleSizeRuleValuePropertyChanged)));
        static void OnBubbleSizeRuleValuePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MapItem mapItem = o as MapItem;
            if (mapItem != null)
            {
                mapItem.SignalUpdateBubbleSize();
            }
        }
        public object BubbleSizeRuleValue
        {
            get
            {
                return GetValue(BubbleSizeRuleValueProperty);
            }
        }

        /// <summary>
        /// Setting null before this on each element forces a DataContext change even when the
        /// element already held this item, so its bindings re-evaluate.
        /// </summary>
        new public object DataContext
        {
            get
            {
                return GetValue(FrameworkElement.DataContextProperty);
            }
            set
            {
                SetValue(FrameworkElement.DataContextProperty, value);
                //HACK: This is still not guaranteed to fire a binding for sub-elements of arbitrary depth.
                foreach (FrameworkElement o in Elements)
                {
                    // Force a DataContext update on the control.
                    o.DataContext = null;
                    // Elements are bound to the MapItem itself, matching what Render assigns, so
                    // their bindings see the item's properties such as DataItem.
                    o.DataContext =this;
                }
            }
        }

        public object DataItem { get { return this.DataContext; } }

        /// <summary>
        /// Never null; an empty list means Render has not produced anything yet.
        /// </summary>
        public List<FrameworkElement> Elements
        {
            get
            {
                if (_elements == null)
                {
                    _elements = new List<FrameworkElement>();
                }
                return _elements;
            }
        }

        /// <summary>
        /// The setter only touches Path elements, so bubbles, labels and templates keep their own
        /// fills.
        /// </summary>
        public Brush Fill
        {
            get
            {
                return _fill;
            }
            set
            {
                _fill = value;
                SetFillOnPaths(value);
            }
        }

        /// <summary>
        /// Like the bubble rule properties, this is set only by binding in Render, and a change
        /// queues UpdateFill.
        /// </summary>
        public static DependencyProperty FillRuleTargetProperty = DependencyProperty.Register("FillRuleTarget", typeof(object), typeof(MapItem), new PropertyMetadata(null, new PropertyChangedCallback(OnFillRuleTargetPropertyChanged)));
        static void OnFillRuleTargetPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MapItem mapItem = o as MapItem;
            if (mapItem != null)
            {
                mapItem.SignalUpdateFill();
            }
        }
        public object FillRuleTarget
        {
            get
            {
                return GetValue(FillRuleTargetProperty);
            }
        }

        public static DependencyProperty FillRuleValueProperty = DependencyProperty.Register("FillRuleValue", typeof(object), typeof(MapItem), new PropertyMetadata(null, new PropertyChangedCallback(OnFillRuleValuePropertyChanged)));
        static void OnFillRuleValuePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MapItem mapItem = o as MapItem;
            if (mapItem != null)
            {
                mapItem.SignalUpdateFill();
            }
        }
        public object FillRuleValue
        {
            get
            {
                return GetValue(FillRuleValueProperty);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
            }
        }

        /// <summary>
        /// Computed each time by a linear search of the layer's selection list rather than stored.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return OwningLayer.SelectedItems.Contains(this);
            }
        }

        public MapItemType ItemType
        {
            get
            {
                return _itemType;
            }
        }

        public Dictionary<string, object> MetaData
        {
            get
            {
                if (_metaData == null)
                {
                    _metaData = new Dictionary<string, object>();
                }
                return _metaData;
            }
        }

        public MapLayer OwningLayer
        {
            get
            {
                return _layer;
            }
        }

        /// <summary>
        /// Applied only to Path elements; Render reassigns it from the layer on every rebuild.
        /// </summary>
        public Style PathStyle
        {
            get
            {
                return _pathStyle;
            }
            set
            {
                _pathStyle = value;

                foreach (FrameworkElement el in Elements)
                {
                    if (el is Path)
                    {
                        el.Style = _pathStyle;
                    }
                }
            }
        }

        public Brush Stroke
        {
            get
            {
                return _stroke;
            }
            set
            {
                _stroke = value;
                SetStrokeOnPaths(value);
            }
        }

        /// <summary>
        /// Copies the value to every current element; elements built by a later Render are
        /// collapsed again in Render's final loop if this is Collapsed.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                _visibility = value;
                foreach (FrameworkElement el in Elements)
                {
                    el.Visibility = value;
                }
            }
        }

        /// <summary>
        /// Labels are skipped, so the box covers only shapes, bubbles and templates. The empty Rect
        /// marks "nothing yet". Non-path elements are measured from canvas position plus margin
        /// with at least 1x1 size, so unmeasured elements still count. Example: a path with bounds
        /// (10,10,20,20) and a template at Left 50, Top 5 with ActualWidth 0 gives (50,5,1,1); the
        /// union is (10,5,41,25).
        /// </summary>
        public Rect GetBoundingRectangle()
        {
            Rect result = new Rect();
            foreach (FrameworkElement element in Elements)
            {
                if (element.Tag is MapItemElementInfo && (element.Tag as MapItemElementInfo).Type == MapItemElementType.Label)
                {
                    continue;
                }
                if (element is Path)
                {
                    if (result == new Rect())
                    {
                        result = (element as Path).Data.Bounds;
                    }
                    else
                    {
                        result.Union((element as Path).Data.Bounds);
                    }
                }
                else
                {
                    Rect elementRect = new Rect(Canvas.GetLeft(element) + element.Margin.Left, Canvas.GetTop(element) + element.Margin.Top, Math.Max(1, element.ActualWidth), Math.Max(1, element.ActualHeight));
                    if (result == new Rect())
                    {
                        result = elementRect;
                    }
                    else
                    {
                        result.Union(elementRect);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the larger of two candidates by area: the central half of the largest polygon's
        /// box, and the middle horizontal half of the bubble. Example: polygon box (0,0,100,40)
        /// shrinks to (25,10,50,20), area 1000; a 30x30 bubble at Left 40, Top 0 with margin -15
        /// gives (25,-7.5,30,15), area 450, so the polygon region wins.
        /// </summary>
        public Rect GetLabelBoundingRectangle()
        {
            Rect labelOutline = GetLargestPolygonBoundingRectangle();
            if (labelOutline != new Rect())
            {
                labelOutline = new Rect(labelOutline.X + labelOutline.Width * 0.25, labelOutline.Y + labelOutline.Height * 0.25,
                    labelOutline.Width * 0.5, labelOutline.Height * 0.5);
            }

            Ellipse bubble = GetBubble();
            if (bubble != null)
            {
                Rect bubbleOutline = new Rect(Canvas.GetLeft(bubble) + bubble.Margin.Left, Canvas.GetTop(bubble) + bubble.Margin.Top, bubble.ActualWidth, bubble.ActualHeight);
                bubbleOutline = new Rect(bubbleOutline.X, bubbleOutline.Y + bubbleOutline.Height * 0.25, bubbleOutline.Width, bubbleOutline.Height * 0.5);

                // A point item's outline has zero size, so any bubble with a positive area
                // replaces it here.
                if (labelOutline == new Rect() || (bubbleOutline.Height * bubbleOutline.Width) > (labelOutline.Height * labelOutline.Width))
                {
                    labelOutline = bubbleOutline;
                }
            }

            // Any zero-width or zero-height result, such as a point item with no bubble, is
            // returned as the empty Rect.
            if (labelOutline.Height == 0 || labelOutline.Width == 0)
            {
                labelOutline = new Rect();
            }

            return labelOutline;
        }

        /// <summary>
        /// Area and line items ask the layer for the bounds of their largest ring. Point items
        /// return a zero-size rectangle at the converted map position.
        /// </summary>
        public Rect GetLargestPolygonBoundingRectangle()
        {
            if (Points != null)
            {
                return this.OwningLayer.GetBoundingRectangle(this.OwningLayer.GetLargestPolygon(this.Points), true);
            }
            else
            {
                Point centerPoint = OwningLayer.OwningMap.ConvertPointForMap(Point);
                return new Rect(centerPoint.X, centerPoint.Y, 0, 0);
            }
        }

        /// <summary>
        /// Only the elements present now receive the tooltip; a later Render builds new elements
        /// without it.
        /// </summary>
        public void SetToolTip(object tip)
        {
            foreach (FrameworkElement element in this.Elements)
            {
                ToolTipService.SetToolTip(element, tip);
            }
        }

        /// <summary>
        /// Animates the Color of the given brush object in place instead of replacing it. Any
        /// earlier FillAnimation storyboard is paused and removed from Resources first, so only one
        /// fill animation runs at a time. A null brush does nothing.
        /// </summary>
        void AnimateFill(SolidColorBrush fill, Color from, Color to, int animationDuration, TimeSpan beginTime)
        {
            if (fill == null) return;

            Storyboard storyBoard = new Storyboard();

            Timeline fillAnim = new ColorAnimation()
            {
                From = from, To = to, BeginTime = beginTime,
                Duration = new Duration(TimeSpan.FromMilliseconds(animationDuration))
            };

            Storyboard.SetTarget(fillAnim, fill);
            Storyboard.SetTargetProperty(fillAnim, new PropertyPath("Color"));

            storyBoard.Children.Add(fillAnim);
            if (this.Resources.Contains("FillAnimation"))
            {
                (Resources["FillAnimation"] as Storyboard).Pause();
                Resources.Remove("FillAnimation");
            }
            this.Resources.Add("FillAnimation", storyBoard);
            storyBoard.Begin();

        }

        /// <summary>
        /// Rebuilds all visuals: removes the old elements, asks the layer to create new ones for
        /// this item type, resolves resting brushes, binds the layer's rules, hooks mouse handlers,
        /// and finally reports the item as rendered.
        /// </summary>
        internal void Render()
        {
            // Returning here leaves the previous elements and bindings untouched.
            if (OwningLayer == null || OwningLayer.OwningMap == null) return;

            bool bBubbleDynamicSize = false;
            Canvas targetCanvas = OwningLayer.OwningMap.ShapeCanvas;
            Canvas templateCanvas = OwningLayer.OwningMap.TemplateCanvas;
            if (targetCanvas == null || templateCanvas == null) return;

            // Old elements are detached from whichever canvas holds them so the rebuild does not
            // leave duplicates behind.
            foreach (FrameworkElement element in this.Elements)
            {
                if (element.Parent == targetCanvas)
                {
                    targetCanvas.Children.Remove(element);
                }
                else if (element.Parent == templateCanvas)
                {
                    templateCanvas.Children.Remove(element);
                }
            }
            Elements.Clear();

            // Area and line items draw nothing at all when Points is null, not even labels or
            // templates.
            if (this.ItemType == MapItemType.Area || this.ItemType == MapItemType.Line)
            {
                if (Points != null)
                {
                    // The flag is true only for areas, so lines go through the same call without
                    // the area treatment.
                    Elements.AddRange(OwningLayer.RenderPoly(Points, ItemType == MapItemType.Area));

                    if (OwningLayer.BubbleSizeRule != null)
                    {
                        FrameworkElement ellipse = OwningLayer.RenderBubble(OwningLayer.GetCenter(this));
                        Elements.Add(ellipse);
                    }

                    if (OwningLayer.LabelField != null || OwningLayer.LabelBinding != null)
                    {
                        FrameworkElement labelElement = OwningLayer.RenderItemLabel(OwningLayer.GetCenter(this));
                        Elements.Add(labelElement);
                    }

                    // Both templates are created when both exist, and the current selection
                    // decides which one starts collapsed, so a re-render keeps the selected look.
                    if (OwningLayer.ItemTemplate != null && DataItem != null)
                    {
                        FrameworkElement templateElement = OwningLayer.RenderItemTemplate(OwningLayer.ItemTemplate, OwningLayer.GetCenter(this));
                        if (this.IsSelected && OwningLayer.ItemSelectedTemplate != null)
                        {
                            templateElement.Visibility = Visibility.Collapsed;
                        }
                        Elements.Add(templateElement);
                    }

                    if (OwningLayer.ItemSelectedTemplate != null && DataItem != null)
                    {
                        FrameworkElement templateElement = OwningLayer.RenderItemTemplate(OwningLayer.ItemSelectedTemplate, OwningLayer.GetCenter(this));
                        if (this.IsSelected == false)
                        {
                            templateElement.Visibility = Visibility.Collapsed;
                        }
                        Elements.Add(templateElement);
                    }
                }
            }
            else if (this.ItemType == MapItemType.Point)
            {
                // For point items a template replaces the default point marker entirely, and
                // unlike areas it does not require a DataItem.
                if (OwningLayer.ItemTemplate != null)
                {
                    FrameworkElement templateElement = OwningLayer.RenderItemTemplate(OwningLayer.ItemTemplate, OwningLayer.OwningMap.ConvertPointForMap(this.Point));
                    Elements.Add(templateElement);

                    if (OwningLayer.ItemSelectedTemplate != null)
                    {
                        FrameworkElement selectedtemplateElement = OwningLayer.RenderItemTemplate(OwningLayer.ItemSelectedTemplate, OwningLayer.OwningMap.ConvertPointForMap(this.Point));
                        Elements.Add(selectedtemplateElement);

                        if (IsSelected)
                        {
                            templateElement.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            selectedtemplateElement.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    Elements.Add(OwningLayer.RenderPoint(Point));
                }

                if (OwningLayer.BubbleSizeRule != null)
                {
                    FrameworkElement ellipse = OwningLayer.RenderBubble(OwningLayer.OwningMap.ConvertPointForMap(Point));
                    Elements.Add(ellipse);
                }

                if (OwningLayer.LabelField != null || OwningLayer.LabelBinding != null)
                {
                    FrameworkElement labelElement = OwningLayer.RenderItemLabel(OwningLayer.OwningMap.ConvertPointForMap(Point));
                    Elements.Add(labelElement);
                }
            }

            // Palette brushes cycle by the item's position in the layer; with 5 brushes, item 7
            // gets brush 2. An item missing from Items keeps its current Fill.
            if (OwningLayer.FillBrushes != null && OwningLayer.FillBrushes.Count > 0)
            {

                int index = OwningLayer.Items.IndexOf(this);
                if (index >= 0)
                {
                    Fill = OwningLayer.FillBrushes[index % OwningLayer.FillBrushes.Count];
                }
            }

            this.PathStyle = OwningLayer.PathStyle;


            // Missing brushes are taken from the path style's setters. Only SolidColorBrush values
            // are used, copied into new brushes, because the hover and selection code only
            // highlights SolidColorBrush fills and strokes.
            if (Fill == null || Stroke == null)
            {
                if (this.PathStyle != null)
                {
                    foreach (Setter setter in this.PathStyle.Setters)
                    {
                        if (setter.Property == Shape.FillProperty)
                        {
                            if (Fill == null && setter.Value is SolidColorBrush)
                            {
                                Fill = new SolidColorBrush((setter.Value as SolidColorBrush).Color);
                            }
                        }
                        else if (setter.Property == Shape.StrokeProperty)
                        {
                            if (Stroke == null && setter.Value is SolidColorBrush)
                            {
                                Stroke = new SolidColorBrush((setter.Value as SolidColorBrush).Color);
                            }
                        }
                    }
                }
            }
            // A new SolidColorBrush is transparent, so Fill is never null from here on and paths
            // stay invisible until a rule or palette supplies a colour.
            if (Fill == null)
            {
                Fill = new SolidColorBrush();
            }


            if (Fill != null)
            {
                SetFillOnPaths(Fill);
            }

            // Removing the handler before adding it keeps one subscription per item across
            // repeated renders.
            if (OwningLayer.FillRule != null && OwningLayer.FillRule.Binding != null)
            {
                SetBinding(FillRuleValueProperty, OwningLayer.FillRule.Binding);
                if (OwningLayer.FillRule.TargetBinding != null)
                {
                    SetBinding(FillRuleTargetProperty, OwningLayer.FillRule.TargetBinding);
                }
                OwningLayer.FillRule.RuleChanged -= new EventHandler<EventArgs>(FillRule_RuleChanged);
                OwningLayer.FillRule.RuleChanged += new EventHandler<EventArgs>(FillRule_RuleChanged);
            }
            // Bubble sizing counts as dynamic only when the size rule has a binding; this flag
            // later limits mouse handling to the bubble.
            if (OwningLayer.BubbleSizeRule != null && OwningLayer.BubbleSizeRule.Binding != null)
            {
                bBubbleDynamicSize = true;
                SetBinding(BubbleSizeRuleValueProperty, OwningLayer.BubbleSizeRule.Binding);
                OwningLayer.BubbleSizeRule.RuleChanged -= new EventHandler<EventArgs>(BubbleSizeRule_RuleChanged);
                OwningLayer.BubbleSizeRule.RuleChanged += new EventHandler<EventArgs>(BubbleSizeRule_RuleChanged);
            }
            if (OwningLayer.BubbleFillRule != null && OwningLayer.BubbleFillRule.Binding != null)
            {
                SetBinding(BubbleFillRuleValueProperty, OwningLayer.BubbleFillRule.Binding);
                if (OwningLayer.BubbleFillRule.TargetBinding != null)
                {
                    SetBinding(BubbleFillRuleTargetProperty, OwningLayer.BubbleFillRule.TargetBinding);
                }
                OwningLayer.BubbleFillRule.RuleChanged -= new EventHandler<EventArgs>(BubbleFillRule_RuleChanged);
                OwningLayer.BubbleFillRule.RuleChanged += new EventHandler<EventArgs>(BubbleFillRule_RuleChanged);
            }
            // Initial bubble fill and size are computed only here; a bubble fill rule without a
            // size binding relies on its binding's change callback instead.
            if (bBubbleDynamicSize)
            {
                this.SignalUpdateBubbleFill();
                this.SignalUpdateBubbleSize();
            }
            foreach (FrameworkElement element in Elements)
            {
                element.DataContext = this;
                // When bubble sizing is dynamic, only the bubble gets hover handlers, so hovering
                // the region's paths neither highlights nor shows a popup.
                if (bBubbleDynamicSize == false || Map.IsBubble(element))
                {
                    element.MouseEnter -= new MouseEventHandler(Element_MouseEnter);
                    element.MouseEnter += new MouseEventHandler(Element_MouseEnter);

                    element.MouseLeave -= new MouseEventHandler(Element_MouseLeave);
                    element.MouseLeave += new MouseEventHandler(Element_MouseLeave);
                }
                // Keeps an item that was hidden before the rebuild hidden, since new elements
                // start visible.
                if (this.Visibility == Visibility.Collapsed)
                {
                    element.Visibility = Visibility.Collapsed;
                }
            }

            // Let the map know that this item has been rendered.
            Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Queued with BeginInvoke, so the rendered notification arrives after Render
                    // has returned rather than during it.
                    this.OwningLayer.InvokeItemRendered(this);
                }));
            
        }

        // When bubble rule values change.
        void BubbleFillRule_RuleChanged(object sender, EventArgs e)
        {
            // The rule handlers only queue work, so several rule changes cause queued updates
            // instead of immediate repainting.
            SignalUpdateBubbleFill();
        }
        void BubbleSizeRule_RuleChanged(object sender, EventArgs e)
        {
            SignalUpdateBubbleSize();
        }
        void FillRule_RuleChanged(object sender, EventArgs e)
        {
            SignalUpdateFill();
        }

        /// <summary>
        /// Defers the colour work through the shared DispatcherQueue instead of running it inside a
        /// property-change callback.
        /// </summary>
        void SignalUpdateBubbleFill()
        {
            DispatcherQueue.Current.QueueMethod(UpdateBubbleFill);
        }
        /// <summary>
        /// With a bubble palette, colour follows rank by descending size value, not data value.
        /// Example: items A, B, C with sizes 30, 10, 20 order as A, C, B; with 2 brushes, C gets
        /// brush 1 and B gets brush 0 (2 % 2). Otherwise a numeric value is mapped through the
        /// bubble fill rule.
        /// </summary>
        void UpdateBubbleFill()
        {
            if (OwningLayer.BubbleFillBrushes != null && OwningLayer.BubbleFillBrushes.Count > 0)
            {
                int index = 0;

                foreach (MapItem item in OwningLayer.Items.OrderByDescending(x => x.BubbleSizeRuleValue))
                {
                    if (item == this) break;
                    index++;
                }

                BubbleFill = OwningLayer.BubbleFillBrushes[index % OwningLayer.BubbleFillBrushes.Count];
            }
            else if (BubbleFillRuleValue is double || BubbleFillRuleValue is Int32 || BubbleFillRuleValue is float || BubbleFillRuleValue is decimal)
            {
                // Only double, int, float and decimal values get here; non-double values are
                // converted by formatting and re-parsing, and any other type falls through to the
                // default colour.
                double value = BubbleFillRuleValue is double ? (double)BubbleFillRuleValue : double.Parse(BubbleFillRuleValue.ToString());
                double? target = null;
                if (BubbleFillRuleTarget != null)
                {
                    target = Convert.ToDouble(BubbleFillRuleTarget);
                }
                if (OwningLayer.BubbleFillRule != null)
                {
                    Color color = OwningLayer.BubbleFillRule.GetColorForValue(OwningLayer, value, target, true);
                    // With animation, the existing brush's colour is tweened in place and
                    // BubbleFill keeps the same object; without it, a new brush replaces it.
                    if (OwningLayer.BubbleFillRule.AnimationDuration > 0 && BubbleFill is SolidColorBrush)
                    {
                        if ((BubbleFill as SolidColorBrush).Color != color)
                        {
                            AnimateFill(BubbleFill as SolidColorBrush, (BubbleFill as SolidColorBrush).Color, color, OwningLayer.BubbleFillRule.AnimationDuration,
                                OwningLayer.BubbleFillRule.GetStaggeredBeginTime(OwningLayer.BubbleFillRule.AnimationStaggerDelay));
                        }
                    }
                    else
                    {
                        BubbleFill = new SolidColorBrush(color);
                    }
                }
            }
            // The default bubble colour is the layer's default at alpha 128, which makes it half
            // transparent.
            if (BubbleFill == null)
            {
                Color color = OwningLayer.GetDefaultBubbleFillColor();
                BubbleFill = new SolidColorBrush(Color.FromArgb(128, color.R, color.G, color.B));
            }
            // Repainted explicitly because the animated path never calls the setter and a freshly
            // rendered ellipse needs the stored brush.
            SetFillOnBubble(BubbleFill);
        }
        /// <summary>
        /// Resets the area to zero first, so a missing or non-numeric value ends up hiding the
        /// bubble. The area is computed synchronously, and only the ellipse update is queued.
        /// </summary>
        void SignalUpdateBubbleSize()
        {
            this._bubbleSize = 0;

            if (BubbleSizeRuleValue is double || BubbleSizeRuleValue is Int32 || BubbleSizeRuleValue is float || BubbleSizeRuleValue is decimal)
            {
                double value = BubbleSizeRuleValue is double ? (double)BubbleSizeRuleValue : double.Parse(BubbleSizeRuleValue.ToString());
                this._bubbleSize = OwningLayer.BubbleSizeRule.GetSizeForValue(OwningLayer, value);
            }

            DispatcherQueue.Current.QueueMethod(UpdateBubbleSize);
        }

        /// <summary>
        /// Treats _bubbleSize as an area and draws a circle with that area. Example: 314.16 gives
        /// radius 10, so the ellipse is 20x20 with margin -10,-10, which centres it on its canvas
        /// point. An unchanged diameter only restores the visibility.
        /// </summary>
        internal void UpdateBubbleSize()
        {
            Ellipse bubble = this.GetBubble();
            if (bubble != null)
            {
                int bubbleAnimationDuration = OwningLayer.BubbleSizeRule != null ? OwningLayer.BubbleSizeRule.AnimationDuration : 0;
                int bubbleAnimationStaggerDelay = OwningLayer.BubbleSizeRule != null ? OwningLayer.BubbleSizeRule.AnimationStaggerDelay : 0;
                bubbleAnimationDuration = 0;

                if (_bubbleSize > 0)
                {
                    double dimension = Math.Sqrt(_bubbleSize / Math.PI);
                    // A hidden item's bubble stays collapsed; set even for an unchanged diameter,
                    // so a bubble collapsed for a zero or missing value shows again.
                    bubble.Visibility = this.Visibility;
                    if (bubble.Height != dimension * 2)
                    {
                        bubble.Height = dimension * 2;
                        bubble.Width = bubble.Height;
                        bubble.Margin = new Thickness(-dimension, -dimension, 0, 0);

                        // When a duration is set, the bubble is scaled from zero about its centre
                        // to full size with an ease-out, starting after the rule's staggered
                        // delay.
                        if (bubbleAnimationDuration > 0)
                        {
                            bubble.RenderTransform = new ScaleTransform()
                            {
                                CenterX = dimension,
                                CenterY = dimension,
                                ScaleX = 0,
                                ScaleY = 0
                            };

                            TimeSpan beginTime = OwningLayer.BubbleSizeRule == null ? TimeSpan.Zero : OwningLayer.BubbleSizeRule.GetStaggeredBeginTime(bubbleAnimationStaggerDelay);

                            Timeline animX = new DoubleAnimation()
                            {
                                From = 0,
                                To = 1,
                                BeginTime = beginTime,
                                Duration = new Duration(TimeSpan.FromMilliseconds(bubbleAnimationDuration)),
                                EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseOut }
                            };

                            Storyboard.SetTarget(animX, bubble.RenderTransform);
                            Storyboard.SetTargetProperty(animX, new PropertyPath("ScaleX"));

                            Timeline animY = new DoubleAnimation()
                            {
                                From = 0,
                                To = 1,
                                BeginTime = beginTime,
                                Duration = new Duration(TimeSpan.FromMilliseconds(bubbleAnimationDuration)),
                                EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseOut }
                            };

                            Storyboard.SetTarget(animY, bubble.RenderTransform);
                            Storyboard.SetTargetProperty(animY, new PropertyPath("ScaleY"));

                            Storyboard storyBoard = new Storyboard();
                            storyBoard.Children.Add(animX);
                            storyBoard.Children.Add(animY);
                            // Any earlier bubble storyboard is paused and replaced, so one bubble
                            // animation runs at a time.
                            if (this.Resources.Contains("BubbleAnimation"))
                            {
                                (Resources["BubbleAnimation"] as Storyboard).Pause();
                                Resources.Remove("BubbleAnimation");
                            }
                            this.Resources.Add("BubbleAnimation", storyBoard);
                            storyBoard.Begin();
                        }
                    }
                }
                else
                {
                    // Collapsing rather than zero-sizing keeps the bubble out of hit testing.
                    bubble.Visibility = Visibility.Collapsed;
                }
            }
        }

        void SignalUpdateFill()
        {
            DispatcherQueue.Current.QueueMethod(UpdateFill);
        }
        /// <summary>
        /// A numeric value is coloured through the fill rule, with the rule's opacity scaling
        /// alpha; for example alpha 255 with opacity 0.5 becomes 127 after the byte cast truncates.
        /// A non-numeric or missing value replaces any palette fill with the layer's default
        /// colour. A numeric value with no fill rule leaves Fill unchanged.
        /// </summary>
        void UpdateFill()
        {
            if (FillRuleValue is double || FillRuleValue is Int32 || FillRuleValue is float || FillRuleValue is decimal)
            {
                double value = FillRuleValue is double ? (double)FillRuleValue : double.Parse(FillRuleValue.ToString());
                double? target = null;
                if (FillRuleTarget != null)
                {
                    target = Convert.ToDouble(FillRuleTarget);
                }
                if (OwningLayer.FillRule != null)
                {
                    Color color = OwningLayer.FillRule.GetColorForValue(OwningLayer, value, target, true);
                    if (OwningLayer.FillRule.Opacity < 1)
                    {
                        color.A = (byte)(color.A * OwningLayer.FillRule.Opacity);
                    }
                    this.Fill = new SolidColorBrush(color);
                }
            }
            else
            {
                this.Fill = new SolidColorBrush(OwningLayer.GetDefaultFillColor());
            }
        }

        /// <summary>
        /// Returns the first element that Map.IsBubble accepts; null when there is none or when
        /// that element is not an Ellipse.
        /// </summary>
        internal Ellipse GetBubble()
        {
            foreach (FrameworkElement element in Elements)
            {
                if (Map.IsBubble(element))
                {
                    return element as Ellipse;
                }
            }
            return null;
        }

        void SetFillOnBubble(Brush fill) 
        {
            Ellipse bubble = GetBubble();
            if (bubble != null)
            {
                bubble.Fill = fill;
            }
        }
        /// <summary>
        /// Only Path elements change; labels, templates and the bubble keep their brushes.
        /// </summary>
        void SetFillOnPaths(Brush fill)
        {
            foreach (FrameworkElement element in Elements)
            {
                if (element is Path)
                {
                    (element as Path).Fill = fill;
                }
            }
        }
        void SetStrokeOnPaths(Brush stroke)
        {
            foreach (FrameworkElement element in Elements)
            {
                if (element is Path)
                {
                    (element as Path).Stroke = stroke;
                }
            }
        }

        /// <summary>
        /// Switch this item's display to selected style.
        /// </summary>
        internal void UpdateSelectedStyle(bool bSelected)
        {
            Ellipse bubble = GetBubble();
            // Template swapping happens only when a selected template exists, and it is driven by
            // each element's Tag type rather than by list position.
            if (this.OwningLayer.ItemSelectedTemplate != null)
            {
                foreach (FrameworkElement element in this.Elements)
                {
                    if (element.Tag is MapItemElementInfo)
                    {
                        if ((element.Tag as MapItemElementInfo).Type == MapItemElementType.SelectedTemplate)
                        {
                            element.Visibility = bSelected ? Visibility.Visible : Visibility.Collapsed;
                        }
                        else if ((element.Tag as MapItemElementInfo).Type == MapItemElementType.Template)
                        {
                            element.Visibility = !bSelected ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                }
            }
            // A bubble item highlights only its bubble, using a fully opaque version of the bubble
            // colour. Items without a bubble highlight both fill and stroke with stronger factors
            // than hover uses.
            if (bSelected)
            {
                if (bubble != null)
                {
                    if (BubbleFill is SolidColorBrush)
                    {
                        Color bubbleColor = (BubbleFill as SolidColorBrush).Color;
                        Color parentColor = Color.FromArgb(255, bubbleColor.R, bubbleColor.G, bubbleColor.B);
                        SetFillOnBubble(new SolidColorBrush(this.OwningLayer.GetHighlight(parentColor, 1.2, 30)));
                    }
                }
                else
                {
                    if (Fill is SolidColorBrush)
                    {
                        SetFillOnPaths(new SolidColorBrush(this.OwningLayer.GetHighlight((Fill as SolidColorBrush).Color, 1.4, 30)));
                    }
                    if (Stroke is SolidColorBrush)
                    {
                        SetStrokeOnPaths(new SolidColorBrush(this.OwningLayer.GetHighlight((Stroke as SolidColorBrush).Color, 1.4, 30)));
                    }
                }
            }
            else
            {
                // Deselection simply repaints the stored resting brushes, because highlights were
                // never written into Fill, Stroke or BubbleFill.
                if (bubble != null)
                {
                    SetFillOnBubble(BubbleFill);
                }
                else
                {
                    SetFillOnPaths(Fill);
                    SetStrokeOnPaths(Stroke);
                }
            }
        }

        /// <summary>
        /// A hover highlight applies only to unselected items, and only when selection is allowed
        /// or the layer popup is not set to visible; the popup and the event are raised in every
        /// enabled case. An Ellipse sender means the bubble, so only the bubble is highlighted.
        /// </summary>
        void Element_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!this.IsEnabled) return;

            if (IsSelected == false)
            {
                if (OwningLayer.AllowSelection || OwningLayer.PopupVisibility != MapPopupVisibility.On)
                {
                    if (sender is Ellipse)
                    {
                        if (BubbleFill is SolidColorBrush)
                        {
                            SetFillOnBubble(new SolidColorBrush(this.OwningLayer.GetHighlight((BubbleFill as SolidColorBrush).Color, 1.2, 25)));
                        }
                    }
                    else
                    {
                        if (Fill is SolidColorBrush)
                        {
                            SetFillOnPaths(new SolidColorBrush(this.OwningLayer.GetHighlight((Fill as SolidColorBrush).Color, 1.2, 25)));
                        }
                        if (Stroke is SolidColorBrush)
                        {
                            SetStrokeOnPaths(new SolidColorBrush(this.OwningLayer.GetHighlight((Stroke as SolidColorBrush).Color, 1.2, 25)));
                        }
                    }
                }
            }
            // The hovered element is passed to ShowPopup, so it can be the bubble, a path or a
            // template.
            OwningLayer.OwningMap.ShowPopup(this, sender as FrameworkElement);
            this.OwningLayer.InvokeItemMouseEnter(this);
        }
        /// <summary>
        /// Mirrors the hover conditions so the resting brushes are restored exactly when enter
        /// applied a highlight; the popup is always hidden.
        /// </summary>
        void Element_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this.IsEnabled) return;

            if (IsSelected == false)
            {
                if (OwningLayer.AllowSelection || OwningLayer.PopupVisibility != MapPopupVisibility.On)
                {
                    if (sender is Ellipse)
                    {
                        SetFillOnBubble(BubbleFill);
                    }
                    else
                    {
                        SetFillOnPaths(Fill);
                        SetStrokeOnPaths(Stroke);
                    }
                }
            }
            OwningLayer.OwningMap.HidePopup();
            this.OwningLayer.InvokeItemMouseLeave(this);

        }
    }
}
