namespace ComponentArt.Silverlight.UI.Navigation {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;
    using ComponentArt.Silverlight.UI.Utils;

    /// <summary>
    /// ToolBarSplitItem.
    /// </summary>
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    public class ToolBarSplitItem : ToolBarItem {
        /// <summary>
        /// The item content part of the template.
        /// </summary>
        public ContentControl itemContent;

        /// <summary>
        /// The drop down part of the template.
        /// </summary>
        public ContentControl splitContent;

        /// <summary>
        /// The context menu instance of the item.
        /// </summary>
        public ContextMenu ItemContextMenuInstance;

        /// <summary>
        /// Whether the context menu is currently showing.
        /// </summary>
        public bool ContextMenuIsShowing;

        /// <summary>
        /// Represents the event raised when the ToolBarSplitItem is clicked.
        /// </summary>
        public event EventHandler<EventArgs> Click;

        /// <summary>
        /// Represents the event raised when the MouseEnter event is triggered.
        /// </summary>
        public event EventHandler<EventArgs> MouseEnter;

        /// <summary>
        /// Represents the event raised when the MouseLeave event is triggered.
        /// </summary>
        public event EventHandler<EventArgs> MouseLeave;

        /// <summary>
        /// Represents the event raised when the drop down is clicked.
        /// </summary>
        public event EventHandler<EventArgs> DropDownClick;

        /// <summary>
        /// Represents the event raised when the MouseEnter event is triggered on the drop down.
        /// </summary>
        public event EventHandler<EventArgs> DropDownMouseEnter;

        /// <summary>
        /// Represents the event raised when the MouseLeave event is triggered on the drop down.
        /// </summary>
        public event EventHandler<EventArgs> DropDownMouseLeave;

        /// <summary>
        /// Represents the event raised when a context menu item is clicked.
        /// </summary>
        public event EventHandler<MenuCommandEventArgs> MenuClick;

        /// <summary>
        /// Identifies the <see cref="ItemContextMenu"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemContextMenuProperty =
            DependencyProperty.RegisterAttached(
            "ItemContextMenu", typeof(string), typeof(ToolBarItem),
            new PropertyMetadata(OnItemContextMenuPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="EffectiveDropDownIconSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EffectiveDropDownIconSourceProperty = DependencyProperty.Register(
            "EffectiveDropDownIconSource", typeof(ImageSource), typeof(ToolBarSplitItem),
            new PropertyMetadata(OnEffectiveDropDownIconSourcePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="DropDownIconSource" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownIconProperty = DependencyProperty.RegisterAttached(
            "DropDownIconSource", typeof(string), typeof(ToolBarSplitItem), new PropertyMetadata(OnIconPropertyChanged));

        /// <summary>
        /// Gets or sets the EffectiveDropDownIconSource.
        /// </summary>
        /// <value>The EffectiveDropDownIconSource.</value>
        public ImageSource EffectiveDropDownIconSource {
            get {
                return (ImageSource)this.GetValue(EffectiveDropDownIconSourceProperty);
            }

            set {
                this.SetValue(EffectiveDropDownIconSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the ItemContextMenu.
        /// </summary>
        /// <value>The ItemContextMenu.</value>
        public string ItemContextMenu {
            get {
                return (string)this.GetValue(ItemContextMenuProperty);
            }

            set {
                this.SetValue(ItemContextMenuProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the DropDownIconSource.
        /// </summary>
        /// <value>The DropDownIconSource.</value>
        public string DropDownIconSource {
            get {
                return (string)this.GetValue(DropDownIconProperty);
            }

            set {
                this.SetValue(DropDownIconProperty, value);
            }
        }

        /// <summary>
        /// Called when the value of the <see cref="EffectiveDropDownIconSource"/> Property is changed.
        /// </summary>
        /// <param name="d">The ToolBarSplitItem that was modified.</param>
        /// <param name="e">The change event.</param>
        private static void OnEffectiveDropDownIconSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }

        /// <summary>
        /// Called when the value of the <see cref="ItemContextMenu"/> Property is changed.
        /// </summary>
        /// <param name="d">The ToolBarSplitItem that was modified.</param>
        /// <param name="e">The change event.</param>
        private static void OnItemContextMenuPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }

        /// <summary>
        /// Called when the value of the Icon Property is changed.
        /// </summary>
        /// <param name="d">The ToolBarSplitItem that was modified.</param>
        /// <param name="e">The change event.</param>
        private static void OnIconPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e) {
            var toolBarItem = d as ToolBarSplitItem;

            // Without a parent there is no BaseImageSource to resolve against, so nothing is set
            // yet. OnApplyTemplate calls this again later. Parent must be a ToolBar, otherwise the
            // cast throws.
            if ((toolBarItem != null) && (toolBarItem.Parent != null)) {
                // set the source of the effective active icon
                if (toolBarItem.DropDownIconSource != null) {
                    toolBarItem.EffectiveDropDownIconSource =
                        toolBarItem.AddImagesSources(
                        ((ToolBar)toolBarItem.Parent).BaseImageSource == null
                        ? null
                        : ((ToolBar)toolBarItem.Parent).BaseImageSource,
                        toolBarItem.DropDownIconSource);
                }
            }
        }

        /// <summary>
        /// Specifies the <see cref="ComponentArt.Silverlight.UI.Navigation.ToolBarSplitItem" />'s
        /// appearance and behaviors.
        /// Initializes a new instance of the
        /// <see cref="ComponentArt.Silverlight.UI.Navigation.ToolBarSplitItem" /> class.
        /// </summary>
        public ToolBarSplitItem() {
            // Picks up the default template keyed to this type rather than to ToolBarItem.
            this.DefaultStyleKey = typeof(ToolBarSplitItem);
        }

        /// <summary>
        /// Applies control style, layout and associates into template part
        /// names.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // Both template parts are required. A missing or wrongly typed part makes the cast or
            // the event hookup throw.
            this.splitContent = (ContentControl)this.GetTemplateChild("SplitContent");
            ((FrameworkElement)this.splitContent).MouseEnter += this.splitContent_MouseEnter;
            ((FrameworkElement)this.splitContent).MouseLeave += this.splitContent_MouseLeave;
            ((FrameworkElement)this.splitContent).MouseLeftButtonDown += this.splitContent_MouseLeftButtonDown;
            ((FrameworkElement)this.splitContent).MouseLeftButtonUp += this.splitContent_MouseLeftButtonUp;
            this.itemContent = (ContentControl)this.GetTemplateChild("ItemContent");
            ((FrameworkElement)this.itemContent).MouseEnter += this.itemContent_MouseEnter;
            ((FrameworkElement)this.itemContent).MouseLeave += this.itemContent_MouseLeave;
            ((FrameworkElement)this.itemContent).MouseLeftButtonDown += this.itemContent_MouseLeftButtonDown;
            ((FrameworkElement)this.itemContent).MouseLeftButtonUp += this.itemContent_MouseLeftButtonUp;

            // Only when ItemContextMenu is non-null is Content treated as the ContextMenu. Its
            // string value is never read here, so any non-null value turns the drop-down on, and
            // Content must then be a ContextMenu or the cast throws.
            if (this.ItemContextMenu != null) {
                // Subscribed once per template application. If the template is applied again,
                // these handlers are added a second time.
                ContextMenu itemContextMenu = (ContextMenu)this.Content;
                ((Menu)itemContextMenu).MenuClick += this.ContextMenu_Click;
                itemContextMenu.Hide += this.ItemContextMenuInstance_Hiding;
            }

            // Recomputes the effective drop-down icon once the template is applied. Before that,
            // Parent may still be null, and OnIconPropertyChanged skips the work in that case. A
            // default args value is passed because the handler ignores it.
            OnIconPropertyChanged(this, default(DependencyPropertyChangedEventArgs));
        }

        /// <summary>
        /// Implements the MouseEnter event handler of the splitContent control.
        /// </summary>
        /// <param name="sender">
        /// The MouseEventHandler which currently has a reference to this
        /// object.
        /// </param>
        /// <param name="e">An event data of the MouseEnter event.</param>
        private void splitContent_MouseEnter(object sender, MouseEventArgs e) {
            // Hovering either part lights up both, so the button reads as one control.
            VisualStateManager.GoToState(this.itemContent, "MouseOver", true);
            VisualStateManager.GoToState(this.splitContent, "MouseOver", true);

            if (this.DropDownMouseEnter != null) {
                this.DropDownMouseEnter(this, new EventArgs());
            }
        }

        /// <summary>
        /// Implements the MouseLeave event handler of the splitContent control.
        /// </summary>
        /// <param name="sender">
        /// The MouseEventHandler which currently has a reference to this
        /// object.
        /// </param>
        /// <param name="e">An event data of the MouseLeave event.</param>
        private void splitContent_MouseLeave(object sender, MouseEventArgs e) {
            // While the menu is open, both parts keep their expanded or hover look after the
            // pointer leaves. ItemContextMenuInstance_Hiding resets them to Normal when the menu
            // closes.
            if (!this.ContextMenuIsShowing) {
                VisualStateManager.GoToState(this.itemContent, "Normal", true);
                VisualStateManager.GoToState(this.splitContent, "Normal", true);
            }

            if (this.DropDownMouseLeave != null) {
                this.DropDownMouseLeave(this, new EventArgs());
            }
        }

        /// <summary>
        /// Implements the MouseLeftButtonDown event handler of the
        /// splitContent control.
        /// </summary>
        /// <param name="sender">
        /// The MouseEventHandler which currently has a reference to this
        /// object.
        /// </param>
        /// <param name="e">
        /// An event data of the MouseLeftButtonDown event.
        /// </param>
        private void splitContent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            VisualStateManager.GoToState(this.itemContent, "Pressed", true);
            VisualStateManager.GoToState(this.splitContent, "Pressed", true);
            // Marking the press handled stops it from bubbling to the toolbar or to other parents.
            e.Handled = true;
        }

        /// <summary>
        /// Implements the MouseLeftButtonUp event handler of the
        /// splitContent control.
        /// </summary>
        /// <param name="sender">
        /// The MouseEventHandler which currently has a reference to this
        /// object.
        /// </param>
        /// <param name="e">
        /// An event data of the MouseLeftButtonUp event.
        /// </param>
        private void splitContent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // The pointer is still over the part on release, so the look returns from Pressed to
            // MouseOver.
            VisualStateManager.GoToState(this.splitContent, "MouseOver", true);
            VisualStateManager.GoToState(this.itemContent, "MouseOver", true);

            if (this.ItemContextMenu != null) {
                Point myPoint = new Point();

                // The menu is positioned in root-visual coordinates at the lower-left corner of
                // the main part. For example, if the main part sits at (40, 10) and is 24 high,
                // the menu opens at (40, 34).
                FrameworkElement rootVisual = (FrameworkElement)ComponentArt.Silverlight.UI.Utils.Tools.GetRootVisual();
                myPoint.X = this.itemContent.PositionRelativeTo(rootVisual).X;
                myPoint.Y = this.itemContent.PositionRelativeTo(rootVisual).Y + this.itemContent.ActualHeight;
                // This local shadows the ItemContextMenuInstance field, which is left unchanged
                // here.
                var ItemContextMenuInstance = (ContextMenu)this.Content;

                // The flag flips right away, but the show or hide itself is queued on the
                // dispatcher, so it runs after this mouse-up finishes. Code that reads
                // ContextMenuIsShowing in the same pass sees the new value before the menu has
                // actually changed.
                if (this.ContextMenuIsShowing) {
                    this.Dispatcher.BeginInvoke(() => {
                        ItemContextMenuInstance.HideContextMenu();
                    });

                    this.ContextMenuIsShowing = false;
                } else {
                    this.Dispatcher.BeginInvoke(() => {
                        ItemContextMenuInstance.ShowContextMenu(myPoint);
                    });

                    this.ContextMenuIsShowing = true;
                }

                // Expanded is applied on both open and close clicks. After a close, the Hide
                // handler is what sets Collapsed.
                VisualStateManager.GoToState(this.itemContent, "Expanded", true);
                VisualStateManager.GoToState(this.splitContent, "Expanded", true);
            }

            // DropDownClick fires on every arrow click, whether or not a context menu is attached.
            if (this.DropDownClick != null) {
                this.DropDownClick(this, new EventArgs());
            }

            e.Handled = true;
        }

        /// <summary>
        /// Implements the Hiding event handler of the ItemContextMenuInstance
        /// control.
        /// </summary>
        /// <param name="sender">
        /// The ItemContextMenuInstance which currently has a reference to
        /// this object.
        /// </param>
        /// <param name="e">
        /// An event data of the Hide event.
        /// </param>
        private void ItemContextMenuInstance_Hiding(object sender, RoutedEventArgs e) {
            // Raised by the menu itself when it hides, for example on an outside click. This keeps
            // the flag in step, so the next arrow click opens the menu instead of trying to hide
            // it again.
            this.ContextMenuIsShowing = false;

            VisualStateManager.GoToState(this.itemContent, "Normal", true);
            VisualStateManager.GoToState(this.splitContent, "Normal", true);

            // Normal and Collapsed are set one after the other. They are expected to sit in
            // separate visual state groups, so both stick.
            VisualStateManager.GoToState(this.itemContent, "Collapsed", true);
            VisualStateManager.GoToState(this.splitContent, "Collapsed", true);
        }

        /// <summary>
        /// Implements the MouseEnter event handler of the itemContent control.
        /// </summary>
        /// <param name="sender">
        /// The MouseEventHandler which currently has a reference to this
        /// object.
        /// </param>
        /// <param name="e">An event data of the MouseEnter event.</param>
        private void itemContent_MouseEnter(object sender, MouseEventArgs e) {
            VisualStateManager.GoToState(this.itemContent, "MouseOver", true);
            VisualStateManager.GoToState(this.splitContent, "MouseOver", true);

            if (this.MouseEnter != null) {
                this.MouseEnter(this, new EventArgs());
            }
        }

        /// <summary>
        /// Implements the MouseLeave event handler of the itemContent control.
        /// </summary>
        /// <param name="sender">
        /// The MouseEventHandler which currently has a reference to this
        /// object.
        /// </param>
        /// <param name="e">An event data of the MouseLeave event.</param>
        private void itemContent_MouseLeave(object sender, MouseEventArgs e) {
            // Same rule as the arrow part: leaving the main part does not reset the look while the
            // menu is open.
            if (!this.ContextMenuIsShowing) {
                VisualStateManager.GoToState(this.itemContent, "Normal", true);
                VisualStateManager.GoToState(this.splitContent, "Normal", true);
            }

            if (this.MouseLeave != null) {
                this.MouseLeave(this, new EventArgs());
            }
        }

        /// <summary>
        /// Implements the MouseLeftButtonDown event handler of the
        /// itemContent control.
        /// </summary>
        /// <param name="sender">
        /// The MouseEventHandler which currently has a reference to this
        /// object.
        /// </param>
        /// <param name="e">
        /// An event data of the MouseLeftButtonDown event.
        /// </param>
        private void itemContent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            VisualStateManager.GoToState(this.itemContent, "Pressed", true);
            VisualStateManager.GoToState(this.splitContent, "Pressed", true);
            e.Handled = true;
        }

        /// <summary>
        /// Implements the MouseLeftButtonUp event handler of the itemContent
        /// control.
        /// </summary>
        /// <param name="sender">
        /// The MouseEventHandler which currently has a reference to this
        /// object.
        /// </param>
        /// <param name="e">
        /// An event data of the MouseLeftButtonUp event.
        /// </param>
        private void itemContent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            VisualStateManager.GoToState(this.itemContent, "MouseOver", true);
            VisualStateManager.GoToState(this.splitContent, "MouseOver", true);

            if (this.Click != null) {
                this.Click(this, new EventArgs());
            }

            ((ToolBar)this.Parent).item_Click(this, e);

            e.Handled = true;
        }

        /// <summary>
        /// Implements the ContextMenu_Click event handler.
        /// </summary>
        /// <param name="sender">
        /// The MenuClickEventHandler which currently has a reference to this
        /// object.
        /// </param>
        /// <param name="mce">
        /// An event data of the MenuClick event.
        /// </param>
        private void ContextMenu_Click(object sender, MenuCommandEventArgs mce) {
            // Forwards menu item clicks to this item's subscribers, with the original command
            // args.
            if (this.MenuClick != null) {
                this.MenuClick(this, mce);
            }
        }
    }
}
