/*
 * Builds the visual for one cell of a chart legend entry. A LegendItemCell's Visual property
 * checks three sources in order. Explicit Content comes first. Next is an element loaded from
 * DataTemplate, given the owning LegendItem's DataContext. Last is a built-in shape picked by the
 * CellType string and sized by ScaleX and ScaleY. The built-in shapes set no data directly; they
 * bind by name to LegendItemBrush, LegendItemText, LegendMarkerFill or MarkerStyleName on whatever
 * DataContext they inherit. MarkerStyleConverter turns a style name string into a Style taken from
 * Marker.PredefinedStyles.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ComponentArt.Silverlight.Visualization.Charting
{
	/// <summary>
	/// Adds no members; add, remove and replace notifications come from ObservableCollection.
	/// </summary>
	public class LegendItemCollection : System.Collections.ObjectModel.ObservableCollection<LegendItem>
	{
	}

	/// <summary>
	/// Lets a XAML child element of a LegendItemCell become its Content without a property element.
	/// </summary>
	[System.Windows.Markup.ContentProperty("Content")]
	public class LegendItemCell : System.Windows.DependencyObject
	{
        public LegendItemCell()
        {
            // Scales start at 1, so built-in shapes keep their base sizes (for example a FullColor
            // rectangle of 16 by 12) until other code changes them.
            ScaleX = 1;
            ScaleY = 1;
        }

        /// <summary>
        /// Read only on the DataTemplate path of Visual, so it has to be set before Visual is read
        /// when a template is used.
        /// </summary>
        internal LegendItem OwnerLegendItem { get; set; }

		#region DataTemplate Property

		/// <summary>
		/// The change callback does nothing with the new template; a new DataTemplate takes effect
		/// only the next time Visual is read.
		/// </summary>
		public static readonly System.Windows.DependencyProperty DataTemplateProperty = System.Windows.DependencyProperty.Register("DataTemplate", typeof(System.Windows.DataTemplate), typeof(LegendItemCell), new System.Windows.PropertyMetadata(OnDataTemplateChanged));

		public System.Windows.DataTemplate DataTemplate
		{
			get { return (System.Windows.DataTemplate)GetValue(DataTemplateProperty); }
			set { SetValue(DataTemplateProperty, value); }
		}

		private static void OnDataTemplateChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			var cell = ((LegendItemCell)o);
        }

		#endregion

        #region Content
        /// <summary>
        /// Gets or sets the custom content for the LegendItemCell.
        /// </summary>
        public System.Windows.FrameworkElement Content { get; set; }
        #endregion Content

        /// <summary>
        /// Multipliers for the FullColor, Line, Area, Bubble and Marker shapes; the default color,
        /// default text and Border shapes ignore them.
        /// </summary>
        internal double ScaleX { get; set; }
        internal double ScaleY { get; set; }

        /// <summary>
        /// Content wins even when DataTemplate or CellType is also set, and the same Content
        /// instance is returned on every read. The template and CellType paths build a new element
        /// on each read.
        /// </summary>
        internal System.Windows.FrameworkElement Visual
        {
            get
            {
                if (Content != null)
                {
                    return Content;
                }
                else if (DataTemplate != null)
                {
                    // LoadContent creates a fresh element tree from the template; a root that is
                    // not a FrameworkElement becomes null through the as cast and leads to the
                    // exception below.
                    var templateContent = DataTemplate.LoadContent() as System.Windows.FrameworkElement;
                    if (templateContent == null)
                    {
                        throw new Exception("LegendItemCellTemplate does not define a FrameworkElement.");
                    }

                    // Gives the template's bindings the legend item's data to resolve against.
                    templateContent.DataContext = OwnerLegendItem.DataContext;

                    return templateContent;
                }
                else
                {
                    // Creates the legend cell by type.
                    return VisualByCellType();
                }
            }
        }

        /// <summary>
        /// Compared by exact, case-sensitive string equality in VisualByCellType; an unmatched or
        /// null value makes Visual return null.
        /// </summary>
        internal string CellType { get; set; }

        /// <summary>
        /// A fixed 16 by 16 square with a margin of 4 on every side, so it takes 24 by 24 whatever
        /// the scale.
        /// </summary>
        internal static System.Windows.FrameworkElement LegendDefaultColorElement()
        {
            var color = new System.Windows.Shapes.Rectangle();
            color.Width = 16;
            color.Height = 16;
            color.Margin = new Thickness(4);

            var bindingColor = new System.Windows.Data.Binding("LegendItemBrush");
            color.SetBinding(Rectangle.FillProperty, bindingColor);

            return color;
        }

        /// <summary>
        /// Text comes only from the LegendItemText binding on the inherited DataContext.
        /// </summary>
        internal static System.Windows.FrameworkElement LegendDefaultTextElement()
        {
            var text = new System.Windows.Controls.TextBlock();
            text.FontSize = 10;
            text.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            text.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            text.TextAlignment = System.Windows.TextAlignment.Center;

            var bindingText = new System.Windows.Data.Binding("LegendItemText");
            text.SetBinding(TextBlock.TextProperty, bindingText);

            return text;
        }

        /// <summary>
        /// Only an outline, with no fill and no binding, so it looks the same for every item: a
        /// half-transparent gray stroke (alpha 128) on a 16 by 14 rounded box.
        /// </summary>
        internal static System.Windows.FrameworkElement BorderElement()
        {
            var border = new System.Windows.Shapes.Rectangle();
            border.Width = 16;
            border.Height = 14;
            border.RadiusX = 2;
            border.RadiusY = 2;
            border.Margin = new Thickness(4, 0, 4, 0);
            border.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 128, 128, 128));
            border.StrokeThickness = 1;

            return border;
        }

        /// <summary>
        /// Example: with scaleX 2 and scaleY 0.5 the rectangle is 32 wide and 6 high, with left and
        /// right margins of 8.
        /// </summary>
        internal static System.Windows.FrameworkElement FullColorElement(double scaleX, double scaleY)
        {
            var color = new System.Windows.Shapes.Rectangle();
            color.Width = 16 * scaleX;
            color.Height = 12 * scaleY;
            color.RadiusX = 2 * scaleX;
            color.RadiusY = 2 * scaleX;
            color.Margin = new Thickness(4 * scaleX, 0, 4 * scaleX, 0);
            
            var bindingColor = new System.Windows.Data.Binding("LegendItemBrush");
            color.SetBinding(Rectangle.FillProperty, bindingColor);

            return color;
        }

        /// <summary>
        /// The Grid holds the cell at the same 16 by 14 base box as the other scaled shapes. Inside
        /// it, a 4-high bar centred vertically reads as a thin line.
        /// </summary>
        internal static System.Windows.FrameworkElement LineElement(double scaleX, double scaleY)
        {
            var container = new Grid();
            container.Margin = new Thickness(4 * scaleX, 0, 4 * scaleX, 0);
            container.Width = 16 * scaleX;
            container.Height = 14 * scaleY;

            var line = new System.Windows.Shapes.Rectangle();
            line.Width = 16 * scaleX;
            line.Height = 4 * scaleY;
            line.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            var bindingColor = new System.Windows.Data.Binding("LegendItemBrush");
            line.SetBinding(Rectangle.FillProperty, bindingColor);

            container.Children.Add(line);

            return container;
        }

        /// <summary>
        /// The same 16 by 14 box as the line cell. Here a 7-high bar aligned to the bottom fills
        /// the lower half of the box.
        /// </summary>
        internal static System.Windows.FrameworkElement AreaElement(double scaleX, double scaleY)
        {
            var container = new Grid();
            container.Margin = new Thickness(4 * scaleX, 0, 4 * scaleX, 0);
            container.Width = 16 * scaleX;
            container.Height = 14 * scaleY;

            var line = new System.Windows.Shapes.Rectangle();
            line.Width = 16 * scaleX;
            line.Height = 7 * scaleY;
            line.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;

            var bindingColor = new System.Windows.Data.Binding("LegendItemBrush");
            line.SetBinding(Rectangle.FillProperty, bindingColor);

            container.Children.Add(line);

            return container;
        }

        internal static System.Windows.FrameworkElement BubbleElement(double scaleX, double scaleY)
        {
            var container = new Grid();
            container.Margin = new Thickness(4 * scaleX, 0, 4 * scaleX, 0);
            container.Width = 16 * scaleX;
            container.Height = 14 * scaleY;

            var bubble = new System.Windows.Shapes.Ellipse();
            // Using the smaller scale keeps the bubble round. For example, scaleX 2 and scaleY 1
            // give a 12 by 12 circle centred in a 32 by 14 box.
            var scale = Math.Min(scaleX, scaleY);
            bubble.Width = 12 * scale;
            bubble.Height = 12 * scale;
            bubble.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            bubble.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

            var bindingColor = new System.Windows.Data.Binding("LegendItemBrush");
            bubble.SetBinding(Ellipse.FillProperty, bindingColor);

            container.Children.Add(bubble);

            return container;
        }

        internal static System.Windows.FrameworkElement MarkerElement(double scaleX, double scaleY)
        {
            var container = new Grid();
            
            var marker = new Marker();
            // The smaller scale keeps the marker square: 10 by 10 at scale 1, or 5 by 5 when
            // either scale is 0.5.
            var scale = Math.Min(scaleX, scaleY);
            marker.Width = 10 * scale;
            marker.Height = marker.Width;

            var fill = new System.Windows.Data.Binding("LegendMarkerFill");
            marker.SetBinding(Marker.FillProperty, fill);

            var markerStyle = new System.Windows.Data.Binding("MarkerStyleName");
            marker.SetBinding(Marker.StyleNameProperty, markerStyle);

            // Moves the marker right and down by half its width, for example by 5 at scale 1.
            // Unlike the other scaled shapes, its container gets no fixed size or margin.
            var transform = new System.Windows.Media.TranslateTransform();
            transform.X = marker.Width / 2;
            transform.Y = marker.Width / 2;
            marker.RenderTransform = transform;

            container.Children.Add(marker);

            return container;
        }

        /// <summary>
        /// Checks run in order and the first match builds a new element. A CellType that matches
        /// none returns null, which Visual passes on unchanged.
        /// </summary>
        internal System.Windows.FrameworkElement VisualByCellType()
        {
            if (CellType == "LegendDefaultColorCell") return LegendDefaultColorElement();
            if (CellType == "LegendDefaultTextCell") return LegendDefaultTextElement();
            if (CellType == "Border") return BorderElement();
            if (CellType == "FullColor") return FullColorElement(ScaleX, ScaleY);
            if (CellType == "Line") return LineElement(ScaleX, ScaleY);
            if (CellType == "Area") return AreaElement(ScaleX, ScaleY);
            if (CellType == "Bubble") return BubbleElement(ScaleX, ScaleY);
            if (CellType == "Marker") return MarkerElement(ScaleX, ScaleY);

            return null;
        }
	}

    public class LegendItemCellCollection : System.Collections.ObjectModel.ObservableCollection<LegendItemCell>
    {
    }

	public class LegendItemCellTemplate : System.Windows.DataTemplate
	{

	}

	public class LegendItemCellTemplateCollection : System.Collections.ObjectModel.Collection<LegendItemCellTemplate>
	{
	}

	/// <summary>
	/// Lets a string, for example in XAML, supply a Style by naming one of the predefined marker
	/// styles.
	/// </summary>
	public class MarkerStyleConverter : System.ComponentModel.TypeConverter
	{
		public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType)
		{
			// Strings are accepted here; every other source type is left to the base converter's
			// answer.
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}
		public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value.GetType() == typeof(string))
			{
				// The as cast turns any lookup result that is not a Style into null, which then
				// raises an ArgumentException naming the requested style.
				var style = Marker.PredefinedStyles()[(string)value] as System.Windows.Style;
				if (style == null) throw new System.ArgumentException("MarkerStyle '" + (string)value + "' doesn't exist.");
				
				return style;
			}
			else
			{
				// Any non-string value is rejected here, with its type name in the message.
				throw new System.ArgumentException("Cannot convert to type 'MarkerStyle' from type '" + value.GetType().Name + "'.");
			}
		}
	}

}
