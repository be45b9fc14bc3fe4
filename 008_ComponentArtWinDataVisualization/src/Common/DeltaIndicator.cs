/*
 * Turns a Value and a Target into display state for a templated WPF control: a signed or unsigned
 * delta, a formatted percentage string, a direction template and a colour brush. Nearly every
 * input property has a change callback that leads to Update. Update does nothing until the control
 * template has been applied and FormatPercent is set. Colours come from the explicit Positive,
 * Neutral and Negative brushes, and any that are null are filled from the effective palette's
 * gauge stops. The neutral zone is mapped as absolute numbers, as offsets from Target or as
 * fractions of Target. Theme work waits for Loaded, and each measure pass compares the content
 * width with the available width so the text can be hidden when it cannot fit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Computed outputs (DeltaValue, DeltaPercent, ValueBrush, ValueHighlightBrush and
    /// IndicatorTemplate) are written by Update for the template to bind to, and all but
    /// IndicatorTemplate have private setters. The range-control interface is implemented
    /// explicitly, so its Minimum, Maximum and colour members reach the neutral zone and the brush
    /// properties only through the interface.
    /// </summary>
    public sealed class DeltaIndicator : Control, IThemable, IPalettizable, IThemeUpdatable, ITargetValueRangeControl, ITargetValueControl
    {
        /// <summary>
        /// Set to true by the Loaded handler and never reset here; while false, Theme and
        /// ThemeVariant changes do not trigger a theme update.
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// Registers every dependency property before the default style key is overridden. With the
        /// defaults (RelativeToTarget mapping and a neutral zone of 0 to 0), both mapped bounds
        /// equal Target. So a Value of 100 against a Target of 100 falls into the "&gt;= end"
        /// branch of Update and gets the upper colour, not the neutral one.
        /// </summary>
        static DeltaIndicator()
        {
            TypeProperty = DependencyProperty.Register(
                "Type",
                typeof(DeltaIndicatorType),
                typeof(DeltaIndicator),
                new PropertyMetadata(DeltaIndicatorType.Simple, OnTypeChanged));
            PercentageFormatProperty = DependencyProperty.Register(
                "PercentageFormat",
                typeof(PercentageFormat),
                typeof(DeltaIndicator),
                new PropertyMetadata(Common.PercentageFormat.FromTarget, OnPercentageFormatChanged));
            PositiveTemplateProperty = DependencyProperty.Register(
                "PositiveTemplate",
                typeof(DataTemplate),
                typeof(DeltaIndicator),
                new PropertyMetadata(null, OnPositiveTemplatePropertyChanged));
            NeutralTemplateProperty = DependencyProperty.Register(
                "NeutralTemplate",
                typeof(DataTemplate),
                typeof(DeltaIndicator),
                new PropertyMetadata(null, OnNeutralTemplatePropertyChanged));
            NegativeTemplateProperty = DependencyProperty.Register(
                "NegativeTemplate",
                typeof(DataTemplate),
                typeof(DeltaIndicator),
                new PropertyMetadata(null, OnNegativeTemplatePropertyChanged));
            IndicatorTemplateProperty = DependencyProperty.Register(
                "IndicatorTemplate",
                typeof(DataTemplate),
                typeof(DeltaIndicator),
                new PropertyMetadata(null, OnIndicatorTemplatePropertyChanged));
            IndicatorVisibilityProperty = DependencyProperty.Register(
                "IndicatorVisibility",
                typeof(Visibility),
                typeof(DeltaIndicator),
                new PropertyMetadata(Visibility.Visible));
            IsContentVisibleProperty = DependencyProperty.Register(
                "IsContentVisible",
                typeof(bool),
                typeof(DeltaIndicator),
                new PropertyMetadata(true, OnIsContentVisiblePropertyChanged));
            ValueBrushProperty = DependencyProperty.Register(
                "ValueBrush",
                typeof(Brush),
                typeof(DeltaIndicator),
                new PropertyMetadata(new SolidColorBrush(Colors.Red)));
            ValueHighlightBrushProperty = DependencyProperty.Register(
                "ValueHighlightBrush",
                typeof(Brush),
                typeof(DeltaIndicator),
                new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));
            ValueOpacityProperty = DependencyProperty.Register(
                "ValueOpacity",
                typeof(double),
                typeof(DeltaIndicator),
                new PropertyMetadata(1.0, OnValueOpacityPropertyChanged));
            ValueVisibilityProperty = DependencyProperty.Register(
                "ValueVisibility",
                typeof(Visibility),
                typeof(DeltaIndicator),
                new PropertyMetadata(Visibility.Visible));
            NegativeBrushProperty = DependencyProperty.Register(
                "NegativeBrush",
                typeof(SolidColorBrush),
                typeof(DeltaIndicator),
                new PropertyMetadata(null, OnNegativeBrushPropertyChanged));
            PositiveBrushProperty = DependencyProperty.Register(
                "PositiveBrush",
                typeof(SolidColorBrush),
                typeof(DeltaIndicator),
                new PropertyMetadata(null, OnPositiveBrushPropertyChanged));
            NeutralBrushProperty = DependencyProperty.Register(
                "NeutralBrush",
                typeof(SolidColorBrush),
                typeof(DeltaIndicator),
                new PropertyMetadata(null, OnNeutralBrushPropertyChanged));
            // Stays null until Update formats a percentage, which needs FormatPercent to be
            // non-null.
            DeltaPercentProperty = DependencyProperty.Register(
                "DeltaPercent",
                typeof(string),
                typeof(DeltaIndicator),
                new PropertyMetadata(null));
            DeltaAbsoluteValueProperty = DependencyProperty.Register(
                "DeltaAbsoluteValue",
                typeof(double),
                typeof(DeltaIndicator),
                new PropertyMetadata(0.0));
            DeltaValueProperty = DependencyProperty.Register(
                "DeltaValue",
                typeof(double),
                typeof(DeltaIndicator),
                new PropertyMetadata(0.0));
            PercentVisibilityProperty = DependencyProperty.Register(
                "PercentVisibility",
                typeof(Visibility),
                typeof(DeltaIndicator),
                new PropertyMetadata(Visibility.Visible));
            ValueProperty = DependencyProperty.Register(
                "Value",
                typeof(double),
                typeof(DeltaIndicator),
                new PropertyMetadata(0.0, OnValuePropertyChanged));
            TargetProperty = DependencyProperty.Register(
                "Target",
                typeof(double),
                typeof(DeltaIndicator),
                new PropertyMetadata(0.0, OnTargetPropertyChanged));
            ValueOrientationProperty = DependencyProperty.Register(
                "ValueOrientation",
                typeof(ValueOrientation),
                typeof(DeltaIndicator),
                new PropertyMetadata(Common.ValueOrientation.HigherValuesAreBetter, OnValueOrientationChanged));
            // A null default means Update exits early until a style or the caller supplies a
            // composite format string such as "{0:P0}".
            FormatPercentProperty = DependencyProperty.Register(
                "FormatPercent",
                typeof(string),
                typeof(DeltaIndicator),
                new PropertyMetadata(null, OnFormatPercentPropertyChanged));
            FormatTypeProperty = DependencyProperty.Register(
                "FormatType",
                typeof(FormatType),
                typeof(DeltaIndicator),
                new PropertyMetadata(Common.FormatType.Short));
            UnitTypeProperty = DependencyProperty.Register(
                "UnitType",
                typeof(UnitType),
                typeof(DeltaIndicator),
                new PropertyMetadata(Common.UnitType.Short));
            NumberFormatProperty = DependencyProperty.Register(
                "NumberFormat",
                typeof(Utils.NumberFormat),
                typeof(DeltaIndicator),
                new PropertyMetadata(Utils.NumberFormat.General, OnNumberFormatChanged));
            FormatLongProperty = DependencyProperty.Register(
                "FormatLong",
                typeof(string),
                typeof(DeltaIndicator),
                new PropertyMetadata(string.Empty, OnFormatLongPropertyChanged));
            FormatShortProperty = DependencyProperty.Register(
                "FormatShort",
                typeof(string),
                typeof(DeltaIndicator),
                new PropertyMetadata(string.Empty, OnFormatShortPropertyChanged));
            ThemeProperty = DependencyProperty.Register(
                "Theme",
                typeof(string),
                typeof(DeltaIndicator),
                new PropertyMetadata(null, OnThemeChanged));
            EffectiveThemeProperty = DependencyProperty.Register(
                "EffectiveTheme",
                typeof(string),
                typeof(DeltaIndicator),
                new PropertyMetadata(null, OnEffectiveThemeChanged));
            ThemeVariantProperty = DependencyProperty.Register(
                "ThemeVariant",
                typeof(ThemeVariant),
                typeof(DeltaIndicator),
                new PropertyMetadata(DataVisualization.ThemeVariant.Inherit, OnThemeVariantChanged));
            EffectiveThemeVariantProperty = DependencyProperty.Register(
                "EffectiveThemeVariant",
                typeof(ThemeVariant),
                typeof(DeltaIndicator),
                new PropertyMetadata(DataVisualization.ThemeVariant.Inherit, OnEffectiveThemeVariantChanged));
            EffectivePaletteProperty = DependencyProperty.Register(
                "EffectivePalette",
                typeof(Palette),
                typeof(DeltaIndicator),
                new PropertyMetadata(null, OnEffectivePaletteChanged));
            PaletteProperty = DependencyProperty.Register(
                "Palette",
                typeof(Palette),
                typeof(DeltaIndicator),
                new PropertyMetadata(null, OnPaletteChanged));
            MappingModeProperty = DependencyProperty.Register(
                "MappingMode",
                typeof(TargetValueRangeMappingMode),
                typeof(DeltaIndicator),
                new PropertyMetadata(TargetValueRangeMappingMode.RelativeToTarget, OnMappingModeChanged));
            NeutralStartProperty = DependencyProperty.Register(
                "NeutralStart",
                typeof(double),
                typeof(DeltaIndicator),
                new PropertyMetadata(0.0, OnNeutralStartChanged));
            NeutralEndProperty = DependencyProperty.Register(
                "NeutralEnd",
                typeof(double),
                typeof(DeltaIndicator),
                new PropertyMetadata(0.0, OnNeutralEndChanged));

            // Makes WPF look up the implicit style keyed on this type, which supplies the template
            // that OnApplyTemplate and UpdateContentVisibility search for named parts.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DeltaIndicator),
                new FrameworkPropertyMetadata(typeof(DeltaIndicator)));
        }

        /// <summary>
        /// Only hooks Loaded; palette and theme resolution are postponed until the control is in a
        /// loaded tree.
        /// </summary>
        public DeltaIndicator()
        {
            Loaded += DeltaIndicator_Loaded;
        }

        /// <summary>
        /// WPF can raise Loaded again when the control is removed and re-added to a tree, and each
        /// time both the palette and the theme are resolved again.
        /// </summary>
        private void DeltaIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            // Set before the updates so that later Theme and ThemeVariant changes take effect
            // immediately instead of waiting for another Loaded.
            isLoaded = true;
            IPalettizableExtensions.UpdateEffectivePalette(this);
            IThemableExtensions.UpdateTheme(this);
        }

        private bool _templateApplied;
        private ContentPresenter cp;
        /// <summary>
        /// Runs when WPF builds the template, including after SetStyle merges new resources and
        /// calls ApplyTemplate.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Clearing the flag makes any Update triggered while the base class rebuilds the
            // template return early, before its parts can be looked up.
            _templateApplied = false;
            base.OnApplyTemplate();
            cp = (ContentPresenter)GetTemplateChild("IndicatorPresenter");
            _templateApplied = true;
            // The first Update that actually computes outputs usually happens here, because every
            // earlier call returned at the template check.
            Update();
            UpdateContentVisibility();
        }

        /// <summary>
        /// Attached to the content container's SizeChanged, so a wider or narrower text block
        /// re-runs the fit test.
        /// </summary>
        private void DeltaIndicator_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateContentVisibility();
        }

        /// <summary>
        /// Starting at double.MaxValue means any content counts as fitting until a finite width
        /// constraint is measured.
        /// </summary>
        private double _availableWidth = double.MaxValue;

        protected override Size MeasureOverride(Size availableSize)
        {
            // Infinite or NaN constraints, such as those inside a horizontal StackPanel, keep the
            // last finite width. If no finite width has been seen, the starting value is kept.
            if (!double.IsInfinity(availableSize.Width) && !Double.IsNaN(availableSize.Width))
            {
                _availableWidth = availableSize.Width;
            }
            UpdateContentVisibility();
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Returns white whatever colour is passed in, so every solid value brush gets a white
        /// highlight.
        /// </summary>
        internal Color GetHighlight(Color color)
        {
            return Colors.White;
        }

        /// <summary>
        /// Recomputes all outputs from Value, Target, the neutral zone, the orientation and the
        /// brushes. Results are written to dependency properties only at the end, so an early
        /// return leaves the previous outputs untouched.
        /// </summary>
        private void Update()
        {
            if (!_templateApplied || FormatPercent == null)
            {
                return;
            }
            var value = Value;
            var target = Target;
            // A NaN value or target leaves the last computed delta, percentage, template and brush
            // in place.
            if (double.IsNaN(value) || double.IsNaN(target))
            {
                return;
            }

            DataTemplate indicatorTemplate;
            // The template follows the raw sign of the difference, not ValueOrientation or the
            // neutral zone. For example, Value 120 and Target 100 give a delta of 20 and the
            // PositiveTemplate, while only an exact zero selects the NeutralTemplate.
            var delta = value - target;
            if (delta < 0)
            {
                indicatorTemplate = NegativeTemplate;
            }
            else if (delta > 0)
            {
                indicatorTemplate = PositiveTemplate;
            }
            else
            {
                indicatorTemplate = NeutralTemplate;
            }
            
            Brush negativeBrush = NegativeBrush;
            Brush positiveBrush = PositiveBrush;
            Brush neutralBrush = NeutralBrush;
            Brush valueBrush = null;
            // Only brushes that are null are replaced, so explicitly set brushes always win over
            // palette colours.
            OverrideBrushesFromPalette(ref negativeBrush, ref positiveBrush, ref neutralBrush);

            // With Target 0 in Absolute mode and a zone that contains 0 (start <= 0 < end), the
            // colour is neutral whatever the value. For example, a zone of -1 to 1 with Value 50
            // gives neutral, where the branches below would give the upper colour.
            if (target == 0 && NeutralStart <= 0 && 0 < NeutralEnd && MappingMode == TargetValueRangeMappingMode.Absolute)
            {
                valueBrush = neutralBrush;
            }
            else if (value < ActualNeutralStart)
            {
                valueBrush = ValueOrientation == ValueOrientation.HigherValuesAreBetter ? negativeBrush : positiveBrush;
            }
            else if (value >= ActualNeutralEnd)
            {
                valueBrush = ValueOrientation == ValueOrientation.HigherValuesAreBetter ? positiveBrush : negativeBrush;
            }
            else
            {
                valueBrush = neutralBrush;
            }
            // If every brush is still null (none set and no palette stops), this test fails.
            // ValueBrush then becomes null and the highlight keeps its previous value.
            if (valueBrush is SolidColorBrush)
            {
                ValueHighlightBrush = new SolidColorBrush(GetHighlight(((SolidColorBrush)valueBrush).Color));
                if (ValueOpacity < 1.0)
                {
                    var color = ((SolidColorBrush)valueBrush).Color;
                    // Scales only the alpha channel into a new brush, so the source brush is left
                    // as it was. For example, ValueOpacity 0.5 and alpha 255 give 127.5, truncated
                    // to 127. Values of 1 or more skip the scaling.
                    valueBrush = new SolidColorBrush(Color.FromArgb((byte)(ValueOpacity * color.A), color.R, color.G, color.B));
                }
            }

            // FromTarget divides the difference by Target, and any other format divides Value
            // itself by Target. Value 120 and Target 100 give 0.2 or 1.2, and Value 80 gives -0.2
            // or 0.8. A Target of 0 always gives 1.0, which avoids a division by zero.
            var percentValue = (target == 0) ? 1.0 : ((PercentageFormat == Common.PercentageFormat.FromTarget) ? delta : value) / target;

            // While the indicator symbol is visible, the template already shows the direction, so
            // the signs are dropped: a delta of -20 shows as 20 and -0.2 as 0.2. When the symbol
            // is hidden, the signs stay in the outputs.
            if (IndicatorVisibility == Visibility.Visible)
            {
                delta = Math.Abs(delta);
                percentValue = Math.Abs(percentValue);
            }

            DeltaValue = delta;
            // FormatPercent is used as a composite format string, so it must contain a {0}
            // placeholder for the ratio. For example, "{0:P0}" turns 0.2 into a whole-number
            // percentage.
            DeltaPercent = string.Format(FormatPercent, percentValue);
            IndicatorTemplate = indicatorTemplate;
            ValueBrush = valueBrush;
            // Fades the control out instead of collapsing it, so it keeps its layout space. The
            // DataContext check is only repeated when Update runs again.
            Opacity = (HideWhenNoData && DataContext == null) ? 0.0 : 1.0;
        }

        /// <summary>
        /// Compares the content container's current width, plus horizontal padding, with the last
        /// width recorded by MeasureOverride. Nothing happens before the template supplies a part
        /// named "ContentContainer".
        /// </summary>
        private void UpdateContentVisibility()
        {
            var contentContainer = GetTemplateChild("ContentContainer") as FrameworkElement;
            if (contentContainer != null)
            {
                // The result is ANDed with the current value, so once content is hidden it stays
                // hidden until IsContentVisible is set back to true from outside. For example, a
                // width of 80 with padding 5 and 5 gives 90: it fits within 100 but not within 85.
                IsContentVisible = IsContentVisible && contentContainer.ActualWidth + Padding.Left + Padding.Right <= _availableWidth;
                // Hides the content through opacity rather than Visibility, so the container keeps
                // its measured ActualWidth for later comparisons.
                contentContainer.Opacity = IsContentVisible ? 1.0 : 0.0;
                // Removing the handler before adding it keeps exactly one subscription, however
                // many times measure and template application call this method.
                contentContainer.SizeChanged -= DeltaIndicator_SizeChanged;
                contentContainer.SizeChanged += DeltaIndicator_SizeChanged;
            }
        }

        /// <summary>
        /// Fills each null brush from the palette's gauge stops and leaves non-null brushes
        /// unchanged. When there is no palette or no stop table, the brushes come back as they went
        /// in.
        /// </summary>
        private void OverrideBrushesFromPalette(ref Brush negativeBrush, ref Brush positiveBrush, ref Brush neutralBrush)
        {
            var palette = EffectivePalette;
            if (palette != null)
            {
                var gaugesStops = palette.GaugesStops;
                if (gaugesStops != null)
                {
                    // Stop 0 feeds the positive brush, stop 1 the neutral brush and stop 2 the
                    // negative brush. Further stops are ignored, and with fewer than three stops
                    // the remaining brushes can stay null.
                    for (var i = 0; i < gaugesStops.Count; i++)
                    {
                        var color = gaugesStops[i];
                        Brush brush = new SolidColorBrush(color);
                        if (Type == DeltaIndicatorType.SimpleBackground)
                        {
                             // The SimpleBackground type uses 70 percent of the stop's alpha, so
                             // 255 becomes 178.5, truncated to 178.
                             brush = new SolidColorBrush(Color.FromArgb((byte)(color.A * 0.7), color.R, color.G, color.B));
                        }
                        switch (i)
                        {
                            case 0: // Positive
                                positiveBrush = positiveBrush ?? brush;
                                break;
                            case 1: // Neutral
                                neutralBrush = neutralBrush ?? brush;
                                break;
                            case 2: // Negative
                                negativeBrush = negativeBrush ?? brush;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks in this control's resources for a ResourceDictionary keyed
        /// "ComponentArt_DeltaIndicator_" followed by the type name, for example
        /// "ComponentArt_DeltaIndicator_Simple". If the key is missing or is not a dictionary,
        /// nothing changes.
        /// </summary>
        private void SetStyle(DeltaIndicatorType type)
        {
            var name = "ComponentArt_DeltaIndicator_" + type.ToString();
            if (Resources.Contains(name))
            {
                var dict = Resources[name] as ResourceDictionary;
                if (dict != null)
                {
                    // Copies the entries into a fresh dictionary and merges it. Each call adds
                    // another merged dictionary, and WPF resolves a key from the most recently
                    // merged dictionary first, so the last type applied wins.
                    var newDict = new ResourceDictionary();
                    foreach (var key in dict.Keys)
                    {
                        newDict.Add(key, dict[key]);
                    }
                    Resources.MergedDictionaries.Add(newDict);
                    // Asks WPF to build the template if it is not built yet, which leads to
                    // OnApplyTemplate and its Update.
                    ApplyTemplate();
                }
            }
        }

        public DeltaIndicatorType Type
        {
            get { return (DeltaIndicatorType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }
        public static readonly DependencyProperty TypeProperty;
        private static void OnTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DeltaIndicator deltaIndicator = (DeltaIndicator)o;
            deltaIndicator.OnTypeChanged((DeltaIndicatorType)e.OldValue, (DeltaIndicatorType)e.NewValue);
        }
        /// <summary>
        /// A type change only swaps resources. Brush alpha for SimpleBackground is recalculated on
        /// the next Update.
        /// </summary>
        private void OnTypeChanged(DeltaIndicatorType oldValue, DeltaIndicatorType newValue)
        {
            SetStyle(newValue);
        }

        public PercentageFormat PercentageFormat
        {
            get { return (PercentageFormat)GetValue(PercentageFormatProperty); }
            set { SetValue(PercentageFormatProperty, value); }
        }
        public static readonly DependencyProperty PercentageFormatProperty;
        private static void OnPercentageFormatChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DeltaIndicator deltaIndicator = (DeltaIndicator)o;
            deltaIndicator.OnPercentageFormatChanged((PercentageFormat)e.OldValue, (PercentageFormat)e.NewValue);
        }
        /// <summary>
        /// Switches the percentage between delta/target and value/target.
        /// </summary>
        private void OnPercentageFormatChanged(PercentageFormat oldValue, PercentageFormat newValue)
        {
            if (oldValue != newValue)
            {
                Update();
            }
        }

        public DataTemplate PositiveTemplate
        {
            get
            {
                return GetValue(PositiveTemplateProperty) as DataTemplate;
            }

            set
            {
                SetValue(PositiveTemplateProperty, value);
            }
        }
        public static readonly DependencyProperty PositiveTemplateProperty;
        /// <summary>
        /// A new template only reaches IndicatorTemplate through Update, which picks the positive,
        /// neutral or negative one again.
        /// </summary>
        private static void OnPositiveTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var di = d as DeltaIndicator;
            di.Update();
        }

        public DataTemplate NeutralTemplate
        {
            get
            {
                return GetValue(NeutralTemplateProperty) as DataTemplate;
            }

            set
            {
                SetValue(NeutralTemplateProperty, value);
            }
        }
        public static readonly DependencyProperty NeutralTemplateProperty;
        private static void OnNeutralTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var di = d as DeltaIndicator;
            di.Update();
        }

        public DataTemplate NegativeTemplate
        {
            get
            {
                return GetValue(NegativeTemplateProperty) as DataTemplate;
            }

            set
            {
                SetValue(NegativeTemplateProperty, value);
            }
        }
        public static readonly DependencyProperty NegativeTemplateProperty;
        private static void OnNegativeTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var di = d as DeltaIndicator;
            di.Update();
        }

        /// <summary>
        /// A plain CLR property with no change callback, so a new setting only affects Opacity at
        /// the next Update.
        /// </summary>
        public bool HideWhenNoData { get; set; }

        /// <summary>
        /// Although the setter is public, Update overwrites this with the template chosen from the
        /// delta's sign. Its own callback calls Update, which writes the same value again, so no
        /// further change notification follows and the calls do not loop.
        /// </summary>
        public DataTemplate IndicatorTemplate
        {
            get
            {
                return GetValue(IndicatorTemplateProperty) as DataTemplate;
            }

            set
            {
                SetValue(IndicatorTemplateProperty, value);
            }
        }
        public static readonly DependencyProperty IndicatorTemplateProperty;
        private static void OnIndicatorTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var di = d as DeltaIndicator;
            di.Update();
        }

        /// <summary>
        /// This property has no change callback, so toggling it does not restore or drop the signs
        /// until something else triggers Update.
        /// </summary>
        public Visibility IndicatorVisibility
        {
            get { return (Visibility)GetValue(IndicatorVisibilityProperty); }
            set { SetValue(IndicatorVisibilityProperty, value); }
        }
        public static readonly DependencyProperty IndicatorVisibilityProperty;

        public bool IsContentVisible
        {
            get { return (bool)GetValue(IsContentVisibleProperty); }
            set { SetValue(IsContentVisibleProperty, value); }
        }
        public static readonly DependencyProperty IsContentVisibleProperty;

        /// <summary>
        /// WPF calls this only when the value actually changes, so the nested call to
        /// UpdateContentVisibility, which writes IsContentVisible again, ends the recursion. When
        /// hidden, it detaches DeltaIndicator_SizeChanged from the control's own SizeChanged, then
        /// reapplies the container opacity and raises IsContentVisibleChanged.
        /// </summary>
        private static void OnIsContentVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var deltaIndicator = d as DeltaIndicator;
            var visible = (bool)e.NewValue;
            if (!visible)
            {
                deltaIndicator.SizeChanged -= deltaIndicator.DeltaIndicator_SizeChanged;
            }
            deltaIndicator.UpdateContentVisibility();
            if (deltaIndicator.IsContentVisibleChanged != null)
            {
                deltaIndicator.IsContentVisibleChanged(deltaIndicator, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised after every change of IsContentVisible, whether the change came from the fit test
        /// or from a caller.
        /// </summary>
        public event EventHandler IsContentVisibleChanged;

        public Brush ValueBrush
        {
            get
            {
                return GetValue(ValueBrushProperty) as Brush;
            }

            private set
            {
                SetValue(ValueBrushProperty, value);
            }
        }
        public static readonly DependencyProperty ValueBrushProperty;

        public Brush ValueHighlightBrush
        {
            get
            {
                return GetValue(ValueHighlightBrushProperty) as Brush;
            }

            private set
            {
                SetValue(ValueHighlightBrushProperty, value);
            }
        }
        public static readonly DependencyProperty ValueHighlightBrushProperty;

        /// <summary>
        /// Scales the alpha of a solid value brush. Values of 1 or more leave the brush as chosen.
        /// </summary>
        public double ValueOpacity
        {
            get { return (double)GetValue(ValueOpacityProperty); }
            set { SetValue(ValueOpacityProperty, value); }
        }
        public static readonly DependencyProperty ValueOpacityProperty;

        private static void OnValueOpacityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var di = d as DeltaIndicator;
            di.Update();
        }

        public Visibility ValueVisibility
        {
            get { return (Visibility)GetValue(ValueVisibilityProperty); }
            set { SetValue(ValueVisibilityProperty, value); }
        }
        public static readonly DependencyProperty ValueVisibilityProperty;

        /// <summary>
        /// Null means the colour comes from palette stop 2; a non-null brush always takes
        /// precedence over the palette.
        /// </summary>
        public SolidColorBrush NegativeBrush
        {
            get { return GetValue(NegativeBrushProperty) as SolidColorBrush; }
            set { SetValue(NegativeBrushProperty, value); }
        }
        private static readonly DependencyProperty NegativeBrushProperty;
        private static void OnNegativeBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var di = d as DeltaIndicator;
            di.Update();
        }

        /// <summary>
        /// Null means the colour comes from palette stop 0.
        /// </summary>
        public SolidColorBrush PositiveBrush
        {
            get { return GetValue(PositiveBrushProperty) as SolidColorBrush; }
            set { SetValue(PositiveBrushProperty, value); }
        }
        private static readonly DependencyProperty PositiveBrushProperty;
        private static void OnPositiveBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var di = d as DeltaIndicator;
            di.Update();
        }

        /// <summary>
        /// Null means the colour comes from palette stop 1.
        /// </summary>
        public SolidColorBrush NeutralBrush
        {
            get { return GetValue(NeutralBrushProperty) as SolidColorBrush; }
            set { SetValue(NeutralBrushProperty, value); }
        }
        public static readonly DependencyProperty NeutralBrushProperty;
        private static void OnNeutralBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var di = d as DeltaIndicator;
            di.Update();
        }

        public string DeltaPercent
        {
            get { return GetValue(DeltaPercentProperty) as string; }
            private set { SetValue(DeltaPercentProperty, value); }
        }
        public static readonly DependencyProperty DeltaPercentProperty;

        public double DeltaAbsoluteValue
        {
            get { return (double)GetValue(DeltaAbsoluteValueProperty); }
            private set { SetValue(DeltaAbsoluteValueProperty, value); }
        }
        public static readonly DependencyProperty DeltaAbsoluteValueProperty;

        /// <summary>
        /// Value minus Target, made unsigned while IndicatorVisibility is Visible.
        /// </summary>
        public double DeltaValue
        {
            get { return (double)GetValue(DeltaValueProperty); }
            private set { SetValue(DeltaValueProperty, value); }
        }
        public static readonly DependencyProperty DeltaValueProperty;

        public Visibility PercentVisibility
        {
            get { return (Visibility)GetValue(PercentVisibilityProperty); }
            set { SetValue(PercentVisibilityProperty, value); }
        }
        public static readonly DependencyProperty PercentVisibilityProperty;

        /// <summary>
        /// Every change of Value or Target recomputes all outputs, provided the template and
        /// FormatPercent are present.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public static readonly DependencyProperty ValueProperty;
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var di = d as DeltaIndicator;
            di.Update();
        }

        public double Target
        {
            get { return (double)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }
        public static readonly DependencyProperty TargetProperty;
        private static void OnTargetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var di = d as DeltaIndicator;
            di.Update();
        }

        /// <summary>
        /// Decides which of the positive and negative brushes colours values below and above the
        /// neutral zone; the template choice does not depend on it.
        /// </summary>
        public ValueOrientation ValueOrientation
        {
            get { return (ValueOrientation)GetValue(ValueOrientationProperty); }
            set { SetValue(ValueOrientationProperty, value); }
        }
        public static readonly DependencyProperty ValueOrientationProperty;
        private static void OnValueOrientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DeltaIndicator deltaIndicator = (DeltaIndicator)o;
            deltaIndicator.OnValueOrientationChanged((ValueOrientation)e.OldValue, (ValueOrientation)e.NewValue);
        }
        private void OnValueOrientationChanged(ValueOrientation oldValue, ValueOrientation newValue)
        {
            Update();
        }

        /// <summary>
        /// Changing this also re-runs Update, and setting it to null makes Update return without
        /// touching the outputs.
        /// </summary>
        public string FormatPercent
        {
            get
            {
                return GetValue(FormatPercentProperty) as string;
            }

            set
            {
                SetValue(FormatPercentProperty, value);
            }
        }
        public static readonly DependencyProperty FormatPercentProperty;
        private static void OnFormatPercentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var kpi = d as DeltaIndicator;
            kpi.Update();
        }

        public FormatType FormatType
        {
            get { return (FormatType)GetValue(FormatTypeProperty); }
            set { SetValue(FormatTypeProperty, value); }
        }
        public static readonly DependencyProperty FormatTypeProperty;

        public UnitType UnitType
        {
            get { return (UnitType)GetValue(UnitTypeProperty); }
            set { SetValue(UnitTypeProperty, value); }
        }
        public static readonly DependencyProperty UnitTypeProperty;

        public Utils.NumberFormat NumberFormat
        {
            get { return (Utils.NumberFormat)GetValue(NumberFormatProperty); }
            set { SetValue(NumberFormatProperty, value); }
        }
        public static readonly DependencyProperty NumberFormatProperty;
        private static void OnNumberFormatChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DeltaIndicator kpi = (DeltaIndicator)o;
            kpi.OnNumberFormatChanged((Utils.NumberFormat)e.OldValue, (Utils.NumberFormat)e.NewValue);
        }
        private void OnNumberFormatChanged(Utils.NumberFormat oldValue, Utils.NumberFormat newValue)
        {
        }

        public string FormatLong
        {
            get
            {
                return GetValue(FormatLongProperty) as string;
            }
            set
            {
                SetValue(FormatLongProperty, value);
            }
        }
        public static readonly DependencyProperty FormatLongProperty;
        private static void OnFormatLongPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public string FormatShort
        {
            get
            {
                return GetValue(FormatShortProperty) as string;
            }
            set
            {
                SetValue(FormatShortProperty, value);
            }
        }
        public static readonly DependencyProperty FormatShortProperty;
        private static void OnFormatShortPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called when the theme changes so the resources for the current Type are merged again.
        /// </summary>
        public void OnThemeUpdated()
        {
            SetStyle(Type);
        }

        public string Theme
        {
            get { return (string)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }
        public static readonly DependencyProperty ThemeProperty;
        private static void OnThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DeltaIndicator deltaIndicator = (DeltaIndicator)o;
            deltaIndicator.OnThemeChanged((string)e.OldValue, (string)e.NewValue);
        }
        /// <summary>
        /// Changes before Loaded are skipped because the Loaded handler runs the theme update
        /// anyway.
        /// </summary>
        private void OnThemeChanged(string oldValue, string newValue)
        {
            if (isLoaded)
            {
                IThemableExtensions.UpdateTheme(this);
            }
        }

        public string EffectiveTheme
        {
            get { return (string)GetValue(EffectiveThemeProperty); }
            set { SetValue(EffectiveThemeProperty, value); }
        }
        public static readonly DependencyProperty EffectiveThemeProperty;
        private static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DeltaIndicator deltaIndicator = (DeltaIndicator)o;
            deltaIndicator.OnEffectiveThemeChanged((string)e.OldValue, (string)e.NewValue);
        }
        /// <summary>
        /// EffectiveTheme is a resolved result rather than an input, so its change does not trigger
        /// Update or a theme pass.
        /// </summary>
        private void OnEffectiveThemeChanged(string oldValue, string newValue)
        {
        }

        public ThemeVariant ThemeVariant
        {
            get { return (ThemeVariant)GetValue(ThemeVariantProperty); }
            set { SetValue(ThemeVariantProperty, value); }
        }
        public static readonly DependencyProperty ThemeVariantProperty;
        private static void OnThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DeltaIndicator deltaIndicator = (DeltaIndicator)o;
            deltaIndicator.OnThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }
        private void OnThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {
            if (isLoaded)
            {
                IThemableExtensions.UpdateTheme(this);
            }
        }

        public ThemeVariant EffectiveThemeVariant
        {
            get { return (ThemeVariant)GetValue(EffectiveThemeVariantProperty); }
            set { SetValue(EffectiveThemeVariantProperty, value); }
        }
        public static readonly DependencyProperty EffectiveThemeVariantProperty;
        private static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DeltaIndicator deltaIndicator = (DeltaIndicator)o;
            deltaIndicator.OnEffectiveThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }
        private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {
        }

        public Palette EffectivePalette
        {
            get { return (Palette)GetValue(EffectivePaletteProperty); }
            set { SetValue(EffectivePaletteProperty, value); }
        }
        public static readonly DependencyProperty EffectivePaletteProperty;
        private static void OnEffectivePaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DeltaIndicator deltaIndicator = (DeltaIndicator)o;
            deltaIndicator.OnEffectivePaletteChanged((Palette)e.OldValue, (Palette)e.NewValue);
        }
        /// <summary>
        /// New gauge stops can change the fallback brushes, so all outputs are recomputed.
        /// </summary>
        private void OnEffectivePaletteChanged(Palette oldValue, Palette newValue)
        {
            Update();
        }
        public Palette Palette
        {
            get { return (Palette)GetValue(PaletteProperty); }
            set { SetValue(PaletteProperty, value); }
        }
        public static readonly DependencyProperty PaletteProperty;
        private static void OnPaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DeltaIndicator deltaIndicator = (DeltaIndicator)o;
            deltaIndicator.OnPaletteChanged((Palette)e.OldValue, (Palette)e.NewValue);
        }
        /// <summary>
        /// Only the user-set palette is handled here; the resolved palette then arrives through
        /// EffectivePalette and its Update.
        /// </summary>
        private void OnPaletteChanged(Palette oldValue, Palette newValue)
        {
            IPalettizableExtensions.UpdateEffectivePalette(this);
        }

        #region Range mapping

        /// <summary>
        /// Minimum and Maximum expose the raw neutral-zone bounds before mapping, and values
        /// written through the interface are discarded.
        /// </summary>
        double ITargetValueRangeControl.Minimum
        {
            get { return NeutralStart; }
            set { }
        }

        double ITargetValueRangeControl.Maximum
        {
            get { return NeutralEnd; }
            set { }
        }

        /// <summary>
        /// The low range always maps to NegativeBrush, and the high range below maps to
        /// PositiveBrush, regardless of ValueOrientation. A null brush reads as transparent, and
        /// setting a colour replaces the brush, which triggers Update.
        /// </summary>
        Color ITargetValueRangeControl.LowRangeColor
        {
            get { return NegativeBrush == null ? Colors.Transparent : NegativeBrush.Color; }
            set { NegativeBrush = new SolidColorBrush(value); }
        }

        Color ITargetValueRangeControl.NeutralRangeColor
        {
            get { return NeutralBrush == null ? Colors.Transparent : NeutralBrush.Color; }
            set { NeutralBrush = new SolidColorBrush(value); }
        }

        Color ITargetValueRangeControl.HighRangeColor
        {
            get { return PositiveBrush == null ? Colors.Transparent : PositiveBrush.Color; }
            set { PositiveBrush = new SolidColorBrush(value); }
        }

        /// <summary>
        /// Controls how NeutralStart and NeutralEnd are turned into the bounds that Update compares
        /// Value against.
        /// </summary>
        public TargetValueRangeMappingMode MappingMode
        {
            get { return (TargetValueRangeMappingMode)GetValue(MappingModeProperty); }
            set { SetValue(MappingModeProperty, value); }
        }
        public static readonly DependencyProperty MappingModeProperty;
        private static void OnMappingModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DeltaIndicator deltaIndicator = (DeltaIndicator)o;
            deltaIndicator.OnMappingModeChanged((TargetValueRangeMappingMode)e.OldValue, (TargetValueRangeMappingMode)e.NewValue);
        }
        private void OnMappingModeChanged(TargetValueRangeMappingMode oldValue, TargetValueRangeMappingMode newValue)
        {
            Update();
        }

        public double NeutralStart
        {
            get { return (double)GetValue(NeutralStartProperty); }
            set { SetValue(NeutralStartProperty, value); }
        }
        public static readonly DependencyProperty NeutralStartProperty;
        private static void OnNeutralStartChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DeltaIndicator deltaIndicator = (DeltaIndicator)o;
            deltaIndicator.OnNeutralStartChanged((double)e.OldValue, (double)e.NewValue);
        }
        private void OnNeutralStartChanged(double oldValue, double newValue)
        {
            Update();
        }
        /// <summary>
        /// Absolute uses the bound as given, RelativeToTarget adds it to Target and
        /// PercentageOfTarget multiplies it by Target. With Target 200, a start of 0.95 becomes 190
        /// under PercentageOfTarget and 199.95 under RelativeToTarget. Any other mode gives 0.
        /// </summary>
        double ActualNeutralStart
        {
            get
            {
                switch (MappingMode)
                {
                    case TargetValueRangeMappingMode.Absolute:
                        return NeutralStart;
                    case TargetValueRangeMappingMode.RelativeToTarget:
                        return Target + NeutralStart;
                    case TargetValueRangeMappingMode.PercentageOfTarget:
                        return Target * NeutralStart;
                    default:
                        return 0;
                }
            }
        }

        public double NeutralEnd
        {
            get { return (double)GetValue(NeutralEndProperty); }
            set { SetValue(NeutralEndProperty, value); }
        }
        public static readonly DependencyProperty NeutralEndProperty;
        private static void OnNeutralEndChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DeltaIndicator deltaIndicator = (DeltaIndicator)o;
            deltaIndicator.OnNeutralEndChanged((double)e.OldValue, (double)e.NewValue);
        }
        private void OnNeutralEndChanged(double oldValue, double newValue)
        {
            Update();
        }
        /// <summary>
        /// Mapped in the same way as the start. With Target 200 and PercentageOfTarget, an end of
        /// 1.05 gives 210, so the neutral zone is [190, 210) and a Value of exactly 210 takes the
        /// upper colour.
        /// </summary>
        double ActualNeutralEnd
        {
            get
            {
                switch (MappingMode)
                {
                    case TargetValueRangeMappingMode.Absolute:
                        return NeutralEnd;
                    case TargetValueRangeMappingMode.RelativeToTarget:
                        return Target + NeutralEnd;
                    case TargetValueRangeMappingMode.PercentageOfTarget:
                        return Target * NeutralEnd;
                    default:
                        return 0;
                }
            }
        }
        #endregion
    }
}
