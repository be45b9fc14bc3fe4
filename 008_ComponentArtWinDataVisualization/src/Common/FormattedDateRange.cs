/*
 * Computes a display string for a date range and stores it in Text, recomputing it through
 * UpdateText whenever the format type, either format string, either end value, the separator or
 * either inclusivity flag changes. Every property uses the same pattern: a static change callback
 * casts the sender to this control and forwards the old and new values to an instance handler.
 * Exclusive ends are pulled inward by one tick, the end is clamped so it never precedes the start,
 * and ends that format identically collapse to a single date. Theme updates wait for the Loaded
 * event through the isLoaded flag, while palette changes take effect at once.
 */
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Sealed control whose visible output is the computed Text; the remaining properties carry
    /// formatting, layout, theme and palette settings.
    /// </summary>
    public sealed class FormattedDateRange : Control, IThemable, IPalettizable
    {
        #region Construction
        /// <summary>
        /// Set on the first Loaded event and never cleared here. Until then, Theme and ThemeVariant
        /// changes do not reach Theming.UpdateTheme.
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// Overriding the default style key makes WPF look up the default style and template keyed
        /// by this type, not by Control.
        /// </summary>
        static FormattedDateRange()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FormattedDateRange), new FrameworkPropertyMetadata(typeof(FormattedDateRange)));
        }

        public FormattedDateRange()
        {
            // Theme and palette refresh is deferred to Loaded. The constructor does not call
            // UpdateText, so Text keeps its empty default until one of the text-driving properties
            // changes.
            this.Loaded += FormattedDateRange_Loaded;
        }

        /// <summary>
        /// Runs each time Loaded is raised. It marks the control as loaded first, so theme
        /// callbacks raised during the refresh are no longer ignored, then applies the palette
        /// before the theme.
        /// </summary>
        void FormattedDateRange_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded = true;
            this.UpdateEffectivePalette();
            this.UpdateTheme();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Chooses which format string UpdateText uses. It defaults to Long.
        /// </summary>
        public static readonly DependencyProperty FormatTypeProperty =
            DependencyProperty.Register("FormatType", typeof(FormatType), typeof(FormattedDateRange),
                new PropertyMetadata(FormatType.Long, OnFormatTypeChanged));
        public FormatType FormatType
        {
            get { return (FormatType)GetValue(FormatTypeProperty); }
            set { SetValue(FormatTypeProperty, value); }
        }
        private static void OnFormatTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnFormatTypeChanged((FormatType)e.OldValue, (FormatType)e.NewValue);
        }
        /// <summary>
        /// Recomputes Text so the new format takes effect at once.
        /// </summary>
        private void OnFormatTypeChanged(FormatType oldValue, FormatType newValue)
        {
            this.UpdateText();
        }

        /// <summary>
        /// Custom format for the Long case. Null or empty falls back to the standard "D" pattern,
        /// so the empty default gives the culture's long date.
        /// </summary>
        public static readonly DependencyProperty FormatLongProperty =
            DependencyProperty.Register("FormatLong", typeof(string), typeof(FormattedDateRange),
                new PropertyMetadata(string.Empty, OnFormatLongChanged));
        public string FormatLong
        {
            get { return (string)GetValue(FormatLongProperty); }
            set { SetValue(FormatLongProperty, value); }
        }
        private static void OnFormatLongChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnFormatLongChanged((string)e.OldValue, (string)e.NewValue);
        }
        /// <summary>
        /// Recomputes Text even when the Short format is active, which leaves the output unchanged.
        /// </summary>
        private void OnFormatLongChanged(string oldValue, string newValue)
        {
            this.UpdateText();
        }

        /// <summary>
        /// Custom format for the Short case. Null or empty falls back to the standard "d" pattern.
        /// A malformed custom string makes DateTime.ToString throw FormatException inside
        /// UpdateText.
        /// </summary>
        public static readonly DependencyProperty FormatShortProperty =
            DependencyProperty.Register("FormatShort", typeof(string), typeof(FormattedDateRange),
                new PropertyMetadata(string.Empty, OnFormatShortChanged));
        public string FormatShort
        {
            get { return (string)GetValue(FormatShortProperty); }
            set { SetValue(FormatShortProperty, value); }
        }
        private static void OnFormatShortChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnFormatShortChanged((string)e.OldValue, (string)e.NewValue);
        }
        private void OnFormatShortChanged(string oldValue, string newValue)
        {
            this.UpdateText();
        }

        /// <summary>
        /// Holds the computed range text. Its metadata has no change callback, so writing it
        /// triggers nothing.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(FormattedDateRange),
                new PropertyMetadata(string.Empty));
        /// <summary>
        /// The public setter discards any assignment. Only SetText writes the value, so bindings
        /// that try to push into Text have no effect.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { }
        }
        /// <summary>
        /// The only writer of TextProperty. UpdateText calls it as its final step.
        /// </summary>
        private void SetText(string value)
        {
            SetValue(TextProperty, value);
        }

        /// <summary>
        /// The DateTime.Today default is evaluated once, when the static field is initialised, so
        /// every instance shares the date from that moment.
        /// </summary>
        public static readonly DependencyProperty StartValueProperty =
            DependencyProperty.Register("StartValue", typeof(DateTime), typeof(FormattedDateRange),
                new PropertyMetadata(DateTime.Today, OnStartValueChanged));
        public DateTime StartValue
        {
            get { return (DateTime)GetValue(StartValueProperty); }
            set { SetValue(StartValueProperty, value); }
        }
        private static void OnStartValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnStartValueChanged((DateTime)e.OldValue, (DateTime)e.NewValue);
        }
        /// <summary>
        /// Any change to the start, including a change only in the time part, recomputes Text.
        /// </summary>
        private void OnStartValueChanged(DateTime oldValue, DateTime newValue)
        {
            this.UpdateText();
        }

        /// <summary>
        /// Shares its default with StartValue. With the default flags (start inclusive, end
        /// exclusive), the clamp in UpdateText turns this equal pair into a single shown date.
        /// </summary>
        public static readonly DependencyProperty EndValueProperty =
            DependencyProperty.Register("EndValue", typeof(DateTime), typeof(FormattedDateRange),
                new PropertyMetadata(DateTime.Today, OnEndValueChanged));
        public DateTime EndValue
        {
            get { return (DateTime)GetValue(EndValueProperty); }
            set { SetValue(EndValueProperty, value); }
        }
        private static void OnEndValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnEndValueChanged((DateTime)e.OldValue, (DateTime)e.NewValue);
        }
        private void OnEndValueChanged(DateTime oldValue, DateTime newValue)
        {
            this.UpdateText();
        }

        /// <summary>
        /// Placed between the two formatted ends. It is skipped entirely when both ends format the
        /// same. A null separator concatenates as empty.
        /// </summary>
        public static readonly DependencyProperty SeparatorProperty =
            DependencyProperty.Register("Separator", typeof(string), typeof(FormattedDateRange),
                new PropertyMetadata(" - ", OnSeparatorChanged));
        public string Separator
        {
            get { return (string)GetValue(SeparatorProperty); }
            set { SetValue(SeparatorProperty, value); }
        }
        private static void OnSeparatorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnSeparatorChanged((string)e.OldValue, (string)e.NewValue);
        }
        private void OnSeparatorChanged(string oldValue, string newValue)
        {
            this.UpdateText();
        }

        /// <summary>
        /// True by default. When false, UpdateText starts the range one tick after StartValue.
        /// </summary>
        public static readonly DependencyProperty IsStartValueInclusiveProperty =
            DependencyProperty.Register("IsStartValueInclusive", typeof(bool), typeof(FormattedDateRange),
                new PropertyMetadata(true, OnIsStartValueInclusiveChanged));
        public bool IsStartValueInclusive
        {
            get { return (bool)GetValue(IsStartValueInclusiveProperty); }
            set { SetValue(IsStartValueInclusiveProperty, value); }
        }
        private static void OnIsStartValueInclusiveChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnIsStartValueInclusiveChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        private void OnIsStartValueInclusiveChanged(bool oldValue, bool newValue)
        {
            this.UpdateText();
        }

        /// <summary>
        /// False by default. When false, UpdateText ends the range one tick before EndValue, so an
        /// end at midnight falls back to the previous day.
        /// </summary>
        public static readonly DependencyProperty IsEndValueInclusiveProperty =
            DependencyProperty.Register("IsEndValueInclusive", typeof(bool), typeof(FormattedDateRange),
                new PropertyMetadata(false, OnIsEndValueInclusiveChanged));
        public bool IsEndValueInclusive
        {
            get { return (bool)GetValue(IsEndValueInclusiveProperty); }
            set { SetValue(IsEndValueInclusiveProperty, value); }
        }
        private static void OnIsEndValueInclusiveChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnIsEndValueInclusiveChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        private void OnIsEndValueInclusiveChanged(bool oldValue, bool newValue)
        {
            this.UpdateText();
        }

        /// <summary>
        /// The value is stored for layout consumers of the control. Its change handler does not
        /// recompute Text.
        /// </summary>
        public static readonly DependencyProperty LineHeightProperty =
            DependencyProperty.Register("LineHeight", typeof(double), typeof(FormattedDateRange),
                new PropertyMetadata(0d, OnLineHeightChanged));
        public double LineHeight
        {
            get { return (double)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }
        private static void OnLineHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnLineHeightChanged((double)e.OldValue, (double)e.NewValue);
        }
        private void OnLineHeightChanged(double oldValue, double newValue)
        {
        }

        /// <summary>
        /// Defaults to MaxHeight. Like LineHeight, it is only stored, and its change handler takes
        /// no action.
        /// </summary>
        public static readonly DependencyProperty LineStackingStrategyProperty =
            DependencyProperty.Register("LineStackingStrategy", typeof(LineStackingStrategy), typeof(FormattedDateRange),
                new PropertyMetadata(LineStackingStrategy.MaxHeight, OnLineStackingStrategyChanged));
        public LineStackingStrategy LineStackingStrategy
        {
            get { return (LineStackingStrategy)GetValue(LineStackingStrategyProperty); }
            set { SetValue(LineStackingStrategyProperty, value); }
        }
        private static void OnLineStackingStrategyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnLineStackingStrategyChanged((LineStackingStrategy)e.OldValue, (LineStackingStrategy)e.NewValue);
        }
        private void OnLineStackingStrategyChanged(LineStackingStrategy oldValue, LineStackingStrategy newValue)
        {
        }

        /// <summary>
        /// Defaults to Left. A change is stored but not acted on here.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(FormattedDateRange),
                new PropertyMetadata(TextAlignment.Left, OnTextAlignmentChanged));
        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }
        private static void OnTextAlignmentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnTextAlignmentChanged((TextAlignment)e.OldValue, (TextAlignment)e.NewValue);
        }
        private void OnTextAlignmentChanged(TextAlignment oldValue, TextAlignment newValue)
        {
        }
        #endregion

        #region Core
        /// <summary>
        /// Builds the display string from the current property values. Because every text-driving
        /// property calls it from its change handler, it always reads the live values rather than
        /// the changed one.
        /// </summary>
        private void UpdateText()
        {
            // Stays as the standard "U" pattern (universal full date and time) when FormatType
            // matches neither case in the switch below.
            string fmt = "U";
            var sv = StartValue;
            var ev = EndValue;

            // The MaxValue guard matters because AddTicks past DateTime.MaxValue throws
            // ArgumentOutOfRangeException. An exclusive start at MaxValue is therefore shown
            // unchanged.
            if (!IsStartValueInclusive && sv != DateTime.MaxValue)
                sv = sv.AddTicks(1);

            // The MinValue guard keeps AddTicks(-1) from going below DateTime.MinValue, which
            // would throw.
            if (!IsEndValueInclusive && ev != DateTime.MinValue)
                ev = ev.AddTicks(-1);

            // Example: start and end are both midnight of the same day, start inclusive and end
            // exclusive. The end becomes one tick before midnight, which is earlier than the
            // start, so it is reset to the start and a single date is shown.
            if (ev < sv)
                ev = sv;

            string svStr = string.Empty;
            string evStr = string.Empty;

            // Null or empty custom strings fall back to the standard long ("D") or short ("d")
            // date patterns.
            switch (this.FormatType)
            {
                case FormatType.Long: fmt = string.IsNullOrEmpty(this.FormatLong) ? "D" : this.FormatLong; break;
                case FormatType.Short: fmt = string.IsNullOrEmpty(this.FormatShort) ? "d" : this.FormatShort; break;
            }

            // Formatting uses the current thread culture, because no format provider is passed.
            svStr = sv.ToString(fmt);
            evStr = ev.ToString(fmt);

            // Uses an ordinal comparison of the two formatted strings. Example: start at midnight
            // of day N inclusive and end at midnight of day N+1 exclusive become day N 00:00 and
            // day N 23:59:59.9999999. With "d" both format as the same date, so only one is shown.
            SetText(string.Equals(svStr, evStr) ? svStr : svStr + Separator + evStr);
        }
        #endregion

        #region IThemable
        /// <summary>
        /// Null by default. A change reaches Theming.UpdateTheme only after the control has loaded.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register("Theme", typeof(string), typeof(FormattedDateRange),
                new PropertyMetadata(null, OnThemeChanged));
        public string Theme
        {
            get { return (string)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }
        private static void OnThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnThemeChanged((string)e.OldValue, (string)e.NewValue);
        }
        /// <summary>
        /// Before load, this change is only stored; the Loaded handler applies it later.
        /// </summary>
        private void OnThemeChanged(string oldValue, string newValue)
        {
            if (isLoaded)
                Theming.UpdateTheme(this);
        }

        /// <summary>
        /// Has no change logic of its own. Its value is stored for the theming code and templates
        /// that read it.
        /// </summary>
        public static readonly DependencyProperty EffectiveThemeProperty =
            DependencyProperty.Register("EffectiveTheme", typeof(string), typeof(FormattedDateRange),
                new PropertyMetadata(null, OnEffectiveThemeChanged));
        public string EffectiveTheme
        {
            get { return (string)GetValue(EffectiveThemeProperty); }
            set { SetValue(EffectiveThemeProperty, value); }
        }
        private static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnEffectiveThemeChanged((string)e.OldValue, (string)e.NewValue);
        }
        private void OnEffectiveThemeChanged(string oldValue, string newValue)
        {
        }

        /// <summary>
        /// Defaults to Inherit. Like Theme, it is applied through Theming.UpdateTheme only after
        /// load.
        /// </summary>
        public static readonly DependencyProperty ThemeVariantProperty =
            DependencyProperty.Register("ThemeVariant", typeof(ThemeVariant), typeof(FormattedDateRange),
                new PropertyMetadata(ThemeVariant.Inherit, OnThemeVariantChanged));
        public ThemeVariant ThemeVariant
        {
            get { return (ThemeVariant)GetValue(ThemeVariantProperty); }
            set { SetValue(ThemeVariantProperty, value); }
        }
        private static void OnThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }
        private void OnThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {
            if (isLoaded)
                Theming.UpdateTheme(this);
        }

        /// <summary>
        /// Defaults to Inherit. Its change handler takes no action, so the value is only stored.
        /// </summary>
        public static readonly DependencyProperty EffectiveThemeVariantProperty =
            DependencyProperty.Register("EffectiveThemeVariant", typeof(ThemeVariant), typeof(FormattedDateRange),
                new PropertyMetadata(ThemeVariant.Inherit, OnEffectiveThemeVariantChanged));
        public ThemeVariant EffectiveThemeVariant
        {
            get { return (ThemeVariant)GetValue(EffectiveThemeVariantProperty); }
            set { SetValue(EffectiveThemeVariantProperty, value); }
        }
        private static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnEffectiveThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }
        private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {
        }
        #endregion

        #region IPalettizable
        /// <summary>
        /// Unlike the theme properties, a palette change is applied at once, even before the
        /// control has loaded.
        /// </summary>
        public static readonly DependencyProperty PaletteProperty =
            DependencyProperty.Register("Palette", typeof(Palette), typeof(FormattedDateRange),
                new PropertyMetadata(null, OnPaletteChanged));
        public Palette Palette
        {
            get { return (Palette)GetValue(PaletteProperty); }
            set { SetValue(PaletteProperty, value); }
        }
        private static void OnPaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnPaletteChanged((Palette)e.OldValue, (Palette)e.NewValue);
        }
        /// <summary>
        /// Fully qualified, because the Palette property on this control shadows the type name
        /// inside the class.
        /// </summary>
        private void OnPaletteChanged(Palette oldValue, Palette newValue)
        {
            ComponentArt.Win.DataVisualization.Palette.UpdateEffectivePalette(this);
        }

        /// <summary>
        /// Holds the palette that is actually in use. Its change handler does nothing, so the value
        /// is only stored.
        /// </summary>
        public static readonly DependencyProperty EffectivePaletteProperty =
            DependencyProperty.Register("EffectivePalette", typeof(Palette), typeof(FormattedDateRange),
                new PropertyMetadata(null, OnEffectivePaletteChanged));
        public Palette EffectivePalette
        {
            get { return (Palette)GetValue(EffectivePaletteProperty); }
            set { SetValue(EffectivePaletteProperty, value); }
        }
        private static void OnEffectivePaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedDateRange obj = (FormattedDateRange)o;
            obj.OnEffectivePaletteChanged((Palette)e.OldValue, (Palette)e.NewValue);
        }
        private void OnEffectivePaletteChanged(Palette oldValue, Palette newValue)
        {
        }
        #endregion
    }
}
