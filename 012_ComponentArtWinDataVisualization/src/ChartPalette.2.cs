/*
 * Holds the colors a chart draws with: a cycling table of data point colors taken from a Palette,
 * plus axis, plane, stripe, candlestick, popup, annotation, funnel and marker colors kept in a
 * ChartAppearance. ChartPalette stores none of its brush or candlestick values itself; it forwards
 * them to its Appearance object. It listens to that object's PropertyChanged and re-raises each
 * change under the same property name, with itself as sender. Setting DataPointsPalette or
 * NumberOfColors rebuilds PrimaryColors from the palette, and SecondaryColors then points at that
 * same table. ChartAppearance fills most of its properties with defaults at construction, decoding
 * packed 32-bit ARGB values through its static GetColor helper.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;

using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Common;
using ComponentArt.Win.DataVisualization.Utils;
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Charting
{
	//---------------------------------------------------------------
	public class ChartPalette : Control, INamedObject, IAxisAnnotationPalette, ICoordinateSystemPalette, IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// Backing delegate for PropertyChanged; written only through the compare-and-swap
		/// accessors below and read by NotifyPropertyChanged.
		/// </summary>
		private PropertyChangedEventHandler propertyChanged;

		/// <summary>
		/// Source of the data point colors; when it is null, RefreshColorArray leaves both color
		/// tables as they stand.
		/// </summary>
		private Palette palette;
		private ChartAppearance appearance;
		/// <summary>
		/// How many colors RefreshColorArray asks the palette for; GetColor compares a requested
		/// size against it to decide whether the cached table can serve the request.
		/// </summary>
		private int numberOfColors = 12;

		public ChartPalette()
		{
			// Assigning the field and hooking Appearance_PropertyChanged once here means changes to
			// the default appearance are re-raised by this palette.
			appearance = new ChartAppearance();
			Appearance.PropertyChanged += new PropertyChangedEventHandler(Appearance_PropertyChanged);
			// Both tables start empty. Assigning DataPointsPalette last rebuilds them through
			// RefreshColorArray, and if the palette lookup yields null they stay empty.
			PrimaryColors = new ColorTable();
			SecondaryColors = new ColorTable();
			DataPointsPalette = Palette.GetPalette("Earth");
		}

		/// <summary>
		/// The sender is replaced by this palette, so listeners on the palette see changes made
		/// either through its pass-through properties or directly on Appearance, under one name.
		/// </summary>
		void Appearance_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(e.PropertyName);
		}

		/// <summary>
		/// Only unhooks the handler from the current appearance; the palette stays usable
		/// afterwards, but appearance changes are no longer re-raised.
		/// </summary>
		public void Dispose()
		{
			if (appearance != null)
				appearance.PropertyChanged -= new PropertyChangedEventHandler(Appearance_PropertyChanged);
		}
		public event PropertyChangedEventHandler PropertyChanged
		{
			// Lock-free subscribe: builds the combined delegate from a snapshot and publishes it
			// only if the field still holds that snapshot, retrying when another thread changed it
			// in between so no subscription is lost.
			add
			{
				PropertyChangedEventHandler original;
				PropertyChangedEventHandler changedTo;

				do
				{
					original = propertyChanged;
					changedTo = (PropertyChangedEventHandler)Delegate.Combine(original, value);
				}
				while (original != System.Threading.Interlocked.CompareExchange < PropertyChangedEventHandler >
					(ref propertyChanged, changedTo, original));
			}

			// Same retry loop as add, using Delegate.Remove; removing a handler that is not
			// subscribed leaves the list unchanged.
			remove
			{
				PropertyChangedEventHandler original;
				PropertyChangedEventHandler changedTo;

				do
				{
					original = propertyChanged;
					changedTo = (PropertyChangedEventHandler)Delegate.Remove(original, value);
				}
				while (original != System.Threading.Interlocked.CompareExchange < PropertyChangedEventHandler >
					(ref propertyChanged, changedTo, original));
			}
		}


		/// <summary>
		/// Raises PropertyChanged with this palette as sender; does nothing when no handler is
		/// attached.
		/// </summary>
		private void NotifyPropertyChanged(string propertyName)
		{
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		/// <summary>
		/// Setting the palette rebuilds PrimaryColors and SecondaryColors at once, so a ColorTable
		/// reference taken earlier no longer reflects the current palette.
		/// </summary>
		public Palette DataPointsPalette
		{
			get
			{
				return palette;
			}
			set
			{
				palette = value;
				RefreshColorArray();
			}
		}
		/// <summary>
		/// Changing the count re-requests that many colors from the current palette; for example 12
		/// yields a 12-entry table that PrimaryColor then cycles through.
		/// </summary>
		internal int NumberOfColors
		{
			get
			{
				return numberOfColors;
			}
			set
			{
				numberOfColors = value;
				RefreshColorArray();
			}
		}
		//---------------------------------------------------------------
		public string Id
		{
			get;
			set;
		}
		//---------------------------------------------------------------
		public ColorTable PrimaryColors
		{
			get;
			set;
		}
		//---------------------------------------------------------------
		public ColorTable SecondaryColors
		{
			get;
			set;
		}

		//---------------------------------------------------------------
		internal Color PrimaryColor(int i)
		{
			// cycle the primary colors in the primary colors array
			return PrimaryColors[i % PrimaryColors.Count];
		}

		//---------------------------------------------------------------
		internal Color SecondaryColor(int i)
		{
			// Same cycling as PrimaryColor, e.g. with 12 colors index 14 gives entry 2. After
			// RefreshColorArray both tables are one instance, so equal indices give equal colors.
			// The index must be non-negative and the table non-empty.
			return SecondaryColors[i % SecondaryColors.Count];
		}

		/// <summary>
		/// The setter moves the change subscription from the old appearance to the new one, so only
		/// the current appearance's changes are re-raised; the assignment itself raises no
		/// PropertyChanged.
		/// </summary>
		public ChartAppearance Appearance
		{
			get
			{
				return appearance;
			}
			set
			{
				if (appearance != null)
					appearance.PropertyChanged -= new PropertyChangedEventHandler(Appearance_PropertyChanged);
				appearance = value;
				if (appearance != null)
					appearance.PropertyChanged += new PropertyChangedEventHandler(Appearance_PropertyChanged);

			}
		}
		#region color definitions
		/// <summary>
		/// Each property in this region reads and writes the matching Appearance property. That
		/// property's setter raises PropertyChanged, which Appearance_PropertyChanged re-raises
		/// from this palette.
		/// </summary>
		public Brush HorizontalCoordinateLineBrush
		{
			get
			{
				return Appearance.HorizontalCoordinateLineBrush;
			}
			set
			{
				Appearance.HorizontalCoordinateLineBrush = value;
			}
		}
		public Brush HorizontalMinorCoordinateLineBrush
		{
			get
			{
				return Appearance.HorizontalMinorCoordinateLineBrush;
			}
			set
			{
				Appearance.HorizontalMinorCoordinateLineBrush = value;
			}
		}
		public Brush VerticalCoordinateLineBrush
		{
			get
			{
				return Appearance.VerticalCoordinateLineBrush;
			}
			set
			{
				Appearance.VerticalCoordinateLineBrush = value;
			}
		}
		public Brush VerticalMinorCoordinateLineBrush
		{
			get
			{
				return Appearance.VerticalMinorCoordinateLineBrush;
			}
			set
			{
				Appearance.VerticalMinorCoordinateLineBrush = value;
			}
		}
		public Brush XYPlaneBackgroundBrush
		{
			get
			{
				return Appearance.XYPlaneBackgroundBrush;
			}
			set
			{
				Appearance.XYPlaneBackgroundBrush = value;
			}
		}
		public Brush XZPlaneBackgroundBrush
		{
			get
			{
				return Appearance.XZPlaneBackgroundBrush;
			}
			set
			{
				Appearance.XZPlaneBackgroundBrush = value;
			}
		}
		public Brush CoordinatePlaneFrameBrush
		{
			get
			{
				return Appearance.CoordinatePlaneFrameBrush;
			}
			set
			{
				Appearance.CoordinatePlaneFrameBrush = value;
			}
		}
		public Brush AxisAnnotationFontBrush
		{
			get
			{
				return Appearance.AxisAnnotationFontBrush;
			}
			set
			{
				Appearance.AxisAnnotationFontBrush = value;
			}
		}
		public Brush PrimaryHorizontalStripeBrush
		{
			get
			{
				return Appearance.PrimaryHorizontalStripeBrush;
			}
			set
			{
				Appearance.PrimaryHorizontalStripeBrush = value;
			}
		}
		public Brush SecondaryHorizontalStripeBrush
		{
			get
			{
				return Appearance.SecondaryHorizontalStripeBrush;
			}
			set
			{
				Appearance.SecondaryHorizontalStripeBrush = value;
			}
		}
		public Brush PrimaryVerticalStripeBrush
		{
			get
			{
				return Appearance.PrimaryVerticalStripeBrush;
			}
			set
			{
				Appearance.PrimaryVerticalStripeBrush = value;
			}
		}
		public Brush SecondaryVerticalStripeBrush
		{
			get
			{
				return Appearance.SecondaryVerticalStripeBrush;
			}
			set
			{
				Appearance.SecondaryVerticalStripeBrush = value;
			}
		}
		public Brush FinancialPointStrokeBrush
		{
			get
			{
				return Appearance.FinancialPointStrokeBrush;
			}
			set
			{
				Appearance.FinancialPointStrokeBrush = value;
			}
		}
		public Color CandlestickDownColor
		{
			get
			{
				return Appearance.CandlestickDownColor;
			}
			set
			{
				Appearance.CandlestickDownColor = value;
			}
		}
		public Color CandlestickUpColor
		{
			get
			{
				return Appearance.CandlestickUpColor;
			}
			set
			{
				Appearance.CandlestickUpColor = value;
			}
		}
		#endregion

		/// <summary>
		/// Asks the palette for NumberOfColors colors under the Charting and DataPoints keys and
		/// copies them into a fresh table rather than editing the old one; a null palette leaves
		/// both tables untouched.
		/// </summary>
		private void RefreshColorArray()
		{
			if (DataPointsPalette != null)
			{

				Color[] pcolors = DataPointsPalette.GetColors("Charting", "DataPoints", NumberOfColors);

				PrimaryColors = new ComponentArt.Win.DataVisualization.Utils.ColorTable();
				for (int i = 0; i < pcolors.Length; i++)
				{
					PrimaryColors.Add(pcolors[i]);
				}
				// The secondary colors share the very same table, not a copy, so a later edit to
				// one table shows in the other.
				SecondaryColors = PrimaryColors;
			}
		}

		/// <summary>
		/// Get a specific color from the palette, making sure that the palette is distrubuting a certain number of colors.
		/// This is used to make sure that the same color is used for the same items across multiple series, regardless of
		/// changing the items number in other series.
		/// </summary>
		internal Color GetColor(int index, int paletteSize)
		{			
			// A non-positive size, or one equal to NumberOfColors, is served from the cached
			// table. Any other size fetches a fresh array of paletteSize colors on each call; e.g.
			// NumberOfColors 12, paletteSize 5, index 7 gives 7 % 5 = 2, the third of the five
			// colors returned.
			if (paletteSize <= 0 || paletteSize == NumberOfColors)
			{
				// nothing changes
				return PrimaryColors[index % PrimaryColors.Count];
			}
			Color[] pcolors = DataPointsPalette.GetColors("Charting", "DataPoints", paletteSize);
			return pcolors[index % pcolors.Length];
		}

	}
	//---------------------------------------------------------------
	public class ChartAppearance : INotifyPropertyChanged
	{
		/// <summary>
		/// Defaults go through the property setters, but no handler can be attached while the
		/// constructor runs, so no change notice reaches anyone.
		/// </summary>
		public ChartAppearance()
		{
			SetDefaults();
		}

		private PropertyChangedEventHandler propertyChanged;

		public event PropertyChangedEventHandler PropertyChanged
		{
			// Same compare-and-swap retry as ChartPalette's accessors, so concurrent subscribers
			// never overwrite each other's handlers.
			add
			{
				PropertyChangedEventHandler original;
				PropertyChangedEventHandler changedTo;

				do
				{
					original = propertyChanged;
					changedTo = (PropertyChangedEventHandler)Delegate.Combine(original, value);
				}
				while (original != System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>
					(ref propertyChanged, changedTo, original));
			}

			remove
			{
				PropertyChangedEventHandler original;
				PropertyChangedEventHandler changedTo;

				do
				{
					original = propertyChanged;
					changedTo = (PropertyChangedEventHandler)Delegate.Remove(original, value);
				}
				while (original != System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>
					(ref propertyChanged, changedTo, original));
			}
		}

		/// <summary>
		/// Public, so outside code can raise a change notice itself, such as after altering a brush
		/// object in place, which no setter here would detect.
		/// </summary>
		public void NotifyPropertyChanged(string propertyName)
		{
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}


		#region Axis Annotation
		/// <summary>
		/// Backing fields for the properties below; each is written only through its property, so
		/// every change raises a notice named after that property.
		/// </summary>
		private System.Windows.Media.Brush _valueOf_HorizontalCoordinateLineBrush;
		private System.Windows.Media.Brush _valueOf_HorizontalMinorCoordinateLineBrush;
		private System.Windows.Media.Brush _valueOf_VerticalCoordinateLineBrush;
		private System.Windows.Media.Brush _valueOf_VerticalMinorCoordinateLineBrush;
		private System.Windows.Media.Brush _valueOf_XYPlaneBackgroundBrush;
		private System.Windows.Media.Brush _valueOf_XZPlaneBackgroundBrush;
		private System.Windows.Media.Brush _valueOf_CoordinatePlaneFrameBrush;
		private System.Windows.Media.Brush _valueOf_AxisAnnotationFontBrush;
		private System.Windows.Media.Brush _valueOf_PrimaryHorizontalStripeBrush;
		private System.Windows.Media.Brush _valueOf_SecondaryHorizontalStripeBrush;
		private System.Windows.Media.Brush _valueOf_PrimaryVerticalStripeBrush;
		private System.Windows.Media.Brush _valueOf_SecondaryVerticalStripeBrush;
		private System.Windows.Media.Brush _valueOf_FinancialPointStrokeBrush;
		private System.Windows.Media.Color _valueOf_CandlestickDownColor;
		private System.Windows.Media.Color _valueOf_CandlestickUpColor;
		private System.Windows.Media.Color _valueOf_DataPointPopupValueColor;
		private System.Windows.Media.Color _valueOf_DataPointPopupIndexColor;

		private System.Windows.Media.Color _valueOf_DataPointAnnotationValueColor;
		private System.Windows.Media.Color _valueOf_DataPointAnnotationIndexColor;
		private System.Windows.Media.Color _valueOf_DataPointAnnotationBackground;

		private System.Windows.Media.Brush _valueOf_FunnelSideAnnotationBrush;
		private System.Windows.Media.Brush _valueOf_FunnelCenterAnnotationBrush;
		private System.Windows.Media.Brush _valueOf_FunnelCenterAnnotationBackground;

		private System.Windows.Media.Color _valueOf_DefaultMarkerFillColor;

		/// <summary>
		/// Every setter in this region stores the value and notifies unconditionally, even when the
		/// new value equals the old one, so each assignment reaches ChartPalette listeners.
		/// </summary>
		public Brush HorizontalCoordinateLineBrush
		{
			get
			{
				return _valueOf_HorizontalCoordinateLineBrush;
			}
			set
			{
				_valueOf_HorizontalCoordinateLineBrush = value;
				NotifyPropertyChanged("HorizontalCoordinateLineBrush");
			}
		}
		public Brush HorizontalMinorCoordinateLineBrush
		{
			get
			{
				return _valueOf_HorizontalMinorCoordinateLineBrush;
			}
			set
			{
				_valueOf_HorizontalMinorCoordinateLineBrush = value;
				NotifyPropertyChanged("HorizontalMinorCoordinateLineBrush");
			}
		}
		public Brush VerticalCoordinateLineBrush
		{
			get
			{
				return _valueOf_VerticalCoordinateLineBrush;
			}
			set
			{
				_valueOf_VerticalCoordinateLineBrush = value;
				NotifyPropertyChanged("VerticalCoordinateLineBrush");
			}
		}
		public Brush VerticalMinorCoordinateLineBrush
		{
			get
			{
				return _valueOf_VerticalMinorCoordinateLineBrush;
			}
			set
			{
				_valueOf_VerticalMinorCoordinateLineBrush = value;
				NotifyPropertyChanged("VerticalMinorCoordinateLineBrush");
			}
		}
		public Brush XYPlaneBackgroundBrush
		{
			get
			{
				return _valueOf_XYPlaneBackgroundBrush;
			}
			set
			{
				_valueOf_XYPlaneBackgroundBrush = value;
				NotifyPropertyChanged("XYPlaneBackgroundBrush");
			}
		}
		public Brush XZPlaneBackgroundBrush
		{
			get
			{
				return _valueOf_XZPlaneBackgroundBrush;
			}
			set
			{
				_valueOf_XZPlaneBackgroundBrush = value;
				NotifyPropertyChanged("XZPlaneBackgroundBrush");
			}
		}
		public Brush CoordinatePlaneFrameBrush
		{
			get
			{
				return _valueOf_CoordinatePlaneFrameBrush;
			}
			set
			{
				_valueOf_CoordinatePlaneFrameBrush = value;
				NotifyPropertyChanged("CoordinatePlaneFrameBrush");
			}
		}
		public Brush AxisAnnotationFontBrush
		{
			get
			{
				return _valueOf_AxisAnnotationFontBrush;
			}
			set
			{
				_valueOf_AxisAnnotationFontBrush = value;
				NotifyPropertyChanged("AxisAnnotationFontBrush");
			}
		}
		public Brush PrimaryHorizontalStripeBrush
		{
			get
			{
				return _valueOf_PrimaryHorizontalStripeBrush;
			}
			set
			{
				_valueOf_PrimaryHorizontalStripeBrush = value;
				NotifyPropertyChanged("PrimaryHorizontalStripeBrush");
			}
		}
		public Brush SecondaryHorizontalStripeBrush
		{
			get
			{
				return _valueOf_SecondaryHorizontalStripeBrush;
			}
			set
			{
				_valueOf_SecondaryHorizontalStripeBrush = value;
				NotifyPropertyChanged("SecondaryHorizontalStripeBrush");
			}
		}
		public Brush PrimaryVerticalStripeBrush
		{
			get
			{
				return _valueOf_PrimaryVerticalStripeBrush;
			}
			set
			{
				_valueOf_PrimaryVerticalStripeBrush = value;
				NotifyPropertyChanged("PrimaryVerticalStripeBrush");
			}
		}
		public Brush SecondaryVerticalStripeBrush
		{
			get
			{
				return _valueOf_SecondaryVerticalStripeBrush;
			}
			set
			{
				_valueOf_SecondaryVerticalStripeBrush = value;
				NotifyPropertyChanged("SecondaryVerticalStripeBrush");
			}
		}
		public Brush FinancialPointStrokeBrush
		{
			get
			{
				return _valueOf_FinancialPointStrokeBrush;
			}
			set
			{
				_valueOf_FinancialPointStrokeBrush = value;
				NotifyPropertyChanged("FinancialPointStrokeBrush");
			}
		}
		public Color CandlestickDownColor
		{
			get
			{
				return _valueOf_CandlestickDownColor;
			}
			set
			{
				_valueOf_CandlestickDownColor = value;
				NotifyPropertyChanged("CandlestickDownColor");
			}
		}
		public Color CandlestickUpColor
		{
			get
			{
				return _valueOf_CandlestickUpColor;
			}
			set
			{
				_valueOf_CandlestickUpColor = value;
				NotifyPropertyChanged("CandlestickUpColor");
			}
		}
		/// <summary>
		/// The popup, data point annotation, funnel and marker colors from here on have no
		/// ChartPalette pass-through; they are reached only through Appearance.
		/// </summary>
		public Color DataPointPopupValueColor
		{
			get
			{
				return _valueOf_DataPointPopupValueColor;
			}
			set
			{
				_valueOf_DataPointPopupValueColor = value;
				NotifyPropertyChanged("DataPointPopupValueColor");
			}
		}
		public Color DataPointPopupIndexColor
		{
			get
			{
				return _valueOf_DataPointPopupIndexColor;
			}
			set
			{
				_valueOf_DataPointPopupIndexColor = value;
				NotifyPropertyChanged("DataPointPopupIndexColor");
			}
		}
		public Color DataPointAnnotationValueColor
		{
			get
			{
				return _valueOf_DataPointAnnotationValueColor;
			}
			set
			{
				_valueOf_DataPointAnnotationValueColor = value;
				NotifyPropertyChanged("DataPointAnnotationValueColor");
			}
		}
		public Color DataPointAnnotationIndexColor
		{
			get
			{
				return _valueOf_DataPointAnnotationIndexColor;
			}
			set
			{
				_valueOf_DataPointAnnotationIndexColor = value;
				NotifyPropertyChanged("DataPointAnnotationIndexColor");
			}
		}
		public Color DataPointAnnotationBackground
		{
			get
			{
				return _valueOf_DataPointAnnotationBackground;
			}
			set
			{
				_valueOf_DataPointAnnotationBackground = value;
				NotifyPropertyChanged("DataPointAnnotationBackground");
			}
		}
		public Brush FunnelSideAnnotationBrush
		{
			get
			{
				return _valueOf_FunnelSideAnnotationBrush;
			}
			set
			{
				_valueOf_FunnelSideAnnotationBrush = value;
				NotifyPropertyChanged("FunnelSideAnnotationBrush");
			}
		}
		public Brush FunnelCenterAnnotationBrush
		{
			get
			{
				return _valueOf_FunnelCenterAnnotationBrush;
			}
			set
			{
				_valueOf_FunnelCenterAnnotationBrush = value;
				NotifyPropertyChanged("FunnelCenterAnnotationBrush");
			}
		}
		public Brush FunnelCenterAnnotationBackground
		{
			get
			{
				return _valueOf_FunnelCenterAnnotationBackground;
			}
			set
			{
				_valueOf_FunnelCenterAnnotationBackground = value;
				NotifyPropertyChanged("FunnelCenterAnnotationBackground");
			}
		}
		public Color DefaultMarkerFillColor
		{
			get
			{
				return _valueOf_DefaultMarkerFillColor;
			}
			set
			{
				_valueOf_DefaultMarkerFillColor = value;
				NotifyPropertyChanged("DefaultMarkerFillColor");
			}
		}
		#endregion
		/// <summary>
		/// Fills the properties with starting values from packed ARGB constants decoded by
		/// GetColor; the secondary horizontal and vertical stripe brushes are not set here and stay
		/// null.
		/// </summary>
		private void SetDefaults()
		{
			HorizontalCoordinateLineBrush = new SolidColorBrush(GetColor(0X80808080));
			HorizontalMinorCoordinateLineBrush = new SolidColorBrush(GetColor(0X40808080));
			VerticalCoordinateLineBrush = new SolidColorBrush(GetColor(0X80808080));
			VerticalMinorCoordinateLineBrush = new SolidColorBrush(GetColor(0X40808080));
			
			CoordinatePlaneFrameBrush = new SolidColorBrush(GetColor(0XC0000000));
			
			AxisAnnotationFontBrush = new SolidColorBrush(GetColor(0XC0000000));
			
			PrimaryHorizontalStripeBrush = new SolidColorBrush(GetColor(0X40C0C0C0));
			PrimaryVerticalStripeBrush = new SolidColorBrush(GetColor(0X00000000));
			FinancialPointStrokeBrush = new SolidColorBrush(GetColor(0XC0808080));
			CandlestickDownColor = GetColor(0XFFC00000);// 4290772992
			CandlestickUpColor = GetColor(0XFF00C000);//4278239232

			DefaultMarkerFillColor = GetColor(0X00FFFFFF);

			DataPointPopupValueColor = GetColor(0XFF808080);
			DataPointPopupIndexColor = GetColor(0XFF000000);

			DataPointAnnotationValueColor = GetColor(0XFFFFFFFF);
			DataPointAnnotationIndexColor = GetColor(0xFFFFFFFF);
			DataPointAnnotationBackground = GetColor(0x80808080);

			FunnelSideAnnotationBrush = new SolidColorBrush(GetColor(0XFFFFFFFF));
			FunnelCenterAnnotationBrush = new SolidColorBrush(GetColor(0X80000000));	
			FunnelCenterAnnotationBackground = new SolidColorBrush(GetColor(0x80808080));
			
			LinearGradientBrush XYPlaneBackgroundBrush_ = new LinearGradientBrush(
			new GradientStopCollection{
						new GradientStop
						{
							Color = GetColor(0X20808080), 
							Offset = 0
						},
						new GradientStop
						{
							Color = GetColor(0X00808080), 
							Offset = 1.0
						},
					}, 0);
			// The angle argument set initial end points, which these lines replace: in the brush's
			// relative bounding box the gradient runs top to bottom over the first 15%, and beyond
			// that the last stop's color is padded out.
			XYPlaneBackgroundBrush_.StartPoint = new Point(0.5, 0);
			XYPlaneBackgroundBrush_.EndPoint = new Point(0.5, 0.15);
			XYPlaneBackgroundBrush = XYPlaneBackgroundBrush_;
			
			LinearGradientBrush XZPlaneBackgroundBrush_ = new LinearGradientBrush(
				new GradientStopCollection{
						new GradientStop
						{
							Color = GetColor(0X10000000), 
							Offset = 0
						},
						new GradientStop
						{
							Color = GetColor(0X10FFFFFF), 
							Offset = 1.0
						},
					}, 0);
			// Same scheme as the XY plane brush, with the gradient spanning the top half of the
			// box.
			XZPlaneBackgroundBrush_.StartPoint = new Point(0.5, 0);
			XZPlaneBackgroundBrush_.EndPoint = new Point(0.5, 0.5);			
			XZPlaneBackgroundBrush = XZPlaneBackgroundBrush_;
		}
		//-------------------------------------------------------
		internal static Color GetColor(uint argb)
		{
			try
			{
				// The highest byte is alpha, then red, green and blue; for example 0x80FF0000
				// gives A = 0x80, R = 0xFF, G = 0, B = 0.
				byte A = (byte)((argb >> 24) & 0xff);
				byte R = (byte)((argb >> 16) & 0xff);
				byte G = (byte)((argb >> 8) & 0xff);
				byte B = (byte)((argb >> 0) & 0xff);
				return Color.FromArgb(A, R, G, B);
			}
			catch { }
			return Colors.Transparent;
		}

	}

}
