/*
 * Chooses a fill colour for a map item from its bound value by trying three modes in order. The
 * first scales the alpha of MaxColor across the range of values seen so far. The second matches
 * the Colors table against a target or against the value itself. The last falls back to the
 * layer's default bubble fill colour. The range mode keeps state in this rule: MinValue and
 * MaxValue widen only on calls with bAffectsRange set, and they restart when the layer's
 * ItemsSource reference changes. Changing MaxColor or ValueOrientation, or raising the maximum,
 * fires RuleChanged so the layer can recolour all its items.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Mapping
{
	#region MapLayerFillRule

    /// <summary>
    /// Specifies how polygons and symbols (including bubbles) in a MapLayer can be filled with either fill color
    /// and/or based on some data-bound value if the data objects have bound item controls.
    /// </summary>
    public class MapLayerFillRule : MapLayerRule
    {
		#region Member Variables
        /// <summary>
        /// Both bounds start inverted, so the first value seen with bAffectsRange becomes both the
        /// maximum and the minimum. For example, values 10 then 5
        /// leave max 10 and min 5.
        /// </summary>
        double _minValue = double.MaxValue;
        double _maxValue = double.MinValue;
		ValueOrientation _valueOrientation;
		/// <summary>
		/// Fully transparent by default, which keeps the range mode off until MaxColor gets a
		/// non-zero alpha.
		/// </summary>
		Color _maxColor = Color.FromArgb( 0, 0, 0, 0 );
		/// <summary>
		/// Reference to the ItemsSource the current range was gathered from.
		/// </summary>
		object _lastSource;
		double _opacity = 1.0;
		#endregion

		#region Constructor
		
		public MapLayerFillRule()
		{
		}
		
		#endregion

		#region Public Properties
		/// <summary>
		/// Specifies the length of a delay between the time that each polygon or symbol begins to fade
		/// in.
		/// </summary>
		public int AnimationStaggerDelay
		{
			get;
			set;
		}
		
		/// <summary>
		/// Specifies the length of the fade-in effect when new items for this layer are created.
		/// </summary>
		/// <remarks>
		/// This property specifies the length, in milliseconds, that a polygon or symbol will fade
		/// in after being created. By default, it is 0, so that polygons and symbols will simply
		/// appear at their final opacities.
		/// </remarks>
		public int AnimationDuration
		{
			get;
			set;
		}
		
		/// <summary>
		/// Returns a collection of colors to use to fill items in the layer that are data-bound
		/// to the value property of layer data items. The collection is used only when the
		/// MaxColor property is fully transparent. If this property is null or empty, the
		/// layer's default bubble fill color is used.
		/// </summary>
		/// <remarks>
		/// By default, the color chosen is that of the last mapping whose value does not exceed
		/// the item's value. If the collection's InterpolationMode property is set to Linear,
		/// colors in between mappings are interpolated linearly.
		/// </remarks>
		/// <example>
		/// <code>
		/// &lt;map:MapLayerFillRule&gt;
		///     &lt;map:MapLayerFillRule.Colors&gt;
		///         &lt;map:ValueColorMappings InterpolationMode="Linear"&gt;
		///             &lt;map:ValueColorMapping Value="0" Color="#FFFFFFFF"/&gt;
		///             &lt;map:ValueColorMapping Value="100" Color="#FF007F00"/&gt;
		///         &lt;/map:ValueColorMappings&gt;
		///     &lt;/map:MapLayerFillRule.Colors&gt;
		/// &lt;/map:MapLayerFillRule&gt;
		/// </code>
		/// </example>
        public ValueColorMappings Colors
        {
            get;
            set;
        }

        /// <summary>
        /// Determines whether items will be given a color from the layer's color palette.
        /// </summary>
        public bool ColorFromPalette
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies which end of the Colors collection is used for values that reach their
        /// target when no mapping has a non-zero value.
        /// </summary>
        public ValueOrientation ValueOrientation
        {
            get
            {
                return _valueOrientation;
            }
            set
            {
                // Only a real change raises RuleChanged, so assigning the same orientation again
                // costs no refresh.
                if (value != _valueOrientation)
                {
                    _valueOrientation = value;
                    InvokeRuleChanged();
                }
            }
        }

        /// <summary>
        /// Specifies the color to use for the maximum value when the item is data-bound.
        /// </summary>
        /// <remarks>
        /// Items that are bound to have a fill-color that represents their value will use the
        /// value of this property as the fill for the largest value, interpolating the alpha
        /// channel between that color and a fully transparent value.
        /// </remarks>
        public Color MaxColor
        {
            set
            {
                // As with ValueOrientation, assigning an equal colour raises nothing.
                if (value != _maxColor)
                {
                    _maxColor = value;
                    InvokeRuleChanged();
                }
            }
            get
            {
                return _maxColor;
            }
        }

        /// <summary>
        /// Returns the maximum value that this layer has seen for its values.
        /// </summary>
        public double MaxValue
        {
            get
            {
                return _maxValue;
            }
        }

        /// <summary>
        /// Returns the minimum value that this layer has seen for its values.
        /// </summary>
        public double MinValue
        {
            get
            {
                return _minValue;
            }
        }

        /// <summary>
        /// Specifies the property path to use to data-bind that item's target to.
        /// </summary>
        /// <remarks>
        /// When a target is available, the item's color is chosen by comparing its value
        /// with the target.
        /// </remarks>
		public System.Windows.Data.Binding TargetBinding
		{
			get;
			set;
		}

        /// <summary>
        /// Specifies an Opacity value from 0 to 1 on which to base the color of polygons created by this rule.
        /// </summary>
        public double Opacity
        {
            get
            {
                return _opacity;
            }
            // Unlike MaxColor and ValueOrientation, setting Opacity raises no RuleChanged.
            set
            {
                _opacity = value;
            }
        }

		#endregion
		
		#region Methods
		
        /// <summary>
        /// Gets the current color for a given value based on the settings of the MaxColor
        /// property and the MaxValue and MinValue of this rule.
        /// </summary>
        /// <param name="layer">The layer the item belongs to.</param>
        /// <param name="value">The value to use.</param>
        /// <returns>A color based on the rule's settings.</returns>
        public Color GetColorForValue(MapLayer layer, double value)
        {
            // Passes no target and makes no range update, so the colour comes from the range
            // gathered so far or from the Colors table by value.
            return GetColorForValue(layer, value, null, false);
        }

        /// <summary>
        /// Gets the current color for a given value based on the settings of the MaxColor
        /// property and the MaxValue and MinValue of this rule.
        /// </summary>
        /// <param name="layer">The layer the item belongs to.</param>
        /// <param name="value">The value to use.</param>
        /// <param name="target">The target value of the data item.</param>
        /// <returns>A color based on the rule's settings.</returns>
        public Color GetColorForValue(MapLayer layer, double value, double target)
        {
            // The target is used only on the Colors path with two or more mappings. The range is
            // read but never changed.
            return GetColorForValue(layer, value, target, false);
        }

        /// <summary>
        /// Gets the current color for a given value based on the settings of the MaxColor
        /// property and the MaxValue and MinValue of this rule,
        /// optionally updating the MaxValue and MinValue along the way.
        /// </summary>
        /// <param name="layer">The layer the item belongs to.</param>
        /// <param name="value">The value to use.</param>
        /// <param name="target">The target value of the data item.</param>
        /// <param name="bAffectsRange">If true, modify the rule's MinValue and MaxValue properties to the new value.</param>
        /// <returns>A color based on the rule's settings.</returns>
        public Color GetColorForValue(MapLayer layer, double value, double? target, bool bAffectsRange)
        {
            // Any visible MaxColor selects the range mode, and Colors is then ignored. When
            // MaxColor is transparent and Colors is null or empty, the layer's default bubble fill
            // is returned.
            if (MaxColor.A > 0)
            {
                if (bAffectsRange)
                {
                    // A different ItemsSource object starts a fresh range, so values from an
                    // earlier data set do not stretch the scale.
                    if (layer.ItemsSource != _lastSource)
                    {
                        _minValue = double.MaxValue;
                        _maxValue = double.MinValue;
                        _lastSource = layer.ItemsSource;
                    }
                }
                // At or above the maximum the item gets the full MaxColor. With bAffectsRange a
                // larger value becomes the new maximum and RuleChanged fires, since every other
                // item's alpha depends on it.
                if (value >= _maxValue)
                {
                    if (bAffectsRange && value > _maxValue)
                    {
                        if (value < _minValue)
                            _minValue = value;
                        _maxValue = value;
                        InvokeRuleChanged();
                    }
                    return MaxColor;
                }
                else if (value < _minValue)
                {
                    // Below the minimum the item is fully transparent. With bAffectsRange the
                    // minimum moves down to the value, without raising RuleChanged.
                    if (bAffectsRange)
                        _minValue = value;

                    return Color.FromArgb(0, 0, 0, 0);
                }
                else
                {
                    // Inside the range the alpha scales linearly while RGB stays MaxColor's. With
                    // min 10, max 50 and value 30, nValue is 0.5 and alpha is (byte)127.5 = 127.
                    double nValue = (value - _minValue)/(_maxValue - _minValue);
                    return Color.FromArgb(
                                            (byte)(nValue * 255),
                                            MaxColor.R,
                                            MaxColor.G,
                                            MaxColor.B
                                            );
                }
            }
            else if(Colors != null && Colors.Count > 0)
            {
                // Reached with MaxColor transparent and at least one mapping. A single mapping
                // colours every item alike, whatever the value or target.
                if (Colors.Count == 1)
                {
                    return Colors[0].Color;
                }
                else
                {
                    // With a target, the item is judged by how its value compares with the target
                    // rather than by its place on the table.
                    if (target != null && target.HasValue)
                    {
						// If any mapping Value is non-zero, the Values are read as value-to-target
						// ratios.
						if (Colors.Any(cvm => cvm.Value != 0.0))
						{
							// Value 80 against target 100 gives ratio 0.8. A zero target gives
							// +infinity for a positive value and -infinity otherwise, so the ratio
							// passes every mapping or none.
							double? fRatio = (target != null && target.HasValue && target.Value != 0.0) ? (value / target) : (value > 0) ? double.PositiveInfinity : double.NegativeInfinity;
							Color result = Color.FromArgb(0, 0, 0, 0);

							// Keeps the colour of the last mapping, in collection order, that the
							// ratio reaches, so order matters. If none is reached the colour is
							// fully transparent. For example, 0 red and 0.9 green with ratio 0.8
							// give red.
							foreach (ValueColorMapping cvm in Colors)
							{
								if (fRatio >= cvm.Value)
									result = cvm.Color;
							}

							return result;
						}
						else
						{
							// All Values are zero, so only met-or-missed matters. Horizontal gives
							// the first colour to values at or above the target and the last
							// colour to values below it; any other orientation swaps the ends.
							if (ValueOrientation == ValueOrientation.Horizontal)
							{
								if (value >= target.Value)
									return Colors[0].Color;
								else
									return Colors[Colors.Count - 1].Color;
							}
							else
							{
								if (value >= target.Value)
									return Colors[Colors.Count - 1].Color;
								else
									return Colors[0].Color;
							}
						}
                    }
                    else
                    {
                        // Without a target, the value itself is placed on the table's Value axis.
                        if (Colors.InterpolationMode == ValueColorInterpolationMode.Linear)
                        {
                            ValueColorMapping prev = null;
                            ValueColorMapping next = null;

                            // Scans in collection order, so Values are expected to ascend. prev
                            // ends as the last mapping at or below the value, and next as the
                            // first mapping above it, where the scan stops.
                            foreach (ValueColorMapping cvm in Colors)
                            {
                                if (cvm.Value <= value)
                                    prev = cvm;

                                if (cvm.Value > value)
                                {
                                    next = cvm;
                                    break;
                                }
                            }

                            // Outside the table the nearest end colour is used unchanged; nothing
                            // is extrapolated.
                            if (prev == null)
                                return next.Color;
                            else if (next == null)
                                return prev.Color;
                            else
                            {
                                Color c1 = prev.Color;
                                // Each channel is blended by the value's fraction of the way
                                // between the two Values. With 0 white and 100 #FF007F00, value 50
                                // gives R (byte)127.5 = 127, G 255 - 128·0.5 = 191, B 127 and A
                                // 255.
                                return Color.FromArgb(
                                    (byte)(c1.A + (next.Color.A - prev.Color.A) * ((value - prev.Value) / (next.Value - prev.Value))),
                                    (byte)(prev.Color.R + (next.Color.R - prev.Color.R) * ((value - prev.Value) / (next.Value - prev.Value))),
                                    (byte)(prev.Color.G + (next.Color.G - prev.Color.G) * ((value - prev.Value) / (next.Value - prev.Value))),
                                    (byte)(prev.Color.B + (next.Color.B - prev.Color.B) * ((value - prev.Value) / (next.Value - prev.Value)))
                                    );
                            }
                        }
                        else
                        {
                            // Step mode starts from the first mapping, so a value below all Values
                            // still gets the first colour, then moves forward until a Value
                            // exceeds the value. With 0 white and 100 green, 99 gives white and
                            // 100 gives green.
                            ValueColorMapping chosenCVM = Colors[0];

                            foreach (ValueColorMapping cvm in Colors)
                            {
                                if (cvm.Value > value)
                                    break;

                                chosenCVM = cvm;
                            }

                            return chosenCVM.Color;
                        }
                    }
                }
            }
            else
                return layer.GetDefaultBubbleFillColor();
        }
		#endregion
    }
    #endregion
}
