/*
 * Draws layered map shapes on template canvases and lets the user pan and zoom them through one
 * shared transform that scales first and then translates. OnApplyTemplate finds the canvases and
 * overlays and hooks pointer gestures. The first size change initializes layers, loads the first
 * layer's shape file and replays calls that were queued while the control had no size. Pinch,
 * wheel, pan arrows, slider and overview taps all end in the private ZoomTo, which clamps the
 * centre and updates the transform, the slider and the overview box. Rendering clears and refills
 * the shape and template canvases, adding grid lines and a generated legend, while tooltips, area
 * selection and GeoJSON export read the same layers and projection.
 */
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Input;
using ComponentArt.Win.DataVisualization.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
namespace ComponentArt.Win.DataVisualization.Mapping
{
    using ManipulationModes = ComponentArt.Win.DataVisualization.Input.ManipulationModes;
    using ManipulationStartingEventArgs = ComponentArt.Win.DataVisualization.Input.ManipulationStartingEventArgs;
    using ManipulationDeltaEventArgs = ComponentArt.Win.DataVisualization.Input.ManipulationDeltaEventArgs;

    /// <summary>
    /// Required template parts are MapGrid, CanvasContainer, BackgroundCanvas, ShapeCanvas,
    /// TemplateCanvas, ZoomBoxElement and ZoomCanvas, and OnApplyTemplate throws when any of them
    /// is missing. The legend, popup, pan-zoom panel, pan arrows and slider are optional and are
    /// skipped when absent.
    /// </summary>
    [TemplatePart(Name = "PanZoomElement", Type = typeof(Grid))]
    [TemplatePart(Name = "ZoomBoxElement", Type = typeof(Border))]
    public class Map : Control, IControl, IDisposable, IPalettizable, IThemable, IMapRenderer
    {
        #region private instance data

        /// <summary>
        /// The one transform instance shared by the background canvas (when it is not fixed), the
        /// template canvas (when templates scale), grid-line geometry and popup placement. The
        /// constructor builds it as a group with the scale at index 0 and the translation at index
        /// 1, and Center, AnimateZoomTransform and Map_SizeChanged all index it that way.
        /// </summary>
        internal Transform ZoomTransform;
        internal Canvas BackgroundCanvas;
        internal Canvas ShapeCanvas;
        internal Canvas TemplateCanvas;
        internal Canvas ZoomCanvas;
        internal DashboardPopup Popup;

        /// <summary>
        /// Pan and zoom calls that arrive before the control has a size are queued here.
        /// Map_FirstSizeChanged runs them in order and then clears the list.
        /// </summary>
        private List<Action> _deferredActions = new List<Action>();
        /// <summary>
        /// Set at the end of OnApplyTemplate. Layers_CollectionChanged initializes a newly added
        /// first layer only once this is true.
        /// </summary>
        private bool _templateLoaded;
        private FrameworkElement _canvasContainer;
        private bool _allowMouseWheelZooming = true;
        private Grid _mapGrid;
        private ContentControl _legendElement;
        private FrameworkElement _panZoomElement;
        private FrameworkElement _panElement;
        private FrameworkElement _zoomBoxElement;
        private Slider _zoomSlider;
        private bool _allowAreaSelection;
        /// <summary>
        /// The default zero-size rectangle means no bounding box is known. ConvertPointForMap then
        /// skips projection and fitting, RenderGrid draws nothing, and GetGeoJSON leaves out bbox.
        /// </summary>
        private Rect _coordinateBoundingBox = new Rect();
        private double _coordinateGridInterval;
        private double _coordinateGridResolution;
        private ObservableCollection<MapLayer> _layers;
        private object _legendContent;
        /// <summary>
        /// When false, OnApplyTemplate gives the background canvas the shared zoom transform so it
        /// pans and zooms with the shapes. The value is only read there, so changing it afterwards
        /// has no effect until the template is applied again.
        /// </summary>
        private bool _fixBackground = true;
        private ObservableCollection<MapTranslation> _mapTranslations;
        private MapElementPosition _legendPosition = MapElementPosition.BottomRight;
        private Visibility _legendVisibility = Visibility.Collapsed;
        private MapProjection _projection = new EquirectangularMapProjection();
        private MapElementPosition _panZoomPosition;
        private bool _onApplyTemplateRunOnce;
        /// <summary>
        /// Pointer position on ShapeCanvas at press time. It is non-null only between press and
        /// release, and PointerMoved draws a selection rectangle only while it is set.
        /// </summary>
        private Point? _mouseDownPoint;
        private Panel _selectRectangle;
        private Panel _selectCrossHairs;
        /// <summary>
        /// Fires every 200 ms on a thread-pool thread while the pan arrows hold mouse capture. It
        /// is stopped with Change(-1, -1) on button release or on a new press.
        /// </summary>
        private Timer _panTimer;
        /// <summary>
        /// The most recent mouse event over the pan arrows. PanApply reads the pointer position
        /// from it on every tick, so moving the mouse while the button is held changes the pan
        /// direction.
        /// </summary>
        private MouseEventArgs _panMouseEvent;        
        private FrameworkElement _downloadProgressIndicator;
        /// <summary>
        /// When false, templated content is not scaled with the map. TemplateContentHide and
        /// TemplateContentShow instead place each element at its zoomed location.
        /// </summary>
        private bool _scaleTemplates = true;
        /// <summary>
        /// The template content that TemplateContentHide collapsed; TemplateContentShow makes only
        /// these visible again, so collapsed templates, bubbles and hidden items stay collapsed.
        /// </summary>
        private HashSet<FrameworkElement> _hiddenTemplateContent = new HashSet<FrameworkElement>();
        internal static Random RandomGenerator = new Random();
        private Effect _canvasEffect;               

        #endregion
        
        public static DependencyProperty CanvasEffectProperty = DependencyProperty.Register("CanvasEffect", typeof(Effect), typeof(Map), null);

