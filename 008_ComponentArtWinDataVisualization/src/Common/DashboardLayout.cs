/*
 * Defines the common base for dashboard panels and the layout container, plus the bindable context
 * objects their templates read. Each panel keeps one context instance. Dependency property
 * callbacks copy Title, SubTitle, HeaderContent and AccentBrush into it, and OnApplyTemplate makes
 * it the DataContext of the template's LayoutRoot, so bindings there follow these values through
 * PropertyChanged. Theme and palette are resolved on Loaded and again when Theme, ThemeVariant or
 * Palette change. A new EffectivePalette pushes its first chrome accent color into AccentBrush,
 * which then reaches the context. Derived classes replace the context with their own subclass in
 * their constructors.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Context for <see cref="DashboardLayout"/>.
    /// </summary>
    public class DashboardLayoutContext : DashboardPanelBaseContext
    {

    }

    /// <summary>
    /// Context for <see cref="DashboardPanelBase"/>.
    /// </summary>
    public class DashboardPanelBaseContext : INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// Backing fields for the bindable properties below; each setter raises PropertyChanged
        /// even when the new value equals the old one.
        /// </summary>
        private Brush accentBrush;
        private object title;
        private object subTitle;
        private object headerContent;

        #endregion

        #region Bindings

        /// <summary>
        /// The name passed to OnPropertyChanged must match the property name exactly, since WPF
        /// bindings match PropertyChanged notifications by that string.
        /// </summary>
        public Brush AccentBrush
        {
            get { return accentBrush; }
            set { accentBrush = value; OnPropertyChanged("AccentBrush"); }
        }

        public object Title
        {
            get { return title; }
            set { title = value; OnPropertyChanged("Title"); }
        }

        public object SubTitle
        {
            get { return subTitle; }
            set { subTitle = value; OnPropertyChanged("SubTitle"); }
        }

        /// <summary>
        /// Holds whatever HeaderContent the panel received, whether an element or a plain value
        /// such as a string.
        /// </summary>
        public object HeaderContent
        {
            get { return headerContent; }
            set { headerContent = value; OnPropertyChanged("HeaderContent"); }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies that a property has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property that has changed.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first so that a subscriber removed between the null
            // check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler eh = PropertyChanged;
            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

    /// <summary>
    /// Base for panels shown in the <see cref="DashboardLayout"/>.
    /// </summary>
    [ContentProperty("Content")]
    public abstract class DashboardPanelBase : ContentControl, IControl, IDisposable, IThemable, ComponentArt.Win.DataVisualization.IPalettizable
    {
        #region Life cycle
        /// <summary>
        /// Set once Loaded has fired; the theme change callbacks use it to skip updates until then,
        /// leaving the first update to the Loaded handler.
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// Subscribing to Loaded here means every panel defers its first theme and palette
        /// resolution until it is in a visual tree.
        /// </summary>
        public DashboardPanelBase()
        {
            // Derived constructors run after this one and may overwrite context with their own
            // subclass; this instance is kept only by subclasses that do not replace it.
            context = new DashboardPanelBaseContext();
            this.Loaded += DashboardPanelBase_Loaded;
        }

        void DashboardPanelBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again each time the panel re-enters a visual tree, so the palette
            // and theme are resolved again then; the palette is always resolved before the theme.
            isLoaded = true;
            this.UpdateEffectivePalette();
            this.UpdateTheme();
        }

        #endregion

        #region AccentBrush

        /// <summary>
        /// Gets or sets the accent color to be used for accenting panel borders and shadows.
        /// </summary>
        public Brush AccentBrush
        {
            get { return (Brush)GetValue(AccentBrushProperty); }
            set { SetValue(AccentBrushProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="AccentBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AccentBrushProperty =
           DependencyProperty.Register("AccentBrush",
                typeof(Brush),
                typeof(DashboardPanelBase),
                new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 221, 52, 9)), OnAccentBrushChanged));

        /// <summary>
        /// Like the other static callbacks in this class, this casts the sender to the panel and
        /// forwards the old and new values to an instance method.
        /// </summary>
        private static void OnAccentBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardPanelBase element = (DashboardPanelBase)o;
            element.OnAccentBrushChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }

        private void OnAccentBrushChanged(Brush oldValue, Brush newValue)
        {
            // Change callbacks fire only when the value changes, so the default brush is not
            // copied into the context until AccentBrush is set or EffectivePalette supplies a
            // color.
            Context.AccentBrush = newValue;
        }
        #endregion

        #region Title

        /// <summary>
        /// Gets or sets the title to be displayed in the header of the panel.
        /// </summary>
        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Title"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
           DependencyProperty.Register("Title",
                typeof(object),
                typeof(DashboardPanelBase),
                new PropertyMetadata(null, OnTitleChanged));

        private static void OnTitleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardPanelBase element = (DashboardPanelBase)o;
            element.OnTitleChanged(e.OldValue, e.NewValue);
        }

        private void OnTitleChanged(object oldValue, object newValue)
        {
            // Title and SubTitle are mirrored into the context unchanged, so bindings under
            // LayoutRoot, whose DataContext is the context, read them from there.
            Context.Title = newValue;
        }
        #endregion
        
        #region SubTitle

        /// <summary>
        /// Gets or sets the sub-title displayed in the header of the panel.
        /// </summary>
        public object SubTitle
        {
            get { return GetValue(SubTitleProperty); }
            set { SetValue(SubTitleProperty, value); }
        }

        /// <summary>
        ///  Identifies the <see cref="SubTitle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SubTitleProperty =
           DependencyProperty.Register("SubTitle",
                typeof(object),
                typeof(DashboardPanelBase),
                new PropertyMetadata(null, OnSubTitleChanged));

        private static void OnSubTitleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardPanelBase element = (DashboardPanelBase)o;
            element.OnSubTitleChanged(e.OldValue, e.NewValue);
        }

        private void OnSubTitleChanged(object oldValue, object newValue)
        {
            Context.SubTitle = newValue;
        }
        #endregion

        #region HeaderContent

        /// <summary>
        /// Gets or sets the content displayed in the header region of the panel under the title and sub-title.

        /// </summary>
        public object HeaderContent
        {
            get { return GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="HeaderContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderContentProperty =
           DependencyProperty.Register("HeaderContent",
                typeof(object),
                typeof(DashboardPanelBase),
                new PropertyMetadata(null, OnHeaderContentChanged));

        private static void OnHeaderContentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardPanelBase element = (DashboardPanelBase)o;
            element.OnHeaderContentChanged(e.OldValue, e.NewValue);
        }

        private void OnHeaderContentChanged(object oldValue, object newValue)
        {
            // The context always receives the new value, including null when the header content is
            // cleared.
            Context.HeaderContent = newValue;

            // if the HeaderContent is a FrameworkElement without a locally defined DataContext and binding,
            // set the DataContext to the same as the panel

            if (newValue != null && newValue is FrameworkElement)
            {
                // Content that is not a FrameworkElement is passed on as it is; only elements get
                // the DataContext binding.
                FrameworkElement newHeaderContent = (FrameworkElement)newValue;
                DependencyProperty dp = FrameworkElement.DataContextProperty;

                // An element whose DataContext was already set or bound by the caller keeps it;
                // the panel does not override that choice.
                if (newHeaderContent.ReadLocalValue(dp) == DependencyProperty.UnsetValue
                    && newHeaderContent.GetBindingExpression(dp) == null)
                {
                    // Binding to the panel's own DataContext matters because OnApplyTemplate sets
                    // LayoutRoot's DataContext to the context object, so an element placed inside
                    // LayoutRoot would otherwise inherit that context instead. OneWay means
                    // changes on the panel flow to the header element and never back.
                    Binding binding = new Binding("DataContext");
                    binding.Source = this;
                    binding.Mode = BindingMode.OneWay;
                    newHeaderContent.SetBinding(dp, binding);
                }
            }
        }
        #endregion

        #region HeaderTemplate

        /// <summary>
        /// Gets or sets a template which is applied to the header region of the panel under the title and sub-title.

        /// </summary>
        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="HeaderTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty =
           DependencyProperty.Register("HeaderTemplate",
                typeof(DataTemplate),
                typeof(DashboardPanelBase),
                new PropertyMetadata(null, OnHeaderTemplateChanged));

        private static void OnHeaderTemplateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardPanelBase element = (DashboardPanelBase)o;
            element.OnHeaderTemplateChanged((DataTemplate)e.OldValue, (DataTemplate)e.NewValue);
        }

        private void OnHeaderTemplateChanged(DataTemplate oldValue, DataTemplate newValue)
        {

        }
        #endregion

        #region HeaderVisibility

        /// <summary>
        /// Gets or sets the option to show or hide the panel header region.
        /// </summary>
        public Visibility HeaderVisibility
        {
            get { return (Visibility)GetValue(HeaderVisibilityProperty); }
            set { SetValue(HeaderVisibilityProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="HeaderVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderVisibilityProperty =
           DependencyProperty.Register("HeaderVisibility",
                typeof(Visibility),
                typeof(DashboardPanelBase),
                new PropertyMetadata(Visibility.Visible, OnHeaderVisibilityChanged));

        private static void OnHeaderVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardPanelBase element = (DashboardPanelBase)o;
            element.OnHeaderVisibilityChanged((Visibility)e.OldValue, (Visibility)e.NewValue);
        }

        private void OnHeaderVisibilityChanged(Visibility oldValue, Visibility newValue)
        {

        }
        #endregion

        #region EnableMagnifier

        /// <summary>
        /// Gets or sets a Boolean setting which controls whether or not a panel is magnified when hovered.
        /// </summary>
        public bool EnableMagnifier
        {
            get { return (bool)GetValue(EnableMagnifierProperty); }
            set { SetValue(EnableMagnifierProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="EnableMagnifier"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EnableMagnifierProperty =
           DependencyProperty.Register("EnableMagnifier",
                typeof(bool),
                typeof(DashboardPanelBase),
                new PropertyMetadata(false, OnEnableMagnifierChanged));

        private static void OnEnableMagnifierChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardPanelBase element = (DashboardPanelBase)o;
            element.OnEnableMagnifierChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        private void OnEnableMagnifierChanged(bool oldValue, bool newValue)
        {

        }
        #endregion

        #region Data Bindings

        /// <summary>
        /// Exposes the shared context field; subclasses hide this with a property of their own
        /// context type.
        /// </summary>
        private DashboardPanelBaseContext Context
        {
            get { return context; }
        }
        /// <summary>
        /// Protected so that subclass constructors can replace it; it must be set before
        /// OnApplyTemplate runs, since that call hands the current instance to LayoutRoot.
        /// </summary>
        protected DashboardPanelBaseContext context;
		#endregion

        #region Visual States

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template part is optional: a template without an element named LayoutRoot simply
            // gets no context as DataContext.
            FrameworkElement layoutRoot = GetTemplateChild("LayoutRoot") as FrameworkElement;

            if (layoutRoot != null)
            {
                // With the context as DataContext, bindings inside the template resolve against
                // the context's Title, SubTitle, HeaderContent and AccentBrush, independent of
                // whatever DataContext the panel itself inherits.
                layoutRoot.DataContext = Context;
            }
        }
        #endregion

        #region IThemable Members

        #region Theme DP

        /// <summary>
        /// Gets or sets the theme of the panel to a well-known theme such as "Office2010", "Glass", etc.
        /// </summary>
        public string Theme
        {
            // The as cast returns null while the property is unset, which is also the registered
            // default.
            get { return this.GetValue(ThemeProperty) as string; }
            set { this.SetValue(ThemeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Theme"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme",
                typeof(string),
                typeof(DashboardPanelBase),
                new PropertyMetadata(null, OnThemePropertyChanged));
        #endregion

        #region EffectiveTheme DP

        /// <summary>
        /// Gets or sets the theme to be used after evaluating standard sources.
        /// </summary>
        public string EffectiveTheme
        {
            get { return (string)GetValue(EffectiveThemeProperty); }
            set { SetValue(EffectiveThemeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="EffectiveTheme"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EffectiveThemeProperty =
            DependencyProperty.Register("EffectiveTheme",
                typeof(string),
                typeof(DashboardPanelBase),
                new PropertyMetadata(null, OnEffectiveThemeChanged));

        private static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardPanelBase element = (DashboardPanelBase)o;
            element.OnEffectiveThemeChanged((string)e.OldValue, (string)e.NewValue);
        }

        private void OnEffectiveThemeChanged(string oldValue, string newValue)
        {
        }
        #endregion

        #region ThemeVariant DP

        /// <summary>
        /// Gets or sets the theme to be used after evaluating standard sources.
        /// </summary>
        public ThemeVariant ThemeVariant
        {
            // Defaults to ThemeVariant.Inherit, and so does EffectiveThemeVariant.
            get { return (ThemeVariant)GetValue(ThemeVariantProperty); }
            set { SetValue(ThemeVariantProperty, value); }
        }

        /// <summary>
        /// Gets or sets the theme to be used after evaluating standard sources.
        /// </summary>
        public ThemeVariant EffectiveThemeVariant
        {
            get { return (ThemeVariant)GetValue(EffectiveThemeVariantProperty); }
            set { SetValue(EffectiveThemeVariantProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ThemeVariant"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ThemeVariantProperty =
            DependencyProperty.Register("ThemeVariant",
                typeof(ThemeVariant),
                typeof(DashboardPanelBase),
                new PropertyMetadata(ThemeVariant.Inherit, OnThemeVariantPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="EffectiveThemeVariant"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EffectiveThemeVariantProperty =
            DependencyProperty.Register("EffectiveThemeVariant",
                typeof(ThemeVariant),
                typeof(DashboardPanelBase),
                new PropertyMetadata(ThemeVariant.Inherit, OnEffectiveThemeVariantChanged));

        private static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardPanelBase element = (DashboardPanelBase)o;
            element.OnEffectiveThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }

        private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {
        }
        #endregion

        #region Change Handlers

        /// <summary>
        /// Senders that are not panels are dropped by the null check. Theme changes before Loaded
        /// are ignored here because the Loaded handler applies the theme then; after load, every
        /// change calls Theming.UpdateTheme at once.
        /// </summary>
        private static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = d as DashboardPanelBase;

            if (chart != null && chart.isLoaded) Theming.UpdateTheme(chart);
        }

        /// <summary>
        /// Follows the same rule as Theme: a ThemeVariant change takes effect immediately only
        /// after Loaded.
        /// </summary>
        private static void OnThemeVariantPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = d as DashboardPanelBase;

            if (chart != null && chart.isLoaded) Theming.UpdateTheme(chart);
        }
        #endregion
        #endregion

        #region IPalette Members

        #region EffectivePalette DP

        /// <summary>
        /// Identifies the <see cref="EffectivePalette"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EffectivePaletteProperty =
            DependencyProperty.Register("EffectivePalette",
                typeof(Palette),
                typeof(DashboardPanelBase),
                new PropertyMetadata(OnEffectivePalettePropertyChanged));

        /// <summary>
        /// The metadata gives no default value, so EffectivePalette is null until something assigns
        /// it.
        /// </summary>
        public Palette EffectivePalette
        {
            get { return this.GetValue(EffectivePaletteProperty) as Palette; }

            set { this.SetValue(EffectivePaletteProperty, value); }
        }

        #endregion

        #region Palette DP

        /// <summary>
        /// Identifies the <see cref="Palette"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PaletteProperty =
            DependencyProperty.Register("Palette",
                typeof(Palette),
                typeof(DashboardPanelBase),
                new PropertyMetadata(null, OnPalettePropertyChanged));

        public Palette Palette
        {
            get { return this.GetValue(PaletteProperty) as Palette; }

            set { this.SetValue(PaletteProperty, value); }
        }

        #endregion

        #region Change Handlers

        /// <summary>
        /// Feeds the palette into the chrome. When the effective palette has at least one
        /// ChromeAccent color, the first one becomes a new solid AccentBrush, which
        /// OnAccentBrushChanged then copies into the context. A null palette or an empty accent
        /// list leaves AccentBrush as it is, so a brush set earlier stays in place.
        /// </summary>
        private static void OnEffectivePalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = d as DashboardPanelBase;
            if (panel != null)
            {
                if (panel.EffectivePalette != null && panel.EffectivePalette.ChromeAccent.Count > 0)
                    panel.AccentBrush = new SolidColorBrush(panel.EffectivePalette.ChromeAccent[0]);
            }
        }

        /// <summary>
        /// Works through the IPalettizable interface and hands the panel to
        /// Palette.UpdateEffectivePalette. Unlike theme changes, this is not gated on Loaded, so a
        /// palette change is processed even before the panel is loaded.
        /// </summary>
        private static void OnPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ComponentArt.Win.DataVisualization.IPalettizable;
            if (control != null)
            {
                ComponentArt.Win.DataVisualization.Palette.UpdateEffectivePalette(control);
            }
        }

        #endregion

        #endregion

        #region IDisposable Members

        public virtual void Dispose()
        {
            
        }

        #endregion

    }

    /// <summary>
    /// Layout container for dashboard panels.
    /// </summary>
    public class DashboardLayout : DashboardPanelBase
    {
        /// <summary>
        /// Points the default style key at DashboardLayout so WPF looks up a style for this type
        /// instead of the base ContentControl style.
        /// </summary>
        static DashboardLayout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DashboardLayout), new FrameworkPropertyMetadata(typeof(DashboardLayout)));
        }

        public DashboardLayout()
        {
            // Replaces the context that the base constructor created; property changes made
            // afterwards go into this DashboardLayoutContext.
            context = new DashboardLayoutContext();
        }

        #region Data Bindings

        /// <summary>
        /// Hides the base Context with a typed view of the same field; the as cast yields null if
        /// context holds a different type.
        /// </summary>
        private DashboardLayoutContext Context
        {
            get { return context as DashboardLayoutContext; }
        }
        #endregion
    }
}
