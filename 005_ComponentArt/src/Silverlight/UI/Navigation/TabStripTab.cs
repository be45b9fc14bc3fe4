// Part 005: TabStripTab, used by TabStrip.cs alone: a button that reports its
// pointer events to the TabStrip holding it (Tab_MouseEnter/Leave, Tab_Click, StartDrag), with
// the Selected/Unselected states the strip sets.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ComponentArt.Silverlight.UI.Navigation
{
    /// <summary>
    /// A tab of a TabStrip.
    /// </summary>
    [TemplateVisualState(Name = "Selected", GroupName = "SelectionStates")]
    [TemplateVisualState(Name = "Unselected", GroupName = "SelectionStates")]
    public class TabStripTab : Button
    {
        /// <summary>
        /// True between a left press on the tab and its release or the start of a drag.
        /// </summary>
        internal bool _IsMouseDown;

        /// <summary>
        /// Initializes a new instance of the TabStripTab class.
        /// </summary>
        public TabStripTab()
        {
            DefaultStyleKey = typeof(TabStripTab);
            Attributes = new Dictionary<string, string>();
        }

        /// <summary>
        /// Custom attributes of the tab; the drag template binds to them.
        /// </summary>
        public Dictionary<string, string> Attributes { get; set; }

        /// <summary>
        /// Gets or sets the text of the tab.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TabStripTab), null);

        /// <summary>
        /// Gets or sets the icon of the tab.
        /// </summary>
        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register("IconSource", typeof(ImageSource), typeof(TabStripTab), new PropertyMetadata(new PropertyChangedCallback(OnIconSourcePropertyChanged)));

        /// <summary>
        /// The icon the template shows. The TabStrip has no base icon path, so this is IconSource.
        /// </summary>
        public ImageSource EffectiveIconSource
        {
            get { return (ImageSource)GetValue(EffectiveIconSourceProperty); }
            private set { SetValue(EffectiveIconSourceProperty, value); }
        }
        public static readonly DependencyProperty EffectiveIconSourceProperty = DependencyProperty.Register("EffectiveIconSource", typeof(ImageSource), typeof(TabStripTab), null);

        private static void OnIconSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TabStripTab)d).EffectiveIconSource = (ImageSource)e.NewValue;
        }

        /// <summary>
        /// Gets or sets whether the tab is the selected one.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(TabStripTab), new PropertyMetadata(false, new PropertyChangedCallback(OnIsSelectedPropertyChanged)));

        private static void OnIsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TabStripTab tab = (TabStripTab)d;
            VisualStateManager.GoToState(tab, tab.IsSelected ? "Selected" : "Unselected", true);
        }

        private TabStrip ParentTabStrip
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this) as TabStrip; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            VisualStateManager.GoToState(this, IsSelected ? "Selected" : "Unselected", false);
        }

        /// <summary>
        /// Shows the tab for the strip's alignment: the template may hold the states Top, Left,
        /// Right and Bottom (the strip turns itself for Left and Right).
        /// </summary>
        internal void Update_Alignment(TabStripAlignment alignment)
        {
            VisualStateManager.GoToState(this, alignment.ToString(), false);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            TabStrip strip = ParentTabStrip;
            if (strip != null) strip.Tab_MouseEnter(this, e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            TabStrip strip = ParentTabStrip;
            if (strip != null) strip.Tab_MouseLeave(this, e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            ClickMode = ClickMode.Release;
            _IsMouseDown = true;
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Moving with the button held starts a drag (the strip ignores it unless AllowReorder).
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            TabStrip strip = ParentTabStrip;
            if (_IsMouseDown && strip != null && strip.AllowReorder && !strip.IsDragging)
            {
                strip.StartDrag(this);
            }
        }

        /// <summary>
        /// A release after a press on the tab (no drag between) selects it.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            bool wasDown = _IsMouseDown;
            _IsMouseDown = false;
            base.OnMouseLeftButtonUp(e);
            TabStrip strip = ParentTabStrip;
            if (wasDown && strip != null && IsEnabled)
            {
                strip.Tab_Click(this, e);
            }
        }
    }
}
