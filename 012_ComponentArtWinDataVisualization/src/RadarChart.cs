namespace ComponentArt.Win.DataVisualization.Charting {
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Markup;
	
	/// <summary>
	/// Represents a radar chart.
	/// </summary>
	[ContentProperty("RadarChartMainArea")]
	public class RadarChart : ChartBase {


		/// <summary>
		/// RadarChart constructor.
		/// </summary>
		public RadarChart() {
			RadarChartMainArea = new RadarMainChartAreaMemberCollection(this);

            // The ChartKind default (Line) never raises OnChartKindChanged, so it is pushed to
            // RootSeries here. Without this line, RootSeries would not receive the initial kind.
            RootSeries.SetChartKind(ChartKind);
            InternalIs3D = false;
			// Radar charts are always 2D and use the radar mode of the shared coordinates mapping.
			ChartAreasManager.CoordinatesMapping.IsRadar = true;
		}



		/// <summary>
		///     LineKind property.
		/// </summary>
		public LineKind LineKind {
			get {
				return (LineKind)GetValue(LineKindProperty);
			}
			set {
				SetValue(LineKindProperty, value);
			}
		}

		/// <summary>
		/// Dependency property for the <see cref="LineKind"/> property.
		/// </summary>
		public static readonly DependencyProperty LineKindProperty =
			DependencyProperty.Register(
					"LineKind",
					typeof(LineKind),
					typeof(RadarChart),
					new PropertyMetadata(OnLineKindChanged)
				);

		/// <summary>
		/// Property changed handler for the <see cref="LineKind"/> property.
		/// </summary>
		/// <param name="o">The <see cref="DependencyObject"/> sending the event.</param>
		/// <param name="e">Describes the event.</param>
		private static void OnLineKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarChart chart = (RadarChart)o;
			// This runs only on changes. The default LineKind is never pushed, so RootSeries keeps
			// its own value until LineKind is set.
			chart.RootSeries.LineKindInternal = (LineKind)e.NewValue;
			chart.InvalidateChartVisual("LineKind changed");
		}

		/// <summary>
		/// ChartKind property.
		/// </summary>
		public RadarChartKind ChartKind {
			get {
				return (RadarChartKind)GetValue(ChartKindProperty);
			}
			set {
				SetValue(ChartKindProperty, value);
			}
		}

		/// <summary>
		/// Dependency property for the <see cref="ChartKind"/> property.
		/// </summary>
		public static readonly DependencyProperty ChartKindProperty =
			DependencyProperty.Register( 
					"ChartKind",
					typeof( RadarChartKind),
					typeof( RadarChart),
					new PropertyMetadata(
						RadarChartKind.Line,
						OnChartKindChanged)
				);

		/// <summary>
		/// Property changed handler for the <see cref="ChartKind"/> property.
		/// </summary>
		/// <param name="o">The <see cref="DependencyObject"/> sending the event.</param>
		/// <param name="e">Describes the event.</param>
		private static void OnChartKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarChart chart = (RadarChart)o;
            chart.RootSeries.SetChartKind(chart.ChartKind);
		}

		/// <summary>
		/// CompositionKind property.
		/// </summary>
		public CompositionKind CompositionKind {
			get {
				return (CompositionKind)GetValue(CompositionKindProperty);
			}
			set {
				SetValue(CompositionKindProperty, value);
			}
		}

		/// <summary>
		/// Dependency property for the <see cref="CompositionKind"/> property.
		/// </summary>
		public static readonly DependencyProperty CompositionKindProperty =
			DependencyProperty.Register(
					"CompositionKind",
					typeof(CompositionKind),
					typeof(RadarChart),
					new PropertyMetadata(
						OnCompositionKindChanged)
				);

		/// <summary>
		/// Property changed handler for the <see cref="CompositionKind"/> property.
		/// </summary>
		/// <param name="o">The <see cref="DependencyObject"/> sending the event.</param>
		/// <param name="e">Describes the event.</param>
		private static void OnCompositionKindChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarChart chart = (RadarChart)o;
			// Unlike LineKind, this invalidates the series as well as the chart visual.
			chart.RootSeries.CompositionKind = (CompositionKind)e.NewValue;
			chart.InvalidateSeriesAndChartVisual("OnCompositionKindChanged");
		}

		/// <summary>
		/// SeriesStroke property.
		/// </summary>
		public Brush SeriesStroke {
			get {
				return (Brush)GetValue(SeriesStrokeProperty);
			}
			set {
				SetValue(SeriesStrokeProperty, value);
			}
		}

		/// <summary>
		/// Dependency property for the <see cref="SeriesStroke"/> property.
		/// </summary>
		public static readonly DependencyProperty SeriesStrokeProperty =
			DependencyProperty.Register(
					"SeriesStroke",
					typeof(Brush),
					typeof(RadarChart),
					new PropertyMetadata(
						OnSeriesStrokeChanged)
				);

		/// <summary>
		/// Property changed handler for the <see cref="SeriesStroke"/> property.
		/// </summary>
		/// <param name="o">The <see cref="DependencyObject"/> sending the event.</param>
		/// <param name="e">Describes the event.</param>
		private static void OnSeriesStrokeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarChart chart = (RadarChart)o;
		}

		/// <summary>
		/// SeriesStrokeThickness property.
		/// </summary>
		public double SeriesStrokeThickness {
			get {
				return (double)GetValue(SeriesStrokeThicknessProperty);
			}
			set {
				SetValue(SeriesStrokeThicknessProperty, value);
			}
		}

		/// <summary>
		/// Dependency property for the <see cref="SeriesStrokeThickness"/> property.
		/// </summary>
		public static readonly DependencyProperty SeriesStrokeThicknessProperty =
			DependencyProperty.Register(
					"SeriesStrokeThickness",
					typeof(double),
					typeof(RadarChart),
					new PropertyMetadata(
						OnSeriesStrokeThicknessChanged)
				);

		/// <summary>
		/// Property changed handler for the <see cref="SeriesStrokeThickness"/> property.
		/// </summary>
		/// <param name="o">The <see cref="DependencyObject"/> sending the event.</param>
		/// <param name="e">Describes the event.</param>
		private static void OnSeriesStrokeThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			RadarChart chart = (RadarChart)o;
		}

		/// <summary>
		/// Target of ContentProperty: children written inside RadarChart in XAML are added here.
		/// </summary>
		public RadarMainChartAreaMemberCollection RadarChartMainArea { get; private set; }
	}

	/// <summary>
	/// Keeps MainChartArea in step with this list. Inserts and removals rebuild the area's members
	/// and root series from the whole list.
	/// </summary>
	public class RadarMainChartAreaMemberCollection : Collection<IRadarMainChartAreaMember> {

		RadarChart chart;

		MainChartArea MainChartArea { get { return chart.ChartAreasManager.MainChartArea; } }

		internal RadarMainChartAreaMemberCollection(RadarChart chart) {
			this.chart = chart;
		}


		/// <summary>
		/// The base insert comes first so that PopulateMainChartArea sees the new item. Items must
		/// derive from MainChartAreaMember, because Context is set through that cast.
		/// </summary>
		protected override void InsertItem(int index, IRadarMainChartAreaMember item) {
			base.InsertItem(index, item);
			(item as MainChartAreaMember).Context = chart.ChartAreasManager;
			// Series enter the visual tree through AddToVisualTree. Other members go straight into
			// AreaMembersContainer.
			PopulateMainChartArea();
			if (item is SeriesBase) {
				(item as SeriesBase).AddToVisualTree(chart.AreaMembersContainer);
			}
			else {
				chart.AreaMembersContainer.Children.Add(item as MainChartAreaMember);
			}
		}

		protected override void RemoveItem(int index) {
			// Read before base.RemoveItem, after which the index no longer refers to this item.
			MainChartAreaMember temp = this[index] as MainChartAreaMember;
			base.RemoveItem(index);
			PopulateMainChartArea();
			RemoveFromAreaMembersContainer(temp);
		}

		private void RemoveFromAreaMembersContainer(MainChartAreaMember temp) {
			if (temp is SeriesBase) {
				(temp as SeriesBase).RemoveFromVisualTree(chart.AreaMembersContainer);
			}
			else {
				Utils.Detach(temp);
				chart.AreaMembersContainer.Children.Remove(temp);
			}
		}


		protected override void ClearItems() {
			List<IRadarMainChartAreaMember> removed = new List<IRadarMainChartAreaMember>(this);
			base.ClearItems();
			PopulateMainChartArea();
			foreach (IRadarMainChartAreaMember item in removed) {
				RemoveFromAreaMembersContainer(item as MainChartAreaMember);
			}
		}


		/// <summary>
		/// Every series, visible or not, becomes a sub-series of RootSeries. RootSeries itself is
		/// added once, at the position of the first visible series, and only if some series is
		/// visible. Other members keep list order.
		/// </summary>
		private void PopulateMainChartArea() {
			MainChartArea.MembersClear();
			MainChartArea.RootSeries.SubSeries.Clear();
			bool rootSeriesAdded = false;
			foreach (IRadarMainChartAreaMember member in this) {
				if (member is SeriesBase) {
					if ((member as SeriesBase).Visible) {
						if (!rootSeriesAdded) {
							MainChartArea.MembersAdd(MainChartArea.RootSeries);
						}
						rootSeriesAdded = true;
					}
					MainChartArea.RootSeries.SubSeries.Add(member as SeriesBase);
				}
				else {
					MainChartArea.MembersAdd(member as MainChartAreaMember);
				}
			}

			// needed to recompute the legend etc.
			MainChartArea.ChartAreasManager.Chart.InvalidateSeriesAndChartVisual("RadarMainChartAreaMemberCollection populated");

		}
	}
}
