/*
 * Displays a DateTime as text by choosing a .NET format string from FormatType and the optional
 * FormatLong or FormatShort pattern, then storing the result in Text. Every change to Value,
 * FormatType, FormatLong or FormatShort runs UpdateText, which rebuilds Text from the current
 * values of all four. Theme and palette properties are passed on to the Theming and Palette
 * helpers. Theme work waits for the Loaded event, which isLoaded records, and the Loaded handler
 * then applies the palette and the theme. The visual tree comes from the default style found
 * through the DefaultStyleKey set in the static constructor.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization;

namespace ComponentArt.Win.DataVisualization.Common
{
    public sealed class FormattedDate : Control, IThemable, IPalettizable
    {
        #region Instance Fields

        /// <summary>
        /// Set to true in the Loaded handler and never cleared in this class. Until then, Theme and
        /// ThemeVariant changes only store their values, and the Loaded handler applies them later.
        /// </summary>
        private bool isLoaded;

        #endregion

        #region Constructors

        public FormattedDate()
        {
            // Subscribing in the constructor means the first Loaded event on each instance runs
            // the deferred theme and palette setup.
            this.Loaded += new RoutedEventHandler(FormattedDate_Loaded);
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// The flag is set before the updates, so any later Theme or ThemeVariant change applies at
        /// once. The palette is resolved before the theme. The handler stays attached, so if the
        /// control is loaded again after being unloaded, both updates run again.
        /// </summary>
        private void FormattedDate_Loaded(object sender, RoutedEventArgs e)
        {
            this.isLoaded = true;
            this.UpdateEffectivePalette();
            this.UpdateTheme();
        }

        #endregion

        #region Public Properties

        #region FormatType

        /// <summary>
        /// Chooses which layout UpdateText uses, and defaults to Long. WPF calls the change
        /// callback only when the new value differs from the old one, so setting the same type
        /// again does not reformat.
        /// </summary>
        public static readonly DependencyProperty FormatTypeProperty = DependencyProperty.Register(
            "FormatType",
            typeof(FormatType),
            typeof(FormattedDate),
            new PropertyMetadata(FormatType.Long, OnFormatTypeChanged));

        public FormatType FormatType
        {
            get { return (FormatType)GetValue(FormatTypeProperty); }
            set { SetValue(FormatTypeProperty, value); }
        }

        /// <summary>
        /// Each static callback casts the sender back to FormattedDate and forwards to an instance
        /// method. The cast always holds because the property is registered for this sealed type
        /// only.
        /// </summary>
        private static void OnFormatTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDate item = (FormattedDate)o;
            item.OnFormatTypeChanged((FormatType)e.OldValue, (FormatType)e.NewValue);
        }

        /// <summary>
        /// Any format switch rebuilds Text from scratch, using the current Value and the pattern
        /// that goes with the new type.
        /// </summary>
        private void OnFormatTypeChanged(FormatType oldValue, FormatType newValue)
        {
            UpdateText();
        }

        #endregion

        #region FormatLong

        /// <summary>
        /// Custom pattern for the Long layout. In UpdateText, null or empty falls back to the
        /// standard "D" pattern. A non-empty value goes straight to DateTime.ToString, so a string
        /// that DateTime rejects as a format throws FormatException from inside the change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty FormatLongProperty = DependencyProperty.Register(
            "FormatLong",
            typeof(string),
            typeof(FormattedDate),
            new PropertyMetadata(string.Empty, OnFormatLongChanged));

        public string FormatLong
        {
            get { return (string)GetValue(FormatLongProperty); }
            set { SetValue(FormatLongProperty, value); }
        }

        private static void OnFormatLongChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDate item = (FormattedDate)o;
            item.OnFormatLongChanged((string)e.OldValue, (string)e.NewValue);
        }

        private void OnFormatLongChanged(string oldValue, string newValue)
        {
            UpdateText();
        }

        #endregion

        #region FormatShort

        /// <summary>
        /// Custom pattern for the Short layout, where null or empty falls back to "d". Changing it
        /// reformats Text even while FormatType is Long, and the result then ignores this pattern.
        /// </summary>
        public static readonly DependencyProperty FormatShortProperty = DependencyProperty.Register(
            "FormatShort",
            typeof(string),
            typeof(FormattedDate),
            new PropertyMetadata(string.Empty, OnFormatShortChanged));

        public string FormatShort
        {
            get { return (string)GetValue(FormatShortProperty); }
            set { SetValue(FormatShortProperty, value); }
        }

        private static void OnFormatShortChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDate item = (FormattedDate)o;
            item.OnFormatShortChanged((string)e.OldValue, (string)e.NewValue);
        }

        private void OnFormatShortChanged(string oldValue, string newValue)
        {
            UpdateText();
        }

        #endregion

        #region Text

        /// <summary>
        /// Holds the formatted output. No change callback is registered, so writing it triggers
        /// nothing else in this class.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(FormattedDate),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// The setter discards every assignment, so Text changes only through SetText, which only
        /// UpdateText calls.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { }
        }

        private void SetText(string value)
        {
            SetValue(TextProperty, value);
        }

        #endregion

        #region Value

        /// <summary>
        /// The date to display. The DateTime.Today default is evaluated once, when the static field
        /// is initialized. Every instance therefore defaults to that same date, not to the day on
        /// which it is created.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(DateTime),
            typeof(FormattedDate),
            new PropertyMetadata(DateTime.Today, OnValueChanged));

        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDate item = (FormattedDate)o;
            item.OnValueChanged((DateTime)e.OldValue, (DateTime)e.NewValue);
        }

        /// <summary>
        /// A new date always reformats with whatever format settings are current at that moment.
        /// </summary>
        private void OnValueChanged(DateTime oldValue, DateTime newValue)
        {
            UpdateText();
        }

        #endregion

        #region LineHeight

        /// <summary>
        /// Only stored, with a default of 0.0. The change callback is empty, so changing it runs no
        /// code in this class.
        /// </summary>
        public static readonly DependencyProperty LineHeightProperty = DependencyProperty.Register(
            "LineHeight",
            typeof(double),
            typeof(FormattedDate),
            new PropertyMetadata(0.0, OnLineHeightChanged));

        public double LineHeight
        {
            get { return (double)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }

        private static void OnLineHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDate item = (FormattedDate)o;
            item.OnLineHeightChanged((double)e.OldValue, (double)e.NewValue);
        }

        private void OnLineHeightChanged(double oldValue, double newValue)
        {
        }

        #endregion

        #region LineStackingStrategy

        /// <summary>
        /// Only stored, with a default of MaxHeight. Its instance callback is empty.
        /// </summary>
        public static readonly DependencyProperty LineStackingStrategyProperty = DependencyProperty.Register(
            "LineStackingStrategy",
            typeof(LineStackingStrategy),
            typeof(FormattedDate),
            new PropertyMetadata(LineStackingStrategy.MaxHeight, OnLineStackingStrategyChanged));

        public LineStackingStrategy LineStackingStrategy
        {
            get { return (LineStackingStrategy)GetValue(LineStackingStrategyProperty); }
            set { SetValue(LineStackingStrategyProperty, value); }
        }

        private static void OnLineStackingStrategyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDate item = (FormattedDate)o;
            item.OnLineStackingStrategyChanged((LineStackingStrategy)e.OldValue, (LineStackingStrategy)e.NewValue);
        }

        private void OnLineStackingStrategyChanged(LineStackingStrategy oldValue, LineStackingStrategy newValue)
        {
        }

        #endregion

        #region TextAlignment

        /// <summary>
        /// Only stored, with a default of Left. Its instance callback is empty, so this class never
        /// reads the value.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(
            "TextAlignment",
            typeof(TextAlignment),
            typeof(FormattedDate),
            new PropertyMetadata(TextAlignment.Left, OnTextAlignmentChanged));

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        private static void OnTextAlignmentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDate item = (FormattedDate)o;
            item.OnTextAlignmentChanged((TextAlignment)e.OldValue, (TextAlignment)e.NewValue);
        }

        private void OnTextAlignmentChanged(TextAlignment oldValue, TextAlignment newValue)
        {
        }

        #endregion

        #endregion

        #region Implementation: Methods

        /// <summary>
        /// Long uses FormatLong or "D", and Short uses FormatShort or "d". For example, Short with
        /// an empty FormatShort formats with "d", the culture's short date, while Long with
        /// FormatLong set to "yyyy" yields only the four-digit year. Nothing in this class calls
        /// this at construction or on Loaded, so Text stays empty until one of the four inputs
        /// changes.
        /// </summary>
        private void UpdateText()
        {
            // Kept for any FormatType other than Long or Short, with no custom override. "U" is
            // the universal full date/time pattern, which converts the value to UTC before
            // formatting.
            string fmt = "U";

            switch (FormatType)
            {
                
                case FormatType.Long:
                    fmt = string.IsNullOrEmpty(FormatLong) ? "D" : FormatLong;
                    break;
                case FormatType.Short:
                    fmt = string.IsNullOrEmpty(FormatShort) ? "d" : FormatShort;
                    break;
            }

            // ToString uses the current thread culture, so the same pattern can give different
            // text under different cultures.
            SetText(Value.ToString(fmt));
        }

        #endregion
        #region Theming

        #region Theme

        /// <summary>
        /// Theme name, null by default. A change reaches Theming.UpdateTheme only once the control
        /// is loaded.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register(
            "Theme",
            typeof(string),
            typeof(FormattedDate),
            new PropertyMetadata(null, OnThemeChanged));

        public string Theme
        {
            get { return (string)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        private static void OnThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDate item = (FormattedDate)o;
            item.OnThemeChanged((string)e.OldValue, (string)e.NewValue);
        }

        private void OnThemeChanged(string oldValue, string newValue)
        {
            // Before Loaded the new value is only stored, and the Loaded handler applies theming
            // afterwards.
            if(isLoaded)
                Theming.UpdateTheme(this);
        }

        #endregion
        #region EffectiveTheme

        /// <summary>
        /// EffectiveTheme and EffectiveThemeVariant are plain public stored values with empty
        /// instance callbacks. Setting them runs no code in this class.
        /// </summary>
        public static readonly DependencyProperty EffectiveThemeProperty = DependencyProperty.Register(
            "EffectiveTheme",
            typeof(string),
            typeof(FormattedDate),
            new PropertyMetadata(null, OnEffectiveThemeChanged));

        public string EffectiveTheme
        {
            get { return (string)GetValue(EffectiveThemeProperty); }
            set { SetValue(EffectiveThemeProperty, value); }
        }

        private static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDate item = (FormattedDate)o;
            item.OnEffectiveThemeChanged((string)e.OldValue, (string)e.NewValue);
        }

        private void OnEffectiveThemeChanged(string oldValue, string newValue)
        {
        }

        #endregion
        #region ThemeVariant

        /// <summary>
        /// Defaults to Inherit. As with Theme, a change is applied only after load.
        /// </summary>
        public static readonly DependencyProperty ThemeVariantProperty =
            DependencyProperty.Register(
                "ThemeVariant",
                typeof(ThemeVariant),
                typeof(FormattedDate),
                new PropertyMetadata(ThemeVariant.Inherit, OnThemeVariantChanged));

        public ThemeVariant ThemeVariant
        {
            get { return (ThemeVariant)GetValue(ThemeVariantProperty); }
            set { SetValue(ThemeVariantProperty, value); }
        }

        private static void OnThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDate item = (FormattedDate)o;
            item.OnThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }

        private void OnThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {
            // The same load gate as OnThemeChanged, so both theme inputs are deferred in the same
            // way.
            if (isLoaded)
                Theming.UpdateTheme(this);
        }

        #endregion
        #region EffectiveThemeVariant

        public static readonly DependencyProperty EffectiveThemeVariantProperty =
            DependencyProperty.Register(
                "EffectiveThemeVariant",
                typeof(ThemeVariant),
                typeof(FormattedDate),
                new PropertyMetadata(ThemeVariant.Inherit, OnEffectiveThemeVariantChanged));

        public ThemeVariant EffectiveThemeVariant
        {
            get { return (ThemeVariant)GetValue(EffectiveThemeVariantProperty); }
            set { SetValue(EffectiveThemeVariantProperty, value); }
        }

        private static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDate item = (FormattedDate)o;
            item.OnEffectiveThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }

        private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {
        }

        #endregion

        
        #endregion
        #region Palette

        /// <summary>
        /// Unlike theme changes, palette changes are passed on at once, even before Loaded. Loaded
        /// then resolves the effective palette again.
        /// </summary>
        public static readonly DependencyProperty PaletteProperty = DependencyProperty.Register(
            "Palette",
            typeof(Palette),
            typeof(FormattedDate),
            new PropertyMetadata(null, OnPaletteChanged));

        public Palette Palette
        {
            get { return (Palette)GetValue(PaletteProperty); }
            set { SetValue(PaletteProperty, value); }
        }

        private static void OnPaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDate item = (FormattedDate)o;
            item.OnPaletteChanged((Palette)e.OldValue, (Palette)e.NewValue);
        }

        private void OnPaletteChanged(Palette oldValue, Palette newValue)
        {
            // Hands the whole control to Palette.UpdateEffectivePalette on every change, including
            // a change back to null.
            Palette.UpdateEffectivePalette(this);
        }

        #endregion
        #region EffectivePalette

        /// <summary>
        /// The instance callback is empty, so setting EffectivePalette runs no code in this class.
        /// </summary>
        public static readonly DependencyProperty EffectivePaletteProperty = DependencyProperty.Register(
            "EffectivePalette",
            typeof(Palette),
            typeof(FormattedDate),
            new PropertyMetadata(null, OnEffectivePaletteChanged));

        public Palette EffectivePalette
        {
            get { return (Palette)GetValue(EffectivePaletteProperty); }
            set { SetValue(EffectivePaletteProperty, value); }
        }

        private static void OnEffectivePaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDate item = (FormattedDate)o;
            item.OnEffectivePaletteChanged((Palette)e.OldValue, (Palette)e.NewValue);
        }

        private void OnEffectivePaletteChanged(Palette oldValue, Palette newValue)
        {
        }

        #endregion


        /// <summary>
        /// Overriding the DefaultStyleKey metadata makes WPF look up the default style keyed by
        /// FormattedDate's own type. Without it, the lookup would use the base type's key and miss
        /// this control's style.
        /// </summary>
        static FormattedDate()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FormattedDate), new FrameworkPropertyMetadata(typeof(FormattedDate)));
        }
    }
}
