namespace ComponentArt.Silverlight.UI.Navigation
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media;
    using System.Windows.Resources;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using System.Windows;
    using ComponentArt.Silverlight.UI.Utils;

    /// <summary>
    /// ItemFlow - Clickable, flowing, completely customizable menu which can easily display any type of content.
    /// </summary>
    public class ItemFlow : System.Windows.Controls.Control, IControl, IDisposable, IScrollable
    {
        private int oldSelectedIndex;
        /// <summary>
        /// Running means an animation step is in progress. IsAnimating and several input handlers
        /// test it.
        /// </summary>
        internal System.Windows.Threading.DispatcherTimer dt; // all animation and state logic is driven off this dispatch timer
        private long starttime;           // the ticks time that we start our animations at
        /// <summary>
        /// The ItemFlowFlowMode used to determing how the ItemFlow acts on overflow
        /// </summary>
        public enum ItemFlowFlowMode { Linear, Wrap };

        private System.Windows.Threading.DispatcherTimer ct; // click timer
        private long ct_starttime;

        private System.Windows.Point startcoords;     // initial mouse down position
        private System.Windows.Point currentcoords;   // current mouse move position
        private System.Windows.Point timedcoords;   // wait x number of seconds for a new drag start position

        private bool mousedown;           // is the mouse currently being pressed

        public double ItemOverTransformOffsetX { get; set; }
        public ItemFlowFlowMode FlowMode { get; set; }
        public double ItemOverTransformOffsetY { get; set; }
        public bool ShowImageOverlay { get; set; }

        private ItemFlowItemPosition[] positions;  // the positions of the items that animate around
        private double duration;    // the duration of the animation in ms
        /// <summary>
        /// 1 only has effect while DecelerationEnabled is true.
        /// </summary>
        private int slidetype;      // the type of animation, 0 = linear, 1 = decelerating

        private int _itemOverTransformDuration = 300;
        private int _itemOffTransformDuration = 200;
        private double _shadingAlphaOffset = 0.3;
        private int _shadingAlphaStart = 75, _shadingAlphaEnd = 0;
        private double _reflectionAlphaOffset = 0.5;
        private int _reflectionAlphaStart = 240, _reflectionAlphaEnd = 0;
        private double _slowAnimationDuration = 500;
        private double _instantAnimationDuration = 25;
        private double _fastAnimationDuration = 100;
        private double _mediumAnimationDuration = 250;

        private System.Windows.Controls.Canvas myCanvas;
        private double v_per_ratio = 0.1;
        private double h_per_ratio = 0.75;
        private double _compositeImageOverlap = 1.5;
        private double spacingratio = 0.4;
        private bool _decelerate = true, _reverseReflectionTransforms = true, _mouseWheelEnabled = true;
        private bool _shading = true, _reflections = true, _scrollOnClick = true, _scrollOnDrag = true;
        private int selected_y_offset = 0;
        private double zoom = 0.7;
        private int _itemwidth = 200, _itemheight = 200;
        private System.Windows.Media.Color _backgroundcolor = System.Windows.Media.Color.FromArgb(0, 0, 0, 0);
        private bool _transformSelected = false;
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        protected static double ScrollIncrement = 1;

        public int TargetIndex;     // the index we want to scroll to
        /// <summary>
        /// Set before each chain of steps and added to SelectedIndex once per step.
        /// </summary>
        public int CurrentDirection;    // the direction of travel we're currently on, -1 left, +1 right, 0=resting
        public System.Windows.Controls.ContentControl SelectedTemplateContent;

        private int _selectedindex = 0;
        private bool _isDragging = false;
        private bool _mouseScroll = false;
        private bool _moveTo = false;

        /// <summary>
        /// TransformSelected gets and sets whether an over transform is applied to the selected item even though the mouse hasn't entered it.
        /// </summary>
        public bool TransformSelectedItem { get { return _transformSelected; } set { _transformSelected = value; } }

        /// <summary>
        /// SlowAnimationDuration, MediumAnimation, FastAnimationDuration, and InstantAnimationDuration contro the animation
        /// time for all animations having to do with the type specified.
        /// </summary>

        public double SlowAnimationDuration { get { return _slowAnimationDuration; } set { _slowAnimationDuration = value; } }
        public double InstantAnimationDuration { get { return _instantAnimationDuration; } set { _instantAnimationDuration = value; } }
        public double FastAnimationDuration { get { return _fastAnimationDuration; } set { _fastAnimationDuration = value; } }
        public double MediumAnimationDuration { get { return _mediumAnimationDuration; } set { _mediumAnimationDuration = value; } }
        public int ItemOverTransformDuration { get { return _itemOverTransformDuration; } set { _itemOverTransformDuration = value; } }
        public int ItemOffTransformDuration { get { return _itemOffTransformDuration; } set { _itemOffTransformDuration = value; } }
        /// <summary>
        /// ShadingAlphaOffset, ShadingAlphaStart, and ShadingAlphaEnd contro the shading on the reflection itself.  ShadingAlphaOffset controls the
        /// fade length in percent of the reflection.  ShadingAlphaStart should be set to a value between (0-255.  ShadingAlphaEnd is usually empty.
        /// </summary>
        public double ShadingAlphaOffset { get { return _shadingAlphaOffset; } set { _shadingAlphaOffset = value; } }
        public int ShadingAlphaStart { get { return _shadingAlphaStart; } set { _shadingAlphaStart = value; } }
        public int ShadingAlphaEnd { get { return _shadingAlphaEnd; } set { _shadingAlphaEnd = value; } }
        /// <summary>
        /// ReflectionAlphaOffset, ReflectionAlphaStart, and ReflectionAlphaEnd contro the shading on the reflection itself.  ReflectionAlphaOffset controls the
        /// fade length in percent of the reflection.  ReflectionAlphaStart and ReflectionAlphaEnd should be set to a value between (0-255) - these values
        /// dictate how dark you want the items to be at the start and end of the reflections.  Typically ReflectionAlphaStart is set around 240 and ReflectionAlphaEnd
        /// is set to 0.
        /// </summary>
        public double ReflectionAlphaOffset { get { return _reflectionAlphaOffset; } set { _reflectionAlphaOffset = value; } }
        public int ReflectionAlphaStart { get { return _reflectionAlphaStart; } set { _reflectionAlphaStart = value; } }
        public int ReflectionAlphaEnd { get { return _reflectionAlphaEnd; } set { _reflectionAlphaEnd = value; } }

        /// <summary>
        /// Gets or sets the y offset, in pixels, of the selected item.
        /// </summary>
        public int SelectedOffsetY { get { return selected_y_offset; } set { selected_y_offset = value; Initialize(); } }

        /// <summary>
        /// Gets or sets the vertical perspective ratio of the ItemFlow in a value in the range [0-1], where 1 = no perspective.
        /// </summary>
        public double VerticalPerspective { get { return v_per_ratio; } set { v_per_ratio = value; Initialize(); } }

        /// <summary>
        /// Gets or sets the horizontal perspective ratio of the ItemFlow in a value in the range [0-1], where 1 = no perspective.
        /// </summary>
        public double HorizontalPerspective { get { return h_per_ratio; } set { h_per_ratio = value; Initialize(); } }

        /// <summary>
        /// Gets or sets the composite image overlap size.
        /// </summary>
        public double CompositeImageOverlap { get { return _compositeImageOverlap; } set { _compositeImageOverlap = value; } }

        /// <summary>
        /// Gets or set the item spacing, defined as a ratio of the current item size (the ItemWidth and ItemHeight).
        /// </summary>
        public double ItemSpacing { get { return spacingratio; } set { spacingratio = value; Initialize(); } }

        /// <summary>
        /// Gets or sets whether the acceleration property is enabled, default is true.
        /// </summary>
        public bool DecelerationEnabled { get { return _decelerate; } set { _decelerate = value; } }

        public bool ReverseReflectionTransforms { get { return _reverseReflectionTransforms; } set { _reverseReflectionTransforms = value; } }
        public bool MouseWheelEnabled { get { return _mouseWheelEnabled; } set { _mouseWheelEnabled = value; } }
        public bool ShowShading { get { return _shading; } set { _shading = value; } }
        public bool ShowReflections { get { return _reflections; } set { _reflections = value; } }
        public bool ScrollOnClick { get { return _scrollOnClick; } set { _scrollOnClick = value; } }
        public bool ScrollOnDrag { get { return _scrollOnDrag; } set { _scrollOnDrag = value; } }
        public double Zoom { get { return zoom; } set { zoom = value; Initialize(); } }
        /// <summary>
        /// The setter does not relayout or animate. Use MoveTo, Next or Previous to animate.
        /// </summary>
        public int SelectedIndex { get { return _selectedindex; } set { _selectedindex = value; } }
        public int ItemWidth { get { return _itemwidth; } set { _itemwidth = value; Initialize(); } }
        public int ItemHeight { get { return _itemheight; } set { _itemheight = value; Initialize(); } }

        /// <summary>
        /// Gets or sets the background color of the ItemFlow.  By default, it is transparent.
        /// </summary>
        public System.Windows.Media.Color BackgroundColor { get { return _backgroundcolor; } set { _backgroundcolor = value; } }

        /// <summary>
        /// IsAnimating gets whether the ItemFlow is currently animating or at rest
        /// </summary>
        public bool IsAnimating
        {
            get
            {
                // False before the template has been applied, since the timer is created then.
                return dt != null && dt.IsEnabled;
            }
        }
        /// <summary>
        /// IsDragging gets whether the user is currently dragging the ItemFlow
        /// </summary>
        public bool IsDragging { get { return _isDragging; } }

        /// <summary>
        /// Gets or sets the data template that is applied to the selected item in the ItemFlow.  The template is bound to an object
        /// built from the Attributes of the selected item.
        /// </summary>
        public System.Windows.DataTemplate SelectedItemTemplate
        {
            get { return this.GetValue(SelectedItemTemplateProperty) as System.Windows.DataTemplate; }
            set { this.SetValue(SelectedItemTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the data template that is applied while items are being loaded into the ItemFlow control.
        /// </summary>
        public System.Windows.DataTemplate ItemLoadingTemplate
        {
            get { return this.GetValue(ItemLoadingTemplateProperty) as System.Windows.DataTemplate; }
            set { this.SetValue(ItemLoadingTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style that is applied to the ItemFlow.
        /// </summary>
        public System.Windows.Style ItemFlowStyle
        {
            get { return this.GetValue(ItemFlowStyleProperty) as System.Windows.Style; }
            set { this.SetValue(ItemFlowStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the base image source.
        /// </summary>
        public System.Windows.Media.ImageSource BaseImageSource
        {
            get { return this.GetValue(BaseImageSourceProperty) as System.Windows.Media.ImageSource; }
            set { this.SetValue(BaseImageSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the attached XML file for performing data binding between the XML and the ItemFlow.
        /// </summary>
        public string XmlBindingSource
        {
            get { return this.GetValue(XmlBindingSourceProperty) as string; }
            set { this.SetValue(XmlBindingSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of a CustomAttributeMapping to be used for XML binding - see Sections on XML/Data Binding for more information.
        /// </summary>
        public string CustomAttributeMapping { get { return (this.GetValue(CustomAttributeMappingProperty) as string); } set { this.SetValue(CustomAttributeMappingProperty, value); } }

        /// <summary>
        /// Gets the name of a CustomNodeMapping to be used for XML binding - see Sections on XML/Data Binding for more information.
        /// </summary>
        public string CustomNodeMapping { get { return (this.GetValue(CustomNodeMappingProperty) as string); } set { this.SetValue(CustomNodeMappingProperty, value); } }

        /// <summary>
        /// Gets the item collection of the ItemFlow.  For example,
        /// myItemFlow.Items.Add(myItem) would add the ItemFlowItem myItem into the ItemFlow myItemFlow.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ItemFlowItem> Items
        {
            get
            {
                return this._items;
            }
        }

        private ItemFlowItemCollection _items;

        public Theme Theme
        {
            get { return this.GetValue(ThemeProperty) as Theme; }
            set { this.SetValue(ThemeProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty ThemeProperty =
            System.Windows.DependencyProperty.Register("Theme", typeof(Theme), typeof(ItemFlow), new System.Windows.PropertyMetadata(OnThemePropertyChanged));

        // Using a DependencyProperty as the backing store for SelectedItemTemplate.  This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty SelectedItemTemplateProperty =
            System.Windows.DependencyProperty.RegisterAttached(
            "SelectedItemTemplate",
            typeof(System.Windows.DataTemplate),
            typeof(ItemFlow),
            new System.Windows.PropertyMetadata(OnSelectedItemTemplatePropertyChanged));

        // Using a DependencyProperty as the backing store for ItemLoadingTemplate.  This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty ItemLoadingTemplateProperty =
            System.Windows.DependencyProperty.RegisterAttached(
            "ItemLoadingTemplate",
            typeof(System.Windows.DataTemplate),
            typeof(ItemFlow),
            new System.Windows.PropertyMetadata(OnItemLoadingTemplatePropertyChanged));

        // Using a DependencyProperty as the backing store for ItemFlowStyle.  This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty ItemFlowStyleProperty =
            System.Windows.DependencyProperty.RegisterAttached(
            "ItemFlowStyle",
            typeof(System.Windows.Style),
            typeof(ItemFlow),
            new System.Windows.PropertyMetadata(OnItemFlowStylePropertyChanged));

        public static readonly DependencyProperty BaseImageSourceProperty =
            DependencyProperty.RegisterAttached(
            "BaseImageSource",
            typeof(ImageSource),
            typeof(ItemFlow),
            new PropertyMetadata(OnBaseImageSourcePropertyChanged));

        // Using a DependencyProperty as the backing store for XmlBindingSource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty XmlBindingSourceProperty =
            DependencyProperty.RegisterAttached(
                "XmlBindingSource",
                typeof(string),
                typeof(ItemFlow),
                new PropertyMetadata(OnXmlBindingSourcePropertyChanged));

        // Using a DependencyProperty as the backing store for CustomAttributeMapping.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CustomAttributeMappingProperty =
            DependencyProperty.RegisterAttached(
            "CustomAttributeMapping",
            typeof(string),
            typeof(ItemFlow),
            new PropertyMetadata(OnCustomAttributeMappingPropertyChanged));

        // Using a DependencyProperty as the backing store for CustomNodeMapping.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CustomNodeMappingProperty =
            DependencyProperty.RegisterAttached(
            "CustomNodeMapping",
            typeof(string),
            typeof(ItemFlow),
            new PropertyMetadata(OnCustomNodeMappingPropertyChanged));

        public ItemFlow()
        {
            _items = new ItemFlowItemCollection();
            Items.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(items_CollectionChanged);
            this.SizeChanged += new SizeChangedEventHandler(ItemFlow_SizeChanged);
            this.DefaultStyleKey = typeof(ItemFlow);
            // Default step duration before any interaction sets one.
            duration = MediumAnimationDuration;
            this.ShowImageOverlay = true;
            this.ApplyTemplate();
        }

        private void ItemFlow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Wrap mode recentres the selection on resize so items stay on both sides.
            if (this.FlowMode == ItemFlow.ItemFlowFlowMode.Wrap)
                CenterSelectedItem();

            if (myCanvas != null)
            {
                /// ensure the control can't exceed beyond what the designer has time has specified, to not break layout
                PathGeometry g = new PathGeometry();
                PathFigure f = new PathFigure() { StartPoint = new Point(0, 0) };
                LineSegment p2 = new LineSegment() { Point = new Point(0, this.ActualHeight) };
                LineSegment p3 = new LineSegment() { Point = new Point(this.ActualWidth, this.ActualHeight) };
                LineSegment p4 = new LineSegment() { Point = new Point(this.ActualWidth, 0) };
                f.Segments = new PathSegmentCollection();
                f.Segments.Add(p2);
                f.Segments.Add(p3);
                f.Segments.Add(p4);
                g.Figures = new PathFigureCollection();
                g.Figures.Add(f);
                myCanvas.Clip = g;
            }

            this.Initialize();
        }

        /// <summary>
        /// Called when an item is added or removed from the ItemFlow control - this handles the animation and layout of the ItemFlow.
        /// </summary>
        /// <param name="sender">The object calling the event handler</param>
        /// <param name="e">EventArgs</param>
        private void items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Reset clears all visuals, stops a running animation, whose target is gone, and
                // resets the selection to the first item before relayout.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    if (myCanvas != null)
                        myCanvas.Children.Clear();
                    if (dt != null)
                        dt.Stop();
                    SelectedIndex = 0;
                    Initialize();
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (ItemFlowItem item in e.OldItems)
                    {
                        this.RemoveItem(item);
                    }
                    Initialize();
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (ItemFlowItem newitem in e.NewItems)
                    {
                        // Marking new items uninitialized makes the next layout wire their events
                        // and parent.
                        newitem.Initialized = false;
                    }
                    Initialize();
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    foreach (ItemFlowItem item in e.OldItems)
                    {
                        this.RemoveItem(item);
                    }
                    foreach (ItemFlowItem newitem in e.NewItems)
                    {
                        newitem.Initialized = false;
                    }
                    Initialize();
                    break;

                // Moves need no action here.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    break;
            }
        }

        /// <summary>
        /// Disposes the control of all its child items
        /// </summary>
        public void Dispose()
        {
            // Visuals are cleared before the collection so the Reset handler finds an empty
            // canvas.
            if (myCanvas != null)
                myCanvas.Children.Clear();

            _items.Clear();
        }

        private void xbh_XmlLoaded(object sender, RoutedEventArgs e)
        {
            ItemFlow newFlow = (ItemFlow)((XmlBindingHelper)sender).ConvertXml(null);
            // The count is captured first because each pass removes index 0, shifting the next
            // item into place. Items are taken out of the temporary flow before being added here.
            int count = newFlow.Items.Count;
            for (int i = 0; i < count; ++i)
            {
                ItemFlowItem newItemFlowItem = newFlow.Items[0];
                newFlow.Items.RemoveAt(0);
                this.Items.Add(newItemFlowItem);
            }

            Initialize();

            // DataBound is raised after the loaded items are laid out.
            if (_dataBoundHandler != null)
                _dataBoundHandler(this, new EventArgs());
        }

        public void TreatAsUnlicensed()
        {
            Licensing.ShowWarning(this);
        }

        public override void OnApplyTemplate()
        {
            if (Application.Current != null)
                ComponentArt.Silverlight.UI.Utils.MouseWheel.EnableIScrollableOnly(Application.Current.RootVisual);

            // With an XML source, DataBound is raised when loading finishes. Without one it is
            // raised immediately.
            if (this.XmlBindingSource != null)
            {
                CustomAttributeMappingCollection cam = null;
                if (this.CustomAttributeMapping != null)
                {
                    // A named mapping is looked up in this control's resources. Without a name,
                    // the defaults map ImageSource and Text to themselves.
                    cam = (CustomAttributeMappingCollection)this.Resources[this.CustomAttributeMapping];
                }
                else
                {
                    cam = ConstructDefaultAttributeMap();
                }

                CustomNodeMappingCollection cnm = null;
                if (this.CustomNodeMapping != null)
                {
                    cnm = (CustomNodeMappingCollection)this.Resources[this.CustomNodeMapping];
                }
                else
                {
                    cnm = ConstructDefaultNodeMap();
                }

                XmlBindingHelper xbh = new XmlBindingHelper();
                xbh.NodeMap = cnm;
                xbh.AttrMap = cam;
                xbh.XmlLoaded += new RoutedEventHandler(xbh_XmlLoaded);
                xbh.LoadXmlFile(this.XmlBindingSource);
            }
            else
            {
                if (_dataBoundHandler != null)
                    _dataBoundHandler(this, new EventArgs());
            }

            myCanvas = (System.Windows.Controls.Canvas)base.GetTemplateChild("ItemFlowCanvas");
            myCanvas.Background = new SolidColorBrush(this.BackgroundColor);
            SelectedTemplateContent = (System.Windows.Controls.ContentControl)base.GetTemplateChild("ItemFlowSelectedTemplateContent");

            /// ensure the control can't exceed beyond what the designer has time has specified, to not break layout
            PathGeometry g = new PathGeometry();
            PathFigure f = new PathFigure() { StartPoint = new Point(0, 0) };
            LineSegment p2 = new LineSegment() { Point = new Point(0, this.ActualHeight) };
            LineSegment p3 = new LineSegment() { Point = new Point(this.ActualWidth, this.ActualHeight) };
            LineSegment p4 = new LineSegment() { Point = new Point(this.ActualWidth, 0) };
            f.Segments = new PathSegmentCollection();
            f.Segments.Add(p2);
            f.Segments.Add(p3);
            f.Segments.Add(p4);
            g.Figures = new PathFigureCollection();
            g.Figures.Add(f);
            myCanvas.Clip = g;

            // Layout runs before the timers exist. Initialize never touches dt.
            Initialize();
            dt = new System.Windows.Threading.DispatcherTimer();
            // Tick interval of 25 ms, about 40 frames per second. Progress comes from elapsed wall
            // time, not tick count, so slow ticks do not lengthen the animation.
            dt.Interval = new TimeSpan(0, 0, 0, 0, 25);    // 25 ms to setting of initial animation data
            dt.Tick += new EventHandler(dt_Tick);

            ct = new System.Windows.Threading.DispatcherTimer();
            ct.Interval = new TimeSpan(0, 0, 0, 0, 25);    // 25 ms to setting of initial animation data
            ct.Tick += new EventHandler(ct_Tick);

            myCanvas.MouseMove += new MouseEventHandler(LayoutRoot_MouseMove);
            myCanvas.MouseLeave += new MouseEventHandler(LayoutRoot_MouseOut);
            myCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(LayoutRoot_MouseDown);
            myCanvas.MouseLeftButtonUp += new MouseButtonEventHandler(LayoutRoot_MouseUp);

            Licensing.VerifyLicense(this);
        }

        private CustomAttributeMappingCollection ConstructDefaultAttributeMap()
        {
            CustomAttributeMappingCollection c = new CustomAttributeMappingCollection();
            c.Add(new AttributeMap("ImageSource", "ImageSource"));
            c.Add(new AttributeMap("Text", "Text"));
            return c;
        }

        private CustomNodeMappingCollection ConstructDefaultNodeMap()
        {
            CustomNodeMappingCollection c = new CustomNodeMappingCollection();
            c.Add(new NodeMap("ComponentArt.Silverlight.UI.Navigation.ItemFlow", "ItemFlow"));
            c.Add(new NodeMap("ComponentArt.Silverlight.UI.Navigation.ItemFlowItem", "ItemFlowItem"));
            return c;
        }

        /// <summary>
        /// Event that is fired at some regular interval during the animations of the ItemFlow.  Allows us to recalculate the sizing and
        /// layout of the ItemFlow control to draw the next frame of animation.  This is the main animation engine for the control.
        /// </summary>
        /// <param name="sender">The object calling the event handler</param>
        /// <param name="e">EventArgs</param>
        private void dt_Tick(object sender, EventArgs e)
        {
            System.DateTime timenow = System.DateTime.Now;
            // Ticks are 100 ns units, so dividing by 10000 gives whole milliseconds (integer
            // division of a long).
            double timeelapsed = (timenow.Ticks - this.starttime) / 10000;   // ms
            double completed = 0;

            // linear animation, unless a decelerating slide is requested
            if ((this.slidetype == 0) || (!this.DecelerationEnabled))
                completed = timeelapsed / duration;
            else
                completed = 1 - Math.Pow(0.003, (timeelapsed / duration)); // fast at start, slow as it nears the end

            // Forces an exact 1 so the equality test below is reliable for both linear and
            // decelerating slides.
            if (timeelapsed > duration) completed = 1;

            UpdateItems(completed);

            // The title switches slightly before the slide finishes, so the template content
            // appears to arrive with the item.
            if (completed > 0.9)
            {
                SetTitle(SelectedIndex);
            }

            if (completed == 1)
            {
                if (_onFlowHandler != null && SelectedIndex >= 0 && SelectedIndex <= Items.Count - 1)
                    _onFlowHandler(this, new ItemFlowItemEventArgs(this.Items[SelectedIndex], SelectedIndex));

                // Multi-item moves run as a chain of one-slot steps. Each step restarts the clock.
                // Only the final step is slowed and decelerated, and not while the mouse is held
                // for a drag.
                if (SelectedIndex != TargetIndex)
                {
                    this.SelectedIndex += this.CurrentDirection;
                    starttime = System.DateTime.Now.Ticks;

                    if (SelectedIndex == TargetIndex && !mousedown)
                    {
                        duration = SlowAnimationDuration;
                        slidetype = 1; // decelerating
                    }

                    // Wrap mode rotates the collection after each step so items keep flowing
                    // around without reaching an end.
                    if (this.FlowMode == ItemFlow.ItemFlowFlowMode.Wrap)
                        this.WrapItems(TargetIndex, (this.SelectedIndex - this.CurrentDirection));

                }
                else
                {
                    // new index reached
                    this.Items[SelectedIndex].IsSelected = true;

                    if (_onFlowCompleteHandler != null && !this._isDragging)
                        _onFlowCompleteHandler(this, new ItemFlowItemEventArgs(this.Items[SelectedIndex], SelectedIndex));
                    if (_mouseScroll)
                    {
                        _mouseScroll = false;
                        if (_onMouseWheelSelectedHandler != null)
                            _onMouseWheelSelectedHandler(this, new ItemFlowItemEventArgs(this.Items[SelectedIndex], SelectedIndex));
                    }
                    else if (_moveTo)
                    {
                        _moveTo = false;
                    }
                    else if (!this._isDragging && SelectedIndex != oldSelectedIndex)
                    {
                        if (_onClickSelectedHandler != null)
                            _onClickSelectedHandler(this, new ItemFlowItemEventArgs(this.Items[SelectedIndex], SelectedIndex));
                    }

                    // Remembered so a later animation ending on the same item does not raise
                    // OnClickSelected again.
                    oldSelectedIndex = SelectedIndex;
                    dt.Stop();

                    // go back to original position - after you select next time, then just wrap it to the correct side and continue truncating
                    if (this.FlowMode == ItemFlow.ItemFlowFlowMode.Wrap)
                        this.WrapItems(TargetIndex, SelectedIndex);
                }
            }

            // Kept in step with the current mouse position on every tick.
            timedcoords.X = currentcoords.X;
        }

        internal void UpdateItems(double completed)
        {
            for (int i = 0; i < Items.Count; ++i)
            {
                ItemFlowItem myItem = Items[i];
                // An item still carrying the hover transform group is reset before it moves, so
                // the hover offset does not travel with it.
                if (myItem.myItemVisual.ItemGrid.RenderTransform.GetType() == typeof(System.Windows.Media.TransformGroup))
                {
                    OverTransformReverse(myItem.myItemVisual, false);
                    if (this.ShowReflections)
                        OverTransformReverse(myItem.myItemVisual, true);
                }
                // note that a positive direction is a left to right motion, moving towards the right position, negative is the opposite

                int position = System.Convert.ToInt32(this.positions.Length / 2) - (SelectedIndex - i);
                // SelectedIndex has already been advanced by CurrentDirection before the tick, so
                // the start slot is one step back along the travel direction. It is clamped to the
                // end slots for items entering from off screen.
                ItemFlowItemPosition startnum = new ItemFlowItemPosition();
                if (position + CurrentDirection < 0)
                    startnum = positions[0];
                else if (position + CurrentDirection >= positions.Length)
                    startnum = positions[positions.Length - 1];
                else
                    startnum = positions[position + CurrentDirection];

                if (position <= 0)
                {
                    position = 0;
                    // Always on bottom
                    // The Z index must be not exactly zero or else there's some kind of inherit z-index system at play that'll cause the ItemGrid to slam to the bottom too
                    this.Items[i].SetZIndexProperty(-10000 + i * 10);
                }

                if (position >= positions.Length)
                    position = positions.Length - 1;

                ItemFlowItemPosition endnum = positions[position];

                // render now
                PositionItem(startnum, endnum, Items[i], completed);
                Items[i].IsSelected = false;
            }
        }

        internal void PositionItem(ItemFlowItemPosition start, ItemFlowItemPosition end, ItemFlowItem item, double completed)
        {
            // Only points 0 and 1 are interpolated. Top is the higher of the two, left is point 0,
            // and scale, opacity, angle and rotation centre are blended linearly by completed.
            Point a = new Point(start.PositionPolygon.Points[0].X + (end.PositionPolygon.Points[0].X - start.PositionPolygon.Points[0].X) * completed,
                (start.PositionPolygon.Points[0].Y + (end.PositionPolygon.Points[0].Y - start.PositionPolygon.Points[0].Y) * completed));

            Point b = new Point(start.PositionPolygon.Points[1].X + (end.PositionPolygon.Points[1].X - start.PositionPolygon.Points[1].X) * completed,
                (start.PositionPolygon.Points[1].Y + (end.PositionPolygon.Points[1].Y - start.PositionPolygon.Points[1].Y) * completed));

            // Items added since the last layout are wired to this control lazily on their first
            // positioning.
            if (!item.Initialized)
                InitializeItem(item);

            double startangle = System.Convert.ToDouble(start.Angle);
            double endangle = System.Convert.ToDouble(end.Angle);
            double totalangle = startangle + (endangle - startangle) * completed;

            item.myItemVisual.SetPosition(
                a.Y < b.Y ? a.Y : b.Y,   /*top*/
                a.X,         /*left*/
                start.Scale + (end.Scale - start.Scale) * completed,           /*scale*/
                start.CenterOfRotationX + (end.CenterOfRotationX - start.CenterOfRotationX) * completed, /*rotate percent*/
                start.Opacity + (end.Opacity - start.Opacity) * completed,   /*opacity*/
                totalangle);

            // Z-order and visibility jump straight to the destination instead of blending.
            item.SetZIndexProperty(end.ZIndex);
            item.SetVisibilityProperty(end.Visibility);
        }

        /// <summary>
        /// Issues a series of move commands to double back-around our collection to do an infinite loop.
        /// </summary>
        /// <param name="NewIndex">The new index we want to animate to.</param>
        /// <param name="OldIndex">The old index we were selected on.</param>
        internal void WrapItems(int NewIndex, int OldIndex)
        {
            // Figure out which direction we're going
            if (NewIndex > OldIndex || (NewIndex == OldIndex && this.CurrentDirection > 0))
            {
                // if the new and old index are the same and our direction is positive (to the right), we want to cycle around again
                // because we actually intend to go back around the whole way

                // Going right, take the left-most item, and cyle to the right-most position, when we inevitably wrap around we'll end up
                // back on exactly the same selected index as before
                TargetIndex = this.SelectedIndex; // this would otherwise have a bit of a skip to it as the select index would have left a + 1 left over to catch up when we're done the animation - this prevents that single frame of skipping to a + 1 wrong index continuing to animate hard right before setting back to -1
                SelectedIndex -= 2;

                // Collapsed so the moved item does not visibly jump across the row before the next
                // layout positions it.
                ItemFlowItem item = Items[0];
                item.Visibility = Visibility.Collapsed;

                Items.RemoveAt(0);
                Items.Add(item);

                SelectedIndex += 1;
                TargetIndex = NewIndex - 1;

                // An equal old and new index means a full lap is intended, so the layout is
                // rebuilt immediately from the rotated collection.
                if (NewIndex == OldIndex)
                    this.Initialize();
            }
            else if (NewIndex < OldIndex || (NewIndex == OldIndex && this.CurrentDirection < 0))
            {
                // Going left, take the right-most item, and cyle to the left-most position, when we inevitably wrap around we'll end up
                // back on exactly the same selected index as before
                TargetIndex = this.SelectedIndex; // this would otherwise have a bit of a skip to it as the select index would have left a - 1 left over to catch up when we're done the animation - this prevents that single frame of skipping to a - 1 wrong index continuing to animate hard left before setting back to +1
                // Mirror of the right-hand case: +2, the last item moves to the front shifting
                // indices up by one, then -1, for a net +1.
                this.SelectedIndex += 2;

                ItemFlowItem item = Items[Items.Count - 1];
                item.Visibility = Visibility.Collapsed;

                Items.RemoveAt(Items.Count - 1);
                Items.Insert(0, item);

                SelectedIndex -= 1;
                TargetIndex = NewIndex + 1;

                if (NewIndex == OldIndex)
                    this.Initialize();
            }
        }

        private void ct_Tick(object sender, EventArgs e)
        {
        }

        void IScrollable.Scroll(ComponentArt.Silverlight.UI.Utils.MouseWheelEventArgs e)
        {
            if (this.MouseWheelEnabled)
            {
                e.Handled = true;

                // In Wrap mode wheel input is consumed but ignored while animating, because
                // rotations are in progress.
                if (FlowMode == ItemFlow.ItemFlowFlowMode.Wrap && dt.IsEnabled) return;

                _mouseScroll = true;
                // The wheel delta is used directly as an index offset from the current selection.
                this.ScrollTo(e.Delta);
            }
        }

        /// <summary>
        /// Handles the MouseEnter event of ANY of the ItemFlowItems of the ItemFlow control by slightly animating the over-ed item and sending information
        /// to the logic sections of the control to adjust other items as necessary (as items must be animated to stay in consistency with the animation).
        /// </summary>
        /// <param name="sender">The object calling the event handler</param>
        /// <param name="e">MouseEventArgs</param>
        internal void Item_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_itemMouseEnterHandler != null)
                _itemMouseEnterHandler(this, new ItemFlowItemEventArgs(this.Items[((ItemFlowItemVisual)sender).Index], ((ItemFlowItemVisual)sender).Index));

            ItemFlowItemVisual v = (ItemFlowItemVisual)sender;
            // The selected item gets no hover transform unless TransformSelectedItem is set. The
            // enter event is still raised first.
            if (v.Index == SelectedIndex && !TransformSelectedItem) return;

            OverTransform(v, false);
            if (this.ShowReflections) OverTransform(v, true);
        }

        /// <summary>
        /// Handles the MouseLeave event of ANY of the ItemFlowItems of the ItemFlow control by slightly animating the over-ed item and sending information
        /// to the logic sections of the control to adjust other items as necessary (as items must be animated to stay in consistency with the animation).
        /// </summary>
        /// <param name="sender">The object calling the event handler</param>
        /// <param name="e">MouseEventArgs</param>
        internal void Item_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_itemMouseLeaveHandler != null)
                _itemMouseLeaveHandler(this, new ItemFlowItemEventArgs(this.Items[((ItemFlowItemVisual)sender).Index], ((ItemFlowItemVisual)sender).Index));

            ItemFlowItemVisual v = (ItemFlowItemVisual)sender;
            // Same rule as on enter, so hover on and hover off stay paired.
            if (v.Index == SelectedIndex && !TransformSelectedItem) return;

            OverTransformReverse(v, false);
            if (this.ShowReflections) OverTransformReverse(v, true);
        }

        internal void Item_MouseUp(object sender, MouseButtonEventArgs e)
        {
            int id = ((ItemFlowItemVisual)sender).Index;
            // Horizontal travel since mouse down decides click versus drag. Vertical travel is
            // ignored.
            int horizontalTravel = System.Math.Abs(System.Convert.ToInt16(startcoords.X - e.GetPosition(myCanvas).X));

            // if the mouse is down for a period of time, treat it as a completed dragging operation
            bool heldDown = false;
            // ct does nothing on its own ticks. Being enabled only marks a press that began on an
            // item, and ct_starttime times how long the press has lasted.
            if (ct.IsEnabled)
            {
                System.DateTime timenow = System.DateTime.Now;
                double timeelapsed = (timenow.Ticks - this.ct_starttime) / 10000;   // ms
                // A press held longer than one second counts as a drag even without movement.
                if (timeelapsed > 1000)
                    heldDown = true;
            }

            // if the mouse has moved more than 5 pixels in either direction, we are going to assume that some kind of scrolling operation happend (click + drag)
            if (heldDown || horizontalTravel > 5)
            {
                _isDragging = false;
                if (_onDragSelectedHandler != null)
                    _onDragSelectedHandler(this, new ItemFlowItemEventArgs(this.Items[SelectedIndex], SelectedIndex));

                // stop the quicktimer that prevents slide until later
                ct.Stop();
                // gotta set the targetindex so as to prevent a glitch animation happening at the end of the click + drag
                TargetIndex = SelectedIndex;
                return;
            }

            // stop the quicktimer that prevents slide until later
            ct.Stop();

            // Clicking the already selected item only raises ItemClick and never animates.
            if (this.SelectedIndex == id)
            {
                // if we are on the item - we're done here 
                if (_itemClickHandler != null)
                    _itemClickHandler(this, new ItemFlowItemEventArgs(Items[id], id));
                return;
            }
            else
            {
                // if we are not on the item - fire the event right now, then proceed with the rest of the stuff
                if (_itemClickHandler != null)
                    _itemClickHandler(this, new ItemFlowItemEventArgs(Items[id], id));

                if (!ScrollOnClick) return;

                // In Wrap mode clicks are ignored mid-animation, because the collection is being
                // rotated and indices are shifting.
                if (FlowMode == ItemFlow.ItemFlowFlowMode.Wrap && dt.IsEnabled) return;

                TargetIndex = id;
                CurrentDirection = (SelectedIndex > TargetIndex) ? -1 : 1;     // -1 going left 
                SelectedIndex += CurrentDirection;

                // A neighbour click is a single slow decelerating step. Farther targets pass
                // intermediate items quickly and linearly, and dt_Tick switches to the slow step
                // for the last one.
                if (SelectedIndex == TargetIndex)
                {
                    duration = SlowAnimationDuration;
                    slidetype = 1;  // decelerate as the item gets centered
                }
                else
                {
                    duration = FastAnimationDuration;
                    slidetype = 0;  // linear while passing intermediate items
                }
                starttime = System.DateTime.Now.Ticks;
                dt.Start();
            }
        }

        private void Item_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ItemFlowItemVisual v = (ItemFlowItemVisual)sender;
            // Pressing clears any hover offset before a possible drag, and starts timing the
            // press.
            OverTransformReverse(v, false);
            if (this.ShowReflections) OverTransformReverse(v, true);

            ct_starttime = System.DateTime.Now.Ticks;
            ct.Start();
        }

        private void LayoutRoot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Both positions start at the press point. startcoords measures total travel on
            // release, and currentcoords tracks per-move deltas.
            startcoords = new Point(e.GetPosition(myCanvas).X, 0);
            currentcoords = new Point(e.GetPosition(myCanvas).X, 0);
            startcoords.Y = e.GetPosition(myCanvas).Y;
            mousedown = true;
        }

        private void LayoutRoot_MouseMove(object sender, MouseEventArgs e)
        {
            Point cur = e.GetPosition(myCanvas);
            double diff = (cur.X - currentcoords.X);

            // if the mouse has moved less than 4 pixels, we want to do nothing - else dragging will be extremely sensitive
            if (System.Math.Abs(System.Convert.ToInt16(diff)) < 4) return;

            if (mousedown && this.ScrollOnDrag)
            {
                this._isDragging = true;

                // dont infuence the animation, if one was underway
                if (!dt.IsEnabled)
                {
                    // causing the mouse to move horizontally will now initiate an animation change
                    // if positive - towards the right, if negative - towards the left
                    int target = (diff > 0) ? SelectedIndex - 1 : SelectedIndex + 1;

                    // Drags stop at the collection ends instead of wrapping.
                    if (SelectedIndex == target || target < 0 || target >= Items.Count) return;

                    TargetIndex = (diff > 0) ? SelectedIndex - 1 : SelectedIndex + 1;
                    CurrentDirection = (SelectedIndex > TargetIndex) ? -1 : 1;     // -1 going left 
                    SelectedIndex += CurrentDirection;

                    SetTitle(SelectedIndex);

                    duration = FastAnimationDuration;
                    slidetype = 0;  // linear
                    starttime = System.DateTime.Now.Ticks;
                    dt.Start();
                }
            }


            currentcoords.X = e.GetPosition(myCanvas).X;
        }

        private void LayoutRoot_MouseOut(object sender, MouseEventArgs e)
        {
            _isDragging = false;
            mousedown = false;
            ct.Stop();
        }

        private void LayoutRoot_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
            mousedown = false;
            ct.Stop();
        }

        private void OverTransform(ItemFlowItemVisual sender, bool isReflection)
        {
            // With both offsets zero the hover effect is disabled and no storyboard is created.
            if (ItemOverTransformOffsetY == 0 && ItemOverTransformOffsetX == 0) return;

            ItemFlowItemVisual obj = sender;

            Storyboard sb = new Storyboard();
            Duration d = new Duration(new TimeSpan(0, 0, 0, 0, ItemOverTransformDuration));
            sb.Duration = d;

            DoubleAnimation vertical_translate = new DoubleAnimation();
            vertical_translate.Duration = d;
            // The reflection rests at -1 rather than 0, matching the rest value
            // OverTransformReverse restores for reflections.
            vertical_translate.From = (isReflection) ? -1 : 0;
            // By default the reflection moves opposite to the item vertically, so it appears
            // mirrored.
            if (isReflection && ReverseReflectionTransforms)
                vertical_translate.To = ItemOverTransformOffsetY;
            else
                vertical_translate.To = -ItemOverTransformOffsetY;
            sb.Children.Add(vertical_translate);

            DoubleAnimation horizontal_translate = new DoubleAnimation();
            horizontal_translate.Duration = d;
            horizontal_translate.From = 0;
            // The sideways nudge follows the sign of the item's angle, so the two sides of the
            // flow move in opposite directions.
            horizontal_translate.To = (obj.Angle > 0) ? ItemOverTransformOffsetX : -ItemOverTransformOffsetX;
            sb.Children.Add(horizontal_translate);

            if (!isReflection)
            {
                Storyboard.SetTarget(vertical_translate, sender.ItemTranslate);
                Storyboard.SetTargetProperty(vertical_translate, new PropertyPath("Y"));
                Storyboard.SetTarget(horizontal_translate, sender.ItemTranslate);
                Storyboard.SetTargetProperty(horizontal_translate, new PropertyPath("X"));
            }
            else
            {
                Storyboard.SetTarget(vertical_translate, sender.ReflectionTranslate);
                Storyboard.SetTargetProperty(vertical_translate, new PropertyPath("Y"));
                Storyboard.SetTarget(horizontal_translate, obj.ReflectionTranslate);
                Storyboard.SetTargetProperty(horizontal_translate, new PropertyPath("X"));
            }

            sb.Begin();
        }

        private void OverTransformReverse(ItemFlowItemVisual sender, bool isReflection)
        {
            if (ItemOverTransformOffsetY == 0 && ItemOverTransformOffsetX == 0) return;

            ItemFlowItemVisual obj = sender;

            // Animates back to the rest offsets with no From, starting from whatever offset is
            // current, so it works mid-hover.
            Duration d = new Duration(new TimeSpan(0, 0, 0, 0, ItemOffTransformDuration));
            Storyboard sb = new Storyboard();
            sb.Duration = d;

            DoubleAnimation vertical_translate = new DoubleAnimation();
            vertical_translate.Duration = d;
            if (!isReflection)
                vertical_translate.To = 0;
            else
                vertical_translate.To = -1;
            sb.Children.Add(vertical_translate);

            DoubleAnimation horizontal_translate = new DoubleAnimation();
            horizontal_translate.Duration = d;
            horizontal_translate.To = 0;
            sb.Children.Add(horizontal_translate);

            if (!isReflection)
            {
                Storyboard.SetTarget(vertical_translate, obj.ItemTranslate);
                Storyboard.SetTargetProperty(vertical_translate, new PropertyPath("Y"));
                Storyboard.SetTarget(horizontal_translate, obj.ItemTranslate);
                Storyboard.SetTargetProperty(horizontal_translate, new PropertyPath("X"));
            }
            else
            {
                Storyboard.SetTarget(vertical_translate, obj.ReflectionTranslate);
                Storyboard.SetTargetProperty(vertical_translate, new PropertyPath("Y"));
                Storyboard.SetTarget(horizontal_translate, obj.ReflectionTranslate);
                Storyboard.SetTargetProperty(horizontal_translate, new PropertyPath("X"));
            }
            sb.Begin();
        }

        /// <summary>
        /// Initializes the ItemFlow.
        /// </summary>
        public void Initialize()
        {
            // Layout is skipped until the control has a real size wide enough for the selected
            // item plus one spacing on each side. With the defaults that is 200 + 0.4 * 200 * 2 =
            // 360 pixels. Callers may call this freely before the template or size exist.
            if (ActualHeight <= 0 || ActualWidth <= 0 || ActualWidth < ItemWidth + (ItemSpacing) * ItemWidth * 2) return;
            if (myCanvas == null) return;

            if (this.SelectedItemTemplate != null && this.SelectedTemplateContent == null)
            {
                SelectedTemplateContent = new ContentControl();
                myCanvas.Children.Add(SelectedTemplateContent);
            }

            double itemHeight = ((double)this.ItemHeight) * this.Zoom;
            double itemWidth = ((double)this.ItemWidth) * this.Zoom;
            double imgRight = itemWidth * this.HorizontalPerspective;
            double imgVertical = itemHeight * this.VerticalPerspective;
            double spacing = itemWidth * this.ItemSpacing;
            // Centres the unscaled item vertically, placing the top three quarters of an item
            // height above the middle. startx then adds half the height lost to Zoom so scaled
            // items stay centred on the same line.
            double startHeight = base.ActualHeight / 2 - ((double)this.ItemHeight) * 0.75; // to center it
            double startx = startHeight + ((double)this.ItemHeight - itemHeight) / 2; // to center it thanks to zoom / scale up issues

            // Slot count is an odd number: one centre slot, equal visible slots on each side, and
            // one hidden slot at each end. Convert.ToInt16 rounds rather than truncates. Example:
            // ActualWidth 800, ItemWidth 200, Zoom 0.7 gives a scaled width of 140 and spacing 56.
            // Then (800 - 200) / 56 / 2 = 5.36, which rounds to 5, so 5 * 2 + 3 = 13 slots. The
            // centre is slot 6.
            positions = new ItemFlowItemPosition[System.Convert.ToInt16((((double)this.ActualWidth - ((((double)this.ItemWidth) - imgRight) + imgRight)) / spacing / 2)) * 2 + 3];

            // Spreads the leftover width evenly over the visible gaps so the row fills the control
            // exactly. Continuing the example: 800 - 56 * 10 - 200 = 40, 40 % 56 = 40, and 40 / 10
            // = 4, so spacing becomes 60.
            spacing += ((base.ActualWidth - spacing * (positions.Length - 3) - ((((double)this.ItemWidth) - imgRight) + imgRight)) % spacing) / (positions.Length - 3);

            positions[0] = new ItemFlowItemPosition();
            positions[0].PositionPolygon = new Polygon();

            // When spacing exceeds the perspective width, the first hidden slot is placed a full
            // item plus one spacing off the left edge. Otherwise it sits just off screen at
            // -imgRight.
            if (spacing > imgRight)
            {
                positions[0].PositionPolygon.Points.Add(new Point(-spacing - this.ItemWidth, startx));
                positions[0].PositionPolygon.Points.Add(new Point(-spacing + imgRight, imgVertical + startx));
                positions[0].PositionPolygon.Points.Add(new Point(-spacing - this.ItemWidth, itemHeight + startx));
                positions[0].PositionPolygon.Points.Add(new Point(-spacing + imgRight, itemHeight - imgVertical + startx));
            }
            else
            {
                positions[0].PositionPolygon.Points.Add(new Point(-imgRight, startx));
                positions[0].PositionPolygon.Points.Add(new Point(-2, imgVertical + startx));
                positions[0].PositionPolygon.Points.Add(new Point(-imgRight, itemHeight + startx));
                positions[0].PositionPolygon.Points.Add(new Point(-2, itemHeight - imgVertical + startx));
            }

            positions[0].Visibility = System.Windows.Visibility.Visible;
            // Z-order scheme: left slots rise by 20 toward the centre, the centre slot is 100000,
            // right slots fall by 20 away from it, and the last slot is -1. The selected template
            // content sits above all of them at 200000.
            positions[0].ZIndex = 10;
            // The outer slots are fully transparent so items fade in and out at the edges.
            positions[0].Opacity = 0.0;
            positions[0].CenterOfRotationX = 0;
            positions[0].Scale = Zoom;
            positions[0].Angle = -this.GetAngle(this.ItemWidth, positions[0].PositionPolygon.Points[0], positions[0].PositionPolygon.Points[1], positions[0].PositionPolygon.Points[2], positions[0].PositionPolygon.Points[3]);

            for (int i = 1; i < positions.Length; ++i)
            {
                // note that i is the slot position, NOT the item at the slot

                positions[i] = new ItemFlowItemPosition();
                positions[i].PositionPolygon = new Polygon();
                double left = (i - 1) * spacing;

                if (i < positions.Length / 2)
                {

                    positions[i].PositionPolygon.Points.Add(new Point(left, startx));
                    positions[i].PositionPolygon.Points.Add(new Point(left + imgRight, imgVertical + startx));
                    positions[i].PositionPolygon.Points.Add(new Point(left, itemHeight + startx));
                    positions[i].PositionPolygon.Points.Add(new Point(left + imgRight, itemHeight - imgVertical + startx));

                    positions[i].ZIndex = i * 20;

                    positions[i].Scale = Zoom;
                    positions[i].Visibility = System.Windows.Visibility.Visible;
                    positions[i].Opacity = 1.0;
                    positions[i].CenterOfRotationX = 0;
                    positions[i].Angle = -this.GetAngle(this.ItemWidth, positions[i].PositionPolygon.Points[0], positions[i].PositionPolygon.Points[1], positions[i].PositionPolygon.Points[2], positions[i].PositionPolygon.Points[3]);
                }
                else if (i == positions.Length / 2)
                {// selected item
                    // The centre slot uses the unscaled item size and scale 1, so the selected
                    // item is drawn at full size while the others use Zoom.
                    left = base.ActualWidth / 2 - this.ItemWidth / 2;
                    positions[i].PositionPolygon.Points.Add(new Point(left, startHeight + SelectedOffsetY));
                    positions[i].PositionPolygon.Points.Add(new Point(left + this.ItemWidth, startHeight + SelectedOffsetY));
                    positions[i].PositionPolygon.Points.Add(new Point(left, this.ItemHeight + startHeight + SelectedOffsetY));
                    positions[i].PositionPolygon.Points.Add(new Point(left + this.ItemWidth, this.ItemHeight + startHeight + SelectedOffsetY));
                    positions[i].ZIndex = 100000;
                    positions[i].Scale = 1;
                    positions[i].Visibility = System.Windows.Visibility.Visible;
                    // The centre slot's opacity is 0, so the selected item is hidden once it
                    // settles in the centre; only the selected item template content is shown
                    // there.
                    positions[i].Opacity = 0.0;
                    positions[i].CenterOfRotationX = 0;
                    positions[i].Angle = 0;
                    Canvas.SetZIndex(this.SelectedTemplateContent, 200000);
                    Canvas.SetTop(this.SelectedTemplateContent, startHeight);
                    Canvas.SetLeft(this.SelectedTemplateContent, left);

                }
                else
                {
                    positions[i].PositionPolygon.Points.Add(new Point(left + ((double)ItemWidth) - imgRight, imgVertical + startx));
                    positions[i].PositionPolygon.Points.Add(new Point((left + (((double)this.ItemWidth) - imgRight)) + imgRight, startx));
                    positions[i].PositionPolygon.Points.Add(new Point(left + (((double)this.ItemWidth) - imgRight), itemHeight - imgVertical + startx));
                    positions[i].PositionPolygon.Points.Add(new Point((left + (((double)this.ItemWidth) - imgRight)) + imgRight, itemHeight + startx));
                    positions[i].ZIndex = 10000 - i * 20;
                    positions[i].Scale = Zoom;
                    positions[i].Visibility = System.Windows.Visibility.Visible;
                    positions[i].Opacity = 1.0;
                    positions[i].CenterOfRotationX = 1;
                    positions[i].Angle = this.GetAngle(this.ItemWidth, positions[i].PositionPolygon.Points[0], positions[i].PositionPolygon.Points[1], positions[i].PositionPolygon.Points[2], positions[i].PositionPolygon.Points[3]);
                    // Right-side items rotate around their right edge, so point 0 is pulled left
                    // by the perspective-reduced width. This makes the left edge of the polygon
                    // match where the rotated item appears.
                    positions[i].PositionPolygon.Points[0] = new Point(positions[i].PositionPolygon.Points[0].X - (this.ItemWidth - ((double)this.ItemWidth) * this.HorizontalPerspective), positions[i].PositionPolygon.Points[0].Y);
                }
            }

            // If the row fits inside the control, the last slot is placed just beyond the right
            // edge at ActualWidth + 2. Otherwise it continues the row at the next spacing.
            double leftcoord = (positions.Length - 2) * spacing + ((double)this.ItemWidth - imgRight) <= base.ActualWidth ? base.ActualWidth + 2 : (positions.Length - 2) * spacing + ((double)this.ItemWidth - imgRight);   // the down-from-offscreen left if its a determined destiation anyhow, or an offscreen position if its not
            positions[positions.Length - 1] = new ItemFlowItemPosition();
            positions[positions.Length - 1].PositionPolygon = new Polygon();
            positions[positions.Length - 1].PositionPolygon.Points.Add(new Point(leftcoord, imgVertical + startx));
            positions[positions.Length - 1].PositionPolygon.Points.Add(new Point(leftcoord + imgRight, startx));
            positions[positions.Length - 1].PositionPolygon.Points.Add(new Point(leftcoord, itemHeight - imgVertical + startx));
            positions[positions.Length - 1].PositionPolygon.Points.Add(new Point(leftcoord + imgRight, itemHeight + startx));
            positions[positions.Length - 1].Visibility = System.Windows.Visibility.Visible;
            positions[positions.Length - 1].ZIndex = -1;
            positions[positions.Length - 1].Opacity = 0.0;
            positions[positions.Length - 1].Scale = Zoom;
            positions[positions.Length - 1].CenterOfRotationX = 1;
            positions[positions.Length - 1].Angle = this.GetAngle(this.ItemWidth, positions[positions.Length - 1].PositionPolygon.Points[0], positions[positions.Length - 1].PositionPolygon.Points[1], positions[positions.Length - 1].PositionPolygon.Points[2], positions[positions.Length - 1].PositionPolygon.Points[3]);

            // Clamps a selection past the end to the last item. An empty collection gives -1,
            // which is then treated as 0.
            int best_selection = SelectedIndex;
            if (best_selection > this.Items.Count - 1) best_selection = this.Items.Count - 1;
            else if (best_selection >= 0 && best_selection == SelectedIndex) // else just wait, cause we will backtrack shortly
                this.Items[best_selection].IsSelected = true;

            if (best_selection == -1) best_selection = 0;

            oldSelectedIndex = best_selection;

            int j = 0;
            // Items left of the visible window are parked on slot 0, which has opacity 0, so they
            // can fade in when scrolled to.
            for (int i = 0; i < (best_selection - positions.Length / 2); ++i)
            {
                InitializeItem(Items[i]);
                Items[i].myItemVisual.Index = i;

                // First positions item is always a 0 opacity for transitions
                PositionItem(positions[0], positions[0], Items[i], 1.0);
            }
            // j walks slots 0..Length-1 while i walks items starting Length/2 before the
            // selection. Negative i leaves that slot empty near the start of the list.
            for (int i = (best_selection - positions.Length / 2); i < this.Items.Count && j < positions.Length; i++, j++)
            {
                if (i >= 0)
                {
                    InitializeItem(Items[i]);
                    Items[i].myItemVisual.Index = i;
                    PositionItem(positions[j], positions[j], Items[i], 1.0);
                    Items[i].myItemVisual.UpdateReflectionBitmap();
                }
            }
            // Items right of the window are parked in the last, invisible slot.
            for (int i = best_selection + positions.Length / 2 + 1; i < this.Items.Count; ++i)
            {
                InitializeItem(Items[i]);
                Items[i].myItemVisual.Index = i;
                PositionItem(positions[positions.Length - 1], positions[positions.Length - 1], Items[i], 1.0);
            }

            // Set the item header text
            SetTitle(best_selection);
        }



        /// <summary>
        /// Only the horizontal perspective ratio affects the result; the four corner points are not
        /// read. Half the item width is an integer division, so odd widths lose half a pixel.
        /// Example: ItemWidth 200, HorizontalPerspective 0.75 gives left_bottom_right_top = 25,
        /// base_length = 75, hypotenuse_length = 100, so the angle is acos(0.75), about 41.4 degrees. The
        /// cosine argument works out to the perspective ratio itself. A ratio outside [-1, 1] makes
        /// Acos return NaN, and the method then returns 1 degree.
        /// </summary>
        internal double GetAngle(double width, Point p1, Point p2, Point p3, Point p4)
        {
            /// figure out the angle of rotation
            /// this is a pretty simple calculation, based on creating a right-triangle for the perspective side
            if (HorizontalPerspective == 1) return 0;
            double left_bottom_right_top = (((double)this.ItemWidth) - ((double)this.ItemWidth) * this.HorizontalPerspective) / 2;
            double base_length = this.ItemWidth / 2 - left_bottom_right_top;
            double hypotenuse_length = this.ItemWidth / 2;
            double angle = Math.Acos(base_length / hypotenuse_length) * 180.0 / Math.PI;
            if (angle.ToString() == "NaN") angle = 1.0;
            return angle;
        }

        internal void InitializeItem(ItemFlowItem myItem)
        {
            // Already initialized items are skipped. Collection Add and Replace reset the flag so
            // re-added items are wired again.
            if (myItem.Initialized) return;
            myItem.ParentItemFlow = this;
            myItem.ParentCanvas = this.myCanvas;

            ItemFlowItemVisual obj = myItem.myItemVisual;
            obj.ParentItemFlow = this;
            // Each handler is removed before being added, so initializing an item twice never
            // subscribes it twice.
            obj.MouseEnter -= new System.Windows.Input.MouseEventHandler(Item_MouseEnter);
            obj.MouseEnter += new System.Windows.Input.MouseEventHandler(Item_MouseEnter);
            obj.MouseLeave -= new System.Windows.Input.MouseEventHandler(Item_MouseLeave);
            obj.MouseLeave += new System.Windows.Input.MouseEventHandler(Item_MouseLeave);
            obj.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(Item_MouseDown);
            obj.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(Item_MouseDown);
            obj.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(Item_MouseUp);
            obj.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(Item_MouseUp);
            myItem.Initalize();
        }

        private void RemoveItem(ItemFlowItem myItem)
        {
            if (myItem.ParentCanvas != null)
            {
                // Removing an item at or past the end while the selection is also at the end pulls
                // the selection back to the new last index.
                if (myItem.myItemVisual.Index >= Items.Count - 1 && SelectedIndex >= Items.Count - 1)
                    SelectedIndex = Items.Count - 1;

                myItem.myItemVisual.MouseEnter -= new System.Windows.Input.MouseEventHandler(Item_MouseEnter);
                myItem.myItemVisual.MouseLeave -= new System.Windows.Input.MouseEventHandler(Item_MouseLeave);
                myItem.myItemVisual.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(Item_MouseDown);
                myItem.myItemVisual.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(Item_MouseUp);
                // Handlers are detached before the visual leaves the canvas, so a removed item no
                // longer drives this control.
                myItem.ParentCanvas.Children.Remove(myItem.myItemVisual);
            }
        }

        // sets the title of the flow container, when in control container mode
        private void SetTitle(int Index)
        {
            // Without a template or with an index past the end, the content is only made visible.
            if (this.SelectedItemTemplate != null && Items.Count > Index)
            {
                System.Windows.DataTemplate dt = this.SelectedItemTemplate;
                if (dt != null)
                {
                    // The template binds to an object built from the item's Attributes, not to the
                    // item itself.
                    object obj = ComponentArt.Silverlight.UI.Utils.DictionaryToObject.ToObject(Items[Index].Attributes, Items[Index].GetType().ToString());
                    this.SelectedTemplateContent.Content = new ContentControl() { ContentTemplate = dt, Content = obj };
                }
            }
            this.SelectedTemplateContent.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Manual override call to add an item to the ItemFlow (alternative to showing items based off a XmlBindingHelper source)
        /// </summary>
        /// <param name="Item">The ItemFlowItem to be added to the ItemFlow</param>
        private void Add(ItemFlowItem Item)
        {
            this.Items.Add(Item);
        }

        /// <summary>
        /// Animate to a new index from within the ItemFlow
        /// </summary>
        /// <param name="Index">Index to animate to.</param>
        private void ScrollTo(double Index)
        {
            // Convert.ToInt16 rounds the fractional offset to a whole index. Targets outside the
            // collection are ignored.
            Index = System.Convert.ToInt16(this.SelectedIndex + Index);
            if (Items.Count > 0 && Index >= 0 && Index < Items.Count)
            {
                // we are trying to animate to a valid index that isnt the same as the one we're on
                TargetIndex = System.Convert.ToInt16(Index);
                if (SelectedIndex == TargetIndex) return;
                CurrentDirection = SelectedIndex > TargetIndex ? -1 : 1;     // -1 going left 
                duration = InstantAnimationDuration;
                slidetype = 0;

                // set the text right way, giving the effect that it goes with the animation
                SetTitle(TargetIndex);
                // If a step is already running, only the target and direction change. The running
                // chain in dt_Tick picks up the new TargetIndex.
                if (dt != null && !dt.IsEnabled)
                {
                    SelectedIndex += CurrentDirection;
                    starttime = System.DateTime.Now.Ticks;
                    dt.Start();
                }
            }
        }

        /// <summary>
        /// Method to retrieve an ItemFlowItem given the pre-assigned Tag value.
        /// </summary>
        /// <param name="tag">the tag value by which we are trying to retreieve the corresponding ItemFlowItem.</param>
        /// <returns>An ItemFlowItem associated with the Tag value.
        /// </returns>
        public ItemFlowItem GetItemByTag(string tag)
        {
            foreach (ItemFlowItem item in this.Items)
            {
                if (item.Tag != null && item.Tag.ToString() == tag)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Method to retrieve an ItemFlowItem given the pre-assigned Text value.
        /// </summary>
        /// <param name="text">the text value by which we are trying to retreieve the corresponding ItemFlowItem.</param>
        /// <returns>An ItemFlowItem associated with the Text value.
        /// </returns>
        public ItemFlowItem GetItemByText(string text)
        {
            foreach (ItemFlowItem item in this.Items)
            {
                if (item.Text == text)
                    return item;
            }
            return null;
        }

        public int CenterSelectedItem()
        {
            if (dt.IsEnabled) return SelectedIndex;

            if (Items.Count == 0) return SelectedIndex;

            int direction = 0;
            int selectedDirection = 0;

            // Rotates the collection until the selection sits at Count / 2, moving the selected
            // index one step per rotation. Example: 7 items with SelectedIndex 5 gives direction 1
            // and two rotations, ending at index 3. Does nothing while animating or when empty.
            if (SelectedIndex < Items.Count / 2)
            {
                direction = -1;
                selectedDirection = Items.Count / 2 - SelectedIndex;
            }
            else if (SelectedIndex > Items.Count / 2)
            {
                direction = 1;
                selectedDirection = SelectedIndex - Items.Count / 2;
            }

            for (int i = 0; i < selectedDirection; ++i)
            {
                if (direction > 0)
                {
                    // Removing the first item shifts every index down by one, so the selected
                    // index is shifted with it.
                    SelectedIndex -= 1;

                    ItemFlowItem item = Items[0];
                    item.Visibility = Visibility.Collapsed;

                    Items.RemoveAt(0);
                    Items.Add(item);
                }
                else
                {
                    SelectedIndex += 1;

                    ItemFlowItem item = Items[Items.Count - 1];
                    item.Visibility = Visibility.Collapsed;

                    Items.RemoveAt(Items.Count - 1);
                    Items.Insert(0, item);
                }
            }
            return SelectedIndex;
        }
        public void MoveTo(int Index)
        {
            // Animate to a new index from outside the ItemFlow
            if (Items.Count > 0 && Index >= 0 && Index < Items.Count)
            {
                // Set before the equal-index check, so it stays set if that check returns early.
                this._moveTo = true;
                // we are trying to animate to a valid index that isnt the same as the one we're on
                TargetIndex = System.Convert.ToInt16(Index);
                if (SelectedIndex == TargetIndex) return;
                CurrentDirection = SelectedIndex > TargetIndex ? -1 : 1;     // -1 going left 
                // A move to a neighbour is one slow decelerating step. Longer jumps use the
                // instant duration per step, and dt_Tick slows only the last step.
                if (SelectedIndex == (TargetIndex + 1) || SelectedIndex == (TargetIndex - 1))
                {
                    duration = SlowAnimationDuration;
                    slidetype = 1;
                }
                else
                {
                    duration = InstantAnimationDuration;
                    slidetype = 0;
                }

                // set the text right way, giving the effect that it goes with the animation
                SetTitle(TargetIndex);
                if (dt != null && !dt.IsEnabled)
                {
                    SelectedIndex += CurrentDirection;
                    starttime = System.DateTime.Now.Ticks;
                    dt.Start();
                }
            }
        }
        public void Next()
        {
            // Animate to a new index from the next button
            if (Items.Count > 0 && SelectedIndex < Items.Count - 1)
            {
                // Marks the move as programmatic so no click or wheel completion event is raised
                // when it ends.
                this._moveTo = true;
                TargetIndex = SelectedIndex + 1;
                if (SelectedIndex == TargetIndex) return;
                CurrentDirection = SelectedIndex > TargetIndex ? -1 : 1;     // -1 going left 
                duration = SlowAnimationDuration; // set to slow duration to allow for nice animation
                slidetype = 1;

                // set the text right way, giving the effect that it goes with the animation
                SetTitle(TargetIndex);
                if (dt != null && !dt.IsEnabled)
                {
                    SelectedIndex += CurrentDirection;
                    starttime = System.DateTime.Now.Ticks;
                    dt.Start();
                }
            }
        }
        public void Previous()
        {
            // Animate to a new index from the previous button
            if (Items.Count > 0 && SelectedIndex > 0)
            {
                this._moveTo = true;
                TargetIndex = SelectedIndex - 1;
                if (SelectedIndex == TargetIndex) return;
                CurrentDirection = SelectedIndex > TargetIndex ? -1 : 1;     // -1 going left 
                duration = SlowAnimationDuration; // set to slow duration to allow for nice animation
                slidetype = 1;

                // set the text right way, giving the effect that it goes with the animation
                SetTitle(TargetIndex);
                if (dt != null && !dt.IsEnabled)
                {
                    SelectedIndex += CurrentDirection;
                    starttime = System.DateTime.Now.Ticks;
                    dt.Start();
                }
            }
        }

        #region EventHandlersCustomCode

        private System.EventHandler<ItemFlowItemEventArgs> _itemClickHandler;
        private System.EventHandler<ItemFlowItemEventArgs> _itemMouseEnterHandler;
        private System.EventHandler<ItemFlowItemEventArgs> _itemMouseLeaveHandler;
        private System.EventHandler<ItemFlowItemEventArgs> _onFlowHandler;
        private System.EventHandler<ItemFlowItemEventArgs> _onFlowCompleteHandler;
        private System.EventHandler<ItemFlowItemEventArgs> _onDragSelectedHandler;
        private System.EventHandler<ItemFlowItemEventArgs> _onMouseWheelSelectedHandler;
        private System.EventHandler<ItemFlowItemEventArgs> _onClickSelectedHandler;
        private System.EventHandler<System.EventArgs> _dataBoundHandler;

        /// <summary>
        /// Occurs when an item is clicked.  The event exposes the clicked item.
        /// </summary>
        public event System.EventHandler<ItemFlowItemEventArgs> ItemClick
        {
            // Lock-free add: combines with the current delegate and retries if another thread
            // changed the field in the meantime.
            add
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._itemClickHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Combine(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._itemClickHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
            // Lock-free remove, using the same retry loop as add.
            remove
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._itemClickHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Remove(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._itemClickHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
        }

        /// <summary>
        /// Occurs when mouse enters an item.  Useful for displaying information related to the item.
        /// </summary>
        public event System.EventHandler<ItemFlowItemEventArgs> ItemMouseEnter
        {
            add
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._itemMouseEnterHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Combine(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._itemMouseEnterHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
            remove
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._itemMouseEnterHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Remove(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._itemMouseEnterHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
        }

        /// <summary>
        /// Occurs when mouse leaves an item.  Useful for displaying information related to the item.
        /// </summary>
        public event System.EventHandler<ItemFlowItemEventArgs> ItemMouseLeave
        {
            add
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._itemMouseLeaveHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Combine(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._itemMouseLeaveHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
            remove
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._itemMouseLeaveHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Remove(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._itemMouseLeaveHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
        }

        /// <summary>
        /// Occurs each time the ItemFlow completes a step of a transition animation.
        /// </summary>
        public event System.EventHandler<ItemFlowItemEventArgs> OnFlow
        {
            add
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._onFlowHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Combine(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._onFlowHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
            remove
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._onFlowHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Remove(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._onFlowHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
        }

        /// <summary>
        /// Occurs when an ItemFlow transition animation is at rest.
        /// </summary>
        public event System.EventHandler<ItemFlowItemEventArgs> OnFlowComplete
        {
            add
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._onFlowCompleteHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Combine(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._onFlowCompleteHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
            remove
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._onFlowCompleteHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Remove(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._onFlowCompleteHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
        }

        /// <summary>
        /// Occurs when a drag operation on the ItemFlow ends.  If you need to simply know where the item is,
        /// access the box coordinates of the corresponding ItemFlowItem and use TransformToVisual(this.ItemFlow) e.g.
        /// this.ItemFlow.Items[1].myItemVisual.ItemBox.TransformToVisual(this.ItemFlow);
        /// </summary>
        public event System.EventHandler<ItemFlowItemEventArgs> OnDragSelected
        {
            add
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._onDragSelectedHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Combine(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._onDragSelectedHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
            remove
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._onDragSelectedHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Remove(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._onDragSelectedHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
        }

        /// <summary>
        /// Occurs when an item is selected after using the mouse wheel.  This event is fired when the ItemFlow has fully finished transitioning to the mouse-wheel-selected item,
        /// and is useful for loading custom data into the ItemFlow item after a mouse-wheel operation.  If you need to simply know where the item is,
        /// access the box coordinates of the corresponding ItemFlowItem and use TransformToVisual(this.ItemFlow) e.g.
        /// this.ItemFlow.Items[1].myItemVisual.ItemBox.TransformToVisual(this.ItemFlow);
        /// </summary>
        public event System.EventHandler<ItemFlowItemEventArgs> OnMouseWheelSelected
        {
            add
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._onMouseWheelSelectedHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Combine(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._onMouseWheelSelectedHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
            remove
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._onMouseWheelSelectedHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Remove(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._onMouseWheelSelectedHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
        }

        /// <summary>
        /// Occurs when an item is selected after clicking on another item besides the selected one.  This event is fired when the ItemFlow has fully finished transitioning to the clicked item,
        /// and is useful for loading custom data into the ItemFlow item after a click operation.  If you need to simply know where the item is,
        /// access the box coordinates of the corresponding ItemFlowItem and use TransformToVisual(this.ItemFlow) e.g.
        /// this.ItemFlow.Items[1].myItemVisual.ItemBox.TransformToVisual(this.ItemFlow);
        /// </summary>
        public event System.EventHandler<ItemFlowItemEventArgs> OnClickSelected
        {
            add
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._onClickSelectedHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Combine(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._onClickSelectedHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
            remove
            {
                System.EventHandler<ItemFlowItemEventArgs> handler = this._onClickSelectedHandler;
                System.EventHandler<ItemFlowItemEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<ItemFlowItemEventArgs> newHandler =
                        (System.EventHandler<ItemFlowItemEventArgs>)System.Delegate.Remove(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<ItemFlowItemEventArgs>>(
                        ref this._onClickSelectedHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
        }

        /// <summary>
        /// Occurs when the items attached to the ItemFlow have been bound.
        /// </summary>
        public event System.EventHandler<System.EventArgs> DataBound
        {
            add
            {
                System.EventHandler<System.EventArgs> handler = this._dataBoundHandler;
                System.EventHandler<System.EventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<System.EventArgs> newHandler =
                        (System.EventHandler<System.EventArgs>)System.Delegate.Combine(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<System.EventArgs>>(
                        ref this._dataBoundHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
            remove
            {
                System.EventHandler<System.EventArgs> handler = this._dataBoundHandler;
                System.EventHandler<System.EventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    System.EventHandler<System.EventArgs> newHandler =
                        (System.EventHandler<System.EventArgs>)System.Delegate.Remove(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<System.EventArgs>>(
                        ref this._dataBoundHandler, newHandler, currentHandler);
                }
                while (handler != currentHandler);
            }
        }

        #endregion EventHandlersCustomCode

        private static void OnBaseImageSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnThemePropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnItemsPropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnCustomNodeMappingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnCustomAttributeMappingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnXmlBindingSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnItemFlowStylePropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnSelectedItemTemplatePropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnItemLoadingTemplatePropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
