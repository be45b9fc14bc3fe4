/*
 * Overlays a real HTML element on the browser page above the Silverlight plugin and keeps its
 * placement, size, clipping, opacity and visibility in step with where the control sits in the
 * visual tree. Setting SourceUri or SourceHtml records a source type and clears the other
 * property, and UpdateContent builds an iframe or div inside an absolutely positioned parent div.
 * UpdateVisualState takes a VisualState snapshot by walking up the visual tree, compares it with
 * the last one applied, and only on a change (or when forced) writes CSS through UpdateParentState
 * and UpdateChildState. Updates are driven by the panel's own layout and size events, by the root
 * visual's layout updates after a 50 ms delay, and by an optional polling timer. All DOM work is
 * skipped unless the plugin is windowless, the HTML bridge is enabled and the designer is not
 * running. Dispose detaches handlers and removes the div, waiting a second before removal on
 * Internet Explorer.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace ComponentArt.Silverlight.UI.Layout
{
	/// <summary>
	/// Displays HTML content.
	/// </summary>
	[TemplatePart(Name = "LayoutRoot", Type = typeof(Grid))]
	public class HtmlPanel : Control, IControl, IDisposable
	{
		#region Constructor

		public HtmlPanel()
		{
			this.DefaultStyleKey = typeof(HtmlPanel);
			inDesignMode = DesignerProperties.GetIsInDesignMode(this);
			// enabled is fixed here from design mode, the windowless setting and HTML bridge
			// availability; afterwards only TreatAsUnlicensed changes it, and every DOM-touching
			// path checks it first.
			enabled = (!inDesignMode
				&& Application.Current.Host.Settings.Windowless
				&& HtmlPage.IsEnabled
			);
			visualState = new VisualState();

			// Dashes are stripped so the GUID forms a single token; the content ID is the client
			// ID plus "_content", so both are unique per instance.
			string clientUID = Guid.NewGuid().ToString().Replace("-", "");
			clientID = string.Format("ComponentArt_{0}_{1}", GetType().Name, clientUID);
			clientContentID = string.Format("{0}_content", clientID);
		}

		~HtmlPanel()
		{
			// Dispose touches DOM elements and timers that belong to the dispatcher thread, so the
			// finalizer queues it there instead of calling it directly.
			if (!disposed)
				base.Dispatcher.BeginInvoke(() => Dispose());
		}

		public void Dispose()
		{
			// Setting disposed first turns UpdateVisualState, UpdateContent and StartMonitor into
			// no-ops, including timer ticks that are already queued.
			disposed = true;
			StopMonitor();

			// The root visual handler is detached even when enabled is false; removing a handler
			// that was never added has no effect.
			FrameworkElement rootVisual = Application.Current.RootVisual as FrameworkElement;
			if (rootVisual != null)
				rootVisual.LayoutUpdated -= new EventHandler(Application_LayoutUpdated);

			if (!enabled)
				return;

			// Before removing the parent element, need to hide it or set the source to about:blank.
			// IE will continue playing Flash applications if they are only removed from the DOM, causing
			//	the plugin to crash because it is trying to access elements within detached DOM trees.
			if (IsBrowserIE)
			{
				if (parentElement != null) {
					parentElement.SetStyleAttribute("display", "none");
				}
				
				if (childElement != null && sourceType == HtmlSourceType.Uri)
					childElement.SetAttribute("src", "about:blank");

				// One-shot timer: the tick stops it, so the parent div is removed exactly once,
				// about 1000 ms after being hidden.
				DispatcherTimer dt = new DispatcherTimer();
				dt.Tick += (obj, args) => {
					base.Dispatcher.BeginInvoke(() => RemoveParentElement());
					dt.Stop();
				};
				dt.Interval = new TimeSpan(0, 0, 0, 0, 1000);
				dt.Start();
			} else {
				RemoveParentElement();
			}

			// The child reference is dropped at once, while parentElement stays set until
			// RemoveParentElement runs.
			childElement = null;
		}

		/// <summary>
		/// Removal failures are swallowed, and the field is nulled so a second call does nothing.
		/// </summary>
		private void RemoveParentElement() {
			if (parentElement != null) {
				try {
					HtmlPage.Document.Body.RemoveChild(parentElement);
				} catch { }
				parentElement = null;
			}
		}

		public Theme Theme { get; set; }

		public void TreatAsUnlicensed()
		{
			// Clearing enabled makes every DOM and monitor path return early before Dispose runs.
			enabled = false;
			Dispose();
			Licensing.ShowWarning(this);
		}

		#endregion

		#region Private Fields

		private const string InitErrorMessage = "HtmlPanel Error: HTML Bridge is not accessible or plugin does not have Windowless mode enabled.";
		/// <summary>
		/// Polling interval in milliseconds used by StartMonitor when MonitorInterval is not
		/// changed.
		/// </summary>
		private const int DefaultWatchInterval = 10;

		private string clientID;
		private string clientContentID;
		private Grid layoutRoot;
		private ContentPresenter content;
		/// <summary>
		/// The absolutely positioned div appended to the document body; childElement is the iframe
		/// (Uri) or div (Text) placed inside it.
		/// </summary>
		private HtmlElement parentElement;
		private HtmlElement childElement;

		private Border warningBorder;
		private TextBlock warningText;

		/// <summary>
		/// Stays None until a non-empty SourceUri or SourceHtml is set; an empty string sets it
		/// back to None.
		/// </summary>
		private HtmlSourceType sourceType = HtmlSourceType.None;

		private bool enabled;
		private bool disposed;
		/// <summary>
		/// Set while one source callback clears the other property, so the other callback returns
		/// without changing sourceType.
		/// </summary>
		private bool ignoreUpdate;

		private bool inDesignMode;
		private HtmlScrolling htmlScrolling;
		private DispatcherTimer monitor;
		private int monitorInterval = DefaultWatchInterval;
		/// <summary>
		/// Last snapshot applied to the DOM; it starts detached, so the first attached snapshot
		/// always differs and is applied.
		/// </summary>
		private VisualState visualState;
		/// <summary>
		/// The offsets are only used by UpdateChildState for Text content with HtmlScrolling.No.
		/// </summary>
		private double horizontalOffset;
		private double verticalOffset;
		#endregion

		#region Public Properties

		public static DependencyProperty SourceUriProperty = DependencyProperty.Register(
			"SourceUri", typeof(string), typeof(HtmlPanel), new PropertyMetadata(string.Empty, OnSourceUriPropertyChanged)
		);

		public static DependencyProperty SourceHtmlProperty = DependencyProperty.Register(
			"SourceHtml", typeof(string), typeof(HtmlPanel), new PropertyMetadata(string.Empty, OnSourceHtmlPropertyChanged)
		);

		/// <summary>
		/// There is no change callback, so values set through styles or bindings skip the CLR
		/// setter and do not force an update.
		/// </summary>
		public static DependencyProperty DisabledTemplateProperty = DependencyProperty.Register(
			"DisabledTemplate", typeof(DataTemplate), typeof(HtmlPanel), null
		);

		/// <summary>
		/// Gets the ID of the main HTML element rendered to the DOM. This readonly-property
		/// is useful when trying to find the corresponding element in the DOM for debugging.
		/// </summary>
		public string ClientID
		{
			get
			{
				return clientID;
			}
		}

		/// <summary>
		/// Gets the ID of theHTML element that contains the SourceUri or SourceHtml
		/// property. This readonly-property is useful when trying to find the corresponding
		/// element in the DOM for debugging.
		/// </summary>
		public string ClientContentID
		{
			get
			{
				return clientContentID;
			}
		}

		/// <summary>
		/// Gets or sets the HTML markup to render.
		/// </summary>
		public string SourceHtml
		{
			get
			{
				return (string)GetValue(SourceHtmlProperty);
			}
			set
			{
				SetValue(SourceHtmlProperty, value);
			}
		}

		public string SourceUri
		{
			get
			{
				return (string)GetValue(SourceUriProperty);
			}
			set
			{
				SetValue(SourceUriProperty, value);
			}
		}

		/// <summary>
		/// Gets the scrollable width of the parent HTML element in pixels.
		/// </summary>
		public double ScrollableWidth
		{
			get
			{
				if (!enabled
					|| disposed
					|| childElement == null
					|| sourceType != HtmlSourceType.Text)
					return 0;

				// IE measures the child div, other browsers the parent; the child's negative
				// margin is subtracted back out. Example: scrollWidth 800, marginLeft "-30px",
				// width 500 gives 800 + 30 - 500 = 330.
				double idealWidth = (double)(IsBrowserIE ? ((ScriptObject)childElement).GetProperty("scrollWidth") : ((ScriptObject)parentElement).GetProperty("scrollWidth"));
				double margin = IsBrowserIE ? 0 : ParseCssPixels(childElement.GetStyleAttribute("marginLeft"));
				return Math.Max(0, idealWidth - margin - visualState.Size.Width);
			}
		}

		public double ScrollableHeight
		{
			get
			{
				if (!enabled
					|| disposed
					|| childElement == null
					|| sourceType != HtmlSourceType.Text)
					return 0;

				double idealHeight = (double)(IsBrowserIE ? ((ScriptObject)childElement).GetProperty("scrollHeight") : ((ScriptObject)parentElement).GetProperty("scrollHeight"));
				double margin = IsBrowserIE ? 0 : ParseCssPixels(childElement.GetStyleAttribute("marginTop"));
				return Math.Max(0, idealHeight - margin - visualState.Size.Height);
			}
		}

		/// <summary>
		/// Gets an animatable horizontal offset used when the HtmlScrolling property is set to HtmlScrolling.No.
		/// </summary>
		public double HorizontalOffset
		{
			get
			{
				return horizontalOffset;
			}
			set
			{
				// Clamps into [0, ScrollableWidth]: with 330 scrollable, 400 becomes 330 and -5
				// becomes 0. The update is forced because offsets are not part of VisualState.
				double newOffset = Math.Max(0, Math.Min(ScrollableWidth, value));
				if (horizontalOffset != newOffset)
				{
					horizontalOffset = newOffset;
					UpdateVisualState(true);
				}
			}
		}

		/// <summary>
		/// Gets an animatable vertical offset used when the HtmlScrolling property is set to HtmlScrolling.No.
		/// </summary>
		public double VerticalOffset
		{
			get
			{
				return verticalOffset;
			}
			set
			{
				double newOffset = Math.Max(0, Math.Min(ScrollableHeight, value));
				if (verticalOffset != newOffset)
				{
					verticalOffset = newOffset;
					UpdateVisualState(true);
				}
			}
		}

		/// <summary>
		/// The setter does not trigger an update; the new mode applies on the next
		/// UpdateVisualState.
		/// </summary>
		public HtmlScrolling HtmlScrolling
		{
			get
			{
				return htmlScrolling;
			}
			set
			{
				htmlScrolling = value;
			}
		}

		public DataTemplate DisabledTemplate
		{
			get
			{
				return (DataTemplate)GetValue(DisabledTemplateProperty);
			}
			set
			{
				SetValue(DisabledTemplateProperty, value);
				UpdateVisualState(true);
			}
		}
		#endregion

		#region Methods
		private Size GetContentSize()
		{
			// An explicit Width or Height wins; unset sizes are NaN, so ActualWidth or
			// ActualHeight is used instead.
			return new Size {
				Width = (!double.IsNaN(this.Width) && !double.IsInfinity(this.Width)) ? this.Width : this.ActualWidth,
				Height = (!double.IsNaN(this.Height) && !double.IsInfinity(this.Height)) ? this.Height : this.ActualHeight
			};
		}

		private string GetParentScrollValue()
		{
			// Only Text content scrolls through the parent div's overflow; an iframe scrolls
			// itself, so for Uri the parent is always hidden. Auto maps to auto, Yes to scroll, No
			// to hidden.
			string scrolling = "hidden";
			if (sourceType == HtmlSourceType.Text)
			{
				if (htmlScrolling == HtmlScrolling.Auto)
				{
					scrolling = "auto";
				}
				else if (htmlScrolling == HtmlScrolling.Yes)
				{
					scrolling = "scroll";
				}
			}
			return scrolling;
		}

		private string GetChildScrollValue()
		{
			// The result goes into the iframe's scrolling attribute, so it is only used for Uri
			// content.
			string childScrolling = "auto";
			if (htmlScrolling == HtmlScrolling.Yes)
				childScrolling = "yes";
			else if (htmlScrolling == HtmlScrolling.No)
				childScrolling = "no";
			return childScrolling;
		}

		void Application_LayoutUpdated(object sender, EventArgs e)
		{
			// this wil be triggered on animations & moving controls
			// since it fires before the new layout, add a little wait to check changes
			if (monitor != null)
				return;

			// One-shot 50 ms timer that stops itself after queueing a single unforced update.
			DispatcherTimer dt = new DispatcherTimer();
			dt.Tick += (sender2, args) => {
				base.Dispatcher.BeginInvoke(() => UpdateVisualState());
				dt.Stop();
			};
			dt.Interval = new TimeSpan(0, 0, 0, 0, 50);
			dt.Start();
		}

		void HtmlPanel_LayoutUpdated(object sender, EventArgs e)
		{
			UpdateVisualState();
		}

		void HtmlPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdateVisualState();
		}
		#endregion

		#region Protected Methods

		protected override Size MeasureOverride(Size availableSize)
		{
			// With unbounded space, for example inside a StackPanel, the panel asks for 0x0;
			// otherwise it takes everything offered. DesiredSize then becomes the default clip in
			// GetInitialClipping.
			if (double.IsInfinity(availableSize.Width) || double.IsInfinity(availableSize.Height))
			{
				return new Size(0, 0);
			}
			return availableSize;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			layoutRoot = (Grid)GetTemplateChild("LayoutRoot");
			// content may be null; UpdateVisualState checks it before swapping templates.
			content = (ContentPresenter)GetTemplateChild("Content");
		
			Licensing.VerifyLicense(this);

			// windowless mode is required for much of this functionality to work, so if it isn't
			// enabled then show a warning to the user and return.
			if (!enabled)
			{	
				// The warning is drawn inside the Silverlight template, since no DOM element will
				// be created.
				InitializeErrorMessage();
				return;
			}

			InitializeHtmlElement();
		}

		void InitializeErrorMessage()
		{	
			warningBorder = new Border { 
				BorderThickness = new Thickness(2),
				BorderBrush = new SolidColorBrush(Colors.Red)
			};

			warningText = new TextBlock {
				Text = InitErrorMessage,
				TextWrapping = TextWrapping.Wrap,
				TextAlignment = TextAlignment.Left
			};

			layoutRoot.Children.Add(warningBorder);
			layoutRoot.Children.Add(warningText);
		}

		void InitializeHtmlElement()
		{
			string zIndexStr = HtmlPage.Plugin.GetStyleAttribute("zIndex");
			// Stacks the div just above the plugin: an inline zIndex of "5" gives 6, and no inline
			// value gives 1.
			int zIndex = (!string.IsNullOrEmpty(zIndexStr)) ? (Convert.ToInt32(zIndexStr) + 1) : 1;

			parentElement = HtmlPage.Document.CreateElement("div");
			parentElement.SetAttribute("id", clientID);
			parentElement.SetStyleAttribute("position", "absolute");
			parentElement.SetStyleAttribute("zIndex", zIndex.ToString());
			HtmlPage.Document.Body.AppendChild(parentElement);

			// These handlers are attached only here, so a panel without the HTML bridge never
			// reacts to layout.
			base.LayoutUpdated += new EventHandler(HtmlPanel_LayoutUpdated);
			base.SizeChanged += new SizeChangedEventHandler(HtmlPanel_SizeChanged);
			(Application.Current.RootVisual as FrameworkElement).LayoutUpdated += new EventHandler(Application_LayoutUpdated);
			
			// if the sourceHtml or SourceUri dp's were set before windowless was enabled,
			// then finally set them
			if (sourceType != HtmlSourceType.None)
				UpdateContent();
		}

		private Point GetPluginPosition()
		{
			Point pluginPosition = new Point();
			try
			{
				// Sums offsetLeft and offsetTop up the offsetParent chain to get the plugin's page
				// position; for example 10 inside a container at 100 gives X 110. On an exception
				// the partial sum is returned.
				for (HtmlElement offsetParent = HtmlPage.Plugin; offsetParent != null; offsetParent = (HtmlElement)((ScriptObject)offsetParent).GetProperty("offsetParent"))
				{
					pluginPosition.X += (double)((ScriptObject)offsetParent).GetProperty("offsetLeft");
					pluginPosition.Y += (double)((ScriptObject)offsetParent).GetProperty("offsetTop");
				}
			}
			catch { }
			return pluginPosition;
		}

		private Rect GetInitialClipping()
		{
			// Defaults to the desired size at the origin; the control's own Clip bounds replace it
			// when set.
			Rect clip = new Rect(0, 0, this.DesiredSize.Width, this.DesiredSize.Height);

			if (this.Clip != null)
			{
				Rect bounds = this.Clip.Bounds;
				clip.X = bounds.X;
				clip.Y = bounds.Y;
				clip.Width = bounds.Width;
				clip.Height = bounds.Height;
			}

			return clip;
		}

		/// <summary>
		/// Intersects two rectangles in panel coordinates. Example: clip (0, width 200) and
		/// container (X 50, width 300) take the first branch: X 50, width 200 + 0 - 50 = 150, so
		/// 50..200 stays visible.
		/// </summary>
		private Rect GetAdjustedClipping(Rect clip, Rect containerClip)
		{
			Rect adjustedClip = new Rect();

			adjustedClip.X = Math.Max(clip.X, containerClip.X);
			adjustedClip.Y = Math.Max(clip.Y, containerClip.Y);

			if (containerClip.X > clip.X && containerClip.Width + containerClip.X - clip.X > clip.Width)
			{
				adjustedClip.Width = Math.Max(0, clip.Width + clip.X - containerClip.X);
			}
			else if (clip.X > containerClip.X && clip.Width + clip.X - containerClip.X > containerClip.Width)
			{
				adjustedClip.Width = Math.Max(0, containerClip.Width + containerClip.X - clip.X);
			}
			else
			{
				// Neither rectangle sticks out past the other's far edge on this axis, so the
				// smaller width is kept.
				adjustedClip.Width = Math.Min(clip.Width, containerClip.Width);
			}

			if (containerClip.Y > clip.Y && containerClip.Height + containerClip.Y - clip.Y > clip.Height)
			{
				adjustedClip.Height = Math.Max(0, clip.Height + clip.Y - containerClip.Y);
			}
			else if (clip.Y > containerClip.Y && clip.Height + clip.Y - containerClip.Y > containerClip.Height)
			{
				adjustedClip.Height = Math.Max(0, containerClip.Height + containerClip.Y - clip.Y);
			}
			else
			{
				adjustedClip.Height = Math.Min(clip.Height, containerClip.Height);
			}

			return adjustedClip;
		}

		private VisualState GetVisualState()
		{
			// get basic state properties
			VisualState state = new VisualState {
				Attached = false,
				Visible = this.IsEnabled,
				Opacity = 1,
				Clip = GetInitialClipping(),
				Size = GetContentSize(),
				PluginPosition = GetPluginPosition()
			};

			// check position
			try {
				// Position is taken in root visual coordinates; if the transform fails it stays at
				// (0,0).
				state.Position = this.TransformToVisual(Application.Current.RootVisual).Transform(new Point());
			} catch {}

			// Walks up to the root: any collapsed ancestor or closed Popup hides the div,
			// opacities multiply (0.5 under 0.8 gives 0.4), and each ancestor clip, moved into
			// this panel's coordinates, is intersected with the running clip.
			DependencyObject child = this;
			DependencyObject parent;
			do
			{
				bool isPopup = child is Popup;
				parent = VisualTreeHelper.GetParent(child);
				var visibility = child.GetValue(UIElement.VisibilityProperty);
				var opacity = child.GetValue(UIElement.OpacityProperty);
				var clip = child.GetValue(UIElement.ClipProperty);

				// see if visible
				if (visibility != null && ((Visibility)visibility == Visibility.Collapsed))
				{
					state.Visible = false;
				}

				if (isPopup && !((Popup)child).IsOpen)
				{
					state.Visible = false;
				}

				// see if opacity affected
				if (!isPopup && opacity != null)
				{
					state.Opacity *= (double)opacity;
				}

				// check if site is cropped, expanded or moved
				if (!isPopup && clip != null)
				{
					Rect parentClip = ((Geometry)clip).Bounds;
					try {
						Point transformedCorner = ((UIElement)child).TransformToVisual(this).Transform(new Point(parentClip.X, parentClip.Y));
						Rect containerClip = new Rect {
							X = transformedCorner.X,
							Y = transformedCorner.Y,
							Width = parentClip.Width,
							Height = parentClip.Height
						};
	
						state.Clip = GetAdjustedClipping(state.Clip, containerClip);
					} catch {}
				}

				// need to check for popup that is container
				if (parent == null && child is FrameworkElement && ((FrameworkElement)child).Parent is Popup)
					parent = ((FrameworkElement)child).Parent;

				// The walk ends at the top of the tree or at any Popup; only the root visual or a
				// Popup counts as attached, so a panel outside the tree is never drawn.
				if (parent == null || isPopup)
				{
					state.Attached = (child is Popup || Application.Current.RootVisual == child);
					break;
				}

				child = parent;
			}
			while (true);

			return state;
		}

		/// <summary>
		/// Value snapshot of everything that decides the div's CSS; Equals compares all seven
		/// values and the XOR hash uses the same seven, keeping the two consistent.
		/// </summary>
		private class VisualState
		{
			public bool Attached { get; set; }
			public bool Visible { get; set; }
			public double Opacity { get; set; }
			public Rect Clip { get; set; }
			public Size Size { get; set; }
			public Point Position { get; set; }
			public Point PluginPosition { get; set; }
			public VisualState()
			{
				this.Clip = new Rect();
				this.Size = new Size();
				this.Position = new Point();
				this.PluginPosition = new Point();
			}

			public override bool Equals(object obj)
			{
				VisualState o = obj as VisualState;
				return (o != null
					&& this.Attached == o.Attached
					&& this.Visible == o.Visible
					&& this.Opacity == o.Opacity
					&& this.Clip.Equals(o.Clip)
					&& this.Size.Equals(o.Size)
					&& this.Position.Equals(o.Position)
					&& this.PluginPosition.Equals(o.PluginPosition)
				);
			}

			public override int GetHashCode()
			{
				return (this.Attached.GetHashCode()
					^ this.Visible.GetHashCode()
					^ this.Opacity.GetHashCode()
					^ this.Clip.GetHashCode()
					^ this.Size.GetHashCode()
					^ this.Position.GetHashCode()
					^ this.PluginPosition.GetHashCode()
				);
			}
		}
		#endregion

		#region Monitor

		/// <summary>
		/// The getter reports whether a timer exists, so it reads false after a set to true that
		/// StartMonitor refused (disabled, disposed or interval 0).
		/// </summary>
		public bool MonitorState
		{
			get
			{
				return monitor != null;
			}
			set
			{
				if (value)
				{
					StartMonitor();
				}
				else
				{
					StopMonitor();
				}
			}
		}

		public int MonitorInterval
		{
			get
			{
				return monitorInterval;
			}
			set
			{
				// Negative values become 0, which StartMonitor refuses; a timer that is already
				// running keeps its old interval.
				monitorInterval = Math.Max(0, value);
			}
		}

		private void StartMonitor()
		{
			if (!enabled || disposed || monitor != null || monitorInterval <= 0)
				return;

			monitor = new System.Windows.Threading.DispatcherTimer();
			monitor.Interval = new TimeSpan(0,0,0,0,monitorInterval);
			monitor.Tick += new EventHandler(monitor_Tick);
			monitor.Start();
		}

		private void StopMonitor()
		{
			if (monitor == null)
				return;

			monitor.Stop();
			monitor = null;
		}

		private void monitor_Tick(object sender, EventArgs e)
		{
			UpdateVisualState();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Loads the specified resource and displays it in the HtmlPanel.
		/// </summary>
		private void UpdateContent()
		{
			// Before InitializeHtmlElement creates parentElement this returns early; sourceType is
			// still recorded, and InitializeHtmlElement replays it.
			if (!enabled
				|| disposed
				|| parentElement == null)
				return;

			// A child of the right kind is reused, so a new Uri only changes the iframe src. A
			// mismatched child, or any child when the type is None, is removed, and None creates
			// nothing.
			if (childElement != null
				&& !(sourceType == HtmlSourceType.Uri && childElement.TagName == "iframe")
				&& !(sourceType == HtmlSourceType.Text && childElement.TagName == "div"))
			{
				parentElement.RemoveChild(childElement);
				childElement = null;
			}

			if (sourceType == HtmlSourceType.Uri)
			{
				if (childElement == null)
				{
					childElement = HtmlPage.Document.CreateElement("iframe");
					((ScriptObject)childElement).SetProperty("id", clientContentID);
					((ScriptObject)childElement).SetProperty("frameBorder", "0");
					((ScriptObject)childElement).SetProperty("allowTransparency", "true");
					childElement.SetStyleAttribute("border", "0px");
					childElement.SetStyleAttribute("margin", "0px");
					childElement.SetStyleAttribute("padding", "0px");
				}
				childElement.SetAttribute("src", SourceUri);
			}
			else if (sourceType == HtmlSourceType.Text)
			{
				if (childElement == null)
				{
					childElement = HtmlPage.Document.CreateElement("div");
					((ScriptObject)childElement).SetProperty("id", clientContentID);
				}
				((ScriptObject)childElement).SetProperty("innerHTML", SourceHtml);
			}

			// Forced because a content change does not alter the VisualState snapshot.
			UpdateVisualState(true);
		}

		/// <summary>
		/// Updates layout-related style information for the Iframe content.
		/// </summary>
		private void UpdateVisualState()
		{
			UpdateVisualState(false);
		}

		/// <summary>
		/// Updates layout-related style information for the HtmlPanel.
		/// </summary>
		private void UpdateVisualState(bool forceUpdate)
		{
			if (!enabled || disposed)
				return;

			VisualState state = GetVisualState();

			// only update the site if it's actually on the page
			if (!state.Attached)
				return;

			// only update if something has changed
			if (visualState.Equals(state) && !forceUpdate)
				return;

			visualState = state;

			if (content != null) {
				// A disabled control shows DisabledTemplate; GetVisualState also starts Visible
				// from IsEnabled, so the div is hidden too.
				content.ContentTemplate = (IsEnabled) ? null : DisabledTemplate;
			}

			UpdateParentState();
			UpdateChildState();
		}

		void UpdateParentState()
		{
			if (parentElement == null)
				return;

			try
			{
				parentElement.SetStyleAttribute("visibility", visualState.Visible ? "visible" : "hidden");

				double opacity = visualState.Opacity;
				parentElement.SetStyleAttribute("opacity", opacity.ToString(CultureInfo.InvariantCulture));
				// Sets both the standard opacity and IE's 0–100 alpha filter, so 0.4 becomes
				// "alpha(opacity=40)"; invariant culture keeps a dot as the decimal separator.
				parentElement.SetStyleAttribute("filter", string.Format(CultureInfo.InvariantCulture, "alpha(opacity={0})", opacity * 100));

				parentElement.SetStyleAttribute("overflow", GetParentScrollValue());

				Rect clip = visualState.Clip;
				Point position = visualState.Position;
				Point pluginPosition = visualState.PluginPosition;
				// Page position is plugin offset plus control position plus clip offset; plugin X
				// 110, control X 30 and clip X 50 give left 190. The div covers only the clipped
				// area.
				double top = pluginPosition.Y + position.Y + clip.Y;
				double left = pluginPosition.X + position.X + clip.X;

				parentElement.SetStyleAttribute("top", FormatCssPixel(top));
				parentElement.SetStyleAttribute("left", FormatCssPixel(left));
				parentElement.SetStyleAttribute("width", FormatCssPixel(clip.Width));
				parentElement.SetStyleAttribute("height", FormatCssPixel(clip.Height));
			}
			catch { }
		}

		void UpdateChildState()
		{
			if (childElement == null)
				return;

			// The child is appended on the first update after UpdateContent, which removes
			// mismatched children, so an empty parent means the child is not yet attached.
			if (parentElement.Children.Count == 0)
				parentElement.AppendChild(childElement);

			double top = 0;
			double left = 0;
			Rect clip = visualState.Clip;
			Size size = visualState.Size;
			string width = FormatCssPixel(size.Width);
			string height = FormatCssPixel(size.Height);

			// Offsets move Text content only when it has no scrollbars; otherwise the div or
			// iframe scrolls itself.
			if (sourceType == HtmlSourceType.Text && htmlScrolling == HtmlScrolling.No)
			{
				top = VerticalOffset;
				left = HorizontalOffset;
			}

			if (sourceType == HtmlSourceType.Uri)
				((ScriptObject)childElement).SetProperty("scrolling", GetChildScrollValue()); 

			// The child keeps the full control size while the parent div shows only the clipped
			// part.
			childElement.SetStyleAttribute("width", width);
			childElement.SetStyleAttribute("height", height);
			// Negative margins pull the child back by the clip offset and scroll offset so it
			// stays aligned with the control: clip.Y 20 and VerticalOffset 10 give "-30px".
			childElement.SetStyleAttribute("marginTop", FormatCssPixel(-1 * (top + clip.Y)));
			childElement.SetStyleAttribute("marginLeft", FormatCssPixel(-1 * (left + clip.X)));
		}

		#endregion

		#region Static Methods

		private static double ParseCssPixels(string cssPixels)
		{
			try
			{
				// Trim strips leading and trailing 'p' and 'x', so "-30px" becomes "-30"; null or
				// unparsable input returns 0.
				return double.Parse(cssPixels.Trim(new char[] { 'p', 'x' }));
			}
			catch { }

			return 0;
		}

		private static string FormatCssPixel(double pixel)
		{
			// Rounds to whole pixels using banker's rounding: 12.6 gives "13px" and 2.5 gives
			// "2px".
			return string.Format("{0}px", Math.Round(pixel));
		}
		#endregion

		#region Static Properties

		private enum HtmlSourceType
		{
			Uri,
			Text,
			None,
		}

		private static bool IsBrowserIE
		{
			get
			{
				// Detects IE by an "MSIE" substring in the user agent; checked again on every
				// access.
				return !(HtmlPage.BrowserInformation.UserAgent.IndexOf("MSIE") == -1);
			}
		}

		private static void OnSourceHtmlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			HtmlPanel p = d as HtmlPanel;
			if (p.ignoreUpdate)
				return;
			// An empty value means no content; any other value selects Text, and clearing
			// SourceUri under ignoreUpdate leaves this choice in place, so at most one source is
			// ever active.
			p.sourceType = (((string)e.NewValue) == string.Empty) ? HtmlSourceType.None : HtmlSourceType.Text;
			p.ignoreUpdate = true;
			p.ClearValue(SourceUriProperty);
			p.ignoreUpdate = false;
			p.UpdateContent();
		}

		private static void OnSourceUriPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			HtmlPanel p = d as HtmlPanel;
			if (p.ignoreUpdate)
				return;
			// Mirror of the SourceHtml callback: a non-empty value selects Uri and the HTML source
			// is discarded.
			p.sourceType = (((string)e.NewValue) == string.Empty) ? HtmlSourceType.None : HtmlSourceType.Uri;
			p.ignoreUpdate = true;
			p.ClearValue(SourceHtmlProperty);
			p.ignoreUpdate = false;

			p.UpdateContent();
		}
		#endregion
	}

	/// <summary>
	/// Carries a splitter's position before and after a resize; the constructor takes the old
	/// position first.
	/// </summary>
	public class SplitterResizedEventArgs : EventArgs
	{
		public double CurrentPosition { get; private set; }
		public double OriginalPosition { get; private set; }
		public SplitterResizedEventArgs(double oldPosition, double newPosition)
		{
			OriginalPosition = oldPosition;
			CurrentPosition = newPosition;
		}
	}

	/// <summary>
	/// Layout configuration error that carries only a message.
	/// </summary>
	public class InvalidLayoutConfiguration : Exception
	{
		public InvalidLayoutConfiguration(string message)
			: base(message)
		{
		}
	}
}
