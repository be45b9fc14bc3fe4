/*
 * Turns a numeric Value into display text in the read-only Text property, using one of three modes
 * chosen by FormatType. Auto passes the number to NumberFormatting.FormatNumber with the control's
 * language. Long applies the FormatLong pattern to the raw number. Short divides by a thousand,
 * million or billion and appends a short or long suffix chosen by UnitType. Every formatting
 * property's change callback ends in UpdateTextValue, so Text is recomputed synchronously whenever
 * an input changes. Theme changes go through Theming only after Loaded, while palette changes
 * update the effective palette at once.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ComponentArt.Win.DataVisualization.Utils;

    /// <summary>
    /// A control that provides formatting for two types of numbers - short and long.
    /// </summary>
    public sealed class FormattedNumber : Control, IThemable, IPalettizable
    {
        #region These members support the dynamic generation of default styles and templates.

        #region static FormattedNumber()
        /// <summary>Static constructor</summary>
        static FormattedNumber()
        {
            // FormatType, UnitType, NumberFormat, FormatLong, FormatShort and Value all register
            // callbacks that end in UpdateTextValue. Changing any of them recomputes Text
            // immediately, even before the control is loaded. Because FormatType defaults to Short
            // and FormatShort defaults to empty, a freshly created control shows empty Text until
            // FormatShort or FormatType is set.
            FormatTypeProperty = DependencyProperty.Register(
                "FormatType",
                typeof(FormatType),
                typeof(FormattedNumber),
                new PropertyMetadata(FormatType.Short, OnFormatTypeChanged)
            );

            UnitTypeProperty = DependencyProperty.Register(
                "UnitType",
                typeof(UnitType),
                typeof(FormattedNumber),
                new PropertyMetadata(UnitType.Short, OnUnitTypeChanged)
            );

            NumberFormatProperty = DependencyProperty.Register(
                "NumberFormat",
                typeof(NumberFormat),
                typeof(FormattedNumber),
                new PropertyMetadata(NumberFormat.General, OnNumberFormatChanged)
            );

            FormatLongProperty = DependencyProperty.Register(
                "FormatLong",
                typeof(string),
                typeof(FormattedNumber),
                new PropertyMetadata(string.Empty, OnFormatLongChanged)
            );

            FormatShortProperty = DependencyProperty.Register(
                "FormatShort",
                typeof(string),
                typeof(FormattedNumber),
                new PropertyMetadata(string.Empty, OnFormatShortChanged)
            );

            // The default is a boxed int 0, not a double, so Value can hold any type;
            // UpdateTextValueActual converts it to double at formatting time.
            ValueProperty = DependencyProperty.Register(
                "Value",
                typeof(object),
                typeof(FormattedNumber),
                new PropertyMetadata(0, OnValueChanged)
            );

            // Text has no change callback because it is the output of formatting, not an input;
            // only UpdateTextValueActual writes it, through the private setter.
            TextProperty = DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(FormattedNumber),
                new PropertyMetadata(string.Empty)
            );

            // LineHeight, LineStackingStrategy and TextAlignment only store values; their instance
            // callbacks have empty bodies, so changing them never reformats Text.
            LineHeightProperty = DependencyProperty.Register(
                "LineHeight",
                typeof(double),
                typeof(FormattedNumber),
                new PropertyMetadata(0.0, OnLineHeightChanged)
            );
            LineStackingStrategyProperty = DependencyProperty.Register(
                "LineStackingStrategy",
                typeof(LineStackingStrategy),
                typeof(FormattedNumber),
                new PropertyMetadata(LineStackingStrategy.MaxHeight, OnLineStackingStrategyChanged)
            );
            TextAlignmentProperty = DependencyProperty.Register(
                "TextAlignment",
                typeof(TextAlignment),
                typeof(FormattedNumber),
                new PropertyMetadata(TextAlignment.Left, OnTextAlignmentChanged)
            );

            // Theme and ThemeVariant default to null and Inherit, so an unset control takes
            // whatever the theming code resolves for it when it is loaded.
            ThemeProperty = DependencyProperty.Register(
                "Theme",
                typeof(string),
                typeof(FormattedNumber),
                new PropertyMetadata(null, OnThemeChanged)
            );

            EffectiveThemeProperty = DependencyProperty.Register(
                "EffectiveTheme",
                typeof(string),
                typeof(FormattedNumber),
                new PropertyMetadata(null, OnEffectiveThemeChanged)
                );

            ThemeVariantProperty = DependencyProperty.Register(
                "ThemeVariant",
                typeof(ThemeVariant),
                typeof(FormattedNumber),
                new PropertyMetadata(ThemeVariant.Inherit, OnThemeVariantChanged)
            );

            EffectiveThemeVariantProperty = DependencyProperty.Register(
                "EffectiveThemeVariant",
                typeof(ThemeVariant),
                typeof(FormattedNumber),
                new PropertyMetadata(ThemeVariant.Inherit, OnEffectiveThemeVariantChanged)
                );

            PaletteProperty = DependencyProperty.Register(
                 "Palette",
                 typeof(Palette),
                 typeof(FormattedNumber),
                 new PropertyMetadata(null, OnPaletteChanged)
            );

            EffectivePaletteProperty = DependencyProperty.Register(
                "EffectivePalette",
                typeof(Palette),
                typeof(FormattedNumber),
                new PropertyMetadata(null, OnEffectivePaletteChanged)
            );

            // Overriding DefaultStyleKey makes WPF look up the control's default style under the
            // FormattedNumber type key instead of the base Control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FormattedNumber), new FrameworkPropertyMetadata(typeof(FormattedNumber)));
        }
        #endregion

        #region public FormattedNumber()
        /// <summary>
        /// Initializes a new instance of the FormattedNumber class.
        /// </summary>
        public FormattedNumber()
        {
            // Theming and palette resolution need the control to be in the logical tree, so that
            // work waits for the Loaded event rather than running in the constructor.
            this.Loaded += new RoutedEventHandler(FormattedNumber_Loaded);
        }

        #region FormattedNumber_Loaded
        private void FormattedNumber_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is set before the theming calls so that any Theme or ThemeVariant change
            // from here on is applied immediately by OnThemeChanged and OnThemeVariantChanged.
            // Changes made before loading are picked up here by UpdateTheme.
            isLoaded = true;

            //  Update the theming now that our control is loaded and
            //  has a reference to the logical tree / resources, etc.
            this.UpdateEffectivePalette();
            this.UpdateTheme();

            if (DoUpdateTextValue)
            {
                UpdateTextValueActual();
            }
        }
        #endregion        
        #endregion        
        #endregion

        #region These members support the public exposure of the FormatType dependency property.

        #region private bool isLoaded 
        /// <summary>
        /// False until Loaded fires; the Theme and ThemeVariant callbacks check it, so they skip
        /// Theming.UpdateTheme while the control has no resources to resolve against.
        /// </summary>
        private bool isLoaded = false;
        private bool DoUpdateTextValue = false;
        #endregion        
        #region public FormatType FormatType
        /// <summary>
        /// Selects the formatting branch in UpdateTextValueActual: Auto, Long or Short; any other
        /// value produces empty Text.
        /// </summary>
        public FormatType FormatType
        {
            get 
            {
                return (FormatType)GetValue(FormatTypeProperty);
            }
            set 
            {
                SetValue(FormatTypeProperty, value);
            }
        }
        #endregion

        #region public static readonly DependencyProperty FormatTypeProperty

        public static readonly DependencyProperty FormatTypeProperty;

        #endregion

        #region private static void OnFormatTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        private static void OnFormatTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;
            ctrl.OnFormatTypeChanged((FormatType)e.OldValue, (FormatType)e.NewValue);
        }

        #endregion

        #region private void OnFormatTypeChanged(FormatType oldValue, FormatType newValue)

        private void OnFormatTypeChanged(FormatType oldValue, FormatType newValue)
        {
            UpdateTextValue();
        }

        #endregion

        #endregion

        #region These members support the public exposure of the UnitType dependency property.

        #region public UnitType UnitType
        /// <summary>
        /// Only affects the Short format type. UnitType.Short appends suffixes such as "K" or "M",
        /// UnitType.Long appends "Thousand" or "Million", and any other value appends nothing.
        /// </summary>
        public UnitType UnitType
        {
            get
            {
                return (UnitType)GetValue(UnitTypeProperty);
            }
            set
            {
                SetValue(UnitTypeProperty, value);
            }
        }
        #endregion

        #region public static readonly DependencyProperty UnitTypeProperty

        public static readonly DependencyProperty UnitTypeProperty;

        #endregion

        #region private static void OnUnitTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        private static void OnUnitTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;
            ctrl.OnUnitTypeChanged((UnitType)e.OldValue, (UnitType)e.NewValue);
        }

        #endregion

        #region private void OnUnitTypeChanged(UnitType oldValue, UnitType newValue)

        private void OnUnitTypeChanged(UnitType oldValue, UnitType newValue)
        {
            UpdateTextValue();
        }

        #endregion

        #endregion

        #region These members support the public exposure of the NumberFormat dependency property.

        #region public NumberFormat NumberFormat
        /// <summary>
        /// Only read by the Auto branch, where it is passed to NumberFormatting.FormatNumber
        /// together with the control's IETF language tag.
        /// </summary>
        public NumberFormat NumberFormat
        {
            get
            {
                return (NumberFormat)GetValue(NumberFormatProperty);
            }
            set
            {
                SetValue(NumberFormatProperty, value);
            }
        }
        #endregion

        #region public static readonly DependencyProperty NumberFormatProperty

        public static readonly DependencyProperty NumberFormatProperty;

        #endregion

        #region private static void OnNumberFormatChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        private static void OnNumberFormatChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;

            // The instance handler, and so the reformat, runs only when both the old and the new
            // value are non-null.
            if (e.OldValue != null && e.NewValue != null)
            {
                ctrl.OnNumberFormatChanged((NumberFormat)e.OldValue, (NumberFormat)e.NewValue);
            }
        }

        #endregion

        #region private void OnNumberFormatChanged(NumberFormat oldValue, NumberFormat newValue)

        private void OnNumberFormatChanged(NumberFormat oldValue, NumberFormat newValue)
        {
            UpdateTextValue();
        }

        #endregion

        #endregion

        #region These members support the public exposure of the FormatLong dependency property.

        #region public string FormatLong
        /// <summary>
        /// A composite format string used only when FormatType is Long. Its {0} placeholder
        /// receives the unscaled double, for example "{0:N0}" with 1234567 gives "1,234,567" under
        /// an English culture. A null pattern is treated as empty, which yields empty Text.
        /// </summary>
        public string FormatLong
        {
            get
            {
                return (string)GetValue(FormatLongProperty);
            }
            set
            {
                SetValue(FormatLongProperty, value);
            }
        }
        #endregion

        #region public static readonly DependencyProperty FormatLongProperty

        public static readonly DependencyProperty FormatLongProperty;

        #endregion

        #region private static void OnFormatLongChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        private static void OnFormatLongChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;
            ctrl.OnFormatLongChanged((string)e.OldValue, (string)e.NewValue);
        }

        #endregion

        #region private void OnFormatLongChanged(string oldValue, string newValue)

        private void OnFormatLongChanged(string oldValue, string newValue)
        {
            UpdateTextValue();
        }

        #endregion

        #endregion

        #region These members support the public exposure of the FormatShort dependency property.

        #region public string FormatShort
        /// <summary>
        /// A composite format string used only when FormatType is Short. It is applied to the value
        /// after division by the scale factor, and the unit suffix is appended after the formatted
        /// result. An empty or null pattern makes Text empty.
        /// </summary>
        public string FormatShort
        {
            get
            {
                return (string)GetValue(FormatShortProperty);
            }
            set
            {
                SetValue(FormatShortProperty, value);
            }
        }
        #endregion

        #region public static readonly DependencyProperty FormatShortProperty

        public static readonly DependencyProperty FormatShortProperty;

        #endregion

        #region private static void OnFormatShortChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        private static void OnFormatShortChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;
            ctrl.OnFormatShortChanged((string)e.OldValue, (string)e.NewValue);
        }

        #endregion

        #region private void OnFormatShortChanged(string oldValue, string newValue)

        private void OnFormatShortChanged(string oldValue, string newValue)
        {
            UpdateTextValue();
        }

        #endregion

        #endregion

        #region These members support the public exposure of the Value dependency property.

        #region public object Value
        public object Value
        {
            get
            {
                return GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
        #endregion

        #region public static readonly DependencyProperty ValueProperty

        public static readonly DependencyProperty ValueProperty;

        #endregion

        #region private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;
            ctrl.OnValueChanged(e.OldValue, e.NewValue);
        }

        #endregion

        #region private void OnValueChanged(object oldValue, object newValue)

        private void OnValueChanged(object oldValue, object newValue)
        {
            UpdateTextValue();
        }

        #endregion

        #endregion

        #region These members support the public exposure of the Text dependency property.

        #region public string Text
        /// <summary>
        /// The setter is private, so callers read the formatted result here or through
        /// GetFormattedString but cannot assign it.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            private set
            {
                SetValue(TextProperty, value);
            }
        }
        #endregion

        public static readonly DependencyProperty TextProperty;

        /// <summary>
        /// The single entry point used by every formatting property callback; it forwards directly
        /// to UpdateTextValueActual, which does the actual formatting.
        /// </summary>
        private void UpdateTextValue()
        {
            UpdateTextValueActual();
        }

        private void UpdateTextValueActual()
        {

            double value = 0;
            try
            {
                value = Convert.ToDouble(Value);

            }
            catch
            {
            }
            // The result always lands in Text. Each branch either formats the converted number or
            // sets Text to empty, so stale text from an earlier mode never remains.
            switch (this.FormatType)
            {
                case ComponentArt.Win.DataVisualization.Common.FormatType.Auto:
                    // Auto mode ignores FormatLong, FormatShort and UnitType; formatting depends
                    // only on NumberFormat and the Language property's culture tag.
                    this.Text = NumberFormatting.FormatNumber(value, NumberFormat, Language.IetfLanguageTag);
                    break;
                case ComponentArt.Win.DataVisualization.Common.FormatType.Long:
                    // string.Format here uses the current thread culture, not the control's
                    // Language, which only the Auto branch consults.
                    this.Text = string.Format(FormatLong ?? string.Empty, value);
                    break;
                case ComponentArt.Win.DataVisualization.Common.FormatType.Short:
                    string formatShort = FormatShort;
                    // Without a pattern there is nothing to format the scaled number with, so
                    // Short mode produces empty Text.
                    if (!string.IsNullOrEmpty(formatShort))
                    {
                        // The result array holds the divisor, the short suffix and the long
                        // suffix. For example, 2500000 selects 1000000, "M" and "Million".
                        object[] scaleFactor = ComputeScaleFactor(value);
                        string units = string.Empty;
                        if (UnitType == UnitType.Long)
                            units = (string)scaleFactor[2];
                        else if (UnitType == UnitType.Short)
                            units = (string)scaleFactor[1];
                        // Tracing 2500000 with FormatShort "{0:0.0}" and UnitType.Short: 2500000 /
                        // 1000000 gives 2.5, which formats as "2.5", then "M" is appended for
                        // "2.5M". The cast unboxes the int stored by ComputeScaleFactor, and since
                        // value is double the division keeps the fraction.
                        this.Text = string.Format(formatShort, value / (int)scaleFactor[0]) + units;
                    }
                    else
                    {
                        this.Text = string.Empty;
                    }
                    break;
                default:
                    // Reached only for FormatType values outside Auto, Long and Short.
                    this.Text = string.Empty;
                    break;
            }

        }

        /// <summary>
        /// Formats an arbitrary value by assigning it to this control's Value, so the control's
        /// displayed Text changes as a side effect. Setting the value already reformats through
        /// OnValueChanged when the value differs. The explicit call also covers an equal value,
        /// which raises no change callback, so the returned Text always reflects the current
        /// settings.
        /// </summary>
        public string GetFormattedString(object value)
        {
            Value =  value ;
            UpdateTextValueActual();
            return Text;
        }

        /// <summary>
        /// Chooses the largest unit whose threshold the absolute value reaches, testing billions
        /// first so that 1.5e9 gets "B" rather than "M". Using Math.Abs makes negatives scale the
        /// same way, so -2500000 becomes -2.5 with "M". Exactly 1000 already counts as thousands,
        /// giving 1 and "K". Values under 1000 get divisor 1 and empty suffixes, so they print
        /// unscaled.
        /// </summary>
        private object[] ComputeScaleFactor(double value)
        {
            object[] result = new object[3];

            if (Math.Abs(value) >= 1000000000.0)
            {
                result[0] = 1000000000;
                result[1] = "B";
                result[2] = "Billion";
            }
            else if (Math.Abs(value) >= 1000000.0)
            {
                result[0] = 1000000;
                result[1] = "M";
                result[2] = "Million";
            }
            else if (Math.Abs(value) >= 1000.0)
            {
                result[0] = 1000;
                result[1] = "K";
                result[2] = "Thousand";
            }
            else
            {
                result[0] = 1;
                result[1] = "";
                result[2] = "";
            }

            return result;
        }

       #endregion

        #region These members support the public exposure of the LineHeight dependency property.

        #region public double LineHeight
        public double LineHeight
        {
            get
            {
                return (double)GetValue(LineHeightProperty);
            }
            set
            {
                SetValue(LineHeightProperty, value);
            }
        }
        #endregion

        #region public static readonly DependencyProperty LineHeightProperty

        /// <summary>
        /// The backing store for LineHeight; its default is 0.0, and changing it never triggers
        /// formatting.
        /// </summary>
        public static readonly DependencyProperty LineHeightProperty;

        #endregion

        #region private static void OnLineHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        private static void OnLineHeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;
            ctrl.OnLineHeightChanged((double)e.OldValue, (double)e.NewValue);
        }

        #endregion

        #region private void OnLineHeightChanged(double oldValue, double newValue)

        private void OnLineHeightChanged(double oldValue, double newValue)
        {
        }

        #endregion

        #endregion

        #region These members support the public exposure of the LineStackingStrategy dependency property.

        #region public LineStackingStrategy LineStackingStrategy
        public LineStackingStrategy LineStackingStrategy
        {
            get
            {
                return (LineStackingStrategy)GetValue(LineStackingStrategyProperty);
            }
            set
            {
                SetValue(LineStackingStrategyProperty, value);
            }
        }
        #endregion

        #region public static readonly DependencyProperty LineStackingStrategyProperty

        /// <summary>
        /// The backing store for LineStackingStrategy; its default is MaxHeight, and changing it
        /// never triggers formatting.
        /// </summary>
        public static readonly DependencyProperty LineStackingStrategyProperty;

        #endregion

        #region private static void OnLineStackingStrategyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        private static void OnLineStackingStrategyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;
            ctrl.OnLineStackingStrategyChanged((LineStackingStrategy)e.OldValue, (LineStackingStrategy)e.NewValue);
        }

        #endregion

        #region private void OnLineStackingStrategyChanged(LineStackingStrategy oldValue, LineStackingStrategy newValue)

        private void OnLineStackingStrategyChanged(LineStackingStrategy oldValue, LineStackingStrategy newValue)
        {
        }

        #endregion

        #endregion

        #region These members support the public exposure of the TextAlignment dependency property.

        #region public TextAlignment TextAlignment
        public TextAlignment TextAlignment
        {
            get
            {
                return (TextAlignment)GetValue(TextAlignmentProperty);
            }
            set
            {
                SetValue(TextAlignmentProperty, value);
            }
        }
        #endregion

        #region public static readonly DependencyProperty TextAlignmentProperty

        /// <summary>
        /// The backing store for TextAlignment; its default is Left, and changing it never triggers
        /// formatting.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty;

        #endregion

        #region private static void OnTextAlignmentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        private static void OnTextAlignmentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;
            ctrl.OnTextAlignmentChanged((TextAlignment)e.OldValue, (TextAlignment)e.NewValue);
        }

        #endregion

        #region private void OnTextAlignmentChanged(TextAlignment oldValue, TextAlignment newValue)

        private void OnTextAlignmentChanged(TextAlignment oldValue, TextAlignment newValue)
        {
        }

        #endregion

        #endregion

        #region These members support the public exposure of the Theme dependency property.
        #region public String Theme

        public String Theme
        {
            get { return (String)this.GetValue(ThemeProperty); }
            set { this.SetValue(ThemeProperty, value); }
        }

        #endregion

        #region public static readonly DependencyProperty ThemeProperty
        /// <summary>
        /// The backing store for the public Theme property.
        /// </summary>
        public static readonly DependencyProperty ThemeProperty;
        #endregion

        #region private static void OnThemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)

        private static void OnThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;
            ctrl.OnThemeChanged((string)e.OldValue, (string)e.NewValue);
        }

        #endregion

        #region private void OnThemeChanged(string oldValue, string newValue)

        /// <summary>
        /// Before Loaded, the new theme is only stored; FormattedNumber_Loaded applies it later
        /// through UpdateTheme.
        /// </summary>
        private void OnThemeChanged(string oldValue, string newValue)
        {
            if (isLoaded)
            {
                Theming.UpdateTheme(this);
            }
        }
        #endregion
        #endregion

        #region These members support the public exposure of the EffectiveTheme dependency property.

        #region public String EffectiveTheme

        public String EffectiveTheme
        {
            get { return (String)this.GetValue(EffectiveThemeProperty); }
            set { this.SetValue(EffectiveThemeProperty, value); }
        }
        #endregion
        #region public static readonly DependencyProperty EffectiveThemeProperty
        /// <summary>
        /// Defines the EffectiveTheme dependency property.
        /// </summary>
        public static readonly DependencyProperty EffectiveThemeProperty;
        #endregion

        #region private static void OnEffectiveThemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)

        private static void OnEffectiveThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;
            ctrl.OnEffectiveThemeChanged((string)e.OldValue, (string)e.NewValue);
        }

        #endregion

        #region private void OnEffectiveThemeChanged(string oldValue, string newValue)

        private void OnEffectiveThemeChanged(string oldValue, string newValue)
        {
            // NOT USED
        }
        #endregion
        #endregion

        #region These members support the public exposure of the ThemeVariant dependency property.

        #region public ThemeVariant ThemeVariant

        public ThemeVariant ThemeVariant
        {
            get { return (ThemeVariant)this.GetValue(ThemeVariantProperty); }
            set { this.SetValue(ThemeVariantProperty, value); }
        }

        #endregion

        #region public static readonly DependencyProperty ThemeVariantProperty
        /// <summary>
        /// The backing store for the public ThemeVariant property.
        /// </summary>
        public static readonly DependencyProperty ThemeVariantProperty;
        #endregion

        #region private static void OnThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        private static void OnThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;
            ctrl.OnThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }

        #endregion

        #region private void OnThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)

        /// <summary>
        /// Uses the same deferral as OnThemeChanged: the variant is applied now if the control is
        /// loaded, otherwise at Loaded.
        /// </summary>
        private void OnThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {
            if (isLoaded)
            {
                Theming.UpdateTheme(this);
            }
        }
        #endregion
        #endregion

        #region These members support the public exposure of the EffectiveThemeVariant dependency property.

        #region public ThemeVariant EffectiveThemeVariant

        public ThemeVariant EffectiveThemeVariant
        {
            get { return (ThemeVariant)this.GetValue(EffectiveThemeVariantProperty); }
            set { this.SetValue(EffectiveThemeVariantProperty, value); }
        }
        #endregion
        #region public static readonly DependencyProperty EffectiveThemeVariantProperty
        /// <summary>
        /// Defines the EffectiveThemeVariant dependency property.
        /// </summary>
        public static readonly DependencyProperty EffectiveThemeVariantProperty;
        #endregion

        #region private static void OnEffectiveThemeVariantChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)

        private static void OnEffectiveThemeVariantChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;
            ctrl.OnEffectiveThemeVariantChanged((ThemeVariant)e.OldValue, (ThemeVariant)e.NewValue);
        }

        #endregion

        #region private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)

        private void OnEffectiveThemeVariantChanged(ThemeVariant oldValue, ThemeVariant newValue)
        {
            // NOT USED
        }
        #endregion
        #endregion

        #region These members support the public exposure of the Palette dependency property.

        #region public Palette Palette

        public Palette Palette
        {
            get { return (Palette)this.GetValue(PaletteProperty); }
            set { this.SetValue(PaletteProperty, value); }
        }

        #endregion

        #region public static readonly DependencyProperty PaletteProperty
        /// <summary>
        /// The backing store for the public Palette property.
        /// </summary>
        public static readonly DependencyProperty PaletteProperty;
        #endregion

        #region private static void OnPaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        private static void OnPaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;
            ctrl.OnPaletteChanged((Palette)e.OldValue, (Palette)e.NewValue);
        }

        #endregion

        #region private void OnPaletteChanged(Palette oldValue, Palette newValue)

        /// <summary>
        /// Unlike the theme callbacks, this runs without the isLoaded check, so a palette set
        /// before loading is resolved at once and resolved again in FormattedNumber_Loaded.
        /// </summary>
        private void OnPaletteChanged(Palette oldValue, Palette newValue)
        {

            //  We want our effective palette to update whenever our
            //  own palette is changed
            ComponentArt.Win.DataVisualization.Palette.UpdateEffectivePalette(this);
        }
        #endregion
        #endregion

        #region These members support the public exposure of the EffectivePalette dependency property.

        #region public Palette EffectivePalette

        public Palette EffectivePalette
        {
            get { return (Palette)this.GetValue(EffectivePaletteProperty); }
            set { this.SetValue(EffectivePaletteProperty, value); }
        }
        #endregion

        #region public static readonly DependencyProperty EffectivePaletteProperty
        /// <summary>
        /// Defines the EffectivePalette dependency property.
        /// </summary>
        public static readonly DependencyProperty EffectivePaletteProperty;
        #endregion

        #region private static void OnEffectivePaletteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)

        private static void OnEffectivePaletteChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FormattedNumber ctrl = (FormattedNumber)o;
            ctrl.OnEffectivePaletteChanged((Palette)e.OldValue, (Palette)e.NewValue);
        }

        #endregion

        #region private void OnEffectivePaletteChanged(Palette oldValue, Palette newValue)

        private void OnEffectivePaletteChanged(Palette oldValue, Palette newValue)
        {
        }
        #endregion
        #endregion
    }
}
