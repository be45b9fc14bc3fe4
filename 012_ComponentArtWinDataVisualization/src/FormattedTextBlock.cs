using System;
using System.Windows;
using System.Windows.Controls;

namespace ComponentArt.Win.DataVisualization.Charting
{

/// <summary>
/// Represents a read-only text block that displays only and entire String.
/// </summary>
public class FormattedTextBlock : Control
{

#region Constructor

    /// <summary>
    /// Creates a new instance of the FormattedTextBlock class
    /// </summary>
    public FormattedTextBlock()
    {
    }

    static FormattedTextBlock()
    {
        // Points DefaultStyleKey at this type so the theme style for FormattedTextBlock supplies
        // the template instead of the Control style. Update relies on that template holding a
        // TextBlock part named "TextBlock".
        DefaultStyleKeyProperty.OverrideMetadata(typeof(FormattedTextBlock), new FrameworkPropertyMetadata(typeof(FormattedTextBlock)));
    }
#endregion

#region Properties

    /// <summary>
    /// Gets or sets the <see cref="Format"/> string used to format the value of a Value property into a Text
    /// property value.
    /// </summary>
    /// <remarks>
    /// <para>The name <see cref="Format"/> should remain consistent throughout the control set for simplicity. 
    /// This property is set to g by default.</para>
    /// </remarks>

    public string Format
    {
        get { return (string)GetValue(FormatProperty); }
        set { SetValue(FormatProperty, value); }
    }

    /// <summary>
    /// Represents the <see cref="Format"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty FormatProperty
        = DependencyProperty.Register("Format", typeof(string), typeof(FormattedTextBlock), new PropertyMetadata("g", OnFormatChanged));

    /// <summary>
    /// Each change callback funnels into Update, which copies every setting at once. Before the
    /// template is applied Update does nothing, and OnApplyTemplate catches up.
    /// </summary>
    private static void OnFormatChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        FormattedTextBlock ftb = (FormattedTextBlock)o;
        ftb.Update();
    }


    /// <summary>
    /// Gets or sets the TextAlignment dependency property.
    /// </summary>
    public TextAlignment TextAlignment
    {
        get { return (TextAlignment)GetValue(TextAlignmentProperty); }
        set { SetValue(TextAlignmentProperty, value); }
    }

