/*
 * A radio-button tile with an accent brush. The brush defaults to a fixed colour and is replaced
 * by the first chrome accent of the effective palette when that palette changes. Setting Palette
 * asks the palette code to recompute EffectivePalette. That change handler then sets AccentBrush,
 * so a new value flows from Palette to EffectivePalette to AccentBrush. Theme and ThemeVariant
 * changes update the theme only after the tile has loaded, and every Loaded event runs one update.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using ComponentArt.Win.DataVisualization.Utils;
namespace ComponentArt.Win.DataVisualization.Common
{
    ///<summary>
    ///Represents an individual tile in the Dashboard control.
    ///</summary>
    [ContentProperty("Content")]
    public partial class DashboardTile : RadioButton, IControl, IDisposable, IThemable, IPalettizable
    {
        /// <summary>
        /// Stays false until the first Loaded event. While false, Theme and ThemeVariant changes do
        /// not call Theming.UpdateTheme, so settings made before load are applied by the update the
        /// Loaded handler runs.
        /// </summary>
        bool isLoaded = false;
        static DashboardTile()
        {
            // Overrides the default style key metadata so WPF looks for a DashboardTile style
            // instead of the RadioButton one. The instance constructor sets the same key again.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DashboardTile), new FrameworkPropertyMetadata(typeof(DashboardTile)));
        }

        ///<summary>
        ///Initializes a new DashboardTile instance.
        ///</summary>
        public DashboardTile()
        {
            DefaultStyleKey = typeof(DashboardTile);
            // The handler is never removed, so the theme is updated again each time the tile is
            // loaded, for example when it is put back into a visual tree.
            Loaded += new RoutedEventHandler(DashboardTile_Loaded);
        }

        void DashboardTile_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded = true;
            Theming.UpdateTheme(this);
        }

        ///<summary>
        ///Identifies the AccentBrush property.
        ///</summary>
        public static readonly DependencyProperty AccentBrushProperty = DependencyProperty.Register("AccentBrush", typeof(Brush), typeof(DashboardTile), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255,221,52,9)), OnAccentBrushChanged));

        ///<summary>
        ///Gets or sets the tile's accent brush. This is the color of the tile when selected.
        ///</summary>
        public Brush AccentBrush
        {
            get
            {
                return (Brush)GetValue(AccentBrushProperty);
            }

            set
            {
                SetValue(AccentBrushProperty, value);
            }
        }
        private static void OnAccentBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardTile tile = (DashboardTile)o;
            // Gives the instance the old and new brushes. The instance handler takes no action.
            tile.OnAccentBrushChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }

        private void OnAccentBrushChanged(Brush oldValue, Brush newValue)
        {
        }
        protected DashboardPanelBaseContext context;
        #region IThemable
        ///<summary>
        ///Gets or sets the arbitrary theme to use when resolving templates. A free-form string value in which arbitrary themes can be stored. Recognized theme names will also apply a built-in 
        ///template-based appearance in controls with support for such themes. Also, if there's a dependency property with a name of this control name immediately followed by a nine-digit theme code, 
        ///this control's theme will default to the value of the dependency property. For example, for the Aero theme and version, a control named Control will use the Control001002 property value as its theme,
        ///where Control001002 is a dependency property containing a string of 'Control' plus '001002'. If this naming convention is followed by theme developers, future  control improvements can made without 
        ///requiring code changes to selected individual controls, since they will automatically pick up on new theming dependency properties.
        ///</summary>
        public string Theme
        {
            get { return GetValue(ThemeProperty) as string; }
            set { SetValue(ThemeProperty, value); }
        }

        ///<summary>
        ///Identifies the Theme property.
        ///</summary>
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register("Theme", typeof(string), typeof(DashboardTile), new PropertyMetadata(null, OnThemePropertyChanged));

        ///<summary>
        ///Gets the effective theme being used to resolve templates. This comes from this or a parent control's Theme property. If the Theme property is unset, 
        ///this property's value will derive from the nearest parent control that has some Theme selected, or for a specific theme variant if applicable.
        ///</summary>
        public string EffectiveTheme
        {
            get { return (string)GetValue(EffectiveThemeProperty); }
            set { SetValue(EffectiveThemeProperty, value); }
        }

        ///<summary>
        ///Identifies the EffectiveTheme property.
        ///</summary>
        public static readonly DependencyProperty EffectiveThemeProperty = DependencyProperty.Register("EffectiveTheme", typeof(string), typeof(DashboardTile), new PropertyMetadata(null, OnEffectiveThemeChanged));

        private static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardTile ctl = (DashboardTile)o;
            ctl.OnEffectiveThemeChanged((string)e.OldValue, (string)e.NewValue);
        }
        private void OnEffectiveThemeChanged(string oldValue, string newValue)
        {
        }

        ///<summary>
        ///Gets or sets the ThemeVariant to use for the control. A variant specifies opaque or translucent versions of controls (such as translucent Aero); 
        ///as well as specific resolution-dependent versions of theme templates (such as a scaled-down version of Aero for low-resolution monitors, 
        ///designed to be easier to see and to keep the window size within reasonable bounds). Some theme engines may not use this property at all, while others my use a 
        ///compound string in place of this property; and others may still implement themeing using multiple ThemeEngineSettings instances.
        ///<remarks>For example, for the Aero theme and version, a control named Control will use the Control001002 property value as its 
        ///theme variant, where Control001002 is a dependency property containing a ThemeVariant. If this naming convention is followed by theme 
        ///developers, future theme variants can made without requiring code changes to selected individual controls, 
        ///since they will automatically pick up on new theming dependency properties.</remarks>
        ///</summary>
        public ThemeVariant ThemeVariant
        {
            get { return (ThemeVariant)GetValue(ThemeVariantProperty); }
            set { SetValue(ThemeVariantProperty, value); }
        }

        ///<summary>
        ///Identifies the ThemeVariant property.
        ///</summary>
        public static readonly DependencyProperty ThemeVariantProperty = DependencyProperty.Register("ThemeVariant", typeof(ThemeVariant), typeof(DashboardTile), new PropertyMetadata(ThemeVariant.Inherit, OnThemeVariantPropertyChanged));

        ///<summary>
        ///Gets theeffective theme variant being used to select a template variant for the control. (such as opaque vs. translucent Aero, 
        ///or low-resolution versus high-resolution versions of check boxes). This comes from this or a parent control's ThemeVariant property. 
        ///If the ThemeVariant property is unset, 
        ///this property's value will derive from the nearest parent control that has some theme variant selected. When set, this value will allow a 
        ///child control to selectively reject themes from a parent control and select a version of the child control tempilate for that different theme. 
        ///Note that combining dissimilar themes for parent and child controls may not always yield desirable or consistent appearances. 
        ///</summary>
        public ThemeVariant EffectiveThemeVariant
        {
            get { return (ThemeVariant)GetValue(EffectiveThemeVariantProperty); }
            set { SetValue(EffectiveThemeVariantProperty, value); }
        }

        ///<summary>
        ///Identifies the EffectiveThemeVariant property.
        ///</summary>
        public static readonly DependencyProperty EffectiveThemeVariantProperty = DependencyProperty.Register("EffectiveThemeVariant", typeof(ThemeVariant), typeof(DashboardTile), new PropertyMetadata(ThemeVariant.Inherit, OnEffectiveThemeVariantChanged));

        private static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DashboardTile ctl = (DashboardTile)o;
            ctl.OnEffectiveThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }
        private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {

        }
        private static void OnThemePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DashboardTile control = d as DashboardTile;
            if (control != null)
            {
                // Changes made before load are skipped here. The Loaded handler applies the theme
                // once the tile is in the tree.
                if (control.isLoaded)
                {
                    Theming.UpdateTheme(control);
                }
            }
        }
        private static void OnThemeVariantPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DashboardTile control = d as DashboardTile;
            if (control != null)
            {
                // Same load gate as for Theme: before load, a ThemeVariant change is left to the
                // Loaded handler.
                if (control.isLoaded)
                {
                    Theming.UpdateTheme(control);
                }
            }
        }
        #endregion
        #region IPalettizable
        /// <summary>
        /// Set through the palette code, not directly by callers. Its change handler copies the
        /// first chrome accent into AccentBrush.
        /// </summary>
        public static readonly DependencyProperty EffectivePaletteProperty = DependencyProperty.Register("EffectivePalette", typeof(Palette), typeof(DashboardTile), new PropertyMetadata(null, OnEffectivePalettePropertyChanged));

        /// <summary>
        /// Identifies the Palette dependency property.
        /// </summary>
        public static readonly DependencyProperty PaletteProperty = DependencyProperty.Register("Palette", typeof(Palette), typeof(DashboardTile), new PropertyMetadata(OnPalettePropertyChanged));

        /// <summary>
        /// Gets the user-specified palette to use in place of the theme's default based on inheritance.
        /// </summary>
        public Palette EffectivePalette
        {
            get { return GetValue(EffectivePaletteProperty) as Palette; }
            set { SetValue(EffectivePaletteProperty, value); }
        }

        /// <summary>
        /// Gets or sets the user-specified palette to use in place of the theme's default based on inheritance.
        /// </summary>
        public Palette Palette
        {
            get { return GetValue(PaletteProperty) as Palette; }
            set { SetValue(PaletteProperty, value); }
        }
        #endregion

        /// <summary>
        /// The handler reads the new EffectivePalette back from the tile. AccentBrush changes only
        /// when that palette exists and has at least one ChromeAccent colour. Otherwise, including
        /// when the palette is set to null, the current brush stays. For example, a palette with
        /// three chrome accents makes a new SolidColorBrush from its first colour.
        /// </summary>
        private static void OnEffectivePalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DashboardTile c = d as DashboardTile;
            if (c != null && c.EffectivePalette != null && c.EffectivePalette.ChromeAccent.Count > 0)
            {
                c.AccentBrush = new SolidColorBrush(c.EffectivePalette.ChromeAccent[0]);
            }
        }
        /// <summary>
        /// Works for any object that implements IPalettizable. For any other object the cast gives
        /// null and nothing happens. Palette.UpdateEffectivePalette works out the effective
        /// palette, which then drives AccentBrush through the handler above.
        /// </summary>
        private static void OnPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IPalettizable c = d as IPalettizable;
            if (c != null)
            {
                Palette.UpdateEffectivePalette(c);
            }
        }

        #region IDisposable Members

        ///<summary>
        ///Releases all resources used by this DashboardTile.
        ///</summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