        /// <summary>
        /// The default grid line brush is opaque mid-grey.
        /// </summary>
        public static DependencyProperty CoordinateGridBrushProperty = DependencyProperty.Register(
            "CoordinateGridBrush",
            typeof(Brush),
            typeof(Map),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 128, 128, 128))));

        public static DependencyProperty DownloadProgressTemplateProperty = DependencyProperty.Register("DownloadProgressTemplate", typeof(DataTemplate), typeof(Map), null);

        // the wrapper function is needed on some versions of .net to get around command interop issues - specifically having to do with silverlight to wpf compatibility
        public static readonly DependencyProperty InternalDataContextProperty =
            DependencyProperty.Register("InternalDataContext", typeof(object), typeof(Map), new PropertyMetadata(DataContextChanged));

        /// <summary>
        /// Runs whenever InternalDataContext changes; through the path-less binding set in the
        /// constructor, that follows the control's own DataContext. Each layer receives the new
        /// value so that its bindings resolve against the same source.
        /// </summary>
        private static void DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Map m = sender as Map;
            foreach (MapLayer i in m.Layers)
            {
                i.DataContext = e.NewValue;
            }
        }

        /// <summary>
        /// Holds the current scale. AnimateZoomTransform writes it after changing the transform,
        /// and the public Zoom setter goes through ZoomTo rather than setting this property
        /// directly.
        /// </summary>
        public static DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(Map), new PropertyMetadata(1.0));

        #region Constructors

        public Map()
        {
            DefaultStyleKey = typeof(Map);

            // Scale first, translate second. The scale acts about the middle of the canvas (the
            // centre is set in Map_SizeChanged), and the translation of -(centreX - width/2) *
            // scale then moves the requested point to the middle of the view.
            TransformGroup group = new TransformGroup();
            group.Children.Add(new ScaleTransform());
            group.Children.Add(new TranslateTransform());
            ZoomTransform = group;

            SetBinding(InternalDataContextProperty, new System.Windows.Data.Binding()); // this fakes the binding behavior of datacontext on windows but works on silverlight
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Wires up the template. Required parts are fetched in order and throw if absent, overlays
        /// are placed from their position properties, and gesture handling is attached to the
        /// canvas container. The resize handlers are hooked last so that layer start-up waits for
        /// the first real size.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Theme and palette are resolved only the first time a template is applied; later
            // template applications reuse the result.
            if (!_onApplyTemplateRunOnce)
            {
                _onApplyTemplateRunOnce = true;

                Theming.UpdateTheme(this);
                Palette.UpdateEffectivePalette(this);
            }

            base.OnApplyTemplate();
            // MapGrid is also the panel that ShowProgressIndicator and HideProgressIndicator add
            // the download indicator to and remove it from.
            _mapGrid = GetTemplateChild("MapGrid") as Grid; // don't listen to resharper warning, the "as" operator and null check are necessary, cast is not!
            if (_mapGrid == null)
                throw new Exception("Map Grid not found in template!");

            _canvasContainer = GetTemplateChild("CanvasContainer") as FrameworkElement;
            if (_canvasContainer != null)
            {
                // A single manipulation manager over the canvas container turns mouse, wheel and
                // touch input into pan, pinch-scale, tap and pointer events, and every gesture
                // handler below is wired to it. Pressing captures the pointer through it, so drags
                // keep reporting after the pointer leaves the container.
                ManipulationManager mm = new ManipulationManager(_canvasContainer, ManipulationModes.Pan | ManipulationModes.Rotate | ManipulationModes.Scale | ManipulationModes.Select);
                mm.ManipulationStarting += new EventHandler<ManipulationStartingEventArgs>(mm_ManipulationStarting);
                mm.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(mm_ManipulationDelta);
                mm.PointerMoved += new EventHandler<PointerEventArgs>(mm_PointerMoved);
                mm.PointerPressed += new EventHandler<PointerEventArgs>(mm_PointerPressed);
                mm.PointerReleased += new EventHandler<PointerEventArgs>(mm_PointerReleased);
                mm.PointerExited += new EventHandler<PointerEventArgs>(mm_PointerExited);
                mm.PointerWheelChanged += new EventHandler<PointerEventArgs>(mm_PointerWheelChanged);
                mm.Tapped += new EventHandler<TappedEventArgs>(mm_Tapped);
                mm.DoubleTapped += new EventHandler<TappedEventArgs>(mm_DoubleTapped);
            }
            else
                throw new Exception("Canvas container not found in template!");
            

            _legendElement = GetTemplateChild("LegendElement") as ContentControl;
            if (_legendElement != null)
            {
                // Placement is read from the enum's name. A name starting with "Top" aligns to the
                // top, a name ending with "Left" aligns left, and anything else falls to bottom or
                // right. The zoom box and the pan-zoom panel use the same rule.
                _legendElement.VerticalAlignment = LegendPosition.ToString().StartsWith("Top") ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                _legendElement.HorizontalAlignment = LegendPosition.ToString().EndsWith("Left") ? HorizontalAlignment.Left : HorizontalAlignment.Right;

                // Legend content assigned before the template existed is pushed into the legend
                // element now and made visible.
                if (LegendContent != null)
                {
                    _legendElement.Content = LegendContent;
                    _legendElement.Visibility = Visibility.Visible;
                }
            }

            Popup = GetTemplateChild("Popup") as DashboardPopup;

            BackgroundCanvas = GetTemplateChild("BackgroundCanvas") as Canvas;
            if (BackgroundCanvas != null)
            {
                // The transform instance is shared, not copied, so every change ZoomTo makes to it
                // moves this canvas as well.
                if (!FixBackground)
                    BackgroundCanvas.RenderTransform = ZoomTransform;
            }
            else
                throw new Exception("Background Canvas not found in template!");

            ShapeCanvas = GetTemplateChild("ShapeCanvas") as Canvas; 
            if (ShapeCanvas == null)
                throw new Exception("Shape Canvas not found in template!");

            TemplateCanvas = GetTemplateChild("TemplateCanvas") as Canvas;
            if (TemplateCanvas != null)
            {
                // With ScaleTemplates false, the template canvas stays untransformed.
                // TemplateContentShow then positions its items at their zoomed locations, so they
                // keep their native size.
                if(ScaleTemplates)
                    TemplateCanvas.RenderTransform = ZoomTransform;
            }
            else
                throw new Exception("Template Canvas not found in template!");

            _zoomBoxElement = GetTemplateChild("ZoomBoxElement") as FrameworkElement;
            if (_zoomBoxElement != null)
            {
                _zoomBoxElement.VerticalAlignment = ZoomBoxPosition.ToString().StartsWith("Top") ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                _zoomBoxElement.HorizontalAlignment = ZoomBoxPosition.ToString().EndsWith("Left") ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                // VisibleWhenZoomed shows the box only above zoom 1. Because && binds tighter than
                // ||, this reads as Visible OR (VisibleWhenZoomed AND Zoom > 1).
                _zoomBoxElement.Visibility = ZoomBoxVisibility == MapElementVisibility.Visible || ZoomBoxVisibility == MapElementVisibility.VisibleWhenZoomed && Zoom > 1 ? Visibility.Visible : Visibility.Collapsed;
            }
            else
                throw new Exception("ZoomBox Border not found in template!");

            ZoomCanvas = GetTemplateChild("ZoomCanvas") as Canvas;
            if (ZoomCanvas != null)
            {
                // A separate manager on the overview canvas listens only for taps, and each tap
                // recentres the main map.
                ManipulationManager zoomBoxMM = new ManipulationManager(ZoomCanvas);
                zoomBoxMM.Tapped += new EventHandler<TappedEventArgs>(zoomCanvas_mm_Tapped);
            }
            else
                throw new Exception("Zoom Canvas not found in template!");

            _panZoomElement = GetTemplateChild("PanZoomElement") as FrameworkElement;

            if (_panZoomElement != null)
            {
                _panZoomElement.VerticalAlignment = PanZoomPosition.ToString().StartsWith("Top") ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                _panZoomElement.HorizontalAlignment = PanZoomPosition.ToString().EndsWith("Left") ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                _panZoomElement.Visibility = PanZoomVisibility == MapElementVisibility.Visible || PanZoomVisibility == MapElementVisibility.VisibleWhenZoomed && Zoom > 1 ? Visibility.Visible : Visibility.Collapsed;
            }

            _panElement = GetTemplateChild("PanElement") as FrameworkElement;
            if (_panElement != null)
            {
                _panElement.Cursor = Cursors.Hand;
                // Removing a handler before adding it keeps a single subscription when the
                // template is applied more than once. The SizeChanged handlers below use the same
                // pattern.
                _panElement.MouseLeftButtonDown -= new MouseButtonEventHandler(PanArrowsElement_MouseLeftButtonDown);
                _panElement.MouseLeftButtonDown += new MouseButtonEventHandler(PanArrowsElement_MouseLeftButtonDown);
            }

            _zoomSlider = GetTemplateChild("ZoomSlider") as Slider;
            if (_zoomSlider != null)
            {
                // The slider works on the natural log of the zoom, so equal slider steps multiply
                // the zoom by the same factor. With the default maximum of 20, the range is 0 to
                // about 3.0, and ZoomSlider_ValueChanged turns a slider value back into a zoom
                // with Math.Exp.
                _zoomSlider.Minimum = Math.Log(1.0);
                _zoomSlider.Maximum = Math.Log(_zoomMaximum);
                _zoomSlider.Value = _zoomSlider.Minimum;
                _zoomSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(ZoomSlider_ValueChanged);
            }

            _templateLoaded = true;

            // Map_FirstSizeChanged detaches itself after one run and does the deferred start-up
            // work. Map_SizeChanged stays attached and handles clipping and redrawing on every
            // resize.
            SizeChanged -= new SizeChangedEventHandler(Map_FirstSizeChanged);
            SizeChanged += new SizeChangedEventHandler(Map_FirstSizeChanged);
            SizeChanged -= new SizeChangedEventHandler(Map_SizeChanged);
            SizeChanged += new SizeChangedEventHandler(Map_SizeChanged);
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// True once either drawing canvas holds any children, grid lines included.
        /// </summary>
        internal bool HasRenderedElements
        {
            get
            {
                return (ShapeCanvas != null && ShapeCanvas.Children.Count > 0) || (TemplateCanvas != null && TemplateCanvas.Children.Count > 0);
            }
        }

        #endregion

        #region Public instance methods

        void zoomCanvas_mm_Tapped(object sender, TappedEventArgs e)
        {
            // An empty overview canvas means no zoom box was rendered, so the tap is ignored. The
            // tap position in ZoomCanvas coordinates is passed directly as the new map centre, and
            // ZoomTo clamps it into range.
            if (ZoomCanvas.Children.Count > 0)
            {
                Point p = e.GetPosition(ZoomCanvas);
                PanTo(p.X, p.Y, TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Zoom at the start of a manipulation. Pinch deltas report a cumulative scale, so the
        /// target zoom is this value times that scale rather than the current zoom times it.
        /// </summary>
        private double zoomStart = 1;

        void mm_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            zoomStart = Zoom;
        }

        /// <summary>
        /// A double tap raises the item event only when the tapped element belongs to an item.
        /// Unlike single taps, there is no fallback that searches by position.
        /// </summary>
        void mm_DoubleTapped(object sender, TappedEventArgs e)
        {
            if (!IsEnabled)
                return;

            // The event's original source is matched against each item's rendered elements and
            // their visual descendants.
            FrameworkElement o = e.OriginalSource as FrameworkElement;
            MapItem item = FindItem(o);

            if (item != null)
            {
                item.OwningLayer.InvokeItemDoubleClick(item);
            }
        }

        /// <summary>
        /// Tapped event handler for the ManipulationManager defined over the Map.
        /// </summary>        
        void mm_Tapped(object sender, TappedEventArgs e)
        {
            if (!IsEnabled)
                return;

            FrameworkElement o = e.OriginalSource as FrameworkElement;
            MapItem item = FindItem(o);

            // try to find item by coordinates, in case originalsource is not an actual element, but a parent panel
            if (item == null)
                item = FindItem(e.GetPosition(this));

            if (item != null)
            {
                MapLayer layer = item.OwningLayer;
                
                // The item click event fires on every tap on an item, before any selection
                // handling and whether or not the layer allows selection.
                layer.InvokeItemClick(item);

                if (layer.AllowSelection)
                {
                    // For an item that is already selected, Control removes it. Without Control,
                    // a selection of several items is reduced to this item alone, and a sole
                    // selection is left unchanged.
                    bool control = (Keyboard.Modifiers & ModifierKeys.Control) > 0;
                    if (layer.SelectedItems.Contains(item))
                    {
                        if (control)
                        {
                            layer.SelectedItems.Remove(item);
                            layer.InvokeItemSelectionChanged();
                        }
                        else
                        {
                            if (layer.SelectedItems.Count > 1)
                            {
                                layer.SelectedItems.Clear();
                                layer.SelectedItems.Add(item);
                                layer.InvokeItemSelectionChanged();
                            }
                            else { } // the item is already selected, and it's the only selected item
                        }
                    }
                    else
                    {
                        // An unselected item joins the existing selection only when the layer
                        // allows multiple selection and Control is held; otherwise it replaces the
                        // whole selection. Every branch that changes the selection raises the
                        // layer's selection-changed event once, after the edit.
                        bool ok = layer.AllowMultipleSelection && control;
                        if (!ok)
                        {
                            layer.SelectedItems.Clear();
                        }
                        layer.SelectedItems.Add(item);
                        layer.InvokeItemSelectionChanged();
                    }
                }
            }
        }

        /// <summary>
        /// ManipulationDelta event handler for the ManipulationManager defined over the Map.
        /// Used for implementing Pan/Zoom on the Map.
        /// </summary>        
        void mm_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // A scale other than 1 is treated as a pinch and takes precedence, so any translation
            // in the same delta is ignored. A pure translation pans, divided by Zoom so that the
            // map moves the same screen distance as the finger at any zoom.
            if (e.Delta.Scale != 1.0)
            {
                double animationDuration = 100.0;
                double zoomMin = 1;
                double zoomMax = ZoomMaximum;            

                // zoom in the direction of the pinch, not necessarily the center of the map
                Point pinchCenter = e.Position;
                // The new centre moves halfway from the current centre toward the pinch point, in
                // unzoomed units. Example: width 800, zoom 1, centre 400 and a pinch at x 600 give
                // 400 + 200 / 2 = 500; at zoom 2 the same pinch gives 450.
                Point newCenter = new Point(Center.X + (pinchCenter.X - ShapeCanvas.ActualWidth / 2) / (2 * Zoom), Center.Y + (pinchCenter.Y - ShapeCanvas.ActualHeight / 2) / (2 * Zoom));

                // The target is clamped to [1, ZoomMaximum]. Example: zoomStart 2 with a
                // cumulative scale of 0.3 gives a raw 0.6, which becomes 1.
                double zoom = Math.Min(zoomMax, Math.Max(zoomMin, zoomStart * e.Cumulative.Scale));

                ZoomTo(zoom, newCenter.X, newCenter.Y, TimeSpan.FromMilliseconds(animationDuration));
                // Any open popup is closed at once, because the map is moving under its anchor.
                HidePopupNow();
            }
            else if (e.Delta.Translation.X != 0.0 || e.Delta.Translation.Y != 0.0)
            {
                PanBy(-e.Delta.Translation.X / Zoom, -e.Delta.Translation.Y / Zoom, TimeSpan.Zero);
                HidePopupNow();
            }
        }

        void mm_PointerWheelChanged(object sender, PointerEventArgs e)
        {
            if (AllowMouseWheelZooming)
            {
                double zoomMin = 1;
                double zoomMax = ZoomMaximum;
                double zoomFactorUp = 1.5;
                double zoomFactorDown = 1.5;
                double animationDuration = 300.0;


                PointerPoint currentPoint = e.GetCurrentPoint(this.ShapeCanvas);
                // Each wheel notch multiplies or divides the zoom by 1.5, and the result is
                // clamped to [1, ZoomMaximum]. Example: from zoom 1, scrolling up gives 1.5 and
                // then 2.25; scrolling down from 1 gives 0.667, which clamps back to 1.
                double delta = currentPoint.Properties.MouseWheelDelta > 0 ? zoomFactorUp : 1 / zoomFactorDown;
                double zoomScale = Math.Min(zoomMax, Math.Max(zoomMin, Zoom * delta));

                // zoom in the direction of the mouse position, not necessarily the center of the map
                Point relativeToScreenPosition = e.GetCurrentPoint(this.ShapeCanvas).Position;                
                // Uses the same halfway-toward-the-pointer centre as pinch handling, so repeated
                // wheel steps drift the view toward the cursor.
                Point newCenter = new Point(this.Center.X + (relativeToScreenPosition.X - ShapeCanvas.ActualWidth / 2) / (2 * Zoom), this.Center.Y + (relativeToScreenPosition.Y - ShapeCanvas.ActualHeight / 2) / (2 * Zoom));

                ZoomTo(zoomScale, newCenter.X, newCenter.Y, TimeSpan.FromMilliseconds(animationDuration));
                HidePopupNow();
            }
        }

        void mm_PointerExited(object sender, PointerEventArgs e)
        {
            // The crosshairs are removed when the pointer leaves, and PointerMoved recreates them
            // when it returns.
            if (_selectCrossHairs != null)
            {
                ShapeCanvas.Children.Remove(_selectCrossHairs);
                _selectCrossHairs = null;
            }
        }

        /// <summary>
        /// Pointer event handler for the ManipulationManager set on the Map.
        /// This is used for area selection.
        /// </summary>        
        void mm_PointerPressed(object sender, PointerEventArgs e)
        {
            // A press on the canvas container itself (empty map space), made without Control,
            // clears every layer's selection before a possible drag begins.
            bool control = (e.KeyModifiers & VirtualKeyModifiers.Control) > 0;
            if (!control && e.OriginalSource == _canvasContainer)
            {
                foreach (MapLayer i in Layers)
                {
                    i.SelectedItems.Clear();
                }
            }

            // Recording the press point arms area selection. PointerMoved draws the rectangle only
            // while this is set and AllowAreaSelection is true.
            _mouseDownPoint = e.GetCurrentPoint(this.ShapeCanvas).Position;

            ((ManipulationManager)sender).CapturePointer();
        }

        void mm_PointerReleased(object sender, PointerEventArgs e)
        {
            ((ManipulationManager)sender).ReleasePointer();

            if (_selectRectangle != null)
            {
                // A click without a drag leaves a zero-size rectangle, which selects nothing. With
                // Control held, new hits are added to the existing selections instead of replacing
                // them.
                if (_selectRectangle.ActualHeight > 0 && _selectRectangle.ActualWidth > 0)
                {
                    bool control = (e.KeyModifiers & VirtualKeyModifiers.Control) > 0;
                    SelectRectangle(ElementToRect(_selectRectangle), !control);
                }
                
                // The rectangle is always removed and the press point cleared, so the next drag
                // starts fresh.
                this.ShapeCanvas.Children.Remove(_selectRectangle);
                _selectRectangle = null;
            }
            _mouseDownPoint = null;
        }

        void mm_PointerMoved(object sender, PointerEventArgs e)
        {
            Point p = e.GetCurrentPoint(this.ShapeCanvas).Position;

            if (AllowAreaSelection)
            {
                if (_selectCrossHairs == null)
                {
                    // The crosshairs are built once and afterwards only moved. Each direction has
                    // a solid white line under a black line dashed one on, one off, so the
                    // crosshair shows on both light and dark shapes. The lines run from minus to
                    // plus the control size so they reach every edge wherever the pointer is, and
                    // the 0.5 offset centres a 1-pixel stroke on a pixel.
                    _selectCrossHairs = new Canvas() { IsHitTestVisible = false, Opacity = 0.7 };
                    _selectCrossHairs.Children.Add(new Line() { X1 = -this.ActualWidth, X2 = this.ActualWidth, Y1 = 0.5, Y2 = 0.5, StrokeThickness = 1.0, Stroke = new SolidColorBrush(Colors.White) });
                    _selectCrossHairs.Children.Add(new Line() { X1 = -this.ActualWidth, X2 = this.ActualWidth, Y1 = 0.5, Y2 = 0.5, StrokeThickness = 1.0, Stroke = new SolidColorBrush(Colors.Black), StrokeDashArray = { 1.0, 1.0 } });
                    _selectCrossHairs.Children.Add(new Line() { Y1 = -this.ActualHeight, Y2 = this.ActualHeight, X1 = 0.5, X2 = 0.5, StrokeThickness = 1.0, Stroke = new SolidColorBrush(Colors.White) });
                    _selectCrossHairs.Children.Add(new Line() { Y1 = -this.ActualHeight, Y2 = this.ActualHeight, X1 = 0.5, X2 = 0.5, StrokeThickness = 1.0, Stroke = new SolidColorBrush(Colors.Black), StrokeDashArray = { 1.0, 1.0 } });
                    ShapeCanvas.Children.Add(_selectCrossHairs);
                }
                _selectCrossHairs.SetValue(Canvas.TopProperty, p.Y);
                _selectCrossHairs.SetValue(Canvas.LeftProperty, p.X);
            }
            else if (_selectCrossHairs != null)
            {
                ShapeCanvas.Children.Remove(_selectCrossHairs);
                _selectCrossHairs = null;
            }

            // The rectangle spans the press point and the current point in either direction.
            // Example: pressing at (100, 50) and moving to (40, 120) gives Left 40, Top 50, Width
            // 60 and Height 70. Width and Height are set explicitly because ElementToRect reads
            // them rather than the actual size.
            if (_mouseDownPoint != null && AllowAreaSelection)
            {
                if (_selectRectangle == null)
                {
                    _selectRectangle = new Grid() { IsHitTestVisible = false };
                    _selectRectangle.Children.Add(new Rectangle() { StrokeThickness = 1.0, Stroke = new SolidColorBrush(Colors.White) });
                    _selectRectangle.Children.Add(new Rectangle() { StrokeThickness = 1.0, Stroke = new SolidColorBrush(Colors.Black), StrokeDashArray = new DoubleCollection() { 4.0, 4.0 } });                    
                    ShapeCanvas.Children.Add(_selectRectangle);
                }

                _selectRectangle.SetValue(Canvas.TopProperty, Math.Min(_mouseDownPoint.Value.Y, p.Y));
                _selectRectangle.SetValue(Canvas.LeftProperty, Math.Min(_mouseDownPoint.Value.X, p.X));
                _selectRectangle.Width = Math.Abs(p.X - _mouseDownPoint.Value.X);
                _selectRectangle.Height = Math.Abs(p.Y - _mouseDownPoint.Value.Y);
            }
        }

        /// <summary>
        /// Turns a source coordinate into a position on ShapeCanvas.
        /// </summary>
        public System.Windows.Point ConvertPointForMap(System.Windows.Point p)
        {
            return ConvertPointForMap(p, true);
        }

        /// <summary>
        /// A point goes through every MapTranslation in order, then through MapProjection, and, for
        /// the screen, is then fitted into ShapeCanvas. With convertForScreen false, the projected
        /// point is returned, which is what GeoJSON export writes. With no bounding box, the
        /// translated point is returned unprojected.
        /// </summary>
        public System.Windows.Point ConvertPointForMap(System.Windows.Point p, bool convertForScreen)
        {
            // Before the template is applied there is no canvas to fit into, so the input is
            // returned unchanged.
            if (convertForScreen && ShapeCanvas == null)
                return p;

            Point np = new Point(p.X, p.Y);

            foreach (MapTranslation t in MapTranslations)
            {
                np = t.Translate(np);
            }

            if (CoordinateBoundingBox == new Rect())
                return np;

            Rect b = this.MapProjection.Convert(this.CoordinateBoundingBox);
            np = this.MapProjection.Convert(np);

            if (convertForScreen)
            {
                Canvas target = ShapeCanvas;

                double heightRatio = target.ActualHeight / b.Height;
                double widthRatio = target.ActualWidth / b.Width;

                // Using one ratio for both axes keeps the aspect ratio. The unused space on the
                // looser axis is split evenly into two borders.
                double ratio = Math.Min(heightRatio, widthRatio);

                double heightBounder = target.ActualHeight - b.Height * ratio;
                double widthBounder = target.ActualWidth - b.Width * ratio;

                // Y is flipped because projected Y grows upward while canvas Y grows downward.
                // Example: a canvas of 800 x 600 and a projected box at X -180, Y -90, sized 360 x
                // 180, give ratio min(600/180, 800/360) = 2.22 and a height border of 600 - 400 =
                // 200. The point (0, 0) then maps to X = 180 * 2.22 = 400 and Y = 600 - 200 - 100
                // = 300, the middle of the canvas.
                np.X = (np.X - b.X) * ratio + (widthBounder) / 2;
                np.Y = target.ActualHeight - (np.Y - b.Y) * ratio - (heightBounder) / 2;
            }

            return np;
        }

        public void Dispose()
        {
            this.SizeChanged -= Map_SizeChanged;
            HidePopupNow();
        }

        public void HidePopup()
        {
            if (Popup != null)
            {
                Popup.Hide();
            }
        }

        public void HidePopupNow()
        {
            if (Popup != null)
            {
                Popup.HideNow();
            }
        }

        public bool ScaleTemplates
        {
            get { return _scaleTemplates;  }
            set { _scaleTemplates = value; }
        }

        public void ShowPopup(MapItem item)
        {
            ShowPopup(item, null);
        }

        /// <summary>
        /// Nothing is shown for a null item, a missing popup part, an item whose layer is owned by
        /// another map, or a layer with popups turned off.
        /// </summary>
        public void ShowPopup(MapItem item, FrameworkElement element)
        {
            MapLayer layer = item != null ? item.OwningLayer : null;
            if (item == null
                || layer == null
                || Popup == null
                || layer.OwningMap != this
                || layer.PopupVisibility == MapPopupVisibility.Off)
                return;

            // Without an explicit element, the item's first rendered element is used. An item with
            // no elements shows nothing.
            if (element == null && item.Elements.Count > 0)
                element = item.Elements[0];

            if (element == null)
                return;

            // With OnIfHasData, an item that has no data item closes any popup that is already
            // open.
            if (layer.PopupVisibility == MapPopupVisibility.OnIfHasData && item.DataItem == null)
            {
                HidePopup();
                return;
            }

            // The fill passed to popup templates is the bubble fill only when the layer has a
            // bubble fill rule and the item has a bubble fill; otherwise it is the item's own
            // fill.
            MapPopupDataContext dataContext = new MapPopupDataContext() { DataItem = item.DataItem };
            if (item.BubbleFill != null && layer.BubbleFillRule != null)
                dataContext.Fill = item.BubbleFill;
            else // default to fill color of the actual item on the map, or if no fill rule is set, then the bubble is just a point and the bubble "fill" will be the same as the item
                dataContext.Fill = item.Fill;

            Popup.IndexTemplate = layer.PopupIndexTemplate;
            // The header is chosen in this order: the data context when an index template is set
            // without an index field; then the index field, the label field and the data binding
            // key, each looked up in the item's metadata; and finally the first metadata value,
            // which may be null.
            if (layer.PopupIndexTemplate != null && String.IsNullOrEmpty(layer.PopupIndexField))
                Popup.Index = dataContext;
            else if (!String.IsNullOrEmpty(layer.PopupIndexField) && item.MetaData.ContainsKey(layer.PopupIndexField))
                Popup.Index = item.MetaData[layer.PopupIndexField];
            else if (!String.IsNullOrEmpty(layer.LabelField) && item.MetaData.ContainsKey(layer.LabelField))
                Popup.Index = item.MetaData[layer.LabelField];
            else if (!String.IsNullOrEmpty(layer.DataBindingMetaDataKey) && item.MetaData.ContainsKey(layer.DataBindingMetaDataKey))
                Popup.Index = item.MetaData[layer.DataBindingMetaDataKey];
            else
                Popup.Index = item.MetaData.Values.FirstOrDefault();

            Popup.ValueTemplate = layer.PopupValueTemplate;
            if (layer.PopupValueTemplate != null)
                Popup.Value = dataContext;
            else
            {
                // Without a value template, the value shown is the first rule value present,
                // checking bubble fill, then bubble size, then fill. Doubles and ints are
                // formatted with group separators and no decimals, so 12345.6 shows as 12,346
                // under an English culture.
                object val = null;
                if (layer.BubbleFillRule != null && item.BubbleFillRuleValue != null)
                    val = item.BubbleFillRuleValue;
                else if (layer.BubbleSizeRule != null && item.BubbleSizeRuleValue != null)
                    val = item.BubbleSizeRuleValue;
                else if (layer.FillRule != null && item.FillRuleValue != null)
                    val = item.FillRuleValue;

                if (val is Double || val is Int32)
                    val = string.Format("{0:N0}", val);

                Popup.Value = val;
            }

            // When both slots are empty, the popup is closed immediately rather than shown empty.
            if (Popup.Value == null && Popup.Index == null)
            {
                HidePopupNow();
                return;
            }

            // The anchor is the top centre of the item's bubble, converted into ShapeCanvas space.
            // Without a bubble, it is 2 units below the top centre of the largest polygon's
            // bounds, run through the zoom transform because those bounds are unzoomed. Either
            // way, it is then clamped so that it lies inside the control's bounds.
            Point p;
            Ellipse bubble = item.GetBubble();
            if (bubble != null)
            {
                p = bubble.TransformToVisual(ShapeCanvas).Transform(new Point(bubble.ActualWidth / 2, 0));
            }
            else
            {
                Rect r = item.GetLargestPolygonBoundingRectangle();
                p = new Point(r.X + r.Width / 2, r.Y + 2);
                p = ZoomTransform.Transform(p);
            }

            p.X = Math.Min(ActualWidth, Math.Max(0, p.X));
            p.Y = Math.Min(ActualHeight, Math.Max(0, p.Y));

            Popup.ShowChrome = layer.PopupShowDefaultChrome;
            Popup.Show(ShapeCanvas, p);
            Popup.Tag = this;
        }

        /// <summary>
        /// Bubbles are the ellipses on TemplateCanvas that IsBubble recognises by their
        /// element-info tag; all other template content is skipped.
        /// </summary>
        List<FrameworkElement> IMapRenderer.GetBubbleElements()
        {
            var elements = new List<FrameworkElement>();
            foreach (FrameworkElement element in TemplateCanvas.Children)
            {
                if (IsBubble(element))
                {
                    elements.Add(element);
                }
            }
            return elements;
        }

        /// <summary>
        /// Deltas are in unzoomed canvas units. A pan is a zoom by a factor of 1 around the shifted
        /// centre, so ZoomTo's clamping also keeps a pan from moving past the edges of the map.
        /// </summary>
        public void PanBy(double deltaX, double deltaY, TimeSpan duration)
        {
            if (ActualHeight == 0 || ActualHeight == 0)
            {
                _deferredActions.Add(() => PanBy(deltaX, deltaY, duration));
                return;
            }

            ZoomBy(1, Center.X + deltaX, Center.Y + deltaY, duration);
        }

        /// <summary>
        /// Like PanBy, but to an absolute centre. It defers nothing itself; the private ZoomTo
        /// queues the call when the control has no size.
        /// </summary>
        public void PanTo(double x, double y, TimeSpan duration)
        {
            ZoomBy(1, x, y, duration);
        }

        /// <summary>
        /// Both canvases come from the template, so there is nothing to draw into before
        /// OnApplyTemplate. At design time rendering happens at once; at run time it is queued on
        /// the current dispatcher queue and runs after the current work.
        /// </summary>
        public void Redraw()
        {
            if (ShapeCanvas == null || TemplateCanvas == null)
                return; // template hasn't been loaded yet

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                RenderContentsNow();
            }
            else
            {
                DispatcherQueue.Current.QueueMethod(RenderContentsNow);
            }
        }

        /// <summary>
        /// Only layers that allow both selection and multiple selection take part.
        /// </summary>
        public void SelectRectangle(Rect selectionRect, bool clearPreviousSelections)
        {
            double selectionArea = selectionRect.Height * selectionRect.Width;

            // we're not going to use the actual intersected area (as a percentage of selection area) to evaluate selections because if you drag around smaller polygons, they may not be detected
            // we therefore use an algorithm where the selection rectangle intersection area is compared relative to the smaller of the selection, and the item
            // if that value is larger than 10% of the smaller of the two different areas, then that item is selected 

            foreach (MapLayer layer in Layers)
            {
                if (layer.AllowSelection && layer.AllowMultipleSelection)
                {
                    if (clearPreviousSelections) 
                        layer.SelectedItems.Clear();

                    foreach (MapItem i in layer.Items)
                    {
                        Rect r = i.GetBoundingRectangle();
                        double itemArea = r.Height * r.Width;
                        // Rect.Intersect leaves an empty rectangle when the two do not overlap, so
                        // such items are skipped before any division.
                        r.Intersect(selectionRect);
                        if (!r.IsEmpty)
                        {
                            double intersectionArea = r.Height * r.Width;
                            // The overlap is measured against the smaller of the item and the
                            // selection, and anything above 10% selects the item. Example: a 100 x
                            // 100 drag that fully covers a 20 x 20 item gives 400 / 400 = 1, and a
                            // 50 x 50 corner of a 1000 x 1000 item gives 2500 / 10000 = 0.25, so
                            // both are selected.
                            double relativeArea = intersectionArea / Math.Min(itemArea, selectionArea);

                            if (relativeArea > 0.1)
                            {
                                layer.SelectedItems.Add(i);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns to zoom 1, centred on the middle of the control, which shows the whole map.
        /// </summary>
        public void ZoomReset()
        {
            if (ActualHeight == 0 || ActualHeight == 0)
            {
                _deferredActions.Add(() => ZoomReset());
                return;
            }

            ZoomTo(1, this.ActualWidth / 2, this.ActualHeight / 2, System.TimeSpan.Zero);
        }

        /// <summary>
        /// A factor of 1 keeps the zoom and only moves the centre, which is how PanBy and PanTo
        /// work.
        /// </summary>
        public void ZoomBy(double factor, double centerX, double centerY, TimeSpan duration)
        {
            ZoomTo(factor * Zoom, centerX, centerY, duration);
        }

        /// <summary>
        /// Keeps the current centre. ZoomTo still clamps it so that the view stays within the map
        /// at the new scale.
        /// </summary>
        public void ZoomTo(double scale)
        {
            if (ActualHeight == 0 || ActualHeight == 0)
            {
                _deferredActions.Add(() => ZoomTo(scale));
                return;
            }

            ZoomTo(scale, Center.X, Center.Y, TimeSpan.Zero);
        }

        public void ZoomTo(double newZoomScale, double centerX, double centerY, TimeSpan duration)
        {
            ZoomTo(newZoomScale, centerX, centerY, duration, false);
        }

        /// <summary>
        /// The item's bounds are turned back into unzoomed coordinates, and the largest zoom that
        /// still fits them in ShapeCanvas is used, never below 1. Example: a canvas of 800 x 600
        /// and bounds of 200 x 100 give min(4, 6) = 4, centred on the middle of the bounds.
        /// </summary>
        public void ZoomTo(MapItem item, TimeSpan duration)
        {
            Rect screenRect = ZoomTransform.Inverse.TransformBounds(item.GetBoundingRectangle());
            double widthScale = ShapeCanvas.ActualWidth / screenRect.Width;
            double heightScale = ShapeCanvas.ActualHeight / screenRect.Height;
            double zoomScale = Math.Max(1, Math.Min(widthScale, heightScale));

            double zoomX = screenRect.X + screenRect.Width / 2;
            double zoomY = screenRect.Y + screenRect.Height / 2;
            ZoomTo(zoomScale, zoomX, zoomY, duration);
        }

        #endregion

        #region Private instance methods

        /// <summary>
        /// The slider holds the natural log of the zoom, so a value of 0.693 means zoom 2.
        /// ZoomFromSlider passes a flag so that ZoomTo does not write back into the slider.
        /// </summary>
        private void ZoomSlider_ValueChanged(object sender, object e)
        {            
            ZoomFromSlider(Math.Exp(((Slider)sender).Value));                       
        }
         
        /// <summary>
        /// Start-up work that needs a real size. Layers not yet owned by this map are initialized,
        /// the first layer loads its shape file if it has one, theme and palette are refreshed, and
        /// calls queued while the size was zero are replayed in order. The handler detaches first,
        /// so it runs once per template application.
        /// </summary>
        private void Map_FirstSizeChanged(object sender, SizeChangedEventArgs e)
        {           
            SizeChanged -= new SizeChangedEventHandler(Map_FirstSizeChanged);
            Licensing.VerifyLicense(this);

            foreach (MapLayer layer in Layers)
            {
                if (layer.OwningMap != this)
                    layer.Initialize(this);
            }

            if (Layers.Count > 0 && Layers[0].ShapeFile != null)
                Layers[0].Load(Layers[0].ShapeFile);

            Theming.UpdateTheme(this);
            Palette.UpdateEffectivePalette(this);

            foreach (Action action in _deferredActions)
            {
                action.Invoke();
            }
            _deferredActions.Clear();
        }

        /// <summary>
        /// Clipping keeps zoomed shapes from drawing outside the control, and a zero size closes
        /// the popup instead of redrawing. The scale-centre update at the end runs after either
        /// branch and keeps the zoom pivot at the middle of ShapeCanvas.
        /// </summary>
        private void Map_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _canvasContainer.Clip = new RectangleGeometry() { Rect = new Rect(0, 0, this.ActualWidth, this.ActualHeight) };

            if (e.NewSize.IsEmpty || e.NewSize.Height == 0 || e.NewSize.Width == 0)
                HidePopupNow();
            else
                Redraw();

                ((ZoomTransform as TransformGroup).Children[0] as ScaleTransform).CenterX = ShapeCanvas.ActualWidth / 2;
                ((ZoomTransform as TransformGroup).Children[0] as ScaleTransform).CenterY = ShapeCanvas.ActualHeight / 2;

        }

        /// <summary>
        /// A press starts a repeating pan. Any running timer is stopped and the event is kept for
        /// its position. If mouse capture succeeds, a timer pans every 200 ms, starting at once,
        /// until the button is released; otherwise a single pan step is made.
        /// </summary>
        private void PanArrowsElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_panTimer != null)
            {
                _panTimer.Change(-1, -1);
                _panTimer = null;
            }
            if (_panElement != null)
            {
                _panMouseEvent = e;
                if (_panElement.CaptureMouse())
                {
                    _panElement.MouseLeftButtonUp -= new MouseButtonEventHandler(PanArrowsElement_MouseLeftButtonUp);
                    _panElement.MouseLeftButtonUp += new MouseButtonEventHandler(PanArrowsElement_MouseLeftButtonUp);
                    _panElement.MouseMove -= new MouseEventHandler(PanArrowsElement_MouseMove);
                    _panElement.MouseMove += new MouseEventHandler(PanArrowsElement_MouseMove);
                    _panTimer = new Timer(PanCallback, null, 0, 200);
                }
                else
                    PanCallback(null);
            }
        }

        /// <summary>
        /// Set while a pan step is waiting on the dispatcher, so that timer ticks arriving in the
        /// meantime do not queue more steps.
        /// </summary>
        private bool _panQueued;

        private void PanApply(object ignore)
        {
            if (_panElement != null && _panMouseEvent != null)
            {
                Point p = _panMouseEvent.GetPosition(_panElement);
                // The pointer's offset from the centre of the arrows, as a fraction of half their
                // size, clamped to [-1, 1]. The far right edge gives 1 and the centre gives 0.
                double xRatio = Math.Max(-1, Math.Min(1, (p.X - _panElement.ActualWidth / 2) / (_panElement.ActualWidth / 2)));
                double yRatio = Math.Max(-1, Math.Min(1, (p.Y - _panElement.ActualHeight / 2) / (_panElement.ActualHeight / 2)));

                const double ratio = 0.2;

                // A full-strength step moves 20% of the canvas, divided by the zoom. Example: a
                // canvas 800 wide at zoom 2, with the pointer at the right edge, moves 800 * 0.2 /
                // 2 = 80 units per tick.
                double xRange = ShapeCanvas.ActualWidth * ratio / Zoom;
                double yRange = ShapeCanvas.ActualHeight * ratio / Zoom;

                double panX = xRange * xRatio;
                double panY = yRange * yRatio;

                // The step is cut so that the centre stays between 0 and the canvas size. A zero
                // result skips the call entirely.
                panX = Math.Min(ShapeCanvas.ActualWidth - Center.X, Math.Max(0 - Center.X, panX));
                panY = Math.Min(ShapeCanvas.ActualHeight - Center.Y, Math.Max(0 - Center.Y, panY));

                if (panY != 0 || panX != 0)
                {
                    PanBy(panX, panY, TimeSpan.Zero);
                }
            }
        }

        /// <summary>
        /// Timer ticks arrive off the UI thread, so the pan step is posted to the dispatcher. The
        /// flag is cleared only after the step has run.
        /// </summary>
        private void PanCallback(object state)
        {
            if (!_panQueued)
            {
                Dispatcher.BeginInvoke(new Action(() => { PanApply(null); _panQueued = false; }));

                _panQueued = true;
            }
        }

        /// <summary>
        /// Only the latest event is kept, and the next timer tick uses its position.
        /// </summary>
        private void PanArrowsElement_MouseMove(object sender, MouseEventArgs e)
        {
            _panMouseEvent = e;
        }

        private void PanArrowsElement_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            if (_panElement != null)
            {
                _panElement.ReleaseMouseCapture();
                _panElement.MouseLeftButtonUp -= new MouseButtonEventHandler(PanArrowsElement_MouseLeftButtonUp);
                _panElement.MouseMove -= new MouseEventHandler(PanArrowsElement_MouseMove);
            }
            if (_panTimer != null)
            {
                _panTimer.Change(-1, -1);
                _panTimer = null;
            }
        }

        /// <summary>
        /// A visual hit on any framework element hands the search to the element lookup, and that
        /// lookup's result, even null, is returned as is. Only when nothing is hit does the search
        /// fall back to the item whose centre is nearest by the layer's own distance measure.
        /// Because the test is &lt;=, a later item wins a tie, and null is returned only when no
        /// layer has items.
        /// </summary>
        internal MapItem FindItem(Point p)
        {
            HitTestResult r = VisualTreeHelper.HitTest(this, p);
            if (r != null && r.VisualHit is FrameworkElement)
            {
                // one hit found in the visual tree
                return FindItem(r.VisualHit as FrameworkElement);
            }

            // otherwise, we need to measure our own distance
            MapItem closestItem = null;
            double closestDistance = Double.PositiveInfinity;

            // Map Items currently exist in the "translated coordinate system", but not the zoomed coordinate system because of the way that the canvas (_allShapesCanvas) is set up,
            // so we have to basically invert the zoom transformation
            p = ZoomTransform.Inverse.Transform(p);

            foreach (MapLayer layer in Layers)
            {
                foreach (MapItem item in layer.Items)
                {
                    double distance = layer.GetDistance(layer.GetCenter(item), p);                    
                    if (distance <= closestDistance)
                    {
                        closestDistance = distance;
                        closestItem = item;
                    }
                }
            }

            return closestItem;
        }

        /// <summary>
        /// Matches the element against each item's rendered elements and, failing that, against all
        /// of their visual descendants breadth first, so a hit on a child inside a templated item
        /// still finds the item. The first match in layer and item order wins.
        /// </summary>
        internal MapItem FindItem(FrameworkElement element)
        {
            foreach (MapLayer layer in Layers)
            {
                foreach (MapItem item in layer.Items)
                {
                    // check the actual item's rendered elements
                    foreach (FrameworkElement e in item.Elements)
                    {
                        // if specific instance was in the map's visual tree
                        if (ReferenceEquals(element, e))
                        {
                            return item;
                        }
                        else
                        {
                            // if it wasn't, or the element instance in the map's visual tree is one level under the item-level instance, let's recurse down the tree to find and compare the rest
                            var descendants = e.WalkVisualTreeBreadthFirst();

                            foreach (var descendant in descendants)
                            {
                                if (ReferenceEquals(element, descendant))
                                    return item;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Hide the progress indicator.
        /// </summary>
        internal void HideProgressIndicator()
        {
            if (_downloadProgressIndicator != null)
            {
                if (_mapGrid != null)
                    _mapGrid.Children.Remove(_downloadProgressIndicator);

                _downloadProgressIndicator = null;
            }
        }

        /// <summary>
        /// Show the progress indicator.        
        /// </summary>
        internal void ShowProgressIndicator(int percent)
        {
            // The indicator is created once from DownloadProgressTemplate, with the percent as its
            // data context, and centred over MapGrid. Later calls only update the percent. With no
            // template, nothing is shown.
            if (_downloadProgressIndicator == null)
            {
                if (DownloadProgressTemplate != null)
                {
                    _downloadProgressIndicator = DownloadProgressTemplate.LoadContent() as FrameworkElement;
                    _downloadProgressIndicator.DataContext = percent;
                    _downloadProgressIndicator.HorizontalAlignment = HorizontalAlignment.Center;
                    _downloadProgressIndicator.VerticalAlignment = VerticalAlignment.Center;
                    
                    if (_mapGrid != null)
                        _mapGrid.Children.Add(_downloadProgressIndicator);

                }
            }
            else
            {
                _downloadProgressIndicator.DataContext = percent;
            }
        }

        /// <summary>
        /// Full rebuild: both canvases are emptied and grid lines are added. Every item of every
        /// layer then renders itself in layer order, and each layer is told when its items are
        /// done. Finally the overview box, unless hidden, and the legend, when visible, are drawn
        /// from the first layer.
        /// </summary>
        internal void RenderContentsNow()
        {
            ShapeCanvas.Children.Clear();
            TemplateCanvas.Children.Clear();

            RenderGrid();


            foreach (MapLayer l in Layers)
            {
                foreach (MapItem i in l.Items)
                {
                    i.Render();
                }
                l.InvokeItemsRendered();
            }


            // Design-time placeholder, centred vertically by a top margin of half the height minus
            // 12, which is half the 24-point font size.
            if (DesignerProperties.GetIsInDesignMode(this) && ShapeCanvas.Children.Count == 0 && TemplateCanvas.Children.Count == 0)
            {
                ShapeCanvas.Children.Add(new TextBlock() { Foreground = new SolidColorBrush(Color.FromArgb(255, 127, 127, 127)), Text = "No map data loaded.", FontSize = 24, Width = this.ActualWidth, TextAlignment = TextAlignment.Center, Margin = new Thickness(0, this.ActualHeight / 2 - 12, 0, 0) });
            }

            if (ZoomBoxVisibility != MapElementVisibility.Hidden && Layers.Count > 0)
                Layers[0].RenderZoomBox(ZoomCanvas);

            if (LegendVisibility == System.Windows.Visibility.Visible && Layers.Count > 0)
            {
                RenderLegend();
            }
        }

        internal void RenderGridLine(Point p1, Point p2)
        {
            // The spacing, in source coordinates, between sampled points: the explicit resolution
            // if set, or else one pixel's worth of the bounding box width.
            double step = CoordinateGridResolution > 0 ? CoordinateGridResolution : CoordinateBoundingBox.Width / this.ActualWidth;
            double xdiff = (p2.X - p1.X);
            double ydiff = (p2.Y - p1.Y);


            PathFigure pf = new PathFigure() { IsClosed = false };
            PathFigureCollection pfc = new PathFigureCollection();
            pfc.Add(pf);

            // start the path at P1
            pf.StartPoint = ConvertPointForMap(p1);


            // walk the line
            double t = 0;
            // Sampling the line and projecting each sample lets grid lines curve under non-linear
            // projections. Example: a meridian from -90 to 90 with a resolution of 1 steps t by
            // 1/180, giving 181 segments. Each sample goes through ConvertPointForMap, so the
            // geometry is in screen space and then carries the zoom transform.
            while (t <= 1.0)
            {
                Point p = new Point(p1.X + xdiff * t, p1.Y + ydiff * t);
                pf.Segments.Add(new LineSegment() { Point = ConvertPointForMap(p) });
                t += step / Math.Max(xdiff, ydiff);
            }

            PathGeometry pg = new PathGeometry() { Figures = pfc };

            pg.Transform = ZoomTransform;

            Path p2path = new Path() { Data = pg };
            p2path.StrokeThickness = 0.5;
            p2path.Stroke = CoordinateGridBrush;

            p2path.Tag = "GridLine";
            // Grid lines are inserted at the front, below the shapes, and tagged so that
            // RenderGrid can later strip them from the front of the list.
            ShapeCanvas.Children.Insert(0, p2path);
        }

        internal void RenderGrid()
        {
            if (ShapeCanvas != null)
            {
                // Removes only the leading run of tagged grid lines, which is where RenderGridLine
                // puts them.
                while (ShapeCanvas.Children.Count > 0 && ShapeCanvas.Children[0] is FrameworkElement && (string)(ShapeCanvas.Children[0] as FrameworkElement).Tag == "GridLine")
                {
                    ShapeCanvas.Children.RemoveAt(0);
                }
            }

            // Without the template there is no canvas yet; a non-positive interval or a missing
            // bounding box means no grid is drawn.
            if (ShapeCanvas == null || CoordinateGridInterval <= 0 || CoordinateBoundingBox == new Rect())
                return;

            // render lines that run from top to bottom
            double lineInterval = CoordinateGridInterval;
            double pointInterval = CoordinateGridInterval;

            // Lines sit on whole multiples of the interval inside the box. Example: Left -175,
            // Right 170 and interval 30 give x from ceil(-5.83) * 30 = -150 to floor(5.67) * 30 =
            // 150, which is eleven meridians.
            for (double x = Math.Ceiling(CoordinateBoundingBox.Left / lineInterval) * lineInterval; x <= Math.Floor(CoordinateBoundingBox.Right / lineInterval) * lineInterval; x += lineInterval)
            {
                Point p1 = new Point(x, CoordinateBoundingBox.Top);
                Point p2 = new Point(x, CoordinateBoundingBox.Bottom);
                RenderGridLine(p1, p2);
            }

            // Top and Bottom are ordered with Min and Max here, so the parallels are found
            // whichever way the box's Y runs.
            for (double y = Math.Ceiling(Math.Min(CoordinateBoundingBox.Bottom, CoordinateBoundingBox.Top) / pointInterval) * pointInterval; y <= Math.Floor(Math.Max(CoordinateBoundingBox.Bottom, CoordinateBoundingBox.Top) / pointInterval) * pointInterval; y += pointInterval)
            {
                Point p1 = new Point(CoordinateBoundingBox.Left, y);
                Point p2 = new Point(CoordinateBoundingBox.Right, y);
                RenderGridLine(p1, p2);
            }
        }

        /// <summary>
        /// Builds a legend from the first layer's fill rule or, if it has none, from its bubble
        /// size rule. Content set by the caller is left alone; only content tagged Generated by an
        /// earlier run is replaced.
        /// </summary>
        private void RenderLegend()
        {
            if (LegendVisibility == Visibility.Collapsed || Layers.Count == 0)
                return;

            if (LegendContent != null && !(LegendContent is FrameworkElement && (string)((FrameworkElement)LegendContent).Tag == "Generated"))
                return;

            if (Layers[0].FillRule != null)
            {
                ComponentArt.Win.DataVisualization.Common.Legend legend = new Legend()
                {
                    Margin = new Thickness(7),
                    CornerRadius = new CornerRadius(2),
                    Background = new SolidColorBrush(Color.FromArgb(96, 127, 127, 127)),
                    Foreground = new SolidColorBrush(Colors.White)
                };
                #region FillRule

                if (Layers[0].FillRule.MaxColor.A > 0)
                {

                    // A maximum of 1 or less is shown as percentages.
                    bool smallValueRange = Layers[0].FillRule.MaxValue <= 1.0;

                    NumberFormat numberFormat = smallValueRange ? NumberFormat.Percent : NumberFormat.Decimal;

                    // Treats double.MinValue as "no bound": such a rule gets no stepped entries,
                    // but its change event is still hooked.
                    if (Layers[0].FillRule.MaxValue > double.MinValue)
                    {
                        // The rule's maximum is rounded to the nearest power of ten and halved
                        // when the maximum is under 80% of that power. Example: 900 gives 1000,
                        // while 3200 gives 10000, halved to 5000. The legend then lists that
                        // bound, half of it, a tenth of it and 0, from top to bottom.
                        double upperBound = Math.Pow(10, Math.Round(Math.Log10(Layers[0].FillRule.MaxValue)));
                        if (Layers[0].FillRule.MaxValue / upperBound < 0.8)
                            upperBound /= 2;

                        // hardcode a 4-level color scale for now
                        legend.LegendItems.Add(new LegendItem() { ItemSymbolFillType = LegendItemFillType.Shape, ItemSymbolColor = Layers[0].FillRule.GetColorForValue(Layers[0], upperBound), Data = NumberFormatting.FormatNumber(upperBound, numberFormat)});
                        legend.LegendItems.Add(new LegendItem() { ItemSymbolFillType = LegendItemFillType.Shape, ItemSymbolColor = Layers[0].FillRule.GetColorForValue(Layers[0], upperBound / 2), Data = NumberFormatting.FormatNumber(upperBound / 2, numberFormat)});
                        legend.LegendItems.Add(new LegendItem() { ItemSymbolFillType = LegendItemFillType.Shape, ItemSymbolColor = Layers[0].FillRule.GetColorForValue(Layers[0], upperBound / 10), Data = NumberFormatting.FormatNumber(upperBound / 10, numberFormat)});
                        legend.LegendItems.Add(new LegendItem() { ItemSymbolFillType = LegendItemFillType.Shape, ItemSymbolColor = Layers[0].FillRule.GetColorForValue(Layers[0], 0), Data = NumberFormatting.FormatNumber(0, numberFormat)});
                    }

                    // Removing before adding keeps a single subscription however often the legend
                    // is rebuilt; a change to the rule clears the content and rebuilds it.
                    Layers[0].FillRule.RuleChanged -= new System.EventHandler<System.EventArgs>(FillRule_RuleChanged);
                    Layers[0].FillRule.RuleChanged += new System.EventHandler<System.EventArgs>(FillRule_RuleChanged);                    
                }
                else if (Layers[0].FillRule.Colors != null && Layers[0].FillRule.Colors.Count > 0 && Layers[0].FillRule.TargetBinding == null)
                {
                    // The colour-list legend applies only when MaxColor is transparent and the
                    // rule has no target binding.
                    bool smallValueRange = true;
                    foreach (var mapping in Layers[0].FillRule.Colors)
                    {
                        if (mapping.Value < 0.0 || mapping.Value > 1.0)
                        {
                            smallValueRange = false;
                            break;
                        }
                    }
                    NumberFormat numberFormat = smallValueRange ? NumberFormat.Percent : NumberFormat.Decimal;

                    foreach (var mapping in Layers[0].FillRule.Colors)
                    {
                        LegendItem item = new LegendItem() { ItemSymbolFillType = LegendItemFillType.Shape, ItemSymbolColor = mapping.Color };
                        // A discrete list labels each colour with its value. An interpolated list
                        // labels a range up to the next mapping, and the last mapping as "value
                        // +". Example: mappings at 0, 10 and 50 give "0 - 10", "10 - 50" and "50
                        // +".
                        if (Layers[0].FillRule.Colors.InterpolationMode == ValueColorInterpolationMode.None)
                        {
                            item.Data = NumberFormatting.FormatNumber(mapping.Value, numberFormat);
                        }
                        else // interpolated
                        {
                            int mindex = Layers[0].FillRule.Colors.IndexOf(mapping);
                            var nextMapping = mindex < Layers[0].FillRule.Colors.Count - 1 ? Layers[0].FillRule.Colors[mindex + 1] : null;
                            if (nextMapping == null)
                                item.Data = NumberFormatting.FormatNumber(mapping.Value, numberFormat) + " +";
                            else
                                item.Data = NumberFormatting.FormatNumber(mapping.Value, numberFormat) + " - " + NumberFormatting.FormatNumber(nextMapping.Value, numberFormat);
                        }
                        legend.LegendItems.Insert(0, item); // insert at the beginning since it needs to be the way data value increases, top to bottom
                    }
                }

                #endregion

                // Setting LegendContent pushes the legend into the template's legend element.
                LegendContent = legend;
            }
            else if (Layers[0].BubbleSizeRule != null)
            {
                ValueSizeMappings valueSizeMappings = null;
                #region BubbleSizeRule

                if (Layers[0].BubbleSizeRule.MaxSize != null)
                {
                    // For a bounded rule, the sizes are derived using the same rounded bound as
                    // the fill legend, scaled by the bound over the maximum. Example: a maximum of
                    // 900 and MaxSize 50 give a bound of 1000 and sizes of about 55.6, 27.8 and
                    // 5.6 for the values 1000, 500 and 100.
                    if (Layers[0].BubbleSizeRule.MaxValue > double.MinValue) // bounded
                    {
                        valueSizeMappings = new ValueSizeMappings();

                        double upperBound = Math.Pow(10, Math.Round(Math.Log10(Layers[0].BubbleSizeRule.MaxValue)));
                        if (Layers[0].BubbleSizeRule.MaxValue / upperBound < 0.8)
                            upperBound /= 2;

                        double max = upperBound / Layers[0].BubbleSizeRule.MaxValue * Convert.ToDouble(Layers[0].BubbleSizeRule.MaxSize);
                        valueSizeMappings.Add(new ValueSizeMapping() { Size = max, Value = upperBound });
                        valueSizeMappings.Add(new ValueSizeMapping() { Size = max / 2, Value = upperBound / 2 });
                        valueSizeMappings.Add(new ValueSizeMapping() { Size = max / 10, Value = upperBound / 10 });
                    }

                    Layers[0].BubbleSizeRule.RuleChanged -= BubbleSizeRule_RuleChanged;
                    Layers[0].BubbleSizeRule.RuleChanged += BubbleSizeRule_RuleChanged;
                    
                }
                else
                {
                    // Without MaxSize, the rule's own value-size list is shown as is.
                    valueSizeMappings = Layers[0].BubbleSizeRule.Sizes;
                }

                if (valueSizeMappings != null)
                {
                    bool smallValueRange = true;
                    foreach (var mapping in valueSizeMappings)
                    {
                        if (mapping.Value < 0.0 || mapping.Value > 1.0)
                        {
                            smallValueRange = false;
                            break;
                        }
                    }
                    NumberFormat numberFormat = smallValueRange ? NumberFormat.Percent : NumberFormat.Decimal;

                    Grid grid = new Grid() { Margin = new Thickness(5) };
                    foreach (var mapping in valueSizeMappings)
                    {
                        // Size is taken as an area, so the radius is the square root of size over
                        // pi. A size of 55.6 gives a radius of about 4.2 and a circle about 8.4
                        // across. Entries with a non-positive size are skipped.
                        double radius = Math.Sqrt(mapping.Size / Math.PI);
                        if (radius > 0)
                        {
                            Ellipse ellipse = new Ellipse()
                            {
                                Margin = new Thickness(5),
                                Height = radius * 2,
                                Width = radius * 2,
                                Fill = new SolidColorBrush(Color.FromArgb(255, 127, 127, 127))
                            };
                            // Two dashed outlines, one black and one white shifted by one dash
                            // unit, form an alternating ring that shows on any background.
                            Ellipse line = new Ellipse()
                            {
                                Margin = new Thickness(5),
                                Height = radius * 2,
                                Width = radius * 2,
                                StrokeDashArray = new DoubleCollection() { 2.0, 2.0 },
                                Stroke = new SolidColorBrush(Colors.Black)
                            };
                            Ellipse line2 = new Ellipse()
                            {
                                Margin = new Thickness(5),
                                Height = radius * 2,
                                Width = radius * 2,
                                StrokeDashArray = new DoubleCollection() { 2.0, 2.0 },
                                StrokeDashOffset = 1,
                                Stroke = new SolidColorBrush(Colors.White)
                            };
                            string valueString = NumberFormatting.FormatNumber(mapping.Value, numberFormat);
                            TextBlock textBlock = new TextBlock()
                            {
                                FontSize = 10,
                                Margin = new Thickness(5),
                                VerticalAlignment = VerticalAlignment.Center,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                Text = valueString,
                                Foreground = new SolidColorBrush(Colors.White)
                            };

                            // All four parts of an entry share the row at the current count, and
                            // the row definition is added after them. Each entry therefore gets
                            // its own Auto row, stacked in list order.
                            Grid.SetRow(ellipse, grid.RowDefinitions.Count);
                            Grid.SetRow(line, grid.RowDefinitions.Count);
                            Grid.SetRow(line2, grid.RowDefinitions.Count);
                            Grid.SetRow(textBlock, grid.RowDefinitions.Count);

                            grid.Children.Add(ellipse);
                            grid.Children.Add(line);
                            grid.Children.Add(line2);
                            grid.Children.Add(textBlock);
                            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        }
                    }
                    LegendContent = grid;
                }
                #endregion
            }

            // The tag lets the early return above recognise this content as generated, so the next
            // run replaces it.
            if (LegendContent is FrameworkElement)
                ((FrameworkElement)LegendContent).Tag = "Generated";
        }

        /// <summary>
        /// Dropping the current legend first means RenderLegend builds a fresh one instead of
        /// returning early on the old content.
        /// </summary>
        void BubbleSizeRule_RuleChanged(object sender, EventArgs e)
        {
            LegendContent = null;
            RenderLegend();
        }

        /// <summary>
        /// Same as for the bubble rule: the old legend is cleared so that the rebuild is not
        /// skipped.
        /// </summary>
        void FillRule_RuleChanged(object sender, EventArgs e)
        {
            LegendContent = null;
            RenderLegend();
        }

        /// <summary>
        /// For unscaled templates: each element is moved to its location under the current
        /// transform and hidden.
        /// </summary>
        internal void TemplateContentHide()
        {
            foreach (FrameworkElement element in TemplateCanvas.Children)
            {
                if (element.Tag is MapItemElementInfo)
                {
                    Point location = ZoomTransform.Transform((element.Tag as MapItemElementInfo).Location);

                    element.SetValue(Canvas.LeftProperty, location.X);
                    element.SetValue(Canvas.TopProperty, location.Y);
                    if (element.Visibility == Visibility.Visible)
                        _hiddenTemplateContent.Add(element);
                    element.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Moves the elements to their zoomed locations, rounded to whole pixels, so they draw
        /// crisply at their native size, and shows again those that TemplateContentHide collapsed.
        /// </summary>
        internal void TemplateContentShow()
        {
            foreach (FrameworkElement element in TemplateCanvas.Children)
            {
                if (element.Tag is MapItemElementInfo)
                {
                    Point location = ZoomTransform.Transform((element.Tag as MapItemElementInfo).Location);
                    element.SetValue(Canvas.LeftProperty, Math.Round(location.X));
                    element.SetValue(Canvas.TopProperty, Math.Round(location.Y));
                    if (_hiddenTemplateContent.Contains(element))
                        element.Visibility = Visibility.Visible;
                }
            }
            _hiddenTemplateContent.Clear();
        }

        #endregion

        #region Protected properties

        #endregion

        #region Public instance properties

        public bool AllowAreaSelection
        {
            get { return _allowAreaSelection; }
            set { _allowAreaSelection = value; }
        }

        public bool AllowMouseWheelZooming
        {
            get { return _allowMouseWheelZooming; }
            set { _allowMouseWheelZooming = value; }
        }

        public Effect CanvasEffect
        {
            get { return GetValue(CanvasEffectProperty) as Effect; }
            set { SetValue(CanvasEffectProperty, value); }
        }

        /// <summary>
        /// The view centre in unzoomed canvas units. The translation holds -(centre - width/2) *
        /// zoom, so width/2 - translation/zoom gives the centre back. Example: width 800, zoom 2
        /// and centre 500 give a translation of -200, and 400 - (-200 / 2) = 500.
        /// </summary>
        public Point Center
        {
            get
            {
                Point p = new Point(this.ActualWidth / 2, this.ActualHeight / 2);
                if (ZoomTransform is TransformGroup && (ZoomTransform as TransformGroup).Children.Count > 0 && (ZoomTransform as TransformGroup).Children[0] is ScaleTransform)
                {
                    TranslateTransform tt = (ZoomTransform as TransformGroup).Children[1] as TranslateTransform;
                    p.X -= tt.X / Zoom;
                    p.Y -= tt.Y / Zoom;
                }
                return p;
            }
        }

        /// <summary>
        /// The source-coordinate extent that ConvertPointForMap fits into ShapeCanvas. Setting it
        /// causes no redraw. Layers_CollectionChanged resets it when every layer has been removed.
        /// </summary>
        public Rect CoordinateBoundingBox
        {
            get { return _coordinateBoundingBox; }
            set { _coordinateBoundingBox = value; }
        }

        public bool CoordinateBoundingBoxAutoAdjust
        {
            get;
            set;
        }

        public Brush CoordinateGridBrush
        {
            get { return GetValue(CoordinateGridBrushProperty) as Brush; }
            set { SetValue(CoordinateGridBrushProperty, value); }
        }

        /// <summary>
        /// Spacing, in source units, between grid lines; each set redraws only the grid.
        /// </summary>
        public double CoordinateGridInterval
        {
            get { return _coordinateGridInterval; }
            set
            {
                _coordinateGridInterval = value;
                RenderGrid();
            }
        }

        /// <summary>
        /// Distance, in source units, between samples along a grid line. Zero or less falls back to
        /// one pixel's worth of the box width.
        /// </summary>
        public double CoordinateGridResolution
        {
            get { return _coordinateGridResolution; }
            set
            {
                _coordinateGridResolution = value;
                RenderGrid();
            }
        }

        public DataTemplate DownloadProgressTemplate
        {
            get { return GetValue(DownloadProgressTemplateProperty) as DataTemplate; }
            set { SetValue(DownloadProgressTemplateProperty, value); }
        }

        public bool FixBackground
        {
            get { return _fixBackground; }
            set { _fixBackground = value; }
        }

        /// <summary>
        /// Created on first access and hooked to Layers_CollectionChanged. Every access also
        /// initializes any layer not yet owned by this map, so reading Layers is enough to attach
        /// new layers.
        /// </summary>
        public ObservableCollection<MapLayer> Layers
        {
            get
            {
                if (_layers == null)
                {
                    _layers = new ObservableCollection<MapLayer>();
                    _layers.CollectionChanged += Layers_CollectionChanged;
                }

                foreach (MapLayer i in _layers)
                {
                    if (i.OwningMap != this)
                        i.Initialize(this);
                }

                return _layers;
            }
        }

        /// <summary>
        /// Stores the value and, once the template is loaded, shows it using the current
        /// LegendVisibility. RenderLegend treats content tagged Generated as its own and anything
        /// else as supplied by the caller.
        /// </summary>
        public object LegendContent
        {
            get { return _legendContent; }
            set
            {
                _legendContent = value;
                if (_legendElement != null)
                {
                    _legendElement.Content = value;
                    _legendElement.Visibility = LegendVisibility;
                }
            }
        }

        public MapElementPosition LegendPosition
        {
            get { return _legendPosition; }
            set
            {
                _legendPosition = value;
                if (_legendElement != null)
                {
                    _legendElement.VerticalAlignment = LegendPosition.ToString().StartsWith("Top") ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                    _legendElement.HorizontalAlignment = LegendPosition.ToString().EndsWith("Left") ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                }
            }
        }

        public System.Windows.Visibility LegendVisibility
        {
            get { return _legendVisibility; }
            set
            {
                _legendVisibility = value;
                if (_legendElement != null)
                {
                    _legendElement.Visibility = value;
                }
            }
        }

        /// <summary>
        /// Swapping the projection moves the change subscription to the new instance and redraws.
        /// Any property change on the subscribed projection also redraws.
        /// </summary>
        public MapProjection MapProjection
        {
            get { return _projection; }
            set
            {
                if (_projection != null)
                {
                    _projection.PropertyChanged -= MapProjection_PropertyChanged;
                }
                _projection = value;
                if (_projection != null)
                {
                    _projection.PropertyChanged += MapProjection_PropertyChanged;
                }
                Redraw();
            }
        }

        void MapProjection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Redraw();
        }

        /// <summary>
        /// Applied in order to every point before projection.
        /// </summary>
        public ObservableCollection<MapTranslation> MapTranslations
        {
            get
            {
                if (_mapTranslations == null)
                {
                    _mapTranslations = new ObservableCollection<MapTranslation>();
                }
                return _mapTranslations;
            }
        }

        public MapElementPosition PanZoomPosition
        {
            get { return _panZoomPosition; }
            set
            {
                _panZoomPosition = value;
                if (_panZoomElement != null)
                {

                    _panZoomElement.VerticalAlignment = PanZoomPosition.ToString().StartsWith("Top") ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                    _panZoomElement.HorizontalAlignment = PanZoomPosition.ToString().EndsWith("Left") ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                }
            }
        }

        private MapElementVisibility _panZoomVisibility = MapElementVisibility.VisibleWhenZoomed;
        public MapElementVisibility PanZoomVisibility
        {
            get
            {
                return _panZoomVisibility;
            }
            set
            {
                _panZoomVisibility = value;
                // Uses the same rule as OnApplyTemplate. ZoomTo keeps it up to date for
                // VisibleWhenZoomed as the zoom changes.
                if (_panZoomElement != null)
                    _panZoomElement.Visibility = _panZoomVisibility == MapElementVisibility.Visible || _panZoomVisibility == MapElementVisibility.VisibleWhenZoomed && Zoom > 1 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Setting goes through ZoomTo, which keeps the current centre. Like other zoom calls, it
        /// is deferred while the control has no size.
        /// </summary>
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { ZoomTo(value); }
        }        

        private MapElementPosition _zoomBoxPosition = MapElementPosition.BottomLeft;
        public MapElementPosition ZoomBoxPosition
        {
            get
            {
                return _zoomBoxPosition;
            }
            set
            {
                _zoomBoxPosition = value;
                if (_zoomBoxElement != null)
                {
                    _zoomBoxElement.VerticalAlignment = ZoomBoxPosition.ToString().StartsWith("Top") ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                    _zoomBoxElement.HorizontalAlignment = ZoomBoxPosition.ToString().EndsWith("Left") ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                }
            }
        }

        /// <summary>
        /// Scale of the overview box. Changing it asks the first layer to readjust its overview
        /// canvas.
        /// </summary>
        private double _zoomBoxScale = 0.25;
        public double ZoomBoxScale
        {
            get
            {
                return _zoomBoxScale;
            }
            set
            {
                _zoomBoxScale = value;
                // our method for adjusting the zoom box scale isn't necessarily optimum, depending on the scaling on the rendered geometry's transform
                // it may be better to capture the rendered layer's actual transform (which seems better to make adjustments to), keep a snapshot of that until the scaling has been applied to it
                if (Layers.Count > 0 && ZoomCanvas != null)
                    Layers[0].AdjustZoomBoxScale(ZoomCanvas);
            }
        }

        private MapElementVisibility _zoomBoxVisibility = MapElementVisibility.Hidden;
        public MapElementVisibility ZoomBoxVisibility
        {
            get
            {
                return _zoomBoxVisibility;
            }
            set
            {
                _zoomBoxVisibility = value;
                if (_zoomBoxElement != null)
                    _zoomBoxElement.Visibility = ZoomBoxVisibility == MapElementVisibility.Visible || ZoomBoxVisibility == MapElementVisibility.VisibleWhenZoomed && Zoom > 1 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Upper zoom bound for wheel and pinch gestures. The slider's range is taken from it when
        /// the template is applied.
        /// </summary>
        private double _zoomMaximum = 20.0;
        public double ZoomMaximum
        {
            get
            {
                return this._zoomMaximum;
            }
            set
            {
                this._zoomMaximum = value;
            }
        }


        #endregion
        /// <summary>
        /// Applies the zoom and centre to the shared transform: the scale is set on both axes, and
        /// the translation is derived from the centre so that the centre lands in the middle of the
        /// view.
        /// </summary>
        private void AnimateZoomTransform(double scale, double centerX, double centerY, TimeSpan duration)
        {
            // The requested duration is replaced by zero, so the transform values change at once
            // and unscaled templates are repositioned straight away.
            duration = TimeSpan.Zero;

            ScaleTransform sc = null;
            TranslateTransform tt = null;

            if (ZoomTransform is TransformGroup && (ZoomTransform as TransformGroup).Children.Count == 2)
            {
                sc = (ZoomTransform as TransformGroup).Children[0] as ScaleTransform;
                tt = (ZoomTransform as TransformGroup).Children[1] as TranslateTransform;
            }
            // A transform that is not shaped as a scale followed by a translation is left alone.
            if (sc == null || tt == null)
            {
                return;
            }

            double translateX = -(centerX - ActualWidth / 2) * (scale);
            double translateY = -(centerY - ActualHeight / 2) * (scale);

            if (duration == TimeSpan.Zero)
            {
                sc.ScaleX = scale;
                sc.ScaleY = scale;
                tt.X = translateX;
                tt.Y = translateY;
                // Zoom is written after the transform so that readers such as Center see the new
                // scale; an error while setting it is ignored.
                try { SetValue(ZoomProperty, scale); }
                catch { }  // throws an error if we're in the progress of changing zoom values already - for instance if we're animating and new panning/zooming values come in
                if (!ScaleTemplates)
                    TemplateContentShow();
            }
            else // animate the changes
            {
                Storyboard sb = new Storyboard() { Duration = duration };

                if (sc.ScaleX != scale)
                {
                    DoubleAnimation anim1 = new DoubleAnimation() { To = scale, EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseIn }, Duration = duration };
                    Storyboard.SetTarget(anim1, sc);
                    Storyboard.SetTargetProperty(anim1, new PropertyPath(ScaleTransform.ScaleXProperty));
                    sb.Children.Add(anim1);
                }
                if (sc.ScaleY != scale)
                {
                    DoubleAnimation anim1 = new DoubleAnimation() { To = scale, EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseIn }, Duration = duration };
                    Storyboard.SetTarget(anim1, sc);
                    Storyboard.SetTargetProperty(anim1, new PropertyPath(ScaleTransform.ScaleYProperty));
                    sb.Children.Add(anim1);
                }
                if (tt.X != translateX)
                {
                    DoubleAnimation anim2 = new DoubleAnimation() { To = translateX, EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseIn }, Duration = duration };
                    Storyboard.SetTarget(anim2, tt);
                    Storyboard.SetTargetProperty(anim2, new PropertyPath(TranslateTransform.XProperty));
                    sb.Children.Add(anim2);
                }
                if (tt.Y != translateY)
                {
                    DoubleAnimation anim2 = new DoubleAnimation() { To = translateY, EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseIn }, Duration = duration };
                    Storyboard.SetTarget(anim2, tt);
                    Storyboard.SetTargetProperty(anim2, new PropertyPath(TranslateTransform.YProperty));
                    sb.Children.Add(anim2);
                }

                if (CanvasEffect != null)
                {
                    _canvasEffect = CanvasEffect;
                    CanvasEffect = null;
                }


                if (sb.Children.Count > 0)
                {
                    if (!ScaleTemplates)
                        TemplateContentHide();

                    sb.Completed += new EventHandler(AnimateZoom_Completed); // when animation is completed, set synchronizes the new zoom value back into the dependency property zoom value
                    string animName = "Animation_" + Guid.NewGuid().ToString().Replace("-", "_");
                    sb.SetValue(NameProperty, animName); // bizarre that you have to do it this way but that's how it works
                    this.Resources.Add(animName, sb);
                    this.Resources.Add(animName + "_Zoom", scale);
                    sb.Begin();
                }
            }
        }

        private void AnimateZoom_Completed(object sender, EventArgs e)
        {
            Storyboard sb = sender as Storyboard;
            if (sb != null)
            {
                string animName = sb.GetValue(NameProperty) as string;
                double zoom = (double)Resources[animName + "_Zoom"];
                Resources.Remove(animName);
                Resources.Remove(animName + "_Zoom");

                try { SetValue(ZoomProperty, zoom); }
                catch { }

                if (_canvasEffect != null)
                {
                    CanvasEffect = _canvasEffect;
                }

                if (!ScaleTemplates)
                    TemplateContentShow();
            }
        }

        /// <summary>
        /// Every zoom and pan ends here. The centre is clamped so that half the view at the new
        /// scale stays within the control. Example: at width 800 and zoom 2, centreX is kept within
        /// [200, 600]; at zoom 1 it is forced to 400.
        /// </summary>
        private void ZoomTo(double newZoomScale, double centerX, double centerY, TimeSpan duration, bool bFromZoomSlider)
        {
            // Both sizes being zero means layout has not happened yet, so the call is queued for
            // Map_FirstSizeChanged to replay.
            if (ActualHeight == 0 && ActualWidth == 0)
            {
                _deferredActions.Add(() => ZoomTo(newZoomScale, centerX, centerY, duration));
                return;
            }

            centerX = Math.Min(ActualWidth - ActualWidth / 2 / newZoomScale, Math.Max(ActualWidth / 2 / newZoomScale, centerX));
            centerY = Math.Min(ActualHeight - ActualHeight / 2 / newZoomScale, Math.Max(ActualHeight / 2 / newZoomScale, centerY));
            
            AnimateZoomTransform(newZoomScale, centerX, centerY, duration);
            
            // VisibleWhenZoomed panels follow the new scale: shown above 1 and collapsed at 1.
            if (_panZoomElement != null)
            {
                if (PanZoomVisibility == MapElementVisibility.VisibleWhenZoomed)
                    _panZoomElement.Visibility = newZoomScale > 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }

            if (!bFromZoomSlider)
            {
                // handle this event to set the slider, don't do that programmatically
                // otherwise this gets called twice
                if (_zoomSlider != null)
                {
                    // The slider is updated with its handler detached, so the change does not loop
                    // back into ZoomTo.
                    _zoomSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(ZoomSlider_ValueChanged);
                    _zoomSlider.Value = Math.Log(newZoomScale);
                    _zoomSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(ZoomSlider_ValueChanged);
                }
            }

            if (ZoomCanvas != null && ZoomCanvas.Children.Count > 0)
            {
                if (ZoomBoxVisibility == MapElementVisibility.VisibleWhenZoomed)
                    _zoomBoxElement.Visibility = newZoomScale > 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // The last child of the overview canvas is scaled by the inverse of the zoom about
                // the centre, so at zoom 4 it shrinks to a quarter around the viewed point and
                // marks the visible area.
                ZoomCanvas.Children[ZoomCanvas.Children.Count - 1].RenderTransform = new ScaleTransform() { CenterX = centerX, CenterY = centerY, ScaleX = (1.0 / newZoomScale), ScaleY = (1.0 / newZoomScale) };
            }
        }

        private void ZoomFromSlider(double scale)
        {
            ZoomTo(scale, Center.X, Center.Y, TimeSpan.Zero, true);
        }
 
        /// <summary>
        /// Writes every layer's items as a single feature collection text. When a bounding box is
        /// set, bbox is the projected box, with the minimum and maximum taken per axis.
        /// </summary>
        public string GetGeoJSON()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{ \"type\": \"FeatureCollection\"");

            if (CoordinateBoundingBox != new Rect())
            {
                Rect bb = MapProjection.Convert(CoordinateBoundingBox);
                sb.Append(String.Format(System.Globalization.CultureInfo.InvariantCulture, ", \"bbox\": [{0},{1},{2},{3}]", Math.Min(bb.Left, bb.Right), Math.Min(bb.Top, bb.Bottom), Math.Max(bb.Left, bb.Right), Math.Max(bb.Top, bb.Bottom)));
            }

            sb.Append(", \"features\": [");

            // Each ...Written flag starts false and turns true after the first entry, so a
            // separator goes before every entry except the first.
            bool featureWritten = false;
            foreach (MapLayer l in Layers)
            {
                foreach (MapItem i in l.Items)
                {
                    if (featureWritten)
                        sb.Append(", ");
                    sb.Append("{ \"type\": \"Feature\", \"geometry\": {");
                    
                    // Only area items get coordinates. Each point list becomes a polygon with one
                    // ring, and the polygons are grouped into a MultiPolygon. Items of other types
                    // are written with an empty geometry object.
                    if (i.ItemType == MapItemType.Area)
                    {
                        sb.Append("\"type\": \"MultiPolygon\", \"coordinates\": [");

                        bool polygonWritten = false;
                        foreach (var p in i.Points)
                        {
                            if (polygonWritten)
                                sb.Append(", ");

                            sb.Append("[[");

                            bool pointWritten = false;
                            foreach (System.Windows.Point p2 in p)
                            {
                                // Points are translated and projected but not fitted to the
                                // screen, so the output is in projected source units.
                                var geoPoint = ConvertPointForMap(p2, false);

                                if (pointWritten)
                                    sb.Append(",");

                                sb.Append(String.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0},{1}]", geoPoint.X, geoPoint.Y));

                                pointWritten = true;
                            }

                            sb.Append("]]");
                            polygonWritten = true;
                        }
                        sb.Append("]");
                    }

                    sb.Append("}, \"properties\": {");
                    bool propertyWritten = false;
                    // Every metadata value is written as a quoted string of its ToString text.
                    foreach (KeyValuePair<string, object> kvp in i.MetaData)
                    {
                        if (propertyWritten)
                            sb.Append(", ");
 
                        sb.Append("\"" + kvp.Key + "\": \"" + kvp.Value + "\"");                     

                        propertyWritten = true;
                    }
                    sb.Append("} }");

                    featureWritten = true;
                }
            }

            sb.Append("] }");

            return sb.ToString();
        }



        #region Events
        /// <summary>
        /// Event raised when the Map layers collection changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">NotifyCollectionChangedEventArgs for the event.</param>
        private void Layers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Calling Layers here also runs the getter's pass that initializes any layer not yet
            // owned by this map. The explicit call covers a layer added first once the template is
            // loaded.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (MapLayer i in e.NewItems)
                {
                    if (Layers.IndexOf(i) == 0)
                    {
                        if (_templateLoaded && i.OwningMap != this)
                            i.Initialize(this);
                    }
                }
            }

            // Removing the last layer empties both canvases and forgets the bounding box, which
            // also turns off the grid and projection fitting.
            if (Layers.Count == 0)
            {
                if (ShapeCanvas != null)
                    ShapeCanvas.Children.Clear();
                if (TemplateCanvas != null)
                    TemplateCanvas.Children.Clear();

                _coordinateBoundingBox = new Rect();
            }
            
        }

        #endregion

        #region IControl Members
        public Palette EffectivePalette
        {
            get
            {
                return GetValue(EffectivePaletteProperty) as Palette;
            }
            set
            {
                SetValue(EffectivePaletteProperty, value);
            }
        }

        /// <summary>
        /// Each layer applies the new effective palette, and the map redraws if a layer reports a
        /// change.
        /// </summary>
        private static void OnEffectivePalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Map map = d as Map;
            if (map != null)
            {
                Palette palette = map.EffectivePalette;
                bool redraw = false;
                foreach (MapLayer z in map.Layers)
                {
                    redraw = z.ApplyPalette(palette) || redraw;
                }
                if (redraw)
                    map.Redraw();
            }
        }

        public Palette Palette
        {
            get
            {
                return GetValue(PaletteProperty) as Palette;
            }
            set
            {
                SetValue(PaletteProperty, value);
            }
        }

        /// <summary>
        /// A new palette is resolved into the effective palette, whose change handler above passes
        /// it on to the layers.
        /// </summary>
        private static void OnPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Map o = d as Map;
            if (o != null)
            {
                Palette.UpdateEffectivePalette(o);
            }
        }

        public string Theme
        {
            get
            {
                return GetValue(ThemeProperty) as string;
            }
            set
            {
                SetValue(ThemeProperty, value);
            }
        }

        public string EffectiveTheme
        {
            get { return (string)(GetValue(EffectiveThemeProperty)); }
            set { SetValue(EffectiveThemeProperty, value); }
        }
        private static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {            
            Map control = (Map)o;
            control.OnEffectiveThemeChanged((string)e.OldValue, (string)e.NewValue);
        }

        private void OnEffectiveThemeChanged(string oldValue, string newValue)
        {
        }

        public ThemeVariant ThemeVariant
        {
            get { return (ThemeVariant)(GetValue(ThemeVariantProperty)); }
            set { SetValue(ThemeVariantProperty, value); }
        }
        /// <summary>
        /// Theme and theme-variant changes both rerun theme resolution for the control.
        /// </summary>
        private static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IThemable o = d as IThemable;
            if (o != null)
            {
                Theming.UpdateTheme(o);
            }
        }
        private static void OnThemeVariantPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IThemable o = d as IThemable;
            if (o != null)
            {
                Theming.UpdateTheme(o);
            }
        }
        public ThemeVariant EffectiveThemeVariant
        {
            get { return (ThemeVariant)(GetValue(EffectiveThemeVariantProperty)); }
            set { SetValue(EffectiveThemeVariantProperty, value); }
        }
        private static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {            
            Map control = (Map)o;
            control.OnEffectiveThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }
        private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {
        }
        public static readonly DependencyProperty EffectivePaletteProperty =
            DependencyProperty.Register("EffectivePalette", typeof(Palette), typeof(Map), new PropertyMetadata(null, OnEffectivePalettePropertyChanged));
        public static readonly DependencyProperty PaletteProperty =
            DependencyProperty.Register("Palette", typeof(Palette), typeof(Map), new PropertyMetadata(null, OnPalettePropertyChanged));
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(string), typeof(Map), new PropertyMetadata(null, OnThemePropertyChanged));
        public static readonly DependencyProperty EffectiveThemeProperty =
            DependencyProperty.Register("EffectiveTheme", typeof(string), typeof(Map), new PropertyMetadata(null, OnEffectiveThemeChanged));
        public static readonly DependencyProperty ThemeVariantProperty =
            DependencyProperty.Register("ThemeVariant", typeof(ThemeVariant), typeof(Map),    new PropertyMetadata(default(ThemeVariant), OnThemeVariantPropertyChanged));
        public static readonly DependencyProperty EffectiveThemeVariantProperty =
            DependencyProperty.Register("EffectiveThemeVariant", typeof(ThemeVariant), typeof(Map), new PropertyMetadata(default(ThemeVariant), OnEffectiveThemeVariantChanged));

        #endregion

        /// <summary>
        /// Converts a point with easting in X and northing in Y, in the given zone, into a point
        /// holding longitude in X and latitude in Y. The central meridian is six units per zone
        /// from -180, plus three: zone 1 gives -177 and zone 33 or -33 gives 15.
        /// </summary>
        internal System.Windows.Point ConvertUtmToLongLat(System.Windows.Point p, int zoneNumber)
        {
            double x = p.X;
            double y = p.Y;

            double k0 = 0.9996;
            double e1 = (1.0 - Math.Sqrt(0.99330562)) / (1.0 + Math.Sqrt(0.99330562));


            double xadj = x - 500000; // remove 500, 000 meter offset for Longitude
            double yadj = y;
            // A negative zone number marks a southern point, whose false northing is removed
            // before the series is evaluated.
            if (zoneNumber < 0)
                yadj -= 10000000; // remove 10,000,0000meter offset used for sourthern hemisphere

            double centralLong = (Math.Abs(zoneNumber) - 1) * 6 - 180 + 3; // latitude/Longitude of central meridian must be in decimal degrees

            double m = yadj / k0;
            double mu = m / 6367449.145945056;

            double phi1Rad = mu + (((3.0 * e1) / 2.0 - (27.0 * e1 * e1 * e1) / 32.0) * Math.Sin(2.0 * mu)) + (((21.0 * e1 * e1) / 16.0 - (55.0 * e1 * e1 * e1 * e1) / 32.0) * Math.Sin(4.0 * mu)) + ((151.0 * e1 * e1 * e1) / 96.0 * Math.Sin(6.0 * mu));

            double N1 = 6378137.0 / Math.Sqrt(1.0 - 0.006694380 * Math.Sin(phi1Rad) * Math.Sin(phi1Rad));
            double T1 = Math.Tan(phi1Rad) * Math.Tan(phi1Rad);
            double C1 = 0.006739496752268451 * Math.Cos(phi1Rad) * Math.Cos(phi1Rad);

            double R1 = 6335439.32722994 / Math.Pow(1.0 - 0.006694380 * Math.Sin(phi1Rad) * Math.Sin(phi1Rad), 1.5);

            // D is the easting offset scaled by N1 and k0. The latitude and longitude below are
            // power series in D around the footpoint latitude phi1Rad.
            double D = xadj / (N1 * k0);
            double fLat = phi1Rad - ((N1 * Math.Tan(phi1Rad)) / R1) * (D * D / 2.0 - ((5.0 + 3.0 * T1 + 10.0 * C1 - 4.0 * C1 * C1 - 0.06065547077041606) * D * D * D * D / 24.0) + ((61.0 + 90.0 * T1 + 298.0 * C1 + 45.0 * T1 * T1 - 1.6983531815716497 - 3.0 * C1 * C1) * D * D * D * D * D * D / 720.0));
            fLat = fLat * 57.29577957855229;

            double fLong = ((D - (1.0 + 2.0 * T1 + C1) * D * D * D / 6.0 + (5.0 - 2.0 * C1 + 28.0 * T1 - 3.0 * C1 * C1 + 0.05391597401814761 + 24.0 * T1 * T1) * D * D * D * D * D / 120.0))
                     / Math.Cos(phi1Rad);
            fLong = centralLong + fLong * 57.29577957855229;

            return new System.Windows.Point(fLong, fLat);
        }

        #region Utility
        /// <summary>
        /// Builds a rectangle from a canvas child's Left, Top and explicit Width and Height, which
        /// PointerMoved sets on the selection rectangle.
        /// </summary>
        private static System.Windows.Rect ElementToRect(FrameworkElement value)
        {
            return new System.Windows.Rect()
            {
                X = (double)(value.GetValue(Canvas.LeftProperty)),
                Y = (double)(value.GetValue(Canvas.TopProperty)),
                Width = value.Width,
                Height = value.Height
            };
        }

        /// <summary>
        /// An element counts as a bubble only when it is an Ellipse whose tag is element info of
        /// type Bubble.
        /// </summary>
        internal static bool IsBubble(object o)
        {
            return (o is Ellipse) && (o as Ellipse).Tag is MapItemElementInfo && ((o as Ellipse).Tag as MapItemElementInfo).Type == MapItemElementType.Bubble;
        }

        #endregion

    }

}