    /// <summary>
    /// Represents the <see cref="TextAlignment"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty TextAlignmentProperty
        = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(FormattedTextBlock), new PropertyMetadata(OnTextAlignmentChanged));

    private static void OnTextAlignmentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        FormattedTextBlock ftb = (FormattedTextBlock)o;
        ftb.Update();
    }
    
    /// <summary>
    /// Gets or sets the <see cref="Value"/> property of the FormattedTextBlock.
    /// </summary>

    public object Value
    {
        get { return GetValue(ValueProperty); }
        set { SetValue(ValueProperty, value); }
    }

    /// <summary>
    /// Represents the <see cref="Value"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(object), typeof(FormattedTextBlock), new PropertyMetadata(OnValueChanged));

    private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        FormattedTextBlock ftb = (FormattedTextBlock)o;
        ftb.Update();
    }


    /// <summary>
    /// Gets or sets the <see cref="Data"/> property of the FormattedTextBlock.
    /// </summary>

    public object Data
    {
        get { return GetValue(DataProperty); }
        set { SetValue(DataProperty, value); }
    }

    /// <summary>
    /// Represents the <see cref="Data"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register("Data", typeof(object), typeof(FormattedTextBlock), new PropertyMetadata(OnDataChanged));

    private static void OnDataChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        FormattedTextBlock ftb = (FormattedTextBlock)o;
        // Data does not render on its own. It is forwarded to Value, whose callback refreshes the
        // text. Setting Value directly leaves Data unchanged.
        ftb.Value = e.NewValue;
    }


    /// <summary>
    /// Gets or sets the <see cref="CornerRadius"/> property of the FormattedTextBlock.
    /// </summary>

    public CornerRadius CornerRadius
    {
        get { return (CornerRadius)GetValue(CornerRadiusProperty); }
        set { SetValue(CornerRadiusProperty, value); }
    }

    /// <summary>
    /// Represents the <see cref="CornerRadius"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(FormattedTextBlock), new PropertyMetadata(new CornerRadius(), OnCornerRadiusChanged));

    private static void OnCornerRadiusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
    }


    /// <summary>
    /// Gets or sets the FontFamily dependency property.
    /// </summary>
    public System.Windows.Media.FontFamily FontFamily
    {
        get { return (System.Windows.Media.FontFamily)GetValue(FontFamilyProperty); }
        set { SetValue(FontFamilyProperty, value); }
    }

    /// <summary>
    /// Represents the FontFamily dependency property.
    /// </summary>
    public static readonly DependencyProperty FontFamilyProperty
        = DependencyProperty.Register("FontFamily", typeof(System.Windows.Media.FontFamily), typeof(FormattedTextBlock), new PropertyMetadata(OnFontFamilyChanged));

    private static void OnFontFamilyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        FormattedTextBlock ftb = (FormattedTextBlock)o;
        ftb.Update();
    }


    /// <summary>
    /// Gets or sets the FontSize dependency property.
    /// </summary>
    public double FontSize
    {
        get { return (double)GetValue(FontSizeProperty); }
        set { SetValue(FontSizeProperty, value); }
    }

    /// <summary>
    /// Represents the FontSize dependency property.
    /// </summary>
    public static readonly DependencyProperty FontSizeProperty
        = DependencyProperty.Register("FontSize", typeof(double), typeof(FormattedTextBlock), new PropertyMetadata(10.0, OnFontSizeChanged));

    private static void OnFontSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        FormattedTextBlock ftb = (FormattedTextBlock)o;
        ftb.Update();
    }


    /// <summary>
    /// Gets or sets the FontStretch dependency property.
    /// </summary>
    public FontStretch FontStretch
    {
        get { return (FontStretch)GetValue(FontStretchProperty); }
        set { SetValue(FontStretchProperty, value); }
    }

    /// <summary>
    /// Represents the FontStretch dependency property.
    /// </summary>
    public static readonly DependencyProperty FontStretchProperty
        = DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(FormattedTextBlock), new PropertyMetadata(OnFontStretchChanged));

    private static void OnFontStretchChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        FormattedTextBlock ftb = (FormattedTextBlock)o;
        ftb.Update();
    }


    /// <summary>
    /// Gets or sets the FontStyle dependency property.
    /// </summary>
    public FontStyle FontStyle
    {
        get { return (FontStyle)GetValue(FontStyleProperty); }
        set { SetValue(FontStyleProperty, value); }
    }

    /// <summary>
    /// Represents the FontStyle dependency property.
    /// </summary>
    public static readonly DependencyProperty FontStyleProperty
        = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(FormattedTextBlock), new PropertyMetadata(OnFontStyleChanged));

    private static void OnFontStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        FormattedTextBlock ftb = (FormattedTextBlock)o;
        ftb.Update();
    }
    

    /// <summary>
    /// Gets or sets the FontWeight dependency property.
    /// </summary>
    public FontWeight FontWeight
    {
        get { return (FontWeight)GetValue(FontWeightProperty); }
        set { SetValue(FontWeightProperty, value); }
    }

    /// <summary>
    /// Represents the FontWeight dependency property.
    /// </summary>
    public static readonly DependencyProperty FontWeightProperty
        = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(FormattedTextBlock), new PropertyMetadata(OnFontWeightChanged));

    private static void OnFontWeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        FormattedTextBlock ftb = (FormattedTextBlock)o;
        ftb.Update();
    }
    

    /// <summary>
    /// Gets or sets the foreground dependency property.
    /// </summary>
    public System.Windows.Media.Brush Foreground
    {
        get { return (System.Windows.Media.Brush)GetValue(ForegroundProperty); }
        set { SetValue(ForegroundProperty, value); }
    }

    /// <summary>
    /// Represents the foreground dependency property.
    /// </summary>
    public static readonly DependencyProperty ForegroundProperty
        = DependencyProperty.Register("Foreground", typeof(System.Windows.Media.Brush), typeof(FormattedTextBlock), new PropertyMetadata(OnForegroundChanged));

    private static void OnForegroundChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        FormattedTextBlock ftb = (FormattedTextBlock)o;
        ftb.Update();
    }


    /// <summary>
    /// Gets or sets the <see cref="Padding"/> property of the FormattedTextBlock.
    /// </summary>

    public Thickness Padding
    {
        get { return (Thickness)GetValue(PaddingProperty); }
        set { SetValue(PaddingProperty, value); }
    }

    /// <summary>
    /// Represents the <see cref="Padding"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty PaddingProperty =
        DependencyProperty.Register("Padding", typeof(Thickness), typeof(FormattedTextBlock), new PropertyMetadata(OnPaddingChanged));

    private static void OnPaddingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        FormattedTextBlock ftb = (FormattedTextBlock)o;
        ftb.Update();
    }
    

    /// <summary>
    /// Gets or sets the <see cref="Margin"/> property of the FormattedTextBlock.
    /// </summary>

    public Thickness Margin
    {
        get { return (Thickness)GetValue(MarginProperty); }
        set { SetValue(MarginProperty, value); }
    }

    /// <summary>
    /// Represents the <see cref="Margin"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty MarginProperty =
        DependencyProperty.Register("Margin", typeof(Thickness), typeof(FormattedTextBlock), new PropertyMetadata(new Thickness(0.0), OnMarginChanged));

    private static void OnMarginChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        FormattedTextBlock ftb = (FormattedTextBlock)o;
        ftb.Update();
    }

