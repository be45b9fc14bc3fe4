/*
 * Turns an item's bound value into a bubble or symbol size. When MaxSize is set, sizes scale
 * linearly from zero up to MaxSize against the largest value seen, which the rule tracks per
 * ItemsSource and announces through RuleChanged whenever it grows. Otherwise the size comes from
 * the Sizes table, stepped or interpolated, and is set to zero when it falls below MinSize.
 */
using System;
using ComponentArt.Win.DataVisualization;

namespace ComponentArt.Win.DataVisualization.Mapping
{
	#region MapLayerSizeRule

    /// <summary>
    /// Specifies how polygons and symbols (including bubbles) in a MapLayer can be sized either via custom code
    /// or based on some data-bound value if the data objects have bound item controls.
    /// </summary>
    public class MapLayerSizeRule : MapLayerRule
    {
		#region Member Variables
        /// <summary>
        /// Starts at double.MinValue so that the first value seen becomes the maximum.
        /// </summary>
        double _maxValue = double.MinValue;
		object _lastSource;
		#endregion

		#region Constructor
		
		public MapLayerSizeRule()
		{
		}
		
		#endregion

		#region Public Properties
		/// <summary>
		/// Specifies the length of a delay between the time that each polygon or symbol begins to
		/// grow to its size.
		/// </summary>
		public int AnimationStaggerDelay
		{
			get;
			set;
		}
		
		/// <summary>
		/// Specifies the length of the growth effect when new bubbles are created.
		/// </summary>
		/// <remarks>
		/// This property specifies the length, in milliseconds, that a bubble will grow
		/// to its correct size after being created. By default, it is 0, so that symbols will simply
		/// appear at their final size.
		/// </remarks>
		public int AnimationDuration
		{
			get;
			set;
		}

        /// <summary>
        /// Returns the maximum value that this layer has seen for its values.
        /// </summary>
        public double MaxValue
        {
            get { return _maxValue; }
        }

        /// <summary>
        /// Specifies the size of the bubbles when the item has the maximum value.
        /// Smaller values are scaled linearly between 0 and this size.
        /// </summary>
		/// <remarks>
		/// The value must be convertible to a double.
		/// </remarks>
        public object MaxSize
        {
            get;
            set;
        }
        
        /// <summary>
        /// Specifies the minimum size of bubbles when MaxSize is not set. If an item has a value
        /// that is determined to have a smaller size than this, its size is 0.
        /// </summary>
		/// <remarks>
		/// The value must be convertible to a double.
		/// </remarks>
        public object MinSize
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a collection of sizes to use to Size items in the layer that are data-bound
        /// to the value property of layer data items. 
        /// </summary>
        /// <remarks>
        /// By default, the size chosen is that of the last mapping whose value does not exceed
        /// the item's value. If the collection's InterpolationMode property is set to Linear,
        /// sizes in between mappings are interpolated linearly.
        /// </remarks>
        public ValueSizeMappings Sizes
        {
            get;
            set;
        }
		#endregion
		
		#region Methods
		
        /// <summary>
        /// Gets the current size for a given value based on the settings of the MaxSize
        /// property and the MaxValue of this rule, updating the MaxValue along the way.
        /// </summary>
        /// <param name="layer">The layer the item belongs to.</param>
        /// <param name="value">The value to use.</param>
        /// <returns>A size based on the rule's settings.</returns>
        public double GetSizeForValue(MapLayer layer, double value)
        {
			if (MaxSize != null)
			{
				if (layer.ItemsSource != _lastSource)
				{
					_maxValue = double.MinValue;
					_lastSource = layer.ItemsSource;
				}
				// A new maximum gets the full size and raises RuleChanged, because every earlier
				// item's size relative to the maximum is now out of date.
				if (value > _maxValue)
				{
					_maxValue = value;
					InvokeRuleChanged();
					return Convert.ToDouble(MaxSize);
				}
				else
				{
					// With max 200 and MaxSize 40, value 50 gives 50 / 200 · 40 = 10.
					if (_maxValue == 0) return 0;
					return value / _maxValue * Convert.ToDouble(MaxSize);
				}
			}
			else
			{
				// Without MaxSize and with no mappings, every size is zero.
				if (Sizes == null || Sizes.Count == 0) return 0;

				double dbSize = 0;
				if (Sizes.Count == 1)
				{
					dbSize = Sizes[0].Size;
				}
				else
				{
					// Uses the same scan as the colour table. prev is the last mapping at or below
					// the value and next is the first above it, and values outside the table take
					// the nearest end size. With 0→4 and 100→24, value 25 gives 4 + 20·0.25 = 9.
					if (Sizes.InterpolationMode == ValueSizeInterpolationMode.Linear)
					{
						ValueSizeMapping prev = null;
						ValueSizeMapping next = null;

						foreach (ValueSizeMapping asm in Sizes)
						{
							if (asm.Value <= value)
								prev = asm;
							if (asm.Value > value)
							{
								next = asm;
								break;
							}
						}

						if (prev == null)
							dbSize = next.Size;
						else if (next == null)
							dbSize = prev.Size;
						else
							dbSize = prev.Size + (next.Size - prev.Size) * ((value - prev.Value) / (next.Value - prev.Value));
					}
					else
					{
						// Step mode keeps the size of the last mapping whose Value does not exceed
						// the value, starting from the first mapping so smaller values still get
						// its size.
						ValueSizeMapping chosenASM = Sizes[0];

						foreach (ValueSizeMapping asm in Sizes)
						{
							if (asm.Value > value)
								break;

							chosenASM = asm;
						}

						dbSize = chosenASM.Size;
					}
				}
				// Applies after either table mode, including a single mapping. With MinSize 5, a
				// computed 3 becomes 0 and a computed 5 stays 5.
				if (MinSize != null && dbSize < Convert.ToDouble(MinSize))
				{
					dbSize = 0;
				}
				return dbSize;
			}
        }

		#endregion
    }

	#endregion
}