#endregion    
    private TextBlock textBlock;
    
    /// <summary>
    /// Called when the Template's tree has been generated.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // The part must be named "TextBlock" and be a TextBlock. Anything else gives null, and
        // Update then copies nothing.
        textBlock = GetTemplateChild("TextBlock") as TextBlock;

        // Values set before the template existed went nowhere, so they are pushed to the inner
        // TextBlock now.
        Update();
    }

    private void Update()
    {
        if (textBlock != null)
        {
            textBlock.TextAlignment = TextAlignment;
            // A null FontFamily or Foreground is skipped, so the inner TextBlock keeps its current
            // or inherited value instead of receiving null.
            if (FontFamily != null)
                textBlock.FontFamily = FontFamily;
            textBlock.FontSize = FontSize;
            textBlock.FontStretch = FontStretch;
            textBlock.FontStyle = FontStyle;
            textBlock.FontWeight = FontWeight;            
            // This Margin belongs to the inner TextBlock inside the template, not to the layout of
            // this control.
            textBlock.Margin = Margin;
            if (Foreground != null)
                textBlock.Foreground = Foreground;
            textBlock.Padding = Padding;            
            // Text is rebuilt on every Update, so changing Format, Value or any copied setting
            // reformats the output.
            textBlock.Text = Text;
        }
    }


    /// <summary>
    /// Gets the text representation of the current <see cref="Value"/> and <see cref="Format"/> properties.
    /// </summary>
    public string Text
    {
        // Text is computed on each read and has no dependency property, so nothing raises a change
        // for it. The inner TextBlock receives it only through Update.
        get 
        {
            // A null Value renders as the literal word "null", not as an empty string.
            if (Value == null)
                return "null";
            // An empty Format falls back to plain conversion under the current culture. For
            // example, 0.5 gives "0.5" in en-US and "0,5" in de-DE.
            if (string.IsNullOrEmpty(Format))
                return Convert.ToString(Value, System.Globalization.CultureInfo.CurrentCulture);
            // Format is spliced into a composite item, so Format "N2" with Value 1234.5 gives
            // "1,234.50" under en-US. Braces inside Format change the item, and string.Format
            // throws FormatException if the result is malformed.
            return string.Format("{0:" + Format + "}", Value);
        }
    }
    

}
}
